/*
 * Shared names used across projects: two helper executable file names, a service name and two
 * database file names.
 */
namespace BraviNo.FS.CyvaTor.Common
{
    public static class Constants
    {
        public const string execAsAdminExe = "BraviNo.CS.CyvaTor.ExecAsAdmin.exe";
        public const string cyvaTorService = "CyvaTor";
        public const string perfCounterViewerExe = "BraviNo.CS.CyvaTor.PerfCounterViewer.exe";
        public const string hostDb = "host.db";
        public const string svcDb = "cyvator.db";
    }
}
