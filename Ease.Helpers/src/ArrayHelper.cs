using System.Collections.Generic;

namespace Ease.Helpers
{
    public static class ArrayHelper
    {
        /// <summary>
        /// The index of the first item that the comparer finds equal to value; -1 when there is
        /// none or the list is null.
        /// </summary>
        public static int IndexOf<T>(IList<T> list, T value, IEqualityComparer<T> comparer)
        {
            if (list == null)
                return -1;

            for (int i = 0; i < list.Count; i++)
            {
                if (comparer.Equals(list[i], value))
                    return i;
            }
            return -1;
        }
    }
}
