/*
 * Keeps one shared model of the local server, its groups and their services, and mirrors it in a
 * tree of ControlNode objects while passing changes on to the hosting admin service.
 * CreateLocalMachineServerNode builds the server and the default group node, and the group and
 * service methods then search and edit that tree. AddService inserts nodes through the UI context
 * given to CaptureSynchContext. Group and service changes update the ServerProject model and the
 * tree, and moves and renames are also sent through AdminClient. LaunchCyvaTorProcess needs
 * VerifyLicense to have run first, because starting the host reads License.
 */
using System;
using System.ServiceProcess;
using System.Collections.Generic;
using System.Linq;
using BraviNo.CS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.DynamicHosting;
using BraviNo.FS.CyvaTor.Interfaces;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Config;
using System.Diagnostics;
using System.Configuration;
using System.IO;
using System.Threading;
using BraviNo.CS.CyvaTor.ExecAsAdmin;
using BraviNo.CS.CyvaTor.ExecAsAdmin.Actions;
using System.Windows.Forms;
using System.Drawing;
using BraviNo.FS.CyvaTor.Plugins;
using System.Text.RegularExpressions;

namespace BraviNo.CS.CyvaTor.Display
{
	public class HostingManager
	{
		#region Singleton
		/// <summary>
		/// Shared lock object, so the first callers of Instance create exactly one HostingManager
		/// between them.
		/// </summary>
		static object key = new object();
		static HostingManager _inst = null;
		public static HostingManager Instance
		{
			get
			{
				lock (key)
				{
					if (_inst == null)
					{
						lock (key)
						{
							_inst = new HostingManager();
						}
					}
				}
				return _inst;
			}
		}
		#endregion

		public delegate void HostStateChange(object sender, HostStateChangeEventArgs args);
		public event HostStateChange _HostStateChanged;
		public void OnHostStateChanged(object sender, ServiceDetails svc, HostState prev, HostState newState)
		{
			// The event args carry the service and both states, so handlers can compare the old
			// state with the new one.
			if (_HostStateChanged != null) _HostStateChanged(sender, new HostStateChangeEventArgs(svc, prev, newState));
		}

		public IBraviNoLicense License { get; private set; }

		public Readonly<WindowsFormsSynchronizationContext> UIContext { get; private set; }

		public ControlNode ServerNode { get; private set; }

		ServerProject ServerProject { get; set; }

		public IEnumerable<Group> Groups
		{
			get
			{
				return (ServerProject.Server.Groups);
			}
		}
		public bool A_ServiceIsHosted
		{
			get
			{
				// True as soon as any group holds a non-null service item; empty groups and null
				// entries count for nothing.
				return (from g in Groups
						from gsi in g.Services
						where gsi != null
						select gsi).Count() > 0;
			}
		}

		public IHostAdminAll AdminClient
		{
			get
			{
				// Builds a new admin client from the configured URL on every access, so callers
				// that need several calls may store it in a local.
				return (HostAdminSvcAllOps.client(HostAdminSvcAllOps.url));
			}
		}

        public Dictionary<string, List<NodeUIPlugin>> UIPlugins { get; private set; }

        public Dictionary<string, List<NodeUIPlugin>> UIPluginsEnabled
        {
            get
            {
                // A new dictionary is built on each read, so changes made to the result never
                // reach UIPlugins.
                Dictionary<string, List<NodeUIPlugin>> plugins = new Dictionary<string, List<NodeUIPlugin>>();
                foreach (var plc in UIPlugins)
                {
                    // A manifest counts as enabled when at least one of its plugins is enabled,
                    // and then only its enabled plugins are kept.
                    if (plc.Value.FirstOrDefault(i => i.IsEnabled) != null) plugins.Add(plc.Key, plc.Value.Where(i => i.IsEnabled).ToList());
                }
                return plugins;
            }
        }

		HostingManager()
		{
			ServerProject = new ServerProject();
			UIContext = new Readonly<WindowsFormsSynchronizationContext>();
            // Manifests are read once here, so plugins added later are not seen until the process
            // restarts.
            UIPlugins = GetValidUIPlugins();
		}

