/*
 * Turns an HTML string into an HtmlDocument in one left-to-right pass. InnerParseHtml scans for
 * '<' and hands tags, comments and the text between them to the InnerParse readers. Every node is
 * recorded in the document's flat AllNodes and AllTags lists in source order. Nodes are first
 * appended flat to doc.ChildNodes, and opening tags that need an end tag wait on a stack,
 * tagsToMatch. When a tag on the stack is closed, InnerProcessToMatchTags moves every node after
 * it under it, and that is what builds the tree. End tags close stack entries by name, limited by
 * the EndTagPriors ranks, and the TagSealer rules close open cells, rows, dt/dd and li items when
 * a sibling opens.
 */
using System;
using System.Collections.Generic;

namespace Ease.Helpers
{
    public static class HtmlParser
    {
        /// <summary>
        /// Handed to StringHelper.ParseWord and ParseAttribute, with "&lt;", when tag names and
        /// attributes are read.
        /// </summary>
        private const string EndOfWordChars = "/>";

        /// <summary>
        /// Closing rank by tag name, compared without case; unlisted names rank 0 through
        /// GetEndTagPrior. An end tag may close past open tags of lower or equal rank but stops at
        /// the first open tag that outranks it.
        /// </summary>
        private static Dictionary<string, int> EndTagPriors;
        /// <summary>
        /// Rules run when an opening tag of the listed name arrives; each returns the stack index
        /// from which open tags are closed first, or -1 to close none.
        /// </summary>
        private static Dictionary<string, CheckNestTagDelegate> NestTagCheckers;

        enum ParseStep
        {
            None,
            TagBeg,
            TagEnd,
            AttrNameBeg,
            AttrNameEnd,
            AttrValueBeg,
            AttrValueEnd,
            Comments
        }

        /// <summary>
        /// Receives the new tag's name and the open-tag stack, outermost first, and returns the
        /// index of the first stack entry to close, or a negative number for none.
        /// </summary>
        public delegate int CheckNestTagDelegate(string curTagName, List<HtmlTag> tagsToMatch);

        static HtmlParser()
        {
            //https://developer.mozilla.org/zh-CN/docs/Web/HTML/Element
            SelfSealingTagNames = new string[] {
                "base","meta","link"
                ,"br"
                ,"img"
                ,"hr"
                ,"input"
            };
            // IsSelfSealingTag looks names up with Array.BinarySearch, which needs this array
            // sorted.
            Array.Sort<string>(SelfSealingTagNames);

            // Compared without case, so <TR> and <tr> pick the same rule.
            NestTagCheckers = new Dictionary<string, CheckNestTagDelegate>(StringComparer.OrdinalIgnoreCase);

            NestTagCheckers.Add("tr", TagSealer.SealTableSeries);
            NestTagCheckers.Add("th", TagSealer.SealTableSeries);
            NestTagCheckers.Add("td", TagSealer.SealTableSeries);
            NestTagCheckers.Add("dt", TagSealer.SealDLSeries);
            NestTagCheckers.Add("dd", TagSealer.SealDLSeries);
            NestTagCheckers.Add("li", TagSealer.SealULSeries);

            EndTagPriors = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            EndTagPriors.Add("html", 99);
            EndTagPriors.Add("head", 98);
            EndTagPriors.Add("body", 98);
            EndTagPriors.Add("form", 89);
            EndTagPriors.Add("table", 79);
            EndTagPriors.Add("tbody", 78);
            EndTagPriors.Add("tr", 77);
            EndTagPriors.Add("th", 76);
            EndTagPriors.Add("td", 76);
            EndTagPriors.Add("div", 69);
            EndTagPriors.Add("center", 68);
            EndTagPriors.Add("ul", 59);
            EndTagPriors.Add("li", 58);
            EndTagPriors.Add("dl", 49);
            EndTagPriors.Add("dd", 48);
            EndTagPriors.Add("dt", 48);
            EndTagPriors.Add("h1", 19);
            EndTagPriors.Add("h2", 18);
            EndTagPriors.Add("h3", 17);
            EndTagPriors.Add("p", 9);
            EndTagPriors.Add("span", 8);
            EndTagPriors.Add("a", 5);
        }

