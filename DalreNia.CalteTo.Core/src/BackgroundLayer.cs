using System;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a layer where you specify the background color and style of a map.
    /// </summary>
    [Serializable]
    public class BackgroundLayer : Layer
    {
        [Obfuscation(Exclude = true)]
        private GeoBrush backgroundBrush;

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundLayer"/> class.
        /// </summary>
        public BackgroundLayer() : this(new GeoSolidBrush(GeoColor.SimpleColors.Transparent)) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundLayer"/> class.
        /// </summary>
        /// <param name="backgroundBrush">The background brush.</param>
        public BackgroundLayer(GeoBrush backgroundBrush)
        {
            // Goes through the property, so a null brush is rejected here too; the parameterless
            // constructor uses a transparent solid brush.
            BackgroundBrush = backgroundBrush;
        }

        /// <summary>
        /// Gets or sets the background brush.
        /// </summary>
        /// <value>The background brush.</value>
        public GeoBrush BackgroundBrush
        {
            get { return backgroundBrush; }
            set
            {
                Validators.CheckParameterIsNotNull(value, "GeoBrush");
                backgroundBrush = value;
            }
        }

        /// <summary>
        /// Draw the background all with the background color.
        /// </summary>
        /// <param name="canvas">The canvas to draw on.</param>
        /// <param name="labelsInAllLayers">The collection of labels in the other layers.</param>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            Validators.CheckParameterIsNotNull(canvas, "canvas");

            DrawingQuality originalDQ = canvas.DrawingQuality;
            // Quality is switched to HighSpeed only for this fill and set back afterwards, so
            // layers drawn later keep the canvas's original setting.
            canvas.DrawingQuality = DrawingQuality.HighSpeed;
            // Fills the whole current world extent, so the brush covers everything visible.
            canvas.DrawArea(canvas.CurrentWorldExtent, BackgroundBrush, DrawingLevel.LevelOne);
            canvas.DrawingQuality = originalDQ;
        }
    }
}
