/*
 * Asks how to remove a group: terminate its services, or move them to one of the other groups,
 * listed by name. Terminate is checked by default, and the move choice is available only when
 * another group exists.
 */
using System.Linq;
using System.Windows.Forms;

namespace BraviNo.CS.CyvaTor.Display.Forms
{
    /// <summary>Asks whether the group's services are terminated or moved to another group before it goes.</summary>
    public class RemoveGroupForm : BaseOKCancelForm
    {
        RadioButton rbTerminate = new RadioButton { Text = "Terminate its services", Checked = true, Dock = DockStyle.Top, AutoSize = true };
        RadioButton rbMove = new RadioButton { Text = "Move its services to the group:", Dock = DockStyle.Top, AutoSize = true };
        ComboBox cbGroups = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };

        public RemoveGroupForm(Group group)
        {
            Text = string.Format("Remove group {0}", group.Name);
            ClientSize = new System.Drawing.Size(320, 120);
            // Groups are compared by name, so every group except the one being removed is listed.
            cbGroups.Items.AddRange(HostingManager.Instance.Groups.Where(g => g.Name != group.Name).Select(g => (object)g.Name).ToArray());
            // When no other group exists, the move option and the combo are disabled and terminate
            // stays checked.
            rbMove.Enabled = cbGroups.Enabled = cbGroups.Items.Count > 0;
            if (cbGroups.Enabled) cbGroups.SelectedIndex = 0;
            // Later Top-docked controls are laid out first, so the order on screen is terminate,
            // then move, then the combo.
            mainPanel.Controls.AddRange(new Control[] { cbGroups, rbMove, rbTerminate });
        }

        public bool IsRemoveGroupAndTerminate { get { return rbTerminate.Checked; } }

        public bool IsRemoveGroupAndMove { get { return rbMove.Checked; } }

        /// <summary>
        /// This is null when the combo is empty.
        /// </summary>
        public string DestinationGroupName { get { return (string)cbGroups.SelectedItem; } }
    }
}
