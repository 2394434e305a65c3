using System;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// One row of a legend: a sample of a style (the image) followed by its text. The text is
    /// TextStyle.TextColumnName itself, drawn in TextStyle's font and brush. A legend lays its
    /// items out in item units, and an item draws them multiplied by Ratio onto the canvas: the
    /// offsets it is given, its paddings, its height and image size and its font.
    /// </summary>
    [Serializable]
    public class LegendItem
    {
        [Obfuscation(Exclude = true)]
        private float width;
        [Obfuscation(Exclude = true)]
        private float height;
        [Obfuscation(Exclude = true)]
        private float ratio;
        [Obfuscation(Exclude = true)]
        private float leftPadding;
        [Obfuscation(Exclude = true)]
        private float topPadding;
        [Obfuscation(Exclude = true)]
        private float bottomPadding;
        [Obfuscation(Exclude = true)]
        private Style imageStyle;
        [Obfuscation(Exclude = true)]
        private float imageWidth;
        [Obfuscation(Exclude = true)]
        private float imageHeight;
        [Obfuscation(Exclude = true)]
        private TextStyle textStyle;
        [Obfuscation(Exclude = true)]
        private float textLeftPadding;
        [Obfuscation(Exclude = true)]
        private float textTopPadding;
        [Obfuscation(Exclude = true)]
        private float textBottomPadding;

        /// <summary>
        /// An item 150 wide and 24 high with a 16 by 16 image, padded 5 on the left, 3 above and
        /// below, and 5 between image and text; it has neither image nor text until they are set.
        /// </summary>
        public LegendItem()
        {
            width = 150;
            height = 24;
            ratio = 1;
            leftPadding = 5;
            topPadding = 3;
            bottomPadding = 3;
            imageWidth = 16;
            imageHeight = 16;
            textLeftPadding = 5;
        }

        /// <summary>
        /// Gets or sets the width of the item, which a legend uses to place its next column.
        /// </summary>
        public float Width
        {
            get { return width; }
            set { width = value; }
        }

        /// <summary>
        /// Gets or sets the height of the item; image and text are centered in it.
        /// </summary>
        public float Height
        {
            get { return height; }
            set { height = value; }
        }

        /// <summary>
        /// Gets or sets the canvas units per item unit; the legend sets it before each draw.
        /// </summary>
        public float Ratio
        {
            get { return ratio; }
            set { ratio = value; }
        }

        /// <summary>
        /// Gets or sets the space left of the item.
        /// </summary>
        public float LeftPadding
        {
            get { return leftPadding; }
            set { leftPadding = value; }
        }

        /// <summary>
        /// Gets or sets the space above the item.
        /// </summary>
        public float TopPadding
        {
            get { return topPadding; }
            set { topPadding = value; }
        }

        /// <summary>
        /// Gets or sets the space below the item.
        /// </summary>
        public float BottomPadding
        {
            get { return bottomPadding; }
            set { bottomPadding = value; }
        }

        /// <summary>
        /// Gets or sets the style whose sample is drawn as the item's image; none when null.
        /// </summary>
        public Style ImageStyle
        {
            get { return imageStyle; }
            set { imageStyle = value; }
        }

        /// <summary>
        /// Gets or sets the width of the image.
        /// </summary>
        public float ImageWidth
        {
            get { return imageWidth; }
            set { imageWidth = value; }
        }

        /// <summary>
        /// Gets or sets the height of the image.
        /// </summary>
        public float ImageHeight
        {
            get { return imageHeight; }
            set { imageHeight = value; }
        }

        /// <summary>
        /// Gets or sets the style of the text, whose TextColumnName is the text drawn; no text when
        /// null or when TextColumnName is empty.
        /// </summary>
        public TextStyle TextStyle
        {
            get { return textStyle; }
            set { textStyle = value; }
        }

        /// <summary>
        /// Gets or sets the space between the image and the text.
        /// </summary>
        public float TextLeftPadding
        {
            get { return textLeftPadding; }
            set { textLeftPadding = value; }
        }

        /// <summary>
        /// Gets or sets the space kept above the text inside the item.
        /// </summary>
        public float TextTopPadding
        {
            get { return textTopPadding; }
            set { textTopPadding = value; }
        }

        /// <summary>
        /// Gets or sets the space kept below the text inside the item.
        /// </summary>
        public float TextBottomPadding
        {
            get { return textBottomPadding; }
            set { textBottomPadding = value; }
        }

        /// <summary>
        /// Draws the item with its upper left corner at the offsets, before its paddings: the
        /// image left, vertically centered, then the text, centered between its top and bottom
        /// paddings.
        /// </summary>
        public void Draw(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers, LegendDrawingParameters legendDrawingParameters)
        {
            Validators.CheckParameterIsNotNull(canvas, "canvas");
            Validators.CheckGeoCanvasIsInDrawing(canvas.IsDrawing);

            float left = (legendDrawingParameters.XOffset + leftPadding) * ratio;
            float top = (legendDrawingParameters.YOffset + topPadding) * ratio;
            float textLeft = left;
            if (imageStyle != null)
            {
                imageStyle.DrawSample(canvas, new DrawingRectangleF(left + imageWidth * ratio / 2, top + height * ratio / 2, imageWidth * ratio, imageHeight * ratio));
                textLeft += (imageWidth + textLeftPadding) * ratio;
            }

            if (textStyle != null && !string.IsNullOrEmpty(textStyle.TextColumnName))
            {
                string text = textStyle.TextColumnName;
                GeoFont font = new GeoFont(textStyle.Font.FontName, textStyle.Font.Size * ratio, textStyle.Font.Style);
                DrawingRectangleF textSize = canvas.MeasureText(text, font);
                float textCenterY = top + (textTopPadding + (height - textTopPadding - textBottomPadding) / 2) * ratio;
                canvas.DrawText(text, font, textStyle.TextSolidBrush, textStyle.HaloPen, new ScreenPointF(textLeft + textSize.Width / 2, textCenterY), textStyle.DrawingLevel);
            }
        }
    }
}
