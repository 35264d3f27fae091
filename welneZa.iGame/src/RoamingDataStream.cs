/*
 * Reads one roaming-data entry, or collects written bytes and stores them as an entry through
 * IFramework when the stream is closed.
 */
using System.IO;

namespace welneZa.iGame {
	// 漫游数据流：读取一条漫游数据，或收集写入的数据并在关闭时保存为一条漫游数据
	public class RoamingDataStream:MemoryStream {
		private IFramework _framework;
		private PluginBase _plugin;
		private string _name;

		/// <summary>
		/// Read mode wraps data.Data directly as a non-writable stream; _framework stays null, so
		/// Dispose stores nothing.
		/// </summary>
		public RoamingDataStream(UserData data) : base(data.Data, false) { }

		public RoamingDataStream(IFramework framework, PluginBase plugin, string name) {
			_framework = framework;
			_plugin = plugin;
			_name = name;
		}

		protected override void Dispose(bool disposing) {
			// Stored once, on the first close of a stream opened to write.
			if(disposing && _framework != null) {
				IFramework framework = _framework;
				_framework = null;
				// ToArray copies only the written length, not any spare buffer capacity.
				framework.UpdateRoamingData(_plugin, new UserData(_name, ToArray()));
			}
			base.Dispose(disposing);
		}
	}
}
