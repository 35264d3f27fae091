using System;
using System.IO;
using Ease.Helpers;
using Stubs;
using welneZa.Base;
using welneZa.iGame;

namespace Example
{
    /// <summary>
    /// A minimal plug-in: one handler per client session.
    /// </summary>
    public class DemoPlugin : PluginBase
    {
        public DemoPlugin(IFramework framework) : base(framework)
        {
            Name = "demo";
        }

        public override HandlerBase GetOrCreateHandler(ISession session)
        {
            HandlerBase handler = GetHandler(session.ClientIdentity);
            if (handler == null)
            {
                handler = new DemoHandler(this, session);
                AddToCache(handler);
            }
            return handler;
        }
    }

    public class DemoHandler : HandlerBase
    {
        public DemoHandler(PluginBase plugin, ISession session) : base(plugin, session) { }

        public override string Uid { get { return SessionIdentiy; } }
    }

    /// <summary>
    /// Example.exe page.html [uid pass]: prints the tag structure of an HTML file and the post
    /// data of each form in it, then the password hash of uid and pass when both are given;
    /// then runs a plug-in's handler in the stand-in host through Pause, Resume and Exit.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: Example.exe page.html [uid pass]");
                return 1;
            }

            HtmlDocument doc = HtmlParser.ParseHtml(File.ReadAllText(args[0]));
            Console.Write(doc.GenerateStruct());
            foreach (HtmlNode form in doc.SelectDescendantNodes("form"))
            {
                Console.WriteLine("form {0}: {1}", ((HtmlTag)form).GetAttributeValue("action"),
                    HtmlHelper.BuildPostData((HtmlTag)form));
            }

            if (args.Length >= 3)
            {
                Console.WriteLine("HashPass: " + Security.HashPass(args[1], args[2]));
            }

            var plugin = new DemoPlugin(new StandInHost(Path.Combine(Path.GetTempPath(), "igame-example")));
            HandlerBase handler = plugin.GetOrCreateHandler(new StandInSession("client-1"));
            handler.InfoChanged += (s, e) => Console.WriteLine("handler {0}: {1}", e.Handler.Uid, e.Handler.State);
            Console.WriteLine("handler {0}: {1}, live handlers: {2}", handler.Uid, handler.State, plugin.GetLiveHandlerCount());
            handler.Pause();
            handler.Resume();
            handler.Exit();
            Console.WriteLine("live handlers: {0}", plugin.GetLiveHandlerCount());
            return 0;
        }
    }
}
