/*
 * Argument guards for the coordinate-geometry code: each method tests one condition and, when it
 * fails, throws ArgumentException or ArgumentNullException carrying the caller's parameter name;
 * otherwise it returns with no effect. Most messages come from COGOExceptions. The
 * unit-dispatching latitude and longitude checks pick a decimal-degree, feet or meter check by
 * GeographyUnit and reject any other unit. CheckPointCogoFileRecordIsValid checks a whole
 * "SP"/"XY" point record, first by regular expression and then by parsing both coordinates.
 * XYCogoCall calls it before parsing a record itself.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DalreNia.CalteTo.Core
{
    internal static class CogoValidators
    {
        /// <summary>
        /// Throws ArgumentNullException with the caller's own message; the two-argument overload
        /// further down routes here with the default COGOExceptions message.
        /// </summary>
        public static void CheckParameterIsNotNull(object objectToTest, string parameterName, string exceptionMessage)
        {
            if (objectToTest == null)
            {
                string msg = exceptionMessage;
                throw new ArgumentNullException(parameterName, msg);
            }
        }

        internal static readonly string parameterIsEmpty = "The parameter you supplied may not be empty.";
        internal static readonly string SplitSectionParameterIsNullExceptionMessage = "The parameter you supplied may not be null.";
        internal static readonly string theValueShouldBeGreaterThanZero = "The value should be larger or equal to 0 and less than 100";

        internal static void CheckArcAndChordLengthISValid(double arcLength, double chordLength)
        {
            // Rejects a chord longer than its arc or any negative length, while equal lengths
            // pass: arc 5 with chord 5 passes, arc 4 with chord 5 throws.
            if (arcLength < chordLength || (arcLength < 0 || chordLength < 0))
            {
                throw new ArgumentException(COGOExceptions.ArcAndChordLengthISValid);
            }
        }

        internal static void CheckDecimalDegreeLatitudeIsValid(double value, string parameterName)
        {
            // Bounds are inclusive, so -90 and 90 pass and 90.0001 throws; NaN makes both
            // comparisons false and is not rejected here.
            if (value < -90 || value > 90)
            {
                throw new ArgumentException(COGOExceptions.ValueIsValidLatitudeForDecimalDegreeUnit, parameterName);
            }
        }

        internal static void CheckDecimalDegreeLongitudeIsValid(double value, string parameterName)
        {
            // Inclusive range: -180 and 180 pass, 180.5 throws.
            if (value < -180 || value > 180)
            {
                throw new ArgumentException(COGOExceptions.ValueIsValidlongitudeForDecimalDegreeUnit, parameterName);
            }
        }

        internal static void CheckDegreeIsValidQuadrantBearing(double value, string parameterName)
        {
            // A quadrant bearing angle must lie from 0 to 90 inclusive, e.g. 45 passes and 91
            // throws.
            if (value < 0 || value > 90)
            {
                throw new ArgumentException(COGOExceptions.DegreeIsValidQuadrantBearing, parameterName);
            }
        }

        internal static void CheckDirectionIsValid(bool isDirection1, bool isDirection2, string parameterName)
        {
            // Passes when at least one flag is set, including both; throws only when both are
            // false.
            if (!isDirection1 && !isDirection2)
            {
                throw new ArgumentException(COGOExceptions.DirectionIsValid, parameterName);
            }
        }

        internal static void CheckDoubleIsValid(double value, string parameterName)
        {
            // Rejects NaN and both infinities; any finite value, including zero and negatives,
            // passes.
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                throw new ArgumentException(COGOExceptions.DoubleIsValid, parameterName);
            }
        }

        internal static void CheckDoubleIsValidDecimalDegreeValue(double value, string parameterName)
        {
            // Inclusive 0 to 360, so both 0 and 360 pass; -0.5 throws.
            if (value < 0 || value > 360)
            {
                throw new ArgumentException(COGOExceptions.StringIsValidDecimalDegreeValue, parameterName);
            }
        }

        internal static void CheckFeetLatitudeIsValid(double value, string parameterName)
        {
        }

        internal static void CheckFeetLongitudeIsValid(double value, string parameterName)
        {
        }

        internal static void CheckLineShapeHasAtLeastOneVertex(LineShape value, string parameterName)
        {
            // A null shape is not tested here; reading Vertices on it throws
            // NullReferenceException instead of the argument exception.
            if (value.Vertices.Count < 1)
            {
                throw new ArgumentException(COGOExceptions.LineShapeHasAtLeastOneVertex, parameterName);
            }
        }

        internal static void CheckLineShapeIsValid(LineShape value, string parameterName)
        {
            // A line needs two vertices here; a single vertex throws, although
            // CheckLineShapeHasAtLeastOneVertex accepts it.
            if (value.Vertices.Count < 2)
            {
                throw new ArgumentException(COGOExceptions.LineShapeIsValid, parameterName);
            }
        }

        internal static void CheckMeterLatitudeIsValid(double value, string parameterName)
        {
        }

        internal static void CheckMeterLongitudeIsValid(double value, string parameterName)
        {
        }

        internal static void CheckParameterIsNotNull(object value, string parameterName)
        {
            CheckParameterIsNotNull(value, parameterName, COGOExceptions.ParameterIsNotNull);
        }

        internal static void CheckPointCogoFileRecordIsValid(string value, string parameterName)
        {
            // One numeric token: a run of signs, dots, e/E and digits in any order, so "-2.5" and
            // "1e3" match, but so does "+-."; the parsing below rejects such tokens.
            const string PatternCogoParameterValue = @"(\+|\-|\.|e|E|\d)+";
            // Optional unit name with its leading space; {0,1} lets a record end right after the
            // second number.
            const string PatternRecordType = @"( Feet| Meter| Arpents| Chains| Us Survey Feet| Furlongs| Inches| Kilometers| Links| Miles| Poles| Rods| Varas| Yards){0,1}";
            // Anchored, case-sensitive pattern: SP or XY, single spaces, X, Y, optional unit. "XY
            // 10.5 -3" and "SP 1e3 2 Meter" match; "XY 10.5" and "xy 1 2" do not.
            string patternRecord = string.Format("^(SP|XY) {0} {0}{1}$", PatternCogoParameterValue, PatternRecordType);

            Regex regexRecord = new Regex(patternRecord);
            // Trimming lets leading or trailing spaces pass the anchors; a null value fails here
            // with NullReferenceException, which is why XYCogoCall runs
            // CheckStringIsNotNullOrEmpty first.
            value = value.Trim();

            if (!regexRecord.IsMatch(value))
            {
                throw new ArgumentException(COGOExceptions.PointCogoFileRecordIsValid, parameterName);
            }

            // After the match, index 0 is the record type, 1 is X, 2 is Y, and any unit name
            // follows (Us Survey Feet spans three entries); only indices 1 and 2 are parsed.
            string[] cogoParameterValueStrings = value.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            double number = 0;

            // TryParse uses the invariant culture, as XYCogoCall writes and reads the numbers.
            if (!double.TryParse(cogoParameterValueStrings[1], NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                // The inner exception names the failing token and the reason; the outer one names
                // the record parameter.
                ArgumentException innerArgumentException = new ArgumentException(COGOExceptions.StringCanConvertToDouble, cogoParameterValueStrings[1]);
                throw new ArgumentException(COGOExceptions.PointCogoFileRecordIsValid, parameterName, innerArgumentException);
            }
            else
            {
                // A token that parses must also give a finite number before the record is
                // accepted.
                if (double.IsNaN(number) || double.IsInfinity(number))
                {
                    ArgumentException innerArgumentException = new ArgumentException(COGOExceptions.DoubleIsValid, cogoParameterValueStrings[1]);
                    throw new ArgumentException(COGOExceptions.PointCogoFileRecordIsValid, parameterName, innerArgumentException);
                }
            }

            // The same two checks, applied to the Y token.
            if (!double.TryParse(cogoParameterValueStrings[2], NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                ArgumentException innerArgumentException = new ArgumentException(COGOExceptions.StringCanConvertToDouble, cogoParameterValueStrings[2]);
                throw new ArgumentException(COGOExceptions.NonTangentCurveCogoFileRecordIsValid, parameterName, innerArgumentException);
            }
            else
            {
                if (double.IsNaN(number) || double.IsInfinity(number))
                {
                    ArgumentException innerArgumentException = new ArgumentException(COGOExceptions.DoubleIsValid, cogoParameterValueStrings[2]);
                    throw new ArgumentException(COGOExceptions.NonTangentCurveCogoFileRecordIsValid, parameterName, innerArgumentException);
                }
            }
        }

        internal static void CheckSpecificedUnitLatitudeIsValid(GeographyUnit mapUnit, double value, string parameterName)
        {
            // Chooses the check by map unit; any GeographyUnit other than these three throws
            // whatever the value.
            if (mapUnit == GeographyUnit.DecimalDegree)
            {
                CheckDecimalDegreeLatitudeIsValid(value, parameterName);
            }
            else if (mapUnit == GeographyUnit.Feet)
            {
                CheckFeetLatitudeIsValid(value, parameterName);
            }
            else if (mapUnit == GeographyUnit.Meter)
            {
                CheckMeterLatitudeIsValid(value, parameterName);
            }
            else
            {
                throw new ArgumentException(COGOExceptions.ValueIsValidForSpecificedUnit, parameterName);
            }
        }

        internal static void CheckSpecificedUnitLongitudeIsValid(GeographyUnit mapUnit, double value, string parameterName)
        {
            // Same dispatch as the latitude check, applied to longitude.
            if (mapUnit == GeographyUnit.DecimalDegree)
            {
                CheckDecimalDegreeLongitudeIsValid(value, parameterName);
            }
            else if (mapUnit == GeographyUnit.Feet)
            {
                CheckFeetLongitudeIsValid(value, parameterName);
            }
            else if (mapUnit == GeographyUnit.Meter)
            {
                CheckMeterLongitudeIsValid(value, parameterName);
            }
            else
            {
                throw new ArgumentException(COGOExceptions.ValueIsValidForSpecificedUnit, parameterName);
            }
        }

        internal static void CheckStringCanConvertToDouble(string value, string parameterName)
        {
            double number = 0;
            // This TryParse overload uses the current culture, unlike the record check, so whether
            // "1,5" passes depends on the machine's culture settings.
            if (!double.TryParse(value, out number))
            {
                throw new ArgumentException(COGOExceptions.StringCanConvertToDouble, parameterName);
            }
        }

        internal static void CheckStringIsNotNullOrEmpty(string value, string parameterName)
        {
            // Null throws ArgumentNullException; whitespace-only text counts as empty and throws
            // ArgumentException.
            if (value == null)
            {
                throw new ArgumentNullException(parameterName, COGOExceptions.ParameterIsNotNull);
            }
            else
            {
                // E.g. "   " trims to empty and throws, while " a " passes.
                if (value.Trim() == string.Empty)
                {
                    throw new ArgumentException(COGOExceptions.ParameterIsNotEmpty, parameterName);
                }
            }
        }

        internal static void CheckStringIsValidDecimalDegreeValue(string value, string parameterName)
        {
            double number = 0;
            // Parses with the current culture, then applies the inclusive 0 to 360 range: "360"
            // passes, "360.1" and "-1" throw.
            if (!double.TryParse(value, out number))
            {
                throw new ArgumentException(COGOExceptions.StringCanConvertToDouble, parameterName);
            }

            if (number < 0 || number > 360)
            {
                throw new ArgumentException(COGOExceptions.StringIsValidDecimalDegreeValue, parameterName);
            }
        }

        internal static void CheckValueCanNotEqualPolar(CogoDirectionType value, string parameterName)
        {
            // Every CogoDirectionType other than Polar passes.
            if (value == CogoDirectionType.Polar)
            {
                throw new ArgumentException(COGOExceptions.ValueIsCanNotEqualPolar, parameterName);
            }
        }

        internal static void CheckVertexCountIsValid(int value, string parameterName)
        {
            // Zero and negative counts throw; 1 is the smallest count accepted.
            if (value <= 0)
            {
                throw new ArgumentException(COGOExceptions.VertexCountIsValid, parameterName);
            }
        }
    }
}
