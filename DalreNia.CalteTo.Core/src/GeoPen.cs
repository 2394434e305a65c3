using System;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Describes how lines and outlines are drawn: color, width in pixels, dashes, caps and joins.
    /// A new pen is solid, with flat caps and mitered joins.
    /// </summary>
    [Serializable]
    public class GeoPen
    {
        [Obfuscation(Exclude = true)]
        private GeoColor color;
        [Obfuscation(Exclude = true)]
        private float width;
        [Obfuscation(Exclude = true)]
        private LineDashStyle dashStyle;
        [Obfuscation(Exclude = true)]
        private Collection<float> dashPattern;
        [Obfuscation(Exclude = true)]
        private DrawingLineCap startCap;
        [Obfuscation(Exclude = true)]
        private DrawingLineCap endCap;
        [Obfuscation(Exclude = true)]
        private DrawingLineJoin lineJoin;
        [Obfuscation(Exclude = true)]
        private GeoDashCap dashCap;

        /// <summary>
        /// Initializes a new instance of the GeoPen class, 1 pixel wide.
        /// </summary>
        /// <param name="color">The color of the line.</param>
        public GeoPen(GeoColor color)
            : this(color, 1)
        { }

        /// <summary>
        /// Initializes a new instance of the GeoPen class.
        /// </summary>
        /// <param name="color">The color of the line.</param>
        /// <param name="width">The width in pixels.</param>
        public GeoPen(GeoColor color, float width)
        {
            this.color = color;
            this.width = width;
            dashStyle = LineDashStyle.Solid;
            dashPattern = new Collection<float>();
            startCap = DrawingLineCap.Flat;
            endCap = DrawingLineCap.Flat;
            lineJoin = DrawingLineJoin.Miter;
            dashCap = GeoDashCap.Flat;
        }

        /// <summary>
        /// Gets or sets the color of the line.
        /// </summary>
        public GeoColor Color
        {
            get { return color; }
            set { color = value; }
        }

        /// <summary>
        /// Gets or sets the width in pixels.
        /// </summary>
        public float Width
        {
            get { return width; }
            set { width = value; }
        }

        /// <summary>
        /// Gets or sets the dash style. The entries of DashPattern apply when it is Custom.
        /// </summary>
        public LineDashStyle DashStyle
        {
            get { return dashStyle; }
            set { dashStyle = value; }
        }

        /// <summary>
        /// Gets the lengths of alternating dashes and gaps, in multiples of the pen width. Empty
        /// means no pattern.
        /// </summary>
        public Collection<float> DashPattern
        {
            get { return dashPattern; }
        }

        /// <summary>
        /// Gets or sets the cap at the start of a line.
        /// </summary>
        public DrawingLineCap StartCap
        {
            get { return startCap; }
            set { startCap = value; }
        }

        /// <summary>
        /// Gets or sets the cap at the end of a line.
        /// </summary>
        public DrawingLineCap EndCap
        {
            get { return endCap; }
            set { endCap = value; }
        }

        /// <summary>
        /// Gets or sets how consecutive segments are joined.
        /// </summary>
        public DrawingLineJoin LineJoin
        {
            get { return lineJoin; }
            set { lineJoin = value; }
        }

        /// <summary>
        /// Gets or sets the cap at the ends of each dash.
        /// </summary>
        public GeoDashCap DashCap
        {
            get { return dashCap; }
            set { dashCap = value; }
        }
    }
}
