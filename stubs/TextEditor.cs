// Stands in for ICSharpCode.TextEditor (not served here): only the document type the admin
// console's XML editor names. The editor itself is a plain text box.
namespace ICSharpCode.TextEditor.Document
{
    public interface IDocument
    {
    }
}
