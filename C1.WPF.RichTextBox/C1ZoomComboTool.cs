using System;
using System.Windows;
using System.Windows.Controls;
using C1.WPF;
using System.Windows.Data;
using C1.Silverlight.RichTextBox.Resources;

namespace C1.WPF.RichTextBox
{
	/// <summary>
	/// Represents a combobox with available zoom factors for RichTextBox.
	/// </summary>
	public class C1ZoomComboTool : C1ComboBox
	{
		/// <summary>
		/// Converts between the box's zoom factor and the percent values in the list, e.g. 1.25
		/// shows as 125.
		/// </summary>
		private class ZoomScaleConverter : IValueConverter
		{
			public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				if (value is double)
				{
					var v = (double)value;
					// Rounding keeps factors from the slider, such as 1.3500000001, on whole
					// percents.
					return Math.Round(v*100);
				}

				// Anything that is not a double shows as 100 percent.
				return 100.0;
			}

			public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				double v = 100.0;
				if (value is double)
				{
					v = (double)value;
				}
				else if (value != null && !double.TryParse(value.ToString(), out v))
				{
					v = 100.0;
				}

				// Clamped to 10..999 percent and made a factor, e.g. 5 gives 0.1 and 1500 gives
				// 9.99.
				return Math.Min(Math.Max(v, 10), 999)/100;
			}
		}

		/// <summary>
		/// Gets or sets the RichTextBox.
		/// </summary>
		/// <value>The RichTextBox.</value>
		public C1RichTextBox RichTextBox
		{
			get { return (C1RichTextBox)GetValue(RichTextBoxProperty); }
			set { SetValue(RichTextBoxProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="RichTextBox"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty RichTextBoxProperty =
				C1RichTextTool.RegisterProperty(typeof(C1ZoomComboTool));
		
		/// <summary>
		/// Initializes a new instance of the <see cref="C1ZoomComboTool" /> class.
		/// </summary>
		public C1ZoomComboTool()
		{
			// Initialize is called before the binding, which then reads the zoom through
			// RichTextBox.
			C1RichTextTool.Initialize(this, RichTextBoxProperty);
			DefaultStyleKey = typeof(C1ZoomComboTool);
			ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.View_Zoom);

			// Two-way binding, so a chosen item sets the zoom and zoom changes made elsewhere show
			// in the combo.
			this.SetBinding(C1.WPF.C1ComboBox.SelectedItemProperty, new Binding()
							{
								Mode = BindingMode.TwoWay,
								Converter = new ZoomScaleConverter()
							}
							.From(this, x => x.RichTextBox.Zoom));

			// Items are percents, not factors; the converter maps them to the zoom.
			ItemsSource = new double [] { 25, 50, 75, 100, 125, 150, 175 };
		}
	}
}