        public static void AddNestTagChecker(string tagName,CheckNestTagDelegate checker)
        {
            // Dictionary.Add throws ArgumentException when tagName is already registered in any
            // casing, so the built-in tr, th, td, dt, dd and li rules cannot be replaced this way.
            NestTagCheckers.Add(tagName, checker);
        }

        private static int GetEndTagPrior(string tagName)
        {
            // Unlisted names, custom tags included, rank 0.
            if (!EndTagPriors.ContainsKey(tagName))
                return 0;

            return EndTagPriors[tagName];
        }

        public static HtmlDocument ParseHtml(string html)
        {
            // LoadHtml runs InnerParseHtml over the whole text.
            HtmlDocument doc = new HtmlDocument(null);
            doc.LoadHtml(html);
            return doc;
        }

        internal static void InnerParseHtml(HtmlDocument doc, string html, int beg, int end)
        {
            // The open-tag stack: opening tags waiting for an end tag, outermost first.
            List<HtmlTag> tagsToMatch = new List<HtmlTag>();
            // textBeg marks where the pending run of plain text began; the run is flushed as an
            // HtmlText node just before the next tag or comment and once more at the end.
            int textBeg = beg;

            // An end of 0 or less means up to the last character; for empty html this gives -1 and
            // the loop does not run.
            if (end <= 0)
            {
                end = html.Length - 1;
            }

            while (beg <= end)
            {
                char c = html[beg];
                // Requires two more characters after '<' so LikeTagName can read beg + 1 and
                // beg + 2; LikeCommentStart also reads beg + 3.
                if (c == '<' && beg + 2 <= end)
                {
                    HtmlNode hn = null;
                    int textEnd = beg - 1;
                    bool likeTag = LikeTagName(html, beg + 1);
                    if (likeTag)
                    {
                        // On failure InnerParseHtmlTag returns null but has already moved beg
                        // forward; textBeg is left alone, so the skipped characters fall into the
                        // next text node.
                        hn = InnerParseHtmlTag(doc, html, ref beg, end);
                    }
                    else if (beg + 3 <= end && LikeCommentStart(html, beg + 1))
                    {
                        hn = InnerParseHtmlComment(doc, html, ref beg, end);
                    }
                    else
                    {
                        // A '<' that starts neither a tag nor a comment stays part of the text.
                        ++beg;
                    }

                    if (hn != null)
                    {
                        // The text before the node is flushed first, so AllNodes keeps source
                        // order: text, then the tag.
                        HtmlText hnText = InnerParseHtmlText(doc, html, textBeg, textEnd);
                        if (hnText != null)
                        {
                            doc.ChildNodes.Add(hnText);
                        }
                        doc.AddToAllNodes(hn);
                        if(likeTag)
                        {
                            doc.AddToAllTags((HtmlTag)hn);
                            // InnerProcessTag adds the tag to doc.ChildNodes and updates the
                            // stack; for script and style it also moves beg past the body and its
                            // end tag.
                            InnerProcessTag((HtmlTag)hn, tagsToMatch, html, ref beg, end);
                        }
                        else
                        {
                            // Comments never enter the stack; they are placed in order and later
                            // moved into whatever tag is open around them.
                            doc.ChildNodes.Add(hn);
                        }
                        textBeg = beg;
                    }
                }
                else
                {
                    ++beg;
                }


                // beg == end also ends the loop, so the last character joins the trailing text;
                // when a tag ended exactly at end, textBeg is past end and no text node is made.
                if (beg >= end)
                {
                    HtmlText hnText = InnerParseHtmlText(doc, html, textBeg, end);
                    if (hnText != null)
                    {
                        doc.ChildNodes.Add(hnText);
                    }
                    break;
                }
            }

            // Tags still open at the end of input take every node after them as children,
            // innermost first.
            InnerProcessToMatchTags(doc, tagsToMatch, 0);
        }

        /// <summary>
        /// Returns true on a name match without case. Otherwise result is the end tag's rank minus
        /// the open tag's rank: &lt;/span&gt; against an open &lt;div&gt; gives 8 - 69 = -61, and
        /// &lt;/div&gt; against an open &lt;p&gt; gives 69 - 9 = 60.
        /// </summary>
        private static bool TestTagNameMatch(string tagName1, string tagName2, out int result)
        {
            result = 0;

            if (string.Equals(tagName1, tagName2, StringComparison.OrdinalIgnoreCase))
                return true;

            int prior1 = GetEndTagPrior(tagName1);
            int prior2 = GetEndTagPrior(tagName2);
            result = prior1 - prior2;

            return false;
        }

