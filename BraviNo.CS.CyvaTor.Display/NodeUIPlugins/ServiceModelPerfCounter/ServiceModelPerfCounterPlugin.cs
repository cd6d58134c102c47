using System.Windows.Forms;
using BraviNo.FS.CyvaTor.Plugins;

namespace BraviNo.CS.CyvaTor.Display.NodeUIPlugins.ServiceModelPerfCounter
{
    /// <summary>The statistics plugin's Setup, with the WCF performance counters as its control.</summary>
    public class ServiceModelPerfCounterPlugin : MessageStatisticsUIPlugin, INodeUIPlugin
    {
        public new UserControl GetUI()
        {
            return new ServiceModelPerfCounterControl(this);
        }
    }
}
