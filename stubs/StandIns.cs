// Chooses the stand-ins of this folder off Windows: puts the install folder, which holds the
// netsh stand-in, at the head of PATH so that a program's Process.Start("netsh") finds it; and points
// Mono at a native library of the install folder for every AppDomain, shadow-copying ones included;
// and finds the processes that run a managed program, which Mono runs as mono or mono-sgen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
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

        /// <summary>
        /// Off Windows, the processes whose command line runs one of the programs named (such as
        /// "wcfhost.exe"), read from /proc/PID/cmdline: the program is the command itself or, for
        /// mono, its first argument that is not an option. Process.GetProcessesByName finds them on
        /// Windows, so there this finds none.
        /// </summary>
        public static Process[] ProcessesRunning(params string[] programs)
        {
            var found = new List<Process>();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT || !Directory.Exists("/proc")) return found.ToArray();
            foreach (var dir in Directory.GetDirectories("/proc"))
            {
                int pid;
                if (!int.TryParse(Path.GetFileName(dir), out pid)) continue;
                string[] args;
                try { args = File.ReadAllText(Path.Combine(dir, "cmdline")).Split('\0'); }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { continue; }
                var program = args[0];
                if (Path.GetFileName(program).StartsWith("mono", StringComparison.Ordinal))
                    program = args.Skip(1).FirstOrDefault(a => !a.StartsWith("-", StringComparison.Ordinal)) ?? "";
                if (program.Length == 0 || !programs.Contains(Path.GetFileName(program), StringComparer.OrdinalIgnoreCase)) continue;
                try { found.Add(Process.GetProcessById(pid)); }
                catch (ArgumentException) { } // ended meanwhile
            }
            return found.ToArray();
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
