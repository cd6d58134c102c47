/*
 * Asks for a new group's name. The caller reads GroupName after OK and checks IsGroupNameValid,
 * because the dialog itself accepts an empty name.
 */
using System.Windows.Forms;

namespace BraviNo.CS.CyvaTor.Display.Forms
{
    /// <summary>Asks for the name of a new group.</summary>
    public class CreateGroupForm : BaseOKCancelForm
    {
        TextBox tbName = new TextBox { Dock = DockStyle.Top };

        public CreateGroupForm()
        {
            Text = "New Group";
            ClientSize = new System.Drawing.Size(320, 90);
            mainPanel.Controls.Add(tbName);
            // The label is added after the text box, so as a Top-docked control it is laid out
            // first and appears above the box.
            mainPanel.Controls.Add(new Label { Text = "Group name:", Dock = DockStyle.Top });
        }

        public string GroupName { get { return tbName.Text.Trim(); } }

        /// <summary>
        /// A name of only spaces trims down to empty and so is invalid.
        /// </summary>
        public bool IsGroupNameValid { get { return GroupName.Length > 0; } }
    }
}
