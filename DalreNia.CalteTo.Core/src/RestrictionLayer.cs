using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The class represents a layer that lets users define specific areas either to show something or not show anything.
    /// </summary>
    [Serializable]
    public class RestrictionLayer : Layer
    {
        [Obfuscation(Exclude = true)]
        private GeoCollection<Style> customStyles;
        [Obfuscation(Exclude = true)]
        private Style defaultStyle;
        [Obfuscation(Exclude = true)]
        private double lowerScale;
        [Obfuscation(Exclude = true)]
        private RestrictionMode restrictionMode;
        [Obfuscation(Exclude = true)]
        private RestrictionStyle restrictionStyle;
        [Obfuscation(Exclude = true)]
        private double upperScale;

        [Obfuscation(Exclude = true)]
        private GeoCollection<AreaBaseShape> zones;

        /// <summary>
        /// Initializes a new instance of the RestrictionLayer class. By default, it hides all of the zones.
        /// </summary>
        public RestrictionLayer() : this(new AreaBaseShape[0], RestrictionMode.HideZones, double.MaxValue, double.MinValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the RestrictionLayer class with a specified collection of zones and defaults to hide all of the zones.
        /// </summary>
        /// <param name="zones">The specific collection of zones for the restriction layer.</param>
        public RestrictionLayer(IEnumerable<AreaBaseShape> zones) : this(zones, RestrictionMode.HideZones, double.MaxValue, double.MinValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the RestrictionLayer class with a specified collection of zones and a specified mode.
        /// </summary>
        /// <param name="zones">The specified collection of the zones.</param>
        /// <param name="zonesToShowOrHide">The mode that the restricted layer will be drawn to the map in.</param>
        public RestrictionLayer(IEnumerable<AreaBaseShape> zones, RestrictionMode zonesToShowOrHide) : this(zones, zonesToShowOrHide, double.MaxValue, double.MinValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the RestrictionLayer class with a specified collection of zones, a specified mode and a minimum and maximum scale where the layer will be drawn.
        /// </summary>
        /// <param name="zones">The collection of zones to show or restrict.</param>
        /// <param name="zonesToShowOrHide">Enum specifying the mode of this layer.</param>
        /// <param name="upperScale">The maximum scale to which this layer can be drawn to the map.</param>
        /// <param name="lowerScale">The minimum scale to which this layer can be drawn to the map.</param>
        public RestrictionLayer(IEnumerable<AreaBaseShape> zones, RestrictionMode zonesToShowOrHide, double upperScale, double lowerScale)
        {
            // The zones sequence must not be null. It is enumerated once, and its items go into
            // the layer's own collection, so later changes to the passed sequence do not reach the
            // layer.
            Validators.CheckParameterIsNotNull(zones, "zones");
            // The shorter constructors pass double.MaxValue and double.MinValue, so the range
            // covers every scale and the layer applies at any zoom.
            this.upperScale = upperScale;
            this.lowerScale = lowerScale;
            restrictionMode = zonesToShowOrHide;
            // This is only a starting value, because DrawImage replaces defaultStyle on every draw
            // according to restrictionStyle.
            defaultStyle = GetHatchPattern();
            customStyles = new GeoCollection<Style>();
            this.zones = new GeoCollection<AreaBaseShape>();

            foreach (AreaBaseShape item in zones)
            {
                this.zones.Add(item);
            }
        }

        /// <summary>
        /// Gets or sets the maximum scale this layer is drawn to the map.
        /// </summary>
        public double UpperScale
        {
            get { return upperScale; }
            set { upperScale = value; }
        }

        /// <summary>
        /// Gets or sets the minimum scale to which this layer can be drawn and this layer can be drawn to the map.
        /// </summary>
        public double LowerScale
        {
            get { return lowerScale; }
            set { lowerScale = value; }
        }

        /// <summary>
        /// Gets the collection of custom styles.
        /// </summary>
        public GeoCollection<Style> CustomStyles
        {
            get { return customStyles; }
        }

        /// <summary>
        /// Gets or sets the mode used for this layer.
        /// </summary>
        public RestrictionMode RestrictionMode
        {
            get { return restrictionMode; }
            set { restrictionMode = value; }
        }

        /// <summary>
        /// Gets the zones that will be either restricted or shown.
        /// </summary>
        public GeoCollection<AreaBaseShape> Zones
        {
            get { return zones; }
        }

        /// <summary>
        /// Gets or sets the restriction style of the layer.
        /// </summary>
        public RestrictionStyle RestrictionStyle
        {
            get { return restrictionStyle; }
            set { restrictionStyle = value; }
        }

        /// <summary>
        /// Calculates the minimum bounding box that encloses all of the zones.
        /// </summary>
        /// <returns>The minimum bounding box around all of the zones.</returns>
        protected override RectangleShape GetBoundingBoxCore()
        {
            Validators.CheckLayerIsOpened(IsOpen);

            // If there are no zones, the loop never runs and null is returned.
            RectangleShape boundingBox = null;
            foreach (AreaBaseShape zone in zones)
            {
                if (boundingBox == null)
                {
                    // The first zone's box seeds the result, and each later zone's box is merged
                    // into it with ExpandToInclude.
                    boundingBox = zone.GetBoundingBox();
                }
                else
                {
                    boundingBox.ExpandToInclude(zone.GetBoundingBox());
                }
            }

            return boundingBox;
        }

        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            Validators.CheckParameterIsNotNull(canvas, "canvas");
            Validators.CheckParameterIsNotNull(labelsInAllLayers, "labeledInLayers");
            Validators.CheckGeoCanvasIsInDrawing(canvas.IsDrawing);
            Validators.CheckLayerIsOpened(IsOpen);
            Validators.CheckRestrictionModeIsValid(restrictionMode, "RestrictionMode");
            Validators.CheckRestrictionStyleIsValid(restrictionStyle, "RestrictionStyle");
            Validators.DefaultAndCustomStyleDuplicateForRestrictedLayer(this);

            // Both range checks below include their bounds, so a scale equal to upperScale or
            // lowerScale counts as inside the range.
            double standardScale = ExtentHelper.GetStandardDPIScale(canvas.CurrentWorldExtent, canvas.Width,canvas.MapUnit,canvas.Dpi);

            switch (restrictionMode)
            {
                case RestrictionMode.ShowZones:
                    // In ShowZones mode, outside the scale range the whole extent is covered.
                    // Inside the range, only the part outside the zones is covered.
                    if (standardScale > upperScale || standardScale < lowerScale)
                    {
                        HideTheWholeMap(canvas);
                    }
                    else
                    {
                        ShowZones(canvas);
                    }
                    break;

                case RestrictionMode.HideZones:
                    // In HideZones mode, nothing is drawn outside the scale range, and the zones
                    // are covered inside it.
                    if (standardScale <= upperScale && standardScale >= lowerScale)
                    {
                        HideZones(canvas);
                    }                    
                    break;
            }
        }

        //Shows only the wanted zones
        private void ShowZones(GeoCanvas canvas)
        {
            // This stays null until a zone that does not contain the extent is met. With no zones
            // it stays null and nothing is drawn.
            AreaBaseShape geometry = null;
            foreach (AreaBaseShape area in zones)
            {
                // If one zone holds the whole visible extent, nothing on screen needs covering, so
                // the method returns without drawing.
                if (area.Contains(canvas.CurrentWorldExtent))
                {
                    return;
                }
                else
                {
                    if (geometry == null)
                    {
                        geometry = canvas.CurrentWorldExtent;
                    }

                    // Each zone is subtracted from the running result, so after the loop the
                    // geometry is the extent minus every zone met.
                    geometry = geometry.GetDifference(area);
                }
            }

            if (geometry != null)
            {
                Feature feature = new Feature(geometry);
                DrawImage(new Feature[] { feature }, canvas);
            }
        }

        private void HideTheWholeMap(GeoCanvas canvas)
        {
            Feature feature = new Feature(canvas.CurrentWorldExtent);
            DrawImage(new Feature[] { feature }, canvas);
        }

        private void HideZones(GeoCanvas canvas)
        {
            Collection<Feature> features = new Collection<Feature>();
            foreach (AreaBaseShape area in zones)
            {
                features.Add(new Feature(area));
            }

            // With no zones there is nothing to cover, so no style is asked to draw.
            if (features.Count > 0)
            {
                DrawImage(features, canvas);
            }
        }

        private void DrawImage(IEnumerable<Feature> features, GeoCanvas canvas)
        {
            using (Stream stream = new MemoryStream())
            {
                // The style is chosen on every draw, so a change to RestrictionStyle takes effect
                // on the next draw.
                switch (restrictionStyle)
                {
                    case RestrictionStyle.HatchPattern:
                        defaultStyle = GetHatchPattern();
                        break;

                    case RestrictionStyle.CircleWithSlashImage:
                        // The image is written into the stream that the using block owns, and all
                        // drawing happens inside that block, so the stream is still open while the
                        // style uses the image.
                        Resources.NoData.Save(stream, ImageFormat.Png);
                        defaultStyle = GetCircleWithSlashImage(stream);
                        break;

                    case RestrictionStyle.UseCustomStyles:
                        // Null sends drawing to the custom styles, in collection order. If that
                        // collection is empty, nothing is drawn.
                        defaultStyle = null;
                        break;
                }

                // These are throwaway label collections, so the overlay neither adds labels to the
                // map's label candidates nor is checked against them.
                GeoCollection<SimpleCandidate> tempLabelsInThisLayer = new GeoCollection<SimpleCandidate>();
                GeoCollection<SimpleCandidate> tempLabelsInAllLayers = new GeoCollection<SimpleCandidate>();

                DrawingQuality tempDrawingQuality = canvas.DrawingQuality;
                // The overlay draws at HighSpeed quality, and the caller's setting is put back
                // afterwards.
                canvas.DrawingQuality = DrawingQuality.HighSpeed;

                if (defaultStyle != null)
                {
                    defaultStyle.Draw(features, canvas, tempLabelsInThisLayer, tempLabelsInAllLayers);
                }
                else
                {
                    foreach (Style style in customStyles)
                    {
                        style.Draw(features, canvas, tempLabelsInThisLayer, tempLabelsInAllLayers);
                    }
                }

                canvas.DrawingQuality = tempDrawingQuality;
            }
        }

        private static Style GetCircleWithSlashImage(Stream stream)
        {
            AreaStyle circleWithSlashLineStyle = new AreaStyle();
            GeoImage prohibitedImage = new GeoImage(stream);         
            GeoTextureBrush textureBrush = new GeoTextureBrush(prohibitedImage);
            circleWithSlashLineStyle.Advanced.FillCustomBrush = textureBrush;
            
            return circleWithSlashLineStyle;
        }


        private static Style GetHatchPattern()
        {
            // A new style object is built on each call.
            return AreaStyles.CreateHatchStyle(GeoHatchStyle.Percent80, GeoColor.StandardColors.LightGray, GeoColor.StandardColors.Black, GeoColor.StandardColors.Transparent, 0, LineDashStyle.Solid, 0, 0);
        }
    }
}
