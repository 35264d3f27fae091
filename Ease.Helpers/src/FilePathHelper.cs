using System;
using System.IO;

namespace Ease.Helpers
{
    public static class FilePathHelper
    {
        /// <summary>
        /// The path joined to the program's base directory; a rooted path is returned as it is.
        /// </summary>
        public static string CombineWithOutputDir(string path)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }
    }
}
