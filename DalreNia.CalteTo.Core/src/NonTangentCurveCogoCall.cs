/*
 * Models a circular curve call that stores radius, central angle in degrees, arc length and the
 * bearing of the tangent at its start. Initialize derives the missing values from two different
 * ones of angle, radius, arc length and chord. It turns a tangent, radial or chord bearing into
 * the start tangent and resets DistanceUnit to Feet and VertexCount to 50. CalculateCallLineCore
 * reads those fields to approximate the arc as a polyline. GetTraverseStringCore writes, and
 * LoadFromTraverseStringCore reads, the space-separated "NC D angle R radius C bearing L|R" form
 * by token position.
 */
namespace DalreNia.CalteTo.Core
{
    using System;
    using System.Collections.ObjectModel;
    using System.Text.RegularExpressions;

    public class NonTangentCurveCogoCall : CogoCall
    {
        private double arcLength;
        private double chordLength;
        private double radius;
        private double angle;
        private int vertexCount;
        private double curveDirectionAngle;
        private CogoCurveDirection curveDirection;
        private CogoDirectionType sourceCogoDirectionType;
        private CogoDirectionUnit sourceCogoDirectionUnit;
        private DistanceUnit distanceUnit;
        private DistanceUnit chordLengthUnit;
        private DistanceUnit arcLengthUnit;
        private DistanceUnit radiusUnit;
        private CogoDirectionUnit angleDirectionUnit;

        public NonTangentCurveCogoCall()
        { ;}

        /// <summary>
        /// Angles given here are read as decimal-degree north azimuths; the two curve parameters
        /// may come in either order.
        /// </summary>
        public NonTangentCurveCogoCall(TangentParameterType tangentParameterType1, double parameter1, TangentParameterType tangentParameterType2, double parameter2, CogoCurveDirection curveDirection, CurveTurnParameterType curveTurnParameterType, double curveTurnAngle)
        {
            sourceCogoDirectionType = CogoDirectionType.NorthAzimuth;
            sourceCogoDirectionUnit = CogoDirectionUnit.DecimalDegrees;

            Initialize(tangentParameterType1, parameter1, tangentParameterType2, parameter2, curveDirection, curveTurnParameterType, curveTurnAngle);
        }

        #region Public Properties

        public CogoDirectionType DirectionType
        {
            get { return sourceCogoDirectionType; }
            set { sourceCogoDirectionType = value; }
        }

        public CogoDirectionUnit DirectionUnit
        {
            get { return sourceCogoDirectionUnit; }
            set { sourceCogoDirectionUnit = value; }
        }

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
        /// Unit for arcLength and radius in CalculateCallLineCore; Initialize sets it to Feet, so
        /// any other unit must be set after constructing or loading.
        /// </summary>
        public DistanceUnit DistanceUnit
        {
            get { return distanceUnit; }
            set { distanceUnit = value; }
        }

        internal DistanceUnit ChordLengthUnit
        {
            get { return chordLengthUnit; }
            set { chordLengthUnit = value; }
        }

        internal double ArcLength
        {
            get { return arcLength; }
            set
            {
                CogoValidators.CheckDoubleIsValid(value, "ArcLength");
                arcLength = value;
            }
        }

        internal DistanceUnit ArcLengthUnit
        {
            get { return arcLengthUnit; }
            set { arcLengthUnit = value; }
        }

        public double Radius
        {
            get { return radius; }
            set
            {
                CogoValidators.CheckDoubleIsValid(value, "Radius");
                radius = value;
            }
        }

        internal DistanceUnit RadiusUnit
        {
            get { return radiusUnit; }
            set { radiusUnit = value; }
        }

        /// <summary>
        /// Initialize writes the backing field directly, so angles it derives bypass these
        /// validators.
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
        /// Scales how many circle vertices CalculateCallLineCore generates; Initialize sets 50,
        /// while the parameterless constructor leaves it at zero.
        /// </summary>
        public int VertexCount
        {
            get { return vertexCount; }
            set
            {
                CogoValidators.CheckVertexCountIsValid(value, "VertexCount");
                vertexCount = value;
            }
        }

