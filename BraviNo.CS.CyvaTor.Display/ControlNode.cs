/*
 * Tree nodes that carry a hosted service's server, group, path and names, plus a set of named
 * builders that lazily create NodeDisplay panels and keep each non-null result in a per-name
 * cache. GetDisplay reads those displays and either returns the single panel's UI or wraps several
 * in a NodeDisplayControl. ShowAsEnabled sets the enabled flag, text colour and image keys (taken
 * from ImageKeyNames) on the node and recursively on every child. The context menu is not stored
 * but produced by a supplied factory whenever it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.CS.CyvaTor.Common;
using System.ServiceProcess;

namespace BraviNo.CS.CyvaTor.Display
{
    public class ImageKeyNames
    {
        /// <summary>
        /// The image that should be used when the node is in the default state
        /// </summary>
        public string ImageKey { get; private set; }
        /// <summary>
        /// The image that should be used when the node has been selected
        /// </summary>
        public string SelectedImageKey { get; private set; }
        /// <summary>
        /// The image that should be used when the node is considered disabled
        /// </summary>
        public string DisabledImageKey { get; private set; }

        public ImageKeyNames(string imgKey, string selectedImgKey, string disabledImgKey)
        {
            ImageKey = imgKey;
            SelectedImageKey = selectedImgKey;
            DisabledImageKey = disabledImgKey;
        }
    }

    public class ControlNode : TreeNode
    {
        /// <summary>
        /// Builders keyed by action name; a name appears at most once because RegisterNodeAction
        /// removes any earlier entry before adding.
        /// </summary>
        Dictionary<string, Func<ControlNode, NodeDisplay>> _nodeDisplayBuilders = new Dictionary<string, Func<ControlNode, NodeDisplay>>();
        /// <summary>
        /// Displays already built, under the same keys as the builders; an entry is dropped when
        /// its builder is replaced.
        /// </summary>
        Dictionary<string, NodeDisplay> _nodeDisplayCache = new Dictionary<string, NodeDisplay>();

        /// <summary>
        /// Each enumeration is a fresh pass over the builders, so repeated reads (as GetDisplay
        /// does three times) reuse cached displays rather than rebuilding them.
        /// </summary>
        private IEnumerable<NodeDisplay> NodeDisplayActions 
        { 
            get 
            {
                foreach (var kvp in _nodeDisplayBuilders)
                {
                    NodeDisplay ui = null;
                    // A builder that returned null is not cached, so it is called again on the
                    // next pass and null is yielded again, still counting toward the number of
                    // displays.
                    if (!_nodeDisplayCache.TryGetValue(kvp.Key, out ui))
                    {
                        var nodeDisplay = kvp.Value(this);
                        if (nodeDisplay != null)
                        {
                            _nodeDisplayCache[kvp.Key] = nodeDisplay;
                            ui = nodeDisplay;
                        }
                    }
                    yield return ui;
                }
            }
        }

        #region Public Properties

        public bool IsEnabled { get; private set; }
        public Action<ControlNode, bool> ActionOnSelected { get; private set; }
        public string ServerName { get; private set; }
        public string GroupName { get; private set; }
        public string LoadedFromPath { get; private set; }
        public string ServiceName { get; private set; }
        public string DisplayTitle { get; private set; }
        public string ServiceAdminUrl { get; private set; }
		public bool IsLabelEditable { get; private set; }
        public ImageKeyNames ImageKeyNames { get; private set; }
        public ControlNodeType ControlNodeType { get; private set; }

        private Func<ControlNode, ContextMenuStrip> _createCtx { get; set; }
        public override System.Windows.Forms.ContextMenuStrip ContextMenuStrip
        {
            // Every read calls the factory given to the constructor, so the menu is built from the
            // node's state at that moment.
            get { return _createCtx(this); }
            // Assignment always throws; the menu can only come from the factory.
            set { throw new Exception("setting the context menu is not allowed."); }
        }
        #endregion

        public ControlNode(ControlNodeType type,
            bool isLabelEditable, string serverName, 
            string groupName, string adminUrl, 
            string path, string svcName, string name, 
            string displayTitle, string nodeActionName,
            Func<ControlNode, NodeDisplay> createNodeAction,
            ImageKeyNames imageKeys, Action<ControlNode, bool> actionOnSelected, 
            Func<ControlNode, System.Windows.Forms.ContextMenuStrip> createContextMenuStrip)
        {
			IsLabelEditable = isLabelEditable;
            ControlNodeType = type;
			ServerName = serverName;
            GroupName = groupName;
            ServiceAdminUrl = adminUrl;
            LoadedFromPath = path;
            ServiceName = svcName;
            DisplayTitle = displayTitle;
            // Name and Text both take the name argument; displayTitle is kept separately and is
            // not used as the label.
            Name = name;
            Text = name;
            _createCtx = createContextMenuStrip;
            ImageKeyNames = imageKeys;
            ActionOnSelected = actionOnSelected;
            // Applies the enabled colour and images at once, which reads ImageKeyNames, so
            // imageKeys must be set before this line; no children exist yet, so only this node
            // changes.
            ShowAsEnabled(true);

            // With no builder given, the node has no display until RegisterNodeAction adds one.
            if(createNodeAction != null)
            {
                _nodeDisplayBuilders.Add(nodeActionName, createNodeAction);
            }
        }

        /// <summary>
        /// Sets the colour and the normal and selected image keys for the given state, then
        /// recurses through ShowAsEnabled on each child; every child must be a ControlNode or the
        /// cast throws.
        /// </summary>
        private void ToggleChildNodes(bool isEnabled, ControlNode thisNode)
        {
            thisNode.ForeColor = isEnabled ?
                SystemColors.ControlText :
                SystemColors.GrayText;

            thisNode.ImageKey = isEnabled ?
                thisNode.ImageKeyNames.ImageKey :
                thisNode.ImageKeyNames.DisabledImageKey;

            // A disabled node shows the disabled image both normally and when selected.
            thisNode.SelectedImageKey = isEnabled ?
                ImageKeyNames.SelectedImageKey :
                ImageKeyNames.DisabledImageKey;

            for (int x = 0; x < thisNode.Nodes.Count; x++)
            {
                var childNode = (ControlNode)thisNode.Nodes[x];
                childNode.ShowAsEnabled(isEnabled);
            }
        }

        public void ShowAsEnabled(bool isEnabled)
        {
            IsEnabled = isEnabled;
            ToggleChildNodes(isEnabled, this);
        }

        /// <summary>
        /// Depth-first search starting with tn itself, returning the first ControlNode the
        /// predicate accepts or null; it ignores this node, and children of other TreeNode types
        /// are skipped along with their subtrees.
        /// </summary>
        public ControlNode FindChildControlNode(ControlNode tn, Func<ControlNode, bool> predicate)
        {
            if (tn == null) return null;
            else if (predicate(tn))
            {
                return tn;
            }
            else
            {
                foreach (var node in tn.Nodes)
                {
                    var cNode = node as ControlNode;
                    if (cNode == null) continue;

                    // A child that fails here is tested once more when the recursive call starts
                    // with it.
                    if (predicate(cNode))
                    {
                        return cNode;
                    }
                    else
                    {
                        var cResultNode = FindChildControlNode(cNode, predicate);
                        if (cResultNode != null)
                        {
                            return cResultNode;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The node and every node beneath it (a group's services and theirs) now belong to the
        /// group of that name.
        /// </summary>
        internal void ChangeGroupName(string newGroupName)
        {
            GroupName = newGroupName;
            foreach (var child in Nodes.OfType<ControlNode>()) child.ChangeGroupName(newGroupName);
        }

        /// <summary>
        /// Returns a NodeDisplayControl holding every non-null display when more than one builder
        /// is registered, the sole display's UI when there is one, and null when there are none or
        /// the sole builder yields null. For example, with two builders of which one yields null,
        /// the count is 2 and the container holds one item.
        /// </summary>
        public System.Windows.Forms.UserControl GetDisplay()
        {
            var hasMultipleDisplayItems = NodeDisplayActions.Count() > 1;
            if(hasMultipleDisplayItems)
            {
                var container = new BraviNo.CS.CyvaTor.Display.Controls.NodeDisplayControl();
                foreach (var nda in NodeDisplayActions)
                {
                    if(nda != null) container.AddItem(nda);
                }
                // The first display in builder order is preselected; it may be null if that
                // builder returned nothing.
                container.SelectDisplay(NodeDisplayActions.FirstOrDefault());
                return container;
            }
            else if(NodeDisplayActions.Count() == 1)
            {
                var displayItem = NodeDisplayActions.FirstOrDefault();
                if(displayItem == null) return null;
                return displayItem.UI;
            }

            return null;
        }

        /// <summary>
        /// You can register node click actions to existing tree nodes.  
        /// Make sure to register the nodes at the RIGHT time to ensure 
        /// that the child nodes exist as part of the context tree node.
        /// </summary>
        public void RegisterNodeAction(
            string nodeActionName,
            Func<ControlNode, NodeDisplay> nodeBuilder)
        {
            if(nodeBuilder != null)
            {
                // Replacing a builder also clears its cached display so the new builder runs on
                // the next read; a null builder is ignored and leaves any existing one in place.
                if(_nodeDisplayBuilders.ContainsKey(nodeActionName))
                {
                    _nodeDisplayBuilders.Remove(nodeActionName);
                    _nodeDisplayCache.Remove(nodeActionName);
                }
                _nodeDisplayBuilders.Add(nodeActionName, nodeBuilder);
            }
        }
    }
}
