/*
 * Stores values under keys, giving each entry an expiry time computed from a seconds-based TTL
 * when it is inserted or set. Expired entries are not dropped by a timer. Each operation first
 * purges either the one key it touches or, for whole-collection reads, every expired entry. All
 * public members except IsReadOnly lock the inner dictionary, whose nodes pair a value with its
 * expiry. The Keys and Values lists are built lazily and reused until any change clears them.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;

namespace Pegasus.Collections.Generic
{
    /// <summary>
    /// Generic dictionary that associates keys with values and records
    /// an expiry timestamp for each entry; an entry past its expiry is dropped
    /// </summary>
    public class DictionaryCache<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// The default TTL of 300 seconds gives each entry five minutes.
        /// </summary>
        public DictionaryCache() : this(300)
        {
        }
        /// <summary>
        /// Wraps each value in a node holding its expiry, and doubles as the lock object for the
        /// public members.
        /// </summary>
        private Dictionary<TKey, DataNode<TValue>> m_dictionary = new Dictionary<TKey, DataNode<TValue>>();
        /// <summary>
        /// This number of seconds is added to the current time whenever a node is created.
        /// </summary>
        private int m_ttl;

        public DictionaryCache(int ttl)
        {
            m_ttl = ttl;
        }

        /// <summary>
        /// Time to live for all entries in the dictionary
        /// </summary>
        public int TTL
        {
            get { return m_ttl;}
            // Only entries added or set afterwards use the new TTL. For example, an entry added
            // under TTL 300 still lives 300 seconds after TTL is changed to 10.
            set { m_ttl = value; }
        }
        /// <summary>
        /// Keys builds this lazily and returns the same instance until ClearCachedLists resets it
        /// to null.
        /// </summary>
        List<TKey> m_cachedKeyList;
        /// <summary>
        /// Gets the keys in the dictionary
        /// </summary>
        public ICollection<TKey> Keys
        {
            get
            {
                lock (m_dictionary)
                {
                    // The purge runs first so a rebuilt list holds no expired keys. If anything
                    // expired, the purge also drops the cached list, forcing a rebuild.
                    RemoveExpired();
                    if (m_cachedKeyList == null)
                    {
                        m_cachedKeyList = new List<TKey>();

                        foreach (TKey key in m_dictionary.Keys)
                            m_cachedKeyList.Add(key);
                    }

                    return m_cachedKeyList;
                }
            }
        }

        public void Add(TKey key, TValue value)
        {
            lock (m_dictionary)
            {
                // Purging an expired entry under the same key lets the inner Add succeed. A live
                // duplicate still throws ArgumentException.
                RemoveExpired(key);
                m_dictionary.Add(key, new DataNode<TValue>(value, m_ttl));
                ClearCachedLists();
            }
        }

        /// <summary>
        /// Every change to the contents must call this, or Keys and Values would keep returning
        /// out-of-date lists.
        /// </summary>
        void ClearCachedLists()
        {
            m_cachedKeyList = null;
            m_cachedValueList = null;
        }

        /// <summary>
        /// Scans every entry and collects the keys first, because removing from a Dictionary while
        /// enumerating it throws.
        /// </summary>
        void RemoveExpired()
        {
            List<TKey> expired = new List<TKey>();
            foreach (KeyValuePair<TKey, DataNode<TValue>> pair in m_dictionary)
            {
                if (pair.Value.IsExpired)
                    expired.Add(pair.Key);
            }

            foreach (TKey key in expired)
                m_dictionary.Remove(key);

            // Cached lists are dropped only when something was removed, so they survive repeated
            // reads of an unchanged cache.
            if (expired.Count > 0)
                ClearCachedLists();
        }

        /// <summary>
        /// This cheaper single-key check serves the operations that touch one key.
        /// </summary>
        void RemoveExpired(TKey key)
        {
            DataNode<TValue> node;
            if (m_dictionary.TryGetValue(key, out node) && node.IsExpired)
            {
                m_dictionary.Remove(key);
                ClearCachedLists();
            }
        }

        public bool ContainsKey(TKey key)
        {
            lock (m_dictionary)
            {
                RemoveExpired(key);
                return m_dictionary.ContainsKey(key);
            }
        }

        public bool Remove(TKey key)
        {
            lock (m_dictionary)
            {
                // The lists are cleared even when the key is absent. No expiry check is needed
                // because the entry is removed either way.
                ClearCachedLists();
                return m_dictionary.Remove(key);
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (m_dictionary)
            {
                RemoveExpired(key);
                // The out value stays default when the key is missing or has just been purged.
                value = default(TValue);

                DataNode<TValue> node;

                bool found = m_dictionary.TryGetValue(key, out node);
                if (found)
                {
                    value = node.Value;
                }

                return found;
            }
        }
        List<TValue> m_cachedValueList;
        public ICollection<TValue> Values
        {
            get
            {
                lock (m_dictionary)
                {
                    RemoveExpired();
                    if (m_cachedValueList == null)
                    {
                        m_cachedValueList = new List<TValue>();

                        foreach (DataNode<TValue> node in m_dictionary.Values)
                            m_cachedValueList.Add(node.Value);
                    }

                    return m_cachedValueList;
                }
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                lock (m_dictionary)
                {
                    RemoveExpired(key);
                    // A missing or just-purged key makes the inner indexer throw
                    // KeyNotFoundException.
                    DataNode<TValue> node = m_dictionary[key];

                    if (node != null)
                    {
                        return node.Value;
                    }

                    return default(TValue);
                }
            }
            set
            {
                lock (m_dictionary)
                {
                    // Each assignment creates a fresh node, so setting an existing key restarts
                    // its expiry.
                    m_dictionary[key] = new DataNode<TValue>(value, m_ttl);
                    ClearCachedLists();
                }
            }
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            lock (m_dictionary)
            {
                RemoveExpired(item.Key);
                m_dictionary.Add(item.Key, new DataNode<TValue>(item.Value, m_ttl));
                ClearCachedLists();
            }
        }

        public void Clear()
        {
            lock (m_dictionary)
            {
                m_dictionary.Clear();
                ClearCachedLists();
            }
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            lock (m_dictionary)
            {
                RemoveExpired(item.Key);
                DataNode<TValue> node;
                // A match needs both a live key and a value equal under the default comparer.
                return m_dictionary.TryGetValue(item.Key, out node) && EqualityComparer<TValue>.Default.Equals(node.Value, item.Value);
            }
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            lock (m_dictionary)
            {
                RemoveExpired();
                // Writes one slot per remaining entry, starting at arrayIndex.
                foreach (KeyValuePair<TKey, DataNode<TValue>> pair in m_dictionary)
                    array[arrayIndex++] = new KeyValuePair<TKey, TValue>(pair.Key, pair.Value.Value);
            }
        }

        public int Count
        {
            get
            {
                lock (m_dictionary)
                {
                    RemoveExpired();
                    return m_dictionary.Count;
                }
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            lock (m_dictionary)
            {
                // Contains takes the same lock again, which works because C# lock is reentrant on
                // one thread. It also purges the key if it has expired.
                if (!Contains(item))
                    return false;
                ClearCachedLists();
                return m_dictionary.Remove(item.Key);
            }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // The snapshot is filled under the lock and enumerated after the lock is released, so
            // callers can change the cache while iterating.
            List<KeyValuePair<TKey, TValue>> items = new List<KeyValuePair<TKey, TValue>>();

            lock (m_dictionary)
            {
                RemoveExpired();
                foreach (KeyValuePair<TKey, DataNode<TValue>> pair in m_dictionary)
                    items.Add(new KeyValuePair<TKey, TValue>(pair.Key, pair.Value.Value));
            }

            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        private class DataNode<TNodeValue>
        {
            private DateTime m_expirers;
            private TNodeValue m_value;

            public DataNode(TNodeValue value, int ttl)
            {
                // The expiry is fixed at creation, using local time.
                m_expirers = DateTime.Now.AddSeconds(ttl);
                m_value = value;
            }

            public DateTime Expirers
            {
                get { return m_expirers; }
            }

            public bool IsExpired
            {
                // Because the comparison is strict, an entry is still live at exactly its expiry
                // instant.
                get { return m_expirers < DateTime.Now; }
            }

            public TNodeValue Value
            {
                get { return m_value; }
                set { m_value = value; }
            }
        }

    }
}
