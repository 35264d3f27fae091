using System;
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace Ease.Helpers
{
    public static class HtmlHelper
    {
        public static HtmlNode SafeGetBodyNode(HtmlDocument doc)
        {
            // Keeps replacing the node with whatever SelectSingleNode("body") returns until that
            // is null, so nested body elements resolve to the last one found; a null doc.Body
            // yields null.
            HtmlNode body = doc.Body;
            while (body != null)
            {
                var firstTag = body.SelectSingleNode("body");
                if (firstTag == null)
                    break;
                body = firstTag;
            }

            return body;
        }

        /// <summary>
        /// 模拟POST一个表单（含input text/password/hidden/checkbox/radio）；支持HTML（自动解析HTML中的字段值）+ 可选的参数。
        /// </summary>
        public static string PostForm(
            HttpHelperBase hh, Uri baseUri, string formHtml, IDictionary<string, string> args = null)
        {
            // Only the first node matched by SelectSingleNode("form") is posted, cast to HtmlTag.
            var doc = new HtmlDocument(formHtml);
            return PostForm(hh, baseUri, doc.SelectSingleNode("form") as HtmlTag, args);
        }

        private static void InnerAppendFormArgs(StringBuilder sb, string name, string value)
        {
            // The '&' goes only between pairs, so the first field has no leading separator; only
            // the value is URL-encoded.
            if (sb.Length > 0) sb.Append('&');
            sb.Append(name);
            sb.Append('=');
            sb.Append(UrlEncode(value));
        }

        public static string BuildPostData(HtmlTag htForm, IDictionary<string, string> args = null)
        {
            var data = new StringBuilder();
            // Fields are appended in document order; an args key with no matching input name adds
            // nothing.
            foreach (HtmlTag htInput in htForm.SelectDescendantNodes("input"))
            {
                var sType = htInput.GetAttributeValue("type").ToLowerInvariant();
                switch (sType)
                {
                    case "hidden":
                    case "text":
                    case "password":
                    case "checkbox":
                    case "radio":
                        if ((sType == "checkbox" || sType == "radio") && htInput.Attributes["checked"] == null)
                            break;
                        var sName = htInput.GetAttributeValue("name");
                        // An args entry overrides the markup value, but a null entry falls back to
                        // the value attribute.
                        var sValue = args != null && args.ContainsKey(sName) ? args[sName] : null;
                        if (sValue == null)
                        {
                            // Decoding first keeps entities from being encoded twice, e.g.
                            // value="a&amp;b" becomes "a&b" and then "a%26b".
                            sValue = HttpUtility.HtmlDecode(htInput.GetAttributeValue("value"));
                        }
                        // Checkbox and radio inputs are sent only when checked; other input types
                        // are skipped.
                        InnerAppendFormArgs(data, sName, sValue);
                        break;
                }
            }
            return data.ToString();
        }

        /// <summary>
        /// 模拟POST一个表单（含input text/password/hidden/checkbox/radio）；支持HTML（自动解析HTML中的字段值）+ 可选的参数。
        /// </summary>
        public static string PostForm(
            HttpHelperBase hh, Uri baseUri,
            HtmlTag htForm, IDictionary<string, string> args = null)
        {
            var sAction = htForm.GetAttributeValue("action");
            // The action is HTML-decoded first, so "&amp;" in markup becomes "&", then resolved
            // against baseUri.
            var uriPost = new Uri(baseUri, HttpUtility.HtmlDecode(sAction));
            var data = BuildPostData(htForm, args);
            // The body goes to the resolved action URL, with the base URI string passed as the
            // third argument.
            return hh.DoPost(uriPost.ToString(), data, baseUri.ToString(), 1);
        }

        /// <summary>
        /// These wrappers pass straight to HttpUtility; UrlEncode without an encoder uses
        /// HttpUtility's default UTF-8.
        /// </summary>
        public static string HtmlEncode(string s) => HttpUtility.HtmlEncode(s);

        public static string HtmlDecode(string s) => HttpUtility.HtmlDecode(s);

        public static string UrlEncode(string s) => HttpUtility.UrlEncode(s);

        public static string UrlEncode(string s, Encoding encoder) => HttpUtility.UrlEncode(s, encoder);

        public static string UrlDecode(string s) => HttpUtility.UrlDecode(s);

        public static string UrlEncodePathAndArgsOnly(string s)
        {
            var bDirty = false;
            var iIndex = 0;
            char ch;
            // The fast path scans for the first character that is neither a letter or digit below
            // 255 nor one of the listed delimiters; if none is found, s is returned unchanged.
            while (iIndex < s.Length)
            {
                ch = s[iIndex];
                if (ch < 255)
                {
                    if (Char.IsLetterOrDigit(ch)
                        || ("/:.?=&%-_*!()'".IndexOf(ch) >= 0)
                       )
                    {
                        ++iIndex;
                        continue;
                    }
                }
                bDirty = true;
                break;
            }

            if (!bDirty)
                return s;

            // The clean prefix is copied as is; from the first unclean character onward, text
            // between delimiters is encoded and the delimiters stay literal. For example, "a/b c"
            // stops at index 3, and " c" encodes to "+c", giving "a/b+c".
            var sb = new StringBuilder(s.Substring(0, iIndex));
            while (iIndex < s.Length)
            {
                var iSplit = s.IndexOfAny("/:.?=&%-_*!()'".ToCharArray(), iIndex);
                if (iSplit < 0)
                {
                    sb.Append(UrlEncode(s.Substring(iIndex)));
                    break;
                }
                sb.Append(UrlEncode(s.Substring(iIndex, iSplit - iIndex)));
                sb.Append(s[iSplit]);
                iIndex = iSplit + 1;
            }
            return sb.ToString();
        }

        /// <summary>
        /// 转换 "\uXXXX"（或 "%uXXXX"）为对应的Unicode字符
        /// </summary>
        public static string UDecode(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (var i = 0; i < s.Length; i++)
            {
                var ch = s[i];
                // A match needs at least five characters after i (the 'u' plus four), so an escape
                // too close to the end is copied literally.
                if (i < s.Length - 5 && (ch == '\\' || ch == '%') && (s[i + 1] == 'u' || s[i + 1] == 'U'))
                {
                    var iChar = MiscHelper.HexStr2Int32(s, i + 2);
                    sb.Append((char)iChar);
                    // The five characters after the prefix ('u' and the four that follow) are
                    // skipped after the decoded character is appended.
                    i += 5;
                    continue;
                }
                sb.Append(ch);
            }
            return sb.ToString();
        }

        public static string UEncode(string s, char chPrefix)
        {
            var sb = new StringBuilder(s.Length);
            for (var i = 0; i < s.Length; i++)
            {
                var ch = s[i];
                var iChar = (int)ch;
                // Only characters above 255 are escaped, as prefix, 'u' and four hex digits, high
                // nibble first: 0x4E2D looks up HexTable at 4, 14, 2, 13; all others pass through.
                if (iChar > 255)
                {
                    sb.Append(chPrefix);
                    sb.Append('u');
                    var iTemp = (iChar >> 12) & 0xf;
                    sb.Append(MiscHelper.HexTable[iTemp]);
                    iTemp = (iChar >> 8) & 0xf;
                    sb.Append(MiscHelper.HexTable[iTemp]);
                    iTemp = (iChar >> 4) & 0xf;
                    sb.Append(MiscHelper.HexTable[iTemp]);
                    iTemp = iChar & 0xf;
                    sb.Append(MiscHelper.HexTable[iTemp]);
                }
                else
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }

        public static string GetUrlRoot(string url)
        {
            if (!String.IsNullOrEmpty(url))
            {
                var iStar = url.IndexOf("://");
                if (iStar > 0)
                {
                    var iStop = url.IndexOf('/', iStar + 3);
                    if (iStop <= 0)
                        return url + "/";
                    return url.Substring(0, iStop + 1);
                }
            }
            return "/";
        }

        public static string CombineUrl(string baseUrl, string targetUrl)
        {
            // A target that already has "://", or a base without one, is returned unchanged.
            if (String.IsNullOrEmpty(targetUrl) || String.IsNullOrEmpty(baseUrl))
                return targetUrl;

            int iStar;
            int iStop;
            iStar = targetUrl.IndexOf("://");
            if (iStar > 0)
                return targetUrl;
            iStar = baseUrl.IndexOf("://");
            if (iStar <= 0)
                return targetUrl;
            // iStar is moved past "://" and any extra slashes, so it points at the first host
            // character.
            for (iStar += 3; baseUrl[iStar] == '/'; ++iStar) { }
            switch (targetUrl[0])
            {
                case '/':
                    iStop = baseUrl.IndexOf('/', iStar);
                    break;

                case '#':
                    iStop = baseUrl.LastIndexOf('#');
                    if (iStop < 0 && iStar > baseUrl.LastIndexOf('/'))
                        baseUrl = baseUrl + '/';
                    break;

                case '?':
                    iStop = baseUrl.LastIndexOf('?');
                    if (iStop < 0 && iStar > baseUrl.LastIndexOf('/'))
                        baseUrl = baseUrl + '/';
                    break;

                default:
                    iStop = baseUrl.LastIndexOf('/');
                    if (iStar > iStop)
                    {
                        iStop = -1;
                        baseUrl = baseUrl + '/';
                    }
                    else
                    {
                        ++iStop;
                    }
                    break;
            }
            if (iStop < 0)
                return baseUrl + targetUrl;
            return baseUrl.Substring(0, iStop) + targetUrl;
        }
    }
}
