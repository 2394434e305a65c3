/*
 * Loads the native GeoTiff library once and exposes its exported functions as managed delegates.
 * LoadGeoTiffLibrary stores the module handle that every delegate property and GetExtent pass to
 * GetProcAddress, so it has to run before any of them. One lock object guards both the load and
 * each export lookup, and every property access looks the export up again and builds a new
 * delegate. GetExtent combines two exports: it reads the extent string the native side returns,
 * then hands that pointer back for release.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// class for manipulate geo-tagged image - geotiff.
    /// </summary>
    internal static class GeoTiffWrapper
    {
        /// <summary>
        /// Resolved once during static initialization, before LoadGeoTiffLibrary can read it.
        /// </summary>
        private static readonly string wrapperAssemblyPath = GetGeoTiffAssmeblyName();
        private static readonly object multiThreadLocker = new object();

        private static string GetGeoTiffAssmeblyName()
        {
            return NativeMethods.GetDllPath("GeoTiff");
        }

        private static IntPtr wrapperAssemblyPtr = IntPtr.Zero;
        public static void LoadGeoTiffLibrary()
        {
            // Double-checked: the unlocked test skips the lock once a handle is stored, and the
            // second test inside the lock stops two threads that both saw zero from loading twice.
            if (wrapperAssemblyPtr == IntPtr.Zero)
            {
                lock (multiThreadLocker)
                {
                    if (wrapperAssemblyPtr == IntPtr.Zero)
                    {
                        // If the load yields IntPtr.Zero, the handle stays zero, so a later call
                        // tries again.
                        wrapperAssemblyPtr = NativeMethods.LoadLibrary(wrapperAssemblyPath);
                    }
                }
            }
        }

        public static RetrieveImageDelegate RetrieveImage
        {
            get
            {
                lock (multiThreadLocker)
                {
                    // Callers that invoke this often can keep the returned delegate, since each
                    // property access repeats the lookup and the wrapping under the lock.
                    IntPtr result = NativeMethods.GetProcAddress(wrapperAssemblyPtr, "RetrieveImageByteArray");

                    var function = Marshal.GetDelegateForFunctionPointer(result, typeof(RetrieveImageDelegate)) as RetrieveImageDelegate;

                    return function;
                }
            }
        }

        public static GetImageWidthDelegate GetImageWidth
        {
            get
            {
                lock (multiThreadLocker)
                {
                    IntPtr result = NativeMethods.GetProcAddress(wrapperAssemblyPtr, "GetImageWidth");

                    var function = Marshal.GetDelegateForFunctionPointer(result, typeof(GetImageWidthDelegate)) as GetImageWidthDelegate;

                    return function;
                }
            }
        }

        public static GetImageHeightDelegate GetImageHeight
        {
            get
            {
                lock (multiThreadLocker)
                {
                    IntPtr result = NativeMethods.GetProcAddress(wrapperAssemblyPtr, "GetImageHeight");

                    var function = Marshal.GetDelegateForFunctionPointer(result, typeof(GetImageHeightDelegate)) as GetImageHeightDelegate;

                    return function;
                }
            }
        }

        /// <summary>
        /// Looked up under the export name FreeImageByteArray, which pairs with the
        /// RetrieveImageByteArray export behind RetrieveImage.
        /// </summary>
        public static FreePointerDelegate FreePointer
        {
            get
            {
                lock (multiThreadLocker)
                {
                    IntPtr result = NativeMethods.GetProcAddress(wrapperAssemblyPtr, "FreeImageByteArray");

                    var function = Marshal.GetDelegateForFunctionPointer(result, typeof(FreePointerDelegate)) as FreePointerDelegate;

                    return function;
                }
            }
        }

        private static GetWorldExtentDelegate GetWorldExtent
        {
            get
            {
                lock (multiThreadLocker)
                {
                    IntPtr result = NativeMethods.GetProcAddress(wrapperAssemblyPtr, "GetWorldExtent");

                    var function = Marshal.GetDelegateForFunctionPointer(result, typeof(GetWorldExtentDelegate)) as GetWorldExtentDelegate;

                    return function;
                }
            }
        }

        private static DeleteArrayDelegate DeleteArray
        {
            get
            {
                lock (multiThreadLocker)
                {
                    IntPtr result = NativeMethods.GetProcAddress(wrapperAssemblyPtr, "DeleteArray");

                    var function = Marshal.GetDelegateForFunctionPointer(result, typeof(DeleteArrayDelegate)) as DeleteArrayDelegate;

                    return function;
                }
            }
        }

        /// <summary>
        /// The native string holds six '|'-separated numbers, parsed in the invariant culture:
        /// "0|1|0|0|0|-1" gives {0, 1, 0, 0, 0, -1}. Fewer than six fields throws.
        /// </summary>
        public static double[] GetExtent(string filename)
        {
            double[] results = new double[6];
            // GetWorldExtent is resolved on this call. The returned pointer is read as an ANSI
            // string before DeleteArray releases it, so the managed copy stays valid.
            IntPtr ptr = GetWorldExtent(filename);

            string result = Marshal.PtrToStringAnsi(ptr);
            // Fields past the sixth are ignored, and a field that is not a number in invariant
            // format makes double.Parse throw a FormatException.
            string[] parsed = result.Split(new Char[] { '|' });
            for (int i = 0; i < 6; i++)
            {
                results[i] = double.Parse(parsed[i], CultureInfo.InvariantCulture);
            }

            DeleteArray(ptr);
            return results;
        }

        #region Delegate definition for geo-tiff library

        /// <summary>
        /// These signatures must match the native exports exactly, because
        /// GetDelegateForFunctionPointer relies on the delegate type to describe the call.
        /// </summary>
        public delegate IntPtr RetrieveImageDelegate(string filePath, int offsetX, int offsetY, int sourceWidth, int sourceHeight
                                                   , int targetWidth, int targetHeight, int drawingQuality);

        public delegate int GetImageWidthDelegate(string filePath);

        public delegate int GetImageHeightDelegate(string filePath);

        public delegate void FreePointerDelegate(IntPtr imageByteArray);

        public delegate IntPtr GetWorldExtentDelegate(string filename);

        public delegate void DeleteArrayDelegate(IntPtr str);

        #endregion Delegate definition for geo-tiff library
    }

}
