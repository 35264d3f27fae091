/*
 * Models one plugin handler bound to a client session, keeping the plugin, the session's
 * ClientIdentity and a lifecycle state that starts at Created. Every real state change raises
 * InfoChanged, and Pause and Resume only move between Created, Hooked and Paused. Exit and
 * UpdateCache work on the plugin's handler cache under its SyncRoot lock, which other code also
 * takes when reading or adding handlers.
 */
using System;

namespace welneZa.iGame {
	// 插件句柄基类
	public abstract class HandlerBase {
		protected PluginBase _plugin;
		private string _sessionID;
		private HandlerState _state;

		// 插件唯一标识
		public abstract string Uid { get; }
		// 获取此句柄的插件
		public PluginBase Plugin { get { return _plugin; } }

		// iGame session identify
		public string SessionIdentiy { get { return _sessionID; } }

		// 句柄状态
		public HandlerState State {
			get { return _state; }
			protected set {
				// Assigning the current state returns early, so listeners get exactly one
				// InfoChanged per real transition.
				if(_state == value)
					return;
				_state = value;
				FireInfoChanged(GameHandlerInfoChangedTypes.State, null, null);
			}
		}
		// 用于挂载iGame内核事件，若插件无需对指令过程中的事件进行处理，则可忽略
		public event EventHandler<GameHandlerInfoChangedEventArgs> InfoChanged = null;
		protected void FireInfoChanged(GameHandlerInfoChangedTypes types, string extraInfo = null, object context = null) {
			// Listeners run synchronously on the thread that changed the state, before the setter
			// returns.
			if(InfoChanged != null) InfoChanged(this, new GameHandlerInfoChangedEventArgs(this, types, extraInfo, context));
		}
		protected HandlerBase(PluginBase plugin, ISession session) {
			_plugin = plugin;
			_sessionID = session.ClientIdentity;
			_state = HandlerState.Created;
		}
		// 暂停插件的内部线程
		public virtual void Pause() {
			if(_state == HandlerState.Created || _state == HandlerState.Hooked) {
				State = HandlerState.Paused;
			}
		}

		// 恢复插件的内部线程
		public virtual void Resume() {
			if(_state == HandlerState.Paused) {
				State = HandlerState.Hooked;
			}
		}

		// 退出插件的内部线程并销毁句柄
		public virtual void Exit() {
			// The handler is removed from the plugin cache before the Exitted state is announced.
			lock(_plugin.CachedHandlers.SyncRoot)
				_plugin.CachedHandlers.RemoveByValue(this);
			State = HandlerState.Exitted;
		}

		/// <summary>
		/// Refreshes this handler's cache entry by Uid, and HttpHandlerBase calls it after each
		/// request, keeping an active handler's entry current.
		/// </summary>
		protected void UpdateCache() {
			lock(_plugin.CachedHandlers.SyncRoot)
				_plugin.CachedHandlers.UpdateTime(Uid);
		}
	}
}