		public IBraviNoLicense VerifyLicense()
		{
			// The first call validates the license file and caches it. Later calls return the
			// cached license without checking the file again.
			if (License == null)
			{
				var licenseFile = LicenseOps.checkLicense(Utils.exePath);
				var val = LicenseOps.validateLicense(licenseFile);
				// The new license is stored even when validation reports an error; the error is
				// only logged.
				License = val.NewLicense;
				if (val.HasError)
				{
					Logger.logError(val.ValidationError);
				}
				LicenseOps.validateUsage(License);
				return (val.NewLicense);
			}
			return (License);
		}

        public Dictionary<string, List<NodeUIPlugin>> GetValidUIPlugins()
		{
			PluginManifestOps.checkPluginsBasePath();
			return (PluginManifestOps.getValidUIPlugins());
		}

		internal void TerminateServiceHostsByPID()
		{
			// Collects every wcfhost and wcfhost4 process found on this machine, together with
			// those reported by ProcessesRunning, and passes their ids to the admin service to be
			// killed.
			var pidsLst = Process.GetProcessesByName("wcfhost").Concat(Process.GetProcessesByName("wcfhost4"))
				.Concat(Stubs.StandIns.ProcessesRunning("wcfhost.exe", "wcfhost4.exe"));
			var pids = (from p in pidsLst
						select p.Id).ToArray();
			AdminClient.KillByPID(pids);
		}

		public LoadResult LoadDir(string groupName, string path, SearchOption option)
		{
			return (AdminClient.LoadDir(groupName, path, option));
		}

		public void CreateLocalMachineServerNode()
		{
			// Replaces any earlier server in the project. The first group of the new server is
			// renamed to the default group id and gets its own tree node. Group.First throws if
			// the server starts with no groups.
			var Serv = new Server();
			ServerProject.Server = Serv;
			var factory = new ServerControlNodeFactory(Serv.Name, Serv.IPAddress);
			var serverNode = factory.GetControlNode();
			ServerNode = serverNode;
			var grp = Serv.Groups.First();
			grp.Name = Group.DefaultGroupID;
			var grpFactory = new GroupControlNodeFactory(Serv.Name, grp.Name);
			var grpNode = grpFactory.GetControlNode();
			ServerNode.Nodes.Add(grpNode);
		}

		public bool IsAdminSvcAllRunning()
		{
			// Each time the admin service is found running, the client is set up again with the
			// configured database provider and the CyvaTorDB connection string.
			var retVal = HostAdminSvcAllOps.isAdminSvcAllRunning();
			if (retVal)
			{
				var adminClient = HostAdminSvcAllOps.client(HostAdminSvcAllOps.url);
				adminClient.Setup(ConfigurationManager.AppSettings["dbProvider"], ConfigurationManager.ConnectionStrings["CyvaTorDB"].ConnectionString);
			}
			return (retVal);
		}

		public void LaunchCyvaTorProcess()
		{
			// When the admin service is not running, the host is started and then polled four
			// times (i = 0 to 3) at 3-second intervals, so it waits up to about 12 seconds. If the
			// service never answers, the method returns without an error.
			if (!IsAdminSvcAllRunning())
			{
				var cmdLine = SystemArgs.ToCommandLine();
				StartMainServiceHost(cmdLine);

				for (int i = 0; i <= 3; i++)
				{
					System.Threading.Thread.Sleep(3000);
					if (IsAdminSvcAllRunning())
					{
						var adminClient = HostAdminSvcAllOps.client(HostAdminSvcAllOps.url);
						adminClient.Setup(ConfigurationManager.AppSettings["dbProvider"], ConfigurationManager.ConnectionStrings["CyvaTorDB"].ConnectionString);
						return;
					}
				}
			}
		}

