/*
 * Plain settable properties; Accounts starts as an empty array rather than null.
 */
using System;

namespace welneZa.iGame {
	// 插件下载配置
	public class PluginContext {
		public int ID { get; set; }
		// 到期时间
		public DateTime EndTime { get; set; }
		// 可绑定的账号数，999 为不限
		public int AccountMethod { get; set; }
		// 已绑定的账号
		public string[] Accounts { get; set; } = new string[0];
	}
}
