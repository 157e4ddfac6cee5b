/*
 * Tests the extension helpers in filetypes (descriptions, the open-dialog filter and recognition)
 * and utils.IsText, which reads a temporary file and reports whether it holds text and in which
 * encoding.
 */
using System.IO;
using System.Text;
using FreeDocumentViewer;
using Xunit;

namespace FreeDocumentViewer.Tests
{
    public class FileTypesTests
    {
        [Fact]
        public void DescriptionOfKnownUnknownAndEmptyExtensions()
        {
            // The description is the trimmed, uppercased extension followed by File. Blank input
            // falls back to the generic description.
            Assert.Equal("PDF File", filetypes.getFileDescription(" PDF "));
            Assert.Equal("LOG File", filetypes.getFileDescription("log"));
            Assert.Equal("Compatible File Type", filetypes.getFileDescription("  "));
        }

        [Fact]
        public void FullFilterListsEveryPatternOnce()
        {
            string filter = filetypes.getFullFilter();
            // Splitting on | gives the label and the pattern list. The label runs the patterns
            // together without separators, while the list joins 22 patterns with semicolons.
            string[] parts = filter.Split('|');
            Assert.Equal(2, parts.Length);
            Assert.StartsWith("Compatible Files (*.html*.htm*.xhtml", parts[0]);
            Assert.StartsWith("*.html;*.htm;", parts[1]);
            Assert.EndsWith(";*.js", parts[1]);
            Assert.Equal(22, parts[1].Split(';').Length);
        }

        [Fact]
        public void RecognizesListedExtensionsOnly()
        {
            // Recognition ignores the case of the extension.
            Assert.True(filetypes.isRecognized("XLSX"));
            Assert.False(filetypes.isRecognized("exe"));
        }
    }

    public class IsTextTests
    {
        private static bool IsText(byte[] content, out Encoding encoding)
        {
            // The bytes go through a real file because IsText takes a path. The finally block
            // removes the file even when IsText throws.
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, content);
                return utils.IsText(out encoding, file, 1000);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Utf8WithBomIsText()
        {
            byte[] content = Encoding.UTF8.GetPreamble();
            content = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(content, Encoding.UTF8.GetBytes("grüße\r\n")));
            Assert.True(IsText(content, out Encoding encoding));
            Assert.Same(Encoding.UTF8, encoding);
        }

        [Fact]
        public void Utf16LittleEndianWithBomIsText()
        {
            // The leading U+FEFF encodes as a little-endian byte order mark, and the test expects
            // IsText to answer with Encoding.Unicode.
            Assert.True(IsText(Encoding.Unicode.GetBytes("\uFEFFgrüße\r\n"), out Encoding encoding));
            Assert.Equal(Encoding.Unicode, encoding);
        }

        [Fact]
        public void PlainAsciiIsText()
        {
            Assert.True(IsText(Encoding.ASCII.GetBytes("plain text\n"), out _));
        }

        [Fact]
        public void BinaryIsNotText()
        {
            Assert.False(IsText(new byte[] { 0x4D, 0x5A, 0x90, 0x00, 0xFF, 0xFE, 0x81, 0xC3 }, out _));
        }
    }
}
