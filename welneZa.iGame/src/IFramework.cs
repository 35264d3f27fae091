/*
 * Declares what the plugin host exposes: server time, account binding, HTTP access, per-plugin
 * data and setting files, and named roaming data. Most methods take the calling plugin as their
 * first argument. IHttpWrapper instances come from GetHttpWrapper and can copy another session's
 * state through CloneHttpSession.
 */
using System;
using System.IO;

namespace welneZa.iGame {
	// iGame框架：加载插件的宿主程序所提供的接口
	public interface IFramework {
		DateTime ServerTime { get; }
		// 请求绑定账号，结果通过 plugin.AccountBindResult 反馈
		void BindAccount(PluginBase plugin, string uid, ISession session);
		IHttpWrapper GetHttpWrapper(IHttpSession session, bool cloneCookie2TopDomain);
		FileStream OpenDataFile(PluginBase plugin, string filename, FileMode mode, FileAccess access);
		FileStream OpenSettingFile(PluginBase plugin, string filename);
		// 无此漫游数据时返回 null
		UserData LoadRoamingData(PluginBase plugin, string name);
		int UpdateRoamingData(PluginBase plugin, UserData data);
	}

	// Http包装器：由框架提供的Http访问
	public interface IHttpWrapper {
		void CloneHttpSession(IHttpSession session, bool cloneCookie2TopDomain);
		// url 可被改写为最终访问的地址
		string DoGet(ref string url, string referer);
		// contentType 为 null 时按表单数据提交
		string DoPost(ref string url, string postData, string contentType, string referer);
	}
}
