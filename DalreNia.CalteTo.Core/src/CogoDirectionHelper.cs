/*
 * Converts compass directions between four angle conventions (north azimuth, south azimuth,
 * quadrant bearing and polar), including compass-point words, and between four angle units
 * (decimal degrees, degrees-minutes-seconds, gradians and radians). It also computes great-circle
 * destinations and bearings from longitude/latitude points. Every type conversion goes through a
 * north-azimuth value in decimal degrees, so unit conversion to degrees must happen before type
 * conversion. Directions travel as strings: quadrant bearings are split into a first letter, a
 * middle angle and a last letter, and are rebuilt as "prefix angle suffix". No state is shared;
 * all methods are static and pure apart from the exceptions the validators raise.
 */
using System;
using System.Linq;

namespace DalreNia.CalteTo.Core
{
    ///<summary>
    /// CogoDirectionHelper provides operations for manipulating direction in COGO features. COGO direction is defined by the direction type, direction unit and direction value.
    ///</summary>
    public static class CogoDirectionHelper
    {
        #region Public Methods

        ///<summary>
        /// Calculate and return the destination point from a given point to another according to provided distance and bearing angle.
        ///</summary>
        ///<param name="startPoint">Start point from which starts to calculate the destination point.</param>
        ///<param name="bearingInDegree">The bearing angle based on the start point along which to measure the distance to destination point.</param>
        ///<param name="distance">Distance between start point and destination point.</param>
        ///<param name="distanceUnit">Unit of distance.</param>
        ///<returns>Return the destination point.</returns>
        public static PointShape CalculateDestination(PointShape startPoint, double bearingInDegree, double distance, DistanceUnit distanceUnit)
        {
            // Spherical-trigonometry destination formula: the bearing and the start coordinates (X
            // as longitude, Y as latitude, in degrees) are turned into radians before use.
            double bearing = Conversion.ConvertToRadian(bearingInDegree);
            // The distance is converted to kilometres so that dividing by CogoConsts.EarthRadius
            // gives the angle subtended at the earth's centre; the radius constant must be in
            // kilometres for this ratio to be correct.
            distance = Conversion.ConvertMeasureUnits(distance, distanceUnit, DistanceUnit.Kilometer);
            double angularDistanceInRadian = distance / CogoConsts.EarthRadius;

            // Y is used as latitude and X as longitude, so startPoint is expected in geographic
            // degrees, not projected units.
            double latitude = Conversion.ConvertToRadian(startPoint.Y);
            double longitude = Conversion.ConvertToRadian(startPoint.X);

            // Destination latitude from sin(lat2) = sin(lat1)·cos(d) +
            // cos(lat1)·sin(d)·cos(bearing), where d is the angular distance.
            double destinationLatitude = Math.Asin(Math.Sin(latitude) * Math.Cos(angularDistanceInRadian) + Math.Cos(latitude) * Math.Sin(angularDistanceInRadian) * Math.Cos(bearing));

            // Atan2 here gives the change in longitude and handles every quadrant, including
            // bearings due east or west.
            double destinationLongitude = longitude + Math.Atan2(Math.Sin(bearing) * Math.Sin(angularDistanceInRadian) * Math.Cos(latitude), Math.Cos(angularDistanceInRadian) - Math.Sin(latitude) * Math.Sin(destinationLatitude));
            // Wraps the longitude into the range [-π, π) so results never exceed ±180°; for
            // example 190° becomes (190 + 540) mod 360 − 180 = −170°.
            destinationLongitude = (destinationLongitude + 3 * Math.PI) % (2 * Math.PI) - Math.PI;

            // The result is built as (longitude, latitude), which matches the X/Y order read from
            // startPoint.
            return new PointShape(Conversion.ConvertToDegree(destinationLongitude), Conversion.ConvertToDegree(destinationLatitude));
        }

        ///<summary>
        /// Convert direction unit from degree to any other direction unit.
        ///</summary>
        ///<param name="fromDirectionInDegree">Direction in unit degree to convert.</param>
        ///<param name="toDirectionUnit">Target direction unit to which to convert.</param>
        ///<returns>Return the direction text in the target direction unit after conversion.</returns>
        ///<exception cref="ArgumentException">Throws exception when the given parameter doesn't valid.</exception>
        public static string ConvertDirectionUnitFromDegree(double fromDirectionInDegree, CogoDirectionUnit toDirectionUnit)
        {
            // Rejects values such as NaN or infinity before any formatting takes place.
            CogoValidators.CheckDoubleIsValid(fromDirectionInDegree, "fromAngleInDegree");
            string result = string.Empty;
            // The result is always text: degrees-minutes-seconds (DMS) is formatted as "d-m-s",
            // and the other units use double.ToString with the current culture.
            switch (toDirectionUnit)
            {
                case CogoDirectionUnit.DegreesMinutesSeconds:
                    result = DegreeToDMS(fromDirectionInDegree);
                    break;
                case CogoDirectionUnit.Gradians:
                    result = Conversion.ConvertToGradian(fromDirectionInDegree).ToString();
                    break;
                case CogoDirectionUnit.Radians:
                    result = Conversion.ConvertToRadian(fromDirectionInDegree).ToString();
                    break;
                case CogoDirectionUnit.DecimalDegrees:
                    result = fromDirectionInDegree.ToString();
                    break;
                // An unrecognised target unit falls through and returns an empty string rather
                // than throwing.
                default:
                    break;
            }
            return result;
        }

