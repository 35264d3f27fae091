/*
 * Defines the node tree the parser builds. HtmlNode holds what every node shares, and HtmlTag,
 * HtmlText and HtmlDocument are its kinds. Nodes store no text: each keeps inclusive BegPos and
 * EndPos offsets into the owning document's RawHtml, and RawHtml, OuterHtml and InnerHtml cut
 * substrings from it. Each node is linked three ways: through a parent and a ChildNodes list,
 * through PairedTag between an opening and an end tag, and through an index into the document's
 * flat AllNodes and AllTags lists for walking in source order. End tags are separate nodes placed
 * as the next sibling of their opening tag, and OuterHtmlEndPos and GenerateStruct rely on that
 * layout.
 */
using System;
using System.Text;

namespace Ease.Helpers
{
    public abstract class HtmlNode
    {
        protected readonly HtmlNodeType _type;
        private readonly HtmlDocument _doc;
        /// <summary>
        /// Position of this node in OwnerDocument.AllNodes, set by HtmlDocument.AddToAllNodes;
        /// NextNode and PrevNode step from it.
        /// </summary>
        internal int IndexOfAllNodes;

        /// <summary>
        /// Inclusive offsets into OwnerDocument.RawHtml; for a tag they cover only its own markup,
        /// '&lt;' through '&gt;'.
        /// </summary>
        internal int BegPos;
        internal int EndPos;

        protected HtmlNode(HtmlNodeType type, HtmlDocument doc)
        {
            _type = type;
            _doc = doc;
        }

        /// <summary>
        /// Constructor for the document node, which becomes its own owner document; any other type
        /// throws ArgumentException.
        /// </summary>
        protected HtmlNode(HtmlNodeType type)
        {
            if (type != HtmlNodeType.Document)
                throw new ArgumentException("type should be HtmlDocument", "type");

            _type = type;
            _doc = (HtmlDocument)this;
        }

        public HtmlNodeType NodeType
        {
            get { return _type; }
        }
        public HtmlDocument OwnerDocument
        {
            get { return _doc; }
        }

        /// <summary>
        /// Last character covered by the node and its content; HtmlTag extends it to the end tag or
        /// the last child.
        /// </summary>
        internal virtual int OuterHtmlEndPos
        {
            get { return EndPos; }
        }

        public virtual string RawHtml
        {
            // The range is inclusive: BegPos 5 and EndPos 9 give 5 characters.
            get { return _doc.RawHtml.Substring(BegPos, EndPos - BegPos + 1); }
        }

        public virtual string OuterHtml
        {
            get { return RawHtml; }
        }

        public virtual string InnerHtml
        {
            get { return RawHtml; }
        }

        public string InnerText
        {
            get
            {
                // Text nodes are decoded by HtmlHelper.HtmlDecode and comments give nothing. Tags
                // and the document join their children's text recursively, so a tag's own markup
                // never appears.
                switch (NodeType)
                {
                    case HtmlNodeType.Text:
                        return HtmlHelper.HtmlDecode(RawHtml);
                    case HtmlNodeType.Comment:
                        return string.Empty;
                    default:
                        if (_children == null)
                            return string.Empty;

                        StringBuilder sb = new StringBuilder();
                        foreach (HtmlNode child in _children)
                        {
                            sb.Append(child.InnerText);
                        }
                        return sb.ToString();
                }
            }
        }

        private HtmlNodeCollection _children;
        public HtmlNodeCollection ChildNodes
        {
            get
            {
                // Created on first access; HasChildren checks without creating it.
                if (_children == null)
                {
                    _children = new HtmlNodeCollection(this);
                }
                return _children;
            }
        }

        internal bool HasChildren
        {
            get { return _children != null && _children.Count > 0; }
        }

        private HtmlNode _parent;
        public HtmlNode ParentNode
        {
            get { return _parent; }
            // Detaches from the old parent first, then adds itself to the new parent's ChildNodes
            // through InnerAdd; assigning null only detaches.
            internal set
            {
                InnerRemoveParentNode();

                _parent = value;
                if (_parent != null)
                {
                    _parent.ChildNodes.InnerAdd(this);
                }
            }
        }

        public HtmlNode FirstChild
        {
            get
            {
                if (!HasChildren)
                    return null;

                return _children[0];
            }
        }

