/*
 * Moves an existing chart into a larger window of its own and sets its axis titles.
 */
using System.Windows.Forms;
using ZedGraph;

namespace BraviNo.CS.CyvaTor.Display.Forms
{
    /// <summary>A chart on its own, larger window.</summary>
    public class FormZedGraph : Form
    {
        public FormZedGraph(ZedGraphControl chart, string yTitle, string xTitle)
        {
            Text = chart.GraphPane.Title.Text;
            ClientSize = new System.Drawing.Size(800, 500);
            // The titles are set on the chart object passed in, so they remain when it is shown
            // elsewhere.
            chart.GraphPane.YAxis.Title.Text = yTitle;
            chart.GraphPane.XAxis.Title.Text = xTitle;
            chart.Dock = DockStyle.Fill;
            Controls.Add(chart);
        }
    }
}