		private void StartMainServiceHost(string args)
		{
			// License must already be set by VerifyLicense, or this line throws. Only Enterprise,
			// Developer and TimeRestricted licenses can use the installed Windows service.
			if (License.Mode == LicenseMode.Enterprise || License.Mode == LicenseMode.Developer || License.Mode == LicenseMode.TimeRestricted)
			{
				if (WinServiceOps.isServiceInstalled(Constants.cyvaTorService))
				{
					Logger.logInfo("Starting Windows Service Host");
					var execAsAdmin = Path.Combine(Utils.exePath, Constants.execAsAdminExe);
					// The service is started through the elevated helper executable, and the
					// method waits up to 15 seconds for the helper to exit before checking the
					// service status.
					var cmdLine = new ActionParameter("WinServiceAction", String.Format("start {0}", Constants.cyvaTorService));
					Logger.logInfo("Executing : " + cmdLine.FormattedCommand);
					var p = Process.Start(execAsAdmin, cmdLine.FormattedCommand);
					p.WaitForExit(15000);
					var sc = WinServiceOps.getServiceController(Constants.cyvaTorService);
					// StartPending counts as started, so a service that is still coming up is
					// accepted here. Any other status raises an exception.
					var isStarted = sc.Status == ServiceControllerStatus.StartPending || sc.Status == ServiceControllerStatus.Running;
					if (isStarted)
					{
						return;
					}
					else
					{
						var error = "the CyvaTor Windows Service did not start in a timely manner. Please check";
						throw (new Exception(error));
					}

				}
			}
			// Used when the license mode does not qualify or the Windows service is not installed;
			// the host executable is started with the given arguments.
			Process.Start("CyvaTor.exe", args);
		}

		public HostedServiceDetails[] GetAllHostedServices()
		{
			// Entries without ServiceDetails are dropped.
			return (from h in AdminClient.GetAllHostedServices()
					   where h.ServiceDetails != null
					   select h).ToArray();
		}

                /// <returns>null if the service could not be added or is already shown, 
                /// and the newly created node representing the service otherwise.</returns>
		internal ControlNode AddService(string groupName, string svcAdminUrl, string path, string svcName, ServiceDetails details, Action<ControlNode,bool> nodeSelectedAction, bool isEnabled)
		{
			// Holding the lock keeps concurrent adds from creating the same group twice or racing
			// on the lookups below.
			lock (this)
			{
				var groupNode = GetGroupControlNode(groupName);
				if (groupNode == null)
				{
					CreateGroup(ServerProject.Server.Name, groupName);
					groupNode = GetGroupControlNode(groupName);
				}
				// The name is matched as given, as the group's tree node is found above.
				var group = ServerProject.Server.Groups.FirstOrDefault(g2 => g2.Name == groupName);
				if (group == null)
				{
					var newGroup = new Group(groupName);
					ServerProject.Server.AddGroup(newGroup);
					group = newGroup;
				}

				if (groupNode != null && group != null)
				{
					var svcNode = new ServiceControlNodeFactory(ServerProject.Server.Name, groupName, svcAdminUrl, path, svcName, details, nodeSelectedAction).GetControlNode();
					ControlNode addedNode = null;
					// Send runs the callback on the UI thread and waits for it to finish, so
					// addedNode has its final value when it is returned below. If a node with the
					// same service name and path already exists, addedNode stays null, but the
					// model entry is still added when it is missing.
					UIContext.Value.Send(new SendOrPostCallback((objSvcNode) =>
					{
						var sNode = objSvcNode as ControlNode;
						var matchingNode = groupNode.FindChildControlNode(groupNode, n => n.ServiceName == sNode.ServiceName && n.LoadedFromPath == sNode.LoadedFromPath);
						if (matchingNode == null)
						{
							groupNode.Nodes.Add(sNode);
							addedNode = sNode;
						}
                        var matchService = group.Services.FirstOrDefault(s => s.Path == details.Path && s.Name == details.ServiceName);
						if (matchService == null)
						{
							group.Services.Add(new GroupServiceItem(details,isEnabled));
						}
					}), svcNode);

					return (addedNode);
				}
			}
			return (null);
		}

