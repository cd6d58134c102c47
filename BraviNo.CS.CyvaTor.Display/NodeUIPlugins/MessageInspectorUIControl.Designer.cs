using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BraviNo.CS.CyvaTor.Display.NodeUIPlugins
{
    partial class MessageInspectorUIControl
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
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbSearch = new System.Windows.Forms.ToolStripButton();
            this.tbSearch = new System.Windows.Forms.ToolStripTextBox();
            this.tsbClear = new System.Windows.Forms.ToolStripButton();
            this.tsbView = new System.Windows.Forms.ToolStripDropDownButton();
            this.viewAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewFaultsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewNonfaultsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsbSave = new System.Windows.Forms.ToolStripDropDownButton();
            this.saveRequestToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveResponseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tslinkIsAutoRefresh = new System.Windows.Forms.ToolStripLabel();
            this.refreshTimer = new System.Windows.Forms.Timer(this.components);
            this.spcMain = new System.Windows.Forms.SplitContainer();
            this.tvMsgs = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.spcReqResp = new System.Windows.Forms.SplitContainer();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.pbReq = new System.Windows.Forms.PictureBox();
            this.xmlRequest = new BraviNo.CS.CyvaTor.Display.NodeUIPlugins.MessageViewerControl();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.xmlResponse = new BraviNo.CS.CyvaTor.Display.NodeUIPlugins.MessageViewerControl();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.panelRespHeader = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.pbResp = new System.Windows.Forms.PictureBox();
            this.toolStrip1.SuspendLayout();
            this.spcMain.Panel1.SuspendLayout();
            this.spcMain.Panel2.SuspendLayout();
            this.spcMain.SuspendLayout();
            this.spcReqResp.Panel1.SuspendLayout();
            this.spcReqResp.Panel2.SuspendLayout();
            this.spcReqResp.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbReq)).BeginInit();
            this.panelRespHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbResp)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton1,
            this.toolStripSeparator1,
            this.tsbSearch,
            this.tbSearch,
            this.tsbClear,
            this.tsbView,
            this.tsbSave,
            this.tslinkIsAutoRefresh});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(591, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.Image = Host.arrow_circle_double;
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(63, 22);
            this.toolStripButton1.Text = "Reload";
            this.toolStripButton1.ToolTipText = "Reload all messages";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbSearch
            // 
            this.tsbSearch.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsbSearch.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbSearch.Image = Host.binocular__arrow;
            this.tsbSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSearch.Name = "tsbSearch";
            this.tsbSearch.Size = new System.Drawing.Size(23, 22);
            this.tsbSearch.Text = "toolStripButton1";
            this.tsbSearch.Click += new System.EventHandler(this.tsbSearch_Click);
            // 
            // tbSearch
            // 
            this.tbSearch.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tbSearch.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbSearch.Name = "tbSearch";
            this.tbSearch.Size = new System.Drawing.Size(150, 25);
            // 
            // tsbClear
            // 
            this.tsbClear.Image = Host.broom;
            this.tsbClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbClear.Name = "tsbClear";
            this.tsbClear.Size = new System.Drawing.Size(54, 22);
            this.tsbClear.Text = "Clear";
            this.tsbClear.Click += new System.EventHandler(this.tsbClear_Click);
            // 
            // tsbView
            // 
            this.tsbView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.viewAllToolStripMenuItem,
            this.viewFaultsToolStripMenuItem,
            this.viewNonfaultsToolStripMenuItem});
            this.tsbView.Image = Host.funnel;
            this.tsbView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbView.Name = "tsbView";
            this.tsbView.Size = new System.Drawing.Size(61, 22);
            this.tsbView.Text = "View";
            // 
            // viewAllToolStripMenuItem
            // 
            this.viewAllToolStripMenuItem.Name = "viewAllToolStripMenuItem";
            this.viewAllToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.viewAllToolStripMenuItem.Text = "View All";
            this.viewAllToolStripMenuItem.Click += new System.EventHandler(this.viewAllToolStripMenuItem_Click);
            // 
            // viewFaultsToolStripMenuItem
            // 
            this.viewFaultsToolStripMenuItem.Image = Host.cross_small_circle;
            this.viewFaultsToolStripMenuItem.Name = "viewFaultsToolStripMenuItem";
            this.viewFaultsToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.viewFaultsToolStripMenuItem.Text = "View Faults";
            this.viewFaultsToolStripMenuItem.Click += new System.EventHandler(this.viewFaultsToolStripMenuItem_Click);
            // 
            // viewNonfaultsToolStripMenuItem
            // 
            this.viewNonfaultsToolStripMenuItem.Image = Host.arrow_small;
            this.viewNonfaultsToolStripMenuItem.Name = "viewNonfaultsToolStripMenuItem";
            this.viewNonfaultsToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.viewNonfaultsToolStripMenuItem.Text = "View Non-faults";
            this.viewNonfaultsToolStripMenuItem.Click += new System.EventHandler(this.viewNonfaultsToolStripMenuItem_Click);
            // 
            // tsbSave
            // 
            this.tsbSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbSave.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveRequestToolStripMenuItem,
            this.saveResponseToolStripMenuItem});
            this.tsbSave.Image = Host.disk;
            this.tsbSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSave.Name = "tsbSave";
            this.tsbSave.Size = new System.Drawing.Size(29, 22);
            this.tsbSave.Text = "toolStripButton2";
            // 
            // saveRequestToolStripMenuItem
            // 
            this.saveRequestToolStripMenuItem.Name = "saveRequestToolStripMenuItem";
            this.saveRequestToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.saveRequestToolStripMenuItem.Text = "Save Request";
            this.saveRequestToolStripMenuItem.Click += new System.EventHandler(this.saveRequestToolStripMenuItem_Click);
            // 
            // saveResponseToolStripMenuItem
            // 
            this.saveResponseToolStripMenuItem.Name = "saveResponseToolStripMenuItem";
            this.saveResponseToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.saveResponseToolStripMenuItem.Text = "Save Response";
            this.saveResponseToolStripMenuItem.Click += new System.EventHandler(this.saveResponseToolStripMenuItem_Click);
            // 
            // tslinkIsAutoRefresh
            // 
            this.tslinkIsAutoRefresh.IsLink = true;
            this.tslinkIsAutoRefresh.Name = "tslinkIsAutoRefresh";
            this.tslinkIsAutoRefresh.Size = new System.Drawing.Size(94, 22);
            this.tslinkIsAutoRefresh.Text = "Auto refresh: No";
            this.tslinkIsAutoRefresh.ToolTipText = "Click to toggle auto-refresh.  Refresh at 5 sec intervals";
            this.tslinkIsAutoRefresh.VisitedLinkColor = System.Drawing.Color.Blue;
            this.tslinkIsAutoRefresh.Click += new System.EventHandler(this.tslinkIsAutoRefresh_Click);
            // 
            // refreshTimer
            // 
            this.refreshTimer.Interval = 5000;
            this.refreshTimer.Tick += new System.EventHandler(this.refreshTimer_Tick);
            // 
            // spcMain
            // 
            this.spcMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spcMain.Location = new System.Drawing.Point(0, 25);
            this.spcMain.Name = "spcMain";
            // 
            // spcMain.Panel1
            // 
            this.spcMain.Panel1.Controls.Add(this.tvMsgs);
            // 
            // spcMain.Panel2
            // 
            this.spcMain.Panel2.Controls.Add(this.spcReqResp);
            this.spcMain.Size = new System.Drawing.Size(591, 343);
            this.spcMain.SplitterDistance = 197;
            this.spcMain.TabIndex = 1;
            // 
            // tvMsgs
            // 
            this.tvMsgs.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tvMsgs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvMsgs.HideSelection = false;
            this.tvMsgs.ImageIndex = 0;
            this.tvMsgs.ImageList = this.imageList1;
            this.tvMsgs.Location = new System.Drawing.Point(0, 0);
            this.tvMsgs.Name = "tvMsgs";
            this.tvMsgs.SelectedImageIndex = 0;
            this.tvMsgs.Size = new System.Drawing.Size(197, 343);
            this.tvMsgs.TabIndex = 0;
            this.tvMsgs.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvMsgs_AfterSelect);
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // spcReqResp
            // 
            this.spcReqResp.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.spcReqResp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spcReqResp.Location = new System.Drawing.Point(0, 0);
            this.spcReqResp.Name = "spcReqResp";
            this.spcReqResp.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // spcReqResp.Panel1
            // 
            this.spcReqResp.Panel1.BackColor = System.Drawing.Color.Gainsboro;
            this.spcReqResp.Panel1.Controls.Add(this.panel1);
            this.spcReqResp.Panel1.Controls.Add(this.xmlRequest);
            this.spcReqResp.Panel1.Controls.Add(this.groupBox2);
            // 
            // spcReqResp.Panel2
            // 
            this.spcReqResp.Panel2.BackColor = System.Drawing.Color.Gainsboro;
            this.spcReqResp.Panel2.Controls.Add(this.xmlResponse);
            this.spcReqResp.Panel2.Controls.Add(this.groupBox1);
            this.spcReqResp.Panel2.Controls.Add(this.panelRespHeader);
            this.spcReqResp.Size = new System.Drawing.Size(390, 343);
            this.spcReqResp.SplitterDistance = 158;
            this.spcReqResp.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.pbReq);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 5);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(388, 18);
            this.panel1.TabIndex = 20;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Dock = System.Windows.Forms.DockStyle.Top;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label2.Location = new System.Drawing.Point(16, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(54, 13);
            this.label2.TabIndex = 15;
            this.label2.Text = "Request";
            // 
            // pbReq
            // 
            this.pbReq.Dock = System.Windows.Forms.DockStyle.Left;
            this.pbReq.Image = Host.magnifier_zoom;
            this.pbReq.Location = new System.Drawing.Point(0, 0);
            this.pbReq.Name = "pbReq";
            this.pbReq.Size = new System.Drawing.Size(16, 18);
            this.pbReq.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pbReq.TabIndex = 17;
            this.pbReq.TabStop = false;
            this.pbReq.Click += new System.EventHandler(this.pbReq_Click);
            // 
            // xmlRequest
            // 
            this.xmlRequest.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlRequest.Location = new System.Drawing.Point(0, 5);
            this.xmlRequest.Name = "xmlRequest";
            this.xmlRequest.Size = new System.Drawing.Size(388, 151);
            this.xmlRequest.TabIndex = 0;
            // 
            // groupBox2
            // 
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox2.Location = new System.Drawing.Point(0, 0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(388, 5);
            this.groupBox2.TabIndex = 16;
            this.groupBox2.TabStop = false;
            // 
            // xmlResponse
            // 
            this.xmlResponse.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlResponse.Location = new System.Drawing.Point(0, 23);
            this.xmlResponse.Name = "xmlResponse";
            this.xmlResponse.Size = new System.Drawing.Size(388, 156);
            this.xmlResponse.TabIndex = 16;
            // 
            // groupBox1
            // 
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(0, 18);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(388, 5);
            this.groupBox1.TabIndex = 18;
            this.groupBox1.TabStop = false;
            // 
            // panelRespHeader
            // 
            this.panelRespHeader.Controls.Add(this.label1);
            this.panelRespHeader.Controls.Add(this.pbResp);
            this.panelRespHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelRespHeader.Location = new System.Drawing.Point(0, 0);
            this.panelRespHeader.Name = "panelRespHeader";
            this.panelRespHeader.Size = new System.Drawing.Size(388, 18);
            this.panelRespHeader.TabIndex = 19;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label1.Location = new System.Drawing.Point(16, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(63, 13);
            this.label1.TabIndex = 15;
            this.label1.Text = "Response";
            // 
            // pbResp
            // 
            this.pbResp.Dock = System.Windows.Forms.DockStyle.Left;
            this.pbResp.Image = Host.magnifier_zoom;
            this.pbResp.Location = new System.Drawing.Point(0, 0);
            this.pbResp.Name = "pbResp";
            this.pbResp.Size = new System.Drawing.Size(16, 18);
            this.pbResp.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pbResp.TabIndex = 16;
            this.pbResp.TabStop = false;
            this.pbResp.Click += new System.EventHandler(this.pbResp_Click);
            // 
            // MessageInspectorUIControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.spcMain);
            this.Controls.Add(this.toolStrip1);
            this.Name = "MessageInspectorUIControl";
            this.Size = new System.Drawing.Size(591, 368);
            this.Load += new System.EventHandler(this.MessageInspectorUIControl_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.spcMain.Panel1.ResumeLayout(false);
            this.spcMain.Panel2.ResumeLayout(false);
            this.spcMain.ResumeLayout(false);
            this.spcReqResp.Panel1.ResumeLayout(false);
            this.spcReqResp.Panel2.ResumeLayout(false);
            this.spcReqResp.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbReq)).EndInit();
            this.panelRespHeader.ResumeLayout(false);
            this.panelRespHeader.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbResp)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private ToolStrip toolStrip1;
        private SplitContainer spcMain;
        private TreeView tvMsgs;
        private ToolStripButton toolStripButton1;
        private ImageList imageList1;
        private ToolStripSeparator toolStripSeparator1;
        private Timer refreshTimer;
        private SplitContainer spcReqResp;
        private ToolStripButton tsbSearch;
        private ToolStripTextBox tbSearch;
        private MessageViewerControl xmlRequest;
        private Label label1;
        private MessageViewerControl xmlResponse;
        private ToolStripLabel tslinkIsAutoRefresh;
        private ToolStripDropDownButton tsbSave;
        private ToolStripMenuItem saveRequestToolStripMenuItem;
        private ToolStripMenuItem saveResponseToolStripMenuItem;
        private ToolStripDropDownButton tsbView;
        private ToolStripMenuItem viewAllToolStripMenuItem;
        private ToolStripMenuItem viewFaultsToolStripMenuItem;
        private ToolStripMenuItem viewNonfaultsToolStripMenuItem;
        private ToolStripButton tsbClear;
        private GroupBox groupBox2;
        private GroupBox groupBox1;
        private Panel panelRespHeader;
        private PictureBox pbResp;
        private PictureBox pbReq;
        private Panel panel1;
        private Label label2;
    }
}
