/*
 * Computes one traverse course from a turned angle and a length, and converts that course to and
 * from its text forms. CalculateCallLineCore gets a base direction from
 * CogoDirectionHelper.ChangeCoordiantesForAD using the backsight point, the start point and
 * CogoConsts.DefaultStartingBacksight. It adds Angle to that direction, splits Distance into east
 * and north parts, turns those into degree offsets and returns a two-vertex line, reprojecting on
 * the way in and out. GetTraverseStringCore writes the "AD angle distance" text that
 * LoadFromTraverseStringCore reads back, and GetDescriptionStringCore builds a shortened readable
 * form.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Cogo call: Angle Length.
    /// <para>
    /// Use this method to calculate by Angle and Length(or Distance),the Angle and Distance must be valid number
    /// </para> 
    /// </summary>
    public class AngleDistanceCogoCall : CogoCall
    {
        private double angle;
        private double distance;
        private CogoDirectionUnit sourceCogoDirectionUnit;
        private DistanceUnit distanceUnit;

        /// <summary>
        /// Defaults to a zero angle and a zero distance in feet.
        /// </summary>
        public AngleDistanceCogoCall()
            : this(0, 0, DistanceUnit.Feet)
        { }

        public AngleDistanceCogoCall(double angle, double distance, DistanceUnit distanceUnit)
        {
            Angle = angle;
            Distance = distance;
            DistanceUnit = distanceUnit;
            // The direction unit is not a constructor argument, so every instance starts in
            // decimal degrees; set DirectionUnit afterwards when Angle is held in another unit.
            sourceCogoDirectionUnit = CogoDirectionUnit.DecimalDegrees;
        }

        /// <summary>
        /// Gets and sets angle
        /// </summary>
        public double Angle
        {
            get { return angle; }
            set
            {
                CogoValidators.CheckParameterIsNotNull(value, "angle");
                angle = value;
            }
        }

        /// <summary>
        /// Gets and sets distance
        /// </summary>
        public double Distance
        {
            get { return distance; }
            set
            {
                CogoValidators.CheckDoubleIsValid(value, "distance");
                distance = value;
            }
        }

        /// <summary>
        /// Gets and sets distanceUnit
        /// </summary>
        public DistanceUnit DistanceUnit
        {
            get { return distanceUnit; }
            set { distanceUnit = value; }
        }

        /// <summary>
        /// Gets and sets source direction unit
        /// </summary>
        public CogoDirectionUnit DirectionUnit
        {
            get { return sourceCogoDirectionUnit; }
            set { sourceCogoDirectionUnit = value; }
        }

        protected override LineShape CalculateCallLineCore(PointShape startPoint, PointShape backsightPoint, int srid)
        {
            CogoValidators.CheckParameterIsNotNull(startPoint, "startPoint");

            // startPoint and backsightPoint are passed by ref, so the rest of the method works on
            // whatever values ReprojectCogoParameters leaves in them. The returned converter is
            // kept to reproject the result at the end.
            ManagedProj4Projection prjConverter = ReprojectCogoParameters(ref startPoint, ref backsightPoint, srid);

            PointShape backsightCoordinate = backsightPoint;
            PointShape currentCoordinate = startPoint;
            double radian = CogoDirectionHelper.ChangeCoordiantesForAD(backsightCoordinate, currentCoordinate, CogoConsts.DefaultStartingBacksight);
            // The base direction is added to Angle as degrees and wrapped below 360, so 300 + 90 =
            // 390 gives 30. A negative sum keeps its sign, because C# % takes the sign of the
            // dividend.
            double azimuthAngle = (radian + Angle) % 360;

            double azimuthRadianAngle = Conversion.ConvertToRadian(azimuthAngle);

            // Sine gives the east part and cosine the north part, so the azimuth counts clockwise
            // from north. At 30 degrees and a distance of 100, x is 50 and y is about 86.6.
            double xDistance = Math.Sin(azimuthRadianAngle) * Distance;
            double yDistance = Math.Cos(azimuthRadianAngle) * Distance;

            double latitudeDifference = DecimalDegreesHelper.GetLatitudeDifferenceFromDistance(yDistance, this.DistanceUnit);
            // The longitude offset depends on the start latitude, because a degree of longitude
            // shrinks toward the poles.
            double longitudeDifference = GetLongitudeDifferenceFromDistance(xDistance, this.DistanceUnit, currentCoordinate.Y);

            Vertex targetCoordinate = new Vertex(currentCoordinate.X + longitudeDifference, currentCoordinate.Y + latitudeDifference);
            // The line starts at the start point as left by the reprojection and ends at the
            // offset vertex.
            LineShape resultLineShape = new LineShape(new Collection<Vertex>() { new Vertex(startPoint.X, startPoint.Y), targetCoordinate });
            resultLineShape = ReprojectCogoRestul(prjConverter, resultLineShape);

            return resultLineShape;
        }

        protected override String GetTraverseStringCore(CogoDirectionType returningDirectionType, CogoDirectionUnit returningDirectionUnit)
        {
            String sourceDirection = CogoDirectionHelper.ConvertDirectionUnit(Angle.ToString(), DirectionUnit, returningDirectionUnit);
            Double sourceDistance = Distance;

            // Only the angle is converted. The distance is written as stored, in DistanceUnit,
            // which the text does not name.
            return String.Format("AD {0} {1}", sourceDirection, sourceDistance);
        }

        protected override String GetDescriptionStringCore(CogoDirectionType returningDirectionType, CogoDirectionUnit returningDirectionUnit)
        {
            String sourceDirection = CogoDirectionHelper.ConvertDirectionUnit(Angle.ToString(), DirectionUnit, returningDirectionUnit);
            // Matches the first decimal point followed by DefaultPrecision digits and captures any
            // further digits so they can be cut off; with a precision of 2, 45.12345 becomes
            // 45.12. The angle is truncated here, while the distance below is rounded.
            Regex regex = new Regex(@"\.\d{" + DefaultPrecision + @"}(?<Replace>\d*)");

            String numberStr = String.Empty;
            if (regex.IsMatch(sourceDirection))
            {
                Group replaceGroup = regex.Match(sourceDirection).Groups["Replace"];
                numberStr = replaceGroup.Value;
                if (numberStr != String.Empty)
                {
                    sourceDirection = sourceDirection.Remove(replaceGroup.Index, numberStr.Length);
                }
            }

            // Gives text such as "45.12, 100.5 Feet".
            return String.Format("{0}, {1} {2}", sourceDirection, Math.Round(Distance, DefaultPrecision), DistanceUnit.ToString());
        }

        protected override void LoadFromTraverseStringCore(String traverseString, CogoDirectionType directionType, CogoDirectionUnit directionUnit)
        {
            CogoValidators.CheckStringIsNotNullOrEmpty(traverseString, "courseString");

            // Expects the GetTraverseStringCore layout of a keyword, then the angle, then the
            // distance; fewer than three tokens makes the indexing below throw.
            String[] strs = traverseString.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // The angle is read in the caller's unit and converted into this call's DirectionUnit.
            Double direction = Convert.ToDouble(CogoDirectionHelper.ConvertDirectionUnit(strs[1], directionUnit, DirectionUnit));
            var newDirection = direction.ToString("R");

            Angle = double.Parse(newDirection);
            // The distance is taken as already in DistanceUnit, since no unit is read from the
            // text.
            Distance = Double.Parse(strs[2]);
        }

        /// <summary>
        /// Solves the spherical law of cosines for two points on one latitude, cos(d) = sin²φ +
        /// cos²φ·cos(Δλ), where d is the distance divided by the earth radius in the same unit.
        /// </summary>
        private static Double GetLongitudeDifferenceFromDistance(Double distance, DistanceUnit toDistanceUnit, Double latitude)
        {
            if (distance == 0)
            {
                return 0;
            }

            Double convertedEarthRadius = Conversion.ConvertMeasureUnits(CogoConsts.EarthRadius, DistanceUnit.Kilometer, toDistanceUnit);
            Double tempLatitude = latitude * CogoConsts.RadiantFactor;
            Double tempDistance = distance / convertedEarthRadius;
            // cos(π/2 − φ) equals sin φ and sin(π/2 − φ) equals cos φ, with φ the latitude in
            // radians.
            Double tempCosLat = Math.Cos(System.Math.PI / 2 - tempLatitude);
            Double tempSinLat = Math.Sin(Math.PI / 2 - tempLatitude);
            Double tempValue1 = ((Math.Cos(tempDistance) - Math.Pow(tempCosLat, 2)) / Math.Pow(tempSinLat, 2));
            // Clamping keeps Acos defined when rounding pushes the ratio just above 1.
            if (tempValue1 > 1)
            {
                tempValue1 = 1;
            }
            Double longitudeDifference = Math.Abs(Math.Acos(tempValue1) * CogoConsts.DegreeFactor);
            // A ratio below -1, which comes from a distance too long for that latitude, gives NaN,
            // and that is replaced by a full 360 degrees.
            if (Double.IsNaN(longitudeDifference))
            {
                longitudeDifference = 360;
            }

            // Acos gives only a magnitude, so a westward (negative) distance flips the sign here.
            if (distance < 0)
            {
                longitudeDifference = -longitudeDifference;
            }
            return longitudeDifference;
        }
    }
}
