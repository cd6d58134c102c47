using System.IO;
using System.Linq;
using System.Windows.Forms;
using BraviNo.CS.CyvaTor.Display;
using BraviNo.CS.CyvaTor.Display.Forms;
using BraviNo.CS.CyvaTor.Display.NodeUIPlugins;
using BraviNo.FS.CyvaTor.Config;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The console's tools and the views its UI plugins give a hosted service. The views come from
    /// the manifest shipped beside the console (plugins/NodeUI/Plugins.xml), read when the console
    /// starts; the worker plugins that record messages come from a manifest the test writes beside
    /// the central host.
    /// </summary>
    [Collection("Console"), Trait("Run", "Processes")]
    public class ConsolePluginTests
    {
        readonly AdminConsole console;

        public ConsolePluginTests(AdminConsole console) { this.console = console; }

        const string Manifest = @"<Plugins><ServiceHostPlugins>{0}</ServiceHostPlugins></Plugins>";
        const string Plugin = @"<ServiceHostPlugin type='BraviNo.FS.CyvaTor.WCFCustomizations.{0}, BraviNo.FS.CyvaTor.WCFCustomizations' enabled='true'>
  <Info><Name>{0}</Name></Info><MatchingRule><MatchType>ExactMatch</MatchType><Value>Sample.Calc</Value></MatchingRule></ServiceHostPlugin>";

        /// <summary>Hosts a sample folder whose worker records messages and statistics, and calls it once.</summary>
        ControlNode Hosted(SampleFolder svc)
        {
            var manifest = Path.Combine(console.Central.Dir, "plugins", "sample", "Plugins.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(manifest));
            File.WriteAllText(manifest, string.Format(Manifest, string.Concat(new[] { "MessageInspectorPlugin", "MessageStatisticsPlugin" }.Select(p => string.Format(Plugin, p)))));
            var node = console.HostFolder(svc, Group.DefaultGroupID);
            Assert.Equal(5, svc.Client().Add(2, 3));
            return node;
        }

        /// <summary>Selects the node and the button of one of its views; returns the view's control.</summary>
        T Show<T>(ControlNode node, string view) where T : Control
        {
            console.Ui(() => console.Tree.SelectedNode = node);
            console.Ui(() => DisplayTests.Descendants(console.Form).OfType<ToolStrip>().SelectMany(s => s.Items.OfType<ToolStripButton>()).Single(b => b.Text == view).PerformClick());
            return console.Ui(() => DisplayTests.Descendants(console.Form).OfType<T>().Single());
        }

        [Fact]
        public void The_message_view_lists_the_received_messages_and_shows_one()
        {
            var svc = new SampleFolder();
            var view = Show<MessageInspectorUIControl>(Hosted(svc), "Messages");
            var tree = console.Ui(() => DisplayTests.Descendants(view).OfType<TreeView>().Single());
            var reload = console.Ui(() => DisplayTests.Descendants(view).OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).Single(i => i.Text == "Reload"));
            TreeNode msg = null;
            AdminConsole.Eventually(() => console.Ui(() =>
            {
                reload.PerformClick();
                var add = tree.Nodes.Cast<TreeNode>().SelectMany(s => s.Nodes.Cast<TreeNode>()).SelectMany(e => e.Nodes.Cast<TreeNode>()).FirstOrDefault(m => m.Text == "Add");
                return (msg = add == null ? null : add.Nodes.Cast<TreeNode>().FirstOrDefault()) != null;
            }));
            console.Ui(() => tree.SelectedNode = msg);
            var request = console.Ui(() => DisplayTests.Descendants(view).OfType<MessageViewerControl>().First());
            Assert.Contains("Add", console.Ui(() => request.RawText));
        }

        [Fact]
        public void Netsh_dialog_adds_and_deletes_a_reservation_through_the_netsh_stand_in()
        {
            var store = Path.Combine(System.Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "netsh-stub", "urlacl");
            var url = "http://+:" + new System.Random().Next(20000, 30000) + "/" + System.Guid.NewGuid().ToString("N") + "/";
            foreach (var action in new[] { "add", "delete" })
            {
                console.UiLater(() => console.Form.MainMenuStrip.Items.Cast<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.Cast<ToolStripItem>()).Single(i => i.Text == "&Netsh HTTP reservations...").PerformClick());
                var form = console.WaitForm<NetShForm>();
                console.Ui(() =>
                {
                    var all = DisplayTests.Descendants(form).ToArray();
                    all.OfType<ComboBox>().Single(c => c.Name == "cbHttpAction").SelectedItem = action;
                    all.OfType<TextBox>().Single().Text = "url=" + url + " user=NAME";
                    all.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                });
                AdminConsole.Eventually(() => (File.Exists(store) && File.ReadAllText(store).Contains(url)) == (action == "add"));
            }
        }
    }
}
