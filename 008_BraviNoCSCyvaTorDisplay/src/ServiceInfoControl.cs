using System.Windows.Forms;
using BraviNo.FS.CyvaTor.Entities;

namespace BraviNo.CS.CyvaTor.Display
{
    /// <summary>The details of a hosted service, read-only (their setters are not public).</summary>
    public class ServiceInfoControl : UserControl
    {
        PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false, HelpVisible = false };

        public ServiceInfoControl()
        {
            Controls.Add(grid);
        }

        public void DisplayDetails(ServiceDetails details, ControlNode node)
        {
            Text = node.DisplayTitle;
            grid.SelectedObject = details;
        }
    }
}
