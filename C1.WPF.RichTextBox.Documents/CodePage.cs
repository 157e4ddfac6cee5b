using System.Collections.Generic;
using System.Text;

namespace C1.WPF.RichTextBox.Documents
{
    /// <summary>
    /// Maps the bytes 128 to 255 of a Windows code page (as named by \ansicpgN) to characters.
    /// </summary>
    internal static class CodePage
    {
        static readonly Dictionary<int, Dictionary<int, char>> _cache = new Dictionary<int, Dictionary<int, char>>();

        // Every byte from 128 to 255 has an entry; a byte the code page gives no single character
        // for (a lead byte of a double-byte code page) maps to U+FFFD. An unknown code page gives
        // the map of 1252.
        public static Dictionary<int, char> GetCodePage(string name)
        {
            int number;
            var encoding = int.TryParse(name, out number) ? GetEncoding(number) : null;
            if (encoding == null)
            {
                number = 1252;
                encoding = GetEncoding(number);
            }
            lock (_cache)
            {
                Dictionary<int, char> map;
                if (!_cache.TryGetValue(number, out map))
                {
                    map = new Dictionary<int, char>();
                    for (int b = 128; b < 256; b++)
                    {
                        var s = encoding.GetString(new[] { (byte)b });
                        map[b] = s.Length == 1 ? s[0] : '\uFFFD';
                    }
                    _cache[number] = map;
                }
                return map;
            }
        }

        static Encoding GetEncoding(int number)
        {
            try
            {
                var encoding = CodePagesEncodingProvider.Instance.GetEncoding(number,
                    EncoderFallback.ReplacementFallback, new DecoderReplacementFallback("\uFFFD"));
                return encoding ?? Encoding.GetEncoding(number);
            }
            catch
            {
                // not a code page this runtime knows
                return null;
            }
        }
    }
}
