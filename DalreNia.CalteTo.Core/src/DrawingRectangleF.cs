using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A rectangle, given by its center and size, under a GeoGraphics object. 
    /// Note: you should only use this class in CustomPointStyle.OnDraw if you need to drawing image on offscreen graphics.
    /// </summary>
    [Serializable]
    public struct DrawingRectangleF
    {
        /// <summary>
        /// As a struct, default(DrawingRectangleF) skips the constructor checks and has zero width
        /// and height.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private float centerX;
        [Obfuscation(Exclude = true)]
        private float centerY;
        [Obfuscation(Exclude = true)]
        private float width;
        [Obfuscation(Exclude = true)]
        private float height;

        /// <summary>
        /// Initializes a new instance of the DrawingRectangleF class.
        /// </summary>
        /// <param name="centerX">The x-coordinate of the center of the rectangle.</param>
        /// <param name="centerY">The y-coordinate of the center of the rectangle.</param>
        /// <param name="width">The width of the rectangle.</param>
        /// <param name="height">The height of the rectangle.</param>
        public DrawingRectangleF(float centerX, float centerY, float width, float height)
        {
            // Width and height must be strictly greater than 0, so zero fails. The center may take
            // any value, including negative ones.
            Validators.CheckIfInputValueIsBiggerThan(width, "width", 0, RangeCheckingInclusion.ExcludeValue);
            Validators.CheckIfInputValueIsBiggerThan(height, "height", 0, RangeCheckingInclusion.ExcludeValue);

            this.centerX = centerX;
            this.centerY = centerY;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Gets the X coordinate of the center of this rectangle.
        /// For image drawing use, this is the CenterX of your image.
        /// </summary>
        public float CenterX
        {
            get { return centerX; }
        }

        /// <summary>
        /// Gets the Y coordinate of the center of this rectangle.
        /// For image drawing use, this is the CenterY of your image.
        /// </summary>
        public float CenterY
        {
            get { return centerY; }
        }

        /// <summary>
        /// Gets the width of this rectangle.
        /// </summary>
        public float Width
        {
            get { return width; }
        }

        /// <summary>
        /// Gets the height of this rectangle.
        /// </summary>
        public float Height
        {
            get { return height; }
        }

        /// <summary>
        /// Determine whether the input rectangle has the same value as this rectangle.
        /// </summary>
        /// <param name="rectangleF1">First DrawingRectangleF object</param>
        /// <param name="rectangleF2">Second DrawingRectangleF object</param>
        /// <returns>True or false value.</returns>
        public static bool operator ==(DrawingRectangleF rectangleF1, DrawingRectangleF rectangleF2)
        {
            // Both operators use the value Equals, which compares the four floats exactly, with no
            // tolerance.
            return rectangleF1.Equals(rectangleF2);
        }

        /// <summary>
        /// Determine whether the input rectangle has different value than this rectangle.
        /// </summary>
        /// <param name="rectangleF1">First DrawingRectangleF object</param>
        /// <param name="rectangleF2">Second DrawingRectangleF object</param>
        /// <returns>True or false value.</returns>
        public static bool operator !=(DrawingRectangleF rectangleF1, DrawingRectangleF rectangleF2)
        {
            return !rectangleF1.Equals(rectangleF2);
        }

        /// <summary>
        /// Determine whether the input rectangle has the same value as this rectangle.
        /// </summary>
        /// <param name="obj">The target object to compare to.</param>
        /// <returns>True or false value.</returns>
        public override bool Equals(object obj)
        {
            // Any other type, including null, gives false.
            if (!(obj is DrawingRectangleF)) return false;
            return Equals((DrawingRectangleF)obj);
        }

        private bool Equals(DrawingRectangleF obj)
        {
            // Plain float comparison: a NaN center makes a rectangle unequal even to a copy of
            // itself, while 0 and -0 compare equal.
            if (centerX != obj.centerX) { return false; }
            if (centerY != obj.centerY) { return false; }
            if (width != obj.width) { return false; }
            if (height != obj.height) { return false; }
            return true;
        }

        /// <summary>
        /// Generates a hash code for this object.
        /// </summary>
        /// <returns>The generated hash code.</returns>
        public override int GetHashCode()
        {
            // XOR keeps equal rectangles on equal hashes but lets different ones collide. For
            // example, width 2 and height 3 hash the same as width 3 and height 2 at the same
            // center, and equal centerX and centerY cancel each other out.
            return centerX.GetHashCode() ^ centerY.GetHashCode() ^ width.GetHashCode() ^ height.GetHashCode();
        }
    }
}
