/*
 * Drop-down toolbar tool that adds, removes or clears borders on the rich text box selection. The
 * header toggle button reapplies the last border choice picked from the menu, and each menu entry
 * both records its choice on that button and applies it at once. Brush and Thickness are two-way
 * bound to the color and weight entries and supply the pen for every change made through
 * ToggleBorders. Update reads the borders visible in the selection, then marks the header button
 * and the matching menu icons as selected.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

using System.Windows.Data;
using C1.WPF.RichTextBox.Documents;
using C1.WPF.Toolbar;
using C1.WPF.RichTextBox;
using C1.WPF;

namespace C1.WPF.RichTextBox
{
    /// <summary>
    /// BorderTool tool.
    /// </summary>
    public class C1BorderTool : C1ToolbarDropDown, IUpdateableTool
    {
        #region Fields

        /// <summary>
        /// Header button whose Content is a Proxy carrying the last chosen flags; its Click handler
        /// and the checked state set by Update both read the flags from there.
        /// </summary>
        private C1ToolbarToggleButton _toggle;
        #endregion

        #region Ctors

        /// <summary>
        /// Initializes a new instance of the <see cref="C1BorderTool"/> class.
        /// </summary>
        public C1BorderTool()
        {
            DefaultStyleKey = typeof(C1BorderTool);
            C1RichTextTool.Initialize(this, RichTextBoxProperty);

            ToolTipService.SetToolTip(this, C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Tools_BorderTool);

            _toggle = new C1ToolbarToggleButton { Padding = new Thickness(0) };
            Header = _toggle;
            // The header shows IconTemplate applied to the Proxy content, so the template draws
            // the borders named by the proxy's Flags.
            _toggle.SetBinding(ContentControl.ContentTemplateProperty, new Binding().From(this, x => x.IconTemplate));
            // Bottom is the starting choice, so a click before any menu pick toggles the bottom
            // border.
            _toggle.Content = new Proxy { Flags = C1BorderFlags.Bottom };
            // The flags are read from the current content on each click, so they follow whichever
            // menu entry was picked last.
            _toggle.Click += (s, e) => ToggleBorders(((Proxy)_toggle.Content).Flags);

            // The menu list is wrapped in a Border that becomes the drop-down Content, and Update
            // depends on exactly this nesting to find the menu items.
            var border = new System.Windows.Controls.Border();
            var menu = new C1MenuList();
            menu.Items.Add(MenuItem(C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Tools_BorderTool_BottomBorder, C1BorderFlags.Bottom));
            menu.Items.Add(MenuItem(C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Tools_BorderTool_TopBorder, C1BorderFlags.Top));
            menu.Items.Add(MenuItem(C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Tools_BorderTool_LeftBorder, C1BorderFlags.Left));
            menu.Items.Add(MenuItem(C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Tools_BorderTool_RightBorder, C1BorderFlags.Right));
            menu.Items.Add(new C1Separator());
            // ToggleBorders treats None as a separate case and clears all borders instead of
            // toggling.
            menu.Items.Add(MenuItem(C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Tools_BorderTool_NoBorder, C1BorderFlags.None));
            menu.Items.Add(MenuItem(C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Tools_BorderTool_AllBorders, C1BorderFlags.All));
            menu.Items.Add(MenuItem(C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Tools_BorderTool_OutsideBorders, C1BorderFlags.Outside));
            menu.Items.Add(MenuItem(C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Tools_BorderTool_InsideBorders, C1BorderFlags.Inside));
            menu.Items.Add(new C1Separator());
            menu.Items.Add(MenuItem(C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Tools_BorderTool_InsideHorizontalBorders, C1BorderFlags.Horizontal));
            menu.Items.Add(MenuItem(C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Tools_BorderTool_InsideVerticalBorders, C1BorderFlags.Vertical));
            menu.Items.Add(new C1Separator());
            // The color and weight entries apply no borders themselves; they only change Brush and
            // Thickness for the next border command.
            menu.Items.Add(ColorMenuItem());
            menu.Items.Add(WeightMenuItem());
            border.Child = menu;
            Content = border;
        }

        /// <summary>
        /// Builds an entry whose icon is a Proxy for the given flags drawn by IconTemplate, so each
        /// entry pictures the borders it applies.
        /// </summary>
        private C1MenuItem MenuItem(string header, C1BorderFlags flags)
        {
            var cp = new ContentPresenter { Content = new Proxy { Flags = flags } };
            cp.SetBinding(ContentPresenter.ContentTemplateProperty, new Binding().From(this, x => x.IconTemplate));
            var mi = new C1MenuItem { Header = header, Icon = cp };
            mi.Click += (s, e) =>
            {
                // Flags raises no change notification, so a new Proxy is assigned to make the
                // header icon redraw with the chosen borders.
                _toggle.Content = new Proxy { Flags = flags };
                ToggleBorders(flags);
                IsDropDownOpen = false;
            };
            return mi;
        }

        private C1MenuItem ColorMenuItem()
        {
            var mi = new C1ColorPickerMenuItem
            {
                ItemsSource = C1ColorTool.Brushes,
                Header = C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Tools_BorderTool_Color,
            };
            // Two-way binding writes the picked brush into Brush and shows the current Brush
            // (black by default) in the picker.
            mi.SetBinding(C1ColorPickerMenuItem.BrushProperty, new Binding { Mode = BindingMode.TwoWay }.From(this, x => x.Brush));
            return mi;
        }

        private C1MenuItem WeightMenuItem()
        {
            var mi = new C1ThicknessMenuItem
            {
                ItemsSource = new double[] { 1, 2, 3, 4, 6, 8 },
                Header = C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Tools_BorderTool_Weight,
            };
            // Two-way binding keeps the weight picker and Thickness in step; Thickness starts at
            // 1.0 and the list offers 1, 2, 3, 4, 6 and 8.
            mi.SetBinding(C1ThicknessMenuItem.ThicknessProperty, new Binding { Mode = BindingMode.TwoWay }.From(this, x => x.Thickness));
            return mi;
        }

        #endregion

        #region Private

        /// <summary>
        /// Applies or removes the given borders on the selection. None clears every border by
        /// setting all of them to thickness 0. Any other set is removed with thickness 0 when all
        /// its borders are already visible, and otherwise drawn with Brush and Thickness. For
        /// example, with only Bottom visible, choosing Bottom removes it, while choosing Top draws
        /// it at the current weight. Nothing happens when no RichTextBox is set.
        /// </summary>
        private void ToggleBorders(C1BorderFlags flags)
        {
            if (RichTextBox != null)
            {
                using (new DocumentHistoryGroup(RichTextBox.DocumentHistory))
                {
                    var selection = RichTextBox.Selection;

                    if (flags == C1BorderFlags.None)
                        RichTextBox.Selection.SetBorders(C1BorderFlags.All, Brush, 0);
                    else
                    {
                        // Contains is true only when every requested border is already visible,
                        // which turns this call into a removal.
                        RichTextBox.Selection.SetBorders(flags, Brush, Contains(selection.GetVisibleBorders(), flags) ? 0 : Thickness);
                    }

                    RichTextBox.Focus();
                }
            }
        }

        #endregion

        #region Public

        #region DependencyProperties

        /// <summary>
        /// Identifies the IconTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty IconTemplateProperty = DependencyProperty.Register("IconTemplate", typeof(DataTemplate), typeof(C1BorderTool), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the Brush dependency property.
        /// </summary>
        public static readonly DependencyProperty BrushProperty = DependencyProperty.Register("Brush", typeof(Brush), typeof(C1BorderTool), new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        /// <summary>
        /// Identifies the Thickness dependency property.
        /// </summary>
        public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register("Thickness", typeof(double), typeof(C1BorderTool), new PropertyMetadata(1.0));

        /// <summary>
        /// Identifies the RichTextBox dependency property.
        /// </summary>
        public static readonly DependencyProperty RichTextBoxProperty = C1RichTextTool.RegisterProperty(typeof(C1BorderTool));

        #endregion

        #region DependencyProperties Getter/Setter

        /// <summary>
        /// Gets or sets the icon template.
        /// </summary>
        public DataTemplate IconTemplate
        {
            get { return (DataTemplate)GetValue(IconTemplateProperty); }
            set { SetValue(IconTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Thickness
        /// </summary>
        public double Thickness
        {
            get { return (double)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }

        #endregion

        #region IUpdateableTool Members

        /// <summary>
        /// Update tool state.
        /// </summary>
        public void Update()
        {
            // The visible borders are read once and every Proxy is compared against them.
            // RichTextBox is used here without a check, so it must be set before Update runs.
            var flags = RichTextBox.Selection.GetVisibleBorders();
            var proxy = _toggle.Content as Proxy;
            if (proxy != null)
                _toggle.IsChecked = Contains(flags, proxy.Flags);
            // The menu list is the child of the Border set as Content in the constructor.
            var list = ((System.Windows.Controls.Border)Content).Child as C1MenuList;
            if (list == null) return;
            // Only entries whose Icon is a ContentPresenter holding a Proxy are marked; every
            // other item is left as it is.
            foreach (var mi in list.Items.OfType<C1MenuItem>())
            {
                var cp = mi.Icon as ContentPresenter;
                if (cp != null)
                {
                    proxy = cp.Content as Proxy;
                    if (proxy != null)
                    {
                        // Selected is a dependency property, so the icon template can react and
                        // highlight entries whose borders are all visible.
                        proxy.Selected = Contains(flags, proxy.Flags);
                    }
                }
            }
        }

        /// <summary>
        /// True when flags2 is not None and all its bits are set in flags. With visible borders
        /// Bottom|Top, Contains(visible, Bottom) is true and Contains(visible, Left) is false. None
        /// always gives false, so the None entry is never marked and never triggers removal.
        /// </summary>
        private bool Contains(C1BorderFlags flags, C1BorderFlags flags2)
        {
            return flags2 != C1BorderFlags.None && (flags & flags2) == flags2;
        }


        #endregion

        #region RichTextBox Property

        /// <summary>
        /// Gets or sets the RichTextBox.
        /// </summary>
        /// <value>A <see cref="C1RichTextBox"/> desired to viewing/editing.</value>
        public C1RichTextBox RichTextBox
        {
            get { return (C1RichTextBox)GetValue(RichTextBoxProperty); }
            set { SetValue(RichTextBoxProperty, value); }
        }
        #endregion


        #endregion

        /// <summary>
        /// Data object handed to IconTemplate. It carries one border combination, exposes one bool
        /// per border for the template to bind to, and has Selected for highlighting.
        /// </summary>
        public class Proxy : DependencyObject
        {
            /// <summary>
            /// A plain property with no change notification; the tool sets it only when it creates
            /// a Proxy and never changes it afterwards.
            /// </summary>
            public C1BorderFlags Flags { get; set; }
            public bool Bottom { get { return (Flags & C1BorderFlags.Bottom) != 0; } }
            public bool Top { get { return (Flags & C1BorderFlags.Top) != 0; } }
            public bool Left { get { return (Flags & C1BorderFlags.Left) != 0; } }
            public bool Right { get { return (Flags & C1BorderFlags.Right) != 0; } }
            public bool Horizontal { get { return (Flags & C1BorderFlags.Horizontal) != 0; } }
            public bool Vertical { get { return (Flags & C1BorderFlags.Vertical) != 0; } }

            /// <summary>
            /// Registered as a dependency property so that template bindings see the changes Update
            /// makes; defaults to false.
            /// </summary>
            public static readonly DependencyProperty SelectedProperty = DependencyProperty.Register("Selected", typeof(bool), typeof(Proxy), new PropertyMetadata(false));
            public bool Selected
            {
                get { return (bool)GetValue(SelectedProperty); }
                set { SetValue(SelectedProperty, value); }
            }
        }
    }
}
