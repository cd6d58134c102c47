/*
 * Treats the first word of the argument string as install, uninstall, stop or start, and passes
 * the rest to WinServiceOps helpers. Stop and start go through Try3Times, which repeats the call
 * until a status check on the service passes. The verb is matched case-insensitively, and an
 * unknown verb does nothing.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using System.Configuration.Install;
using BraviNo.FS.CyvaTor.Common;


namespace BraviNo.CS.CyvaTor.ExecAsAdmin.Actions
{
    class WinServiceAction : IAdminActions
    {
        public string Name { get; set; }
        public string CmdLineArgs { get; set; }

        public WinServiceAction(string args) {
            CmdLineArgs = args;
            Name = "WinServiceAction";
        }

        public void Execute() {
            // Splits into at most two parts, so the rest keeps its spaces: "stop My Svc" gives
            // "stop" and "My Svc". With no space, parts[1] is missing and any matching branch
            // throws.
            string[] parts = CmdLineArgs.Split(" ".ToCharArray(), 2);

            if (parts[0].ToLowerInvariant() == "install")
            {
                Console.WriteLine("Installing CyvaTor as a window service.");
                WinServiceOps.installHelper(new string[] { parts[1] });                
            }

            if (parts[0].ToLowerInvariant() == "uninstall")
            {
                Console.WriteLine("Uninstalling CyvaTor window service.");
                WinServiceOps.installHelper(new string[] { "/u", parts[1] });
            }
            if (parts[0].ToLowerInvariant() == "stop")
            {
                Console.WriteLine("Stopping CyvaTor window service.");

                // Stopping counts as done once the service is stopped or its stop is pending.
                Predicate<string> oktest = (svc) =>
                {
                    var c = WinServiceOps.getServiceController(svc);
                    return (c.Status == ServiceControllerStatus.Stopped ||
                        c.Status == ServiceControllerStatus.StopPending);
                };
                bool isStopped = Try3Times(WinServiceOps.stopService, oktest, parts[1]);

                if (isStopped) Console.WriteLine(parts[1] + " stopped.");
                else Console.WriteLine(parts[1] + ": failed to stop.");
            }
            if (parts[0].ToLowerInvariant() == "start")
            {
                Console.WriteLine("Starting CyvaTor window service.");

                // Starting counts as done once the start is pending or the service is running.
                Predicate<string> oktest = (svc) =>
                {
                    var c = WinServiceOps.getServiceController(svc);
                    return (c.Status == ServiceControllerStatus.StartPending ||
                        c.Status == ServiceControllerStatus.Running);
                };
                bool isStarted = Try3Times(WinServiceOps.startService, oktest, parts[1]);

                if (isStarted) Console.WriteLine(parts[1] + " started.");
                else Console.WriteLine(parts[1] + ": failed to start.");
            }
        }

        /// <summary>
        /// Calls the action up to three times, waiting 3 seconds after each call before checking.
        /// It returns the last check, so a full failure takes about 9 seconds plus the calls.
        /// </summary>
        bool Try3Times(Action<string> svcAction, Predicate<string> oktest, string svcName) {
            bool checkOk = false;
            for (int i = 0; i < 3; i++)
            {
                svcAction(svcName);
                Thread.Sleep(3000);
                checkOk = oktest(svcName);
                if (checkOk == true)
                    break;
            }
            return checkOk;
        }
    }
}
