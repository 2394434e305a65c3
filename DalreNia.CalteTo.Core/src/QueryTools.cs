/*
 * Answers each query by passing it straight to the FeatureSource of the layer given at
 * construction, and keeps no state and adds no checks of its own.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The queries of a feature layer, answered by its feature source, which must be open.
    /// </summary>
    [Serializable]
    public class QueryTools
    {
        [Obfuscation(Exclude = true)]
        private FeatureLayer featureLayer;

        public QueryTools(FeatureLayer featureLayer)
        {
            // Only the layer is kept, and its FeatureSource is read on every call, so a source
            // swapped on the layer later is the one that gets queried.
            this.featureLayer = featureLayer;
        }

        public Feature GetFeatureById(string id, IEnumerable<string> returningColumnNames)
        {
            return featureLayer.FeatureSource.GetFeatureById(id, returningColumnNames);
        }

        /// <summary>
        /// Same lookup, with the columns chosen by a ReturningColumnsType instead of a list of
        /// names.
        /// </summary>
        public Feature GetFeatureById(string id, ReturningColumnsType returningColumnNamesType)
        {
            return featureLayer.FeatureSource.GetFeatureById(id, returningColumnNamesType);
        }

        public Collection<FeatureSourceColumn> GetColumns()
        {
            return featureLayer.FeatureSource.GetColumns();
        }

        public int GetCount()
        {
            return featureLayer.FeatureSource.GetCount();
        }

        public RectangleShape GetBoundingBoxById(string id)
        {
            return featureLayer.FeatureSource.GetBoundingBoxById(id);
        }
    }
}
