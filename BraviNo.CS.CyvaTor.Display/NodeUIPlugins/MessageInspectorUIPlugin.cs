using System.Windows.Forms;
using BraviNo.FS.CyvaTor.Plugins;

namespace BraviNo.CS.CyvaTor.Display.NodeUIPlugins
{
    /// <summary>The statistics plugin's Setup, with the message inspector as its control.</summary>
    public class MessageInspectorUIPlugin : MessageStatisticsUIPlugin, INodeUIPlugin
    {
        public new UserControl GetUI()
        {
            return new MessageInspectorUIControl(this);
        }
    }
}
