using System.Windows;

namespace FreeDocumentViewer
{
    public partial class App : Application
    {
        /// <summary>The file shown, first given as the first command-line argument.</summary>
        public string FileName { get; set; }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length > 0)
                FileName = e.Args[0];
            new MainWindow().Show();
        }
    }
}
