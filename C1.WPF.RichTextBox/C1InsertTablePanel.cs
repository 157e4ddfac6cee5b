/*
 * Builds a grid of 8 rows by 10 columns of bordered cells, each keeping its own 1-based row and
 * column count. Pointing at a cell calls Choose, which updates the caption and shades the cells
 * from the top-left corner. Releasing the left button calls Insert, which reads the Proxy from
 * DataContext, inserts the table and puts the selection in its first cell.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using C1.WPF.RichTextBox.Documents;

namespace C1.WPF.RichTextBox
{
    /// <summary>
    /// The drop-down content of <see cref="C1InsertTableTool"/> (its data context is the tool's
    /// Proxy): a grid of cells; pointing at one chooses a table of that many rows and columns, and a
    /// click inserts it at the selection as one undo step and closes the drop-down.
    /// </summary>
    public class C1InsertTablePanel : UserControl
    {
        private const int Rows = 8, Columns = 10;
        private readonly Border[,] _cells = new Border[Rows, Columns];
        private readonly TextBlock _size = new TextBlock { Text = "Insert Table" };

        public C1InsertTablePanel()
        {
            var grid = new UniformGrid { Rows = Rows, Columns = Columns };
            for (int r = 0; r < Rows; r++)
            {
                for (int c = 0; c < Columns; c++)
                {
                    // These are copied inside the loop body so each handler captures its own size.
                    // Without the copy, every handler would see the final loop values. For
                    // example, the cell at r=2, c=4 gives a 3 x 5 table.
                    int rows = r + 1, columns = c + 1;
                    var cell = new Border { Width = 16, Height = 16, Margin = new Thickness(1), BorderThickness = new Thickness(1), BorderBrush = Brushes.Gray, Background = Brushes.White };
                    cell.MouseEnter += (s, e) => Choose(rows, columns);
                    cell.MouseLeftButtonUp += (s, e) => Insert(rows, columns);
                    _cells[r, c] = cell;
                    grid.Children.Add(cell);
                }
            }
            var panel = new StackPanel { Margin = new Thickness(2) };
            panel.Children.Add(_size);
            panel.Children.Add(grid);
            Content = panel;
        }

        private void Choose(int rows, int columns)
        {
            _size.Text = rows + " x " + columns + " Table";
            // Every cell is repainted. For example, Choose(3, 5) highlights the 15 top-left cells
            // and whitens the rest, so moving back to a smaller cell clears the earlier shading.
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Columns; c++)
                    _cells[r, c].Background = r < rows && c < columns ? SystemColors.HighlightBrush : Brushes.White;
        }

        private void Insert(int rows, int columns)
        {
            var proxy = DataContext as C1InsertTableTool.Proxy;
            // Does nothing when the data context is not a Proxy or the Proxy has no box.
            if (proxy == null || proxy.RichTextBox == null)
                return;
            proxy.DropDown.IsDropDownOpen = false;
            var box = proxy.RichTextBox;
            using (new DocumentHistoryGroup(box.DocumentHistory))
            {
                var table = box.Selection.InsertTable(rows, columns);
                // Moves the selection to the new table's first cell.
                box.Selection = table.Rows[0].Cells[0].ContentRange;
            }
            // Gives keyboard focus back to the box after the click in the drop-down.
            box.Focus();
        }
    }
}
