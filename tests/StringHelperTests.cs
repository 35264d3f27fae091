/*
 * Exercises the static helpers in StringHelper, and ReverseComparer, through xUnit facts and one
 * theory. Each test feeds literal strings and asserts exact results, so the expected values also
 * serve as worked examples of each helper's contract. The groups cover moving a ref cursor over a
 * string, parsing words and attributes, picking text between marks, splitting, converting numbers,
 * filtering characters, wildcard and regex matching, finding a prefix in a sorted list, and
 * back-to-front ordering. No test shares state with another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ease.Helpers;
using Xunit;

namespace Tests
{
    public class StringHelperTests
    {
        [Fact]
        public void MovesACursorThroughText()
        {
            // Indexes: a=0, b=1, spaces at 2 and 3, c=4, d=5, comma=6, e=7, f=8; every forward
            // call passes 8, the last index, as its limit.
            string text = "ab  cd,ef";
            int i = 0;
            // The forward calls share i, so each starts where the previous one stopped: 0 moves to
            // the first space at 2, then to c at 4, then to the comma at 6.
            Assert.True(StringHelper.GotoNextWhiteSpaceChar(text, ref i, text.Length - 1));
            Assert.Equal(2, i);
            Assert.True(StringHelper.GotoNextNonWhiteSpaceChar(text, ref i, text.Length - 1));
            Assert.Equal(4, i);
            Assert.True(StringHelper.GotoNextChar(text, ref i, text.Length - 1, ','));
            Assert.Equal(6, i);
            // When the character is never found, the call returns false but still advances i to 9,
            // one past the limit, so callers must check the result before using i.
            Assert.False(StringHelper.GotoNextChar(text, ref i, text.Length - 1, '!'));
            Assert.Equal(9, i);
            i = 0;
            // Stops at whichever listed character comes first; there is no x, so the d at 5 wins.
            Assert.True(StringHelper.GotoNextCharOfAny(text, ref i, text.Length - 1, 'x', 'd'));
            Assert.Equal(5, i);
            i = 3;
            // Backward moves take no limit; from the space at 3, the nearest non-space behind is b
            // at 1.
            Assert.True(StringHelper.GotoPrevNonWhiteSpaceChar(text, ref i));
            Assert.Equal(1, i);
            i = 5;
            Assert.True(StringHelper.GotoPrevWhiteSpaceChar(text, ref i));
            Assert.Equal(3, i);
            i = 5;
            // Lands on the first character of the word that holds or precedes i: from d at 5 that
            // is c at 4, and from the space at 3 it walks back over b to a at 0.
            Assert.True(StringHelper.GotoPrevStartNonWhiteSpaceChar(text, ref i));
            Assert.Equal(4, i);
            i = 3;
            Assert.True(StringHelper.GotoPrevStartNonWhiteSpaceChar(text, ref i));
            Assert.Equal(0, i);
            // Index 9 is past the end, so the read yields '\0' instead of throwing.
            Assert.Equal('\0', StringHelper.ReadCharSafely(text, 9));
            Assert.Equal('a', StringHelper.ReadCharSafely(text, 0));
        }

        static string Pairs(Dictionary<string, string> dict)
        {
            // Joins pairs in the dictionary's enumeration order, so the asserted strings also
            // check the order in which attributes were added.
            return string.Join(",", dict.Select(kv => kv.Key + "=" + kv.Value));
        }

        [Fact]
        public void ParsesWordsAndAttributes()
        {
            // Spaces around '=' are allowed, a double-quoted value may hold spaces, and both ','
            // and ';' separate attributes in the calls below.
            string text = "name  = \"a b\", k=v; flag";
            int beg = 0;
            string name, value;
            // Reading starts at beg and stops after the first attribute; the last two arguments
            // are null here.
            Assert.True(StringHelper.ParseAttribute(text, ref beg, text.Length - 1, out name, out value, ",;", null, null));
            Assert.Equal("name", name);
            Assert.Equal("a b", value);

            var dict = StringHelper.ParseAttributes(text, ",;");
            // Keys keep their order in the text, and a bare name with no '=' maps to an empty
            // value.
            Assert.Equal(new[] { "name", "k", "flag" }, dict.Keys);
            Assert.Equal("v", dict["k"]);
            Assert.Equal("", dict["flag"]);

            beg = 0;
            string word;
            // The '>' in the fifth argument ends the word, and beg is left on it at 3; a '<' from
            // the last argument inside the word makes the parse fail instead.
            Assert.True(StringHelper.ParseWord("div>", ref beg, 3, out word, ">", "<"));
            Assert.Equal("div", word);
            Assert.Equal(3, beg);
            beg = 0;
            Assert.False(StringHelper.ParseWord("d<v", ref beg, 2, out word, ">", "<"));
            beg = 0;
            // a quoted value that never closes fails
            Assert.False(StringHelper.ParseAttributeValue("'abc", ref beg, 3, out value));
            beg = 0;
            // Two quotes in a row close an empty value at once, and the x after them is not read.
            Assert.True(StringHelper.ParseAttributeValue("''x", ref beg, 2, out value));
            Assert.Equal("", value);
            beg = 0;
            // a doubled quote stands for one quote character
            Assert.True(StringHelper.ParseAttributeValue("'a''b c'", ref beg, 7, out value));
            Assert.Equal("a'b c", value);
            // A name seen twice throws rather than overwriting the first value.
            Assert.Throws<ArgumentException>(() => StringHelper.ParseAttributes("a=1,a=2", ","));

            // a name without '=' keeps the next name whole; a closing quote may end the text
            Assert.Equal("checked=,name=x", Pairs(StringHelper.ParseAttributes("checked name=x", " ")));
            // After the bare b gets an empty value, c=3 is still read as its own pair.
            Assert.Equal("a=1,b=,c=3", Pairs(StringHelper.ParseAttributes("a=1 b c=3", " ")));
            Assert.Equal("a=1,b=2", Pairs(StringHelper.ParseAttributes("a='1' b='2'", " ")));
            // An empty quoted value gives an empty string, not the quotes themselves.
            Assert.Equal("k=", Pairs(StringHelper.ParseAttributes("k=\"\"", " ")));
        }

        [Fact]
        public void PicksTextBetweenMarks()
        {
            string text = "<a>1</a><a>2</a>";
            // The start mark matches regardless of case, and the first end mark after it closes
            // the pick.
            Assert.Equal("1", StringHelper.PickBetween(text, "<A>", "</a>"));
            // The last argument picks the second occurrence of the start mark.
            Assert.Equal("2", StringHelper.PickBetween(text, "<a>", "</a>", 2));
            // PickBetweenLast runs to the last end mark, so the inner end and start tags are kept.
            Assert.Equal("1</a><a>2", StringHelper.PickBetweenLast(text, "<a>", "</a>"));
            // With no end mark found, the pick runs to the end of the text; with no start mark
            // found, the result is empty.
            Assert.Equal("1</a><a>2</a>", StringHelper.PickBetween(text, "<a>", "<b>"));
            Assert.Equal("", StringHelper.PickBetween(text, "<b>", "</a>"));
            // A null start mark picks from the beginning of the text.
            Assert.Equal("<a>1", StringHelper.PickBetween(text, null, "</a>"));
            // A character array ends the pick at the first of those characters after the start
            // mark.
            Assert.Equal("1", StringHelper.PickBetween(text, "<a>", new[] { '<', '>' }));
            // The Last form stops before the final '>', which is why the closing tag loses only
            // its last character.
            Assert.Equal("1</a><a>2</a", StringHelper.PickBetweenLast(text, "<a>", new[] { '>' }));
            // No '<' follows the start mark here and the result is empty, unlike the missing
            // string end mark above.
            Assert.Equal("", StringHelper.PickBetweenLast("x<a>", "<a>", new[] { '<' }));
        }

        [Fact]
        public void SplitsText()
        {
            // Double quotes group a field so its comma stays inside, and two commas in a row give
            // an empty field.
            Assert.Equal(new[] { "a", "b,c", "", "d" }, StringHelper.SplitCsvLine("a,\"b,c\",,d"));
            Assert.Equal(new[] { "a", "" }, StringHelper.SplitCsvLine("a,"));
            // Only double quotes group; a single quote stays in the field as text.
            Assert.Equal(new[] { "x", "'y" }, StringHelper.SplitCsvLine("x,'y"));
            Assert.Equal(new[] { "a", "b", "c" }, StringHelper.SplitCsvLine("\"a\",b,\"c\""));
            Assert.Equal(new[] { "1", "two, 2" }, StringHelper.SplitCsvLine("1,\"two, 2\""));
            // Each piece is trimmed; None keeps the empty middle piece, while RemoveEmptyEntries
            // drops it.
            Assert.Equal(new[] { "a", "", "b" }, StringHelper.SplitAndTrim(" a ,, b ", new[] { ',' }, StringSplitOptions.None));
            Assert.Equal(new[] { "a", "b" }, StringHelper.SplitAndTrim(" a ,, b ", new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            // Pieces are trimmed before parsing, so " 3 " and " 10" read as numbers; a piece that
            // is not a number throws FormatException.
            Assert.Equal(new[] { 2, 3, 10 }, StringHelper.SplitIntoInt32("2-3 - 10", new[] { '-' }));
            Assert.Throws<FormatException>(() => StringHelper.SplitIntoInt32("2-x", new[] { '-' }));

            var parts = new List<string>();
            // Returns 3, the number of runs found, and fills parts with the trimmed whole text
            // followed by each run, split where the script changes.
            Assert.Equal(3, StringHelper.SplitBilingualText(" Nokia诺基亚N95 ", parts));
            Assert.Equal(new[] { "Nokia诺基亚N95", "Nokia", "诺基亚", "N95" }, parts);
            // Text in a single script gives 0 and puts only the whole text in the list.
            Assert.Equal(0, StringHelper.SplitBilingualText("plain", parts = new List<string>()));
            Assert.Equal(new[] { "plain" }, parts);
        }

        [Fact]
        public void ConvertsNumbersAndReplacesParameters()
        {
            // 'l' reads as 1, 'O' as 0 and '。' as a decimal point; with 1 as the second argument
            // and no point in the text, lO5 comes out as 10.5, and text with no digits gives 0.
            Assert.Equal(12.5, StringHelper.ConvertFromOCRResult("l2。5", 0));
            Assert.Equal(10.5, StringHelper.ConvertFromOCRResult("lO5", 1));
            Assert.Equal(0.0, StringHelper.ConvertFromOCRResult("--", 2));
            // A leading '#' or 0x means hexadecimal, surrounding spaces are trimmed first, and
            // invalid hex digits throw FormatException.
            Assert.Equal(255, StringHelper.ConvertToIntSmartly("#ff"));
            Assert.Equal(16, StringHelper.ConvertToIntSmartly("0x10"));
            Assert.Equal(-7, StringHelper.ConvertToIntSmartly(" -7 "));
            Assert.Equal(26, StringHelper.ConvertToIntSmartly(" 0x1A"));
            Assert.Equal(31, StringHelper.ConvertToIntSmartly(" #1F"));
            Assert.Throws<FormatException>(() => StringHelper.ConvertToIntSmartly("0xZ"));
            var args = new Dictionary<string, string> { { "name", "Ann" } };
            // Each match of the pattern is replaced by the args value for its first group; a
            // missing key gives an empty string, and text with no match comes back unchanged.
            Assert.Equal("Hi Ann, !", StringHelper.ReplaceWithParams("Hi {name}, {missing}!", @"\{(\w+)\}", args));
            Assert.Equal("none", StringHelper.ReplaceWithParams("none", @"\{(\w+)\}", args));
        }

        [Fact]
        public void RemovesReplacesAndPeeksCharacters()
        {
            string text = "a1b22c";
            Assert.Equal("abc", StringHelper.RemoveSpecialChars(text, char.IsDigit));
            // Nothing is removed here, and the same string instance is returned rather than a
            // copy.
            Assert.Same(text, StringHelper.RemoveSpecialChars(text, char.IsWhiteSpace));
            Assert.Equal("a_b__c", StringHelper.ReplaceSpecialChars(text, "12".ToCharArray(), '_'));
            // A replacer that returns '\0' drops the character instead of writing it.
            Assert.Equal("abc", StringHelper.ReplaceSpecialChars(text, ch => char.IsDigit(ch) ? '\0' : ch));
            Assert.Equal("ac", StringHelper.RemoveChars(text, "b12"));
            Assert.Equal("1", StringHelper.PeekSubString(text, char.IsDigit));
            Assert.Equal("22", StringHelper.LastPeekSubString(text, char.IsDigit));
            Assert.Equal("", StringHelper.PeekSubString("abc", char.IsDigit));
            Assert.Equal("12", StringHelper.LastPeekSubString("12", char.IsDigit));
            // The limit counts the three dots: 5 keeps two letters plus "...", 4 cuts plainly to
            // four letters, and text within the limit is untouched.
            Assert.Equal("ab...", StringHelper.TrunkString("abcdef", 5));
            Assert.Equal("abcd", StringHelper.TrunkString("abcdef", 4));
            Assert.Equal("abc", StringHelper.TrunkString("abc", 5));
            Assert.Equal("1, 2", StringHelper.Join(new List<int> { 1, 2 }, ", "));
            Assert.Equal("", StringHelper.Join(new List<int>(), ", "));
            // Empty items still get their separator, so the result starts with '|'.
            Assert.Equal("|b|c", StringHelper.Join(new List<string> { "", "b", "c" }, "|"));
            // Wraps the value in whichever quote it lacks; when it has both, it uses double quotes
            // and writes the inner double quote as &quot;.
            Assert.Equal("'a\"b'", StringHelper.GetQualifiedXpathProperyString("a\"b"));
            Assert.Equal("\"a'b\"", StringHelper.GetQualifiedXpathProperyString("a'b"));
            Assert.Equal("\"a'&quot;\"", StringHelper.GetQualifiedXpathProperyString("a'\""));
            Assert.True(StringHelper.IsHanzi('中'));
            Assert.False(StringHelper.IsAnsiLetter('é'));
        }

        [Fact]
        public void MatchesPatterns()
        {
            // Matching ignores case by default, and this pattern matches text that starts with x,
            // so the match need not begin at the first character; the literal ".txt" must still be
            // present.
            Assert.True(StringHelper.WildcardMatch("a%.txt", "xAbc.txt"));
            Assert.False(StringHelper.WildcardMatch("a%.txt", "abctxt"));
            Assert.False(StringHelper.WildcardMatch("a%", "A", '%', false));
            // Regex matching ignores case, so the lowercase pattern accepts "A12".
            Assert.True(StringHelper.RegexMatch("^a\\d+$", "A12"));
            // Both list helpers return the index of the first pattern that matches, or -1 when
            // none does.
            Assert.Equal(1, StringHelper.WildcardIndexOfList(new[] { "x%", "b*" }, "bb"));
            Assert.Equal(-1, StringHelper.RegexIndexOfList(new[] { "^x" }, "ax"));
            // A hit means any pattern occurs in the text, ignoring case; a null pattern list
            // counts as a hit.
            Assert.True(StringHelper.HitPatterns("Hello", new[] { "zz", "ELL" }));
            Assert.False(StringHelper.HitPatterns("Hello", new[] { "zz" }));
            Assert.True(StringHelper.HitPatterns("Hello", null));
        }

        /// <summary>
        /// '%' at the start, the end or both lets the text extend past the pattern on that side,
        /// and no '%' needs the whole text to match ignoring case; a backslash makes a following
        /// '%' literal, and "50\" still matches "50".
        /// </summary>
        [Theory]
        [InlineData("nokia", "Nokia", true)]
        [InlineData("%1680", "Nokia 1680", true)]
        [InlineData("Nokia%", "Nokia 1680", true)]
        [InlineData("%ia 16%", "Nokia 1680", true)]
        [InlineData("Nokia", "Nokia 1680", false)]
        [InlineData("\\%off", "%off", true)]
        [InlineData("50\\", "50", true)]
        [InlineData("%", "", true)]
        public void SmartlyMatchesByWildcardEnds(string pattern, string text, bool expected)
        {
            Assert.Equal(expected, StringHelper.SmartlyMatch(pattern, text));
        }

        [Fact]
        public void SmartlyFindsTheLongestSortedEntry()
        {
            // The list is sorted; each lookup returns the longest entry that the text starts with,
            // ignoring case, or -1 when none fits.
            var list = new List<string> { "Apple", "Nokia", "Nokia 1680", "Sony" };
            Assert.Equal(1, StringHelper.SmartlyIndexOfSortedList(list, "Nokia X"));
            Assert.Equal(2, StringHelper.SmartlyIndexOfSortedList(list, "Nokia 1680a"));
            Assert.Equal(3, StringHelper.SmartlyIndexOfSortedList(list, "Sony"));
            Assert.Equal(0, StringHelper.SmartlyIndexOfSortedList(list, "apple pie"));
            Assert.Equal(-1, StringHelper.SmartlyIndexOfSortedList(list, "Zed"));
            // "Aaa" sorts before every entry and starts with none of them, so the result is -1.
            Assert.Equal(-1, StringHelper.SmartlyIndexOfSortedList(list, "Aaa"));
            // The unsorted form finds the same entry with a case-insensitive comparison.
            Assert.Equal(1, StringHelper.SmartlyIndexOfList(list, "NOKIA"));
        }

        [Fact]
        public void ReverseComparerComparesFromTheEnd()
        {
            // Reversed, the words read "ba", "ab", "ac" and "b"; sorting those gives "ab", "ac",
            // "b", "ba", which is the asserted order read forwards.
            var words = new List<string> { "ab", "ba", "ca", "b" };
            words.Sort(new ReverseComparer());
            Assert.Equal(new[] { "ba", "ca", "b", "ab" }, words);
            Assert.Equal("dcba", ReverseComparer.GetReverse("abcd"));
            // With start 2 and count 2 it walks back from index 2, taking c and then b.
            Assert.Equal("cb", ReverseComparer.GetReverse("abcd", 2, 2));
            // null sorts before the empty string, and the empty string sorts before any text.
            Assert.True(ReverseComparer.Compare(null, "") < 0);
            Assert.True(ReverseComparer.Compare("", "a") < 0);
            Assert.Equal(0, ReverseComparer.Compare("", ""));
            // Ordinal comparison puts 'a' after 'B' because lowercase letters have higher code
            // points.
            Assert.True(ReverseComparer.Compare("a", "B", StringComparison.Ordinal) > 0);
            Assert.Equal(0, ReverseComparer.Compare("Z", "z", StringComparison.OrdinalIgnoreCase));
            Assert.True(ReverseComparer.Compare("ba", "ab", StringComparison.Ordinal, 1, 1) < 0);
            // A start of 2 is past the last index of "ab", so the call throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => ReverseComparer.GetReverse("ab", 2));
        }
    }
}
