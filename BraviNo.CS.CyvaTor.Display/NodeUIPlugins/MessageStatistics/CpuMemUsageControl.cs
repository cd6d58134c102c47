/*
 * A tabbed control that charts the CPU usage and private-working-set memory of a hosted service's
 * process over time. The constructor builds the tabs and styles both charts. Setup must run before
 * Reload, since it supplies the service and the statistics table that Reload queries. Reload
 * clears both charts, reads every statistics row for the service's host process, and redraws the
 * charts from those rows. GetGraph hands out a copy of the pane on the selected tab.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using ZedGraph;

using BraviNo.CS.CyvaTor.Display.Controls;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.Plugins;
using ProcessStatistics = BraviNo.FS.CyvaTor.DataAccess.ProcessStatistics;

namespace BraviNo.CS.CyvaTor.Display.NodeUIPlugins.MessageStatistics
{
    [ExcludeFromCodeCoverage]
    public class CpuMemUsageControl : UserControl, IChartControl 
    {
        private IContainer components = null;
        private ZedGraphControl zgControlCPU;
        private TabControl tabControl1;
        private TabPage tabPageCPU;
        private TabPage tabPageMem;
        private ZedGraphControl zgControlMemory;
        /// <summary>
        /// These three fields stay null until Setup runs.
        /// </summary>
        private MessageStatisticsUIPlugin _msgStatUI;
        private IHostedService _svc;
        private ChartTable<ProcessStatistics.Table> _dbTable;

        public CpuMemUsageControl()
        {
            InitializeComponent();
            SetupCharts();
            // ZedGraph makes a chart's window in its constructor, before the chart is on its page. Mono
            // moves it onto the page only if the page's window is made while shown; a hidden page's
            // window left it off the page (a blank Memory tab). Windows does this move itself.
            tabPageMem.HandleCreated += (s, e) => { tabPageMem.Controls.Remove(zgControlMemory); tabPageMem.Controls.Add(zgControlMemory); };
        }

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.zgControlCPU = new BraviNo.CS.CyvaTor.Display.Controls.ZedGraphDateControl();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageCPU = new System.Windows.Forms.TabPage();
            this.tabPageMem = new System.Windows.Forms.TabPage();
            this.zgControlMemory = new BraviNo.CS.CyvaTor.Display.Controls.ZedGraphDateControl();
            this.tabControl1.SuspendLayout();
            this.tabPageCPU.SuspendLayout();
            this.tabPageMem.SuspendLayout();
            this.SuspendLayout();
            // 
            // zgControlCPU
            // 
            this.zgControlCPU.Dock = System.Windows.Forms.DockStyle.Fill;
            this.zgControlCPU.Location = new System.Drawing.Point(3, 3);
            this.zgControlCPU.Name = "zgControlCPU";
            this.zgControlCPU.ScrollGrace = 0D;
            this.zgControlCPU.ScrollMaxX = 0D;
            this.zgControlCPU.ScrollMaxY = 0D;
            this.zgControlCPU.ScrollMaxY2 = 0D;
            this.zgControlCPU.ScrollMinX = 0D;
            this.zgControlCPU.ScrollMinY = 0D;
            this.zgControlCPU.ScrollMinY2 = 0D;
            this.zgControlCPU.Size = new System.Drawing.Size(455, 332);
            this.zgControlCPU.TabIndex = 0;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageCPU);
            this.tabControl1.Controls.Add(this.tabPageMem);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(469, 364);
            this.tabControl1.TabIndex = 2;
            // 
            // tabPageCPU
            // 
            this.tabPageCPU.Controls.Add(this.zgControlCPU);
            this.tabPageCPU.Location = new System.Drawing.Point(4, 22);
            this.tabPageCPU.Name = "tabPageCPU";
            this.tabPageCPU.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageCPU.Size = new System.Drawing.Size(461, 338);
            this.tabPageCPU.TabIndex = 0;
            this.tabPageCPU.Text = "CPU Usage";
            this.tabPageCPU.UseVisualStyleBackColor = true;
            // 
            // tabPageMem
            // 
            this.tabPageMem.Controls.Add(this.zgControlMemory);
            this.tabPageMem.Location = new System.Drawing.Point(4, 22);
            this.tabPageMem.Name = "tabPageMem";
            this.tabPageMem.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMem.Size = new System.Drawing.Size(461, 338);
            this.tabPageMem.TabIndex = 1;
            this.tabPageMem.Text = "Memory (Private working set)";
            this.tabPageMem.UseVisualStyleBackColor = true;
            // 
            // zgControlMemory
            // 
            this.zgControlMemory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.zgControlMemory.Location = new System.Drawing.Point(3, 3);
            this.zgControlMemory.Name = "zgControlMemory";
            this.zgControlMemory.ScrollGrace = 0D;
            this.zgControlMemory.ScrollMaxX = 0D;
            this.zgControlMemory.ScrollMaxY = 0D;
            this.zgControlMemory.ScrollMaxY2 = 0D;
            this.zgControlMemory.ScrollMinX = 0D;
            this.zgControlMemory.ScrollMinY = 0D;
            this.zgControlMemory.ScrollMinY2 = 0D;
            this.zgControlMemory.Size = new System.Drawing.Size(455, 332);
            this.zgControlMemory.TabIndex = 1;
            // 
            // CpuMemUsageControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.Name = "CpuMemUsageControl";
            this.Size = new System.Drawing.Size(469, 364);
            this.tabControl1.ResumeLayout(false);
            this.tabPageCPU.ResumeLayout(false);
            this.tabPageMem.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        
        /// <summary>
        /// Both charts get the same styling: a white to light goldenrod gradient at 45 degrees,
        /// with major grid lines on both axes.
        /// </summary>
        private void SetupCharts()
        {
            this.zgControlCPU.GraphPane.Title.Text = "CPU Usage";
            this.zgControlCPU.GraphPane.XAxis.Title.Text = "Time";
            this.zgControlCPU.GraphPane.YAxis.Title.Text = "% CPU";
            this.zgControlCPU.GraphPane.Chart.Fill = new Fill(System.Drawing.Color.White, 
                                                              System.Drawing.Color.LightGoldenrodYellow,
                                                              45.0F);
            this.zgControlCPU.GraphPane.XAxis.MajorGrid.IsVisible = true;
            this.zgControlCPU.GraphPane.YAxis.MajorGrid.IsVisible = true;

            this.zgControlMemory.GraphPane.Title.Text = "Memory Usage (Private working set)";
            this.zgControlMemory.GraphPane.XAxis.Title.Text = "Time";
            this.zgControlMemory.GraphPane.YAxis.Title.Text = "Size (KB)";
            this.zgControlMemory.GraphPane.Chart.Fill = new Fill(System.Drawing.Color.White, 
                                                                 System.Drawing.Color.LightGoldenrodYellow, 
                                                                 45.0F);
            this.zgControlMemory.GraphPane.XAxis.MajorGrid.IsVisible = true;
            this.zgControlMemory.GraphPane.YAxis.MajorGrid.IsVisible = true;
        }

        public void Setup<T>(MessageStatisticsUIPlugin plugin, IHostedService hostedSvc, ChartTable<T> dbTable) where T : class
        {
            _msgStatUI = plugin;
            // Only a ChartTable of ProcessStatistics.Table is kept; with any other T the cast
            // gives null, so Reload needs this table type.
            _dbTable = dbTable as ChartTable<ProcessStatistics.Table>;
            _svc = hostedSvc;
        }

        public void Reload()
        {
            // Curves are cleared first so that each reload replaces the old curves rather than
            // adding to them.
            this.zgControlMemory.GraphPane.CurveList.Clear();
            this.zgControlCPU.GraphPane.CurveList.Clear();

            var results = _dbTable.Table.GetStatisticsByProcessID(_svc.HostProcessId);
            this.CreateCharts(results);
            this.zgControlCPU.Invalidate();
            this.zgControlMemory.Invalidate();
        }

        /// <summary>
        /// Each row gives one point on each chart. Both curves share one array of times, so point i
        /// on either chart comes from the same row. An empty array gives empty curves.
        /// </summary>
        private void CreateCharts(ProcessStatisticsDTO[] rsp)
        {
            var title = "Memory usage";
            var titleCPU = "CPU usage";
            // ToOADate turns each time into a day count as a double; noon on a day is that day's
            // whole number plus 0.5.
            var times = rsp.Select(p => p.CreatedDate.ToOADate()).ToArray();
            var values = rsp.Select(p => p.MemoryUsageKB).ToArray();
            var cpus   = rsp.Select(p => p.CpuUsage      ).ToArray();

            this.zgControlMemory.GraphPane.AddCurve(title, new PointPairList(times, values), System.Drawing.Color.Blue, SymbolType.Star);
            this.zgControlCPU.GraphPane.AddCurve(titleCPU, new PointPairList(times, cpus), System.Drawing.Color.Blue, SymbolType.Star);
            // AxisChange refits the axis ranges to the new points; without it, the scales from the
            // previous data would stay.
            this.zgControlCPU.AxisChange();
            this.zgControlMemory.AxisChange();
        }

        /// <summary>
        /// FromDate and ToDate throw NotSupportedException, so callers must not read them on this
        /// control.
        /// </summary>
        public DateTime FromDate
        {
            get { throw new NotSupportedException(); }
        }

        public DateTime ToDate
        {
            get { throw new NotSupportedException(); }
        }

        public string Title
        {
            get { return "Host Process CPU and Memory Usage"; }
        }

        public ZedGraph.GraphPane GetGraph()
        {
            // The caller gets a clone, so changing it leaves the displayed chart as it is.
            return tabControl1.SelectedTab == tabPageMem ? zgControlMemory.GraphPane.Clone()
                                                         : zgControlCPU.GraphPane.Clone();
        }

    }
}
