using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Drawing;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A projection between two coordinate systems given as proj4 strings, computed by the native
    /// PROJ.4 library through Proj4Wrapper (pj_init and pj_transform). The library is loaded with
    /// LoadLibrary, so this class works only where the native Windows PROJ.4 library is installed;
    /// ManagedProj4Projection does the same work in managed code. Geographic coordinates are
    /// decimal degrees.
    /// </summary>
    [Serializable]
    public class Proj4Projection : Projection
    {
        private string internalProjectionParametersString;
        private string externalProjectionParametersString;
        [NonSerialized]
        private IntPtr internalHandle;
        [NonSerialized]
        private IntPtr externalHandle;

        public Proj4Projection()
            : this(string.Empty, string.Empty)
        {
        }

        public Proj4Projection(string internalProjectionParametersString, string externalProjectionParametersString)
        {
            this.internalProjectionParametersString = internalProjectionParametersString;
            this.externalProjectionParametersString = externalProjectionParametersString;
        }

        public string InternalProjectionParametersString
        {
            get { return internalProjectionParametersString; }
            set { internalProjectionParametersString = value; }
        }

        public string ExternalProjectionParametersString
        {
            get { return externalProjectionParametersString; }
            set { externalProjectionParametersString = value; }
        }

        /// <summary>
        /// Turns the WKT of a .prj file (ESRI or OGC flavour) into a proj4 string.
        /// </summary>
        public static string ConvertPrjToProj4(string prjString)
        {
            return WktProj4Converter.Convert(prjString);
        }

        protected override void OpenCore()
        {
            Proj4Wrapper.LoadProj4Library();
            internalHandle = Proj4Wrapper.Init(internalProjectionParametersString);
            externalHandle = Proj4Wrapper.Init(externalProjectionParametersString);
            if (internalHandle == IntPtr.Zero || externalHandle == IntPtr.Zero)
            {
                throw new ArgumentException(ExceptionDescription.ProjectionInitializationError);
            }
        }

        protected override void CloseCore()
        {
            internalHandle = IntPtr.Zero;
            externalHandle = IntPtr.Zero;
        }

        protected override void ConvertToExternalProjectionCore(double[] x, double[] y)
        {
            Convert(internalHandle, externalHandle, IsGeographic(internalProjectionParametersString), IsGeographic(externalProjectionParametersString), x, y);
        }

        protected override void ConvertToInternalProjectionCore(double[] x, double[] y)
        {
            Convert(externalHandle, internalHandle, IsGeographic(externalProjectionParametersString), IsGeographic(internalProjectionParametersString), x, y);
        }

        protected override GeographyUnit GetInternalGeographyUnitCore()
        {
            return Proj4Definition.GetGeographyUnit(internalProjectionParametersString);
        }

        private static bool IsGeographic(string parameters)
        {
            return Proj4Definition.GetGeographyUnit(parameters) == GeographyUnit.DecimalDegree;
        }

        /// <summary>
        /// pj_transform works in radians for geographic systems and reads the arrays by address,
        /// so they are pinned for the call.
        /// </summary>
        private static void Convert(IntPtr source, IntPtr target, bool sourceIsGeographic, bool targetIsGeographic, double[] x, double[] y)
        {
            if (x.Length == 0) return;
            if (sourceIsGeographic)
            {
                for (int i = 0; i < x.Length; i++)
                {
                    x[i] *= DataConst.DEG_TO_RAD;
                    y[i] *= DataConst.DEG_TO_RAD;
                }
            }

            double[] z = new double[x.Length];
            GCHandle xHandle = GCHandle.Alloc(x, GCHandleType.Pinned);
            GCHandle yHandle = GCHandle.Alloc(y, GCHandleType.Pinned);
            GCHandle zHandle = GCHandle.Alloc(z, GCHandleType.Pinned);
            int error;
            try
            {
                error = Proj4Wrapper.Transform(source, target, x.Length, 1, x, y, z);
            }
            finally
            {
                xHandle.Free();
                yHandle.Free();
                zHandle.Free();
            }
            if (error != 0)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The coordinates could not be converted (PROJ.4 error {0}).", error));
            }

            if (targetIsGeographic)
            {
                for (int i = 0; i < x.Length; i++)
                {
                    if (double.IsInfinity(x[i])) continue;
                    x[i] *= DataConst.RAD_TO_DEG;
                    y[i] *= DataConst.RAD_TO_DEG;
                }
            }
        }

        /// <summary>
        /// Reprojects the image through the native raster projection library
        /// (GeoRasterProjectionWrapper), with this projection's proj4 strings.
        /// </summary>
        protected override RasterProjectionResult ConvertToExternalProjectionCore(GeoImage image, RectangleShape imageExtent, RectangleShape targetExtent)
        {
            using (Bitmap bitmap = new Bitmap(image.GetImageStream()))
            {
                return GeoRasterProjectionWrapper.GetRasterProjectionResult(bitmap, imageExtent, internalProjectionParametersString, externalProjectionParametersString, targetExtent);
            }
        }
    }
}
