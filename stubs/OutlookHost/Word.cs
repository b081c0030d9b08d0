// Stand-in for Word's object model (Microsoft.Office.Interop.Word), which Outlook gives as an
// inspector's WordEditor: the document's selection. The stand-in has no selection: its text is
// empty.
namespace Microsoft.Office.Interop.Word
{
    public class Document
    {
        public Application Application { get; } = new Application();
    }

    public class Application
    {
        public Selection Selection { get; } = new Selection();
    }

    public class Selection
    {
        public string Text { get { return ""; } }
    }
}