        ///<summary>
        /// Convert direction between direction type and direction unit. When converting, the direction type and direction unit must be considered.
        ///</summary>
        ///<param name="fromDirection">The source direction to convert.</param>
        ///<param name="fromDirectionType">The source direction type.</param>
        ///<param name="fromDirectionUnit">The source direction unit.</param>
        ///<param name="toDirectionType">The target direction type.</param>
        ///<param name="toDirectionUnit">The target direction unit.</param>
        ///<returns>Return the direction after the conversion.</returns>
        public static string ConvertDirectionUnit(string fromDirection, CogoDirectionType fromDirectionType, CogoDirectionUnit fromDirectionUnit, CogoDirectionType toDirectionType, CogoDirectionUnit toDirectionUnit)
        {
            // The null check comes first because every branch below calls Trim or Substring on
            // fromDirection.
            CogoValidators.CheckParameterIsNotNull(fromDirection, "directionValue");

            // When both type and unit already match, the text is returned exactly as given, with
            // no parsing or normalising.
            if (fromDirectionType == toDirectionType && fromDirectionUnit == toDirectionUnit) return fromDirection;

            if (fromDirectionType == toDirectionType)
            {
                // With the type unchanged only the unit has to be converted, so a quadrant bearing
                // is split into its letters and angle and only the angle is converted.
                DirectionInfo directionInfo = GetDirectionInfo(fromDirection, fromDirectionType);
                string directionText = ConvertDirectionUnit(directionInfo.directionValue, fromDirectionUnit, toDirectionUnit);
                // A non-quadrant type leaves prefix null, so the bare converted value is returned;
                // a quadrant bearing is rebuilt with spaces, for example "N 45-30-0 E" to decimal
                // degrees gives "N 45.5 E".
                return !string.IsNullOrEmpty(directionInfo.prefix) ? string.Format("{0} {1} {2}", directionInfo.prefix, directionText, directionInfo.suffix) : directionText;
            }
            else
            {
                string prefix = "";
                string surfix = "";
                // The path for a type change is: angle in the source unit → decimal degrees →
                // ConvertDirectionType (which always works in degrees) → target unit, with
                // quadrant letters peeled off and put back around each step.
                string direction = fromDirection.Trim();
                // Any non-empty starting value marks a non-compass direction, so non-quadrant
                // types always take the numeric path below; only a quadrant bearing can reset it.
                string notCompass = "not compass type";  // N or S or E or W,check if the direction is a compass
                if (fromDirectionType == CogoDirectionType.QuadrantBearing)
                {
                    // All direction letters in either case are removed; if nothing is left, the
                    // input was a compass word such as "NE" or "SSW".
                    notCompass = direction.Replace("N", "").Trim();
                    notCompass = notCompass.Replace("S", "").Trim();
                    notCompass = notCompass.Replace("E", "").Trim();
                    notCompass = notCompass.Replace("W", "").Trim();
                    notCompass = notCompass.Replace("n", "").Trim();
                    notCompass = notCompass.Replace("s", "").Trim();
                    notCompass = notCompass.Replace("e", "").Trim();
                    notCompass = notCompass.Replace("w", "").Trim();
                    if (notCompass.Trim() != "")
                    {
                        // For a numeric quadrant bearing such as "N 45-30-0 E", the first and last
                        // characters are the letters and the trimmed middle "45-30-0" is the angle
                        // to convert.
                        prefix = direction.Substring(0, 1);
                        surfix = direction.Substring(direction.Length - 1, 1);
                        direction = direction.Substring(1, direction.Length - 2).Trim();
                    }
                }
                double degree = 0;
                // A compass word has no numeric angle, so it skips unit conversion; it is passed
                // as-is to ConvertDirectionType, which expands it through ConvertFromCompass.
                if (notCompass!="")
                {
                    degree = ConvertDirectionUnitToDegree(direction, fromDirectionUnit);
                }
                // Quadrant bearings are rebuilt around the angle in degrees, for example "N 45.5
                // E", because ConvertFromQuadrantBearing expects the letters in place.
                if (fromDirectionType== CogoDirectionType.QuadrantBearing)
                {
                    if(notCompass!="")
                    {
                        direction = string.Format("{0} {1} {2}", prefix, degree, surfix);
                    }
                }
                else
                {
                    // For the other types the angle is now plain decimal-degree text, which is
                    // what ConvertFromNorthAzimuth, ConvertFromSouthAzimuth and ConvertFromPolar
                    // parse.
                    direction = degree.ToString();
                }
                // From here on direction holds the target type, still in decimal degrees.
                direction = ConvertDirectionType(direction, fromDirectionType, toDirectionType);

                // ConvertFromNorthAzimuth writes bearings without spaces, such as "S45E", so the
                // first and last characters are the letters and the middle is the angle; for
                // example azimuth 135 gives prefix "S", angle "45", suffix "E".
                if (toDirectionType == CogoDirectionType.QuadrantBearing)
                {
                    prefix = direction.Substring(0, 1);
                    surfix = direction.Substring(direction.Length - 1, 1);
                    direction = direction.Substring(1, direction.Length - 2).Trim();
                }

                // The angle is decimal-degree text at this point, so it can be parsed and
                // converted into the target unit.
                direction = ConvertDirectionUnitFromDegree(double.Parse(direction), toDirectionUnit);
                if (toDirectionType == CogoDirectionType.QuadrantBearing)
                {
                    // The letters are put back with single spaces, for example "S 45 E" or "S
                    // 45-0-0 E".
                    direction = string.Format("{0} {1} {2}", prefix, direction, surfix);
                }
                return direction;
            }
        }

