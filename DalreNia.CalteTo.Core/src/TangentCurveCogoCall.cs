using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Contains the result of a Cogo Tangent traverse which can be used to create the traverse string.
    /// </summary>
    public class TangentCurveCogoCall:CogoCall
    {
        private double arcLength;
        private double chordLength;
        private double radius;
        private double angle;
        private int vertexCount;
        private CogoCurveDirection curveDirection;
        private CogoDirectionUnit sourceCogoDirectionUnit;
        private DistanceUnit distanceUnit;
        private DistanceUnit chordLengthUnit;
        private DistanceUnit arcLengthUnit;
        private DistanceUnit radiusUnit;
        private CogoDirectionUnit angleDirectionUnit;

        /// <summary>
        /// Initializes a new instance of the Cogo TangentCurveCogoCall class.
        /// </summary>
        public TangentCurveCogoCall() : base()
        {
           
        }

        /// <summary>
        /// Initializes a new instance of the Cogo TangentCurveCogoCall class.
        /// </summary>
        /// <param name="tangentParameterType1">The tangent curve parameter type which is one of the four curve parameters.</param>
        /// <param name="parameter1">The double-precision value of the parameter which be determined by tangentParameterType1 above.</param>
        /// <param name="tangentParameterType2">The tangent curve parameter type which is one of the four tangent curve parameters.</param>
        /// <param name="parameter2">The double-precision value of the parameter which be determined by tangentParameterType2 above.</param>
        /// <param name="curveDirection">The direction of traverse curve.</param>
        public TangentCurveCogoCall(TangentParameterType tangentParameterType1, double parameter1, TangentParameterType tangentParameterType2, double parameter2, CogoCurveDirection curveDirection)
        {
            // This constructor fixes the direction unit at decimal degrees; the parameterless one
            // leaves it at the enum's default value.
            sourceCogoDirectionUnit = CogoDirectionUnit.DecimalDegrees;
            Initialize(tangentParameterType1, parameter1, tangentParameterType2, parameter2, curveDirection);
        }

        /// <summary>
        /// Gets or sets the chord length of the TangentCurveCogoCall 
        /// </summary>
        internal double ChordLength
        {
            get { return chordLength; }
            set 
            { 
                CogoValidators.CheckDoubleIsValid(value, "ChordLength");
                chordLength = value; 
            }
        }

        /// <summary>
        /// Gets or sets the distance unit of this TangentCurveCogoCall.
        /// </summary>
        public DistanceUnit DistanceUnit
        {
            get { return distanceUnit; }
            set { distanceUnit = value; }
        }
        
        /// <summary>
        /// Gets or sets the unit of chord length of the TangentCurveCogoCall 
        /// </summary>
        internal DistanceUnit ChordLengthUnit
        {
            get { return chordLengthUnit; }
            set { chordLengthUnit = value; }
        }

        /// <summary>
        /// Gets or sets the unit of direction.
        /// </summary>
        public CogoDirectionUnit DirectionUnit
        {
            get { return sourceCogoDirectionUnit; }
            set { sourceCogoDirectionUnit = value; }
        }

        /// <summary>
        /// Gets or sets the double-precision value that is arc-length for the TangentCurveCogoCall.
        /// </summary>
        internal double ArcLength
        {
            get { return arcLength; }
            set 
            {
                CogoValidators.CheckDoubleIsValid(value, "ArcLength");
                arcLength = value; 
            }
        }

        /// <summary>
        /// Gets or sets the unit of arc length for the TangentCurveCogoCall.
        /// </summary>
        internal DistanceUnit ArcLengthUnit
        {
            get { return arcLengthUnit; }
            set { arcLengthUnit = value; }
        }

        /// <summary>
        /// Gets or sets the double-precision value that is radius for the  TangentCurveCogoCall.
        /// </summary>
        public double Radius
        {
            get { return radius; }
            set 
            {
                CogoValidators.CheckDoubleIsValid(value, "Radius");
                radius = value; 
            }
        }

        /// <summary>
        /// Gets or sets the unit of radius for the TangentCurveCogoCall.
        /// </summary>
        internal DistanceUnit RadiusUnit
        {
            get { return radiusUnit; }
            set { radiusUnit = value; }
        }

        /// <summary>
        /// Gets or sets the double-precision value that is tangent angle.
        /// </summary>
        public double Angle
        {
            get { return angle; }
            set 
            {
                CogoValidators.CheckDoubleIsValid(value, "Angle");
                CogoValidators.CheckDoubleIsValidDecimalDegreeValue(value, "Angle");
                angle = value; 
            }
        }

        /// <summary>
        /// Get or set the vertex count that is used to compute the TangentCurveCogoCall.
        /// </summary>
        internal int VertexCount
        {
            get { return vertexCount; }
            set {
                CogoValidators.CheckVertexCountIsValid(value, "VertexCount");
                vertexCount = value; }
        }

        /// <summary>
        /// Get or set the angle direction unit that is used to compute the TangentCurveCogoCall.
        /// </summary>
        internal CogoDirectionUnit AngleDirectionUnit
        {
            get { return angleDirectionUnit; }
            set { angleDirectionUnit = value; }
        }

        /// <summary>
        /// Gets or sets the type of direction for the TangentCurveCogoCall.
        /// </summary>
        public CogoCurveDirection CurveDirection
        {
            get { return curveDirection; }
            set { curveDirection = value; }
        }

        /// <summary>
        /// Calculates the TangentCurveCogoCall using a backsight defined by the given start and backsight points.
        /// </summary>
        /// <param name="startPoint">A Point which is the start point of the TangentCogoCall.</param>
        /// <param name="backsightPoint">A Point which is the backsight point of the TangentCogoCall.</param>
        /// <param name="srid">A integer that specifies the spatial reference of the CogoCall.</param>
        /// <returns>
        /// A LineShape that is the traverse.
        /// </returns>
        protected override LineShape CalculateCallLineCore(PointShape startPoint, PointShape backsightPoint, int srid)
        {
            CogoValidators.CheckParameterIsNotNull(startPoint, "startPoint");
            CogoValidators.CheckParameterIsNotNull(backsightPoint, "backsightPoint");

            // Start and backsight are replaced by their reprojected points, and proj is kept so
            // the finished line can be projected back at the end.
            ManagedProj4Projection proj = ReprojectCogoParameters(ref startPoint, ref backsightPoint, srid);

            PointShape orginalBackPointShape = new PointShape(backsightPoint.X, backsightPoint.Y);
            PointShape orginalStartPointShape = new PointShape(startPoint.X, startPoint.Y);
            // Direction from the backsight to the start point, taking 180 as the starting
            // backsight. It drives the final rotation.
            double targetAngle = CogoDirectionHelper.ChangeCoordiantesForTC(orginalBackPointShape, orginalStartPointShape, CogoConsts.DefaultStartingBacksight);

            // Arc length and radius are both turned into latitude degrees from the same
            // DistanceUnit, so their ratio below is unitless.
            double arcLength = DecimalDegreesHelper.GetLatitudeDifferenceFromDistance(this.arcLength, this.DistanceUnit);
            double radius = DecimalDegreesHelper.GetLatitudeDifferenceFromDistance(this.radius, this.DistanceUnit);

            // A quarter of the central angle, in radians. The arc is built as four equal pieces so
            // each stays under 90 degrees, where the wedge below works: with an angle below 360,
            // angleRad stays below pi / 2 and its cosine stays positive.
            double angleRad = Math.PI * angle / 180 / 4;

            // The center sits one radius left of the start point, so the start lies on the circle
            // at angle zero and the arc leaves it heading straight up, running counterclockwise.
            PointShape center = new PointShape(orginalStartPointShape.X - radius, orginalStartPointShape.Y);

            double lowerRight1 = center.X + Math.Cos(angleRad) * radius;
            double lowerRight2 = center.Y + Math.Sin(angleRad) * radius;

            // The tangent at the piece's end point crosses the x axis at r / cos(angleRad), so the
            // triangle of this point, the end point and the center encloses the whole arc piece
            // from angle zero to angleRad.
            double lowerLeft = center.X + radius / Math.Cos(angleRad);
            double lowerLeft2 = center.Y;

            PolygonShape polygonShape = new PolygonShape(new RingShape(new Collection<Vertex>() { new Vertex(lowerLeft, lowerLeft2), new Vertex(lowerRight1, lowerRight2), new Vertex(center) })); ;
            // Fraction of a full circle the arc spans: a quarter circle gives 0.25.
            double allDegree = arcLength / (Math.PI * 2 * radius);

            // Shorter arcs get a denser circle. VertexCount 50 and a fraction of 0.25 give
            // (int)(50 / 0.25) / 4 = 50 vertices around the full circle.
            PolygonShape tempPolygon = new EllipseShape(center, radius).ToPolygon((int)(this.VertexCount / allDegree) / 4);
            LineShape tempLineShape = new LineShape(tempPolygon.OuterRing.Vertices);

            // Clipping the circle outline by the wedge leaves the first arc piece.
            LineShape temp = tempLineShape.GetIntersection(polygonShape as AreaBaseShape).Lines[0];
            // The copies are rebuilt from well-known binary because Rotate changes the shape it is
            // called on, and temp must stay as the first piece.
            LineShape secondTemp = new LineShape(temp.GetWellKnownBinary());
            LineShape thirdTemp = new LineShape(temp.GetWellKnownBinary());
            LineShape forthTemp = new LineShape(temp.GetWellKnownBinary());
            // Each copy is turned about the center by one more quarter of the angle, so the four
            // pieces join end to end.
            secondTemp.Rotate(center, (float)(angleRad / Math.PI * 180));
            thirdTemp.Rotate(center, (float)(angleRad / Math.PI * 180) * 2);
            forthTemp.Rotate(center, (float)(angleRad / Math.PI * 180) * 3);

            var newLineShape = new LineShape();
            // A right curve is the left curve mirrored across the vertical line through the start
            // point, so x becomes 2 * startX - x.
            if (curveDirection == CogoCurveDirection.Right)
            {
                
                foreach (Vertex vertex in temp.Vertices)
                {
                    newLineShape.Vertices.Add(new Vertex(orginalStartPointShape.X * 2 - vertex.X, vertex.Y));
                }
                foreach (Vertex vertex in secondTemp.Vertices)
                {
                    newLineShape.Vertices.Add(new Vertex(orginalStartPointShape.X * 2 - vertex.X, vertex.Y));
                }
                foreach (Vertex vertex in thirdTemp.Vertices)
                {
                    newLineShape.Vertices.Add(new Vertex(orginalStartPointShape.X * 2 - vertex.X, vertex.Y));
                }
                foreach (Vertex vertex in forthTemp.Vertices)
                {
                    newLineShape.Vertices.Add(new Vertex(orginalStartPointShape.X * 2 - vertex.X, vertex.Y));
                }

                
            }
            else
            {
                  foreach (Vertex vertex in temp.Vertices)
                    {
                        newLineShape.Vertices.Add(new Vertex(vertex.X, vertex.Y));
                    }
                    foreach (Vertex vertex in secondTemp.Vertices)
                    {
                        newLineShape.Vertices.Add(new Vertex(vertex.X, vertex.Y));
                    }
                    foreach (Vertex vertex in thirdTemp.Vertices)
                    {
                        newLineShape.Vertices.Add(new Vertex(vertex.X, vertex.Y));
                    }
                    foreach (Vertex vertex in forthTemp.Vertices)
                    {
                        newLineShape.Vertices.Add(new Vertex(vertex.X, vertex.Y));
                    }

            }

            // Turns the curve, built with an upward tangent at the start, onto the direction set
            // by the backsight.
            newLineShape.Rotate(orginalStartPointShape, 360 - (float)targetAngle);

            // Returns the line to the caller's spatial reference.
            newLineShape = CogoCall.ReprojectCogoRestul(proj, newLineShape);

            return newLineShape;
        }

        /// <summary>
        /// Gets the string values of this Cogo TangentCurveCogoCall, which can alse be used to deserialize this Cogo TangentCurveCogoCall.
        /// </summary>
        /// <param name="returningDirectionType">The CogoDirectionType of the TangentCurveCogoCall</param>
        /// <param name="returningDirectionUnit">The CogoDirectionUnit of the TangentCurveCogoCall</param>
        /// <returns>The string of this TangentCurveCogoCall.</returns>
        protected override string GetTraverseStringCore(CogoDirectionType returningDirectionType, CogoDirectionUnit returningDirectionUnit)
        {
            // Writes text such as "TC D 45 R 100 L": the angle in the requested unit, then the
            // radius and L or R. LoadFromTraverseStringCore reads this same token layout.
            string returningAngle = Angle.ToString();

            returningAngle = CogoDirectionHelper.ConvertDirectionUnit(returningAngle, DirectionUnit, returningDirectionUnit);
            double returningRadius = Conversion.ConvertMeasureUnits(Radius, this.DistanceUnit, this.DistanceUnit);
            string returningDirection = curveDirection == CogoCurveDirection.Left ? "L" : "R";
            return String.Format("TC D {0} R {1} {2}", returningAngle, returningRadius, returningDirection);
        }

        /// <summary>
        /// Gets the descriptive string.
        /// </summary>
        /// <remarks>
        /// The format is "Angle:  , Radius:".
        /// </remarks>
        /// <param name="returningDirectionType">The CogoDirectionType of the returning result.</param>
        /// <param name="returningDirectionUnit">The CogoDirectionUnit of the returning result.</param>
        /// <returns>A descriptive string.</returns>
        protected override string GetDescriptionStringCore(CogoDirectionType returningDirectionType, CogoDirectionUnit returningDirectionUnit)
        {
            string returningFormattedAngle = CogoDirectionHelper.ConvertDirectionUnit(Angle.ToString(), DirectionUnit, returningDirectionUnit);
            // Keeps only DefaultPrecision digits after the decimal point of the angle text; the
            // Replace group captures any digits beyond them.
            Regex regex = new Regex(@"\.\d{" + CogoCall.DefaultPrecision + @"}(?<Replace>\d*)");
            if (regex.IsMatch(returningFormattedAngle))
            {
                string groupReplace = regex.Match(returningFormattedAngle).Groups["Replace"].Value;
                if (groupReplace != string.Empty)
                {
                    returningFormattedAngle = returningFormattedAngle.Replace(groupReplace, "");
                }
            }
            string returningTangentCurveDirection = curveDirection == CogoCurveDirection.Left ? "Left" : "Right";
            Radius = Math.Round(Radius, CogoCall.DefaultPrecision);
             return string.Format("Angle: {0}, Radius: {1:F2} {2}", returningFormattedAngle, Radius, returningTangentCurveDirection);
        }

        /// <summary>
        /// Loads the TangentCurveCogoCall values from the given string and restores them to the CogoCall.
        /// </summary>
        /// <param name="traverseString">The string to load.</param>
        /// <param name="directionType">The CogoDirectionType of the TangentCurveCogoCall.</param>
        /// <param name="directionUnit">The CogoDirectionUnit of the TangentCurveCogoCall.</param>
        protected override void LoadFromTraverseStringCore(string traverseString, CogoDirectionType directionType, CogoDirectionUnit directionUnit)
        {
            CogoValidators.CheckStringIsNotNullOrEmpty(traverseString, "courseString");

            // Tokens are read by position, as in "TC D 45 R 100 L": index 2 is the angle, 4 the
            // radius and 5 the direction. Fewer than six tokens throws IndexOutOfRangeException.
            String[] splittedStrings = traverseString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            string distanceString = splittedStrings[2];
            // The angle text is converted from the string's unit into this call's DirectionUnit
            // before parsing.
            string formattedDistanceString = CogoDirectionHelper.ConvertDirectionUnit(distanceString.ToString(), directionUnit, DirectionUnit);
            double angle = double.Parse(formattedDistanceString);
            double radius = double.Parse(splittedStrings[4]);
            // Any token other than exactly "L" is read as a right curve.
            CogoCurveDirection curveDirection = splittedStrings[5] == "L" ? CogoCurveDirection.Left : CogoCurveDirection.Right;
            // Reloading also resets DistanceUnit to feet and VertexCount to 50.
            Initialize(TangentParameterType.Angle, angle, TangentParameterType.Radius, radius, curveDirection);
        }

        /// <summary>
        /// Fills the radius, the angle in degrees and the arc length from any two different
        /// parameters, so the three always agree. Passing the same type twice matches no branch and
        /// leaves them as they were. Fields are written directly, without the Radius and Angle
        /// setter checks.
        /// </summary>
        private void Initialize(TangentParameterType tangentParameterType1, double parameter1, TangentParameterType tangentParameterType2, double parameter2, CogoCurveDirection curveDirection)
        {
            if (tangentParameterType1 == TangentParameterType.Radius && tangentParameterType2 == TangentParameterType.Angle)
            {
                // Arc equals radius times the angle in radians: radius 100 and 90 degrees give
                // 157.08.
                this.arcLength = parameter1 * parameter2 * Math.PI / 180;
                this.radius = parameter1;
                this.angle = parameter2;
            }
            else if (tangentParameterType1 == TangentParameterType.Angle && tangentParameterType2 == TangentParameterType.Radius)
            {
                this.arcLength = parameter1 * parameter2 * Math.PI / 180;
                this.radius = parameter2;
                this.angle = parameter1;
            }
            else if (tangentParameterType1 == TangentParameterType.ArcLength && tangentParameterType2 == TangentParameterType.Radius)
            {
                this.arcLength = parameter1;
                this.radius = parameter2;
                // Angle equals arc over radius, in degrees: arc 157.08 and radius 100 give 90.
                this.angle = (parameter1 / parameter2) * 180 / Math.PI;
            }
            else if (tangentParameterType1 == TangentParameterType.Radius && tangentParameterType2 == TangentParameterType.ArcLength)
            {
                this.arcLength = parameter2;
                this.radius = parameter1;
                this.angle = (parameter2 / parameter1) * 180 / Math.PI;
            }
            else if (tangentParameterType1 == TangentParameterType.ArcLength && tangentParameterType2 == TangentParameterType.Angle)
            {
                this.arcLength = parameter1;
                // Radius equals arc over the angle in radians: arc 157.08 and 90 degrees give 100.
                this.radius = parameter1 / (Math.PI * parameter2 / 180);
                this.angle = parameter2;
            }
            else if (tangentParameterType1 == TangentParameterType.Angle && tangentParameterType2 == TangentParameterType.ArcLength)
            {
                this.arcLength = parameter2;
                this.radius = parameter2 / (Math.PI * parameter1 / 180);
                this.angle = parameter1;
            }
            else if (tangentParameterType1 == TangentParameterType.ChordLength && tangentParameterType2 == TangentParameterType.Radius)
            {
                this.radius = parameter2;
                // Half the chord over the radius is the sine of half the angle: chord 100 and
                // radius 100 give 2 * asin(0.5) = 60 degrees and an arc of 104.72.
                this.angle = Math.Asin(parameter1 / parameter2 / 2) * 2 * 180 / Math.PI;
                this.arcLength = this.radius * this.angle * Math.PI / 180;
            }
            else if (tangentParameterType1 == TangentParameterType.Radius && tangentParameterType2 == TangentParameterType.ChordLength)
            {
                this.radius = parameter1;
                this.angle = Math.Asin(parameter2 / parameter1 / 2) * 2 * 180 / Math.PI;
                this.arcLength = this.radius * this.angle * Math.PI / 180;
            }
            else if (tangentParameterType1 == TangentParameterType.ChordLength && tangentParameterType2 == TangentParameterType.Angle)
            {
                // Chord 100 at 60 degrees gives 50 / sin(30 degrees) = radius 100.
                this.radius = parameter1 / 2 / Math.Sin((Math.PI * parameter2 / 180) / 2);
                this.angle = parameter2;
                this.arcLength = this.radius * this.angle * Math.PI / 180;
            }
            else if (tangentParameterType1 == TangentParameterType.Angle && tangentParameterType2 == TangentParameterType.ChordLength)
            {
                this.radius = parameter2 / 2 / Math.Sin((Math.PI * parameter1 / 180) / 2);
                this.angle = parameter1;
                this.arcLength = this.radius * this.angle * Math.PI / 180;
            }
            else if (tangentParameterType1 == TangentParameterType.ArcLength && tangentParameterType2 == TangentParameterType.ChordLength)
            {
                // Arc and chord give no closed form for the angle, so GetCenterCircleDegree solves
                // for it numerically in radians.
                this.angle = GetCenterCircleDegree(parameter1, parameter2) / Math.PI * 180;
                this.arcLength = parameter1;
                this.radius = this.arcLength / (angle * Math.PI / 180);
            }
            else if (tangentParameterType1 == TangentParameterType.ChordLength && tangentParameterType2 == TangentParameterType.ArcLength)
            {
                this.angle = GetCenterCircleDegree(parameter2, parameter1) / Math.PI * 180;
                this.arcLength = parameter2;
                this.radius = this.arcLength / (angle * Math.PI / 180);
            }

            this.curveDirection = curveDirection;

            // Every Initialize call sets feet and 50 vertices, overwriting any earlier values.
            this.DistanceUnit = DistanceUnit.Feet;
            this.VertexCount = 50;
        }

        /// <summary>
        /// Returns the central angle in radians. Chord over arc equals sin(h) / h for the half
        /// angle h, which falls steadily on (0, pi], so h is found by bisection.
        /// </summary>
        private double GetCenterCircleDegree(double arcLength, double chordLength)
        {
            CogoValidators.CheckArcAndChordLengthISValid(arcLength, chordLength);
            double precision = 1e-7;

            // A semicircle has arc = chord * pi / 2 and a central angle of exactly pi.
            if (Math.Abs(arcLength - chordLength * Math.PI / 2) < precision)
            {
                return Math.PI;
            }

            // A quarter circle of radius 100 has arc 157.08 and chord 141.42. Their slope of
            // 0.9003 gives h = pi / 4, so the angle is 90 degrees.
            double destSlope = chordLength / arcLength;
            double maxSlope = 0.6366197723675814;//Sin(pi/2)/(pi/2)
            double result = 0;
            // Below 2 / pi the half angle lies past pi / 2; above it, the half angle lies under pi
            // / 2.
            if (destSlope < maxSlope)
            {
                result = BinaryApproachSlope((Math.PI / 2), Math.PI, destSlope, precision);
            }
            else if (destSlope > maxSlope)
            {
                // The lower bound stays above zero, where sin(h) / h would be 0 / 0.
                result = BinaryApproachSlope(precision / 10, (Math.PI) / 2, destSlope, precision);
            }
            else
            {
                return Double.NaN;
            }
            result = result * 2;

            return result;
        }

        /// <summary>
        /// Bisects [minValue, maxValue] for the h where sin(h) / h equals destSlop. It stops once
        /// the interval or the slope error falls below precision, about 24 halvings from a range of
        /// pi / 2 at 1e-7.
        /// </summary>
        private static double BinaryApproachSlope(double minValue, double maxValue, double destSlop, double precision)
        {
            if (Math.Abs(minValue - maxValue) < precision)// the precision of the angle is far beyond than the slope.
            {
                return (minValue + maxValue) / 2;
            }
            double diff = ((minValue + maxValue) / 2);
            double sinval = (Math.Sin(diff) / diff);
            if (Math.Abs((sinval - destSlop)) < precision)
            {
                return (minValue + maxValue) / 2;
            }

            // If sin(h) / h is still too large, h is too small, so the search moves to the upper
            // half.
            if (sinval > destSlop)
            {
                return BinaryApproachSlope((minValue + maxValue) / 2, maxValue, destSlop, precision);
            }
            else
            {
                return BinaryApproachSlope(minValue, (minValue + maxValue) / 2, destSlop, precision);
            }
        }
    }
}