		internal Group CreateGroup(string serverName, string groupName)
		{
			// A name made only of spaces is rejected too. Names are trimmed before lookup, so "
			// Sales " and "Sales" refer to the same group, and an existing group is returned
			// unchanged.
			if (String.IsNullOrEmpty(groupName) || String.IsNullOrEmpty(groupName.Trim()))
			{
				throw (new ArgumentException("Cannot create a group with an empty name!"));
			}

			groupName = groupName.Trim();
			var exGroup = Instance.Groups.FirstOrDefault((g) => g.Name == groupName);
			if (exGroup == null)
			{
				var group = new Group(groupName);
				ServerProject.Server.AddGroup(group);
				var groupFactory = new GroupControlNodeFactory(serverName, group.Name);
				var groupNode = groupFactory.GetControlNode();
				ServerNode.Nodes.Add(groupNode);
				return (group);
			}
			return (exGroup);
		}

		internal Group RemoveGroup(string groupNameToRemove)
		{
			var group = ServerProject.Server.Groups.FirstOrDefault((g) => g.Name == groupNameToRemove);
			// The default group is never removed, yet it is still returned. A caller therefore
			// cannot tell from a non-null result whether the removal took place.
			if (groupNameToRemove != Group.DefaultGroupID && group != null)
			{
				ServerProject.Server.RemoveGroup(group);
				var groupNode = GetGroupControlNode(groupNameToRemove);
				if (groupNode != null)
				{
					groupNode.Remove();
				}
			}
			return (group);
		}

		private ControlNode GetGroupControlNode(string groupName)
		{
			// When no group node with this name exists, a new one is created and attached to the
			// server node. Looking up a name therefore also adds that node to the tree.
			var groupNode = ServerNode.FindChildControlNode(ServerNode, cn => cn.ControlNodeType == ControlNodeType.Group && cn.GroupName == groupName);
			if (groupNode == null)
			{
				var groupFactory = new GroupControlNodeFactory(ServerProject.Server.Name, groupName);
				groupNode = groupFactory.GetControlNode();
				ServerNode.Nodes.Add(groupNode);
			}
			return (groupNode);
		}
		private ControlNode GetServiceControlNode(string groupName, string svcName, string svcPath)
		{
			var groupNode = GetGroupControlNode(groupName);
			// Service nodes are matched by service name and loaded path, the same pair used to
			// match GroupServiceItem entries.
			return (ServerNode.FindChildControlNode(groupNode, (cn) => cn.ServiceName == svcName && cn.LoadedFromPath == svcPath));
		}

		internal void MoveServiceToGroup(string toGroup, string fromGroup, string svcName, string svcPath)
		{
			var togroup = ServerProject.Server.Groups.FirstOrDefault(g => g.Name == toGroup);
			var fromgroup = ServerProject.Server.Groups.FirstOrDefault(g => g.Name == fromGroup);
			if (togroup != null && fromgroup != null)
			{
                var svc = fromgroup.Services.FirstOrDefault(s => s.Path == svcPath && s.Name == svcName);
				if (svc != null)
				{
					// The model is moved first, then the tree node, and last the hosting service
					// found through that node is told of the new group.
					fromgroup.RemoveGroupServiceItem(svc);
					togroup.AddGroupServiceItem(svc);
					var svcNode = GetServiceControlNode(fromgroup.Name, svc.Name, svc.Path);
					if (svcNode != null)
					{
						svcNode.Remove();
						var grpNode = GetGroupControlNode(togroup.Name);
						grpNode.Nodes.Add(svcNode);
						svcNode.ChangeGroupName(togroup.Name);
						grpNode.Expand();
					}
					// The hosting service is told of the new group only when a tree node was
					// found, because its admin URL is read from that node.
					if (svcNode != null)
						AdminClient.ChangeGroup(new Uri(svcNode.ServiceAdminUrl), svc.AssemblyQualifiedName, togroup.Name);
				}
			}
		}

