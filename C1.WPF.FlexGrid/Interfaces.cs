using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace C1.WPF.FlexGrid {
	/// <summary>
	/// Creates, and disposes of, the elements that show and edit the cells of a grid.
	/// </summary>
	public interface ICellFactory {
		FrameworkElement CreateCell(C1FlexGrid grid, CellType cellType, CellRange range);
		FrameworkElement CreateCellEditor(C1FlexGrid grid, CellType cellType, CellRange range);
		void DisposeCell(C1FlexGrid grid, CellType cellType, FrameworkElement cell);
	}

	/// <summary>
	/// Finds the range of merged cells that contains a given range.
	/// </summary>
	public interface IMergeManager {
		CellRange GetMergedRange(C1FlexGrid grid, CellType cellType, CellRange range);
	}

	/// <summary>
	/// A column value converter that offers a list of values to the cell editor.
	/// </summary>
	public interface IEditValueConverter {
		ICollection Values { get; }
		bool Exclusive { get; }
	}

	/// <summary>
	/// Maps each displayed range to its element.
	/// </summary>
	internal class CellRangeDictionary : Dictionary<CellRange, FrameworkElement> {
	}

	/// <summary>
	/// Look of the cells of a row or column; unset members leave the cell as it is. Background
	/// and foreground apply to unselected cells only, so selection colours stay visible.
	/// </summary>
	public class CellStyle {
		public Brush Background { get; set; }
		public Brush Foreground { get; set; }
		public Brush BorderBrush { get; set; }
		public Thickness? BorderThickness { get; set; }
		public FontWeight? FontWeight { get; set; }
		public FontStyle? FontStyle { get; set; }
		public double? FontSize { get; set; }
		public HorizontalAlignment? HorizontalAlignment { get; set; }

		/// <summary>
		/// Applies the style to a cell border and, through inherited text properties, its content.
		/// </summary>
		public void Apply(Border bdr, SelectedState state) {
			if (state == SelectedState.None) {
				if (Background != null) bdr.Background = Background;
				if (Foreground != null) bdr.SetValue(TextElement.ForegroundProperty, Foreground);
			}
			if (BorderBrush != null) bdr.BorderBrush = BorderBrush;
			if (BorderThickness.HasValue) bdr.BorderThickness = BorderThickness.Value;
			if (FontWeight.HasValue) bdr.SetValue(TextElement.FontWeightProperty, FontWeight.Value);
			if (FontStyle.HasValue) bdr.SetValue(TextElement.FontStyleProperty, FontStyle.Value);
			if (FontSize.HasValue) bdr.SetValue(TextElement.FontSizeProperty, FontSize.Value);
			var fe = bdr.Child as FrameworkElement;
			if (fe != null && HorizontalAlignment.HasValue) {
				fe.HorizontalAlignment = HorizontalAlignment.Value;
				var tb = fe as TextBlock;
				var h = HorizontalAlignment.Value;
				if (tb != null) tb.TextAlignment = h == System.Windows.HorizontalAlignment.Right ? TextAlignment.Right : h == System.Windows.HorizontalAlignment.Center ? TextAlignment.Center : TextAlignment.Left;
			}
		}
	}
}
