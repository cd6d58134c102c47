/*
 * Bundles the name, description, icon and user control that present one node, along with the
 * ControlNode it belongs to. All values are set once through the constructor, and the public ones
 * are read-only outside the class.
 */
using System.Windows.Forms;
using System.Drawing;
using BraviNo.FS.CyvaTor.Common;

namespace BraviNo.CS.CyvaTor.Display
{
    public class NodeDisplay
    {
        private ControlNode Node { get; set; }
        public Bitmap Icon { get; private set; }
        public string Description { get; private set; }
        public string Name { get; private set; }
        public UserControl UI { get; private set; }
        
        public NodeDisplay(ControlNode parentNode, string name, string description, Bitmap icon, UserControl ui)
        {
            Name = name;
            Node = parentNode;
            Description = description;
            Icon = icon;
            UI = ui;
        }

        public void OpenDisplay()
        {
        }
    }
}
