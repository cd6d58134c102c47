/*
 * Contract for an admin action: a name used for selection, its arguments, and Execute to run it.
 */
using System.ServiceProcess;
using System.Configuration.Install;
using BraviNo.FS.CyvaTor.Common;


namespace BraviNo.CS.CyvaTor.ExecAsAdmin {
    interface IAdminActions {
        string Name { get; set; }
        string CmdLineArgs { get; set; }
        void Execute();
    }
}
