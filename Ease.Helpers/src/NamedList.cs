using System;
using System.Collections;
using System.Collections.Generic;

namespace Ease.Helpers
{
    /// <summary>
    /// Items kept in the order they were added and found by their Name.
    /// </summary>
    public class NamedList<T> : IEnumerable<T> where T : INamedObject
    {
        private List<T> _innerList;
        private Dictionary<string, T> _dict;

        public NamedList(int capacity, bool ignoreCase)
        {
            _innerList = new List<T>(capacity);
            _dict = new Dictionary<string, T>(capacity, ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        }

        /// <summary>
        /// Throws when an item of the same name is already held.
        /// </summary>
        public void Add(T item)
        {
            _dict.Add(item.Name, item);
            _innerList.Add(item);
        }

        public bool ContainsKey(string name)
        {
            return _dict.ContainsKey(name);
        }

        /// <summary>
        /// The item of that name, or the default (null) when there is none.
        /// </summary>
        public T this[string name]
        {
            get
            {
                T item;
                _dict.TryGetValue(name, out item);
                return item;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _innerList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _innerList.GetEnumerator();
        }
    }
}
