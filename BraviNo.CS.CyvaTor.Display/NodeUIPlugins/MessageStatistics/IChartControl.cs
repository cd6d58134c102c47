using System;
using ZedGraph;
using BraviNo.FS.CyvaTor.Plugins;

namespace BraviNo.CS.CyvaTor.Display.NodeUIPlugins.MessageStatistics {
    /// <summary>
    /// Interface for a Chart control being hosted on the MessageStatisticsUIPlugin.
    /// </summary>
    public interface IChartControl {

        /// <summary>
        /// The setup routine.  Provides a reference to the plugin, the hosted service
        /// whose records are to be loaded, and the table holding the chart data.
        /// </summary>
        /// <param name="plugin">MessageStatisticsUIPlugin</param>
        /// <param name="hostedSvc">IHostedService</param>
        /// <param name="dbTable">ChartTable</param>
        void Setup<T>(MessageStatisticsUIPlugin plugin, IHostedService hostedSvc, ChartTable<T> dbTable) where T:class;

        /// <summary>
        /// Tells the chart to relead external data.
        /// </summary>
        void Reload();

        /// <summary>
        /// Gets the FromDate for chart data initial loading, and timeouts
        /// </summary>
        DateTime FromDate { get; }

        /// <summary>
        /// Gets the ToDate for chart data initial loading, and timeouts
        /// </summary>
        DateTime ToDate { get; }

        /// <summary>
        /// Gets the title for the ChartControl.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Gets the GraphPane to host
        /// </summary>
        /// <returns></returns>
        GraphPane GetGraph();
    }
}
