using System;

namespace Ease.Helpers
{
    /// <summary>
    /// One cached value with the time it was last added or touched.
    /// </summary>
    public class CacheEntry<TValue>
    {
        public readonly TValue Value;
        internal DateTime Time;

        internal CacheEntry(TValue value)
        {
            Value = value;
            Time = DateTime.UtcNow;
        }
    }

    public class CacheEventArgs<TValue> : EventArgs
    {
        private readonly CacheEntry<TValue> _entry;

        public CacheEventArgs(CacheEntry<TValue> entry)
        {
            _entry = entry;
        }

        public CacheEntry<TValue> Entry
        {
            get { return _entry; }
        }
    }
}
