/*
 * Maps file extensions to descriptions from a fixed table of 22 entries and builds an open-dialog
 * filter from the same table. Lookups lowercase and trim the input and expect it without a leading
 * dot.
 */
using System;

namespace FreeDocumentViewer
{
    class filetypes
    {
        /// <summary>
        /// Each row is {extension, description}. Extensions are lowercase without a dot, and row
        /// order sets the order in the filter.
        /// </summary>
        static private string[,] types = new string[22, 2]{
               {"html","HTML File"},
               {"htm","HTML File"},
               {"xhtml","XHTML File"},
               {"xml","XML File"},
               {"pdf","PDF File"},
               {"docx","Microsoft Word 2007+ File"},
               {"rtf","Rich Text File"},
               {"xls","Microsoft Excel File"},
               {"xlsx","Microsoft Excel 2007+ File"},
               {"txt","Text File"},
               {"info","Information File"},
               {"nfo","Information File"},
               {"ini","Configuration File"},
               {"asp","Microsoft Active Server Page"},
               {"aspx","Microsoft Extended Active Server Page"},
               {"bak","Backup File"},
               {"cfg","Configuration File"},
               {"dat","Data File"},
               {"diz","Description File"},
               {"manifest","Manifest File"},
               {"php","Hypertext Preprocessor File"},
               {"js","Javascript File"}
        };

        static public string getFileDescription(string extension)
        {
            // E.g. ' TXT' gives 'Text File', 'foo' gives 'FOO File', and an empty or all-blank
            // value gives 'Compatible File Type'.
            string ext = extension.ToLower().Trim();
            if (string.IsNullOrEmpty(ext))
            {
                return "Compatible File Type";
            }

            for (int i = 0; i < types.GetLength(0); i++)
            {
                if (ext == types[i, 0])
                {
                    return types[i, 1];
                }
            }

            return ext.ToUpper() + " File";
        }

        static public string getFullFilter()
        {
            string first = "Compatible Files (";
            string second = "|";
            int i;
            for (i = 0; i < types.GetLength(0); i++)
            {
                first = first + "*." + types[i, 0];
                // The pattern half collects '*.ext;' for each row, and the final Trim drops the
                // trailing semicolon, e.g. '|*.html;*.htm;' becomes '|*.html;*.htm'.
                second = second + "*." + types[i, 0] + ";";
            }
            return first + second.Trim(';');
        }

        static public bool isRecognized(string extension)
        {
            // Normalises the input the same way as getFileDescription, so a dotted '.pdf' is not
            // recognised.
            string ext = extension.ToLower().Trim();

            for (int i = 0; i < types.GetLength(0); i++)
            {
                if (ext == types[i, 0])
                {
                    return true;
                }
            }

            return false;
        }
    }
}
