/*
 * Static helpers for a Windows desktop program: managing WinINet cookies through P/Invoke,
 * launching a browser from registry command lines, TripleDES string encryption, several text
 * encodings of bytes and integers, big-endian byte packing, file-system, DataRow and
 * text-to-bitmap utilities. The cookie methods form a chain: SetCookies builds host variants of a
 * URL, ClearCookie reads existing cookies with GetCookie and rewrites each one with a past expiry,
 * and SetCookie then stores new values with an expiry one year ahead. The only shared mutable
 * state is _secKey, which SetEnryptKey fills and the one-argument Encrypt and Decrypt read, so
 * SetEnryptKey has to run before those two.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Ease.Helpers {
	public static class MiscHelper {
		[DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "InternetSetCookie")]
		public static extern bool InternetSetCookie(string lpszUrlName, string lbszCookieName, string lpszCookieData);

		[DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
		public static extern bool InternetGetCookie(string url, string name, StringBuilder data, ref int dataSize);

		[DllImport("kernel32.dll")]
		public static extern int WinExec(string lpCmdLine, int nCmdShow);

		public static string GetCookie(string url, string name) {
			int dataLen = 0;
			// The first call passes a null buffer so WinINet only reports the required length in
			// dataLen; the buffer is then sized from it, with ten characters of slack, and the
			// second call fills it.
			InternetGetCookie(url, name, null, ref dataLen);

			StringBuilder cookieData = new StringBuilder(dataLen + 10);
			InternetGetCookie(url, name, cookieData, ref dataLen);

			return cookieData.ToString();
		}

		private static List<string> BuildUrlPathes(string url) {
			List<string> pathes = new List<string>();
			pathes.Add(url);
			int pos = url.IndexOf(":");
			if (pos > 0) {
				++pos;
				// Skips every '/' after the colon so pos lands on the first host character, and
				// schema keeps the slashes.
				for (; url[pos] == '/'; ++pos)
					;
				int domainEnd = url.IndexOf('/', pos);
				if (domainEnd < 0)
					domainEnd = url.Length;

				string schema = url.Substring(0, pos);
				string domain = url.Substring(pos, domainEnd - pos);
				// domainEnd is reused as the position of the last dot; suffixes starting at or
				// after it are not added, so a lone top-level label never becomes an entry.
				domainEnd = domain.LastIndexOf('.');

				if (domainEnd > 0) {
					pos = 0;
					while (true) {
						int nextPos = domain.IndexOf('.', pos);

						if (nextPos < 0 || nextPos >= domainEnd)
							break;

						++nextPos;
						string path = schema + domain.Substring(nextPos);
						pathes.Add(path);

						pos = nextPos;
					}
				}
			}
			return pathes;
		}

		public static void ClearCookie(string url, string name) {
			string cookies = GetCookie(url, name);
			// The cookie string holds "name=value" pairs split by ';'; each pair is set again with
			// an expiry at the Unix epoch, which makes WinINet drop it.
			foreach (string cookie in cookies.Split(';')) {
				if (string.IsNullOrEmpty(cookie))
					continue;
				string newCookie = cookie + ";expires=Thu, 01-Jan-1970 00:00:01 GMT";
				InternetSetCookie(url, name, newCookie);
			}
		}

		public static bool SetCookie(string url, string name, Cookie cookie) {
			// The invariant culture keeps the day and month names in English, which the cookie
			// expires format expects; only Name and Value of the cookie are written.
			string newCookieVal = string.Format(System.Globalization.CultureInfo.InvariantCulture,
				"{0}={1};expires={2:ddd, dd-MMM-yyyy HH:mm:ss} GMT", cookie.Name, cookie.Value, DateTime.UtcNow.AddYears(1));
			return InternetSetCookie(url, name, newCookieVal);
		}

		/// <summary>
		/// Clears cookies on the URL and on each parent host from BuildUrlPathes, then sets every
		/// cookie on the last entry, the shortest host, and returns what WinINet now reports for
		/// the original URL.
		/// </summary>
		public static string SetCookies(string url, string name, CookieCollection cookies) {
			List<string> pathes = BuildUrlPathes(url);
			foreach (var path in pathes) {
				ClearCookie(path, null);
			}

			string topPath = pathes[pathes.Count - 1];
			foreach (Cookie cookie in cookies) {
				SetCookie(topPath, null, cookie);
			}

			return GetCookie(url, null);
		}

		public static void SetCookies(CookieContainer cookies) {
			// Reads the container's non-public m_domainTable, a Hashtable keyed by domain name
			// whose values each hold a non-public m_list SortedList of CookieCollection objects.
			Hashtable domains = (Hashtable)GetPrivateField(cookies, "m_domainTable");

			foreach (string domainName in domains.Keys) {
				// Both schemes are cleared because the scheme used when setting depends on each
				// cookie's Secure flag.
				ClearCookie("http://" + domainName, null);
				ClearCookie("https://" + domainName, null);

				SortedList lst = (SortedList)GetPrivateField(domains[domainName], "m_list");
				for (int i = 0; i < lst.Count; i++) {
					CookieCollection collection = lst.GetByIndex(i) as CookieCollection;
					foreach (Cookie cookie in collection) {
						string path = (cookie.Secure ? "https://" : "http://") + cookie.Domain + cookie.Path;
						SetCookie(path, null, cookie);
					}
				}
			}
		}

		/// <summary>
		/// Looks up a non-public instance field on the runtime type of inst; GetField returns null
		/// when no such field exists, so GetValue then throws a NullReferenceException.
		/// </summary>
		public static object GetPrivateField(object inst, string fieldName) {
			Type objT = inst.GetType();
			System.Reflection.FieldInfo fi = objT.GetField(fieldName, System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.NonPublic);
			return fi.GetValue(inst);
		}

		public static List<Cookie> GetAllCookies(CookieContainer cookies) {
			// Walks the same non-public tables as SetCookies(CookieContainer) and flattens every
			// CookieCollection into one list, in Hashtable key order.
			List<Cookie> allCookies = new List<Cookie>(cookies.Count);
			Hashtable domains = (Hashtable)GetPrivateField(cookies, "m_domainTable");
			foreach (string domainName in domains.Keys) {
				SortedList lst = (SortedList)GetPrivateField(domains[domainName], "m_list");
				for (int i = 0; i < lst.Count; i++) {
					CookieCollection collection = lst.GetByIndex(i) as CookieCollection;
					foreach (Cookie cookie in collection) {
						allCookies.Add(cookie);
					}
				}
			}
			return allCookies;
		}

		public static void OpenUrlInIE(string url) {
			try {
				// The default value of this key is the command line registered for the browser;
				// ParseProgramPath keeps only the program part, the quoted URL is appended, and
				// WinExec runs it with show command 5 (SW_SHOW). Any failure, such as a missing
				// key, is swallowed.
				RegistryKey exeKey = Registry.ClassesRoot.OpenSubKey("Applications\\iexplore.exe\\shell\\open\\command", false);
				object runCmd = exeKey.GetValue(string.Empty, string.Empty);
				exeKey.Close();
				string cmd = ParseProgramPath((string)runCmd);
				WinExec(cmd + " " + QuoteUrlArgument(url), 5);
			} catch {
			}
		}

		public static void OpenUrlInDefaultBrower(string url) {
			try {
				// Same steps as OpenUrlInIE, but reads the command registered for the http
				// protocol, which is the default browser's.
				RegistryKey exeKey = Registry.ClassesRoot.OpenSubKey("http\\shell\\open\\command\\", false);
				object runCmd = exeKey.GetValue(string.Empty, string.Empty);
				exeKey.Close();
				string cmd = ParseProgramPath((string)runCmd);
				WinExec(cmd + " " + QuoteUrlArgument(url), 5);
			} catch {
			}
		}

		/// <summary>
		/// Wraps the URL in double quotes so it reaches the browser as one argument; any quote
		/// inside it becomes %22 so it cannot end the quoted argument early.
		/// </summary>
		private static string QuoteUrlArgument(string url) {
			if (string.IsNullOrEmpty(url))
				return url;
			return "\"" + url.Replace("\"", "%22") + "\"";
		}

		/// <summary>
		/// Returns the program part of a registry command line. "\"C:\\p\\b.exe\" -- \"%1\"" gives
		/// "\"C:\\p\\b.exe\"" with its quotes kept; "C:\\b.exe %1" gives "C:\\b.exe"; a value with
		/// no closing quote or no space comes back unchanged.
		/// </summary>
		private static string ParseProgramPath(string value) {
			if (string.IsNullOrEmpty(value))
				return value;

			char quote = '"';
			int valueStart = value[0] == quote ? 1 : 0;
			if (valueStart == 0)
				quote = ' ';

			int valueEnd = value.IndexOf(quote, valueStart);
			if (valueEnd < 0)
				return value;

			// valueEnd points at the closing quote, so it moves one past it to keep that quote in
			// the result.
			if (valueStart == 1)
				valueEnd++;
			return value.Substring(0, valueEnd);
		}

		public const string HexTable = "0123456789ABCDEF";
		private const string HexTableIgnoreCase = "0123456789ABCDEFabcdef";

		/// <summary>
		/// Maps a hex digit of either case to 0-15, or -1 when it is not one. Lower-case letters
		/// sit at positions 16-21 of the table, so subtracting 6 maps 'a' (16) to 10.
		/// </summary>
		private static int IndexOfHexCharIgnoreCase(char c) {
			int index = HexTableIgnoreCase.IndexOf(c);
			if (index > 0x0f)
				index -= 6;
			return index;
		}

		/// <summary>
		/// Missing values (null or DBNull) give defVal; otherwise the cast unboxes, so T must match
		/// the stored type exactly, e.g. an int cell read as long throws InvalidCastException.
		/// </summary>
		public static T GetDataCellValue<T>(DataRow row, string columnName, T defVal) {
			object val = row[columnName];
			if (val != null && val != DBNull.Value)
				return (T)val;

			return defVal;
		}

		/// <summary>
		/// Resolves a possibly relative URL against baseUri and returns it as text; null, empty or
		/// unresolvable input is returned as given.
		/// </summary>
		public static string GetFullPathUrl(string url, Uri baseUri) {
			if (string.IsNullOrEmpty(url))
				return url;

			Uri uri = CreateUri(url, baseUri);
			if (uri == null)
				return url;

			return uri.ToString();
		}

		public static Uri CreateUri(string url, Uri baseUri) {
			if (url == null)
				throw new ArgumentNullException("url");

			Uri retUri;
			if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out retUri)) {
				if (url.Length > 0 && !retUri.IsAbsoluteUri && !Uri.TryCreate(baseUri, retUri, out retUri))
					return null;

				return retUri;
			}
			return null;
		}

		/// <summary>
		/// Fixed initialization vector shared by every encrypt and decrypt call; TripleDES needs
		/// exactly 8 bytes here.
		/// </summary>
		public static readonly byte[] RgbIV = { 31, 78, 129, 0x0c, 0xa8, 0x20, 0xfe, 0x42 };

		/// <summary>
		/// Key for the one-argument Encrypt and Decrypt; it stays null until SetEnryptKey is
		/// called.
		/// </summary>
		private static byte[] _secKey;

		/// <summary>
		/// MD5 of the UTF-8 token gives a 16-byte value, which TripleDES accepts as a two-part key.
		/// </summary>
		public static void SetEnryptKey(string token) {
			byte[] dataToken = Encoding.UTF8.GetBytes(token);
			MD5 md5 = new MD5CryptoServiceProvider();
			_secKey = md5.ComputeHash(dataToken);
		}

		/// <summary>
		/// Empty or null input gives an empty string; otherwise the UTF-8 text is encrypted with
		/// the shared key and IV and returned as Base64.
		/// </summary>
		public static string Encrypt(string plain) {
			if (string.IsNullOrEmpty(plain))
				return string.Empty;

			byte[] encrypted = InnerEncrypt(plain, _secKey, RgbIV);
			return Convert.ToBase64String(encrypted);
		}

		/// <summary>
		/// Inverse of Encrypt: decodes Base64, then decrypts with the same key and IV; the input
		/// must be valid Base64.
		/// </summary>
		public static string Decrypt(string text) {
			if (string.IsNullOrEmpty(text))
				return string.Empty;

			byte[] fromBase64 = Convert.FromBase64String(text);
			return InnerDecrypt(fromBase64, _secKey, RgbIV);
		}

		/// <summary>
		/// Same as Encrypt(string) but derives the key from the given token each call, so _secKey
		/// is neither needed nor changed.
		/// </summary>
		public static string Encrypt(string plain, string token) {
			if (string.IsNullOrEmpty(plain))
				return string.Empty;

			byte[] dataToken = Encoding.UTF8.GetBytes(token);
			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] key = md5.ComputeHash(dataToken);

			byte[] encrypted = InnerEncrypt(plain, key, RgbIV);
			return Convert.ToBase64String(encrypted);
		}

		public static string Decrypt(string text, string token) {
			if (string.IsNullOrEmpty(text))
				return string.Empty;

			byte[] dataToken = Encoding.UTF8.GetBytes(token);
			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] key = md5.ComputeHash(dataToken);
			byte[] fromBase64 = Convert.FromBase64String(text);
			return InnerDecrypt(fromBase64, key, RgbIV);
		}

		/// <summary>
		/// FlushFinalBlock writes the last padded block before the stream closes; ToArray still
		/// returns the bytes after the CryptoStream has closed the MemoryStream.
		/// </summary>
		private static byte[] InnerEncrypt(string text, byte[] key, byte[] iv) {
			MemoryStream ms = new MemoryStream();
			using (CryptoStream cs = new CryptoStream(ms, new TripleDESCryptoServiceProvider().CreateEncryptor(key, iv),
				CryptoStreamMode.Write)) {
				byte[] data = Encoding.UTF8.GetBytes(text);
				cs.Write(data, 0, data.Length);
				cs.FlushFinalBlock();
				cs.Close();
			}

			return ms.ToArray();
		}

		/// <summary>
		/// The MemoryStream wraps the buffer read-only; the reader decodes the decrypted bytes as
		/// text, UTF-8 by default, matching InnerEncrypt.
		/// </summary>
		private static string InnerDecrypt(byte[] buffer, byte[] key, byte[] iv) {
			MemoryStream ms = new MemoryStream(buffer, false);
			using (CryptoStream cs = new CryptoStream(ms, new TripleDESCryptoServiceProvider().CreateDecryptor(key, iv),
				CryptoStreamMode.Read)) {
				StreamReader sr = new StreamReader(cs);
				return sr.ReadToEnd();
			}
		}

		/// <summary>
		/// Returns the first IPv4 address the host name resolves to, in DNS order, or an empty
		/// string when there is none.
		/// </summary>
		public static string GetLocalIP() {
			IPAddress[] ips = Dns.GetHostAddresses(Dns.GetHostName());
			foreach (IPAddress ip in ips) {
				if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
					return ip.ToString();
			}
			return string.Empty;
		}

		/// <summary>
		/// Hex2Str on the 16-byte hash gives 32 upper-case hex digits; null or empty text gives an
		/// empty string, not the hash of "".
		/// </summary>
		public static string ComputeMD5(string text) {
			if (string.IsNullOrEmpty(text))
				return string.Empty;

			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
			md5.Clear();

			string ret = Hex2Str(bytes);
			ret = ret.PadLeft(32, '0');
			return ret;
		}

		/// <summary>
		/// Arguments are swapped, so as a Comparison it sorts strings in descending,
		/// case-insensitive invariant order.
		/// </summary>
		public static int StringDescComparison(string s1, string s2) {
			return string.Compare(s2, s1, StringComparison.InvariantCultureIgnoreCase);
		}

		public static void MakeSureDirExists(string dirPath) {
			if (!Directory.Exists(dirPath))
				Directory.CreateDirectory(dirPath);
		}

		public static string GetValidPathString(string path) {
			return GetValidPathString(path, '_');
		}

		/// <summary>
		/// Replaces each of \ / : " * ? &lt; &gt; | with toReplace; the string is copied only when
		/// at least one such character is present, otherwise the same instance is returned.
		/// </summary>
		public static string GetValidPathString(string path, char toReplace) {
			const string errChars = "\\/:\"*?<>|";
			if (!string.IsNullOrEmpty(path) && path.IndexOfAny(errChars.ToCharArray()) >= 0) {
				char[] chars = new char[path.Length];
				for (int i = 0; i < path.Length; i++) {
					chars[i] = errChars.IndexOf(path[i]) >= 0 ? toReplace : path[i];
				}
				return new string(chars);
			}
			return path;
		}

		/// <summary>
		/// Null or empty input becomes "\\"; otherwise a single backslash is appended only when the
		/// last character is not one.
		/// </summary>
		public static string ForceToEndWithSlash(string dir) {
			if (string.IsNullOrEmpty(dir))
				return "\\";

			if (dir[dir.Length - 1] != '\\')
				dir += "\\";
			return dir;
		}

		/// <summary>
		/// Deletes every subdirectory recursively and every file but keeps dir itself; a missing
		/// directory is left alone.
		/// </summary>
		public static void EmptyDirectory(string dir) {
			DirectoryInfo di = new DirectoryInfo(dir);
			if (di.Exists) {
				foreach (var subDir in di.GetDirectories())
					subDir.Delete(true);
				foreach (var file in di.GetFiles())
					file.Delete();
			}
		}

		/// <summary>
		/// Creates destDir when needed and overwrites files already there; with recursive set, each
		/// subdirectory is copied into a same-named folder under destDir.
		/// </summary>
		public static void CopyDirectory(string sourceDir, string destDir, bool recursive) {
			DirectoryInfo di = new DirectoryInfo(sourceDir);
			if (!Directory.Exists(destDir))
				Directory.CreateDirectory(destDir);

			FileInfo[] files = di.GetFiles();
			foreach (FileInfo fileFrom in files) {
				string path = Path.Combine(destDir, fileFrom.Name);
				fileFrom.CopyTo(path, true);
			}

			if (recursive) {
				DirectoryInfo[] dirs = di.GetDirectories();
				foreach (DirectoryInfo dirFrom in dirs) {
					string path = Path.Combine(destDir, dirFrom.Name);
					CopyDirectory(dirFrom.FullName, path, recursive);
				}
			}
		}

		/// <summary>
		/// Parses pairs of hex digits of either case into bytes. Binary search works because the
		/// table is in ascending character order. A non-hex character where a pair would start is
		/// skipped, but a non-hex second digit ends parsing, so "1f 20" gives 0x1F, 0x20.
		/// </summary>
		public static byte[] Str2Hex(string input) {
			MemoryStream ms = new MemoryStream(input.Length / 2);
			input = input.ToUpper();
			char[] table = HexTable.ToCharArray();
			for (int i = 0; i < input.Length - 1; i++) {
				int high = Array.BinarySearch(table, input[i]);
				if (high < 0)
					continue;
				int low = Array.BinarySearch(table, input[++i]);
				if (low < 0)
					break;

				int val = ((((high) << 4) & 0xf0) | ((low)& 0x0f));
				ms.WriteByte((byte)val);
			}
			return ms.ToArray();
		}

		public static byte[] Str2IpBytes(string ipString) {
			string[] bytes = ipString.Split('.');
			byte[] ret = new byte[bytes.Length];
			for (int i = 0; i < bytes.Length; i++)
				ret[i] = byte.Parse(bytes[i]);
			return ret;
		}

		/// <summary>
		/// Reads four hex characters from index as two bytes and joins them big-endian, so "12AB"
		/// gives 0x12AB (4779).
		/// </summary>
		public static int HexStr2Int32(string hexStr, int index = 0) {
			byte[] buf = HexStr2Bytes(hexStr, index, 4);
			int i = buf[0];
			i <<= 8;
			i |= buf[1];
			return i;
		}

		/// <summary>
		/// A count of 0 means "to the end of the string". Whitespace and '-' are skipped only where
		/// a pair would start, so "0A-ff" gives {0x0A, 0xFF}; any other non-hex character stops
		/// parsing and the bytes read so far are returned.
		/// </summary>
		public static byte[] HexStr2Bytes(string hexStr, int index = 0, int count = 0) {
			if (count == 0)
				count = hexStr.Length - index;
			List<byte> ret = new List<byte>(count / 2);
			// end is one before the last character, so a pair always starts before it and ++i
			// below stays within the range.
			int end = index + count - 1;
			for (int i = index; i < end; i++) {
				char cHigh = hexStr[i];
				if (char.IsWhiteSpace(cHigh) || cHigh == '-')
					continue;

				int high = IndexOfHexCharIgnoreCase(cHigh);
				if (high < 0)
					break;

				char cLow = hexStr[++i];
				int low = IndexOfHexCharIgnoreCase(cLow);
				if (low < 0)
					break;

				byte sum = (byte)((high << 4) | low);
				ret.Add(sum);
			}

			return ret.ToArray();
		}

		public static string Hex2Str(byte[] bytes, bool upperCase = true, int spacePerBytes = 0, int hyphenPerBytes = 0, int crPerBytes = 0) {
			return Hex2Str(bytes, 0, bytes.Length, upperCase, spacePerBytes, hyphenPerBytes, crPerBytes);
		}

		/// <summary>
		/// A count of 0 or less means "to the end of bytes". After each byte except the last, at
		/// most one separator is added, in priority CR/LF, then '-', then space, while all counters
		/// keep advancing. For {1,2,3,4} with hyphenPerBytes 2 and spacePerBytes 1 the result is
		/// "01 02-03 04".
		/// </summary>
		public static string Hex2Str(byte[] bytes, int offset, int count, bool upperCase = true, int spacePerBytes = 0, int hyphenPerBytes = 0, int crPerBytes = 0) {
			string table = upperCase ? HexTable : HexTable.ToLowerInvariant();
			int end = count <= 0 ? bytes.Length - offset : count;
			end += offset;
			if (end <= offset)
				return string.Empty;

			StringBuilder sb = new StringBuilder(end * 2);
			int spaceIndex = 0, hyphenIndex = 0, crIndex = 0;
			for (int i = offset; ; i++) {
				sb.Append(table[(bytes[i] >> 4)]);
				sb.Append(table[(bytes[i] & 0x0f)]);
				if (i + 1 >= end)
					break;

				bool willAppend = true;
				if (crPerBytes > 0) {
					if (++crIndex == crPerBytes) {
						sb.Append("\r\n");
						crIndex = 0;
						willAppend = false;
					}
				}

				if (hyphenPerBytes > 0) {
					if (++hyphenIndex == hyphenPerBytes) {
						if (willAppend) {
							sb.Append('-');
							willAppend = false;
						}
						hyphenIndex = 0;
					}
				}

				if (spacePerBytes > 0) {
					if (++spaceIndex == spacePerBytes) {
						if (willAppend) {
							sb.Append(' ');
						}
						spaceIndex = 0;
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Reads up to eight bytes from offset as a big-endian number; fewer bytes give a smaller
		/// value, e.g. {0x01, 0x02} gives 258.
		/// </summary>
		public static long HexBytesToInt64(byte[] bytes, int offset = 0) {
			long val = 0;
			int len = bytes.Length;
			if (len - offset > 8)
				len = offset + 8;

			for (int i = offset; i < len; i++) {
				val <<= 8;
				val |= bytes[i];
			}
			return val;
		}

		/// <summary>
		/// Writes val as eight big-endian bytes at offset and moves offset past them; it throws
		/// when fewer than eight bytes remain.
		/// </summary>
		public static void HexInt64ToBytes(long val, byte[] bytes, ref int offset) {
			int cur = offset + 8;
			if (cur > bytes.Length)
				throw new ArgumentOutOfRangeException("offset");

			while (cur-- > offset) {
				bytes[cur] = (byte)(val & 0xFF);
				val >>= 8;
			}

			offset += 8;
		}

		/// <summary>
		/// Encodes a 4-bit value as a letter from 'A' (0) to 'P' (15).
		/// </summary>
		private static char HexAbcValToChar(int val) {
			return (char)(val + 'A');
		}

		private static bool HexAbcTryCharToVal(char ch, out int val) {
			val = ch - 'A';
			return val >= 0 && val <= 0x0f;
		}

		/// <summary>
		/// Writes val four bits at a time as letters 'A'-'P', most significant first with no
		/// leading 'A's. The unsigned shift lets negative values end after 16 letters. 0x1F gives
		/// "BP" and 0 gives "A".
		/// </summary>
		public static string HexAbcInt64ToString(long val) {
			const long bitwiseAnd = 15;
			char[] chars = new char[16];
			int i = chars.Length;
			while (i-- > 0) {
				long cur = val & bitwiseAnd;
				chars[i] = HexAbcValToChar((int)cur);
				val = (long)((ulong)val >> 4);
				if (val == 0)
					break;
			}
			return new string(chars, i, chars.Length - i);
		}

		/// <summary>
		/// Inverse of HexAbcInt64ToString: reads at most the first 16 characters and returns false
		/// at the first one outside 'A'-'P'; "BP" gives 0x1F.
		/// </summary>
		public static bool HexAbcTryStringToInt64(string input, out long val) {
			val = 0;
			int len = input.Length;
			if (len > 16)
				len = 16;
			for (int i = 0; i < len; i++) {
				val <<= 4;
				int j;
				if (!HexAbcTryCharToVal(input[i], out j))
					return false;
				val |= (uint)j;
			}
			return true;
		}

		/// <summary>
		/// Maps 0-9 to '0'-'9' and 10-31 to 'A'-'V'; adding 7 jumps from just past '9' to 'A'.
		/// </summary>
		private static char Hex32Int5ToChar(int val) {
			val += '0';
			if (val > '9')
				val += 7;
			return (char)val;
		}

		/// <summary>
		/// Turns a character code into its 5-bit value in place and reports whether it is below 32.
		/// Codes below '0' wrap around as unsigned and fail, as do 'W' and above, including lower
		/// case.
		/// </summary>
		private static bool Hex32TryInt32ToInt5(ref uint val) {
			if (val < 'A')
				val = val - '0';
			else
				val = val - 'A' + 10;
			return val < 32;
		}

		/// <summary>
		/// Writes val five bits at a time, most significant first with no leading zeros; 15
		/// characters cover 64 bits. 1000 is 31*32 + 8, so it gives "V8".
		/// </summary>
		public static string Hex32Int64ToString(long val) {
			const long bitwiseAnd = 31;
			const int maxLen = 15;
			char[] chars = new char[maxLen];
			int i = chars.Length;
			while (i-- > 0) {
				long cur = val & bitwiseAnd;
				chars[i] = Hex32Int5ToChar((int)cur);
				val = (long)((ulong)val >> 5);
				if (val == 0)
					break;
			}
			return new string(chars, i, chars.Length - i);
		}

		/// <summary>
		/// Inverse of Hex32Int64ToString: "V8" gives (31 &lt;&lt; 5) | 8 = 1000. Input longer than
		/// 13 characters shifts high bits out of val.
		/// </summary>
		public static bool Hex32TryStringToInt64(string input, out long val) {
			val = 0;
			for (int i = 0; i < input.Length; i++) {
				val <<= 5;
				uint tmp = input[i];
				if (!Hex32TryInt32ToInt5(ref tmp))
					return false;
				val |= tmp;
			}
			return true;
		}

		/// <summary>
		/// Unpacks characters from the end into bytes from the end of buf, 5 bits at a time; the
		/// output length is floor(len * 5 / 8). "78" gives one byte: 8 | (7 &lt;&lt; 5) = 232
		/// (0xE8).
		/// </summary>
		public static bool Hex32TryStringToBytes(string input, out byte[] buf) {
			int inLen = input.Length;
			int retLen = (int)Math.Floor((inLen * 5) / 8.0);
			buf = new byte[retLen];
			int curVal = 0;
			int curBits = 0;
			int i = inLen, j = retLen - 1;
			while (i-- > 0 && j >= 0) {
				uint tmp = input[i];
				if (!Hex32TryInt32ToInt5(ref tmp))
					return false;

				tmp <<= curBits;
				curVal |= (int)tmp;
				curBits += 5;

				if (curBits >= 8) {
					buf[j--] = (byte)(curVal & 0xff);
					curVal >>= 8;
					curBits -= 8;
					continue;
				}
			}
			// When buf still has a free first byte, the leftover bits that never filled a whole
			// byte go there.
			if (j >= 0)
				buf[j] = (byte)(curVal & 0xff);
			return true;
		}

		/// <summary>
		/// Packs bytes from the last one backwards into 5-bit digits, filling the result from its
		/// end. Each byte leaves 3 more bits over, and once 5 or more are pending a second digit is
		/// emitted. {0xE8} gives "78", the input of the Hex32TryStringToBytes example.
		/// </summary>
		public static string Hex32BytesToString(byte[] bytes) {
			const int bitwiseAnd = 31;	// Each 5 bits
			int inLen = bytes.Length;
			int retLen = (int)Math.Ceiling((inLen * 8) / 5.0);
			char[] ret = new char[retLen];
			int i = inLen, j = retLen - 1;
			int curShiftBits = 0;
			int curVal = 0;
			while (i-- > 0) {
				curVal |= bytes[i] << curShiftBits;
				int val = curVal & bitwiseAnd;
				ret[j--] = Hex32Int5ToChar(val);

				curVal >>= 5;
				curShiftBits += 3;
				if (curShiftBits >= 5) {
					val = curVal & bitwiseAnd;
					ret[j--] = Hex32Int5ToChar(val);
					curVal >>= 5;
					curShiftBits -= 5;
				}
			}
			// Pending bits become one more leading digit; otherwise the unused first slot is
			// dropped by moving j forward.
			if (curShiftBits > 0) {
				int val = curVal & bitwiseAnd;
				ret[j] = Hex32Int5ToChar(val);
			} else {
				j++;
			}
			return new string(ret, j, ret.Length - j);
		}

		/// <summary>
		/// Replaces each "$name" token made of ASCII letters and digits with its value from vars
		/// and keeps unknown tokens unchanged; "a $x b" with x = "1" gives "a 1 b". Text with no
		/// token is returned as the same instance.
		/// </summary>
		public static string TranslateVarString(string text, IDictionary<string, string> vars) {
			Match m = Regex.Match(text, @"\$[a-z0-9A-Z]+");
			int s = 0, e = 0;
			StringBuilder sb = new StringBuilder();
			while (m.Success) {
				e = m.Index + m.Length;
				sb.Append(text.Substring(s, m.Index - s));

				string varName = m.Value.Substring(1);
				if (vars.ContainsKey(varName)) {
					sb.Append(vars[varName]);
				} else {
					sb.Append(m.Value);
				}

				s = e;
				m = m.NextMatch();
			}

			if (e > 0) {
				sb.Append(text.Substring(e));
				return sb.ToString();
			}
			return text;
		}

		/// <summary>
		/// Reads two bytes big-endian and advances index by 2, with no bounds check.
		/// </summary>
		public static short ReadInt16(byte[] buf, ref int index) {
			short ret = buf[index++];
			ret <<= 8;
			ret |= buf[index++];
			return ret;
		}

		public static void WriteInt16(byte[] buf, ref int offset, short value) {
			buf[offset++] = (byte)((value >> 8) & 0xff);
			buf[offset++] = (byte)(value & 0xff);
		}

		public static int ReadInt32(byte[] buf, ref int offset) {
			if (buf == null)
				throw new ArgumentNullException("buf");
			if (offset < 0 || buf.Length < offset + 4)
				throw new ArgumentOutOfRangeException("offset");

			int ret = 0;
			for (int i = 0; i < 4; i++) {
				// The mask clears the low byte before the next one is ORed in; four passes give a
				// big-endian value, e.g. {0,0,1,2} gives 258.
				ret = (int)((ret << 8) & 0xFFFFFF00L);
				ret |= buf[offset] & 0x00FF;
				++offset;
			}
			return ret;
		}

		/// <summary>
		/// Writes value as four big-endian bytes, filling from the last position back, and advances
		/// offset by 4 after the bounds check passes.
		/// </summary>
		public static void WriteInt32(byte[] buf, ref int offset, int value) {
			if (buf == null)
				throw new ArgumentNullException("buf");
			if (offset < 0 || buf.Length < offset + 4)
				throw new ArgumentOutOfRangeException("offset");

			for (int i = 3; i >= 0; i--) {
				buf[offset + i] = (byte)(value & 0xff);
				value >>= 8;
			}
			offset += 4;
		}

		/// <summary>
		/// Rotates the low size bits of val left by step. For val 0b1001, step 1 and size 4: hi is
		/// 0b10010, lo is 0b1, and the mask 0xF leaves 0b0011.
		/// </summary>
		public static int ShiftLeft(int val, int step, int size) {
			int hi = val << step;
			int lo = (int)((uint)val >> (size - step));
			return (hi | lo) & (int)(uint.MaxValue >> (32 - size));
		}

		/// <summary>
		/// Does nothing when the column is missing; null or "" store DBNull, and any other value is
		/// converted to the column's type, which throws when the conversion fails.
		/// </summary>
		public static void SetDataCell(DataRow row, string columnName, object value) {
			if (row.Table.Columns.Contains(columnName)) {
				DataColumn column = row.Table.Columns[columnName];
				if (value == null || "".Equals(value)) {
					row[column] = DBNull.Value;
					return;
				}

				row[column] = Convert.ChangeType(value, column.DataType);
			}
		}

		public static Bitmap Text2Image(string text, int width) {
			// Disposing the font here is fine because drawing is already done; the caller owns the
			// returned bitmap.
			using (Font font = new Font("宋体", 10, FontStyle.Regular)) {
				return Text2Image(text, width, font, Color.Black, Color.White);
			}
		}

		public static Bitmap Text2Image(string text, int width, Font font, Color fgColor, Color bgColor) {
			SizeF size;
			// A one-pixel-high bitmap exists only to get a Graphics object for measuring;
			// MeasureString wraps the text at width, so the final bitmap is width wide and as tall
			// as the wrapped text.
			using (Bitmap bmp = new Bitmap(width, 1)) {
				using (Graphics g = Graphics.FromImage(bmp)) {
					size = g.MeasureString(text, font, width);
				}
			}

			Bitmap image = new Bitmap(width, (int)Math.Ceiling(size.Height));
			using (Graphics g = Graphics.FromImage(image)) {
				g.Clear(bgColor);
				using (Brush brush = new SolidBrush(fgColor)) {
					g.DrawString(text, font, brush, new RectangleF(0F, 0F, size.Width, size.Height), StringFormat.GenericDefault);
				}
			}

			return image;
		}

		/// <summary>
		/// Follows a '/'-separated key path through nested IDictionary&lt;string, object&gt;
		/// values, so "a/b" reads dict["a"]["b"]. A missing key, a non-dictionary on the way, a
		/// null final value, an empty path or any exception such as a failed cast all give defVal.
		/// </summary>
		public static T GetValInDictionariesByPath<T>(IDictionary<string, object> dict, string path, T defVal = default(T)) {
			try {
				string[] paths = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
				int pathLen = paths.Length - 1;
				for (int i = 0; i <= pathLen && dict != null; i++) {
					object curVal;
					if (dict.TryGetValue(paths[i], out curVal)) {
						if (i == pathLen)
							return (T)(curVal ?? defVal);
						dict = curVal as IDictionary<string, object>;
					} else {
						return defVal;
					}
				}
			} catch {
			}
			return defVal;
		}

		/// <summary>
		/// Milliseconds since the Unix epoch, as JavaScript's getTime returns; the DateTime's Kind
		/// is not taken into account.
		/// </summary>
		public static double JavascriptGetTime(DateTime time) {
			return time.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
		}

		/// <summary>
		/// Inverse of JavascriptGetTime; the result is built from an unspecified-kind epoch.
		/// </summary>
		public static DateTime JavascriptJTimeToDateTime(double jtime) {
			return new DateTime(1970, 1, 1).AddMilliseconds(jtime);
		}

		/// <summary>
		/// Null gives null; otherwise the elements are copied in the collection's enumeration
		/// order.
		/// </summary>
		public static T[] CollectionToArray<T>(ICollection<T> col) {
			if (col == null)
				return null;

			int len = col.Count;
			T[] array = new T[len];
			col.CopyTo(array, 0);
			return array;
		}

		public static TVal[] DictValuesToArray<TKey, TVal>(IDictionary<TKey, TVal> dict) {
			if (dict == null)
				return null;

			int len = dict.Count;
			TVal[] array = new TVal[len];
			dict.Values.CopyTo(array, 0);
			return array;
		}

		public static TKey[] DictKeysToArray<TKey, TVal>(IDictionary<TKey, TVal> dict) {
			if (dict == null)
				return null;

			int len = dict.Count;
			TKey[] array = new TKey[len];
			dict.Keys.CopyTo(array, 0);
			return array;
		}

		/// <summary>
		/// Uses the default equality comparer for T; with no comparers the result is false.
		/// </summary>
		public static bool EqualsAny<T>(T val, params T[] comparers) {
			return Array.IndexOf(comparers, val) >= 0;
		}
	}
}
