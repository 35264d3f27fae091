/*
 * An editable list of one parent node's children that keeps each node's parent link in step with
 * its membership. Insert detaches a node from its previous parent before linking it to this
 * parent, while RemoveAt, Remove and the indexer setter clear the parent of the node they
 * displace. InnerAdd and InnerRemove change only the list and leave parent links alone.
 */
using System.Collections;
using System.Collections.Generic;

namespace Ease.Helpers
{
    public class HtmlNodeCollection : IList<HtmlNode>
    {
        /// <summary>
        /// 构造一个“可同时含有标签与文本”的节点集合；
        /// </summary>
        internal HtmlNodeCollection(HtmlNode parent)
        {
            _parent = parent;
            _innerList = new List<HtmlNode>();
        }

        /// <summary>
        /// 内部调用：直接添加，不重设Parent
        /// </summary>
        /// <param name="item"></param>
        internal void InnerAdd(HtmlNode item)
        {
            _innerList.Add(item);
        }

        /// <summary>
        /// 内部调用：直接移除，不重设Parent
        /// </summary>
        /// <param name="item"></param>
        internal void InnerRemove(HtmlNode item)
        {
            _innerList.Remove(item);
        }

        private List<HtmlNode> _innerList;
        private readonly HtmlNode _parent;

        // 以下都是些一般的容器方法定义。

        #region IList<HtmlNode> Members

        public int IndexOf(HtmlNode item)
        {
            return _innerList.IndexOf(item);
        }

        public void Insert(int index, HtmlNode item)
        {
            // The node is detached from its old parent before the new link is set, so it is not
            // left attached to two parents.
            item.InnerRemoveParentNode();
            item.InnerSetParentNode(_parent);
            _innerList.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            HtmlNode item = _innerList[index];
            item.InnerSetParentNode(null);
            _innerList.RemoveAt(index);
        }

        public HtmlNode this[int index]
        {
            get => _innerList[index];
            set
            {
                // The replaced node loses its parent link before the new value takes its slot.
                HtmlNode origItem = _innerList[index];
                origItem.InnerSetParentNode(null);

                value.InnerSetParentNode(_parent);
                _innerList[index] = value;
            }
        }

        #endregion IList<HtmlNode> Members

        #region ICollection<HtmlNode> Members

        public void Add(HtmlNode item)
        {
            // Add goes through the node's ParentNode setter and does not touch _innerList
            // directly, unlike Insert.
            item.ParentNode = _parent;
        }

        public void Clear()
        {
            int iCount = _innerList.Count;
            // Removing from the end means no later items shift, and each removed node's parent is
            // cleared through RemoveAt.
            while (iCount-- > 0)
            {
                RemoveAt(iCount);
            }
        }

        public bool Contains(HtmlNode item)
        {
            return _innerList.Contains(item);
        }

        public void CopyTo(HtmlNode[] array, int arrayIndex)
        {
            _innerList.CopyTo(array, arrayIndex);
        }

        public int Count => _innerList.Count;

        bool ICollection<HtmlNode>.IsReadOnly => false;

        public bool Remove(HtmlNode item)
        {
            // The parent link is cleared first; the return value is List.Remove's result.
            item.InnerSetParentNode(null);
            return _innerList.Remove(item);
        }

        #endregion ICollection<HtmlNode> Members

        #region IEnumerable<HtmlNode> Members

        public IEnumerator<HtmlNode> GetEnumerator()
        {
            return _innerList.GetEnumerator();
        }

        #endregion IEnumerable<HtmlNode> Members

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _innerList.GetEnumerator();
        }

        #endregion IEnumerable Members
    }
}