		internal ControlNode RemoveServiceFromGroup(string groupName, string svcName, string svcPath)
		{
			var group = ServerProject.Server.Groups.FirstOrDefault(g => g.Name == groupName);
			// The node is looked up before the group check, so a node found here is returned even
			// when the group does not exist; it is only removed from the tree when the group
			// exists.
			var svcNode = GetServiceControlNode(groupName, svcName, svcPath);
			if (group != null)
			{
				var svc = group.Services.FirstOrDefault(s => s.Path == svcPath && s.Name == svcName);
				if (svc != null)
				{
					group.RemoveGroupServiceItem(svc);
				}
				if (svcNode != null)
				{
					svcNode.Remove();
				}
			}
			return (svcNode);
		}

		internal HostedServiceDetails GetHostedService(string svcname, string svcVersion, string svcPath)
		{
			// All three of name, version and path must match exactly. The first match is returned,
			// or null when there is none.
			return (from h in AdminClient.GetAllHostedServices()
						  where h.ServiceDetails != null &&
							  h.ServiceDetails.ServiceName == svcname && h.ServiceDetails.ServiceVersion == svcVersion &&
							  h.ServiceDetails.Path == svcPath
						  select h).FirstOrDefault();
		}

		internal void Setup(string exe)
		{
			Utils.createDir(Utils.appDataPath);
			var dbCopy = Path.Combine(Utils.appDataPath, Constants.hostDb);
			var dbOrig = Path.Combine(Utils.exePath, Constants.hostDb);
			// The bundled database is copied to the application data folder only once. Resetting
			// the attributes to Normal clears read-only, so the copy can be written. Logging is
			// pointed at the database afterwards.
			if (!File.Exists(dbCopy))
			{
				File.Copy(dbOrig, dbCopy);
			}
			var fi = new FileInfo(dbCopy);
			fi.Attributes = FileAttributes.Normal;
			
			Logger.setup(DbLogWriter.writer(exe, DBHelper.dbProviderName, DBHelper.tsqlConString, Utils.getProcessId()));
		}

		public BraviNo.FS.CyvaTor.Plugins.IHostServer CreatePluginObjectModel()
		{
			return (BraviNo.FS.CyvaTor.Plugins.IHostServerOps.create(HostingManager.Instance.AdminClient));
		}

