using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The edits of a feature layer, made in a transaction of its feature source, which must be
    /// open.
    /// </summary>
    [Serializable]
    public class EditTools
    {
        [Obfuscation(Exclude = true)]
        private FeatureLayer featureLayer;

        public EditTools(FeatureLayer featureLayer)
        {
            this.featureLayer = featureLayer;
        }

        public void BeginTransaction()
        {
            featureLayer.FeatureSource.BeginTransaction();
        }

        /// <summary>
        /// Adds the feature in the transaction and returns its id.
        /// </summary>
        public string Add(Feature feature)
        {
            return featureLayer.FeatureSource.AddFeature(feature);
        }

        public TransactionResult CommitTransaction()
        {
            return featureLayer.FeatureSource.CommitTransaction();
        }
    }
}