        ///<summary>
        /// Convert direction unit from one direction unit to another direction unit.
        ///</summary>
        ///<returns>Return direction after the conversion of direction unit.</returns>
        public static string ConvertDirectionUnit(string fromDirection, CogoDirectionUnit fromDirectionUnit, CogoDirectionUnit toDirectionUnit)
        {
            // Dispatches on the source unit; each helper converts straight to the target unit, and
            // when source and target match the helper returns the input value as given.
            CogoValidators.CheckParameterIsNotNull(fromDirection, "direction");
            string direction = string.Empty;
            // The numeric units are checked for parseability before double.Parse, so a bad value
            // fails in the validator with the parameter name "direction".
            switch (fromDirectionUnit)
            {
                case CogoDirectionUnit.DecimalDegrees:
                    CogoValidators.CheckStringCanConvertToDouble(fromDirection, "direction");
                    direction = ConvertDirectionUnitFromDegree(double.Parse(fromDirection), toDirectionUnit);
                    break;
                // DMS text contains separators such as '-' or '^', so it is not checked as a
                // double and is parsed inside DirectionUnitFromDMS instead.
                case CogoDirectionUnit.DegreesMinutesSeconds:
                    direction = DirectionUnitFromDMS(fromDirection, toDirectionUnit);
                    break;
                case CogoDirectionUnit.Gradians:
                    CogoValidators.CheckStringCanConvertToDouble(fromDirection, "direction");
                    direction = DirectionUnitFromGradian(double.Parse(fromDirection), toDirectionUnit);
                    break;
                case CogoDirectionUnit.Radians:
                    CogoValidators.CheckStringCanConvertToDouble(fromDirection, "direction");
                    direction = DirectionUnitFromRadian(double.Parse(fromDirection), toDirectionUnit);
                    break;
                default:
                    break;
            }
            return direction;
        }

        ///<summary>
        /// Convert direction unit from a given direction unit to the decimal degree unit.
        ///</summary>
        ///<param name="fromDirection">Value of direction.</param>
        ///<param name="fromDirectionUnit">Direction unit of direction value.</param>
        ///<returns>Return direction in the unit decimal degree.</returns>
        public static double ConvertDirectionUnitToDegree(string fromDirection, CogoDirectionUnit fromDirectionUnit)
        {
            // Unlike ConvertDirectionUnit, this returns a number, and is used to get an angle into
            // degrees before a type conversion.
            CogoValidators.CheckParameterIsNotNull(fromDirection, "directionText");
            double result = 0;
            // DMS input goes through DMSToDegree, which accepts "d-m-s", "d^m'sp\"" style or plain
            // numeric text.
            switch (fromDirectionUnit)
            {
                case CogoDirectionUnit.DegreesMinutesSeconds:
                    result = DMSToDegree(fromDirection);
                    break;
                case CogoDirectionUnit.Gradians:
                    CogoValidators.CheckStringCanConvertToDouble(fromDirection, "directionText");
                    result = GradianToDegree(double.Parse(fromDirection));
                    break;
                case CogoDirectionUnit.Radians:
                    CogoValidators.CheckStringCanConvertToDouble(fromDirection, "directionText");
                    result = Conversion.ConvertToDegree(double.Parse(fromDirection));
                    break;
                case CogoDirectionUnit.DecimalDegrees:
                    CogoValidators.CheckStringCanConvertToDouble(fromDirection, "directionText");
                    result = double.Parse(fromDirection);
                    break;
                // An unrecognised unit returns 0 rather than throwing.
                default:
                    break;
            }
            return result;
        }
        #endregion

        #region Internal Methods

        ///<summary>
        /// Convert COGO coordinates to AD geometry.
        ///</summary>
        internal static double ChangeCoordiantesForAD(PointShape startPoint, PointShape endPoint, double defaultStartingBacksight)
        {
            // Gives the backward direction from endPoint to startPoint: each axis-aligned case is
            // the reverse of the matching case in ChangeCoordiantesForTC.
            CogoValidators.CheckParameterIsNotNull(startPoint, "startPoint");
            CogoValidators.CheckParameterIsNotNull(endPoint, "endPoint");
            CogoValidators.CheckDoubleIsValid(defaultStartingBacksight, "defaultStartingBacksight");
            CogoValidators.CheckDoubleIsValidDecimalDegreeValue(CogoConsts.DefaultStartingBacksight, "defaultStartingBacksight");
            double result = 0;
            // Coincident points have no defined direction, so the caller's default backsight is
            // returned; the comparisons are exact double equality.
            if (endPoint.X == startPoint.X && startPoint.Y == endPoint.Y)
            {
                result = defaultStartingBacksight;
            }
            else if (endPoint.Y == startPoint.Y && startPoint.X != endPoint.X)
            {
                if (endPoint.X > startPoint.X)
                {
                    result = 270;
                }
                else
                {
                    result = 90;                         
                }
            }
            else if (startPoint.X == endPoint.X && startPoint.Y != endPoint.Y)
            {
                if (endPoint.Y > startPoint.Y)
                {
                    result = 180;
                }
                else
                {
                    result = 0;
                }
            }
            else
            {
                // For any other line the arguments are swapped, so the great-circle bearing is
                // measured from endPoint back toward startPoint.
                result = GetBearing(endPoint, startPoint);
            }
            return result;
        }

