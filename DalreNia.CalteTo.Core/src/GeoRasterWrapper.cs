/*
 * Binds a native raster library at run time. The library path is resolved once, and
 * LoadGeoRasterLibrary loads it into a shared handle. Each delegate property then looks up a named
 * export in that handle on every access and wraps it as a managed delegate. GetECWDrawImageOnHdc
 * and GetBitmapHdcWrap chain several of these exports to do three things: render a region of an
 * open image into a native bitmap handle, copy that handle into a managed Bitmap scaled to the
 * requested target size, and free the native bitmap through the library. LoadGeoRasterLibrary must
 * run before any property is read, because until then the handle is IntPtr.Zero.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
    internal static class GeoRasterWrapper
    {
        /// <summary>
        /// This is an upper bound, in pixels, on the width and height that GetBitmapHdcWrap uses to
        /// work out the scale it requests; it does not limit the final target size.
        /// </summary>
        private const int MaxImageSize = 500;
        /// <summary>
        /// This static readonly field is set during type initialization, so
        /// NativeMethods.GetDllPath runs once, on first use of the class, and every later load uses
        /// this same path.
        /// </summary>
        private static readonly string wrapperAssemblyPath = GetGeoRasterAssembly();
        private static readonly object multiThreadHelper = new object();

        /// <summary>
        /// This native module handle is shared by all the property getters below. It stays
        /// IntPtr.Zero until LoadGeoRasterLibrary succeeds in setting it.
        /// </summary>
        private static IntPtr wrapperAssemblyPtr = IntPtr.Zero;

        private static string GetGeoRasterAssembly()
        {
            const string name = @"GeoRaster";
            const string description = @"GeoRasterWrapper";

            var dllPath = NativeMethods.GetDllPath(name, description);
            return dllPath;
        }

        /// <summary>
        /// The check runs inside the lock, so concurrent callers load the library at most once
        /// while the handle is still zero; repeated calls after that do nothing.
        /// </summary>
        public static void LoadGeoRasterLibrary()
        {
            lock (multiThreadHelper)
            {
                if (wrapperAssemblyPtr == IntPtr.Zero)
                {
                    wrapperAssemblyPtr = NativeMethods.LoadLibrary(wrapperAssemblyPath);
                }
            }
        }

        /// <summary>
        /// This getter and the ones after it repeat the export lookup on each access. The lock
        /// covers only the lookup and the wrapping; calls through the returned delegate run outside
        /// it. If the lookup yields IntPtr.Zero, Marshal.GetDelegateForFunctionPointer throws
        /// ArgumentNullException.
        /// </summary>
        public static CreateGeoImageFileDelegate CreateGeoImageFile
        {
            get
            {
                lock (multiThreadHelper)
                {
                    var procAddress = NativeMethods.GetProcAddress(wrapperAssemblyPtr, @"CreateGeoImageFile");
                    return Marshal.GetDelegateForFunctionPointer(procAddress, typeof(CreateGeoImageFileDelegate)) as CreateGeoImageFileDelegate;
                }
            }
        }

        public static GetSridDelegate GetSrid
        {
            get
            {
                lock (multiThreadHelper)
                {
                    var procAddress = NativeMethods.GetProcAddress(wrapperAssemblyPtr, @"GetSrid");
                    return Marshal.GetDelegateForFunctionPointer(procAddress, typeof(GetSridDelegate)) as GetSridDelegate;
                }
            }
        }

        /// <summary>
        /// The class is private, and within it this export is used only by GetBitmapHdcWrap.
        /// </summary>
        private static GetBitmapHdcDelegate GetBitmapHdc
        {
            get
            {
                lock (multiThreadHelper)
                {
                    var procAddress = NativeMethods.GetProcAddress(wrapperAssemblyPtr, @"GetBitmapHdc");
                    return Marshal.GetDelegateForFunctionPointer(procAddress, typeof(GetBitmapHdcDelegate)) as GetBitmapHdcDelegate;
                }
            }
        }

        internal static GetWktProjectionDelegate GetWktProjection
        {
            get
            {
                lock (multiThreadHelper)
                {
                    var procAddress = NativeMethods.GetProcAddress(wrapperAssemblyPtr, @"GetWktProjection");
                    return Marshal.GetDelegateForFunctionPointer(procAddress, typeof(GetWktProjectionDelegate)) as GetWktProjectionDelegate;
                }
            }
        }

        /// <summary>
        /// The class is private, and within it this export is used only by GetECWDrawImageOnHdc.
        /// </summary>
        private static ECWDrawImageOnHdcDelegate ECWDrawImageOnHdc
        {
            get
            {
                lock (multiThreadHelper)
                {
                    var procAddress = NativeMethods.GetProcAddress(wrapperAssemblyPtr, @"ECWDrawImageOnHdc");
                    return Marshal.GetDelegateForFunctionPointer(procAddress, typeof(ECWDrawImageOnHdcDelegate)) as ECWDrawImageOnHdcDelegate;
                }
            }
        }

        public static ECWAdjustedDescDelegate ECWAdjustedDesc
        {
            get
            {
                lock (multiThreadHelper)
                {
                    var procAddress = NativeMethods.GetProcAddress(wrapperAssemblyPtr, @"ECWAdjustedDesc");
                    return Marshal.GetDelegateForFunctionPointer(procAddress, typeof(ECWAdjustedDescDelegate)) as ECWAdjustedDescDelegate;
                }
            }
        }

        public static LoadFileDelegate LoadFile
        {
            get
            {
                lock (multiThreadHelper)
                {
                    var procAddress = NativeMethods.GetProcAddress(wrapperAssemblyPtr, @"LoadFile");
                    return Marshal.GetDelegateForFunctionPointer(procAddress, typeof(LoadFileDelegate)) as LoadFileDelegate;
                }
            }
        }

        public static GetWidthDelegate GetWidth
        {
            get
            {
                lock (multiThreadHelper)
                {
                    var procAddress = NativeMethods.GetProcAddress(wrapperAssemblyPtr, @"GetWidth");
                    return Marshal.GetDelegateForFunctionPointer(procAddress, typeof(GetWidthDelegate)) as GetWidthDelegate;
                }
            }
        }

        public static GetHeightDelegate GetHeight
        {
            get
            {
                lock (multiThreadHelper)
                {
                    var procAddress = NativeMethods.GetProcAddress(wrapperAssemblyPtr, @"GetHeight");
                    return Marshal.GetDelegateForFunctionPointer(procAddress, typeof(GetHeightDelegate)) as GetHeightDelegate;
                }
            }
        }

        public static GetWorldFileDelegate GetWorldFile
        {
            get
            {
                lock (multiThreadHelper)
                {
                    var procAddress = NativeMethods.GetProcAddress(wrapperAssemblyPtr, @"GetWorldFile");
                    return Marshal.GetDelegateForFunctionPointer(procAddress, typeof(GetWorldFileDelegate)) as GetWorldFileDelegate;
                }
            }
        }

        public static CloseGeoImageDelegate CloseGeoImage
        {
            get
            {
                lock (multiThreadHelper)
                {
                    var procAddress = NativeMethods.GetProcAddress(wrapperAssemblyPtr, @"CloseGeoImage");
                    return Marshal.GetDelegateForFunctionPointer(procAddress, typeof(CloseGeoImageDelegate)) as CloseGeoImageDelegate;
                }
            }
        }

        public static GetLevelDelegate GetLevel
        {
            get
            {
                lock (multiThreadHelper)
                {
                    var procAddress = NativeMethods.GetProcAddress(wrapperAssemblyPtr, @"GetLevel");
                    return Marshal.GetDelegateForFunctionPointer(procAddress, typeof(GetLevelDelegate)) as GetLevelDelegate;
                }
            }
        }

        /// <summary>
        /// Both bitmap helpers call this to release the native bitmap handle they receive, after
        /// its pixels have been copied into a managed Bitmap.
        /// </summary>
        public static DeleteBitmapObjDelegate DeleteBitmapObj
        {
            get
            {
                lock (multiThreadHelper)
                {
                    var procAddress = NativeMethods.GetProcAddress(wrapperAssemblyPtr, @"DeleteBitmapObj");
                    return Marshal.GetDelegateForFunctionPointer(procAddress, typeof(DeleteBitmapObjDelegate)) as DeleteBitmapObjDelegate;
                }
            }
        }

        /// <summary>
        /// It asks the library for adjusted output dimensions, renders the region (cx, cy, width,
        /// height) at those dimensions, and returns a managed copy resized to targetWidth by
        /// targetHeight. It returns null when the adjustment call reports false.
        /// </summary>
        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        internal static Bitmap GetECWDrawImageOnHdc(IntPtr geoImage, int imageType, int cx, int cy, int width, int height, int targetWidth, int targetHeight)
        {
            Bitmap bitmap = null;

            int adjustedWidth = 0;
            int adjustedHeight = 0;


            // ECWAdjustedDesc fills adjustedWidth and adjustedHeight through its ref parameters.
            // Those values are used only when it returns true; otherwise nothing is rendered and
            // null is returned.
            if (ECWAdjustedDesc(geoImage, imageType, width, height, targetWidth, targetHeight, ref adjustedWidth, ref adjustedHeight))
            {
                IntPtr ptrBitmap = ECWDrawImageOnHdc(geoImage, imageType, cx, cy, width, height, adjustedWidth, adjustedHeight);
                // Image.FromHbitmap makes a GDI+ copy of the bitmap, so the native handle is still
                // owned by the library and must be released separately.
                Bitmap unsizedBitmap = Image.FromHbitmap(ptrBitmap);
                // The rendered size can differ from the target size, so the result is redrawn at
                // exactly targetWidth by targetHeight, and the intermediate Bitmap is then
                // disposed.
                bitmap = new Bitmap(unsizedBitmap, targetWidth, targetHeight);
                unsizedBitmap.Dispose();
                // The native bitmap is freed only after both managed copies have been made from
                // it.
                DeleteBitmapObj(geoImage, imageType, ptrBitmap);
            }
            return bitmap;
        }

        /// <summary>
        /// It picks a scale between the source region and a capped target size, asks the library
        /// which level matches that scale, renders the region at one level below it, and resizes
        /// the result to the target size.
        /// </summary>
        internal static Bitmap GetBitmapHdcWrap(IntPtr geoImage, int imageType, int cx, int cy, int width, int height, int targetWidth, int targetHeight)
        {
            Bitmap bitmap = null;

            // A zero source or target dimension returns null before any native call. This guard
            // also keeps the divisions by width and height below from dividing by zero.
            if (width == 0 || height == 0 || targetWidth == 0 || targetHeight == 0) { return null; }
            // Each requested dimension is the larger of the source and target sizes, capped at
            // MaxImageSize. For example, with a 2000×1000 source and a 256×256 target, the
            // requested size is 500×500.
            int desireWidth = width < targetWidth ? targetWidth : width;
            int desireheight = height < targetHeight ? targetHeight : height;
            desireWidth = desireWidth < MaxImageSize ? desireWidth : MaxImageSize;
            desireheight = desireheight < MaxImageSize ? desireheight : MaxImageSize;
            // Continuing the example, scaleWidth is 500/2000 = 0.25 and scaleHeight is 500/1000 =
            // 0.5.
            double scaleWidth = (1.0 * desireWidth) / width;
            double scaleHeight = (1.0 * desireheight) / height;
            // The larger of the two factors is kept, which is 0.5 in the example. GetLevel
            // receives that value, and its result minus one is the level used for rendering.
            double desireScale = scaleWidth > scaleHeight ? scaleWidth : scaleHeight;
            int level = GetLevel(geoImage, imageType, desireScale) - 1;
            IntPtr ptrBitmap = GetBitmapHdc(geoImage, imageType, cx, cy, width, height, level);
            Bitmap unsizedBitmap = Image.FromHbitmap(ptrBitmap);
            // The same ownership order applies as in GetECWDrawImageOnHdc: copy the native bitmap,
            // resize the copy, dispose the intermediate, and only then free the native bitmap.
            bitmap = new Bitmap(unsizedBitmap, targetWidth, targetHeight);
            unsizedBitmap.Dispose();
            DeleteBitmapObj(geoImage, imageType, ptrBitmap);
            return bitmap;
        }

        /// <summary>
        /// None of these delegate types carries an UnmanagedFunctionPointer attribute, so the
        /// default calling convention and string marshalling apply.
        /// Marshal.GetDelegateForFunctionPointer cannot check a signature against the export, so
        /// each signature must match its export exactly.
        /// </summary>
        public delegate IntPtr CreateGeoImageFileDelegate(string fileName, ref int imageType);
        public delegate bool LoadFileDelegate(IntPtr geoImage, int imageType, string filename);
        public delegate int GetSridDelegate(IntPtr geoImage, int imageType);
        public delegate int GetWidthDelegate(IntPtr geoImage, int imageType);
        public delegate int GetHeightDelegate(IntPtr geoImage, int imageType);
        public delegate int CloseGeoImageDelegate(IntPtr geoImage, int imageType);
        public delegate IntPtr GetWktProjectionDelegate(IntPtr geoImage, int imageType);

        /// <summary>
        /// The ref parameters here and in the getter delegates below carry output values written by
        /// the native side, such as the adjusted width and height, or a rotation, resolution or
        /// coordinate.
        /// </summary>
        public delegate bool ECWAdjustedDescDelegate(IntPtr geoImage, int imageType, int orientWidth, int orientHeight, int destWidth, int destHeight, ref int resultWidth, ref int resultHeight);
        public delegate IntPtr ECWDrawImageOnHdcDelegate(IntPtr geoImage, int imageType, int cx, int cy, int width, int height, int adjustedWidth, int adjustedHeight);
        public delegate IntPtr GetBitmapHdcDelegate(IntPtr geoImage, int imageType, int cx, int cy, int width, int height, int level);
        public delegate int GetLevelDelegate(IntPtr geoImage, int imageType, double scale);
        public delegate void DeleteBitmapObjDelegate(IntPtr geoImage, int imageType, IntPtr picPtr);
        public delegate bool IsFileLoadedDelegate(IntPtr geoImage, int imageType);
        public delegate bool IsLockedDelegate(IntPtr geoImage, int imageType);
        public delegate bool GetYRotateDelegate(IntPtr geoImage, int imageType, ref double rotation);
        public delegate bool GetXRotateDelegate(IntPtr geoImage, int imageType, ref double rotation);
        public delegate bool GetYResolutionDelegate(IntPtr geoImage, int imageType, ref double yResolution);
        public delegate bool GetXResolutionDelegate(IntPtr geoImage, int imageType, ref double xResolution);
        public delegate bool GetYUDelegate(IntPtr geoImage, int imageType, ref double yu);
        public delegate bool GetXUDelegate(IntPtr geoImage, int imageType, ref double xu);
        public delegate bool SetPasswordDelegate(IntPtr geoImage, int imageType, string pwd);
        public delegate bool HasWorldInfoDelegate(IntPtr geoImage, int imageType);
        public delegate int GetMaxLevelDelegate(IntPtr geoImage, int imageType);
        public delegate IntPtr GetWorldFileDelegate(IntPtr geoImage, int imageType);
    }
}
