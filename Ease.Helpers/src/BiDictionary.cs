/*
 * Stores each value under two keys by keeping two parallel dictionaries, one per key type, which
 * receive the same value on Add. Lookups go to whichever dictionary matches the key. Count and
 * Values read only the first dictionary, and Clear empties both.
 */
using System.Collections.Generic;

namespace Ease.Helpers
{
    public class BiDictionary<TKey1, TKey2, TVal>
    {
        private Dictionary<TKey1, TVal> _dict1;
        private Dictionary<TKey2, TVal> _dict2;

        public BiDictionary()
        {
            _dict1 = new Dictionary<TKey1, TVal>();
            _dict2 = new Dictionary<TKey2, TVal>();
        }

        public BiDictionary(int capacity)
        {
            _dict1 = new Dictionary<TKey1, TVal>(capacity);
            _dict2 = new Dictionary<TKey2, TVal>(capacity);
        }

        /// <summary>
        /// Remove runs first so neither Add call meets an existing key. For example, Add(1,"a",x)
        /// then Add(1,"b",y) replaces key 1 but leaves "a" mapped to x in the second dictionary.
        /// </summary>
        public void Add(TKey1 key1, TKey2 key2, TVal value)
        {
            // Removes key1 and/or key2 first if either exist.
            Remove(key1, key2);
            _dict1.Add(key1, value);    // Throws exception if key1 still exits, shouldn't be possible.
            _dict2.Add(key2, value);    // Throws exception if key2 still exits, shouldn't be possible.
        }

        public bool ContainsKey1(TKey1 key1)
        {
            return _dict1.ContainsKey(key1);
        }

        public bool ContainsKey2(TKey2 key2)
        {
            return _dict2.ContainsKey(key2);
        }

        public ICollection<TKey1> Keys1
        {
            get { return _dict1.Keys; }
        }

        public ICollection<TKey2> Keys2
        {
            get { return _dict2.Keys; }
        }

        /// <summary>
        /// Each key is removed from its own dictionary only, with no check that the two were added
        /// together, and the result reports key1 alone.
        /// </summary>
        public bool Remove(TKey1 key1, TKey2 key2)
        {
            // Returns true if key1 was found and removed.
            _dict2.Remove(key2);
            return _dict1.Remove(key1);
        }

        public bool TryGetValueByKey1(TKey1 key1, out TVal value)
        {
            return _dict1.TryGetValue(key1, out value);
        }

        public bool TryGetValueByKey2(TKey2 key2, out TVal value)
        {
            return _dict2.TryGetValue(key2, out value);
        }

        public ICollection<TVal> Values
        {
            get { return _dict1.Values; }
        }

        public void Clear()
        {
            _dict1.Clear();
            _dict2.Clear();
        }

        public int Count
        {
            get { return _dict1.Count; }
        }
    }
}
