namespace BraviNo.CS.CyvaTor.Display.NodeUIPlugins.ServiceModelPerfCounter
{
    partial class ServiceModelPerfCounterControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbPauseContinue = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbCustomView = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
            this.tsRefreshBox = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.tsXAxisScale = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.spcMain = new System.Windows.Forms.SplitContainer();
            this.eventNotifierControl1 = new BraviNo.CS.CyvaTor.Tool.EventNotifierControl();
            this.spcGraphAndCounterList = new System.Windows.Forms.SplitContainer();
            this.spcTreeAndGraph = new System.Windows.Forms.SplitContainer();
            this.tvPerfCounters = new System.Windows.Forms.TreeView();
            this.treeImages = new System.Windows.Forms.ImageList(this.components);
            this.zgPlot = new BraviNo.CS.CyvaTor.Display.Controls.ZedGraphDateControl();
            this.dgvCounterSelection = new System.Windows.Forms.DataGridView();
            this.SelectCounter = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.CounterName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LastValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Max = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Min = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CounterType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Info = new System.Windows.Forms.DataGridViewImageColumn();
            this.ctxCounterInstance = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.toolStrip1.SuspendLayout();
            this.spcMain.Panel1.SuspendLayout();
            this.spcMain.Panel2.SuspendLayout();
            this.spcMain.SuspendLayout();
            this.spcGraphAndCounterList.Panel1.SuspendLayout();
            this.spcGraphAndCounterList.Panel2.SuspendLayout();
            this.spcGraphAndCounterList.SuspendLayout();
            this.spcTreeAndGraph.Panel1.SuspendLayout();
            this.spcTreeAndGraph.Panel2.SuspendLayout();
            this.spcTreeAndGraph.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvCounterSelection)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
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
            this.toolStripLabel1});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(845, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tsbPauseContinue
            // 
            this.tsbPauseContinue.Image = Host.control_pause;
            this.tsbPauseContinue.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbPauseContinue.Name = "tsbPauseContinue";
            this.tsbPauseContinue.Size = new System.Drawing.Size(110, 22);
            this.tsbPauseContinue.Text = "Pause|Continue";
            this.tsbPauseContinue.ToolTipText = "Pause or Continue updating the graph with performance counter data";
            this.tsbPauseContinue.Click += new System.EventHandler(this.tsbPauseContinue_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbRefresh
            // 
            this.tsbRefresh.Image = Host.arrow_circle_double;
            this.tsbRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRefresh.Name = "tsbRefresh";
            this.tsbRefresh.Size = new System.Drawing.Size(66, 22);
            this.tsbRefresh.Text = "Refresh";
            this.tsbRefresh.ToolTipText = "Clear the graph and reload counters";
            this.tsbRefresh.Click += new System.EventHandler(this.tsbRefresh_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbClear
            // 
            this.tsbClear.Image = Host.broom;
            this.tsbClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbClear.Name = "tsbClear";
            this.tsbClear.Size = new System.Drawing.Size(54, 22);
            this.tsbClear.Text = "Clear";
            this.tsbClear.ToolTipText = "Clear the graph";
            this.tsbClear.Click += new System.EventHandler(this.tsbClear_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbCustomView
            // 
            this.tsbCustomView.Image = Host.chartGreen_16x16;
            this.tsbCustomView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbCustomView.Name = "tsbCustomView";
            this.tsbCustomView.Size = new System.Drawing.Size(97, 22);
            this.tsbCustomView.Text = "Custom View";
            this.tsbCustomView.Click += new System.EventHandler(this.tsbCustomView_Click);
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Size = new System.Drawing.Size(24, 22);
            this.toolStripLabel3.Text = "sec";
            // 
            // tsRefreshBox
            // 
            this.tsRefreshBox.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsRefreshBox.AutoSize = false;
            this.tsRefreshBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tsRefreshBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.tsRefreshBox.Items.AddRange(new object[] {
            "1",
            "2",
            "5",
            "10",
            "20",
            "30"});
            this.tsRefreshBox.Name = "tsRefreshBox";
            this.tsRefreshBox.Size = new System.Drawing.Size(50, 23);
            this.tsRefreshBox.ToolTipText = "Performance counter data sampling frequency";
            this.tsRefreshBox.SelectedIndexChanged += new System.EventHandler(this.tsRefreshBox_SelectedIndexChanged);
            this.tsRefreshBox.Click += new System.EventHandler(this.tsRefreshBox_Click);
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(77, 22);
            this.toolStripLabel2.Text = "Refresh every";
            this.toolStripLabel2.ToolTipText = "Performance counter data sampling frequency";
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // tsXAxisScale
            // 
            this.tsXAxisScale.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsXAxisScale.AutoSize = false;
            this.tsXAxisScale.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tsXAxisScale.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.tsXAxisScale.Items.AddRange(new object[] {
            "1",
            "2",
            "5",
            "10",
            "30",
            "60"});
            this.tsXAxisScale.Name = "tsXAxisScale";
            this.tsXAxisScale.Size = new System.Drawing.Size(50, 23);
            this.tsXAxisScale.ToolTipText = "Scale from the X-axis (Time)";
            this.tsXAxisScale.SelectedIndexChanged += new System.EventHandler(this.tsXAxisScale_SelectedIndexChanged);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(96, 22);
            this.toolStripLabel1.Text = "X-axis scale(min)";
            // 
            // spcMain
            // 
            this.spcMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spcMain.IsSplitterFixed = true;
            this.spcMain.Location = new System.Drawing.Point(0, 25);
            this.spcMain.Name = "spcMain";
            this.spcMain.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // spcMain.Panel1
            // 
            this.spcMain.Panel1.Controls.Add(this.eventNotifierControl1);
            this.spcMain.Panel1MinSize = 20;
            // 
            // spcMain.Panel2
            // 
            this.spcMain.Panel2.Controls.Add(this.spcGraphAndCounterList);
            this.spcMain.Size = new System.Drawing.Size(845, 425);
            this.spcMain.SplitterDistance = 25;
            this.spcMain.SplitterWidth = 1;
            this.spcMain.TabIndex = 1;
            // 
            // eventNotifierControl1
            // 
            this.eventNotifierControl1.BackColor = System.Drawing.Color.Snow;
            this.eventNotifierControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.eventNotifierControl1.Location = new System.Drawing.Point(0, 0);
            this.eventNotifierControl1.Name = "eventNotifierControl1";
            this.eventNotifierControl1.Size = new System.Drawing.Size(845, 20);
            this.eventNotifierControl1.TabIndex = 0;
            // 
            // spcGraphAndCounterList
            // 
            this.spcGraphAndCounterList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spcGraphAndCounterList.Location = new System.Drawing.Point(0, 0);
            this.spcGraphAndCounterList.Name = "spcGraphAndCounterList";
            this.spcGraphAndCounterList.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // spcGraphAndCounterList.Panel1
            // 
            this.spcGraphAndCounterList.Panel1.Controls.Add(this.spcTreeAndGraph);
            // 
            // spcGraphAndCounterList.Panel2
            // 
            this.spcGraphAndCounterList.Panel2.Controls.Add(this.dgvCounterSelection);
            this.spcGraphAndCounterList.Size = new System.Drawing.Size(845, 399);
            this.spcGraphAndCounterList.SplitterDistance = 253;
            this.spcGraphAndCounterList.TabIndex = 0;
            // 
            // spcTreeAndGraph
            // 
            this.spcTreeAndGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spcTreeAndGraph.Location = new System.Drawing.Point(0, 0);
            this.spcTreeAndGraph.Name = "spcTreeAndGraph";
            // 
            // spcTreeAndGraph.Panel1
            // 
            this.spcTreeAndGraph.Panel1.Controls.Add(this.tvPerfCounters);
            // 
            // spcTreeAndGraph.Panel2
            // 
            this.spcTreeAndGraph.Panel2.Controls.Add(this.zgPlot);
            this.spcTreeAndGraph.Size = new System.Drawing.Size(845, 253);
            this.spcTreeAndGraph.SplitterDistance = 223;
            this.spcTreeAndGraph.TabIndex = 1;
            // 
            // tvPerfCounters
            // 
            this.tvPerfCounters.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tvPerfCounters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvPerfCounters.ImageIndex = 0;
            this.tvPerfCounters.ImageList = this.treeImages;
            this.tvPerfCounters.Location = new System.Drawing.Point(0, 0);
            this.tvPerfCounters.Name = "tvPerfCounters";
            this.tvPerfCounters.SelectedImageIndex = 0;
            this.tvPerfCounters.Size = new System.Drawing.Size(223, 253);
            this.tvPerfCounters.TabIndex = 0;
            this.tvPerfCounters.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvPerfCounters_AfterSelect);
            this.tvPerfCounters.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvPerfCounters_MouseDown);
            // 
            // treeImages
            // 
            this.treeImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.treeImages.ImageSize = new System.Drawing.Size(16, 16);
            this.treeImages.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // zgPlot
            // 
            this.zgPlot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.zgPlot.Location = new System.Drawing.Point(0, 0);
            this.zgPlot.Name = "zgPlot";
            this.zgPlot.ScrollGrace = 0D;
            this.zgPlot.ScrollMaxX = 0D;
            this.zgPlot.ScrollMaxY = 0D;
            this.zgPlot.ScrollMaxY2 = 0D;
            this.zgPlot.ScrollMinX = 0D;
            this.zgPlot.ScrollMinY = 0D;
            this.zgPlot.ScrollMinY2 = 0D;
            this.zgPlot.Size = new System.Drawing.Size(618, 253);
            this.zgPlot.TabIndex = 0;
            // 
            // dgvCounterSelection
            // 
            this.dgvCounterSelection.AllowUserToAddRows = false;
            this.dgvCounterSelection.AllowUserToDeleteRows = false;
            this.dgvCounterSelection.AllowUserToResizeRows = false;
            this.dgvCounterSelection.BackgroundColor = System.Drawing.Color.White;
            this.dgvCounterSelection.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.dgvCounterSelection.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this.dgvCounterSelection.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            this.dgvCounterSelection.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvCounterSelection.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvCounterSelection.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.SelectCounter,
            this.CounterName,
            this.LastValue,
            this.Max,
            this.Min,
            this.CounterType,
            this.Info});
            this.dgvCounterSelection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvCounterSelection.GridColor = System.Drawing.SystemColors.Info;
            this.dgvCounterSelection.Location = new System.Drawing.Point(0, 0);
            this.dgvCounterSelection.Name = "dgvCounterSelection";
            this.dgvCounterSelection.ReadOnly = true;
            this.dgvCounterSelection.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            this.dgvCounterSelection.RowHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.dgvCounterSelection.RowHeadersVisible = false;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.Color.LightBlue;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.dgvCounterSelection.RowsDefaultCellStyle = dataGridViewCellStyle3;
            this.dgvCounterSelection.RowTemplate.Height = 20;
            this.dgvCounterSelection.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvCounterSelection.Size = new System.Drawing.Size(845, 142);
            this.dgvCounterSelection.TabIndex = 1;
            this.dgvCounterSelection.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvCounterSelection_CellContentClick);
            this.dgvCounterSelection.CellMouseEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvCounterSelection_CellMouseEnter);
            this.dgvCounterSelection.CellMouseLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvCounterSelection_CellMouseLeave);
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
            this.CounterName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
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
            this.CounterType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.CounterType.HeaderText = "CounterType";
            this.CounterType.Name = "CounterType";
            this.CounterType.ReadOnly = true;
            // 
            // Info
            // 
            this.Info.HeaderText = "Info";
            this.Info.Name = "Info";
            this.Info.ReadOnly = true;
            // 
            // ctxCounterInstance
            // 
            this.ctxCounterInstance.Name = "ctxCounterInstance";
            this.ctxCounterInstance.Size = new System.Drawing.Size(61, 4);
            this.ctxCounterInstance.Opening += new System.ComponentModel.CancelEventHandler(this.ctxCounterInstance_Opening);
            // 
            // ServiceModelPerfCounterControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.spcMain);
            this.Controls.Add(this.toolStrip1);
            this.Name = "ServiceModelPerfCounterControl";
            this.Size = new System.Drawing.Size(845, 450);
            this.EnabledChanged += new System.EventHandler(this.ServiceModelPerfCounterControl_EnabledChanged);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.spcMain.Panel1.ResumeLayout(false);
            this.spcMain.Panel2.ResumeLayout(false);
            this.spcMain.ResumeLayout(false);
            this.spcGraphAndCounterList.Panel1.ResumeLayout(false);
            this.spcGraphAndCounterList.Panel2.ResumeLayout(false);
            this.spcGraphAndCounterList.ResumeLayout(false);
            this.spcTreeAndGraph.Panel1.ResumeLayout(false);
            this.spcTreeAndGraph.Panel2.ResumeLayout(false);
            this.spcTreeAndGraph.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvCounterSelection)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton tsbClear;
        private System.Windows.Forms.SplitContainer spcMain;
        private System.Windows.Forms.TreeView tvPerfCounters;
        private System.Windows.Forms.SplitContainer spcGraphAndCounterList;
        private System.Windows.Forms.DataGridView dgvCounterSelection;
        private System.Windows.Forms.ToolStripButton tsbRefresh;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ImageList treeImages;
        private BraviNo.CS.CyvaTor.Tool.EventNotifierControl eventNotifierControl1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripComboBox tsRefreshBox;
        private System.Windows.Forms.ToolStripLabel toolStripLabel3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private BraviNo.CS.CyvaTor.Display.Controls.ZedGraphDateControl zgPlot;
        private System.Windows.Forms.ContextMenuStrip ctxCounterInstance;
        private System.Windows.Forms.ToolStripButton tsbPauseContinue;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.DataGridViewCheckBoxColumn SelectCounter;
        private System.Windows.Forms.DataGridViewTextBoxColumn CounterName;
        private System.Windows.Forms.DataGridViewTextBoxColumn LastValue;
        private System.Windows.Forms.DataGridViewTextBoxColumn Max;
        private System.Windows.Forms.DataGridViewTextBoxColumn Min;
        private System.Windows.Forms.DataGridViewTextBoxColumn CounterType;
        private System.Windows.Forms.DataGridViewImageColumn Info;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripComboBox tsXAxisScale;
        public System.Windows.Forms.ToolStripButton tsbCustomView;
        public System.Windows.Forms.SplitContainer spcTreeAndGraph;
    }
}
