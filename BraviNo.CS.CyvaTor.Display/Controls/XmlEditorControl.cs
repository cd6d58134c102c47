/*
 * Edits XML as plain text in a monospaced, non-wrapping text box. LoadXml and GetDocumentText set
 * and read the whole text, and FindNext searches it and selects the next or previous match.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ICSharpCode.TextEditor.Document;

namespace BraviNo.CS.CyvaTor.Display.Controls
{
    /// <summary>A plain text editor for XML.</summary>
    public class XmlEditorControl : UserControl
    {
        public delegate void XmlDocumentHasChanged(object sender, IDocument doc);
        public event XmlDocumentHasChanged _XmlDocumentHasChanged;

        TextBox textBox = new TextBox
        {
            Multiline = true, WordWrap = false, AcceptsTab = true, ScrollBars = ScrollBars.Both,
            Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9f)
        };

        public XmlEditorControl()
        {
            Controls.Add(textBox);
        }

        public string GetDocumentText()
        {
            return textBox.Text;
        }

        public void LoadXml(string xml)
        {
            textBox.Text = xml;
        }

        /// <summary>Selects the next occurrence of text after the selection (before it, searching up).</summary>
        public void FindNext(bool matchCase, bool searchUp, string text)
        {
            // With matchCase false the comparison ignores case, but it is still ordinal and not
            // culture-aware.
            var cmp = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            // Searching down starts at the end of the selection, so repeated calls step past the
            // current match. Searching up starts one character before the selection, and
            // LastIndexOf needs the match to end by that point. For example, in "abab" with "ab"
            // selected at 2, searching up finds 0.
            int i = searchUp
                ? (textBox.SelectionStart > 0 ? textBox.Text.LastIndexOf(text, textBox.SelectionStart - 1, cmp) : -1)
                : textBox.Text.IndexOf(text, textBox.SelectionStart + textBox.SelectionLength, cmp);
            // If nothing is found, or the text is empty, the selection stays as it is. The search
            // never wraps around the ends of the text.
            if (i < 0 || text.Length == 0) return;
            textBox.Select(i, text.Length);
            textBox.ScrollToCaret();
        }
    }
}
