/*
 * Hosts the admin console window: a tree of the server, groups and services on the left, and the
 * selected node's display and title on the right. On Load it hands the UI synchronization context
 * to the shared HostingManager, checks the licence, builds the server node, starts the event
 * monitor and the central host process, and then fills the tree from the services that host
 * reports. Later monitor refreshes and finished background hosting both call ReloadHostedServices
 * again. Unhandled UI exceptions go to Application_ThreadException, which turns licence errors
 * into a forced close.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BraviNo.CS.CyvaTor.Display.Forms;
using BraviNo.CS.CyvaTor.ExecAsAdmin.Actions;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.DataAccess;

namespace BraviNo.CS.CyvaTor.Display
{
    /// <summary>
    /// The admin console: the server, its groups and hosted services in a tree, the selected node's
    /// display beside it, the event monitor on the status line. Without a valid licence it shows
    /// the licence error and closes.
    /// </summary>
    public class MainAdminForm : Form
    {
        /// <summary>
        /// The shared HostingManager that every action in this form works through.
        /// </summary>
        HostingManager hm = HostingManager.Instance;
        TreeView tvServers = new TreeView { Dock = DockStyle.Fill, LabelEdit = true, HideSelection = false, ImageList = new ImageList() };
        Label lblTitle = new Label { Dock = DockStyle.Top, Height = 24, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
        Panel pnlDisplay = new Panel { Dock = DockStyle.Fill };
        ToolStripStatusLabel lblStatus = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        ToolStripStatusLabel lblHosts = new ToolStripStatusLabel();
        EventMonitor monitor;
        /// <summary>
        /// Started only for licence errors, it closes every open form after 20 seconds.
        /// </summary>
        System.Windows.Forms.Timer closeTimer = new System.Windows.Forms.Timer { Interval = 20000 };

        public MainAdminForm()
        {
            Text = "CyvaTor";
            Icon = Host.webservice2;
            ClientSize = new Size(1000, 650);
            // The keys the node factories name their images by.
            var images = tvServers.ImageList.Images;
            images.Add("Host.computer", Host.computer);
            images.Add("Host.folder", Host.folder);
            images.Add("Host.folder_web", Host.folder_web);
            images.Add("Host.drive_globe", Host.drive_globe);
            images.Add("Host.block_small", Host.block_small);
            images.Add("Host.paper_content_pencil_16", Host.paper_content_pencil_16);
            // The cast assumes every node in the tree is a ControlNode. Editing is cancelled
            // before it starts on nodes that are not label-editable.
            tvServers.BeforeLabelEdit += (s, e) => e.CancelEdit = !((ControlNode)e.Node).IsLabelEditable;
            tvServers.AfterLabelEdit += tvServers_AfterLabelEdit;
            tvServers.AfterSelect += (s, e) => ShowDisplay((ControlNode)e.Node);

            // Width is set before SplitterDistance so that 300 lies within the container's bounds
            // when assigned.
            var split = new SplitContainer { Dock = DockStyle.Fill, Width = 1000, SplitterDistance = 300 };
            split.Panel1.Controls.Add(tvServers);
            // The Fill display panel is added before the title, so the Top title is laid out first
            // above it.
            split.Panel2.Controls.Add(pnlDisplay);
            split.Panel2.Controls.Add(lblTitle);
            var menu = new MenuStrip();
            menu.Items.Add(new ToolStripMenuItem("&File", null,
                new ToolStripMenuItem("&Load services from folder...", Host.folder__plus, (s, e) => LoadServices()),
                new ToolStripMenuItem("&Save server list...", Host.disk, (s, e) => SaveServerList()),
                new ToolStripMenuItem("E&xit", null, (s, e) => Close())));
            menu.Items.Add(new ToolStripMenuItem("&Tools", null,
                new ToolStripMenuItem("&Netsh HTTP reservations...", Host.globe_green, (s, e) => RunNetSh()),
                new ToolStripMenuItem("&Terminate service hosts", Host.control_power, (s, e) => { hm.TerminateServiceHostsByPID(); ReloadHostedServices(); })));
            var status = new StatusStrip();
            status.Items.AddRange(new ToolStripItem[] { lblStatus, lblHosts });
            // The Fill split is added first, so the menu and status strip take their edges before
            // it fills the rest.
            Controls.Add(split);
            Controls.Add(menu);
            Controls.Add(status);
            MainMenuStrip = menu;

            Load += MainAdminForm_Load;
            // Stops the monitor only if Load got far enough to create it.
            FormClosed += (s, e) => { if (monitor != null) monitor.Stop(); };
            // Under Mono closing the main window does not end an open message box, so every open form is closed.
            closeTimer.Tick += (s, e) => { foreach (var f in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray()) f.Close(); };
            // This static event covers the whole application, not just this form.
            System.Windows.Forms.Application.ThreadException += Application_ThreadException;
        }

        void MainAdminForm_Load(object sender, EventArgs e)
        {
            // This must come first, because the hosting callback posts to hm.UIContext from a
            // background thread in LoadServices.
            hm.CaptureSynchContext((WindowsFormsSynchronizationContext)SynchronizationContext.Current);
            // If this throws, the rest of Load does not run, and the exception handler deals with
            // licence errors.
            hm.VerifyLicense();
            hm.CreateLocalMachineServerNode();
            tvServers.Nodes.Add(hm.ServerNode);
            tvServers.ExpandAll();

            monitor = new EventMonitor();
            monitor._ErrorDetected = (s, errors, summary) => lblStatus.Text = summary;
            monitor._WcfHostDetected = (s, found) => lblHosts.Text = found ? "Service hosts running" : "No service host running";
            // Each monitor refresh reloads the hosted services into the tree.
            monitor._WcfHostRefresh = s => ReloadHostedServices();
            monitor.Start();
            monitor.ToggleHostScanning(true);
            hm.LaunchCyvaTorProcess();
            // If the info service is not yet up, this only sets the status text, and a later
            // monitor refresh can fill the tree.
            ReloadHostedServices();
        }

        /// <summary>Adds the services the central host reports to the tree, with their UI plugins.</summary>
        void ReloadHostedServices()
        {
            // Without the info service nothing is queried, and the existing tree is left as it is.
            if (!hm.IsAdminSvcAllRunning())
            {
                lblStatus.Text = "The info service is not running.";
                return;
            }
            foreach (var h in hm.GetAllHostedServices())
            {
                var d = h.ServiceDetails;
                var node = hm.AddService(d.GroupName, h.HostAdminUrl, d.Path, d.ServiceName, d, null, true);
                // A null node from AddService means nothing is registered for that service.
                if (node != null) hm.TryRegisterServiceNodeAction(node, d.ServiceVersion);
            }
            tvServers.ExpandAll();
        }

        void ShowDisplay(ControlNode node)
        {
            // The title is set even when the node has no display, in which case the panel stays
            // empty.
            lblTitle.Text = node.DisplayTitle;
            pnlDisplay.Controls.Clear();
            var ui = node.GetDisplay();
            if (ui == null) return;
            ui.Dock = DockStyle.Fill;
            pnlDisplay.Controls.Add(ui);
        }

        void tvServers_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // Label is null when the edit was cancelled or left unchanged.
            if (e.Label == null) return;
            if (e.Label.Trim().Length == 0)
            {
                // A name that is empty after trimming restores the old text.
                e.CancelEdit = true;
                return;
            }
            // The group is renamed from the node's current GroupName to the trimmed text, while
            // the node itself shows the text as typed.
            hm.ChangeGroupName(((ControlNode)e.Node).GroupName, e.Label.Trim());
        }

        /// <summary>Finds the services of a folder, lets the user pair them with configs, and hosts them.</summary>
        void LoadServices()
        {
            using (var dlg = new FolderBrowserDialog())
                if (dlg.ShowDialog(this) == DialogResult.OK) LoadServices(dlg.SelectedPath);
        }

        public void LoadServices(string path)
        {
            var selected = tvServers.SelectedNode as ControlNode;
            // For example, with a service or group node selected its group is used, while with the
            // server node or nothing selected the default group is used.
            var group = selected != null && selected.ControlNodeType != ControlNodeType.Server ? selected.GroupName : Group.DefaultGroupID;
            var res = hm.LoadDir(group, path, SearchOption.TopDirectoryOnly);
            // If the user pairs no service with a config, nothing is hosted and the status is
            // unchanged.
            var artifacts = HostHelper.ConfigureEachService(this, true, res, null).ToArray();
            if (artifacts.Length == 0) return;
            lblStatus.Text = "Hosting the services of " + path + "...";
            // Hosting runs on a background thread that will not keep the process alive. Its
            // callback posts back to the captured UI context before touching controls, and every
            // artifact is hosted under the first one's group.
            new Thread(() => HostHelper.LoadHostedArtifact((arts, error, url) => hm.UIContext.Value.Post(_ =>
                {
                    // An empty error string means success, in which case the status shows the
                    // hosting URL.
                    lblStatus.Text = error.Length > 0 ? error : "Hosted at " + url;
                    ReloadHostedServices();
                }, null), hm.AdminClient, artifacts, artifacts[0].GroupName)) { IsBackground = true }.Start();
        }

        void SaveServerList()
        {
            using (var dlg = new SaveFileDialog { Filter = "xml files (*.xml)|*.xml" })
                if (dlg.ShowDialog(this) == DialogResult.OK) SaveServerList(dlg.FileName);
        }

        /// <summary>Saves the server, its groups and their services to the file picked in the dialog.</summary>
        public void SaveServerList(string file)
        {
            hm.SaveServerToList(file);
        }

        /// <summary>Runs the netsh command of the dialog through the elevated helper.</summary>
        void RunNetSh()
        {
            using (var form = new NetShForm())
                if (form.ShowDialog(this) == DialogResult.OK)
                    Process.Start(Path.Combine(Utils.exePath, Constants.execAsAdminExe), new ActionParameter("NetShAction", form.NetShCommand).FormattedCommand);
        }

        protected override void WndProc(ref Message m)
        {
            // A second instance asks this one to come to the front.
            if (m.Msg == NativeMethods.WM_SHOWME)
            {
                // A minimized window is restored first, because Activate alone does not restore
                // it.
                if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
                Activate();
            }
            // The message is always passed on, including WM_SHOWME.
            base.WndProc(ref m);
        }

        /// <summary>
        /// Shows the error. A licence error closes the console, once the box is dismissed or after
        /// twenty seconds if nobody answers it.
        /// </summary>
        void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            var isLicenseError = e.Exception is InvalidLicenseException || e.Exception is LicenseExpiredException;
            Logger.logError("AppException. " + e.Exception.ToString());
            // The timer starts before the modal box, whose own message loop keeps it ticking. If
            // nobody answers within 20 seconds, its tick closes all forms, the box included.
            if (isLicenseError) closeTimer.Start();
            MessageBox.Show(e.Exception.Message, isLicenseError ? "Licence" : "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // For other errors the console keeps running after the box is dismissed.
            if (isLicenseError) Close();
        }
    }
}
