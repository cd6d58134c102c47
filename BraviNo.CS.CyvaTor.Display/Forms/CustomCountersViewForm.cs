/*
 * Samples a user-chosen set of performance counters at a fixed interval and plots each selected
 * counter as a line against time in a date-based chart. A grid below the chart lists each
 * counter's last, max and min values. A background worker loops until the form is disposed: it
 * sleeps for the refresh interval and hands each selected counter state to ReportProgress. The
 * progress handler then reads the next value, adds or extends the curve, scrolls the chart and
 * updates the matching grid row. All counters live in one PerfCounterStateCollection under the key
 * in _selectedPerfInstance, and the worker thread and the UI handlers share it along with the
 * _canUpdate and _haveCounters flags. Counters come from the constructor's array or from the
 * add-counters dialog, which opens when the form is first shown.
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
using BraviNo.CS.CyvaTor.Display.Lib;
using BraviNo.CS.CyvaTor.Display.Controls;
using BraviNo.FS.CyvaTor.DataAccess;

namespace BraviNo.CS.CyvaTor.Display.Forms
{
    public class CustomCountersViewForm : Form
    {
        private IContainer components;
        private ToolStrip toolStrip1;
        private ToolStripButton tsbPauseContinue;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton tsbRefresh;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton tsbClear;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripLabel toolStripLabel3;
        private ToolStripComboBox tsRefreshBox;
        private ToolStripLabel toolStripLabel2;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripComboBox tsXAxisScale;
        private ToolStripLabel toolStripLabel1;
        private SplitContainer splitContainer1;
        private ZedGraphDateControl zgPlot;
        private DataGridView dgvCounterSelection;
        public ToolStripButton tsbCustomView;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripLabel toolStripLabel4;
        private ToolStripTextBox tsTextTitle;
        private DataGridViewCheckBoxColumn SelectCounter;
        private DataGridViewTextBoxColumn CounterName;
        private DataGridViewTextBoxColumn LastValue;
        private DataGridViewTextBoxColumn Max;
        private DataGridViewTextBoxColumn Min;
        private DataGridViewTextBoxColumn CounterType;
        private DataGridViewTextBoxColumn Category;
        private DataGridViewTextBoxColumn Instance;
        private DataGridViewImageColumn Info;

        /// <summary>
        /// Holds every counter state under the single key _selectedPerfInstance; the worker thread
        /// reads it and UI handlers add to it and change selections.
        /// </summary>
        private PerfCounterStateCollection _colxn;
        /// <summary>
        /// Started once in the constructor and never cancelled; its loop ends on its own when the
        /// form becomes disposed.
        /// </summary>
        private BackgroundWorker _uiWorker;
        /// <summary>
        /// Sampling gate checked at the top of each worker cycle; the Pause button toggles it and
        /// closing the form clears it.
        /// </summary>
        private bool _canUpdate;
        /// <summary>
        /// Becomes true only after counters have been added, by the array constructor or the
        /// dialog; until then each worker cycle sleeps the interval and reports nothing.
        /// </summary>
        private bool _haveCounters;

        private Random _rand = new Random();
        /// <summary>
        /// Seconds between worker cycles, set from the refresh combo box; for "10" the worker
        /// sleeps 10 * 1000 = 10000 ms.
        /// </summary>
        private int _refreshRateSec = 1;
        /// <summary>
        /// Current and previous x-axis spans in minutes; both go to ScrollGraph each time a point
        /// is appended.
        /// </summary>
        private int _xAxisScaleInMinutes_new = 1;
        private int _xAxisScaleInMinutes_old = 1;
        /// <summary>
        /// Used as the collection key for every counter in this form and as the starting title
        /// text, not as a performance counter instance name.
        /// </summary>
        private string _selectedPerfInstance = "CustomView";

        /// <summary>
        /// Releases the designer container only on an explicit Dispose, not from a finalizer, then
        /// lets Form dispose its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbar, a horizontal split with the chart on top and the counter grid below,
        /// and wires the control and form events; layout is suspended while building so sizes are
        /// computed once at the end.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle headerStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle rowHeaderStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle rowsStyle = new DataGridViewCellStyle();
            this.toolStrip1 = new ToolStrip();
            this.tsbPauseContinue = new ToolStripButton();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.tsbRefresh = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.tsbClear = new ToolStripButton();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.tsbCustomView = new ToolStripButton();
            this.toolStripLabel3 = new ToolStripLabel();
            this.tsRefreshBox = new ToolStripComboBox();
            this.toolStripLabel2 = new ToolStripLabel();
            this.toolStripSeparator4 = new ToolStripSeparator();
            this.tsXAxisScale = new ToolStripComboBox();
            this.toolStripLabel1 = new ToolStripLabel();
            this.toolStripSeparator5 = new ToolStripSeparator();
            this.toolStripLabel4 = new ToolStripLabel();
            this.tsTextTitle = new ToolStripTextBox();
            this.splitContainer1 = new SplitContainer();
            this.dgvCounterSelection = new DataGridView();
            this.SelectCounter = new DataGridViewCheckBoxColumn();
            this.CounterName = new DataGridViewTextBoxColumn();
            this.LastValue = new DataGridViewTextBoxColumn();
            this.Max = new DataGridViewTextBoxColumn();
            this.Min = new DataGridViewTextBoxColumn();
            this.CounterType = new DataGridViewTextBoxColumn();
            this.Category = new DataGridViewTextBoxColumn();
            this.Instance = new DataGridViewTextBoxColumn();
            this.Info = new DataGridViewImageColumn();
            this.zgPlot = new ZedGraphDateControl();
            this.toolStrip1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((ISupportInitialize)(this.dgvCounterSelection)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
                this.tsbPauseContinue,
                this.toolStripSeparator3,
                this.tsbRefresh,
                this.toolStripSeparator1,
                this.tsbClear,
                this.toolStripSeparator2,
                this.tsbCustomView,
                this.toolStripLabel3,
                this.tsRefreshBox,
                this.toolStripLabel2,
                this.toolStripSeparator4,
                this.tsXAxisScale,
                this.toolStripLabel1,
                this.toolStripSeparator5,
                this.toolStripLabel4,
                this.tsTextTitle});
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(861, 25);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tsbPauseContinue
            // 
            this.tsbPauseContinue.Image = Host.control_pause;
            this.tsbPauseContinue.ImageTransparentColor = Color.Magenta;
            this.tsbPauseContinue.Name = "tsbPauseContinue";
            this.tsbPauseContinue.Size = new Size(110, 22);
            this.tsbPauseContinue.Text = "Pause|Continue";
            this.tsbPauseContinue.ToolTipText = "Pause or Continue updating the graph with performance counter data";
            this.tsbPauseContinue.Click += new EventHandler(this.tsbPauseContinue_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new Size(6, 25);
            // 
            // tsbRefresh
            // 
            this.tsbRefresh.Image = Host.arrow_circle_double;
            this.tsbRefresh.ImageTransparentColor = Color.Magenta;
            this.tsbRefresh.Name = "tsbRefresh";
            this.tsbRefresh.Size = new Size(66, 22);
            this.tsbRefresh.Text = "Refresh";
            this.tsbRefresh.ToolTipText = "Clear the graph and reload counters";
            this.tsbRefresh.Click += new EventHandler(this.tsbRefresh_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(6, 25);
            // 
            // tsbClear
            // 
            this.tsbClear.Image = Host.broom;
            this.tsbClear.ImageTransparentColor = Color.Magenta;
            this.tsbClear.Name = "tsbClear";
            this.tsbClear.Size = new Size(54, 22);
            this.tsbClear.Text = "Clear";
            this.tsbClear.ToolTipText = "Clear the graph";
            this.tsbClear.Click += new EventHandler(this.tsbClear_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(6, 25);
            // 
            // tsbCustomView
            // 
            this.tsbCustomView.Image = Host.plus;
            this.tsbCustomView.ImageTransparentColor = Color.Magenta;
            this.tsbCustomView.Name = "tsbCustomView";
            this.tsbCustomView.Size = new Size(100, 22);
            this.tsbCustomView.Text = "Add Counters";
            this.tsbCustomView.Click += new EventHandler(this.tsbCustomView_Click);
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Alignment = ToolStripItemAlignment.Right;
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Size = new Size(24, 22);
            this.toolStripLabel3.Text = "sec";
            // 
            // tsRefreshBox
            // 
            this.tsRefreshBox.Alignment = ToolStripItemAlignment.Right;
            this.tsRefreshBox.AutoSize = false;
            this.tsRefreshBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.tsRefreshBox.FlatStyle = FlatStyle.System;
            this.tsRefreshBox.Items.AddRange(new object[] {
                "1",
                "2",
                "5",
                "10",
                "20",
                "30"});
            this.tsRefreshBox.Name = "tsRefreshBox";
            this.tsRefreshBox.Size = new Size(50, 23);
            this.tsRefreshBox.ToolTipText = "Performance counter data sampling frequency";
            this.tsRefreshBox.SelectedIndexChanged += new EventHandler(this.tsRefreshBox_SelectedIndexChanged);
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Alignment = ToolStripItemAlignment.Right;
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new Size(77, 22);
            this.toolStripLabel2.Text = "Refresh every";
            this.toolStripLabel2.ToolTipText = "Performance counter data sampling frequency";
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Alignment = ToolStripItemAlignment.Right;
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new Size(6, 25);
            // 
            // tsXAxisScale
            // 
            this.tsXAxisScale.Alignment = ToolStripItemAlignment.Right;
            this.tsXAxisScale.AutoSize = false;
            this.tsXAxisScale.DropDownStyle = ComboBoxStyle.DropDownList;
            this.tsXAxisScale.FlatStyle = FlatStyle.System;
            this.tsXAxisScale.Items.AddRange(new object[] {
                "1",
                "2",
                "5",
                "10",
                "30",
                "60"});
            this.tsXAxisScale.Name = "tsXAxisScale";
            this.tsXAxisScale.Size = new Size(50, 23);
            this.tsXAxisScale.ToolTipText = "Scale from the X-axis (Time)";
            this.tsXAxisScale.SelectedIndexChanged += new EventHandler(this.tsXAxisScale_SelectedIndexChanged);
            this.tsXAxisScale.Click += new EventHandler(this.tsXAxisScale_Click);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Alignment = ToolStripItemAlignment.Right;
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new Size(96, 22);
            this.toolStripLabel1.Text = "X-axis scale(min)";
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new Size(6, 25);
            // 
            // toolStripLabel4
            // 
            this.toolStripLabel4.Name = "toolStripLabel4";
            this.toolStripLabel4.Size = new Size(33, 22);
            this.toolStripLabel4.Text = "Title:";
            // 
            // tsTextTitle
            // 
            this.tsTextTitle.Name = "tsTextTitle";
            this.tsTextTitle.Size = new Size(100, 25);
            this.tsTextTitle.TextChanged += new EventHandler(this.tsTextTitle_TextChanged);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Location = new Point(0, 25);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.zgPlot);
            this.splitContainer1.Panel2.Controls.Add(this.dgvCounterSelection);
            this.splitContainer1.Size = new Size(861, 485);
            this.splitContainer1.SplitterDistance = 306;
            this.splitContainer1.TabIndex = 2;
            // 
            // dgvCounterSelection
            // 
            this.dgvCounterSelection.AllowUserToAddRows = false;
            this.dgvCounterSelection.AllowUserToDeleteRows = false;
            this.dgvCounterSelection.AllowUserToResizeRows = false;
            this.dgvCounterSelection.BackgroundColor = Color.White;
            this.dgvCounterSelection.CellBorderStyle = DataGridViewCellBorderStyle.None;
            this.dgvCounterSelection.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this.dgvCounterSelection.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            headerStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            headerStyle.BackColor = SystemColors.Control;
            headerStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            headerStyle.ForeColor = SystemColors.WindowText;
            headerStyle.SelectionBackColor = SystemColors.Highlight;
            headerStyle.SelectionForeColor = SystemColors.HighlightText;
            this.dgvCounterSelection.ColumnHeadersDefaultCellStyle = headerStyle;
            this.dgvCounterSelection.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvCounterSelection.Columns.AddRange(new DataGridViewColumn[] {
                this.SelectCounter,
                this.CounterName,
                this.LastValue,
                this.Max,
                this.Min,
                this.CounterType,
                this.Category,
                this.Instance,
                this.Info});
            this.dgvCounterSelection.Dock = DockStyle.Fill;
            this.dgvCounterSelection.GridColor = SystemColors.Info;
            this.dgvCounterSelection.Location = new Point(0, 0);
            this.dgvCounterSelection.Name = "dgvCounterSelection";
            this.dgvCounterSelection.ReadOnly = true;
            this.dgvCounterSelection.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            rowHeaderStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            rowHeaderStyle.BackColor = SystemColors.Control;
            rowHeaderStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            rowHeaderStyle.ForeColor = SystemColors.WindowText;
            rowHeaderStyle.SelectionBackColor = SystemColors.Highlight;
            rowHeaderStyle.SelectionForeColor = SystemColors.HighlightText;
            this.dgvCounterSelection.RowHeadersDefaultCellStyle = rowHeaderStyle;
            this.dgvCounterSelection.RowHeadersVisible = false;
            rowsStyle.SelectionBackColor = Color.LightBlue;
            rowsStyle.SelectionForeColor = Color.FromArgb(64, 64, 64);
            this.dgvCounterSelection.RowsDefaultCellStyle = rowsStyle;
            this.dgvCounterSelection.RowTemplate.Height = 20;
            this.dgvCounterSelection.SelectionMode = DataGridViewSelectionMode.CellSelect;
            this.dgvCounterSelection.Size = new Size(861, 175);
            this.dgvCounterSelection.TabIndex = 2;
            this.dgvCounterSelection.CellContentClick += new DataGridViewCellEventHandler(this.dgvCounterSelection_CellContentClick);
            this.dgvCounterSelection.CellMouseEnter += new DataGridViewCellEventHandler(this.dgvCounterSelection_CellMouseEnter);
            this.dgvCounterSelection.CellMouseLeave += new DataGridViewCellEventHandler(this.dgvCounterSelection_CellMouseLeave);
            // 
            // SelectCounter
            // 
            this.SelectCounter.HeaderText = "";
            this.SelectCounter.Name = "SelectCounter";
            this.SelectCounter.ReadOnly = true;
            this.SelectCounter.Width = 20;
            // 
            // CounterName
            // 
            this.CounterName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.CounterName.HeaderText = "Counter Name";
            this.CounterName.Name = "CounterName";
            this.CounterName.ReadOnly = true;
            // 
            // LastValue
            // 
            this.LastValue.HeaderText = "LastValue";
            this.LastValue.Name = "LastValue";
            this.LastValue.ReadOnly = true;
            // 
            // Max
            // 
            this.Max.HeaderText = "Max";
            this.Max.Name = "Max";
            this.Max.ReadOnly = true;
            // 
            // Min
            // 
            this.Min.HeaderText = "Min";
            this.Min.Name = "Min";
            this.Min.ReadOnly = true;
            // 
            // CounterType
            // 
            this.CounterType.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.CounterType.HeaderText = "CounterType";
            this.CounterType.Name = "CounterType";
            this.CounterType.ReadOnly = true;
            // 
            // Category
            // 
            this.Category.HeaderText = "Category";
            this.Category.Name = "Category";
            this.Category.ReadOnly = true;
            // 
            // Instance
            // 
            this.Instance.HeaderText = "Instance";
            this.Instance.Name = "Instance";
            this.Instance.ReadOnly = true;
            // 
            // Info
            // 
            this.Info.HeaderText = "Info";
            this.Info.Name = "Info";
            this.Info.ReadOnly = true;
            // 
            // zgPlot
            // 
            this.zgPlot.Dock = DockStyle.Fill;
            this.zgPlot.Location = new Point(0, 0);
            this.zgPlot.Name = "zgPlot";
            this.zgPlot.ScrollGrace = 0D;
            this.zgPlot.ScrollMaxX = 0D;
            this.zgPlot.ScrollMaxY = 0D;
            this.zgPlot.ScrollMaxY2 = 0D;
            this.zgPlot.ScrollMinX = 0D;
            this.zgPlot.ScrollMinY = 0D;
            this.zgPlot.ScrollMinY2 = 0D;
            this.zgPlot.Size = new Size(861, 306);
            this.zgPlot.TabIndex = 1;
            // 
            // CustomCountersViewForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(861, 510);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "CustomCountersViewForm";
            this.Text = "My Performance Counters";
            this.FormClosing += new FormClosingEventHandler(this.CustomCountersViewForm_FormClosing);
            this.Load += new EventHandler(this.CustomCountersViewForm_Load);
            this.Shown += new EventHandler(this.CustomCountersViewForm_Shown);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            ((ISupportInitialize)(this.dgvCounterSelection)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public CustomCountersViewForm()
        {
            // Must come first: every later line in the constructor uses controls created here.
            InitializeComponent();

            this.Icon = Host.webservice2;

            // Setting Text raises TextChanged, which copies "CustomView" into the chart title; the
            // next line then replaces it with "Custom View".
            tsTextTitle.Text = _selectedPerfInstance;
            zgPlot.GraphPane.Title.Text = "Custom View";

            // Created before the worker starts, so the array constructor and the worker both find
            // it in place.
            _colxn = new PerfCounterStateCollection();

            _uiWorker = new BackgroundWorker();
            _uiWorker.WorkerReportsProgress = true;
            _uiWorker.DoWork += new DoWorkEventHandler(_uiWorker_DoWork);
            _uiWorker.ProgressChanged += new ProgressChangedEventHandler(_uiWorker_ProgressChanged);
            // The worker starts while _canUpdate is still false and _haveCounters false, so it
            // idles until counters are added.
            _uiWorker.RunWorkerAsync();

            // Set after the worker is already running; with no counters yet the loop only sleeps.
            _canUpdate = true;

            // Setting SelectedIndex raises SelectedIndexChanged, which sets the refresh rate to 1
            // s and the x-axis scale to 1 minute.
            tsRefreshBox.SelectedIndex = 0;
            tsXAxisScale.SelectedIndex = 0;
            // Shows the Pause state, because sampling is now enabled.
            SetPauseOrUpdateButton();

            // AxisChange recomputes the empty pane's scales after the initial title and index
            // settings.
            this.zgPlot.Invalidate();
            this.zgPlot.AxisChange();
        }

        /// <summary>
        /// this() runs first, so the worker is already looping while counters are added;
        /// _haveCounters is set last, after the grid exists. The Shown handler still opens the
        /// add-counters dialog afterwards.
        /// </summary>
        public CustomCountersViewForm(PerformanceCounter[] counters)
            : this()
        {
            // Counters are stored under _selectedPerfInstance, the same key every other lookup in
            // this form uses, and all of them start selected.
            _colxn.Add(_selectedPerfInstance, counters);
            foreach (var counter in _colxn.GetCounters(_selectedPerfInstance))
            {
                _colxn.Select(_selectedPerfInstance, counter.Counter.CounterName, counter.Counter.InstanceName);
            }
            InitUI();
            _haveCounters = true;
        }

        /// <summary>
        /// Rebuilds axis titles and the grid from the collection; each row starts with the state's
        /// current selection flag and values, and its Info cell holds the information image.
        /// </summary>
        private void InitUI()
        {
            zgPlot.GraphPane.XAxis.Title.Text = "Time";
            zgPlot.GraphPane.YAxis.Title.Text = "";

            dgvCounterSelection.Rows.Clear();
            var counters = _colxn.GetCounters(_selectedPerfInstance);
            // The grid is rebuilt from scratch, sorted by counter type text, so row order differs
            // from the collection order.
            foreach (var counter in counters.OrderBy(c2 => c2.Counter.CounterType.ToString()))
            {
                dgvCounterSelection.Rows.Add
                (
                    new object[] 
                    { 
                        counter.IsSelected, 
                        counter.Counter.CounterName, 
                        counter.LastValue, 
                        counter.MaxValue, 
                        counter.MinValue, 
                        counter.Counter.CounterType,
                        counter.Counter.CategoryName,
                        counter.Counter.InstanceName,
                        Host.information_balloon
                    }
                );
            }
        }

        /// <summary>
        /// The button shows the action available, so it reads Pause while sampling and Continue
        /// while paused.
        /// </summary>
        private void SetPauseOrUpdateButton()
        {
            if (this._canUpdate)
            {
                this.tsbPauseContinue.Image = Host.control_pause;
                this.tsbPauseContinue.Text = "Pause";
                return;
            }
            this.tsbPauseContinue.Image = Host.control_blue;
            this.tsbPauseContinue.Text = "Continue";
        }

        /// <summary>
        /// Runs on the UI thread for each state the worker reported during a cycle.
        /// </summary>
        void _uiWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            PerfCounterState counter = e.UserState as PerfCounterState;

            try
            {
                // Passes the counter's selection as it is now, not when it was reported; if the
                // user unselected it in between, the curve is removed instead of extended.
                UpdateCounterPlot(counter, counter.IsSelected);
            }
            catch(Exception exp)
            {
                // The exception is logged and not rethrown, so one failing counter does not stop
                // the others in the same cycle.
                Logger.logError(String.Format("Error retrieving counter value. {0}/{1}/{2} : {3}", counter.Counter.CategoryName, counter.Counter.InstanceName, counter.Counter.CounterName, exp.ToString()));
                // An error whose message names the instance unselects the counter, so the worker
                // stops reporting it from the next cycle.
                if (exp.Message.Contains(counter.Counter.InstanceName))
                {
                    counter.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Plots one counter: when selected it takes a fresh sample and starts or extends its
        /// curve, otherwise it removes the curve; the grid row is then refreshed.
        /// </summary>
        private void UpdateCounterPlot(PerfCounterState counter, bool isSelected)
        {
            // The curve name is worked out once and cached on the state. If two counters share a
            // name, the instance is appended, so "Requests" on instances "a" and "b" become
            // "Requests.a" and "Requests.b".
            if (String.IsNullOrEmpty(counter.CurveName))
            {
                var counters = _colxn.GetCounters(_selectedPerfInstance);
                bool isMulti = counters.Where(c => c.Counter.CounterName == counter.Counter.CounterName).Count() > 1;
                counter.CurveName = isMulti ? String.Format("{0}.{1}", counter.Counter.CounterName, counter.Counter.InstanceName) : counter.Counter.CounterName;
            }
            string curveName = counter.CurveName;
            // Null when no curve with this name is on the pane yet, including after Clear.
            CurveItem myCurve = zgPlot.GraphPane.CurveList[curveName];

            if (isSelected)
            {
                // For rate counters, the first NextValue after creating the counter returns 0,
                // since it needs two samples.
                var val = counter.Counter.NextValue();
                // Only LastValue is written here; MaxValue and MinValue are read from the state as
                // they stand.
                counter.LastValue = val;
                if (myCurve == null)
                {
                    // A new curve starts with a single point at the current time.
                    Color dkColor = UIHelper.GetDarkColor();
                    // X values are OLE Automation dates (days as a double), which the date axis
                    // expects.
                    zgPlot.GraphPane.AddCurve(curveName, new List<double>() { DateTime.Now.ToOADate() }.ToArray(), new List<double>() { val }.ToArray(), dkColor, SymbolType.None);
                }
                else
                {
                    var time = DateTime.Now;
                    // ZedGraph's AddCurve creates LineItem curves, so curves this form creates
                    // pass this check.
                    var lineItem = myCurve as LineItem;
                    if (lineItem != null)
                    {
                        myCurve.AddPoint(time.ToOADate(), val);
                        zgPlot.ScrollGraph(time, _xAxisScaleInMinutes_new, _xAxisScaleInMinutes_old);
                    }
                }
            }
            else
            {
                if (myCurve != null)
                {
                    // Unselecting drops the curve and its history; selecting again starts a new
                    // curve with a new colour.
                    zgPlot.GraphPane.CurveList.Remove(myCurve);
                }
            }

            // Axis ranges are recalculated for the new data before the repaint is requested.
            this.zgPlot.AxisChange();
            this.zgPlot.Invalidate();

            // Runs after the sample, so the grid shows the value just read.
            UpdateTableValues(counter);
        }

        /// <summary>
        /// Updates only when the state is selected; unselected counters keep whatever values their
        /// row last showed.
        /// </summary>
        private void UpdateTableValues(PerfCounterState counter)
        {
            if (counter.IsSelected)
            {
                foreach (DataGridViewRow row in this.dgvCounterSelection.Rows)
                {
                    // Cell indexes follow the column order in InitializeComponent. Reordering the
                    // columns breaks this.
                    string cName = row.Cells[(int)DataGridviewColumnIndex.CounterName].Value.ToString();
                    // Convert.ToBoolean returns false for a null cell value, so an unset checkbox
                    // counts as unchecked.
                    bool isSelected = Convert.ToBoolean(row.Cells[(int)DataGridviewColumnIndex.Select].Value);

                    string instName = row.Cells[(int)DataGridviewColumnIndex.Instance].Value.ToString();

                    // Rows are matched by name and instance rather than position because InitUI
                    // sorts them by counter type.
                    if (isSelected && cName == counter.Counter.CounterName && counter.Counter.InstanceName == instName)
                    {
                        row.Cells[(int)DataGridviewColumnIndex.LastValue].Value = counter.LastValue;
                        row.Cells[(int)DataGridviewColumnIndex.Max].Value = counter.MaxValue;
                        row.Cells[(int)DataGridviewColumnIndex.Min].Value = counter.MinValue;
                        // The first row matching name and instance is the only one updated.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and never touches controls directly; all UI work goes
        /// through ReportProgress.
        /// </summary>
        void _uiWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!IsDisposed)
            {
                // The loop ends once the form is disposed; while _canUpdate is false the loop idles
                // in the 100 ms branch instead of sampling.
                if (_canUpdate)
                {
                    // The interval is re-read on every cycle, so a new refresh rate applies from
                    // the next sleep. Pausing during a 30 s sleep (30 * 1000 = 30000 ms) still
                    // delivers that round of samples, because _canUpdate was checked before the
                    // sleep.
                    Thread.Sleep((_refreshRateSec * 1000));
                    if (_haveCounters)
                    {
                        // Copied to an array so the loop walks a fixed snapshot of the collection.
                        var counters = _colxn.GetCounters(_selectedPerfInstance).ToArray();
                        foreach (var counter in counters)
                        {
                            BackgroundWorker worker = sender as BackgroundWorker;
                            if (counter.IsSelected)
                            {
                                // ReportProgress raises ProgressChanged on the thread that started
                                // the worker, here the UI thread, so chart and grid updates happen
                                // there.
                                worker.ReportProgress(0, counter);
                            }
                        }
                    }
                }
                else
                {
                    // Short sleep while paused, so resuming takes effect within about 100 ms.
                    Thread.Sleep(100);
                }
            }
        }
        /// <summary>
        /// Removes every curve and its history but leaves selections and grid values unchanged.
        /// </summary>
        private void tsbClear_Click(object sender, EventArgs e)
        {
            // Selected counters get new curves on the next tick, since their curve lookup then
            // returns null.
            zgPlot.GraphPane.CurveList.Clear();
            zgPlot.Invalidate(true);
            zgPlot.AxisChange();
        }

        private void tsbPauseContinue_Click(object sender, EventArgs e)
        {
            // Only the flag flips here; the worker picks up the change at the start of its next
            // cycle.
            _canUpdate = !_canUpdate;
            SetPauseOrUpdateButton();
        }

        /// <summary>
        /// Replots every counter on the UI thread right away, taking one extra sample for each
        /// selected counter outside the worker's schedule.
        /// </summary>
        private void tsbRefresh_Click(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(_selectedPerfInstance))
            {
                var counters = _colxn.GetCounters(_selectedPerfInstance).ToArray();
                foreach (var counter in counters)
                {
                    UpdateCounterPlot(counter, counter.IsSelected);
                }
            }
        }

        private void tsXAxisScale_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The previous scale is kept for ScrollGraph; going from 1 to 5 minutes gives old = 1,
            // new = 5.
            _xAxisScaleInMinutes_old = _xAxisScaleInMinutes_new;
            // Items are the strings "1" to "60", converted to whole minutes.
            _xAxisScaleInMinutes_new = Convert.ToInt32(tsXAxisScale.SelectedItem);
        }

        private void tsRefreshBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Takes effect at the worker's next sleep; the sleep in progress still runs its old
            // length.
            _refreshRateSec = Convert.ToInt32(tsRefreshBox.SelectedItem);
        }

        private void tsXAxisScale_Click(object sender, EventArgs e)
        {
        }

        private void dgvCounterSelection_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            // Shows a hand cursor only over the Info column, whose cells open the help text.
            if (e.ColumnIndex == (int)DataGridviewColumnIndex.Info)
            {
                this.Cursor = Cursors.Hand;
            }
        }

        private void dgvCounterSelection_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == (int)DataGridviewColumnIndex.Info)
            {
                this.Cursor = Cursors.Default;
            }
        }

        private void dgvCounterSelection_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header cells report row index -1 and are ignored.
            if (e.RowIndex >= 0)
            {
                // This is the collection key, not the counter's category.
                string collectionKey = _selectedPerfInstance;
                string instName = dgvCounterSelection.Rows[e.RowIndex].Cells[(int)DataGridviewColumnIndex.Instance].Value.ToString();
                if (e.ColumnIndex == (int)DataGridviewColumnIndex.Select)
                {
                    string counterName = dgvCounterSelection.Rows[e.RowIndex].Cells[(int)DataGridviewColumnIndex.CounterName].Value.ToString();
                    // The old checkbox value is read before toggling; the grid cell and the
                    // collection selection are then set to the opposite.
                    var selected = Convert.ToBoolean(dgvCounterSelection.Rows[e.RowIndex].Cells[e.ColumnIndex].Value);
                    var newSelected = !selected;

                    // The checkbox column is read-only, so the click toggles the value in code.
                    dgvCounterSelection.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = newSelected;

                    if (newSelected)
                    {
                        _colxn.Select(collectionKey, counterName, instName);
                    }
                    else
                    {
                        _colxn.UnSelect(collectionKey, counterName, instName);
                    }

                    // Every counter is replotted at once: this adds a sample to selected ones and
                    // removes curves of unselected ones.
                    if (!String.IsNullOrEmpty(_selectedPerfInstance))
                    {
                        var counters = _colxn.GetCounters(_selectedPerfInstance).ToArray();
                        foreach (var counter in counters)
                        {
                            UpdateCounterPlot(counter, counter.IsSelected);
                        }
                    }
                }
                else if (e.ColumnIndex == (int)DataGridviewColumnIndex.Info)
                {
                    // Finds the state by collection key, counter name and instance, the same pair
                    // used to match grid rows.
                    var counter = _colxn.GetCounter(collectionKey, dgvCounterSelection.Rows[e.RowIndex].Cells[(int)DataGridviewColumnIndex.CounterName].Value.ToString(), instName);
                    string title = "Help for " + counter.Counter.CounterName;
                    // The dialog shows the counter's help text under a title built from its name.
                    var counterForm = new TextBoxForm(title, counter.Counter.CounterHelp);
                    // Integer division: a width of 301 becomes (301 / 4) * 3 = 225.
                    counterForm.Width = (counterForm.Width / 4) * 3;
                    counterForm.Height = (counterForm.Height / 4) * 3;
                    counterForm.ShowDialog();
                    // A form shown with ShowDialog is not disposed when it closes, so it is
                    // disposed here.
                    counterForm.Dispose();
                }
            }

        }

        private void CustomCountersViewForm_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens the add-counters dialog; on OK it merges the chosen counters into the collection,
        /// selects the new states, rebuilds the grid and enables sampling.
        /// </summary>
        private void ShowAddCounters()
        {
            var newCounters = new AddCustomCountersForm();
            // Any result other than OK leaves the collection, grid and flags unchanged.
            if (newCounters.ShowDialog() == DialogResult.OK)
            {
                // Only the states returned here are selected; counters already present keep their
                // selection.
                var newStates = _colxn.AddOrInsert(_selectedPerfInstance, newCounters.PerfCounterInstances.ToArray());
                foreach (var counter in newStates)
                {
                    _colxn.Select(_selectedPerfInstance, counter.Counter.CounterName, counter.Counter.InstanceName);
                }
                InitUI();
                // Set only after InitUI, so the worker reports counters only once their rows
                // exist.
                _haveCounters = true;
            }
            // Reached on both OK and cancel, so the dialog is always disposed.
            newCounters.Dispose();
        }

        private void tsTextTitle_TextChanged(object sender, EventArgs e)
        {
            // Each keystroke retitles the chart at once.
            zgPlot.GraphPane.Title.Text = tsTextTitle.Text;
            zgPlot.Invalidate();
        }

        private void tsbCustomView_Click(object sender, EventArgs e)
        {
            ShowAddCounters();
        }

        private void CustomCountersViewForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // With _canUpdate false, the worker loop sends no further samples once its current
            // cycle ends.
            _canUpdate = false;
        }

        /// <summary>
        /// Runs once, when the form is first displayed, so every new view opens by asking for
        /// counters, including one already built with an array.
        /// </summary>
        private void CustomCountersViewForm_Shown(object sender, EventArgs e)
        {
            ShowAddCounters();
        }
    }
}