        internal CogoDirectionUnit AngleDirectionUnit
        {
            get { return angleDirectionUnit; }
            set { angleDirectionUnit = value; }
        }

        public CogoCurveDirection CurveDirection
        {
            get { return curveDirection; }
            set { curveDirection = value; }
        }

        /// <summary>
        /// Start tangent bearing in degrees; CalculateCallLineCore turns the finished line about
        /// the start point by 360 minus this value.
        /// </summary>
        public double CurveDirectionAngle
        {
            get { return curveDirectionAngle; }
            set
            {
                CogoValidators.CheckDoubleIsValid(value, "CurveDirectionAngle");
                curveDirectionAngle = value;
            }
        }

        #endregion

        #region Protected Methods

        protected override LineShape CalculateCallLineCore(PointShape startPoint, PointShape backsightPoint, int srid)
        {
            CogoValidators.CheckParameterIsNotNull(startPoint, "startPoint");

            ManagedProj4Projection proj4 = ReprojectCogoParameters(ref startPoint, ref backsightPoint, srid);

            PointShape cp = new PointShape(startPoint.X, startPoint.Y);

            // Arc length and radius pass through the same conversion with DistanceUnit, so the
            // later ratio arc / (2 * PI * r) compares like units.
            double arc = DecimalDegreesHelper.GetLatitudeDifferenceFromDistance(arcLength, this.DistanceUnit);
            double r = DecimalDegreesHelper.GetLatitudeDifferenceFromDistance(radius, this.DistanceUnit);
            // A quarter of the central angle in radians, since the arc is built from four pieces
            // of this span; 90 degrees gives PI / 8.
            double cd = angle * Math.PI / 180 / 4;

            // With the center r to the west, the start lies at angle 0 on the circle, where the
            // tangent points along +Y and the arc bends toward the center.
            PointShape centerPoint = new PointShape(cp.X - r, cp.Y);

            double x1 = centerPoint.X + Math.Cos(cd) * r;
            double y1 = centerPoint.Y + Math.Sin(cd) * r;

            // This is where the tangent at (x1, y1) crosses the X axis, so the triangle of the two
            // points and the center bounds exactly the sector from 0 to cd; r / cos(cd) grows
            // without limit as cd nears 90 degrees, a 360-degree angle.
            double x2 = centerPoint.X + (r / Math.Cos(cd));
            double y2 = centerPoint.Y;

            PolygonShape polygon = new PolygonShape(new RingShape(new Collection<Vertex>
            {
                new Vertex(x2, y2),
                new Vertex(x1, y1),
                new Vertex(centerPoint)
            }));

            PointShape circleCenterPoint = new PointShape(centerPoint);
            // degree is the share of the full circle the arc covers; c spreads VertexCount /
            // degree vertices over the whole circle and then divides by four with integer
            // division, e.g. VertexCount 50 and a share of 0.25 give 200 / 4 = 50.
            double degree = arc / (2 * Math.PI * r);
            int c = (int)(this.VertexCount / degree) / 4;
            PolygonShape ellipse = new EllipseShape(circleCenterPoint, r).ToPolygon(c);
            LineShape pointsAtCircle = new LineShape(ellipse.OuterRing.Vertices);

            // Clipping the circle outline with the wedge leaves the first arc piece, from the
            // start to angle cd; only the first resulting line is used.
            LineShape circleLine = pointsAtCircle.GetIntersection(polygon).Lines[0];
            // Copies are rebuilt from well-known binary so that rotating them leaves circleLine
            // untouched; rotating by one, two and three times cd places them end to end, and the
            // four pieces together span the full angle.
            LineShape lineBySecond = new LineShape(circleLine.GetWellKnownBinary());
            lineBySecond.Rotate(circleCenterPoint, (float)(cd / Math.PI * 180));
            LineShape lineByThird = new LineShape(circleLine.GetWellKnownBinary());
            lineByThird.Rotate(circleCenterPoint, (float)(cd / Math.PI * 180) * 2);
            LineShape lineByFourth = new LineShape(circleLine.GetWellKnownBinary());
            lineByFourth.Rotate(circleCenterPoint, (float)(cd / Math.PI * 180) * 3);

            LineShape lineShape = new LineShape();
            Vertex vertex;
            // A right curve mirrors every vertex across the vertical line through the start, which
            // puts the center to the east so the arc bends the other way; a left curve keeps the
            // vertices as built.
            if (curveDirection == CogoCurveDirection.Right)
            {
                foreach (Vertex p in circleLine.Vertices)
                {
                    vertex = p;
                    // 2 * o.x - p.x
                    lineShape.Vertices.Add(new Vertex(cp.X * 2 - vertex.X, vertex.Y));
                }

                foreach (Vertex p in lineBySecond.Vertices)
                {
                    vertex = p;
                    lineShape.Vertices.Add(new Vertex(cp.X * 2 - vertex.X, vertex.Y));
                }

                foreach (Vertex p in lineByThird.Vertices)
                {
                    vertex = p;
                    lineShape.Vertices.Add(new Vertex(cp.X * 2 - vertex.X, vertex.Y));
                }

                foreach (Vertex p in lineByFourth.Vertices)
                {
                    vertex = p;
                    lineShape.Vertices.Add(new Vertex(cp.X * 2 - vertex.X, vertex.Y));
                }
            }
            else
            {
                foreach (Vertex p in circleLine.Vertices)
                {
                    vertex = p;
                    lineShape.Vertices.Add(vertex);
                }

                foreach (Vertex p in lineBySecond.Vertices)
                {
                    vertex = p;
                    lineShape.Vertices.Add(vertex);
                }

                foreach (Vertex p in lineByThird.Vertices)
                {
                    vertex = p;
                    lineShape.Vertices.Add(vertex);
                }

                foreach (Vertex p in lineByFourth.Vertices)
                {
                    vertex = p;
                    lineShape.Vertices.Add(vertex);
                }
            }

            lineShape.Rotate(cp, 360 - (float)CurveDirectionAngle);

            lineShape = ReprojectCogoRestul(proj4, lineShape);

            return lineShape;
        }

