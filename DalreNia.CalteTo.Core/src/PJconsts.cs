using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Plain holder of projection settings. The fields are internal and unchecked, so whoever fills
    /// them must keep related values consistent, such as a with es or to_meter with fr_meter.
    /// </summary>
    internal class PJconsts
    {
        #region Fields

        /// <summary>
        /// Starts empty rather than null. paras and datum_params stay null until assigned.
        /// </summary>
        internal string descr = string.Empty;
        internal Dictionary<string, string> paras;    /* Initial setup strings */
        internal bool over;    /* Over-range flag */
        internal int geoc;   /* Geocentric latitude flag */
        internal bool isLatlong;   /* proj=latlong ... not really a projection at all */
        internal bool isGeocent;   /* proj=geocent ... not really a projection at all */

        internal double a;  	/* major axis or radius if es==0 */
        internal double a_orig;  /* major axis before any +proj related adjustment */
        internal double es_orig; /* es before any +proj related adjustment */
        internal double es;	/* first  eccentricity */
        internal double e;	/* first  eccentricity */
        internal double ra;  	/* 1/A, used in fwd sphere  */

        internal double one_es;
        internal double rone_es;

        internal double lam0, phi0;	/* central longitude, latitude */
        internal double x0, y0;	/* easting and northing */
        internal double k0;		/* general scaling factor */

        internal double to_meter;		/* cartesian scaling */
        internal double fr_meter;		/* cartesian scaling inverse  */

        internal DatumType datum_type;/* PJD_UNKNOWN/3PARAM/7PARAM/GRIDSHIFT/WGS84 */
        internal double[] datum_params;   /* parameters for 3PARAM and 7PARAM */

        internal double from_greenwich; /* prime meridian */

        internal double long_wrap_center;/* 0.0 for -180 to 180, actually in radians */
        #endregion Fields
    }
}
