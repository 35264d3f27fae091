using System.Collections;
using System.Collections.Generic;

namespace Ease.Helpers
{
    /// <summary>
    /// A list that callers can only read; the owning document fills it through the internal Add.
    /// </summary>
    public class ReadonlyCollection<T> : IEnumerable<T>
    {
        private List<T> _innerList;

        public ReadonlyCollection()
        {
            _innerList = new List<T>();
        }

        private ReadonlyCollection(List<T> list)
        {
            _innerList = list;
        }

        internal void Add(T item)
        {
            _innerList.Add(item);
        }

        public int Count
        {
            get { return _innerList.Count; }
        }

        public T this[int index]
        {
            get { return _innerList[index]; }
        }

        /// <summary>
        /// Throws when index and count do not give a range inside the collection.
        /// </summary>
        public ReadonlyCollection<T> GetRange(int index, int count)
        {
            return new ReadonlyCollection<T>(_innerList.GetRange(index, count));
        }

        /// <summary>
        /// Gives defVal instead of throwing when index is outside the collection.
        /// </summary>
        public T SafeGet(int index, T defVal)
        {
            if (index < 0 || index >= _innerList.Count)
                return defVal;

            return _innerList[index];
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
