/*
 * Serves HTTP on the loopback address for tests. The constructor finds a free port, starts the
 * listener on it and hands the accept loop to a thread-pool task. Serve handles one request at a
 * time: it stores the path and query, method, Referer, Cookie and body in public fields, then
 * writes the callback's bytes as the response. Tests read the Last fields once their client call
 * has returned, and Dispose ends the loop by closing the listener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tests
{
    /// <summary>
    /// An HttpListener on 127.0.0.1 at a free port that records the last request and answers
    /// each one through the given function.
    /// </summary>
    public sealed class HttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<HttpListenerRequest, string, HttpListenerResponse, byte[]> _respond;

        public string Prefix;
        public string LastUrl, LastMethod, LastReferer, LastBody, LastCookie;

        public HttpServer(Func<HttpListenerRequest, string, HttpListenerResponse, byte[]> respond)
        {
            // Port 0 lets the operating system pick a free port. The probe is stopped so that the
            // HttpListener can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Prefix = "http://127.0.0.1:" + port + "/";
            _respond = respond;
            _listener.Prefixes.Add(Prefix);
            _listener.Start();
            Task.Run(() => Serve());
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once Dispose closes the listener, and returning ends the loop.
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                var req = ctx.Request;
                // The body is always read as UTF-8, whatever charset the request declares.
                string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
                LastUrl = req.Url.PathAndQuery;
                LastMethod = req.HttpMethod;
                LastReferer = req.Headers["Referer"];
                LastCookie = req.Headers["Cookie"];
                LastBody = body;
                byte[] data = _respond(req, body, ctx.Response);
                // The length is set before writing, so the response goes out with a
                // Content-Length.
                ctx.Response.ContentLength64 = data.Length;
                ctx.Response.OutputStream.Write(data, 0, data.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