        ///<summary>
        /// Convert COGO coordinates to TC geometry.
        ///</summary>
        internal static double ChangeCoordiantesForTC(PointShape startPoint, PointShape endPoint, double defaultStartingBacksight)
        {
            CogoValidators.CheckParameterIsNotNull(startPoint, "startPoint");
            CogoValidators.CheckParameterIsNotNull(endPoint, "endPoint");
            CogoValidators.CheckDoubleIsValid(defaultStartingBacksight, "defaultStartingBacksight");
            CogoValidators.CheckDoubleIsValidDecimalDegreeValue(defaultStartingBacksight, "defaultStartingBacksight");

            double result = 0;
            // Gives the forward direction from startPoint to endPoint; coincident points return
            // the supplied default backsight.
            if (endPoint.X == startPoint.X && startPoint.Y == endPoint.Y)
            {
                result = defaultStartingBacksight;
            }
            else if (endPoint.Y == startPoint.Y && startPoint.X != endPoint.X)
            {
                if (endPoint.X > startPoint.X)
                {
                    result = 90;
                }
                else
                {
                    result = 270;
                }
            }
            else if (startPoint.X == endPoint.X && startPoint.Y != endPoint.Y)
            {
                if (endPoint.Y > startPoint.Y)
                {
                    result = 0;
                }
                else
                {
                    result = 180;
                }
            }
            else
            {
                // For any other line this is the initial great-circle bearing from start to end,
                // in [0, 360).
                result = GetBearing(startPoint, endPoint);
            }
            return result;
        }

        ///<summary>
        /// Convert direction between two direction type.
        ///</summary>
        internal static string ConvertDirectionType(string direction, CogoDirectionType sourceType, CogoDirectionType targetType)
        {
            // Routes by source type; each ConvertFrom method handles every target type itself,
            // mostly by going through north azimuth.
            CogoValidators.CheckParameterIsNotNull(direction, "direction");
            string result = string.Empty;
            // Calling ToString on a string returns the same text, so each converter receives
            // direction as given.
            switch (sourceType)
            {
                case CogoDirectionType.NorthAzimuth:
                    result = ConvertFromNorthAzimuth(direction.ToString(), targetType);
                    break;
                case CogoDirectionType.SouthAzimuth:
                    result = ConvertFromSouthAzimuth(direction.ToString(), targetType);
                    break;
                case CogoDirectionType.QuadrantBearing:
                    result = ConvertFromQuadrantBearing(direction.ToString(), targetType);
                    break;
                case CogoDirectionType.Polar:
                    result = ConvertFromPolar(direction.ToString(), targetType);
                    break;
                default:
                    break;
            }
            return result;
        }

        ///<summary>
        /// Convert from compass direction to other direction type.
        ///</summary>
        internal static string ConvertFromCompass(string direction, CogoDirectionType targetType)
        {
            // Compass words map to quadrant bearings, and every other target is reached through
            // that mapping and then north azimuth, for example "SSW" → "S 22.5 W" → 202.5.
            CogoValidators.CheckParameterIsNotNull(direction, "direction");
            // Recursion to the QuadrantBearing case first, then conversion to azimuth; the later
            // if-blocks do not match NorthAzimuth, so they leave the result alone.
            if (targetType == CogoDirectionType.NorthAzimuth)
            {
                direction = ConvertFromCompass(direction, CogoDirectionType.QuadrantBearing);
                direction = ConvertFromQuadrantBearing(direction, CogoDirectionType.NorthAzimuth);
            }
            if (targetType == CogoDirectionType.QuadrantBearing)
            {
                // Case-insensitive lookup of the sixteen compass points in 22.5° steps; the output
                // uses spaces, such as "N 22.5 E", which ConvertFromQuadrantBearing parses.
                switch (direction.ToUpper())
                {
                    case "N":
                        direction = "N 0 E";
                        break;
                    case "NNE":
                        direction = "N 22.5 E";
                        break;
                    case "NE":
                        direction = "N 45 E";
                        break;
                    case "ENE":
                        direction = "N 67.5 E";
                        break;
                    case "E":
                        direction = "N 90 E";
                        break;
                    case "ESE":
                        direction = "S 67.5 E";
                        break;
                    case "SE":
                        direction = "S 45 E";
                        break;
                    case "SSE":
                        direction = "S 22.5 E";
                        break;
                    case "S":
                        direction = "S 0 E";
                        break;
                    case "SSW":
                        direction = "S 22.5 W";
                        break;
                    case "SW":
                        direction = "S 45 W";
                        break;
                    case "WSW":
                        direction = "S 67.5 W";
                        break;
                    case "W":
                        direction = "S 90 W";
                        break;
                    case "WNW":
                        direction = "N 67.5 W";
                        break;
                    case "NW":
                        direction = "N 45 W";
                        break;
                    case "NNW":
                        direction = "N 22.5 W";
                        break;
                    // Any text that is not one of the sixteen points throws an ArgumentException,
                    // so numeric bearings must not reach this method.
                    default:
                        throw new ArgumentException(COGOExceptions.DirectionParameterIsInValid);
                }
            }
            // South azimuth and polar are derived from the north azimuth of the compass word; any
            // other target type returns the input text unchanged.
            if (targetType == CogoDirectionType.SouthAzimuth)
            {
                direction = ConvertFromCompass(direction, CogoDirectionType.NorthAzimuth);
                direction = ConvertFromNorthAzimuth(direction, CogoDirectionType.SouthAzimuth);
            }
            else if (targetType == CogoDirectionType.Polar)
            {
                direction = ConvertFromCompass(direction, CogoDirectionType.NorthAzimuth);
                direction = ConvertFromNorthAzimuth(direction, CogoDirectionType.Polar);
            }

            return direction;
        }

