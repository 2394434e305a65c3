using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace DalreNia.CalteTo.Core
{
#if WindowsMobileCF
    public partial class UnmanagedGeoTiffRasterSource : RasterSource
#else
    [Serializable]
    public partial class UnmanagedGeoTiffRasterSource : RasterSource
#endif
    {
        [Obfuscation(Exclude = true)]
        private Assembly assembly;

        [Obfuscation(Exclude = true)]
        private RectangleShape imageExtent;

        [Obfuscation(Exclude = true)]
        private int imageHeight;

        [Obfuscation(Exclude = true)]
        private string pathFilename;

        [Obfuscation(Exclude = true)]
        private int imageWidth;

        [Obfuscation(Exclude = true)]
        private object loadedTiffWrapper;

        [Obfuscation(Exclude = true)]
        private Type type;

        [Obfuscation(Exclude = true)]
        private WorldFile worldFile;

        [Obfuscation(Exclude = true)]
        private string worldFilePathFilename;

        [Obfuscation(Exclude = true)]
        private bool hasRasterWrapper = false;

#if !WindowsMobileCF
        private static readonly object lockHelperObject = new object();
#endif

        public UnmanagedGeoTiffRasterSource()
            : this(string.Empty)
        {
        }

        public UnmanagedGeoTiffRasterSource(string imagePathFilename)
            : this(imagePathFilename, string.Empty)
        {
        }

        public UnmanagedGeoTiffRasterSource(string imagePathFilename, string worldfilePathFilename)
        {
            pathFilename = imagePathFilename;
            worldFilePathFilename = worldfilePathFilename;
            SetFileInfo();
        }

        public UnmanagedGeoTiffRasterSource(string imagePathFilename, RectangleShape imageExtent)
        {
            pathFilename = imagePathFilename;
            this.imageExtent = imageExtent;
            SetFileInfo();
        }

        public string PathFilename
        {
            get
            {
                return pathFilename;
            }
            set
            {
                pathFilename = value;
                SetFileInfo();
            }
        }

        protected override int GetImageWidthCore()
        {
            return imageWidth;
        }

        protected override int GetImageHeightCore()
        {
            return imageHeight;
        }

        protected override void OpenCore()
        {
            byte[] pathFileByteStream = null;
            if (assembly == null)
            {
                string[] possibleFolders = UnmanagedAssembliesHelper.GetAllPossibleFolders();
                string tiffWrapperAssemblyName = UnmanagedAssembliesHelper.GetTiffWrapperAssemblyName();
                string calteToGeoTiffAssemblyName = UnmanagedAssembliesHelper.GetCalteToGeoTiffAssemblyName();
                string[] possibleFolderAboveSpecifiedVersion = UnmanagedAssembliesHelper.GetAllPossibleFoldersAboveSpecifiedVersion(6);

                string tempFolderString;
                if (IntPtr.Size == 4)
                {
                    tempFolderString = "GeoTiffX86\\";
                }
                else
                {
                    tempFolderString = "GeoTiffX64\\";
                }

                if (possibleFolderAboveSpecifiedVersion != null && possibleFolderAboveSpecifiedVersion.Length > 0)
                {
                    foreach (string tempString in possibleFolderAboveSpecifiedVersion)
                    {
                        if (File.Exists(tempString + tempFolderString + calteToGeoTiffAssemblyName))
                        {
                            hasRasterWrapper = true;
                            break;
                        }
                    }

                    if (hasRasterWrapper)
                    {
                        GeoTiffWrapper.LoadGeoTiffLibrary();
                    }
                }

                if (!hasRasterWrapper)
                {
                    string tempAssemblyName = string.Empty;
                    foreach (string tempString in possibleFolders)
                    {
                        if (File.Exists(tempString + tiffWrapperAssemblyName))
                        {
                            tempAssemblyName = tempString + tiffWrapperAssemblyName;
                            break;
                        }
                    }

                    if (string.IsNullOrEmpty(tempAssemblyName))
                    {
                        throw new FileNotFoundException(string.Format(CultureInfo.InvariantCulture, "Could not find {0} assembly.", tiffWrapperAssemblyName));
                    }

                    assembly = Assembly.LoadFrom(tempAssemblyName);
                    if (IntPtr.Size == 4)
                    {
                        type = assembly.GetType("TiffWrapper.TiffWrapperX86");
                        loadedTiffWrapper = assembly.CreateInstance("TiffWrapper.TiffWrapperX86");
                    }
                    else
                    {
                        type = assembly.GetType("TiffWrapper.TiffWrapperX64");
                        loadedTiffWrapper = assembly.CreateInstance("TiffWrapper.TiffWrapperX64");
                    }
                }
            }

            pathFileByteStream = Encoding.UTF8.GetBytes(pathFilename);

            //  Get the width of the Image
            imageWidth = GetImageWidth(pathFileByteStream);
            //  Get the height of the image
            imageHeight = GetImageHeight(pathFileByteStream);

            pathFileByteStream = null;
            pathFileByteStream = Encoding.UTF8.GetBytes(pathFilename);

            worldFile = GetImageWorldFile(pathFileByteStream);
        }

        protected override void CloseCore()
        {
        }

        protected override GeoImage GetImageCore(RectangleShape worldExtent, int canvasWidth, int canvasHeight)
        {
            Validators.CheckParameterIsNotNull(worldExtent, "worldExtent");

            RectangleShape imageBoundingBox = GetBoundingBox();
            RectangleShape overlapBoundingBox = imageBoundingBox.GetIntersection(worldExtent).GetBoundingBox();

            double overlapUpLeftPointX = overlapBoundingBox.UpperLeftPoint.X;
            double overlapUpLeftPointY = overlapBoundingBox.UpperLeftPoint.Y;
            int currentImageWidth = GetImageWidth();
            int currentImageHeight = GetImageHeight();

            int overlapUpLeftPointXInImage = (int)Math.Round((overlapUpLeftPointX - imageBoundingBox.UpperLeftPoint.X) * currentImageWidth / imageBoundingBox.Width);
            int overlapUpLeftPointYInImage = (int)Math.Round((imageBoundingBox.UpperLeftPoint.Y - overlapUpLeftPointY) * currentImageHeight / imageBoundingBox.Height);
            int overlapWidthInImage = (int)Math.Ceiling(overlapBoundingBox.Width * currentImageWidth / imageBoundingBox.Width);
            int overlapHeightInImage = (int)Math.Ceiling(overlapBoundingBox.Height * currentImageHeight / imageBoundingBox.Height);

            int tempWidthInScreen = 0;
            int tempHeightInScreen = 0;
            if (overlapBoundingBox.Width == worldExtent.Width && overlapBoundingBox.Height == worldExtent.Height)
            {
                tempWidthInScreen = canvasWidth;
                tempHeightInScreen = canvasHeight;
            }
            else
            {
                tempWidthInScreen = (int)Math.Ceiling((overlapBoundingBox.Width * canvasWidth) / worldExtent.Width);
                tempHeightInScreen = (int)Math.Ceiling((overlapBoundingBox.Height * canvasHeight) / worldExtent.Height);
            }

            GeoImage tempImage = null;
            tempImage = GetSmoothImage(overlapUpLeftPointXInImage, overlapUpLeftPointYInImage, overlapWidthInImage, overlapHeightInImage, tempWidthInScreen, tempHeightInScreen);

            return tempImage;
        }

        private GeoImage GetSmoothImage(int screenX, int screenY, int overlapWidth, int overlapHeight, int tempReturnWidth, int tempReturnHeight)
        {
            IntPtr unmanagedBitmapBuffer = IntPtr.Zero;
            byte[] pathFileByteStream = Encoding.UTF8.GetBytes(pathFilename);

            byte[] bitmapBuffer = null;
            GeoImage returnImage = null;
            MemoryStream imageStream = null;
            unmanagedBitmapBuffer = RetrieveImageByteArray(pathFileByteStream, screenX, screenY, overlapWidth, overlapHeight, tempReturnWidth, tempReturnHeight, 1);

            bitmapBuffer = new byte[54 + tempReturnWidth * 4 * tempReturnHeight];
            Marshal.Copy(unmanagedBitmapBuffer, bitmapBuffer, 0, bitmapBuffer.Length);
            FreeImageByteArray(unmanagedBitmapBuffer);
            unmanagedBitmapBuffer = IntPtr.Zero;
            imageStream = new MemoryStream(bitmapBuffer);
            returnImage = new GeoImage(imageStream);

            return returnImage;
        }

        private void SetFileInfo()
        {
            if (string.IsNullOrEmpty(pathFilename))
            {
                pathFilename = string.Empty;
            }
            else
            {
                if (pathFilename.IndexOf(":", StringComparison.CurrentCultureIgnoreCase) == -1)
                {
                    pathFilename = Path.GetFullPath(pathFilename);
                }
            }
        }

        private WorldFile GetImageWorldFile(byte[] filePath)
        {
            WorldFile worldFile = null;

            if (imageExtent != null)
            {
                worldFile = new WorldFile(imageExtent, imageWidth, imageHeight);
            }
            else
            {
                if (string.IsNullOrEmpty(worldFilePathFilename))
                {
                    worldFilePathFilename = pathFilename.Remove(PathFilename.Length - 2, 1) + "w";
                }

                if (File.Exists(worldFilePathFilename))
                {
                    StreamReader worldFileLoader = null;
                    try
                    {
                        worldFileLoader = new StreamReader(worldFilePathFilename);
                        string result = worldFileLoader.ReadToEnd();
                        worldFile = new WorldFile(result);
                    }
                    finally
                    {
                        if (worldFileLoader != null)
                        {
                            worldFileLoader.Close();
                        }
                    }
                }
                else
                {
                    double[] worldExtent = GetWorldExtent(filePath);

                    worldFile = new WorldFile(worldExtent[0], worldExtent[1], worldExtent[2], worldExtent[3], worldExtent[4], worldExtent[5]);
                }
            }

            return worldFile;
        }

        private IntPtr RetrieveImageByteArray(byte[] filePath, int offsetX, int offsetY, int sourceWidth, int sourceHeight, int targetWidth, int targetHeight, int drawingQuality)
        {
            IntPtr unmanagedBitmapBuffer;
            if (hasRasterWrapper)
            {
#if !WindowsMobileCF
                lock (lockHelperObject)
                {
                    unmanagedBitmapBuffer = GeoTiffWrapper.RetrieveImage(pathFilename, offsetX, offsetY, sourceWidth, sourceHeight, targetWidth, targetHeight, drawingQuality);
                }
#endif
            }
            else
            {
#if !WindowsMobileCF
                MethodInfo retrieveImageMethodInfo = type.GetMethod("RetrieveImage");
                object[] promoteToILParameters = new object[] { filePath, offsetX, offsetY, sourceWidth, sourceHeight, targetWidth, targetHeight, drawingQuality };
                unmanagedBitmapBuffer = (IntPtr)retrieveImageMethodInfo.Invoke(loadedTiffWrapper, promoteToILParameters);
#else
                unmanagedBitmapBuffer = TiffWrapper.RetrieveImage(filePath, offsetX, offsetY, sourceWidth, sourceHeight, targetWidth, targetHeight, drawingQuality);
#endif
            }

            return unmanagedBitmapBuffer;
        }

        private int GetImageWidth(byte[] filePath)
        {
            int imageWidth;
            if (hasRasterWrapper)
            {
#if !WindowsMobileCF
                lock (lockHelperObject)
                {
                    imageWidth = GeoTiffWrapper.GetImageWidth(pathFilename);
                }
#endif
            }
            else
            {
#if !WindowsMobileCF
                MethodInfo getWidthMethodInfo = type.GetMethod("GetWidth");
                object[] promoteToILParameters = new object[] { filePath };
                imageWidth = (int)getWidthMethodInfo.Invoke(loadedTiffWrapper, promoteToILParameters);
#else
                imageWidth = TiffWrapper.GetWidth(filePath);
#endif
            }

            return imageWidth;
        }

        private int GetImageHeight(byte[] filePath)
        {
            int imageHeight;
            if (hasRasterWrapper)
            {
#if !WindowsMobileCF
                lock (lockHelperObject)
                {
                    imageHeight = GeoTiffWrapper.GetImageHeight(pathFilename);
                }
#endif
            }
            else
            {
#if !WindowsMobileCF
                MethodInfo getHeightMethodInfo = type.GetMethod("GetHeight");
                object[] promoteToILParameters = new object[] { filePath };
                imageHeight = (int)getHeightMethodInfo.Invoke(loadedTiffWrapper, promoteToILParameters);
#else
                imageHeight = TiffWrapper.GetHeight(filePath);
#endif
            }

            return imageHeight;
        }

        private double[] GetWorldExtent(byte[] filePath)
        {
            double[] worldExtent;
            if (hasRasterWrapper)
            {
#if !WindowsMobileCF
                lock (lockHelperObject)
                {
                    worldExtent = GeoTiffWrapper.GetExtent(pathFilename);
                }
#endif
            }
            else
            {
#if !WindowsMobileCF
                MethodInfo getExtentMethodInfo = type.GetMethod("GetExtent");
                object[] parameters = new object[] { filePath };
                worldExtent = (double[])getExtentMethodInfo.Invoke(loadedTiffWrapper, parameters);
#else
                worldExtent = TiffWrapper.GetExtent(filePath);
#endif
            }

            return worldExtent;
        }

        private void FreeImageByteArray(IntPtr imageByteArray)
        {
            if (hasRasterWrapper)
            {
#if !WindowsMobileCF
                lock (lockHelperObject)
                {
                    GeoTiffWrapper.FreePointer(imageByteArray);
                }
#endif
            }
            else
            {
#if !WindowsMobileCF
                MethodInfo rightMethodInfo = type.GetMethod("FreePointer");
                object[] parameters = new object[] { imageByteArray };
                rightMethodInfo.Invoke(loadedTiffWrapper, parameters);
#else
                TiffWrapper.FreePointer(imageByteArray);
#endif
            }
        }

        protected override RectangleShape GetBoundingBoxCore()
        {
            RectangleShape worldExtent = worldFile.GetBoundingBox(GetImageWidthCore(), GetImageHeightCore());
            return worldExtent;
        }
    }
}