        /// <summary>
        /// Accepts any HtmlTag, so an end tag can be returned, unlike NextSiblingTag, which accepts
        /// only NodeType.Tag.
        /// </summary>
        public HtmlTag FirstChildTag
        {
            get
            {
                if (!HasChildren)
                    return null;

                for (int i = 0; i < _children.Count; ++i)
                {
                    HtmlNode node = _children[i];
                    if (node is HtmlTag)
                        return (HtmlTag)node;
                }

                return null;
            }
        }

        /// <summary>
        /// Position among the parent's children, found by a linear IndexOf; a node with no parent
        /// reports 0.
        /// </summary>
        public int Index
        {
            get
            {
                if (_parent == null)
                    return 0;

                return _parent.ChildNodes.IndexOf(this);
            }
        }

        public HtmlNode NextSibling
        {
            get
            {
                if (_parent == null)
                    return null;

                int index = Index;

                index = index + 1;
                if (index >= _parent.ChildNodes.Count)
                    return null;

                return _parent.ChildNodes[index];
            }
        }

        /// <summary>
        /// Skips text, comments and end tags.
        /// </summary>
        public HtmlTag NextSiblingTag
        {
            get
            {
                if (_parent == null)
                    return null;

                int index = Index;

                for (int i = index + 1; i < _parent.ChildNodes.Count; ++i)
                {
                    HtmlNode sibling = _parent.ChildNodes[i];
                    if (sibling.NodeType == HtmlNodeType.Tag)
                        return (HtmlTag)sibling;
                }
                return null;
            }
        }

        public HtmlNode NextNode
        {
            get
            {
                // The document is not in AllNodes, so its next node is index 0; other nodes step
                // to IndexOfAllNodes + 1, with null given to SafeGet as the fallback.
                int index = NodeType == HtmlNodeType.Document ? 0 : IndexOfAllNodes + 1;
                return OwnerDocument.AllNodes.SafeGet(index, null);
            }
        }

        public HtmlNode PrevNode
        {
            get
            {
                // For the first node this asks SafeGet for index -1.
                return OwnerDocument.AllNodes.SafeGet(IndexOfAllNodes - 1, null);
            }
        }

        public HtmlNode PrevSibling
        {
            get
            {
                if (_parent == null)
                    return null;

                int index = Index;
                index = index - 1;
                if (index < 0)
                {
                    return null;
                }

                return _parent.ChildNodes[index];
            }
        }

        public HtmlNode PrevSiblingTag
        {
            get
            {
                if (_parent == null)
                    return null;

                int index = Index;
                for (int i = index - 1; i >= 0; --i)
                {
                    HtmlNode sibling = _parent.ChildNodes[i];
                    if (sibling.NodeType == HtmlNodeType.Tag)
                        return (HtmlTag)sibling;
                }
                return null;
            }
        }

        internal void InnerRemoveParentNode()
        {
            // _parent is cleared only after the node has been removed from the old parent's list.
            HtmlNode oldParent = ParentNode;
            if (oldParent != null)
            {
                oldParent.ChildNodes.InnerRemove(this);
                _parent = null;
            }
        }

        /// <summary>
        /// Sets the link on this side only; the parent's ChildNodes is not touched.
        /// </summary>
        internal void InnerSetParentNode(HtmlNode parent)
        {
            _parent = parent;
        }

        public HtmlNode HitTest(string pattern, StringComparison comparison)
        {
            // The search covers BegPos through OuterHtmlEndPos. A result of 0 or less is passed
            // on unchanged, and a miss (-1) then becomes BegPos - 1, which makes HitTest return
            // null.
            int offset = OwnerDocument.RawHtml.IndexOf(pattern, BegPos, OuterHtmlEndPos - BegPos + 1, comparison);
            if (offset > 0)
                offset -= BegPos;

            return HitTest(offset);
        }

        /// <summary>
        /// offset is relative to BegPos, and the node answers for BegPos through OuterHtmlEndPos.
        /// The first child that covers the point is searched recursively, so the deepest node is
        /// returned, or this node when no child covers it. A node at 10 given 5 checks absolute 15
        /// and asks a child at 12 with offset 3.
        /// </summary>
        public HtmlNode HitTest(int offset)
        {
            offset += BegPos;
            if (offset < BegPos || offset > OuterHtmlEndPos)
            {
                return null;
            }

            if (_children != null)
            {
                HtmlNode result = null;
                foreach (HtmlNode child in _children)
                {
                    result = child.HitTest(offset - child.BegPos);
                    if (result != null)
                        return result;
                }
            }

            return this;
        }

