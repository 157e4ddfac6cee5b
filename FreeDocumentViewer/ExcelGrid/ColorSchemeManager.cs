using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace ExcelGrid
{
    /// <summary>
    /// Exposes static method for applying color scheme to a grid from predefined color schemes.
    /// </summary>
    /// <seealso cref="ColorScheme"/>
    /// <seealso cref="ColorSchemeManager.PaletteProvider"/>
    public static class ColorSchemeManager
    {
        /// <summary>
        /// Applies color scheme to grid from one of predefined color schemes.
        /// </summary>
        /// <param name="grid"><c>C1FlexGrid</c> to apply color scheme.</param>
        /// <param name="cs">A value that specifies color scheme.</param>
        /// <seealso cref="ColorScheme"/>
        public static void ApplyColorScheme(C1.WPF.FlexGrid.C1FlexGrid grid, ColorScheme cs)
        {
            Color[] palette = PaletteProvider.GetPalette(cs);
            if (palette != null)
            {
                // Row, cursor and editor backgrounds are cleared so only header, grid line and
                // selection colours come from the palette.
                grid.RowBackground = grid.AlternatingRowBackground = grid.CursorBackground = grid.EditorBackground = new SolidColorBrush(Colors.Transparent);
                // Palette indices 0 to 9 follow the order listed on GetPalette; every palette must
                // hold at least ten colours.
                grid.TopLeftCellBackground = new SolidColorBrush(palette[0]);
                grid.RowHeaderBackground = new SolidColorBrush(palette[1]);
                grid.RowHeaderSelectedBackground = new SolidColorBrush(palette[2]);

                // Header brushes are vertical gradients with the first colour at the top.
                grid.ColumnHeaderBackground = CreateGradientBrush(palette[3], palette[4]);
                grid.ColumnHeaderSelectedBackground = CreateGradientBrush(palette[5], palette[6]);

                grid.GridLinesBrush = new SolidColorBrush(palette[7]);
                grid.HeaderGridLinesBrush = new SolidColorBrush(palette[8]);
                grid.SelectionBackground = new SolidColorBrush(palette[9]);
            }
        }

        private static LinearGradientBrush CreateGradientBrush(Color top, Color bot)
        {
            LinearGradientBrush result = new LinearGradientBrush();
            result.GradientStops.Add(new GradientStop() { Color = top, Offset = 0 });
            result.GradientStops.Add(new GradientStop() { Color = bot, Offset = 1 });
            // With the default StartPoint (0,0), EndPoint (0,1) makes the gradient run top to
            // bottom.
            result.EndPoint = new Point(0, 1);
            return result;
        }

        /// <summary>
        /// Provides static method for getting predefined color schemes.
        /// </summary>
        /// <seealso cref="ColorScheme"/>
        public static class PaletteProvider
        {           
            /// <summary>
            /// Gets the array of <c>Color</c>s for specified color schema.
            /// </summary>
            /// <param name="scheme"><c>ColorSchema</c> identifying palette to get.</param>
            /// <returns>An array of <c>Color</c>s.</returns>
            /// <remarks> 
            /// The colors in the array are the follwings:
            /// <list type="number">
            /// <item>top left cell background</item>
            /// <item>row header background</item>
            /// <item>selected row header background</item>
            /// <item>column header background gradient top</item>
            /// <item>column header background gradient bottom</item>
            /// <item>selected column header background gradient top</item>
            /// <item>selected column header background gradient top bot</item>
            /// <item>grid lines</item>
            /// <item>headers' lines</item>
            /// <item>selection background region</item>
            /// </list>
            /// </remarks>
            public static Color[] GetPalette(ColorScheme scheme)
            {
                // Each case returns a new array, so callers can change it without touching other
                // schemes.
                switch (scheme)
                {
                    case ColorScheme.Blue:
                        return new Color[] {
                            Color.FromArgb(255, 169, 196, 233),
                            Color.FromArgb(255, 228, 236, 247),
                            Color.FromArgb(255, 255, 213, 141),
                            Color.FromArgb(255, 246, 250, 251),
                            Color.FromArgb(255, 213, 221, 234),
                            Color.FromArgb(255, 248, 215, 155),
                            Color.FromArgb(255, 241, 194, 99),
                            Color.FromArgb(255, 208, 215, 229),
                            Color.FromArgb(255, 158, 182, 206),
                            Color.FromArgb(255, 234, 236, 245)
                        };
                    case ColorScheme.Silver:
                        return new Color[] {
                            Color.FromArgb(255, 198, 198, 198),
                            Color.FromArgb(255, 231, 231, 231),
                            Color.FromArgb(255, 245, 199, 149),
                            Color.FromArgb(255, 241, 243, 243),
                            Color.FromArgb(255, 200, 201, 202),
                            Color.FromArgb(255, 255, 201, 150),
                            Color.FromArgb(255, 255, 155, 104),
                            Color.FromArgb(255, 208, 215, 229),
                            Color.FromArgb(255, 144, 145, 146),
                            Color.FromArgb(255, 234, 236, 245)
                        };
                    case ColorScheme.Black:
                        return new Color[] {
                            Color.FromArgb(255, 201, 201, 201),
                            Color.FromArgb(255, 237, 237, 237),
                            Color.FromArgb(255, 255, 213, 141),
                            Color.FromArgb(255, 246, 246, 246),
                            Color.FromArgb(255, 222, 222, 222),
                            Color.FromArgb(255, 248, 215, 155),
                            Color.FromArgb(255, 241, 193, 95),
                            Color.FromArgb(255, 208, 215, 229),
                            Color.FromArgb(255, 182, 182, 182),
                            Color.FromArgb(255, 234, 236, 245)
                        };                        
                }
                // Schemes without a case return null, and ApplyColorScheme then leaves the grid
                // unchanged.
                return null;
            }
        }
    }
}
