/*
 * Toggle button that switches the whole editor between Draft view (checked) and Print view
 * (unchecked).
 */
using System.Windows.Controls;
using C1.WPF.RichTextBox.Documents;

namespace C1.WPF.RichTextBox
{
    public class C1DraftViewTool : C1ToggleButtonTool<TextViewMode?>
    {
        public C1DraftViewTool()
        {
            DefaultStyleKey = typeof(C1DraftViewTool);
            ToolTipService.SetToolTip(this, C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.View_Draft);
        }

        /// <summary>
        /// GetValue and SetValue work on the bound RichTextBox's ViewMode and do not use the range
        /// they are given.
        /// </summary>
        protected override void SetValue(C1TextRange range, TextViewMode? value)
        {
            RichTextBox.ViewMode = value.Value;
        }

        protected override TextViewMode? GetValue(C1TextRange range)
        {
            return RichTextBox.ViewMode;
        }

        protected override TextViewMode? CheckedValue
        {
            get
            {
                return TextViewMode.Draft;
            }
        }

        protected override TextViewMode? UnCheckedValue
        {
            get
            {
                return TextViewMode.Print;
            }
        }
    }
}
