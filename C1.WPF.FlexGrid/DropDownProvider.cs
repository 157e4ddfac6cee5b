/*
 * Turns a TextBox into a combo box by pairing it with a ListBox shown in a Popup: typing
 * auto-completes against the items, arrow keys cycle the selection, and a picked item's text is
 * copied into the box before the popup closes. Text-to-selection and selection-to-text updates
 * trigger each other, so two flags each swallow the one echo event that the code's own assignment
 * raises. The popup is built on first show and then closes whenever the root visual or main window
 * resizes, moves or is deactivated.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using C1.Util;

namespace C1.WPF.FlexGrid
{
    internal class DropDownProvider
    {
        // ** fields
        TextBox _tb;
        Popup _popup;
        ListBox _lb;
        bool _updatingText;
        bool _updatingSelection;
        /// <summary>
        /// Starts true so the first text change counts as typed; each key press sets it and an
        /// auto-complete pass clears it.
        /// </summary>
        bool _keyDown = true;
        static Brush _ddBrush = new SolidColorBrush(Color.FromArgb(255, 192, 192, 192));

        // ** ctor
        public DropDownProvider(TextBox tb)
        {
            _tb = tb;
            tb.TextChanged += _tbTextChanged;
            tb.LostFocus += _tbLostFocus;

            _lb = new ListBox();
            _lb.BorderBrush = _ddBrush;
            _lb.IsTabStop = false;
            _lb.SelectionChanged += _lbSelChanged;
            IsEditable = true;
            MaxDropDownHeight = 150;
            _lb.PreviewMouseLeftButtonDown += _lb_PreviewMouseLeftButtonDown;
            tb.PreviewKeyDown += _tbKeyDown;
        }

        /// <summary>
        /// Finds the ListBoxItem above the clicked element and selects its item; if that changes
        /// the selection, _lbSelChanged copies the text and closes the popup.
        /// </summary>
        void _lb_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var item = Util.Util.GetParentOfType<ListBoxItem>((DependencyObject)e.OriginalSource);
            if (item != null)
            {
                var obj = _lb.ItemContainerGenerator.ItemFromContainer(item);
                _lb.SelectedItem = obj;
            }
        }

        // ** object model
        public ICollection DropDownItems
        {
            // Reading returns the ListBox's own item collection, which reflects whatever was
            // assigned as ItemsSource.
            get { return _lb.Items; }
            set { _lb.ItemsSource = value; }
        }
        public int SelectedIndex
        {
            get { return _lb.SelectedIndex; }
            set { Select(value); }
        }
        public bool IsDroppedDown
        {
            get { return _popup != null && _popup.IsOpen; }
            set
            {
                // Only an open dropdown is closed; all text is selected first, and exceptions from
                // closing are swallowed.
                if (IsDroppedDown && !value)
                {
                    try
                    {
                        _tb.SelectAll();
                        CloseDropDown();
                    }
                    catch
                    { }
                }
                else if (value)
                {
                    ShowDropDown();
                }
            }
        }
        public double MaxDropDownHeight { get; set; }
        public bool IsEditable { get; set; }
        public ListBox ListBox
        {
            get { return _lb; }
        }

        // select item in list
        void _lbSelChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every change is scrolled into view, but one raised by Select only clears its flag; a
            // change made by the user copies the item text and closes the dropdown.
            if (_lb.SelectedItem != null)
                _lb.ScrollIntoView(_lb.SelectedItem);
            if (_updatingSelection)
            {
                _updatingSelection = false;
                return;
            }
            if (_lb.SelectedItem != null)
            {
                SetText(_lb.SelectedItem.ToString());
                _tb.SelectAll();
            }
            IsDroppedDown = false;
        }

        // text change
        void _tbTextChanged(object sender, TextChangedEventArgs e)
        {
            // Skips exactly the one change that SetText caused.
            if (_updatingText)
            {
                _updatingText = false;
                return;
            }

            // no items
            if (_lb.Items.Count == 0)
                return;

            // only auto complete text typed by the user
            bool typed = _keyDown;
            // The flag is consumed here, so in editable mode a change after Back or Delete is left
            // alone; in non-editable mode every change is matched.
            _keyDown = false;
            if (IsEditable && !typed)
                return;

            // auto select item
            var n = _tb.Text.Length;
            // n keeps the typed length so only the appended tail is highlighted: typing "ca" with
            // items Cat, Dog makes the text "Cat" with "t" selected, and the next keystroke
            // replaces it.
            int i = SearchItem();

            // if that failed, rewind
            if (i < 0 && !IsEditable)
            {
                // Non-editable text must equal an item, so a miss reverts to the current item (or
                // the first) and n = 0 highlights all of it.
                n = 0;
                if (_lb.Items.Count > 0)
                    i = Math.Max(0, _lb.SelectedIndex);
                else
                    SetText(string.Empty);
            }

            // commit selection
            Select(i);

            // auto fill text
            if (i > -1)
                _tb.Select(n, _tb.Text.Length - n);
        }
        // keydown on text
        void _tbKeyDown(object sender, KeyEventArgs e)
        {
            // Back and Delete mark the next change as not typed, so a deletion isn't refilled by
            // auto-complete.
            _keyDown = e.Key != Key.Back && e.Key != Key.Delete;

            // no items?
            if (_lb.Items.Count == 0)
                return;

            // look for keys
            switch (e.Key == Key.System ? e.SystemKey : e.Key)
            {
                // Up wraps from the first item to the last, and starts at 0 when nothing is
                // selected.
                case Key.Up:
                    Select(_lb.SelectedIndex < 0 ? 0 :
                        _lb.SelectedIndex > 0 ? _lb.SelectedIndex - 1 : _lb.Items.Count - 1);
                    e.Handled = true;
                    break;
                case Key.Down:
                    // With a modifier held (Alt arrives as Key.System) and the popup closed, Down
                    // opens it instead of moving; otherwise Down wraps from the last item to 0.
                    if (!IsDroppedDown && Keyboard.Modifiers != ModifierKeys.None)
                        IsDroppedDown = true;
                    else
                        Select(_lb.SelectedIndex < _lb.Items.Count - 1 ? _lb.SelectedIndex + 1 : 0);
                    e.Handled = true;
                    break;
                case Key.Enter:
                case Key.Escape:
                    // Moves the caret to the end, dropping the auto-fill highlight; the key is
                    // handled only when it closed an open dropdown.
                    _tb.Select(int.MaxValue, 0);
                    if (IsDroppedDown)
                    {
                        IsDroppedDown = false;
                        e.Handled = true;
                    }
                    break;
                case Key.Tab:
                    IsDroppedDown = false;
                    break;
            }
        }

        // usually closing
        void _tbLostFocus(object sender, EventArgs e)
        {
            // Focus moving inside the text box's own subtree keeps the popup open.
            if (!Util.Util.ContainsFocus(_tb))
                IsDroppedDown = false;
        }
        void DropDownProvider_SizeChanged(object sender, EventArgs e)
        {
            CloseDropDown();
        }

        // ** dropdown

        // show dropdown
        void ShowDropDown()
        {
            // An empty list shows nothing.
            if (_lb.Items.Count == 0)
                return;

            var root = Util.Util.GetRootVisual(_tb) as FrameworkElement;
            if (root != null)
            {
                // The popup and its closing handlers are created only once, so later shows reuse
                // them without adding duplicate subscriptions.
                if (_popup == null)
                {
                    _popup = new Popup();
                    _popup.Child = _lb;
                    root.SizeChanged += DropDownProvider_SizeChanged;

                    // Without a running Application the root is used as the window if it is one.
                    var win = Application.Current != null ? Application.Current.MainWindow : root as Window;
                    if (win != null)
                    {
                        win.Deactivated += DropDownProvider_SizeChanged;
                        win.SizeChanged += DropDownProvider_SizeChanged;
                        win.LocationChanged += DropDownProvider_SizeChanged;
                    }
                }

                // position/size popup
                Control ctl = _tb.Parent as Control;
                // The list's minimum width comes from the parent control when there is one,
                // otherwise from the text box.
                if (ctl == null)
                    ctl = _tb;
                _lb.FontFamily = _tb.FontFamily;
                _lb.FontSize = _tb.FontSize;
                _lb.Foreground = _tb.Foreground;
                _lb.MinWidth = ctl.ActualWidth;
                _lb.MaxHeight = MaxDropDownHeight;
                // NaN lets the list size to its content; after opening, the layout is run and the
                // measured width is fixed.
                _lb.Width = double.NaN;

                Util.Util.PositionPopup(_popup, ctl);
                _popup.IsOpen = true;

                _lb.UpdateLayout();
                _lb.Width = _lb.ActualWidth;
            }
        }

        // close dropdown
        void CloseDropDown()
        {
            if (_popup != null)
            {
                // Focus goes back to the text box before the popup hides.
                _tb.Focus();
                _popup.IsOpen = false;
            }
        }

        // search items to match TextBox contents
        int SearchItem()
        {
            // The search starts at the current selection and wraps, so with items Cat, Car and Car
            // selected, text "ca" keeps Car.
            var s = Math.Max(0, _lb.SelectedIndex);
            for (int i = 0; i < _lb.Items.Count; i++)
            {
                int index = (s + i) % _lb.Items.Count;
                if (MatchesText(_lb.Items[index]))
                    return index;
            }
            return -1;
        }
        bool MatchesText(object item)
        {
            var txt = item.ToString();
            // Case-insensitive prefix match; empty text matches every item.
            if (txt.StartsWith(_tb.Text, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        // select item by index
        void Select(int index)
        {
            // An empty list changes nothing, and an index of -1 leaves SelectedItem null, so the
            // text is kept.
            if (_lb.Items.Count > 0)
            {
                // The flag absorbs the SelectionChanged this assignment raises, which only a
                // change of index raises.
                _updatingSelection = _lb.SelectedIndex != index;
                _lb.SelectedIndex = index;
            }
            if (_lb.SelectedItem != null)
            {
                SetText(_lb.SelectedItem.ToString());
                _tb.SelectAll();
            }
        }

        void SetText(string text)
        {
            if (_tb.Text != text)
            {
                // The flag is set only when the text differs, so it is never left set with no
                // change to clear it.
                _updatingText = true;
                _tb.Text = text;
            }
        }
    }
}
