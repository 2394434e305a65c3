using System;
using System.Collections.Generic;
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

        private static List<LevelLines> Scan(GridCell[,] grid, double level, double noData)
        {
            var result = new List<LevelLines>();
            new GridScanner().ScanGrid(new object[] { grid, level, result, noData });
            return result;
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
            foreach (GridCell cell in grid)
                Assert.InRange(cell.Value - (cell.CenterX + 2 * cell.CenterY), -0.1, 0.1);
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
        public void IsoLinesFollowTheirLevelAndRingsClose()
        {
            var plane = Scan(Grid(5, 5, (x, y) => x + y), 4.5, double.NaN);
            var line = Assert.Single(Assert.Single(plane).Lines);
            Assert.All(line, p => Assert.Equal(4.5, p.CenterX + p.CenterY, 9));
            Assert.Equal(new[] { 0.5, 4.0, 4.0, 0.5 }, new[] { line.First().CenterX, line.First().CenterY, line.Last().CenterX, line.Last().CenterY });

            var cone = Grid(9, 9, (x, y) => 10 - Math.Sqrt((x - 4) * (x - 4) + (y - 4) * (y - 4)));
            var ring = Assert.Single(Assert.Single(Scan(cone, 8.3, double.NaN)).Lines);
            Assert.Equal(new[] { ring.First().CenterX, ring.First().CenterY }, new[] { ring.Last().CenterX, ring.Last().CenterY });

            // A level outside the data crosses nothing; one that some cells hold exactly is lowered by 1E-07.
            Assert.Empty(Scan(cone, 20, double.NaN));
            Assert.Equal(6.9999999, Assert.Single(Scan(cone, 7, double.NaN)).LevelValue, 12);
        }

        [Fact]
        public void IsoLinesStopAtNoDataCells()
        {
            var grid = Grid(7, 7, (x, y) => x + y);
            grid[3, 3].Value = NoData;

            var lines = Assert.Single(Scan(grid, 6.5, NoData)).Lines;
            Assert.Equal(2, lines.Count);
            Assert.All(lines.SelectMany(l => l), p => Assert.True(Math.Max(Math.Abs(p.CenterX - 3), Math.Abs(p.CenterY - 3)) >= 1));
        }
    }
}
