/*
 * A ZedGraph chart control whose X axis plots date/time values in a given time format, with major
 * grid lines on both axes. A caller feeding live points calls ScrollGraph to widen, narrow or
 * slide the visible time window. Double-clicking opens a copy of the current pane in a separate
 * FormZedGraph window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZedGraph;
using BraviNo.CS.CyvaTor.Display.Forms;

namespace BraviNo.CS.CyvaTor.Display.Controls
{
	public partial class ZedGraphDateControl : ZedGraphControl
	{
		public ZedGraphDateControl()
		{
			InitializeComponent();
			SetupXAxis("HH:mm:ss");
			ShowGrid();
		}

		/// <summary>
		/// Chains to the parameterless constructor, which first applies "HH:mm:ss"; this call then
		/// replaces that format, and only this overload sets the gradient chart fill.
		/// </summary>
		public ZedGraphDateControl(string timeFormat)
			: this()
		{
			SetupXAxis(timeFormat);
			GraphPane.Chart.Fill = new Fill(System.Drawing.Color.White, System.Drawing.Color.LightGoldenrodYellow, 45.0f);
		}

		private void ShowGrid()
		{
			GraphPane.XAxis.MajorGrid.IsVisible = true;
			GraphPane.YAxis.MajorGrid.IsVisible = true;
			Invalidate();
		}

		/// <summary>
		/// Axis scale values are OLE Automation dates, so limits are converted with FromOADate and
		/// ToOADate; the range change is handled first, and scrolling happens only when the range
		/// is unchanged.
		/// </summary>
		public void ScrollGraph(DateTime lastXPoint, int xAxisRangeInMinutes_new, int xAxisRangeInMinutes_old)
		{
			Scale xScale = GraphPane.XAxis.Scale;
			DateTime oldestXPoint = DateTime.FromOADate(xScale.Min);

			//If the user changed the axis range to something larger, expand the curve
			if (xAxisRangeInMinutes_new > xAxisRangeInMinutes_old)
			{
				// Widening keeps the current Min and moves only Max, so the oldest visible point
				// stays in place.
				DateTime newMaxXPoint = oldestXPoint.AddMinutes(xAxisRangeInMinutes_new);
				xScale.Max = newMaxXPoint.ToOADate();
				return;
			}

			//If the user changed the axis range to something narrower, shrink the curve
			if (xAxisRangeInMinutes_new < xAxisRangeInMinutes_old)
			{
				// Narrowing recentres on the last point, e.g. a new range of 10 minutes shows
				// lastXPoint minus 5 to plus 5 minutes.
				double halfRange = Convert.ToDouble(xAxisRangeInMinutes_new) / 2.0;
				DateTime newMaxXPoint = lastXPoint.AddMinutes(halfRange);
				DateTime newMinXPoint = lastXPoint.AddMinutes(halfRange * -1.0);
				xScale.Max = newMaxXPoint.ToOADate();
				xScale.Min = newMinXPoint.ToOADate();
				return;
			}

			//If we reached this far, we just need to scroll along 
			if ((lastXPoint - oldestXPoint).TotalMinutes > xAxisRangeInMinutes_old)
			{
				xScale.Max = lastXPoint.AddSeconds(5).ToOADate();
				double newMinXPoint = lastXPoint.AddMinutes(xAxisRangeInMinutes_old * -1).ToOADate();
				xScale.Min = newMinXPoint;
			}
		}

		private void SetupXAxis(string fmt)
		{
			GraphPane pane = GraphPane;
			pane.XAxis.Type = AxisType.Date;

			pane.XAxis.Scale.MajorUnit = DateUnit.Minute;
			pane.XAxis.Scale.MajorStepAuto = true;
			pane.XAxis.Scale.MinorUnit = DateUnit.Second;
			pane.XAxis.Scale.MinorStepAuto = true;

			pane.XAxis.Scale.Format = fmt;
		}

		private void ZedGraphDateControl_DoubleClick(object sender, EventArgs e)
		{
			ZedGraphControl zedGraphControl = new ZedGraphControl();
			zedGraphControl.GraphPane = GraphPane.Clone();
			FormZedGraph formZedGraph = new FormZedGraph(zedGraphControl, zedGraphControl.GraphPane.YAxis.Title.Text, zedGraphControl.GraphPane.XAxis.Title.Text);
			formZedGraph.Show();
		}
	}
}
