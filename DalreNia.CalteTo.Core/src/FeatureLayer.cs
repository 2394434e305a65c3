using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A layer that draws the features of a FeatureSource with the styles of the zoom level that
    /// matches the map scale. The derived layers set FeatureSource in their constructors. Opening
    /// the layer opens its feature source; QueryTools and EditTools query and edit it.
    /// </summary>
    /// <remarks>
    /// Drawing fetches the features once for each distinct set of style filters (the filters of
    /// the styles joined with FeatureSource.FilterSeparator), from the canvas extent grown by
    /// DrawingMarginPercentage, and draws each style with the features of its filters.
    /// </remarks>
    [Serializable]
    public abstract class FeatureLayer : Layer
    {
        [Obfuscation(Exclude = true)]
        private FeatureSource featureSource;
        [Obfuscation(Exclude = true)]
        private ZoomLevelSet zoomLevelSet;
        [Obfuscation(Exclude = true)]
        private DrawingQuality drawingQuality;
        [Obfuscation(Exclude = true)]
        private double drawingMarginPercentage;
        [Obfuscation(Exclude = true)]
        private WrappingMode wrappingMode;
        [Obfuscation(Exclude = true)]
        private RectangleShape wrappingExtent;
        [Obfuscation(Exclude = true)]
        private QueryTools queryTools;
        [Obfuscation(Exclude = true)]
        private EditTools editTools;

        [NonSerialized]
        private EventHandler<DrawingFeaturesEventArgs> drawingFeatures;

        /// <summary>
        /// Occurs before a group of features is drawn; handlers may change the features to draw.
        /// </summary>
        public event EventHandler<DrawingFeaturesEventArgs> DrawingFeatures
        {
            add { drawingFeatures += value; }
            remove { drawingFeatures -= value; }
        }

        protected FeatureLayer()
        {
            zoomLevelSet = new ZoomLevelSet();
            drawingQuality = DrawingQuality.Default;
            drawingMarginPercentage = 50;
            wrappingMode = WrappingMode.None;
            wrappingExtent = new RectangleShape(-180, 90, 180, -90);
            queryTools = new QueryTools(this);
            editTools = new EditTools(this);
        }

        /// <summary>
        /// Gets or sets the source of the features this layer draws.
        /// </summary>
        public FeatureSource FeatureSource
        {
            get { return featureSource; }
            set { featureSource = value; }
        }

        /// <summary>
        /// Gets or sets the zoom levels whose styles draw the features.
        /// </summary>
        public ZoomLevelSet ZoomLevelSet
        {
            get { return zoomLevelSet; }
            set { zoomLevelSet = value; }
        }

        /// <summary>
        /// Gets or sets the drawing quality the canvas uses while this layer draws.
        /// </summary>
        public DrawingQuality DrawingQuality
        {
            get { return drawingQuality; }
            set { drawingQuality = value; }
        }

        /// <summary>
        /// Gets or sets by how many percent the canvas extent's width and height grow for fetching
        /// the features to draw, so that symbols and labels of features just outside it still show.
        /// </summary>
        public double DrawingMarginPercentage
        {
            get { return drawingMarginPercentage; }
            set { drawingMarginPercentage = value; }
        }

        /// <summary>
        /// Gets or sets whether the features are drawn again beyond the edges of WrappingExtent.
        /// </summary>
        public WrappingMode WrappingMode
        {
            get { return wrappingMode; }
            set { wrappingMode = value; }
        }

        /// <summary>
        /// Gets or sets the extent of one copy of the world, -180 to 180 degrees unless set.
        /// </summary>
        public RectangleShape WrappingExtent
        {
            get { return wrappingExtent; }
            set { wrappingExtent = value; }
        }

        /// <summary>
        /// Gets the queries on this layer's features.
        /// </summary>
        public QueryTools QueryTools
        {
            get { return queryTools; }
        }

        /// <summary>
        /// Gets the edits of this layer's features.
        /// </summary>
        public EditTools EditTools
        {
            get { return editTools; }
        }

        /// <summary>
        /// Opens the feature source.
        /// </summary>
        protected override void OpenCore()
        {
            featureSource.Open();
        }

        /// <summary>
        /// Closes the feature source.
        /// </summary>
        protected override void CloseCore()
        {
            featureSource.Close();
        }

        /// <summary>
        /// Gets the bounding box of the feature source's features.
        /// </summary>
        protected override RectangleShape GetBoundingBoxCore()
        {
            return featureSource.GetBoundingBox();
        }

        /// <summary>
        /// Draws the features in the canvas extent, grown by DrawingMarginPercentage, with the
        /// styles of the zoom level for the canvas scale; draws nothing when no zoom level has
        /// styles for it.
        /// </summary>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            Validators.CheckParameterIsNotNull(canvas, "canvas");
            Validators.CheckParameterIsNotNull(labelsInAllLayers, "labelsInAllLayers");
            Validators.CheckGeoCanvasIsInDrawing(canvas.IsDrawing);
            Validators.CheckLayerIsOpened(IsOpen);
            Validators.CheckFeatureSourceIsOpen(featureSource.IsOpen);

            ZoomLevel currentZoomLevel = zoomLevelSet.GetZoomLevelForDrawing(canvas.CurrentWorldExtent, canvas.Width, canvas.MapUnit, canvas.Dpi);
            if (currentZoomLevel == null)
            {
                return;
            }

            DrawingQuality currentDrawingQuality = canvas.DrawingQuality;
            canvas.DrawingQuality = drawingQuality;
            featureSource.DrawingProgressChanged += FeatureSource_DrawingProgressChanged;
            try
            {
                Collection<string> filters = GetFiltersFromZoomLevel(currentZoomLevel);
                Collection<string> columnNames = currentZoomLevel.GetRequiredColumnNames();
                RectangleShape extent = GetMarginExtent(canvas.CurrentWorldExtent);

                Dictionary<string, Collection<Feature>> featuresWithStyleFilters = GetFeaturesForDrawingWithStyleFilters(canvas, featureSource, filters, columnNames, extent, currentZoomLevel);
                DrawFeaturesWithStyleFilters(canvas, featuresWithStyleFilters, labelsInAllLayers, currentZoomLevel, extent);
            }
            finally
            {
                canvas.DrawingQuality = currentDrawingQuality;
                featureSource.DrawingProgressChanged -= FeatureSource_DrawingProgressChanged;
            }
        }

        /// <summary>
        /// Gets the distinct filter keys of the zoom level's styles: each style's filters joined
        /// with FeatureSource.FilterSeparator, an empty string for a style without filters.
        /// </summary>
        protected Collection<string> GetFiltersFromZoomLevel(ZoomLevel zoomLevel)
        {
            Collection<string> filters = new Collection<string>();
            if (zoomLevel != null)
            {
                foreach (Style style in zoomLevel.GetStylesForDrawing())
                {
                    string key = GetFilterKey(style);
                    if (!filters.Contains(key))
                    {
                        filters.Add(key);
                    }
                }
            }
            return filters;
        }

        /// <summary>
        /// Gets the features for drawing in the extent once for each filter key, keyed by it.
        /// </summary>
        protected Dictionary<string, Collection<Feature>> GetFeaturesForDrawingWithStyleFilters(GeoCanvas canvas, FeatureSource featureSource, IEnumerable<string> filters, Collection<string> columnNames, RectangleShape drawingExtent, ZoomLevel zoomLevel)
        {
            Dictionary<string, Collection<Feature>> result = new Dictionary<string, Collection<Feature>>();
            foreach (string key in filters)
            {
                if (!result.ContainsKey(key))
                {
                    result.Add(key, featureSource.GetFeaturesForDrawing(drawingExtent, canvas.Width, canvas.Height, columnNames, SplitFilterKey(key)));
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the features with the ids once for each filter key, keyed by it.
        /// </summary>
        protected Dictionary<string, Collection<Feature>> GetFeaturesByIdsWithStyleFilters(FeatureSource featureSource, IEnumerable<string> ids, IEnumerable<string> filters, Collection<string> columnNames, RectangleShape drawingExtent, ZoomLevel zoomLevel)
        {
            Dictionary<string, Collection<Feature>> result = new Dictionary<string, Collection<Feature>>();
            foreach (string key in filters)
            {
                if (!result.ContainsKey(key))
                {
                    result.Add(key, featureSource.GetFeaturesByIds(ids, columnNames, SplitFilterKey(key)));
                }
            }
            return result;
        }

        /// <summary>
        /// Draws each style of the zoom level, in its order, with the features fetched for the
        /// style's filters, after raising DrawingFeatures once for each group of features. The
        /// labels of this layer are kept apart from those of all layers; the text styles add each
        /// label they draw to both.
        /// </summary>
        protected void DrawFeaturesWithStyleFilters(GeoCanvas canvas, Dictionary<string, Collection<Feature>> featuresWithStyleFilters, Collection<SimpleCandidate> labelsInAllLayers, ZoomLevel zoomLevel, RectangleShape drawingExtent)
        {
            foreach (Collection<Feature> features in featuresWithStyleFilters.Values)
            {
                OnDrawingFeatures(new DrawingFeaturesEventArgs(features));
            }

            Collection<SimpleCandidate> labelsInThisLayer = new Collection<SimpleCandidate>();
            foreach (Style style in zoomLevel.GetStylesForDrawing())
            {
                Collection<Feature> features;
                if (featuresWithStyleFilters.TryGetValue(GetFilterKey(style), out features) && features.Count > 0)
                {
                    ZoomLevel styleZoomLevel = new ZoomLevel(zoomLevel.Scale);
                    styleZoomLevel.CustomStyles.Add(style);
                    styleZoomLevel.Draw(canvas, features, labelsInThisLayer, labelsInAllLayers);
                }
            }
        }

        /// <summary>
        /// Raises the DrawingFeatures event.
        /// </summary>
        protected virtual void OnDrawingFeatures(DrawingFeaturesEventArgs e)
        {
            EventHandler<DrawingFeaturesEventArgs> handler = drawingFeatures;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private RectangleShape GetMarginExtent(RectangleShape worldExtent)
        {
            RectangleShape extent = (RectangleShape)worldExtent.CloneDeep();
            extent.ScaleUp(drawingMarginPercentage);
            return extent;
        }

        private static string GetFilterKey(Style style)
        {
            return string.Join(FeatureSource.FilterSeparator, style.Filters);
        }

        private static string[] SplitFilterKey(string key)
        {
            return key.Length == 0 ? new string[0] : key.Split(new[] { FeatureSource.FilterSeparator }, StringSplitOptions.None);
        }

        private void FeatureSource_DrawingProgressChanged(object sender, DrawingProgressChangedEventArgs e)
        {
            OnDrawingProgressChanged(e);
        }
    }
}
