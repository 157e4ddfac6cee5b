using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Resources;
using C1.Util;

namespace C1.WPF.FlexGrid
{
    /// <summary>
    /// The C1FlexComboBox control.
    /// </summary>
    public class C1FlexComboBox : TextBox
    {
        /// <summary>
        /// Opacity of the dropdown arrow when the mouse is away from it (OFF) and over it (ON).
        /// </summary>
        const double OFF = 0.30;
        const double ON = 0.80;
        Border _btn;
        DropDownProvider _ddp;
        static SolidColorBrush _black = new SolidColorBrush(Colors.Black);

        /// <summary>
        /// Initializes a new instance of the <see cref="C1FlexComboBox"/> class.
        /// </summary>
        public C1FlexComboBox()
        {
            Background = null;
            BorderThickness = Util.Util.ThicknessEmpty;
            _ddp = new DropDownProvider(this);
        }
        /// <summary>
        /// Gets or sets the items in the control's dropdown list.
        /// </summary>
        public ICollection DropDownItems
        {
            get { return _ddp.DropDownItems;  }
            set { 
                _ddp.DropDownItems= value; 
                UpdateButtonVisibility();
            }
        }
        /// <summary>
        /// Gets or sets the selected item index.
        /// </summary>
        public int SelectedIndex
        {
            get { return _ddp.SelectedIndex; }
            set { _ddp.SelectedIndex = value; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the dropdown is shown.
        /// </summary>
        public bool IsDroppedDown
        {
            get { return _ddp.IsDroppedDown; }
            set { _ddp.IsDroppedDown = value; }
        }
        /// <summary>
        /// Gets or sets the maximum height of the control's dropdown.
        /// </summary>
        public double MaxDropDownHeight 
        {
            get { return _ddp.MaxDropDownHeight; }
            set { _ddp.MaxDropDownHeight = value; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the user can type
        /// in the control text box.</summary>
        public bool IsEditable
        {
            get { return _ddp.IsEditable;  }
            set { _ddp.IsEditable = value; }
        }
        #region ** drop down button

        /// <summary>
        /// Invoked whenever application code or internal processes call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // remove border from template
            foreach (string name in "FocusVisualElement,MouseOverBorder".Split(','))
            {
                // The template borders are flattened so the control blends into a grid cell.
                var e = GetTemplateChild(name) as Border;
                if (e != null)
                    e.BorderThickness = Util.Util.ThicknessEmpty;
            }

            // create drop down button
            _btn = CreateDropDownButton();
            _btn.Visibility = Visibility.Collapsed;
            _btn.MouseEnter += _btn_MouseEnter;
            _btn.MouseLeave += _btn_MouseLeave;
            _btn.MouseLeftButtonDown += _btn_MouseLeftButtonDown;

            var grid = new Grid();
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });

                // add button alongside content host
                var host = GetTemplateChild("PART_ContentHost") as ScrollViewer;
                // The button sits in a two-column grid that replaces the content host in its
                // Decorator parent; if the parent is not a Decorator the button is never shown.
                var decorator = host.Parent as Decorator;
                if (decorator != null)
                {
                    var child = decorator.Child;
                    decorator.Child = grid;
                    grid.Children.Add(child);
                    grid.Children.Add(_btn);
                    _btn.SetValue(Grid.ColumnProperty, 1);
                }

                // and then we're done
                UpdateButtonVisibility();
                base.OnApplyTemplate();
            }
        }
        internal static Border CreateDropDownButton()
        {
            // A down-pointing triangle 7 wide and 4 high; the apex is at x 3.5, the midpoint of
            // the base.
            var triangle = Util.Util.CreatePolygon(_black, 0, 0, 7, 0, 3.5, 4);
            triangle.VerticalAlignment = VerticalAlignment.Center;
            triangle.Margin = new Thickness(4, 0, 4, 0);
            triangle.Opacity = OFF;
            return new Border() 
                {    VerticalAlignment= VerticalAlignment.Stretch,
                     Background = new SolidColorBrush(Colors.Transparent),
                     Child = triangle
            };
        }
        void _btn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marked handled so the click does not also move the text box caret.
            e.Handled = true;
            IsDroppedDown = !IsDroppedDown;
        }
        void _btn_MouseLeave(object sender, MouseEventArgs e)
        {
            _btn.Child.Opacity = OFF;
        }
        void _btn_MouseEnter(object sender, MouseEventArgs e)
        {
            _btn.Child.Opacity = ON;
        }
        void UpdateButtonVisibility()
        {
            if (_btn != null)
            {
                if (DropDownItems != null && DropDownItems.Count > 0)
                {
                    _btn.Visibility = Visibility.Visible;
                    // With items present the box stretches to fill its cell so the button sits at
                    // the right edge.
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                }
                else
                {
                    _btn.Visibility = Visibility.Collapsed;
                }
            }
        }
        #endregion
    }
}
