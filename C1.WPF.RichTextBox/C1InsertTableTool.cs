using System.Windows;
using System.Windows.Controls;
using C1.WPF.Toolbar;
using C1.Silverlight.RichTextBox.Resources;

namespace C1.WPF.RichTextBox
{
	/// <summary>
	/// Represents a tool that allows inserting a table at the selection.
	/// </summary>
	public class C1InsertTableTool : C1ToolbarDropDown, IUpdateableTool
	{
		/// <summary>
		/// Gets or sets the <see cref="C1RichTextBox" /> instance.
		/// </summary>
		/// <value>
		/// The <see cref="C1RichTextBox" /> instance.
		/// </value>
		public C1RichTextBox RichTextBox
		{
			get { return (C1RichTextBox)GetValue(RichTextBoxProperty); }
			set { SetValue(RichTextBoxProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="RichTextBox"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty RichTextBoxProperty =
				C1RichTextTool.RegisterProperty(typeof(C1InsertTableTool));

		/// <summary>
		/// Remembers the box the drop-down content was last built for, so Update rebuilds the
		/// content only when the box changes.
		/// </summary>
		private C1RichTextBox _oldRichTextBox;

		/// <summary>
		/// Initializes a new instance of the <see cref="C1InsertTableTool" /> class.
		/// </summary>
		public C1InsertTableTool()
		{
			DefaultStyleKey = typeof(C1InsertTableTool);
			C1RichTextTool.Initialize(this, RichTextBoxProperty);
			ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Tools_InsertTable);
		}

		/// <summary>
		/// Updates this tool.
		/// </summary>
		public void Update()
		{
			// Without this check every Update would build a new Proxy and replace the drop-down
			// content, even when the same box is still attached.
			if (_oldRichTextBox != RichTextBox)
			{
				// The Proxy carries both the drop-down and the box to the template content, so the
				// table picker can insert into the box and close this drop-down.
				Content = new Proxy {DropDown = this, RichTextBox = RichTextBox};
				_oldRichTextBox = RichTextBox;
			}
		}

		#region Proxy
		/// <summary>
		/// Plain holder without change notification; Update replaces the whole instance rather than
		/// changing its properties.
		/// </summary>
		public class Proxy
		{
			public C1.WPF.C1DropDown DropDown { get; set; }
			public C1RichTextBox RichTextBox { get; set; }
		} 
		#endregion
	}
}
