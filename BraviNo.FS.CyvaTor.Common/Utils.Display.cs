/*
 * Helpers for the admin console in the shared Utils class: the config editor's path, starting a
 * process, the current process id, reading a file, resizing an image and checking credentials
 * against a domain or the local machine.
 */
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.Drawing;
using System.IO;

namespace BraviNo.FS.CyvaTor.Common
{
    /// <summary>What the admin console needs of Utils.</summary>
    public static partial class Utils
    {
        /// <summary>The WCF configuration editor, optional, beside the programs.</summary>
        public static string svcConfigEditorExe
        {
            get { return Path.Combine(exePath, "SvcConfigEditor.exe"); }
        }

        public static void launchNewProcess(string exe, string args)
        {
            Process.Start(exe, args);
        }

        public static int getProcessId()
        {
            return Process.GetCurrentProcess().Id;
        }

        public static string fileToString(string path)
        {
            return File.ReadAllText(path);
        }

        public static Image resizeImage(Image img, Size size)
        {
            // The returned Bitmap is a scaled copy owned by the caller; img is left unchanged.
            return new Bitmap(img, size);
        }

        public static bool domainUserIsValid(string user, string pwd, string domain)
        {
            // Wrong credentials return false; a domain that cannot be reached throws instead.
            using (var ctx = new PrincipalContext(ContextType.Domain, domain)) return ctx.ValidateCredentials(user, pwd);
        }

        public static bool localUserIsValid(string user, string pwd)
        {
            using (var ctx = new PrincipalContext(ContextType.Machine)) return ctx.ValidateCredentials(user, pwd);
        }
    }
}
