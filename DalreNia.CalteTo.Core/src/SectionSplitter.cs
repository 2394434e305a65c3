/*
 * Turns a section polygon and a legal description string into the polygon the string names.
 * FindAliquotPart cleans the description, splits it into added and subtracted parts, resolves each
 * part by reading its tokens from right to left, and combines the results by union and difference.
 * Quarter tokens go through the splitter subclass that CreateSectionSplitter picks. Fractions such
 * as N/2 go through GetPolygonCutIntoPieces, or through unions of quarters in ExcludeLots mode.
 * Direction-and-amount tokens go through GetPolygonByDirectionsAndAreas. Almost every cut takes
 * its sides from GetShortestLine as paths along the outer ring between corner vertices, and keeps
 * a piece by its position in CutByLine's output.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DalreNia.CalteTo.Core
{
    internal abstract class SectionSplitter
    {
        /// <summary>
        /// Section numbers that CreateSectionSplitter sends to NorthSectionSplitter. Number 6 is
        /// tested before this list and goes to NorthWestSectionSplitter.
        /// </summary>
        private static int[] northNumbers = new[] { 1, 2, 3, 4, 5 };
        /// <summary>
        /// Section numbers sent to WestSectionSplitter. Any number in neither list that is not 6
        /// gets NormalSectionSplitter.
        /// </summary>
        private static int[] westNumbers = new[] { 7, 18, 19, 30, 31 };
        /// <summary>
        /// Subclasses cut a section into quarters, quarter-quarters and lots. isSection tells
        /// whether the feature is a whole section or a piece already cut from one. splitMode is
        /// passed on to FillResult, where it decides whether lot pieces are merged into a quarter.
        /// </summary>
        protected abstract JeffersonianSplitPolygonResult SplitCore(Feature section, GeographyUnit unit, int cornerPointTolerancePercentage, JeffersonianSplitMode splitMode, bool isSection);

        public JeffersonianSplitPolygonResult Split(Feature section, GeographyUnit unit, int cornerPointTolerancePercentage, JeffersonianSplitMode splitMode, bool isSection)
        {
            return SplitCore(section, unit, cornerPointTolerancePercentage, splitMode, isSection);
        }

        /// <summary>
        /// Runs a full split of the feature and returns one quarter. district must be exactly NW/4,
        /// NE/4, SE/4 or SW/4 in upper case, and any other text throws. The split is recomputed on
        /// every call, so the ExcludeLots branch of FindAliquotPart, which asks for two quarters,
        /// splits the same polygon twice.
        /// </summary>
        public PolygonShape GetQuarterPolygon(string district, Feature polygon, GeographyUnit unit, int cornerPointTolerancePercentage, JeffersonianSplitMode splitMode, bool isSection)
        {
            JeffersonianSplitPolygonResult splitResult = SplitCore(polygon, unit, cornerPointTolerancePercentage, splitMode, isSection);

            PolygonShape result = null;
            switch (district)
            {
                case "NW/4":
                    result = splitResult.NorthwestQuarter;
                    break;
                case "NE/4":
                    result = splitResult.NortheastQuarter;
                    break;
                case "SE/4":
                    result = splitResult.SoutheastQuarter;
                    break;
                case "SW/4":
                    result = splitResult.SouthwestQuarter;
                    break;
                default:
                    throw new Exception("Not supported!");
            }
            // A quarter stays null when FillResult found fewer than four pieces within 10% of the
            // reference quarter-quarter area, or when SplitIntoQuaters could not halve the
            // polygon. Such a missing quarter becomes an exception that names the district.
            if (result == null)
            {
                throw new Exception("This section has no " + district + " part");
            }

            return result;
        }

        /// <summary>
        /// Returns one equal fraction of a polygon, such as N/2 or E/3. For a piece already cut
        /// from a section, it splits the polygon into the given number of pieces and keeps one by
        /// its place in CutByLine's output: the last for N and E, the first for S and W. For a
        /// whole section, it measures a strip from the named side instead, and for N and W it also
        /// allows for sides much longer than usual.
        /// </summary>
        public static PolygonShape GetPolygonCutIntoPieces(string direction, PolygonShape polygon, GeographyUnit unit, int pieces, int cornerPointTolerancePercentage, bool isSection)
        {
            PolygonShape result = null;

            if (isSection == false)
            {
                // direction is upper-cased, so n/2 and N/2 are treated alike. The index assumes
                // that the cut produced exactly pieces polygons; if it produced fewer, the indexer
                // throws ArgumentOutOfRangeException.
                switch (direction.ToUpper())
                {
                    case "N":
                        result = SplitNorthSouthIntoPieces(polygon, unit, pieces, cornerPointTolerancePercentage)[pieces - 1];
                        break;
                    case "W":
                        result = SplitEastWestIntoPieces(polygon, unit, pieces, cornerPointTolerancePercentage)[0];
                        break;
                    case "E":
                        result = SplitEastWestIntoPieces(polygon, unit, pieces, cornerPointTolerancePercentage)[pieces - 1];
                        break;
                    case "S":
                        result = SplitNorthSouthIntoPieces(polygon, unit, pieces, cornerPointTolerancePercentage)[0];
                        break;
                    default:
                        throw new Exception("Not supported!");
                }
            }
            else
            {
                // Whole-section branch. Each helper returns null when the longer measured side is
                // not above a half mile less the tolerance.
                switch (direction.ToUpper())
                {
                    case "N":
                        result = SplitNorthIntoPiece(polygon, unit, pieces, cornerPointTolerancePercentage);
                        break;
                    case "W":
                        result = SplitWestIntoPiece(polygon, unit, pieces, cornerPointTolerancePercentage);
                        break;
                    case "E":
                        result = SplitEastIntoPiece(polygon, unit, pieces, cornerPointTolerancePercentage);
                        break;
                    case "S":
                        result = SplitSouthIntoPiece(polygon, unit, pieces, cornerPointTolerancePercentage);
                        break;
                    default:
                        throw new Exception("Not supported!");
                }
            }

            // A null from the section branch becomes an exception such as "This section has no N/2
            // part".
            if (result == null)
            {
                throw new Exception(string.Format("This section has no {0}/{1} part", direction.ToUpper(), pieces));
            }

            return result;
        }

        /// <summary>
        /// Cuts a western fraction off a whole section. The lengths of the south side (bottomLine)
        /// and the north side (topLine) are measured, and the longer one picks the case: null when
        /// it is not above the lower threshold; the fixed width when it lies between the two
        /// thresholds; otherwise each side's own length beyond 2640 ft, scaled by 2/pieces.
        /// </summary>
        private static PolygonShape SplitWestIntoPiece(PolygonShape polygon, GeographyUnit unit, int pieces, int cornerPointTolerancePercentage)
        {
            Vertex bottomRight = polygon.GetLowerRightVertex();
            Vertex topRight = polygon.GetUpperRightVertex();
            Vertex bottomLeft = polygon.GetLowerLeftVertex();
            Vertex topLeft = polygon.GetUpperLeftVertex();
            // Sorting by descending X makes each side run from east to west, whatever direction
            // GetShortestLine returned it in, so its last point is the west end that
            // GetPolygonBySkippedLength measures from for W.
            LineShape bottomLine = new LineShape(GetShortestLine(polygon, bottomRight, bottomLeft, unit).Vertices.OrderByDescending(v => v.X));
            LineShape topLine = new LineShape(GetShortestLine(polygon, topLeft, topRight, unit).Vertices.OrderByDescending(v => v.X));

            double height = bottomLine.GetLength(unit, DistanceUnit.Feet);
            double width = topLine.GetLength(unit, DistanceUnit.Feet);
            double longerHeight = Math.Max(height, width);
            PolygonShape result = null;

            // The fixed strip width is 2/pieces of 2640 ft: 2640 ft for pieces 2, 1760 ft for
            // pieces 3 and 1320 ft for pieces 4. The 2.0 makes the division floating-point.
            double areaTolerance = 2.0 / pieces * 2640.0;
            // The thresholds use integer arithmetic and truncate: with a tolerance of 7 the lower
            // one is 2640 * 93 / 100 = 2455, not 2455.2. A side at or below it leaves result null.
            if (longerHeight > 2640 * (100 - cornerPointTolerancePercentage) / 100)
            {
                if (longerHeight > 2640 * (100 + cornerPointTolerancePercentage) / 100)
                {
                    // Only the length beyond 2640 ft is shared out. A 5280 ft south side with
                    // pieces 2 gives (5280 - 2640) * 2 / 2 = 2640 ft, which equals the fixed
                    // width. A 5600 ft side gives 2960 ft, so the western part takes all the extra
                    // length. The north side gets its own value from its own length.
                    double piece = (height - 2640) * 2 / pieces;
                    double topPiece = (width - 2640) * 2 / pieces;
                    // For W, GetPolygonBySkippedLength applies leftOrTopValue on the north side
                    // and rightOrBottomValue on the south side, so each side keeps its own width
                    // here.
                    result = GetPolygonBySkippedLength(polygon, unit, "W", topPiece, piece, DistanceUnit.Feet);
                }
                else
                {
                    result = GetPolygonBySkippedLength(polygon, unit, "W", areaTolerance, areaTolerance, DistanceUnit.Feet);
                }
            }

            return result;
        }

        /// <summary>
        /// Cuts an eastern fraction off a whole section. Unlike the west and north cases there is
        /// no oversize branch: any section above the lower threshold gets the fixed width of
        /// 2/pieces of 2640 ft, measured from the east ends of the south and north sides.
        /// </summary>
        private static PolygonShape SplitEastIntoPiece(PolygonShape polygon, GeographyUnit unit, int pieces, int cornerPointTolerancePercentage)
        {
            Vertex bottomRight = polygon.GetLowerRightVertex();
            Vertex topRight = polygon.GetUpperRightVertex();
            Vertex bottomLeft = polygon.GetLowerLeftVertex();
            Vertex topLeft = polygon.GetUpperLeftVertex();
            LineShape bottomLine = new LineShape(GetShortestLine(polygon, bottomRight, bottomLeft, unit).Vertices.OrderByDescending(v => v.X));
            LineShape topLine = new LineShape(GetShortestLine(polygon, topLeft, topRight, unit).Vertices.OrderByDescending(v => v.X));

            double height = bottomLine.GetLength(unit, DistanceUnit.Feet);
            double width = topLine.GetLength(unit, DistanceUnit.Feet);

            double longerHeight = Math.Max(height, width);
            double areaTolerance = 2.0 / pieces * 2640.0;
            PolygonShape result = null;

            if (longerHeight > 2640 * (100 - cornerPointTolerancePercentage) / 100)
            {
                result = GetPolygonBySkippedLength(polygon, unit, "E", areaTolerance, areaTolerance, DistanceUnit.Feet);
            }

            return result;
        }

        /// <summary>
        /// Cuts a southern fraction off a whole section by measuring along the east and west sides
        /// from their south ends. Like the east case it has only the lower threshold and the fixed
        /// width, so S/2 is cut 2640 ft up and S/4 1320 ft up.
        /// </summary>
        private static PolygonShape SplitSouthIntoPiece(PolygonShape polygon, GeographyUnit unit, int pieces, int cornerPointTolerancePercentage)
        {
            Vertex bottomRight = polygon.GetLowerRightVertex();
            Vertex topRight = polygon.GetUpperRightVertex();
            Vertex bottomLeft = polygon.GetLowerLeftVertex();
            Vertex topLeft = polygon.GetUpperLeftVertex();
            // Sorting by Y makes the east and west sides run from south to north. The first point
            // is then the south end and the last point the north end.
            LineShape rightLine = new LineShape(GetShortestLine(polygon, bottomRight, topRight, unit).Vertices.OrderBy(v => v.Y));
            LineShape leftLine = new LineShape(GetShortestLine(polygon, bottomLeft, topLeft, unit).Vertices.OrderBy(v => v.Y));

            double right = rightLine.GetLength(unit, DistanceUnit.Feet);
            double left = leftLine.GetLength(unit, DistanceUnit.Feet);

            double longerSide = Math.Max(right, left);
            double areaTolerance = 2.0 / pieces * 2640.0;
            PolygonShape result = null;

            if (longerSide > 2640 * (100 - cornerPointTolerancePercentage) / 100)
            {
                result = GetPolygonBySkippedLength(polygon, unit, "S", areaTolerance, areaTolerance, DistanceUnit.Feet);
            }

            return result;
        }

        /// <summary>
        /// Cuts a northern fraction off a whole section. It mirrors SplitWestIntoPiece on the east
        /// and west sides: the longer side picks null, the fixed width, or each side's own length
        /// beyond 2640 ft scaled by 2/pieces.
        /// </summary>
        private static PolygonShape SplitNorthIntoPiece(PolygonShape polygon, GeographyUnit unit, int pieces, int cornerPointTolerancePercentage)
        {
            Vertex bottomRight = polygon.GetLowerRightVertex();
            Vertex topRight = polygon.GetUpperRightVertex();
            Vertex bottomLeft = polygon.GetLowerLeftVertex();
            Vertex topLeft = polygon.GetUpperLeftVertex();
            LineShape rightLine = new LineShape(GetShortestLine(polygon, bottomRight, topRight, unit).Vertices.OrderBy(v => v.Y));
            LineShape leftLine = new LineShape(GetShortestLine(polygon, bottomLeft, topLeft, unit).Vertices.OrderBy(v => v.Y));

            double right = rightLine.GetLength(unit, DistanceUnit.Feet);
            double left = leftLine.GetLength(unit, DistanceUnit.Feet);

            double longerSide = Math.Max(right, left);
            PolygonShape result = null;
            double areaTolerance = 2.0 / pieces * 2640.0;

            if (longerSide > 2640 * (100 - cornerPointTolerancePercentage) / 100)
            {
                if (longerSide > 2640 * (100 + cornerPointTolerancePercentage) / 100)
                {
                    // Example: an east side of 5600 ft with pieces 4 gives (5600 - 2640) * 2 / 4 =
                    // 1480 ft, measured down from the north end. The west side is worked out from
                    // its own length in the next line.
                    double piece = (right - 2640) * 2 / pieces;
                    double leftPiece = (left - 2640) * 2 / pieces;
                    result = GetPolygonBySkippedLength(polygon, unit, "N", leftPiece, piece, DistanceUnit.Feet);
                }
                else
                {
                    result = GetPolygonBySkippedLength(polygon, unit, "N", areaTolerance, areaTolerance, DistanceUnit.Feet);
                }
            }

            return result;
        }

        /// <summary>
        /// Resolves a token such as N10AC or N660FT. The leading letters give the direction, and
        /// the rest gives a number and a unit. Acres and hectares ask for a cut by area, and feet
        /// and meters for a cut by distance. The defaults SquareFeet and Arpent only mark that no
        /// unit was found, and in that case the method throws.
        /// </summary>
        public static PolygonShape GetPolygonByDirectionsAndAreas(string jeffString, PolygonShape aliquotPart, GeographyUnit unit, int cornerPointTolerancePercentage)
        {
            string dirString = "";
            // Leading letters are collected into dirString, and at the first non-letter jeffString
            // is cut down to the rest. A token with no digit never breaks out, so jeffString keeps
            // its letters and double.Parse below throws FormatException.
            for (int i = 0; i < jeffString.Length; i++)
            {
                if (char.IsLetter(jeffString[i]))
                {
                    dirString += jeffString[i];
                }
                else
                {
                    jeffString = jeffString.Substring(i);
                    break;
                }
            }

            AreaUnit areaUnit = AreaUnit.SquareFeet;
            DistanceUnit distanceUnit = DistanceUnit.Arpent;

            // The tests run in this order and stop at the first match, so AC is tested before FT
            // or M. ACRES is removed before AC so that no letters of it are left behind; for
            // example, 10ACRES becomes 10 with areaUnit Acres.
            if (jeffString.Contains("AC") || jeffString.Contains("ACRES"))
            {
                areaUnit = AreaUnit.Acres;
                jeffString = jeffString.Replace("ACRES", "");
                jeffString = jeffString.Replace("AC", "");
            }
            else if (jeffString.Contains("HA") || jeffString.Contains("HECTARES"))
            {
                areaUnit = AreaUnit.Hectares;
                jeffString = jeffString.Replace("HA", "");
                jeffString = jeffString.Replace("HECTARES", "");
            }
            else if (jeffString.Contains("FT") || jeffString.Contains("FEET"))
            {
                distanceUnit = DistanceUnit.Feet;
                jeffString = jeffString.Replace("FT", "");
                jeffString = jeffString.Replace("FEET", "");
            }
            else if (jeffString.Contains("M") || jeffString.Contains("METERS"))
            {
                // M is the last test, so a remainder such as 200M or 200METERS is read as meters.
                // METERS is removed before M, so 200METERS becomes 200.
                distanceUnit = DistanceUnit.Meter;
                jeffString = jeffString.Replace("METERS", "");
                jeffString = jeffString.Replace("M", "");
            }

            // double.Parse uses the current culture's number format and throws FormatException
            // when what is left is not a number.
            double value = double.Parse(jeffString);

            PolygonShape result;
            // Area requests go to GetPolygonBySpecificArea, which also handles two-letter corners
            // such as NW. Distance requests pass the same value for both sides to
            // GetPolygonBySkippedLength, which accepts only N, S, E and W. For example, N660FT
            // cuts at 660 ft down both the east and west sides from their north ends.
            if (areaUnit != AreaUnit.SquareFeet)
            {
                result = GetPolygonBySpecificArea(aliquotPart, unit, areaUnit, dirString, value, cornerPointTolerancePercentage);
            }
            else if (distanceUnit != DistanceUnit.Arpent)
            {
                result = GetPolygonBySkippedLength(aliquotPart, unit, dirString, value, value, distanceUnit);
            }
            else
            {
                throw new Exception("Not supported!");
            }
            return result;
        }

        /// <summary>
        /// Chooses a splitter kind from the section's four side lengths. Each side is taken along
        /// the ring with GetShortestLine and compared with 5280 ft at a 5% tolerance. Only 6, 1, 7
        /// or 8 can come back, one number for each of the four splitters that CreateSectionSplitter
        /// tells apart.
        /// </summary>
        public static int GetSectionNumber(Feature section, GeographyUnit unit)
        {
            var polygon = section.GetShape() as PolygonShape;
            Vertex rightBottom = polygon.GetLowerRightVertex();
            Vertex rightTop = polygon.GetUpperRightVertex();
            Vertex leftBottom = polygon.GetLowerLeftVertex();
            Vertex leftTop = polygon.GetUpperLeftVertex();
            LineShape rightLine = GetShortestLine(polygon, rightBottom, rightTop, unit);
            LineShape leftLine = GetShortestLine(polygon, leftBottom, leftTop, unit);
            LineShape topLine = GetShortestLine(polygon, leftTop, rightTop, unit);
            LineShape bottomLine = GetShortestLine(polygon, leftBottom, rightBottom, unit);
            double rightLineLength = rightLine.GetLength(unit, DistanceUnit.Feet);
            double leftLineLength = leftLine.GetLength(unit, DistanceUnit.Feet);
            double bottomLineLength = bottomLine.GetLength(unit, DistanceUnit.Feet);
            double topLineLength = topLine.GetLength(unit, DistanceUnit.Feet);
            // A mix that matches no branch below keeps this 6. For example, if only the east side
            // is more than 5% off, every test fails and the north-west splitter is chosen.
            int sectionNumber = 6;

            // All four sides are more than 5% away from a mile. For example, 5600 ft is (5600 -
            // 5280) / 5280 ≈ 6.1% off.
            if (Math.Abs(rightLineLength - 5280) / 5280 > 0.05 && Math.Abs(leftLineLength - 5280) / 5280 > 0.05 &&
                 Math.Abs(topLineLength - 5280) / 5280 > 0.05 && Math.Abs(bottomLineLength - 5280) / 5280 > 0.05)
            {
                sectionNumber = 6;
            }
            else
            {
                // The east and west sides are both off while at least one of the north and south
                // sides is within 5%, so 1 selects the north-row splitter.
                if (Math.Abs(rightLineLength - 5280) / 5280 > 0.05 &&
                     Math.Abs(leftLineLength - 5280) / 5280 > 0.05)
                {
                    sectionNumber = 1;
                }
                else if (Math.Abs(topLineLength - 5280) / 5280 > 0.05 &&
                    Math.Abs(bottomLineLength - 5280) / 5280 > 0.05)
                {
                    // The north and south sides are both off, so 7 selects the west splitter.
                    sectionNumber = 7;
                }
                else if (Math.Abs(rightLineLength - 5280) / 5280 < 0.05 &&
                    Math.Abs(leftLineLength - 5280) / 5280 < 0.05 &&
                    Math.Abs(topLineLength - 5280) / 5280 < 0.05 &&
                    Math.Abs(bottomLineLength - 5280) / 5280 < 0.05)
                {
                    // All four sides are within 5%, so 8 selects the normal splitter. A side
                    // exactly 5% off passes neither > nor <, so such a section keeps the initial
                    // 6.
                    sectionNumber = 8;
                }
            }
            return sectionNumber;
        }

        /// <summary>
        /// Tells whether the part is close enough to a rectangle: it needs exactly four corners of
        /// 70 to 110 degrees, and every other vertex must be nearly straight, at 160 degrees or
        /// more. A part with zero straight distance either up its east side or along its south
        /// side, measured between the chosen corner vertices, is rejected first.
        /// </summary>
        public static bool CanSplit(PolygonShape aliquotPart, GeographyUnit unit)
        {
            Vertex bottomRight = aliquotPart.GetLowerRightVertex();
            Vertex bottomLeft = aliquotPart.GetLowerLeftVertex();
            Vertex topRight = aliquotPart.GetUpperRightVertex();
            double bottomSideLength = GetLength(bottomRight, topRight, unit);
            double bottomSideLength1 = GetLength(bottomLeft, bottomRight, unit);
            double height = Math.Min(bottomSideLength, bottomSideLength1);
            if (height == 0)
            {
                return false;
            }

            int rightVertexCount = 0;
            // The ring is walked as closed, with its last vertex repeating the first. Each step
            // tests the angle at vertex i + 1, and the final step wraps round to test vertex 0
            // between its neighbours Count - 2 and 1. For a closed square of five entries the loop
            // runs four times and finds four 90-degree corners.
            for (int i = 0; i <= aliquotPart.OuterRing.Vertices.Count - 2; i++)
            {
                Vertex start;
                Vertex middle;
                Vertex next;
                if (i == aliquotPart.OuterRing.Vertices.Count - 2)
                {
                    start = aliquotPart.OuterRing.Vertices[aliquotPart.OuterRing.Vertices.Count - 2];
                    middle = aliquotPart.OuterRing.Vertices[0];
                    next = aliquotPart.OuterRing.Vertices[1];
                }
                else
                {
                    start = aliquotPart.OuterRing.Vertices[i];
                    middle = aliquotPart.OuterRing.Vertices[i + 1];
                    next = aliquotPart.OuterRing.Vertices[i + 2];
                }
                double degree;
                // An angle below 70, or between 110 and 160, ends the check at once. Angles of 160
                // and above are taken as extra points on a straight side. A duplicated vertex
                // makes a side length zero, GetAngle then returns NaN, and NaN fails every
                // comparison, so that vertex is neither counted nor rejected.
                if ((degree = GetAngle(start, middle, next, unit)) >= 70 && degree <= 110)
                {
                    rightVertexCount++;
                }
                else
                {
                    if (degree < 160)
                    {
                        return false;
                    }
                }
            }

            // GetAngle gives only 0 to 180 degrees, so the reflex corner of an L-shaped part also
            // reads as 90. The L has six such corners and fails this test.
            if (rightVertexCount == 4)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds the aliquot part according by the section and jeffersonian string.
        /// </summary>
        /// <returns>A multipolygon might contain part of the desired aliquot part.</returns>
        public static MultipolygonShape FindAliquotPart(PolygonShape section, int sectionNumber, string jeffersonianString, GeographyUnit unit, int cornerPointTolerancePercentage, JeffersonianSplitMode splitMode)
        {
            // The splitter picked from the caller's section number is used only until the first
            // fraction or quarter token; after that the normal splitter takes over.
            SectionSplitter sectionSplitter = CreateSectionSplitter(sectionNumber);
            // Bracketed text is dropped, so a remark such as (LOT 1) never reaches the parser.
            // Only the counts are compared here; a string like )( passes this test and is rejected
            // inside FormatJeffersonianString.
            if (jeffersonianString.Count(c => c == '(') == jeffersonianString.Count(c => c == ')'))
            {
                jeffersonianString = FormatJeffersonianString(jeffersonianString, jeffersonianString.Count(c => c == '('));
            }
            else
            {
                throw new Exception("Not supported!");
            }
            // LESS AND EXCEPT is replaced before AND so that its AND is not turned into +.
            // Afterwards, + joins added parts and - marks subtracted ones. For example, NW/4 LESS
            // N/2 NW/4; SE/4 becomes NW/4 - N/2 NW/4+ SE/4.
            jeffersonianString = jeffersonianString.ToUpper().Trim()
            .Replace("LESS AND EXCEPT", "-")
            .Replace("AND", "+")
            .Replace("LESS", "-")
            .Replace("EXCEPT", "-")
            .Replace(";", "+");

            string[] addStringParts = jeffersonianString.Split('+').Select(s => s.Trim()).ToArray();
            Collection<string> addStrings = new Collection<string>();
            Collection<string> minusStrings = new Collection<string>();

            // In each + part, the text before the first - is added and every later segment is
            // subtracted. Empty segments, such as those from a leading or doubled -, are skipped.
            // The example above gives the adds NW/4 and SE/4 and the minus N/2 NW/4.
            foreach (var str in addStringParts)
            {
                var aliquotPartStrings = str.Split('-');
                for (int i = 0; i < aliquotPartStrings.Length; i++)
                {
                    if (aliquotPartStrings[i] != "")
                    {
                        if (i == 0)
                        {
                            addStrings.Add(aliquotPartStrings[i].Trim());
                        }
                        else
                        {
                            minusStrings.Add(aliquotPartStrings[i].Trim());
                        }
                    }
                }
            }

            // Identical add and minus texts cancel in pairs before any geometry is built.
            SimplifyJeffersonianStrings(addStrings, minusStrings);

            MultipolygonShape result = new MultipolygonShape();
            // With nothing left to add, the method returns null rather than an empty shape.
            if (addStrings.Count == 0)
            {
                result = null;
            }
            else if (minusStrings.Count == 0)
            {
                if (addStrings.Count == 1)
                {
                    // Tokens are read from the right, because a description such as N/2 NW/4 names
                    // the outer part last. NW/4 is taken from the section first, then N/2 of that
                    // quarter.
                    string[] strings = addStrings[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Reverse().ToArray();
                    PolygonShape addPolygon = section;
                    // isSection starts true and turns false after the first token that cuts, so
                    // only the first cut uses the whole-section rules.
                    bool isSection = true;
                    for (int i = 0; i < strings.Length; i++)
                    {
                        string subString = strings[i].ToUpper();
                        if (subString.Contains('/'))
                        {
                            string[] parts = subString.Split('/');
                            // A two-character numerator such as NW marks a quarter. A single
                            // letter such as N or E marks a fraction whose denominator is the
                            // piece count.
                            if (parts[0].Length == 2)
                            {
                                // GetQuarterPolygon throws when the splitter leaves that quarter
                                // null, which ends the whole lookup.
                                addPolygon = sectionSplitter.GetQuarterPolygon(subString, addPolygon.GetFeature(), unit, cornerPointTolerancePercentage, splitMode, isSection);
                                isSection = false;
                            }
                            else
                            {
                                switch (splitMode)
                                {
                                    case JeffersonianSplitMode.Default:
                                    case JeffersonianSplitMode.IncludeLotsExceptForQuarters:
                                    case JeffersonianSplitMode.IncludeLots:
                                        // Convert.ToInt32 throws FormatException if the text after
                                        // / is not a whole number.
                                        addPolygon = GetPolygonCutIntoPieces(parts[0], addPolygon, unit, Convert.ToInt32(parts[1]), cornerPointTolerancePercentage, isSection);
                                        break;
                                    // In ExcludeLots mode a half is built from the two quarters on
                                    // that side. FillResult formed those quarters from
                                    // quarter-quarters only in this mode, so the lot pieces along
                                    // the edge stay out of the half.
                                    case JeffersonianSplitMode.ExcludeLots:
                                        PolygonShape polygon1, polygon2;
                                        switch (parts[0])
                                        {
                                            case "N":
                                                polygon1 = sectionSplitter.GetQuarterPolygon("NW/4", addPolygon.GetFeature(), unit, cornerPointTolerancePercentage, splitMode, isSection);
                                                polygon2 = sectionSplitter.GetQuarterPolygon("NE/4", addPolygon.GetFeature(), unit, cornerPointTolerancePercentage, splitMode, isSection);
                                                break;
                                            case "S":
                                                polygon1 = sectionSplitter.GetQuarterPolygon("SE/4", addPolygon.GetFeature(), unit, cornerPointTolerancePercentage, splitMode, isSection);
                                                polygon2 = sectionSplitter.GetQuarterPolygon("SW/4", addPolygon.GetFeature(), unit, cornerPointTolerancePercentage, splitMode, isSection);
                                                break;
                                            case "E":
                                                polygon1 = sectionSplitter.GetQuarterPolygon("SE/4", addPolygon.GetFeature(), unit, cornerPointTolerancePercentage, splitMode, isSection);
                                                polygon2 = sectionSplitter.GetQuarterPolygon("NE/4", addPolygon.GetFeature(), unit, cornerPointTolerancePercentage, splitMode, isSection);
                                                break;
                                            case "W":
                                                polygon1 = sectionSplitter.GetQuarterPolygon("NW/4", addPolygon.GetFeature(), unit, cornerPointTolerancePercentage, splitMode, isSection);
                                                polygon2 = sectionSplitter.GetQuarterPolygon("SW/4", addPolygon.GetFeature(), unit, cornerPointTolerancePercentage, splitMode, isSection);
                                                break;
                                            default:
                                                throw new Exception("Not supported!");
                                        }
                                        if (polygon1 == null || polygon2 == null)
                                        {
                                            throw new Exception("Not supported!");
                                        }
                                        // Only the first polygon of the union is kept. N/2 takes
                                        // this half as it is, while N/4 and similar tokens cut it
                                        // further below.
                                        PolygonShape halfPolygon = polygon1.Union(polygon2).Polygons[0];
                                        if (Convert.ToInt32(parts[1]) != 2)
                                        {
                                            // The half is passed with the current isSection. On a
                                            // first token, N/4 of a section therefore reaches
                                            // SplitNorthIntoPiece with sides near 2640 ft, falls
                                            // in its within-tolerance branch, and is cut 2/4 ×
                                            // 2640 = 1320 ft from the north end.
                                            addPolygon = GetPolygonCutIntoPieces(parts[0], halfPolygon, unit, Convert.ToInt32(parts[1]), cornerPointTolerancePercentage, isSection);
                                        }
                                        else
                                        {
                                            addPolygon = halfPolygon;
                                        }
                                        break;
                                }
                                isSection = false;
                            }
                            // From here on, quarter tokens work on a piece that is already cut,
                            // and they use the normal splitter's plain midpoint quarters.
                            sectionSplitter = CreateSectionSplitter(8);
                        }
                        else if (subString == "ALL")
                        {
                            // ALL adds nothing. On its own it returns the section, and elsewhere
                            // it leaves the current polygon unchanged.
                            continue;
                        }
                        else
                        {
                            // Any other token is a direction with an amount, such as N10AC. The
                            // splitter is not changed here, so a quarter token to its left still
                            // uses the splitter picked from the section number.
                            addPolygon = GetPolygonByDirectionsAndAreas(subString, addPolygon, unit, cornerPointTolerancePercentage);
                            isSection = false;
                        }
                    }
                    result.Polygons.Add(addPolygon);
                }
                else if (addStrings.Count > 1)
                {
                    // With several added parts, each one is resolved on its own by a recursive
                    // call. Each part's text contains no + or -, so the call takes the single-part
                    // path.
                    MultipolygonShape[] addPolygons = addStrings.Select(s => FindAliquotPart(section, sectionNumber, s, unit, cornerPointTolerancePercentage, splitMode)).ToArray();
                    double tolerance = 0.00001;
                    var resultPolygons = TopologyValidator.PolygonsMustBeLargerThanClusterTolerance(addPolygons.Select(p => p.GetFeature()), tolerance);
                    result = AreaBaseShape.Union(resultPolygons);
                    // Overlaps between the separate parts are appended as extra polygons; see
                    // AddIncorrectPolygons.
                    AddIncorrectPolygons(result, addPolygons, unit);
                }
            }
            else
            {
                // The added and subtracted parts are each resolved and unioned. The subtraction
                // runs only when the two unions actually meet; otherwise the added polygons are
                // copied over unchanged.
                MultipolygonShape[] addPolygons = addStrings.Select(s => FindAliquotPart(section, sectionNumber, s, unit, cornerPointTolerancePercentage, splitMode)).ToArray();

                MultipolygonShape addResult = AreaBaseShape.Union(addPolygons.ToArray());
                MultipolygonShape minusResult = AreaBaseShape.Union(minusStrings.Select(s => FindAliquotPart(section, sectionNumber, s, unit, cornerPointTolerancePercentage, splitMode)).ToArray());
                AreaBaseShape intersection = addResult.GetIntersection(minusResult);
                if (intersection != null)
                {
                    // Example: NW/4 LESS N/2 NW/4 resolves to the quarter and its north half,
                    // which overlap, so the difference leaves the quarter's south half.
                    result = SqlTypesGeometryHelper.GetDifference(addResult, minusResult);
                }
                else
                {
                    foreach (PolygonShape polygon1 in addResult.Polygons)
                    {
                        result.Polygons.Add(polygon1);
                    }
                }
                // Overlaps are checked among the added parts only, not against the subtracted
                // ones.
                AddIncorrectPolygons(result, addPolygons, unit);
            }
            return result;
        }

        /// <summary>
        /// Removes each text that appears both as an add and as a minus, one add for each minus.
        /// After a match both lists shrink. The i-- makes the next pass look at the minus that
        /// moved into slot i, and the break leaves the add loop because the current minus is gone.
        /// For example, adds [NW/4, SE/4] and minus [SE/4] leave adds [NW/4] and no minus, so the
        /// caller takes the no-minus path.
        /// </summary>
        private static void SimplifyJeffersonianStrings(Collection<string> addStrings, Collection<string> minusStrings)
        {
            if (minusStrings.Count != 0)
            {
                for (int i = 0; i < minusStrings.Count; i++)
                {
                    for (int j = 0; j < addStrings.Count; j++)
                    {
                        if (addStrings[j] == minusStrings[i])
                        {
                            addStrings.RemoveAt(j);
                            minusStrings.RemoveAt(i);
                            i--;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks every pair of added parts. Where two parts overlap by more than 10% of the
        /// smaller one's area in acres, it appends the overlap polygons to the result and sets Tag
        /// to their count, so the last Tag polygons are the overlaps. For example, a 40 ac part and
        /// a 160 ac part that share 10 ac give 10 / 40 = 0.25, so the overlap is appended; a 3 ac
        /// overlap gives 0.075 and is ignored. Tag is left as it was when nothing qualifies.
        /// </summary>
        private static void AddIncorrectPolygons(MultipolygonShape multipolygon, MultipolygonShape[] addPolygons, GeographyUnit unit)
        {
            Collection<MultipolygonShape> intersectionMulipolygons = new Collection<MultipolygonShape>();
            for (int i = 0; i < addPolygons.Length; i++)
            {
                for (int j = i + 1; j < addPolygons.Length; j++)
                {
                    if (addPolygons[i].Intersects(addPolygons[j]))
                    {
                        var intersetion = (MultipolygonShape)SqlTypesGeometryHelper.GetIntersection(addPolygons[i], addPolygons[j]);
                        // Parts that only touch give no polygon or zero area, and they are
                        // skipped.
                        if (intersetion != null && intersetion.Polygons.Count > 0 && intersetion.GetArea(unit, AreaUnit.Acres) != 0)
                        {
                            var addIntersectionMuliPolygonResult = (MultipolygonShape)SqlTypesGeometryHelper.GetIntersection(addPolygons[i], addPolygons[j]);
                            double intersectionArea = addIntersectionMuliPolygonResult.GetArea(unit, AreaUnit.Acres);
                            double size1 = addPolygons[i].GetArea(unit, AreaUnit.Acres);
                            double size2 = addPolygons[j].GetArea(unit, AreaUnit.Acres);
                            if (intersectionArea / Math.Min(size1, size2) > 0.1)
                            {
                                intersectionMulipolygons.Add(addIntersectionMuliPolygonResult);
                            }
                        }
                    }
                }
            }
            if (intersectionMulipolygons.Count != 0)
            {
                PolygonShape[] polygonShapes = intersectionMulipolygons.SelectMany(m => m.Polygons).ToArray();
                // Tag is set before the overlaps are appended, so it holds the count of overlap
                // polygons and not the new total.
                multipolygon.Tag = polygonShapes.Length;
                foreach (PolygonShape polygon in polygonShapes)
                {
                    multipolygon.Polygons.Add(polygon);
                }
            }
        }

        /// <summary>
        /// Removes count bracketed groups, including the brackets and their contents. Taking the
        /// last ( each time picks an innermost group, because any ( inside it would come later, and
        /// the first ) after it closes that group. For example, N/2 (A (B) C) SE/4 loses (B) first
        /// and then (A  C), leaving N/2  SE/4; the later split on spaces ignores the double space.
        /// A ( with no ) after it, as in )(, throws.
        /// </summary>
        private static string FormatJeffersonianString(string jeffersonianString, int count)
        {
            for (int i = 0; i < count; i++)
            {
                int innerSideBracket = jeffersonianString.LastIndexOf('(');
                int outerSideBracket = innerSideBracket;
                bool isFind = false;
                for (; outerSideBracket < jeffersonianString.Length; outerSideBracket++)
                {
                    if (jeffersonianString[outerSideBracket] == ')')
                    {
                        isFind = true;
                        break;
                    }
                }
                if (isFind)
                {
                    jeffersonianString = jeffersonianString.Remove(innerSideBracket, outerSideBracket - innerSideBracket + 1);
                }
                else
                {
                    throw new Exception("Not supported!");
                }
            }
            return jeffersonianString;
        }

        /// <summary>
        /// Finds the point halfway along the line by length in feet. It then snaps that point to
        /// the first ring vertex, in ring order, that lies within cornerPointTolerancePercentage
        /// percent of the line's length. For example, a 5280 ft line with a tolerance of 5 gives a
        /// radius of 264 ft, so a ring vertex 100 ft from the midpoint is used instead. The first
        /// match wins, not the nearest, and with a tolerance of 0 no vertex is ever close enough.
        /// </summary>
        public static Vertex GetCenterVertex(PolygonShape aliquotPart, GeographyUnit unit, LineShape line, double cornerPointTolerancePercentage)
        {
            Vertex halfVertex = new Vertex(line.GetPointOnALine(StartingPoint.FirstPoint, line.GetLength(unit, DistanceUnit.Feet) / 2, unit, DistanceUnit.Feet));
            foreach (Vertex vertex in aliquotPart.OuterRing.Vertices)
            {
                if (GetLength(vertex, halfVertex, unit) < cornerPointTolerancePercentage * line.GetLength(unit, DistanceUnit.Feet) / 100)
                {
                    halfVertex = vertex;
                    break;
                }
            }
            return halfVertex;
        }

        /// <summary>
        /// Cuts the part into a grid and deals the pieces into four quarter lists. Every horizontal
        /// line cuts the whole current multipolygon, which gives strips, and
        /// GetCutHorizonalPolygonsByLines splits each strip with the vertical lines. Strips 0 and 1
        /// feed the south lists and later strips the north lists; pieces 0 and 1 of a strip feed
        /// the east lists and later pieces the west lists. The very first piece sets the reference
        /// quarter-quarter area that FillResult uses to tell regular pieces from lots.
        /// </summary>
        public static JeffersonianSplitPolygonResult GetCutMultipolygonByLines(PolygonShape aliquotPart, GeographyUnit unit, Collection<LineShape> horizontalLineShapes, Collection<LineShape> verticalLineShapes, JeffersonianSplitMode splitMode)
        {
            JeffersonianSplitPolygonResult jeffersonianResult = new JeffersonianSplitPolygonResult();
            Collection<PolygonShape> southEastQuarter = new Collection<PolygonShape>();
            Collection<PolygonShape> southWestQuarter = new Collection<PolygonShape>();
            Collection<PolygonShape> northEastQuarter = new Collection<PolygonShape>();
            Collection<PolygonShape> northWestQuarter = new Collection<PolygonShape>();
            PolygonShape firstQuarterQuarter = null;
            double standardQuarterQuarterArea = 0;
            MultipolygonShape result = null;
            // With no horizontal lines, result stays null, nothing is dealt, and FillResult leaves
            // every quarter null.
            for (int i = 0; i < horizontalLineShapes.Count; i++)
            {
                if (result == null)
                {
                    result = aliquotPart.CutByLine(horizontalLineShapes[i], unit, CutDirection.Horizontally);
                }
                else
                {
                    result = result.CutByLine(horizontalLineShapes[i], unit, CutDirection.Horizontally);
                }
            }
            if (result != null)
            {
                for (int i = 0; i < result.Polygons.Count; i++)
                {
                    Collection<PolygonShape> stripedPolygons = GetCutHorizonalPolygonsByLines(result.Polygons[i], unit, verticalLineShapes);
                    for (int j = 0; j < stripedPolygons.Count; j++)
                    {
                        // The first piece always goes to the south-east list, and its area in
                        // acres becomes the standard. It is piece 0 of strip 0, the same piece the
                        // switch would have placed there.
                        if (firstQuarterQuarter == null)
                        {
                            firstQuarterQuarter = stripedPolygons[0];
                            standardQuarterQuarterArea = firstQuarterQuarter.GetArea(unit, AreaUnit.Acres);
                            southEastQuarter.Add(firstQuarterQuarter);
                        }
                        else
                        {
                            // Example with five pieces per strip: strip 0 gives south-east p0 and
                            // p1, and south-west p3, p2, p4. Strip 1 adds q0 and q1 to south-east,
                            // puts q3 and q2 at the front of south-west, and adds q4 at the end.
                            // The four inner pieces then lead the south-west list, and p4 and q4
                            // follow, where FillResult's Skip(4) files them as lots.
                            switch (i)
                            {
                                case 0:
                                case 1:
                                    if (j <= 1)
                                    {
                                        southEastQuarter.Add(stripedPolygons[j]);
                                    }
                                    else if (j <= 3)
                                    {
                                        southWestQuarter.Insert(0, stripedPolygons[j]);
                                    }
                                    else
                                    {
                                        southWestQuarter.Add(stripedPolygons[j]);
                                    }
                                    break;
                                case 2:
                                case 3:
                                    if (j <= 1)
                                    {
                                        northEastQuarter.Add(stripedPolygons[j]);
                                    }
                                    else if (j <= 3)
                                    {
                                        northWestQuarter.Insert(0, stripedPolygons[j]);
                                    }
                                    else
                                    {
                                        northWestQuarter.Add(stripedPolygons[j]);
                                    }
                                    break;
                                // Strips from i = 4 on, which appear when there are four or more
                                // horizontal lines, are added to the north lists after the pieces
                                // from strips 2 and 3.
                                default:
                                    if (j <= 1)
                                    {
                                        northEastQuarter.Add(stripedPolygons[j]);
                                    }
                                    else
                                    {
                                        northWestQuarter.Add(stripedPolygons[j]);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            FillResult(splitMode, jeffersonianResult, southEastQuarter, southWestQuarter, northEastQuarter, northWestQuarter, standardQuarterQuarterArea, unit);
            return jeffersonianResult;
        }

        /// <summary>
        /// Turns each quarter list into a quarter or into lots. A piece counts as a quarter-quarter
        /// when its acreage is within 10% of the standard, for example strictly between 36 and 44
        /// ac for a 40 ac standard. A list with at least four such pieces forms a quarter:
        /// IncludeLots unions every piece in the list, and any other mode unions the first four
        /// qualifying pieces and files the entries after position four as lots. A list with fewer
        /// leaves its quarter null and files all its pieces as lots. The lists are handled as
        /// south-east, south-west, north-east, north-west, which is also the order of Quarters.
        /// </summary>
        private static void FillResult(JeffersonianSplitMode splitMode, JeffersonianSplitPolygonResult jeffersonianResult, Collection<PolygonShape> southEastQuarter, Collection<PolygonShape> southWestQuarter, Collection<PolygonShape> northEastQuarter, Collection<PolygonShape> northWestQuarter, double standardQuarterQuarterArea, GeographyUnit unit)
        {
            double areaTonerance = 0.1;
            List<PolygonShape> southEastQuarterQuarters = southEastQuarter.Where(t => Math.Abs(t.GetArea(unit, AreaUnit.Acres) - standardQuarterQuarterArea) < areaTonerance * standardQuarterQuarterArea).ToList();
            if (southEastQuarterQuarters.Count >= 4)
            {
                if (splitMode == JeffersonianSplitMode.IncludeLots)
                {
                    // Only the first polygon of the union is kept. It is the whole quarter when
                    // the pieces join into one shape.
                    jeffersonianResult.SoutheastQuarter = AreaBaseShape.Union(southEastQuarter).Polygons[0];
                }
                else
                {
                    jeffersonianResult.SoutheastQuarter = AreaBaseShape.Union(new PolygonShape[] { southEastQuarterQuarters[0], southEastQuarterQuarters[1], southEastQuarterQuarters[2], southEastQuarterQuarters[3] }).Polygons[0];
                    // Skip(4) counts positions in the raw list, not qualifying pieces.
                    // GetCutMultipolygonByLines puts the pieces of a quarter's first two strips in
                    // its first four positions, so what follows are the pieces beyond them.
                    List<PolygonShape> lots = southEastQuarter.Skip(4).ToList();
                    foreach (PolygonShape polygon in lots)
                    {
                        jeffersonianResult.Lots.Add(polygon);
                    }
                }
                jeffersonianResult.Quarters.Add(jeffersonianResult.SoutheastQuarter);
                foreach (PolygonShape polygon in southEastQuarterQuarters)
                {
                    jeffersonianResult.QuarterQuarters.Add(polygon);
                }
            }
            else
            {
                // With too few regular pieces the quarter property stays null, which makes
                // GetQuarterPolygon throw for that district.
                foreach (PolygonShape polygon in southEastQuarter)
                {
                    jeffersonianResult.Lots.Add(polygon);
                }
            }
            List<PolygonShape> southWestQuaterQuaters = southWestQuarter.Where(t => Math.Abs(t.GetArea(unit, AreaUnit.Acres) - standardQuarterQuarterArea) < areaTonerance * standardQuarterQuarterArea).ToList();
            if (southWestQuaterQuaters.Count >= 4)
            {
                if (splitMode == JeffersonianSplitMode.IncludeLots)
                {
                    jeffersonianResult.SouthwestQuarter = AreaBaseShape.Union(southWestQuarter).Polygons[0];
                }
                else
                {
                    jeffersonianResult.SouthwestQuarter = AreaBaseShape.Union(new PolygonShape[] { southWestQuaterQuaters[0], southWestQuaterQuaters[1], southWestQuaterQuaters[2], southWestQuaterQuaters[3] }).Polygons[0];
                    List<PolygonShape> lots = southWestQuarter.Skip(4).ToList();
                    foreach (PolygonShape polygon in lots)
                    {
                        jeffersonianResult.Lots.Add(polygon);
                    }
                }
                jeffersonianResult.Quarters.Add(jeffersonianResult.SouthwestQuarter);
                foreach (PolygonShape polygon in southWestQuaterQuaters)
                {
                    jeffersonianResult.QuarterQuarters.Add(polygon);
                }
            }
            else
            {
                foreach (PolygonShape polygon in southWestQuarter)
                {
                    jeffersonianResult.Lots.Add(polygon);
                }
            }
            List<PolygonShape> northEastQuaterQuarters = northEastQuarter.Where(t => Math.Abs(t.GetArea(unit, AreaUnit.Acres) - standardQuarterQuarterArea) < areaTonerance * standardQuarterQuarterArea).ToList();
            if (northEastQuaterQuarters.Count >= 4)
            {
                if (splitMode == JeffersonianSplitMode.IncludeLots)
                {
                    jeffersonianResult.NortheastQuarter = AreaBaseShape.Union(northEastQuarter).Polygons[0];
                }
                else
                {
                    jeffersonianResult.NortheastQuarter = AreaBaseShape.Union(new PolygonShape[] { northEastQuaterQuarters[0], northEastQuaterQuarters[1], northEastQuaterQuarters[2], northEastQuaterQuarters[3] }).Polygons[0];
                    List<PolygonShape> lots = northEastQuarter.Skip(4).ToList();
                    foreach (PolygonShape polygon in lots)
                    {
                        jeffersonianResult.Lots.Add(polygon);
                    }
                }
                jeffersonianResult.Quarters.Add(jeffersonianResult.NortheastQuarter);
                foreach (PolygonShape polygon in northEastQuaterQuarters)
                {
                    jeffersonianResult.QuarterQuarters.Add(polygon);
                }
            }
            else
            {
                foreach (PolygonShape polygon in northEastQuarter)
                {
                    jeffersonianResult.Lots.Add(polygon);
                }
            }
            List<PolygonShape> northWestQuaterquater = northWestQuarter.Where(t => Math.Abs(t.GetArea(unit, AreaUnit.Acres) - standardQuarterQuarterArea) < areaTonerance * standardQuarterQuarterArea).ToList();
            if (northWestQuaterquater.Count >= 4)
            {
                if (splitMode == JeffersonianSplitMode.IncludeLots)
                {
                    jeffersonianResult.NorthwestQuarter = AreaBaseShape.Union(northWestQuarter).Polygons[0];
                }
                else
                {
                    jeffersonianResult.NorthwestQuarter = AreaBaseShape.Union(new PolygonShape[] { northWestQuaterquater[0], northWestQuaterquater[1], northWestQuaterquater[2], northWestQuaterquater[3] }).Polygons[0];
                    List<PolygonShape> lots = northWestQuarter.Skip(4).ToList();
                    foreach (PolygonShape polygon in lots)
                    {
                        jeffersonianResult.Lots.Add(polygon);
                    }
                }
                jeffersonianResult.Quarters.Add(jeffersonianResult.NorthwestQuarter);
                foreach (PolygonShape polygon in northWestQuaterquater)
                {
                    jeffersonianResult.QuarterQuarters.Add(polygon);
                }
            }
            else
            {
                foreach (PolygonShape polygon in northWestQuarter)
                {
                    jeffersonianResult.Lots.Add(polygon);
                }
            }
        }

        /// <summary>
        /// Splits a strip with the vertical lines in order. Each cut keeps Polygons[1] as a
        /// finished piece and goes on cutting Polygons[0]; after the last line that remainder is
        /// added too. So three lines that all cut give four pieces: the three split off and the
        /// final remainder. A line that misses the current remainder adds that remainder as a piece
        /// and leaves it to be cut by the next line, and a null cut adds nothing. With no vertical
        /// lines the list comes back empty.
        /// </summary>
        private static Collection<PolygonShape> GetCutHorizonalPolygonsByLines(PolygonShape horizonalPolygon, GeographyUnit unit, Collection<LineShape> verticalLineShapes)
        {
            Collection<PolygonShape> stripedPolygons = new Collection<PolygonShape>();
            PolygonShape polygon = horizonalPolygon;
            for (int i = 0; i < verticalLineShapes.Count; i++)
            {
                MultipolygonShape result = null;
                if (polygon.Intersects(verticalLineShapes[i]))
                {
                    result = polygon.CutByLine(verticalLineShapes[i], unit, CutDirection.Vertically);
                    if (result != null)
                    {
                        stripedPolygons.Add(result.Polygons[1]);
                        if (i == verticalLineShapes.Count - 1)
                        {
                            stripedPolygons.Add(result.Polygons[0]);
                        }
                        polygon = result.Polygons[0];
                    }
                }
                else
                {
                    stripedPolygons.Add(polygon);
                }
            }
            return stripedPolygons;
        }

        /// <summary>
        /// Maps a section number to a splitter. Number 6 is tested first, then the north list, then
        /// the west list; any other number, such as 8 or 0, gets NormalSectionSplitter. A new
        /// instance is made on every call.
        /// </summary>
        public static SectionSplitter CreateSectionSplitter(int sectionNumber)
        {
            SectionSplitter sectionSplitter;
            if (sectionNumber == 6)
            {
                sectionSplitter = new NorthWestSectionSplitter();
            }
            else if (northNumbers.Contains(sectionNumber))
            {
                sectionSplitter = new NorthSectionSplitter();
            }
            else if (westNumbers.Contains(sectionNumber))
            {
                sectionSplitter = new WestSectionSplitter();
            }
            else
            {
                sectionSplitter = new NormalSectionSplitter();
            }
            return sectionSplitter;
        }

        /// <summary>
        /// Makes quarters with two midpoint cuts: SplitNorthSouth halves the polygon, then
        /// SplitWestEast halves each half. The code takes the first half as south and, in each
        /// half, the first piece as west, so Quarters lists SW, SE, NW, NE. When the first cut
        /// gives fewer than two pieces, the quarters stay null. When a half does not split into
        /// two, indexing its result throws ArgumentOutOfRangeException.
        /// </summary>
        public static JeffersonianSplitPolygonResult SplitIntoQuaters(Feature aliquotPart, GeographyUnit unit, int cornerPointTolerancePercentage)
        {
            JeffersonianSplitPolygonResult result = new JeffersonianSplitPolygonResult();
            Collection<PolygonShape> northSouthHalfResult = SplitNorthSouth(aliquotPart, unit, cornerPointTolerancePercentage);
            if (northSouthHalfResult.Count > 1)
            {
                Collection<PolygonShape> tempResult = SplitWestEast(northSouthHalfResult[0].GetFeature(), unit, cornerPointTolerancePercentage);
                Collection<PolygonShape> tempResult1 = SplitWestEast(northSouthHalfResult[1].GetFeature(), unit, cornerPointTolerancePercentage);

                result.Quarters.Add(tempResult[0]);
                result.Quarters.Add(tempResult[1]);
                result.Quarters.Add(tempResult1[0]);
                result.Quarters.Add(tempResult1[1]);

                result.SouthwestQuarter = tempResult[0];
                result.SoutheastQuarter = tempResult[1];
                result.NortheastQuarter = tempResult1[1];
                result.NorthwestQuarter = tempResult1[0];
            }
            return result;
        }

        /// <summary>
        /// Halves the part with one cut line through the snapped midpoints of its north side, held
        /// in rightLine, and its south side, held in leftLine. It returns every piece CutByLine
        /// produced, or an empty list when CutByLine returns null.
        /// </summary>
        public static Collection<PolygonShape> SplitWestEast(Feature aliquotPart, GeographyUnit unit, int cornerPointTolerancePercentage)
        {
            var polygon = aliquotPart.GetShape() as PolygonShape;
            Vertex rightBottom = polygon.GetLowerRightVertex();
            Vertex rightTop = polygon.GetUpperRightVertex();
            Vertex leftBottom = polygon.GetLowerLeftVertex();
            Vertex leftTop = polygon.GetUpperLeftVertex();
            LineShape leftLine = GetShortestLine(polygon, rightBottom, leftBottom, unit);
            LineShape rightLine = GetShortestLine(polygon, leftTop, rightTop, unit);
            Vertex centerTopVertex = GetCenterVertex(polygon, unit, rightLine, cornerPointTolerancePercentage);
            Vertex centerBottomVertex = GetCenterVertex(polygon, unit, leftLine, cornerPointTolerancePercentage);

            LineShape centerLineShape = new LineShape(new Vertex[] { centerTopVertex, centerBottomVertex });

            MultipolygonShape result = polygon.CutByLine(centerLineShape, unit, CutDirection.Vertically);
            Collection<PolygonShape> southNorthQuarterMiles = new Collection<PolygonShape>();

            if (result != null)
            {
                foreach (PolygonShape halfPolygon in result.Polygons)
                {
                    southNorthQuarterMiles.Add(halfPolygon);
                }
            }
            return southNorthQuarterMiles;
        }

        /// <summary>
        /// Halves the part with a horizontal cut through the snapped midpoints of its east side,
        /// held in topLine, and its west side, held in bottomLine. It returns the pieces CutByLine
        /// gives, or none when CutByLine returns null.
        /// </summary>
        public static Collection<PolygonShape> SplitNorthSouth(Feature aliquotPart, GeographyUnit unit, int cornerPointTolerancePercentage)
        {
            var polygon = aliquotPart.GetShape() as PolygonShape;
            Vertex rightBottom = polygon.GetLowerRightVertex();
            Vertex rightTop = polygon.GetUpperRightVertex();
            Vertex leftBottom = polygon.GetLowerLeftVertex();
            Vertex leftTop = polygon.GetUpperLeftVertex();
            LineShape topLine = GetShortestLine(polygon, rightBottom, rightTop, unit);
            LineShape bottomLine = GetShortestLine(polygon, leftBottom, leftTop, unit);
            Vertex centerTopVertex = GetCenterVertex(polygon, unit, topLine, cornerPointTolerancePercentage);
            Vertex centerBottomVertex = GetCenterVertex(polygon, unit, bottomLine, cornerPointTolerancePercentage);

            LineShape centerLineShape = new LineShape(new Vertex[] { centerBottomVertex, centerTopVertex });

            MultipolygonShape result = polygon.CutByLine(centerLineShape, unit, CutDirection.Horizontally);
            Collection<PolygonShape> eastWestHalfMiles = new Collection<PolygonShape>();

            if (result != null)
            {
                foreach (PolygonShape halfPolygon in result.Polygons)
                {
                    eastWestHalfMiles.Add(halfPolygon);
                }
            }
            return eastWestHalfMiles;
        }

        /// <summary>
        /// Returns the side between two corner vertices as a path along the outer ring. The ring is
        /// walked once in stored order and once reversed, GetSubSegmentOfALine splices in the start
        /// and end, and the shorter path in feet wins; ties go to the reversed walk. For example,
        /// in a closed unit square A B C D A, start A and end B give A→B of length 1 one way and
        /// A→D→C→B of length 3 the other, so A→B is returned. The result is turned to begin at
        /// start, which the north and west splitters rely on when they read its first and last
        /// vertices.
        /// </summary>
        public static LineShape GetShortestLine(PolygonShape section, Vertex start, Vertex end, GeographyUnit unit)
        {
            LineShape line = new LineShape(section.OuterRing.Vertices);
            LineShape firstDirection = GetSubSegmentOfALine(line, start, end);
            line.ReversePoints();
            LineShape nextDirection = GetSubSegmentOfALine(line, start, end);
            LineShape resultLine = null;
            if (firstDirection.GetLength(unit, DistanceUnit.Feet) < nextDirection.GetLength(unit, DistanceUnit.Feet))
            {
                resultLine = firstDirection;
            }
            else
            {
                resultLine = nextDirection;
            }
            if (resultLine.Vertices[0] != start)
            {
                resultLine.ReversePoints();
            }
            return resultLine;
        }

        /// <summary>
        /// Cuts off a strip a given distance deep from one side. Here topLine and bottomLine hold
        /// the east and west sides sorted south to north, and rightLine and leftLine hold the south
        /// and north sides sorted east to west. For N and W the distances are measured from the
        /// last point (the north or west end), and for E and S from the first point (the east or
        /// south end). The two points are joined, and the piece is kept by its position in
        /// CutByLine's result. A distance longer than the side it is measured on throws.
        /// </summary>
        private static PolygonShape GetPolygonBySkippedLength(PolygonShape aliquotPart, GeographyUnit unit, string direction, double leftOrTopValue, double rightOrBottomValue, DistanceUnit distanceUnit)
        {
            Vertex bottomRight = aliquotPart.GetLowerRightVertex();
            Vertex topRight = aliquotPart.GetUpperRightVertex();
            Vertex bottomLeft = aliquotPart.GetLowerLeftVertex();
            Vertex topLeft = aliquotPart.GetUpperLeftVertex();
            LineShape topLine = new LineShape(GetShortestLine(aliquotPart, bottomRight, topRight, unit).Vertices.OrderBy(v => v.Y));
            LineShape rightLine = new LineShape(GetShortestLine(aliquotPart, bottomRight, bottomLeft, unit).Vertices.OrderByDescending(v => v.X));
            LineShape bottomLine = new LineShape(GetShortestLine(aliquotPart, bottomLeft, topLeft, unit).Vertices.OrderBy(v => v.Y));
            LineShape leftLine = new LineShape(GetShortestLine(aliquotPart, topLeft, topRight, unit).Vertices.OrderByDescending(v => v.X));

            double topLength = topLine.GetLength(unit, distanceUnit);
            double bottomLength = bottomLine.GetLength(unit, distanceUnit);
            double rightLength = rightLine.GetLength(unit, distanceUnit);
            double leftLength = leftLine.GetLength(unit, distanceUnit);

            PolygonShape resultPolygon;
            switch (direction)
            {
                case "N":
                    if (topLength < rightOrBottomValue || bottomLength < leftOrTopValue)
                    {
                        throw new Exception("Not enough length to request " + direction + leftOrTopValue);
                    }
                    // Example: N660FT puts points 660 ft south of the north ends of the east and
                    // west sides and keeps Polygons[1] of the horizontal cut.
                    var topPoint = new Vertex(topLine.GetPointOnALine(StartingPoint.LastPoint, rightOrBottomValue, unit, distanceUnit));
                    var bottomPoint = new Vertex(bottomLine.GetPointOnALine(StartingPoint.LastPoint, leftOrTopValue, unit, distanceUnit));
                    LineShape bottomToTop = new LineShape(new Vertex[] { topPoint, bottomPoint });
                    resultPolygon = aliquotPart.CutByLine(bottomToTop, unit, CutDirection.Horizontally).Polygons[1];
                    break;
                case "W":
                    if (rightLength < rightOrBottomValue || leftLength < leftOrTopValue)
                    {
                        throw new Exception("Not enough length to request " + direction + leftOrTopValue);
                    }
                    // For W, the south side takes rightOrBottomValue and the north side takes
                    // leftOrTopValue, which lets SplitWestIntoPiece give each side its own width.
                    var rightPoint = new Vertex(rightLine.GetPointOnALine(StartingPoint.LastPoint, rightOrBottomValue, unit, distanceUnit));
                    var leftPoint = new Vertex(leftLine.GetPointOnALine(StartingPoint.LastPoint, leftOrTopValue, unit, distanceUnit));
                    LineShape rightToLeft = new LineShape(new Vertex[] { rightPoint, leftPoint });
                    resultPolygon = aliquotPart.CutByLine(rightToLeft, unit, CutDirection.Vertically).Polygons[0];
                    break;
                case "E":
                    if (rightLength < rightOrBottomValue || leftLength < leftOrTopValue)
                    {
                        throw new Exception("Not enough length to request " + direction + leftOrTopValue);
                    }
                    var rightPoint1 = new Vertex(rightLine.GetPointOnALine(StartingPoint.FirstPoint, rightOrBottomValue, unit, distanceUnit));
                    var leftPoint1 = new Vertex(leftLine.GetPointOnALine(StartingPoint.FirstPoint, leftOrTopValue, unit, distanceUnit));
                    LineShape rightToLeft1 = new LineShape(new Vertex[] { rightPoint1, leftPoint1 });
                    resultPolygon = aliquotPart.CutByLine(rightToLeft1, unit, CutDirection.Vertically).Polygons[1];
                    break;
                case "S":
                    if (topLength < rightOrBottomValue || bottomLength < leftOrTopValue)
                    {
                        throw new Exception("Not enough length to request " + direction + leftOrTopValue);
                    }
                    var topPoint1 = new Vertex(topLine.GetPointOnALine(StartingPoint.FirstPoint, rightOrBottomValue, unit, distanceUnit));
                    var bottomPoint1 = new Vertex(bottomLine.GetPointOnALine(StartingPoint.FirstPoint, leftOrTopValue, unit, distanceUnit));
                    LineShape bottomToTop1 = new LineShape(new Vertex[] { topPoint1, bottomPoint1 });
                    resultPolygon = aliquotPart.CutByLine(bottomToTop1, unit, CutDirection.Horizontally).Polygons[0];
                    break;
                default:
                    throw new Exception(direction + leftOrTopValue + " not Supported!");
            }

            return resultPolygon;
        }

        /// <summary>
        /// Checks the request against the part's own area in the requested unit and converts it to
        /// square meters. Single-letter directions then go to a strip cut, and longer ones such as
        /// NW to a corner cut. For example, N10AC on a 160 ac quarter passes the check and asks for
        /// about 40,469 m² off the north side.
        /// </summary>
        private static PolygonShape GetPolygonBySpecificArea(PolygonShape polygon, GeographyUnit unit, AreaUnit areaUnit, string direction, double value, int cornerPointTolerancePercentage)
        {
            double area = polygon.GetArea(unit, areaUnit);
            if (area < value)
            {
                throw new Exception("The area of result is smaller than requested!");
            }
            // The cut helpers measure lengths in meters, so the area is converted to square meters
            // to match them.
            double valueInSquareMeter = Conversion.ConvertMeasureUnits(value, areaUnit, AreaUnit.SquareMeters);
            PolygonShape result;
            if (direction.Length == 1)
            {
                result = GetCutNSWEPolygonResultByArea(polygon, unit, direction, valueInSquareMeter);
            }
            else
            {
                result = GetCutQuaterPolygonResultByArea(polygon, unit, direction, valueInSquareMeter);
            }
            return result;
        }

        /// <summary>
        /// Cuts a strip of a set area off one side in two passes. The first guess treats the part
        /// as a rectangle: depth = area / length of the side the strip runs along. The strip cut at
        /// that depth is measured, and the depth is scaled once by wanted / measured area before
        /// the final cut, which is not measured again. For example, 20,000 m² off the north of a
        /// part whose north side is 1,000 m gives 20 m; if that strip measures 19,000 m², the
        /// second depth is 20 / 19,000 × 20,000 ≈ 21.05 m.
        /// </summary>
        private static PolygonShape GetCutNSWEPolygonResultByArea(PolygonShape polygon, GeographyUnit unit, string direction, double valueInSquareMeter)
        {
            Vertex bottomRight = polygon.GetLowerRightVertex();
            Vertex topRight = polygon.GetUpperRightVertex();
            Vertex bottomLeft = polygon.GetLowerLeftVertex();
            Vertex topLeft = polygon.GetUpperLeftVertex();
            LineShape topLine = new LineShape(GetShortestLine(polygon, bottomRight, topRight, unit).Vertices.OrderBy(v => v.Y));
            LineShape rightLine = new LineShape(GetShortestLine(polygon, bottomRight, bottomLeft, unit).Vertices.OrderByDescending(v => v.X));
            LineShape bottomLine = new LineShape(GetShortestLine(polygon, bottomLeft, topLeft, unit).Vertices.OrderBy(v => v.Y));
            LineShape leftLine = new LineShape(GetShortestLine(polygon, topLeft, topRight, unit).Vertices.OrderByDescending(v => v.X));

            double topLineLength = topLine.GetLength(unit, DistanceUnit.Meter);
            double bottomLineLength = bottomLine.GetLength(unit, DistanceUnit.Meter);
            double rightLineLength = rightLine.GetLength(unit, DistanceUnit.Meter);
            double leftLineLength = leftLine.GetLength(unit, DistanceUnit.Meter);

            double height;
            MultipolygonShape temp;
            PolygonShape realResult;
            switch (direction)
            {
                case "N":
                    // leftLine holds the north side here, and topLine and bottomLine, the east and
                    // west sides, are both cut at the same depth from their north ends.
                    height = valueInSquareMeter / leftLineLength;
                    temp = GetNSWEPolygon(polygon, unit, topLine, bottomLine, height, StartingPoint.LastPoint, CutDirection.Horizontally);
                    // Polygons[1] is taken as the northern piece both here and for the result, so
                    // the measured area and the returned piece come from the same position.
                    var firstPartArea = temp.Polygons[1].GetArea(unit, AreaUnit.SquareMeters);
                    height = height / firstPartArea * valueInSquareMeter;
                    temp = GetNSWEPolygon(polygon, unit, topLine, bottomLine, height, StartingPoint.LastPoint, CutDirection.Horizontally);
                    realResult = temp.Polygons[1];
                    break;
                case "S":
                    height = valueInSquareMeter / rightLineLength;
                    temp = GetNSWEPolygon(polygon, unit, topLine, bottomLine, height, StartingPoint.FirstPoint, CutDirection.Horizontally);
                    var secondPart = temp.Polygons[0].GetArea(unit, AreaUnit.SquareMeters);
                    height = height / secondPart * valueInSquareMeter;
                    temp = GetNSWEPolygon(polygon, unit, topLine, bottomLine, height, StartingPoint.FirstPoint, CutDirection.Horizontally);
                    realResult = temp.Polygons[0];
                    break;
                case "E":
                    height = valueInSquareMeter / topLineLength;
                    temp = GetNSWEPolygon(polygon, unit, leftLine, rightLine, height, StartingPoint.FirstPoint, CutDirection.Vertically);
                    var thirdPart = temp.Polygons[1].GetArea(unit, AreaUnit.SquareMeters);
                    height = height / thirdPart * valueInSquareMeter;
                    temp = GetNSWEPolygon(polygon, unit, leftLine, rightLine, height, StartingPoint.FirstPoint, CutDirection.Vertically);
                    realResult = temp.Polygons[1];
                    break;
                case "W":
                    height = valueInSquareMeter / bottomLineLength;
                    temp = GetNSWEPolygon(polygon, unit, leftLine, rightLine, height, StartingPoint.LastPoint, CutDirection.Vertically);
                    var forthPart = temp.Polygons[0].GetArea(unit, AreaUnit.SquareMeters);
                    height = height / forthPart * valueInSquareMeter;
                    temp = GetNSWEPolygon(polygon, unit, leftLine, rightLine, height, StartingPoint.LastPoint, CutDirection.Vertically);
                    realResult = temp.Polygons[0];
                    break;
                default:
                    throw new Exception(direction + " not supported!");
            }
            return realResult;
        }

        /// <summary>
        /// Places one point on each line at the same distance in meters from the chosen end and
        /// cuts the part along the line that joins them. Callers choose which piece to keep.
        /// </summary>
        private static MultipolygonShape GetNSWEPolygon(PolygonShape polygon, GeographyUnit unit, LineShape line1, LineShape line2, double height, StartingPoint staringPoint, CutDirection cutDirection)
        {
            Vertex firstVertex = new Vertex(line1.GetPointOnALine(staringPoint, height, unit, DistanceUnit.Meter));
            Vertex secondVertex = new Vertex(line2.GetPointOnALine(staringPoint, height, unit, DistanceUnit.Meter));
            MultipolygonShape result = polygon.CutByLine(new LineShape(new Vertex[] { firstVertex, secondVertex }), unit, cutDirection);
            return result;
        }

        /// <summary>
        /// Cuts a corner piece of a set area as a parallelogram on the corner's two sides. The two
        /// lengths multiply to the area and keep the part's own proportions. For NW, percetage =
        /// west side / north side, height = √(area / percetage) goes along the north side, and
        /// width = height × percetage goes down the west side. For example, 10,000 m² in a part
        /// whose north side is 1,600 m and west side 800 m gives percetage 0.5, so 141.4 m along
        /// the north and 70.7 m down the west.
        /// </summary>
        private static PolygonShape GetCutQuaterPolygonResultByArea(PolygonShape polygon, GeographyUnit unit, string direction, double valueInSquareMeter)
        {
            Vertex bottomRight = polygon.GetLowerRightVertex();
            Vertex topRight = polygon.GetUpperRightVertex();
            Vertex bottomLeft = polygon.GetLowerLeftVertex();
            Vertex topLeft = polygon.GetUpperLeftVertex();
            LineShape topLine = new LineShape(GetShortestLine(polygon, bottomRight, topRight, unit).Vertices.OrderBy(v => v.Y));
            LineShape rightLine = new LineShape(GetShortestLine(polygon, bottomRight, bottomLeft, unit).Vertices.OrderByDescending(v => v.X));
            LineShape bottomLine = new LineShape(GetShortestLine(polygon, bottomLeft, topLeft, unit).Vertices.OrderBy(v => v.Y));
            LineShape leftLine = new LineShape(GetShortestLine(polygon, topLeft, topRight, unit).Vertices.OrderByDescending(v => v.X));

            double topLineLength = topLine.GetLength(unit, DistanceUnit.Meter);
            double bottomLineLength = bottomLine.GetLength(unit, DistanceUnit.Meter);
            double rightLineLength = rightLine.GetLength(unit, DistanceUnit.Meter);
            double leftLineLength = leftLine.GetLength(unit, DistanceUnit.Meter);

            double area, height, width;
            MultipolygonShape temp;
            PolygonShape realResult;
            double percetage;
            switch (direction)
            {
                case "NW":
                    percetage = bottomLineLength / leftLineLength;
                    height = Math.Sqrt(valueInSquareMeter / percetage);
                    width = height * percetage;
                    // The arguments cross over: width goes into CutNWPolygon's height parameter
                    // and height into its width parameter, and the west and north sides go into
                    // its leftLine and topLine.
                    temp = CutNWPolygon(polygon, unit, topLeft, bottomLine, leftLine, width, height);
                    area = temp.Polygons[0].GetArea(unit, AreaUnit.SquareMeters);
                    // Scaling both lengths by the square root keeps their ratio and changes the
                    // area by wanted / measured. For example, a first piece of 9,000 m² when
                    // 10,000 m² is wanted lengthens both sides by √(10/9) ≈ 1.054.
                    height *= Math.Sqrt(valueInSquareMeter / area);
                    width = height * percetage;
                    temp = CutNWPolygon(polygon, unit, topLeft, bottomLine, leftLine, width, height);
                    realResult = temp.Polygons[0];
                    break;
                case "SW":
                    percetage = bottomLineLength / rightLineLength;
                    height = Math.Sqrt(valueInSquareMeter / percetage);
                    width = height * percetage;
                    temp = CutSWPolygon(polygon, unit, bottomLeft, bottomLine, rightLine, width, height);
                    area = temp.Polygons[0].GetArea(unit, AreaUnit.SquareMeters);
                    height *= Math.Sqrt(valueInSquareMeter / area);
                    width = height * percetage;
                    temp = CutSWPolygon(polygon, unit, bottomLeft, bottomLine, rightLine, width, height);
                    realResult = temp.Polygons[0];
                    break;
                case "NE":
                    percetage = topLineLength / leftLineLength;
                    height = Math.Sqrt(valueInSquareMeter / percetage);
                    width = height * percetage;
                    temp = CutNEPolygon(polygon, unit, topRight, topLine, leftLine, width, height);
                    area = temp.Polygons[0].GetArea(unit, AreaUnit.SquareMeters);
                    height *= Math.Sqrt(valueInSquareMeter / area);
                    width = height * percetage;
                    temp = CutNEPolygon(polygon, unit, topRight, topLine, leftLine, width, height);
                    realResult = temp.Polygons[0];
                    break;
                case "SE":
                    percetage = topLineLength / rightLineLength;
                    height = Math.Sqrt(valueInSquareMeter / percetage);
                    width = height * percetage;
                    temp = CutSEPolygon(polygon, unit, bottomRight, topLine, rightLine, width, height);
                    area = temp.Polygons[0].GetArea(unit, AreaUnit.SquareMeters);
                    height *= Math.Sqrt(valueInSquareMeter / area);
                    width = height * percetage;
                    temp = CutSEPolygon(polygon, unit, bottomRight, topLine, rightLine, width, height);
                    realResult = temp.Polygons[0];
                    break;
                default:
                    throw new Exception(direction + " not supported!");
            }
            return realResult;
        }

        /// <summary>
        /// Builds a parallelogram at the lower-right corner. One point lies the given width along
        /// the south side from its east end, another the given height up the east side from its
        /// south end, and the fourth corner, newTopRightVertex, is rightPoint + bottomPoint −
        /// corner. The ring starts and ends at a point south-east of the corner, offset by a tenth
        /// of the two lengths, so the corner lies inside before the shape is clipped to the part.
        /// </summary>
        private static MultipolygonShape CutSEPolygon(PolygonShape polygon, GeographyUnit unit, Vertex lowerRightVertex, LineShape rightLine, LineShape bottomLine, double height, double width)
        {
            MultipolygonShape resultMultipolygon;
            Vertex bottomPoint = new Vertex(bottomLine.GetPointOnALine(StartingPoint.FirstPoint, width, unit, DistanceUnit.Meter));
            Vertex rightPoint = new Vertex(rightLine.GetPointOnALine(StartingPoint.FirstPoint, height, unit, DistanceUnit.Meter));

            Vertex newTopRightVertex = new Vertex(rightPoint.X + bottomPoint.X - lowerRightVertex.X,
                                                  rightPoint.Y + bottomPoint.Y - lowerRightVertex.Y);
            Vertex pointOfTemplatePolygon = new Vertex(lowerRightVertex.X + height * 0.1,
                                                       lowerRightVertex.Y - width * 0.1);
            // Intersecting with the part trims the parallelogram to the part's boundary. The
            // caller measures and returns Polygons[0] of this result.
            resultMultipolygon = new PolygonShape(new RingShape(new[] { pointOfTemplatePolygon, bottomPoint, newTopRightVertex, rightPoint, pointOfTemplatePolygon })).GetIntersection(polygon);
            return resultMultipolygon;
        }

        /// <summary>
        /// Same construction at the upper-right corner: the width runs along the north side from
        /// its east end, the height down the east side from its north end, and the outside point
        /// lies north-east of the corner.
        /// </summary>
        private static MultipolygonShape CutNEPolygon(PolygonShape polygon, GeographyUnit unit, Vertex upperRightVertex, LineShape rightLine, LineShape topLine, double height, double width)
        {
            MultipolygonShape resultMultipolygon;
            Vertex topPoint = new Vertex(topLine.GetPointOnALine(StartingPoint.FirstPoint, width, unit, DistanceUnit.Meter));
            Vertex rightPoint = new Vertex(rightLine.GetPointOnALine(StartingPoint.LastPoint, height, unit, DistanceUnit.Meter));

            Vertex newTopRightVertex = new Vertex(rightPoint.X + topPoint.X - upperRightVertex.X,
                                                  rightPoint.Y + topPoint.Y - upperRightVertex.Y);
            Vertex pointOfTemplatePolygon = new Vertex(upperRightVertex.X + height * 0.1,
                                                       upperRightVertex.Y + width * 0.1);
            resultMultipolygon = new PolygonShape(new RingShape(new[] { pointOfTemplatePolygon, topPoint, newTopRightVertex, rightPoint, pointOfTemplatePolygon })).GetIntersection(polygon);
            return resultMultipolygon;
        }

        /// <summary>
        /// Same construction at the lower-left corner: the width runs along the south side from its
        /// west end, the height up the west side from its south end, and the outside point lies
        /// south-west of the corner.
        /// </summary>
        private static MultipolygonShape CutSWPolygon(PolygonShape polygon, GeographyUnit unit, Vertex lowerLeftVertex, LineShape leftLine, LineShape bottomLine, double height, double width)
        {
            MultipolygonShape resultMultipolygon;
            Vertex bottomPoint = new Vertex(bottomLine.GetPointOnALine(StartingPoint.LastPoint, width, unit, DistanceUnit.Meter));
            Vertex leftPoint = new Vertex(leftLine.GetPointOnALine(StartingPoint.FirstPoint, height, unit, DistanceUnit.Meter));

            Vertex newTopRightVertex = new Vertex(leftPoint.X + bottomPoint.X - lowerLeftVertex.X,
                                                  leftPoint.Y + bottomPoint.Y - lowerLeftVertex.Y);
            Vertex pointOfTemplatePolygon = new Vertex(lowerLeftVertex.X - height * 0.1,
                                                       lowerLeftVertex.Y - width * 0.1);
            resultMultipolygon = new PolygonShape(new RingShape(new[] { pointOfTemplatePolygon, bottomPoint, newTopRightVertex, leftPoint, pointOfTemplatePolygon })).GetIntersection(polygon);
            return resultMultipolygon;
        }

        /// <summary>
        /// Same construction at the upper-left corner: the width runs along the north side from its
        /// west end, the height down the west side from its north end, and the outside point lies
        /// north-west of the corner.
        /// </summary>
        private static MultipolygonShape CutNWPolygon(PolygonShape polygon, GeographyUnit unit, Vertex upperLeftVertex, LineShape leftLine, LineShape topLine, double height, double width)
        {
            MultipolygonShape resultMultipolygon;
            Vertex topPoint = new Vertex(topLine.GetPointOnALine(StartingPoint.LastPoint, width, unit, DistanceUnit.Meter));
            Vertex leftPoint = new Vertex(leftLine.GetPointOnALine(StartingPoint.LastPoint, height, unit, DistanceUnit.Meter));

            Vertex newTopRightVertex = new Vertex(leftPoint.X + topPoint.X - upperLeftVertex.X,
                                                  leftPoint.Y + topPoint.Y - upperLeftVertex.Y);
            Vertex pointOfTemplatePolygon = new Vertex(upperLeftVertex.X - height * 0.1,
                                                       upperLeftVertex.Y + width * 0.1);
            resultMultipolygon = new PolygonShape(new RingShape(new[] { pointOfTemplatePolygon, topPoint, newTopRightVertex, leftPoint, pointOfTemplatePolygon })).GetIntersection(polygon);
            return resultMultipolygon;
        }

        /// <summary>
        /// Gives the angle at middle in degrees by the law of cosines on the three straight
        /// distances in feet, so it lies between 0 and 180 and is never reflex. Rounding the cosine
        /// to six places pulls a value such as 1.0000000002 back to 1, for which Math.Acos returns
        /// 0 instead of NaN.
        /// </summary>
        private static double GetAngle(Vertex start, Vertex middle, Vertex end, GeographyUnit unit)
        {
            double a = GetLength(start, middle, unit);
            double b = GetLength(middle, end, unit);
            double c = GetLength(end, start, unit);
            return Math.Acos(Math.Round((a * a + b * b - c * c) / (2 * a * b), 6)) / Math.PI * 180;
        }

        /// <summary>
        /// Splits a part into pieces vertical strips. The south and north sides are sorted from
        /// east to west. For pieces 2 the cut runs between their snapped midpoints; otherwise
        /// points are placed at equal fractions of each side from its east end, so pieces 4 on a
        /// 5280 ft south side gives 1320, 2640 and 3960 ft. Each south point is added next to the
        /// north point at the same fraction, and the lines made from them cut the growing
        /// multipolygon one after another.
        /// </summary>
        private static Collection<PolygonShape> SplitEastWestIntoPieces(PolygonShape polygon, GeographyUnit unit, int pieces, int cornerPointTolerancePercentage)
        {
            Vertex bottomRight = polygon.GetLowerRightVertex();
            Vertex topRight = polygon.GetUpperRightVertex();
            Vertex bottomLeft = polygon.GetLowerLeftVertex();
            Vertex topLeft = polygon.GetUpperLeftVertex();
            LineShape bottomLine = new LineShape(GetShortestLine(polygon, bottomRight, bottomLeft, unit).Vertices.OrderByDescending(v => v.X));
            LineShape topLine = new LineShape(GetShortestLine(polygon, topLeft, topRight, unit).Vertices.OrderByDescending(v => v.X));

            // Each side gets its own share length. On a part whose south side is 2600 ft and north
            // side 2680 ft, E/4 places points every 650 ft on the south side and every 670 ft on
            // the north side.
            double bottomSplitValue = bottomLine.GetLength(unit, DistanceUnit.Feet) / pieces;
            double topSplitValue = topLine.GetLength(unit, DistanceUnit.Feet) / pieces;

            Collection<Vertex> aliquotPartVertices = new Collection<Vertex>();
            // For halves the cut points go through GetCenterVertex, so a ring vertex near the
            // middle is used. Other piece counts use exact fractions.
            if (pieces == 2)
            {
                Vertex bottom = GetCenterVertex(polygon, unit, topLine, cornerPointTolerancePercentage);
                Vertex top = GetCenterVertex(polygon, unit, bottomLine, cornerPointTolerancePercentage);
                aliquotPartVertices.Add(bottom);
                aliquotPartVertices.Add(top);
            }
            else
            {
                for (int i = 0; i < pieces - 1; i++)
                {
                    Vertex newBottomVertex = new Vertex(bottomLine.GetPointOnALine(StartingPoint.FirstPoint, (i + 1) * bottomSplitValue, unit, DistanceUnit.Feet));
                    Vertex newTopVertex = new Vertex(topLine.GetPointOnALine(StartingPoint.FirstPoint, (i + 1) * topSplitValue, unit, DistanceUnit.Feet));
                    aliquotPartVertices.Add(newBottomVertex);
                    aliquotPartVertices.Add(newTopVertex);
                }
            }
            Collection<LineShape> boundingLines = ExtensionMethods.CreateLineShapes(aliquotPartVertices);
            MultipolygonShape pieceOfAliquotPart = null;
            foreach (LineShape line in boundingLines)
            {
                if (pieceOfAliquotPart == null)
                {
                    pieceOfAliquotPart = polygon.CutByLine(line, unit, CutDirection.Vertically);
                }
                else
                {
                    pieceOfAliquotPart = pieceOfAliquotPart.CutByLine(line, unit, CutDirection.Vertically);
                }
            }
            // All polygons of the last cut are returned, and GetPolygonCutIntoPieces picks one of
            // them by index.
            Collection<PolygonShape> aliquotPolygonResult = pieceOfAliquotPart.Polygons;

            return aliquotPolygonResult;
        }

        /// <summary>
        /// Works like SplitEastWestIntoPieces turned a quarter: the east and west sides are sorted
        /// from south to north, the points sit at equal fractions from the south end, and the cuts
        /// are horizontal. For example, pieces 3 on 5280 ft sides puts cut points 1760 and 3520 ft
        /// up both sides.
        /// </summary>
        private static Collection<PolygonShape> SplitNorthSouthIntoPieces(PolygonShape polygon, GeographyUnit unit, int pieces, int cornerPointTolerancePercentage)
        {
            Vertex bottomRight = polygon.GetLowerRightVertex();
            Vertex topRight = polygon.GetUpperRightVertex();
            Vertex bottomLeft = polygon.GetLowerLeftVertex();
            Vertex topLeft = polygon.GetUpperLeftVertex();
            LineShape rightLine = new LineShape(GetShortestLine(polygon, bottomRight, topRight, unit).Vertices.OrderBy(v => v.Y));
            LineShape leftLine = new LineShape(GetShortestLine(polygon, bottomLeft, topLeft, unit).Vertices.OrderBy(v => v.Y));

            double rightValue = rightLine.GetLength(unit, DistanceUnit.Feet) / pieces;
            double leftValue = leftLine.GetLength(unit, DistanceUnit.Feet) / pieces;

            Collection<Vertex> aliquotPartVertices = new Collection<Vertex>();
            if (pieces == 2)
            {
                Vertex left = GetCenterVertex(polygon, unit, rightLine, cornerPointTolerancePercentage);
                Vertex right = GetCenterVertex(polygon, unit, leftLine, cornerPointTolerancePercentage);
                aliquotPartVertices.Add(left);
                aliquotPartVertices.Add(right);
            }
            else
            {
                for (int i = 0; i < pieces - 1; i++)
                {
                    Vertex newLeftVertex = new Vertex(rightLine.GetPointOnALine(StartingPoint.FirstPoint, (i + 1) * rightValue, unit, DistanceUnit.Feet));
                    Vertex newRightVertex = new Vertex(leftLine.GetPointOnALine(StartingPoint.FirstPoint, (i + 1) * leftValue, unit, DistanceUnit.Feet));
                    aliquotPartVertices.Add(newLeftVertex);
                    aliquotPartVertices.Add(newRightVertex);
                }
            }

            Collection<LineShape> boundingLines = ExtensionMethods.CreateLineShapes(aliquotPartVertices);
            MultipolygonShape pieceOfAliquotPart = null;
            foreach (LineShape line in boundingLines)
            {
                if (pieceOfAliquotPart == null)
                {
                    pieceOfAliquotPart = polygon.CutByLine(line, unit, CutDirection.Horizontally);
                }
                else
                {
                    pieceOfAliquotPart = pieceOfAliquotPart.CutByLine(line, unit, CutDirection.Horizontally);
                }
            }
            Collection<PolygonShape> aliquotPolygonResult = pieceOfAliquotPart.Polygons;

            return aliquotPolygonResult;
        }

        /// <summary>
        /// Splices start and end into the line where they fall on a segment, which changes the line
        /// that was passed in. It then copies the vertices from the first occurrence of start to
        /// the first occurrence of end, wrapping past the last vertex back to index 0 when end
        /// comes before start.
        /// </summary>
        private static LineShape GetSubSegmentOfALine(LineShape originLine, Vertex start, Vertex end)
        {
            InsertVertex(originLine, start);
            InsertVertex(originLine, end);
            int startIndex = originLine.Vertices.IndexOf(start);
            int endIndex = originLine.Vertices.IndexOf(end);
            Collection<Vertex> requestVertices = new Collection<Vertex>();
            if (startIndex <= endIndex)
            {
                for (int i = startIndex; i <= endIndex; i++)
                {
                    requestVertices.Add(originLine.Vertices[i]);
                }
            }
            else
            {
                for (int i = startIndex; i < originLine.Vertices.Count; i++)
                {
                    requestVertices.Add(originLine.Vertices[i]);
                }
                for (int i = 0; i <= endIndex; i++)
                {
                    requestVertices.Add(originLine.Vertices[i]);
                }
            }
            return new LineShape(requestVertices);
        }

        /// <summary>
        /// Inserts the vertex after the first segment it lies on, then stops. A vertex that lies on
        /// no segment, including one equal to an existing vertex, is not inserted.
        /// </summary>
        private static void InsertVertex(LineShape originLine, Vertex start)
        {
            for (int i = 0; i < originLine.Vertices.Count - 1; i++)
            {
                if (VertexIsBetweenTwoVertices(start, originLine.Vertices[i], originLine.Vertices[i + 1]))
                {
                    originLine.Vertices.Insert(i + 1, start);
                    break;
                }
            }
        }

        /// <summary>
        /// A point counts as between two vertices when, on each axis, its distances to both ends
        /// add up to the segment's extent, which puts it in the segment's bounding box. The slopes
        /// from the first end to the point and from the point to the second end must also agree,
        /// all rounded to four decimals. For example, (1, 1) on the segment (0, 0)–(2, 2) gives 1 +
        /// 1 = 2 on both axes and slopes of 1 and 1. A point equal to either end makes one slope 0
        /// / 0 = NaN, which never compares equal, so the ends themselves are not reported.
        /// </summary>
        private static bool VertexIsBetweenTwoVertices(Vertex vertex, Vertex fromVertex, Vertex toVertex)
        {
            if (Math.Round(Math.Abs(vertex.X - fromVertex.X) + Math.Abs(vertex.X - toVertex.X),4)
                == Math.Round(Math.Abs(fromVertex.X - toVertex.X),4) &&
                Math.Round(Math.Abs(vertex.Y - fromVertex.Y) + Math.Abs(vertex.Y - toVertex.Y),4)
                == Math.Round(Math.Abs(fromVertex.Y - toVertex.Y),4) &&
                Math.Round((vertex.X - fromVertex.X) / (vertex.Y - fromVertex.Y), 4)
                == Math.Round((toVertex.X - vertex.X) / (toVertex.Y - vertex.Y), 4))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives the straight distance between two vertices in feet. Decimal-degree maps use the
        /// library's distance helper, meter maps divide the Euclidean distance by 0.3048 meters per
        /// foot, feet maps use it as it is, and any other unit throws.
        /// </summary>
        private static double GetLength(Vertex fromVertex, Vertex toVertex, GeographyUnit unit)
        {
            if (unit == GeographyUnit.DecimalDegree)
            {
                return DecimalDegreesHelper.GetDistanceFromDecimalDegrees(new PointShape(fromVertex), new PointShape(toVertex), DistanceUnit.Feet);
            }
            else if (unit == GeographyUnit.Meter)
            {
                return Math.Sqrt((fromVertex.X - toVertex.X) * (fromVertex.X - toVertex.X) + (fromVertex.Y - toVertex.Y) * (fromVertex.Y - toVertex.Y)) / 0.3048;
            }
            else if (unit == GeographyUnit.Feet)
            {
                return Math.Sqrt((fromVertex.X - toVertex.X) * (fromVertex.X - toVertex.X) + (fromVertex.Y - toVertex.Y) * (fromVertex.Y - toVertex.Y));
            }
            else
            {
                throw new Exception("unit not supported!");
            }
        }
    }
}