        ///<summary>
        /// Convert from north azimuth direction to other direction type.
        ///</summary>
        internal static string ConvertFromNorthAzimuth(string direction, CogoDirectionType targetType)
        {
            // North azimuth is the hub format: input must be decimal-degree text, and the other
            // three types are derived from it here.
            CogoValidators.CheckParameterIsNotNull(direction, "direction");
            CogoValidators.CheckStringCanConvertToDouble(direction, "direction");
            CogoValidators.CheckStringIsValidDecimalDegreeValue(direction, "direction");

            // here direction is the double value of north azimuth whose type is decimal degree
            double value = Convert.ToDouble(direction);

            switch (targetType)
            {
                case CogoDirectionType.NorthAzimuth:
                    break;
                case CogoDirectionType.QuadrantBearing:
                    // Bearings are written without spaces, for example 45 → "N45E" and 135 →
                    // "S45E"; callers split them by first and last character.
                    if (value >= 0 && value <= 90)
                    {
                        direction = "N" + value + "E";

                    }
                    else if (value > 90 && value <= 180)
                    {
                        direction = "S" + (180 - value) + "E";
                    }
                    else if (value > 180 && value <= 270)
                    {
                        // For (180, 270] the angle west of south is value − 180, taken as value %
                        // 180; for example 200 → "S20W", and 270 → "S90W".
                        direction = "S" + value % 180 + "W";
                    }
                    else if (value > 270 && value < 360)
                    {
                        // For (270, 360) the angle west of north is 360 − value, computed as 90 −
                        // value % 90; for example 300 → 90 − 30 → "N60W".
                        direction = "N" + (90 - value % 90) + "W";
                    }
                    else if (value == 360)
                    {
                        // Exactly 360 is the same direction as due north and is written with
                        // spaces; trimming removes any issue when it is split by character.
                        direction = "N 0 W";
                    }
                    break;
                case CogoDirectionType.SouthAzimuth:
                    // Adds or subtracts 180 so that due north (0) becomes 180 and 270 becomes 90;
                    // exactly 180 takes the add branch and gives 360.
                    value = (value - 180 > 0) ? value - 180 : value + 180;
                    direction = value.ToString();
                    break;
                case CogoDirectionType.Polar:
                    // Polar angles are counter-clockwise from east, so polar = 90 − azimuth,
                    // wrapped by adding 360 when negative; for example 135 → −45 → 315.
                    value = 90 - value;
                    if (value < 0)
                    {
                        value += 360;
                    }
                    direction = value.ToString();
                    break;
                default:
                    break;
            }
            return direction;
        }

        ///<summary>
        /// Convert from polar direction to other direction type.
        ///</summary>
        internal static string ConvertFromPolar(string direction, CogoDirectionType targetDirection)
        {
            CogoValidators.CheckParameterIsNotNull(direction, "direction");
            CogoValidators.CheckStringCanConvertToDouble(direction, "direction");
            // Only the NorthAzimuth, SouthAzimuth and QuadrantBearing targets have branches, and
            // the validator is handed the target type before any conversion.
            CogoValidators.CheckValueCanNotEqualPolar(targetDirection, "targetDirection");

            double value = Convert.ToDouble(direction);
            switch (targetDirection)
            {
                case CogoDirectionType.NorthAzimuth:
                    // The mapping 90 − angle is its own inverse, so polar to azimuth uses the same
                    // formula as azimuth to polar; for example polar 30 → azimuth 60.
                    value = 90 - value;
                    if (value < 0)
                    {
                        value += 360;
                    }
                    direction = value.ToString();
                    break;
                case CogoDirectionType.SouthAzimuth:
                    // South azimuth and quadrant bearing are reached in two steps through north
                    // azimuth, so ConvertFromNorthAzimuth's range check also applies to them.
                    direction = ConvertFromPolar(direction, CogoDirectionType.NorthAzimuth);
                    direction = ConvertFromNorthAzimuth(direction, CogoDirectionType.SouthAzimuth);
                    break;
                case CogoDirectionType.QuadrantBearing:
                    direction = ConvertFromPolar(direction, CogoDirectionType.NorthAzimuth);
                    direction = ConvertFromNorthAzimuth(direction, CogoDirectionType.QuadrantBearing);
                    break;
                default:
                    break;
            }
            return direction;
        }

        ///<summary>
        /// Convert from quadrant bearing direction to other direction type.
        ///</summary>
        internal static string ConvertFromQuadrantBearing(string direction, CogoDirectionType targetType)
        {
            CogoValidators.CheckParameterIsNotNull(direction, "direction");
            // Every N/S/E/W letter in either case is removed, leaving only the angle, such as "30"
            // from "S 30 E" or "45-30-0" from "N 45-30-0 E".
            string inputDegree = direction.Replace("N", "").Trim();
            inputDegree = inputDegree.Replace("S", "").Trim();
            inputDegree = inputDegree.Replace("E", "").Trim();
            inputDegree = inputDegree.Replace("W", "").Trim();
            inputDegree = inputDegree.Replace("n", "").Trim();
            inputDegree = inputDegree.Replace("s", "").Trim();
            inputDegree = inputDegree.Replace("e", "").Trim();
            inputDegree = inputDegree.Replace("w", "").Trim();

            // Nothing left means a compass word; it is expanded to a spaced bearing such as "NE" →
            // "N 45 E", and the angle is extracted again.
            if (inputDegree == "")
            {
                direction = ConvertFromCompass(direction, CogoDirectionType.QuadrantBearing);
                direction = direction.Trim();
                inputDegree = direction.Replace("N", "").Trim();
                inputDegree = inputDegree.Replace("S", "").Trim();
                inputDegree = inputDegree.Replace("E", "").Trim();
                inputDegree = inputDegree.Replace("W", "").Trim();
                inputDegree = inputDegree.Replace("n", "").Trim();
                inputDegree = inputDegree.Replace("s", "").Trim();
                inputDegree = inputDegree.Replace("e", "").Trim();
                inputDegree = inputDegree.Replace("w", "").Trim();
            }
            // The quadrant comes from the first and last letters of the expanded text, so a
            // compass word is classified by its expansion, not by its own letters.
            CogoQuadrant quadrant = GetQuadrant(direction);

            double newDegree = -1;
            double oldDegree = 0;
            // An angle still in "d-m-s" form is converted to decimal degrees here, so this method
            // accepts both DMS and decimal bearings.
            if (inputDegree.Contains("-"))
            {
                inputDegree = DMSToDegree(inputDegree).ToString();
            }
            CogoValidators.CheckStringCanConvertToDouble(inputDegree, "degree of direction");
            oldDegree = Convert.ToDouble(inputDegree);
            // The angle is checked as a valid quadrant-bearing value before it is mapped onto the
            // full circle.
            CogoValidators.CheckDegreeIsValidQuadrantBearing(oldDegree, "degree of direction");
            // Maps the bearing to a clockwise north azimuth: N-E is the angle itself, for example
            // "S 30 E" → 150, "S 30 W" → 210 and "N 30 W" → 330.
            switch (quadrant)
            {
                case CogoQuadrant.First:
                    newDegree = oldDegree;
                    break;
                case CogoQuadrant.Second:
                    newDegree = 180 - oldDegree;
                    break;
                case CogoQuadrant.Third:
                    newDegree = 180 + oldDegree;
                    break;
                case CogoQuadrant.Forth:
                    newDegree = 360 - oldDegree;
                    break;
                default:
                    break;
            }
            direction = newDegree.ToString();

            // Only SouthAzimuth and Polar are converted further; every other target gets the
            // north-azimuth text.
            if (targetType == CogoDirectionType.SouthAzimuth)
            {
                direction = ConvertFromNorthAzimuth(direction, CogoDirectionType.SouthAzimuth);
            }
            else if (targetType == CogoDirectionType.Polar)
            {
                direction = ConvertFromNorthAzimuth(direction, CogoDirectionType.Polar);
            }
            return direction;
        }

