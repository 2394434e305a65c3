/*
 * Draws a set of map layers inside the rectangle this printer layer occupies on a page. DrawCore
 * paints the background mask's fill first. It then renders the layers either as a cached PNG image
 * (in raster mode, or on any GdiPlusGeoCanvas target) or as direct clipped drawing, and finally
 * paints the mask's outline over the result. The cached image is reused between draws until the
 * map extent differs from the one recorded after the previous draw, or IsDrawing is true. OpenCore
 * and CloseCore open and close every contained layer along with the printer layer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Xml.Serialization;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    public class MapPrinterLayer : PrinterLayer
    {
        /// <summary>
        /// The layer's own list; the constructors copy the supplied layers into it, so the Layer
        /// objects are shared with the caller but the list is not.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private Collection<Layer> layers = null;

        [Obfuscation(Exclude = true)]
        private RectangleShape mapExtent = null;

        [Obfuscation(Exclude = true)]
        private GeographyUnit mapUnit;

        /// <summary>
        /// PNG rendering of the layers produced by GetCacheImage, returned unchanged while it is
        /// non-null.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private GeoImage mapImageCache = null;

        /// <summary>
        /// Copy of mapExtent taken at the end of each DrawCore; it is null until the first draw, so
        /// the first draw never clears the cache.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private RectangleShape lastmapExtent = null;

        /// <summary>
        /// No constructor sets this, so it holds the enum's default value until DrawingMode is
        /// assigned.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private MapPrinterDrawingMode drawingMode;

        /// <summary>
        /// Initializes a new instace of the MapPrinterLayer class.
        /// </summary>
        public MapPrinterLayer() : this(new Collection<Layer>(), new RectangleShape(), GeographyUnit.Unknown)
        {
            layers = new Collection<Layer>();
            mapExtent = new RectangleShape();
        }

        /// <summary>
        /// Initializes a new instance of the MapPrinterLayer class with the specified layers, map extent and mapUnit
        /// </summary>
        /// <param name="layers">The layers to be drawn onto the map</param>
        /// <param name="mapExtent">The extent of the current map</param>
        /// <param name="mapUnit">The GeographyUnit of the current map</param>
        public MapPrinterLayer(IEnumerable<Layer> layers, RectangleShape mapExtent, GeographyUnit mapUnit)
        {
            // Copying into a new collection means later changes to the caller's sequence do not
            // alter this layer's list; a null layers argument throws in the foreach.
            this.layers = new Collection<Layer>();
            foreach (Layer layer in layers)
            {
                this.layers.Add(layer);
            }
            this.mapExtent = mapExtent;
            this.mapUnit = mapUnit;
        }

        /// <summary>
        /// Gets or sets the extent of the map.
        /// </summary>
        public RectangleShape MapExtent
        {
            get { return mapExtent; }
            set { mapExtent = value; }
        }

        /// <summary>
        /// Gets the layers to be drawn onto the map.
        /// </summary>
        public Collection<Layer> Layers
        {
            get { return layers; }
        }

        /// <summary>
        /// Gets or sets the GeographyUnit of the map.
        /// </summary>
        public GeographyUnit MapUnit
        {
            get { return mapUnit; }
            set { mapUnit = value; }
        }

        /// <summary>
        /// Gets or sets the MapPrinterDrawingMode of the map.
        /// </summary>
        public MapPrinterDrawingMode DrawingMode
        {
            get { return drawingMode; }
            set { drawingMode = value; }
        }

        /// <summary>
        /// Opens the MapPrinterLayer and its layers.
        /// </summary>
        protected override void OpenCore()
        {
            foreach (Layer layer in layers)
            {
                layer.Open();
            }
            base.OpenCore();
        }

        /// <summary>
        /// Closes the MapPrinterLayer.
        /// </summary>
        protected override void CloseCore()
        {
            foreach (Layer layer in layers)
            {
                layer.Close();
            }
            base.CloseCore();
        }

        /// <summary>
        /// Draws the MapPrinterLayer onto the specified canvas.
        /// </summary>
        /// <param name="canvas">The canvas to draw on.</param>
        /// <param name="labelsInAllLayers">The labels drawn in all layers.</param>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            Validators.CheckGeographyUnitIsValid(MapUnit, "MapUnit");

            // Page-space rectangle of this printer layer; the mask, pixel size and clip are all
            // derived from it.
            RectangleShape backgroundMaskWorldExtent = GetBoundingBox();
            // Deep copies let the mask be split into two passes without changing BackgroundMask.
            // This copy, with a zero-width outline, draws only the fill under the map; insideBkg,
            // with a transparent fill, draws only the outline on top at the end.
            AreaStyle outlineBkg = BackgroundMask.CloneDeep() as AreaStyle;
            outlineBkg.OutlinePen.Width = 0.0f;
            AreaStyle insideBkg = BackgroundMask.CloneDeep() as AreaStyle;
            insideBkg.FillSolidBrush.Color = GeoColor.StandardColors.Transparent;
            outlineBkg.Draw(new BaseShape[] { backgroundMaskWorldExtent }, canvas, new Collection<SimpleCandidate>(), labelsInAllLayers);
            if (lastmapExtent != null)
            {
                // Uses exact coordinate comparison: any change to either corner of mapExtent, or
                // IsDrawing being true, drops the cached image so GetCacheImage renders again. A
                // change to the layer list or page size alone keeps the old image.
                if (lastmapExtent.UpperLeftPoint.X != mapExtent.UpperLeftPoint.X || lastmapExtent.UpperLeftPoint.Y != mapExtent.UpperLeftPoint.Y
                    || lastmapExtent.LowerRightPoint.X != mapExtent.LowerRightPoint.X || lastmapExtent.LowerRightPoint.Y != mapExtent.LowerRightPoint.Y || IsDrawing)
                {
                    mapImageCache = null;
                }
            }

            RectangleShape adjustedWorldExtent = ExtentHelper.GetDrawingExtent(mapExtent, (float)backgroundMaskWorldExtent.Width, (float)backgroundMaskWorldExtent.Height);
            PageGeoCanvas pageGeoCanvas = new PageGeoCanvas(new RectangleShape(0, backgroundMaskWorldExtent.Height, backgroundMaskWorldExtent.Width, 0), backgroundMaskWorldExtent);

            // Pixel size of the rectangle on the target canvas, taken as its share of the canvas
            // world extent times the canvas pixel size. For example, a rectangle 200 units wide on
            // a canvas showing 800 units across 1600 pixels gives 400 pixels.
            double width = (backgroundMaskWorldExtent.Width / canvas.CurrentWorldExtent.Width) * canvas.Width;
            double height = (backgroundMaskWorldExtent.Height / canvas.CurrentWorldExtent.Height) * canvas.Height;

            // A GdiPlusGeoCanvas target always takes the cached-bitmap path, whatever DrawingMode
            // says.
            if ((drawingMode == MapPrinterDrawingMode.Raster) || canvas is GdiPlusGeoCanvas)
            {
                GeoImage mapBackgroundImage = GetCacheImage(pageGeoCanvas, canvas.MapUnit, adjustedWorldExtent, labelsInAllLayers, width, height);
                pageGeoCanvas.BeginDrawing(canvas, adjustedWorldExtent, mapUnit);
                // The image is placed at the centre of the adjusted extent and stretched to the
                // rectangle's width and height.
                pageGeoCanvas.DrawWorldImage(mapBackgroundImage, adjustedWorldExtent.GetCenterPoint().X, adjustedWorldExtent.GetCenterPoint().Y, (float)backgroundMaskWorldExtent.Width, (float)backgroundMaskWorldExtent.Height, DrawingLevel.LevelOne);
                pageGeoCanvas.EndDrawing();
            }
            else
            {
                double lineOffsetLength0 = 0;
                if (BackgroundMask.OutlinePen != null)
                {
                    // The clip is widened on every side by half the outline pen width, converted
                    // to world units, so the map reaches under the inner half of the outline drawn
                    // later. For example, a 4-pixel pen on 800 units across 1600 pixels adds 1
                    // unit per side.
                    float offsetDistance0 = BackgroundMask.OutlinePen.Width / 2;
                    lineOffsetLength0 = offsetDistance0 * canvas.CurrentWorldExtent.Width / canvas.Width;
                }             

                canvas.ClippingArea = new RectangleShape(backgroundMaskWorldExtent.UpperLeftPoint.X - lineOffsetLength0, backgroundMaskWorldExtent.UpperLeftPoint.Y + lineOffsetLength0, backgroundMaskWorldExtent.LowerRightPoint.X + lineOffsetLength0, backgroundMaskWorldExtent.LowerRightPoint.Y - lineOffsetLength0);
                pageGeoCanvas.BeginDrawing(canvas, adjustedWorldExtent, mapUnit);

                // On this path each layer is opened and closed around its own draw, which leaves
                // it closed afterwards even if OpenCore had opened it.
                foreach (Layer layer in layers)
                {
                    layer.Open();
                    layer.Draw(pageGeoCanvas, labelsInAllLayers);
                    layer.Close();
                }

                // Clearing the clip keeps the outline drawn next from being clipped.
                canvas.ClippingArea = null;
            }
            // Stores a new rectangle with copied coordinates, so changing mapExtent's points in
            // place is still seen as a change on the next draw.
            lastmapExtent = new RectangleShape(mapExtent.UpperLeftPoint.X, mapExtent.UpperLeftPoint.Y, mapExtent.LowerRightPoint.X, mapExtent.LowerRightPoint.Y);
            insideBkg.Draw(new BaseShape[] { backgroundMaskWorldExtent }, canvas, new Collection<SimpleCandidate>(), labelsInAllLayers);
        }

        /// <summary>
        /// 清理缓存
        /// </summary>
        private void ClearCache()
        {
            if (mapImageCache != null)
            {
                mapImageCache.Dispose();
                mapImageCache = null;
            }
        }

        /// <summary>
        /// 获取地图缓存图片
        /// </summary>
        private GeoImage GetCacheImage(PageGeoCanvas pageGeoCanvas, GeographyUnit unit, RectangleShape adjustedWorldExtent, Collection<SimpleCandidate> labelsInAllLayers, double width, double height)
        {
            RectangleShape backgroundMaskWorldExtent = GetBoundingBox();
            // Renders only when no image is cached; otherwise the size and extent arguments are
            // ignored and the stored image is returned.
            if (mapImageCache == null)
            {
                // Math.Ceiling rounds the pixel size up, so 400.2 by 300.0 gives a 401 by 300
                // bitmap.
                Bitmap bitmapImage = new Bitmap((int)Math.Ceiling(width), (int)Math.Ceiling(height));
                GdiPlusGeoCanvas tempGeoCanvas = new GdiPlusGeoCanvas();
                tempGeoCanvas.BeginDrawing(bitmapImage, backgroundMaskWorldExtent, unit);
                pageGeoCanvas.BeginDrawing(tempGeoCanvas, adjustedWorldExtent, mapUnit);

                foreach (Layer layer in layers)
                {
                    // Layers that are not open are opened here and left open.
                    if (!layer.IsOpen) layer.Open();
                    tempGeoCanvas.Flush();
                    layer.Draw(pageGeoCanvas, labelsInAllLayers);
                }
                pageGeoCanvas.EndDrawing(); 
                tempGeoCanvas.EndDrawing();

                // The bitmap is encoded as PNG in memory and wrapped in a GeoImage, which becomes
                // the cache.
                MemoryStream memoryStream = new MemoryStream();
                bitmapImage.Save(memoryStream, ImageFormat.Png);
                mapImageCache = new GeoImage(memoryStream);
            }

            return mapImageCache;
        }
    }
}
