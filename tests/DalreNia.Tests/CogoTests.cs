/*
 * Checks the coordinate-geometry calls (direction-distance, angle-distance, XY, tangent and
 * non-tangent curves) by the end points they compute, by their traverse and description strings,
 * and by the input they reject. Every end point is checked in degrees on a sphere, so one unit of
 * the expected values is Feet1000, the size of the 1000-foot distances most calls use. The shared
 * static points give a start at the origin and backsights one unit south or west of it. AssertEnds
 * checks only the first and last vertex of each line, so the inner vertices of a curve are not
 * compared except by the explicit check in the curve test.
 */
using System;
using System.Linq;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class CogoTests
    {
        // 1000 feet on the sphere of radius 6371 km, in degrees.
        private static readonly double Feet1000 = 0.3048 / 6371 * 180 / Math.PI;
        /// <summary>
        /// Most calls start here; FromSouth and FromWest are backsights, so the line leaving the
        /// origin away from them heads north or east.
        /// </summary>
        private static readonly PointShape Start = new PointShape(0, 0);
        private static readonly PointShape FromSouth = new PointShape(0, -1);
        private static readonly PointShape FromWest = new PointShape(-1, 0);

        /// <summary>
        /// The first vertex must equal the origin exactly, while the end is compared to 5 decimal
        /// places of a degree, about 1.1 m on this sphere (1e-5 degrees × 111.2 km per degree).
        /// </summary>
        private static void AssertEnds(LineShape line, double x, double y)
        {
            Assert.Equal(new Vertex(0, 0), line.Vertices[0]);
            Vertex end = line.Vertices.Last();
            Assert.Equal(x, end.X, 5);
            Assert.Equal(y, end.Y, 5);
        }

        [Fact]
        public void StraightCallsGiveTheirCourse()
        {
            // Direction 90 is an azimuth, so the call runs due east and ends at (Feet1000, 0).
            LineShape east = new DirectionDistanceCogoCall(90, 1000).CalculateCallLine(Start);
            Assert.Equal(2, east.Vertices.Count);
            AssertEnds(east, Feet1000, 0);
            // Measuring the line back in feet gives 1000 to 3 decimals, which checks that the call
            // and GetLength use the same sphere.
            Assert.Equal(1000, east.GetLength(GeographyUnit.DecimalDegree, DistanceUnit.Feet), 3);

            // The angle turns clockwise from the backsight: looking back south, 90 degrees is west;
            // looking back west, it is north.
            AssertEnds(new AngleDistanceCogoCall(90, 1000, DistanceUnit.Feet).CalculateCallLine(Start, FromSouth), -Feet1000, 0);
            // 304.8 metres is exactly 1000 feet, so the unit is converted before the call and the
            // end matches the feet case.
            AssertEnds(new AngleDistanceCogoCall(90, 304.8, DistanceUnit.Meter).CalculateCallLine(Start, FromWest), 0, Feet1000);
            // Looking back south-west (a bearing just under 225), 135 degrees is about north.
            AssertEnds(new AngleDistanceCogoCall(135, 1000, DistanceUnit.Feet).CalculateCallLine(Start, new PointShape(-1, -1)), 0, Feet1000);

            // In another system (Web Mercator, which stretches 1.32 times at 41 N) the call runs
            // in WGS84 and its line comes back in the caller's system.
            LineShape projected = new DirectionDistanceCogoCall(90, 1000).CalculateCallLine(new PointShape(1000000, 5000000), 3857);
            // The start x is kept to 6 decimals and the end's northing to 0.1, so a due-east call
            // leaves y unchanged in the caller's system.
            Assert.Equal(1000000, projected.Vertices[0].X, 6);
            Assert.Equal(5000000, projected.Vertices[1].Y, 1);
            // The 304.8 m distance, scaled by the Mercator stretch, must fall between 402.3
            // (×1.32) and 405.4 (×1.33) projected units.
            Assert.InRange(projected.Vertices[1].X - 1000000, 304.8 * 1.32, 304.8 * 1.33);

            // The XY call ignores the start point: both vertices are the fixed point (5, 6),
            // giving a two-vertex line of zero length.
            LineShape fixedPoint = new XYCogoCall(5, 6).CalculateCallLine(Start);
            Assert.Equal("LINESTRING (5 6, 5 6)", fixedPoint.GetWellKnownText());
            // In another system the XY call's point is taken in that system.
            Assert.Equal("LINESTRING (500000 3000000, 500000 3000000)", new XYCogoCall(500000, 3000000).CalculateCallLine(new PointShape(400000, 3000000), 32614).GetWellKnownText());
        }

        [Fact]
        public void CurvesLeaveAlongTheirTangentAndTurnTheirWay()
        {
            // A radius of 1000 and a 90-degree angle fix the arc length R·Δ = 1000·π/2 ≈ 1570.8,
            // which the next line checks to 6 decimals.
            var left = new TangentCurveCogoCall(TangentParameterType.Radius, 1000, TangentParameterType.Angle, 90, CogoCurveDirection.Left);
            Assert.Equal(1000 * Math.PI / 2, left.ArcLength, 6);
            // Heading north (backsight south), a quarter turn left ends one radius west and north.
            LineShape northward = left.CalculateCallLine(Start, FromSouth);
            AssertEnds(northward, -Feet1000, Feet1000);
            // Every vertex stays in x ≤ 0, y ≥ 0 within 1e-12, so the arc bends west from the
            // start and never crosses back east or south.
            Assert.All(northward.Vertices, v => Assert.True(v.X <= 1e-12 && v.Y >= -1e-12));
            // With the backsight to the west the curve leaves heading east and turns left toward
            // north, ending one radius east and one north.
            AssertEnds(left.CalculateCallLine(Start, FromWest), Feet1000, Feet1000);

            // A non-tangent curve takes its own tangent (east here), or its chord bearing.
            AssertEnds(new NonTangentCurveCogoCall(TangentParameterType.Radius, 1000, TangentParameterType.Angle, 90, CogoCurveDirection.Right, CurveTurnParameterType.Tangent, 90).CalculateCallLine(Start), Feet1000, -Feet1000);
            // An arc of 1000·π/2 with a chord of 1000·√2 gives Δ = 90 and R = 1000 (the chord is
            // 2R·sin(Δ/2) = 2000·sin 45 ≈ 1414.2). A chord bearing of 45 points the chord
            // north-east, so the end is (Feet1000, Feet1000).
            var byChord = new NonTangentCurveCogoCall(TangentParameterType.ArcLength, 1000 * Math.PI / 2, TangentParameterType.ChordLength, 1000 * Math.Sqrt(2), CogoCurveDirection.Right, CurveTurnParameterType.Chord, 45);
            Assert.Equal(90, byChord.Angle, 5);
            Assert.Equal(1000, byChord.Radius, 3);
            AssertEnds(byChord.CalculateCallLine(Start), Feet1000, Feet1000);
        }

        [Fact]
        public void CallsGoToTraverseStringsAndBack()
        {
            var call = new DirectionDistanceCogoCall();
            // The quadrant bearing S 30 W turns 30 degrees from south toward west, which is
            // azimuth 180 + 30 = 210.
            call.LoadFromTraverseString("DD S 30 W 250", CogoDirectionType.QuadrantBearing, CogoDirectionUnit.DecimalDegrees);
            Assert.Equal(210, call.Direction, 9);
            Assert.Equal(250, call.Distance);
            // Azimuth 45 written as a quadrant bearing is N45E, after the DD prefix and before the
            // distance.
            Assert.Equal("DD N45E 100", new DirectionDistanceCogoCall(45, 100).GetTraverseString(CogoDirectionType.QuadrantBearing, CogoDirectionUnit.DecimalDegrees));
            // 45.5 degrees in degrees-minutes-seconds is 45-30-0, and a call built without a unit
            // reports its distance in Feet.
            Assert.Equal("N 45-30-0 E, 100 Feet", new DirectionDistanceCogoCall(45.5, 100).GetDescriptionString(CogoDirectionType.QuadrantBearing, CogoDirectionUnit.DegreesMinutesSeconds));
            // Only the digits past the second decimal go, not the same digits before the point.
            Assert.Equal("12.34, 100 Feet", new DirectionDistanceCogoCall(12.3412, 100).GetDescriptionString(CogoDirectionType.NorthAzimuth, CogoDirectionUnit.DecimalDegrees));
            // An angle given in another unit is converted once: 100 gradians are 90 degrees.
            var angle = new AngleDistanceCogoCall();
            // Angle 100 is read in gradians and distance 500 in the call's default unit.
            angle.LoadFromTraverseString("AD 100 500", CogoDirectionType.NorthAzimuth, CogoDirectionUnit.Gradians);
            Assert.Equal(90, angle.Angle, 9);

            var curve = new TangentCurveCogoCall(TangentParameterType.Radius, 1000, TangentParameterType.Angle, 90, CogoCurveDirection.Left);
            string traverse = curve.GetTraverseString(CogoDirectionType.NorthAzimuth, CogoDirectionUnit.DecimalDegrees);
            // The angle follows D, the radius follows R, and the turn direction comes last.
            Assert.Equal("TC D 90 R 1000 L", traverse);
            var loaded = new TangentCurveCogoCall();
            loaded.LoadFromTraverseString(traverse, CogoDirectionType.NorthAzimuth, CogoDirectionUnit.DecimalDegrees);
            // The round trip is checked by comparing the two traverse strings, not each property.
            Assert.Equal(curve.GetTraverseString(CogoDirectionType.NorthAzimuth, CogoDirectionUnit.DecimalDegrees), loaded.GetTraverseString(CogoDirectionType.NorthAzimuth, CogoDirectionUnit.DecimalDegrees));
            // The non-tangent curve adds C with its tangent, azimuth 90 written as N90E, before
            // the R for a right turn.
            Assert.Equal("NC D 90 R 1000 C N90E R", new NonTangentCurveCogoCall(TangentParameterType.Radius, 1000, TangentParameterType.Angle, 90, CogoCurveDirection.Right, CurveTurnParameterType.Tangent, 90).GetTraverseString(CogoDirectionType.QuadrantBearing, CogoDirectionUnit.DecimalDegrees));

            var point = new XYCogoCall();
            // The trailing unit word is accepted on load. Once the call is marked as the point of
            // beginning, it writes SP instead of XY and drops the unit.
            point.LoadFromTraverseString("XY 1.5 -2 Feet", CogoDirectionType.NorthAzimuth, CogoDirectionUnit.DecimalDegrees);
            point.IsPointOfBeginning = true;
            Assert.Equal("SP 1.5 -2", point.GetTraverseString(CogoDirectionType.NorthAzimuth, CogoDirectionUnit.DecimalDegrees));
        }

        [Fact]
        public void BadDirectionsRecordsAndCurvesAreRejected()
        {
            // A quadrant bearing angle of 95 exceeds the 90 degrees a quadrant can hold.
            Assert.Throws<ArgumentException>(() => CogoDirectionHelper.ConvertDirectionUnit("N 95 E", CogoDirectionType.QuadrantBearing, CogoDirectionUnit.DecimalDegrees, CogoDirectionType.NorthAzimuth, CogoDirectionUnit.DecimalDegrees));
            // X is not a quadrant letter, so the bearing cannot be parsed.
            Assert.Throws<ArgumentException>(() => CogoDirectionHelper.ConvertDirectionUnit("X 45 E", CogoDirectionType.QuadrantBearing, CogoDirectionUnit.DecimalDegrees, CogoDirectionType.NorthAzimuth, CogoDirectionUnit.DecimalDegrees));
            // An azimuth of 400 is rejected when the call is built, not when it is used.
            Assert.Throws<ArgumentException>(() => new DirectionDistanceCogoCall(400, 10));
            Assert.Throws<ArgumentException>(() => new XYCogoCall().LoadFromTraverseString("XY a b", CogoDirectionType.NorthAzimuth, CogoDirectionUnit.DecimalDegrees));
            // A negative arc length is rejected.
            Assert.Throws<ArgumentException>(() => new TangentCurveCogoCall(TangentParameterType.ArcLength, -10, TangentParameterType.ChordLength, 5, CogoCurveDirection.Left));
            // A chord of 150 is longer than its arc of 100, which no circular arc can have.
            Assert.Throws<ArgumentException>(() => new TangentCurveCogoCall(TangentParameterType.ArcLength, 100, TangentParameterType.ChordLength, 150, CogoCurveDirection.Left));
            // A null start point throws the null-argument exception rather than a general
            // ArgumentException.
            Assert.Throws<ArgumentNullException>(() => new DirectionDistanceCogoCall(90, 10).CalculateCallLine(null));
        }
    }
}
