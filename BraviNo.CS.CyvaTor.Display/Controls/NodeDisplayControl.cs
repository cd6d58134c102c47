/*
 * Places a vertical strip of large icon buttons on the left, one per display added, and a panel
 * that shows the selected display's UI. The Tag of each button holds its display, so SelectDisplay
 * can check exactly the matching button and swap that display's control into the panel.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BraviNo.CS.CyvaTor.Display.Controls
{
    /// <summary>Several displays of one node: a button per display on the left, the selected one beside them.</summary>
    public class NodeDisplayControl : UserControl
    {
        ToolStrip strip = new ToolStrip { Dock = DockStyle.Left, LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow, ImageScalingSize = new Size(32, 32) };
        Panel panel = new Panel { Dock = DockStyle.Fill };

        public NodeDisplayControl()
        {
            Controls.Add(panel);
            Controls.Add(strip);
        }

        public void AddItem(NodeDisplay display)
        {
            // The button's Tag holds the display, and SelectDisplay later compares against it.
            // Clicking the button selects that display.
            strip.Items.Add(new ToolStripButton(display.Name, display.Icon, (s, e) => SelectDisplay(display))
            {
                ToolTipText = display.Description, Tag = display, TextImageRelation = TextImageRelation.ImageAboveText
            });
        }

        public void SelectDisplay(NodeDisplay display)
        {
            // This compares references, so only the button of this same display object is checked.
            // With a null display, every button is unchecked.
            foreach (ToolStripButton b in strip.Items) b.Checked = b.Tag == display;
            // The previous UI is only removed, not disposed, so the same display can be shown
            // again later.
            panel.Controls.Clear();
            if (display == null) return;
            display.UI.Dock = DockStyle.Fill;
            panel.Controls.Add(display.UI);
        }
    }
}
