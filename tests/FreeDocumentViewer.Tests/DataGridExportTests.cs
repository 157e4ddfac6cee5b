/*
 * Checks two export helpers: which types the IsNumeric extension counts as numbers, and the
 * conversion from pixels to twips.
 */
using System;
using C1.WPF.DataGrid.Excel;
using Xunit;

namespace FreeDocumentViewer.Tests
{
    public class DataGridExportTests
    {
        [Fact]
        public void NumbersPassAsNumbersButEnumsCharsAndStringsDoNot()
        {
            Assert.True(typeof(int).IsNumeric());
            Assert.True(typeof(decimal).IsNumeric());
            Assert.True(typeof(byte).IsNumeric());
            Assert.True(typeof(double).IsNumeric());
            Assert.False(typeof(DayOfWeek).IsNumeric());
            Assert.False(typeof(char).IsNumeric());
            Assert.False(typeof(string).IsNumeric());
            Assert.False(typeof(DateTime).IsNumeric());
        }

        [Fact]
        public void AnInchOfPixelsIsAnInchOfTwips()
        {
            // At 96 pixels per inch, 96 pixels make one inch of 1440 twips, so each pixel is 1440
            // / 96 = 15 twips.
            Assert.Equal(1440.0, ExportUtils.PixelsToTwips(96));
            Assert.Equal(15.0, ExportUtils.PixelsToTwips(1));
        }
    }
}
