using System;
using System.Threading;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Grids of cells interpolated from scattered points.
    /// </summary>
    public class GridFeatureSource
    {
        /// <summary>
        /// Interpolates every cell of the grid definition with the model, each cell a work item on
        /// the thread pool (CellValueCalculator). Row 0 is the top row, so Y falls as the row
        /// index grows; column 0 is the left column. A partial last row or column still gets a
        /// whole cell. The model's semivariogram is fitted first, on the calling thread, so that
        /// too few points throw here.
        /// </summary>
        public static GridCell[,] GenerateGridMatrix(GridDefinition gridDefinition, KrigingGridInterpolationModel interpolationModel)
        {
            Validators.CheckParameterIsNotNull(gridDefinition, "gridDefinition");
            Validators.CheckParameterIsNotNull(interpolationModel, "interpolationModel");
            Validators.CheckParameterIsNotNull(gridDefinition.GridExtent, "gridDefinition.GridExtent");
            Validators.CheckValueIsBiggerThanZero(gridDefinition.CellSize, "gridDefinition.CellSize");

            interpolationModel.Fit(gridDefinition);

            RectangleShape extent = gridDefinition.GridExtent;
            double cellSize = gridDefinition.CellSize;
            int columnCount = (int)Math.Ceiling(Math.Round(extent.Width / cellSize, 6));
            int rowCount = (int)Math.Ceiling(Math.Round(extent.Height / cellSize, 6));
            GridCell[,] cells = new GridCell[rowCount, columnCount];
            if (rowCount <= 0 || columnCount <= 0)
            {
                return cells;
            }

            double left = extent.UpperLeftPoint.X;
            double top = extent.UpperLeftPoint.Y;
            CellValueCalculator calculator = new CellValueCalculator();
            calculator.cellsToCalculate = (long)rowCount * columnCount;
            using (ManualResetEvent finished = new ManualResetEvent(false))
            {
                for (int row = 0; row < rowCount; row++)
                {
                    for (int column = 0; column < columnCount; column++)
                    {
                        RectangleShape cellExtent = new RectangleShape(left + column * cellSize, top - row * cellSize, left + (column + 1) * cellSize, top - (row + 1) * cellSize);
                        ThreadPool.QueueUserWorkItem(calculator.CalculatGridCell, new CalculateGridCellStateInfo(interpolationModel, cellExtent, gridDefinition, cells, column, row, finished));
                    }
                }
                finished.WaitOne();
            }

            return cells;
        }
    }
}
