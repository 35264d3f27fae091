/*
 * Runs the HTML parser, the HTML and URL helpers, and a form post against a local HttpServer,
 * using literal markup. Most tests parse a string into an HtmlDocument and then check its tree:
 * path and descendant selection, sibling and tag stepping, character offsets, inner and outer HTML
 * and text. Other tests cover implicit closing of open tags, stray end tags, raw script text,
 * attributes and URL coding. Names flattens tag lists so their order can be compared as one
 * string. HtmlParser.AddNestTagChecker is static, and the test that calls it never removes its
 * checker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ease.Helpers;
using Xunit;

namespace Tests
{
    public class HtmlTests
    {
        /// <summary>
        /// Offsets asserted from GenerateStruct are character positions in this string. For
        /// example, "&lt;ul&gt;" covers 81 to 84, after the 15-character "&lt;div id=\"main\"&gt;"
        /// at 41 to 55.
        /// </summary>
        const string Page = "<html><head><title>T</title></head><body><div id=\"main\"><p>Hello <b>world</b></p>"
            + "<ul><li>one<li>two</ul></div><!-- c --></body></html>";

        /// <summary>
        /// End tags get a leading "/", so [&lt;p&gt;, &lt;b&gt;, &lt;/b&gt;, &lt;/p&gt;] becomes "p
        /// b /b /p".
        /// </summary>
        static string Names(IEnumerable<HtmlTag> tags)
        {
            return string.Join(" ", tags.Select(t => (t.NodeType == HtmlNodeType.EndTag ? "/" : "") + t.Name));
        }

        [Fact]
        public void ParsesAndNavigatesADocument()
        {
            HtmlDocument doc = HtmlParser.ParseHtml(Page);
            Assert.Equal("head", doc.Head.Name);
            Assert.Equal("body", doc.Body.Name);
            Assert.Same(doc.Body, HtmlHelper.SafeGetBodyNode(doc));
            // The two children fit the end-tag rule in the asserts on 47 and 48: <html> and its
            // own </html> are siblings.
            Assert.Equal(2, doc.ChildNodes.Count);

            var div = (HtmlTag)doc.SelectSingleNode("html/body/div");
            Assert.Equal("main", div.GetAttributeValue("id"));
            // Path steps match without regard to case, since "HTML/Body" finds the same nodes as
            // "html/body".
            Assert.Equal(2, doc.SelectNodes("HTML/Body/div/ul/li").Count);
            Assert.Equal(2, doc.SelectDescendantNodes("li").Count);
            var p = (HtmlTag)div.FirstChildTag;
            var b = (HtmlTag)doc.SelectSingleDescendantNode("b");
            // The inner HTML runs from after <div ...> to before </div> and keeps the unclosed
            // <li> markup exactly as written.
            Assert.Equal("<p>Hello <b>world</b></p><ul><li>one<li>two</ul>", div.InnerHtml);
            Assert.Equal("<p>Hello <b>world</b></p>", p.OuterHtml);
            // Text nodes are joined with no separator: "Hello " + "world" + "one" + "two".
            Assert.Equal("Hello worldonetwo", doc.Body.InnerText);
            Assert.Equal("world", doc.HitTest("world", StringComparison.Ordinal).RawHtml);
            // Page.IndexOf("<b>") + 1 is 66, which falls inside "<b>" at 65 to 67, so the hit is
            // the b tag itself and not its text.
            Assert.Same(b, doc.HitTest(Page.IndexOf("<b>") + 1));
            // Walks up the ancestors and matches the name without regard to case.
            Assert.Same(div, b.SelectClosedParentTag("DIV"));

            Assert.Equal("Hello ", b.PrevNode.RawHtml);
            // PrevNode and NextNode include text nodes, while PrevTag and NextTag below skip them.
            // The tag after <b> is its own </b>.
            Assert.Equal("world", b.NextNode.RawHtml);
            Assert.Same(p, b.PrevTag);
            Assert.Equal("/b", Names(new[] { b.NextTag }));
            Assert.Equal("world", b.NextTag.InnerHtml);
            // The node after an element is its end tag, and the end tag reports the same inner
            // HTML as its element.
            Assert.Equal(div.InnerHtml, ((HtmlTag)div.NextSibling).InnerHtml);
            var lis = div.SelectDescendantNodes("li");
            Assert.Same(lis[1], lis[0].NextSibling);
            Assert.Same(lis[1], lis[0].NextSiblingTag);
            Assert.Same(lis[0], lis[1].PrevSibling);
            Assert.Same(lis[0], lis[1].PrevSiblingTag);
            // The li elements have no end tags, so they are adjacent siblings. </ul> sits one
            // level up, beside ul, which leaves nothing after the second li.
            Assert.Null(lis[1].NextSibling);
            Assert.Equal(1, lis[1].Index);

            var ul = (HtmlTag)div.SelectSingleNode("ul");
            Assert.Equal("li li", Names(ul.AllChildTags));
            // The list is every descendant in document order, and it includes the </b> end tag.
            Assert.Equal(new[] { "Hello ", "<b>", "world", "</b>" }, p.AllChildNodes.Select(n => n.RawHtml));
            // The range runs from p up to ul but leaves ul out. GetNodesRange adds the two text
            // nodes, which gives 6 nodes.
            Assert.Equal("p b /b /p", Names(doc.GetTagsRange(p, ul)));
            Assert.Equal(6, doc.GetNodesRange(p, ul).Count);
            Assert.Equal(0, doc.GetTagsRange(p).Count);

            // Each line prefixes the tag with one digit per nesting level, then gives its
            // inclusive start and end offsets. The two li lines carry "1", and title under html
            // and head carries "12".
            Assert.Equal("<ul> @[81-84]\n1<li> @[85-88]\n1<li> @[92-95]\n</ul> @[99-103]\n",
                ul.GenerateStruct().Replace("\r\n", "\n"));
            Assert.StartsWith("<html> @[0-5]\n1<head> @[6-11]\n12<title> @[12-18]\n12</title>",
                doc.GenerateStruct().Replace("\r\n", "\n"));

            // Init drops the old nodes before new HTML is loaded into the same document
            doc.Init();
            doc.LoadHtml("<i>x</i>");
            Assert.Equal("i /i", Names(doc.AllTags));
            Assert.Equal("<i>x</i>", doc.AllTags[0].OuterHtml);
            // The new input has no body tag.
            Assert.Null(doc.Body);
        }

        [Fact]
        public void OpenTagsAreClosedImplicitly()
        {
            // Each <td> is closed by the next <td> or <tr>, and each <tr> by the next <tr>. That
            // gives two rows, "ab" in the first, and three cells in all.
            var doc = new HtmlDocument("<table><tr><td>a<td>b<tr><td>c</table><ul><li>1<ul><li>2</ul><li>3</ul>");
            var table = doc.SelectSingleNode("table");
            Assert.Equal(2, table.SelectNodes("tr").Count);
            Assert.Equal("ab", table.SelectNodes("tr")[0].InnerText);
            Assert.Equal(3, table.SelectNodes("tr/td").Count);
            // an li closes the li before it, but not one outside its own ul
            var ul = doc.SelectSingleNode("ul");
            Assert.Equal(2, ul.SelectNodes("li").Count);
            Assert.Equal("2", ul.SelectNodes("li/ul/li")[0].InnerText);

            // what is still open at the end holds the rest of the input
            var open = new HtmlDocument("<div><p>x<span>y");
            // The unclosed div and its descendants all run to the end of the input.
            Assert.Equal("<div><p>x<span>y", open.SelectSingleNode("div").OuterHtml);
            Assert.Equal("y", open.SelectSingleNode("div/p/span").InnerText);

            // an unclosed element ends with its last child, and an end tag at its own '>'
            open = new HtmlDocument("<div><p><b>x</b></div>");
            // The p is never closed, so its outer HTML stops after its last child </b>. It does
            // not run on to </div>.
            Assert.Equal("<p><b>x</b>", open.SelectSingleNode("div/p").OuterHtml);
            Assert.Equal("</b>", ((HtmlTag)open.SelectSingleNode("div/p/b")).NextTag.OuterHtml);
            Assert.Equal("x", open.HitTest("x", StringComparison.Ordinal).RawHtml);
            // HitTest on a node searches only within that node.
            Assert.Equal("ab", new HtmlDocument("<p>ab").SelectSingleNode("p").HitTest("ab", StringComparison.Ordinal).RawHtml);
        }

        [Fact]
        public void EndTagsCloseOnlyWhatTheyOutrank()
        {
            // a stray </span> cannot close the enclosing div
            var doc = new HtmlDocument("<div>a</span>b</div>c");
            var div = (HtmlTag)doc.SelectSingleNode("div");
            // The stray </span> adds no text and leaves the div open, so "b" stays inside and
            // </div> still pairs with the div.
            Assert.Equal("ab", div.InnerText);
            Assert.NotNull(div.PairedTag);
            // </div> closes the open <p> inside it
            doc = new HtmlDocument("<div><p>x</div>y");
            div = (HtmlTag)doc.SelectSingleNode("div");
            Assert.Equal("x", div.SelectSingleNode("p").InnerText);
            // After </div> closes both p and div, the trailing "y" is a top-level text node.
            Assert.Equal("y", doc.ChildNodes[doc.ChildNodes.Count - 1].RawHtml);
        }

        [Fact]
        public void ScriptsVoidTagsCommentsAndStrayLessThan()
        {
            var doc = new HtmlDocument("<script>if (a<b) x=\"<p>\";</script><p>1 < 2<br>3<img src=x/><!-- <i> --></p>");
            var script = (HtmlTag)doc.SelectSingleNode("script");
            // Script content stays raw. Neither "a<b" nor the quoted "<p>" starts a tag, and the
            // whole content is one child.
            Assert.Equal("if (a<b) x=\"<p>\";", script.InnerHtml);
            Assert.Single(script.ChildNodes);
            var p = doc.SelectSingleNode("p");
            Assert.Equal("1 < 23", p.InnerText);
            // The five children are "1 < 2", <br>, "3", <img/> and the comment. The stray '<'
            // stays text, and br does not take "3" as a child.
            Assert.Equal(5, p.ChildNodes.Count);
            Assert.Equal(HtmlNodeType.Comment, p.ChildNodes[4].NodeType);
            // The markup inside the comment is not parsed.
            Assert.Null(p.SelectSingleNode("i"));
            Assert.Empty(p.SelectSingleNode("br").ChildNodes);

            // a tag may end the input
            doc = new HtmlDocument("a<p>");
            Assert.Equal(new[] { "a", "<p>" }, doc.ChildNodes.Select(n => n.RawHtml));
            Assert.Equal("b", Names(new HtmlDocument("<b>").AllTags));
            // A comment opener cut short at the end of the input stays part of the text node.
            Assert.Equal("x<!-", new HtmlDocument("x<!-").ChildNodes[0].RawHtml);
        }

        [Fact]
        public void AttributesKeepTheFirstOfEachName()
        {
            var a = (HtmlTag)new HtmlDocument("<a HREF=\"x\" href=\"y\" title='say \"hi\"' checked>t</a>").SelectSingleNode("a");
            // Attribute names are matched without regard to case, and the first one wins, so the
            // later href="y" is dropped.
            Assert.Equal("x", a.GetAttributeValue("href"));
            // Returns the value of the first of the given names that exists. Here alt is absent,
            // so title's value is returned.
            Assert.Equal("say \"hi\"", a.GetAttributesValue("alt", "title"));
            Assert.Equal("", a.GetAttributeValue("checked"));
            Assert.Equal("", a.GetAttributeValue("missing"));
            // The list has one entry per name, in source order, and "HREF" is shown in lower case.
            Assert.Equal(new[] { "href", "title", "checked" }, a.Attributes.Select(x => x.Name));
        }

        [Fact]
        public void AddedNestTagCheckerClosesTheOpenTag()
        {
            // The checker gets the new tag's name and the list of open tags. It returns the index
            // of the open tag to close, and FindLastIndex gives -1 when there is no open option.
            HtmlParser.AddNestTagChecker("option", (name, open) =>
                open.FindLastIndex(t => t.Name == "option"));
            var select = new HtmlDocument("<select><option>a<option>b</select>").SelectSingleNode("select");
            Assert.Equal(2, select.SelectNodes("option").Count);
            Assert.Throws<ArgumentException>(() => HtmlParser.AddNestTagChecker("LI", (n, o) => -1));
        }

        [Fact]
        public void PostsAFormToAServer()
        {
            using (var server = new HttpServer((req, body, resp) => {
                // The reply is encoded in iso-8859-1 and declared as such. Getting "café" back
                // shows that PostForm decodes by the response charset.
                resp.ContentType = "text/plain; charset=iso-8859-1";
                resp.AppendHeader("Set-Cookie", "sid=42; path=/");
                return Encoding.GetEncoding("iso-8859-1").GetBytes("caf\u00e9");
            }))
            {
                var hh = new HttpHelperBase();
                var baseUri = new Uri(server.Prefix + "app/page.html");
                string form = "<form action=\"post?x=1&amp;y=2\"><input type=text name=user value=bob>"
                    + "<input type=password name=pass><input type=hidden name=tok value='a&amp; b'>"
                    + "<input type=checkbox name=agree value=on checked><input type=checkbox name=news value=y>"
                    + "<input type=radio name=c value=r><input type=radio name=c value=g checked><input type=submit name=go value=Go></form>";
                // The override's value is sent literally, with &amp; percent-encoded as it is.
                // Attribute values are entity-decoded, so tok becomes "a& b". The empty password
                // is sent as "pass=", the unchecked checkbox and submit button are left out, and
                // only the checked radio is sent.
                string reply = HtmlHelper.PostForm(hh, baseUri, form, new Dictionary<string, string> { { "user", "ann&amp;co" } });
                Assert.Equal("caf\u00e9", reply);
                Assert.Equal("POST", server.LastMethod);
                Assert.Equal("/app/post?x=1&y=2", server.LastUrl);
                Assert.Equal("user=ann%26amp%3bco&pass=&tok=a%26+b&agree=on&c=g", server.LastBody);
                Assert.Equal(baseUri.ToString(), server.LastReferer);

                var formTag = (HtmlTag)new HtmlDocument(form).SelectSingleNode("form");
                // Posting the parsed tag gives the same body, except that user keeps its form
                // value.
                HtmlHelper.PostForm(hh, baseUri, formTag);
                Assert.Equal("user=bob&pass=&tok=a%26+b&agree=on&c=g", server.LastBody);
                // The same HttpHelperBase sends back the cookie set by the first response, without
                // its path attribute.
                Assert.Equal("sid=42", server.LastCookie);
            }
        }

        [Fact]
        public void PostToAClosedPortThrowsAfterItsTries()
        {
            var hh = new HttpHelperBase();
            string url;
            // The server is disposed before the post, so nothing listens on its port any more.
            using (var server = new HttpServer((req, body, resp) => new byte[0]))
                url = server.Prefix;
            // The final argument is the number of tries the test name refers to.
            Assert.Throws<System.Net.WebException>(() => hh.DoPost(url, "a=1", url, 2));
        }

        [Fact]
        public void CodesUrlsAndHtmlText()
        {
            Assert.Equal("a &lt;b&gt; &amp;", HtmlHelper.HtmlEncode("a <b> &"));
            Assert.Equal("a <b> &", HtmlHelper.HtmlDecode("a &lt;b&gt; &amp;"));
            Assert.Equal("a+b%26c", HtmlHelper.UrlEncode("a b&c"));
            Assert.Equal("a b&c", HtmlHelper.UrlDecode("a+b%26c"));
            Assert.Equal("/p/a.aspx?k=v", HtmlHelper.UrlEncodePathAndArgsOnly("/p/a.aspx?k=v"));
            // A space becomes '+', and the non-ASCII character becomes its UTF-8 bytes as
            // lower-case %xx. The '/' and '?' are kept.
            Assert.Equal("/a+b/c?q=%e4%b8%ad", HtmlHelper.UrlEncodePathAndArgsOnly("/a b/c?q=\u4e2d"));
            // Each non-ASCII character becomes the given prefix, 'u' and four upper-case hex
            // digits.
            Assert.Equal("x\\u4E2D\\u6587y", HtmlHelper.UEncode("x\u4e2d\u6587y", '\\'));
            Assert.Equal("x\u4e2d\u6587y%u4", HtmlHelper.UDecode("x%u4E2D\\u6587y%u4"));
            Assert.Equal("http://h.com/", HtmlHelper.GetUrlRoot("http://h.com/a/b"));
            Assert.Equal("http://h.com/", HtmlHelper.GetUrlRoot("http://h.com"));
            // Without a scheme there is no root, and "/" is returned.
            Assert.Equal("/", HtmlHelper.GetUrlRoot("h.com/a"));
            // A relative target replaces the last path segment of the base.
            Assert.Equal("http://h.com/a/c?x", MiscHelper.GetFullPathUrl("c?x", new Uri("http://h.com/a/b")));
            Assert.Equal("http://o.com/", MiscHelper.GetFullPathUrl("http://o.com/", new Uri("http://h.com/a/b")));
            Assert.Equal("http://h.com/index.html", MiscHelper.GetFullPathUrl("/index.html", new Uri("http://h.com/a/b.html")));
            // Malformed input gives null, but a null string throws.
            Assert.Null(MiscHelper.CreateUri("http://[bad", null));
            Assert.Throws<ArgumentNullException>(() => MiscHelper.CreateUri(null, null));
        }

        [Theory]
        [InlineData("http://h.com/a/b?q#f", "/x", "http://h.com/x")]
        [InlineData("http://h.com", "/x", "http://h.com/x")]
        [InlineData("http://h.com/a/b#f", "#g", "http://h.com/a/b#g")]
        [InlineData("http://h.com", "#g", "http://h.com/#g")]
        [InlineData("http://h.com/a/b?q", "?r", "http://h.com/a/b?r")]
        [InlineData("http://h.com/a/b", "c", "http://h.com/a/c")]
        [InlineData("http://h.com", "c", "http://h.com/c")]
        [InlineData("http://h.com/a", "ftp://o/x", "ftp://o/x")]
        [InlineData("h.com/a", "c", "c")]
        public void CombinesUrls(string baseUrl, string target, string expected)
        {
            // A fragment-only target replaces only the fragment, and a query-only target replaces
            // the query and drops any fragment. A host-only base gets "/" before the target. A
            // base without a scheme returns the target unchanged.
            Assert.Equal(expected, HtmlHelper.CombineUrl(baseUrl, target));
        }
    }
}
