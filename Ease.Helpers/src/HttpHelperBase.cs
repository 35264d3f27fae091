using System;
using System.IO;
using System.Net;
using System.Text;

namespace Ease.Helpers
{
    /// <summary>
    /// Sends HTTP requests and keeps the cookies they bring back for the next calls.
    /// </summary>
    public class HttpHelperBase
    {
        private CookieContainer _cookies = new CookieContainer();

        /// <summary>
        /// Posts form-urlencoded data and returns the response body decoded by its charset.
        /// The request is tried up to tryTimes times; the last error is thrown.
        /// </summary>
        public string DoPost(string url, string data, string referer, int tryTimes)
        {
            byte[] body = Encoding.UTF8.GetBytes(data ?? string.Empty);
            for (int i = 1; ; i++)
            {
                try
                {
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                    req.Method = "POST";
                    req.ContentType = "application/x-www-form-urlencoded";
                    req.Referer = referer;
                    req.CookieContainer = _cookies;
                    req.ContentLength = body.Length;
                    using (Stream reqStream = req.GetRequestStream())
                    {
                        reqStream.Write(body, 0, body.Length);
                    }

                    using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                    {
                        string charset = resp.CharacterSet;
                        Encoding encoding = string.IsNullOrEmpty(charset) ? Encoding.UTF8 : Encoding.GetEncoding(charset);
                        using (StreamReader sr = new StreamReader(resp.GetResponseStream(), encoding))
                        {
                            return sr.ReadToEnd();
                        }
                    }
                }
                catch (WebException)
                {
                    if (i >= tryTimes)
                        throw;
                }
            }
        }
    }
}
