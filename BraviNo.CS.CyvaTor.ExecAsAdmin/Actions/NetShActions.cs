/*
 * Runs netsh with the stored command line only when its second word is "http", echoing netsh's
 * output and error text to the console.
 */
using System;
using System.Diagnostics;

namespace BraviNo.CS.CyvaTor.ExecAsAdmin.Actions
{
    class NetShActions : IAdminActions 
    {
        public string Name { get; set; }
        public string CmdLineArgs { get; set; }

        public NetShActions(string args) {
            CmdLineArgs = args;
            Name = "NetShAction";
        }

        public void Execute() {
            var parts = CmdLineArgs.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            // parts[1] is the second word, as in "netsh http ...", so fewer than two words throws
            // here.
            if (parts[1].Trim() == "http")
            {
                ProcessStartInfo startInfo = new ProcessStartInfo("netsh");
                // The executable is already named above, so the word is stripped from the
                // arguments.
                startInfo.Arguments = CmdLineArgs.Replace("netsh", "");
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardError = true;
                startInfo.RedirectStandardOutput = true;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                var process = Process.Start(startInfo);
                process.OutputDataReceived += (sender, e) =>
                {
                    Console.WriteLine(e.Data);
                };
                // Output is read asynchronously while standard error is read to its end, so
                // neither redirected pipe blocks the other.
                process.BeginOutputReadLine();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                process.Dispose();
                Console.WriteLine(error);
            }

        }
    }
}
