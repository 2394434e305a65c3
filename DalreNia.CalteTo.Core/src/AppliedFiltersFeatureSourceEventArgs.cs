using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides data for the AppliedFilters event, raised after the link expression has run. The
    /// features passed in are copied into Features; handlers change the result through that
    /// collection.
    /// </summary>
    public class AppliedFiltersFeatureSourceEventArgs : EventArgs
    {
        private string linkExpression;
        private Collection<Feature> features;

        public AppliedFiltersFeatureSourceEventArgs()
            : this(string.Empty, null)
        { }

        public AppliedFiltersFeatureSourceEventArgs(string linkExpression, IEnumerable<Feature> features)
        {
            this.linkExpression = linkExpression;
            this.features = new Collection<Feature>();
            if (features != null)
            {
                foreach (Feature item in features)
                {
                    this.features.Add(item);
                }
            }
        }

        /// <summary>
        /// Gets the link expression that was run.
        /// </summary>
        public string LinkExpression
        {
            get { return linkExpression; }
        }

        /// <summary>
        /// Gets the linked features.
        /// </summary>
        public Collection<Feature> Features
        {
            get { return features; }
        }
    }
}
