using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The base of everything that draws features: area, line, point and text styles and the
    /// styles built from them. A style draws the features it is given onto a canvas; text styles
    /// also read and add to the label candidates of the layer and of all layers, so that labels
    /// keep clear of each other.
    /// </summary>
    [Serializable]
    public abstract class Style
    {
        [Obfuscation(Exclude = true)]
        private bool isActive;
        [Obfuscation(Exclude = true)]
        private Collection<string> filters;

        /// <summary>
        /// Initializes a new instance of the Style class, active and with no filters.
        /// </summary>
        protected Style()
        {
            isActive = true;
            filters = new Collection<string>();
        }

        /// <summary>
        /// Gets or sets whether the style draws; an inactive style draws nothing.
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }

        /// <summary>
        /// Gets the filter expressions that the feature source applies when it fetches the
        /// features for this style.
        /// </summary>
        public Collection<string> Filters
        {
            get { return filters; }
        }

        /// <summary>
        /// Gets whether the style is still as a new one is, with nothing set that would draw.
        /// </summary>
        public virtual bool IsDefault
        {
            get { return false; }
        }

        /// <summary>
        /// Draws the features onto the canvas.
        /// </summary>
        /// <param name="features">The features to draw.</param>
        /// <param name="canvas">The canvas, which must be drawing.</param>
        /// <param name="labelsInThisLayer">The labels drawn so far in the layer being drawn.</param>
        /// <param name="labelsInAllLayers">The labels drawn so far in all layers.</param>
        public void Draw(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            Validators.CheckParameterIsNotNull(features, "features");
            Validators.CheckParameterIsNotNull(canvas, "canvas");
            Validators.CheckParameterIsNotNull(labelsInThisLayer, "labelsInThisLayer");
            Validators.CheckParameterIsNotNull(labelsInAllLayers, "labelsInAllLayers");
            Validators.CheckGeoCanvasIsInDrawing(canvas.IsDrawing);

            if (isActive)
            {
                DrawCore(features, canvas, labelsInThisLayer, labelsInAllLayers);
            }
        }

        /// <summary>
        /// Draws the shapes onto the canvas, each as a feature with no column values.
        /// </summary>
        public void Draw(IEnumerable<BaseShape> shapes, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            Validators.CheckParameterIsNotNull(shapes, "shapes");
            Collection<Feature> features = new Collection<Feature>();
            foreach (BaseShape shape in shapes)
            {
                features.Add(new Feature(shape));
            }
            Draw(features, canvas, labelsInThisLayer, labelsInAllLayers);
        }

        protected abstract void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers);

        /// <summary>
        /// Draws a sample of the style, as a legend shows it, inside the screen rectangle.
        /// </summary>
        public void DrawSample(GeoCanvas canvas, DrawingRectangleF drawingExtent)
        {
            Validators.CheckParameterIsNotNull(canvas, "canvas");
            Validators.CheckGeoCanvasIsInDrawing(canvas.IsDrawing);
            DrawSampleCore(canvas, drawingExtent);
        }

        /// <summary>
        /// Draws nothing; the styles that have a sample override it.
        /// </summary>
        protected virtual void DrawSampleCore(GeoCanvas canvas, DrawingRectangleF drawingExtent)
        {
        }

        /// <summary>
        /// Gets the names of the columns the style reads, which a layer fetches with the features.
        /// </summary>
        public Collection<string> GetRequiredColumnNames()
        {
            return GetRequiredColumnNamesCore();
        }

        /// <summary>
        /// A new, empty collection: the base style reads no columns.
        /// </summary>
        protected virtual Collection<string> GetRequiredColumnNamesCore()
        {
            return new Collection<string>();
        }

        /// <summary>
        /// Creates a copy of the style that shares nothing with it.
        /// </summary>
        public Style CloneDeep()
        {
            return CloneDeepCore();
        }

        /// <summary>
        /// Copies the style through binary serialization, so every serializable field is copied.
        /// </summary>
        protected virtual Style CloneDeepCore()
        {
            using (MemoryStream buffer = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(buffer, this);
                buffer.Seek(0, SeekOrigin.Begin);
                return (Style)formatter.Deserialize(buffer);
            }
        }

        /// <summary>
        /// The screen corners of the drawing rectangle, clockwise from the upper left.
        /// </summary>
        internal static ScreenPointF[] GetCorners(DrawingRectangleF rectangle)
        {
            float left = rectangle.CenterX - rectangle.Width / 2;
            float top = rectangle.CenterY - rectangle.Height / 2;
            float right = rectangle.CenterX + rectangle.Width / 2;
            float bottom = rectangle.CenterY + rectangle.Height / 2;
            return new[] { new ScreenPointF(left, top), new ScreenPointF(right, top), new ScreenPointF(right, bottom), new ScreenPointF(left, bottom) };
        }

        /// <summary>
        /// Whether the pen draws anything: set, with some color and a width above 0.
        /// </summary>
        internal static bool IsVisible(GeoPen pen)
        {
            return pen != null && pen.Color != null && pen.Color.AlphaComponent != 0 && pen.Width > 0;
        }

        /// <summary>
        /// Whether the brush draws anything: set, and not a fully transparent solid brush.
        /// </summary>
        internal static bool IsVisible(GeoBrush brush)
        {
            GeoSolidBrush solidBrush = brush as GeoSolidBrush;
            return brush != null && (solidBrush == null || (solidBrush.Color != null && solidBrush.Color.AlphaComponent != 0));
        }
    }
}
