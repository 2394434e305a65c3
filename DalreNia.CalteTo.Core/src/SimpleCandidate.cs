using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A label that has been placed on a canvas: its text and the screen corners it covers. Text
    /// styles add one for each label they draw and read the ones already placed to keep labels
    /// from overlapping or repeating.
    /// </summary>
    [Serializable]
    public class SimpleCandidate
    {
        [Obfuscation(Exclude = true)]
        private string originalText;
        [Obfuscation(Exclude = true)]
        private Collection<ScreenPointF> screenArea;

        /// <summary>
        /// Initializes a new instance of the SimpleCandidate class with no text and no area.
        /// </summary>
        public SimpleCandidate()
            : this(string.Empty, new ScreenPointF[0])
        { }

        /// <summary>
        /// Initializes a new instance of the SimpleCandidate class.
        /// </summary>
        /// <param name="originalText">The text of the label.</param>
        /// <param name="screenArea">The corners of the area the label covers, in screen pixels.</param>
        public SimpleCandidate(string originalText, IEnumerable<ScreenPointF> screenArea)
        {
            Validators.CheckParameterIsNotNull(screenArea, "screenArea");
            this.originalText = originalText;
            this.screenArea = new Collection<ScreenPointF>(new List<ScreenPointF>(screenArea));
        }

        /// <summary>
        /// Gets or sets the text of the label.
        /// </summary>
        public string OriginalText
        {
            get { return originalText; }
            set { originalText = value; }
        }

        /// <summary>
        /// Gets the corners of the area the label covers, in screen pixels.
        /// </summary>
        public Collection<ScreenPointF> ScreenArea
        {
            get { return screenArea; }
        }

        /// <summary>
        /// The smallest upright rectangle, in screen pixels, around ScreenArea; null when it has no
        /// points.
        /// </summary>
        internal System.Drawing.RectangleF? GetScreenBounds()
        {
            if (screenArea.Count == 0)
            {
                return null;
            }

            float minX = float.MaxValue;
            float minY = float.MaxValue;
            float maxX = float.MinValue;
            float maxY = float.MinValue;
            foreach (ScreenPointF point in screenArea)
            {
                minX = Math.Min(minX, point.X);
                minY = Math.Min(minY, point.Y);
                maxX = Math.Max(maxX, point.X);
                maxY = Math.Max(maxY, point.Y);
            }
            return new System.Drawing.RectangleF(minX, minY, maxX - minX, maxY - minY);
        }
    }
}
