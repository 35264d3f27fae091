/*
 * A TextBox that draws TipText over itself in TipColor and TipFont when it is empty, enabled,
 * editable and unfocused. The tip is drawn right after the base control handles WM_PAINT, with the
 * alignment taken from TextAlign. Changing any tip property invalidates the control so it
 * repaints.
 */
using System.Drawing;
using System.Windows.Forms;

namespace welneZa.iGame {
	public class TextBoxWithTip:TextBox {
		private string _tipText = string.Empty;
		private Color _tipColor = SystemColors.GrayText;
		public string TipText { get { return _tipText; } set { _tipText = value; Invalidate(); } }
		public Color TipColor { get { return _tipColor; } set { _tipColor = value; Invalidate(); } }
		private Font _tipFont = null;
		/// <summary>
		/// When no font is set, an italic copy of DefaultFont is created once and reused.
		/// </summary>
		public Font TipFont { get { if(_tipFont == null) _tipFont = new Font(DefaultFont, FontStyle.Italic); return _tipFont; } set { _tipFont = value; Invalidate(); } }
		protected override void WndProc(ref Message m) {
			base.WndProc(ref m);
			// The tip is drawn after base painting so that it appears on top of the empty box.
			if(m.Msg == WM_PAINT && !string.IsNullOrEmpty(_tipText) && Text.Length == 0 && Enabled && !ReadOnly && !Focused) {
				TextFormatFlags tf = TextFormatFlags.Default;
				switch(TextAlign) {
				case HorizontalAlignment.Center:
					tf = TextFormatFlags.HorizontalCenter;
					break;
				case HorizontalAlignment.Left:
					tf = TextFormatFlags.Default;
					break;
				case HorizontalAlignment.Right:
					tf = TextFormatFlags.Right;
					break;
				}
				using(Graphics g = Graphics.FromHwnd(Handle))
					TextRenderer.DrawText(g, _tipText, TipFont, ClientRectangle, _tipColor, BackColor, tf);
			}
		}
		private const int WM_PAINT = 0xf;
	}
}
