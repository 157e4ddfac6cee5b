using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using C1.WPF.RichTextBox.Documents;

namespace C1.WPF.RichTextBox
{
    /// <summary>
    /// Base of the size tools: a value and a unit (one of Units). It shows the selection's size;
    /// Enter in the value box, or a unit picked, sets the size on each edit range of the selection,
    /// as one undo step.
    /// </summary>
    public abstract class C1LengthTool : ContentControl, IUpdateableTool
    {
        public static readonly DependencyProperty RichTextBoxProperty = C1RichTextTool.RegisterProperty(typeof(C1LengthTool));

        private readonly ObservableCollection<C1LengthUnitType> _units = new ObservableCollection<C1LengthUnitType>((C1LengthUnitType[])Enum.GetValues(typeof(C1LengthUnitType)));
        private readonly TextBox _value = new TextBox { Width = 50, VerticalContentAlignment = VerticalAlignment.Center };
        private readonly ComboBox _unit = new ComboBox();
        private bool _updating;

        protected C1LengthTool()
        {
            C1RichTextTool.Initialize(this, RichTextBoxProperty);
            _unit.ItemsSource = _units;
            _value.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    Apply();
                    e.Handled = true;
                }
            };
            _unit.SelectionChanged += (s, e) => Apply();
            var label = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 2, 0) };
            label.SetBinding(TextBlock.TextProperty, new Binding("ToolTip") { Source = this });
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(label);
            panel.Children.Add(_value);
            panel.Children.Add(_unit);
            Content = panel;
        }

        public C1RichTextBox RichTextBox
        {
            get { return (C1RichTextBox)GetValue(RichTextBoxProperty); }
            set { SetValue(RichTextBoxProperty, value); }
        }

        /// <summary>The units offered.</summary>
        public ICollection<C1LengthUnitType> Units
        {
            get { return _units; }
        }

        protected abstract void SetValue(C1TextRange range, C1Length value);

        protected abstract C1Length? GetValue(C1TextRange range);

        public void Update()
        {
            if (RichTextBox == null)
                return;
            var length = GetValue(RichTextBox.Selection);
            _updating = true;
            _value.Text = length == null || length.Value.UnitType == C1LengthUnitType.Auto ? "" : length.Value.Value.ToString(CultureInfo.CurrentCulture);
            _unit.SelectedItem = length == null ? null : (object)length.Value.UnitType;
            _updating = false;
        }

        private void Apply()
        {
            double value = 0;
            if (_updating || RichTextBox == null || !(_unit.SelectedItem is C1LengthUnitType))
                return;
            var unit = (C1LengthUnitType)_unit.SelectedItem;
            if (unit != C1LengthUnitType.Auto && !(double.TryParse(_value.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value) && value > 0))
                return;
            var length = new C1Length(unit == C1LengthUnitType.Auto ? 0 : value, unit);
            using (new DocumentHistoryGroup(RichTextBox.DocumentHistory))
            {
                foreach (var range in RichTextBox.Selection.EditRanges)
                {
                    SetValue(range, length);
                }
                RichTextBox.Focus();
            }
        }
    }
}
