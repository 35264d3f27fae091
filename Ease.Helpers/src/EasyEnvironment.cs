using System;

namespace Ease.Helpers
{
    public static class EasyEnvironment
    {
        /// <summary>
        /// The environment variable of that name, or defVal when it is not set.
        /// </summary>
        public static string GetVariable(string name, string defVal)
        {
            return Environment.GetEnvironmentVariable(name) ?? defVal;
        }
    }
}
