/*
 * Base class for toolbar buttons that run one editing action on the rich text box selection. A
 * click trims the selection's runs when TrimRuns is set, which is the default. It then passes the
 * selection to the subclass's Do inside one document history group and returns focus to the
 * editor. The class also builds modal dialogs: it tries a WPF Window owned by the hosting
 * top-level window and falls back to a centered C1Window when that throws a SecurityException.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Input;
using C1.WPF.RichTextBox.Documents;
using C1.WPF.Toolbar;
using C1.WPF.RichTextBox;
using C1.WPF;
using System.Windows.Controls.Primitives;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows.Interop;

namespace C1.WPF.RichTextBox
{
    /// <summary>
    /// Button tool.
    /// </summary>
    public abstract class C1ButtonTool : C1ToolbarButton
    {
        #region Ctors

        /// <summary>
        /// Initializes a new C1ButtonTool instance.
        /// </summary>
        public C1ButtonTool()
        {
            C1RichTextTool.Initialize(this, RichTextBoxProperty);
            TrimRuns = true;
        }

        /// <summary>
        /// Called when user click tool button.
        /// </summary>
		protected override void OnClick()
        {
            // Base handling runs first; the action is skipped entirely when no RichTextBox is set.
            base.OnClick();
            if (RichTextBox != null)
            {
                using (new DocumentHistoryGroup(RichTextBox.DocumentHistory))
                {
                    var selection = RichTextBox.Selection;
                    if (TrimRuns)
                    {
                        // Assigning the trimmed range back makes the editor's selection match the
                        // range that Do receives.
                        selection.TrimRuns();
                        RichTextBox.Selection = selection;
                    }
                    Do(selection);
                    RichTextBox.Focus();
                }
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Gets or sets whether to trim runs of each clicking.
        /// </summary>
        protected bool TrimRuns { get; set; }

        #region RichTextBox DependencyProperty

        /// <summary>
        /// Identifies the RichTextBoxProperty dependency property.
        /// </summary>
        public static readonly DependencyProperty RichTextBoxProperty = C1RichTextTool.RegisterProperty(typeof(C1ButtonTool));

        /// <summary>
        /// Gets or sets the C1.WPF.RichTextBox.C1RichTextBox that should be used by the tool.
        /// </summary>
        /// <remarks>
        /// If present it will be used for viewing / editing document
        /// </remarks>
        public C1RichTextBox RichTextBox
        {
            get { return (C1RichTextBox)GetValue(RichTextBoxProperty); }
            set { SetValue(RichTextBoxProperty, value); }
        }
        #endregion

        /// <summary>
        /// Performs action on text range.
        /// </summary>
        /// <param name="range">The range.</param>
        protected abstract void Do(C1TextRange range);
        #endregion

        /// <summary>
        /// Fallback dialog based on C1Window, used when creating a WPF Window throws a
        /// SecurityException.
        /// </summary>
        private class ToolWindow : C1Window, IWindow
        {
            public ToolWindow() { }

            void IWindow.Close()
            {
                base.Close();
            }

            void IWindow.ShowModal()
            {
                ShowModal();
            }
        }

        /// <summary>
        /// Dialog based on a WPF Window; ShowModal maps to ShowDialog, which blocks until the
        /// window closes.
        /// </summary>
        private class WPFToolWindow : Window, C1ButtonTool.IWindow
        {

            public void ShowModal()
            {
                ShowDialog();
            }

            void IWindow.Close()
            {
                Close();
            }
        }

        /// <summary>
        /// Returns a dialog holding the given content and title. A SecurityException from
        /// CreateWPFWindow is swallowed and a C1Window centered on screen is built instead; any
        /// other exception passes through.
        /// </summary>
        internal IWindow CreateWindow(object content, string title)
        {
            try
            {
                return CreateWPFWindow(content, title);
            }
            catch (System.Security.SecurityException)
            {
            }

            var result = new ToolWindow { Content = content, Header = title };
            result.CenterOnScreen();
            return result;
        }

        /// <summary>
        /// NoInlining keeps this a separate call, so anything it throws surfaces at the call inside
        /// CreateWindow's try block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal IWindow CreateWPFWindow(object content, string title)
        {
            // Clears keyboard focus before the dialog is created.
            Keyboard.Focus(null);

            var result = new WPFToolWindow 
            {
                Content = content,
                Title = title,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner, 
                SizeToContent = SizeToContent.WidthAndHeight
            };
            // When the tool sits in an HWND-based source, its root ancestor window (GA_ROOT)
            // becomes the dialog's owner, which CenterOwner uses for placement. Otherwise no owner
            // is set here.
            var owner = PresentationSource.FromVisual(this) as HwndSource;
            if (owner != null)
            {
                const int GA_ROOT = 2;
                var hOwner = GetAncestor(owner.Handle, GA_ROOT);
                new System.Windows.Interop.WindowInteropHelper(result).Owner = hOwner;
            }
            return result;
        }

        [DllImport("user32.dll", EntryPoint = "GetAncestor")]
        public static extern IntPtr GetAncestor(IntPtr hWnd, int flags);

        /// <summary>
        /// Common surface for both dialog kinds, so callers can show and close either one the same
        /// way.
        /// </summary>
        internal interface IWindow
        {
            void Close();
            void ShowModal();
        } 
    }
}
