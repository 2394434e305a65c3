using System;
using System.Linq;
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Base class that serves as parent to all DalreNia .5x and .6x spatial indexes.
    /// </summary>
    [Serializable]
    public abstract class SpatialIndex
    {
        /// <summary>
        /// Not serialized, so a deserialized index reports closed until Open is called again.
        /// </summary>
        [NonSerialized]
        private bool isOpen;
        [System.Reflection.Obfuscation(Exclude = true)]
        private bool canDelete;

        /// <summary>
        /// DO NOT USE IN NORMAL CASES.
        /// </summary>
        protected abstract void AddCore(Feature feature);

        /// <summary>
        /// DO NOT USE IN NORMAL CASES. DECLARED PROTECTED/INTERNAL TO PREVENT USE.
        /// </summary>
        protected abstract Collection<string> GetFeatureIdsIntersectingBoundingBoxCore(RectangleShape boundingBox);

        /// <summary>
        /// Check to see if the index is already open or not.
        /// </summary>
        public bool IsOpen
        {
            // Reads through IsOpenCore, but Open and Close set the field directly.
            get { return IsOpenCore; }
        }

        /// <summary>
        /// Gets whether the current index supports remove or delete tasks.
        /// </summary>
        public bool CanDelete
        {
            get { return canDelete; }
            protected set { canDelete = value; }
        }

        /// <summary>
        /// Check to see if the index has already been open or not.
        /// </summary>
        protected virtual bool IsOpenCore
        {
            get { return isOpen; }
            set { isOpen = value; }
        }

        /// <summary>
        /// Add a feature based on the input shape to the spatial index.
        /// </summary>
        /// <param name="baseShape">The shape to add to the spatial index.</param>
        public void Add(BaseShape baseShape)
        {
            // The shape is wrapped in a new Feature before it reaches AddCore.
            AddCore(new Feature(baseShape));
        }

        /// <summary>
        /// Add a feature to the spatial index.
        /// </summary>
        /// <param name="feature">The feature to add to the spatial index.</param>
        public void Add(Feature feature)
        {
            AddCore(feature);
        }

        /// <summary>
        /// Delete a specified feature from the index.
        /// </summary>
        /// <param name="feature">The feature contained in the current index.</param>
        public void Delete(Feature feature)
        {
            // The check runs before DeleteCore. A subclass that sets CanDelete to true must also
            // override DeleteCore, since the base version throws.
            Validators.CheckSpatialIndexIsDeletable(canDelete);

            DeleteCore(feature);
        }

        /// <summary>
        /// Delete a specified feature from the index.
        /// </summary>
        /// <param name="baseShape">The shape contained in the current index.</param>
        public void Delete(BaseShape baseShape)
        {
            Validators.CheckSpatialIndexIsDeletable(canDelete);

            // The shape is wrapped in a new Feature, so whether it matches a stored entry is up to
            // DeleteCore.
            DeleteCore(new Feature(baseShape));
        }

        /// <summary>
        /// DO NOT USE IN NORMAL CASES.
        /// </summary>
        protected virtual void DeleteCore(Feature feature)
        {
            // Reached only when CanDelete is true and a subclass has not overridden this method.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Close the current spatial index.
        /// </summary>
        public void Close()
        {
            // The flag is cleared before CloseCore, so the index reports closed even if CloseCore
            // throws.
            isOpen = false;

            CloseCore();
        }

        ///<summary>
        /// Close the current spatial index.
        ///</summary>
        protected virtual void CloseCore()
        {
        }

        /// <summary>
        /// Get the total number of features in the current index (not the feature source).
        /// </summary>
        public int GetFeatureCount()
        {
            return GetFeatureCountCore();
        }

        /// <summary>
        /// Get the total number of features in the current index (not the feature source).
        /// </summary>
        protected virtual int GetFeatureCountCore()
        {
            // The box spans the full double range on both axes, so every indexed feature
            // intersects it.
            RectangleShape worldExtent = new RectangleShape(Double.MinValue, Double.MaxValue, Double.MaxValue, Double.MinValue);
            Collection<string> featureIds = GetFeatureIdsIntersectingBoundingBoxCore(worldExtent);
            // The count is the number of ids returned, including any repeats the subclass yields.
            return featureIds.Count;
        }

        /// <summary>
        /// Get the feature identifiers of the features that interest the specified bounding box.
        /// </summary>
        /// <param name="boundingBox">An instance of <see cref="RectangleShape"/> that represents the bounding box.</param>
        /// <returns>A collection of the feature identifiers(<see cref=" Collection&lt;string&gt;"/>) that intersect with the specified bounding box.</returns>
        public Collection<string> GetFeatureIdsIntersectingBoundingBox(RectangleShape boundingBox)
        {
            return GetFeatureIdsIntersectingBoundingBoxCore(boundingBox);
        }

        /// <summary>
        /// Prepare the spatial index to begin searching and query capabilities.
        /// </summary>
        public void Open()
        {
            // Repeated calls do nothing. OpenCore runs only on the first Open, or on the first
            // Open after a Close.
            if (!IsOpen)
            {
                isOpen = true;
                OpenCore();
            }
        }

        /// <summary>
        /// Prepare the spatial index to begin searching and query capabilities.
        /// </summary>
        protected virtual void OpenCore()
        {
        }
    }
}
