namespace C1.WPF.RichTextBox
{
    /// <summary>
    /// Shows the gridlines of tables: while it is in a rich text box's Painters, the box draws a
    /// light line on each cell side that has no border.
    /// </summary>
    public class C1GridlinesPainter
    {
    }
}
