// Stand-in for the HTTP wrapper that the iGame host hands to a plug-in's handler: real GET and
// POST requests through HttpWebRequest, with the cookies of the session it was cloned from.
using System;
using System.IO;
using System.Net;
using System.Text;
using welneZa.iGame;

namespace Stubs
{
    public class StandInHttpWrapper : IHttpWrapper
    {
        private readonly CookieContainer _cookies = new CookieContainer();

        /// <summary>
        /// Takes the cookies of the session's request, for its host or, with
        /// cloneCookie2TopDomain, for the domain above it.
        /// </summary>
        public void CloneHttpSession(IHttpSession session, bool cloneCookie2TopDomain)
        {
            HttpRequestReader request = session.Request;
            string cookies = request == null ? null : request.Headers[HttpHeader.Cookie];
            if (string.IsNullOrEmpty(cookies))
                return;

            string host = request.Headers[HttpHeader.Host] ?? new Uri(request.Url).Host;
            host = host.Split(':')[0];
            if (cloneCookie2TopDomain)
            {
                string[] labels = host.Split('.');
                if (labels.Length > 2)
                    host = labels[labels.Length - 2] + "." + labels[labels.Length - 1];
            }
            foreach (string pair in cookies.Split(';'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                    _cookies.Add(new Cookie(pair.Substring(0, eq).Trim(), pair.Substring(eq + 1).Trim(), "/", host));
            }
        }

        public string DoGet(ref string url, string referer)
        {
            return Send(ref url, "GET", null, null, referer);
        }

        public string DoPost(ref string url, string postData, string contentType, string referer)
        {
            return Send(ref url, "POST", postData, contentType ?? "application/x-www-form-urlencoded", referer);
        }

        private string Send(ref string url, string method, string body, string contentType, string referer)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = method;
            req.Referer = referer;
            req.CookieContainer = _cookies;
            if (body != null)
            {
                byte[] data = Encoding.UTF8.GetBytes(body);
                req.ContentType = contentType;
                req.ContentLength = data.Length;
                using (Stream reqStream = req.GetRequestStream())
                    reqStream.Write(data, 0, data.Length);
            }

            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            {
                url = resp.ResponseUri.ToString();
                string charset = resp.CharacterSet;
                Encoding encoding = string.IsNullOrEmpty(charset) ? Encoding.UTF8 : Encoding.GetEncoding(charset);
                using (StreamReader sr = new StreamReader(resp.GetResponseStream(), encoding))
                    return sr.ReadToEnd();
            }
        }
    }
}
