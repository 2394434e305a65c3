using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Ellipsoidal polar stereographic for one pole, set up by a latitude of true scale (its sign
    /// picks the hemisphere) and the longitude pointing down from the pole. Angles are radians,
    /// distances metres. Like UniversalPolarStereographicProj, each method returns an error code
    /// made of bit flags, 0 when all is well.
    /// </summary>
    internal class PolarStereographicProj
    {
        private const long POLAR_NO_ERROR = 0x0000;
        private const long POLAR_LAT_ERROR = 0x0001;
        private const long POLAR_LON_ERROR = 0x0002;
        private const long POLAR_ORIGIN_LAT_ERROR = 0x0004;
        private const long POLAR_ORIGIN_LON_ERROR = 0x0008;
        private const long POLAR_EASTING_ERROR = 0x0010;
        private const long POLAR_NORTHING_ERROR = 0x0020;
        private const long POLAR_A_ERROR = 0x0040;
        private const long POLAR_INV_F_ERROR = 0x0080;
        private const long POLAR_RADIUS_ERROR = 0x0100;

        private const double PI = 3.14159265358979323;
        private const double PI_OVER_2 = PI / 2.0;
        private const double PI_Over_4 = PI / 4.0;
        private const double TWO_PI = 2.0 * PI;

        /// <summary>
        /// Filled by _Set_PolarStereographic_Parameters, which must run before the conversions.
        /// </summary>
        private double Polar_a;
        private double Polar_f;
        private double es;
        private double es_OVER_2;
        private int Southern_Hemisphere;
        private double mc;
        private double tc;
        private double e4;
        private double Polar_a_mc;
        private double two_Polar_a;
        private double Polar_Origin_Lat;
        private double Polar_Origin_Long;
        private double Polar_False_Easting;
        private double Polar_False_Northing;
        /// <summary>
        /// Distance from the pole to the equator on the grid; the inverse rejects points farther
        /// out.
        /// </summary>
        private double Polar_Delta_Easting;
        private double Polar_Delta_Northing;

        public PolarStereographicProj()
        {
        }

        /// <summary>
        /// Stores the ellipsoid (semi-major axis a, flattening f) and the projection's origin. A
        /// negative latitude of true scale selects the south pole. Nothing is stored when a check
        /// fails.
        /// </summary>
        internal long _Set_PolarStereographic_Parameters(double a, double f, double Latitude_of_True_Scale,
            double Longitude_Down_from_Pole, double False_Easting, double False_Northing)
        {
            double es2, slat, clat, essin, one_PLUS_es, one_MINUS_es, pow_es, temp;
            double inv_f = 1 / f;
            long Error_Code = POLAR_NO_ERROR;

            if (a <= 0.0)
                Error_Code |= POLAR_A_ERROR;
            if ((inv_f < 250) || (inv_f > 350))
                Error_Code |= POLAR_INV_F_ERROR;
            if ((Latitude_of_True_Scale < -PI_OVER_2) || (Latitude_of_True_Scale > PI_OVER_2))
                Error_Code |= POLAR_ORIGIN_LAT_ERROR;
            if ((Longitude_Down_from_Pole < -PI) || (Longitude_Down_from_Pole > TWO_PI))
                Error_Code |= POLAR_ORIGIN_LON_ERROR;

            if (Error_Code == POLAR_NO_ERROR)
            {
                Polar_a = a;
                two_Polar_a = 2.0 * Polar_a;
                Polar_f = f;

                if (Longitude_Down_from_Pole > PI)
                    Longitude_Down_from_Pole -= TWO_PI;
                // The south pole case is computed as the north one with latitude and longitude
                // negated.
                if (Latitude_of_True_Scale < 0)
                {
                    Southern_Hemisphere = 1;
                    Polar_Origin_Lat = -Latitude_of_True_Scale;
                    Polar_Origin_Long = -Longitude_Down_from_Pole;
                }
                else
                {
                    Southern_Hemisphere = 0;
                    Polar_Origin_Lat = Latitude_of_True_Scale;
                    Polar_Origin_Long = Longitude_Down_from_Pole;
                }
                Polar_False_Easting = False_Easting;
                Polar_False_Northing = False_Northing;

                es2 = 2 * Polar_f - Polar_f * Polar_f;
                es = Math.Sqrt(es2);
                es_OVER_2 = es / 2.0;

                // True scale on a parallel: mc and tc are m and t at that parallel. True scale at
                // the pole: e4 gives the pole's scale of 1.
                if (Math.Abs(Math.Abs(Polar_Origin_Lat) - PI_OVER_2) > 1.0e-10)
                {
                    slat = Math.Sin(Polar_Origin_Lat);
                    essin = es * slat;
                    pow_es = Polar_Pow(essin);
                    clat = Math.Cos(Polar_Origin_Lat);
                    mc = clat / Math.Sqrt(1.0 - essin * essin);
                    Polar_a_mc = Polar_a * mc;
                    tc = Math.Tan(PI_Over_4 - Polar_Origin_Lat / 2.0) / pow_es;
                }
                else
                {
                    one_PLUS_es = 1.0 + es;
                    one_MINUS_es = 1.0 - es;
                    e4 = Math.Sqrt(Math.Pow(one_PLUS_es, one_PLUS_es) * Math.Pow(one_MINUS_es, one_MINUS_es));
                }

                // The grid radius of the equator bounds the inverse.
                _Convert_Geodetic_To_PolarStereographic(0, Polar_Origin_Long, out temp, out Polar_Delta_Northing);
                Polar_Delta_Northing = Math.Abs(Polar_Delta_Northing - Polar_False_Northing) + 1.0e-2;
                Polar_Delta_Easting = Polar_Delta_Northing;
            }
            return Error_Code;
        }

        private double Polar_Pow(double EsSin)
        {
            return Math.Pow((1.0 - EsSin) / (1.0 + EsSin), es_OVER_2);
        }

        /// <summary>
        /// Latitude and longitude (radians) to easting and northing. The latitude must be on the
        /// projection's side of the equator; the pole maps to the false origin.
        /// </summary>
        internal long _Convert_Geodetic_To_PolarStereographic(double Latitude, double Longitude, out double Easting, out double Northing)
        {
            double dlam, slat, essin, t, rho, pow_es;
            long Error_Code = POLAR_NO_ERROR;

            Easting = 0.0;
            Northing = 0.0;
            if ((Latitude < -PI_OVER_2) || (Latitude > PI_OVER_2))
                Error_Code |= POLAR_LAT_ERROR;
            if ((Latitude < 0) && (Southern_Hemisphere == 0))
                Error_Code |= POLAR_LAT_ERROR;
            if ((Latitude > 0) && (Southern_Hemisphere == 1))
                Error_Code |= POLAR_LAT_ERROR;
            if ((Longitude < -PI) || (Longitude > TWO_PI))
                Error_Code |= POLAR_LON_ERROR;

            if (Error_Code == POLAR_NO_ERROR)
            {
                if (Math.Abs(Math.Abs(Latitude) - PI_OVER_2) < 1.0e-10)
                {
                    Easting = Polar_False_Easting;
                    Northing = Polar_False_Northing;
                }
                else
                {
                    if (Southern_Hemisphere != 0)
                    {
                        Longitude *= -1.0;
                        Latitude *= -1.0;
                    }
                    dlam = Longitude - Polar_Origin_Long;
                    if (dlam > PI)
                        dlam -= TWO_PI;
                    if (dlam < -PI)
                        dlam += TWO_PI;
                    slat = Math.Sin(Latitude);
                    essin = es * slat;
                    pow_es = Polar_Pow(essin);
                    t = Math.Tan(PI_Over_4 - Latitude / 2.0) / pow_es;

                    // rho is the distance from the pole on the grid.
                    if (Math.Abs(Math.Abs(Polar_Origin_Lat) - PI_OVER_2) > 1.0e-10)
                        rho = Polar_a_mc * t / tc;
                    else
                        rho = two_Polar_a * t / e4;

                    if (Southern_Hemisphere != 0)
                    {
                        Easting = -(rho * Math.Sin(dlam) - Polar_False_Easting);
                        Northing = rho * Math.Cos(dlam) + Polar_False_Northing;
                    }
                    else
                    {
                        Easting = rho * Math.Sin(dlam) + Polar_False_Easting;
                        Northing = -rho * Math.Cos(dlam) + Polar_False_Northing;
                    }
                }
            }
            return Error_Code;
        }

        /// <summary>
        /// Easting and northing to latitude and longitude (radians). Points farther from the pole
        /// than the equator are rejected.
        /// </summary>
        internal long _Convert_PolarStereographic_To_Geodetic(double Easting, double Northing, out double Latitude, out double Longitude)
        {
            double dy, dx, rho, t, PHI, sin_PHI, tempPHI = 0.0, essin, pow_es, delta_radius;
            long Error_Code = POLAR_NO_ERROR;
            double min_easting = Polar_False_Easting - Polar_Delta_Easting;
            double max_easting = Polar_False_Easting + Polar_Delta_Easting;
            double min_northing = Polar_False_Northing - Polar_Delta_Northing;
            double max_northing = Polar_False_Northing + Polar_Delta_Northing;

            Latitude = 0.0;
            Longitude = 0.0;
            if (Easting > max_easting || Easting < min_easting)
                Error_Code |= POLAR_EASTING_ERROR;
            if (Northing > max_northing || Northing < min_northing)
                Error_Code |= POLAR_NORTHING_ERROR;

            if (Error_Code == POLAR_NO_ERROR)
            {
                dy = Northing - Polar_False_Northing;
                dx = Easting - Polar_False_Easting;

                rho = Math.Sqrt(dx * dx + dy * dy);
                delta_radius = Math.Sqrt(Polar_Delta_Easting * Polar_Delta_Easting + Polar_Delta_Northing * Polar_Delta_Northing);
                if (rho > delta_radius)
                    Error_Code |= POLAR_RADIUS_ERROR;

                if (Error_Code == POLAR_NO_ERROR)
                {
                    if ((dy == 0.0) && (dx == 0.0))
                    {
                        Latitude = PI_OVER_2;
                        Longitude = Polar_Origin_Long;
                    }
                    else
                    {
                        if (Southern_Hemisphere != 0)
                        {
                            dy *= -1.0;
                            dx *= -1.0;
                        }

                        if (Math.Abs(Math.Abs(Polar_Origin_Lat) - PI_OVER_2) > 1.0e-10)
                            t = rho * tc / Polar_a_mc;
                        else
                            t = rho * e4 / two_Polar_a;
                        // Fixed-point iteration from the spherical latitude.
                        PHI = PI_OVER_2 - 2.0 * Math.Atan(t);
                        while (Math.Abs(PHI - tempPHI) > 1.0e-10)
                        {
                            tempPHI = PHI;
                            sin_PHI = Math.Sin(PHI);
                            essin = es * sin_PHI;
                            pow_es = Polar_Pow(essin);
                            PHI = PI_OVER_2 - 2.0 * Math.Atan(t * pow_es);
                        }
                        Latitude = PHI;
                        Longitude = Polar_Origin_Long + Math.Atan2(dx, -dy);

                        if (Longitude > PI)
                            Longitude -= TWO_PI;
                        else if (Longitude < -PI)
                            Longitude += TWO_PI;

                        if (Latitude > PI_OVER_2)
                            Latitude = PI_OVER_2;
                        else if (Latitude < -PI_OVER_2)
                            Latitude = -PI_OVER_2;

                        if (Longitude > PI)
                            Longitude = PI;
                        else if (Longitude < -PI)
                            Longitude = -PI;
                    }
                    if (Southern_Hemisphere != 0)
                    {
                        Latitude *= -1.0;
                        Longitude *= -1.0;
                    }
                }
            }
            return Error_Code;
        }
    }
}
