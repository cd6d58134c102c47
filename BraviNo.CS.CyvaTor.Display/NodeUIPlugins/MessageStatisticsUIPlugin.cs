/*
 * Node UI plugin for message statistics: Setup stores the matched service, configuration and host
 * object model, and each GetUI call builds a fresh MessageStatisticsUIControl that is handed this
 * plugin, and with it whatever Setup last stored.
 */
namespace BraviNo.CS.CyvaTor.Display.NodeUIPlugins
{
    using System.Collections.Specialized;
    using System.Windows.Forms;
    using BraviNo.FS.CyvaTor.Plugins;

    public class MessageStatisticsUIPlugin : INodeUIPlugin
    {
        public NameValueCollection Config;
        public IMatchedService MatchedSvc { get; private set; }
        public IHostServer ObjModel { get; private set; }
        
        public UserControl GetUI()
        {
            return new MessageStatisticsUIControl(this);
        }

        public void Setup(IMatchedService matchedSvc, NameValueCollection cfg, IHostServer objectModel)
        {
            MatchedSvc = matchedSvc;
            Config = cfg;
            ObjModel = objectModel;
        }
    }
}
