/*
 * Base class for a plugin, holding its name, type, version and download context along with a cache
 * of live handlers keyed by Uid. Adding a handler to the cache or removing it raises
 * GameHandlerCreated or GameHandlerExitted. Every read or write of the cache locks its SyncRoot.
 * Account checks keep the bind list in Context.Accounts, with pending and ignored lists guarded by
 * a private lock. A bind request goes out through the framework, and its answer comes back through
 * AccountBindResult. File and roaming data access is passed to IFramework, with this plugin as the
 * first argument.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Ease.Helpers;

namespace welneZa.iGame
{
	// 插件基类
	public abstract class PluginBase
	{
		// 框架
		private IFramework _framework;
		// 插件名
		private string _name;
		// 显示名
		private string _display;
		// 插件类型
		private PluginType _type;
		// 插件下载配置
		private PluginContext _context;
		// 待绑定的账号列表，用防止重复绑定
		List<string> _pendingAccounts;
		// 无法绑定的账号列表，记录下来以便减小RPC次数
		List<string> _ignoreAccounts;
		// 插件版本
		private Version _ver;

		public abstract HandlerBase GetOrCreateHandler(ISession session);

		public IFramework Framework { get { return _framework; } }
		// 插件ID
		public int ID { get { return Context.ID; } }
		// 插件名
		public string Name { get { return _name; } protected set { _name = value; } }
		// 插件显示名称，若没设置则返回插件名
		public string Display { get { return _display ?? _name; } protected set { _display = value; } }
		// 插件类型
		public PluginType Type { get { return _type; } protected set { _type = value; } }
		// 插件下载配置
		public PluginContext Context { get { return _context; } set { _context = value; } }
		// 到期剩余时间（按小时计）
		public double Hours2Expire
		{
			get
			{
				// With no context, this returns 0. Otherwise it returns EndTime minus server time
				// in hours, so an EndTime 30 hours ahead gives 30, and a past EndTime gives a
				// negative value.
				if(_context == null)
					return 0;
				else
					return _context.EndTime.Subtract(Framework.ServerTime).TotalHours;
			}
		}

		List<string> PendingAccounts
		{
			get
			{
				// The list is created on first access.
				if(_pendingAccounts == null)
					_pendingAccounts = new List<string>();
				return _pendingAccounts;
			}
		}

		List<string> IgnoreAccounts
		{
			get
			{
				if(_ignoreAccounts == null)
					_ignoreAccounts = new List<string>();
				return _ignoreAccounts;
			}
		}

		// 插件版本
		public Version Version { get { return _ver; } set { _ver = value; } }

		// GUI控件（若存在）
		public virtual Control MainControl { get { return null; } }

		// 添加句柄事件
		public event EventHandler<GameHandlerEventArgs> GameHandlerCreated = null;
		// 去除句柄事件
		public event EventHandler<GameHandlerEventArgs> GameHandlerExitted = null;

		// 此插件在iGame中激活的缓存句柄数量
		public virtual int GetLiveHandlerCount() { return CachedHandlers.Count; }

		// 句柄缓存
		LightCache<string, HandlerBase> _handlers;
		// 句柄缓存访问属性
		internal LightCache<string, HandlerBase> CachedHandlers { get { return _handlers; } }
		// 获取句柄
		public HandlerBase GetHandler(string key)
		{
			HandlerBase handler = null;
			// This lock is the same SyncRoot that AddToCache, HandlerBase.Exit and UpdateCache
			// take.
			lock(CachedHandlers.SyncRoot)
				CachedHandlers.TryGetValue(key, out handler, true); // remeber touch the cache item
			return handler;
		}

		// 插件同步锁
		private object _syncObjContext = new Object();

		protected PluginBase(IFramework framework)
		{
			_framework = framework;
			_handlers = new LightCache<string, HandlerBase>(1800000, 0);
			// These subscriptions make the public created and exited events follow the cache's own
			// add and remove notifications.
			_handlers.EntryAdded += new EventHandler<CacheEventArgs<HandlerBase>>(_handlers_EntryAdded);
			_handlers.EntryRemoved += new EventHandler<CacheEventArgs<HandlerBase>>(_handlers_EntryRemoved);
		}

		void _handlers_EntryAdded(object sender, CacheEventArgs<HandlerBase> e)
		{
			if(GameHandlerCreated != null)
				GameHandlerCreated(this, new GameHandlerEventArgs(e.Entry.Value));
		}

		void _handlers_EntryRemoved(object sender, CacheEventArgs<HandlerBase> e)
		{
			if(GameHandlerExitted != null)
				GameHandlerExitted(this, new GameHandlerEventArgs(e.Entry.Value));
		}

		// 将句柄添加到缓存
		protected void AddToCache(HandlerBase handler)
		{
			// The handler's Uid is the key, and GetHandler later looks handlers up by it.
			lock(CachedHandlers.SyncRoot)
				CachedHandlers.Add(handler.Uid, handler);
		}

		// 验证账号是否有权限使用此插件，
		// 并在必要时增加账号绑定
		protected bool CheckAccountBinds(string uid, ISession session)
		{
			// When AccountMethod is 999, any uid passes without looking at the bind list.
			if(Context.AccountMethod == 999)
				return true;

			bool bPending = false;
			string[] accs;
			bool bResult;
			// This lock keeps the check-then-add steps atomic with respect to AccountBindResult,
			// which changes the same lists and Context.Accounts.
			lock(_syncObjContext)
			{
				accs = Context.Accounts;
				if(ArrayHelper.IndexOf(accs, uid, StringComparer.OrdinalIgnoreCase) >= 0) // found in bind list
					return true;
				// accounts number < AccountMethod，then，add more accounts to bind list
				if(accs.Length < Context.AccountMethod)
				{
					if(ArrayHelper.IndexOf(_pendingAccounts, uid, StringComparer.OrdinalIgnoreCase) >= 0)
						return false;
					if(ArrayHelper.IndexOf(_ignoreAccounts, uid, StringComparer.OrdinalIgnoreCase) >= 0)
						return false;
					// Marking the uid pending before the framework call means a repeat check for
					// the same uid returns false instead of sending a second bind request.
					PendingAccounts.Add(uid);
					bPending = true;
				}
				// accounts full，or similar to full
				bResult = false;
			}
			// BindAccount is called outside the lock, so a result that comes back through
			// AccountBindResult can take the lock.
			if(bPending)
				Framework.BindAccount(this, uid, session);
			// A newly requested uid still gets false here. A later check returns true only after
			// AccountBindResult has added it to Context.Accounts.
			return bResult;
		}

		// 账号绑定结果反馈，iFramework将调用此方法
		public void AccountBindResult(string uid, bool successed)
		{
			List<string> tmp;
			lock(_syncObjContext)
			{
				if(successed)
				{
					// A new array, one entry longer, is built and assigned, so arrays read earlier
					// from Context.Accounts are left unchanged.
					tmp = new List<string>(Context.Accounts.Length + 1);
					tmp.AddRange(Context.Accounts);
					tmp.Add(uid);
					Context.Accounts = tmp.ToArray();
				}
				else
					IgnoreAccounts.Add(uid);
				// The uid leaves the pending list whether the bind succeeded or failed.
				PendingAccounts.Remove(uid);
			}
		}

		// 加载静态配置
		public virtual void LoadStaticConfig(string filename, Stream stream) {}

		// 加载动态配置
		public virtual void LoadDynamicConfig(string args) {}

		// 加载数据
		public virtual void LoadData() {}

		// 供插件访问其数据目录下的文件（仅限读写）
		public FileStream OpenDataFile(string filename, FileMode mode, FileAccess access)
		{
			return Framework.OpenDataFile(this, filename, mode, access);
		}

		// 供插件访问其配置目录下的文件（仅限读取）
		public FileStream OpenSettingFile(string filename)
		{
			return Framework.OpenSettingFile(this, filename);
		}


		public UserData LoadRoamingData(string name)
		{
			return Framework.LoadRoamingData(this, name);
		}

		public int UpdateRoamingData(UserData data)
		{
			return Framework.UpdateRoamingData(this, data);
		}

		// 可通过此方法获取一条漫游数据流，以供插件bytes读取
		public Stream GetRoamingDataStreamToRead(string name)
		{
			UserData data = Framework.LoadRoamingData(this, name);
			// If the framework has no data under that name, this returns null instead of a stream.
			if(data == null) return null;
			return new RoamingDataStream(data);
		}

		// 可通过此方法获取一条漫游数据流，以供插件bytes写入
		public Stream GetRoamingDataStreamToWrite(string name)
		{
			return new RoamingDataStream(Framework, this, name);
		}
	}
}