        public HtmlNode SelectSingleNode(string xpath)
        {
            // Builds an HtmlNodeList for xpath from this node and returns its first entry.
            return new HtmlNodeList(this, xpath, NavigateMode.Normal)[0];
        }

        public HtmlTag SelectClosedParentTag(string tagName)
        {
            // Starts from the parent, not this node, and climbs only through HtmlTag ancestors,
            // comparing names without case; reaching the document ends the climb.
            HtmlTag node = ParentNode as HtmlTag;
            while(node != null)
            {
                if(string.Equals(node.Name, tagName, StringComparison.OrdinalIgnoreCase))
                {
                    return node;
                }
                node = node.ParentNode as HtmlTag;
            }

            return null;
        }

        public HtmlNodeList SelectNodes(string xpath)
        {
            return new HtmlNodeList(this, xpath, NavigateMode.Normal);
        }

        public HtmlNode SelectSingleDescendantNode(string xpath)
        {
            return new HtmlNodeList(this, xpath, NavigateMode.Descendant)[0];
        }

        public HtmlNodeList SelectDescendantNodes(string xpath)
        {
            return new HtmlNodeList(this, xpath, NavigateMode.Descendant);
        }

        public override string ToString()
        {
            return RawHtml;
        }

        /// <summary>
        /// Writes an outline of tag markup for this tag or, for the document, starting from its
        /// first child tag. Each line starts with depth digits 1, 2 and so on (mod 10) and ends
        /// with the tag's offsets. From the document, &lt;div&gt;&lt;p&gt;a&lt;/p&gt;&lt;/div&gt;
        /// gives "&lt;div&gt; @[0-4]", "1&lt;p&gt; @[5-7]", "1&lt;/p&gt; @[9-12]" and "&lt;/div&gt;
        /// @[13-18]".
        /// </summary>
        public string GenerateStruct()
        {
            if (NodeType != HtmlNodeType.Tag && NodeType != HtmlNodeType.Document)
                return string.Empty;

            System.Text.StringBuilder builder = new System.Text.StringBuilder(1024);
            int tabCount = 0;

            HtmlTag node = NodeType == HtmlNodeType.Tag ? this as HtmlTag : OwnerDocument.FirstChildTag;
            while (node != null && tabCount >= 0)
            {
                for (int i = 1; i <= tabCount; ++i)
                {
                    builder.Append((char)('0' + (i % 10)));
                }

                builder.AppendLine(string.Format("{0} @[{1}-{2}]", node.RawHtml, node.BegPos, node.EndPos));

                HtmlTag child = null;
                if (node.NodeType == HtmlNodeType.Tag)
                {
                    // Steps into the first child tag and one level deeper.
                    child = node.FirstChildTag;
                    if(child != null)
                    {
                        ++tabCount;
                        node = child;
                        continue;
                    }
                    // With no child tags, jumps to the end tag, which sits at the same depth as
                    // its opening tag.
                    child = node.PairedTag;
                    if (child != null)
                    {
                        node = child;
                        continue;
                    }
                    else if(node == this)
                    {
                        // A starting tag with neither child tags nor an end tag prints as a single
                        // line.
                        break;
                    }
                }
                else if(node.PairedTag == this)
                {
                    // Reaching the starting tag's own end tag finishes the outline.
                    break;
                }

                child = node.NextSiblingTag;
                if (child != null)
                {
                    node = child;
                }
                else
                {
                    // Each step up lowers the depth and resumes at the parent's end tag, or at its
                    // next sibling tag when it has none; the tabCount check keeps the walk from
                    // rising above the starting depth.
                    HtmlNode parent = node.ParentNode;
                    node = null;
                    while (parent != null && tabCount > 0)
                    {
                        --tabCount;
                        if(parent.NodeType == HtmlNodeType.Tag)
                        {
                            node = ((HtmlTag)parent).PairedTag;
                        }
                        if(node == null)
                        {
                            if (parent == this)
                                break;

                            node = parent.NextSiblingTag;
                        }
                        if (node != null)
                            break;

                        parent = parent.ParentNode;
                    }
                }
            }

            return builder.ToString();
        }
    }

    public class HtmlTag : HtmlNode
    {
        private string _name;
        private bool _selfSealing;
        /// <summary>
        /// Position in OwnerDocument.AllTags, set by AddToAllTags; NextTag, PrevTag and
        /// AllChildTags use it.
        /// </summary>
        internal int IndexOfAllTags;

