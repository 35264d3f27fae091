/*
 * Tests the welneZa.iGame plug-in types through DemoPlugin and DemoHandler, with a StandInHost
 * rooted in a new temp folder that Dispose deletes. xUnit builds a new instance for each test, so
 * each test starts with its own host and with a plug-in whose context has ID 7, AccountMethod 2
 * and the one account "bound". The tests cover handler caching and state events, LightCache
 * expiry, account binding and expiry hours, and the plug-in's data, setting and roaming files.
 * They also cover HTTP requests from a handler that reuse cookies from the client's own request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Ease.Helpers;
using Stubs;
using welneZa.iGame;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A plug-in as an author writes one: a handler per client, kept in the plug-in's cache.
    /// </summary>
    public class DemoPlugin : PluginBase
    {
        public DemoPlugin(IFramework framework, PluginContext context) : base(framework)
        {
            // Name "demo" is also the folder under the host root where OpenSettingFile looks, as
            // PluginFilesAndRoamingData shows.
            Name = "demo";
            Context = context;
        }

        public override HandlerBase GetOrCreateHandler(ISession session)
        {
            // Lookup is by the session's ClientIdentity, and a miss creates and caches a new
            // handler. Repeat calls for one client therefore return one handler. The session must
            // also be an IHttpSession for the cast below.
            HandlerBase handler = GetHandler(session.ClientIdentity);
            if (handler == null)
            {
                handler = new DemoHandler(this, (IHttpSession)session);
                AddToCache(handler);
            }
            return handler;
        }

        public bool Admits(string uid)
        {
            return CheckAccountBinds(uid, new StandInSession(uid));
        }
    }

    public class DemoHandler : HttpHandlerBase
    {
        public DemoHandler(PluginBase plugin, IHttpSession session) : base(plugin, session) { }

        public override string Uid { get { return SessionIdentiy; } }

        public override bool HandleHttpSession(IHttpSession session, HttpRequestReader reqReader, ref HttpResponseReader respReader)
        {
            return false;
        }

        public string Get(string url, string referer, int interval = 0)
        {
            // The interval is set before each request. In HandlersMakeHttpRequests a value of 200
            // makes the call take at least 100 ms.
            IntervalPerHttpRequest = interval;
            return DoGet(url, referer);
        }

        public string Post(string url, string data)
        {
            return DoPost(url, data);
        }
    }

    public class IGameTests : IDisposable
    {
        readonly string _root = Path.Combine(Path.GetTempPath(), "igame-" + Guid.NewGuid().ToString("N"));
        readonly StandInHost _host;
        readonly DemoPlugin _plugin;

        public IGameTests()
        {
            _host = new StandInHost(_root);
            _plugin = new DemoPlugin(_host, new PluginContext { ID = 7, AccountMethod = 2, Accounts = new[] { "bound" } });
        }

        public void Dispose()
        {
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        static HttpRequestReader Request(string text)
        {
            // Parses raw request text as if it had been read from a client connection.
            return (HttpRequestReader)TcpReader.Create(new MemoryStream(Encoding.ASCII.GetBytes(text)), StreamType.ClientRead);
        }

        [Fact]
        public void HandlersLiveInThePluginCache()
        {
            var created = new List<HandlerBase>();
            var exitted = new List<HandlerBase>();
            _plugin.GameHandlerCreated += (s, e) => created.Add(e.Handler);
            _plugin.GameHandlerExitted += (s, e) => exitted.Add(e.Handler);

            HandlerBase handler = _plugin.GetOrCreateHandler(new StandInSession("c1"));
            Assert.Same(handler, _plugin.GetOrCreateHandler(new StandInSession("c1")));
            Assert.Same(handler, _plugin.GetHandler("c1"));
            // The created event fired once, although GetOrCreateHandler was called twice.
            Assert.Equal(new[] { handler }, created);
            Assert.Equal(1, _plugin.GetLiveHandlerCount());
            Assert.Equal(HandlerState.Created, handler.State);

            var changes = new List<HandlerState>();
            handler.InfoChanged += (s, e) => {
                Assert.Equal(GameHandlerInfoChangedTypes.State, e.Types);
                changes.Add(e.Handler.State);
            };
            // Resume on a Created handler records no change. Pause then gives Paused, a second
            // Pause adds nothing, Resume gives Hooked, and Exit gives Exitted.
            handler.Resume();
            handler.Pause();
            handler.Pause();
            handler.Resume();
            handler.Exit();
            Assert.Equal(new List<HandlerState> { HandlerState.Paused, HandlerState.Hooked, HandlerState.Exitted }, changes);
            Assert.Equal(new[] { handler }, exitted);
            // Exit also removes the handler from the plug-in cache and raises GameHandlerExitted.
            Assert.Null(_plugin.GetHandler("c1"));
            Assert.Equal(0, _plugin.GetLiveHandlerCount());

            // the count is polled while another thread creates and exits handlers
            for (int i = 0; i < 200; i++)
                _plugin.GetOrCreateHandler(new StandInSession("live" + i));
            DateTime stop = DateTime.UtcNow.AddSeconds(1.5);
            var churn = new Thread(() => {
                // Only the 20 identities t0 to t19 are used, and each handler is exited right
                // away. At most 20 handlers add to the 200 kept live ones, hence the range 200 to
                // 220.
                for (int i = 0; DateTime.UtcNow < stop; i++)
                    _plugin.GetOrCreateHandler(new StandInSession("t" + i % 20)).Exit();
            });
            churn.Start();
            while (DateTime.UtcNow < stop)
                Assert.InRange(_plugin.GetLiveHandlerCount(), 200, 220);
            churn.Join();
        }

        [Fact]
        public void UntouchedCacheEntriesExpire()
        {
            // Entry a is refreshed at about 600 ms and so is only about 600 ms old at the check.
            // Entry b is about 1200 ms old, which is past the 1000 ms given to the cache.
            var cache = new LightCache<string, string>(1000, 0);
            var removed = new List<string>();
            cache.EntryRemoved += (s, e) => removed.Add(e.Entry.Value);
            cache.Add("a", "A");
            cache.Add("b", "B");
            Thread.Sleep(600);
            cache.UpdateTime("a");
            Thread.Sleep(600);
            string value;
            Assert.False(cache.TryGetValue("b", out value, false));
            Assert.True(cache.TryGetValue("a", out value, false));
            Assert.Equal("A", value);
            // Only the expired entry raised EntryRemoved.
            Assert.Equal(new[] { "B" }, removed);
            cache.RemoveByValue("A");
            Assert.Equal(0, cache.Count);
        }

        [Fact]
        public void AccountsAreBoundWithinTheLimit()
        {
            // The bound account matches without regard to case. An unknown account is refused on
            // both tries.
            Assert.True(_plugin.Admits("BOUND"));
            Assert.False(_plugin.Admits("new"));
            Assert.False(_plugin.Admits("new"));
            // A successful bind result appends the account to Context.Accounts.
            _plugin.AccountBindResult("paid", true);
            Assert.True(_plugin.Admits("paid"));
            Assert.Equal(new[] { "bound", "paid" }, _plugin.Context.Accounts);
            // With two accounts bound, a third is refused.
            Assert.False(_plugin.Admits("third"));

            _plugin.Context.AccountMethod = 999;
            // With this AccountMethod value, every account is admitted.
            Assert.True(_plugin.Admits("anyone"));

            _plugin.Context.EndTime = _host.ServerTime.AddHours(36);
            // Hours2Expire is EndTime minus the host's server time, in hours. It is slightly under
            // 36 because time passes between the two reads.
            Assert.InRange(_plugin.Hours2Expire, 35.99, 36);
            _plugin.Context.EndTime = _host.ServerTime.AddHours(-2);
            Assert.InRange(_plugin.Hours2Expire, -2.01, -2);
        }

        [Fact]
        public void PluginFilesAndRoamingData()
        {
            using (var data = _plugin.OpenDataFile("state.bin", FileMode.Create, FileAccess.Write))
                data.Write(new byte[] { 1, 2, 3 }, 0, 3);
            using (var data = _plugin.OpenDataFile("state.bin", FileMode.Open, FileAccess.Read))
                Assert.Equal(3, data.Length);

            File.WriteAllText(Path.Combine(_root, "demo", "setting.ini"), "speed=3");
            // The setting file was written straight into the plug-in's folder, and it opens
            // read-only.
            using (var setting = _plugin.OpenSettingFile("setting.ini"))
            {
                Assert.False(setting.CanWrite);
                Assert.Equal("speed=3", new StreamReader(setting).ReadToEnd());
            }

            // Roaming data that was never written reads as null.
            Assert.Null(_plugin.GetRoamingDataStreamToRead("save"));
            using (var writer = new StreamWriter(_plugin.GetRoamingDataStreamToWrite("save")))
                writer.Write("level 9");
            using (var reader = new StreamReader(_plugin.GetRoamingDataStreamToRead("save")))
                Assert.Equal("level 9", reader.ReadToEnd());
            _plugin.UpdateRoamingData(new UserData("other", new byte[] { 4, 5 }));
            Assert.Equal(new byte[] { 4, 5 }, _plugin.LoadRoamingData("other").Data);
        }

        [Fact]
        public void HandlersMakeHttpRequests()
        {
            using (var server = new HttpServer((req, body, resp) => Encoding.UTF8.GetBytes(req.HttpMethod + " done")))
            {
                string host = server.Prefix.Substring(7).TrimEnd('/');
                var session = new StandInSession("c2", Request("GET " + server.Prefix + " HTTP/1.1\r\nHost: " + host + "\r\nCookie: sid=7; lang=en\r\n\r\n"));
                var handler = (DemoHandler)_plugin.GetOrCreateHandler(session);

                var watch = Stopwatch.StartNew();
                Assert.Equal("GET done", handler.Get(server.Prefix + "page?q=1", "http://ref/", 200));
                Assert.True(watch.ElapsedMilliseconds >= 100);
                Assert.Equal("/page?q=1", server.LastUrl);
                Assert.Equal("http://ref/", server.LastReferer);
                // The handler sends the cookies from the client's own request.
                Assert.Equal("sid=7; lang=en", server.LastCookie);

                Assert.Equal("POST done", handler.Post(server.Prefix + "form", "a=1&b=2"));
                Assert.Equal("a=1&b=2", server.LastBody);

                // After cloning, sid takes the new session's value, and lang=en from the earlier
                // session is kept.
                handler.CloneHttpSession(new StandInSession("c2", Request("GET / HTTP/1.1\r\nHost: " + host + "\r\nCookie: sid=8\r\n\r\n")));
                handler.Get(server.Prefix, null);
                Assert.Equal("sid=8; lang=en", server.LastCookie);
            }
        }
    }
}
