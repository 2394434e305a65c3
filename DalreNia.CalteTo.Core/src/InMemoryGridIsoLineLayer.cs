using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// An iso-line layer for 2D grid in-memory data.
    /// </summary>
    [Serializable]
    public class InMemoryGridIsoLineLayer : IsoLineLayer
    {
        /// <summary>
        /// The matrix itself is not serialized; it is written to and rebuilt from gridMatrixString
        /// plus the two dimension lengths.
        /// </summary>
        [NonSerialized]
        private GridCell[,] gridMatrix;

        [Obfuscation(Exclude = true)]
        private string gridMatrixString;
        [Obfuscation(Exclude = true)]
        private int gridMatrixDimension0Length;
        [Obfuscation(Exclude = true)]
        private int gridMatrixDimension1Length;

        [Obfuscation(Exclude = true)]
        private Collection<Feature> cachedIsoLines;
        [Obfuscation(Exclude = true)]
        private int previousGridMatrixCount;
        [Obfuscation(Exclude = true)]
        private int previousGridMatrixHashCode;

        [Obfuscation(Exclude = true)]
        private int previousIsoLineLevelsCount;
        [Obfuscation(Exclude = true)]
        private int previousIsoLineLevelsHashCode;
        [Obfuscation(Exclude = true)]
        private string previousDataValueColumnName;

        /// <summary>
        /// Initializes a new instance of the <see cref="InMemoryGridIsoLineLayer"/> class.
        /// </summary>
        public InMemoryGridIsoLineLayer()
            : this(new GridCell[0, 0], new double[0], 0, double.MaxValue, double.NaN, IsoLineType.LinesOnly)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InMemoryGridIsoLineLayer"/> class.
        /// </summary>
        /// <param name="gridMatrix">The grid matrix.</param>
        public InMemoryGridIsoLineLayer(GridCell[,] gridMatrix)
            : this(gridMatrix, new double[] { }, 0, double.MaxValue, double.NaN, IsoLineType.LinesOnly)
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="InMemoryGridIsoLineLayer"/> class.
        /// </summary>
        /// <param name="gridMatrix">The grid matrix.</param>
        /// <param name="noDataValue">The noData value.</param>
        public InMemoryGridIsoLineLayer(GridCell[,] gridMatrix, double noDataValue)
            : this(gridMatrix, new double[] { }, 0, double.MaxValue, noDataValue, IsoLineType.LinesOnly)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InMemoryGridIsoLineLayer"/> class.
        /// </summary>
        /// <param name="gridMatrix">The grid matrix.</param>
        /// <param name="isoLineLevels">The iso line levels.</param>
        public InMemoryGridIsoLineLayer(GridCell[,] gridMatrix, IEnumerable<double> isoLineLevels)
            : this(gridMatrix, isoLineLevels, 0, double.MaxValue, double.NaN, IsoLineType.LinesOnly)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InMemoryGridIsoLineLayer"/> class.
        /// </summary>
        /// <param name="gridMatrix">The grid matrix.</param>
        /// <param name="isoLineLevels">The iso line levels.</param>
        /// <param name="noDataValue">The noData value.</param>
        public InMemoryGridIsoLineLayer(GridCell[,] gridMatrix, IEnumerable<double> isoLineLevels, double noDataValue)
            : this(gridMatrix, isoLineLevels, 0, double.MaxValue, noDataValue, IsoLineType.LinesOnly)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InMemoryGridIsoLineLayer"/> class.
        /// </summary>
        /// <param name="gridMatrix">The grid matrix.</param>
        /// <param name="isoLineLevels">The iso line levels.</param>
        /// <param name="lowerScale">The lower scale-range of this layer when drawing.</param>
        /// <param name="upperScale">The upper scale-range of this layer when drawing.</param>
        public InMemoryGridIsoLineLayer(GridCell[,] gridMatrix, IEnumerable<double> isoLineLevels, double lowerScale, double upperScale)
            : this(gridMatrix, isoLineLevels, lowerScale, upperScale, double.NaN, IsoLineType.LinesOnly)
        {
            GridMatrix = gridMatrix;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InMemoryGridIsoLineLayer"/> class.
        /// </summary>
        /// <param name="gridMatrix">The grid matrix.</param>
        /// <param name="isoLineLevels">The iso line levels.</param>
        /// <param name="lowerScale">The lower scale-range of this layer when drawing.</param>
        /// <param name="upperScale">The upper scale-range of this layer when drawing.</param>
        /// <param name="noDataValue">The noData value.</param>
        public InMemoryGridIsoLineLayer(GridCell[,] gridMatrix, IEnumerable<double> isoLineLevels, double lowerScale, double upperScale, double noDataValue)
            : this(gridMatrix, isoLineLevels, lowerScale, upperScale, noDataValue, IsoLineType.LinesOnly)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InMemoryGridIsoLineLayer"/> class.
        /// </summary>
        /// <param name="gridMatrix">The grid matrix.</param>
        /// <param name="isoLineLevels">The iso line levels.</param>
        /// <param name="lowerScale">The lower scale-range of this layer when drawing.</param>
        /// <param name="upperScale">The upper scale-range of this layer when drawing.</param>
        /// <param name="noDataValue">The noData value.</param>
        /// <param name="isoLineType">The isoline type.</param>
        public InMemoryGridIsoLineLayer(GridCell[,] gridMatrix, IEnumerable<double> isoLineLevels, double lowerScale, double upperScale, double noDataValue, IsoLineType isoLineType)
            : base(isoLineLevels, lowerScale, upperScale, isoLineType)
        {
            GridMatrix = gridMatrix;
            NoDataValue = noDataValue;
        }

        /// <summary>
        /// Gets or sets the grid matrix of the layer.
        /// </summary>
        /// <value>The grid matrix of the layer.</value>
        public GridCell[,] GridMatrix
        {
            get { return gridMatrix; }
            set
            {
                gridMatrix = value;
            }
        }

        /// <summary>
        /// Flattens the grid row by row as "x,y,value" triples joined by commas, so a 2x3 grid
        /// gives 18 fields. The dimensions are stored separately because the string alone cannot
        /// tell rows from columns.
        /// </summary>
        [OnGeoserializing]
        [SuppressMessage("Microsoft.Programming", "CA1809:AvoidExcessiveLocalsByRefactoringMethods", Justification = "This is our guaranteed speed robust.")]
        private void SetValuesOnSerializing()
        {
            StringBuilder builder = new StringBuilder();

            gridMatrixDimension0Length = gridMatrix.GetLength(0);
            gridMatrixDimension1Length = gridMatrix.GetLength(1);

            for (int i = 0; i < gridMatrix.GetLength(0); i++)
            {
                for (int j = 0; j < gridMatrix.GetLength(1); j++)
                {
                    builder.Append(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},", gridMatrix[i, j].CenterX, gridMatrix[i, j].CenterY, gridMatrix[i, j].Value));
                }
            }
            // Drops the trailing comma left by the last triple; an empty grid leaves an empty
            // string.
            if (builder.Length > 0)
            {
                builder.Remove(builder.Length - 1, 1);
            }
            gridMatrixString = builder.ToString();
        }

        /// <summary>
        /// Rebuilds the grid from the flat string using the saved dimensions, which must match the
        /// number of triples written.
        /// </summary>
        [OnGeodeserialized]
        [SuppressMessage("Microsoft.Programming", "CA1809:AvoidExcessiveLocalsByRefactoringMethods", Justification = "This is our guaranteed speed robust.")]
        private void SetValuesOnDeserialized()
        {
            gridMatrix = new GridCell[gridMatrixDimension0Length, gridMatrixDimension1Length];
            string[] strings = gridMatrixString.Split(Convert.ToChar(","));
            for (int i = 0; i < gridMatrixDimension0Length; i++)
            {
                for (int j = 0; j < gridMatrixDimension1Length; j++)
                {
                    // Each cell takes three fields, so cell (i, j) starts at (i * columns + j) *
                    // 3; in a 2x3 grid, cell (1, 2) starts at field 15.
                    int index = (i * gridMatrixDimension1Length + j) * 3;
                    GridCell tmp = new GridCell(Convert.ToDouble(strings[index], CultureInfo.InvariantCulture), Convert.ToDouble(strings[index + 1], CultureInfo.InvariantCulture), Convert.ToDouble(strings[index + 2], CultureInfo.InvariantCulture));
                    gridMatrix[i, j] = tmp;
                }
            }
        }

        /// <summary>
        /// Gets the iso-line features. 
        /// </summary>
        /// <returns>A collection of line features.</returns>
        public Collection<Feature> GetIsoLineFeatures()
        {
            return GetIsoFeatures(gridMatrix, IsoLineLevels, DataValueColumnName, IsoLineType, NoDataValue);
        }

        /// <summary>
        /// Gets the iso-line features for drawing, reusing the cached ones while the data is unchanged.
        /// </summary>
        /// <param name="canvas">This parameter is not used.</param>
        /// <param name="labelsInAllLayers">This parameter is not used.</param>
        /// <returns>A collection of line features.</returns>
        protected override Collection<Feature> GetFeaturesForDrawingCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            // Features are rebuilt only on the first draw or when the column name, levels or grid
            // have changed; otherwise the same collection instance is returned.
            if (cachedIsoLines == null || CheckIfNeedClearCache())
            {
                // Snapshots the inputs before computing, so the next check compares against the
                // state used for this result.
                CacheParameters();
                cachedIsoLines = GetIsoFeatures(gridMatrix, IsoLineLevels, DataValueColumnName, IsoLineType, NoDataValue);
            }
            return cachedIsoLines;
        }

        /// <summary>
        /// Returns true when the cached lines no longer match the inputs. Levels and cells are
        /// compared by count plus an XOR of hash codes, so a reordering of the same values, or
        /// changes that cancel out in the XOR, keep the cache.
        /// </summary>
        private bool CheckIfNeedClearCache()
        {
            // Check if data column name has changed
            if (previousDataValueColumnName != DataValueColumnName)
            {
                return true;
            }

            // Check if level has changed
            if (previousIsoLineLevelsCount != IsoLineLevels.Count)
            {
                return true;
            }
            else
            {
                int hashCode = 0;
                for (int i = 0; i < IsoLineLevels.Count; i++)
                {
                    if (i == 0)
                    {
                        hashCode = IsoLineLevels[i].GetHashCode();
                    }
                    else
                    {
                        hashCode ^= IsoLineLevels[i].GetHashCode();
                    }
                }

                if (previousIsoLineLevelsHashCode != hashCode)
                {
                    return true;
                }
            }

            // Check if grid matrix has changed
            {
                // For a two-dimensional array, Length is the total cell count (rows times
                // columns), so a reshape with the same total reaches the hash comparison.
                if (previousGridMatrixCount != gridMatrix.Length)
                {
                    return true;
                }
                else
                {
                    int hashCode = 0;
                    for (int i = 0; i < gridMatrix.GetLength(0); i++)
                    {
                        for (int j = 0; j < gridMatrix.GetLength(1); j++)
                        {
                            // This tests the running hash rather than the index, so after a cell
                            // that hashes to zero the next one is assigned instead of XORed.
                            // CacheParameters uses a first-cell flag, and the two values can
                            // differ, which only forces a rebuild.
                            if (hashCode == 0)
                            {
                                hashCode = gridMatrix[i, j].GetHashCode();
                            }
                            else
                            {
                                hashCode ^= gridMatrix[i, j].GetHashCode();
                            }
                        }
                    }
                    if (previousGridMatrixHashCode != hashCode)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Must compute the hashes the same way as CheckIfNeedClearCache, or the cache is cleared
        /// on every draw.
        /// </summary>
        private void CacheParameters()
        {
            // With an empty grid the loop does not run and the previous hash is kept from the last
            // snapshot.
            previousGridMatrixCount = gridMatrix.Length;
            bool isFirstTime = true;
            for (int i = 0; i < gridMatrix.GetLength(0); i++)
            {
                for (int j = 0; j < gridMatrix.GetLength(1); j++)
                {
                    if (isFirstTime)
                    {
                        previousGridMatrixHashCode = gridMatrix[i, j].GetHashCode();

                        isFirstTime = false;
                    }
                    else
                    {
                        previousGridMatrixHashCode ^= gridMatrix[i, j].GetHashCode();
                    }
                }
            }

            previousIsoLineLevelsCount = IsoLineLevels.Count;
            for (int i = 0; i < IsoLineLevels.Count; i++)
            {
                if (i == 0)
                {
                    previousIsoLineLevelsHashCode = IsoLineLevels[i].GetHashCode();
                }
                else
                {
                    previousIsoLineLevelsHashCode ^= IsoLineLevels[i].GetHashCode();
                }
            }

            previousDataValueColumnName = DataValueColumnName;
        }
    }
}
