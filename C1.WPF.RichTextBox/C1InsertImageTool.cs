/*
 * Inserts a picture at the selection of the attached rich text box, replacing any selected
 * content. The picture comes from either a URL or a file's bytes. OnClick builds an image dialog,
 * binds its two permission flags to this tool's dependency properties, wraps it in a window, and
 * attaches one handler per source before showing it modally. Each handler builds a BitmapImage
 * inside a C1InlineUIContainer and does the delete and the insert as one history group. A later
 * load failure removes that inline and shows a warning. File images also carry their raw bytes
 * and, when the extension is in the table, a MIME type attached through ImageAttach.
 * C1InsertImageLargeTool differs only in its default style key.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Collections.Generic;
using C1.WPF.RichTextBox.Documents;
using C1.Silverlight.RichTextBox.Resources;

namespace C1.WPF.RichTextBox
{
    public class C1InsertImageTool : C1ButtonTool
    {
        public C1InsertImageTool()
        {
            DefaultStyleKey = typeof(C1InsertImageTool);
            ToolTipService.SetToolTip(this, C1_Silverlight_RichTextBox_Toolbar.Insert_InsertImage);
        }

        #region Dependency properties

        /// <summary>
        /// Defaults to true. The dialog reads it only through the binding made in OnClick, so
        /// setting it on the dialog directly would be replaced by that binding.
        /// </summary>
        public static readonly DependencyProperty CanUserInsertUrlProperty
            = DependencyProperty.Register(
                "CanUserInsertUrl",
                typeof(bool),
                typeof(C1InsertImageTool),
                new PropertyMetadata(true));

        public bool CanUserInsertUrl
        {
            get
            {
                return (bool)GetValue(CanUserInsertUrlProperty);
            }
            set
            {
                SetValue(CanUserInsertUrlProperty, value);
            }
        }

        /// <summary>
        /// Defaults to true and reaches the dialog the same way as CanUserInsertUrl, through a
        /// binding set in OnClick.
        /// </summary>
        public static readonly DependencyProperty CanUserInsertFileProperty
            = DependencyProperty.Register(
                "CanUserInsertFile",
                typeof(bool),
                typeof(C1InsertImageTool),
                new PropertyMetadata(true));

        public bool CanUserInsertFile
        {
            get
            {
                return (bool)GetValue(CanUserInsertFileProperty);
            }
            set
            {
                SetValue(CanUserInsertFileProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// One dialog serves both URL and file images; each handler closes the window before it
        /// inserts anything.
        /// </summary>
        protected override void OnClick()
        {
            // With no rich text box attached there is nowhere to insert, so no dialog is built or
            // shown.
            if (RichTextBox == null) return;

            var dialog = new C1ImageDialog();
            // The bindings pass on later changes to the tool's permission settings while the
            // dialog is open.
            dialog.SetBinding(C1ImageDialog.CanUserInsertUrlProperty, new Binding().From(this, t => t.CanUserInsertUrl));
            dialog.SetBinding(C1ImageDialog.CanUserInsertFileProperty, new Binding().From(this, t => t.CanUserInsertFile));
            var window = CreateWindow(dialog, C1_Silverlight_RichTextBox_Toolbar.Insert_InsertImage);

            dialog.UrlSelected += (a, c) =>
            {
                window.Close();
                // An empty URL still closes the window and returns focus to the editor, but
                // nothing is deleted or inserted.
                if (!string.IsNullOrEmpty(dialog.Url))
                {
                    Uri uri = null;
                    try
                    {
                        uri = new Uri(dialog.Url, UriKind.Absolute);
                    }
                    catch (UriFormatException)
                    {
                        try
                        {
                            uri = new Uri("http://" + dialog.Url, UriKind.Absolute);
                        }
                        catch (UriFormatException)
                        {
                            C1.WPF.C1MessageBox.Show(
                                String.Format(C1_Silverlight_RichTextBox_Toolbar.Insert_InsertImage_InvalidURL, dialog.Url),
                                C1_Silverlight_RichTextBox_Toolbar.Insert_InsertImage,
                                C1MessageBoxIcon.Warning);
                            // Returning here also skips the RichTextBox.Focus call at the end of
                            // the handler, and no history group is opened.
                            return;
                        }
                    }
                    // The delete and insert are one undo step; a later load failure removes the
                    // inline again outside that step.
                    using (new DocumentHistoryGroup(RichTextBox.DocumentHistory))
                    {
                        // Deleting first makes the image take the place of any selected content.
                        // The insert then happens at the collapsed selection start.
                        RichTextBox.Selection.Delete();
                        // A BitmapImage built from a URI loads in the background, so failure shows
                        // up later through the events below, not as an exception here.
                        var image = new BitmapImage(uri);
                        var inline = new C1InlineUIContainer { Content = image, ContentTemplate = ImageAttach.ImageTemplate };
                        RichTextBox.Selection.Start.InsertInline(inline);
                        // One handler serves both decode and download failures: it removes the
                        // placeholder and warns the user.
                        var downloadFailed = new EventHandler<ExceptionEventArgs>((t, v) =>
                            {
                                // The lambda captures this image's own container, so a failure
                                // removes only the inline created by this insert.
                                inline.Remove();
                                C1.WPF.C1MessageBox.Show(
                                    String.Format(C1_Silverlight_RichTextBox_Toolbar.Insert_InsertImage_NotLoaded, dialog.Url),
                                    C1_Silverlight_RichTextBox_Toolbar.Insert_InsertImage,
                                    C1MessageBoxIcon.Warning);
                            });
                        image.DecodeFailed += downloadFailed;
                        image.DownloadFailed += downloadFailed;
                    }
                }
                RichTextBox.Focus();
            };
            dialog.FileSelected += (a, c) =>
            {
                window.Close();
                // A null stream is treated like an empty URL: the window is closed and focus
                // returns without any change to the document.
                if (dialog.Stream != null)
                {
                    // Unlike the URL path, the image starts empty and is filled from memory
                    // between BeginInit and EndInit. WPF accepts StreamSource only inside that
                    // pair.
                    var image = new BitmapImage();
                    var inline = new C1InlineUIContainer { Content = image, ContentTemplate = ImageAttach.ImageTemplate };
                    var downloadFailed = new EventHandler<ExceptionEventArgs>((t, v) =>
                    {
                        inline.Remove();
                        C1.WPF.C1MessageBox.Show(
                            String.Format(C1_Silverlight_RichTextBox_Toolbar.Insert_InsertImage_NotLoaded, dialog.Filename),
                            C1_Silverlight_RichTextBox_Toolbar.Insert_InsertImage,
                            C1MessageBoxIcon.Warning);
                    });
                    // The handlers are attached before EndInit, so a decode failure during
                    // initialisation is not missed.
                    image.DecodeFailed += downloadFailed;
                    image.DownloadFailed += downloadFailed;
                    image.BeginInit();
                    // The bytes are copied into a MemoryStream, and the raw bytes are also
                    // attached to the image for later saving.
                    image.StreamSource = new MemoryStream(dialog.Stream);
                    image.EndInit();
                    // The same byte array is both wrapped for decoding and attached as-is, so no
                    // second read of the file is needed when the image is stored later.
                    ImageAttach.SetStream(image, dialog.Stream);
                    // An extension missing from the table, or a filename with no extension, which
                    // gives an empty string, leaves the image without an attached format.
                    string mimetype;
                    // The lookup is by extension and ignores case, so ".PNG" finds "image/png".
                    if (ExtensionMimetype.TryGetValue(Path.GetExtension(dialog.Filename), out mimetype))
                        ImageAttach.SetFormat(image, mimetype);
                    
                    // Here the image is fully initialised before the group opens, so only the
                    // delete and the insert form the undo step.
                    using (new DocumentHistoryGroup(RichTextBox.DocumentHistory))
                    {
                        RichTextBox.Selection.Delete();
                        RichTextBox.Selection.Start.InsertInline(inline);
                    }
                }
                RichTextBox.Focus();
            };
            window.ShowModal();
        }

        /// <summary>
        /// Unused; OnClick handles the insert.
        /// </summary>
        protected override void Do(C1TextRange range)
        {
        }


        #region MIME

        // MIME types: http://www.w3schools.com/media/media_mimeref.asp
        // Images: http://en.wikipedia.org/wiki/Image_file_formats
        // Vector: http://en.wikipedia.org/wiki/Vector_file_format

        private static readonly Dictionary<string, string> ExtensionMimetype
            = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { ".bmp",  "image/bmp" },
                { ".cod",  "image/cis-cod" },
                { ".gif",  "image/gif" },
                { ".ief",  "image/ief" },
                { ".jpe",  "image/jpeg" },
                { ".jpeg", "image/jpeg" },
                { ".jpg",  "image/jpeg" },
                { ".jfif", "image/pipeg" },
                { ".png",  "image/png" },
                { ".svg",  "image/svg+xml" },
                { ".tif",  "image/tiff" },
                { ".tiff", "image/tiff" },
                { ".ras",  "image/x-cmu-raster" },
                { ".cmx",  "image/x-cmx" },
                { ".ico",  "image/x-icon" },
                { ".pnm",  "image/x-portable-anymap" },
                { ".pbm",  "image/x-portable-bitmap" },
                { ".pgm",  "image/x-portable-graymap" },
                { ".ppm",  "image/x-portable-pixmap" },
                { ".rgb",  "image/x-rgb" },
                { ".xbm",  "image/x-xbitmap" },
                { ".xpm",  "image/x-xpixmap" },
                { ".xwd",  "image/x-xwindowdump" },
            };

        #endregion

    }

    /// <summary>
    /// Inherits the whole insert behaviour. Only the default style key changes, so a template can
    /// give this button its own look.
    /// </summary>
    public class C1InsertImageLargeTool : C1InsertImageTool
    {
        public C1InsertImageLargeTool()
        {
            DefaultStyleKey = typeof(C1InsertImageLargeTool);
        }
    }
}
