/*
 * Wraps a List<WordSegment> that only code in this assembly can append to, while other callers can
 * count, index, enumerate and copy ranges of it. ToString renders each segment as word/type,
 * separated by single spaces.
 */
using System.Collections;
using System.Collections.Generic;

namespace Ease.Helpers
{
    public class WordSegmentList : IEnumerable<WordSegment>
    {
        private List<WordSegment> _list;

        public WordSegmentList(int capacity = 0)
        {
            _list = new List<WordSegment>(capacity);
        }

        /// <summary>
        /// Internal, so WordSplitter.Parse can fill the list while outside callers only read it.
        /// </summary>
        internal void Add(WordSegment item)
        {
            _list.Add(item);
        }

        public void CopyTo(int index, WordSegment[] array, int arrayIndex, int count)
        {
            _list.CopyTo(index, array, arrayIndex, count);
        }

        #region IEnumerable<WordSegment> Members

        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        public IEnumerator<WordSegment> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion IEnumerable<WordSegment> Members

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion IEnumerable Members

        #region 索引器

        /// <summary>
        /// Read-only; an index outside 0..Count-1 throws as List&lt;T&gt; does.
        /// </summary>
        public WordSegment this[int index]
        {
            get
            {
                return _list[index];
            }
        }

        #endregion 索引器

        #region IEnumerable<WordSegment> Members

        /// <summary>
        /// Segments abc of type EN and 12 of type NUM give "abc/EN 12/NUM"; an empty list gives an
        /// empty string.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (WordSegment ws in _list)
            {
                if (sb.Length > 0)
                    sb.Append(' ');
                sb.AppendFormat("{0}/{1}", ws.Word, ws.Type);
            }
            return sb.ToString();
        }

        #endregion IEnumerable<WordSegment> Members
    }
}
