namespace DalreNia.CalteTo.Core
{
    using NetTopologySuite.Geometries;
    using GisSharpBlog.NetTopologySuite.Index.Strtree;
    using Microsoft.SqlServer.Types;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data.SqlTypes;
    using System.Drawing;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Represents an IsoLine layer.
    /// </summary>
    [Serializable]
    public abstract class IsoLineLayer : Layer
    {
        
        [Obfuscation(Exclude = true)]
        private Collection<double> isoLineLevels;
        [Obfuscation(Exclude = true)]
        private string dataValueColumnName;
        [Obfuscation(Exclude = true)]
        private double lowerScale;
        [Obfuscation(Exclude = true)]
        private double upperScale;
        [Obfuscation(Exclude = true)]
        private Collection<Style> customStyles;
        [Obfuscation(Exclude = true)]
        private IsoLineType isoLineType;
        [Obfuscation(Exclude = true)]
        private double noDataValue;

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="IsoLineLayer"/> class.
        /// </summary>
        protected IsoLineLayer()
            : this(new double[0], 0, double.MaxValue, IsoLineType.LinesOnly)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IsoLineLayer"/> class.
        /// </summary>
        /// <param name="isoLineLevels">A collection of double-precision floating point numbers that is to be used to generate the contour lines.</param>
        protected IsoLineLayer(IEnumerable<double> isoLineLevels)
            : this(isoLineLevels, 0, double.MaxValue, IsoLineType.LinesOnly)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IsoLineLayer"/> class.
        /// </summary>
        /// <param name="isoLineLevels">A collection of double-precision floating point numbers that is to be used to generate the contour lines.</param>
        /// <param name="lowerScale">The minimum scale value at which the layer will be drawn.</param>
        /// <param name="upperScale">The maximum scale value at which the layer will be drawn.</param>
        protected IsoLineLayer(IEnumerable<double> isoLineLevels, double lowerScale, double upperScale)
            : this(isoLineLevels, lowerScale, upperScale, IsoLineType.LinesOnly)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IsoLineLayer"/> class.
        /// </summary>
        /// <param name="isoLineLevels">A collection of double-precision floating point numbers that is to be used to generate the contour lines.</param>
        /// <param name="lowerScale">The minimum scale value at which the layer will be drawn.</param>
        /// <param name="upperScale">The maximum scale value at which the layer will be drawn.</param>
        /// <param name="isoLineType">One of the Isoline types.</param>
        protected IsoLineLayer(IEnumerable<double> isoLineLevels, double lowerScale, double upperScale, IsoLineType isoLineType)
        {
            // Levels are copied, so later changes to the passed sequence do not reach the layer.
            this.isoLineLevels = new Collection<double>();
            this.isoLineType = isoLineType;
            foreach (double level in isoLineLevels)
            {
                this.isoLineLevels.Add(level);
            }

            // This default column receives each feature's level or band average.
            this.dataValueColumnName = "ContourValue";
            this.lowerScale = lowerScale;
            this.upperScale = upperScale;
            this.customStyles = new Collection<Style>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the noData value.
        /// </summary>
        /// <value>The noData value.</value>
        public double NoDataValue
        {
            get { return noDataValue; }
            set { noDataValue = value; }
        }

        /// <summary>
        /// Gets or sets the upper scale. The IsoLine layer will only be rendered when the current scale is less than or equal to the upper scale value.
        /// </summary>
        public double UpperScale
        {
            get { return upperScale; }
            set { upperScale = value; }
        }

        /// <summary>
        /// Gets or sets the lower scale. The IsoLine layer will only be rendered when the current scale is greater than or equal to the lower scale value.
        /// </summary>
        public double LowerScale
        {
            get { return lowerScale; }
            set { lowerScale = value; }
        }

        /// <summary>
        /// Gets a list of <see cref="Style"/>'s that represent the custom styles for isoline features.
        /// </summary>
        public Collection<Style> CustomStyles { get { return customStyles; } }

        /// <summary>
        /// Gets or sets the data value column name. The default value is 'ContourValue'.
        /// </summary>
        public string DataValueColumnName
        {
            get { return dataValueColumnName; }
            set { dataValueColumnName = value; }
        }

        /// <summary>
        /// Gets or sets a collection of double-precision floating point numbers that is to be used to generate the contour lines.
        /// </summary>
        public Collection<double> IsoLineLevels
        {
            get { return isoLineLevels; }
            set { isoLineLevels = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating the IsoLine type.
        /// </summary>
        public IsoLineType IsoLineType
        {
            get { return isoLineType; }
            set { isoLineType = value; }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// When overridden, opens this instance.
        /// </summary>
        protected override void OpenCore()
        {
            base.OpenCore();
        }

        #endregion

        protected abstract System.Collections.ObjectModel.Collection<Feature> GetFeaturesForDrawingCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers);

        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            double currentDpiScale = ExtentHelper.GetStandardDPIScale(canvas.CurrentWorldExtent, canvas.Width, canvas.MapUnit, canvas.Dpi);
            // Both scale bounds are inclusive. The constructor defaults of 0 and double.MaxValue
            // allow drawing at any non-negative scale.
            if (currentDpiScale <= UpperScale && currentDpiScale >= LowerScale)
            {
                Collection<Feature> features = GetFeaturesForDrawingCore(canvas, labelsInAllLayers);
                Collection<SimpleCandidate> simpleCandidateCollection = new Collection<SimpleCandidate>();
                // Every custom style draws the same features into one shared label list. With no
                // custom styles nothing is drawn, though features are still fetched.
                foreach (Style style in CustomStyles)
                {
                    style.Draw(features, canvas, simpleCandidateCollection, labelsInAllLayers);
                }
            }
        }

        /// <summary>
        /// Gets a collection of isoline features using a two-dimensional array of <see cref="GridCell" />, the iso levels, the data value column name and the isoline type.
        /// </summary>
        /// <param name="gridMatrix">A two-dimensional array of <see cref="GridCell" />.</param>
        /// <param name="isoLineLevels">The iso levels.</param>
        /// <param name="dataValueColumnName">The data value column name.</param>
        /// <param name="isoLineType">The isoline type.</param>
        /// <returns>A collection of the generated isoline features.</returns>
        public static Collection<Feature> GetIsoFeatures(GridCell[,] gridMatrix, IEnumerable<double> isoLineLevels, string dataValueColumnName, IsoLineType isoLineType)
        {
            // A NaN no-data value never equals any cell value, so no cell is treated as missing.
            return GetIsoFeatures(gridMatrix, isoLineLevels, dataValueColumnName, isoLineType, Double.NaN);
        }

        /// <summary>
        /// Gets a collection of isoline features using a two-dimensional array of <see cref="GridCell" />, the iso levels, the data value column name, the isoline type and the no data value.
        /// </summary>
        /// <param name="gridMatrix">A two-dimensional array of <see cref="GridCell" />.</param>
        /// <param name="isoLineLevels">The iso levels.</param>
        /// <param name="dataValueColumnName">The data value column name.</param>
        /// <param name="isoLineType">The isoline type.</param>
        /// <param name="noDataValue">The noData value.</param>
        /// <returns>A collection of the generated isoline features.</returns>
        public static Collection<Feature> GetIsoFeatures(GridCell[,] gridMatrix, IEnumerable<double> isoLineLevels, string dataValueColumnName, IsoLineType isoLineType, double noDataValue)
        {
            Collection<Feature> isoLineFeatures = new Collection<Feature>();
            if (isoLineType == IsoLineType.ClosedLinesAsPolygons)
            {
                double minValue = 0;
                GridCell[,] extensionGrid = GetExtensionGrid(gridMatrix, noDataValue, ref minValue);
                // This must run before GetIsoLine. Besides building the outline, it rewrites the
                // extension grid's no-data cells to the padding value, so those cells are
                // contoured like the border.
                SqlGeometry gridGeometry = GetOriginalGridGeometry(gridMatrix, extensionGrid, noDataValue, minValue);

                List<LevelLines> levelLines = GetIsoLine(extensionGrid, isoLineLevels, noDataValue);
                isoLineFeatures = GetFeaturesWithPolygon(levelLines, gridMatrix, gridGeometry, dataValueColumnName);
                // Bands that contain the rectangle spanning the first and last cell centres cover
                // the whole grid, and they are dropped from the result.
                var queryFeature = new Feature(new RectangleShape(new PointShape(gridMatrix[0, 0].CenterX, gridMatrix[0, 0].CenterY), new PointShape(gridMatrix[gridMatrix.GetLength(0) - 1, gridMatrix.GetLength(1) - 1].CenterX, gridMatrix[gridMatrix.GetLength(0) - 1, gridMatrix.GetLength(1) - 1].CenterY)));
                Collection<Feature> ret = new Collection<Feature>();
                foreach (Feature feature in isoLineFeatures)
                {
                    if (!feature.Contains(queryFeature))
                    {
                        ret.Add(feature);
                    }
                }
                isoLineFeatures = ret;
            }
            else if (isoLineType == IsoLineType.LinesOnly)
            {
                // Lines are traced on the grid as given, without the padding frame, so they are
                // not forced to close.
                List<LevelLines> levelLines = GetIsoLine(gridMatrix, isoLineLevels, noDataValue);
                for (int i = 0; i < levelLines.Count; i++)
                {
                    for (int j = 0; j < levelLines[i].Lines.Count; j++)
                    {
                        Collection<Vertex> vertexes = new Collection<Vertex>();
                        for (int k = 0; k < levelLines[i].Lines[j].Count; k++)
                        {
                            // Line vertices are rounded to six decimal places; polygon vertices
                            // are not.
                            vertexes.Add(new Vertex(System.Math.Round(levelLines[i].Lines[j][k].CenterX, 6), System.Math.Round(levelLines[i].Lines[j][k].CenterY, 6)));
                        }
                        LineShape line = new LineShape(vertexes);
                        Feature isoLineFeature = new Feature(line);
                        double levelValue = levelLines[i].LevelValue;
                        // The level is stored as text formatted in the current culture.
                        isoLineFeature.ColumnValues.Add(dataValueColumnName, levelValue.ToString());
                        isoLineFeatures.Add(isoLineFeature);
                    }
                }
            }

            // Any IsoLineType other than the two handled yields an empty collection.
            return isoLineFeatures;
        }

        /// <summary>
        /// Gets a collection of isoline features using the <see cref="GridFeatureSource" />, the iso levels, the data value column name and the isoline type.
        /// </summary>
        /// <param name="gridFeatureSource">The grid feature source.</param>
        /// <param name="isoLineLevels">The iso levels.</param>
        /// <param name="dataValueColumnName">The data value column name.</param>
        /// <param name="isoLineType">The isoline type.</param>
        /// <returns>A collection of the generated isoline features.</returns>
        public static Collection<Feature> GetIsoFeatures(GridFeatureSource gridFeatureSource, IEnumerable<double> isoLineLevels, string dataValueColumnName, IsoLineType isoLineType)
        {
            // The source must already be open.
            Validator.CheckFeatureSourceIsOpen(gridFeatureSource.IsOpen);

            GridCell[,] gridMatrix;
            gridMatrix = gridFeatureSource.GenerateGridMatrix();

            // The no-data value comes from the source, not from any layer.
            return GetIsoFeatures(gridMatrix, isoLineLevels, dataValueColumnName, isoLineType, gridFeatureSource.NoDataValue);
        }

        #region Helper Methods
        /// <summary>
        /// Gets the isoline levels, given a two-dimensional array of <see cref="GridCell" />, and the IsoLineLevelCount.
        /// </summary>
        /// <param name="gridMatrix">The grid matrix.</param>
        /// <param name="isoLineLevelCount">The isoline level count.</param>
        public static Collection<double> GetIsoLineLevels(GridCell[,] gridMatrix, int isoLineLevelCount)
        {
            double minValue = double.MaxValue;
            double maxValue = double.MinValue;

            // Every cell takes part, including any that holds the no-data value. An empty grid
            // leaves double.MaxValue and double.MinValue as min and max.
            foreach (GridCell cell in gridMatrix)
            {
                if (minValue > cell.Value)
                {
                    minValue = cell.Value;
                }
                if (maxValue < cell.Value)
                {
                    maxValue = cell.Value;
                }
            }

            Collection<double> isoLineLevels = GetIsoLevelBreaks(isoLineLevelCount, minValue, maxValue);
            return isoLineLevels;
        }

        /// <summary>
        /// Gets the isoline level.s given the IsoLineLevelCount and the collection of double precision floating point values representing the data values.
        /// </summary>
        /// <param name="dataValues">The data values.</param>
        /// <param name="isoLineLevelCount">The isoline level count.</param>
        public static Collection<double> GetIsoLineLevels(IEnumerable<double> dataValues, int isoLineLevelCount)
        {
            double minValue = double.MaxValue;
            double maxValue = double.MinValue;
            // An empty sequence leaves double.MaxValue and double.MinValue as min and max, and
            // both go straight into the break computation.
            foreach (double value in dataValues)
            {
                if (minValue > value)
                {
                    minValue = value;
                }
                if (maxValue < value)
                {
                    maxValue = value;
                }
            }

            Collection<double> isoLineLevels = GetIsoLevelBreaks(isoLineLevelCount, minValue, maxValue);
            return isoLineLevels;
        }

        /// <summary>
        /// Determins the isoline levels, given the IsoLineLevelCount and a collection of <see cref="Dictionary"/> with <see cref="PointShape"/>'s as keys and the data values as the values.
        /// </summary>
        /// <param name="dataPoints">The data points.</param>
        /// <param name="isoLineLevelCount">The isoline level count.</param>
        public static Collection<double> GetIsoLineLevels(Dictionary<PointShape, double> dataPoints, int isoLineLevelCount)
        {
            return GetIsoLineLevels(dataPoints.Values, isoLineLevelCount);
        }

        /// <summary>
        /// Returns evenly spaced levels from min to max inclusive. A count of 5 between 0 and 100
        /// gives a step of 25: 0, 25, 50, 75, 100. The first and last levels are always added, and
        /// leftCoefficient is 0, so they are exactly min and max. Any count below 3 still yields
        /// exactly those two levels.
        /// </summary>
        private static Collection<double> GetIsoLevelBreaks(int isoLevelCount, double minValue, double maxValue)
        {
            double leftCoefficient = 0;
            double valueRange = maxValue - minValue;
            double deltaValue = (maxValue - minValue) / (isoLevelCount - 1);

            Collection<double> isoLevelBreaks = new Collection<double>();
            isoLevelBreaks.Add(minValue + valueRange * leftCoefficient);
            for (int i = 1; i < isoLevelCount - 1; i++)
            {
                isoLevelBreaks.Add(minValue + i * deltaValue);
            }
            isoLevelBreaks.Add(maxValue - valueRange * leftCoefficient);

            return isoLevelBreaks;
        }

        /// <summary>
        /// Scans each level as its own task. All tasks share the grid, one scanner and one result
        /// list. With no levels the task array is empty and an empty list comes back.
        /// </summary>
        private static List<LevelLines> GetIsoLine(GridCell[,] gridPoints, IEnumerable<double> levels, double noDataValue)
        {
            List<LevelLines> levelLines = new List<LevelLines>();

            try
            {
                GridScanner scanner = new GridScanner();
               
                List<double> levelList = new List<double>(levels);
                Task[] tasks = new Task[levelList.Count];
                for (int i = 0; i < tasks.Length; i++)
                {
                    object[] objs = new object[] { gridPoints, levelList[i], levelLines, noDataValue };
                    tasks[i] = new Task(scanner.ScanGrid,objs);
                    tasks[i].Start();
                }
                // Returns only after every level's task has finished. A task that throws surfaces
                // here as an AggregateException.
                Task.WaitAll(tasks);
            }
            finally
            {

            }

            return levelLines;
        }

        /// <summary>
        /// Builds the outline ring through the centres of the four corner cells with SRID 0, closed
        /// by repeating the first vertex. Half a cell along each edge lies outside it.
        /// </summary>
        private static SqlGeometry GetOriginalGridGeometry(GridCell[,] originalGrid, GridCell[,] extensionGrid, double noDataValue, double minValue)
        {
            SqlGeometry gridGeometry = SqlGeometry.STGeomFromWKB(new SqlBytes(new RingShape(new Collection<Vertex>()
            {
                new Vertex(originalGrid[0, 0].CenterX, originalGrid[0, 0].CenterY),
                new Vertex(originalGrid[0, originalGrid.GetLength(1) - 1].CenterX, originalGrid[0, originalGrid.GetLength(1) - 1].CenterY),
                new Vertex(originalGrid[originalGrid.GetLength(0) - 1, originalGrid.GetLength(1) - 1].CenterX, originalGrid[originalGrid.GetLength(0) - 1, originalGrid.GetLength(1) - 1].CenterY),
                new Vertex(originalGrid[originalGrid.GetLength(0) - 1, 0].CenterX, originalGrid[originalGrid.GetLength(0) - 1, 0].CenterY),
                new Vertex(originalGrid[0, 0].CenterX, originalGrid[0, 0].CenterY),
            }).GetWellKnownBinary()), 
                0);

            // A NaN no-data value never compares equal to a cell value, so the rewrite is skipped
            // for it.
            if (!Double.IsNaN(noDataValue))
            {
                for (int i = 0; i < extensionGrid.GetLength(0); i++)
                {
                    for (int j = 0; j < extensionGrid.GetLength(1); j++)
                    {
                        if (extensionGrid[i, j].Value == noDataValue)
                        {
                            extensionGrid[i, j].Value = minValue;
                        }
                    }
                }
            }

            return gridGeometry;
        }

        /// <summary>
        /// Returns the grid framed by one extra row and one extra column on every side, making it
        /// two larger in each dimension. The grid needs at least two rows and two columns, because
        /// cell spacing is read only from [0,1] and [1,0] and is taken as uniform.
        /// </summary>
        private static GridCell[,] GetExtensionGrid(GridCell[,] grid, double noDataValue, ref double minValue)
        {
            double pointMaxValue = double.MinValue;
            double pointMinValue = double.MaxValue;
            GridCell[,] extensionGrid = new GridCell[grid.GetLength(0) + 2, grid.GetLength(1) + 2];
            double gridXSpace = Math.Abs(grid[0, 1].CenterX - grid[0, 0].CenterX);
            double gridYSpace = Math.Abs(grid[1, 0].CenterY - grid[0, 0].CenterY);

            for (int i = 0; i < grid.GetLength(0); i++)
            {
                for (int j = 0; j < grid.GetLength(1); j++)
                {
                    extensionGrid[i + 1, j + 1] = grid[i, j];
                    if (grid[i, j].Value > pointMaxValue)
                    {
                        pointMaxValue = grid[i, j].Value;
                    }
                    if (grid[i, j].Value < pointMinValue)
                    {
                        pointMinValue = grid[i, j].Value;
                    }
                }
            }

            // Despite its name, this padding value sits above the data. It is the grid minimum
            // plus twice the range, so values from 10 to 50 give 10 + 2 × 40 = 90. Every border
            // cell gets this value, so each level inside the data range closes into a ring along
            // the padding.
            minValue = pointMinValue - ((pointMinValue - pointMaxValue) * 2);

            // If the padding would equal the no-data value, it is moved down by one, so padding
            // cells never carry the no-data value.
            if (minValue == noDataValue)
            {
                minValue = minValue - 1;
            }

            int extensionColumns = extensionGrid.GetLength(1);
            int extensionRows = extensionGrid.GetLength(0);

            for (int i = 1; i < extensionRows - 1; i++)
            {
                // Column 0 lies one spacing left of column 1, and the last column lies one spacing
                // right of its neighbour.
                extensionGrid[i, 0] = new GridCell(extensionGrid[i, 1].CenterX - gridXSpace, extensionGrid[i, 1].CenterY, minValue);
                extensionGrid[i, extensionColumns - 1] = new GridCell(extensionGrid[i, extensionColumns - 2].CenterX + gridXSpace, extensionGrid[i, extensionColumns - 2].CenterY, minValue);
            }

            for (int i = 1; i < extensionColumns - 1; i++)
            {
                // Row 0 lies one spacing above row 1 (larger Y) and the last row lies one spacing
                // below, so Y falls as the row index grows.
                extensionGrid[0, i] = new GridCell(extensionGrid[1, i].CenterX, extensionGrid[1, i].CenterY + gridYSpace, minValue);
                extensionGrid[extensionRows - 1, i] = new GridCell(extensionGrid[extensionRows - 2, i].CenterX, extensionGrid[extensionRows - 2, i].CenterY - gridYSpace, minValue);
            }

            extensionGrid[0, 0] = new GridCell(extensionGrid[1, 1].CenterX - gridXSpace, extensionGrid[1, 1].CenterY + gridYSpace, minValue);
            extensionGrid[extensionRows - 1, 0] = new GridCell(extensionGrid[extensionRows - 2, 1].CenterX - gridXSpace, extensionGrid[extensionRows - 2, 1].CenterY - gridYSpace, minValue);
            extensionGrid[0, extensionColumns - 1] = new GridCell(extensionGrid[1, extensionColumns - 2].CenterX + gridXSpace, extensionGrid[1, extensionColumns - 2].CenterY + gridYSpace, minValue);
            extensionGrid[extensionRows - 1, extensionColumns - 1] = new GridCell(extensionGrid[extensionRows - 2, extensionColumns - 2].CenterX + gridXSpace, extensionGrid[extensionRows - 2, extensionColumns - 2].CenterY - gridYSpace, minValue);

            return extensionGrid;
        }

        /// <summary>
        /// Turns contour rings into bands. Rings are kept sorted by area, largest first.
        /// ringGeometries, polygonAreas and dataValues stay aligned index for index. geometriesDict
        /// maps each ring to its shape after the holes cut so far.
        /// </summary>
        private static Collection<Feature> GetFeaturesWithPolygon(List<LevelLines> levelLineList, GridCell[,] grid, SqlGeometry gridGeometry, string dataValueColumnName)
        {
            Collection<SqlGeometry> ringGeometries = new Collection<SqlGeometry>();
            Dictionary<SqlGeometry, SqlGeometry> geometriesDict = new Dictionary<SqlGeometry, SqlGeometry>();
            Collection<SqlDouble> polygonAreas = new Collection<SqlDouble>();
            Collection<double> dataValues = new Collection<double>();

            bool isFind = false;
            for (int i = 0; i < levelLineList.Count; i++)
            {
                for (int j = 0; j < levelLineList[i].Lines.Count; j++)
                {
                    Collection<Vertex> vertexes = new Collection<Vertex>();
                    for (int k = 0; k < levelLineList[i].Lines[j].Count; k++)
                    {
                        vertexes.Add(new Vertex(levelLineList[i].Lines[j][k].CenterX, levelLineList[i].Lines[j][k].CenterY));
                    }

                    RingShape ringShape = new RingShape(vertexes);
                    SqlGeometry ringGeometry = SqlGeometry.STGeomFromWKB(new SqlBytes(ringShape.GetWellKnownBinary()), 0);
                    // Of the rings that contain the whole grid outline, only the first one met is
                    // kept; the rest are skipped.
                    if (ringGeometry.STContains(gridGeometry).IsTrue)
                    {
                        if (isFind)
                        {
                            continue;
                        }
                        else
                        {
                            isFind = true;
                        }
                    }

                    SqlDouble area = ringGeometry.STArea();
                    int index = 0;
                    // A ring goes in front of the first smaller one, so equal areas keep their
                    // arrival order. For example, areas [9, 4] plus a new 4 give [9, 4, 4].
                    foreach (SqlDouble polygonArea in polygonAreas)
                    {
                        if (area.Value > polygonArea.Value)
                        {
                            break;
                        }
                        index++;
                    }

                    ringGeometries.Insert(index, ringGeometry);
                    geometriesDict.Add(ringGeometry, ringGeometry);

                    polygonAreas.Insert(index, area);
                    dataValues.Insert(index, levelLineList[i].LevelValue);
                }
            }

            Collection<Feature> features = new Collection<Feature>();
            Collection<SqlGeometry> sqlGeometries = new Collection<SqlGeometry>();
            // Each pass takes the smallest remaining ring. dataValues shrinks from the end in step
            // with ringGeometries, so each band gets its own ring's level. features and
            // sqlGeometries fill in the same order, and GeneratePolygonAverageValue pairs them by
            // index.
            while (ringGeometries.Count > 0)
            {
                SqlGeometry resultGeometry = ClipSqlGeometries(ringGeometries, geometriesDict);
                resultGeometry = resultGeometry.STIntersection(gridGeometry);
                Feature feature = new Feature(resultGeometry.STAsBinary().Value);
                feature.ColumnValues.Add(dataValueColumnName, dataValues[dataValues.Count - 1].ToString());
                dataValues.RemoveAt(dataValues.Count - 1);
                features.Add(feature);
                sqlGeometries.Add(resultGeometry);
            }

            GeneratePolygonAverageValue(features, sqlGeometries, grid, dataValueColumnName);
            return features;
        }

        /// <summary>
        /// Removes the smallest remaining ring and returns its current shape. First it cuts that
        /// ring out of the smallest larger ring that contains it. As a result, each band ends up as
        /// its ring minus the rings directly nested inside it.
        /// </summary>
        private static SqlGeometry ClipSqlGeometries(Collection<SqlGeometry> ringGeometries, Dictionary<SqlGeometry, SqlGeometry> geometriesDict)
        {
            SqlGeometry ringGeometry = ringGeometries[ringGeometries.Count - 1];

            for (int i = ringGeometries.Count - 2; i >= 0; i--)
            {
                SqlBoolean isContain = ringGeometries[i].STContains(ringGeometry);
                if (isContain.IsTrue)
                {
                    geometriesDict[ringGeometries[i]] = geometriesDict[ringGeometries[i]].STDifference(ringGeometry);
                    break;
                }
            }

            SqlGeometry resultGeometry = geometriesDict[ringGeometry];
            ringGeometries.Remove(ringGeometry);
            geometriesDict.Remove(ringGeometry);
            return resultGeometry;
        }

        /// <summary>
        /// Replaces each band's stored level with the mean of the cell values whose centres lie
        /// inside the band. Cells are indexed in an STR tree, so each band tests only the cells
        /// within its bounding box.
        /// </summary>
        private static void GeneratePolygonAverageValue(Collection<Feature> features, Collection<SqlGeometry> geometries, GridCell[,] grid, string dataValueColumnName)
        {
            STRtree strtree = new STRtree();
            for (int i = 0; i < grid.GetLength(0); i++)
            {
                for (int j = 0; j < grid.GetLength(1); j++)
                {
                    SqlGeometry gridGeometry = SqlGeometry.Point(grid[i, j].CenterX, grid[i, j].CenterY, 0);
                    // Each cell centre goes into the tree as a tiny box extending 0.000005 on
                    // either side, because the tree indexes envelopes, not points.
                    Envelope envelope = new Envelope(gridGeometry.STX.Value - 0.000005, gridGeometry.STX.Value + 0.000005, gridGeometry.STY.Value - 0.000005, gridGeometry.STY.Value + 0.000005);
                    strtree.Insert(envelope, new object[] { gridGeometry, grid[i, j].Value });
                }
            }
            strtree.Build();

            if (features.Count > 0)
            {
                ManualResetEvent mre = new ManualResetEvent(false);
                // A per-call counter is set to the band count before any work item is queued. Each
                // item decrements it, and the last one to finish releases the wait below.
                int[] remainingCount = new int[] { features.Count };
                for (int i = 0; i < features.Count; i++)
                {
                    object[] args = new object[] { strtree, features[i], geometries[i], dataValueColumnName, mre, remainingCount };
                    System.Threading.ThreadPool.QueueUserWorkItem(GenerateEachPolygonAverageValue, args);
                }
                mre.WaitOne();
            }
        }

        private static void GenerateEachPolygonAverageValue(object obj)
        {
            object[] args = (object[])obj;
            STRtree strtree = (STRtree)args[0];
            ManualResetEvent mre = (ManualResetEvent)args[4];
            Feature feature = args[1] as Feature;
            RectangleShape boundingBox = feature.GetBoundingBox();
            Envelope envelope = new Envelope(boundingBox.UpperLeftPoint.X, boundingBox.LowerRightPoint.X, boundingBox.LowerRightPoint.Y, boundingBox.UpperLeftPoint.Y);
            // The tree returns candidates by envelope only; the exact containment test follows.
            System.Collections.IList instersectItems = strtree.Query(envelope);
            double totalValue = 0;
            int gridCount = 0;
            SqlGeometry polygonGeometry = args[2] as SqlGeometry;
            foreach (object[] obs in instersectItems)
            {
                // STContains excludes points on the band's boundary, so cell centres lying exactly
                // on a contour are not counted.
                if (polygonGeometry.STContains((SqlGeometry)obs[0]))
                {
                    gridCount++;
                    totalValue += (double)obs[1];
                }
            }
            string featureDataValueColumnName = args[3] as string;
            // If no cell centre lies inside the band, this is 0 / 0 and the column holds "NaN".
            // The value is stored as text formatted in the current culture.
            feature.ColumnValues[featureDataValueColumnName] = (totalValue / gridCount).ToString();
            int[] remainingCount = (int[])args[5];
            if (Interlocked.Decrement(ref remainingCount[0]) == 0)
            {
                mre.Set();
            }
        }

        #endregion
    }
}
