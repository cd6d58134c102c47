namespace BraviNo.FS.CyvaTor.Common
{
    public static class Constants
    {
        public const string execAsAdminExe = "BraviNo.CS.CyvaTor.ExecAsAdmin.exe";
        public const string cyvaTorService = "CyvaTor";
    }
}
