/*
 * Runs the admin-tool executables as processes and checks what they report. It covers the netsh
 * URL reservation action; install, start, stop and uninstall of a Windows service; and the
 * activation tool that replaces target files from sources. Each test points XDG_DATA_HOME at its
 * own temporary folder. Install.Run's Item1 is checked as an exit code and Item2 as output text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tests
{
    public class AdminToolsTests
    {
        const string ExecAsAdmin = "BraviNo.CS.CyvaTor.ExecAsAdmin.exe";
        const string Activation = "BraviNo.CS.CyvaTor.Activation.exe";

        [Fact]
        public void NetShAction_adds_shows_and_deletes_a_url_reservation()
        {
            // A fresh temporary data folder per test keeps runs from seeing each other's state.
            var env = new Dictionary<string, string> { { "XDG_DATA_HOME", Install.TempDir() } };
            var url = "http://+:8080/svc/";
            // The netsh words follow the action name and argument as separate process arguments;
            // user=NAME is the account given the reservation.
            var add = Install.Run(ExecAsAdmin, env, "ActionName=NetShAction", "Argument=netsh", "http", "add", "urlacl", "url=" + url, "user=NAME");
            Assert.Contains("URL reservation successfully added", add.Item2);
            var show = Install.Run(ExecAsAdmin, env, "ActionName=NetShAction", "Argument=netsh", "http", "show", "urlacl");
            // Matches the show output's column layout, so the spacing must stay exact.
            Assert.Contains("Reserved URL            : " + url, show.Item2);
            Assert.Contains("User: NAME", show.Item2);
            // The delete result is not checked; the show that follows proves the reservation is
            // gone.
            Install.Run(ExecAsAdmin, env, "ActionName=NetShAction", "Argument=netsh", "http", "delete", "urlacl", "url=" + url);
            show = Install.Run(ExecAsAdmin, env, "ActionName=NetShAction", "Argument=netsh", "http", "show", "urlacl");
            Assert.DoesNotContain(url, show.Item2);
        }

        [Fact]
        public void WinServiceAction_installs_starts_stops_and_uninstalls_a_service()
        {
            var env = new Dictionary<string, string> { { "XDG_DATA_HOME", Install.TempDir() } };
            var assembly = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WinService", "WinService.dll");
            // Install and uninstall take the assembly path, while start and stop take the service
            // name CyvaTorSample.
            Assert.Equal(0, Install.Run(ExecAsAdmin, env, "ActionName=WinServiceAction", "Argument=install", assembly).Item1);
            Assert.Contains("CyvaTorSample started.", Install.Run(ExecAsAdmin, env, "ActionName=WinServiceAction", "Argument=start", "CyvaTorSample").Item2);
            Assert.Contains("CyvaTorSample stopped.", Install.Run(ExecAsAdmin, env, "ActionName=WinServiceAction", "Argument=stop", "CyvaTorSample").Item2);
            Assert.Equal(0, Install.Run(ExecAsAdmin, env, "ActionName=WinServiceAction", "Argument=uninstall", assembly).Item1);
            // After uninstall, a start must fail with a not-found message.
            Assert.Contains("Service CyvaTorSample was not found", Install.Run(ExecAsAdmin, env, "ActionName=WinServiceAction", "Argument=start", "CyvaTorSample").Item2);
        }

        [Fact]
        public void Activation_backs_up_and_installs_same_named_targets_and_refuses_a_missing_source()
        {
            var dir = Install.TempDir();
            var env = new Dictionary<string, string> { { "XDG_DATA_HOME", dir } };
            Directory.CreateDirectory(Path.Combine(dir, "a"));
            Directory.CreateDirectory(Path.Combine(dir, "b"));
            foreach (var f in new[] { "a", "b" })
            {
                File.WriteAllText(Path.Combine(dir, f, "Plugins.xml"), "old " + f);
                // Each target folder gets an old Plugins.xml, and a .new source sits beside the
                // folders.
                File.WriteAllText(Path.Combine(dir, f + ".new"), "new " + f);
            }
            // Arguments come as source, target pairs; two pairs are processed in one run.
            var run = Install.Run(Activation, env, Path.Combine(dir, "a.new"), Path.Combine(dir, "a", "Plugins.xml"),
                Path.Combine(dir, "b.new"), Path.Combine(dir, "b", "Plugins.xml"));
            Assert.Equal(0, run.Item1);
            Assert.Equal("new b", File.ReadAllText(Path.Combine(dir, "b", "Plugins.xml")));
            var backups = Directory.GetFiles(Path.Combine(dir, "CyvaTor", "Backup"), "*", SearchOption.AllDirectories);
            // One backup per replaced target, so two here, kept under CyvaTor/Backup in the data
            // folder.
            Assert.Equal(2, backups.Length);

            // A missing source gives exit code 1 and a message naming it.
            var refused = Install.Run(Activation, env, Path.Combine(dir, "missing"), Path.Combine(dir, "a", "Plugins.xml"));
            Assert.Equal(1, refused.Item1);
            Assert.Contains("missing does not exist", refused.Item2);
            // Target a still holds the text from the first run, so the refused run left it
            // untouched.
            Assert.Equal("new a", File.ReadAllText(Path.Combine(dir, "a", "Plugins.xml")));
        }
    }
}
