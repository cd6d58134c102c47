/*
 * Base dialog for the console. Subclasses add their content to mainPanel, and the OK and Cancel
 * buttons call virtual handlers that set DialogResult and close. A subclass overrides OnOKClick to
 * do its work first and then calls the base handler to finish.
 */
using System;
using System.Windows.Forms;

namespace BraviNo.CS.CyvaTor.Display.Forms
{
    /// <summary>
    /// A dialog whose content goes into mainPanel, above a strip with OK and Cancel; both set the
    /// dialog result and close.
    /// </summary>
    public class BaseOKCancelForm : Form
    {
        /// <summary>
        /// The client area, docked Fill, where derived forms add their controls.
        /// </summary>
        protected Panel mainPanel;

        public BaseOKCancelForm()
        {
            mainPanel = new Panel { Dock = DockStyle.Fill };
            var ok = new Button { Text = "OK" };
            var cancel = new Button { Text = "Cancel" };
            // The button calls the virtual method, so an override in a subclass runs in its place.
            ok.Click += (s, e) => OnOKClick(s, e);
            cancel.Click += (s, e) => OnCancelClick(s, e);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32, FlowDirection = FlowDirection.RightToLeft };
            // In a right-to-left flow the first control added goes to the far right, so Cancel
            // sits at the edge with OK to its left.
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            // The Fill panel is added first, so the bottom button strip is laid out first and the
            // panel fills the space above it.
            Controls.Add(mainPanel);
            Controls.Add(buttons);
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// Overrides should call this last. An override that throws before calling it leaves the
        /// dialog open.
        /// </summary>
        protected virtual void OnOKClick(object sender, EventArgs args)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        protected virtual void OnCancelClick(object sender, EventArgs args)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
