using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides the event args for the event of applying the filters.
    /// </summary>
    public class ApplyingFiltersFeatureSourceEventArgs : EventArgs
    {
        /// <summary>
        /// Starts false and nothing in this class resets it, so a value set by a handler stays on
        /// this instance.
        /// </summary>
        private bool cancel;
        private string linkExpression;
        private Collection<Feature> features;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplyingFiltersFeatureSourceEventArgs"/> class.
        /// </summary>
        public ApplyingFiltersFeatureSourceEventArgs()
            : this(string.Empty, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplyingFiltersFeatureSourceEventArgs"/> class.
        /// </summary>
        public ApplyingFiltersFeatureSourceEventArgs(string linkExpression, IEnumerable<Feature> features)
        {
            this.linkExpression = linkExpression;
            // The features are copied into a fresh collection, so Features is never null and later
            // changes to the passed sequence are not seen. A null sequence gives an empty
            // collection.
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
        /// Gets or sets the link expression
        /// </summary>
        public string LinkExpression
        {
            get { return linkExpression; }
            set { linkExpression = value; }
        }

        /// <summary>
        /// Gets or sets a bool value, whether to cancel the operation or not
        /// </summary>
        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }

        /// <summary>
        /// Gets the feature collection
        /// </summary>
        public Collection<Feature> Features
        {
            // There is no setter, so handlers change the result by editing this collection in
            // place.
            get { return features; }
        }
    }
}
