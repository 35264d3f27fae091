/*
 * Builds one line from an exception and its inner exceptions, outermost first, joined by " <- ",
 * e.g. "Load failed <- File not found".
 */
using System;
using System.Text;

namespace Ease.Helpers
{
    public static class ExceptionHelper
    {
        public static string GetFullMessage(Exception ex)
        {
            StringBuilder sb = new StringBuilder(512);
            sb.Append(ex.Message);

            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
                sb.Append(" <- ");
                sb.Append(ex.Message);
            }

            return sb.ToString();
        }
    }
}
