// Stand-in for the Windows service control manager, which this machine does not have
// (Mono's ServiceController throws NotImplementedException). It keeps each installed service's
// state in a file, so that install, start, stop and the status read by another process agree.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