        /// <summary>
        /// Tokens land where LoadFromTraverseStringCore reads them: angle at index 2, radius at 4,
        /// bearing at 6, L or R at 7. Angle and radius become text in the current culture.
        /// </summary>
        protected override string GetTraverseStringCore(CogoDirectionType returningDirectionType, CogoDirectionUnit returningDirectionUnit)
        {
            //"NC D 58.5513849 R 274.0729551 C N11.4700220E R"

            string angle = CogoDirectionHelper.ConvertDirectionUnit(Angle.ToString(), DirectionUnit, returningDirectionUnit);
            // Spaces inside the converted bearing are removed so it stays one token when the
            // string is split on spaces.
            string tangentDirection = CogoDirectionHelper.ConvertDirectionUnit(CurveDirectionAngle.ToString(), DirectionType, DirectionUnit, returningDirectionType, returningDirectionUnit);
            string[] temp = tangentDirection.Split(new char[] { ' ' });
            tangentDirection = "";
            foreach (string t in temp)
            {
                tangentDirection += t;
            }

            double radius = Conversion.ConvertMeasureUnits(Radius, this.DistanceUnit, this.DistanceUnit);
            string curveDirectionString = curveDirection == CogoCurveDirection.Left ? "L" : "R";

            return string.Format("NC D {0} R {1} C {2} {3}", angle, radius, tangentDirection.Replace(" ", ""), curveDirectionString);
        }

