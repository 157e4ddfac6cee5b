// Example of the DataGrid export (C1.WPF.DataGrid.Excel): a C1DataGrid over a few products grouped by
// category, and a button that saves the grid as .xlsx and as .xls with DataGridExtensions.Save.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using C1.WPF.DataGrid;
using C1.WPF.DataGrid.Excel;
using Microsoft.Win32;
using DataGridBoundColumn = C1.WPF.DataGrid.DataGridBoundColumn;

namespace DataGridExport
{
    /// <summary>
    /// Row type for the grid: each column reads the property its Binding names, and Category is
    /// used only for grouping.
    /// </summary>
    public class Product
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public decimal Price { get; set; }
        public int Stock { get; set; }
        public DateTime Added { get; set; }
    }

    public class MainWindow : Window
    {
        /// <summary>
        /// The grid is held in a field so that OnSave exports the same grid the window shows.
        /// </summary>
        readonly C1DataGrid _grid = new C1DataGrid();

        public MainWindow()
        {
            Title = "DataGrid export";
            Width = 560;
            Height = 380;

            var products = new List<Product>
            {
                new Product { Name = "Apples", Category = "Fruit", Price = 2.40m, Stock = 120, Added = new DateTime(2026, 3, 2) },
                new Product { Name = "Pears", Category = "Fruit", Price = 2.95m, Stock = 64, Added = new DateTime(2026, 4, 11) },
                new Product { Name = "Plums", Category = "Fruit", Price = 3.10m, Stock = 0, Added = new DateTime(2026, 7, 20) },
                new Product { Name = "Carrots", Category = "Vegetables", Price = 1.15m, Stock = 300, Added = new DateTime(2026, 1, 5) },
                new Product { Name = "Leeks", Category = "Vegetables", Price = 1.80m, Stock = 45, Added = new DateTime(2026, 2, 17) },
                new Product { Name = "Rye bread", Category = "Bakery", Price = 3.60m, Stock = 18, Added = new DateTime(2026, 5, 30) }
            };
            // The grid shows its ItemsSource's default view, so grouping that view groups the grid.
            CollectionViewSource.GetDefaultView(products).GroupDescriptions.Add(new PropertyGroupDescription("Category"));
            _grid.ItemsSource = products;
            _grid.Columns.Add(new DataGridBoundColumn { Header = "Name", Binding = new Binding("Name"), HorizontalAlignment = HorizontalAlignment.Left });
            // Format is a .NET format string applied to the value, so 1.80m shows as "1.80" with
            // the current culture's decimal separator.
            _grid.Columns.Add(new DataGridBoundColumn { Header = "Price", Binding = new Binding("Price"), Format = "0.00", HorizontalAlignment = HorizontalAlignment.Right });
            _grid.Columns.Add(new DataGridBoundColumn { Header = "In stock", Binding = new Binding("Stock"), HorizontalAlignment = HorizontalAlignment.Right });
            // yyyy-MM-dd shows Added as a four-digit year, a month and a day joined by dashes,
            // whatever the culture's date order.
            _grid.Columns.Add(new DataGridBoundColumn { Header = "Added", Binding = new Binding("Added"), Format = "yyyy-MM-dd", HorizontalAlignment = HorizontalAlignment.Center });

            var button = new Button { Content = "Save as .xlsx and .xls...", Margin = new Thickness(6), Padding = new Thickness(8, 2, 8, 2), HorizontalAlignment = HorizontalAlignment.Left };
            button.Click += OnSave;
            var panel = new DockPanel();
            // The button is docked on top; the scroll viewer, added last, fills the rest because
            // DockPanel's LastChildFill is true by default.
            DockPanel.SetDock(button, Dock.Top);
            panel.Children.Add(button);
            panel.Children.Add(new ScrollViewer { Content = _grid, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = panel;
        }

        /// <summary>
        /// Writes the chosen .xlsx file and an .xls file of the same name beside it.
        /// </summary>
        void OnSave(object sender, RoutedEventArgs e)
        {
            // Only an .xlsx name can be picked; the .xls name is derived from it.
            var dialog = new SaveFileDialog { Filter = "Excel workbook (*.xlsx)|*.xlsx", FileName = "products.xlsx" };
            if (dialog.ShowDialog(this) != true)
                return;
            // ChangeExtension swaps the last extension, so "products.xlsx" gives "products.xls" in
            // the same folder.
            string xlsx = dialog.FileName, xls = Path.ChangeExtension(xlsx, ".xls");
            _grid.Save(xlsx, FileFormat.Xlsx);
            // The .xls copy goes through the ExcelSaveOptions overload, which names its format
            // with ExcelFileFormat rather than FileFormat.
            _grid.Save(xls, new ExcelSaveOptions { FileFormat = ExcelFileFormat.Xls });
            MessageBox.Show(this, "Saved " + xlsx + " and " + xls + ".", Title);
        }

        /// <summary>
        /// WPF needs its UI thread in a single-threaded apartment, so Main must carry STAThread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Run shows the window and returns once the window closes, which ends the program.
            new Application().Run(new MainWindow());
        }
    }
}