        private NamedList<HtmlAttribute> _attrs;
        private HtmlTag _pairedTag;

        /// <summary>
        /// endTag selects NodeType.EndTag or Tag; name keeps its casing from the source.
        /// </summary>
        internal HtmlTag(HtmlDocument doc, string name, bool endTag = false)
            : base(endTag ? HtmlNodeType.EndTag : HtmlNodeType.Tag, doc)
        {
            _name = name;
            _selfSealing = false;
        }

        public string Name
        {
            get { return _name; }
        }

        public bool SelfSealing
        {
            get { return _selfSealing; }
            internal set { _selfSealing = value; }
        }

        /// <summary>
        /// For a paired opening tag this is the end tag's '&gt;', and for a paired end tag its own
        /// '&gt;'. An unpaired tag with children reaches its last child's end, found recursively;
        /// otherwise it is its own '&gt;'.
        /// </summary>
        internal override int OuterHtmlEndPos
        {
            get
            {
                if (PairedTag == null)
                {
                    if(HasChildren)
                    {
                        HtmlNode lastChild = ChildNodes[ChildNodes.Count - 1];
                        return lastChild.OuterHtmlEndPos;
                    }
                    return EndPos;
                }
                return NodeType == HtmlNodeType.EndTag ? EndPos : PairedTag.EndPos;
            }
        }

        public override string OuterHtml
        {
            get
            {
                if(PairedTag == null)
                {
                    if (HasChildren)
                    {
                        HtmlNode lastChild = ChildNodes[ChildNodes.Count - 1];
                        return OwnerDocument.RawHtml.Substring(BegPos, lastChild.OuterHtmlEndPos - BegPos + 1);
                    }
                    return base.OuterHtml;
                }
                // <p>a</p> at 5 through 12 gives "<p>a</p>" for the opening tag; an end tag gives
                // just its own markup.
                return OwnerDocument.RawHtml.Substring(BegPos, OuterHtmlEndPos - BegPos + 1);
            }
        }

        public override string InnerHtml
        {
            get
            {
                if(PairedTag == null)
                {
                    if (HasChildren)
                    {
                        HtmlNode lastChild = ChildNodes[ChildNodes.Count - 1];
                        // Runs from just after '>' through the last child's end, which is
                        // lastChild.OuterHtmlEndPos - EndPos characters.
                        return OwnerDocument.RawHtml.Substring(EndPos + 1, lastChild.OuterHtmlEndPos - EndPos);
                    }
                    return base.InnerHtml;
                }
                // This is the text strictly between the opening tag's '>' and the end tag's '<'. An
                // end tag gives the same text as its opening tag.
                if (NodeType == HtmlNodeType.EndTag)
                    return PairedTag.InnerHtml;
                // A <p> ending at 7 and a </p> starting at 9 give Substring(8, 1), the "a" between
                // them.
                return OwnerDocument.RawHtml.Substring(EndPos + 1, PairedTag.BegPos - EndPos - 1);
            }
        }

        public NamedList<HtmlAttribute> Attributes
        {
            get
            {
                // Created on first access; the parser adds names lowercased and keeps only the
                // first of repeated names.
                if (_attrs == null)
                {
                    _attrs = new NamedList<HtmlAttribute>(3,true);
                }
                return _attrs;
            }
        }

        public HtmlTag PairedTag
        {
            get
            {
                return _pairedTag;
            }
            internal set
            {
                // Links both tags to each other, so value must not be null.
                _pairedTag = value;
                value._pairedTag = this;
            }
        }

        public HtmlTag NextTag
        {
            get
            {
                // Steps through AllTags in source order, end tags included.
                return OwnerDocument.AllTags.SafeGet(IndexOfAllTags + 1, null);
            }
        }

        public HtmlTag PrevTag
        {
            get
            {
                return OwnerDocument.AllTags.SafeGet(IndexOfAllTags - 1, null);
            }
        }

        /// <summary>
        /// Finds the node that bounds this tag's content in source order: its PairedTag when it has
        /// one, else the first PairedTag or next sibling tag found on this tag and then on each
        /// ancestor tag. isPaired tells whether this tag's own PairedTag was used; the result is
        /// null when nothing is found.
        /// </summary>
        private HtmlTag InnerFindEndTag(out bool isPaired)
        {
            HtmlTag target = PairedTag;

            isPaired = target != null;
            if (isPaired) return target;

            HtmlTag node = this;
            while(node != null)
            {
                target = node.PairedTag;
                if(target == null)
                {
                    target = node.NextSiblingTag;
                }
                if(target != null)
                    break;

                node = node.ParentNode as HtmlTag;
            }

            return target;
        }

