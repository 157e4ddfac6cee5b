// Stand-in for the outside base control library: its in-app window and message box, built on
// the WPF Window and MessageBox.
using System.Windows;

namespace C1.WPF
{
    /// <summary>A window holding Content, titled with Header.</summary>
    public class C1Window : Window
    {
        public C1Window()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
        }

        public object Header
        {
            get { return Title; }
            set { Title = value == null ? null : value.ToString(); }
        }

        public void CenterOnScreen()
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>Shows the window and returns when it is closed.</summary>
        public void ShowModal()
        {
            ShowDialog();
        }
    }

    public enum C1MessageBoxIcon
    {
        None,
        Warning,
        Error
    }

    public static class C1MessageBox
    {
        public static void Show(string text)
        {
            Show(text, "", C1MessageBoxIcon.None);
        }

        public static void Show(string text, string caption, C1MessageBoxIcon icon)
        {
            var image = icon == C1MessageBoxIcon.Error ? MessageBoxImage.Error
                : icon == C1MessageBoxIcon.Warning ? MessageBoxImage.Warning : MessageBoxImage.None;
            MessageBox.Show(text, caption, MessageBoxButton.OK, image);
        }
    }
}
