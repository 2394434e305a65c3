/*
 * Converts between geodetic coordinates and Universal Polar Stereographic easting/northing,
 * covering only the polar caps. The public methods take and return degrees and report success as a
 * bool, while the internal underscore methods work in radians and return a bit-flag error code in
 * which 0 means success. Both directions hand the actual math to a fresh PolarStereographicProj
 * configured from this instance's ellipsoid and origin fields. Each conversion call overwrites the
 * origin latitude field, and each successful forward call also overwrites the stored easting and
 * northing fields. Set_UniversalPolarStereographic_Parameters changes the ellipsoid used by every
 * later call.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    internal class UniversalPolarStereographicProj
    {
        public UniversalPolarStereographicProj()
        {
        }

        /// <summary>
        /// The error codes are distinct bits, so several faults can be ORed into one result; for
        /// example, a bad axis and a bad flattening together give 32 | 64 = 96.
        /// </summary>
        private const uint UniversalPolarStereographic_NO_ERROR = (0);
        private const uint UniversalPolarStereographic_LAT_ERROR = (1);
        private const uint UniversalPolarStereographic_LON_ERROR = (2);
        private const uint UniversalPolarStereographic_HEMISPHERE_ERROR = (4);
        private const uint UniversalPolarStereographic_EASTING_ERROR = (8);
        private const uint UniversalPolarStereographic_NORTHING_ERROR = (16);
        private const uint UniversalPolarStereographic_A_ERROR = (32);
        private const uint UniversalPolarStereographic_INV_F_ERROR = (64);
        private const double PI = (3.14159265358979323);
        private const double PI_OVER = (1.5707963267948966);
        private const double MAX_LAT = PI_OVER;

        /// <summary>
        /// Used as the projection's origin latitude, with its sign flipped to negative for the
        /// southern hemisphere.
        /// </summary>
        private const double MAX_ORIGIN_LAT = (1.4157155848011311);
        private const double MIN_NORTH_LAT = (1.4573499254152653); // (83.5 * PI / 180.0);
        private const double MIN_SOUTH_LAT = -(1.387536755335492); // -(79.5 * PI / 180.0);
        /// <summary>
        /// Inclusive bounds that the inverse conversion checks on both the easting and the
        /// northing.
        /// </summary>
        private const double MIN_EAST_NORTH = 0.0;
        private const double MAX_EAST_NORTH = 4000000.0;

        /// <summary>
        /// Ellipsoid defaults, replaced only when Set_UniversalPolarStereographic_Parameters finds
        /// no error.
        /// </summary>
        private double UniversalPolarStereographic_a = (6378137.000); /* Semi-major axis of ellipsoid in meters  */
        private double UniversalPolarStereographic_f = (0.0033528106647474805); /* Flattening of ellipsoid (WGS84)          */
        /// <summary>
        /// The forward conversion adds these offsets after projecting, while the inverse conversion
        /// passes them straight to the projection.
        /// </summary>
        private double UniversalPolarStereographic_False_Easting = (2000000.0);  /* Easting/X at False Origin     */
        private double UniversalPolarStereographic_False_Northing = (2000000.0); /* Northing/Y at False Origin    */
        private double UniversalPolarStereographic_Origin_Latitude = MAX_ORIGIN_LAT;/* Latitude of origin in radians */
        private double UniversalPolarStereographic_Origin_Longitude = 0.0;/* Longitude of origin in radians*/
        /// <summary>
        /// Zero offsets given to the projection in the forward direction, so the 2,000,000 m false
        /// origin is added only once.
        /// </summary>
        private double false_easting = 0.0;
        private double false_northing = 0.0;

        /// <summary>
        /// Hold the most recent forward result.
        /// </summary>
        private double UniversalPolarStereographic_Easting = (0.0);        /* easting (x) in meters          */
        private double UniversalPolarStereographic_Northing = (0.0);       /* northing (y) in meters         */

        /* Universal_Polar_Stereographic ERROR CODES

            UniversalPolarStereographic_NO_ERROR                =          0 
            UniversalPolarStereographic_LAT_ERROR               =          1  
            UniversalPolarStereographic_LON_ERROR               =          2  
            UniversalPolarStereographic_HEMISPHERE_ERROR        =          4 
            UniversalPolarStereographic_EASTING_ERROR           =          8  
            UniversalPolarStereographic_NORTHING_ERROR          =          16  
            UniversalPolarStereographic_A_ERROR                 =          32  
            UniversalPolarStereographic_INV_F_ERROR             =          64
        */

        internal long Set_UniversalPolarStereographic_Parameters(double a, double f)
        {
            // Flattening is checked through its inverse; f = 0 gives an infinite inv_f, which
            // fails the 250–350 range test below.
            double inv_f = 1 / f;
            long Error_Code = 0;

            if (a <= 0.0)
            { /* Semi-major axis must be greater than zero */
                Error_Code |= (32); /* a error */
            }
            // For example, f = 0.0033528106647474805 gives an inv_f of about 298, which passes
            // this check.
            if ((inv_f < 250) || (inv_f > 350))
                Error_Code |= (64); /* inv_f error */
            // If either check fails, the stored a and f stay unchanged, and the caller learns
            // which check failed from the returned bits.
            if (Error_Code == 0)
            { /* no errors */
                UniversalPolarStereographic_a = a;
                UniversalPolarStereographic_f = f;
            } /* end of if */
            return Error_Code;

        }
        internal void Get_UniversalPolarStereographic_Parameters(out double a, out double f)
        {
            a = UniversalPolarStereographic_a;
            f = UniversalPolarStereographic_f;
        }
        public bool ConvertGeodeticToUniversalPolarStereographic(double Latitude, double Longitude, out char Hemisphere, out double Easting, out double Northing)
        {
            bool retVal = false;
            // The internal conversion expects radians, so the degree inputs are converted here
            // first.
            double lat = HelpFunction.Degree2Radian(Latitude);
            double lon = HelpFunction.Degree2Radian(Longitude);
            long res = _Convert_Geodetic_To_UniversalPolarStereographic(lat, lon, out Hemisphere, out Easting, out Northing);

            // Any nonzero bit means failure, and on failure the outputs keep the defaults set
            // inside the internal method: 'N', 0, 0.
            if (res == 0)
            {
                retVal = true;
            }
            return retVal;
        }

        internal long _Convert_Geodetic_To_UniversalPolarStereographic(double Latitude, double Longitude, out char Hemisphere, out double Easting, out double Northing)
        {
            double polarStereographicEastnig;
            double polarStereographicNorthing;
            long Error_Code = (UniversalPolarStereographic_NO_ERROR);

            // The outputs are assigned before validation so that they hold defined values even
            // when an error is returned.
            Easting = 0.0;
            Northing = 0.0;
            Hemisphere = 'N';

            // Latitude must lie within ±π/2 radians.
            if ((Latitude < -MAX_LAT) || (Latitude > MAX_LAT))
            { /* Latitude outside of valid range (-90 to 90) */
                Error_Code |= (UniversalPolarStereographic_LAT_ERROR);
            }
            // Only the polar caps are accepted: a southern latitude must be at or below
            // MIN_SOUTH_LAT, and a northern one (including exactly 0) at or above MIN_NORTH_LAT.
            // For example, 80°N is about 1.396 rad, which is below 1.457, so it sets LAT_ERROR.
            if ((Latitude < 0.0) && (Latitude > MIN_SOUTH_LAT))
                Error_Code |= (UniversalPolarStereographic_LAT_ERROR);
            if ((Latitude >= 0.0) && (Latitude < MIN_NORTH_LAT))
                Error_Code |= (UniversalPolarStereographic_LAT_ERROR);
            // The accepted longitude range is −π to 2π radians.
            if ((Longitude < -System.Math.PI) || (Longitude > (2 * System.Math.PI)))
            { /* Longitude outside of valid range (-180 to 360) */
                Error_Code |= (UniversalPolarStereographic_LON_ERROR);
            }
            if (Error_Code == (UniversalPolarStereographic_NO_ERROR))
            { /* no errors */


                // The sign of the latitude picks the hemisphere letter and the sign of the origin
                // latitude, which together decide which pole the projection is centred on.
                if (Latitude < 0)
                {
                    UniversalPolarStereographic_Origin_Latitude = -MAX_ORIGIN_LAT;
                    Hemisphere = 'S';
                }
                else
                {
                    UniversalPolarStereographic_Origin_Latitude = MAX_ORIGIN_LAT;
                    Hemisphere = 'N';
                }

                // A new projection is built on every call, so it always uses the current a and f.
                PolarStereographicProj projection = new PolarStereographicProj();
                projection._Set_PolarStereographic_Parameters(UniversalPolarStereographic_a,
                     UniversalPolarStereographic_f,
                     UniversalPolarStereographic_Origin_Latitude,
                     UniversalPolarStereographic_Origin_Longitude,
                     false_easting, false_northing);

                projection._Convert_Geodetic_To_PolarStereographic(Latitude, Longitude, out polarStereographicEastnig, out polarStereographicNorthing);

                // Shift the raw projected coordinates by the 2,000,000 m false origin.
                UniversalPolarStereographic_Easting = UniversalPolarStereographic_False_Easting + polarStereographicEastnig;
                UniversalPolarStereographic_Northing = UniversalPolarStereographic_False_Northing + polarStereographicNorthing;

                Easting = UniversalPolarStereographic_Easting;
                Northing = UniversalPolarStereographic_Northing;
            }
            return Error_Code;
        }
        public bool ConvertUniversalPolarStereographicToGeodetic(char Hemisphere, double Easting, double Northing, out double Latitude, out double Longitude)
        {
            Latitude = 0.0;
            Longitude = 0.0;
            double lat;
            double lon;
            bool retVal = false;
            // The internal result is converted back to degrees only on success, so a failed call
            // returns 0, 0.
            long res = _Convert_UniversalPolarStereographic_To_Geodetic(Hemisphere, Easting, Northing, out lat, out lon);
            if (res == 0)
            {
                retVal = true;
            }
            if (retVal)
            {
                Latitude = HelpFunction.Radian2Degree(lat);
                Longitude = HelpFunction.Radian2Degree(lon);
            }
            return retVal;
        }

        /// <summary>
        /// Validation runs before the projection, and the resulting latitude is checked again
        /// afterwards against the polar bands.
        /// </summary>
        internal long _Convert_UniversalPolarStereographic_To_Geodetic(char Hemisphere, double Easting, double Northing, out double Latitude, out double Longitude)
        {
            long Error_Code = (UniversalPolarStereographic_NO_ERROR);
            Latitude = 0.0;
            Longitude = 0.0;
            // The hemisphere must be exactly 'N' or 'S'; a lowercase letter sets HEMISPHERE_ERROR.
            if ((Hemisphere != 'N') && (Hemisphere != 'S'))
                Error_Code |= (UniversalPolarStereographic_HEMISPHERE_ERROR);
            if ((Easting < MIN_EAST_NORTH) || (Easting > MAX_EAST_NORTH))
                Error_Code |= (UniversalPolarStereographic_EASTING_ERROR);
            if ((Northing < MIN_EAST_NORTH) || (Northing > MAX_EAST_NORTH))
                Error_Code |= (UniversalPolarStereographic_NORTHING_ERROR);
            // The origin latitude is set from the hemisphere even if other checks have failed; if
            // the hemisphere is invalid, it keeps the value from the previous call.
            if (Hemisphere == 'N')
            {
                UniversalPolarStereographic_Origin_Latitude = (double)(MAX_ORIGIN_LAT);
            }
            if (Hemisphere == 'S')
            {
                UniversalPolarStereographic_Origin_Latitude = (double)(-MAX_ORIGIN_LAT);
            }

            // The projection runs only when all input checks have passed, and in this direction it
            // is given the false origin directly.
            if (Error_Code == (UniversalPolarStereographic_NO_ERROR))
            {

                PolarStereographicProj projection = new PolarStereographicProj();
                projection._Set_PolarStereographic_Parameters(UniversalPolarStereographic_a,
                   UniversalPolarStereographic_f,
                   UniversalPolarStereographic_Origin_Latitude,
                   UniversalPolarStereographic_Origin_Longitude,
                   UniversalPolarStereographic_False_Easting,
                   UniversalPolarStereographic_False_Northing);

                // Latitude and Longitude come back in radians; the public wrapper converts them to
                // degrees.
                projection._Convert_PolarStereographic_To_Geodetic(Easting, Northing, out Latitude, out Longitude);

                // A point that lies inside the valid easting/northing range can still fall outside
                // the polar caps, for example at 80°N, and that case is reported as LAT_ERROR.
                if ((Latitude < 0.0) && (Latitude > MIN_SOUTH_LAT))
                    Error_Code |= (UniversalPolarStereographic_LAT_ERROR);
                if ((Latitude >= 0.0) && (Latitude < MIN_NORTH_LAT))
                    Error_Code |= (UniversalPolarStereographic_LAT_ERROR);
            }
            return Error_Code;
        }
    }
}
