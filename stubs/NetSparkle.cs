// Stand-in for AppLimit.NetSparkle, the update checker, which no registry serves here: a small working
// replacement. In the background it fetches the appcast, compares its newest version with the reference
// assembly's and tells the user when a newer one is out. A failed fetch is logged and ignored.
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;

namespace AppLimit.NetSparkle
{
    public class Sparkle
    {
        private static readonly XNamespace SparkleNamespace = "http://www.andymatuschak.org/xml-namespaces/sparkle";
        private static readonly TimeSpan CheckFrequency = TimeSpan.FromHours(24);
        private readonly string _appcastUrl;
        private readonly string _referenceAssembly;

        public Sparkle(string appcastUrl, string referenceAssembly)
        {
            _appcastUrl = appcastUrl;
            _referenceAssembly = referenceAssembly;
        }

        public void StartLoop(bool doInitialCheck)
        {
            new Thread(() => Loop(doInitialCheck)) { IsBackground = true, Name = "NetSparkle" }.Start();
        }

        private void Loop(bool check)
        {
            while (true)
            {
                if (check) CheckForUpdate();
                check = true;
                Thread.Sleep(CheckFrequency);
            }
        }

        private void CheckForUpdate()
        {
            try
            {
                var current = AssemblyName.GetAssemblyName(_referenceAssembly).Version;
                string appcast;
                using (var client = new WebClient()) appcast = client.DownloadString(_appcastUrl);
                var newest = XDocument.Parse(appcast).Descendants("enclosure")
                    .Select(e => new { Version = new Version((string)e.Attribute(SparkleNamespace + "version")), Url = (string)e.Attribute("url") })
                    .OrderByDescending(e => e.Version).FirstOrDefault();
                if (newest != null && newest.Version > current)
                {
                    MessageBox.Show(string.Format("Version {0} is out (you have {1}): {2}", newest.Version, current, newest.Url), "Update available");
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("NetSparkle: update check of {0} failed: {1}", _appcastUrl, ex.Message);
            }
        }
    }
}
