/*
 * Code-behind for a WPF user control that adds no logic of its own beyond loading its XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;
using C1.WPF.RichTextBox;
using C1.WPF.PdfViewer;
using System.Windows.Interop;
using C1.WPF.FlexGrid;
using C1.WPF.Excel;

namespace FreeDocumentViewer
{
    /// <summary>
    /// Interaction logic for emptyviewercontrol.xaml
    /// </summary>
    public partial class emptyviewercontrol : UserControl
    {
        public emptyviewercontrol()
        {
            // Builds the elements declared in the XAML; fields generated from named elements stay
            // null until this call runs.
            InitializeComponent();
        }
    }
}
