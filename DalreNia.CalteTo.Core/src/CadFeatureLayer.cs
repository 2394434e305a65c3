namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// A layer representing cad features.
	/// </summary>
	[System.Serializable]
    public class CadFeatureLayer : FeatureLayer
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        private CadStylingType stylingType;
        /// <summary>
        /// Built on the first default-styled draw and then kept. It holds feature ids rather than
        /// features.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private GisSharpBlog.NetTopologySuite.Index.Strtree.STRtree rTree;
        /// <summary>
        /// Maps a feature id to its feature and style. Every id put into the tree must be a key
        /// here, because query results are looked up in this map.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<Feature, Style>> featuresDics;

        /// <summary>
        /// Initializes a new instance of the <see cref="CadFeatureLayer"/> class.
        /// </summary>
        public CadFeatureLayer()
            : this(string.Empty, CadStylingType.Default)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CadFeatureLayer"/> class.
        /// </summary>
        /// <param name="cadPathFilename">The CAD file path.</param>
        public CadFeatureLayer(string cadPathFilename)
            : this(cadPathFilename, CadStylingType.Default)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CadFeatureLayer"/> class.
        /// </summary>
        /// <param name="cadPathFilename">The CAD file path.</param>
        /// <param name="cadStylingType">The CAD style type.</param>
        public CadFeatureLayer(string cadPathFilename, CadStylingType cadStylingType)
        {
            this.FeatureSource = new CadFeatureSource(cadPathFilename);
            stylingType = cadStylingType;
            rTree = null;
            featuresDics = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<Feature, Style>>();
        }

        /// <summary>
        /// Gets or sets a value indicating the <see cref="CadStylingType"/>.
        /// </summary>
        /// <value>The styling type.</value>
        public CadStylingType StylingType
        {
            get { return stylingType; }
            set { stylingType = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="CadFeatureLayer"/> has bounding box.
        /// </summary>
        /// <value>
        ///     <c>true</c> if has bounding box; otherwise, <c>false</c>.
        /// </value>
        public override bool HasBoundingBox
        {
            get { return true; }
        }

        /// <summary>
        /// Draws the core.
        /// </summary>
        /// <param name="canvas">The canvas.</param>
        /// <param name="labelsInAllLayers">The labels in all layers.</param>
        protected override void DrawCore(GeoCanvas canvas, System.Collections.ObjectModel.Collection<SimpleCandidate> labelsInAllLayers)
        {
            // With default styling, each feature is drawn with the style the CAD source gave it.
            // Any other styling type goes to the base layer drawing.
            if (stylingType == CadStylingType.Default)
            {
                // Feature styles are read once. Later draws reuse the same tree and map.
                if (rTree == null)
                {
                    System.Collections.Generic.Dictionary<Feature, Style> cadFeatureStyles = ((CadFeatureSource)FeatureSource).GetCadFeatureStyles();
                    rTree = BuildRTree(cadFeatureStyles);
                }

                RectangleShape bound = canvas.CurrentWorldExtent;
                // The envelope takes x-min, x-max, y-min, y-max. The upper-left and lower-right
                // corners supply these in that order.
                NetTopologySuite.Geometries.Envelope envelope = new NetTopologySuite.Geometries.Envelope(bound.UpperLeftPoint.X,
                    bound.LowerRightPoint.X, bound.UpperLeftPoint.Y, bound.LowerRightPoint.Y);

                // Returns the ids whose bounding boxes intersect the view. A feature's box can
                // meet the view while its shape lies outside it.
                System.Collections.ArrayList queryResultKeys = (System.Collections.ArrayList)rTree.Query(envelope);
                System.Collections.Generic.KeyValuePair<Feature, Style> featureStylePair;
                foreach (string key in queryResultKeys)
                {
                    featureStylePair = featuresDics[key];
                    // Each feature is drawn on its own with its own style. It gets a fresh, empty
                    // label collection for this call.
                    featureStylePair.Value.Draw(new System.Collections.ObjectModel.Collection<Feature> { featureStylePair.Key }, canvas, new System.Collections.ObjectModel.Collection<SimpleCandidate>(), labelsInAllLayers);
                }
            }
            else
            {
                base.DrawCore(canvas, labelsInAllLayers);
            }
        }

        private GisSharpBlog.NetTopologySuite.Index.Strtree.STRtree BuildRTree(System.Collections.Generic.Dictionary<Feature, Style> cadFeatureStyles)
        {
            GisSharpBlog.NetTopologySuite.Index.Strtree.STRtree strTree = new GisSharpBlog.NetTopologySuite.Index.Strtree.STRtree();
            foreach (System.Collections.Generic.KeyValuePair<Feature, Style> featureStylingPair in cadFeatureStyles)
            {
                // Dictionary.Add throws on a repeated key, so feature ids must be unique.
                featuresDics.Add(featureStylingPair.Key.Id, featureStylingPair);
                RectangleShape rect = featureStylingPair.Key.GetBoundingBox();
                NetTopologySuite.Geometries.Envelope envelope = new NetTopologySuite.Geometries.Envelope(rect.UpperLeftPoint.X,
                     rect.LowerRightPoint.X, rect.UpperLeftPoint.Y, rect.LowerRightPoint.Y);
                // Only the id is stored in the tree. The feature and style are fetched from
                // featuresDics at draw time.
                strTree.Insert(envelope, featureStylingPair.Key.Id);
            }

            // Build fixes the tree's structure. No inserts are accepted after it.
            strTree.Build();
            return strTree;
        }
    }
}
