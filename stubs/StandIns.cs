// Chooses the stand-ins of this folder off Windows: puts the install folder, which holds the
// netsh stand-in, at the head of PATH so that a program's Process.Start("netsh") finds it; and points
// Mono at a native library of the install folder for every AppDomain, shadow-copying ones included.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Stubs
{
    public static class StandIns
    {
        public static void Use()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) return;
            var dir = Path.GetDirectoryName(typeof(StandIns).Assembly.Location);
            Environment.SetEnvironmentVariable("PATH", dir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        [DllImport("__Internal")]
        static extern void mono_dllmap_insert(IntPtr assembly, string dll, string func, string tdll, string tfunc);

        /// <summary>Off Windows, every DllImport of dll loads the file of that name in dir.</summary>
        public static void MapNative(string dll, string dir)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) return;
            mono_dllmap_insert(IntPtr.Zero, dll, null, Path.Combine(dir, dll), null);
        }
    }
}
