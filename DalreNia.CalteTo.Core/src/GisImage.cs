/*
 * Picks one of two raster backends once, in the constructor, and every public method then branches
 * on hasRasterWrapper to forward to that backend. The preferred backend is a GeoRasterFile, used
 * when the wrapper assembly is present under a version-6-or-later folder. Otherwise the
 * CalteToGeoRaster assembly is loaded from disk and its GeoImage type is reached only through
 * reflection. The flag, rasterFile, type and loadedGeoRasterWrapper are shared state set in the
 * constructor and never changed afterwards. LoadFile is expected to run before the size,
 * world-file, bitmap and SRID getters, and Close ends use of the backend.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Loads and reads georeferenced raster images.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class GisImage
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        private System.Reflection.Assembly assembly;
        /// <summary>
        /// Set only on the reflection path; stays null when the wrapper backend is chosen, and is
        /// excluded from serialization.
        /// </summary>
        [NonSerialized]
        [System.Reflection.Obfuscation(Exclude = true)]
        object loadedGeoRasterWrapper;
        [System.Reflection.Obfuscation(Exclude = true)]
        Type type;
        /// <summary>
        /// Decides which backend each method calls; assigned only during construction.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        bool hasRasterWrapper;
        /// <summary>
        /// Created only when the wrapper file was found; null on the reflection path and not
        /// serialized.
        /// </summary>
        [NonSerialized]
        GeoRasterFile rasterFile;

        /// <summary>
        /// Initialize a new instance of the <see cref="GisImage"/> class.
        /// </summary>
        public GisImage()
        {
            // Lookup order: the GeoRaster wrapper in folders for version 6 and above is preferred.
            // Only if it is missing is the CalteToGeoRaster assembly loaded by reflection. If
            // neither is found, a FileNotFoundException is thrown.
            string[] libraryFolders = UnmanagedAssembliesHelper.GetAllPossibleFolders();
            string calteTogeoRasterAssemblyName = UnmanagedAssembliesHelper.GetCalteToGeoRasterAssemblyName();
            string geoRasterWrapperAssemblyName = UnmanagedAssembliesHelper.GetGeoRasterWrapperAssemblyName();
            string libraryDependenciesFolder = string.Empty;

            // A null or empty result skips this block, so hasRasterWrapper stays false and the
            // reflection path below runs.
            string[] versionFolders = UnmanagedAssembliesHelper.GetAllPossibleFoldersAboveSpecifiedVersion(6);

            if (versionFolders != null && versionFolders.Length > 0)
            {
                // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so the subfolder
                // matches the process bitness. Folder and file names are joined by plain
                // concatenation, so each folder entry must already end with a path separator.
                libraryDependenciesFolder = (IntPtr.Size == 4) ? "GeoRasterX86\\" : "GeoRasterX64\\";

                foreach (string libraryFolder in versionFolders)
                {
                    // Only the file's existence is tested. The folder where it was found is not
                    // kept, and GeoRasterFile is constructed without it.
                    if (File.Exists(libraryFolder + libraryDependenciesFolder + geoRasterWrapperAssemblyName))
                    {
                        hasRasterWrapper = true;
                        break;
                    }
                }

                if (hasRasterWrapper)
                {
                    rasterFile = new GeoRasterFile();
                }
            }

            // Also runs when version folders exist but none of them holds the wrapper file.
            if (!hasRasterWrapper)
            {
                // The fallback searches the full folder list, not only the version-6 folders, and
                // uses differently named bitness subfolders.
                libraryDependenciesFolder = (IntPtr.Size == 4) ? "CalteToGeoRasterX86\\" : "CalteToGeoRasterX64\\";
                string librayFilePath = string.Empty;
                foreach (string libraryFolder in libraryFolders)
                {
                    if (File.Exists(libraryFolder + libraryDependenciesFolder + calteTogeoRasterAssemblyName))
                    {
                        librayFilePath = libraryFolder + libraryDependenciesFolder + calteTogeoRasterAssemblyName;
                        break;
                    }
                }

                // Still empty means no candidate folder contained the assembly for this bitness.
                if (string.IsNullOrEmpty(librayFilePath))
                {
                    throw new FileNotFoundException(string.Format(CultureInfo.InvariantCulture, "Could not find {0} assembly.", calteTogeoRasterAssemblyName));
                }

                assembly = System.Reflection.Assembly.LoadFrom(librayFilePath);
                // Both the type and the instance are resolved by name, so renaming
                // CalteToGeoRaster.GeoImage breaks every reflective call below at runtime, not at
                // compile time.
                type = assembly.GetType("CalteToGeoRaster.GeoImage");
                // Created by the same fully qualified name as the type above, so both reflective
                // handles refer to the same class.
                loadedGeoRasterWrapper = assembly.CreateInstance("CalteToGeoRaster.GeoImage");
            }
        }

        /// <summary>
        /// Loads a raster file.
        /// </summary>
        /// <param name="filePathName">The raster file to display.</param>
        public void LoadFile(string filePathName)
        {
            bool success = false;
            if (hasRasterWrapper)
            {
                success = rasterFile.Load(filePathName);
            }
            else
            {
                // Equivalent to typeof(string). Passing an exact signature selects the
                // single-string LoadFile overload if the type has several.
                Type[] types = new Type[] { Type.GetType("System.String") };
                System.Reflection.MethodInfo methodInfo = type.GetMethod("LoadFile", types);

                object[] parameters = new object[] { filePathName };

                // The reflected method's bool result comes back boxed and is unboxed here.
                // Exceptions thrown inside it arrive wrapped in TargetInvocationException.
                success = (bool)methodInfo.Invoke(loadedGeoRasterWrapper, parameters);
            }

            // A false result from either backend becomes one exception that carries the path.
            if (!success) { throw new InvalidOperationException(filePathName + " Cannot Be Loaded."); }
        }

        /// <summary>
        /// Gets the width of the GeoRaster image.
        /// </summary>
        /// <returns>the image width</returns>
        public int GetWidth()
        {
            int width = 0;
            if (hasRasterWrapper)
            {
                width = rasterFile.GetWidth();
            }
            else
            {
                System.Reflection.MethodInfo methodInfo = type.GetMethod("GetWidth");
                width = (int)methodInfo.Invoke(loadedGeoRasterWrapper, null);
            }
            return width;
        }

        /// <summary>
        /// Gets the projection string.
        /// </summary>
        /// <returns></returns>
        public string GetProjectionString()
        {
            // Only the wrapper backend exposes a projection, so the reflection path always returns
            // an empty string.
            string projectionString = string.Empty;
            if (hasRasterWrapper)
            {
                IntPtr stringPointer = rasterFile.GetProjection();
                // For a zero pointer PtrToStringAnsi yields null, so callers may receive null
                // instead of empty.
                projectionString = Marshal.PtrToStringAnsi(stringPointer);
            }

            return projectionString;
        }

        /// <summary>
        /// Gets the height of the GeoRaster image.
        /// </summary>
        /// <returns>the image height</returns>
        public int GetHeight()
        {
            int height = 0;
            if (hasRasterWrapper)
            {
                height = rasterFile.GetHeight();
            }
            else
            {
                System.Reflection.MethodInfo methodInfo = type.GetMethod("GetHeight");
                height = (int)methodInfo.Invoke(loadedGeoRasterWrapper, null);
            }
            return height;
        }

        /// <summary>
        /// Gets the world file.
        /// </summary>
        /// <returns>the world file array</returns>
        public float[] GetWorldFile()
        {
            // Starts as six zeros, which is what is returned when the native pointer is zero or
            // the text has fewer than six parts.
            float[] worldFileParameters = new float[6];
            if (hasRasterWrapper)
            {
                IntPtr pointer = rasterFile.GetWorldFile();
                if(IntPtr.Zero != pointer) 
                {
                    string value = Marshal.PtrToStringAnsi(pointer);
                    // When the first byte at the pointer is zero, the memory is instead read as
                    // six raw 32-bit floats.
                    if (string.IsNullOrEmpty(value))
                    {
                        Marshal.Copy(pointer, worldFileParameters, 0, 6);
                    }
                    else
                    {
                        // Example: "1.5|0|0|-1.5|100|200" splits into six parts, each parsed with
                        // the invariant culture, so '.' is the decimal separator in every locale.
                        // Parts beyond the sixth are ignored.
                        string[] values = value.Split(new char[] { '|' });
                        if (values.Length > 5)
                        {
                            worldFileParameters[0] = Convert.ToSingle(values[0], CultureInfo.InvariantCulture);
                            worldFileParameters[1] = Convert.ToSingle(values[1], CultureInfo.InvariantCulture);
                            worldFileParameters[2] = Convert.ToSingle(values[2], CultureInfo.InvariantCulture);
                            worldFileParameters[3] = Convert.ToSingle(values[3], CultureInfo.InvariantCulture);
                            worldFileParameters[4] = Convert.ToSingle(values[4], CultureInfo.InvariantCulture);
                            worldFileParameters[5] = Convert.ToSingle(values[5], CultureInfo.InvariantCulture);
                        }
                    }
                }
            }
            else
            {
                System.Reflection.MethodInfo methodInfo = type.GetMethod("GetWorldFile");
                // The array returned by GeoImage replaces the zeroed one, and its length is not
                // checked here.
                worldFileParameters = (float[])methodInfo.Invoke(loadedGeoRasterWrapper, null);
            }
            return worldFileParameters;
        }

        /// <summary>
        /// Gets the scaled image Bitmap data.
        /// </summary>
        /// <param name="centerX">the center x value</param>
        /// <param name="centerY">the center y value</param>
        /// <param name="width">the width value</param>
        /// <param name="height">the height value</param>
        /// <param name="targetWidth">the target with for scaling</param>
        /// <param name="targetHeight">the target height for scaling</param>
        /// <returns>the Bitmap</returns>
        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.LinkDemand, Name = "FullTrust")]
        public Bitmap GetScaledBitmap(int centerX, int centerY, int width, int height, int targetWidth, int targetHeight)
        {
            Bitmap bitmap;
            if (hasRasterWrapper)
            {
                bitmap = rasterFile.GetScaledBitmap(centerX, centerY, width, height, targetWidth, targetHeight);
            }
            else
            {
                // Six int parameters form an exact signature, so GetMethod matches only the
                // six-int GetScaledBitmap overload.
                Type[] types = new Type[] { typeof(int), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int) };
                object[] parameters = new object[] { centerX, centerY, width, height, targetWidth, targetHeight };
                System.Reflection.MethodInfo methodInfo = type.GetMethod("GetScaledBitmap", types);
                bitmap = (Bitmap)methodInfo.Invoke(loadedGeoRasterWrapper, parameters);
            }
            return bitmap;
        }

        /// <summary>
        /// Get the current raster image's Srid
        /// </summary>
        /// <returns>the image Srid</returns>
        public int GetSrid()
        {
            if (hasRasterWrapper)
            {
                int srid = rasterFile.GetSrid();
                return srid;
            }
            else
            {
                System.Reflection.MethodInfo methodInfo = type.GetMethod("GetSrid");
                return (int)methodInfo.Invoke(loadedGeoRasterWrapper, null);
            }
        }

        /// <summary>
        /// Close the GeoRaster image.
        /// </summary>
        public void Close()
        {
            // The wrapper backend has its own Close, so no finalizer handling is needed there.
            if (hasRasterWrapper)
            {
                rasterFile.Close();
            }
            else
            {
                // The non-public Finalize is called directly so the GeoImage releases its
                // resources now rather than at some later garbage collection.
                System.Reflection.MethodInfo methodInfo = loadedGeoRasterWrapper.GetType().GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

                methodInfo.Invoke(loadedGeoRasterWrapper, null);
                // Must follow the manual Finalize call; without it the runtime would run the
                // finalizer a second time when the object is collected.
                GC.SuppressFinalize(loadedGeoRasterWrapper);
            }
        }
    }
}
