using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Tests
{
    /// <summary>The install folder out/ and a way to run its programs (under Mono off Windows).</summary>
    static class Install
    {
        public static readonly string Dir = FindOut();

        [DllImport("libc")]
        static extern void _exit(int status);

        /// <summary>
        /// Off Windows the test process ends as soon as it is done: Mono's teardown of the AppDomains
        /// that the hosting tests leave with live WCF listeners and threads can crash it.
        /// </summary>
        static Install()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                AppDomain.CurrentDomain.ProcessExit += (s, e) => _exit(0);
        }

        static string FindOut()
        {
            var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(d.FullName, "CyvaTor.slnx"))) d = d.Parent;
            return Path.Combine(d.FullName, "out");
        }

        public static string TempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "cyvator-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Starts a program (under Mono off Windows), its output read and dropped.</summary>
        public static Process Start(string path, IDictionary<string, string> env = null)
        {
            var onWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            var psi = new ProcessStartInfo(onWindows ? path : "mono", onWindows ? "" : "\"" + path + "\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                RedirectStandardInput = true, WorkingDirectory = Path.GetDirectoryName(path)
            };
            foreach (var kv in env ?? new Dictionary<string, string>()) psi.EnvironmentVariables[kv.Key] = kv.Value;
            var p = Process.Start(psi);
            p.OutputDataReceived += (s, e) => { };
            p.ErrorDataReceived += (s, e) => { };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }

        /// <summary>Runs a program of the install folder to its end; returns (exit code, output).</summary>
        public static Tuple<int, string> Run(string exe, IDictionary<string, string> env, params string[] args)
        {
            var path = Path.Combine(Dir, exe);
            var quoted = string.Join(" ", args.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a));
            var onWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            var psi = new ProcessStartInfo(onWindows ? path : "mono", onWindows ? quoted : "\"" + path + "\" " + quoted)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                RedirectStandardInput = true, WorkingDirectory = Path.GetTempPath()
            };
            foreach (var kv in env ?? new Dictionary<string, string>()) psi.EnvironmentVariables[kv.Key] = kv.Value;
            using (var p = Process.Start(psi))
            {
                var err = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEnd();
                if (!p.WaitForExit(120000)) { p.Kill(); throw new TimeoutException(exe); }
                return Tuple.Create(p.ExitCode, output + err.Result);
            }
        }
    }
}
