using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class GridTests
    {
        private const double NoData = -9999;

        // The plane z = x + 2y sampled on a jittered 6 x 6 lattice over 0..10; one point sits on
        // the center of cell row 2, column 2 of a 1-unit grid.
        private static Dictionary<PointShape, double> PlanePoints()
        {
            var points = new Dictionary<PointShape, double>();
            for (int i = 0; i < 6; i++)
                for (int j = 0; j < 6; j++)
                {
                    double x = i == 1 && j == 4 ? 2.5 : i * 2 + ((i * 7 + j * 3) % 5 - 2) * 0.2;
                    double y = i == 1 && j == 4 ? 7.5 : j * 2 + ((i * 3 + j * 5) % 5 - 2) * 0.2;
                    points.Add(new PointShape(x, y), x + 2 * y);
                }
            return points;
        }

        // Row 0 on top: cell (r, c) is centered on (c, rows - 1 - r).
        private static GridCell[,] Grid(int rows, int columns, Func<double, double, double> value)
        {
            var grid = new GridCell[rows, columns];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < columns; c++)
                    grid[r, c] = new GridCell(c, rows - 1 - r, value(c, rows - 1 - r));
            return grid;
        }

        private static GridCell[,] Cone()
        {
            return Grid(9, 9, (x, y) => 10 - Math.Sqrt((x - 4) * (x - 4) + (y - 4) * (y - 4)));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void KrigingInterpolatesAGridFromScatteredPoints(bool circular)
        {
            var points = PlanePoints();
            // The Gaussian model is made without points, so it takes the grid definition's.
            KrigingGridInterpolationModel model = circular ? new CircularKrigingGridInterpolationModel(points) : (KrigingGridInterpolationModel)new GaussianKrigingGridInterpolationModel();
            var grid = GridFeatureSource.GenerateGridMatrix(new GridDefinition(new RectangleShape(0, 10, 10, 0), 1, NoData, points), model);

            Assert.Equal(new[] { 10, 10 }, new[] { grid.GetLength(0), grid.GetLength(1) });
            Assert.Equal(new[] { 2.5, 7.5 }, new[] { grid[2, 2].CenterX, grid[2, 2].CenterY });
            Assert.Equal(17.5, grid[2, 2].Value, 6);
            // A circular semivariogram rises linearly from 0, a Gaussian one starts flat, so
            // circular kriging leans more on the nearest points and strays further from the plane:
            // at (1.5, 7.5) it gives 16.053397 for 16.5.
            double tolerance = circular ? 0.45 : 0.1;
            foreach (GridCell cell in grid)
                Assert.InRange(cell.Value - (cell.CenterX + 2 * cell.CenterY), -tolerance, tolerance);
            if (circular)
                Assert.Equal(16.053397, grid[2, 1].Value, 6);
        }

        private sealed class CircularModel : CircularKrigingGridInterpolationModel
        {
            public double Semivariance(double distance)
            {
                return GetSemivarianceCore(distance, new EmpiricalFunctionCoefficients(10, 2, 0.5));
            }
        }

        private sealed class GaussianModel : GaussianKrigingGridInterpolationModel
        {
            public double Semivariance(double distance)
            {
                return GetSemivarianceCore(distance, new EmpiricalFunctionCoefficients(10, 2, 0.5));
            }
        }

        // Range 10, sill 2, nugget 0.5: the semivariance rises from the nugget at 0 to nugget plus
        // sill at the range (Gaussian: towards it). Circular: 0.5 + 2 (1 - (2/pi) acos(h/10) + (2/pi)
        // (h/10) sqrt(1 - (h/10)^2)); Gaussian: 0.5 + 2 (1 - exp(-(h/10)^2)).
        [Fact]
        public void SemivariancesRiseFromTheNuggetToTheNuggetPlusSill()
        {
            var circular = new CircularModel();
            Assert.Equal(new[] { 0.5, 1.717996, 2.5, 2.5 }, new[] { 0, 5, 10, 20 }.Select(h => Math.Round(circular.Semivariance(h), 6)));
            var gaussian = new GaussianModel();
            Assert.Equal(new[] { 0.5, 0.942398, 1.764241, 2.499753 }, new[] { 0, 5, 10, 30 }.Select(h => Math.Round(gaussian.Semivariance(h), 6)));
        }

        [Fact]
        public void KrigingNeedsThreePointsAndGivesNoDataWhereItsSystemHasNoSolution()
        {
            var two = new Dictionary<PointShape, double> { { new PointShape(1, 1), 0 }, { new PointShape(9, 9), 3 } };
            Assert.Throws<InvalidOperationException>(() => GridFeatureSource.GenerateGridMatrix(new GridDefinition(new RectangleShape(0, 10, 10, 0), 2, NoData, two), new CircularKrigingGridInterpolationModel(two)));

            // Two points at one place with different values: cells whose two nearest points they are get no data.
            var points = new Dictionary<PointShape, double> { { new PointShape(1, 1), 0 }, { new PointShape(1, 1), 5 }, { new PointShape(9, 9), 3 }, { new PointShape(9, 1), 2 } };
            var grid = GridFeatureSource.GenerateGridMatrix(new GridDefinition(new RectangleShape(0, 10, 10, 0), 2, NoData, points), new GaussianKrigingGridInterpolationModel(points, 2));
            Assert.Equal(NoData, grid[4, 0].Value);
            Assert.Equal(3, grid[0, 4].Value, 6);
        }

        [Fact]
        public void GeneratedGridFileIsReadBackByAGridFeatureSource()
        {
            var points = PlanePoints();
            var definition = new GridDefinition(new RectangleShape(0, 10, 10, 0), 1, NoData, points);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".grd");
            try
            {
                using (var stream = File.Create(path))
                    GridFeatureSource.GenerateGrid(definition, new CircularKrigingGridInterpolationModel(points), stream);
                var expected = GridFeatureSource.GenerateGridMatrix(definition, new CircularKrigingGridInterpolationModel(points));

                var source = new GridFeatureSource(path);
                source.Open();
                var cells = source.GenerateGridMatrix();
                Assert.Equal(expected.Cast<GridCell>(), cells.Cast<GridCell>());
                var features = source.GetAllFeatures(ReturningColumnsType.AllColumns);
                Assert.Equal(100, features.Count);
                Assert.Equal(17.5, double.Parse(features[22].ColumnValues["CellValue"], System.Globalization.CultureInfo.InvariantCulture), 6);
                Assert.Equal(new[] { 2.0, 8.0 }, new[] { features[22].GetBoundingBox().UpperLeftPoint.X, features[22].GetBoundingBox().UpperLeftPoint.Y });
                var isoLine = Assert.Single(IsoLineLayer.GetIsoFeatures(source, new[] { 15.0 }, "V", IsoLineType.LinesOnly));
                Assert.Equal(15.0.ToString(), isoLine.ColumnValues["V"]);

                // Center coordinates and a no-data value of the file's own; its no-data cells are no features.
                File.WriteAllText(path, "ncols 3\nnrows 2\nxllcenter 10\nyllcenter 20\ncellsize 5\nNODATA_value -1\n1 2 -1\n4 5 6\n");
                source.Close();
                source.Open();
                Assert.Equal(-1, source.NoDataValue);
                cells = source.GenerateGridMatrix();
                Assert.Equal(new GridCell(20, 25, -1), cells[0, 2]);
                Assert.Equal(new GridCell(10, 20, 4), cells[1, 0]);
                Assert.Equal(5, source.GetAllFeatures(ReturningColumnsType.AllColumns).Count);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void IsoLinesAndIsoAreasCarryTheirValues()
        {
            // A break outside the data (20) gives no line; one that some cells hold exactly (7) is
            // lowered by 1E-07.
            var lines = IsoLineLayer.GetIsoFeatures(Cone(), new[] { 8.3, 7, 20 }, "ContourValue", IsoLineType.LinesOnly);
            Assert.Equal(new[] { 6.9999999.ToString(), 8.3.ToString() }, lines.Select(f => f.ColumnValues["ContourValue"]).OrderBy(v => v));
            // The 8.3 line is a closed ring about 1.7 from the top of the cone.
            var ring = ((LineShape)lines.Single(f => f.ColumnValues["ContourValue"] == 8.3.ToString()).GetShape()).Vertices;
            Assert.Equal(ring.First(), ring.Last());
            Assert.All(ring, v => Assert.InRange(Math.Sqrt((v.X - 4) * (v.X - 4) + (v.Y - 4) * (v.Y - 4)), 1.6, 1.75));

            // Areas between the rings hold the mean of the cell values inside them: the top above
            // 8.3, the band between the breaks, the rest of the grid below 6.5.
            var areas = IsoLineLayer.GetIsoFeatures(Cone(), new[] { 6.5, 8.3 }, "V", IsoLineType.ClosedLinesAsPolygons);
            var means = areas.Select(f => double.Parse(f.ColumnValues["V"])).OrderBy(v => v).ToArray();
            Assert.Equal(3, means.Length);
            Assert.True(means[0] < 6.5 && means[1] > 6.5 && means[1] < 8.3 && means[2] > 8.3);
            Assert.Equal(64, areas.Sum(f => ((AreaBaseShape)f.GetShape()).GetArea(GeographyUnit.Meter, AreaUnit.SquareMeters)), 6);
        }

        [Fact]
        public void InMemoryGridIsoLineLayerDrawsItsLines()
        {
            var layer = new InMemoryGridIsoLineLayer(Cone(), new[] { 8.3 });
            layer.CustomStyles.Add(new LineStyle(new GeoPen(GeoColor.StandardColors.Red, 2)));
            using (var bitmap = LayerDrawing.Draw(80, 80, new RectangleShape(0, 8, 8, 0), GeographyUnit.Meter, layer))
            {
                // The ring of radius 1.7 about (4, 4), at 10 pixels a unit.
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(40, 23).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(57, 40).ToArgb());
                Assert.Equal(0, bitmap.GetPixel(40, 40).A);
            }
        }

        [Fact]
        public void IsoLinesStopAtNoDataCells()
        {
            var grid = Grid(7, 7, (x, y) => x + y);
            grid[3, 3].Value = NoData;

            var lines = IsoLineLayer.GetIsoFeatures(grid, new[] { 6.5 }, "V", IsoLineType.LinesOnly, NoData);
            Assert.Equal(2, lines.Count);
            Assert.All(lines.SelectMany(f => ((LineShape)f.GetShape()).Vertices), v => Assert.True(Math.Max(Math.Abs(v.X - 3), Math.Abs(v.Y - 3)) >= 1));

            // A no-data cell on the grid's edge, at (3, 6).
            grid = Grid(7, 7, (x, y) => x + y);
            grid[0, 3].Value = NoData;
            lines = IsoLineLayer.GetIsoFeatures(grid, new[] { 8.5 }, "V", IsoLineType.LinesOnly, NoData);
            Assert.Single(lines);
            Assert.All(lines.SelectMany(f => ((LineShape)f.GetShape()).Vertices), v => Assert.True(Math.Max(Math.Abs(v.X - 3), Math.Abs(v.Y - 6)) >= 1));
        }
    }
}
