/*
 * Shows a text read-only in a scrollable, multiline box under the given window title.
 */
using System.Windows.Forms;

namespace BraviNo.CS.CyvaTor.Display.Forms
{
    /// <summary>Shows a text, read-only.</summary>
    public class TextBoxForm : Form
    {
        public TextBoxForm(string title, string text)
        {
            Text = title;
            ClientSize = new System.Drawing.Size(600, 400);
            Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = text });
        }
    }
}
