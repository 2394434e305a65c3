/*
 * Reads a geomagnetic coefficient stream into a list of field models and picks the model in force
 * on the sample date. It then builds that date's coefficients by interpolating toward the next
 * model or by extrapolating with the model's own rates. The geodetic position is turned into a
 * geocentric radius and latitude, and SumField runs twice: once on the coefficients and once on
 * their yearly rates. Both results are rotated back to geodetic north, east and down, and the
 * derived elements are written into the caller's DeclinationResult. Declination is returned as
 * decimal degrees; the other elements are formatted strings. The instance keeps no state between
 * calls.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Computes the geomagnetic field at a place and date from a spherical-harmonic main-field
    /// model, such as IGRF-11, given as text in the geomag coefficient (.COF) layout: one or more
    /// models in time order, each a header line
    /// "name epoch maxDegree maxSecularVariationDegree maxAccelerationDegree minYear maxYear minAltitudeKm maxAltitudeKm"
    /// followed by lines "n m g h gDot hDot" of Schmidt semi-normalised coefficients in nT and
    /// nT per year. Between two models the coefficients are interpolated in time; a model whose
    /// secular variation degree is not 0 is extrapolated with its gDot and hDot. Tokens after
    /// these on a line are ignored.
    /// </summary>
    internal class DeclinationCalculation
    {
        /// <summary>
        /// SumField scales degree n by this radius over the geocentric radius, raised to the power
        /// n+2.
        /// </summary>
        private const double ReferenceRadiusInKm = 6371.2;
        /// <summary>
        /// The semi-major axis and flattening of the WGS84 ellipsoid, used only to turn the
        /// geodetic latitude and height into geocentric ones.
        /// </summary>
        private const double Wgs84SemiMajorAxisInKm = 6378.137;
        private const double Wgs84Flattening = 1 / 298.257223563;
        /// <summary>
        /// Converts the elevation in feet to kilometers, which is the unit of the model's altitude
        /// limits and radii.
        /// </summary>
        private const double KilometersPerFoot = 0.0003048;

        /// <summary>
        /// Fills declinationResult with the field elements at the geodetic latitude and longitude
        /// (decimal degrees) and the elevation above the ellipsoid (feet) on the sample date. The
        /// model is read from the stream, which is closed afterwards. A date or an elevation outside
        /// the model's range sets HadError, ErrNum (1 for the date, 2 for the elevation) and
        /// ErrorMsg and leaves the field elements unset.
        /// </summary>
        public void CalculateGeomagneticNorthOffsetInDegree(Stream magneticFieldStream, DateTime sampleDateTime, double latitude, double longitude, float elevationInFeet, ref DeclinationResult declinationResult)
        {
            // If the stream holds no header line, the collection is empty and models[0] throws.
            Collection<FieldModel> models = ReadModels(magneticFieldStream);
            FieldModel firstModel = models[0];
            FieldModel lastModel = models[models.Count - 1];
            // The year range is written before the date check, so the caller can see it even when
            // error 1 is set; for example, 2010 is written as "2010.00".
            declinationResult.MinYear = firstModel.MinYear.ToString("0.00", CultureInfo.InvariantCulture);
            declinationResult.MaxYear = lastModel.MaxYear.ToString("0.00", CultureInfo.InvariantCulture);

            // For example, 1 July 2012 is day 183 of a leap year, which gives 2012 + 182 / 366,
            // about 2012.497.
            double year = GetDecimalYear(sampleDateTime);
            if (year < firstModel.MinYear || year > lastModel.MaxYear)
            {
                SetError(ref declinationResult, 1, string.Format(CultureInfo.InvariantCulture, "The date {0:yyyy-MM-dd} is outside the years {1} to {2} that the magnetic field model covers.", sampleDateTime, declinationResult.MinYear, declinationResult.MaxYear));
                return;
            }

            // The model in force is the first whose last year is after the date; the last model
            // also takes its own last year.
            int index = 0;
            // For example, with models whose MaxYear values are 2010 and 2015, a year of 2010.0
            // moves on to index 1, while 2009.9 stays at index 0.
            while (index < models.Count - 1 && year >= models[index].MaxYear)
            {
                index++;
            }

            FieldModel model = models[index];
            // For example, 1000 feet is 0.3048 km.
            double altitudeInKm = elevationInFeet * KilometersPerFoot;
            // Unlike the year range, the altitude limits come from the chosen model alone.
            declinationResult.MinAltitude = model.MinAltitude.ToString("0.0 km", CultureInfo.InvariantCulture);
            declinationResult.MaxAltitude = model.MaxAltitude.ToString("0.0 km", CultureInfo.InvariantCulture);
            if (altitudeInKm < model.MinAltitude || altitudeInKm > model.MaxAltitude)
            {
                SetError(ref declinationResult, 2, string.Format(CultureInfo.InvariantCulture, "The elevation {0:0.###} km is outside the altitudes {1} to {2} that the magnetic field model covers.", altitudeInKm, declinationResult.MinAltitude, declinationResult.MaxAltitude));
                return;
            }

            int maxDegree;
            double[,] g;
            double[,] h;
            double[,] gDot;
            double[,] hDot;
            // The coefficients are interpolated only when the model has no rates of its own and a
            // later model exists. A last model with a secular variation degree of 0 has all-zero
            // rates, so its coefficients stay constant.
            if (model.MaxSecularVariationDegree == 0 && index < models.Count - 1)
            {
                FieldModel nextModel = models[index + 1];
                // GetG and GetH give 0 above a model's own degree, so a term that only one of the
                // two models has ramps in or out linearly.
                maxDegree = Math.Max(model.MaxDegree, nextModel.MaxDegree);
                // For example, epochs 2005 and 2010 give a span of 5; g going from 100 to 110 then
                // gives a gDot of 2 and a g of 105 at 2007.5.
                double span = nextModel.Epoch - model.Epoch;
                g = new double[maxDegree + 1, maxDegree + 1];
                h = new double[maxDegree + 1, maxDegree + 1];
                gDot = new double[maxDegree + 1, maxDegree + 1];
                hDot = new double[maxDegree + 1, maxDegree + 1];
                // Degree 0 has no term, so row 0 stays zero.
                for (int n = 1; n <= maxDegree; n++)
                {
                    for (int m = 0; m <= n; m++)
                    {
                        gDot[n, m] = (nextModel.GetG(n, m) - model.GetG(n, m)) / span;
                        hDot[n, m] = (nextModel.GetH(n, m) - model.GetH(n, m)) / span;
                        g[n, m] = model.GetG(n, m) + gDot[n, m] * (year - model.Epoch);
                        h[n, m] = model.GetH(n, m) + hDot[n, m] * (year - model.Epoch);
                    }
                }
            }
            else
            {
                maxDegree = model.MaxDegree;
                // These are the model's own arrays and are only read. Rates above
                // MaxSecularVariationDegree are zero, because ReadModels fills only those up to
                // it.
                gDot = model.GDot;
                hDot = model.HDot;
                g = new double[maxDegree + 1, maxDegree + 1];
                h = new double[maxDegree + 1, maxDegree + 1];
                for (int n = 1; n <= maxDegree; n++)
                {
                    for (int m = 0; m <= n; m++)
                    {
                        // For example, g of 100 at epoch 2010 with a gDot of 2 gives 105 at
                        // 2012.5.
                        g[n, m] = model.G[n, m] + gDot[n, m] * (year - model.Epoch);
                        h[n, m] = model.H[n, m] + hDot[n, m] * (year - model.Epoch);
                    }
                }
            }

            // Geodetic latitude and height to geocentric radius and latitude on the WGS84 ellipsoid.
            double latitudeInRadian = latitude * Math.PI / 180;
            // e squared = f(2 - f). At latitude 0, primeVerticalRadius is the semi-major axis, z
            // is 0, the radius is that axis plus the height, and the geocentric latitude is 0.
            double eccentricitySquared = Wgs84Flattening * (2 - Wgs84Flattening);
            double sinLatitude = Math.Sin(latitudeInRadian);
            double primeVerticalRadius = Wgs84SemiMajorAxisInKm / Math.Sqrt(1 - eccentricitySquared * sinLatitude * sinLatitude);
            double p = (primeVerticalRadius + altitudeInKm) * Math.Cos(latitudeInRadian);
            double z = (primeVerticalRadius * (1 - eccentricitySquared) + altitudeInKm) * sinLatitude;
            double radius = Math.Sqrt(p * p + z * z);
            double geocentricLatitude = Math.Asin(z / radius);

            // The series is linear in its coefficients, so summing it over the rates at the same
            // position gives the yearly change of each component.
            double[] field = SumField(g, h, maxDegree, radius, geocentricLatitude, longitude * Math.PI / 180);
            double[] change = SumField(gDot, hDot, maxDegree, radius, geocentricLatitude, longitude * Math.PI / 180);

            // The geocentric north and down components are turned to the geodetic ones.
            double psi = geocentricLatitude - latitudeInRadian;
            // At the equator psi is 0 and the components pass through unchanged.
            double x = field[0] * Math.Cos(psi) - field[2] * Math.Sin(psi);
            double y = field[1];
            double zDown = field[0] * Math.Sin(psi) + field[2] * Math.Cos(psi);
            double xDot = change[0] * Math.Cos(psi) - change[2] * Math.Sin(psi);
            double yDot = change[1];
            double zDownDot = change[0] * Math.Sin(psi) + change[2] * Math.Cos(psi);

            double horizontal = Math.Sqrt(x * x + y * y);
            double total = Math.Sqrt(horizontal * horizontal + zDown * zDown);
            // These are the time derivatives of the vector lengths, v·v̇ / |v|, taken on the
            // horizontal and total vectors.
            double horizontalDot = (x * xDot + y * yDot) / horizontal;
            double totalDot = (x * xDot + y * yDot + zDown * zDownDot) / total;
            // The derivative of atan2(y, x) is (x·ẏ - y·ẋ) / H², converted from radians to
            // degrees. The next line applies the same rule to atan2(zDown, H).
            double declinationDot = (x * yDot - y * xDot) / (horizontal * horizontal) * 180 / Math.PI;
            double inclinationDot = (horizontal * zDownDot - zDown * horizontalDot) / (total * total) * 180 / Math.PI;

            // y is the east component, so an easterly declination is positive.
            declinationResult.Declination = Math.Atan2(y, x) * 180 / Math.PI;
            declinationResult.DecChangeYear = FormatMinutesPerYear(declinationDot);
            declinationResult.Inclination = FormatDegreesMinutes(Math.Atan2(zDown, horizontal) * 180 / Math.PI);
            declinationResult.IncChangeYear = FormatMinutesPerYear(inclinationDot);
            declinationResult.HIntensity = new HField { HIntens = FormatNanoTesla(horizontal), XComponent = FormatNanoTesla(x), YComponent = FormatNanoTesla(y) };
            declinationResult.HChangeYear = new HField { HIntens = FormatNanoTeslaPerYear(horizontalDot), XComponent = FormatNanoTeslaPerYear(xDot), YComponent = FormatNanoTeslaPerYear(yDot) };
            declinationResult.VIntensity = FormatNanoTesla(zDown);
            declinationResult.VChangeYear = FormatNanoTeslaPerYear(zDownDot);
            declinationResult.TotalIntens = FormatNanoTesla(total);
            declinationResult.TotIntensChangeYear = FormatNanoTeslaPerYear(totalDot);
        }

        /// <summary>
        /// Sums the spherical-harmonic series and returns the geocentric north, east and down
        /// components in nT (or nT per year for rate coefficients).
        /// </summary>
        private static double[] SumField(double[,] g, double[,] h, int maxDegree, double radius, double geocentricLatitude, double longitude)
        {
            // theta is the colatitude, measured from the north pole.
            double theta = Math.PI / 2 - geocentricLatitude;
            double cosTheta = Math.Cos(theta);
            // At a pole the east component is taken as its limit along the given longitude.
            double sinTheta = Math.Max(Math.Sin(theta), 1e-10);

            // Gauss-normalised associated Legendre functions and their theta derivatives, scaled
            // to Schmidt semi-normalisation below.
            double[,] legendre = new double[maxDegree + 1, maxDegree + 1];
            double[,] legendreDerivative = new double[maxDegree + 1, maxDegree + 1];
            // This seeds both recurrences; legendreDerivative[0, 0] stays 0.
            legendre[0, 0] = 1;
            for (int n = 1; n <= maxDegree; n++)
            {
                for (int m = 0; m <= n; m++)
                {
                    if (n == m)
                    {
                        // The diagonal recurrence; the derivative follows from the product rule.
                        // At n = 1, m = 1 it uses the seed at [0, 0].
                        legendre[n, m] = sinTheta * legendre[n - 1, m - 1];
                        legendreDerivative[n, m] = sinTheta * legendreDerivative[n - 1, m - 1] + cosTheta * legendre[n - 1, m - 1];
                    }
                    else
                    {
                        // For n = 1 the factor k is 0 and there is no term two rows below, so
                        // P(1,0) is cos theta. The check m <= n - 2 skips column n - 1, which the
                        // row two below does not have. For example, n = 2, m = 0 gives k = 1/3 and
                        // P = cos²theta - 1/3.
                        double k = n > 1 ? ((n - 1) * (n - 1) - m * m) / (double)((2 * n - 1) * (2 * n - 3)) : 0;
                        double twoBelow = n > 1 && m <= n - 2 ? legendre[n - 2, m] : 0;
                        double twoBelowDerivative = n > 1 && m <= n - 2 ? legendreDerivative[n - 2, m] : 0;
                        legendre[n, m] = cosTheta * legendre[n - 1, m] - k * twoBelow;
                        legendreDerivative[n, m] = cosTheta * legendreDerivative[n - 1, m] - sinTheta * legendre[n - 1, m] - k * twoBelowDerivative;
                    }
                }
            }

            double radial = 0;
            double south = 0;
            double east = 0;
            // The running product of (2n-1)/n gives the zonal Schmidt factor: 1 at n = 1, 1.5 at n
            // = 2, 2.5 at n = 3.
            double schmidtZonal = 1;
            for (int n = 1; n <= maxDegree; n++)
            {
                // This ratio is 1 when the radius equals the reference radius.
                double ratio = Math.Pow(ReferenceRadiusInKm / radius, n + 2);
                schmidtZonal *= (2 * n - 1) / (double)n;
                double schmidt = schmidtZonal;
                for (int m = 0; m <= n; m++)
                {
                    if (m > 0)
                    {
                        // Each step in m multiplies by sqrt((n-m+1)/(n+m)); the extra 2 at m = 1
                        // adds the square root of 2 of semi-normalisation. At n = 1, m = 1 the
                        // factor is sqrt(2/2) = 1.
                        schmidt *= Math.Sqrt((n - m + 1) * (m == 1 ? 2 : 1) / (double)(n + m));
                    }

                    double cosMLongitude = Math.Cos(m * longitude);
                    double sinMLongitude = Math.Sin(m * longitude);
                    double p = schmidt * legendre[n, m];
                    double dp = schmidt * legendreDerivative[n, m];
                    double term = g[n, m] * cosMLongitude + h[n, m] * sinMLongitude;
                    // These accumulate the outward radial sum, the southward theta sum and the
                    // east sum, with the east sum not yet divided by sin theta.
                    radial += (n + 1) * ratio * term * p;
                    south -= ratio * term * dp;
                    east += ratio * m * (g[n, m] * sinMLongitude - h[n, m] * cosMLongitude) * p;
                }
            }

            // North is the negated south sum and down is the negated radial sum. The east sum is
            // divided by the floored sinTheta here, once after the loop.
            return new[] { -south, east / sinTheta, -radial };
        }

        private static Collection<FieldModel> ReadModels(Stream magneticFieldStream)
        {
            Collection<FieldModel> models = new Collection<FieldModel>();
            // Disposing the reader also closes the stream the caller passed in.
            using (StreamReader reader = new StreamReader(magneticFieldStream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // The line is split on spaces and tabs, so blank lines give no tokens and are
                    // skipped.
                    string[] tokens = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (tokens.Length == 0)
                    {
                        continue;
                    }

                    int n;
                    // A line that starts with an integer is a coefficient line of the most recent
                    // header. A coefficient line before any header, or one with an n or m above
                    // that model's degree, throws.
                    if (int.TryParse(tokens[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
                    {
                        FieldModel model = models[models.Count - 1];
                        int m = int.Parse(tokens[1], CultureInfo.InvariantCulture);
                        model.G[n, m] = ParseDouble(tokens[2]);
                        model.H[n, m] = ParseDouble(tokens[3]);
                        // The rates are read only when the line has at least six tokens and n is
                        // within the secular variation degree; otherwise they stay 0.
                        if (tokens.Length > 5 && n <= model.MaxSecularVariationDegree)
                        {
                            model.GDot[n, m] = ParseDouble(tokens[4]);
                            model.HDot[n, m] = ParseDouble(tokens[5]);
                        }
                    }
                    else
                    {
                        // Header tokens 0 and 4, the name and the acceleration degree, are not
                        // stored.
                        models.Add(new FieldModel(ParseDouble(tokens[1]), int.Parse(tokens[2], CultureInfo.InvariantCulture), int.Parse(tokens[3], CultureInfo.InvariantCulture), ParseDouble(tokens[5]), ParseDouble(tokens[6]), ParseDouble(tokens[7]), ParseDouble(tokens[8])));
                    }
                }
            }

            return models;
        }

        private static double GetDecimalYear(DateTime dateTime)
        {
            // 1 January gives the whole year; 31 December of a leap year gives the year plus
            // 365/366.
            int daysInYear = DateTime.IsLeapYear(dateTime.Year) ? 366 : 365;
            return dateTime.Year + (dateTime.DayOfYear - 1) / (double)daysInYear;
        }

        private static void SetError(ref DeclinationResult declinationResult, int errorNumber, string message)
        {
            declinationResult.HadError = true;
            declinationResult.ErrNum = errorNumber;
            declinationResult.ErrorMsg = message;
        }

        private static double ParseDouble(string text)
        {
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static string FormatDegreesMinutes(double degrees)
        {
            // Rounding to whole minutes first turns 10.9999° into 660 minutes, shown as "11° 0'"
            // rather than "10° 60'". A value that rounds to 0 minutes gets no minus sign.
            long totalMinutes = (long)Math.Round(Math.Abs(degrees) * 60);
            string sign = degrees < 0 && totalMinutes > 0 ? "-" : string.Empty;
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}° {2}'", sign, totalMinutes / 60, totalMinutes % 60);
        }

        private static string FormatMinutesPerYear(double degreesPerYear)
        {
            // For example, 0.1 degree per year is shown as "6.0' per year".
            return string.Format(CultureInfo.InvariantCulture, "{0:0.0}' per year", degreesPerYear * 60);
        }

        private static string FormatNanoTesla(double value)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:0.0} nT", value);
        }

        private static string FormatNanoTeslaPerYear(double value)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:0.0} nT per year", value);
        }

        /// <summary>
        /// One model of the coefficient file: its epoch, degrees, validity and coefficients.
        /// </summary>
        private class FieldModel
        {
            public FieldModel(double epoch, int maxDegree, int maxSecularVariationDegree, double minYear, double maxYear, double minAltitude, double maxAltitude)
            {
                Epoch = epoch;
                MaxDegree = maxDegree;
                MaxSecularVariationDegree = maxSecularVariationDegree;
                MinYear = minYear;
                MaxYear = maxYear;
                MinAltitude = minAltitude;
                MaxAltitude = maxAltitude;
                // Each array is indexed [n, m] and sized maxDegree + 1 square; only the cells with
                // m <= n are used.
                G = new double[maxDegree + 1, maxDegree + 1];
                H = new double[maxDegree + 1, maxDegree + 1];
                GDot = new double[maxDegree + 1, maxDegree + 1];
                HDot = new double[maxDegree + 1, maxDegree + 1];
            }

            public double Epoch { get; private set; }
            public int MaxDegree { get; private set; }
            public int MaxSecularVariationDegree { get; private set; }
            public double MinYear { get; private set; }
            public double MaxYear { get; private set; }
            public double MinAltitude { get; private set; }
            public double MaxAltitude { get; private set; }
            public double[,] G { get; private set; }
            public double[,] H { get; private set; }
            public double[,] GDot { get; private set; }
            public double[,] HDot { get; private set; }

            public double GetG(int n, int m)
            {
                // A degree above this model's MaxDegree gives 0, so that two models of different
                // degree can be interpolated.
                return n <= MaxDegree ? G[n, m] : 0;
            }

            public double GetH(int n, int m)
            {
                return n <= MaxDegree ? H[n, m] : 0;
            }
        }
    }
}
