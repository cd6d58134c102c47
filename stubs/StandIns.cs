// Chooses the stand-ins of this folder off Windows: puts the install folder, which holds the
// netsh stand-in, at the head of PATH so that a program's Process.Start("netsh") finds it.
using System;
using System.IO;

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
    }
}
