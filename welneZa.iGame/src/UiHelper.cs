/*
 * Calls a delegate on a control's thread, or silently drops the call if its handle isn't ready or
 * it is disposed.
 */
using System.Windows.Forms;

namespace welneZa.iGame {
	public static class UiHelper {
		public static void Invoke(Control host, System.Delegate d, params object[] args) {
			if(host.IsHandleCreated && !host.IsDisposed)
				host.Invoke(d, args);
		}
	}
}
