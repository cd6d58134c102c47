using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.FSharp.Core;

namespace BraviNo.FS.CyvaTor.Common
{
    public static partial class Utils
    {
        /// <summary>
        /// Lets domain d (whose ApplicationBase may be a service folder) find the installed assemblies: an
        /// assembly already loaded under the same simple name, else name.dll / name.exe beside the programs.
        /// </summary>
        public static void addAssemblyResolver(AppDomain d)
        {
            d.AssemblyResolve -= resolveInstalledAssembly;
            d.AssemblyResolve += resolveInstalledAssembly;
        }

        // Static (no closure object), so the handler can also be attached to another domain that can load this assembly.
        static Assembly resolveInstalledAssembly(object sender, ResolveEventArgs e)
        {
            string name = new AssemblyName(e.Name).Name;
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            if (loaded != null) return loaded;
            foreach (string ext in new[] { ".dll", ".exe" })
            {
                string file = Path.Combine(exePath, name + ext);
                if (File.Exists(file)) return Assembly.LoadFrom(file);
            }
            return null;
        }

        /// <summary>The runtime version, in the "v4.0.30319" form of Assembly.ImageRuntimeVersion.</summary>
        public static string curDotNetRuntime
        {
            get { return RuntimeEnvironment.GetSystemVersion(); }
        }

        /// <summary>The file name of the running program (wcfhost.exe …), also under Mono and in other AppDomains.</summary>
        public static string exeName
        {
            get { return Path.GetFileName(Environment.GetCommandLineArgs()[0]); }
        }

        static readonly object cpuSample = new object();
        static DateTime lastSampleTime;
        static TimeSpan lastCpuTime;

        /// <summary>(process name, process id, CPU % since the previous call (first call: since start), working set in bytes).</summary>
        public static Tuple<string, int, double, double> getCurProcessInfo()
        {
            using (Process p = Process.GetCurrentProcess())
            {
                DateTime now = DateTime.UtcNow;
                TimeSpan cpu = p.TotalProcessorTime;
                double percent;
                lock (cpuSample)
                {
                    DateTime since = lastSampleTime == default(DateTime) ? p.StartTime.ToUniversalTime() : lastSampleTime;
                    double wallMs = (now - since).TotalMilliseconds;
                    percent = wallMs > 0 ? (cpu - lastCpuTime).TotalMilliseconds / wallMs / Environment.ProcessorCount * 100.0 : 0.0;
                    lastSampleTime = now;
                    lastCpuTime = cpu;
                }
                return Tuple.Create(p.ProcessName, p.Id, percent, (double)p.WorkingSet64);
            }
        }

        /// <summary>The file as an XML document; None when it is missing, unreadable or not XML.</summary>
        public static FSharpOption<XmlDocument> tryGetXml(FileInfo f)
        {
            try
            {
                var doc = new XmlDocument();
                doc.Load(f.FullName);
                return FSharpOption<XmlDocument>.Some(doc);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The text as an XML document; None (null) when it is not XML.</summary>
        public static FSharpOption<XmlDocument> tryParseXml(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml)) return null;
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(xml);
                return FSharpOption<XmlDocument>.Some(doc);
            }
            catch (XmlException)
            {
                return null;
            }
        }
    }
}
