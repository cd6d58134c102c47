/*
 * Shows live WCF performance counters for one hosted service as a category and instance tree, a
 * time graph and a counter grid. The plugin constructor finds the service, then reads its counters
 * into the tree. Selecting an instance fills the grid from the shared PerfCounterStateCollection,
 * and ticking a row marks that counter as selected. A BackgroundWorker loop wakes every refresh
 * period and reports each selected counter of the shown instance back to the UI thread. There each
 * report samples the counter, adds a point to its curve and writes the last, max and min values
 * into the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ZedGraph;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.Config;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Plugins;
using BraviNo.CS.CyvaTor.Display.Lib;
using BraviNo.CS.CyvaTor.Display.Forms;
using BraviNo.CS.CyvaTor.Tool;

namespace BraviNo.CS.CyvaTor.Display.NodeUIPlugins.ServiceModelPerfCounter
{
    public partial class ServiceModelPerfCounterControl : UserControl
    {
        #region Class Members

        private ServiceModelPerfCounterPlugin _plugin;
        private IHostedService _svc;

        private Random _rand = new Random();
        /// <summary>
        /// Holds per-instance counter states; the UI thread adds and selects counters while the
        /// worker thread enumerates them, which is why callers iterate over ToArray snapshots.
        /// </summary>
        PerfCounterStateCollection _colxn;
        private int _refreshRateSec = 1;

        /// <summary>
        /// The new and previous x-axis spans are both kept because ScrollGraph receives the pair
        /// whenever a point is added.
        /// </summary>
        private int _xAxisScaleInMinutes_new = 1;
        private int _xAxisScaleInMinutes_old = 1;

        BackgroundWorker _uiWorker;

        /// <summary>
        /// Written on the UI thread by pause, host state and Enabled changes, and read by the
        /// worker loop before each round of reports.
        /// </summary>
        private bool _canUpdate;

        /// <summary>
        /// Empty until a tree instance is selected, so the worker loop sends nothing before then.
        /// </summary>
        private string _selectedPerfInstance = "";

        #endregion
        #region ctors

        /// <summary>
        /// Creates a new ServiceModelPerfCounterControl instance.
        /// </summary>
        public ServiceModelPerfCounterControl()
        {
            InitializeComponent();

            spcMain.Panel1Collapsed = true;

            InitTreeImages();
            _colxn = new PerfCounterStateCollection();

            // Started here before any instance is chosen; created on the UI thread so its
            // ProgressChanged handler runs there and can touch the plot and grid.
            _uiWorker = new BackgroundWorker();
            _uiWorker.WorkerReportsProgress = true;
            _uiWorker.DoWork += new DoWorkEventHandler(_uiWorker_DoWork);
            _uiWorker.ProgressChanged += new ProgressChangedEventHandler(_uiWorker_ProgressChanged);
            _uiWorker.RunWorkerAsync();

            _canUpdate = true;
            // Setting index 0 raises the SelectedIndexChanged handlers, so the refresh rate
            // becomes 1 second and the x-axis span 1 minute.
            tsRefreshBox.SelectedIndex = 0;
            tsXAxisScale.SelectedIndex = 0;
            zgPlot.Invalidate();

            // Stop and abort notifications from the host pause sampling without the user pressing
            // the button.
            HostingManager.Instance._HostStateChanged += new HostingManager.HostStateChange(Instance__HostStateChanged);
            eventNotifierControl1._CloseClicked += new EventNotifierControl.CloseClick(eventNotifierControl1__CloseClicked);
            SetPauseOrUpdateButton();
            zgPlot.Invalidate();
            zgPlot.AxisChange();
        }

        /// <summary>
        /// Shows the action the button will take next: Pause while sampling runs, Continue while it
        /// is paused.
        /// </summary>
        void SetPauseOrUpdateButton()
        {
            if (_canUpdate)
            {
                tsbPauseContinue.Image = Host.control_pause;
                tsbPauseContinue.Text = "Pause";
            }
            else
            {
                tsbPauseContinue.Image = Host.control_blue;
                tsbPauseContinue.Text = "Continue";
            }
        }


        void eventNotifierControl1__CloseClicked(object sender, System.EventArgs args)
        {
            spcMain.Panel1Collapsed = true;
        }

        void Instance__HostStateChanged(object sender, HostStateChangeEventArgs args)
        {
            if (args.NewState == HostState.Stopped
                || args.NewState == HostState.Aborted)
            {
                _canUpdate = false;
                SetPauseOrUpdateButton();
            }
        }


        /// <summary>
        /// Receives one selected counter per report from the worker loop, on the UI thread.
        /// </summary>
        void _uiWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            PerfCounterState counter = e.UserState as PerfCounterState;

            try
            {
                UpdateCounterPlot(counter, counter.IsSelected);
            }
            catch (Exception ex)
            {
                Logger.logError(string.Format(
                    "Error retrieving counter value. {0}/{1}/{2} : {3}",
                    counter.Counter.CategoryName,
                    counter.Counter.InstanceName,
                    counter.Counter.CounterName,
                    ex.ToString()));

                // When the error message names the instance, the counter is unselected so later
                // cycles stop sampling it.
                if (ex.Message.Contains(counter.Counter.InstanceName))
                    counter.IsSelected = false;
            }
        }

        /// <summary>
        /// Curves are looked up by counter name alone, so one name maps to one curve across
        /// instances. A selected counter is sampled with NextValue and either starts a one-point
        /// curve or extends its curve and scrolls the graph; an unselected counter has its curve
        /// removed.
        /// </summary>
        private void UpdateCounterPlot(PerfCounterState counter, bool isSelected)
        {
            string curveLabel = counter.Counter.CounterName;
            CurveItem curve = zgPlot.GraphPane.CurveList[curveLabel];

            if (isSelected)
            {
                float val = counter.Counter.NextValue();
                counter.LastValue = val;
                if (curve == null)
                {
                    Color c = UIHelper.GetDarkColor();
                    zgPlot.GraphPane.AddCurve(
                        curveLabel,
                        new List<double> { DateTime.Now.ToOADate() }.ToArray(),
                        new List<double> { val }.ToArray(),
                        c,
                        SymbolType.None);
                }
                else
                {

                    var dnow = DateTime.Now;
                    var line = curve as LineItem;
                    if (line != null)
                    {
                        // Only LineItem curves get points, and AddCurve with SymbolType.None is
                        // what creates them above.
                        curve.AddPoint(dnow.ToOADate(), val);
                        zgPlot.ScrollGraph(dnow, _xAxisScaleInMinutes_new, _xAxisScaleInMinutes_old);
                    }
                }
            }
            else
            {
                if (curve != null)
                    zgPlot.GraphPane.CurveList.Remove(curve);
            }

            zgPlot.AxisChange();
            zgPlot.Invalidate();

            UpdateTableValues(counter);
        }

        /// <summary>
        /// Writes LastValue, MaxValue and MinValue into columns 2 to 4 of the first checked row
        /// whose column 1 matches the counter name. Nothing is written for unselected counters.
        /// </summary>
        private void UpdateTableValues(PerfCounterState counter)
        {
            if (counter.IsSelected)
            {

                foreach (DataGridViewRow row in dgvCounterSelection.Rows)
                {
                    string counterName = row.Cells[1].Value.ToString();
                    bool isSelected = Convert.ToBoolean(row.Cells[0].Value);
                    if (isSelected && counterName == counter.Counter.CounterName)
                    {
                        row.Cells[2].Value = counter.LastValue;
                        row.Cells[3].Value = counter.MaxValue;
                        row.Cells[4].Value = counter.MinValue;
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Runs on the worker thread until the control is disposed. Each cycle waits the current
        /// refresh rate, then hands every selected counter of the shown instance to ProgressChanged,
        /// which runs on the UI thread where the plot can be touched.
        /// </summary>
        void _uiWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // IsDisposed is checked once per cycle, so the loop can run for up to one more refresh
            // period after disposal.
            while (!IsDisposed)
            {
                // The rate is read again each cycle, so a new value applies from the next
                // wait; a paused view waits too.
                Thread.Sleep(_refreshRateSec * 1000);
                if (_canUpdate)
                {
                    if (!string.IsNullOrEmpty(_selectedPerfInstance))
                    {
                        foreach (PerfCounterState counter in _colxn.GetCounters(_selectedPerfInstance).ToArray())
                        {
                            var worker = sender as BackgroundWorker;
                            if (counter.IsSelected)
                                worker.ReportProgress(0, counter);
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// The insertion order sets the image indexes used by BindToTree: 0 for categories, 1 for
        /// instances and 2 for the no-instance placeholder.
        /// </summary>
        private void InitTreeImages()
        {
            treeImages.Images.AddRange(new Image[] { 
                Host.chart_up_color, 
                Host.globe_green_med,
                Host.globe_gray_med 
            });
        }


        /// <summary>
        /// Runs the parameterless constructor first, so the worker is already looping when the
        /// service lookup happens.
        /// </summary>
        public ServiceModelPerfCounterControl(ServiceModelPerfCounterPlugin serviceModelPerfCounterPlugin)
            : this()
        {
            _plugin = serviceModelPerfCounterPlugin;

            // First throws InvalidOperationException when no member of the matched group has the
            // matched type and version.
            _svc = _plugin.ObjModel.GetHostedServices()
                .Where(g => g.Name == _plugin.MatchedSvc.Group)
                .SelectMany(g => g.Members)
                .First(svc =>
                    svc.ServiceType == _plugin.MatchedSvc.ServiceName
                    && svc.ServiceVersion == _plugin.MatchedSvc.ServiceVersion);

            RefreshCounters();
        }

        /// <summary>
        /// Rebuilding the tree resets the selection, and every counter of the current instance is
        /// then pushed through UpdateCounterPlot so the graph matches its selection states
        /// immediately.
        /// </summary>
        private void tsbRefresh_Click(object sender, EventArgs e)
        {
            RefreshCounters();
            if (!string.IsNullOrEmpty(_selectedPerfInstance))
                foreach (PerfCounterState counter in _colxn.GetCounters(_selectedPerfInstance).ToArray())
                    UpdateCounterPlot(counter, counter.IsSelected);
        }

        private void RefreshCounters()
        {
            // A new reader is requested on every refresh.
            IWCFPerfCounterReader reader = WCFPerfCountersOps.reader(_plugin.MatchedSvc.ServiceName);

            BindToTree(reader);
        }

        /// <summary>
        /// Populates the counter tree with the categories and instances read by the provided reader
        /// </summary>
        /// <param name="reader"></param>
        private void BindToTree(IWCFPerfCounterReader reader)
        {
            // Selecting a node below raises AfterSelect, which reloads the grid from _colxn, so
            // earlier selections survive a rebuild.
            tvPerfCounters.Nodes.Clear();
            bool isv40Version = _svc.RuntimeVersion.StartsWith("v4.0");
            // For a service named "A.B.Calc", instances are kept when they start with "Calc" or
            // with the service contract.
            string[] instancesStart = new string[]{
                _plugin.MatchedSvc.ServiceName.Split('.').Last(),
                _svc.Contract };
            TreeNode selectedNode = null;
            bool instancesFound = false;
            foreach (PerformanceCounterCategory category in reader.GetServiceModelCategories().Where(c => isv40Version == c.CategoryName.EndsWith("4.0.0.0") || !c.CategoryName.StartsWith("ServiceModel")))
            {
                var categoryNode = new TreeNode(category.CategoryName, 0, 0);
                // Store the category as a tag
                categoryNode.Tag = category;
                var instances = reader.GetInstanceNames(category);

                // Keep the instances that start with the service name or the contract
                var instancesToInclude = instances.Where(i => instancesStart.Any(s => i.StartsWith(s)));

                if (instancesToInclude.Count() == 0)
                {
                    TreeNode instanceNode = new TreeNode("<No instances>", 2, 2);
                    categoryNode.Nodes.Add(instanceNode);
                }
                else
                {
                    instancesFound = true;
                    // Create nodes to be placed under each category to represent perf counter instances
                    foreach (var instance in instancesToInclude)
                    {
                        TreeNode instanceNode = new TreeNode(instance, 1, 1);
                        // The tag holds what the reader returns for this category and instance;
                        // AfterSelect only acts when it is a PerformanceCounter array.
                        instanceNode.Tag = reader.GetCounter(category, instance);
                        categoryNode.Nodes.Add(instanceNode);
                        if (selectedNode == null)
                            selectedNode = instanceNode;
                    }
                }

                // This runs inside the category loop, so the notifier panel reflects whether any
                // category so far had instances, and the last iteration decides what is shown.
                if (!instancesFound)
                {
                    spcMain.Panel1Collapsed = false;
                    eventNotifierControl1.SetMessage(null, "No counter instances were found for this service! Is performance counter enabled in the config?");
                }
                else
                    spcMain.Panel1Collapsed = true;

                tvPerfCounters.Nodes.Add(categoryNode);
                tvPerfCounters.ExpandAll();
                // The first instance found in any category stays selected, or nothing is selected
                // when no category had one.
                tvPerfCounters.SelectedNode = selectedNode;
            }
        }

        /// <summary>
        /// The menu is detached on every press and attached again only on a right click over a
        /// direct child of a category node; selecting that node raises AfterSelect.
        /// </summary>
        private void tvPerfCounters_MouseDown(object sender, MouseEventArgs e)
        {
            tvPerfCounters.ContextMenuStrip = null;
            if (e.Button == MouseButtons.Right)
            {
                var tn = tvPerfCounters.GetNodeAt(e.X, e.Y);
                if (tn != null && tn.Parent != null && tn.Parent.Tag != null
                    && tn.Parent.Tag is PerformanceCounterCategory)
                {
                        tvPerfCounters.ContextMenuStrip = ctxCounterInstance;
                        tvPerfCounters.SelectedNode = tn;
                }
            }
        }

        /// <summary>
        /// Only instance nodes act here. A known instance reuses its saved check states and values,
        /// while a new one is registered in _colxn with all rows unchecked. Rows are ordered by the
        /// text of the counter type.
        /// </summary>
        private void tvPerfCounters_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node != null && e.Node.Tag is PerformanceCounter[])
            {
                string categoryName = e.Node.Parent.Text;
                zgPlot.GraphPane.Title.Text = categoryName;
                zgPlot.GraphPane.XAxis.Title.Text = "Time";
                zgPlot.GraphPane.YAxis.Title.Text = "";

                dgvCounterSelection.Rows.Clear();
                string perfInstanceName = e.Node.Text;

                if (_colxn.Contains(perfInstanceName))
                {
                    List<PerfCounterState> result = _colxn.GetCounters(perfInstanceName);

                    // Populate your counter panel
                    foreach (PerfCounterState perfCounterState in result.OrderBy(c2 => c2.Counter.CounterType.ToString()))
                    {
                        dgvCounterSelection.Rows.Add(new object[] {
                            perfCounterState.IsSelected,
                            perfCounterState.Counter.CounterName, 
                            perfCounterState.LastValue,
                            perfCounterState.MaxValue, 
                            perfCounterState.MinValue,
                            perfCounterState.Counter.CounterType,
                            Host.information_balloon });
                    }
                }
                else
                {
                    var perfCounters = (e.Node.Tag as PerformanceCounter[]);
                    _colxn.Add(perfInstanceName, perfCounters);
                    // Populate your counter panel
                    foreach (PerformanceCounter perfCounter in perfCounters.OrderBy(c2 => c2.CounterType.ToString()))
                    {
                        dgvCounterSelection.Rows.Add(new object[] {
                            false, 
                            perfCounter.CounterName, 
                            "", 
                            "",
                            "",
                            perfCounter.CounterType,
                            Host.information_balloon });
                    }
                }

                // The worker loop reads this field, so sampling switches to this instance from the
                // next cycle.
                _selectedPerfInstance = perfInstanceName;
                dgvCounterSelection.Tag = perfInstanceName;
            }
        }

        /// <summary>
        /// The grid is read-only, so the checkbox is flipped here by hand before the collection is
        /// told to select or unselect the counter.
        /// </summary>
        private void dgvCounterSelection_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                string perfInstanceName = _selectedPerfInstance;
                if (e.ColumnIndex == 0)
                {
                    string counterName = dgvCounterSelection.Rows[e.RowIndex].Cells[1].Value.ToString();
                    bool isChecked = Convert.ToBoolean(dgvCounterSelection.Rows[e.RowIndex].Cells[e.ColumnIndex].Value);
                    bool newCheckState = !isChecked;
                    dgvCounterSelection.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = newCheckState;
                    if (newCheckState)
                        _colxn.Select(perfInstanceName, counterName, _selectedPerfInstance);
                    else
                        _colxn.UnSelect(perfInstanceName, counterName, _selectedPerfInstance);

                    // Update plot if theres a selected node
                    if (!string.IsNullOrEmpty(_selectedPerfInstance))
                        foreach (PerfCounterState counter in _colxn.GetCounters(dgvCounterSelection.Tag.ToString()).ToArray())
                            UpdateCounterPlot(counter, counter.IsSelected);
                }
                // Opens the counter's help text in a dialog at half the default size, and the form
                // is disposed once it closes.
                if (e.ColumnIndex == dgvCounterSelection.Columns.Count - 1) // last column should be the "Info" 
                {
                    var state = _colxn.GetCounter(perfInstanceName, dgvCounterSelection.Rows[e.RowIndex].Cells[1].Value.ToString(), _selectedPerfInstance);
                    string title = "Help for " + state.Counter.CounterName;
                    TextBoxForm tbForm = new TextBoxForm(title, state.Counter.CounterHelp);
                    tbForm.Width = tbForm.Width / 2;
                    tbForm.Height = tbForm.Height / 2;
                    tbForm.ShowDialog();
                    tbForm.Dispose();
                }
            }
        }

        /// <summary>
        /// _selectedPerfInstance and the selection states in _colxn stay as they are, so the worker
        /// keeps reporting selected counters and their curves return on the next cycle.
        /// </summary>
        private void tsbClear_Click(object sender, EventArgs e)
        {
            dgvCounterSelection.Rows.Clear();
            dgvCounterSelection.Tag = null;
            tvPerfCounters.SelectedNode = null;
            zgPlot.GraphPane.CurveList.Clear();
            zgPlot.Invalidate(true);
            zgPlot.AxisChange();
        }

        private void tsRefreshBox_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The chosen item is a number of seconds; for "5" the worker sleeps 5000 ms per cycle from
        /// its next wait.
        /// </summary>
        private void tsRefreshBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            _refreshRateSec = Convert.ToInt32(tsRefreshBox.SelectedItem);
        }

        private void dgvCounterSelection_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == dgvCounterSelection.Columns.Count - 1) // last column should be the "Info" 
            {
                this.Cursor = Cursors.Hand;
            }
        }

        private void dgvCounterSelection_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == dgvCounterSelection.Columns.Count - 1) // last column should be the "Info" 
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Items are built only for the "&lt;No instances&gt;" placeholder and list every instance
        /// in that category except names starting with "HostAdminSvc".
        /// </summary>
        private void ctxCounterInstance_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ctxCounterInstance.Items.Clear();
            var selectedNode = tvPerfCounters.SelectedNode;
            if (selectedNode != null && selectedNode.Text.StartsWith("<No instances"))
            {
                var category = selectedNode.Parent.Tag as PerformanceCounterCategory;

                IWCFPerfCounterReader reader = WCFPerfCountersOps.reader(_plugin.MatchedSvc.ServiceName);
                var instancesToInclude = reader.GetInstanceNames(category)
                    .Where(i => !i.StartsWith("HostAdminSvc"));

                foreach (var instance in instancesToInclude)
                {
                    var ctxitem = ctxCounterInstance.Items.Add(instance);
                    // A per-iteration copy gives each click handler its own instance name.
                    string instanceName = instance;
                    ctxitem.Click += (_, __) =>
                    {
                        // Changing Text and Tag does not raise AfterSelect, so the handler is
                        // called directly to load the grid for the chosen instance.
                        selectedNode.Text = instanceName;
                        selectedNode.Tag = reader.GetCounter(category, instanceName);
                        tvPerfCounters_AfterSelect(null, new TreeViewEventArgs(selectedNode));
                    };
                }
            }
        }

        private void tsbPauseContinue_Click(object sender, EventArgs e)
        {
            _canUpdate = !_canUpdate;
            SetPauseOrUpdateButton();
        }

        /// <summary>
        /// Sampling follows the Enabled state directly; the Pause/Continue button is not updated
        /// here.
        /// </summary>
        private void ServiceModelPerfCounterControl_EnabledChanged(object sender, EventArgs e)
        {
            _canUpdate = this.Enabled;
        }

        private void tsXAxisScale_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Example: switching from 1 to 10 minutes leaves old at 1 and new at 10 for the next
            // ScrollGraph call.
            _xAxisScaleInMinutes_old = _xAxisScaleInMinutes_new;
            _xAxisScaleInMinutes_new = Convert.ToInt32(tsXAxisScale.SelectedItem);
        }

        /// <summary>
        /// Starts the viewer executable found in the application folder, with no arguments.
        /// </summary>
        private void tsbCustomView_Click(object sender, EventArgs e)
        {
            string exe = System.IO.Path.Combine(Utils.exePath, Constants.perfCounterViewerExe);
            Utils.launchNewProcess(exe, "");
        }
    }
}
