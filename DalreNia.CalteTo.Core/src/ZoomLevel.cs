using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The styles a feature layer draws with at one map scale. A zoom level has either default
    /// styles (one each for areas, lines, points and text) or custom styles, never both; through
    /// ApplyUntilZoomLevel its styles also serve the zoom levels after it that have none.
    /// </summary>
    [Serializable]
    public class ZoomLevel
    {
        [Obfuscation(Exclude = true)]
        private double scale;
        [Obfuscation(Exclude = true)]
        private AreaStyle defaultAreaStyle;
        [Obfuscation(Exclude = true)]
        private LineStyle defaultLineStyle;
        [Obfuscation(Exclude = true)]
        private PointStyle defaultPointStyle;
        [Obfuscation(Exclude = true)]
        private TextStyle defaultTextStyle;
        [Obfuscation(Exclude = true)]
        private Collection<Style> customStyles;
        [Obfuscation(Exclude = true)]
        private ApplyUntilZoomLevel applyUntilZoomLevel;

        /// <summary>
        /// Initializes a zoom level at scale 0 whose styles draw nothing.
        /// </summary>
        public ZoomLevel()
            : this(0)
        {
        }

        /// <summary>
        /// Initializes a zoom level at the scale whose styles draw nothing.
        /// </summary>
        public ZoomLevel(double scale)
        {
            this.scale = scale;
            defaultAreaStyle = new AreaStyle();
            defaultLineStyle = new LineStyle();
            defaultPointStyle = new PointStyle();
            defaultTextStyle = new TextStyle();
            customStyles = new Collection<Style>();
            applyUntilZoomLevel = ApplyUntilZoomLevel.None;
        }

        /// <summary>
        /// Gets or sets the map scale of this zoom level.
        /// </summary>
        public double Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        public AreaStyle DefaultAreaStyle
        {
            get { return defaultAreaStyle; }
            set { defaultAreaStyle = value; }
        }

        public LineStyle DefaultLineStyle
        {
            get { return defaultLineStyle; }
            set { defaultLineStyle = value; }
        }

        public PointStyle DefaultPointStyle
        {
            get { return defaultPointStyle; }
            set { defaultPointStyle = value; }
        }

        public TextStyle DefaultTextStyle
        {
            get { return defaultTextStyle; }
            set { defaultTextStyle = value; }
        }

        /// <summary>
        /// Gets the styles drawn in place of the default styles, in their order.
        /// </summary>
        public Collection<Style> CustomStyles
        {
            get { return customStyles; }
        }

        /// <summary>
        /// Gets or sets the last zoom level of its set that draws with this level's styles when it
        /// has none of its own.
        /// </summary>
        public ApplyUntilZoomLevel ApplyUntilZoomLevel
        {
            get { return applyUntilZoomLevel; }
            set { applyUntilZoomLevel = value; }
        }

        /// <summary>
        /// Gets whether some style of this level draws something.
        /// </summary>
        internal bool HasStyles
        {
            get { return customStyles.Count > 0 || GetDefaultStylesForDrawing().Count > 0; }
        }

        /// <summary>
        /// Draws the features with the styles of this level, in the order GetStylesForDrawing gives.
        /// </summary>
        /// <param name="canvas">The canvas, which must be drawing.</param>
        /// <param name="features">The features to draw.</param>
        /// <param name="currentLayerLabels">The labels drawn so far in the layer being drawn.</param>
        /// <param name="allLayerLabels">The labels drawn so far in all layers.</param>
        public void Draw(GeoCanvas canvas, IEnumerable<Feature> features, Collection<SimpleCandidate> currentLayerLabels, Collection<SimpleCandidate> allLayerLabels)
        {
            Validators.CheckParameterIsNotNull(canvas, "canvas");
            Validators.CheckParameterIsNotNull(features, "features");
            Validators.CheckParameterIsNotNull(currentLayerLabels, "currentLayerLabels");
            Validators.CheckParameterIsNotNull(allLayerLabels, "allLayerLabels");
            Validators.CheckGeoCanvasIsInDrawing(canvas.IsDrawing);

            // The text styles add each label they draw to both collections themselves.
            foreach (Style style in GetStylesForDrawing())
            {
                style.Draw(features, canvas, currentLayerLabels, allLayerLabels);
            }
        }

        /// <summary>
        /// Gets the names of the columns that the styles of this level read.
        /// </summary>
        public Collection<string> GetRequiredColumnNames()
        {
            Collection<string> columnNames = new Collection<string>();
            foreach (Style style in GetStylesForDrawing())
            {
                foreach (string columnName in style.GetRequiredColumnNames())
                {
                    if (!columnNames.Contains(columnName))
                    {
                        columnNames.Add(columnName);
                    }
                }
            }
            return columnNames;
        }

        /// <summary>
        /// Gets the styles that draw at this level: the custom styles when there are any, otherwise
        /// the default area, line, point and text styles that draw something, in that order.
        /// </summary>
        /// <exception cref="InvalidOperationException">Both custom styles and a default style that draws are set.</exception>
        public Collection<Style> GetStylesForDrawing()
        {
            Collection<Style> defaultStyles = GetDefaultStylesForDrawing();
            if (customStyles.Count == 0)
            {
                return defaultStyles;
            }

            if (defaultStyles.Count > 0)
            {
                throw new InvalidOperationException(ExceptionDescription.DefaultAndCustomStyleDuplicate);
            }
            return new Collection<Style>(new List<Style>(customStyles));
        }

        private Collection<Style> GetDefaultStylesForDrawing()
        {
            Collection<Style> styles = new Collection<Style>();
            foreach (Style style in new Style[] { defaultAreaStyle, defaultLineStyle, defaultPointStyle, defaultTextStyle })
            {
                if (style != null && !style.IsDefault)
                {
                    styles.Add(style);
                }
            }
            return styles;
        }
    }
}
