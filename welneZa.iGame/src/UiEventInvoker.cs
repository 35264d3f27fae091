/*
 * Runs an event handler on the host control's UI thread. Handler waits for the call with Invoke,
 * while AsyncHandler queues it with BeginInvoke and returns.
 */
using System;
using System.Windows.Forms;

namespace welneZa.iGame {
	public class UiEventInvoker<T> where T : EventArgs {
		private Control _host;
		private EventHandler<T> _handler;
		public UiEventInvoker(Control host, EventHandler<T> handler) {
			_host = host;
			_handler = handler;
		}

		public void Handler(object sender, T e) {
			_host.Invoke(_handler, sender, e);
		}

		public void AsyncHandler(object sender, T e) {
			_host.BeginInvoke(_handler, sender, e);
		}
	}
}
