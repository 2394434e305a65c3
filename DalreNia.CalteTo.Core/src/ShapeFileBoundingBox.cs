using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The X and Y range held in a shape file header.
    /// </summary>
    [Serializable]
    internal class ShapeFileBoundingBox
    {
        public double MinX { get; set; }

        public double MinY { get; set; }

        public double MaxX { get; set; }

        public double MaxY { get; set; }
    }
}
