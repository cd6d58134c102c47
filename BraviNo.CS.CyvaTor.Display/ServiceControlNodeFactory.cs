/*
 * Builds the tree node for one hosted service, with a config-file child and an endpoints child,
 * and supplies its display and context menu. GetControlNode hands the node GetDisplay and
 * GetContextMenu as callbacks, so both run later against whichever node is passed in. The Open,
 * Close and Terminate items look the service up again by full name at the admin URL and report a
 * state change through HostingManager, while the menu's Opening handler re-reads the live state
 * each time to decide which items are enabled.
 */
namespace BraviNo.CS.CyvaTor.Display
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using BraviNo.FS.CyvaTor.DataAccess;
    using BraviNo.FS.CyvaTor.Entities;
    using Host = BraviNo.CS.CyvaTor.Administration.Properties.Resources;
    using BraviNo.FS.CyvaTor.DynamicHosting;

    internal class ServiceControlNodeFactory : ControlNodeFactory
    {
        public ServiceDetails ServiceDetails { get; private set; }
        public Action<ControlNode, bool> _actionWhenSelected { get; private set; }
        /// <summary>
        /// The node is built with this action name and GetDisplay returns its NodeDisplay under the
        /// same name, so both places must keep using this one constant.
        /// </summary>
        private const string NodeActionName = "Service\r\nInformation  ";

        public ServiceControlNodeFactory(string serverName, string groupID, string adminUrl, string path, string svcName, ServiceDetails details, Action<ControlNode, bool> actionWhenSelected)
            : base(serverName, groupID, adminUrl, path, svcName)
        {
            ServiceDetails = details;
            _actionWhenSelected = actionWhenSelected;
            // Name and version joined by a space, for example "Orders" and "1.2" give "Orders
            // 1.2"; the same text is used as the display title.
            _nodeName = GetFormattedNodeName(details.ServiceName, details.ServiceVersion);
            _displayTitle = _nodeName;
            _imageKeyNames = new ImageKeyNames("Host.folder_web", "Host.folder_web", "Host.folder_web");
        }

        public override ControlNode GetControlNode()
        {
            // GetDisplay and GetContextMenu are wrapped in lambdas, so they run only when the node
            // asks for them, not while it is being built.
            var svcNode = new ControlNode(ControlNodeType.Service, false, _serverName, _groupName, _adminUrl, _path, _svcName, _nodeName, _displayTitle, NodeActionName, n => GetDisplay(n), _imageKeyNames, _actionWhenSelected, n => GetContextMenu(n));
            // Children are created after the parent so the config-file display action can be
            // registered on this service node.
            var childrenNodes = this.CreateFromServiceDetails(svcNode);
            svcNode.Nodes.AddRange(childrenNodes.ToArray());
            return svcNode;
        }

        private IEnumerable<ControlNode> CreateFromServiceDetails(ControlNode svcNode)
        {
            var cfgNodeFactory = new ConfigFileControlNodeFactory(_serverName, _groupName, _adminUrl, _path, _svcName, this.ServiceDetails.ServiceVersion, this.ServiceDetails.ServiceFullName, this.ServiceDetails.ConfigFile);
            var cfgNode = cfgNodeFactory.GetControlNode();
            // The action is registered under the display's name.
            svcNode.RegisterNodeAction(ConfigFileControlNodeFactory.NodeActionName, cfgNodeFactory.GetDisplay);
            // The second child lists the endpoints from the ServiceDetails captured at
            // construction.
            var endpointsCollectionNode = new ServiceEndpointsControlNodeFactory(_serverName, _groupName, _adminUrl, _path, _svcName, this.ServiceDetails.Endpoints).GetControlNode();
            return new List<ControlNode> { cfgNode, endpointsCollectionNode };
        }

        public override ContextMenuStrip GetContextMenu(ControlNode node)
        {
            var cms = new ContextMenuStrip();
            // Each handler fetches fresh details by full name instead of trusting the captured
            // ServiceDetails; First throws if the service is no longer listed, and the old
            // HostState is passed along with the new one.
            var startItem = new ToolStripMenuItem("Open", Host.control, (sender, args) =>
            {
                var client = HostingManager.Instance.AdminClient;
                var uri = new Uri(_adminUrl);
                var details = client.GetDetails(uri).First(d => d.ServiceFullName == this.ServiceDetails.ServiceFullName);
                client.Start(uri, details.ServiceName);
                node.ShowAsEnabled(true);
                HostingManager.Instance.OnHostStateChanged(sender, details, details.HostState, HostState.Running);
            });
            var stopItem = new ToolStripMenuItem("Close", Host.control_stop_square, (sender, args) =>
            {
                var client = HostingManager.Instance.AdminClient;
                var uri = new Uri(_adminUrl);
                var details = client.GetDetails(uri).First(d => d.ServiceFullName == this.ServiceDetails.ServiceFullName);
                client.Stop(uri, details.ServiceName);
                node.ShowAsEnabled(true);
                HostingManager.Instance.OnHostStateChanged(sender, details, details.HostState, HostState.Stopped);
            });
            var abortItem = new ToolStripMenuItem("Terminate", Host.control_power, (sender, args) =>
            {
                // Terminate kills at the admin URL through a separate client, then looks the
                // service up with FirstOrDefault; if it is no longer listed, the node is still
                // greyed out but no state change is raised.
                var client = HostAdminSvcAllOps.client(HostAdminSvcAllOps.url);
                var uri = new Uri(_adminUrl);
                client.Kill(uri);
                var details = client.GetDetails(uri).FirstOrDefault(d => d.ServiceFullName == this.ServiceDetails.ServiceFullName);
                node.ShowAsEnabled(false);
                if(details != null)
                {
                    HostingManager.Instance.OnHostStateChanged(sender, details, details.HostState, HostState.Aborted);
                }
            });
            var groupName = node.GroupName;
            // Deferred query, run again by each Count() call and by the foreach below.
            var otherGroups = HostingManager.Instance.Groups.Where(g2 => g2.Name != groupName);
            var moveToMenuItem = new ToolStripMenuItem("Move to group");
            if (otherGroups != null && otherGroups.Count() > 0)
            {
                foreach (var group in otherGroups)
                {
                    // The name is copied to a local so each menu item's lambda keeps the group it
                    // was built for.
                    var otherGroupName = group.Name;
                    // Arguments are target group, current group, service name and load path.
                    var item = new ToolStripMenuItem(otherGroupName, null, (obj, args) => HostingManager.Instance.MoveServiceToGroup(otherGroupName, groupName, node.ServiceName, node.LoadedFromPath));
                    moveToMenuItem.DropDownItems.Add(item);
                }
            }
            moveToMenuItem.Enabled = otherGroups != null && otherGroups.Count() > 0;
            // Initial states come from the node's enabled flag; the Opening handler replaces them
            // before the menu is shown.
            startItem.Enabled = !node.IsEnabled;
            stopItem.Enabled = !startItem.Enabled;
            var exploreItem = new ToolStripMenuItem("Explore path", Host.folder_horizontal_open, (obj, args) => System.Diagnostics.Process.Start("explorer.exe", this._path));
            cms.Opening += (sender, cancelargs) =>
                               {
                                   try
                                   {
                                       // First throws when no hosted service matches the full
                                       // name, which lands in the catch below just as an
                                       // unreachable host does.
                                       var details = HostingManager.Instance.AdminClient.GetDetails(new Uri(_adminUrl)).First(d => ServiceDetails.ServiceFullName == d.ServiceFullName);
                                       // Open (still opening) counts as running, so a service
                                       // still starting can be closed or terminated but not opened
                                       // again.
                                       var hasRunning = details.HostState == HostState.Opened || details.HostState == HostState.Open;
                                       stopItem.Enabled = hasRunning;
                                       startItem.Enabled = !stopItem.Enabled;
                                       abortItem.Enabled = stopItem.Enabled;
                                   }
                                   catch (Exception ex)
                                   {
                                       Logger.logWarn("The main host process is unavailable! " + ex.Message);
                                       startItem.Enabled = false;
                                       stopItem.Enabled = false;
                                       abortItem.Enabled = false;
                                   }
                               };
            cms.Items.AddRange(new ToolStripItem[] { startItem, stopItem, abortItem, exploreItem, moveToMenuItem });
            return cms;
        }

        public static string GetFormattedNodeName(string svcName, string svcVersion)
        {
            return string.Format("{0} {1}", svcName, svcVersion);
        }

        public override NodeDisplay GetDisplay(ControlNode node)
        {
            // Lookup by name, version and path; a null result means the service is not hosted, so
            // there is nothing to display.
            var details = HostingManager.Instance.GetHostedService(ServiceDetails.ServiceName, ServiceDetails.ServiceVersion, ServiceDetails.Path);
            if (details == null)
            {
                return null;
            }
            var ctrl = new ServiceInfoControl();
            ctrl.DisplayDetails(details.ServiceDetails, node);
            return new NodeDisplay(node, NodeActionName, "Service Information", Host.website1, ctrl);
        }
    }
}
