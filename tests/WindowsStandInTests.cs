using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Ease.Helpers;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// MiscHelper's cookie store and browser calls, run on the stand-in for the Windows functions.
    /// </summary>
    public class WindowsStandInTests
    {
        /// <summary>
        /// Cookie order in a header is not fixed, so the string is split on "; " and sorted before
        /// comparing.
        /// </summary>
        static string Sorted(string cookies)
        {
            return string.Join("; ", cookies.Split(new[] { "; " }, StringSplitOptions.RemoveEmptyEntries).OrderBy(c => c));
        }

        [Fact]
        public void SetsReadsAndClearsCookies()
        {
            string url = "http://www.a.example.com/x";
            var first = new CookieCollection { new Cookie("sid", "1"), new Cookie("lang", "zh") };
            Assert.Equal("lang=zh; sid=1", Sorted(MiscHelper.SetCookies(url, null, first)));
            Assert.Equal("lang=zh; sid=1", Sorted(MiscHelper.GetCookie("http://b.example.com/", null)));

            var second = new CookieCollection { new Cookie("sid", "2"), new Cookie("theme", "dark") };
            // The returned header holds the two cookies just set, with sid now at 2.
            Assert.Equal("sid=2; theme=dark", Sorted(MiscHelper.SetCookies(url, null, second)));

            // Clearing at the parent domain empties the cookies seen by the subdomain page.
            MiscHelper.ClearCookie("http://example.com", null);
            Assert.Equal("", MiscHelper.GetCookie(url, null));
        }

        [Fact]
        public void PutsAContainersCookiesIntoTheStore()
        {
            var container = new CookieContainer();
            container.Add(new Cookie("k1", "v1", "/", "shop.example.org"));
            container.Add(new Cookie("k2", "v2", "/", ".example.org"));
            // GetAllCookies returns both the host cookie and the cookie for the .example.org
            // domain.
            Assert.Equal(new[] { "k1=v1", "k2=v2" }, MiscHelper.GetAllCookies(container).Select(c => c.ToString()).OrderBy(c => c));

            MiscHelper.SetCookies(container);
            Assert.Equal("k1=v1; k2=v2", Sorted(MiscHelper.GetCookie("http://shop.example.org/cart", null)));
            // Only the cookie set for .example.org applies to the parent host; k1 belongs to
            // shop.example.org alone.
            Assert.Equal("k2=v2", MiscHelper.GetCookie("http://example.org/", null));
        }

        /// <summary>
        /// A browser for the registry: a script that writes its first argument to name.txt.
        /// </summary>
        static string MakeBrowser(string dir, string name)
        {
            // The script echoes its first argument into name.txt in the same folder, so the test
            // can see which URL each registered browser received.
            string script = Path.Combine(dir, name + ".sh");
            File.WriteAllText(script, "#!/bin/sh\necho \"$1\" > '" + Path.Combine(dir, name + ".txt") + "'\n");
            // The script must be executable before a registered command can start it.
            System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
            return script;
        }

        static string WaitForFile(string path)
        {
            // Polls for up to five seconds, then waits 50 ms more so the echo has finished writing
            // before the file is read.
            for (int i = 0; i < 100 && !File.Exists(path); i++)
                Thread.Sleep(50);
            Thread.Sleep(50);
            return File.ReadAllText(path).Trim();
        }

        [Fact]
        public void OpensUrlsWithTheRegisteredBrowser()
        {
            string dir = Path.Combine(Path.GetTempPath(), "browser-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The first key holds the default command and the second the command OpenUrlInIE uses;
            // one passes a bare %1 and the other a quoted one.
            string[] keys = { "http\\shell\\open\\command", "Applications\\iexplore.exe\\shell\\open\\command" };
            try
            {
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(keys[0]))
                    key.SetValue("", MakeBrowser(dir, "default") + " %1");
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(keys[1]))
                    key.SetValue("", "\"" + MakeBrowser(dir, "ie") + "\" \"%1\"");

                MiscHelper.OpenUrlInDefaultBrower("http://example.com/a?b=1&c=\"2\"");
                MiscHelper.OpenUrlInIE("http://example.com/ie");
                // Double quotes in the URL reach the browser as %22.
                Assert.Equal("http://example.com/a?b=1&c=%222%22", WaitForFile(Path.Combine(dir, "default.txt")));
                Assert.Equal("http://example.com/ie", WaitForFile(Path.Combine(dir, "ie.txt")));
            }
            finally
            {
                // The keys are removed even if a step above threw, so the registered scripts do
                // not outlive the test.
                foreach (string key in keys)
                    Registry.ClassesRoot.DeleteSubKeyTree(key, false);
                Directory.Delete(dir, true);
            }
        }
    }
}
