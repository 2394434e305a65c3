/*
 * Transform rewrites the x, y and z arrays in place through a fixed chain of stages. First the
 * source becomes geodetic radians plus height, then longitudes move to Greenwich, then
 * DatumTransform shifts datums, then longitudes move to the target's prime meridian, and finally
 * the points become the target's coordinates. Every stage skips a point whose x is already
 * HUGE_VAL, so a point dropped early stays dropped to the end. IsTransient alone decides whether a
 * per-point error drops the point or ends the whole call.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Converts coordinates from one Proj4Definition to another the way PROJ.4's pj_transform
    /// does: to geodetic radians through the source's inverse, across the prime meridians and the
    /// datums (through geocentric coordinates and the towgs84 shift), then through the target's
    /// forward. Geographic coordinates are radians here, as in PROJ.4. A point that fails among
    /// several gets positive infinity; a failing single point, or an error that is not one of the
    /// per-point ones, stops the conversion and is returned.
    /// </summary>
    internal static class Proj4Transformer
    {
        /// <summary>
        /// WGS84 ellipsoid values that DatumTransform uses in place of a grid-shift datum's own
        /// ellipsoid.
        /// </summary>
        private const double WGS84_SEMIMAJOR = 6378137.0;
        private const double WGS84_ESQUARED = 0.0066943799901413165;
        /// <summary>
        /// Marks a dropped point; the stages test only x against it, though y is set to it as well.
        /// </summary>
        private const double HUGE_VAL = double.PositiveInfinity;

        // Errors after which PROJ.4 goes on with the next point (pj_transform's transient_error).
        private static readonly int[] transientErrors = new int[] { 14, 15, 17, 18, 19, 20, 27 };

        /// <summary>
        /// Returns 0, or the PROJ.4 error code. z may be null only when neither system is
        /// geocentric and no datum shift needs heights; a zero-height array is used then.
        /// </summary>
        internal static int Transform(Proj4Definition source, Proj4Definition target, double[] x, double[] y, double[] z)
        {
            // x, y and z are read and written in place and must each hold at least count values.
            int count = x.Length;
            if (z == null) z = new double[count];
            int error;

            if (source.IsGeocent)
            {
                if (source.consts.to_meter != 1.0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (x[i] == HUGE_VAL) continue;
                        x[i] *= source.consts.to_meter;
                        y[i] *= source.consts.to_meter;
                    }
                }
                // Uses the source's original ellipsoid (a_orig, es_orig), leaving longitude and
                // latitude in radians and ellipsoidal height in z.
                GeocentricToGeodetic(source.consts.a_orig, source.consts.es_orig, x, y, z);
            }
            else if (!source.IsLatLong)
            {
                for (int i = 0; i < count; i++)
                {
                    if (x[i] == HUGE_VAL) continue;
                    XY projected = new XY();
                    projected.x = x[i];
                    projected.y = y[i];
                    // Reset for each point so that one point's error is not read as the next
                    // point's.
                    error = 0;
                    LP geodetic;
                    try
                    {
                        geodetic = source.Inverse(projected, ref error);
                    }
                    catch (Exception ex)
                    {
                        // Ports without an inverse throw; PROJ.4 reports -17 for them.
                        if (ex is OutOfMemoryException) throw;
                        // Returning here leaves the points before i already converted in place, so
                        // the caller cannot use the arrays after a non-zero result.
                        return -17;
                    }
                    if (error != 0)
                    {
                        // Example: error -20 among five points is transient (20 is listed), so
                        // only this point becomes infinity; the same error on a single point is
                        // returned.
                        if (!IsTransient(error, count)) return error;
                        geodetic.lam = geodetic.phi = HUGE_VAL;
                    }
                    x[i] = geodetic.lam;
                    y[i] = geodetic.phi;
                }
            }

            // from_greenwich is added so that DatumTransform always sees Greenwich-based
            // longitudes; the target's value is subtracted after the datum step.
            if (source.consts.from_greenwich != 0.0)
            {
                for (int i = 0; i < count; i++)
                {
                    if (x[i] != HUGE_VAL) x[i] += source.consts.from_greenwich;
                }
            }

            // A datum error ends the call, even though the projection stages before it have
            // already changed the arrays.
            error = DatumTransform(source, target, x, y, z);
            if (error != 0) return error;

            if (target.consts.from_greenwich != 0.0)
            {
                for (int i = 0; i < count; i++)
                {
                    if (x[i] != HUGE_VAL) x[i] -= target.consts.from_greenwich;
                }
            }

            if (target.IsGeocent)
            {
                // The return code is not checked here, but latitudes beyond the poles already come
                // back as infinity from this call.
                GeodeticToGeocentric(target.consts.a_orig, target.consts.es_orig, x, y, z);
                if (target.consts.fr_meter != 1.0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (x[i] == HUGE_VAL) continue;
                        x[i] *= target.consts.fr_meter;
                        y[i] *= target.consts.fr_meter;
                    }
                }
            }
            else if (!target.IsLatLong)
            {
                // Forward projection follows the same per-point error rule as the inverse stage
                // above.
                for (int i = 0; i < count; i++)
                {
                    if (x[i] == HUGE_VAL) continue;
                    LP geodetic = new LP();
                    geodetic.lam = x[i];
                    geodetic.phi = y[i];
                    error = 0;
                    XY projected = target.Forward(geodetic, ref error);
                    if (error != 0)
                    {
                        if (!IsTransient(error, count)) return error;
                        projected.x = projected.y = HUGE_VAL;
                    }
                    x[i] = projected.x;
                    y[i] = projected.y;
                }
            }
            else if (target.isLongWrapSet)
            {
                // Keeps longitude within [center - π, center + π]; for example, with center 0, x =
                // 3.5 is above π and becomes 3.5 - 2π ≈ -2.783.
                double center = target.consts.long_wrap_center;
                for (int i = 0; i < count; i++)
                {
                    if (x[i] == HUGE_VAL) continue;
                    while (x[i] < center - Math.PI) x[i] += 2 * Math.PI;
                    while (x[i] > center + Math.PI) x[i] -= 2 * Math.PI;
                }
            }
            return 0;
        }

        /// <summary>
        /// Codes 33 and 34 drop the point even when only one point is converted. Any other positive
        /// code, and any error on a single point, is returned. A negative code drops the point only
        /// if its absolute value is in transientErrors.
        /// </summary>
        private static bool IsTransient(int error, int count)
        {
            // Domain and range errors of the math calls always just drop the point.
            if (error == 33 || error == 34) return true;
            if (error > 0 || count == 1) return false;
            return Array.IndexOf(transientErrors, -error) >= 0;
        }

        /// <summary>
        /// pj_compare_datums: same kind, same ellipsoid, same shift.
        /// </summary>
        private static bool IsSameDatum(Proj4Definition source, Proj4Definition target)
        {
            PJconsts s = source.consts;
            PJconsts t = target.consts;
            if (s.datum_type != t.datum_type) return false;
            // The semi-major axis must match exactly, while es may differ by up to 5e-11.
            if (s.a_orig != t.a_orig || Math.Abs(s.es_orig - t.es_orig) > 0.000000000050) return false;
            if (s.datum_type == DatumType.PJD_3PARAM)
            {
                return s.datum_params[0] == t.datum_params[0] && s.datum_params[1] == t.datum_params[1] && s.datum_params[2] == t.datum_params[2];
            }
            if (s.datum_type == DatumType.PJD_7PARAM)
            {
                for (int i = 0; i < 7; i++)
                {
                    if (s.datum_params[i] != t.datum_params[i]) return false;
                }
                return true;
            }
            // Grid lists must match as exact strings, so "a,b" and "a, b" count as different
            // datums.
            if (s.datum_type == DatumType.PJD_GRIDSHIFT) return source.nadgrids == target.nadgrids;
            // Other kinds, such as a plain WGS84 datum, are equal once their kind and ellipsoid
            // match.
            return true;
        }

        /// <summary>
        /// pj_datum_transform. A grid-shift datum is taken as already on WGS84 after its grids;
        /// only the "@null" grid (no shift anywhere) is available, so other grids are skipped when
        /// optional ("@name") and an error (-38) when required.
        /// </summary>
        private static int DatumTransform(Proj4Definition source, Proj4Definition target, double[] x, double[] y, double[] z)
        {
            PJconsts s = source.consts;
            PJconsts t = target.consts;
            // If either side has an unknown datum, no shift is made and the coordinates pass
            // through unchanged.
            if (s.datum_type == DatumType.PJD_UNKNOWN || t.datum_type == DatumType.PJD_UNKNOWN) return 0;
            if (IsSameDatum(source, target)) return 0;

            double sourceA = s.a_orig;
            double sourceEs = s.es_orig;
            double targetA = t.a_orig;
            double targetEs = t.es_orig;

            if (s.datum_type == DatumType.PJD_GRIDSHIFT)
            {
                // Both grid-shift checks run before any point is touched, so a -38 result leaves
                // the arrays as they came in.
                if (!HasOnlyAvailableGrids(source.nadgrids)) return -38;
                sourceA = WGS84_SEMIMAJOR;
                sourceEs = WGS84_ESQUARED;
            }
            if (t.datum_type == DatumType.PJD_GRIDSHIFT)
            {
                if (!HasOnlyAvailableGrids(target.nadgrids)) return -38;
                targetA = WGS84_SEMIMAJOR;
                targetEs = WGS84_ESQUARED;
            }

            bool sourceShift = s.datum_type == DatumType.PJD_3PARAM || s.datum_type == DatumType.PJD_7PARAM;
            bool targetShift = t.datum_type == DatumType.PJD_3PARAM || t.datum_type == DatumType.PJD_7PARAM;
            // The geocentric round trip is needed only when the ellipsoids differ or a towgs84
            // shift applies; otherwise geodetic coordinates carry over as they are.
            if (sourceEs != targetEs || sourceA != targetA || sourceShift || targetShift)
            {
                int error = GeodeticToGeocentric(sourceA, sourceEs, x, y, z);
                // With several points, those beyond the poles are already infinity and are skipped
                // by the steps below, so the conversion goes on.
                if (error != 0 && x.Length == 1) return error;
                // The order matters: the source is first shifted onto WGS84, and only then taken
                // from WGS84 into the target datum.
                if (sourceShift) GeocentricToWgs84(s, x, y, z);
                if (targetShift) GeocentricFromWgs84(t, x, y, z);
                GeocentricToGeodetic(targetA, targetEs, x, y, z);
            }
            return 0;
        }

        private static bool HasOnlyAvailableGrids(string nadgrids)
        {
            // Example: "@conus,null" gives true, because the optional grid is skipped and null is
            // accepted, while "conus" gives false; a null or empty list splits to one empty name
            // and gives true.
            foreach (string grid in (nadgrids ?? string.Empty).Split(','))
            {
                string name = grid.Trim();
                if (name.Length == 0 || name[0] == '@' || name == "null") continue;
                return false;
            }
            return true;
        }

        /// <summary>
        /// pj_geodetic_to_geocentric: radians and height to X, Y, Z in place; a latitude beyond
        /// the poles gives -14 and infinity.
        /// </summary>
        internal static int GeodeticToGeocentric(double a, double es, double[] x, double[] y, double[] z)
        {
            int result = 0;
            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] == HUGE_VAL) continue;
                double latitude = y[i];
                double longitude = x[i];
                // Latitudes up to 0.1% past a pole are clamped to it; for example, 1.5716 is above
                // HALFPI (about 1.5708) but below 1.001 × HALFPI (about 1.5724), so it becomes
                // HALFPI, while 1.6 gives -14.
                if (latitude < -DataConst.HALFPI && latitude > -1.001 * DataConst.HALFPI) latitude = -DataConst.HALFPI;
                else if (latitude > DataConst.HALFPI && latitude < 1.001 * DataConst.HALFPI) latitude = DataConst.HALFPI;
                else if (latitude < -DataConst.HALFPI || latitude > DataConst.HALFPI)
                {
                    result = -14;
                    x[i] = y[i] = HUGE_VAL;
                    continue;
                }
                if (longitude > Math.PI) longitude -= 2 * Math.PI;
                double sinLat = Math.Sin(latitude);
                double cosLat = Math.Cos(latitude);
                // rn is the radius of curvature in the prime vertical at this latitude; the height
                // in z is added to it along the normal.
                double rn = a / Math.Sqrt(1.0 - es * sinLat * sinLat);
                x[i] = (rn + z[i]) * cosLat * Math.Cos(longitude);
                y[i] = (rn + z[i]) * cosLat * Math.Sin(longitude);
                z[i] = (rn * (1 - es) + z[i]) * sinLat;
            }
            return result;
        }

        /// <summary>
        /// pj_geocentric_to_geodetic, by the iteration of the Institut fur Erdmessung, Hannover
        /// (PROJ.4's geocent.c), to 1e-12 in the sine of the latitude.
        /// </summary>
        internal static void GeocentricToGeodetic(double a, double es, double[] x, double[] y, double[] z)
        {
            const double genau = 1.0e-12;
            const double genau2 = genau * genau;
            const int maxiter = 30;
            // b is the semi-minor axis, a·sqrt(1 - es), or just a on a sphere.
            double b = es == 0.0 ? a : a * Math.Sqrt(1 - es);

            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] == HUGE_VAL) continue;
                double X = x[i], Y = y[i], Z = z[i];
                double longitude, latitude, height;
                double P = Math.Sqrt(X * X + Y * Y);
                double RR = Math.Sqrt(X * X + Y * Y + Z * Z);

                // Near the polar axis atan2 is ill-defined, so longitude is set to 0; at the
                // earth's centre the result is latitude π/2 and height -b.
                if (P / a < genau)
                {
                    longitude = 0.0;
                    if (RR / a < genau)
                    {
                        x[i] = 0.0;
                        y[i] = DataConst.HALFPI;
                        z[i] = -b;
                        continue;
                    }
                }
                else
                {
                    longitude = Math.Atan2(Y, X);
                }

                // CT and ST are the sine and cosine of the geocentric latitude, and the lines
                // below give a first estimate of the geodetic latitude from them.
                double CT = Z / RR;
                double ST = P / RR;
                double RX = 1.0 / Math.Sqrt(1.0 - es * (2.0 - es) * ST * ST);
                double CPHI0 = ST * (1.0 - es) * RX;
                double SPHI0 = CT * RX;
                double CPHI, SPHI, SDPHI, RN, RK;
                int iter = 0;
                do
                {
                    iter++;
                    RN = a / Math.Sqrt(1.0 - es * SPHI0 * SPHI0);
                    height = P * CPHI0 + Z * SPHI0 - RN * (1.0 - es * SPHI0 * SPHI0);
                    RK = es * RN / (RN + height);
                    RX = 1.0 / Math.Sqrt(1.0 - RK * (2.0 - RK) * ST * ST);
                    CPHI = ST * (1.0 - RK) * RX;
                    SPHI = CT * RX;
                    SDPHI = SPHI * CPHI0 - CPHI * SPHI0;
                    CPHI0 = CPHI;
                    SPHI0 = SPHI;
                }
                while (SDPHI * SDPHI > genau2 && iter < maxiter);
                // Math.Abs on the cosine keeps the latitude within [-π/2, π/2]; a cosine of zero
                // gives an infinite ratio, and atan turns that into ±π/2.
                latitude = Math.Atan(SPHI / Math.Abs(CPHI));

                x[i] = longitude;
                y[i] = latitude;
                z[i] = height;
            }
        }

        /// <summary>
        /// Geocentric coordinates of the datum to WGS84: a shift, or the seven-parameter
        /// (position vector) similarity.
        /// </summary>
        private static void GeocentricToWgs84(PJconsts datum, double[] x, double[] y, double[] z)
        {
            double[] p = datum.datum_params;
            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] == HUGE_VAL) continue;
                if (datum.datum_type == DatumType.PJD_3PARAM)
                {
                    x[i] += p[0];
                    y[i] += p[1];
                    z[i] += p[2];
                }
                else
                {
                    // The linearized position-vector formula uses p[3] to p[5] directly as small
                    // rotation angles and p[6] as a scale multiplier, so they must already be
                    // radians and a factor near 1.
                    double xOut = p[6] * (x[i] - p[5] * y[i] + p[4] * z[i]) + p[0];
                    double yOut = p[6] * (p[5] * x[i] + y[i] - p[3] * z[i]) + p[1];
                    double zOut = p[6] * (-p[4] * x[i] + p[3] * y[i] + z[i]) + p[2];
                    x[i] = xOut;
                    y[i] = yOut;
                    z[i] = zOut;
                }
            }
        }

        /// <summary>
        /// Reverses GeocentricToWgs84: subtracts the shift, or for seven parameters removes the
        /// translation, divides out the scale and applies the transposed rotation.
        /// </summary>
        private static void GeocentricFromWgs84(PJconsts datum, double[] x, double[] y, double[] z)
        {
            double[] p = datum.datum_params;
            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] == HUGE_VAL) continue;
                if (datum.datum_type == DatumType.PJD_3PARAM)
                {
                    x[i] -= p[0];
                    y[i] -= p[1];
                    z[i] -= p[2];
                }
                else
                {
                    // The transposed rotation is the inverse only to first order in the angles, so
                    // a round trip through both methods returns the point only approximately.
                    double xTmp = (x[i] - p[0]) / p[6];
                    double yTmp = (y[i] - p[1]) / p[6];
                    double zTmp = (z[i] - p[2]) / p[6];
                    x[i] = xTmp + p[5] * yTmp - p[4] * zTmp;
                    y[i] = -p[5] * xTmp + yTmp + p[3] * zTmp;
                    z[i] = p[4] * xTmp - p[3] * yTmp + zTmp;
                }
            }
        }
    }
}
