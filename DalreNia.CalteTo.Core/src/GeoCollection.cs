using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// An ordered collection whose items also have a unique string key. Items are reached by index
    /// or by key; an item added without a key gets a new Guid string as its key.
    /// </summary>
    /// <remarks>
    /// The keys stay in step with the items through every change made by index (Insert, RemoveAt,
    /// the index setter, Clear), so GetKeys()[i] is always the key of this[i].
    /// </remarks>
    [Serializable]
    public class GeoCollection<T> : Collection<T>
    {
        private Dictionary<string, T> dictionary;
        private List<string> keys;
        [NonSerialized]
        private int version;

        /// <summary>
        /// Occurs before an item is added; a handler may replace the item through e.Item.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<AddingGeoCollectionEventArgs> Adding;

        /// <summary>
        /// Occurs before the collection is cleared.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<ClearingItemsGeoCollectionEventArgs> ClearingItems;

        public GeoCollection()
        {
            dictionary = new Dictionary<string, T>();
            keys = new List<string>();
        }

        /// <summary>
        /// Gets or sets the item with the given key. Reading a missing key throws
        /// KeyNotFoundException; setting a missing key adds the item at the end.
        /// </summary>
        public T this[string key]
        {
            get
            {
                Validators.CheckParameterIsNotNull(key, "key");
                T item;
                if (!dictionary.TryGetValue(key, out item))
                {
                    throw new KeyNotFoundException(ExceptionDescription.ItemNotFoundInGeoCollectionByKey);
                }
                return item;
            }
            set
            {
                Validators.CheckParameterIsNotNull(key, "key");
                int index = keys.IndexOf(key);
                if (index == -1)
                {
                    Add(key, value);
                }
                else
                {
                    this[index] = value;
                }
            }
        }

        /// <summary>
        /// Adds an item with a key at the end. A key already in the collection throws
        /// ArgumentException.
        /// </summary>
        public void Add(string key, T item)
        {
            Insert(Count, key, item);
        }

        /// <summary>
        /// Inserts an item with a key at the index. A key already in the collection throws
        /// ArgumentException.
        /// </summary>
        public void Insert(int index, string key, T item)
        {
            Validators.CheckParameterIsNotNull(key, "key");
            if (index < 0 || index > Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            item = OnAdding(item);
            dictionary.Add(key, item);
            keys.Insert(index, key);
            base.InsertItem(index, item);
            version++;
        }

        /// <summary>
        /// Returns whether an item has the key.
        /// </summary>
        public bool ContainsKey(string key)
        {
            Validators.CheckParameterIsNotNull(key, "key");
            return dictionary.ContainsKey(key);
        }

        /// <summary>
        /// Returns the keys in the order of the items.
        /// </summary>
        public Collection<string> GetKeys()
        {
            return new Collection<string>(new List<string>(keys));
        }

        /// <summary>
        /// Counts every change, so that a holder of the collection can tell whether it changed
        /// since it last looked.
        /// </summary>
        internal int Version
        {
            get { return version; }
        }

        protected override void InsertItem(int index, T item)
        {
            Insert(index, Guid.NewGuid().ToString(), item);
        }

        protected override void SetItem(int index, T item)
        {
            dictionary[keys[index]] = item;
            base.SetItem(index, item);
            version++;
        }

        protected override void RemoveItem(int index)
        {
            dictionary.Remove(keys[index]);
            keys.RemoveAt(index);
            base.RemoveItem(index);
            version++;
        }

        protected override void ClearItems()
        {
            EventHandler<ClearingItemsGeoCollectionEventArgs> handler = ClearingItems;
            if (handler != null)
            {
                handler(this, new ClearingItemsGeoCollectionEventArgs());
            }

            dictionary.Clear();
            keys.Clear();
            base.ClearItems();
            version++;
        }

        private T OnAdding(T item)
        {
            EventHandler<AddingGeoCollectionEventArgs> handler = Adding;
            if (handler != null)
            {
                AddingGeoCollectionEventArgs e = new AddingGeoCollectionEventArgs(item);
                handler(this, e);
                item = (T)e.Item;
            }
            return item;
        }
    }
}