        private static void InnerProcessTag(HtmlTag tag, List<HtmlTag> tagsToMatch, string html, ref int beg, int end)
        {
            HtmlDocument doc = tag.OwnerDocument;

            if (tag.NodeType == HtmlNodeType.EndTag)
            {
                string tagName = tag.Name;

                // Walks the open tags from the innermost outward, looking for one with the same
                // name.
                for (int i = tagsToMatch.Count - 1; i >= 0; --i)
                {
                    HtmlTag tbMatch = tagsToMatch[i];
                    int result;
                    bool match = TestTagNameMatch(tagName, tbMatch.Name, out result);

                    if (match)
                    {
                        // Closing index i also closes every tag opened inside it. The end tag is
                        // added to doc.ChildNodes only after this, so it becomes the next sibling
                        // of its opening tag, not its child.
                        InnerProcessToMatchTags(doc, tagsToMatch, i);
                        tag.PairedTag = tbMatch;
                        break;
                    }
                    else if (result < 0)
                    {
                        // The end tag ranks below this open tag and may not close through it, so
                        // it stays unpaired.
                        break;
                    }
                }

                doc.ChildNodes.Add(tag);
            }
            else
            {
                CheckNestTagDelegate checker;
                // TryGetValue leaves checker null when no rule is registered.
                NestTagCheckers.TryGetValue(tag.Name, out checker);
                if(checker != null)
                {
                    // With open tags [table, tr, td], a new <td> gets index 2 and closes the old
                    // cell, and a new <tr> gets index 1 and closes both the row and its cell.
                    int index = checker.Invoke(tag.Name, tagsToMatch);
                    if(index >= 0)
                    {
                        InnerProcessToMatchTags(doc, tagsToMatch, index);
                    }
                }

                doc.ChildNodes.Add(tag);

                // Script and style bodies are not parsed: everything up to the literal end tag
                // becomes one text child added straight to tag.ChildNodes, and the tag never
                // enters the stack.
                if (IsQuickMatchTag(tag.Name))
                {
                    int textBeg = beg;
                    HtmlTag hnEndTag = InnerParseQuickMatchHtmlTag(doc, html, ref beg, end, tag.Name);

                    if (hnEndTag == null)
                    {
                        HtmlText hnText = InnerParseHtmlText(doc, html, textBeg, end);
                        if (hnText != null)
                        {
                            tag.ChildNodes.Add(hnText);
                        }
                        // No end tag was found, so the body runs to end and nothing after it is
                        // parsed.
                        beg = end + 1;
                    }
                    else
                    {
                        tag.PairedTag = hnEndTag;

                        // For <style>x</style> at offset 0, textBeg is 7 and the end tag begins at
                        // 8, so the text covers 7 through 7.
                        HtmlText hnText = InnerParseHtmlText(doc, html, textBeg, hnEndTag.BegPos - 1);
                        if (hnText != null)
                        {
                            tag.ChildNodes.Add(hnText);
                        }

                        // This end tag is made here instead of in the main loop, so it is
                        // registered in AllNodes and AllTags here, after its text.
                        doc.AddToAllNodes(hnEndTag);
                        doc.AddToAllTags(hnEndTag);
                        doc.ChildNodes.Add(hnEndTag);
                    }
                }
                else if (!tag.SelfSealing && !IsSelfSealingTag(tag.Name))
                {
                    tagsToMatch.Add(tag);
                }
            }
        }

        /// <summary>
        /// Closes the stack entries from index to the top. Going innermost first builds the
        /// nesting: the inner tag first takes the nodes after it, then the outer tag takes the
        /// rest, the inner tag included. For doc.ChildNodes [div, p, text] and stack [div, p], p
        /// takes the text, then div takes p.
        /// </summary>
        private static void InnerProcessToMatchTags(HtmlDocument doc, List<HtmlTag> tagsToMatch, int index)
        {
            for (int n = tagsToMatch.Count - 1; n >= index; --n)
            {
                HtmlTag tbMatch = tagsToMatch[n];
                // k is not advanced; the loop moves on only as the ParentNode setter, through
                // InnerRemoveParentNode, takes each node out of its old parent's ChildNodes.
                for (int k = doc.ChildNodes.IndexOf(tbMatch) + 1; k < doc.ChildNodes.Count; )
                {
                    doc.ChildNodes[k].ParentNode = tbMatch;
                }
            }
            tagsToMatch.RemoveRange(index, tagsToMatch.Count - index);
        }

