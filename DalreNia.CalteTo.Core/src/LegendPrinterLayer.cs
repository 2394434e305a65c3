/*
 * Draws a legend box onto a printer page: a background mask, an optional title at the top, the
 * legend items stacked top to bottom and wrapped into further columns, and an optional footer at
 * the bottom. DrawCore builds a page canvas over the layer's bounding box and sets each item's
 * Ratio from how much the box has widened since the first draw. It then has
 * CountTheOffsetOfEachLegendItem store one offset per item in the offsets field, and draws the
 * title, the items and the footer in that order. The drawing helpers test for room with
 * IsEnoughPlaceToDraw, which reads the titleHeight and footerHeight fields filled by the offset
 * pass, so offsets must be computed before anything is drawn.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// This Legend Type is specialize for the MapPrinter
    /// </summary>
    [Serializable]
    public class LegendPrinterLayer : PrinterLayer
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        private GeoCollection<LegendItem> legendItems;

        /// <summary>
        /// Title height copied from Title.Height by CountTheOffsetOfEachLegendItem and read by
        /// IsEnoughPlaceToDraw; it is unpadded and unscaled.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private float titleHeight;

        /// <summary>
        /// Footer height copied from Footer.Height by CountTheOffsetOfEachLegendItem; DrawFooter
        /// may raise it to fit measured footer text, and IsEnoughPlaceToDraw reads it.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private float footerHeight;

        /// <summary>
        /// Widest Width + LeftPadding seen in the current column; the offset pass adds it to
        /// XOffset when it starts a new column.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private float rowMaxWidth;

        /// <summary>
        /// This field is used to store the XOffset, and YOffset for every LegendItem
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private Collection<LegendDrawingParameters> offsets;

        [System.Reflection.Obfuscation(Exclude = true)]
        private LegendItem title;

        [System.Reflection.Obfuscation(Exclude = true)]
        private LegendItem footer;

        [System.Reflection.Obfuscation(Exclude = true)]
        private float height;

        [System.Reflection.Obfuscation(Exclude = true)]
        private float width;

        [System.Reflection.Obfuscation(Exclude = true)]
        private float xOffsetInPixel;

        [System.Reflection.Obfuscation(Exclude = true)]
        private float yOffsetInPixel;

        /// <summary>
        /// Pixel width of the previous draw, set at the end of DrawCore; because it is not
        /// serialized it reads 0 after deserialization, and DrawFooter skips its font scaling while
        /// it is 0.
        /// </summary>
        [NonSerialized]
        private float originalWidth;

        /// <summary>
        /// Set after the first DrawCore so that firstWidth and firstHeight keep the canvas size of
        /// that first draw as the base for all later ratios.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private bool drawn;

        [System.Reflection.Obfuscation(Exclude = true)]
        private float firstWidth;

        [System.Reflection.Obfuscation(Exclude = true)]
        private float firstHeight;

        [System.Reflection.Obfuscation(Exclude = true)]
        private LegendContentResizeMode contentResizeMode;

        /// <summary>
        /// Initializes a new instance of the LegendPrinterLayer.
        ///</summary>
        public LegendPrinterLayer()
        {
            legendItems = new GeoCollection<LegendItem>();
            width = 160;
            height = 200;
            // Default look: a light grey fill with a black outline of width 1, on a 160 by 200
            // box.
            BackgroundMask = AreaStyles.CreateSimpleAreaStyle(new GeoColor(255, 230, 230, 230), GeoColor.SimpleColors.Black, 1);
            contentResizeMode = LegendContentResizeMode.Default;
        }

        public LegendPrinterLayer(LegendAdornmentLayer legendAdormentLayer)
        {
            // Takes over the items, size, mask, title, footer and pixel offsets of an adornment
            // legend so the same legend can be printed; the resize mode is reset to Default.
            legendItems = legendAdormentLayer.LegendItems;
            width = legendAdormentLayer.Width;
            height = legendAdormentLayer.Height;
            BackgroundMask = legendAdormentLayer.BackgroundMask;
            title = legendAdormentLayer.Title;
            footer = legendAdormentLayer.Footer;
            xOffsetInPixel = legendAdormentLayer.XOffsetInPixel;
            yOffsetInPixel = legendAdormentLayer.YOffsetInPixel;
            contentResizeMode = LegendContentResizeMode.Default;
        }

        /// <summary>
        /// Gets or sets the X offset of the Legend.
        /// </summary>
        public float XOffsetInPixel
        {
            get { return xOffsetInPixel; }
            set { xOffsetInPixel = value; }
        }

        /// <summary>
        /// Gets or sets the Y offset of the Legend.
        /// </summary>
        public float YOffsetInPixel
        {
            get { return yOffsetInPixel; }
            set { yOffsetInPixel = value; }
        }

        /// <summary>
        /// Gets or sets the title of the Legend.
        /// </summary>
        public LegendItem Title
        {
            get { return title; }
            set { title = value; }
        }

        /// <summary>
        /// Gets or sets the footer of the Legend.
        /// </summary>
        public LegendItem Footer
        {
            get { return footer; }
            set { footer = value; }
        }

        /// <summary>
        /// Gets or sets the legend items of the Legend.
        /// </summary>
        public GeoCollection<LegendItem> LegendItems
        {
            get { return legendItems; }
        }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        public float Width
        {
            get { return width; }
            set { width = value; }
        }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        public float Height
        {
            get { return height; }
            set { height = value; }
        }

        /// <summary>
        /// Gets or sets the mode of resizing content of the legend.
        /// </summary>
        public LegendContentResizeMode ContentResizeMode
        {
            get { return contentResizeMode; }
            set { contentResizeMode = value; }
        }

        /// <summary>
        /// This function is used to draw the whole legend box.
        /// </summary>
        /// <param name="canvas">The GeoCanvas.</param>
        /// <param name="labelsInAllLayers">The labels in all layers.</param>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            // Converts the bounding box from map units to pixels: size times points per unit
            // divided by the current scale, e.g. 2 units wide at 96 points per unit and scale 1
            // gives 192.
            RectangleShape boundingBox = GetBoundingBox();
            double pixelPerMeter = PrinterHelper.GetPointsPerGeographyUnit(canvas.MapUnit);
            float tempWidht = (float)((boundingBox.Width * pixelPerMeter) / canvas.CurrentScale);
            float tempHeight = (float)((boundingBox.Height * pixelPerMeter) / canvas.CurrentScale);
            using (GeoImage image = new GeoImage((int)tempWidht, (int)tempHeight))
            {
                // The page canvas maps a local rectangle from (0, height) to (width, 0) onto the
                // bounding box, so legend drawing works in coordinates relative to the box.
                PageGeoCanvas adornmentGeoCanvas = new PageGeoCanvas(new RectangleShape(0, GetBoundingBox().Height, GetBoundingBox().Width, 0), boundingBox);
                adornmentGeoCanvas.BeginDrawing(canvas, canvas.CurrentWorldExtent, canvas.MapUnit);
                if (BackgroundMask != null)
                {
                    // The first two arguments are the canvas midpoint and the last two are the
                    // canvas size less 2 in each dimension.
                    DrawingRectangleF legendBounding = new DrawingRectangleF(adornmentGeoCanvas.Width / 2, adornmentGeoCanvas.Height / 2, adornmentGeoCanvas.Width - 2, adornmentGeoCanvas.Height - 2);
                    BackgroundMask.DrawSample(adornmentGeoCanvas, legendBounding);
                }
                // Only the first draw records the base size; later draws compare against it.
                if (!drawn)
                {
                    firstWidth = adornmentGeoCanvas.Width;
                    firstHeight = adornmentGeoCanvas.Height;
                }

                // Growth since the first draw, e.g. first 200 wide and now 300 gives a width ratio
                // of 1.5 applied to the title, the footer and every item.
                float widthEnlargedRatio = adornmentGeoCanvas.Width / firstWidth;
                float heightEnlargedRatio = adornmentGeoCanvas.Height / firstHeight;
                // Fixed mode keeps content at its original size by forcing the width ratio to 1;
                // the height ratio is left as computed and still enlarges the space the layout may
                // fill.
                if (ContentResizeMode == LegendContentResizeMode.Fixed) { widthEnlargedRatio = 1f; }
                if (title != null)
                {
                    title.Ratio = widthEnlargedRatio;
                }

                if (footer != null)
                {
                    footer.Ratio = widthEnlargedRatio;
                }

                foreach (LegendItem legendItem in legendItems)
                {
                    legendItem.Ratio = widthEnlargedRatio;
                }

                // Ratios are assigned first so that the layout pass and the later Draw calls see
                // the same scale.
                CountTheOffsetOfEachLegendItem(widthEnlargedRatio, heightEnlargedRatio);

                if (Title != null)
                {
                    DrawTitle(labelsInAllLayers, adornmentGeoCanvas);
                }

                // countPostion indexes offsets, which holds one entry per item in LegendItems
                // order, so this loop must walk the same collection in the same order as the
                // layout pass.
                int countPostion = 0;
                foreach (LegendItem legendItem in LegendItems)
                {
                    DrawEachLegendItem(labelsInAllLayers, adornmentGeoCanvas, countPostion, legendItem);

                    countPostion++;
                }

                if (Footer != null)
                {
                    DrawFooter(labelsInAllLayers, adornmentGeoCanvas);
                }

                adornmentGeoCanvas.EndDrawing();
            }
            // Recorded after drawing so the footer scaling of the next draw compares against this
            // draw's pixel width.
            drawn = true;
            originalWidth = tempWidht;
        }

        /// <summary>
        /// This function is used to judge whether it is enough place to draw the current LegendItem in the Legend box.
        /// </summary>
        /// <param name="legendItem"></param>
        /// <param name="type">Specialize LegendItem Type</param>
        /// <returns>Whether it is enough place to draw.</returns>
        private bool IsEnoughPlaceToDraw(LegendItem legendItem, string type)
        {
            // Sums unscaled heights and paddings: the footer block for "Footer", the footer block
            // plus this single item for "LegendItem", and nothing for any other type; the title
            // block is always added when a title exists. Earlier items are not counted, so each
            // item is checked on its own.
            bool isEnoughPlace = false;
            double currentHeight = 0;

            if (type.Equals("Footer"))
            {
                currentHeight = footerHeight + Footer.TopPadding + Footer.BottomPadding;
            }
            else if (type.Equals("LegendItem"))
            {
                double otherLegendItemsHeight = 0;
                if (Footer != null)
                {
                    otherLegendItemsHeight = footerHeight + Footer.TopPadding + Footer.BottomPadding;
                }
                currentHeight = otherLegendItemsHeight + legendItem.Height + legendItem.TopPadding + legendItem.BottomPadding;
            }

            double titleHeight = 0;
            if (Title != null)
            {
                titleHeight = this.titleHeight + Title.TopPadding + Title.BottomPadding;
            }

            // The test is strict, e.g. height 200 with title 30 + 10 padding, footer 20 + 10 and
            // an item of 150 gives 220, so the item is skipped.
            if (titleHeight + currentHeight < height)
            {
                isEnoughPlace = true;
            }

            return isEnoughPlace;
        }

        /// <summary>
        /// This function is used to count the X offset and Y offset of each LegendItem.
        /// </summary>
        /// <param name="widthEnlargedRatio"></param>
        /// <param name="heightEnlargedRatio"></param>
        private void CountTheOffsetOfEachLegendItem(float widthEnlargedRatio, float heightEnlargedRatio)
        {
            // Lays items out in columns below the title. Each item joins the current column if the
            // scaled column height fits inside Height times the height ratio; otherwise a new
            // column starts to the right, at the title's bottom edge.
            offsets = new Collection<LegendDrawingParameters>();
            LegendDrawingParameters start = new LegendDrawingParameters();
            start.XOffset = 0;
            start.YOffset = 0;
            float titlePaddingTotalHeight = 0f;
            float footerPaddingTotalHeight = 0f;

            if (Title != null)
            {
                titleHeight = Title.Height;
                titlePaddingTotalHeight = Title.TopPadding + Title.BottomPadding;//padding
            }

            if (Footer != null)
            {
                footerHeight = Footer.Height;
                footerPaddingTotalHeight = Footer.TopPadding + Footer.BottomPadding;//padding
            }

            bool firstItemBasisOnHeight = true;
            // Space taken by the title and footer with their paddings; it is not scaled by the
            // ratios.
            float currentHeight = titleHeight + footerHeight + titlePaddingTotalHeight + footerPaddingTotalHeight;
            float totalHeight = 0f;
            float lastItemBottomPadding = 0f;
            float lastItemTopPadding = 0f;

            foreach (var legendItem in LegendItems)
            {
                LegendDrawingParameters off = new LegendDrawingParameters();
                // Example with ratios 1, Height 200 and no title or footer, items of height 40 and
                // paddings 5: the sums go 50, 95, 140, 185, so four items fit, and the fifth (230)
                // starts a new column.
                if (currentHeight + (totalHeight + legendItem.Height + legendItem.TopPadding + legendItem.BottomPadding) * widthEnlargedRatio <= Height * heightEnlargedRatio)
                {
                    if (!firstItemBasisOnHeight)
                    {
                        // Moves down by the previous item's height, bottom padding and top
                        // padding; in the example the YOffsets are 0, 50, 100, 150.
                        start.YOffset = start.YOffset + lastItemBottomPadding + lastItemTopPadding;
                    }
                    else
                    {
                        start.YOffset = 0 + titleHeight + titlePaddingTotalHeight;
                    }
                    // Only height and top padding accumulate here; the current item's bottom
                    // padding is added in the fit test instead.
                    totalHeight = totalHeight + legendItem.Height + legendItem.TopPadding;
                    if ((legendItem.Width + legendItem.LeftPadding) > rowMaxWidth)
                    {
                        rowMaxWidth = legendItem.Width + legendItem.LeftPadding;
                    }
                }
                else
                {
                    // New column: shifts right by the widest item of the finished column plus this
                    // item's left padding and restarts the height count with this item.
                    start.XOffset = start.XOffset + rowMaxWidth + legendItem.LeftPadding;
                    start.YOffset = 0 + titleHeight + titlePaddingTotalHeight;
                    totalHeight = legendItem.Height + legendItem.TopPadding;
                    rowMaxWidth = legendItem.Width + legendItem.LeftPadding;
                }

                off.XOffset = start.XOffset;
                off.YOffset = start.YOffset;

                offsets.Add(off);
                firstItemBasisOnHeight = false;
                // Despite its name this holds the previous item's height plus its bottom padding,
                // which is what the next item's YOffset advances by.
                lastItemBottomPadding = legendItem.Height + legendItem.BottomPadding;
                lastItemTopPadding = legendItem.TopPadding;
            }
        }

        /// <summary>
        /// This function is used to draw each LegendItem.
        /// </summary>
        /// <param name="labelsInAllLayers">The labels in all layers.</param>
        /// <param name="adornmentGeoCanvas">The named PageGeoCanvas.</param>
        /// <param name="countPostion">The countPostion</param>
        /// <param name="legendItem">The legendItem.</param>
        private void DrawEachLegendItem(Collection<SimpleCandidate> labelsInAllLayers, GeoCanvas adornmentGeoCanvas, int countPostion, LegendItem legendItem)
        {
            // Items that fail the room check are skipped, but their offsets still hold their
            // positions, so later items keep their computed places.
            if (!IsEnoughPlaceToDraw(legendItem, "LegendItem"))
            {
                return;
            }

            legendItem.Draw(adornmentGeoCanvas, labelsInAllLayers, offsets[countPostion]);
        }

        /// <summary>
        /// This function is used to draw title of Legend.
        /// Title is a LegendItem
        /// </summary>
        /// <param name="labelsInAllLayers">The labels in all layers.</param>
        /// <param name="adornmentGeoCanvas">The named PageGeoCanvas.</param>
        private void DrawTitle(Collection<SimpleCandidate> labelsInAllLayers, GeoCanvas adornmentGeoCanvas)
        {
            if (!IsEnoughPlaceToDraw(Title, "Title"))
            {
                return;
            }
            LegendDrawingParameters parameters = new LegendDrawingParameters();
            // The title always sits at the legend's top-left origin.
            parameters.XOffset = 0;
            parameters.YOffset = 0;
            Title.Draw(adornmentGeoCanvas, labelsInAllLayers, parameters);
        }

        /// <summary>
        /// This function is used to draw footer of Legend.
        /// Footer is a LegendItem
        /// </summary>
        /// <param name="labelsInAllLayers">The labels in all layers.</param>
        /// <param name="adornmentGeoCanvas">The named PageGeoCanvas.</param>
        private void DrawFooter(Collection<SimpleCandidate> labelsInAllLayers, GeoCanvas adornmentGeoCanvas)
        {
            if (!IsEnoughPlaceToDraw(Footer, "Footer"))
            {
                return;
            }
            // When footer text is set and a previous draw recorded its width, the font is scaled
            // by the current canvas width over that width, e.g. size 10 at 300 against 200 becomes
            // 15, and the footer height grows to fit the measured text.
            if (Footer.TextStyle != null && !string.IsNullOrEmpty(Footer.TextStyle.TextColumnName) && originalWidth != 0)
            {
                GeoFont tempFont = new GeoFont(Footer.TextStyle.Font.FontName, Footer.TextStyle.Font.Size * adornmentGeoCanvas.Width / originalWidth, Footer.TextStyle.Font.Style);
                // Text paddings are scaled by the canvas width over 192 before being added to the
                // measured text height.
                float textHeight = (float)adornmentGeoCanvas.MeasureText(Footer.TextStyle.TextColumnName, tempFont).Height + (Footer.TextTopPadding + Footer.TextBottomPadding) * adornmentGeoCanvas.Width / 192;
                footerHeight = Math.Max(footerHeight, textHeight);
            }
            LegendDrawingParameters parameters = new LegendDrawingParameters();
            parameters.XOffset = 0;
            // Places the footer against the bottom edge, 2 above it, scaled by 192 over the canvas
            // width; e.g. a canvas 192 wide and 300 high with paddings 5 and height 20 gives (300
            // - 5 - 20 - 5 - 2) = 268.
            parameters.YOffset = ((adornmentGeoCanvas.Height - Footer.BottomPadding - footerHeight - Footer.TopPadding - (2.0f)) * 192) / adornmentGeoCanvas.Width;
            Footer.Draw(adornmentGeoCanvas, labelsInAllLayers, parameters);
        }
    }
}
