/*
 * Shows a hosted service's details in a property grid above a list of the hosting log entries for
 * its worker process, in a horizontal split. DisplayDetails sets the control title from the node,
 * hands the details object to the grid and adds one row per log entry, newest first.
 */
using System.Linq;
using System.Windows.Forms;
using BraviNo.FS.CyvaTor.Entities;

namespace BraviNo.CS.CyvaTor.Display
{
    /// <summary>
    /// The details of a hosted service, read-only (their setters are not public), above the log
    /// entries of the worker process that hosts it.
    /// </summary>
    public class ServiceInfoControl : UserControl
    {
        PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false, HelpVisible = false };
        ListView log = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public ServiceInfoControl()
        {
            // Widths are in pixels; the column order matches the three strings of each row added
            // in DisplayDetails.
            log.Columns.Add("Date", 140);
            log.Columns.Add("Level", 60);
            log.Columns.Add("Message", 600);
            var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            split.Panel1.Controls.Add(grid);
            split.Panel2.Controls.Add(log);
            Controls.Add(split);
        }

        public void DisplayDetails(ServiceDetails details, ControlNode node)
        {
            Text = node.DisplayTitle;
            grid.SelectedObject = details;
            foreach (var entry in HostingManager.Instance.GetAllLogsByProcessID(details.ProcessEnvironment.ProcessID).OrderByDescending(l => l.CreatedDate))
                log.Items.Add(new ListViewItem(new[] { entry.CreatedDate.ToString("yyyy-MM-dd HH:mm:ss"), entry.LogLevel.ToString(), entry.Message }));
        }
    }
}
