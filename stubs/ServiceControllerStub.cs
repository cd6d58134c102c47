// Stand-in for the Windows service control manager, which this machine does not have
// (Mono's ServiceController throws NotImplementedException). It keeps each installed service's
// state in a file, so that install, start, stop and the status read by another process agree.
// InstallHelper stands in for ManagedInstallerClass.InstallHelper (installutil), which Mono lacks.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

namespace Stubs
{
    public class ServiceControllerStub
    {
        public static string StateFile
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "scm-stub", "services.txt"); }
        }

        public string ServiceName { get; private set; }

        public ServiceControllerStub(string name)
        {
            ServiceName = name;
        }

        public ServiceControllerStatus Status
        {
            get { return Read(Load(), ServiceName); }
        }

        public void Start() { Change(ServiceControllerStatus.Stopped, ServiceControllerStatus.Running, "start"); }

        public void Stop() { Change(ServiceControllerStatus.Running, ServiceControllerStatus.Stopped, "stop"); }

        public static bool IsInstalled(string name) { return Load().ContainsKey(name); }

        public static void Install(string name)
        {
            var all = Load();
            if (!all.ContainsKey(name)) all[name] = ServiceControllerStatus.Stopped;
            Save(all);
        }

        public static void Uninstall(string name)
        {
            var all = Load();
            all.Remove(name);
            Save(all);
        }

        /// <summary>
        /// As installutil with args "[/u] PATH": each ServiceInstaller of the [RunInstaller(true)] installers
        /// of the assembly at PATH installs its service as Stopped (or with /u removes it).
        /// </summary>
        public static void InstallHelper(string[] args)
        {
            foreach (var type in Assembly.LoadFrom(Path.GetFullPath(args.Last())).GetTypes())
                if (typeof(Installer).IsAssignableFrom(type) && type.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller))
                    foreach (var s in ((Installer)Activator.CreateInstance(type)).Installers.OfType<ServiceInstaller>())
                        if (args.Contains("/u")) Uninstall(s.ServiceName); else Install(s.ServiceName);
        }

        void Change(ServiceControllerStatus from, ServiceControllerStatus to, string verb)
        {
            var all = Load();
            if (Read(all, ServiceName) != from)
                throw new InvalidOperationException(string.Format("Cannot {0} service {1}: it is {2}.", verb, ServiceName, all[ServiceName]));
            all[ServiceName] = to;
            Save(all);
        }

        static ServiceControllerStatus Read(Dictionary<string, ServiceControllerStatus> all, string name)
        {
            ServiceControllerStatus s;
            if (!all.TryGetValue(name, out s))
                throw new InvalidOperationException(string.Format("Service {0} was not found on computer '.'.", name));
            return s;
        }

        static Dictionary<string, ServiceControllerStatus> Load()
        {
            if (!File.Exists(StateFile)) return new Dictionary<string, ServiceControllerStatus>();
            return File.ReadAllLines(StateFile).Select(l => l.Split('\t')).Where(p => p.Length == 2)
                .ToDictionary(p => p[0], p => (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), p[1]));
        }

        static void Save(Dictionary<string, ServiceControllerStatus> all)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
            File.WriteAllLines(StateFile, all.Select(kv => kv.Key + "\t" + kv.Value).ToArray());
        }
    }
}
