/*
 * Builds the Endpoints branch of a service's tree. It creates a parent node with no menu or
 * display of its own and one child node per endpoint. Each child comes from
 * ServiceEndpointControlNodeFactory and gets the same server, group, admin URL, path and service
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using BraviNo.FS.CyvaTor.Entities;

namespace BraviNo.CS.CyvaTor.Display
{
    public class ServiceEndpointsControlNodeFactory : ControlNodeFactory
    {
        #region Private Vars
        private const string NodeActionName = "Manage Endpoints";
        #endregion
        #region Public Properties
        public IEnumerable<EndPoint> ServiceEndpoints { get; private set; }
        #endregion
        #region Constructors
        public ServiceEndpointsControlNodeFactory(string serverName, string groupID, string adminUrl, string path,  string svcName, IEnumerable<EndPoint> endpoints)
            : base(serverName, groupID, adminUrl, path, svcName)
        {
            ServiceEndpoints = endpoints;
            _nodeName = "Endpoints";
            // The title counts the endpoints; a service named Orders with three endpoints gets
            // "Orders has 3 endpoint(s)". Endpoints must not be null here.
            _displayTitle = string.Format("{0} has {1} endpoint(s)", _svcName, ServiceEndpoints.Count());
            _imageKeyNames = new ImageKeyNames("Host.drive_globe", "Host.drive_globe", "Host.drive_globe");
        }
        #endregion
        #region Public Methods
        public override ControlNode GetControlNode()
        {
            ControlNode controlNode = new ControlNode(ControlNodeType.Endpoints, false, _serverName, _groupName, _adminUrl, _path, _svcName, _nodeName, _displayTitle, NodeActionName, n => GetDisplay(n), _imageKeyNames, null, n => GetContextMenu(n));

            List<ControlNode> childNodes = new List<ControlNode>();

            foreach(BraviNo.FS.CyvaTor.Entities.EndPoint endpoint in ServiceEndpoints)
            {
                // Each endpoint gets its own factory, which builds that endpoint's node
                // immediately.
                ControlNode node = new ServiceEndpointControlNodeFactory(_serverName, _groupName, _adminUrl, _path, _svcName, endpoint).GetControlNode();
                childNodes.Add(node);
            }

            // Children are collected first and then attached in a single AddRange call.
            controlNode.Nodes.AddRange(childNodes.ToArray());

            return controlNode;
        }

        /// <summary>
        /// This node offers no menu and no detail panel of its own; its content is the child
        /// endpoint nodes.
        /// </summary>
        public override ContextMenuStrip GetContextMenu(ControlNode node)
        {
            return null;
        }

        public override NodeDisplay GetDisplay(ControlNode n)
        {
            return null;
        }
        #endregion
    }
}
