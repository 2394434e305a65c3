using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace DalreNia.CalteTo.Core
{
    ///<summary>
    /// A enumerator that can traverse link data source displays its data.
    /// </summary>
    [Serializable]
    public abstract class LinkRecords : IEnumerator<LinkRecord>, IEnumerable<LinkRecord>
    {
        private string name;
        private Collection<string> requiredColumnNames;
        private Collection<string> displayColumnNames;
        private Collection<string> columnNamesToExclude;
        [NonSerialized]
        private bool isOpen;
        private bool isDrawingCacheEnabled;
        [NonSerialized]
        private int position;
        [NonSerialized]
        private Dictionary<string, Collection<Dictionary<string, object>>> caches;
        [NonSerialized]
        private Collection<Dictionary<string, object>> currentCache;
        [NonSerialized]
        private object cacheLocker;
        [NonSerialized]
        private bool cacheInitializing;
        [NonSerialized]
        private bool isInDrawing;

        ///<summary>
        /// Gets the columns to exclude for this Link.
        /// </summary>
        ///<remarks>
        ///This enumerable object contains the columns to exclude in the attributes of the feature.
        ///</remarks>
        public Collection<string> ColumnNamesToExclude
        {
            get { return columnNamesToExclude; }
        }

        ///<summary>
        /// Returns the feature at the current position of the enumerator.
        /// </summary>
        public LinkRecord Current
        {
            get { return GetCurrentRecord(); }
        }

        ///<summary>
        /// Gets the current position of the cursor. The value should be 0 if the enumerator has not yet ready.
        /// </summary>
        protected int Position
        {
            get { return position; }
        }

        ///<summary>
        /// Gets or sets the name of the map layer. Name is also the default table name of the underlying data source.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        ///<summary>
        ///  Gets or sets a value whether the cache is enabled for all rows. This will detail a lot of memory if the number of records is huge.
        ///</summary>
        public bool IsDrawingCacheEnabled
        {
            get { return isDrawingCacheEnabled; }
            set
            {
                isDrawingCacheEnabled = value;
                // Turning the cache off drops every stored column set to release memory.
                // currentCache still holds its last list, but it is unused while UseCache is
                // false.
                if (!isDrawingCacheEnabled && caches != null)
                {
                    caches.Clear();
                    caches = null;
                }
            }
        }

        internal bool IsInDrawing { get { return isInDrawing; } set { isInDrawing = value; } }

        ///<summary>
        /// Gets whether this enumerator is open.
        /// </summary>
        public bool IsOpen
        {
            get { return isOpen; }
        }


        ///<summary>
        /// Creates an enumerator for the unique link records.
        ///</summary>
        public LinkRecords()
            : this(String.Empty)
        { }


        ///<summary>
        /// Creates an enumerator for the unique link records.
        ///</summary>
        ///<param name="name">The name of the layer.</param>
        public LinkRecords(String name)
        {
            this.name = name;
            // -1 means before the first item, so the first MoveNext moves to position 0.
            this.position = -1;
            this.isDrawingCacheEnabled = false;
            this.cacheLocker = new object();
            this.displayColumnNames = new Collection<string>();
            this.requiredColumnNames = new Collection<string>();
            this.columnNamesToExclude = new Collection<string>();
        }
        ///<summary>
        /// Opens the enumerator to read the from the data source.
        /// </summary>
        public void Open()
        {
            // Open and Close are idempotent, so OpenCore and CloseCore each run at most once per
            // open/close cycle.
            if (!isOpen)
            {
                OpenCore();
                isOpen = true;
            }
        }

        internal protected Collection<string> RequiredColumnNames { get { return requiredColumnNames; } }

        internal protected Collection<string> DisplayColumnNames { get { return displayColumnNames; } }

        ///<summary>
        /// Opens the enumerator to read the from the data source.
        /// </summary>
        protected virtual void OpenCore()
        {
        }

        ///<summary>
        /// Closes the enumerator.
        ///</summary>
        public void Close()
        {
            if (isOpen)
            {
                CloseCore();
                isOpen = false;
            }
        }

        ///<summary>
        /// Closes the enumerator.
        ///</summary>
        protected virtual void CloseCore()
        { }

        ///<summary>
        /// Disposes all the external resources used by the enumerator.
        ///</summary>
        public void Dispose()
        {
            DisposeCore();
        }
        ///<summary>
        /// Disposes all the external resources used by the enumerator.
        ///</summary>
        protected virtual void DisposeCore()
        { }

        ///<summary>
        /// Gets a copy of <see cref="LinkRecord"/> at the current position of the enumerator.
        ///</summary>
        ///<returns>A copy of <see cref="LinkRecord"/> at the current position of the enumerator.</returns>
        protected LinkRecord GetCurrentRecord()
        {
            LinkRecord record = null;
            // Records come from the cache only while drawing with the cache enabled, and never
            // while the cache is being built, because building it enumerates this same object and
            // must read from the source.
            if (UseCache)
            {
                // Record indexes are one-based, while Position is zero-based. The first row after
                // MoveNext has Position 0 and gets record index 1.
                record = new LinkRecord(Position + 1, this);
                if (currentCache != null)
                {
                    // This assumes the cache holds a row for every position the enumerator can
                    // reach. If the source grows after the cache was built, this indexing can
                    // throw.
                    var cachedItem = currentCache[Position];
                    RequiredColumnNames.ForEach(columnName => record[columnName] = cachedItem[columnName]);
                }
            }
            else
            {
                record = GetCurrentRecordCore();
            }

            if (record != null)
            {
                DisplayColumnNames.ForEach(cn => record.DisplayColumnNames.Add(cn));
            }

            return record;
        }

        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }

        /// <summary>
        ///  Gets the column names from the link data source.
        /// </summary>
        /// <returns>The column names of the items in the collection.</returns>
        public Collection<string> GetColumnNames()
        {
            Collection<string> result = GetColumnNamesCore();

            if (ColumnNamesToExclude.Count > 0)
            {
                // Excluded names are matched without regard to case, so "NAME" also removes
                // "Name". Except also drops duplicate names from the source list.
                result = new Collection<string>(result.Except(ColumnNamesToExclude, StringComparer.OrdinalIgnoreCase).ToList());
            }

            return result;
        }

        /// <summary>
        /// Gets the column values for specified record.
        /// </summary>
        /// <param name="recordIndex">Index of the record.</param>
        /// <param name="columnNames">The requiredColumnNames.</param>
        /// <returns>
        /// The requested information for this LinkRow
        /// </returns>
        public Dictionary<string, object> GetColumnValues(int recordIndex, IEnumerable<string> columnNames)
        {
            if (UseCache)
            {
                var cachedResult = new Dictionary<string, object>();
                if (currentCache != null)
                {
                    // The recordIndex is one-based, so it is shifted by one to address the
                    // zero-based cache list. Record 1 reads cache row 0.
                    var cachedItem = currentCache[recordIndex - 1];
                    // Only columns captured when the cache was built can be read here. Asking for
                    // any other name throws KeyNotFoundException, although the lookup ignores
                    // case.
                    columnNames.ForEach(columnName => cachedResult[columnName] = cachedItem[columnName]);
                }
                // This returns an empty dictionary, not null, when no cache is selected yet.
                return cachedResult;
            }
            else
            {
                return GetColumnValuesCore(recordIndex, columnNames);
            }
        }

        ///<summary>
        /// Advances the enumerator to the next item of the collection and updates the Position indicator.
        ///</summary>
        ///<returns>True if the enumerator was successfully advanced to the next item; False if the enumerator has passed the end of the collection.</returns>
        public bool MoveNext()
        {
            // The position is advanced before MoveNextCore runs, so a subclass sees the new index.
            // After Reset it goes from -1 to 0 for the first row.
            position++;
            return MoveNextCore();
        }

        ///<summary>
        /// Sets the enumerator to its initial position, which is before the first item in the collection.
        ///</summary>
        public void Reset()
        {
            position = -1;
            ResetCore();
        }

        ///<summary>
        /// Sets the enumerator to its initial position, which is before the first item in the collection.
        ///</summary>
        protected virtual void ResetCore()
        { }

        ///<summary>
        /// Gets an enumerator that can iterate the GetEnumerator method.
        ///</summary>
        ///<returns>An <see cref="IEnumerator&lt;LinkRecord&gt;"/> object that can be used to iterate through the list of link records</returns>
        public IEnumerator<LinkRecord> GetEnumerator()
        {
            // The cache has to be ready before Reset, because building it runs a full enumeration
            // of this object, which moves the cursor.
            if (UseCache)
            {
                InitializeCache();
            }

            // This rewinds the cursor after any cache build. The same instance is returned, so two
            // loops over one object share one cursor.
            Reset();
            return this;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // cacheLocker is not serialized and the constructor does not run on deserialization,
            // so the lock object is recreated here. Without it, InitializeCache would lock on
            // null.
            cacheLocker = new object();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void InitializeCache()
        {
            lock (cacheLocker)
            {
                // While this flag is set, UseCache is false, so the nested foreach below reads
                // from the data source and not from the cache it is filling.
                cacheInitializing = true;
                if (caches == null)
                {
                    caches = new Dictionary<string, Collection<Dictionary<string, object>>>();
                }

                string cacheKey = GetCurrentCacheKey();
                // There is one cache per distinct column set. Rows are built only the first time a
                // given set of columns is requested.
                if (!caches.ContainsKey(cacheKey))
                {
                    var cache = new Collection<Dictionary<string, object>>();
                    // The cache is registered before it is filled. If filling throws, the partial
                    // cache stays under this key, and cacheInitializing is left true.
                    caches[cacheKey] = cache;

                    // This nested enumeration calls GetEnumerator, which sees UseCache as false
                    // here and only calls Reset, so it does not recurse.
                    foreach (var record in this)
                    {
                        // Keys ignore case, so lookups with differently cased column names still
                        // find the stored value.
                        var currentItem = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

                        // Duplicate names that differ only in case are merged, so each column is
                        // fetched once per row.
                        var columnNames = RequiredColumnNames.Concat(DisplayColumnNames).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

                        Dictionary<string, object> displayValues = GetColumnValuesCore(record.RecordIndex, columnNames);
                        columnNames.ForEach(columnName => currentItem[columnName] = displayValues[columnName]);

                        cache.Add(currentItem);
                    }
                }

                currentCache = caches[cacheKey];
                cacheInitializing = false;
            }
        }

        private Collection<Dictionary<string, object>> GetCurrentCache()
        {
            string cacheKey = GetCurrentCacheKey();
            return caches.ContainsKey(cacheKey) ? caches[cacheKey] : null;
        }

        private string GetCurrentCacheKey()
        {
            // Names are de-duplicated and sorted, so the same set of columns in any order gives
            // the same key. OrderBy uses the default comparer, so names that differ only in case
            // can still produce different keys.
            string value = string.Join(FeatureSource.FilterSeparator, RequiredColumnNames.Concat(DisplayColumnNames).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(i => i));
            return value;
        }

        /// <summary>
        /// All three conditions must hold: caching is on, a draw is in progress, and no cache build
        /// is running.
        /// </summary>
        private bool UseCache { get { return IsDrawingCacheEnabled && IsInDrawing && !cacheInitializing; } }

        #region Abstract methods

        ///<summary>
        /// Gets a copy of <see cref="LinkRecord"/> at the current position of the enumerator.
        ///</summary>
        ///<returns>A copy of <see cref="LinkRecord"/> at the current position of the enumerator.</returns>
        protected abstract LinkRecord GetCurrentRecordCore();

        /// <summary>
        /// Gets the column names contained within the collection of this feature.
        /// </summary>
        /// <returns>A Collection of the column names.</returns>
        protected abstract Collection<string> GetColumnNamesCore();

        /// <summary>
        /// Gets the column values for required columns from the link data source.
        /// </summary>
        /// <param name="recordIndex">Index of the record.</param>
        /// <param name="columnNames">A list containing the names of the columns that need to be retrieved.</param>
        /// <returns>
        /// A <see cref="System.Collections.Generic.Dictionary&lt;System.String,System.Object&gt;"/> of the link feature for query result.
        /// </returns>
        protected abstract Dictionary<string, object> GetColumnValuesCore(int recordIndex, IEnumerable<string> columnNames);

        /// <summary>
        /// Advances the enumerator to the next item of the collection.
        /// </summary>
        /// <returns>True if the enumerator was successfully advanced to the next item; False if the enumerator has passed the end of the collection.</returns>
        protected abstract bool MoveNextCore();

        #endregion
    }


}
