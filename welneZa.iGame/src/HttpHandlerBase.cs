/*
 * Adds HTTP access to a handler: the constructor gets an IHttpWrapper from the framework for the
 * session, and DoGet and DoPost send requests through it. Before each request they may sleep a
 * random time based on IntervalPerHttpRequest, and after it they call UpdateCache so the handler's
 * cache entry is refreshed. Subclasses handle incoming traffic in HandleHttpSession, and
 * CloneHttpSession resyncs the wrapper from a client session.
 */
using System;
using System.Threading;

namespace welneZa.iGame {
	// Http访问插件的句柄基类，
	// 用于表征插件与客户端的一个指令会话，
	// 此类中封装了基本的插件逻辑处理，对于存在此类中没有的功能，则可根据具体插件往里面添加。
	public abstract class HttpHandlerBase:HandlerBase {
		// 对http请求包进行处理回调函数。
		// session 请求来源会话
		// reqReader Http请求流阅读器
		// respReader Http返回流阅读器，可置null。
		public abstract bool HandleHttpSession(IHttpSession session, HttpRequestReader reqReader, ref HttpResponseReader respReader);

		// 随机数生成器
		private Random _rand = new Random(Environment.TickCount);
		protected Random RandSeed { get { return _rand; } }

		// 每一次http请求之间的间隔
		private int _intervalPerHttpRequest = 0;
		protected int IntervalPerHttpRequest { get { return _intervalPerHttpRequest; } set { _intervalPerHttpRequest = value; } }

		// Http包装器
		IHttpWrapper _hw;
		protected IHttpWrapper HttpWrapper { get { return _hw; } }

		// 获取iFramework接口
		protected IFramework Framework { get { return Plugin.Framework; } }

		protected HttpHandlerBase(PluginBase plugin, IHttpSession session, bool cloneCookie2TopDomain = false) : base(plugin, session) {
			_hw = plugin.Framework.GetHttpWrapper(session, cloneCookie2TopDomain);
		}

		// 根据客户端传递过来的IHttpSession对象复制上下文，以同步cookies、httpContext等内容
		public void CloneHttpSession(IHttpSession hs, bool cloneCookie2TopDomain = false) {
			_hw.CloneHttpSession(hs, cloneCookie2TopDomain);
		}

		// http_get访问
		protected string DoGet(string url, string referer = null) {
			int si = _intervalPerHttpRequest;
			if(si > 0) {
				// With an interval of 1000, Random.Next(500, 2000) gives a sleep of 500 to 1999
				// ms. An interval of 0 or less skips the sleep.
				si = _rand.Next(si / 2, si * 2);
				Thread.Sleep(si);
			}
			// The url is passed by reference to the wrapper, and the returned text is the method's
			// result.
			string r = _hw.DoGet(ref url, referer);
			UpdateCache();
			return r;
		}

		// http_post访问，pd为http post包体
		protected string DoPost(string url, string pd, string referer = null) {
			int si = _intervalPerHttpRequest;
			if(si > 0) {
				si = _rand.Next(si / 2, si * 2);
				Thread.Sleep(si);
			}
			// Unlike DoGet, this passes the post body pd along with an extra null argument to the
			// wrapper.
			string r = _hw.DoPost(ref url, pd, null, referer);
			UpdateCache();
			return r;
		}
	}
}