        ///<summary>
        /// Convert from south azimuth direction to other direction type.
        ///</summary>
        internal static string ConvertFromSouthAzimuth(string direction, CogoDirectionType targetType)
        {
            CogoValidators.CheckParameterIsNotNull(direction, "direction");
            CogoValidators.CheckStringCanConvertToDouble(direction, "direction");

            // No range check is done here, unlike ConvertFromNorthAzimuth; the north-azimuth
            // branch uses the same ±180 flip, for example 30 → 210.
            double value = Convert.ToDouble(direction);
            switch (targetType)
            {
                case CogoDirectionType.SouthAzimuth:
                    break;
                case CogoDirectionType.QuadrantBearing:
                    // Quadrant bearing and polar are reached through north azimuth, where the
                    // azimuth range check then applies.
                    direction =  ConvertFromSouthAzimuth(direction, CogoDirectionType.NorthAzimuth);
                    direction = ConvertFromNorthAzimuth(direction, CogoDirectionType.QuadrantBearing);
                    break;
                case CogoDirectionType.NorthAzimuth:
                    value = (value - 180 > 0) ? value - 180 : value + 180;
                    direction = value.ToString();
                    break;
                case CogoDirectionType.Polar:
                    direction = ConvertFromSouthAzimuth(direction, CogoDirectionType.NorthAzimuth);
                    direction = ConvertFromNorthAzimuth(direction, CogoDirectionType.Polar);
                    break;
                default:
                    break;
            }
            return direction;
        }

        ///<summary>
        /// Convert direction unit from unit degree to unit degree, minute and second.
        ///</summary>
        internal static string DegreeToDMS(double directionInDegree)
        {
            CogoValidators.CheckDoubleIsValid(directionInDegree, "directionInDegree");

            // Whole degrees, then the fractional part times 60 for minutes, then the remaining
            // fraction times 60 for seconds; for example 45.5125 → 45, 30.75 → 30, 45 →
            // "45-30-45".
            double d = Math.Truncate(directionInDegree);
            double m = (directionInDegree - d) * 60;
            double m1 = Math.Truncate(m);
            // Seconds are rounded to six decimals to hide floating-point error, which can push a
            // value such as 59.9999999 up to exactly 60.
            double s = Math.Round((m - m1) * 60, 6);
            // A rounded 60 seconds is carried into the minutes so that the output does not show
            // "-60".
            if (s == 60)
            {
                m1++;
                s = 0;
            }
            // Dash-separated output, which is the form DMSToDegree and ConvertFromQuadrantBearing
            // recognise.
            return string.Format("{0}-{1}-{2}", d, m1, s);
        }

