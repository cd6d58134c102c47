/*
 * Exercises the console tree's context menus: a service node closes, opens, terminates and moves
 * its service, and the server and group nodes create, rename, merge and remove groups; File's save
 * and the Tools menu's terminate are covered too. A menu item is reached by opening the node's
 * ContextMenuStrip as a right click would and walking the labels of a path. Clicks go through
 * UiLater because they may open modal dialogs, which WaitForm then finds. Each change is checked
 * both in the tree and in the central host's list of hosted services, polled because hosts apply
 * changes asynchronously. Every folder made through Folder is tracked so that Dispose can kill its
 * worker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BraviNo.CS.CyvaTor.Display;
using BraviNo.CS.CyvaTor.Display.Forms;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.Entities;
using Xunit;
using static Tests.ProcessHostingTests;

namespace Tests
{
    /// <summary>The tree's menus: a service node's, the server and group nodes' for groups, File's save and Tools' terminate.</summary>
    [Collection("Console"), Trait("Run", "Processes")]
    public class ConsoleTreeTests : IDisposable
    {
        readonly AdminConsole console;
        /// <summary>
        /// Every folder a test hosts, so Dispose can find the workers still running.
        /// </summary>
        readonly List<SampleFolder> folders = new List<SampleFolder>();

        public ConsoleTreeTests(AdminConsole console) { this.console = console; }

        SampleFolder Folder() { var f = new SampleFolder(); folders.Add(f); return f; }

        /// <summary>Ends the workers the test left, which a central host started later would list again.</summary>
        public void Dispose()
        {
            // Hosted yields null for services already gone; the ArgumentException from
            // GetProcessById for a process that has already exited is ignored, and each kill waits
            // at most 10 seconds.
            foreach (var h in folders.Select(Hosted).Where(h => h != null))
                try { using (var p = Process.GetProcessById(h.ServiceDetails.ProcessEnvironment.ProcessID)) { p.Kill(); p.WaitForExit(10000); } }
                catch (ArgumentException) { }
        }

        /// <summary>
        /// Exactly one server node is expected in the tree.
        /// </summary>
        ControlNode Server { get { return console.Nodes().Single(n => n.ControlNodeType == ControlNodeType.Server); } }
        /// <summary>
        /// Null when no group node has that name.
        /// </summary>
        ControlNode GroupNode(string name) { return console.Nodes().SingleOrDefault(n => n.ControlNodeType == ControlNodeType.Group && n.GroupName == name); }
        string[] Groups() { return console.Ui(() => Server.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray()); }
        /// <summary>
        /// A service node's group is read from the text of its parent in the tree.
        /// </summary>
        string GroupOf(ControlNode node) { return console.Ui(() => node.Parent.Text); }
        /// <summary>
        /// Null when the central host no longer lists the folder.
        /// </summary>
        HostedServiceDetails Hosted(SampleFolder svc) { return console.Central.Admin.GetAllHostedServices().SingleOrDefault(h => h.ServiceDetails.Path == svc.Dir); }

        /// <summary>Opens the node's menu as a right click does; the item at the path (submenu items after their menu's) and whether it is enabled.</summary>
        ToolStripItem Item(ControlNode node, string[] path, out bool enabled)
        {
            // The menu is shown, as a right click does, so its items are read in the state a right
            // click leaves them.
            var menu = node.ContextMenuStrip;
            menu.Show(console.Form, 0, 0);
            ToolStripItem item = null;
            var items = menu.Items;
            enabled = true;
            foreach (var label in path)
            {
                item = items.Cast<ToolStripItem>().Single(i => i.Text == label);
                // Enabled is ANDed over every level, so a disabled submenu makes the whole path
                // disabled.
                enabled &= item.Enabled;
                // After an item that is not a menu, items becomes null, and a longer path then
                // throws.
                items = (item as ToolStripMenuItem)?.DropDownItems;
            }
            // The menu is closed before returning, so a later click acts on a closed menu.
            menu.Close();
            return item;
        }

        /// <summary>
        /// Runs Item on the UI thread and keeps only the enabled flag.
        /// </summary>
        bool Enabled(ControlNode node, params string[] path) { return console.Ui(() => { bool e; Item(node, path, out e); return e; }); }

        /// <summary>Clicks an enabled item of the node's menu, not waiting for a dialog it opens.</summary>
        void Choose(ControlNode node, params string[] path)
        {
            // Asserting first fails with the path, joined by " > ", instead of silently clicking a
            // disabled item.
            Assert.True(Enabled(node, path), string.Join(" > ", path));
            console.UiLater(() => { bool e; Item(node, path, out e).PerformClick(); });
        }

        void Ok(Form dialog) { console.Ui(() => DisplayTests.Descendants(dialog).OfType<Button>().Single(b => b.Text == "OK").PerformClick()); }

        void NewGroup(string typed)
        {
            // "New Group" on the server node opens CreateGroupForm modally, hence Choose and then
            // WaitForm.
            Choose(Server, "New Group");
            var dialog = console.WaitForm<CreateGroupForm>();
            console.Ui(() => DisplayTests.Descendants(dialog).OfType<TextBox>().Single().Text = typed);
            Ok(dialog);
            // The dialog leaves the open forms before ShowDialog returns and the menu's handler adds the group
            AdminConsole.Eventually(() => console.Ui(() => Application.OpenForms.Count) == 1 && (typed.Trim() == "" || Groups().Contains(typed.Trim())));
        }

        [Fact]
        public void Service_node_menu_closes_opens_and_terminates_the_service()
        {
            var svc = Folder();
            var node = console.HostFolder(svc, Group.DefaultGroupID);
            // A freshly hosted service is open, so Open is disabled.
            Assert.False(Enabled(node, "Open"));
            Choose(node, "Close");
            Eventually(() => Hosted(svc)?.ServiceDetails.HostState == HostState.Closed);
            // Once the service is closed, both Close and Terminate are disabled.
            Assert.False(Enabled(node, "Close") || Enabled(node, "Terminate"));
            Choose(node, "Open");
            Eventually(() => Hosted(svc)?.ServiceDetails.HostState == HostState.Opened);
            // 1 + 1 = 2 shows the reopened host serves again.
            Assert.Equal(2, svc.Client().Add(1, 1));
            var worker = Hosted(svc).ServiceDetails.ProcessEnvironment.ProcessID;
            Choose(node, "Terminate");
            // Terminate ends the worker process and takes the service off the central host's list.
            Eventually(() => Exited(worker) && Hosted(svc) == null);
            // The node stays in the tree but is disabled.
            Assert.False(console.Ui(() => node.IsEnabled));
        }

        [Fact]
        public void Move_to_group_moves_the_service_whose_information_shows_its_details_and_its_workers_log()
        {
            var svc = Folder();
            NewGroup("Tree moved");
            var node = console.HostFolder(svc, Group.DefaultGroupID);
            // The submenu of "Move to group" lists the groups by name.
            Choose(node, "Move to group", "Tree moved");
            AdminConsole.Eventually(() => GroupOf(node) == "Tree moved");
            Eventually(() => Hosted(svc).ServiceDetails.GroupName == "Tree moved");
            // and back, from the group it is in now
            Choose(node, "Move to group", Group.DefaultGroupID);
            Eventually(() => GroupOf(node) == Group.DefaultGroupID && Hosted(svc).ServiceDetails.GroupName == Group.DefaultGroupID);

            console.Ui(() => console.Tree.SelectedNode = node);
            // Selecting the service node shows its information control, whose property grid holds
            // the ServiceDetails.
            var info = console.Ui(() => DisplayTests.Descendants(console.Form).OfType<ServiceInfoControl>().Single());
            var details = (ServiceDetails)console.Ui(() => DisplayTests.Descendants(info).OfType<PropertyGrid>().Single().SelectedObject);
            Assert.Equal(new[] { "Sample.Calc", svc.Dir }, new[] { details.ServiceName, details.Path });
            // The information list view's third column carries the worker's log lines, one of
            // which reports the host start.
            Assert.Contains(console.Ui(() => DisplayTests.Descendants(info).OfType<ListView>().Single().Items.Cast<ListViewItem>().ToArray()),
                i => i.SubItems[2].Text.StartsWith("WCF Service host started"));
        }

        [Fact]
        public void Groups_are_created_renamed_merged_and_removed()
        {
            NewGroup("Tree A");
            var groupA = GroupNode("Tree A");
            var svc = Folder();
            var node = console.HostFolder(svc, "Tree A");
            Assert.Equal("Tree A", GroupOf(node));

            // Rename starts a label edit in the tree; the test types into the tree's visible edit
            // box and ends the edit without cancelling, so the new name is committed.
            Choose(groupA, "Rename");
            console.Ui(() => { console.Tree.Controls.OfType<TextBox>().Single(t => t.Visible).Text = "Tree A2"; groupA.EndEdit(false); });
            // Both the group node's text and the service node's GroupName follow the rename, and
            // the central host follows shortly after.
            Assert.Equal(new[] { "Tree A2", "Tree A2" }, console.Ui(() => new[] { groupA.Text, node.GroupName }));
            Eventually(() => Hosted(svc).ServiceDetails.GroupName == "Tree A2");

            NewGroup("Tree B");
            // Merging moves every service of Tree A2 into Tree B.
            Choose(groupA, "Merge to...", "Merge to Tree B group");
            Eventually(() => GroupOf(node) == "Tree B" && Hosted(svc).ServiceDetails.GroupName == "Tree B");

            Choose(GroupNode("Tree B"), "Remove");
            var remove = console.WaitForm<RemoveGroupForm>();
            console.Ui(() =>
            {
                // Choosing the Move option with Tree A2 as the target makes the removal move Tree
                // B's services there instead of ending them.
                DisplayTests.Descendants(remove).OfType<RadioButton>().Single(r => r.Text.StartsWith("Move")).Checked = true;
                DisplayTests.Descendants(remove).OfType<ComboBox>().Single().SelectedItem = "Tree A2";
            });
            Ok(remove);
            Eventually(() => !Groups().Contains("Tree B") && GroupOf(node) == "Tree A2" && Hosted(svc).ServiceDetails.GroupName == "Tree A2");

            var worker = Hosted(svc).ServiceDetails.ProcessEnvironment.ProcessID;
            // Tree A2 now holds the service, and its removal with the default option is expected
            // to end the worker.
            Choose(groupA, "Remove");
            Ok(console.WaitForm<RemoveGroupForm>()); // terminating its services
            Eventually(() => !Groups().Contains("Tree A2") && Exited(worker));
        }

        [Fact]
        public void An_empty_group_name_makes_no_group()
        {
            var before = Groups();
            // A name of spaces closes the dialog without adding a group.
            NewGroup("   ");
            Assert.Equal(before, Groups());
            // The private CreateGroup is called directly with a blank name; reflection wraps its
            // ArgumentException in a TargetInvocationException.
            var create = typeof(HostingManager).GetMethod("CreateGroup", BindingFlags.Instance | BindingFlags.NonPublic);
            var e = Assert.Throws<TargetInvocationException>(() => create.Invoke(HostingManager.Instance, new object[] { Server.ServerName, " " }));
            Assert.IsType<ArgumentException>(e.InnerException);
        }

        [Fact]
        public void The_saved_server_list_holds_the_hosted_services_by_group()
        {
            NewGroup("Tree saved");
            var svc = Folder();
            console.HostFolder(svc, "Tree saved");
            // SaveServerList writes XML that deserializes as a ServerProject, with services listed
            // under their groups.
            var file = Path.Combine(Install.TempDir(), "servers.xml");
            console.Ui(() => console.Form.SaveServerList(file));
            var saved = Utils.deserialize<ServerProject>(File.ReadAllText(file)).Server.Groups.Single(g => g.Name == "Tree saved").Services.Single();
            // The saved entry keeps the assembly-qualified name, the version 1.2.3, the folder
            // path and the configuration file.
            Assert.Equal(new[] { SampleFolder.Aqn, "1.2.3", svc.Dir, svc.Config }, new[] { saved.AssemblyQualifiedName, saved.Version, saved.Path, saved.ConfigurationFile });
        }

        [Fact]
        public void Terminate_service_hosts_ends_every_worker_and_the_services_leave_the_list()
        {
            var svcs = new[] { Folder(), Folder() };
            foreach (var s in svcs) console.HostFolder(s, Group.DefaultGroupID);
            var workers = svcs.Select(s => Hosted(s).ServiceDetails.ProcessEnvironment.ProcessID).ToArray();
            // The second item of the status strip shows whether service hosts run.
            var hosts = console.Ui(() => DisplayTests.Descendants(console.Form).OfType<StatusStrip>().Single().Items[1]);
            AdminConsole.Eventually(() => console.Ui(() => hosts.Text) == "Service hosts running");
            // The menu item is looked up in the second entry of the main menu by its text and
            // clicked with UiLater.
            console.UiLater(() => ((ToolStripMenuItem)console.Form.MainMenuStrip.Items[1]).DropDownItems.Cast<ToolStripItem>()
                .Single(i => i.Text == "&Terminate service hosts").PerformClick());
            // Every worker must exit and every service must leave the list before the status text
            // changes back.
            Eventually(() => workers.All(Exited) && svcs.All(s => Hosted(s) == null));
            AdminConsole.Eventually(() => console.Ui(() => hosts.Text) == "No service host running");
        }
    }
}
