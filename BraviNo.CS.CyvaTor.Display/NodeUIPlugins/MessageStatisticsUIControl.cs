/*
 * Shows the CPU and memory chart for the host process of the plugin's matched service. It finds
 * that service among the hosted group members by type name and path, gets the repository's process
 * statistics table, and loads the chart's data once the control is loaded.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BraviNo.CS.CyvaTor.Display.NodeUIPlugins.MessageStatistics;
using BraviNo.FS.CyvaTor.DataAccess;
using ProcessStatistics = BraviNo.FS.CyvaTor.DataAccess.ProcessStatistics;

namespace BraviNo.CS.CyvaTor.Display.NodeUIPlugins
{
    /// <summary>The CPU and memory chart of the matched service's host process.</summary>
    public class MessageStatisticsUIControl : UserControl
    {
        public MessageStatisticsUIControl(MessageStatisticsUIPlugin plugin)
        {
            // First throws if no member has both the matched service name and the matched
            // directory.
            var svc = plugin.ObjModel.GetHostedServices().SelectMany(g => g.Members)
                .First(m => m.ServiceType == plugin.MatchedSvc.ServiceName && m.Path == plugin.MatchedSvc.Directory);
            // The table is chosen by the database provider, the connection string and the
            // service's repository name.
            var table = ProcessStatistics.ProcessStatisticsTableOps.getInstance.Invoke(Tuple.Create(DBHelper.dbProviderName, DBHelper.tsqlConString, svc.RepositoryName));
            var chart = new CpuMemUsageControl { Dock = DockStyle.Fill };
            chart.Setup(plugin, svc, new ChartTable<ProcessStatistics.Table>(table));
            Controls.Add(chart);
            // Loading the data waits for the Load event, so no query runs until the control is
            // first shown.
            Load += (s, e) => chart.Reload();
        }
    }
}
