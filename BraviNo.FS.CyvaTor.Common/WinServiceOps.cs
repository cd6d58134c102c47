using System;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using Stubs;

namespace BraviNo.FS.CyvaTor.Common
{
    /// <summary>
    /// The Windows service manager; off Windows it hands on to the service-manager stand-in.
    /// getServiceController answers the ServiceController (or the stand-in's twin), whose Status callers read;
    /// installHelper installs or uninstalls the services of an assembly, as ManagedInstallerClass.InstallHelper does.
    /// </summary>
    public static class WinServiceOps
    {
        static bool onWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        public static dynamic getServiceController(string name)
        {
            if (onWindows) return new ServiceController(name);
            return new ServiceControllerStub(name);
        }

        public static bool isServiceInstalled(string name)
        {
            if (onWindows) return ServiceController.GetServices().Any(s => s.ServiceName == name);
            return ServiceControllerStub.IsInstalled(name);
        }

        public static void installHelper(string[] args)
        {
            if (onWindows) ManagedInstallerClass.InstallHelper(args);
            else ServiceControllerStub.InstallHelper(args);
        }

        public static void startService(string name)
        {
            getServiceController(name).Start();
        }

        public static void stopService(string name)
        {
            getServiceController(name).Stop();
        }
    }
}
