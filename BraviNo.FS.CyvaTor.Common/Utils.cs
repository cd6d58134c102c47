using System;
using System.IO;

namespace BraviNo.FS.CyvaTor.Common
{
    public static partial class Utils
    {
        /// <summary>The folder of the installed programs, also inside shadow-copied AppDomains.</summary>
        public static string exePath
        {
            get { return Path.GetDirectoryName(new Uri(typeof(Utils).Assembly.CodeBase).LocalPath); }
        }

        /// <summary>The per-user data folder: working databases, backups, logs.</summary>
        public static string appDataPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CyvaTor"); }
        }

        public static void createDir(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>Whether the current user may read and write the existing file.</summary>
        public static bool hasPermissionToFile(string path)
        {
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite)) { }
                return true;
            }
            catch (UnauthorizedAccessException) { return false; }
            catch (IOException) { return false; }
        }
    }
}
