/*
 * Checks MiscHelper and ExceptionHelper against fixed inputs and known outputs. Areas covered:
 * hex, letter and base-32 codecs, big-endian buffer reads and writes, and bit rotation. Also
 * covered: encryption with a token or a set key, folder copy and cleanup under a temp folder, and
 * variable substitution. The rest includes dictionary paths, DataRow cells, JavaScript time,
 * collection helpers, the local IPv4 address and drawing text into a bitmap. SetEnryptKey sets a
 * key that later Encrypt and Decrypt calls without a token use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using Ease.Helpers;
using Xunit;

namespace Tests
{
    public class MiscHelperTests
    {
        [Fact]
        public void CodesHexAndBinary()
        {
            var bytes = new byte[] { 0x01, 0xAB, 0xCD, 0xEF };
            Assert.Equal("01ABCDEF", MiscHelper.Hex2Str(bytes));
            Assert.Equal("01ab-cd ef", MiscHelper.Hex2Str(bytes, false, 3, 2));
            // The output covers bytes 1 to 3 and breaks the line after every two bytes.
            Assert.Equal("ABCD\r\nEF", MiscHelper.Hex2Str(bytes, 1, 3, true, 0, 0, 2));
            Assert.Equal(bytes, MiscHelper.Str2Hex("01abCDef"));
            // Separators between hex pairs are skipped.
            Assert.Equal(bytes, MiscHelper.HexStr2Bytes("01 ab-CD ef"));
            // Reading starts at index 2 and stops at the first non-hex pair, so only 0xAB is read.
            Assert.Equal(new byte[] { 0xAB }, MiscHelper.HexStr2Bytes("01abzz", 2));
            // Reading starts at index 1, which skips the 'u'.
            Assert.Equal(0x4E2D, MiscHelper.HexStr2Int32("u4e2d", 1));
            Assert.Equal(new byte[] { 192, 168, 0, 1 }, MiscHelper.Str2IpBytes("192.168.0.1"));

            // The letters A to P stand for 0 to 15, so 0x1F, with nibbles 1 and 15, gives "BP".
            // 'Z' is not a digit.
            Assert.Equal("BP", MiscHelper.HexAbcInt64ToString(0x1F));
            long val;
            Assert.True(MiscHelper.HexAbcTryStringToInt64("BP", out val));
            Assert.Equal(0x1F, val);
            Assert.False(MiscHelper.HexAbcTryStringToInt64("BZ", out val));
            // All sixteen nibbles of the 64-bit -1 are 15.
            Assert.Equal("PPPPPPPPPPPPPPPP", MiscHelper.HexAbcInt64ToString(-1));
            Assert.True(MiscHelper.HexAbcTryStringToInt64("PPPPPPPPPPPPPPPP", out val));
            Assert.Equal(-1, val);
            // Digits run 0 to 9, then A to V for 10 to 31, so 1023 = 31·32 + 31 gives "VV".
            Assert.Equal("VV", MiscHelper.Hex32Int64ToString(1023));
            Assert.True(MiscHelper.Hex32TryStringToInt64("VV", out val));
            Assert.Equal(1023, val);
            Assert.False(MiscHelper.Hex32TryStringToInt64("W", out val));
            // 64 bits in 5-bit groups make 13 digits. The top digit holds the last 4 bits, so it
            // is F (15), not V.
            Assert.Equal("FVVVVVVVVVVVV", MiscHelper.Hex32Int64ToString(-1));
            Assert.True(MiscHelper.Hex32TryStringToInt64("FVVVVVVVVVVVV", out val));
            Assert.Equal(-1, val);
            var hex32 = MiscHelper.Hex32BytesToString(bytes);
            byte[] back;
            Assert.True(MiscHelper.Hex32TryStringToBytes(hex32, out back));
            Assert.Equal(bytes, back);

            var buf = new byte[14];
            int offset = 0;
            MiscHelper.WriteInt16(buf, ref offset, -2);
            MiscHelper.WriteInt32(buf, ref offset, 0x12345678);
            MiscHelper.HexInt64ToBytes(-5L, buf, ref offset);
            Assert.Equal(14, offset);
            // Values are written big-endian: -2 as Int16 is FF FE. The Int64 takes 8 more bytes,
            // for 2 + 4 + 8 = 14.
            Assert.Equal(new byte[] { 0xFF, 0xFE, 0x12, 0x34, 0x56, 0x78 }, new ArraySegment<byte>(buf, 0, 6));
            offset = 0;
            Assert.Equal(-2, MiscHelper.ReadInt16(buf, ref offset));
            Assert.Equal(0x12345678, MiscHelper.ReadInt32(buf, ref offset));
            Assert.Equal(-5L, MiscHelper.HexBytesToInt64(buf, offset));
            offset = 12;
            // From offset 12 only 2 of the 4 needed bytes remain.
            Assert.Throws<ArgumentOutOfRangeException>(() => MiscHelper.ReadInt32(buf, ref offset));
            offset = 7;
            // From offset 7 only 7 of the 8 needed bytes remain.
            Assert.Throws<ArgumentOutOfRangeException>(() => MiscHelper.HexInt64ToBytes(1, buf, ref offset));
            // This is a rotation within the given width: 1000 0001 rotated left by 1 in 8 bits is
            // 0000 0011.
            Assert.Equal(0x03, MiscHelper.ShiftLeft(0x81, 1, 8));
            Assert.Equal(0x76543218, MiscHelper.ShiftLeft(unchecked((int)0x87654321), 4, 32));
        }

        [Fact]
        public void EncryptsWithATokenOrASetKey()
        {
            string secret = MiscHelper.Encrypt("密码 pass", "token");
            Assert.NotEqual("密码 pass", secret);
            Assert.Equal("密码 pass", MiscHelper.Decrypt(secret, "token"));
            // A different token makes decryption throw.
            Assert.Throws<CryptographicException>(() => MiscHelper.Decrypt(secret, "other"));
            MiscHelper.SetEnryptKey("token");
            // Once the key is set to the same token, encryption without a token gives the same
            // text as before.
            Assert.Equal(secret, MiscHelper.Encrypt("密码 pass"));
            Assert.Equal("密码 pass", MiscHelper.Decrypt(secret));
            Assert.Equal("", MiscHelper.Encrypt("", "token"));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", MiscHelper.ComputeMD5("abc"));
            // Null input gives an empty string.
            Assert.Equal("", MiscHelper.ComputeMD5(null));
        }

        [Fact]
        public void HandlesFilesAndFolders()
        {
            string root = Path.Combine(Path.GetTempPath(), "misc-" + Guid.NewGuid().ToString("N"));
            string src = Path.Combine(root, "src"), sub = Path.Combine(src, "sub");
            MiscHelper.MakeSureDirExists(sub);
            // A second call on an existing folder does nothing.
            MiscHelper.MakeSureDirExists(sub);
            File.WriteAllText(Path.Combine(src, "a.txt"), "a");
            File.WriteAllText(Path.Combine(sub, "b.txt"), "b");

            // With false, only the top-level files are copied. With true, subfolders are copied
            // too.
            MiscHelper.CopyDirectory(src, Path.Combine(root, "flat"), false);
            MiscHelper.CopyDirectory(src, Path.Combine(root, "deep"), true);
            Assert.True(File.Exists(Path.Combine(root, "flat", "a.txt")));
            Assert.False(Directory.Exists(Path.Combine(root, "flat", "sub")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(root, "deep", "sub", "b.txt")));

            MiscHelper.EmptyDirectory(src);
            // The folder itself stays, and only its contents are removed.
            Assert.Empty(Directory.GetFileSystemEntries(src));
            Directory.Delete(root, true);

            // Each invalid path character is replaced by '_' by default, or by the given
            // character.
            Assert.Equal("a_b_c_.txt", MiscHelper.GetValidPathString("a/b:c?.txt"));
            Assert.Equal("a-b", MiscHelper.GetValidPathString("a*b", '-'));
            Assert.Equal("dir\\", MiscHelper.ForceToEndWithSlash("dir"));
            Assert.Equal("dir\\", MiscHelper.ForceToEndWithSlash("dir\\"));
            // A backslash is appended only when one is missing, so an empty string becomes "\".
            Assert.Equal("\\", MiscHelper.ForceToEndWithSlash(""));
        }

        [Fact]
        public void HelpsWithDataAndValues()
        {
            var vars = new Dictionary<string, string> { { "user", "ann" } };
            // Names with no entry keep their '$' and text unchanged.
            Assert.Equal("hi ann, $nobody!", MiscHelper.TranslateVarString("hi $user, $nobody!", vars));
            Assert.Equal("plain", MiscHelper.TranslateVarString("plain", vars));

            var tree = new Dictionary<string, object> {
                { "a", new Dictionary<string, object> { { "b", 5 }, { "n", null } } }, { "s", "x" } };
            // A leading '/' is ignored. A null leaf, a missing key and a step into a value that is
            // not a dictionary all give the default.
            Assert.Equal(5, MiscHelper.GetValInDictionariesByPath(tree, "/a/b", 0));
            Assert.Equal(-1, MiscHelper.GetValInDictionariesByPath(tree, "a/n", -1));
            Assert.Equal(-1, MiscHelper.GetValInDictionariesByPath(tree, "a/zz", -1));
            Assert.Equal(-1, MiscHelper.GetValInDictionariesByPath(tree, "s", -1));

            var table = new DataTable();
            table.Columns.Add("N", typeof(int));
            table.Columns.Add("S", typeof(string));
            DataRow row = table.NewRow();
            MiscHelper.SetDataCell(row, "N", 7);
            Assert.Equal(7, row["N"]);
            MiscHelper.SetDataCell(row, "N", null);
            // Null is stored as DBNull.
            Assert.Equal(DBNull.Value, row["N"]);
            // The string is converted to the int column's type, and a missing column is skipped
            // without error.
            MiscHelper.SetDataCell(row, "N", "42");
            MiscHelper.SetDataCell(row, "S", "");
            MiscHelper.SetDataCell(row, "Missing", "x");
            Assert.Equal(42, MiscHelper.GetDataCellValue(row, "N", 0));
            // An empty string is read back as the default.
            Assert.Equal("none", MiscHelper.GetDataCellValue(row, "S", "none"));

            var time = new DateTime(2001, 2, 3, 4, 5, 6, 7);
            // The result is milliseconds since 1970-01-01 with no local offset applied. From
            // 2001-01-01 (978307200 s), add 33 days and 4:05:06 to get 981173106 s, then add 7 ms.
            Assert.Equal(981173106007.0, MiscHelper.JavascriptGetTime(time));
            Assert.Equal(time, MiscHelper.JavascriptJTimeToDateTime(981173106007.0));

            var dict = new Dictionary<string, int> { { "a", 1 }, { "b", 2 } };
            Assert.Equal(new[] { "a", "b" }, MiscHelper.DictKeysToArray(dict));
            Assert.Equal(new[] { 1, 2 }, MiscHelper.DictValuesToArray(dict));
            Assert.Equal(new[] { 3, 4 }, MiscHelper.CollectionToArray(new List<int> { 3, 4 }));
            Assert.Null(MiscHelper.CollectionToArray<int>(null));
            Assert.True(MiscHelper.EqualsAny("b", "a", "b"));
            Assert.False(MiscHelper.EqualsAny(3, 1, 2));
            // The result is positive because this order reverses a normal comparison, in which "a"
            // comes before "B".
            Assert.True(MiscHelper.StringDescComparison("a", "B") > 0);

            string ip = MiscHelper.GetLocalIP();
            IPAddress parsed;
            // The result is either empty or an IPv4 address.
            Assert.True(ip == "" || IPAddress.TryParse(ip, out parsed) && parsed.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);

            var ex = new InvalidOperationException("outer", new ArgumentException("middle", new Exception("inner")));
            // Messages are joined from the outer exception to the inner one with " <- ".
            Assert.Equal("outer <- middle <- inner", ExceptionHelper.GetFullMessage(ex));
        }

        [Fact]
        public void DrawsTextIntoAnImage()
        {
            // The width is fixed at 120, and the height comes from the text.
            using (Bitmap bmp = MiscHelper.Text2Image("中文 Text to image", 120))
            {
                Assert.Equal(120, bmp.Width);
                Assert.True(bmp.Height > 5);
                int dark = 0;
                for (int x = 0; x < bmp.Width; x++)
                    for (int y = 0; y < bmp.Height; y++)
                        if (bmp.GetPixel(x, y).A > 128 && bmp.GetPixel(x, y).GetBrightness() < 0.5f)
                            dark++;
                // Opaque pixels darker than half brightness show that text was drawn. The white
                // bottom-right pixel shows the background.
                Assert.True(dark > 20);
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(bmp.Width - 1, bmp.Height - 1).ToArgb());
            }
        }
    }
}