        protected override string GetDescriptionStringCore(CogoDirectionType returningDirectionType, CogoDirectionUnit returningDirectionUnit)
        {
            string angle = CogoDirectionHelper.ConvertDirectionUnit(Angle.ToString(), DirectionUnit, returningDirectionUnit);

            // Matches a dot and DefaultPrecision digits and captures the digits after them;
            // removing the capture shortens "12.3456" to "12.34".
            Regex angleFormat = new Regex(@"\." + @"\d{" + DefaultPrecision + "}" + @"(?<Replace>\d*)");
            if (angleFormat.IsMatch(angle))
            {
                string replaceText = angleFormat.Match(angle).Groups["Replace"].Value;
                if (replaceText != string.Empty)
                {
                    angle = angle.Replace(replaceText, "");
                }
            }

            // The bearing is cut to three decimals before conversion, while the angle is converted
            // from its full value and trimmed afterwards.
            string tangentDirection = CogoDirectionHelper.ConvertDirectionUnit(string.Format("{0:F3}", CurveDirectionAngle), DirectionType, DirectionUnit, returningDirectionType, returningDirectionUnit);

            string curveDirectionString = curveDirection == CogoCurveDirection.Left ? "Left" : "Right";
            // Rounding is written back through the Radius property, so after this call the stored
            // radius keeps two decimals (274.0729551 becomes 274.07), and later geometry uses that
            // value.
            Radius = Math.Round(Radius, DefaultPrecision);

            return string.Format("Angle: {0}, Radius: {1:F2}, Tangent direction: {2} {3}", angle, Radius, tangentDirection, curveDirectionString);
        }

