using System;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A layer drawn in screen space over the map, such as a logo or a scale bar, placed at one of
    /// the canvas's corners, edge centers or center and moved from there by pixel offsets. The
    /// derived layers draw the adornment and, where they show one, the background mask.
    /// </summary>
    [Serializable]
    public abstract class AdornmentLayer : Layer
    {
        [Obfuscation(Exclude = true)]
        private AdornmentLocation location;
        [Obfuscation(Exclude = true)]
        private float xOffsetInPixel;
        [Obfuscation(Exclude = true)]
        private float yOffsetInPixel;
        [Obfuscation(Exclude = true)]
        private float width;
        [Obfuscation(Exclude = true)]
        private float height;
        [Obfuscation(Exclude = true)]
        private AreaStyle backgroundMask;

        protected AdornmentLayer()
        {
            location = AdornmentLocation.UpperLeft;
            backgroundMask = new AreaStyle();
        }

        /// <summary>
        /// Gets or sets where on the canvas the adornment is placed.
        /// </summary>
        public AdornmentLocation Location
        {
            get { return location; }
            set { location = value; }
        }

        /// <summary>
        /// Gets or sets the pixels the adornment is moved right from its location.
        /// </summary>
        public float XOffsetInPixel
        {
            get { return xOffsetInPixel; }
            set { xOffsetInPixel = value; }
        }

        /// <summary>
        /// Gets or sets the pixels the adornment is moved down from its location.
        /// </summary>
        public float YOffsetInPixel
        {
            get { return yOffsetInPixel; }
            set { yOffsetInPixel = value; }
        }

        /// <summary>
        /// Gets or sets the width of the adornment in pixels.
        /// </summary>
        public float Width
        {
            get { return width; }
            set { width = value; }
        }

        /// <summary>
        /// Gets or sets the height of the adornment in pixels.
        /// </summary>
        public float Height
        {
            get { return height; }
            set { height = value; }
        }

        /// <summary>
        /// Gets or sets the area style drawn behind the adornment; a default area style draws
        /// nothing.
        /// </summary>
        public AreaStyle BackgroundMask
        {
            get { return backgroundMask; }
            set { backgroundMask = value; }
        }

        /// <summary>
        /// Gets the screen point of the upper left corner of an adornment of the size: at the
        /// canvas edge or center that Location names (the upper left corner for UseOffsets), then
        /// moved by XOffsetInPixel and YOffsetInPixel.
        /// </summary>
        public virtual ScreenPointF GetDrawingLocation(GeoCanvas canvas, float adornmentWidth, float adornmentHeight)
        {
            Validators.CheckParameterIsNotNull(canvas, "canvas");

            float left = 0;
            float top = 0;
            float centerX = (canvas.Width - adornmentWidth) / 2;
            float centerY = (canvas.Height - adornmentHeight) / 2;
            float right = canvas.Width - adornmentWidth;
            float bottom = canvas.Height - adornmentHeight;

            float x = left;
            float y = top;
            switch (location)
            {
                case AdornmentLocation.UpperCenter:
                    x = centerX;
                    break;
                case AdornmentLocation.UpperRight:
                    x = right;
                    break;
                case AdornmentLocation.CenterLeft:
                    y = centerY;
                    break;
                case AdornmentLocation.Center:
                    x = centerX;
                    y = centerY;
                    break;
                case AdornmentLocation.CenterRight:
                    x = right;
                    y = centerY;
                    break;
                case AdornmentLocation.LowerLeft:
                    y = bottom;
                    break;
                case AdornmentLocation.LowerCenter:
                    x = centerX;
                    y = bottom;
                    break;
                case AdornmentLocation.LowerRight:
                    x = right;
                    y = bottom;
                    break;
            }

            return new ScreenPointF(x + xOffsetInPixel, y + yOffsetInPixel);
        }

        /// <summary>
        /// Draws nothing; the derived layers draw their adornments.
        /// </summary>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
        }
    }
}
