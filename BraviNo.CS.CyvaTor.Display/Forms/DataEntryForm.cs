/*
 * A form whose whole client area is a data entry control. The parameterless constructor shows only
 * the control the designer builds. The full constructor replaces that control with one built from
 * the given id, fields and save and delete callbacks, and sets the caption and icon. Delete
 * notifications go out through DeleteClickedEvent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using BraviNo.CS.CyvaTor.Display.Controls;


namespace BraviNo.CS.CyvaTor.Display.Forms
{
    [ExcludeFromCodeCoverage]
    public class DataEntryForm : Form
    {
        public delegate void DeleteClicked(object sender, int id);
        public event DeleteClicked DeleteClickedEvent;
        
        #region Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        private DataEntryControl dataEntryControl1;

        /// <summary> 
        /// Clean up any resources being used.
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
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.dataEntryControl1 = new BraviNo.CS.CyvaTor.Display.Controls.DataEntryControl();
            this.SuspendLayout();
            // 
            // dataEntryControl1
            // 
            this.dataEntryControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataEntryControl1.Location = new System.Drawing.Point(0, 0);
            this.dataEntryControl1.Name = "dataEntryControl1";
            this.dataEntryControl1.Size = new System.Drawing.Size(690, 596);
            this.dataEntryControl1.TabIndex = 0;
            // 
            // DataEntryForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(690, 596);
            this.Controls.Add(this.dataEntryControl1);
            this.Name = "DataEntryForm";
            this.Text = "DataEntryForm";
            this.ResumeLayout(false);

        }

        private void OnDeleteClicked(object sender, int id)
        {
            // The null check skips raising when no handler is attached.
            if (DeleteClickedEvent != null)
                DeleteClickedEvent(sender, id);
        }
        #endregion

        public DataEntryForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so the designer's control exists
        /// before it is removed below.
        /// </summary>
        public DataEntryForm(string text, 
                             int id, 
                             IEnumerable<DataField> fields, 
                             Action<IEnumerable<DataField>> save, 
                             Action<int> delete) :
            this()
        {
            this.Icon = Host.webservice2;
            // The designer's control is taken off the form and disposed, so the new control is the
            // only child.
            Controls.Clear();
            dataEntryControl1.Dispose();
            this.Text = text;
            // The save and delete callbacks go straight into the control; the form never calls
            // them itself.
            var entry = new DataEntryControl(id, fields, save, delete);
            entry.Dock = DockStyle.Fill;
            Controls.Add(entry);
        }


    }
}
