using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A point on the screen or page, in pixels, with X to the right and Y downward.
    /// </summary>
    [Serializable]
    public struct ScreenPointF
    {
        [Obfuscation(Exclude = true)]
        private float x;
        [Obfuscation(Exclude = true)]
        private float y;

        /// <summary>
        /// Initializes a new instance of the ScreenPointF structure.
        /// </summary>
        /// <param name="x">The horizontal position in pixels.</param>
        /// <param name="y">The vertical position in pixels.</param>
        public ScreenPointF(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Gets the horizontal position in pixels.
        /// </summary>
        public float X
        {
            get { return x; }
        }

        /// <summary>
        /// Gets the vertical position in pixels.
        /// </summary>
        public float Y
        {
            get { return y; }
        }
    }
}
