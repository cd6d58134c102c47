/*
 * Builds the tree node for a hosted service's configuration file. The constructor sets the label,
 * title and icons from the file path. GetControlNode hands GetDisplay and GetContextMenu to the
 * node as delegates, so the viewer panel and menu are created when the node calls them rather than
 * up front. The viewer receives this factory itself, so it reads ConfigFile, ServiceName and the
 * other properties set here.
 */
using System.Windows.Forms;
using System.IO;

using BraviNo.FS.CyvaTor.Common;

namespace BraviNo.CS.CyvaTor.Display
{
    public class ConfigFileControlNodeFactory : ControlNodeFactory
    {
        #region Public Vars
        /// <summary>
        /// The embedded line break makes the action label show on two lines.
        /// </summary>
        public const string NodeActionName = "Service\r\nConfiguration";
        #endregion
        #region Properties
        public string ConfigFile { get; private set; }
        public string ServiceName { get; private set; }
        public string ServiceVersion { get; private set; }
        public string ServiceFullName { get; private set; }
        public string Path { get; private set; }
        #endregion
        #region Constructors
        public ConfigFileControlNodeFactory(string serverName, string groupID, string adminUrl, string path, string svcName, string svcVersion, string svcFullName, string configFile)
            : base(serverName, groupID, adminUrl, path, svcName)
        {
            this.ServiceFullName = svcFullName;
            this.ServiceVersion = svcVersion;
            this.ConfigFile = configFile;
            // Only the file name part labels the node, so a config file at C:\Svc\app.config shows
            // as app.config.
            _nodeName = System.IO.Path.GetFileName(this.ConfigFile);
            _displayTitle = _nodeName;
            // Copies the base class's _svcName and _path into public properties so the viewer
            // control can read them.
            ServiceName = _svcName;
            Path = _path;
            _imageKeyNames = new ImageKeyNames("Host.paper_content_pencil_16", "Host.paper_content_pencil_16", "Host.paper_content_pencil_16");
        }
        #endregion
        #region Public Methods

        public override ControlNode GetControlNode()
        {
            return new ControlNode(ControlNodeType.ConfigFile, false, _serverName, _groupName, _adminUrl, _path, _svcName, _nodeName, _displayTitle, NodeActionName, n => GetDisplay(n), _imageKeyNames, null, n => GetContextMenu(n));
        }

        public override ContextMenuStrip GetContextMenu(ControlNode node)
        {
            ContextMenuStrip menu = new ContextMenuStrip();

            ToolStripMenuItem openWithEditor = new ToolStripMenuItem("Open with SvcConfig Editor", null, (sender, args) =>
            {
                if (node.IsEnabled)
                {
                    Utils.launchNewProcess(Utils.svcConfigEditorExe, ConfigFile);
                }
            });
            // The item is greyed out unless an editor executable is configured and exists on disk.
            // The click handler separately checks that the node is still enabled at the moment of
            // the click.
            openWithEditor.Enabled = !string.IsNullOrEmpty(Utils.svcConfigEditorExe) && File.Exists(Utils.svcConfigEditorExe);

            menu.Items.Add(openWithEditor);

            return menu;
        }

        public override NodeDisplay GetDisplay(ControlNode node)
        {

            // A new viewer is created on each call and filled from this factory's properties.
            ConfigurationFileViewerControl control = new ConfigurationFileViewerControl();
            control.DisplayDetails(this);

            return new NodeDisplay(node, 
                                    NodeActionName,
                                    "View/Edit the WCF Service's configuration file",
                                    Host.paper_content_pencil_48,
                                    control);
        }
        #endregion
    }
}
