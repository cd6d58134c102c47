/*
 * Makes the tree leaf for one endpoint of a hosted service, labelled from the endpoint's address,
 * name and binding type. GetControlNode wraps the class's own GetDisplay and GetContextMenu as the
 * node's callbacks; both return null, so callers must cope with getting nothing back.
 */
using System.Windows.Forms;
using BraviNo.FS.CyvaTor.Entities;
using Host = BraviNo.CS.CyvaTor.Administration.Properties.Resources;

namespace BraviNo.CS.CyvaTor.Display
{
    /// <summary>
    /// Builds a leaf node for a single endpoint; it offers no context menu and no display.
    /// </summary>
    public class ServiceEndpointControlNodeFactory : ControlNodeFactory
    {
        public EndPoint ServiceEndpoint { get; private set; }
        private const string NodeActionName = "Manage Endpoint";

        public ServiceEndpointControlNodeFactory(string serverName, string groupID, string adminUrl, string path, string svcName, EndPoint endpoint)
            : base(serverName, groupID, adminUrl, path, svcName)
        {
            this.ServiceEndpoint = endpoint;
            // For an address "A", name "N" and binding "B", the label is "A, name:N binding:B";
            // the display title reuses it.
            _nodeName = string.Format("{0}, name:{1} binding:{2}", endpoint.Address, endpoint.Name, endpoint.BindingTypeName);
            _displayTitle = _nodeName;
            // The same image key is given for all three image slots, so the icon does not change
            // with node state.
            _imageKeyNames = new ImageKeyNames("Host.block_small", "Host.block_small", "Host.block_small");
        }

        public override ControlNode GetControlNode()
        {
            // A null selection action is passed, so selecting an endpoint node triggers nothing.
            return new ControlNode(ControlNodeType.Endpoint, false, _serverName, _groupName, _adminUrl, _path, _svcName, _nodeName, _displayTitle, NodeActionName,
                n => GetDisplay(n), this._imageKeyNames, null, n => this.GetContextMenu(n));
        }

        public override ContextMenuStrip GetContextMenu(ControlNode node)
        {
            return null;
        }

        public override NodeDisplay GetDisplay(ControlNode n)
        {
            return null;
        }
    }
}
