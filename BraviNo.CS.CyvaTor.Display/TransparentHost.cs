using System;
using System.Windows.Forms;
using System.Threading;
using Wcf = System.ServiceModel;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.DynamicHosting;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Config;
using BraviNo.FS.CyvaTor.DataAccess;
using System.ServiceModel;

namespace BraviNo.CS.CyvaTor.Display
{
    /// <summary>
    /// Invisible form that hosts the admin and service endpoints; subclasses supply Setup,
    /// StartAdminHost and StartSvcHost, which the Load handler calls in that order once the
    /// constructor's configuration and database checks have passed.
    /// </summary>
    public abstract class TransparentHost : System.Windows.Forms.Form
    {
        public abstract void StartAdminHost();
        public abstract void StartSvcHost();
        public abstract void Setup();

        /// <summary>
        /// Created anew for each UI-thread exception; once started, it closes the form after its
        /// interval.
        /// </summary>
        System.Windows.Forms.Timer msgboxTimer;
        protected string _adminHostUrlBase;
        private System.ComponentModel.IContainer components;

        public TransparentHost(string adminHostUrlBase)
        {
            // Opacity 0, no taskbar entry and a minimized state, together with Visible false, keep
            // the window from being seen.
            InitializeComponent();
            this.Visible = false;
            // explicitly check configuration to stop before any of the host are loaded
            InitializationCheckOps.checker.CheckConfiguration();
            //checking if db exists 
            InitializationCheckOps.checker.CheckDatabase("CyvaTor.exe");
            //host icon
            this.Icon = Host.webservice2;
            this._adminHostUrlBase = adminHostUrlBase;
            // Unhandled exceptions on the UI thread are sent here instead of ending the process at
            // once.
            System.Windows.Forms.Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
        }

        void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            //Display a timer' based message box
            msgboxTimer = new System.Windows.Forms.Timer();
            // 20000 ms, so the form closes 20 seconds after the exception.
            msgboxTimer.Interval = 20000;
            msgboxTimer.Tick += new EventHandler(msgboxTimer_Tick);                         
            this.Cursor = Cursors.Arrow;
            Logger.logError("AppException. Fatal Error. " + e.Exception.ToString());
            // Started before the modal box, whose message loop still dispatches Tick, so the form
            // closes after 20 seconds even if the box is never dismissed.
            msgboxTimer.Start();                          
            MessageBox.Show(e.Exception.ToString(), "Fatal Error:" + AppDomain.CurrentDomain.FriendlyName,
                MessageBoxButtons.OK, MessageBoxIcon.Error);
           
            // License failures close the form as soon as the box is dismissed, without waiting for
            // the timer.
            if (e.Exception is InvalidLicenseException)
                this.Close();
            if (e.Exception is LicenseExpiredException)
                this.Close();               
        }     

        void msgboxTimer_Tick(object sender, EventArgs e)
        {
            this.Close();   
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 110);
            this.Name = "TransparentHost";
            this.Opacity = 0;
            this.ShowInTaskbar = false;
            this.Text = "Host";
            this.WindowState = FormWindowState.Minimized;
            this.FormClosing += new FormClosingEventHandler(TransparentHost_FormClosing);
            this.Load += new EventHandler(TransparentHost_Load);
            this.ResumeLayout(false);               
        }

        private void TransparentHost_Load(object sender, EventArgs e)
        {
            // Setup runs first so both hosts start with whatever it prepares.
            Setup();               
            //Load the Admin host
            StartAdminHost();
            //Load the Service host
            StartSvcHost();
            Logger.logInfo(String.Format("{0} started in .NET Runtime {1}. ", Utils.exeName, Utils.curDotNetRuntime));
        }


        private void TransparentHost_FormClosing(object sender, FormClosingEventArgs e)
        {
            
        }
    }
}
