using System;
using System.Collections.Generic;

namespace Ease.Helpers
{
    /// <summary>
    /// A keyed cache whose entries expire once they have been left untouched for the given life.
    /// Expired entries are removed, raising EntryRemoved, the next time the cache is used. Count
    /// takes SyncRoot itself; for the other members, callers that share the cache lock SyncRoot.
    /// </summary>
    public class LightCache<TKey, TValue>
    {
        private readonly Dictionary<TKey, CacheEntry<TValue>> _entries;
        private readonly TimeSpan _life;
        private readonly object _syncRoot = new object();

        public event EventHandler<CacheEventArgs<TValue>> EntryAdded;
        public event EventHandler<CacheEventArgs<TValue>> EntryRemoved;

        public LightCache(int lifeMilliseconds, int capacity)
        {
            _life = TimeSpan.FromMilliseconds(lifeMilliseconds);
            _entries = new Dictionary<TKey, CacheEntry<TValue>>(capacity);
        }

        public object SyncRoot
        {
            get { return _syncRoot; }
        }

        public int Count
        {
            get
            {
                lock (_syncRoot)
                {
                    RemoveExpired();
                    return _entries.Count;
                }
            }
        }

        /// <summary>
        /// Adds the value, or replaces the one held under the same key.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            RemoveExpired();
            CacheEntry<TValue> entry = new CacheEntry<TValue>(value);
            _entries[key] = entry;
            if (EntryAdded != null)
                EntryAdded(this, new CacheEventArgs<TValue>(entry));
        }

        /// <summary>
        /// touch refreshes the entry's time, so it lives a full life again from now.
        /// </summary>
        public bool TryGetValue(TKey key, out TValue value, bool touch)
        {
            RemoveExpired();
            CacheEntry<TValue> entry;
            if (!_entries.TryGetValue(key, out entry))
            {
                value = default(TValue);
                return false;
            }

            if (touch)
                entry.Time = DateTime.UtcNow;
            value = entry.Value;
            return true;
        }

        public void UpdateTime(TKey key)
        {
            TValue value;
            TryGetValue(key, out value, true);
        }

        /// <summary>
        /// Removes every entry that holds the value.
        /// </summary>
        public void RemoveByValue(TValue value)
        {
            RemoveExpired();
            RemoveWhere(entry => EqualityComparer<TValue>.Default.Equals(entry.Value, value));
        }

        private void RemoveExpired()
        {
            DateTime now = DateTime.UtcNow;
            RemoveWhere(entry => now - entry.Time > _life);
        }

        private void RemoveWhere(Predicate<CacheEntry<TValue>> match)
        {
            List<TKey> keys = new List<TKey>();
            foreach (KeyValuePair<TKey, CacheEntry<TValue>> pair in _entries)
            {
                if (match(pair.Value))
                    keys.Add(pair.Key);
            }

            foreach (TKey key in keys)
            {
                CacheEntry<TValue> entry = _entries[key];
                _entries.Remove(key);
                if (EntryRemoved != null)
                    EntryRemoved(this, new CacheEventArgs<TValue>(entry));
            }
        }
    }
}
