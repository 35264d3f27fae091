/*
 * Static helpers for scanning, parsing, matching and splitting text. The Goto* methods move a ref
 * cursor forward or backward inside an inclusive window. ParseWord, ParseAttributeValue,
 * ParseAttribute and ParseAttributes build on them to read name=value pairs, with quoted values,
 * into a dictionary. Other groups take substrings between markers, match text against substring,
 * wildcard, regex or prefix patterns (including a binary search over a sorted pattern list), split
 * CSV lines and separated lists, and clean up OCR digit strings. The methods share no state; the
 * parsers pass only the ref cursor between them, each leaving it where the next call should start.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Ease.Helpers
{
	public static class StringHelper
	{
		/// <summary>
		/// Predicate used by RemoveSpecialChars, PeekSubString and LastPeekSubString to pick
		/// characters.
		/// </summary>
		public delegate bool CheckCharDelegate(char ch);
		public delegate bool CheckStringDelegate(string text);
		/// <summary>
		/// Maps a character to its replacement; returning '\0' (default char) makes
		/// ReplaceSpecialChars drop the character.
		/// </summary>
		public delegate char ReplaceCharDelegate(char ch);

		/// <summary>
		/// Removes every character for which d returns true. When nothing matches, the input
		/// instance itself is returned rather than an equal copy.
		/// </summary>
		public static string RemoveSpecialChars(string text, CheckCharDelegate d)
		{
			bool hitted = false;
			var sb = new StringBuilder(text.Length);
			foreach (var ch in text) {
				if (d(ch)) {
					hitted = true;
				}
				else {
					sb.Append(ch);
				}
			}

			// NOTE: 没有需要移除的字符就返回以前的实例以加快效率
			if (!hitted) {
				return text;
			}

			return sb.ToString();
		}

		/// <summary>
		/// Builds the result from d's answer for each character, so one delegate can both replace
		/// and delete (by returning '\0'). A new string is built even when nothing changes.
		/// </summary>
		public static string ReplaceSpecialChars(string text, ReplaceCharDelegate d)
		{
			var sb = new StringBuilder(text.Length);
			foreach (var ch in text) {
				char replaceWith = d(ch);
				if (replaceWith != default(char)) {
					sb.Append(replaceWith);
				}
			}

			return sb.ToString();
		}

		public static string ReplaceSpecialChars(string text, char[] charsToReplace, char chReplaceWith)
		{
			// Characters listed in charsToReplace become chReplaceWith and all others pass
			// through; passing '\0' as chReplaceWith removes the listed characters instead,
			// through the overload's default-char rule.
			return ReplaceSpecialChars(text, delegate(char ch) {
				return (Array.IndexOf(charsToReplace, ch) < 0 ? ch : chReplaceWith);
			});
		}

		/// <summary>
		/// 一般在读取 string 对象时，经常碰到这样的需求，当访问的索引出界时，可能是 string 对象过短了，也可
		/// 能是索引位置设置的有问题，总之在多数情形下，转而返回一个无效的字符或者当作没有看到是可以解决问题的
		/// 由该方法封装实现
		/// </summary>
		/// <param name="text">源字符串</param>
		/// <param name="index">读取字符的索引</param>
		/// <returns>正常情况下返回索引的字符，索引超出范围则返回 '\0'</returns>
		public static char ReadCharSafely(string text, int index)
		{
			// The bounds check also covers negative indices, so callers can probe one position
			// before the start or past the end.
			if (index >= 0 && index < text.Length) {
				return text[index];
			}
			return '\0';
		}

		/// <summary>
		/// 游标前进到下一个指定的字符位置处
		/// </summary>
		/// <param name="text">待移动游标的文本内容</param>
		/// <param name="beg">开始寻找的游标位置，它正确返回后将处于指定的字符或超出搜索范围</param>
		/// <param name="end">结束寻找的位置</param>
		/// <param name="c">指定的字符</param>
		/// <returns>返回游标是否移动成功，移动得到指定的字符或超出搜索范围时返回 true，其它情形包括要求的
		/// 索引超出范围则返回 false</returns>
		public static bool GotoNextChar(string text, ref int beg, int end, char c)
		{
			// end is inclusive and is not clamped to text.Length - 1, so callers must keep it
			// inside the text. When no match exists in the window the method returns false with
			// beg left at end + 1, not at its starting value.
			while (beg <= end) {
				if (c == text[beg]) {
					return true;
				}
				++beg;
			}
			return false;
		}

		/// <summary>
		/// 游标前进到下一个指定的字符数组中的任一字符处
		/// </summary>
		/// <param name="text">待移动游标的文本内容</param>
		/// <param name="beg">开始寻找的游标位置，它正确返回后将处于指定的字符或超出搜索范围</param>
		/// <param name="end">结束寻找的位置</param>
		/// <param name="chars">指定的字符数组</param>
		/// <returns>返回游标是否移动成功，移动到指定的字符数组中的任意字符或超出搜索范围时返回 true，其它
		/// 情形包括要求的索引超出范围则返回 false</returns>
		public static bool GotoNextCharOfAny(string text, ref int beg, int end, params char[] chars)
		{
			// Same scan as GotoNextChar, but any character listed in chars stops it; an empty
			// chars array never matches, so beg ends at end + 1 and false is returned.
			while (beg <= end) {
				if (Array.IndexOf(chars, text[beg]) >= 0) {
					return true;
				}
				++beg;
			}
			return false;
		}

		/// <summary>
		/// 游标前进到一个非 WhiteSpace 字符的位置处
		/// </summary>
		/// <param name="text">待移动游标的文本内容
		/// <param name="beg">开始寻找的游标位置，它正确返回后将处于 Non-WhiteSpace 字符或超出搜索范围</param>
		/// <param name="end">结束寻找的位置</param>
		/// <returns>返回游标是否移动成功，移动到 Non-WhiteSpace 字符或超出搜索范围时返回 true，其它情形包括
		/// 要求的索引超出范围则返回 false</returns>
		public static bool GotoNextNonWhiteSpaceChar(string text, ref int beg, int end)
		{
			// char.IsWhiteSpace(string, int) reads the character at beg, so beg must lie inside
			// text. ParseAttribute uses this to skip spaces around '=', and ParseAttributes uses
			// it to skip spaces between pairs.
			while (beg <= end) {
				if (!char.IsWhiteSpace(text, beg)) {
					return true;
				}
				++beg;
			}
			return false;
		}

		/// <summary>
		/// 游标前进到下一个 WhiteSpace 字符的位置处
		/// </summary>
		/// <param name="text">待移动游标的文本内容
		/// <param name="beg">开始寻找的游标位置，它正确返回后将处于 WhiteSpace 字符或超出搜索范围</param>
		/// <param name="end">结束寻找的位置</param>
		/// <returns>返回游标是否移动成功，移动到下一个 WhiteSpace 字符或超出搜索范围时返回 true，其它情形
		/// 包括要求的索引超出范围则返回 false</returns>
		public static bool GotoNextWhiteSpaceChar(string text, ref int beg, int end)
		{
			while (beg <= end) {
				if (char.IsWhiteSpace(text, beg)) {
					return true;
				}
				++beg;
			}
			return false;
		}

		/// <summary>
		/// 游标后退到一个非 WhiteSpace 字符的位置处
		/// </summary>
		/// <param name="text">待移动游标的文本内容
		/// <param name="beg">开始寻找的游标位置，它正确返回后将处于 Non-WhiteSpace 字符或超出搜索范围</param>
		/// <param name="end">结束寻找的位置</param>
		/// <returns>返回游标是否移动成功，移动到 Non-WhiteSpace 字符或超出搜索范围时返回 true，其它情形包括
		/// 要求的索引超出范围则返回 false</returns>
		public static bool GotoPrevNonWhiteSpaceChar(string text, ref int beg, int end = 0)
		{
			// Scans backward with end as the lower bound (default 0); on false beg is end - 1,
			// which is -1 with the default.
			while (beg >= end) {
				if (!char.IsWhiteSpace(text, beg)) {
					return true;
				}
				--beg;
			}
			return false;
		}

		/// <summary>
		/// 游标后退到下一个 WhiteSpace 字符的位置处
		/// </summary>
		/// <param name="text">待移动游标的文本内容
		/// <param name="beg">开始寻找的游标位置，它正确返回后将处于 WhiteSpace 字符或超出搜索范围</param>
		/// <param name="end">结束寻找的位置</param>
		/// <returns>返回游标是否移动成功，移动到下一个 WhiteSpace 字符或超出搜索范围时返回 true，其它情形
		/// 包括要求的索引超出范围则返回 false</returns>
		public static bool GotoPrevWhiteSpaceChar(string text, ref int beg, int end = 0)
		{
			// Backward counterpart of GotoNextWhiteSpaceChar, with the same end - 1 result on
			// false.
			while (beg >= end) {
				if (char.IsWhiteSpace(text, beg)) {
					return true;
				}
				--beg;
			}
			return false;
		}

		/// <summary>
		/// 游标后退到一个 WhiteSpace 字符之后的非 WhiteSpace 字符的起始位置处
		/// </summary>
		/// <param name="text">待移动游标的文本内容
		/// <param name="beg">开始寻找的游标位置，它正确返回后将处于 Non-WhiteSpace 字符或超出搜索范围</param>
		/// <param name="end">结束寻找的位置</param>
		/// <returns>返回游标是否移动成功，移动到 Non-WhiteSpace 字符或超出搜索范围时返回 true，其它情形包括
		/// 要求的索引超出范围则返回 false</returns>
		public static bool GotoPrevStartNonWhiteSpaceChar(string text, ref int beg, int end = 0)
		{
			// First steps back onto the nearest non-whitespace character, then keeps going back
			// while characters stay non-whitespace, then steps forward one, leaving beg on the
			// first character of that word. Example: text "ab cd  " with beg 6 stops first at 4
			// ('d'), passes 3 ('c'), stops at the space at 2, and the increment gives 3.
			if (!GotoPrevNonWhiteSpaceChar(text, ref beg, end)) {
				return false;
			}

			do {
				--beg;
			} while (beg >= end && !char.IsWhiteSpace(text, beg));

			++beg;
			return true;
		}

		/// <summary>
		/// 解析面向 PHP/Perl 数组应用的一种普通的成份，它包括以字母开头的字母/数字/'.'/':'的序列，以任意的
		/// 空格结束并碰到属于指定的结束字符列表中的任一字符或着碰到不在有效字符列表中的字符时结束
		/// </summary>
		/// <param name="text">待解析的文本内容</param>
		/// <param name="beg">开始寻找的位置</param>
		/// <param name="end">结束寻找的位置</param>
		/// <param name="word">解析结果</param>
		/// <param name="eowChars">允许的结束字符集合</param>
		/// <param name="invalidChars">非法的结束字符集合</param>
		/// <returns>解析成功返回 true，其它情形则返回 false</returns>
		public static bool ParseWord(string text, ref int beg, int end, out string word,
			string eowChars, string invalidChars)
		{
			// Reads from beg until whitespace or a character in eowChars, leaving beg on that stop
			// character or at end + 1. A character in invalidChars aborts with false, word empty
			// and beg on that character; a null set turns its check off. An empty word also gives
			// false, for example when beg already sits on a stop character.
			word = string.Empty;

			int pos = beg;
			while (beg <= end) {
				char c = text[beg];
				if (char.IsWhiteSpace(c)
					|| (eowChars != null && eowChars.IndexOf(c) >= 0)) {
					break;
				}
				else if (invalidChars != null && invalidChars.IndexOf(c) >= 0) {
					return false;
				}
				++beg;
			}

			word = text.Substring(pos, beg - pos);
			return (word.Length > 0);
		}

		/// <summary>
		/// Reads one value at beg, which must lie inside text. Values not starting with ' or " go
		/// to ParseWord. Quoted values are copied into sb without their surrounding quotes, a
		/// doubled quote giving one quote, and invalidChars is not consulted for them. Example:
		/// "a""b" x with beg 0 gives a"b and leaves beg on the space after the closing quote.
		/// </summary>
		public static bool ParseAttributeValue(string text, ref int beg, int end, out string value,
			string eowChars = null, string invalidChars = null)
		{
			value = string.Empty;

			// 解决目标次要拆除的引号势头以及内部引号的使用问题
			char q = text[beg];
			if (q != '"' && q != '\'') {
				// 没有被引号包括就按通常的单词模式处理
				return ParseWord(text, ref beg, end, out value, eowChars, invalidChars);
			}

			// pos keeps the opening quote's index so the quote branch can tell an empty "" from a
			// closing quote further on.
			int pos = beg;
			bool expectedMore = false;
			var sb = new StringBuilder();
			while (++beg <= end) {
				char c = text[beg];

				if (c == q) {
					// An empty quoted value, such as "" with nothing between the quotes, or a
					// closing quote that is the last character in range.
					if (pos + 1 == beg || beg >= end) {
						++beg;
						value = sb.ToString();
						return true;
					}

					// Looks one past the quote: a different character means this was the closing
					// quote, and beg stays on that character for the caller. The same quote again
					// is an embedded quote; one copy is kept and the loop's increment skips the
					// second.
					++beg;
					char next = text[beg];
					if (next != q) {
						break;
					}

					// 属性值中内含引号则必须将“引号 + 引号”包裹在外面
					expectedMore = true;
					sb.Append(c);
				}
				else if (expectedMore) {
					// After an embedded quote, whitespace is kept. The first non-whitespace
					// character either ends the value, when it is in eowChars, or clears the flag
					// and is kept.
					if (char.IsWhiteSpace(c)) {
						// 只要还没有 break 那么空格就是属于值列表自身的
						sb.Append(c);
					}
					else {
						// 紧贴结束引号之后的字符就是列表之后的字符
						// '"p1, p2".method2'
						if (eowChars != null && eowChars.IndexOf(c) >= 0) {
							break;
						}
						// 依然是属性列表中的“引号 + 引号”内部的合法字符
						expectedMore = false;
						sb.Append(c);
					}
				}
				else {
					sb.Append(c);
				}
			}

			// The text ran out before the closing quote.
			if (beg > end) {
				return false;
			}

			value = sb.ToString();
			return true;
		}

		/// <summary>
		/// Reads a name, optional whitespace, '=', optional whitespace, then a value. If no '='
		/// follows, beg returns to nameEnd so spaces after a bare name are left for the caller, and
		/// value stays empty. If '=' is followed only by whitespace up to end, the result is true
		/// with an empty value and beg at end + 1.
		/// </summary>
		public static bool ParseAttribute(string text, ref int beg, int end, out string name,
			out string value, string eowChars, string invalidCharsOfName, string invalidCharsOfValue)
		{
			value = string.Empty;

			// '=' is added to the name's stop set so "a=1" splits without spaces; for example,
			// eowChars "," becomes ",=".
			string actualEowChars = eowChars == null ? "=" : eowChars + '=';
			if (!ParseWord(text, ref beg, end, out name, actualEowChars, invalidCharsOfName)) {
				return false;
			}

			// 只认可属性名称之后紧接'='的模式
			int nameEnd = beg;
			char eq = GotoNextNonWhiteSpaceChar(text, ref beg, end)
				? text[beg] : default(char);
			if (eq == '=') {
				++beg;
				if (GotoNextNonWhiteSpaceChar(text, ref beg, end)) {
					return ParseAttributeValue(text, ref beg, end, out value,
						eowChars, invalidCharsOfValue);
				}
			}
			else {
				beg = nameEnd;
			}

			// A name with no '=' after it still counts as an attribute, with an empty value, and
			// leaves the cursor at the end of the name.
			return true;
		}

		/// <summary>
		/// Parses the whole string, with end set to the last index.
		/// </summary>
		public static Dictionary<string, string> ParseAttributes(string text, string eowChars,
			string invalidCharsOfName = null, string invalidCharsOfValue = null)
		{
			int beg = 0;
			int end = text.Length - 1;
			return ParseAttributes(text, ref beg, end, eowChars, invalidCharsOfName, invalidCharsOfValue);
		}
		/// <summary>
		/// Each pass reads one pair, then ++beg steps over the character that stopped it (a
		/// separator or a space) and whitespace is skipped to the next name. Dictionary.Add throws
		/// on a repeated name, and the first pair that fails ends the loop, returning the pairs
		/// read so far. Example: "a=1, b='x y'" with eowChars ",": a gets 1 and stops on ','; the
		/// step and skip land on 'b'; b gets x y.
		/// </summary>
		public static Dictionary<string, string> ParseAttributes(string text, ref int beg, int end, string eowChars,
			string invalidCharsOfName, string invalidCharsOfValue)
		{
			var dict = new Dictionary<string, string>();

			while (beg < end) {
				string name, value;
				if (!ParseAttribute(text, ref beg, end, out name, out value, eowChars, invalidCharsOfName, invalidCharsOfValue)) {
					break;
				}
				dict.Add(name, value);
				++beg;
				GotoNextNonWhiteSpaceChar(text, ref beg, end);
			}

			return dict;
		}

		/// <summary>
		/// Wraps a value as an XPath string literal. Bit 0x1 marks a single quote and bit 0x2 a
		/// double quote. Values without single quotes get single quotes, values with only single
		/// quotes get double quotes, and when both kinds occur the double quotes become &amp;quot;
		/// inside a double-quoted literal. Example: it's becomes "it's".
		/// </summary>
		public static string GetQualifiedXpathProperyString(string property)
		{
			int flags = 0;
			if (property.IndexOf('\'') >= 0) {
				flags |= 0x1;
			}
			if (property.IndexOf('\"') >= 0) {
				flags |= 0x2;
			}

			switch (flags) {
				case 0:
				case 2:
					// 没有单引号的模式，单引号总体是安全的
					return "'" + property + "'";
				case 1:
					// 只含单引号的模式，不能避免双引号的话就统一使用双引号模式
					return "\"" + property + "\"";
				default:
					// 引号和单引号都有的时候就只能将双引号成对替换
					return "\"" + property.Replace("\"", "&quot;") + "\"";
			}
		}

		public static double ConvertFromOCRResult(string text, int precision)
		{
			// 转换出结果后浮点数亦或者整数类型的表达
			bool convertToInt = true;
			var sb = new StringBuilder();
			int i = text.Length;
			// Walking backward while inserting at index 0 keeps the characters in their original
			// order.
			while (i-- > 0) {
				char ch = text[i];
				if (char.IsDigit(ch)) {
					sb.Insert(0, ch);
				}
				else if (ch == '.' || ch == '。') {
					sb.Insert(0, '.');
					convertToInt = false;
				}
				else if (ch == 'o' || ch == 'O') {
					sb.Insert(0, '0');
				}
				else if (ch == 'g') {
					sb.Insert(0, '9');
				}
				else if (ch == 'b') {
					sb.Insert(0, '6');
				}
				else if (ch == 's' || ch == 'S') {
					sb.Insert(0, '5');
				}
				else if (ch == 'i' || ch == 'I' || ch == 'l' || ch == 'L') {
					sb.Insert(0, '1');
				}
				else if (ch == 'z' || ch == 'Z') {
					sb.Insert(0, '2');
				}
				else if (ch == 'B') {
					sb.Insert(0, '8');
				}
				else if (ch == 'T') {
					sb.Insert(0, '7');
				}
			}

			// 在 OCR 利用中如果我们遇到了这个问题，从调试之处查找一下 OCR 自身的图像处理
			// 有无问题
			if (sb.Length == 0) {
				return 0.0D;
			}

			// 在缺失小数点标志的时候给它挖坑成小数点位置
			if (convertToInt && precision > 0 && precision < sb.Length) {
				sb.Insert(sb.Length - precision, '.');
			}

			return Convert.ToDouble(sb.ToString(), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Keeps the characters of input that do not appear in chars; unlike RemoveSpecialChars, it
		/// always builds a new string.
		/// </summary>
		public static string RemoveChars(string input, string chars)
		{
			// 构造出移除无用字符之后的经过修改的字符串
			var sb = new StringBuilder(input.Length);
			for (int i = 0; i < input.Length; i++) {
				if (chars.IndexOf(input[i]) < 0) {
					sb.Append(input[i]);
				}
			}
			return sb.ToString();
		}

		// 从文本中提取指定起始位置的子字符串
		public static string PickBetween(string text, string beg, string end, int offset = 0,
										 StringComparison comparison = StringComparison.OrdinalIgnoreCase)
		{
			// A null or empty beg starts at index 0 and ignores offset. Otherwise the result
			// starts after the first beg at or after offset and runs to the first end after that,
			// or to the end of text when end does not occur. A beg that is not found gives an
			// empty string. Example: "k=[v]" with "[" and "]" gives v.
			int len = beg == null ? 0 : beg.Length;
			int pos = len == 0 ? 0 : text.IndexOf(beg, offset, comparison);
			if (pos < 0) {
				return string.Empty;
			}
			pos += len;

			int i = text.IndexOf(end, pos, comparison);
			if (i < 0) {
				return text.Substring(pos);
			}

			return text.Substring(pos, i - pos);
		}

		public static string PickBetweenLast(string text, string beg, string end, int offset = 0,
											 StringComparison comparison = StringComparison.OrdinalIgnoreCase)
		{
			// Starts like PickBetween, but end is found with LastIndexOf over the whole text, so
			// the result runs to the last end; if that end lies before the start, the rest of the
			// text is returned. Example: "[a][b]" with "[" and "]" gives a][b.
			int len = beg == null ? 0 : beg.Length;
			int pos = len == 0 ? 0 : text.IndexOf(beg, offset, comparison);
			if (pos < 0) {
				return string.Empty;
			}
			pos += len;

			// NOTE: 确保搜索的上下文和 pos 的关系
			int i = text.LastIndexOf(end, comparison);
			if (i < pos) {
				return text.Substring(pos);
			}

			return text.Substring(pos, i - pos);
		}

		public static string PickBetween(string text, string beg, char[] endOfAnyChars, int offset = 0,
										 StringComparison comparison = StringComparison.OrdinalIgnoreCase)
		{
			// IndexOfAny matches characters ordinally, so comparison applies only to finding beg.
			int len = beg == null ? 0 : beg.Length;
			int pos = len == 0 ? 0 : text.IndexOf(beg, offset, comparison);
			if (pos < 0) {
				return string.Empty;
			}
			pos += len;

			int i = text.IndexOfAny(endOfAnyChars, pos);
			if (i < 0) {
				return text.Substring(pos);
			}

			return text.Substring(pos, i - pos);
		}

		public static string PickBetweenLast(string text, string beg, char[] endOfAnyChars, int offset = 0,
											 StringComparison comparison = StringComparison.OrdinalIgnoreCase)
		{
			// As in PickBetweenLast, the last of any endOfAnyChars in the whole text ends the
			// result, and one lying before the start yields the rest of the text.
			int len = beg == null ? 0 : beg.Length;
			int pos = len == 0 ? 0 : text.IndexOf(beg, offset, comparison);
			if (pos < 0) {
				return string.Empty;
			}
			pos += len;

			// NOTE: 确保搜索的上下文和 pos 的关系
			int i = text.LastIndexOfAny(endOfAnyChars);
			if (i < pos) {
				return text.Substring(pos);
			}

			return text.Substring(pos, i - pos);
		}

		/// <summary>
		/// True when text contains any pattern as a substring; a null or empty pattern list means
		/// no filter and also gives true. An empty string among the patterns matches any text.
		/// </summary>
		public static bool HitPatterns(string text, string[] patterns,
									   StringComparison comparison = StringComparison.OrdinalIgnoreCase)
		{
			// 不合法的筛选条件统统认为满足
			if (patterns == null || patterns.Length == 0) {
				return true;
			}

			// 查找可用的匹配模式
			foreach (var ptn in patterns) {
				if (text.IndexOf(ptn, comparison) >= 0) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Index of the first entry in list that RegexMatch accepts for text, or -1.
		/// </summary>
		public static int RegexIndexOfList(IList<string> list, string text, char wildcard = '%', bool ignoreCase = true)
		{
			for (int i = 0; i < list.Count; i++) {
				if (RegexMatch(list[i], text, wildcard, ignoreCase)) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// pattern is a .NET regular expression compiled on every call; IsMatch succeeds on a match
		/// anywhere in text.
		/// </summary>
		public static bool RegexMatch(string pattern, string text, char wildcard = '%', bool ignoreCase = true)
		{
			var options = (ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
			var regex = new Regex(pattern, options);
			return regex.IsMatch(text);
		}

		public static int WildcardIndexOfList(IList<string> list, string text, char wildcard = '%', bool ignoreCase = true)
		{
			for (int i = 0; i < list.Count; i++) {
				if (WildcardMatch(list[i], text, wildcard, ignoreCase)) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Escapes '.' and turns each wildcard into '.*'; other regex metacharacters keep their
		/// meaning. The regex has no anchors, so "ab%" matches "xaby" as well as "abc".
		/// </summary>
		public static bool WildcardMatch(string pattern, string text, char wildcard = '%', bool ignoreCase = true)
		{
			string s = pattern.Replace(".", "\\.").Replace(wildcard.ToString(), ".*");
			var options = (ignoreCase ? RegexOptions.IgnoreCase: RegexOptions.None);
			var regex = new Regex(s, options);
			return regex.IsMatch(text);
		}

		/// <summary>
		/// A leading wildcard alone gives EndsWith, a trailing one alone gives StartsWith, both
		/// give Contains, and neither gives Equals, all under comparison. A leading or trailing
		/// backslash is stripped without setting a flag, so "\%a" must equal "%a" exactly. Example:
		/// "%nokia%" tests whether text contains nokia.
		/// </summary>
		public static bool SmartlyMatch(string pattern, string text, char wildcard = '%',
										StringComparison comparison = StringComparison.CurrentCultureIgnoreCase)
		{
			bool rc = false;

			// 0bit: BOS Wildcard present, 1 means present; 1bit: EOS Wildcard present, 1 means present; 0,0 Equal match; 1,1 Contains match
			int flags = 0;

			string actualPattern = pattern;
			int len = actualPattern.Length;

			if (len >= 1) {
				bool has = false;

				if (actualPattern[0] == '\\') {
					has = true;
				}
				else if (actualPattern[0] == wildcard) {
					flags |= 0x1;
					has = true;
				}

				if (has) {
					actualPattern = actualPattern.Substring(1);
					len = actualPattern.Length;
				}

				// The trailing check needs at least two characters left, so "%" alone becomes an
				// empty EndsWith test, which any text passes.
				if (len >= 2) {
					has = false;

					if (actualPattern[len - 1] == '\\') {
						has = true;
					}
					else if (actualPattern[len - 1] == wildcard) {
						flags |= 0x2;
						has = true;
					}

					if (has) {
						actualPattern = actualPattern.Substring(0, len - 1);
					}
				}
			}

			switch (flags) {
				case 1:
					rc = text.EndsWith(actualPattern, comparison);
					break;
				case 2:
					rc = text.StartsWith(actualPattern, comparison);
					break;
				case 3:
					rc = (text.IndexOf(actualPattern, comparison) >= 0);
					break;
				default:
					rc = text.Equals(actualPattern, comparison);
					break;
			}

			return rc;
		}

		/// <summary>
		/// First index whose entry SmartlyMatch accepts, so list order sets priority; -1 when none
		/// does.
		/// </summary>
		public static int SmartlyIndexOfList(IList<string> list, string text, char wildcard = '%',
											 StringComparison comparison = StringComparison.CurrentCultureIgnoreCase)
		{
			for (int i = 0; i < list.Count; i++) {
				if (SmartlyMatch(list[i], text, wildcard, comparison)) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Binary search of an ascending sorted list for an entry that is a prefix of text: each
		/// entry is compared with text cut to the entry's length. A hit is recorded and the search
		/// keeps moving right looking for a longer matching entry; the first miss after a hit stops
		/// it. Returns -1 when no entry is a prefix.
		/// </summary>
		public static int SmartlyIndexOfSortedList(IList<string> list, string text,
										  StringComparison comparison = StringComparison.CurrentCultureIgnoreCase)
		{
			int iBeg = 0;
			int iEnd = list.Count - 1;

			// 结果集
			int result = -1;

			// 特殊用途变量集
			int nextMidStep = -1;
			int backMid = -1;
			while (iBeg <= iEnd) {
				int iMid;
				// A set nextMidStep replaces the midpoint for a one-step walk backward. backMid
				// records where the forward search resumes after that walk and is cleared whenever
				// a normal midpoint is taken.
				if (nextMidStep < 0) {
					iMid = (iBeg + iEnd) / 2;
					backMid = -1;
				}
				else {
					iMid = nextMidStep;
					nextMidStep = -1;
				}

				string pattern = list[iMid];
				string actualText = text;
				// Only the first pattern.Length characters of text take part, so a shorter entry
				// can compare equal as a prefix, while a longer entry never equals the shorter
				// text.
				if (pattern.Length < actualText.Length) {
					actualText = actualText.Substring(0, pattern.Length);
				}

				int value = string.Compare(pattern, actualText, comparison);
				if (value == 0) {
					result = iMid;
					iBeg = iMid + 1;
					if (iBeg <= iEnd) {
						continue;
					}
					else {
						break;
					}
				}
				else {
					// 如果找到结果后在本循环中又发现了“字符列表中的之前的元素是本次搜索的子集”的
					// 情形就回退本次循环的所有运算
					if (result >= 0) {
						break;
					}
				}

				if (value > 0) {
					iEnd = iMid - 1;
				}
				else {
					// 此处增加了模式是文本子集的识别能力，应该能确定在SimPack一类的产品识别中
					// 硬编码的 Mapping 列表是不是主动避免类似 “Nokia” 与 “Nokia 1680a” 型的冲突
					// 与增加程序本身长期运行的健壮性
					if (iMid > 0 && pattern.StartsWith(list[iMid - 1], comparison)) {
						// When the previous entry is a prefix of this one, text may share only
						// that shorter prefix. Example: list Nokia, Nokia 1680a, Samsung and text
						// Nokia 2000: the middle entry compares lower, so the search steps back,
						// records 0 for Nokia, and stops when Nokia 1680a misses again. Moving
						// right would test only Samsung and return -1.
						if (backMid < 0) {
							backMid = iMid + 1;
						}
						nextMidStep = iMid - 1;
						if (nextMidStep >= iBeg) {
							continue;
						}
						nextMidStep = -1;
					}

					// After a backward walk misses, the search jumps past the entry where the walk
					// began (backMid), not only past the current one.
					iBeg = Math.Max(iMid + 1, backMid);
				}
			}
			return result;
		}

		/// <summary>
		/// Adds item unless it is null, empty or already present under the list's own Contains
		/// equality.
		/// </summary>
		private static void InnerAddUniqueItem(IList<string> lst, string item)
		{
			if (string.IsNullOrEmpty(item) || lst.Contains(item)) {
				return;
			}
			lst.Add(item);
		}

		/// <summary>
		/// Splits text mixing characters above 255 with Latin letters into runs. The trimmed input
		/// and each run longer than one character are added to lst without duplicates. curType is 1
		/// in a letter run and 2 in a run above 255; digits, spaces and punctuation join the
		/// current run. The return counts switches, plus the last run when a switch happened, so
		/// single-kind text returns 0. Example: "Apple 苹果" adds the whole text, "Apple" and "苹果"
		/// and returns 2.
		/// </summary>
		public static int SplitBilingualText(string input, IList<string> lst)
		{
			input = input.Trim();

			// 字符串在成分拆解过程中也要保持原字符串的完整性
			InnerAddUniqueItem(lst, input);

			int curType = 0;
			int hitCounter = 0;
			var sb = new StringBuilder();
			for (int i = 0; i < input.Length; i++) {
				char c = input[i];
				if (c > 255) {
					if (curType == 1) {
						if (sb.Length > 1) {
							InnerAddUniqueItem(lst, sb.ToString().Trim());
						}
						sb.Length = 0;
						++hitCounter;
					}
					curType = 2;
				}
				else if (char.IsLetter(c)) {
					if (curType == 2) {
						if (sb.Length > 1) {
							InnerAddUniqueItem(lst, sb.ToString().Trim());
						}
						sb.Length = 0;
						++hitCounter;
					}
					curType = 1;
				}
				sb.Append(c);
			}
			if (hitCounter > 0 && sb.Length > 1) {
				InnerAddUniqueItem(lst, sb.ToString().Trim());
				++hitCounter;
			}

			return hitCounter;
		}

		/// <summary>
		/// 将 CSV 文件中的一行拆解成列表（CSV 文件中 Double/Single 这两种内嵌字符串界定符是可用的）
		/// </summary>
		/// <param name="input">待拆解的一行文本</param>
		/// <param name="chSep">列之间的分隔符</param>
		/// <returns>拆解成功的列列表</returns>
		public static string[] SplitCsvLine(string input, char chSep = ',')
		{
			// end marks the current field's start while beg scans ahead. A field starting with '
			// or " runs to the first such quote directly followed by chSep, so separators inside
			// stay in the value and the outer quotes are dropped. Quotes elsewhere are ordinary
			// characters, and doubled quotes are not collapsed. Example: "a,b",,c gives a,b, an
			// empty field, then c. An empty line gives an empty array.
			var lst = new List<string>();

			int beg = 0;
			int end = 0;
			int nLen = input.Length;
			while (beg < nLen) {
				int next = -1;
				char cur = input[beg];
				if (cur == chSep) {
					next = beg;
				}
				else if (beg == end && (cur == '"' || cur == '\'')) {
					// java.lang.String.format() 返回的内容是类似下面的结构
					// windows mobile like: "1111,2222,31ÐÅÌì,4",,"6 EI,l"Ù,å",8,9
					// json like: "1111,2222",,"ddad,ÐÅÌì,9"
					//
					// java-sql 可能会返回非常变态的 CSV 文本，那里的字符串结果集的列可能是 '"lable","value,"'
					// 的模式
					end = beg + 1;
					// Searching for quote plus separator lets a quote inside the value stay as
					// long as no separator follows it directly. On success next is the closing
					// quote and beg is the separator, which the ++beg below passes over.
					beg = input.IndexOf(cur + chSep.ToString(), end);
					if (beg < 0) {
						// A last field closed by its quote at the end of the line loses both quotes;
						// one left open is kept whole.
						lst.Add(nLen > end && input[nLen - 1] == cur
							? input.Substring(end, nLen - 1 - end) : input.Substring(end - 1));
						break;
					}
					next = beg;
					++beg;
				}
				else if (beg == nLen - 1) {
					// The last character of an unquoted field ends the line; next = nLen takes the
					// field through it and prevents an extra empty field.
					next = nLen;
				}

				if (next >= 0) {
					lst.Add(input.Substring(end, next - end));
					++beg;
					if (beg == nLen && next != nLen) {
						// 如果末尾字符是分隔符并且不在"..." 的界定符结束
						lst.Add(string.Empty);
					}
					end = beg;
				}
				else {
					++beg;
				}
			}

			return lst.ToArray();
		}

		/// <summary>
		/// 将文本中的每一个整数值都拆解出来（通常用于解析使用 '-' 连接的多个整数如 '2-3-10'）
		/// </summary>
		/// <param name="text">输入的原始文本</param>
		/// <param name="chSep">拆解文本使用的分隔符</param>
		/// <returns>拆解得到的整数数组/若没有整数则返回空的数组</returns>
		public static int[] SplitIntoInt32(string text, char[] chSep)
		{
			// Empty pieces are dropped before parsing, so "2--3" with '-' gives [2, 3]; int.Parse
			// throws on any piece that is not an integer.
			string[] ss = SplitAndTrim(text, chSep, StringSplitOptions.RemoveEmptyEntries);
			var ii = new int[ss.Length];
			for (int i = 0; i < ss.Length; i++) {
				ii[i] = int.Parse(ss[i]);
			}
			return ii;
		}

		/// <summary>
		/// 替代标准的函数版本 String::Split()
		/// </summary>
		/// <param name="text">输入的原始文本</param>
		/// <param name="chSep">拆解文本使用的分隔符集合</param>
		/// <param name="options">选项集</param>
		/// <returns>拆解得到的文本项数组</returns>
		public static string[] SplitAndTrim(string text, char[] chSep, StringSplitOptions options)
		{
			// Each piece is trimmed before the empty check, so RemoveEmptyEntries also drops
			// whitespace-only pieces. Letting i reach len treats the end of text as a final
			// separator. Null or empty text gives an empty array even without RemoveEmptyEntries.
			var ss = new List<string>();
			if (!string.IsNullOrEmpty(text)) {
				int beg = 0;
				int len = text.Length;
				for (int i = 0; i <= len; i++) {
					if (i == len || Array.IndexOf(chSep, text[i]) >= 0) {
						string ts = text.Substring(beg, i - beg).Trim();
						beg = i + 1;
						if (ts.Length > 0 || options != StringSplitOptions.RemoveEmptyEntries) {
							ss.Add(ts);
						}
					}
				}
			}
			return ss.ToArray();
		}

		/// <summary>
		/// sep goes before every item but the first; items are appended through
		/// StringBuilder.Append(object), and a null item adds nothing.
		/// </summary>
		public static string Join<T>(ICollection<T> list, string sep)
		{
			int count = list.Count;
			if (count <= 0) {
				return string.Empty;
			}

			var sb = new StringBuilder();
			int written = 0;
			foreach (var item in list) {
				if (written++ > 0) {
					sb.Append(sep);
				}
				sb.Append(item);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Covers only U+4E00 to U+9FA5 of the CJK Unified Ideographs; the extension blocks are not
		/// included.
		/// </summary>
		public static bool IsHanzi(char c)
		{
			int ch = c;
			return (ch >= 0x4E00 && ch <= 0x9FA5);
		}

		public static bool IsAnsiLetter(char c)
		{
			// 不用考虑非 ANSI 字母 Unicode 范围内的大小写自动转换情形
			int iCode = c;
			return ((iCode >= 97 && iCode <= 122) || (iCode >= 65 && iCode <= 90)); // 'a'-'z', 'A'-'Z'
		}

		/// <summary>
		/// A leading '#' or "0x"/"0X" switches to hex, so "#ff" and "0xFF" give 255 and " 42 "
		/// gives 42. In hex, "FFFFFFFF" parses as -1, and int.Parse throws on anything that is not
		/// an integer.
		/// </summary>
		public static int ConvertToIntSmartly(string input)
		{
			string v = input.Trim();
			var style = NumberStyles.Integer;
			if (v.StartsWith("#")) {
				v = v.Substring(1);
				style = NumberStyles.HexNumber;
			}
			else if (v.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) {
				v = v.Substring(2);
				style = NumberStyles.HexNumber;
			}
			return int.Parse(v, style);
		}

		/// <summary>
		/// Each match of pattern is replaced by the parameter named by its first capture group. A
		/// name missing from parameters removes the match, text between matches is copied, and
		/// input is returned as it is when nothing matches. Example: pattern \{(\w+)\} with name
		/// mapped to x turns "hi {name}{age}" into "hi x".
		/// </summary>
		public static string ReplaceWithParams(string input, string pattern, IDictionary<string, string> parameters)
		{
			var regex = new Regex(pattern);
			var matches = regex.Matches(input);
			if (matches.Count > 0) {
				var sb = new StringBuilder(input.Length);
				int lastPos = 0;
				for (int i = 0; i < matches.Count; i++) {
					var match = matches[i];
					if (match.Index > lastPos) {
						sb.Append(input.Substring(lastPos, match.Index - lastPos));
					}

					string value;
					if (parameters.TryGetValue(match.Groups[1].Value, out value)) {
						sb.Append(value);
					}
					lastPos = match.Index + match.Length;
				}
				if (lastPos < input.Length) {
					sb.Append(input.Substring(lastPos));
				}
				return sb.ToString();
			}
			return input;
		}

		// 下面两个函数是互补的
		public static string PeekSubString(string text, CheckCharDelegate d)
		{
			// 扫描每一个字符是为了不必提供整个源文本的起止位置，但大体的计算需求类似
			if (string.IsNullOrEmpty(text)) {
				return string.Empty;
			}

			// beg marks the first character d accepts and end the first rejected one after it, or
			// the text length; the result is that first run. Example: with char.IsDigit, "ab12c34"
			// gives 12; an empty string when d accepts nothing.
			int beg = -1;
			int end = text.Length;
			for (int i = 0; i < text.Length; i++) {
				char ch = text[i];
				if (d(ch)) {
					if (beg < 0) {
						beg = i;
					}
				}
				else if (beg >= 0) {
					end = i;
					break;
				}
			}

			if (beg < 0) {
				return string.Empty;
			}

			return text.Substring(beg, end - beg);
		}

		/// <summary>
		/// Mirror of PeekSubString from the right: result is one past the last accepted character
		/// and beg the start of that run. beg stays 0 when the run reaches the start. Example: with
		/// char.IsDigit, "ab12c34" gives 34.
		/// </summary>
		public static string LastPeekSubString(string text, CheckCharDelegate d)
		{
			if (string.IsNullOrEmpty(text)) {
				return string.Empty;
			}

			int beg = 0;
			int end = text.Length;
			int result = -1;
			while (end-- > 0) {
				char ch = text[end];
				if (d(ch)) {
					if (result < 0) {
						result = end + 1;
					}
				}
				else if (result >= 0) {
					beg = end + 1;
					break;
				}
			}
			if (result < 0) {
				return string.Empty;
			}
			return text.Substring(beg, result - beg);
		}

		/// <summary>
		/// Cuts input to at most maxLen characters, tail included. The tail is used only when at
		/// least two characters stay before it; otherwise a plain cut is made. Example: "abcdefgh"
		/// with maxLen 6 gives "abc...", and with maxLen 4 gives "abcd".
		/// </summary>
		public static string TrunkString(string input, int maxLen, string tail = "...")
		{
			if (input == null || input.Length <= maxLen)
			{
				return input;
			}

			int tailLen = (tail == null) ? 0 : tail.Length;
			if (maxLen < tailLen + 2 || tailLen == 0)
			{
				return input.Substring(0, maxLen);
			}

			return input.Substring(0, maxLen - tailLen) + tail;
		}

		/// <summary>
		/// 查询字符串的数组中是否存在指定的字符串
		/// </summary>
		/// <param name="cols">待匹配的字符串数组</param>
		/// <param name="text">被查询的字符串</param>
		/// <param name="comparison">字符串比较的方法</param>
		/// <returns>对比结果</returns>
		public static bool ContainsStringInCols(IEnumerable<string> cols, string text, StringComparison comparison)
		{
			// string.Equals with comparison treats two nulls as equal, so a null text matches a
			// null entry.
			foreach (string s in cols) {
				if (string.Equals(s, text, comparison)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Parses with the current culture; on failure dt is DateTime.MinValue and false is
		/// returned.
		/// </summary>
		public static bool TryConvertToDateTime(string text, out DateTime dt)
		{
			return DateTime.TryParse(text, out dt);
		}
	}
}
