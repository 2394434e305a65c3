namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A class stores a direction distance cogoCall.
    /// </summary>
    public class DirectionDistanceCogoCall : CogoCall
    {
        private double direction;
        private double distance;
        private DistanceUnit distanceUnit;
        private CogoDirectionType sourceCogoDirectionType;
        private CogoDirectionUnit sourceCogoDirectionUnit;

        /// <summary>
        /// Constructor of DirectionDistanceCogoCall class.
        /// </summary>
        public DirectionDistanceCogoCall() : this(0, 0)
        { }

        /// <summary>
        /// Constructor of DirectionDistanceCogoCall class.
        /// </summary>
        /// <param name="direction">The direction set for the call.</param>
        /// <param name="distance">The distance set for the call.</param>
        public DirectionDistanceCogoCall(double direction, double distance)
        {
            Direction = direction;
            Distance = distance;
            // Defaults are feet, and a north azimuth given in decimal degrees.
            DistanceUnit = DistanceUnit.Feet;
            sourceCogoDirectionType = CogoDirectionType.NorthAzimuth;
            sourceCogoDirectionUnit = CogoDirectionUnit.DecimalDegrees;
        }

        /// <summary>
        /// Gets or sets the source direction type.
        /// </summary>
        public CogoDirectionType DirectionType
        {
            get { return sourceCogoDirectionType; }
            set { sourceCogoDirectionType = value; }
        }

        /// <summary>
        /// Gets or sets the source direction unit.
        /// </summary>
        public CogoDirectionUnit DirectionUnit
        {
            get { return sourceCogoDirectionUnit; }
            set { sourceCogoDirectionUnit = value; }
        }

        /// <summary>
        /// Gets or sets the direction used for the call.
        /// </summary>
        /// <remarks>Unit:DecimalDegrees. </remarks>
        public double Direction
        {
            get { return direction; }
            set
            {
                // The value is checked before it is stored, so an invalid value leaves the old
                // direction in place.
                CogoValidators.CheckDoubleIsValid(value, "Direction");
                CogoValidators.CheckDoubleIsValidDecimalDegreeValue(value, "Direction");
                direction = value;
            }
        }

        /// <summary>
        /// Gets or sets the distance used for the call.
        /// </summary>
        public double Distance
        {
            get { return distance; }
            set
            {
                CogoValidators.CheckDoubleIsValid(value, "Distance");

                distance = value;
            }
        }

        /// <summary>
        /// Gets or sets the distance unit used for the call.
        /// </summary>
        public DistanceUnit DistanceUnit
        {
            get { return distanceUnit; }
            set
            {
                distanceUnit = value;
            }
        }

        /// <summary>
        /// Calculates a calculated line based on the provided parameters.
        /// </summary>
        /// <param name="startPoint">The startpoint used to calculate the calledLine.</param>
        /// <param name="backsightPoint">The backsightPoint used to calculate the calledLine.</param>
        /// <param name="srid">The sr name of startpoint, backsightPoint and return result.</param>
        /// <returns>A calculated LineShape.</returns>
        protected override LineShape CalculateCallLineCore(PointShape startPoint, PointShape backsightPoint, int srid)
        {
            CogoValidators.CheckParameterIsNotNull(startPoint, "startPoint");
            // The start and backsight points are passed by ref and may be replaced with
            // reprojected copies. The projection returned here is needed to map the resulting line
            // back to the given srid.
            ManagedProj4Projection projection = CogoCall.ReprojectCogoParameters(ref startPoint, ref backsightPoint, srid);

            // Direction and Distance are applied in the reprojected space, using DistanceUnit to
            // interpret the distance.
            PointShape endPoint = CogoDirectionHelper.CalculateDestination(startPoint, Direction, Distance, DistanceUnit);
            LineShape line = new LineShape(new Vertex[] { new Vertex(startPoint.X, startPoint.Y), new Vertex(endPoint.X, endPoint.Y) });
            line = CogoCall.ReprojectCogoRestul(projection, line);
            return line;
        }

        /// <summary>
        /// Gets a LoomisTraverse string representing the Cogo call.
        /// </summary>
        /// <param name="returningDirectionType">The direction type used for the return string.</param>
        /// <param name="returningDirectionUnit">The direction unit used for the return string.</param>
        /// <returns>A LoomisTraverse representation of the call.</returns>
        protected override string GetTraverseStringCore(CogoDirectionType returningDirectionType, CogoDirectionUnit returningDirectionUnit)
        {
            // The source and target units are the same, so the distance is written in the call's
            // own unit.
            double returnDistance = Conversion.ConvertMeasureUnits(Distance, DistanceUnit, DistanceUnit);
            string returnDirectionString = CogoDirectionHelper.ConvertDirectionUnit(Direction.ToString(), DirectionType, DirectionUnit, returningDirectionType, returningDirectionUnit);

            // Spaces are removed from the direction text so that the traverse string splits back
            // into exactly three tokens: the "DD" tag, the direction, and the distance.
            return string.Format("DD {0} {1}", returnDirectionString.Replace(" ", ""), returnDistance);
        }

        /// <summary>
        /// Gets a descriptive string representing the CogoCall.
        /// </summary>
        /// <param name="returningDirectionType">The type of direction to be returned in the description.</param>
        /// <param name="returningDirectionUnit">The unit of direction to be returned in the description.</param>
        /// <returns>A string describing the return.</returns>
        protected override string GetDescriptionStringCore(CogoDirectionType returningDirectionType, CogoDirectionUnit returningDirectionUnit)
        {
            string returnDirectionString = CogoDirectionHelper.ConvertDirectionUnit(Direction.ToString(), DirectionType, DirectionUnit, returningDirectionType, returningDirectionUnit);
            // This captures every digit after the first DefaultPrecision decimals. With
            // DefaultPrecision 2, "45.12345" has "345" captured.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("\\.\\d{" + DefaultPrecision + "}(?<Replace>\\d*)");
            if (r.IsMatch(returnDirectionString))
            {
                System.Text.RegularExpressions.Group replaceGroup = r.Match(returnDirectionString).Groups["Replace"];
                string replace = replaceGroup.Value;
                if (replace != string.Empty)
                {
                    // Only the captured digits after the matched decimal point are removed.
                    returnDirectionString = returnDirectionString.Remove(replaceGroup.Index, replaceGroup.Length);
                }
            }
            // The distance is rounded to DefaultPrecision, while the direction above is truncated
            // by deleting digits.
            return string.Format("{0}, {1} {2}", returnDirectionString, System.Math.Round(Distance, DefaultPrecision), ((DistanceUnit)DistanceUnit).ToString());
        }

        /// <summary>
        /// Computes the direction and distance between the points and set them to the DistanceCall.
        /// </summary>
        /// <param name="traverseString">The course to load.</param>
        /// <param name="directionType">The type of direction in the provided course.</param>
        /// <param name="directionUnit">The unit of direction.</param>
        protected override void LoadFromTraverseStringCore(string traverseString, CogoDirectionType directionType, CogoDirectionUnit directionUnit)
        {
            // The error names the parameter "courseString" rather than traverseString.
            CogoValidators.CheckStringIsNotNullOrEmpty(traverseString, "courseString");

            string[] tempValue = traverseString.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            // More than three tokens means the direction was split by spaces. The middle tokens
            // are joined and read as a quadrant bearing, whatever directionType was passed in. For
            // example, "DD N 45 E 100" gives the direction "N45E" and the distance 100.
            if (tempValue.Length > 3)
            {
                string directionString = "";
                for (int i = 1; i < tempValue.Length - 1; i++)
                {
                    directionString += tempValue[i];
                }
                // Whatever the input, the stored direction is a north azimuth in decimal degrees.
                // This is the unit the Direction setter validates.
                Direction = double.Parse(CogoDirectionHelper.ConvertDirectionUnit(directionString, CogoDirectionType.QuadrantBearing, directionUnit, CogoDirectionType.NorthAzimuth, CogoDirectionUnit.DecimalDegrees));
                Distance = double.Parse(tempValue[tempValue.Length - 1]);
            }
            else if (tempValue.Length == 3)
            {
                // The token is converted into this call's current DirectionType and DirectionUnit,
                // which by default are north azimuth in decimal degrees.
                string directionString = CogoDirectionHelper.ConvertDirectionUnit(tempValue[1], directionType, directionUnit, DirectionType, DirectionUnit);
                Direction = double.Parse(directionString);
                // A string with fewer than three tokens is ignored and leaves Direction and
                // Distance unchanged. double.Parse uses the current culture.
                Distance = double.Parse(tempValue[2]);
            }
        }
    }
}
