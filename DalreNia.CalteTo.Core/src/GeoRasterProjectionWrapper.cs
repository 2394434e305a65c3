/*
 * Reprojects a georeferenced bitmap from one coordinate system to another by handing its pixels
 * and world-file parameters to a native library that is loaded at run time.
 * GetRasterProjectionResult derives the source world file from the extent and loads the library.
 * It then calls either the plain native entry point or the one that takes a minimum target extent,
 * and turns the returned planar RGB bytes back into a bitmap. From the world-file values the
 * native call wrote, it computes the output extent and returns the image as TIFF in a GeoImage.
 * The library handle is the shared state: loading, unloading, delegate lookup and each native call
 * are serialized on one lock object.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;


namespace DalreNia.CalteTo.Core
{
    internal static class GeoRasterProjectionWrapper
    {
        /// <summary>
        /// Resolved once, when the type is first used; every later load reuses this path.
        /// </summary>
        private static readonly string wrapperAssemblyPath = NativeMethods.GetDllPath("GeoRasterProjection", "GeoRasterProjectionWrapper");
        private static readonly object multiThreadHelper = new object();
        /// <summary>
        /// Zero means the library is not loaded; load sets it and unload resets it to zero.
        /// </summary>
        private static IntPtr wrapperAssemblyPtr = IntPtr.Zero;
        public static RasterProjectionResult GetRasterProjectionResult(Bitmap sourceBitmap, RectangleShape extent, string sourceProjectionString, string targetProjectionString, RectangleShape targetMinExtent)
        {
            WorldFile worldfile = new WorldFile(extent, sourceBitmap.Width, sourceBitmap.Height);
            // The six values go in the same order used below to rebuild the target WorldFile from
            // targetWorldfileData: horizontal resolution, the two rotation terms, vertical
            // resolution, then upper-left X and Y.
            double[] sourceWorldfileData = new double[6] { worldfile.HorizontalResolution, worldfile.RotationRow, worldfile.RotationColumn, worldfile.VerticalResolution, worldfile.UpperLeftX, worldfile.UpperLeftY };
            // Filled in by the native call with the output world-file values; entries it does not
            // write stay zero.
            double[] targetWorldfileData = new double[6];
            double[] targetMinExentData = null;
            if (targetMinExtent != null)
            {
                // Packed as min X, min Y (taken from the lower-left corner), max X, max Y (taken
                // from the upper-right corner).
                targetMinExentData = new double[4] { targetMinExtent.UpperLeftPoint.X, targetMinExtent.LowerLeftPoint.Y, targetMinExtent.UpperRightPoint.X, targetMinExtent.UpperRightPoint.Y };
            }

            LoadRasterProjectionAssembly();

            Bitmap resultBitmap = null;
            if (targetMinExtent == null)
            {
                resultBitmap = GetProjectedBitmap(sourceBitmap, sourceWorldfileData, sourceProjectionString, targetProjectionString, targetWorldfileData);
            }
            else
            {
                // The property returns null when the loaded library does not export the
                // extent-aware function, so the plain projection runs and the requested minimum
                // extent is not applied.
                if (GetProjectedStreamWithTargetExtent == null)
                {
                    resultBitmap = GetProjectedBitmap(sourceBitmap, sourceWorldfileData, sourceProjectionString, targetProjectionString, targetWorldfileData);
                }
                else
                {
                    resultBitmap = GetProjectedBitmapWithTargetExtent(sourceBitmap, sourceWorldfileData, sourceProjectionString, targetProjectionString, targetWorldfileData, targetMinExentData);
                }
            }

            WorldFile transformedDestInfo = new WorldFile(targetWorldfileData[0], targetWorldfileData[1], targetWorldfileData[2], targetWorldfileData[3], targetWorldfileData[4], targetWorldfileData[5]);
            // The result extent comes from the native world-file values spread over the output
            // pixel size, not from the source extent.
            RectangleShape resultExtent = transformedDestInfo.GetBoundingBox(resultBitmap.Width, resultBitmap.Height);
            MemoryStream memoryStream = new MemoryStream();
            resultBitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Tiff);
            // Only the bitmap is disposed; the encoded TIFF stays in memoryStream, which the
            // returned GeoImage takes.
            resultBitmap.Dispose();

            // The library is released after every call, so the next projection loads it again.
            UnloadRasterProjectionAssembly();

            return new RasterProjectionResult(new GeoImage(memoryStream), resultExtent);
        }

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the handle is set, and the
        /// inner test stops two threads that both saw zero from loading twice.
        /// </summary>
        internal static void LoadRasterProjectionAssembly()
        {
            if (IntPtr.Zero == wrapperAssemblyPtr)
            {
                lock (multiThreadHelper)
                {
                    if (IntPtr.Zero == wrapperAssemblyPtr)
                    {
                        wrapperAssemblyPtr = NativeMethods.LoadLibrary(wrapperAssemblyPath);
                    }
                }
            }
        }

        /// <summary>
        /// Same double check as loading; the handle is cleared inside the lock so a later load sees
        /// zero.
        /// </summary>
        internal static void UnloadRasterProjectionAssembly()
        {
            if (wrapperAssemblyPtr != IntPtr.Zero)
            {
                lock (multiThreadHelper)
                {
                    if (wrapperAssemblyPtr != IntPtr.Zero)
                    {
                        NativeMethods.FreeLibrary(wrapperAssemblyPtr);
                        wrapperAssemblyPtr = IntPtr.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// Width and height start as the source size and are overwritten by the native call with
        /// the output size; the copy then reads width*height*3 bytes, e.g. a 256x128 result gives
        /// 98304 bytes.
        /// </summary>
        internal static Bitmap GetProjectedBitmapWithTargetExtent(Bitmap bitmap, double[] sourceWorldfileData, string sourceProjectionString, string targetProjectionString, double[] targetWorldfileData, double[] targetMinExtent)
        {
            byte[] bitmapInBytes = GetBytesArrayFromBitmap(bitmap);
            IntPtr resultBitmapPtr = IntPtr.Zero;
            int resultBitmapWidth = bitmap.Width;
            int resultBitmapHeight = bitmap.Height;

            // Holding the shared lock keeps native projection calls from running at the same time
            // on different threads.
            lock (multiThreadHelper)
            {
                GetProjectedStreamWithTargetExtent(bitmapInBytes, bitmapInBytes.Length, sourceWorldfileData, sourceProjectionString, targetProjectionString, targetWorldfileData, targetMinExtent, out resultBitmapPtr, ref resultBitmapWidth, ref resultBitmapHeight);
            }

            byte[] resultBitmapInBytes = new byte[resultBitmapWidth * resultBitmapHeight * 3];
            Marshal.Copy(resultBitmapPtr, resultBitmapInBytes, 0, resultBitmapWidth * resultBitmapHeight * 3);

            Bitmap resultBitmap = ConvertBytesArrayToBitmap(resultBitmapInBytes, resultBitmapWidth, resultBitmapHeight);

            return resultBitmap;
        }

        /// <summary>
        /// Same flow as the extent-aware variant, using the native function that takes no minimum
        /// extent.
        /// </summary>
        internal static Bitmap GetProjectedBitmap(Bitmap bitmap, double[] sourceWorldfileData, string sourceProjectionString, string targetProjectionString, double[] targetWorldfileData)
        {
            byte[] bitmapInBytes = GetBytesArrayFromBitmap(bitmap);
            IntPtr resultBitmapPtr = IntPtr.Zero;
            int resultBitmapWidth = bitmap.Width;
            int resultBitmapHeight = bitmap.Height;
            byte[] resultBitmapInBytes;
            Bitmap resultBitmap;

            lock (multiThreadHelper)
            {
                GetProjectedStream(bitmapInBytes, bitmapInBytes.Length, sourceWorldfileData, sourceProjectionString, targetProjectionString, targetWorldfileData, out resultBitmapPtr, ref resultBitmapWidth, ref resultBitmapHeight);
            }

            resultBitmapInBytes = new byte[resultBitmapWidth * resultBitmapHeight * 3];
            Marshal.Copy(resultBitmapPtr, resultBitmapInBytes, 0, resultBitmapWidth * resultBitmapHeight * 3);

            resultBitmap = ConvertBytesArrayToBitmap(resultBitmapInBytes, resultBitmapWidth, resultBitmapHeight);
            return resultBitmap;
        }

        /// <summary>
        /// Builds a planar buffer: all red bytes, then all green, then all blue, row-major within
        /// each plane, with alpha dropped. For a 4x2 bitmap (8 pixels), pixel (1,1) has index 5, so
        /// red lands at 5, green at 13 and blue at 21.
        /// </summary>
        private static byte[] GetBytesArrayFromBitmap(Bitmap bitmap)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;
            int totalPixelCount = width * height;
            byte[] bitmapInBytes = new byte[3 * totalPixelCount];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color color = bitmap.GetPixel(x, y);
                    bitmapInBytes[x + y * width] = color.R;
                    bitmapInBytes[x + y * width + totalPixelCount] = color.G;
                    bitmapInBytes[x + y * width + 2 * totalPixelCount] = color.B;
                }
            }
            return bitmapInBytes;
        }

        /// <summary>
        /// Reverses the planar layout of GetBytesArrayFromBitmap using the dimensions the native
        /// call returned.
        /// </summary>
        private static Bitmap ConvertBytesArrayToBitmap(byte[] bytes, int orientWidth, int orientHeight)
        {
            int totalPixelCount = orientWidth * orientHeight;
            Bitmap bitmap = new Bitmap(orientWidth, orientHeight);
            for (int y = 0; y < orientHeight; y++)
            {
                for (int x = 0; x < orientWidth; x++)
                {
                    Color color = Color.FromArgb(bytes[y * orientWidth + x], bytes[totalPixelCount + y * orientWidth + x], bytes[2 * totalPixelCount + y * orientWidth + x]);
                    // Pure black is treated as no data and becomes transparent, so black pixels
                    // that were real image content also turn transparent.
                    if (color.R == 0 && color.G == 0 && color.B == 0) color = Color.Transparent;
                    bitmap.SetPixel(x, y, color);
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Looks up the export on every access and loads the library first if the handle is zero; a
        /// new delegate is built each time.
        /// </summary>
        private static GetProjectedStreamDelegate GetProjectedStream
        {
            get
            {
                lock (multiThreadHelper)
                {
                    if (wrapperAssemblyPtr == IntPtr.Zero)
                    {
                        LoadRasterProjectionAssembly();
                    }

                    IntPtr proc_addr = NativeMethods.GetProcAddress(wrapperAssemblyPtr, "GetProjectedStream");
                    return Marshal.GetDelegateForFunctionPointer(proc_addr, typeof(GetProjectedStreamDelegate)) as GetProjectedStreamDelegate;
                }
            }
        }

        private static GetProjectedStreamWithTargetExtentDelegate GetProjectedStreamWithTargetExtent
        {
            get
            {
                lock (multiThreadHelper)
                {
                    if (wrapperAssemblyPtr == IntPtr.Zero)
                    {
                        LoadRasterProjectionAssembly();
                    }

                    IntPtr proc_addr = NativeMethods.GetProcAddress(wrapperAssemblyPtr, "GetProjectedStreamWithTargetExtent");
                    // A missing export yields null here, which GetRasterProjectionResult uses to
                    // choose the plain projection.
                    if (proc_addr == IntPtr.Zero)
                    {
                        return null;
                    }
                    return Marshal.GetDelegateForFunctionPointer(proc_addr, typeof(GetProjectedStreamWithTargetExtentDelegate)) as GetProjectedStreamWithTargetExtentDelegate;
                }
            }
        }

        internal delegate int GetTimesDelegate(int x, int y);
        internal delegate int CloseProjectedStreamDelegate(IntPtr mapPtr);

        /// <summary>
        /// LPStr passes the projection strings as null-terminated ANSI text; the out pointer and
        /// the ref width and height carry the output pixels and size back to the managed side.
        /// </summary>
        internal delegate int GetProjectedStreamDelegate(
            byte[] bitmapInBytes,
            int bitmapInBytesLength,
            double[] sourceWorldfileData,
            [MarshalAs(UnmanagedType.LPStr)]string sourceProjectionString,
            [MarshalAs(UnmanagedType.LPStr)]string targetProjectionString,
            double[] targetWorldfileData,
            out IntPtr resultBitmapPtr,
            ref int resultBitmapWidth,
            ref int resultBitmapHeight
        );

        /// <summary>
        /// Same signature as GetProjectedStreamDelegate plus the four-value minimum extent ahead of
        /// the output parameters.
        /// </summary>
        internal delegate int GetProjectedStreamWithTargetExtentDelegate(
           byte[] bitmapInBytes,
           int bitmapInBytesLength,
           double[] sourceWorldfileData,
           [MarshalAs(UnmanagedType.LPStr)]string sourceProjectionString,
           [MarshalAs(UnmanagedType.LPStr)]string targetProjectionString,
           double[] targetWorldfileData,
           double[] targetMinExtent,
           out IntPtr resultBitmapPtr,
           ref int resultBitmapWidth,
           ref int resultBitmapHeight
        );
    }
}
