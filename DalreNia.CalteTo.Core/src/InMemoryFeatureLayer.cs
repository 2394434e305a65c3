using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// FeatureLayer that stores the features in a memory table.
    /// </summary>
    [Serializable]
    public class InMemoryFeatureLayer : FeatureLayer
    {
        private const string internalFeaturesObsoleteMessage = "You are bypassing the automatic spatial indexing if the modify, add or delete. You need to call BuildIndex method later.";

        /// <summary>
        /// Initializes a new instance of the <see cref="InMemoryFeatureLayer"/> class.
        /// </summary>
        public InMemoryFeatureLayer()
            : this(new FeatureSourceColumn[0], new Feature[0])
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InMemoryFeatureLayer"/> class.
        /// </summary>
        /// <param name="featureSourceColumns">The feature source columns.</param>
        /// <param name="features">The features.</param>
        public InMemoryFeatureLayer(IEnumerable<FeatureSourceColumn> featureSourceColumns, IEnumerable<Feature> features)
        {
            // Every constructor installs an InMemoryFeatureSource, and the members below cast
            // FeatureSource back to it, so assigning another source type makes them throw
            // InvalidCastException.
            FeatureSource = new InMemoryFeatureSource(featureSourceColumns, features);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InMemoryFeatureLayer"/> class.
        /// </summary>
        /// <param name="featureSourceColumns">The feature source columns.</param>
        /// <param name="shapes">The shapes.</param>
        public InMemoryFeatureLayer(IEnumerable<FeatureSourceColumn> featureSourceColumns, IEnumerable<BaseShape> shapes)
        {
            // Only shapes is checked here; featureSourceColumns is passed on unchecked.
            Validators.CheckParameterIsNotNull(shapes, "shapes");

            Collection<Feature> features = new Collection<Feature>();
            // Each shape becomes a new Feature, in the order given; an empty sequence yields a
            // layer with no features.
            foreach (BaseShape baseShape in shapes)
            {
                features.Add(new Feature(baseShape));
            }
            FeatureSource = new InMemoryFeatureSource(featureSourceColumns, features);
        }

        /// <summary>
        /// Gets the column collection.
        /// </summary>
        public Collection<FeatureSourceColumn> Columns
        {
            get { return ((InMemoryFeatureSource)FeatureSource).GetColumns(); }
        }

        /// <summary>
        /// Gets the all internally stored features.
        /// </summary>        
        public GeoCollection<Feature> InternalFeatures
        {
            // This returns the source's own collection, so edits through it act on the stored
            // features directly.
            get { return ((InMemoryFeatureSource)FeatureSource).InternalFeatures; }
        }

        /// <summary>
        /// Retrieves the columns of the feature layer.
        /// </summary>
        /// <returns>A collection of feature source columns.</returns>
        public Collection<FeatureSourceColumn> GetColumns()
        {
            return ((InMemoryFeatureSource)FeatureSource).GetColumns();
        }

        /// <summary>
        /// Gets a value indicating whether this feature layer can return a bounding box.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has bounding box; otherwise, <c>false</c>.
        /// </value>
        public override bool HasBoundingBox
        {
            // Always true for this layer, even when it holds no features.
            get { return true; }
        }

        /// <summary>
        /// Opens the feature layer.
        /// </summary>
        protected override void OpenCore()
        {
            // The base open runs first, then the projection is opened only if one is set and not
            // already open, so a second open does not reopen it.
            base.OpenCore();

            if (FeatureSource.Projection != null && !FeatureSource.Projection.IsOpen)
            {
                FeatureSource.Projection.Open();
            }
        }

        /// <summary>
        /// Rebuilds the spatial index.
        /// </summary>
        public void BuildIndex()
        {
            ((InMemoryFeatureSource)FeatureSource).BuildIndex();
        }

        /// <summary>
        /// Clears this features from this source.
        /// </summary>
        public void Clear()
        {
            ((InMemoryFeatureSource)FeatureSource).Clear();
        }
    }
}
