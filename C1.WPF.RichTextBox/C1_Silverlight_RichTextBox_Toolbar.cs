// The toolbar's texts (tooltips, menu entries and messages), in plain English.
namespace C1.Silverlight.RichTextBox.Resources
{
    /// <summary>
    /// Each member is a static getter that returns a fixed English literal, so every read gives the
    /// same text with no culture or resource lookup. The prefix before the first underscore groups
    /// the texts by area, and a further suffix marks an entry under that tool.
    /// </summary>
    public static class C1_Silverlight_RichTextBox_Toolbar
    {
        /// <summary>
        /// The four case entries below are each written in the case they produce, so the text
        /// itself shows the change: lowercase in lower case, UPPERCASE in capitals, and the toggle
        /// entry with each letter's case swapped.
        /// </summary>
        public static string Font_ChangeCase { get { return "Change Case"; } }
        public static string Font_ChangeCase_CapitalizeEachWord { get { return "Capitalize Each Word"; } }
        public static string Font_ChangeCase_LowerCase { get { return "lowercase"; } }
        public static string Font_ChangeCase_ToggleCase { get { return "tOGGLE cASE"; } }
        public static string Font_ChangeCase_UpperCase { get { return "UPPERCASE"; } }
        /// <summary>
        /// Plain labels with no placeholders, shown as they are.
        /// </summary>
        public static string Font_Font { get { return "Font"; } }
        public static string Font_FontColor { get { return "Font Color"; } }
        public static string Font_FontSize { get { return "Font Size"; } }
        public static string Font_GrowFont { get { return "Grow Font"; } }
        public static string Font_Italic { get { return "Italic"; } }
        public static string Font_ShrinkFont { get { return "Shrink Font"; } }
        public static string Font_Subscript { get { return "Subscript"; } }
        public static string Font_Superscript { get { return "Superscript"; } }
        public static string Font_TextHighlightColor { get { return "Text Highlight Color"; } }
        public static string Font_Underline { get { return "Underline"; } }
        public static string FormatPainter { get { return "Format Painter"; } }
        public static string Insert_InsertHyperlink { get { return "Insert Hyperlink"; } }
        /// <summary>
        /// Holds one composite-format placeholder, so it is meant for string.Format with the
        /// address as argument; formatting with "abc" gives the sentence with "abc" inside literal
        /// double quotes.
        /// </summary>
        public static string Insert_InsertHyperlink_InvalidURL { get { return "The address \"{0}\" is not a valid URL."; } }
        public static string Insert_InsertImage { get { return "Insert Image"; } }
        /// <summary>
        /// Returns the same text as Insert_InsertHyperlink_InvalidURL; the two members give equal
        /// but separate literals.
        /// </summary>
        public static string Insert_InsertImage_InvalidURL { get { return "The address \"{0}\" is not a valid URL."; } }
        /// <summary>
        /// Also has a single {0} placeholder, set between literal quotes.
        /// </summary>
        public static string Insert_InsertImage_NotLoaded { get { return "The image \"{0}\" could not be loaded."; } }
        /// <summary>
        /// The text shown need not match the member name: this gives "Symbol", and
        /// Tools_InsertTable gives "Table".
        /// </summary>
        public static string Insert_InsertSymbol { get { return "Symbol"; } }
        public static string Insert_RemoveHyperlink { get { return "Remove Hyperlink"; } }
        /// <summary>
        /// Center is a bare word, while the left and right entries read "Align Text Left" and
        /// "Align Text Right".
        /// </summary>
        public static string Paragraph_AlignTextCenter { get { return "Center"; } }
        public static string Paragraph_AlignTextLeft { get { return "Align Text Left"; } }
        public static string Paragraph_AlignTextRight { get { return "Align Text Right"; } }
        public static string Paragraph_Bullets { get { return "Bullets"; } }
        public static string Paragraph_Justify { get { return "Justify"; } }
        public static string Paragraph_Margin { get { return "Margin"; } }
        public static string Paragraph_Numbering { get { return "Numbering"; } }
        public static string Paragraph_Padding { get { return "Padding"; } }
        public static string Paragraph_ParagraphColor { get { return "Paragraph Color"; } }
        public static string Paragraph_TextWrapping { get { return "Text Wrapping"; } }
        /// <summary>
        /// Tools_BorderTool is the title "Borders"; the members with a further suffix are its
        /// entries, where Color and Weight name line settings rather than a set of borders.
        /// </summary>
        public static string Tools_BorderTool { get { return "Borders"; } }
        public static string Tools_BorderTool_AllBorders { get { return "All Borders"; } }
        public static string Tools_BorderTool_BottomBorder { get { return "Bottom Border"; } }
        public static string Tools_BorderTool_Color { get { return "Color"; } }
        public static string Tools_BorderTool_InsideBorders { get { return "Inside Borders"; } }
        public static string Tools_BorderTool_InsideHorizontalBorders { get { return "Inside Horizontal Border"; } }
        public static string Tools_BorderTool_InsideVerticalBorders { get { return "Inside Vertical Border"; } }
        public static string Tools_BorderTool_LeftBorder { get { return "Left Border"; } }
        public static string Tools_BorderTool_NoBorder { get { return "No Border"; } }
        public static string Tools_BorderTool_OutsideBorders { get { return "Outside Borders"; } }
        public static string Tools_BorderTool_RightBorder { get { return "Right Border"; } }
        public static string Tools_BorderTool_TopBorder { get { return "Top Border"; } }
        public static string Tools_BorderTool_Weight { get { return "Weight"; } }
        public static string Tools_BottomAlign { get { return "Align Bottom"; } }
        public static string Tools_Copy { get { return "Copy"; } }
        public static string Tools_Cut { get { return "Cut"; } }
        /// <summary>
        /// Tools_DeleteTable gives the title "Delete"; the four members after it are its entries
        /// for cells, columns, rows and the whole table.
        /// </summary>
        public static string Tools_DeleteTable { get { return "Delete"; } }
        public static string Tools_DeleteTable_DeleteCells { get { return "Delete Cells"; } }
        public static string Tools_DeleteTable_DeleteColumns { get { return "Delete Columns"; } }
        public static string Tools_DeleteTable_DeleteRows { get { return "Delete Rows"; } }
        public static string Tools_DeleteTable_DeleteTable { get { return "Delete Table"; } }
        public static string Tools_FindAndReplace { get { return "Find and Replace"; } }
        /// <summary>
        /// The four insert labels give only a direction; the member names tell whether columns or
        /// rows are meant.
        /// </summary>
        public static string Tools_InsertColumnsLeft { get { return "Insert Left"; } }
        public static string Tools_InsertColumnsRight { get { return "Insert Right"; } }
        public static string Tools_InsertRowsAbove { get { return "Insert Above"; } }
        public static string Tools_InsertRowsBelow { get { return "Insert Below"; } }
        public static string Tools_InsertTable { get { return "Table"; } }
        public static string Tools_MergeCells { get { return "Merge Cells"; } }
        public static string Tools_Paste { get { return "Paste"; } }
        public static string Tools_Redo { get { return "Redo"; } }
        /// <summary>
        /// Tools_SelectTable is the title "Select", followed by its cell, column, row and table
        /// entries.
        /// </summary>
        public static string Tools_SelectTable { get { return "Select"; } }
        public static string Tools_SelectTable_SelectCell { get { return "Select Cell"; } }
        public static string Tools_SelectTable_SelectColumn { get { return "Select Column"; } }
        public static string Tools_SelectTable_SelectRow { get { return "Select Row"; } }
        public static string Tools_SelectTable_SelectTable { get { return "Select Table"; } }
        /// <summary>
        /// The member says Show, but the text reads "View Gridlines".
        /// </summary>
        public static string Tools_ShowGridlines { get { return "View Gridlines"; } }
        public static string Tools_SpellCheck { get { return "Spelling"; } }
        /// <summary>
        /// Both spelling messages are complete sentences with no placeholders.
        /// </summary>
        public static string Tools_SpellCheck_NoErrors { get { return "The spelling check is complete. No errors were found."; } }
        public static string Tools_SpellCheck_NotConfigured { get { return "No spell checker is set for this editor."; } }
        public static string Tools_TopAlign { get { return "Align Top"; } }
        public static string Tools_Undo { get { return "Undo"; } }
        /// <summary>
        /// UnmergeCell is shown to the user as "Split Cell".
        /// </summary>
        public static string Tools_UnmergeCell { get { return "Split Cell"; } }
        public static string Tools_VerticalCenterAlign { get { return "Align Center Vertically"; } }
        /// <summary>
        /// The View_ texts name the two layouts and the zoom control.
        /// </summary>
        public static string View_Draft { get { return "Draft"; } }
        public static string View_PrintLayout { get { return "Print Layout"; } }
        public static string View_Zoom { get { return "Zoom"; } }
    }
}
