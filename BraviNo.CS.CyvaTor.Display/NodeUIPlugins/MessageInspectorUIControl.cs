/*
 * Loads the messages logged for one hosted service, groups them into a tree (service, then
 * endpoint URL, then method, then single message) and shows the request and response of the
 * selected message in two viewers. The plugin constructor finds the hosted service that matches
 * the plugin's service name and directory, then opens the message table for that service's
 * repository. Listing and clearing messages both use the service's host process id. Reload, the
 * view filters, the Load event and the refresh timer all go through DisplayRequests, which
 * rebuilds the whole tree. Selecting a message node fetches its records by message id, and the
 * save and zoom actions use whatever text the two viewers hold at that moment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;

using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.CS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.DynamicHosting;
using MessageInspector = BraviNo.FS.CyvaTor.DataAccess.MessageInspector;

namespace BraviNo.CS.CyvaTor.Display.NodeUIPlugins
{
    public partial class MessageInspectorUIControl : UserControl
    {
        #region Fields

        private MessageInspectorUIPlugin _msgInspectorUI;
        /// <summary>
        /// Set only by the plugin constructor; the parameterless constructor leaves this and _table
        /// null, and every listing, clearing and selection path reads them.
        /// </summary>
        private BraviNo.FS.CyvaTor.Plugins.IHostedService _svc;
        private MessageInspector.Table _table;
        private TreeNode _previousSelectedMsgNode;
        /// <summary>
        /// Static, so one lock object is shared by every instance of this control.
        /// </summary>
        private static object key = new object();
        #endregion

        #region Properties

        /// <summary>
        /// The link label's text is the only place the toggle state is kept, so the texts set in
        /// tslinkIsAutoRefresh_Click must keep the "Yes"/"No" suffix.
        /// </summary>
        private bool AutoRefresh { get { return tslinkIsAutoRefresh.Text.EndsWith("Yes"); } }

        /// <summary>
        /// The setter ignores any node whose text lacks the "msg" prefix, so the field keeps the
        /// last message node that was assigned.
        /// </summary>
        private TreeNode PreviousSelectedMsgNode
        {
            get { return _previousSelectedMsgNode; }
            set
            {
                lock (key)
                {
                    if (value.Text.StartsWith("msg"))
                        _previousSelectedMsgNode = value; 
                }
            }
        }
        #endregion

        #region Methods

        public MessageInspectorUIControl()
        {
            InitializeComponent();
            InitializeImageList();

            // Stop clears Enabled again, so the timer is idle after construction and runs only
            // once the auto-refresh link is toggled on.
            refreshTimer.Enabled = true;
            refreshTimer.Stop();

            tsbSearch.Visible = tbSearch.Visible = false;
        }

        /// <summary>
        /// The string keys are the ImageKey values that BindToTree assigns, so renaming a key here
        /// without changing it there leaves those nodes without their icon.
        /// </summary>
        private void InitializeImageList()
        {
            var mapping = new Dictionary<string, System.Drawing.Image> {
                {"Host.globe_green", Host.globe_green}, 
                {"Host.information_balloon", Host.information_balloon}, 
                {"Host.bullet_purple", Host.bullet_purple}, 
                {"Host.arrow_small", Host.arrow_small }, 
                {"Host.server", Host.server}, 
                {"Host.folder_web", Host.folder_web}, 
                {"Host.folder_web_gray", Host.folder_web_gray},
                {"Host.drive_globe", Host.drive_globe},
                {"Host.exclamation_small_red", Host.exclamation_small_red}, 
                {"Host.document_globe", Host.document_globe}
            };

            foreach (var mapKVP in mapping)
                imageList1.Images.Add(mapKVP.Key, mapKVP.Value);
        }

        public MessageInspectorUIControl(MessageInspectorUIPlugin messageInspectorUI)
            : this()
        {
            this._msgInspectorUI = messageInspectorUI;
            // Takes, from each hosted-service group, the first member whose type and path match
            // the plugin's service, then keeps the first group that produced one; the result is
            // null when no group has a match.
            _svc = _msgInspectorUI.ObjModel.GetHostedServices().Select(g => g.Members).Select(groupMembers => groupMembers.FirstOrDefault(m => m.ServiceType == _msgInspectorUI.MatchedSvc.ServiceName &&
                                                                                                                            m.Path == _msgInspectorUI.MatchedSvc.Directory))
                                                                                            .FirstOrDefault(m2 => m2 != null);
            _table = MessageInspector.MessageInspectorTableOps.getInstanceForCS(DBHelper.dbProviderName, DBHelper.tsqlConString, _svc.RepositoryName);
        }

        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            DisplayRequests(dto => true);
        }

        /// <summary>
        /// GetRequests runs once, when the query is built; the filter runs again each time
        /// BindToTree enumerates the result, which it does once per endpoint and once per method.
        /// </summary>
        private void DisplayRequests(Func<MessageInspectorDTO, bool> filter)
        {
            var reqs = from dto in GetRequests()
                       where filter(dto)
                       select dto;

            BindToTree(reqs);
        }

        private void BindToTree(IEnumerable<MessageInspectorDTO> requests)
        {
            // Keeps one record per distinct To address; only its To value is used afterwards.
            var _Endpoints = requests.DistinctBy(dto => dto.To);
            TreeNode serverNode = new TreeNode(_svc.ServiceType + " " + _svc.ServiceVersion);
            serverNode.ImageKey = "Host.folder_web";
            serverNode.SelectedImageKey = serverNode.ImageKey;

            // Clearing first means each call replaces the whole tree and drops the selection,
            // while the two viewers keep their last text.
            tvMsgs.Nodes.Clear();
            tvMsgs.Nodes.Add(serverNode);

            foreach (MessageInspectorDTO endpoint in _Endpoints)
            {
                string url = endpoint.To;
                TreeNode to = new TreeNode(url);
                serverNode.Nodes.Add(to);
                to.ImageKey = "Host.drive_globe";
                to.SelectedImageKey = to.ImageKey;

                var _MethodReqs = from r in requests 
                                  where r.To == url 
                                  select r;

                // Each method name is handled on its first occurrence for this endpoint. All of
                // that method's records are added at that point, and later occurrences are
                // skipped. For example, records for methods A, B, A give node A with two messages
                // and node B with one.
                List<string> methodSet = new List<string>();
                foreach (MessageInspectorDTO method in _MethodReqs)
                {
                    var methodName = method.MethodName;
                    if (!methodSet.Contains(methodName))
                    {
                        TreeNode methodNode = new TreeNode(methodName);
                        methodNode.ImageKey = "Host.bullet_purple";
                        methodNode.SelectedImageKey = methodNode.ImageKey;
                        to.Nodes.Add(methodNode);

                        var _DTOs = from e in _MethodReqs where e.MethodName == methodName select e;
                        foreach (MessageInspectorDTO dto in _DTOs)
                        {
                            // The "msg(" prefix and the message id in Tag are what IsMsgNode and
                            // PreviousSelectedMsgNode test, so changing either format affects
                            // selection and saving.
                            TreeNode msg = new TreeNode(string.Format("msg({0})", dto.CreateDate.ToString("yyyy-MM-dd HH:mm:ss.fff")));
                            msg.ImageKey = dto.IsFault ? "Host.exclamation_small_red" : "Host.arrow_small";
                            msg.SelectedImageKey = msg.ImageKey;
                            msg.Tag = dto.MessageID;
                            methodNode.Nodes.Add(msg);
                        }
                        methodSet.Add(methodName);
                    }
                }
            }

            tvMsgs.ExpandAll();
        }

        private MessageInspectorDTO[] GetRequests()
        {
            return _table.GetRequestsByHostProcessId(_svc.HostProcessId);
        }

        /// <summary>
        /// Both tests are needed: a method whose name starts with "msg" passes the text test but
        /// has no Tag.
        /// </summary>
        private static bool IsMsgNode(TreeNode tn) { return tn.Text.StartsWith("msg") && tn.Tag != null; }
        private void tvMsgs_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (tvMsgs.SelectedNode != null)
            {
                bool _IsSelectedNodeAValidMsgNode = IsMsgNode(tvMsgs.SelectedNode);
                // Saving is enabled only while a message node is selected.
                tsbSave.Enabled = _IsSelectedNodeAValidMsgNode;

                if (_IsSelectedNodeAValidMsgNode)
                {
                    var messageId = tvMsgs.SelectedNode.Tag.ToString();
                    var dtos = _table.GetMessagesByMessageId(messageId);

                    if (dtos != null && dtos.Length > 0)
                    {
                        // Two records means a request and its response; a fault response turns the
                        // response header light coral, which pbResp_Click passes on to its form.
                        if (dtos.Length == 2)
                        {
                            xmlRequest.DisplayXml(dtos.First(p => p.IsRequest).Message);
                            var dto = dtos.First(p => !p.IsRequest);
                            xmlResponse.DisplayXml(dto.Message);
                            panelRespHeader.BackColor = dto.IsFault ? Color.LightCoral : Color.Gainsboro;
                        }

                        // One record means only the request was logged, so the response viewer is
                        // cleared. With any other count, both viewers keep their earlier content.
                        if (dtos.Length == 1)
                        {
                            xmlRequest.DisplayXml(dtos.First(p => p.IsRequest).Message);
                            xmlResponse.DisplayEmpty();
                        }
                    }
                }
            }
        }

        private void tslinkIsAutoRefresh_Click(object sender, EventArgs e)
        {
            // Flips between the two texts; AutoRefresh then reads the new state back from the
            // text.
            tslinkIsAutoRefresh.Text = tslinkIsAutoRefresh.Text.EndsWith("Yes") ? "Auto refresh: No" : "Auto refresh: Yes";

            if (AutoRefresh)
                refreshTimer.Start();
            else
                refreshTimer.Stop();
        }

        /// <summary>
        /// Runs every 5000 ms while auto refresh is on and reloads all messages, so an active
        /// faults or non-faults view is replaced by the full list.
        /// </summary>
        private void refreshTimer_Tick(object sender, EventArgs e)
        {
            DisplayRequests(dto => true);
        }

        private void saveRequestToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveText(xmlRequest.IsXml, xmlRequest.RawText);
        }

        /// <summary>
        /// A null or empty path from the dialog saves nothing. For XML, the path is trimmed and
        /// ".xml" is appended when missing. The check is case-sensitive, so "out.XML" becomes
        /// "out.XML.xml". The text is then pretty-printed as UTF-8 before writing. Non-XML text is
        /// written unchanged.
        /// </summary>
        private void SaveText(bool isXml, string rawText)
        {
            var filter = isXml ? "xml files (*.xml)|*.xml|All files (*.*)|*.*" : "All files (*.*)|*.*";
            var path = UIHelper.ShowSaveFileDialog(filter);
            if (!string.IsNullOrEmpty(path))
            {
                path = path.TrimEnd();
                string textToStore = rawText;
                if (isXml)
                {
                    path = path.EndsWith(".xml") ? path : path + ".xml";
                    textToStore = BraviNo.FS.CyvaTor.Common.Utils.xmlPrettyPrint(Encoding.UTF8, rawText);
                }
                BraviNo.FS.CyvaTor.Common.Utils.stringToFile(path, textToStore);
            }
        }

        private void saveResponseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveText(xmlResponse.IsXml, xmlResponse.RawText);
        }

        private void viewAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DisplayRequests(dto => true);
        }

        private void viewFaultsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DisplayRequests(dto => dto.IsFault);
        }

        private void viewNonfaultsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DisplayRequests(dto => !dto.IsFault);
        }

        /// <summary>
        /// After confirmation, this deletes the logs for the host process, then compacts the
        /// repository's database file under the app data path. The tree is emptied, but the viewers
        /// keep their text.
        /// </summary>
        private void tsbClear_Click(object sender, EventArgs e)
        {
            string msg = @"This will permanently clear all the messages. Are you sure?";
            var result = MessageBox.Show(msg, "Please confirm", MessageBoxButtons.YesNo);
            if (result == DialogResult.Yes)
            {
                _table.DeleteLogsByHostProcessId(_svc.HostProcessId);

                var dbPath = Path.Combine(Path.Combine(BraviNo.FS.CyvaTor.Common.Utils.appDataPath, _svc.RepositoryName), Constants.svcDb);
                DBHelper.compressDb(DBHelper.dbProviderName, dbPath);

                tvMsgs.Nodes.Clear();
            }
        }

        private void MessageInspectorUIControl_Load(object sender, EventArgs e)
        {
            DisplayRequests(dto => true);
        }

        private void tsbSearch_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens a non-modal window with the request viewer's current text. The title uses the
        /// selected node's text, which can also be an endpoint or method node.
        /// </summary>
        private void pbReq_Click(object sender, EventArgs e)
        {
            var title = "Request";
            if(tvMsgs.SelectedNode != null) title = string.Format("Request : {0}", tvMsgs.SelectedNode.Text);
            var frm = new Forms.MessageViewerForm();
            frm.SetMessage(title, Color.Gainsboro, xmlRequest.RawText);
            frm.Show();
        }

        /// <summary>
        /// Uses the response header's current color, so a fault response opens with a light coral
        /// header.
        /// </summary>
        private void pbResp_Click(object sender, EventArgs e)
        {
            var title = "Response";
            if(tvMsgs.SelectedNode != null) title = string.Format("Response : {0}", tvMsgs.SelectedNode.Text);
            var frm = new Forms.MessageViewerForm();
            frm.SetMessage(title, panelRespHeader.BackColor, xmlResponse.RawText);
            frm.Show();
        }

        #endregion
    }
}