        public ReadonlyCollection<HtmlTag> AllChildTags
        {
            get
            {
                int start = 0, count = 0;
                bool isPaired;
                // Takes the tags strictly between this tag and the bound from InnerFindEndTag;
                // either may come first, so an end tag gives the same range. With <div> at index 0
                // and </div> at 3, start is 1 and count is 2.
                HtmlTag target = InnerFindEndTag(out isPaired);

                if(target != null)
                {
                    if(IndexOfAllTags < target.IndexOfAllTags)
                    {
                        start = IndexOfAllTags + 1;
                        count = target.IndexOfAllTags - start;
                    }
                    else
                    {
                        start = target.IndexOfAllTags + 1;
                        count = IndexOfAllTags - start;
                    }
                }

                // No bound, or a bound right next to this tag, gives an empty collection.
                if(count > 0)
                    return OwnerDocument.AllTags.GetRange(start, count);

                return new ReadonlyCollection<HtmlTag>();
            }
        }

        public ReadonlyCollection<HtmlNode> AllChildNodes
        {
            get
            {
                int start = 0, count = 0;
                bool isPaired;
                // Works like AllChildTags over AllNodes, so text and comments are included: [div,
                // p, text, </p>, </div>] from div gives start 1 and count 3.
                HtmlTag target = InnerFindEndTag(out isPaired);

                if (target != null)
                {
                    if (IndexOfAllNodes < target.IndexOfAllNodes)
                    {
                        start = IndexOfAllNodes + 1;
                        count = target.IndexOfAllNodes - start;
                    }
                    else
                    {
                        start = target.IndexOfAllNodes + 1;
                        count = IndexOfAllNodes - start;
                    }
                }

                if (count > 0)
                    return OwnerDocument.AllNodes.GetRange(start, count);

                return new ReadonlyCollection<HtmlNode>();
            }
        }

        public string GetAttributeValue(string attrName)
        {
            // An empty string is returned both when the lookup gives null and when the value
            // itself is empty.
            HtmlAttribute hna = Attributes[attrName];
            if (hna != null)
                return hna.Value;

            return string.Empty;
        }

