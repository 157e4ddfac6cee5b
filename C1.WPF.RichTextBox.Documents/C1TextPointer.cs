namespace C1.WPF.RichTextBox.Documents
{
    /// <summary>
    /// A position in a document, given by its text offset: the index into the document's text
    /// (see <see cref="C1Document.Text"/>) of the character after it.
    /// </summary>
    public class C1TextPointer
    {
        public C1TextPointer(C1Document document, int textOffset)
        {
            Document = document;
            TextOffset = textOffset;
        }

        public C1Document Document { get; }

        public int TextOffset { get; }

        /// <summary>Inserts an inline here, splitting the run (and span) that holds the position.</summary>
        public void InsertInline(C1Inline inline)
        {
            using (new DocumentHistoryGroup(Document.History))
            {
                var map = new TextMap(Document);
                var line = C1TextRange.LineAt(Document, ref map, TextOffset);
                var inlines = line.Paragraph.Inlines;
                inlines.Insert(TextMap.Split(inlines, TextOffset - line.Start), inline);
            }
        }

        public override string ToString() => TextOffset.ToString();
    }
}
