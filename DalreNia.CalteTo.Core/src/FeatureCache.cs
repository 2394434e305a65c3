using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Keeps the features a feature source returned for drawing, by the extent they were read for,
    /// so that a later draw of the same or a smaller extent reads them from memory. Inactive by
    /// default.
    /// </summary>
    [Serializable]
    public class FeatureCache
    {
        private bool isActive;
        private List<KeyValuePair<RectangleShape, Collection<Feature>>> cachedExtents;

        public FeatureCache()
        {
            cachedExtents = new List<KeyValuePair<RectangleShape, Collection<Feature>>>();
        }

        /// <summary>
        /// Gets or sets whether the feature source uses this cache.
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }

        /// <summary>
        /// Stores the features read for an extent.
        /// </summary>
        public void Add(RectangleShape boundingBox, Collection<Feature> features)
        {
            Validators.CheckParameterIsNotNull(boundingBox, "boundingBox");
            Validators.CheckParameterIsNotNull(features, "features");

            RectangleShape extent = new RectangleShape(boundingBox.UpperLeftPoint.X, boundingBox.UpperLeftPoint.Y, boundingBox.LowerRightPoint.X, boundingBox.LowerRightPoint.Y);
            cachedExtents.Add(new KeyValuePair<RectangleShape, Collection<Feature>>(extent, new Collection<Feature>(new List<Feature>(features))));
        }

        /// <summary>
        /// Returns the cached features that touch the bounding box, taken from the first cached
        /// extent that contains it; an empty collection when no cached extent contains it.
        /// </summary>
        public Collection<Feature> GetFeatures(RectangleShape boundingBox)
        {
            Validators.CheckParameterIsNotNull(boundingBox, "boundingBox");

            Collection<Feature> result = new Collection<Feature>();
            foreach (KeyValuePair<RectangleShape, Collection<Feature>> cachedExtent in cachedExtents)
            {
                if (cachedExtent.Key.Contains(boundingBox))
                {
                    foreach (Feature feature in cachedExtent.Value)
                    {
                        if (!boundingBox.IsDisjointed(feature.GetBoundingBox()))
                        {
                            result.Add(feature);
                        }
                    }
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Drops every cached extent.
        /// </summary>
        public void Clear()
        {
            cachedExtents.Clear();
        }
    }
}
