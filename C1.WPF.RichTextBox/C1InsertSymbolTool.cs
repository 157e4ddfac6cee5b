/*
 * Drop-down tool that inserts a chosen symbol character at the editor's selection. Its content is
 * a Proxy DependencyObject with two properties: Items, a fixed character array, and Selection.
 * When Selection changes to a nonzero character, its callback passes the character to the tool's
 * OnSelectionChanged. That method replaces the selection and closes the drop-down, and then
 * Selection is reset to '\0'.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using C1.WPF.RichTextBox.Documents;
using C1.WPF.Toolbar;
using C1.Silverlight.RichTextBox.Resources;

namespace C1.WPF.RichTextBox
{
    public class C1InsertSymbolTool : C1ToolbarDropDown
    {
        public C1InsertSymbolTool()
        {
            DefaultStyleKey = typeof(C1InsertSymbolTool);
            C1RichTextTool.Initialize(this, RichTextBoxProperty);
            ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Insert_InsertSymbol);
            Content = new Proxy(this);
        }

        #region Nested classes

        public class Proxy : DependencyObject
        {
            /// <summary>
            /// Owning tool, which receives each picked character.
            /// </summary>
            private C1InsertSymbolTool _tool;

            internal Proxy(C1InsertSymbolTool tool)
            {
                _tool = tool;
                // Set once per Proxy, so the drop-down lists these characters in this order.
                SetValue(ItemsProperty, "«»&·•†‡¶$€¢£§¥¢¤®©™≠≈±≤≥÷×∞αβΔµΩ∑Ø∠½¼¾²³‰ƒ".ToCharArray());
            }

            private static readonly DependencyProperty ItemsProperty
                = DependencyProperty.Register("Items", typeof(char[]), typeof(Proxy), new PropertyMetadata((PropertyChangedCallback)null));

            private static void OnSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs a)
            {
                // A new value that is not a char throws on unboxing and is ignored by the catch
                // below.
                try
                {
                    var proxy = (Proxy)d;
                    var newValue = (char)a.NewValue;
                    // '\0' means nothing picked; resetting to it after insertion lets the same
                    // symbol be picked twice in a row, since setting an unchanged value raises no
                    // change callback.
                    if (newValue != '\0')
                    {
                        proxy._tool.OnSelectionChanged(newValue);
                        proxy.SetValue(SelectionProperty, '\0');
                    }
                }
                catch (InvalidCastException) { }
            }
            private static readonly DependencyProperty SelectionProperty
                = DependencyProperty.Register("Selection", typeof(char), typeof(Proxy), new PropertyMetadata('\0', OnSelectionChanged));
        }

        #endregion

        internal void OnSelectionChanged(char c)
        {
            if (RichTextBox != null)
            {
                // The replacement and focus form one undo step.
                using (new DocumentHistoryGroup(RichTextBox.DocumentHistory))
                {
                    RichTextBox.Selection.Text = c.ToString();
                    RichTextBox.Focus();
                }
            }
            // The drop-down closes even when no editor is bound.
            IsDropDownOpen = false;
        }

        public C1RichTextBox RichTextBox
        {
            get
            {
                return (C1RichTextBox)GetValue(RichTextBoxProperty);
            }
            set
            {
                SetValue(RichTextBoxProperty, value);
            }
        }
        public static readonly DependencyProperty RichTextBoxProperty
            = C1RichTextTool.RegisterProperty(typeof(C1InsertSymbolTool));
    }
}
