/*
 * Drives the running admin console through its UI thread to check the views that plugins add to a
 * hosted service's node, and two entries of the Tools menu. Each test hosts a fresh SampleFolder
 * and calls it once so its worker records messages and statistics. It then selects the node,
 * clicks one of the view buttons and waits with AdminConsole.Eventually for data that arrives
 * asynchronously. Every read or change of a control goes through console.Ui, or through
 * console.UiLater when a click may open a modal dialog. Private fields and methods are reached by
 * reflection where the form offers no public way in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BraviNo.CS.CyvaTor.Display;
using BraviNo.CS.CyvaTor.Display.Controls;
using BraviNo.CS.CyvaTor.Display.Forms;
using BraviNo.CS.CyvaTor.Display.NodeUIPlugins;
using BraviNo.CS.CyvaTor.Display.NodeUIPlugins.ServiceModelPerfCounter;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.Config;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.DataAccess.ProcessStatistics;
using Xunit;
using ZedGraph;

namespace Tests
{
    /// <summary>The console's tools, and a service's views from the console's shipped plugins/NodeUI/Plugins.xml.</summary>
    [Collection("Console"), Trait("Run", "Processes")]
    public class ConsolePluginTests
    {
        /// <summary>
        /// The shared fixture of the "Console" collection, injected by xunit; its form, tree and
        /// central host outlive each test, so every test hosts a folder of its own.
        /// </summary>
        readonly AdminConsole console;

        public ConsolePluginTests(AdminConsole console) { this.console = console; }

        /// <summary>
        /// Walks the whole control tree under c and keeps the controls of type T; like every
        /// control access here, it must run on the UI thread.
        /// </summary>
        static IEnumerable<T> In<T>(Control c) { return DisplayTests.Descendants(c).OfType<T>(); }

        /// <summary>Hosts a folder, whose worker records messages by the shipped plugins/ServiceHost/Plugins.xml, and calls it once.</summary>
        ControlNode Hosted(SampleFolder svc)
        {
            // Hosts into the default group; the call 2 + 3 must return 5, which proves the worker
            // serves and leaves one request and one response recorded.
            var node = console.HostFolder(svc, Group.DefaultGroupID);
            Assert.Equal(5, svc.Client().Add(2, 3));
            return node;
        }

        int Worker(SampleFolder svc)
        {
            // Finds the worker's process id in the central host's list by matching the service
            // folder path; Single throws if the folder is not hosted yet or is hosted twice.
            return console.Central.Admin.GetAllHostedServices().Single(h => h.ServiceDetails.Path == svc.Dir).ServiceDetails.ProcessEnvironment.ProcessID;
        }

        /// <summary>Selects the node and the button of one of its views; returns the view.</summary>
        T Show<T>(ControlNode node, string view) where T : Control
        {
            // The node is selected before the buttons are searched, since the view buttons shown
            // follow the selected node, as the enabled-plugins test below checks.
            console.Ui(() => console.Tree.SelectedNode = node);
            console.Ui(() => In<ToolStrip>(console.Form).SelectMany(s => s.Items.OfType<ToolStripButton>()).Single(b => b.Text == view).PerformClick());
            // Single fails if the click left no view of type T in the form, or more than one.
            return console.Ui(() => In<T>(console.Form).Single());
        }

        void Tools(string item)
        {
            // UiLater is used because the item may open a modal dialog whose ShowDialog would hold
            // the UI call until it closes; callers then find the dialog with WaitForm.
            console.UiLater(() => console.Form.MainMenuStrip.Items.Cast<ToolStripMenuItem>().Single(m => m.Text == "&Tools").DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == item).PerformClick());
        }

        [Fact]
        public void Message_view_lists_the_received_messages_and_shows_one()
        {
            var view = Show<MessageInspectorUIControl>(Hosted(new SampleFolder()), "Messages");
            var tree = console.Ui(() => In<TreeView>(view).Single());
            TreeNode msg = null;
            // Messages reach the store after the call, so each try clicks Reload and looks two
            // levels under the first root for a node named "Add"; its first child, kept in msg, is
            // the recorded message.
            AdminConsole.Eventually(() => console.Ui(() =>
            {
                In<ToolStrip>(view).SelectMany(s => s.Items.Cast<ToolStripItem>()).Single(i => i.Text == "Reload").PerformClick();
                var add = tree.Nodes[0].Nodes.Cast<TreeNode>().SelectMany(e => e.Nodes.Cast<TreeNode>()).FirstOrDefault(m => m.Text == "Add");
                return (msg = add == null ? null : add.Nodes[0]) != null;
            }));
            console.Ui(() => tree.SelectedNode = msg);
            // Selecting the message fills the viewer, whose raw text must contain the called
            // operation's name.
            Assert.Contains("Add", console.Ui(() => In<MessageViewerControl>(view).First().RawText));
        }

        [Fact]
        public void Views_are_built_for_enabled_plugins_and_once_per_shown_service()
        {
            // The plugin list belongs to the process-wide HostingManager, so Statistics is
            // disabled only inside the try and re-enabled in finally; otherwise later tests would
            // lose its view.
            var stats = HostingManager.Instance.UIPlugins.Values.SelectMany(v => v).Single(p => p.PluginInfo.Name == "Statistics");
            stats.IsEnabled = false;
            try
            {
                var node = console.HostFolder(new SampleFolder(), Group.DefaultGroupID);
                console.Ui(() => console.Tree.SelectedNode = node);
                var views = console.Ui(() => In<ToolStrip>(console.Form).SelectMany(s => s.Items.OfType<ToolStripButton>()).Select(b => b.Text).ToArray());
                Assert.Contains("Messages", views);
                Assert.DoesNotContain("Statistics", views);
            }
            finally { stats.IsEnabled = true; }
            // A reload of the hosted services, as on each signal of a host, builds no views (each perf
            // counter view listens to host state changes) for the services already shown.
            var listeners = typeof(HostingManager).GetField("_HostStateChanged", BindingFlags.NonPublic | BindingFlags.Instance);
            // Reads the private _HostStateChanged event field and counts its handlers; a reload
            // that rebuilt the perf counter view would add a handler, so a difference of 0 means
            // no view was built.
            Func<int> count = () => ((Delegate)listeners.GetValue(HostingManager.Instance)).GetInvocationList().Length;
            var reload = typeof(MainAdminForm).GetMethod("ReloadHostedServices", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(0, console.Ui(() => { var before = count(); reload.Invoke(console.Form, null); return count() - before; }));
        }

        [Fact]
        public void Statistics_view_charts_cpu_and_memory_of_the_worker()
        {
            var svc = new SampleFolder();
            var node = Hosted(svc);
            // Opens the process statistics table of the "Sample.Calc" service with the test
            // provider and connection string, the same table the worker writes to.
            var table = ProcessStatisticsTableOps.getInstance.Invoke(Tuple.Create(DBHelper.dbProviderName, DBHelper.tsqlConString, Utils.getTableName("Sample.Calc")));
            // The view is opened only once a sample for the worker's process exists, otherwise its
            // charts could start with no points.
            AdminConsole.Eventually(() => table.GetStatisticsByProcessID(Worker(svc)).Length > 0);
            var charts = console.Ui(() => In<ZedGraphControl>(Show<MessageStatisticsUIControl>(node, "Statistics")).ToArray());
            // Two charts are expected, CPU and memory; each must hold exactly one curve that has
            // points and must render an image.
            Assert.Equal(2, charts.Length);
            foreach (var chart in charts)
                Assert.True(console.Ui(() => chart.GraphPane.CurveList.Single().Points.Count > 0 && chart.GetImage() != null));
            // Shown, the Memory tab holds its chart, even when its page got its window while hidden (here
            // by asking for its place on the screen).
            var memory = charts.Single(c => c.Name == "zgControlMemory");
            var page = console.Ui(() => (TabPage)memory.Parent);
            // Asking for a screen position makes the hidden page create its window before it is
            // shown.
            console.Ui(() => page.PointToScreen(Point.Empty));
            console.Ui(() => ((TabControl)page.Parent).SelectedTab = page);
            // After the tab is selected, the chart's screen origin must equal the page's origin
            // offset by the chart's Location, which holds only while the chart sits inside its
            // page.
            Assert.Equal(console.Ui(() => page.PointToScreen(memory.Location)), console.Ui(() => memory.PointToScreen(Point.Empty)));
        }

        [Fact]
        public void Perf_counter_view_lists_monos_categories_and_the_counters_of_a_picked_instance()
        {
            var svc = new SampleFolder();
            var view = Show<ServiceModelPerfCounterControl>(Hosted(svc), "Performance counters");
            var tree = console.Ui(() => In<TreeView>(view).Single());
            // The tree's roots must list every category the platform reports, in the same order.
            Assert.Equal(PerformanceCounterCategory.GetCategories().Select(c => c.CategoryName), console.Ui(() => tree.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray()));
            // Mono names process instances "pid/name", never after the service: the user picks one.
            var menu = (ContextMenuStrip)typeof(ServiceModelPerfCounterControl).GetField("ctxCounterInstance", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
            console.Ui(() =>
            {
                // Selects the first counter under the "Process" category and shows the menu as a
                // right click would, before its items are read.
                tree.SelectedNode = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "Process").Nodes[0];
                menu.Show(view, 0, 0);
                // Picks the instance whose name starts with the worker's pid and a slash; the menu
                // is closed before the click.
                var item = menu.Items.Cast<ToolStripItem>().Single(i => i.Text.StartsWith(Worker(svc) + "/"));
                menu.Close();
                item.PerformClick();
            });
            // The second column of the counter grid must name "Working Set" among the picked
            // instance's counters.
            Assert.Contains("Working Set", console.Ui(() => In<DataGridView>(view).Single().Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value).ToArray()));
            // Its Custom View starts the custom counters viewer.
            console.Ui(() => view.tsbCustomView.PerformClick());
            Process viewer = null;
            // Polls the processes running the viewer executable and keeps the one whose /proc
            // status names this test process as its parent, so a viewer started by another process
            // is never matched.
            AdminConsole.Eventually(() => (viewer = Stubs.StandIns.ProcessesRunning(Constants.perfCounterViewerExe).FirstOrDefault(p => File.ReadAllText("/proc/" + p.Id + "/status").Contains("PPid:\t" + Process.GetCurrentProcess().Id + "\n"))) != null);
            // The viewer is killed so it does not outlive the test.
            viewer.Kill();
        }

        [Fact]
        public void Netsh_dialog_adds_and_deletes_a_reservation_through_the_netsh_stand_in()
        {
            // The reservations end up in a file under XDG_DATA_HOME, which TestData points at a
            // temporary folder.
            var store = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "netsh-stub", "urlacl");
            // A fresh Guid path keeps entries left by earlier runs from matching.
            var url = "http://+:8080/" + Guid.NewGuid().ToString("N") + "/";
            // First adds, then deletes; after add the file must contain the url, after delete it
            // must lack it or be missing.
            foreach (var action in new[] { "add", "delete" })
            {
                // The dialog is reopened from the Tools menu on each round, since OK closes it.
                Tools("&Netsh HTTP reservations...");
                var form = console.WaitForm<NetShForm>();
                console.Ui(() =>
                {
                    In<ComboBox>(form).Single(c => c.Name == "cbHttpAction").SelectedItem = action;
                    In<TextBox>(form).Single().Text = "url=" + url + " user=NAME";
                    In<Button>(form).Single(b => b.Text == "OK").PerformClick();
                });
                AdminConsole.Eventually(() => (File.Exists(store) && File.ReadAllText(store).Contains(url)) == (action == "add"));
            }
        }
    }
}
