using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Data;
using C1.Silverlight.RichTextBox.Resources;

namespace C1.WPF.RichTextBox
{
	/// <summary>
	/// Represents a quick zoom tool implemented with a slider.
	/// </summary>
	public class C1ZoomSliderTool : Slider
	{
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
				C1RichTextTool.RegisterProperty(typeof(C1ZoomSliderTool));
		
		/// <summary>
		/// Initializes a new instance of the <see cref="C1ZoomSliderTool" /> class.
		/// </summary>
		public C1ZoomSliderTool()
		{
			C1RichTextTool.Initialize(this, RichTextBoxProperty);
			ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.View_Zoom);

			// The range is 0.25 to 1.75 of normal size, the same span as the combo's 25 to 175
			// percent.
			Minimum = 0.25;
			Maximum = 1.75;
			// Arrow keys change the zoom by 5 percent; page keys and track clicks change it by 25
			// percent.
			SmallChange = 0.05;
			LargeChange = 0.25;
			Width = 100;

			// The slider value is the zoom factor itself, so no converter is needed, unlike the
			// combo.
			this.SetBinding(RangeBase.ValueProperty,
				new Binding{Mode = BindingMode.TwoWay}.From(this, x => x.RichTextBox.Zoom));
		}
	}
}
