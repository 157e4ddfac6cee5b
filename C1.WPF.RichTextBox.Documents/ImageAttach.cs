using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace C1.WPF.RichTextBox.Documents
{
    /// <summary>
    /// Attaches the original bytes and MIME type of an image to its bitmap, so that a writer can
    /// save the image as it was read, and supplies the template that shows an inline image.
    /// </summary>
    public static class ImageAttach
    {
        public static readonly DependencyProperty StreamProperty =
            DependencyProperty.RegisterAttached("Stream", typeof(byte[]), typeof(ImageAttach));

        public static readonly DependencyProperty FormatProperty =
            DependencyProperty.RegisterAttached("Format", typeof(string), typeof(ImageAttach));

        public static byte[] GetStream(DependencyObject obj)
        {
            return (byte[])obj.GetValue(StreamProperty);
        }

        public static void SetStream(DependencyObject obj, byte[] value)
        {
            obj.SetValue(StreamProperty, value);
        }

        public static string GetFormat(DependencyObject obj)
        {
            return (string)obj.GetValue(FormatProperty);
        }

        public static void SetFormat(DependencyObject obj, string value)
        {
            obj.SetValue(FormatProperty, value);
        }

        static DataTemplate _imageTemplate;

        // An Image whose source is the content of the C1InlineUIContainer (a BitmapImage).
        public static DataTemplate ImageTemplate
        {
            get
            {
                if (_imageTemplate == null)
                {
                    var image = new FrameworkElementFactory(typeof(Image));
                    image.SetBinding(Image.SourceProperty, new Binding());
                    _imageTemplate = new DataTemplate { VisualTree = image };
                    _imageTemplate.Seal();
                }
                return _imageTemplate;
            }
        }
    }
}
