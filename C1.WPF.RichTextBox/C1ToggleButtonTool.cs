using System.Windows;
using C1.WPF.RichTextBox.Documents;
using C1.WPF.Toolbar;

namespace C1.WPF.RichTextBox
{
    /// <summary>
    /// Base of the on/off tools: the button is checked while the selection's value is CheckedValue;
    /// a click sets CheckedValue or UnCheckedValue on each edit range of the selection, as one undo
    /// step.
    /// </summary>
    public abstract class C1ToggleButtonTool<T> : C1ToolbarToggleButton, IUpdateableTool
    {
        public static readonly DependencyProperty RichTextBoxProperty = C1RichTextTool.RegisterProperty(typeof(C1ToggleButtonTool<T>));

        protected C1ToggleButtonTool()
        {
            C1RichTextTool.Initialize(this, RichTextBoxProperty);
        }

        public C1RichTextBox RichTextBox
        {
            get { return (C1RichTextBox)GetValue(RichTextBoxProperty); }
            set { SetValue(RichTextBoxProperty, value); }
        }

        protected abstract void SetValue(C1TextRange range, T value);

        protected abstract T GetValue(C1TextRange range);

        protected abstract T CheckedValue { get; }

        protected abstract T UnCheckedValue { get; }

        public virtual void Update()
        {
            IsChecked = RichTextBox != null && Equals(GetValue(RichTextBox.Selection), CheckedValue);
        }

        protected override void OnClick()
        {
            // The base toggles IsChecked, which tells the value to set.
            base.OnClick();
            if (RichTextBox != null)
            {
                var value = IsChecked == true ? CheckedValue : UnCheckedValue;
                C1RichTextTool.SetOnEditRanges(RichTextBox, range => SetValue(range, value));
                Update();
            }
        }
    }
}
