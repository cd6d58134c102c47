/*
 * Shows an XML text in an editor under the file's path as the window title. OK overwrites that
 * file with the edited text and only then closes the dialog.
 */
using System;
using System.IO;
using System.Windows.Forms;
using BraviNo.CS.CyvaTor.Display.Controls;

namespace BraviNo.CS.CyvaTor.Display.Forms.EditDialogs
{
    /// <summary>Edits an XML text; OK writes it to the file.</summary>
    public class XmlTextEditDialog : BaseOKCancelForm
    {
        readonly string _filePath;
        XmlEditorControl editor = new XmlEditorControl { Dock = DockStyle.Fill };

        public XmlTextEditDialog(string filePath, string xmlText)
        {
            _filePath = filePath;
            Text = filePath;
            ClientSize = new System.Drawing.Size(800, 600);
            mainPanel.Controls.Add(editor);
            editor.LoadXml(xmlText);
        }

        public string DocumentText { get { return editor.GetDocumentText(); } }

        protected override void OnOKClick(object sender, EventArgs args)
        {
            // File.WriteAllText writes UTF-8 and replaces the whole file. If the write throws, the
            // base handler is never reached and the dialog stays open.
            File.WriteAllText(_filePath, DocumentText);
            base.OnOKClick(sender, args);
        }
    }
}
