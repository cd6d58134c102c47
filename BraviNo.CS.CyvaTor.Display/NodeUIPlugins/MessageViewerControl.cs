/*
 * Shows one message in a read-only, scrolling text box that fills the control. DisplayXml keeps
 * the text as given in RawText and shows it indented when Utils.tryParseXml returns non-null;
 * DisplayEmpty clears both texts and the flag.
 */
using System.Text;
using System.Windows.Forms;
using BraviNo.FS.CyvaTor.Common;

namespace BraviNo.CS.CyvaTor.Display.NodeUIPlugins
{
    /// <summary>Shows one message, indented when it is XML.</summary>
    public class MessageViewerControl : UserControl
    {
        TextBox textBox = new TextBox { Multiline = true, ReadOnly = true, WordWrap = false, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };

        public MessageViewerControl()
        {
            Controls.Add(textBox);
        }

        public bool IsXml { get; private set; }

        public string RawText { get; private set; }

        public void DisplayXml(string text)
        {
            RawText = text;
            // Text that fails this check is shown unchanged and IsXml stays false.
            IsXml = Utils.tryParseXml(text) != null;
            textBox.Text = IsXml ? Utils.xmlPrettyPrint(Encoding.UTF8, text) : text;
        }

        public void DisplayEmpty()
        {
            RawText = textBox.Text = "";
            IsXml = false;
        }
    }
}