        protected override void LoadFromTraverseStringCore(string traverseString, CogoDirectionType directionType, CogoDirectionUnit directionUnit)
        {
            CogoValidators.CheckStringIsNotNullOrEmpty(traverseString, "courseString");

            // Tokens are read by position only; the words at 0, 1, 3 and 5 are not checked, and
            // fewer than eight tokens makes the indexing throw IndexOutOfRangeException.
            string[] formatArray = traverseString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            string tangentAngleString = formatArray[2];
            string tangentBearingString = formatArray[6];

            // The bearing is converted from the given type and unit into this call's DirectionType
            // and DirectionUnit, and the angle only between units, so the stored values are in the
            // form the string methods convert from.
            tangentBearingString = CogoDirectionHelper.ConvertDirectionUnit(formatArray[6], directionType, directionUnit, DirectionType, DirectionUnit);

            string angleString = CogoDirectionHelper.ConvertDirectionUnit(tangentAngleString.ToString(), directionUnit, DirectionUnit);
            double angle = double.Parse(angleString);
            double radius = double.Parse(formatArray[4]);
            // Only an exact "L" gives a left curve; any other token, lowercase "l" included, gives
            // Right.
            CogoCurveDirection curveDirection = formatArray[7] == "L" ? CogoCurveDirection.Left : CogoCurveDirection.Right;
            double curveDirectionAngle = double.Parse(tangentBearingString);
            // Loading goes through Initialize, so arc length is recomputed from angle and radius,
            // and DistanceUnit and VertexCount go back to Feet and 50.
            Initialize(TangentParameterType.Angle, angle, TangentParameterType.Radius, radius, curveDirection, CurveTurnParameterType.Tangent, curveDirectionAngle);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The twelve branches cover each ordered pair of two different parameter types and fill
        /// arcLength, radius and angle (degrees), linked by arc = radius * angle * PI / 180; a pair
        /// of the same type matches no branch and leaves those fields unchanged.
        /// </summary>
        private void Initialize(TangentParameterType tangentParameterType1, double parameter1, TangentParameterType tangentParameterType2, double parameter2, CogoCurveDirection curveDirection, CurveTurnParameterType curveTurnParameterType, double curveTurnAngle)
        {
            if (tangentParameterType1 == TangentParameterType.Radius && tangentParameterType2 == TangentParameterType.Angle)
            {
                // Radius 100 and angle 90 give an arc of 100 * 90 * PI / 180 = 157.08.
                arcLength = parameter1 * parameter2 * Math.PI / 180;
                radius = parameter1;
                angle = parameter2;
            }
            else if (tangentParameterType1 == TangentParameterType.Angle && tangentParameterType2 == TangentParameterType.Radius)
            {
                arcLength = parameter1 * parameter2 * Math.PI / 180;
                radius = parameter2;
                angle = parameter1;
            }
            else if (tangentParameterType1 == TangentParameterType.ArcLength && tangentParameterType2 == TangentParameterType.Radius)
            {
                arcLength = parameter1;
                radius = parameter2;
                angle = parameter1 / parameter2 * 180 / Math.PI;
            }
            else if (tangentParameterType1 == TangentParameterType.Radius && tangentParameterType2 == TangentParameterType.ArcLength)
            {
                arcLength = parameter2;
                radius = parameter1;
                angle = parameter2 / parameter1 * 180 / Math.PI;
            }
            else if (tangentParameterType1 == TangentParameterType.ArcLength && tangentParameterType2 == TangentParameterType.Angle)
            {
                arcLength = parameter1;
                radius = parameter1 / (Math.PI * parameter2 / 180);
                angle = parameter2;
            }
            else if (tangentParameterType1 == TangentParameterType.Angle && tangentParameterType2 == TangentParameterType.ArcLength)
            {
                arcLength = parameter2;
                radius = parameter2 / (Math.PI * parameter1 / 180);
                angle = parameter1;
            }
            else if (tangentParameterType1 == TangentParameterType.ChordLength && tangentParameterType2 == TangentParameterType.Radius)
            {
                radius = parameter2;
                // angle = 2 * asin(chord / (2 * radius)): chord 100 with radius 100 gives 60
                // degrees and arc 104.72. A chord longer than twice the radius makes Math.Asin
                // return NaN.
                angle = Math.Asin(parameter1 / parameter2 / 2) * 2 * 180 / Math.PI;
                arcLength = radius * angle * Math.PI / 180;
            }
            else if (tangentParameterType1 == TangentParameterType.Radius && tangentParameterType2 == TangentParameterType.ChordLength)
            {
                radius = parameter1;
                angle = Math.Asin(parameter2 / parameter1 / 2) * 2 * 180 / Math.PI;
                arcLength = radius * angle * Math.PI / 180;
            }
            else if (tangentParameterType1 == TangentParameterType.ChordLength && tangentParameterType2 == TangentParameterType.Angle)
            {
                // radius = chord / (2 * sin(angle / 2)): chord 100 with angle 60 gives radius 100.
                radius = parameter1 / 2 / Math.Sin(Math.PI * parameter2 / 180 / 2);
                angle = parameter2;
                arcLength = radius * angle * Math.PI / 180;
            }
            else if (tangentParameterType1 == TangentParameterType.Angle && tangentParameterType2 == TangentParameterType.ChordLength)
            {
                radius = parameter2 / 2 / Math.Sin(Math.PI * parameter1 / 180 / 2);
                angle = parameter1;
                arcLength = radius * angle * Math.PI / 180;
            }
            else if (tangentParameterType1 == TangentParameterType.ArcLength && tangentParameterType2 == TangentParameterType.ChordLength)
            {
                // Arc and chord have no closed form, so GetCenterCircleDegree solves for the
                // central angle in radians and the radius follows as arc divided by that angle.
                angle = GetCenterCircleDegree(parameter1, parameter2) / Math.PI * 180;
                arcLength = parameter1;
                radius = arcLength / (angle * Math.PI / 180);
            }
            else if (tangentParameterType1 == TangentParameterType.ChordLength && tangentParameterType2 == TangentParameterType.ArcLength)
            {
                angle = GetCenterCircleDegree(parameter2, parameter1) / Math.PI * 180;
                arcLength = parameter2;
                radius = arcLength / (angle * Math.PI / 180);
            }
            this.curveDirection = curveDirection;
            DistanceUnit = DistanceUnit.Feet;
            VertexCount = 50;
            // A tangent bearing is used as is; a radial one is turned back 90 degrees, e.g. 30
            // becomes -60 and then 300 below.
            if (curveTurnParameterType == CurveTurnParameterType.Tangent)
            {
                this.CurveDirectionAngle = curveTurnAngle;
            }
            else if (curveTurnParameterType == CurveTurnParameterType.Radial)
            {
                this.CurveDirectionAngle = curveTurnAngle - 90;
            }
            else if (curveTurnParameterType == CurveTurnParameterType.Chord)
            {
                // The chord bearing is offset by half the central angle: chord - angle / 2 for a
                // right curve, and chord + angle / 2 for a left curve once twice the difference is
                // added back. Chord 10 with angle 40 gives 350 right (after the wrap below) and 30
                // left.
                this.CurveDirectionAngle = curveTurnAngle - Angle / 2;
                if (this.curveDirection == CogoCurveDirection.Left)
                {
                    this.CurveDirectionAngle += 2 * (curveTurnAngle - CurveDirectionAngle);
                    if (curveDirectionAngle >= 360)
                    {
                        curveDirectionAngle -= 360;
                    }
                }
            }
            // One added 360 brings values from -360 up to 0 into range; the left-curve wrap above
            // writes the field directly, skipping the validator.
            if (this.CurveDirectionAngle < 0)
            {
                this.CurveDirectionAngle += 360;
            }
        }

        /// <summary>
        /// Solves chord / arc = sin(x) / x for the half angle x by bisection and returns 2x in
        /// radians. sin(x) / x falls from 1 toward 0 on (0, PI) and equals 2 / PI at x = PI / 2, so
        /// comparing d with 2 / PI picks which half of the range to search.
        /// </summary>
        private double GetCenterCircleDegree(double arcLength, double chordLength)
        {
            CogoValidators.CheckArcAndChordLengthISValid(arcLength, chordLength);

            double precision = 1E-07;

            // An arc equal to chord * PI / 2 within 1E-07 is a half circle and returns PI at once;
            // a ratio exactly 2 / PI that escapes this test yields NaN.
            if (Math.Abs(arcLength - chordLength * Math.PI / 2) < precision)
            {
                return Math.PI;
            }

            double d = chordLength / arcLength;
            double maxValue = 2 / Math.PI;
            double degree = 0;
            if (d < maxValue)
            {
                degree = BinaryApproachSlope(Math.PI / 2, Math.PI, d, precision);
            }
            else if (d > maxValue)
            {
                // The lower bound avoids zero, where sin(x) / x divides by zero. A 60-degree angle
                // (half angle 0.5236) gives d = 0.5 / 0.5236 = 0.9549, above 0.6366, so the search
                // runs over (1E-08, PI / 2).
                degree = BinaryApproachSlope(precision / 10, Math.PI / 2, d, precision);
            }
            else
            {
                return double.NaN;
            }

            degree = degree * 2;
            return degree;
        }

        /// <summary>
        /// Assumes sin(x) / x decreases over the range, so a midpoint value above destSlop moves
        /// the lower bound up and anything else moves the upper bound down. It returns the midpoint
        /// once the interval is narrower than precision or the value is within precision; from a
        /// width of PI / 2 and precision 1E-07 this takes about 24 halvings.
        /// </summary>
        private static double BinaryApproachSlope(double minValue, double maxValue, double destSlop, double precision)
        {
            if (Math.Abs(minValue - maxValue) < precision)
            {
                return (minValue + maxValue) / 2;
            }

            double middle = (minValue + maxValue) / 2;
            double currentValue = Math.Sin(middle) / middle;

            if (Math.Abs(currentValue - destSlop) < precision)
            {
                return (minValue + maxValue) / 2;
            }
            else if (currentValue > destSlop)
            {
                return BinaryApproachSlope((minValue + maxValue) / 2, maxValue, destSlop, precision);
            }
            else
            {
                return BinaryApproachSlope(minValue, (minValue + maxValue) / 2, destSlop, precision);
            }
        }
        #endregion
    }
}
