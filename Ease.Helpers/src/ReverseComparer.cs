/*
 * Orders strings by their characters read from the end backwards, so strings that share a suffix
 * sort together. Null sorts before empty, and empty sorts before any other string. The instance
 * Compare uses the StringComparison given at construction, Ordinal by default.
 */
using System;
using System.Collections.Generic;

namespace Ease.Helpers
{
    /// <summary>
    /// 逆序Compare，用于ReverseString的比较
    /// </summary>
    public class ReverseComparer : IComparer<string>
    {
        private StringComparison _comparison;

        public ReverseComparer(StringComparison comparisonType = StringComparison.Ordinal)
        {
            this._comparison = comparisonType;
        }

        #region IComparer<string> Members

        public int Compare(string x, string y)
        {
            return Compare(x, y, _comparison);
        }

        public static int Compare(string x, string y, StringComparison comparisonType = StringComparison.Ordinal, int indexX = 0, int indexY = 0, int length = 0)
        {
            if (x == null)
            {
                if (y == null)
                    return 0;

                return -1;
            }

            if (y == null)
                return 1;

            if (x.Length == 0)
            {
                if (y.Length == 0)
                    return 0;

                return -1;
            }

            if (y.Length == 0)
                return 1;

            int len = Math.Min(x.Length, y.Length);
            // The extra character keeps a string apart from its own suffix. For "abc" and "bc",
            // len is 3, so "cba" and "cb" differ and "abc" sorts after "bc"; with len 2 both
            // reverses would be "cb". A positive length below len caps the comparison.
            len++;
            if (length > 0 && length < len)
                len = length;

            string rx = GetReverse(x, indexX, len);
            string ry = GetReverse(y, indexY, len);
            return String.Compare(rx, 0, ry, 0, len, comparisonType);
        }

        /// <summary>
        /// Reads length characters backwards from index, fewer if index + 1 is smaller, and index 0
        /// means the last character: ("hello", 2) gives "leh" and ("hello") gives "olleh". An empty
        /// string throws.
        /// </summary>
        static public string GetReverse(string str, int index = 0, int length = 0)
        {
            if (index < 0 || index >= str.Length)
                throw new ArgumentOutOfRangeException("index");

            if (length < 0)
                throw new ArgumentOutOfRangeException("length");

            if (index == 0)
                index = str.Length - 1;

            int count = index + 1;
            if (length == 0 || length > count)
                length = count;

            char[] rstr = new char[length];
            for (int i = 0; i < length; i++)
            {
                rstr[i] = str[index];
                index--;
            }

            return new string(rstr);
        }

        #endregion IComparer<string> Members
    }
}
