/*
 * Shows one message's raw text in a MessageViewerControl under a label that shows the title on a
 * given background colour.
 */
using System.Drawing;
using System.Windows.Forms;
using BraviNo.CS.CyvaTor.Display.NodeUIPlugins;

namespace BraviNo.CS.CyvaTor.Display.Forms
{
    /// <summary>One request or response in its own window, under a coloured title.</summary>
    public class MessageViewerForm : Form
    {
        Label header = new Label { Dock = DockStyle.Top, Height = 20 };
        MessageViewerControl viewer = new MessageViewerControl { Dock = DockStyle.Fill };

        public MessageViewerForm()
        {
            ClientSize = new Size(700, 500);
            Controls.Add(viewer);
            // The Fill viewer is added first, so the Top label is laid out first above it.
            Controls.Add(header);
        }

        public void SetMessage(string title, Color header, string rawText)
        {
            // The parameter named header hides the field, so this.header refers to the label. The
            // title goes to both the window and the label.
            Text = this.header.Text = title;
            this.header.BackColor = header;
            viewer.DisplayXml(rawText);
        }
    }
}
