using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BraviNo.CS.CyvaTor.Display;
using BraviNo.CS.CyvaTor.Display.Forms;
using BraviNo.CS.CyvaTor.Display.Forms.EditDialogs;
using BraviNo.FS.CyvaTor.Config;
using BraviNo.FS.CyvaTor.DynamicHosting;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The admin console (MainAdminForm with its message loop on an STA thread of its own) against a
    /// CyvaTor.exe started by the test from its licensed install copy, which is also the current
    /// directory the console launches CyvaTor.exe from. The console's licence is set by the test.
    /// </summary>
    public class AdminConsole : IDisposable
    {
        /// <summary>The licence this test gives the console, by its own call: the product offers none.</summary>
        class TestLicense : IBraviNoLicense
        {
            public LicenseMode Mode { get { return LicenseMode.Trial; } }
        }

        public readonly CentralHost Central = new CentralHost();
        public MainAdminForm Form;
        readonly Thread thread;
        readonly List<string> errors = new List<string>();

        public AdminConsole()
        {
            Environment.CurrentDirectory = Central.Dir;
            typeof(HostingManager).GetProperty("License").SetValue(HostingManager.Instance, new TestLicense());
            var shown = new ManualResetEvent(false);
            thread = new Thread(() =>
            {
                Form = new MainAdminForm();
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(shown.WaitOne(TimeSpan.FromMinutes(1)), "the console did not open");
        }

        public T Ui<T>(Func<T> f) { return (T)Form.Invoke(f); }
        public void Ui(Action a) { Form.Invoke(a); }
        /// <summary>Runs a UI action that may open a modal dialog, without waiting for it.</summary>
        public void UiLater(Action a) { Form.BeginInvoke(a); }

        /// <summary>Waits for an open form of type T (a dialog or a message box) and returns it.</summary>
        public T WaitForm<T>(Func<T, bool> which = null) where T : Form
        {
            T found = null;
            Eventually(() => (found = Ui(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => which == null || which(f)))) != null);
            return found;
        }

        /// <summary>The server tree (a shown plugin view may have a tree of its own).</summary>
        public TreeView Tree { get { return Ui(() => DisplayTests.Descendants(Form).OfType<TreeView>().Single(t => t.Nodes.Cast<TreeNode>().FirstOrDefault() is ControlNode)); } }

        /// <summary>Every node of the tree, depth first.</summary>
        public ControlNode[] Nodes()
        {
            Func<TreeNodeCollection, IEnumerable<ControlNode>> all = null;
            all = c => c.Cast<ControlNode>().SelectMany(n => new[] { n }.Concat(all(n.Nodes)));
            return Ui(() => all(Tree.Nodes).ToArray());
        }

        /// <summary>Clicks the item of a node's context menu, as the user does after a right click.</summary>
        public void Click(ControlNode node, string item)
        {
            UiLater(() =>
            {
                var menu = node.ContextMenuStrip;
                menu.Show(Form, 0, 0);
                var i = menu.Items.Cast<ToolStripItem>().Single(m => m.Text == item);
                menu.Close();
                i.PerformClick();
            });
        }

        /// <summary>
        /// Loads a sample folder into a group as the File menu does once the folder is picked, confirms the
        /// config chooser and waits for the service's node.
        /// </summary>
        public ControlNode HostFolder(SampleFolder svc, string group)
        {
            var groupNode = Nodes().FirstOrDefault(n => n.ControlNodeType == ControlNodeType.Group && n.GroupName == group);
            if (groupNode != null) Ui(() => Tree.SelectedNode = groupNode);
            UiLater(() => Form.LoadServices(svc.Dir));
            var chooser = WaitForm<BraviNo.CS.CyvaTor.Display.Forms.ConfigChooserForm>();
            Ui(() => DisplayTests.Descendants(chooser).OfType<Button>().Single(b => b.Text == "OK").PerformClick());
            ControlNode node = null;
            Eventually(() => (node = Nodes().FirstOrDefault(n => n.ControlNodeType == ControlNodeType.Service && n.LoadedFromPath == svc.Dir)) != null);
            return node;
        }

        /// <summary>Waits up to 60 s for done.</summary>
        public static void Eventually(Func<bool> done)
        {
            for (int i = 0; i < 120 && !done(); i++) Thread.Sleep(500);
            Assert.True(done());
        }

        public void Dispose()
        {
            try { Ui(() => Form.Close()); } catch (Exception) { }
            thread.Join(TimeSpan.FromSeconds(30));
            Central.Dispose();
        }
    }

    /// <summary>One console and its central host for every console test class.</summary>
    [CollectionDefinition("Console")]
    public class ConsoleCollection : ICollectionFixture<AdminConsole> { }

    [Collection("Console"), Trait("Run", "Processes")]
    public class ConsoleTests
    {
        readonly AdminConsole console;

        public ConsoleTests(AdminConsole console) { this.console = console; }

        ControlNode Server { get { return console.Nodes().Single(n => n.ControlNodeType == ControlNodeType.Server); } }

        [Fact]
        public void Server_node_stops_and_starts_the_info_service()
        {
            console.Click(Server, "Stop Info service");
            AdminConsole.Eventually(() => !HostAdminSvcAllOps.isAdminSvcAllRunning());
            console.Click(Server, "Start Info service");
            AdminConsole.Eventually(() => HostAdminSvcAllOps.isAdminSvcAllRunning());
            // Once the click is handled the console has sent the new host its database settings.
            console.Ui(() => { });
            console.Central.Admin.GetAllHostedServices();
        }
    

        [Fact]
        public void Loading_a_folder_with_its_subfolders_offers_the_config_of_a_subfolder()
        {
            var svc = new SampleFolder();
            var config = Path.Combine(Directory.CreateDirectory(Path.Combine(svc.Dir, "config")).FullName, Path.GetFileName(svc.Config));
            File.Move(svc.Config, config);
            Assert.Equal(new[] { config }, HostingManager.Instance.LoadDir(Group.DefaultGroupID, svc.Dir, SearchOption.AllDirectories).ConfigFiles);
        }

        [Fact]
        public void A_loaded_folder_is_hosted_and_shown_under_its_group_with_config_and_endpoints()
        {
            var svc = new SampleFolder();
            var node = console.HostFolder(svc, Group.DefaultGroupID);
            Assert.Equal(5, svc.Client().Add(2, 3));
            var kids = console.Ui(() => node.Nodes.Cast<ControlNode>().ToArray());
            Assert.Contains(kids, k => k.ControlNodeType == ControlNodeType.ConfigFile);
            var endpoints = kids.Single(k => k.ControlNodeType == ControlNodeType.Endpoints);
            Assert.Single(console.Ui(() => endpoints.Nodes.Cast<ControlNode>().ToArray()));
        }

        [Fact]
        public void A_folder_without_config_is_shown_in_the_chooser_which_offers_the_template_config()
        {
            var svc = new SampleFolder();
            File.Delete(svc.Config);
            console.UiLater(() => console.Form.LoadServices(svc.Dir));
            var chooser = console.WaitForm<ConfigChooserForm>();
            Assert.Contains(svc.Dir, console.Ui(() => DisplayTests.Descendants(chooser).OfType<Label>().Select(l => l.Text).ToArray()));
            // The service's "Create/Edit config?" cell, as a click on it.
            var grid = console.Ui(() => DisplayTests.Descendants(chooser).OfType<DataGridView>().Single());
            console.UiLater(() => typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(grid, new object[] { new DataGridViewCellEventArgs(3, 0) }));
            var edit = console.WaitForm<XmlTextEditDialog>();
            Assert.Equal(svc.Dir, Path.GetDirectoryName(console.Ui(() => edit.Text)));
            Assert.Contains("contract=\"Sample.ICalc\"", console.Ui(() => edit.DocumentText));
            console.Ui(() => edit.Close());
            console.Ui(() => chooser.Close());
            AdminConsole.Eventually(() => console.Ui(() => Application.OpenForms.Count) == 1);
        }
    }
}
