using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using C1.WPF.Excel;

namespace C1.WPF.DataGrid.Excel
{
	/// <summary>
	/// Helpers of the export: style setters and property bags, colours, units and fonts.
	/// </summary>
	internal static class ExportUtils
	{
		/// <summary>
		/// Puts the grid's font under the Control font properties.
		/// </summary>
		public static void AddFontPropertiesToBag(C1DataGrid grid, Dictionary<DependencyProperty, object> bag)
		{
			bag[Control.FontFamilyProperty] = grid.FontFamily;
			bag[Control.FontSizeProperty] = grid.FontSize;
			bag[Control.FontStretchProperty] = grid.FontStretch;
			bag[Control.FontStyleProperty] = grid.FontStyle;
			bag[Control.FontWeightProperty] = grid.FontWeight;
		}

		/// <summary>
		/// The values that the style's setters (its BasedOn styles included, the style's own
		/// setters winning) give to the listed properties; empty for a null style.
		/// </summary>
		public static Dictionary<DependencyProperty, object> GetStyleProperties(DependencyProperty[] props, Style style)
		{
			var bag = new Dictionary<DependencyProperty, object>();
			var styles = new Stack<Style>();
			for (; style != null; style = style.BasedOn)
				styles.Push(style);
			while (styles.Count > 0)
			{
				foreach (var setterBase in styles.Pop().Setters)
				{
					var setter = setterBase as Setter;
					if (setter != null && setter.TargetName == null && Array.IndexOf(props, setter.Property) >= 0)
						bag[setter.Property] = setter.Value;
				}
			}
			return bag;
		}

		/// <summary>
		/// One bag with every entry of the given bags; a later bag overrides an earlier one.
		/// </summary>
		public static Dictionary<DependencyProperty, object> MergePropertyBags(params Dictionary<DependencyProperty, object>[] bags)
		{
			var merged = new Dictionary<DependencyProperty, object>();
			foreach (var bag in bags)
			{
				if (bag == null)
					continue;
				foreach (var pair in bag)
					merged[pair.Key] = pair.Value;
			}
			return merged;
		}

		public static bool TryGetStyleValue<T>(DependencyProperty prop, Style style, out T value)
		{
			object raw;
			if (GetStyleProperties(new[] { prop }, style).TryGetValue(prop, out raw) && raw is T)
			{
				value = (T)raw;
				return true;
			}
			value = default(T);
			return false;
		}

		/// <summary>
		/// The colour of a solid brush, its opacity folded into the alpha; null for other brushes.
		/// </summary>
		public static Color? BrushToColor(Brush brush)
		{
			var solid = brush as SolidColorBrush;
			if (solid == null)
				return null;
			var color = solid.Color;
			return Color.FromArgb((byte)Math.Round(color.A * Math.Max(0.0, Math.Min(1.0, solid.Opacity))), color.R, color.G, color.B);
		}

		/// <summary>
		/// The colour seen when over is painted on under (alpha compositing).
		/// </summary>
		public static Color BlendColors(Color under, Color over)
		{
			double a = over.A / 255.0, b = under.A / 255.0 * (1 - a), alpha = a + b;
			if (alpha <= 0)
				return Color.FromArgb(0, under.R, under.G, under.B);
			Func<byte, byte, byte> mix = (u, o) => (byte)Math.Round((o * a + u * b) / alpha);
			return Color.FromArgb((byte)Math.Round(alpha * 255), mix(under.R, over.R), mix(under.G, over.G), mix(under.B, over.B));
		}

		public static T? ToNullable<T>(object value) where T : struct
		{
			return value is T ? (T)value : (T?)null;
		}

		/// <summary>
		/// The Excel font for a WPF font: the first family name, the size from pixels to points,
		/// semi-bold and heavier as bold, italic and oblique as italic. Excel fonts have no stretch.
		/// </summary>
		public static XLFont GetExcelFont(FontFamily family, double size, FontStretch? stretch, FontStyle? style, FontWeight? weight, Color color)
		{
			string name = family.Source.Split(',')[0].Trim();
			int hash = name.IndexOf('#');
			if (hash >= 0)
				name = name.Substring(hash + 1);
			bool bold = weight.HasValue && weight.Value.ToOpenTypeWeight() >= FontWeights.SemiBold.ToOpenTypeWeight();
			bool italic = style.HasValue && style.Value != FontStyles.Normal;
			return new XLFont(name, (float)(size * 72.0 / 96.0), bold, italic, false, color);
		}

		/// <summary>
		/// True for null, DBNull and the unset value.
		/// </summary>
		public static bool IsAnyNull(object value)
		{
			return value == null || value is DBNull || value == DependencyProperty.UnsetValue;
		}

		/// <summary>
		/// WPF pixels are 1/96 inch, twips 1/1440 inch.
		/// </summary>
		public static double PixelsToTwips(double pixels)
		{
			return pixels * 15.0;
		}
	}
}