        public string GetAttributesValue(params string[] attrNames)
        {
            // Tries the names in order and returns the first non-empty value, passing over
            // attributes that are present but empty; with data-src="" and src="a.png",
            // ("data-src", "src") gives "a.png".
            foreach (string attrName in attrNames)
            {
                HtmlAttribute hna = Attributes[attrName];
                string attrValue = hna == null ? string.Empty : hna.Value;
                if (!string.IsNullOrEmpty(attrValue))
                {
                    return attrValue;
                }
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Read-only name and value pair; the parser lowercases the name before creating one.
    /// </summary>
    public class HtmlAttribute : INamedObject
    {
        private string _name;
        private string _value;

        internal HtmlAttribute(string name, string value)
        {
            _name = name;
            _value = value;
        }

        public string Name
        {
            get { return _name; }
        }
        public string Value
        {
            get { return _value; }
        }
    }

    /// <summary>
    /// Root node and owner of the source text; it is its own OwnerDocument and is not listed in
    /// AllNodes.
    /// </summary>
    public class HtmlDocument : HtmlNode
    {
        /// <summary>
        /// All tags, opening and end, in source order; each tag's IndexOfAllTags is its position
        /// here.
        /// </summary>
        private ReadonlyCollection<HtmlTag> _allTags;
        public ReadonlyCollection<HtmlTag> AllTags
        {
            get { return _allTags; }
        }

        /// <summary>
        /// Every text, comment and tag node in source order; IndexOfAllNodes is each node's
        /// position here.
        /// </summary>
        private ReadonlyCollection<HtmlNode> _allNodes;
        public ReadonlyCollection<HtmlNode> AllNodes
        {
            get { return _allNodes; }
        }

        public HtmlDocument(string html = null)
            : base(HtmlNodeType.Document)
        {
            _allTags = new ReadonlyCollection<HtmlTag>();
            _allNodes = new ReadonlyCollection<HtmlNode>();
            // A null or empty html leaves the document unloaded.
            if (!string.IsNullOrEmpty(html))
            {
                LoadHtml(html);
            }
        }

        public ReadonlyCollection<HtmlNode> GetNodesRange(HtmlNode hnBeg, HtmlNode hnEnd = null)
        {
            int first = hnBeg.IndexOfAllNodes;

            // hnEnd is excluded, and a null hnEnd gives a count of 0; indexes 2 and 5 give nodes
            // 2, 3 and 4.
            int count = hnEnd == null ? 0 : hnEnd.IndexOfAllNodes - first;

            return AllNodes.GetRange(first, count);
        }

        public ReadonlyCollection<HtmlTag> GetTagsRange(HtmlTag htBeg, HtmlTag htEnd = null)
        {
            int first = htBeg.IndexOfAllTags;

            int count = htEnd == null ? 0 : htEnd.IndexOfAllTags - first;

            return AllTags.GetRange(first, count);
        }
        internal void AddToAllNodes(HtmlNode hn)
        {
            // The index is taken before the add, so AllNodes[n.IndexOfAllNodes] is n for each node
            // added here.
            hn.IndexOfAllNodes = AllNodes.Count;
            AllNodes.Add(hn);
        }

        internal void AddToAllTags(HtmlTag ht)
        {
            ht.IndexOfAllTags = AllTags.Count;
            AllTags.Add(ht);
        }

        private string _html;
        public override string RawHtml
        {
            // The document's markup is the whole text, not a cut between BegPos and EndPos.
            get { return _html; }
        }

        private HtmlTag _hnHead;
        private HtmlTag _hnBody;
        public HtmlTag Head
        {
            get { return _hnHead; }
            private set { _hnHead = value; }
        }
        public HtmlTag Body
        {
            get { return _hnBody; }
            private set { _hnBody = value; }
        }

        public void LoadHtml(string html)
        {
            // html must not be null, since its Length is read. LoadHtml adds to ChildNodes,
            // AllNodes and AllTags without clearing them; Init is what empties them.
            _html = html;
            BegPos = 0;
            EndPos = html.Length - 1;
            // A text longer than 10240001 characters is refused with NotSupportedException.
            if (EndPos > 10240000)
            {
                throw new NotSupportedException("Html size over 10M is not supported!");
            }
            HtmlParser.InnerParseHtml(this, html, 0, EndPos);

            // Head and Body are looked for among top-level tags and, when an html tag comes first,
            // among its direct children. The search stops at the first body or after the html tag,
            // and when several head tags come before body, the last one is kept.
            foreach (HtmlNode child in ChildNodes)
            {
                if (child.NodeType == HtmlNodeType.Tag)
                {
                    HtmlTag childTag = (HtmlTag)child;
                    string tagName = childTag.Name;

                    if (tagName.Equals("html", StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (HtmlNode chChild in childTag.ChildNodes)
                        {
                            if (chChild.NodeType == HtmlNodeType.Tag)
                            {
                                HtmlTag chChildTag = (HtmlTag)chChild;
                                string chChildName = chChildTag.Name;
                                if (chChildName.Equals("head", StringComparison.OrdinalIgnoreCase))
                                {
                                    Head = chChildTag;
                                }
                                else if (chChildName.Equals("body", StringComparison.OrdinalIgnoreCase))
                                {
                                    Body = chChildTag;
                                    break;
                                }
                            }
                        }
                        break;
                    }
                    else if (tagName.Equals("head", StringComparison.OrdinalIgnoreCase))
                    {
                        Head = childTag;
                    }
                    else if (tagName.Equals("body", StringComparison.OrdinalIgnoreCase))
                    {
                        Body = childTag;
                        break;
                    }
                }
            }
        }

        public void Init()
        {
            // The raw text, the top-level children, the flat node and tag lists, Head and Body are
            // reset, so loading again starts from an empty document.
            _html = string.Empty;
            ChildNodes.Clear();
            _allTags = new ReadonlyCollection<HtmlTag>();
            _allNodes = new ReadonlyCollection<HtmlNode>();
            Head = null;
            Body = null;
        }
    }

    public class HtmlText : HtmlNode
    {
        public HtmlText(HtmlDocument doc, HtmlNodeType type)
            :base(type,doc)
        {
            // Only Comment and Text are accepted; any other type throws ArgumentException, and
            // BegPos and EndPos are set by the caller afterwards.
            if(type != HtmlNodeType.Comment && type != HtmlNodeType.Text)
                throw new ArgumentException("HtmlText should be Comment or Text","type");
        }
    }
}
