using System;
using System.Windows.Forms;
using BraviNo.CS.CyvaTor.Display;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.DynamicHosting;

namespace CyvaTor
{
    /// <summary>
    /// The central admin host: an invisible window that serves HostAdminSvcAll at its net.pipe
    /// address for as long as it runs.
    /// </summary>
    class CentralHost : TransparentHost
    {
        public CentralHost() : base(HostAdminSvcAllOps.url) { }

        public override void Setup() { }

        public override void StartAdminHost()
        {
            HostAdminSvcAllOps.startAdminSvcAllHost();
        }

        public override void StartSvcHost() { }
    }

    static class Program
    {
        [STAThread]
        static int Main()
        {
            // Mono 6.8 frees the data of shared generic code with the AppDomain that first ran it, and a
            // worker's reload unloads its service domain: off Windows the workers run without generic sharing.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) Environment.SetEnvironmentVariable("MONO_ENV_OPTIONS", "-O=-gshared");
            try
            {
                Application.Run(new CentralHost());
                return 0;
            }
            catch (ValidationException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
