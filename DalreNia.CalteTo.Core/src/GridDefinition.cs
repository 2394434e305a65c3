/*
 * Holds the inputs for a grid: a rectangular extent, a cell size, a value that marks cells without
 * data, and a map from point to value. It only stores these and does no validation or computation.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    public class GridDefinition
    {
        [Obfuscation(Exclude = true)]
        private RectangleShape gridExtent;
        [Obfuscation(Exclude = true)]
        private Dictionary<PointShape, double> dataPoints;
        [Obfuscation(Exclude = true)]
        private double cellSize;
        [Obfuscation(Exclude = true)]
        private double noDataValue;

        /// <summary>
        /// Chains to the full constructor with a new rectangle, zero cell size and no-data value,
        /// and an empty dictionary, so DataPoints starts non-null.
        /// </summary>
        public GridDefinition() : this (new RectangleShape(), 0, 0, new Dictionary<PointShape, double>())
        {
        }

        public GridDefinition(RectangleShape gridExtent, double cellSize, double noDataValue, Dictionary<PointShape, double> dataPoints)
        {
            this.gridExtent = gridExtent;
            this.cellSize = cellSize;
            this.noDataValue = noDataValue;
            // Stores the caller's dictionary reference itself, so later changes made through
            // either reference are seen by both.
            this.dataPoints = dataPoints;
        }

        public RectangleShape GridExtent
        {
            get { return gridExtent; }
            set { gridExtent = value; }
        }

        /// <summary>
        /// With no setter, the dictionary instance can't be replaced after construction, but its
        /// points can still be changed through the returned reference.
        /// </summary>
        public Dictionary<PointShape, double> DataPoints
        {
            get { return dataPoints; }
        }

        public double CellSize
        {
            get { return cellSize; }
            set { cellSize = value; }
        }

        public double NoDataValue
        {
            get { return noDataValue; }
            set { noDataValue = value; }
        }
    }
}
