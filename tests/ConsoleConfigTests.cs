/*
 * UI tests of the config-file node of a hosted service, run against a shared AdminConsole whose Ui
 * call wraps every control access. Viewer hosts a sample folder and selects its config node. Item,
 * Editor, MessageBox and Answer find toolbar items, the multiline editor, message boxes and their
 * buttons by walking the control tree. The tests cover search, editing and saving, diagnostic
 * switches, reload on an external change, validation of broken XML, and storing a config in the
 * database.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BraviNo.CS.CyvaTor.Display;
using BraviNo.CS.CyvaTor.Display.Forms;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.DataAccess.StoredServiceConfig;
using Xunit;

namespace Tests
{
    /// <summary>The config-file node of a hosted service: its viewer, the file on disk and the stored configs.</summary>
    [Collection("Console"), Trait("Run", "Processes")]
    public class ConsoleConfigTests
    {
        /// <summary>
        /// Shared through the Console collection fixture; each test uses its own folder and group
        /// name to stay apart.
        /// </summary>
        readonly AdminConsole console;

        public ConsoleConfigTests(AdminConsole console) { this.console = console; }

        /// <summary>Hosts a sample folder in the group, selects its config node (after its service node, whose config tab is a viewer too) and returns the viewer shown.</summary>
        ConfigurationFileViewerControl Viewer(SampleFolder svc, string group, bool serviceFirst = false)
        {
            var node = console.HostFolder(svc, group);
            // Selecting the service node first opens its own config tab; Single below still
            // expects exactly one viewer once the config node is selected.
            if (serviceFirst) console.Ui(() => console.Tree.SelectedNode = node);
            // Single fails unless the service node has exactly one config-file child.
            var cfg = console.Ui(() => node.Nodes.Cast<ControlNode>().Single(k => k.ControlNodeType == ControlNodeType.ConfigFile));
            console.Ui(() => console.Tree.SelectedNode = cfg);
            return console.Ui(() => DisplayTests.Descendants(console.Form).OfType<ConfigurationFileViewerControl>().Single());
        }

        ToolStripItem Item(Control c, string text)
        {
            // Declared null before assignment so the lambda can call itself.
            Func<ToolStripItemCollection, ToolStripItem> find = null;
            // Searches depth-first, descending into drop-down items, and returns the first item
            // whose text matches, or null.
            find = items => items.Cast<ToolStripItem>().Select(i => i.Text == text ? i : i is ToolStripDropDownItem ? find(((ToolStripDropDownItem)i).DropDownItems) : null).FirstOrDefault(i => i != null);
            // First throws if no strip in the control holds an item with that text.
            return console.Ui(() => DisplayTests.Descendants(c).OfType<ToolStrip>().Select(s => find(s.Items)).First(i => i != null));
        }

        /// <summary>
        /// The single multiline TextBox under the viewer is taken as its editor.
        /// </summary>
        TextBox Editor(Control viewer) { return console.Ui(() => DisplayTests.Descendants(viewer).OfType<TextBox>().Single(t => t.Multiline)); }

        /// <summary>
        /// Matches any form whose type name contains MessageBox.
        /// </summary>
        Form MessageBox() { return console.WaitForm<Form>(f => f.GetType().Name.Contains("MessageBox")); }

        void Answer(Form box, string button)
        {
            // Strips the ampersand, so a mnemonic button such as &Yes matches Yes.
            console.Ui(() => DisplayTests.Descendants(box).OfType<Button>().Single(b => b.Text.Replace("&", "") == button).PerformClick());
        }

        [Fact]
        public void The_viewer_shows_searches_edits_and_saves_the_file_and_its_switches_write_trace_and_counters()
        {
            var svc = new SampleFolder();
            var viewer = Viewer(svc, "CfgView");
            var editor = Editor(viewer);
            // The editor must start with the file's exact text.
            Assert.Equal(File.ReadAllText(svc.Config), console.Ui(() => editor.Text));

            // The search box (150 px) and its button show at the strip's right end, clear of the overflow button.
            var strip = console.Ui(() => DisplayTests.Descendants(viewer).OfType<ToolStrip>().First());
            var box = console.Ui(() => strip.Items.OfType<ToolStripTextBox>().Single());
            var search = Item(viewer, "Search");
            Assert.Equal(150, console.Ui(() => box.Width));
            // The search button must sit in the main strip, right of the box and left of the
            // overflow button if it shows, or else the strip's end.
            Assert.True(console.Ui(() => search.Placement == ToolStripItemPlacement.Main && box.Bounds.Right <= search.Bounds.Left
                && search.Bounds.Right <= (strip.OverflowButton.Visible ? strip.OverflowButton.Bounds.Left : strip.Width)));
            console.Ui(() => box.Text = "basicHttpBinding");
            console.Ui(() => search.PerformClick());
            // Search selects the matched text in the editor.
            Assert.Equal("basicHttpBinding", console.Ui(() => editor.SelectedText));

            // Relies on the sample config containing an empty-named behavior; otherwise Replace
            // changes nothing and the next assert fails.
            console.Ui(() => editor.Text = editor.Text.Replace("<behavior name='' />", "<behavior name='edited' />"));
            console.Ui(() => Item(viewer, "Save File").PerformClick());
            Assert.Contains("name='edited'", File.ReadAllText(svc.Config));

            console.Ui(() => Item(viewer, "Enable").PerformClick());
            // Enable, then All, sets the switches; the save below must write a system.diagnostics
            // section and performanceCounters set to All.
            console.Ui(() => Item(viewer, "All").PerformClick());
            console.Ui(() => Item(viewer, "Save File").PerformClick());
            var saved = File.ReadAllText(svc.Config);
            Assert.Contains("<system.diagnostics>", saved);
            Assert.Contains("performanceCounters=\"All\"", saved);
        }

        [Fact]
        public void A_change_on_disk_asks_to_reload_and_yes_shows_the_new_text()
        {
            var svc = new SampleFolder();
            var viewer = Viewer(svc, "CfgReload", true);
            var changed = File.ReadAllText(svc.Config).Replace("<behavior name='' />", "<behavior name='' /><!-- changed -->");
            // Changing the file outside the viewer must raise a reload prompt.
            File.WriteAllText(svc.Config, changed);
            // One write may raise several changes, each asking.
            MessageBox();
            // Keeps answering Yes to whichever prompt is still open, until none is left and the
            // editor shows the changed text.
            AdminConsole.Eventually(() =>
            {
                var box = console.Ui(() => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name.Contains("MessageBox")));
                if (box != null) Answer(box, "Yes");
                return box == null && console.Ui(() => Editor(viewer).Text) == changed;
            });
        }

        [Fact]
        public void Validate_reports_a_malformed_config()
        {
            var svc = new SampleFolder();
            var viewer = Viewer(svc, "CfgValidate");
            var editor = Editor(viewer);
            // Dropping the closing services tag makes the XML malformed.
            console.Ui(() => editor.Text = editor.Text.Replace("</services>", ""));
            console.Ui(() => Item(viewer, "Validate").PerformClick());
            // The report's title carries the verdict, and its text box holds the parser message.
            var report = console.WaitForm<TextBoxForm>();
            Assert.Contains("Configuration failed validation!", console.Ui(() => report.Text));
            Assert.Contains("does not match the end tag", console.Ui(() => DisplayTests.Descendants(report).OfType<TextBox>().Single().Text));
            console.Ui(() => report.Close());
        }

        [Fact]
        public void Keep_config_stores_the_config_through_the_data_entry_form()
        {
            var svc = new SampleFolder();
            var viewer = Viewer(svc, "CfgKeep");
            console.Ui(() => Item(viewer, "Keep config").PerformClick());
            var form = console.WaitForm<DataEntryForm>();
            // The description box is found by its placeholder text.
            var description = console.Ui(() => DisplayTests.Descendants(form).OfType<TextBox>().Single(t => t.Text == "{Please enter a description}"));
            // The folder path makes the description unique, so the stored row can be told apart
            // from rows of other runs.
            console.Ui(() => description.Text = "kept by " + svc.Dir);
            console.Ui(() => DisplayTests.Descendants(form).OfType<Button>().Single(b => b.Text == "Save").PerformClick());
            console.Ui(() => form.Close());
            // Reads the stored configs straight from the database with the test's provider and
            // connection string.
            var row = StoredServiceConfigTableOps.getInstanceForCS(DBHelper.dbProviderName, DBHelper.tsqlConString)
                .GetAllStoredConfig().Single(r => r.desc == "kept by " + svc.Dir);
            // The stored content must equal the config file on disk.
            Assert.Equal(File.ReadAllText(svc.Config), row.content);
        }
    }
}
