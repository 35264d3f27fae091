using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace welneZa.Base
{
    /// <summary>
    /// An encryption and decryption utility to support multiple versions.
    /// </summary>
    public static class Security
    {
        private const string HexTable = "0123456789ABCDEF";

        /// <summary>
        /// Generates a verification code consists of 0-9A-Z.
        /// </summary>
        /// <param name="len">the length of the code</param>
        /// <param name="table">prefer to use the characters from specified collection</param>
        public static string GenerateVC(int len = 4, string table = null)
        {
            bool hasTable = !string.IsNullOrEmpty(table);
            int count = hasTable ? table.Length : 36;
            char[] result = new char[len];
            byte[] buffer = new byte[4];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                // Fills result from the last index back to 0 as len counts down. A len of 0 yields
                // an empty string, and a negative len fails at the array allocation above.
                while (len-- > 0)
                {
                    random.GetBytes(buffer);
                    // Each draw picks an index in [0, count). A character repeated in table is
                    // chosen proportionally more often, and a null or empty table falls back to
                    // the 36 default symbols.
                    int i = (int)(BitConverter.ToUInt32(buffer, 0) % (uint)count);
                    if (hasTable)
                    {
                        result[len] = table[i];
                    }
                    else
                    {
                        // Indexes 0–9 map to '0'–'9' and 10–35 map to 'A'–'Z', so index 10 gives
                        // 'A' and index 35 gives 'Z'.
                        char c0 = i < 10 ? '0' : (char)('A' - 10);
                        result[len] = (char)(c0 + i);
                    }
                }
            }
            return new string(result);
        }

        public static string ComputeMD5(string text, MD5 md = null, int times = 1)
        {
            return ComputeMD5(text, Encoding.UTF8, md, times);
        }

        /// <summary>
        /// Encrypt text with MD5 algorithm and return the value in string as hex.
        /// </summary>
        /// <param name="text">the text to be encrypted</param>
        public static string ComputeMD5(string text, Encoding encoder, MD5 md = null, int times = 1)
        {
            // Null or empty text returns an empty string, whatever times is.
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            bool ownMd = md == null;
            if (ownMd)
            {
                md = MD5.Create();
            }

            //Computes the hash repeatly.
            byte[] hash = encoder.GetBytes(text);
            // Each round hashes the previous 16-byte digest, not its hex text. With times at 0 or
            // below no hash runs, and the result is the hex of the encoded text itself.
            while (times-- > 0)
            {
                hash = md.ComputeHash(hash);
            }

            // Only an MD5 created here is cleared. A caller's instance is left for further calls.
            if (ownMd)
            {
                md.Clear();
            }

            return Hex2Str(hash, false);
        }

        public static string HashPass(string uid, string pass, MD5 md = null)
        {
            if (uid == null)
            {
                throw new ArgumentNullException("uid");
            }
            if (pass == null)
            {
                throw new ArgumentNullException("pass");
            }

            // The uid is lowercased and the password is not, so only uid case is ignored.
            return ComputeMD5(uid.ToLower() + pass, md);
        }

        public static string HashHpassAndVc(string hpass, string vc, MD5 md = null)
        {
            if (hpass == null)
            {
                throw new ArgumentNullException("hpass");
            }
            if (vc == null)
            {
                throw new ArgumentNullException("vc");
            }

            // Both parts are lowercased, so neither the hex case of hpass nor the letter case of
            // the code changes the result.
            return ComputeMD5(hpass.ToLower() + vc.ToLower(), md);
        }

        /// <summary>
        /// Transcodes Hex string into byte array.
        /// </summary>
        /// <param name="input">the Hex string to transcode</param>
        public static byte[] Str2Hex(string input)
        {
            MemoryStream result = new MemoryStream(input.Length / 2);
            input = input.ToUpper();
            char[] hextbl = HexTable.ToCharArray();

            // The loop stops at Length - 1, so a trailing odd character is dropped. An invalid
            // first character of a pair is skipped, which lets separators pass: "0A-1B" and "0a
            // 1b" both give {0x0A, 0x1B}.
            for (int i = 0; i < input.Length - 1; i++)
            {
                // BinarySearch needs HexTable to be in ascending ordinal order, which it is. A
                // miss returns a negative number, clamped to -1, which the unchecked byte cast
                // turns into 0xFF.
                byte o1 = (byte)Math.Max(-1, Array.BinarySearch(hextbl, input[i]));
                if (o1 != 0xFF) //valid hex character
                {
                    byte o2 = (byte)Math.Max(-1, Array.BinarySearch(hextbl, input[++i]));
                    if (o2 == 0xFF) //invalid hex character
                    {
                        break;
                    }
                    result.WriteByte((byte)(((o1 << 4) & 0xf0) | (o2 & 0x0f)));
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Tranaltes bytes into Hex string.
        /// </summary>
        /// <param name="bytes">the bytes to translate</param>
        /// <param name="upperCase">controls the case of producing hex character</param>
        /// <param name="spacePerBytes">put a space per number of bytes</param>
        /// <param name="hyphenPerBytes">put a haphen per number of bytes</param>
        /// <param name="crPerBytes">put a new line per number of bytes</param>
        public static string Hex2Str(byte[] bytes,
            bool upperCase = true, int spacePerBytes = -1, int hyphenPerBytes = -1, int crPerBytes = -1)
        {
            string hexTbl = upperCase ? HexTable : HexTable.ToLower();
            int len = bytes.Length;
            StringBuilder result = new StringBuilder(len * 2);
            int cSpace = 0;
            int cHyphen = 0;
            int cCr = 0;

            for (int i = 0; i < len; i++)
            {
                result.Append(hexTbl[bytes[i] >> 4]);
                result.Append(hexTbl[bytes[i] & 0x0F]);

                //Append separator here
                if (i == len - 1) //last byte
                {
                    // Separators go only between bytes, never after the last one.
                    break;
                }
                // When several separators fall due on the same byte, only one is written: a line
                // break first, then a hyphen, then a space. Every due counter still resets, so
                // spacePerBytes 1 with hyphenPerBytes 4 on 8 bytes gives "00 11 22 33-44 55 66
                // 77".
                bool todo = true;

                if (crPerBytes > 0)
                {
                    if (++cCr == crPerBytes)
                    {
                        result.Append("\r\n");
                        cCr = 0;
                        todo = false;
                    }
                }

                if (hyphenPerBytes > 0)
                {
                    if (++cHyphen == hyphenPerBytes)
                    {
                        if (todo)
                        {
                            result.Append('-');
                            todo = false;
                        }
                        cHyphen = 0;
                    }
                }

                if (spacePerBytes > 0)
                {
                    if (++cSpace == spacePerBytes)
                    {
                        if (todo)
                        {
                            result.Append(' ');
                        }
                        cSpace = 0;
                    }
                }
            }

            return result.ToString();
        }
    }
}
