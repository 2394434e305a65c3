using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A piece of a map: the world extent it covers and the scale it was drawn or requested at.
    /// </summary>
    [Serializable]
    public abstract class Tile
    {
        [Obfuscation(Exclude = true)]
        private RectangleShape boundingBox;
        [Obfuscation(Exclude = true)]
        private double scale;

        /// <summary>
        /// Initializes a new instance of the <see cref="Tile"/> class.
        /// </summary>
        /// <param name="boundingBox">The world extent of the tile.</param>
        /// <param name="scale">The scale of the tile.</param>
        protected Tile(RectangleShape boundingBox, double scale)
        {
            this.boundingBox = boundingBox;
            this.scale = scale;
        }

        /// <summary>
        /// Gets or sets the world extent of the tile.
        /// </summary>
        public RectangleShape BoundingBox
        {
            get { return boundingBox; }
            set { boundingBox = value; }
        }

        /// <summary>
        /// Gets or sets the scale of the tile.
        /// </summary>
        public double Scale
        {
            get { return scale; }
            set { scale = value; }
        }
    }
}