        /// <summary>
        /// DMS text is parsed once through DMSToDegree and then converted; the DMS target returns
        /// the input text without reformatting it, and an unknown unit gives an empty string.
        /// </summary>
        internal static string DirectionUnitFromDMS(string direction, CogoDirectionUnit targetUnit)
        {
            CogoValidators.CheckParameterIsNotNull(direction, "direction");
            string result = string.Empty;
            switch (targetUnit)
            {
                case CogoDirectionUnit.Gradians:
                    result = DMSToGradian(direction).ToString();
                    break;
                case CogoDirectionUnit.Radians:
                    result = DMSToRadian(direction).ToString();
                    break;
                case CogoDirectionUnit.DecimalDegrees:
                    result = DMSToDegree(direction).ToString();
                    break;
                case CogoDirectionUnit.DegreesMinutesSeconds:
                    result = direction;
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Gradian input converted via degrees; the Gradians target echoes the value, and an
        /// unknown unit gives an empty string.
        /// </summary>
        internal static string DirectionUnitFromGradian(double direction, CogoDirectionUnit targetUnit)
        {
            CogoValidators.CheckDoubleIsValid(direction, "direction");

            string result = string.Empty;
            switch (targetUnit)
            {
                case CogoDirectionUnit.DegreesMinutesSeconds:
                    result = GradianToDMS(direction);
                    break;
                case CogoDirectionUnit.Radians:
                    result = GradianToRadian(direction).ToString();
                    break;
                case CogoDirectionUnit.DecimalDegrees:
                    result = GradianToDegree(direction).ToString();
                    break;
                case CogoDirectionUnit.Gradians:
                    result = direction.ToString();
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Radian input converted via degrees; the Radians target echoes the value, and an unknown
        /// unit gives an empty string.
        /// </summary>
        internal static string DirectionUnitFromRadian(double direction, CogoDirectionUnit targetUnit)
        {
            CogoValidators.CheckDoubleIsValid(direction, "direction");

            string result=string.Empty;
            switch (targetUnit)
            {
                case CogoDirectionUnit.DegreesMinutesSeconds:
                    result = RadianToDMS(direction);
                    break;
                case CogoDirectionUnit.Gradians:
                    result = RadianToGradian(direction).ToString();
                    break;
                case CogoDirectionUnit.DecimalDegrees:
                    result = Conversion.ConvertToDegree(direction).ToString();
                    break;
                case CogoDirectionUnit.Radians:
                    result = direction.ToString();
                    break;
                default:
                    break;
            }
            return result;
        }

        ///<summary>
        /// Convert direction unit from unit degree, minute and second to unit decimal degree.
        ///</summary>
        internal static double DMSToDegree(string directionInDMS)
        {
            CogoValidators.CheckParameterIsNotNull(directionInDMS, "directionInDMS");
            // Three formats are accepted: "d-m-s" separated by dashes, "d^m's\"" with caret,
            // apostrophe and quote marks, or a plain decimal number.
            if (directionInDMS.Contains('-'))
            {
                string[] dmsEntry = directionInDMS.Split('-');
                int i = 0;
                double directionInDegree = 0;
                foreach (string item in dmsEntry)
                {
                    // The i-th dash-separated part is divided by 60^i, so "45-30-45" gives 45 +
                    // 30/60 + 45/3600 = 45.5125; a part count other than three is still summed the
                    // same way.
                    directionInDegree += double.Parse(item.Trim()) / Math.Pow(60, i);
                    i++;
                }
                return directionInDegree;
            }
            else if (directionInDMS.Contains('^'))
            {
                // Each part is read from the text between consecutive markers: degrees before '^',
                // minutes before the apostrophe, seconds before the double quote.
                int index = directionInDMS.IndexOf("^");
                int index2 = directionInDMS.IndexOf("'");
                int index3 = directionInDMS.IndexOf("\"");
                int a = 0;
                int b = 0;
                int c = 0;
                if (index > -1)
                {
                    // Convert.ToInt16 needs whole numbers, so fractional parts in the caret format
                    // throw a FormatException.
                    a = Convert.ToInt16(directionInDMS.Substring(0, index));
                }
                if (index2 > -1)
                {
                    b = Convert.ToInt16(directionInDMS.Substring(index + 1, index2 - index - 1));
                }
                if (index3 > -1)
                {
                    c = Convert.ToInt16(directionInDMS.Substring(index2 + 1, index3 - index2 - 1));
                }
                // Floating-point combination of the whole-number parts, for example 10^15'36" → 10
                // + 0.25 + 0.01 = 10.26.
                return a + 1.0 * b / 60 + 1.0 * c / 3600;
            }
            else
            {
                // Text with neither separator is treated as decimal degrees.
                return double.Parse(directionInDMS);
            }
        }

        ///<summary>
        /// Convert direction unit from unit degree, minute and second to unit gradian.
        ///</summary>
        internal static double DMSToGradian(string directionInDMS)
        {
            CogoValidators.CheckParameterIsNotNull(directionInDMS, "directionInDMS");
            // Parsed to decimal degrees first, so any of the three DMSToDegree formats is
            // accepted.
            return Conversion.ConvertToGradian(DMSToDegree(directionInDMS));
        }

        ///<summary>
        /// Convert direction unit from unit degree, minute and second to unit Radian.
        ///</summary>
        internal static double DMSToRadian(string directionInDMS)
        {
            CogoValidators.CheckParameterIsNotNull(directionInDMS, "directionInDMS");
            return Conversion.ConvertToRadian(DMSToDegree(directionInDMS));
        }

        ///<summary>
        ///Get bearing angle of two points
        ///</summary>
        internal static double GetBearing(PointShape p1, PointShape p2)
        {
            // Initial great-circle bearing from p1 to p2, with X as longitude and Y as latitude in
            // degrees.
            double latitude1 = Conversion.ConvertToRadian(p1.Y);
            double latitude2 = Conversion.ConvertToRadian(p2.Y);
            // Only the longitude difference is needed, so absolute longitudes don't affect the
            // result.
            double longDiff = Conversion.ConvertToRadian(p2.X - p1.X);
            double y = Math.Sin(longDiff) * Math.Cos(latitude2);
            double x = Math.Cos(latitude1) * Math.Sin(latitude2) - Math.Sin(latitude1) * Math.Cos(latitude2) * Math.Cos(longDiff);

            // Atan2(y, x) gives an angle in (−180°, 180°] measured clockwise from north.
            double angle = Math.Atan2(y, x);
            // Adding 360 and taking the remainder maps the result into [0, 360), for example −90 →
            // 270.
            return (Conversion.ConvertToDegree(angle) + 360) % 360;
        }

        ///<summary>
        /// Get CogoQuadrant enum type by the direction string.
        ///</summary>
        internal static CogoQuadrant GetQuadrant(string direction)
        {
            CogoValidators.CheckParameterIsNotNull(direction, "direction");

            // First is the fallback result when none of the four letter combinations below match.
            CogoQuadrant quadrant = CogoQuadrant.First;
            direction = direction.Trim();
            // The first letter gives north or south and the last letter gives east or west,
            // case-insensitively; the text between them is ignored.
            bool isFirst = direction.StartsWith("N", StringComparison.InvariantCultureIgnoreCase);
            bool isSecond = direction.StartsWith("S", StringComparison.InvariantCultureIgnoreCase);
            bool isThird = direction.EndsWith("E", StringComparison.InvariantCultureIgnoreCase);
            bool isForth = direction.EndsWith("W", StringComparison.InvariantCultureIgnoreCase);
            
            // Each pair of flags is passed to the validator, one pair for the leading letter and
            // one for the trailing letter.
            CogoValidators.CheckDirectionIsValid(isFirst, isSecond, "direction");
            CogoValidators.CheckDirectionIsValid(isThird, isForth, "direction");
            // N…E is First, S…E is Second, S…W is Third and N…W is Forth, which is the order
            // ConvertFromQuadrantBearing uses for its azimuth formulas.
            if (isFirst && isThird)
            {
                quadrant = CogoQuadrant.First;
            }
            else if (isSecond && isThird)
            {
                quadrant = CogoQuadrant.Second;
            }
            else if (isSecond && isForth)
            {
                quadrant = CogoQuadrant.Third;
            }
            else if (isFirst && isForth)
            {
                quadrant = CogoQuadrant.Forth;
            }
            return quadrant;
        }

        ///<summary>
        /// Return the direction in value of decimal degree whose value between 0 and 360(not including 360).
        ///</summary>
        internal static double GetRegulateAngle(double angle)
        {
            CogoValidators.CheckDoubleIsValid(angle, "angle");
            // Adds or subtracts 360 once per recursive call until the angle is in [0, 360), for
            // example −30 → 330 and 725 → 365 → 5.
            if (angle < 0)
            {
                // The recursion depth grows with the size of the angle, one level per 360°.
                return GetRegulateAngle(angle + 360);
            }
            else if (angle >= 360)
            {
                return GetRegulateAngle(angle - 360);
            }
            return angle;
        }

        ///<summary>
        /// Convert direction unit from unit gradian to unit decimal degree.
        ///</summary>
        internal static double GradianToDegree(double directionInGradian)
        {
            CogoValidators.CheckDoubleIsValid(directionInGradian, "directionInGradian");
            // A full circle is 400 gradians and 360 degrees, so 100 grad → 90°.
            return directionInGradian * 360 / 400;
        }

        ///<summary>
        /// Convert direction unit from unit gradian to unit DegreeMinuteSecond.
        ///</summary>
        internal static string GradianToDMS(double directionInGradian)
        {
            CogoValidators.CheckDoubleIsValid(directionInGradian, "directionInGradian");
            // Converted through decimal degrees, so the DMS rounding and carry rules of
            // DegreeToDMS apply.
            return DegreeToDMS(GradianToDegree(directionInGradian));
        }

        ///<summary>
        /// Convert direction unit from unit gradian to unit radian.
        ///</summary>
        internal static double GradianToRadian(double directionInGradian)
        {
            CogoValidators.CheckDoubleIsValid(directionInGradian, "directionInGradian");
            // Converted through decimal degrees, so 200 grad → 180° → π.
            return Conversion.ConvertToRadian(GradianToDegree(directionInGradian));
        }

        ///<summary>
        /// Convert direction unit from unit radian to unit degree, minute and second.
        ///</summary>
        internal static string RadianToDMS(double directionInRadian)
        {
            CogoValidators.CheckDoubleIsValid(directionInRadian, "directionInRadian");
            // Converted through decimal degrees, so π → 180 → "180-0-0".
            return DegreeToDMS(Conversion.ConvertToDegree(directionInRadian));
        }

        ///<summary>
        /// Convert direction unit from unit radian to unit gradian.
        ///</summary>
        internal static double RadianToGradian(double directionInRadian)
        {
            CogoValidators.CheckDoubleIsValid(directionInRadian, "directionInRadian");
            // Converted through decimal degrees, so π → 180° → 200 grad.
            return Conversion.ConvertToGradian(Conversion.ConvertToDegree(directionInRadian));
        }


        /// <summary>
        /// Holds a direction split into its angle text and, for quadrant bearings only, the leading
        /// and trailing letters; prefix and suffix stay null for the other types.
        /// </summary>
        private struct DirectionInfo
        {
            public string directionValue;
            public string prefix;
            public string suffix;
        }

        /// <summary>
        /// The split is positional: the first character is the prefix and the last is the suffix,
        /// so a quadrant bearing must start and end with its letters, such as "N 45 E".
        /// </summary>
        private static CogoDirectionHelper.DirectionInfo GetDirectionInfo(string directionValue, CogoDirectionType type)
        {
            DirectionInfo info = new DirectionInfo();
            if (type == CogoDirectionType.QuadrantBearing)
            {
                // Example: "N 45 E" gives prefix "N", directionValue "45" and suffix "E", with the
                // inner spaces trimmed.
                info.prefix = directionValue.Substring(0, 1);
                info.directionValue = directionValue.Substring(1, directionValue.Length - 2).Trim();
                info.suffix = directionValue.Substring(directionValue.Length - 1, 1);
            }
            else
            {
                // Other types keep the whole trimmed text as the value; a null prefix tells
                // ConvertDirectionUnit not to add letters back.
                info.directionValue = directionValue.Trim();
            }
            return info;
        }
        #endregion
    }
}
