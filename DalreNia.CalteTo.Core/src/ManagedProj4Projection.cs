using System;
using System.Globalization;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A projection between two coordinate systems given as proj4 strings, computed by the
    /// library's own managed port of PROJ.4 (no native library). Geographic coordinates are
    /// decimal degrees; projected ones are in the units of their system.
    /// </summary>
    [Serializable]
    public class ManagedProj4Projection : Projection
    {
        private const string sphericalMercatorParametersString = "+proj=merc +a=6378137 +b=6378137 +lat_ts=0 +lon_0=0 +x_0=0 +y_0=0 +k=1 +units=m +nadgrids=@null +wktext +no_defs";

        private string internalProjectionParametersString;
        private string externalProjectionParametersString;
        [NonSerialized]
        private Proj4Definition internalDefinition;
        [NonSerialized]
        private Proj4Definition externalDefinition;

        public ManagedProj4Projection()
            : this(string.Empty, string.Empty)
        {
        }

        public ManagedProj4Projection(string internalProjectionParametersString, string externalProjectionParametersString)
        {
            this.internalProjectionParametersString = internalProjectionParametersString;
            this.externalProjectionParametersString = externalProjectionParametersString;
        }

        /// <summary>
        /// The proj4 string of the data's own system.
        /// </summary>
        public string InternalProjectionParametersString
        {
            get { return internalProjectionParametersString; }
            set { internalProjectionParametersString = value; }
        }

        /// <summary>
        /// The proj4 string of the system the data is shown in.
        /// </summary>
        public string ExternalProjectionParametersString
        {
            get { return externalProjectionParametersString; }
            set { externalProjectionParametersString = value; }
        }

        /// <summary>
        /// The proj4 string of an EPSG code, or an empty string for a code the list lacks.
        /// </summary>
        public static string GetEpsgParametersString(int epsgSrid)
        {
            return ProjectionBaseData.GetEpsgDefinition(epsgSrid);
        }

        /// <summary>
        /// The proj4 string of an ESRI code, or an empty string for a code the list lacks.
        /// </summary>
        public static string GetEsriParametersString(int esriSrid)
        {
            return ProjectionBaseData.GetEsriDefinition(esriSrid);
        }

        /// <summary>
        /// Longitude and latitude on WGS 84 (EPSG:4326).
        /// </summary>
        public static string GetWgs84ParametersString()
        {
            return GetEpsgParametersString(4326);
        }

        /// <summary>
        /// The spherical Mercator of web maps (EPSG:3857).
        /// </summary>
        public static string GetSphericalMercatorParametersString()
        {
            return sphericalMercatorParametersString;
        }

        /// <summary>
        /// The spherical Mercator that Google Maps tiles use.
        /// </summary>
        public static string GetGoogleMapParametersString()
        {
            return sphericalMercatorParametersString;
        }

        protected override void OpenCore()
        {
            internalDefinition = Proj4Definition.Create(internalProjectionParametersString);
            externalDefinition = Proj4Definition.Create(externalProjectionParametersString);
        }

        protected override void CloseCore()
        {
            internalDefinition = null;
            externalDefinition = null;
        }

        protected override void ConvertToExternalProjectionCore(double[] x, double[] y)
        {
            Convert(internalDefinition, externalDefinition, x, y);
        }

        protected override void ConvertToInternalProjectionCore(double[] x, double[] y)
        {
            Convert(externalDefinition, internalDefinition, x, y);
        }

        protected override GeographyUnit GetInternalGeographyUnitCore()
        {
            return Proj4Definition.GetGeographyUnit(internalProjectionParametersString);
        }

        private static void Convert(Proj4Definition source, Proj4Definition target, double[] x, double[] y)
        {
            if (source.IsLatLong)
            {
                for (int i = 0; i < x.Length; i++)
                {
                    x[i] *= DataConst.DEG_TO_RAD;
                    y[i] *= DataConst.DEG_TO_RAD;
                }
            }

            int error = Proj4Transformer.Transform(source, target, x, y, null);
            if (error != 0)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The coordinates could not be converted (PROJ.4 error {0}).", error));
            }

            if (target.IsLatLong)
            {
                for (int i = 0; i < x.Length; i++)
                {
                    if (double.IsInfinity(x[i])) continue;
                    x[i] *= DataConst.RAD_TO_DEG;
                    y[i] *= DataConst.RAD_TO_DEG;
                }
            }
        }
    }
}
