using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A feature source over a grid file in the ESRI ASCII grid format: a header of ncols, nrows,
    /// xllcorner (or xllcenter), yllcorner (or yllcenter), cellsize and NODATA_value (-9999 when
    /// left out), then the values row by row from the top. Each cell with data is a rectangle
    /// feature whose CellValue column holds its value. GenerateGrid writes such a file from
    /// points and an interpolation model.
    /// </summary>
    [Serializable]
    public class GridFeatureSource : FeatureSource
    {
        private const string cellValueColumnName = "CellValue";

        [Obfuscation(Exclude = true)]
        private string pathFilename;
        [Obfuscation(Exclude = true)]
        private double noDataValue;
        [Obfuscation(Exclude = true)]
        private double cellSize;
        [NonSerialized]
        private GridCell[,] cells;

        public GridFeatureSource()
            : this(string.Empty)
        {
        }

        public GridFeatureSource(string pathFilename)
        {
            this.pathFilename = pathFilename;
            noDataValue = -9999;
        }

        public string PathFilename
        {
            get { return pathFilename; }
            set { pathFilename = value; }
        }

        /// <summary>
        /// The file's NODATA_value, read when the source opens.
        /// </summary>
        public double NoDataValue
        {
            get { return noDataValue; }
        }

        /// <summary>
        /// A copy of the grid's cells, row 0 on top, so that changes to it do not reach the
        /// source.
        /// </summary>
        public GridCell[,] GenerateGridMatrix()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            GridCell[,] matrix = new GridCell[cells.GetLength(0), cells.GetLength(1)];
            for (int row = 0; row < cells.GetLength(0); row++)
            {
                for (int column = 0; column < cells.GetLength(1); column++)
                {
                    matrix[row, column] = new GridCell(cells[row, column].CenterX, cells[row, column].CenterY, cells[row, column].Value);
                }
            }
            return matrix;
        }

        protected override void OpenCore()
        {
            Validators.CheckFileIsExist(pathFilename);

            string[] tokens = File.ReadAllText(pathFilename).Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, double> header = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            int index = 0;
            double number;
            while (index + 1 < tokens.Length && !double.TryParse(tokens[index], NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                header[tokens[index]] = ParseNumber(tokens[index + 1]);
                index += 2;
            }

            if (!header.ContainsKey("ncols") || !header.ContainsKey("nrows") || !header.ContainsKey("cellsize") || !(header.ContainsKey("xllcorner") || header.ContainsKey("xllcenter")) || !(header.ContainsKey("yllcorner") || header.ContainsKey("yllcenter")))
            {
                throw new InvalidDataException(ExceptionDescription.FileFormatIsWrong);
            }

            int columnCount = (int)header["ncols"];
            int rowCount = (int)header["nrows"];
            cellSize = header["cellsize"];
            noDataValue = header.ContainsKey("NODATA_value") ? header["NODATA_value"] : -9999;
            // Corner coordinates give the lower left corner of the lower left cell, center
            // coordinates its center.
            double left = header.ContainsKey("xllcorner") ? header["xllcorner"] + cellSize / 2 : header["xllcenter"];
            double bottom = header.ContainsKey("yllcorner") ? header["yllcorner"] + cellSize / 2 : header["yllcenter"];
            if (tokens.Length - index < (long)rowCount * columnCount)
            {
                throw new InvalidDataException(ExceptionDescription.FileFormatIsWrong);
            }

            cells = new GridCell[rowCount, columnCount];
            for (int row = 0; row < rowCount; row++)
            {
                for (int column = 0; column < columnCount; column++)
                {
                    cells[row, column] = new GridCell(left + column * cellSize, bottom + (rowCount - 1 - row) * cellSize, ParseNumber(tokens[index++]));
                }
            }
        }

        protected override void CloseCore()
        {
            cells = null;
        }

        protected override RectangleShape GetBoundingBoxCore()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            double half = cellSize / 2;
            GridCell topLeft = cells[0, 0];
            GridCell bottomRight = cells[cells.GetLength(0) - 1, cells.GetLength(1) - 1];
            return new RectangleShape(topLeft.CenterX - half, topLeft.CenterY + half, bottomRight.CenterX + half, bottomRight.CenterY - half);
        }

        protected override Collection<FeatureSourceColumn> GetColumnsCore()
        {
            return new Collection<FeatureSourceColumn> { new FeatureSourceColumn(cellValueColumnName) };
        }

        /// <summary>
        /// Every cell with data as its rectangle, its id the cell's place counted row by row from
        /// 1.
        /// </summary>
        protected override Collection<Feature> GetAllFeaturesCore(IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            Collection<Feature> features = new Collection<Feature>();
            double half = cellSize / 2;
            for (int row = 0; row < cells.GetLength(0); row++)
            {
                for (int column = 0; column < cells.GetLength(1); column++)
                {
                    GridCell cell = cells[row, column];
                    if (cell.Value == noDataValue)
                    {
                        continue;
                    }
                    RectangleShape rectangle = new RectangleShape(cell.CenterX - half, cell.CenterY + half, cell.CenterX + half, cell.CenterY - half);
                    Dictionary<string, string> columnValues = new Dictionary<string, string>();
                    columnValues.Add(cellValueColumnName, cell.Value.ToString(CultureInfo.InvariantCulture));
                    features.Add(new Feature(rectangle.GetWellKnownBinary(), (row * cells.GetLength(1) + column + 1).ToString(CultureInfo.InvariantCulture), columnValues));
                }
            }
            return features;
        }

        /// <summary>
        /// Interpolates the grid (see GenerateGridMatrix) and writes it to the stream as an ESRI
        /// ASCII grid, which a GridFeatureSource reads. The stream is left open.
        /// </summary>
        public static void GenerateGrid(GridDefinition gridDefinition, KrigingGridInterpolationModel interpolationModel, Stream outputStream)
        {
            Validators.CheckParameterIsNotNull(outputStream, "outputStream");

            GridCell[,] matrix = GenerateGridMatrix(gridDefinition, interpolationModel);
            int rowCount = matrix.GetLength(0);
            int columnCount = matrix.GetLength(1);
            double cellSize = gridDefinition.CellSize;
            RectangleShape extent = gridDefinition.GridExtent;

            StreamWriter writer = new StreamWriter(outputStream, new UTF8Encoding(false), 4096, true);
            writer.NewLine = "\n";
            writer.WriteLine("ncols " + columnCount.ToString(CultureInfo.InvariantCulture));
            writer.WriteLine("nrows " + rowCount.ToString(CultureInfo.InvariantCulture));
            writer.WriteLine("xllcorner " + extent.UpperLeftPoint.X.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteLine("yllcorner " + (extent.UpperLeftPoint.Y - rowCount * cellSize).ToString("R", CultureInfo.InvariantCulture));
            writer.WriteLine("cellsize " + cellSize.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteLine("NODATA_value " + gridDefinition.NoDataValue.ToString("R", CultureInfo.InvariantCulture));
            for (int row = 0; row < rowCount; row++)
            {
                StringBuilder line = new StringBuilder();
                for (int column = 0; column < columnCount; column++)
                {
                    if (column > 0)
                    {
                        line.Append(' ');
                    }
                    line.Append(matrix[row, column].Value.ToString("R", CultureInfo.InvariantCulture));
                }
                writer.WriteLine(line.ToString());
            }
            writer.Flush();
        }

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

        private static double ParseNumber(string text)
        {
            double number;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                throw new InvalidDataException(ExceptionDescription.FileFormatIsWrong);
            }
            return number;
        }
    }
}
