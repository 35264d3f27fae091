// Stand-in for a session of the iGame host: a client's proxied HTTP exchange. It carries the
// client's identity and the request it sent; there are no real pipes behind it.
using System.Net;
using System.Net.Sockets;
using welneZa.iGame;

namespace Stubs
{
    public class StandInSession : IHttpSession
    {
        public StandInSession(string clientIdentity, HttpRequestReader request = null)
        {
            ClientIdentity = clientIdentity;
            Request = request;
        }

        public string ClientIdentity { get; private set; }
        public HttpRequestReader Request { get; private set; }
        // No response is ever sent through a stand-in session.
        public event SendingHttpResponseDelegate BeforeSendingResponse { add { } remove { } }

        public Socket ServerPipe { get { return null; } }
        public Socket ClientPipe { get { return null; } }
        public IPEndPoint ServerIPEndPoint { get { return null; } }
        public SessionState State { get { return SessionState.Created; } }
        public int ClientProcessID { get { return 0; } }
        public string ClientProcessName { get { return string.Empty; } }
    }
}
