/*
 * Builds the tree node for a service group and its right-click menu, whose actions change the
 * shared HostingManager.Instance state rather than the node itself. Remove opens a dialog that
 * either terminates the group's services or moves them to another group before deleting the group.
 * Merge offers one entry per other group, and Rename starts in-place editing of the node label.
 * Each action finds the group by the name taken from the node when the menu is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using BraviNo.FS.CyvaTor.Interfaces;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Plugins;

namespace BraviNo.CS.CyvaTor.Display
{
    class GroupControlNodeFactory : ControlNodeFactory
    {
        #region Private Vars
        private const string NodeActionName = "Manage Group";
        #endregion
        #region Public Properties
        public string Name { get; private set; }

        /// <summary>
        /// Optional callback handed to the node as its selection action; it is null when the caller
        /// passes none.
        /// </summary>
        private Action<ControlNode, bool> ActionWhenSelected { get; set; }
        #endregion
        #region Constructors
        public GroupControlNodeFactory(string serverName, string groupName, Action<ControlNode, bool> actionWhenSelected = null)
            : base(serverName, groupName, string.Empty, string.Empty, string.Empty)
        {
            Name = groupName;
            ActionWhenSelected = actionWhenSelected;
            _nodeName = GetFormattedNodeName();
            _displayTitle = _nodeName;
            _imageKeyNames = new ImageKeyNames("Host.folder", "Host.folder", "Host.folder");
        }
        #endregion
        #region Public Methods
        public override ControlNode GetControlNode()
        {
            return new ControlNode(ControlNodeType.Group, true, _serverName, _groupName, _adminUrl, _path, _svcName, _nodeName, _displayTitle, NodeActionName, n => GetDisplay(n), _imageKeyNames, ActionWhenSelected, n => GetContextMenu(n));
        }

        public override ContextMenuStrip GetContextMenu(ControlNode node)
        {
            ContextMenuStrip menu = new ContextMenuStrip();

            // Captured once so every handler below refers to the group the menu was opened for.
            string groupName = node.GroupName;

            ToolStripMenuItem removeGrp = new ToolStripMenuItem("Remove", Host.minus_circle, (sender, args) =>
                {
                    // First throws if no group with this name exists, so the group must still be
                    // present when Remove is clicked.
                    BraviNo.CS.CyvaTor.Display.Forms.RemoveGroupForm gf = new BraviNo.CS.CyvaTor.Display.Forms.RemoveGroupForm(HostingManager.Instance.Groups.First(g => g.Name == groupName));
                    if (gf.ShowDialog() == DialogResult.OK)
                    {
                        if (gf.IsRemoveGroupAndTerminate)
                        {
                            // For terminate, the group is removed first. Each of its services is
                            // then looked up by name, version and path and killed through its host
                            // admin URL.
                            Group groupToRemove = HostingManager.Instance.RemoveGroup(groupName);
                            if (groupToRemove != null)
                            {
                                foreach (GroupServiceItem gsi in groupToRemove.Services)
                                {
                                    BraviNo.FS.CyvaTor.Entities.HostedServiceDetails details = HostingManager.Instance.GetHostedService(gsi.Name, gsi.Version, gsi.Path);
                                    HostingManager.Instance.AdminClient.Kill(new Uri(details.HostAdminUrl));
                                }
                            }
                        }
                        if (gf.IsRemoveGroupAndMove)
                        {
                            // Services are moved before the group is removed. MergeGroups finds
                            // the source group by name and would get null once the group is gone.
                            MergeGroups(groupName, gf.DestinationGroupName);
                            HostingManager.Instance.RemoveGroup(groupName);
                        }

                        node.Expand();
                    }
                });

            IEnumerable<Group> otherGroups = HostingManager.Instance.Groups.Where(g2 => g2.Name != groupName);
            ToolStripMenuItem mergeGrp = new ToolStripMenuItem("Merge to...");
            bool hasGroups = otherGroups != null && otherGroups.Count() > 0;
            if (hasGroups)
            {
                foreach (Group g in otherGroups)
                {
                    // The name is copied when the menu is built, so each submenu entry merges into
                    // the group named in its label.
                    string otherGroupName = g.Name;
                    ToolStripMenuItem mergegrpto = new ToolStripMenuItem(string.Format("Merge to {0} group", otherGroupName), null, (obj, args) =>
                    {
                        MergeGroups(groupName, otherGroupName);
                    });
                    mergeGrp.DropDownItems.Add(mergegrpto);
                }
            }

            bool groupContainsServices = HostingManager.Instance.Groups.First(g2 => g2.Name == groupName).Services.Count() > 0;
            // Merging is offered only when another group exists to receive services and this group
            // has at least one service to move.
            mergeGrp.Enabled = hasGroups && groupContainsServices;

            ToolStripMenuItem renameGrp = new ToolStripMenuItem("Rename", null, (sender, args) =>
                {
                    if (!node.IsEditing)
                    {
                        node.BeginEdit();
                    }
                });
            // The default group cannot be renamed.
            renameGrp.Enabled = groupName != Group.DefaultGroupID;
            menu.Items.AddRange(new ToolStripItem[] { removeGrp, mergeGrp, renameGrp });

            return menu;
        }

        /// <summary>
        /// Moves each service of the named source group into toGroup, one at a time, through
        /// HostingManager. The source group must exist, or fromGroup is null. The loop runs over a
        /// copy, so changes to the group's service list during the moves do not affect it.
        /// </summary>
        static void MergeGroups(string fromGroupName, string toGroup)
        {
            Group fromGroup = HostingManager.Instance.Groups.FirstOrDefault(g2 => g2.Name == fromGroupName);
            GroupServiceItem[] itemsToMove = fromGroup.Services.ToArray();
            foreach (GroupServiceItem gsi in itemsToMove)
            {
                HostingManager.Instance.MoveServiceToGroup(toGroup, fromGroup.Name, gsi.Name, gsi.Path);
            }
        }

        public string GetFormattedNodeName()
        {
            return this.Name;
        }

        public override NodeDisplay GetDisplay(ControlNode node)
        {
            // Group nodes have no detail panel, so no display is produced.
            return null;
        }
        #endregion
    }
}