		internal void TryRegisterServiceNodeAction(ControlNode serviceNode, string svcVersion)
		{
			var server = serviceNode.ServerName;
			var grp = serviceNode.GroupName;
			var svcName = serviceNode.ServiceName;
            // Each key is treated as a manifest file path; its directory is used below to find
            // plugin icons. Plugins run in ascending Priority order.
            foreach (var plugins in UIPluginsEnabled)
			{
				var dir = Path.GetDirectoryName(plugins.Key);
                foreach (var plugin in plugins.Value.OrderBy(ff => ff.PluginInfo.Priority))
				{
					// The rule must split into exactly three parts. Empty parts are discarded, so
					// "srv/Default/Calc.*" gives three parts, while "srv//Calc" gives two and
					// throws.
					var matchingValues = plugin.MatchingRule.Value.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
					if (matchingValues.Length != 3)
					{
						throw (new ArgumentException("The MatchingRule.Value should be of the form {Server pattern}/{Group pattern}/{Service pattern}"));
					}
					var serverPattern = matchingValues[0];
					var groupPattern = matchingValues[1];

					var servicePattern = matchingValues[2];

					var isRegEx = plugin.MatchingRule.MatchType == BraviNo.FS.CyvaTor.Config.MatchType.Regex;
					var fullSvcName = ServiceControlNodeFactory.GetFormattedNodeName(svcName, svcVersion);

					var isMatch = false;
					// When a Regex rule does not match, the code falls through to the exact
					// comparison of trimmed values below. For example, service "Calc" at version
					// "1.0" is compared by its formatted node name.
					if (isRegEx && Regex.IsMatch(server, serverPattern) && Regex.IsMatch(grp, groupPattern) && Regex.IsMatch(fullSvcName, servicePattern))
					{
						isMatch = true;
					}
					else
					{
						isMatch = server.Trim() == serverPattern.Trim() && grp.Trim() == groupPattern.Trim() && fullSvcName.Trim() == servicePattern.Trim();
					}

					if (isMatch)
					{
						var type = System.Type.GetType(plugin.AssemblyQualifiedName);
						// A new plugin instance and a new host object model are created for each
						// matching rule, and each instance builds its own UI control.
						var uiPlugin = BraviNo.FS.CyvaTor.Common.ReflectionHelper.createInstance<INodeUIPlugin>(type);
						var matchedService = BraviNo.FS.CyvaTor.Plugins.MatchedServiceOps.create(grp, svcName, svcVersion, serviceNode.LoadedFromPath);
						var host = CreatePluginObjectModel();
						uiPlugin.Setup(matchedService, plugin.ConfigurationSettings.ToNameValueCollection(), host);
						var pluginControl = uiPlugin.GetUI();

						Bitmap icon = null;
						var iconPath = Path.Combine(dir, plugin.PluginInfo.Icon);
						try
						{
							icon = Image.FromFile(iconPath) as Bitmap;
							// Icons wider or taller than 32 pixels are resized to 32 by 32, and
							// the full-size image is disposed. If the file is not a Bitmap, the
							// cast gives null and the size check throws into the catch below.
							if (icon.Width > 32 || icon.Height > 32) using (var original = icon) icon = Utils.resizeImage(original, new Size(32, 32)) as Bitmap;
						}
						catch
						{
							// A missing or unreadable icon is only logged. The plugin is still
							// registered, possibly with a null icon.
							Logger.logWarn(String.Format("Unable to load icon file \"{0}\"", iconPath));
						}

						var pluginName = plugin.PluginInfo.Name;
						var pluginDesc = plugin.PluginInfo.Description;
						// Each call to Create wraps the same pluginControl, which was built once
						// above, in a new NodeDisplay.
						Func<ControlNode, NodeDisplay> Create = (n) => { return new NodeDisplay(n, pluginName, pluginDesc, icon, pluginControl); };
						serviceNode.RegisterNodeAction(plugin.PluginInfo.Name, Create);
					}
				}
			}
		}

		internal void ChangeGroupName(string oldGroupName, string newGroupName)
		{
			var groupNode = GetGroupControlNode(oldGroupName);
			if (groupNode != null)
			{
				var group = Groups.FirstOrDefault(g2 => g2.Name == oldGroupName);
				if (group != null)
				{
					// The model is renamed first. Each service in the group is then looked up
					// among the hosted services by name and path, and its host is told the new
					// group. The tree node is renamed last.
					group.Name = newGroupName;
					foreach (var svc in group.Services)
					{
						var matchHost = AdminClient.GetAllHostedServices().FirstOrDefault(h=>h.ServiceDetails!=null && h.ServiceDetails.ServiceName==svc.Name && h.ServiceDetails.Path == svc.Path);
						if(matchHost!=null)
						{
							AdminClient.ChangeGroup(new Uri(matchHost.HostAdminUrl), svc.AssemblyQualifiedName, newGroupName);
						}
					}
					groupNode.ChangeGroupName(newGroupName);
					Logger.logDebug(String.Format("Group name changed from {0} to {1}", oldGroupName, newGroupName));
				}
			}
		}

		internal void CaptureSynchContext(WindowsFormsSynchronizationContext windowsFormsSynchronizationContext)
		{
			// SetOnce records the first UI context it receives. AddService sends its node
			// insertions through this context, so it must be captured before services are added.
			UIContext.SetOnce(windowsFormsSynchronizationContext);
		}

		internal IEnumerable<LogEntry> GetAllLogsByProcessID(int procId)
		{
			return (AdminClient.GetAllLogsByProcessId(procId));
		}
		
		internal void SaveServerToList(string file)
		{
			// The whole project, including the server, its groups and their service items, is
			// written as indented UTF-8 XML. Any existing file is overwritten.
			var xml = Utils.serialize<ServerProject>(this.ServerProject);
			xml = Utils.xmlPrettyPrint(System.Text.Encoding.UTF8, xml);
			File.WriteAllText(file, xml);
		}

	}
}
