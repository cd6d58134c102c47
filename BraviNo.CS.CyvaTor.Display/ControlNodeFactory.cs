/*
 * Base class for the tree's node builders. The constructor stores the server, group, admin URL,
 * path and service name, and each subclass then produces the node itself, a context menu for it
 * and a display for it.
 */
using System.Windows.Forms;

namespace BraviNo.CS.CyvaTor.Display
{
    /// <summary>
    /// Holds a tree node's identity; each subclass builds its node, context menu and display.
    /// </summary>
    public abstract class ControlNodeFactory
    {
        protected string _serverName;
        protected string _groupName;
        protected string _adminUrl;
        protected string _path;
        protected string _svcName;
        protected string _nodeName;
        protected string _displayTitle;
        protected ImageKeyNames _imageKeyNames;

        /// <summary>
        /// Only the five identity fields are set here. _nodeName, _displayTitle and _imageKeyNames
        /// stay null until a subclass assigns them.
        /// </summary>
        protected ControlNodeFactory(string serverName, string groupName, string adminUrl, string path, string svcName)
        {
            _serverName = serverName;
            _groupName = groupName;
            _adminUrl = adminUrl;
            _path = path;
            _svcName = svcName;
        }

        public abstract ControlNode GetControlNode();
        public abstract ContextMenuStrip GetContextMenu(ControlNode node);
        public abstract NodeDisplay GetDisplay(ControlNode node);
    }
}
