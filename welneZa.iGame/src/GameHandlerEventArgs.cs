/*
 * Event arguments that carry the handler involved; the derived class adds which kinds of
 * information changed, an extra text and a context object, all set only by constructors.
 */
using System;

namespace welneZa.iGame {
	public class GameHandlerEventArgs:EventArgs {
		public HandlerBase Handler { get; private set; }

		public GameHandlerEventArgs(HandlerBase handler) {
			Handler = handler;
		}
	}

	public class GameHandlerInfoChangedEventArgs:GameHandlerEventArgs {
		public GameHandlerInfoChangedTypes Types { get; private set; }
		public string ExtraInfo { get; private set; }
		public object Context { get; private set; }

		/// <summary>
		/// Stores every argument as given, null included.
		/// </summary>
		public GameHandlerInfoChangedEventArgs(HandlerBase handler, GameHandlerInfoChangedTypes types, string extraInfo, object context) : base(handler) {
			Types = types;
			ExtraInfo = extraInfo;
			Context = context;
		}
	}
}
