/*
 * Drop-down toolbar tool whose content is a Proxy holding both the drop-down itself and the bound
 * RichTextBox, so the drop-down's content can reach the editor and the drop-down. Update builds a
 * new Proxy only when the bound editor differs from the one recorded in _oldRichTextBox. The large
 * variant differs only in its default style key.
 */
using System.Windows;
using System.Windows.Controls;
using C1.WPF.Toolbar;

namespace C1.WPF.RichTextBox
{
    public class C1FindAndReplaceTool : C1ToolbarDropDown, IUpdateableTool
    {
        /// <summary>
        /// Editor the current Proxy was built for; it stays null, and no Proxy is built, while the
        /// bound editor is null.
        /// </summary>
        private C1RichTextBox _oldRichTextBox;

        public C1FindAndReplaceTool()
        {
            DefaultStyleKey = typeof(C1FindAndReplaceTool);
            C1RichTextTool.Initialize(this, RichTextBoxProperty);
            ToolTipService.SetToolTip(this, C1.Silverlight.RichTextBox.Resources.C1_Silverlight_RichTextBox_Toolbar.Tools_FindAndReplace);
        }

        public void Update()
        {
            // Comparing by reference keeps the same Proxy, and so the same content, across
            // repeated Update calls with an unchanged editor.
            if (_oldRichTextBox != RichTextBox)
            {
                Content = new Proxy
                {
                    DropDown = this,
                    RichTextBox = RichTextBox
                };
                _oldRichTextBox = RichTextBox;
            }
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
        /// <summary>
        /// Registered through C1RichTextTool, and the constructor passes the same property to
        /// C1RichTextTool.Initialize.
        /// </summary>
        public static readonly DependencyProperty RichTextBoxProperty
            = C1RichTextTool.RegisterProperty(typeof(C1FindAndReplaceTool));

        #region Nested classes

        public class Proxy
        {
            public C1.WPF.C1DropDown DropDown
            {
                get;
                set;
            }

            public C1RichTextBox RichTextBox
            {
                get;
                set;
            }
        }

        #endregion
    }

    public class C1FindAndReplaceLargeTool : C1FindAndReplaceTool
    {
        public C1FindAndReplaceLargeTool()
        {
            DefaultStyleKey = typeof(C1FindAndReplaceLargeTool);
        }
    }
}
