using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Strtree;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A feature source that keeps its features in memory, in InternalFeatures, keyed and in
    /// order. It is editable through transactions.
    /// </summary>
    /// <remarks>
    /// The features returned carry all of their own column values, declared as columns or not.
    /// BuildIndex puts the features in a spatial index for bounding box queries. A commit keeps a
    /// built index up to date; a change made straight through InternalFeatures bypasses it, and
    /// bounding box queries then scan every feature until BuildIndex is called again.
    /// </remarks>
    [Serializable]
    public class InMemoryFeatureSource : FeatureSource
    {
        private Collection<FeatureSourceColumn> columns;
        private GeoCollection<Feature> internalFeatures;
        [NonSerialized]
        private STRtree<Feature> spatialIndex;
        [NonSerialized]
        private int indexedVersion;

        public InMemoryFeatureSource(IEnumerable<FeatureSourceColumn> featureSourceColumns, IEnumerable<Feature> features)
        {
            Validators.CheckParameterIsNotNull(featureSourceColumns, "featureSourceColumns");
            Validators.CheckParameterIsNotNull(features, "features");

            columns = new Collection<FeatureSourceColumn>(new List<FeatureSourceColumn>(featureSourceColumns));
            internalFeatures = new GeoCollection<Feature>();
            foreach (Feature feature in features)
            {
                internalFeatures.Add(feature.Id, feature);
            }
        }

        /// <summary>
        /// Gets the stored features themselves; changes to them change the source.
        /// </summary>
        public GeoCollection<Feature> InternalFeatures
        {
            get { return internalFeatures; }
        }

        public override bool IsEditable
        {
            get { return true; }
        }

        /// <summary>
        /// Puts the current features in the spatial index.
        /// </summary>
        public void BuildIndex()
        {
            STRtree<Feature> index = new STRtree<Feature>();
            foreach (Feature feature in internalFeatures)
            {
                byte[] wellKnownBinary = feature.GetWellKnownBinary();
                if (wellKnownBinary != null && wellKnownBinary.Length > 0)
                {
                    RectangleShape boundingBox = feature.GetBoundingBox();
                    index.Insert(new Envelope(boundingBox.UpperLeftPoint.X, boundingBox.LowerRightPoint.X, boundingBox.LowerRightPoint.Y, boundingBox.UpperLeftPoint.Y), feature);
                }
            }
            index.Build();

            spatialIndex = index;
            indexedVersion = internalFeatures.Version;
        }

        /// <summary>
        /// Removes every feature.
        /// </summary>
        public void Clear()
        {
            internalFeatures.Clear();
            if (spatialIndex != null)
            {
                BuildIndex();
            }
        }

        protected override Collection<FeatureSourceColumn> GetColumnsCore()
        {
            return new Collection<FeatureSourceColumn>(new List<FeatureSourceColumn>(columns));
        }

        protected override Collection<Feature> GetAllFeaturesCore(IEnumerable<string> returningColumnNames)
        {
            Collection<Feature> features = new Collection<Feature>();
            foreach (Feature feature in internalFeatures)
            {
                features.Add(feature.CloneDeep(ReturningColumnsType.AllColumns));
            }
            return features;
        }

        protected override int GetCountCore()
        {
            return internalFeatures.Count;
        }

        protected override Collection<Feature> GetFeaturesInsideBoundingBoxCore(RectangleShape boundingBox, IEnumerable<string> returningColumnNames)
        {
            if (spatialIndex == null || indexedVersion != internalFeatures.Version)
            {
                return base.GetFeaturesInsideBoundingBoxCore(boundingBox, returningColumnNames);
            }

            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");
            Validators.CheckParameterIsNotNull(boundingBox, "boundingBox");
            Validators.CheckParameterIsValid(boundingBox, "boundingBox");

            Collection<Feature> features = new Collection<Feature>();
            Envelope envelope = new Envelope(boundingBox.UpperLeftPoint.X, boundingBox.LowerRightPoint.X, boundingBox.LowerRightPoint.Y, boundingBox.UpperLeftPoint.Y);
            foreach (Feature feature in spatialIndex.Query(envelope))
            {
                if (!FeatureIdsToExclude.Contains(feature.Id) && !boundingBox.IsDisjointed(feature.GetBoundingBox()))
                {
                    features.Add(feature.CloneDeep(ReturningColumnsType.AllColumns));
                }
            }
            return features;
        }

        /// <summary>
        /// Adds, deletes and replaces the features of the buffer by feature id. An added feature
        /// is keyed by its id. A delete or edit of an id that no stored feature has, or an add of
        /// a key already used, counts as a failure with its reason.
        /// </summary>
        protected override TransactionResult CommitTransactionCore(TransactionBuffer transactions)
        {
            Validators.CheckParameterIsNotNull(transactions, "transactions");

            TransactionResult result = new TransactionResult();
            foreach (Feature feature in transactions.AddBuffer.Values)
            {
                if (internalFeatures.ContainsKey(feature.Id))
                {
                    AddFailure(result, feature.Id, ExceptionDescription.AddTransactionError);
                }
                else
                {
                    internalFeatures.Add(feature.Id, feature);
                    result.TotalSuccessCount++;
                }
            }

            foreach (string id in transactions.DeleteBuffer)
            {
                int index = IndexOfFeature(id);
                if (index == -1)
                {
                    AddFailure(result, id, ExceptionDescription.DeleteTransactionError);
                }
                else
                {
                    internalFeatures.RemoveAt(index);
                    result.TotalSuccessCount++;
                }
            }

            foreach (Feature feature in transactions.EditBuffer.Values)
            {
                int index = IndexOfFeature(feature.Id);
                if (index == -1)
                {
                    AddFailure(result, feature.Id, ExceptionDescription.UpdateTansactionError);
                }
                else
                {
                    internalFeatures[index] = feature;
                    result.TotalSuccessCount++;
                }
            }

            result.TransactionResultStatus = result.TotalFailureCount == 0 ? TransactionResultStatus.Success : TransactionResultStatus.Failure;

            GeoCache.Clear();
            if (spatialIndex != null)
            {
                BuildIndex();
            }

            return result;
        }

        private int IndexOfFeature(string id)
        {
            for (int i = 0; i < internalFeatures.Count; i++)
            {
                if (internalFeatures[i].Id == id)
                {
                    return i;
                }
            }
            return -1;
        }

        private static void AddFailure(TransactionResult result, string id, string reason)
        {
            result.TotalFailureCount++;
            result.FailureReasons[id] = reason;
        }
    }
}