        /// <summary>
        /// Looks for the literal "&lt;/name&gt;" without case, between beg and end; the name is the
        /// one written on the opening tag, and whitespace or attributes inside the end tag stop it
        /// from matching.
        /// </summary>
        private static HtmlTag InnerParseQuickMatchHtmlTag(HtmlDocument doc, string html, ref int beg, int end, string tagName)
        {
            string endTag = string.Format("</{0}>", tagName);
            int tagOffset = html.IndexOf(endTag, beg, end - beg + 1, StringComparison.OrdinalIgnoreCase);
            if (tagOffset < 0)
            {
                beg = end + 1;
                return null;
            }

            HtmlTag hnTag = new HtmlTag(doc, tagName, true);
            hnTag.BegPos = tagOffset;
            // The end tag spans tagName.Length + 3 characters, so "</style>" found at 100 ends at
            // 100 + 5 + 2 = 107.
            hnTag.EndPos = tagOffset + tagName.Length + 2;

            beg = hnTag.EndPos + 1;
            return hnTag;
        }

        /// <summary>
        /// Reads one tag from the '&lt;' under beg. On success beg is left just past '&gt;' and
        /// BegPos and EndPos span '&lt;' through '&gt;'. On any failure it returns null with beg
        /// already moved part of the way.
        /// </summary>
        private static HtmlTag InnerParseHtmlTag(HtmlDocument doc, string html, ref int beg, int end)
        {
            int beg0 = beg;
            ++beg;

            bool isEndTag = StringHelper.ReadCharSafely(html, beg) == '/';
            if (isEndTag)
            {
                ++beg;
            }

            string tagName;
            // If StringHelper.ParseWord cannot read a name, the tag is rejected and its characters
            // stay text.
            if (!StringHelper.ParseWord(html, ref beg, end, out tagName, EndOfWordChars, "<"))
                return null;

            HtmlTag hnTag = new HtmlTag(doc, tagName, isEndTag);

            while (beg <= end)
            {
                char c = html[beg];
                if (c == '>')
                {
                    hnTag.EndPos = beg;
                    ++beg;

                    hnTag.BegPos = beg0;

                    return hnTag;
                }

                // A '/' directly before '>' marks the tag self-sealing, and the next pass then
                // sees the '>' and returns; a '/' anywhere else is skipped.
                if (c == '/')
                {
                    ++beg;
                    if (beg > end)
                    {
                        break;
                    }

                    if (html[beg] == '>')
                    {
                        hnTag.SelfSealing = true;
                    }
                }
                else if (char.IsWhiteSpace(c))
                {
                    StringHelper.GotoNextNonWhiteSpaceChar(html, ref beg, end);
                }
                else
                {
                    string attrName, attrValue;
                    if (!StringHelper.ParseAttribute(html, ref beg, end, out attrName, out attrValue, EndOfWordChars, "<", "<"))
                        return null;

                    // Names are stored lowercased, and when a name repeats, its first value is
                    // kept.
                    attrName = attrName.ToLowerInvariant();

                    if (!hnTag.Attributes.ContainsKey(attrName))
                    {
                        hnTag.Attributes.Add(new HtmlAttribute(attrName, attrValue));
                    }
                }
            }

            // Input ended before '>', so the caller keeps these characters as text.
            return null;
        }

        /// <summary>
        /// beg is at the '&lt;' of "&lt;!--". The comment runs to the first "--&gt;" found from beg
        /// + 3, or to end when there is none, and beg is left just after it.
        /// </summary>
        private static HtmlText InnerParseHtmlComment(HtmlDocument doc, string html, ref int beg, int end)
        {
            // end - beg - 2 is the number of characters from beg + 3 through end.
            int commentEndIndex = html.IndexOf("-->", beg + 3, end - beg - 2);
            if (commentEndIndex < 0)
            {
                commentEndIndex = end;
            }
            else
            {
                // Moves to the '>' of "-->" so EndPos stays inclusive.
                commentEndIndex += 2;
            }

            HtmlText hnComment = new HtmlText(doc, HtmlNodeType.Comment);
            hnComment.BegPos = beg;
            hnComment.EndPos = commentEndIndex;

            beg = commentEndIndex + 1;
            return hnComment;
        }

