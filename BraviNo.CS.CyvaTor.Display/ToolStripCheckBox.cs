using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace BraviNo.CS.CyvaTor.Display {
	/// <summary>
	/// A checkbox that can be added to a toolstrip
	/// </summary>
	[ToolStripItemDesignerAvailabilityAttribute(ToolStripItemDesignerAvailability.ToolStrip)]
	[ToolboxBitmap(@"..\..\Images\CheckBox.bmp")]
	public class ToolStripCheckBox : ToolStripControlHost {

		#region Public Events

		/// <summary>
		/// Delegate for CheckChanged event
		/// </summary>
		/// <param name="isChecked"></param>
		public delegate void CheckChanged(bool isChecked);

		/// <summary>
		/// Event to trigger when the checkbox is clicked
		/// </summary>
		public event CheckChanged _CheckChangedHandler;

		#endregion

		#region Private Properties

		/// <summary>
		/// The actual CheckBox control
		/// </summary>
		private CheckBox chk = new CheckBox();
		
		#endregion

		#region ToolStripItem
		/// <summary>
		/// Constructor for ToolStripCheckBox
		/// </summary>
		public ToolStripCheckBox()
			: base(new FlowLayoutPanel()) {
			// The chk field initializer runs before the base constructor, so chk already exists
			// here. The panel is transparent so the toolstrip background shows through.
			this.panel = (FlowLayoutPanel)this.Control;
			this.panel.BackColor = Color.Transparent;
			this.panel.Controls.Add(this.chk);
			this.chk.MouseHover += new EventHandler(chk_MouseHover);
			// CheckedChanged fires for changes made in code as well as clicks, so subscribers are
			// notified either way.
			this.chk.CheckedChanged += new EventHandler(chk_CheckedChanged);
		}

		/// <summary>
		/// The panel hosting the checkbox
		/// </summary>
		private FlowLayoutPanel panel;

		#endregion

		#region Event Handlers

		/// <summary>
		/// Event triggered when the checkbox is clicked, will
		/// trigger the _CheckChangedHandler event, if any are interested.
		/// </summary>
		public void OnCheckChanged() {
			// With no subscribers the event is null, so it is checked before the call.
			if (this._CheckChangedHandler != null) {
				this._CheckChangedHandler(this.chk.Checked);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Triggers a checked change event for the checkbox
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void chk_CheckedChanged(object sender, EventArgs e) {
			this.OnCheckChanged();
		}

		/// <summary>
		/// Triggers a mouse hover
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void chk_MouseHover(object sender, EventArgs e) {
			// Forwards the inner checkbox's hover so MouseHover subscribers on this toolstrip item
			// see it.
			this.OnMouseHover(e);
		}

		/// <summary>
		/// Override the OnTextChanged event to set the child Checkbox
		/// control's text, if this chk ever changes.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnTextChanged(EventArgs e) {
			base.OnTextChanged(e);
			// The item's Text is copied to the checkbox on every change. Text set directly on the
			// checkbox is overwritten the next time this runs.
			this.chk.Text = this.Text;
		}

		/// <summary>
		/// Gets wheather the CheckBox is checked or not.
		/// </summary>
		public bool IsChecked {
			// Read-only; there is no setter on this item to change the state.
			get { return this.chk.Checked; }
		}

		#endregion

	}
}
