using System;
using System.Collections.Generic;
using System.Linq;
using DalreNia.CalteTo.Core;
using Xunit;
using Xunit.Abstractions;

namespace DalreNia.Tests
{
    public class GridTests
    {
        private readonly ITestOutputHelper output;
        public GridTests(ITestOutputHelper output) { this.output = output; }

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

        [Fact]
        public void Explore()
        {
            var cone = Grid(9, 9, (x, y) => 10 - Math.Sqrt((x - 4) * (x - 4) + (y - 4) * (y - 4)));
            foreach (var level in new[] { 7.0, 8.3, 20 })
                foreach (var ll in Scan(cone, level, double.NaN))
                    foreach (var line in ll.Lines)
                        output.WriteLine(level + " " + ll.LevelValue + ": " + string.Join(" ", line.Select(p => $"({p.CenterX:F2},{p.CenterY:F2})")));
            var plane = Grid(5, 5, (x, y) => x + y);
            foreach (var ll in Scan(plane, 4.5, double.NaN))
                foreach (var line in ll.Lines)
                    output.WriteLine("plane: " + string.Join(" ", line.Select(p => $"({p.CenterX:F2},{p.CenterY:F2})")));
            var holed = Grid(7, 7, (x, y) => x + y);
            holed[3, 3].Value = -9999;
            foreach (var level in new[] { 4.5, 6.5 })
            foreach (var ll in Scan(holed, level, -9999))
                foreach (var line in ll.Lines)
                    output.WriteLine("holed " + level + ": " + string.Join(" ", line.Select(p => $"({p.CenterX:F2},{p.CenterY:F2})")));
        }
    }
}
