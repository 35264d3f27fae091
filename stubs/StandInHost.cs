// A plain stand-in for the iGame host program, which loads plug-ins and hands each of them an
// IFramework. It is not the real host: it keeps files in a folder per plug-in, roaming data in
// memory, and refuses every account bind, as the licence side would without a purchase.
using System;
using System.Collections.Generic;
using System.IO;
using welneZa.iGame;

namespace Stubs
{
    public class StandInHost : IFramework
    {
        private readonly string _root;
        private readonly Dictionary<string, UserData> _roaming = new Dictionary<string, UserData>();

        /// <summary>
        /// root is the folder below which each plug-in gets a folder of its own Name.
        /// </summary>
        public StandInHost(string root)
        {
            _root = root;
        }

        public DateTime ServerTime
        {
            get { return DateTime.Now; }
        }

        /// <summary>
        /// Stands for the licence side, which always refuses here.
        /// </summary>
        public void BindAccount(PluginBase plugin, string uid, ISession session)
        {
            plugin.AccountBindResult(uid, false);
        }

        public IHttpWrapper GetHttpWrapper(IHttpSession session, bool cloneCookie2TopDomain)
        {
            var wrapper = new StandInHttpWrapper();
            wrapper.CloneHttpSession(session, cloneCookie2TopDomain);
            return wrapper;
        }

        private string GetPluginFolder(PluginBase plugin)
        {
            string dir = Path.Combine(_root, plugin.Name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        public FileStream OpenDataFile(PluginBase plugin, string filename, FileMode mode, FileAccess access)
        {
            return new FileStream(Path.Combine(GetPluginFolder(plugin), filename), mode, access);
        }

        public FileStream OpenSettingFile(PluginBase plugin, string filename)
        {
            return new FileStream(Path.Combine(GetPluginFolder(plugin), filename), FileMode.Open, FileAccess.Read);
        }

        public UserData LoadRoamingData(PluginBase plugin, string name)
        {
            UserData data;
            lock (_roaming)
                _roaming.TryGetValue(plugin.Name + "/" + name, out data);
            return data;
        }

        /// <summary>
        /// Stores the record under the plug-in and its name; gives the number of bytes stored.
        /// </summary>
        public int UpdateRoamingData(PluginBase plugin, UserData data)
        {
            lock (_roaming)
                _roaming[plugin.Name + "/" + data.Name] = data;
            return data.Data.Length;
        }
    }
}
