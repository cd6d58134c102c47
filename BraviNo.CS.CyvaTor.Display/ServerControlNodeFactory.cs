/*
 * Builds the tree node that stands for a server machine and supplies its right-click menu. The
 * constructor stores the machine name and IP address, derives the node name and title as "name
 * (ip)", and uses one image key for all three image states. GetControlNode then packs these fields
 * with callbacks to GetDisplay and GetContextMenu. The menu checks once, while it is built,
 * whether the admin service is running, and enables either Start or Stop from that. Stopping uses
 * an elevated helper executable in Windows-service license modes when the service is installed,
 * and otherwise kills the admin host process if it reports this machine.
 */
using System;
using System.Windows.Forms;
using System.ServiceProcess;
using BraviNo.CS.CyvaTor.Display.Forms;
using BraviNo.CS.CyvaTor.ExecAsAdmin.Actions;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.Config;
using BraviNo.FS.CyvaTor.DynamicHosting;
using System.IO;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.Interfaces;
using BraviNo.FS.CyvaTor.Entities;
using System.Diagnostics;

namespace BraviNo.CS.CyvaTor.Display
{
    internal class ServerControlNodeFactory : ControlNodeFactory
    {
        public string MachineName { get; private set; }
        public string IPAddress { get; private set; }
        private Action<ControlNode, bool> ActionWhenSelected { get; set; }
        private const string NodeActionName = "Manage Server";

        #region constructor

        public ServerControlNodeFactory(string serverName, string ipAddress, Action<ControlNode, bool> actionWhenSelected = null)
            : base(serverName, Group.DefaultGroupID, "", "", "")
        {
            MachineName = serverName;
            ActionWhenSelected = actionWhenSelected;
            IPAddress = ipAddress;

            _nodeName = GetFormattedNodeName();
            _displayTitle = _nodeName;

            _imageKeyNames = new ImageKeyNames("Host.computer", "Host.computer", "Host.computer");
        }
        #endregion //constructor

        public override ControlNode GetControlNode()
        {
            // Display and menu are passed as lambdas, so they are built only when the node invokes
            // them, not when the node is created.
            return new ControlNode(ControlNodeType.Server,
                                                    false,
                                                    _serverName,
                                                    _groupName, _adminUrl, _path, _svcName,
                                                    _nodeName, _displayTitle, NodeActionName,
                                                     n => GetDisplay(n),
                                                     _imageKeyNames,
                                                     ActionWhenSelected,
                                                     n => GetContextMenu(n));
        }

        #region AssociatedActions
        public override ContextMenuStrip GetContextMenu(ControlNode node)
        {
            ContextMenuStrip ContextMenu = new ContextMenuStrip();


            //Add Group
            ToolStripMenuItem CreateGroupStripMenuItem = new ToolStripMenuItem("New Group",
                                       Host.folder__plus,
                                       (sender, args) =>
                                       {
                                           CreateGroupForm createGroupForm = new CreateGroupForm();
                                           // A group is created only on OK with a name the form
                                           // reports as valid; the modal form is disposed on every
                                           // path, since ShowDialog does not dispose it on close.
                                           if (createGroupForm.ShowDialog() == DialogResult.OK && createGroupForm.IsGroupNameValid)
                                           {
                                               HostingManager.Instance.CreateGroup(_serverName, createGroupForm.GroupName);
                                           }
                                           createGroupForm.Dispose();
                                       });

            ToolStripMenuItem StartInfoServiceStripMenuItem = new ToolStripMenuItem("Start Info service",
                                       Host.control,
                                       (sender, args) =>
                                       {
                                           HostingManager.Instance.LaunchCyvaTorProcess();

                                           // The launch is judged by re-checking the admin
                                           // service; failure surfaces as an exception thrown from
                                           // this click handler.
                                           if (!HostingManager.Instance.IsAdminSvcAllRunning())
                                           {
                                               throw new Exception("Unable to continue. Main host process did not start.");
                                           }
                                       });

            ToolStripMenuItem StopInfoServiceStripMenuItem = new ToolStripMenuItem("Stop Info service",
                                                                                Host.control_power,
                                                                                (sender, args) =>
                                                                                {
                                                                                    StopInfoServer();
                                                                                });

            // Exactly one of Start and Stop is enabled, from this single status check made while
            // the menu is built.
            bool isRunning = HostingManager.Instance.IsAdminSvcAllRunning();

            StopInfoServiceStripMenuItem.Enabled = isRunning;
            StartInfoServiceStripMenuItem.Enabled = !isRunning;
            ContextMenu.Items.AddRange(new ToolStripItem[] { CreateGroupStripMenuItem, StartInfoServiceStripMenuItem, StopInfoServiceStripMenuItem });
            return ContextMenu;
        }

        private void StopInfoServer()
        {
            //If windows service Mode
            if (HostingManager.Instance.License.Mode == LicenseMode.WindowsService ||
                HostingManager.Instance.License.Mode == LicenseMode.LegacyWindowsService ||
                HostingManager.Instance.License.Mode == LicenseMode.InstallWindowsService)
            {
                // In a service license mode without the service installed, control falls through
                // to the process-kill path below.
                if (WinServiceOps.isServiceInstalled(Constants.cyvaTorService))
                {
                    Logger.logInfo("Stopping windows service host");

                    //First stop the host service
                    string execAsAdminExe = Path.Combine(Utils.exePath, Constants.execAsAdminExe);

                    // Stopping a Windows service generally needs administrator rights, so the stop
                    // command is handed to the ExecAsAdmin helper instead of being run here.
                    ActionParameter actionParameter = new ActionParameter("WinServiceAction",
                            String.Format("stop {0}", Constants.cyvaTorService));

                    Logger.logInfo("Executing : " + actionParameter.FormattedCommand);
                    // Blocks until the helper exits, and the return then skips the process-kill
                    // path.
                    using (Process p = Process.Start(execAsAdminExe, actionParameter.FormattedCommand))
                        p.WaitForExit();
                    return;
                }
            }
            string machineName = System.Environment.MachineName;
            if (HostAdminSvcAllOps.isAdminSvcAllRunning())
            {
                IHostAdminAllOperations operations = HostAdminSvcAllOps.client(HostAdminSvcAllOps.url);
                ProcessEnvironment adminEnv = operations.GetAdminEnvironment();

                // The reported process ID only refers to a local process, so the kill happens only
                // when the admin host reports this machine's name.
                if (adminEnv.MachineName == machineName)
                {
                    // GetProcessById throws if no process has that ID, for example when the host
                    // exited after reporting.
                    using (Process p = Process.GetProcessById(adminEnv.ProcessID)) p.Kill();
                }
            }
        }

        public String GetFormattedNodeName()
        {
            return String.Format("{0} ({1})", MachineName, IPAddress);
        }
        #endregion //AssociatedActions

        /// <summary>
        /// Server nodes provide no display, so this always returns null.
        /// </summary>
        public override NodeDisplay GetDisplay(ControlNode n)
        {
            return null;
        }
    }
}
