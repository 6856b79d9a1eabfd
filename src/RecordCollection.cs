/*
 * Keyed collection of child records. It keeps a dictionary for key lookup and a list for
 * positional access in insertion order, and _Add and _Remove update the two together. Public Add
 * and Remove also call MarkDirty, while the overwrite and merge paths add children through _Add
 * directly. Keys cross the dictionary form as strings through the two abstract conversions
 * supplied by subclasses. Each item is loaded, merged or dumped by its own RecordBase methods.
 */
using System;
using System.Collections.Generic;

// Generic collection wrapper that provides cross-platform serialization and
// efficient incremental updates.

public abstract class RecordCollection<K, T> : RecordBase,
    System.Collections.IEnumerable, IEnumerable<KeyValuePair<K, T>>
    where T : RecordBase, new()
    {
        protected RecordCollection()
        {}

        // for enumerator
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Throws KeyNotFoundException for a missing key, like Get.
        /// </summary>
        public T this[K key]
        {
            get
            {
                return Get(key);
            }
        }

        public int Count
        {
            get
            {
                return dict_.Count;
            }
        }

        public void Add(K key, T value)
        {
            _Add(key, value);
            MarkDirty();
        }

        /// <summary>
        /// Position in insertion order; removing an item shifts later positions down by one.
        /// </summary>
        public T Access(int index)
        {
            return list_[index];
        }

        public T Get(K key)
		{
            return dict_[key];
        }

        public bool Contains(K key)
        {
            return dict_.ContainsKey(key);
        }

        /// <summary>
        /// A missing key gets a new T added through Add, so creating an item marks the collection
        /// dirty.
        /// </summary>
        public T GetOrCreate(K key)
        {
            T value = default(T);
            if (dict_.TryGetValue(key, out value))
                return value;
            value = new T();
            Add(key, value);
            return value;
        }

        public void Remove(K key)
        {
            _Remove(key);
            MarkDirty();
        }

        private void _Add(K key, T value)
        {
            // Rejects the same instance under two keys; ContainsValue scans every value.
            if (dict_.ContainsValue(value))
                throw new Exception("Already contained value");
            // An item already parented elsewhere is refused, so it must be removed from its old
            // owner first.
            if (GetParent(value) != null)
                throw new Exception("Value already has parent");

            SetParent(value, this);
            dict_.Add(key, value);
            list_.Add(value);
        }

        private void _Remove(K key)
        {
            // Throws KeyNotFoundException when the key is absent, before anything changes.
            var value = dict_[key];

            SetParent(value, null);
            dict_.Remove(key);
            // List removal is by reference and scans the list.
            list_.Remove(value);
        }

        // merging support

        public delegate bool MergeStrategyFunc(K key, T oldValue, T newValue);
        /// <summary>
        /// Optional item filter consulted by OnMerge; null lets every entry through.
        /// </summary>
        private MergeStrategyFunc mergeStrategy_;

        public void SetItemMergeStrategy(MergeStrategyFunc mergeStrategy)
        {
            mergeStrategy_ = mergeStrategy;
        }

        /// <summary>
        /// Items absent from source are kept; only listed keys are created or overwritten.
        /// </summary>
        protected sealed override void OnOverwrite(Dictionary<string, object> source)
        {
            foreach (var entry in source)
            {
                T oldValue = default(T);
                K key = ConvertStrToKey(entry.Key);

                dict_.TryGetValue(key, out oldValue);
                if (oldValue == null)
                {
                    // New
                    oldValue = new T();
                    _Add(key, oldValue);
                }

                oldValue.LoadOverwrite(entry.Value as Dictionary<string, object>);
            }
        }

        protected sealed override void OnMerge(Dictionary<string, object> source)
        {
            foreach (var entry in source)
            {
                T oldValue = default(T);
                K key = ConvertStrToKey(entry.Key);
                var value = entry.Value as Dictionary<string, object>;

                dict_.TryGetValue(key, out oldValue);

                if (mergeStrategy_ != null)
                {
                    // The strategy gets the current item (null for a new key) and a throwaway T
                    // loaded from the incoming data. Returning false skips the entry entirely, so
                    // no item is created.
                    T newValue = new T();
                    newValue.LoadOverwrite(value);
                    bool ok = mergeStrategy_(key, oldValue, newValue);
                    if (!ok)
                        continue;
                }

                if (oldValue == null)
                {
                    // New
                    oldValue = new T();
                    _Add(key, oldValue);
                }

                // The incoming data is merged into the real item; nothing is copied from the
                // throwaway.
                oldValue.Merge(value);
            }
        }

        protected sealed override void OnDump(Dictionary<string, object> result)
        {
            foreach (var entry in dict_)
            {
                var index = ConvertKeyToStr(entry.Key);
                result.Add(index, entry.Value.Dump());
            }
        }

        protected sealed override void OnDumpChanges(Dictionary<string, object> result,
            ulong lastDumpRevision)
        {
            foreach (var entry in dict_)
            {
                // Items unchanged since lastDumpRevision are skipped, and removed items leave no
                // trace in the result.
                if (entry.Value.Revision <= lastDumpRevision)
                    continue;

                var index = ConvertKeyToStr(entry.Key);
                result.Add(index, entry.Value.DumpChanges(lastDumpRevision));
            }
        }

        // collection stuff

        public System.Collections.Generic.IEnumerator<KeyValuePair<K, T>> GetEnumerator()
        {
            // Enumerates the dictionary, whose order is not guaranteed to match Access positions.
            return dict_.GetEnumerator();
        }

        protected abstract K ConvertStrToKey(string str);
        protected abstract string ConvertKeyToStr(K key);

        private Dictionary<K, T> dict_ = new Dictionary<K, T>();
        private List<T> list_ = new List<T>();
    }
