using System;
using System.Collections;
using System.Collections.Generic;

namespace Ease.Helpers
{
    /// <summary>
    /// Tags selected from a node by a path of tag names separated by '/', e.g. "table/tr/td".
    /// Names are matched without case against tags, never against end tags. The first name is
    /// looked for among the node's children (Normal) or all its descendants (Descendant); each
    /// further name among the children of the tags matched so far.
    /// </summary>
    public class HtmlNodeList : IEnumerable<HtmlNode>
    {
        private List<HtmlNode> _innerList;

        internal HtmlNodeList(HtmlNode node, string xpath, NavigateMode mode)
        {
            _innerList = new List<HtmlNode>();
            string[] names = xpath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (names.Length == 0)
                return;

            InnerSelect(node, names[0], mode == NavigateMode.Descendant, _innerList);
            for (int i = 1; i < names.Length; i++)
            {
                List<HtmlNode> matches = new List<HtmlNode>();
                foreach (HtmlNode parent in _innerList)
                {
                    InnerSelect(parent, names[i], false, matches);
                }
                _innerList = matches;
            }
        }

        private static void InnerSelect(HtmlNode parent, string name, bool descendant, List<HtmlNode> matches)
        {
            if (!parent.HasChildren)
                return;

            foreach (HtmlNode child in parent.ChildNodes)
            {
                if (child.NodeType == HtmlNodeType.Tag
                    && string.Equals(((HtmlTag)child).Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    matches.Add(child);
                }
                if (descendant)
                {
                    InnerSelect(child, name, true, matches);
                }
            }
        }

        public int Count
        {
            get { return _innerList.Count; }
        }

        /// <summary>
        /// Null when index is past the end, so [0] of an empty list is null.
        /// </summary>
        public HtmlNode this[int index]
        {
            get { return index < _innerList.Count ? _innerList[index] : null; }
        }

        public IEnumerator<HtmlNode> GetEnumerator()
        {
            return _innerList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _innerList.GetEnumerator();
        }
    }
}
