/*
 * IsText guesses a file's encoding from its byte order mark. It accepts the file only if its first
 * bytes survive a decode and a re-encode in that encoding. FakeSave writes a copy of a file
 * wherever the user picks, keeping its extension.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.IO;
using Microsoft.Win32;

namespace FreeDocumentViewer
{
    class utils
    {

        /// <summary>
        /// Detect encoding using preamble and reading up to windowSize bytes
        /// </summary>
        public static Boolean IsText(out Encoding encoding, String fileName, int windowSize)
        {
            using (FileStream fs = File.OpenRead(fileName))
            {
                // Bytes past the end of a short file stay zero, but only the size bytes actually
                // read are compared later.
                byte[] filebytes = new byte[windowSize];
                char[] filecharsRead = new char[windowSize];
                bool result = true;

                int size = fs.Read(filebytes, 0, filebytes.Length);
                fs.Seek(0, SeekOrigin.Begin);

                // Without a known mark the system default code page is used, so a plain ASCII file
                // falls to the last branch.
                if (filebytes[0] == 0xEF
                     && filebytes[1] == 0xBB
                     && filebytes[2] == 0xBF)
                {
                    encoding = Encoding.UTF8;
                }
                else if (filebytes[0] == 0xFE
                    && filebytes[1] == 0xFF)
                {
                    encoding = Encoding.BigEndianUnicode;
                }
                else if (filebytes[0] == 0xFF
                    && filebytes[1] == 0xFE)
                {
                    encoding = Encoding.Unicode;
                }
                else if (filebytes[0] == 0
                        && filebytes[1] == 0
                        && filebytes[2] == 0xFE
                        && filebytes[3] == 0xFF)
                {
                    encoding = new UTF32Encoding(true, true);
                }
                else if (filebytes[0] == 0x2b
                         && filebytes[1] == 0x2f
                         && filebytes[2] == 0x76)
                {
                    encoding = Encoding.UTF7;
                }
                else
                {
                    encoding = Encoding.Default;
                }

                // The chars are read with the encoding they are written back with below; disposing
                // the reader also closes fs.
                using (StreamReader sr = new StreamReader(fs, encoding))
                {
                    sr.Read(filecharsRead, 0, filecharsRead.Length);
                }

                // The writer starts the empty stream with the encoding's preamble. This matches a
                // file that began with the same mark, which the reader skipped when decoding.
                using (MemoryStream ms = new MemoryStream())
                {
                    using (StreamWriter sw = new StreamWriter(ms, encoding))
                    {
                        sw.Write(filecharsRead);
                        sw.Flush();

                        // GetBuffer returns the whole backing array, which can be longer than what
                        // was written. The loop stops at size, so any byte that differs within the
                        // read window rejects the file.
                        byte[] checkbuffer = ms.GetBuffer();

                        for (int i = 0;
                        i < size && result != false;
                        i++)
                        {
                            result = filebytes[i] == checkbuffer[i];
                        }
                    }
                }


                return result;
            }
        }

        public static void FakeSave(String filename)
        {
            String ext = Path.GetExtension(filename).ToLower();
            SaveFileDialog sfd = new SaveFileDialog();

            // ext keeps its dot, so '.pdf' gives the filter 'PDF File (*.pdf)|*.pdf'.
            sfd.Filter = filetypes.getFileDescription(ext.Trim('.')) + " (*" + ext + ")|*" + ext;

            if (sfd.ShowDialog() == true)
            {
                String d = sfd.FileName;
                // A name chosen without the extension, e.g. 'report', is saved as 'report.pdf'.
                if (Path.GetExtension(d).ToLower() != ext)
                {
                    d += ext;
                }
                try
                {

                    FileInfo f = new FileInfo(filename);
                    // Overwrites an existing target. Any failure, including a missing source,
                    // shows a message.
                    f.CopyTo(d, true);
                }
                catch
                {
                    MessageBox.Show("Could not save file.");
                }
            }
        }
    }
}
