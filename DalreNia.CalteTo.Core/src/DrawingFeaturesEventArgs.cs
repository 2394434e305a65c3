using System;
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides the features to be drawn.
    /// </summary>

    [Serializable]
    public class DrawingFeaturesEventArgs : EventArgs
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        private Collection<Feature> featuresToDraw;

        /// <summary>
        /// Initializes a new instance of the <see cref="DrawingFeaturesEventArgs" /> class.
        /// </summary>
        public DrawingFeaturesEventArgs()
            : this(new Collection<Feature>())
        {
            featuresToDraw = new Collection<Feature>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DrawingFeaturesEventArgs" /> class.
        /// </summary>
        /// <param name="featuresToDraw">The features to draw.</param>
        public DrawingFeaturesEventArgs(Collection<Feature> featuresToDraw)
        {
            // The caller's collection is kept by reference, not copied, so handlers that add or
            // remove features change that same list; null is stored as given.
            this.featuresToDraw = featuresToDraw;
        }

        /// <summary>
        /// Gets a Collection&lt;Feature&gt; of features to be drawn.
        /// </summary>
        public Collection<Feature> FeaturesToDraw
        {
            get { return featuresToDraw; }
        }
    }
}