        /// <summary>
        /// Makes a text node for html from beg through end and registers it in AllNodes; an empty
        /// range (beg &gt; end) gives null and registers nothing. Callers add the node to a
        /// ChildNodes list themselves.
        /// </summary>
        private static HtmlText InnerParseHtmlText(HtmlDocument doc, string html, int beg, int end)
        {
            if (beg > end)
                return null;

            HtmlText hnText = new HtmlText(doc, HtmlNodeType.Text);
            hnText.BegPos = beg;
            hnText.EndPos = end;

            doc.AddToAllNodes(hnText);
            return hnText;
        }

        private static bool IsQuickMatchTag(string tagName)
        {
            return string.Equals(tagName, "script", StringComparison.OrdinalIgnoreCase) || string.Equals(tagName, "style", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Void element names, sorted in the static constructor for IsSelfSealingTag.
        /// </summary>
        private static string[] SelfSealingTagNames;
        private static bool IsSelfSealingTag(string tagName)
        {
            // Lowercased because the array holds lowercase names.
            return Array.BinarySearch(SelfSealingTagNames, tagName.ToLowerInvariant()) >= 0;
        }

        private static bool LikeTagName(string html, int beg)
        {
            char c = html[beg];
            // A tag must begin with a letter as judged by StringHelper.IsAnsiLetter, or with '/'
            // and such a letter for an end tag.
            return StringHelper.IsAnsiLetter(c) || (c == '/' && StringHelper.IsAnsiLetter(html[beg + 1]));
        }

        private static bool LikeCommentStart(string html, int beg)
        {
            // Checks for "!--" after '<'; the caller makes sure three characters can be read.
            return html[beg] == '!' && html[beg + 1] == '-' && html[beg + 2] == '-';
        }

        /// <summary>
        /// Closing rules registered in NestTagCheckers. Each rule scans the open tags from the
        /// innermost outward and stops at its own container tag.
        /// </summary>
        static class TagSealer
        {
            /// <summary>
            /// Used for tr, th and td. A cell closes the nearest open cell, and a new tr closes
            /// the open row with any cell open in it. An open table halts the search so rows of
            /// nested tables are never closed from outside.
            /// </summary>
            internal static int SealTableSeries(string curTagName, List<HtmlTag> tagsToMatch)
            {
                bool isTrTag = "tr".Equals(curTagName, StringComparison.OrdinalIgnoreCase);

                int n = tagsToMatch.Count;
                while (n-- > 0)
                {
                    string tagName = tagsToMatch[n].Name.ToLower();
                    switch (tagName)
                    {
                        case "table":
                            return -1;
                        case "tr":
                            if (!isTrTag)
                                return -1;
                            return n;
                        case "th":
                        case "td":
                            if (!isTrTag)
                                return n;
                            // When a tr arrives, an open cell is passed over on the way to its
                            // row.
                            break;
                    }
                }

                return -1;
            }

            /// <summary>
            /// A new dt or dd closes the nearest open dt or dd and anything opened inside it; an
            /// open dl stops the search. With [dl, dt, b] and a new &lt;dd&gt;, index 1 closes both
            /// dt and b.
            /// </summary>
            internal static int SealDLSeries(string curTagName, List<HtmlTag> tagsToMatch)
            {
                int n = tagsToMatch.Count;
                while (n-- > 0)
                {
                    string tagName = tagsToMatch[n].Name.ToLower();
                    switch (tagName)
                    {
                        case "dl":
                            return -1;
                        case "dt":
                        case "dd":
                            return n;
                    }
                }

                return -1;
            }

            /// <summary>
            /// A new li closes the nearest open li and anything inside it, stopping at an open ul;
            /// with [ul, li, ul] a new &lt;li&gt; gets -1 because the inner ul is met first.
            /// </summary>
            internal static int SealULSeries(string curTagName, List<HtmlTag> tagsToMatch)
            {
                int n = tagsToMatch.Count;
                while (n-- > 0)
                {
                    string tagName = tagsToMatch[n].Name.ToLower();
                    switch (tagName)
                    {
                        case "ul":
                            return -1;
                        case "li":
                            return n;
                    }
                }

                return -1;
            }
        }
    }
}
