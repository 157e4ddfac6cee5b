using System;
using System.Text;


namespace C1.WPF.RichTextBox.Documents
{
    internal enum RtfTokenType
    {
        Eof,
        GroupStart,
        GroupEnd,
        Text,
        // a hex escaped byte, \'hh
        Control,
        // a control word such as \par or \fs24, or a control symbol such as \* or \~
        Keyword
    }

    internal class RtfToken
    {
        internal RtfToken(RtfTokenType type, string value = null, int parameter = 0, bool hasParameter = false)
        {
            Type = type;
            Value = value;
            Parameter = parameter;
            HasParameter = hasParameter;
        }

        public RtfTokenType Type { get; private set; }
        // the control word without its backslash, "'" for \'hh, or the text itself
        public string Value { get; private set; }
        public int Parameter { get; private set; }
        public bool HasParameter { get; private set; }
    }

    /// <summary>
    /// Splits an RTF string into tokens and keeps track of the group depth.
    /// </summary>
    internal class RtfParser
    {
        readonly string _rtf;
        int _pos;
        RtfToken _peeked;
        int _peekedLevel;

        public RtfParser(string rtf)
        {
            _rtf = rtf ?? string.Empty;
        }

        // group depth after the last token returned by GetToken
        public int Level { get; private set; }

        public RtfToken GetToken()
        {
            if (_peeked != null)
            {
                var token = _peeked;
                _peeked = null;
                Level = _peekedLevel;
                return token;
            }
            var level = Level;
            var result = ReadToken(ref level);
            Level = level;
            return result;
        }

        // returns the next token without consuming it; Level stays as it is
        public RtfToken PeekToken()
        {
            if (_peeked == null)
            {
                _peekedLevel = Level;
                _peeked = ReadToken(ref _peekedLevel);
            }
            return _peeked;
        }

        RtfToken ReadToken(ref int level)
        {
            // CR and LF carry no meaning in RTF
            while (_pos < _rtf.Length && (_rtf[_pos] == '\r' || _rtf[_pos] == '\n'))
            {
                _pos++;
            }
            if (_pos >= _rtf.Length)
            {
                return new RtfToken(RtfTokenType.Eof);
            }
            switch (_rtf[_pos])
            {
                case '{':
                    _pos++;
                    level++;
                    return new RtfToken(RtfTokenType.GroupStart);
                case '}':
                    _pos++;
                    level--;
                    return new RtfToken(RtfTokenType.GroupEnd);
                case '\\':
                    if (_pos + 1 >= _rtf.Length)
                    {
                        // a lone backslash at the end
                        _pos++;
                        return new RtfToken(RtfTokenType.Eof);
                    }
                    if (!IsLiteral(_rtf[_pos + 1]))
                    {
                        return ReadControl();
                    }
                    break;
            }
            return ReadText();
        }

        static bool IsLiteral(char c)
        {
            return c == '\\' || c == '{' || c == '}';
        }

        // text runs up to the next group or control; \\ \{ \} join it as plain characters, so a
        // Text token is never empty
        RtfToken ReadText()
        {
            var sb = new StringBuilder();
            while (_pos < _rtf.Length)
            {
                var c = _rtf[_pos];
                if (c == '{' || c == '}')
                {
                    break;
                }
                if (c == '\\')
                {
                    if (_pos + 1 >= _rtf.Length || !IsLiteral(_rtf[_pos + 1]))
                    {
                        break;
                    }
                    c = _rtf[++_pos];
                }
                if (c != '\r' && c != '\n')
                {
                    sb.Append(c);
                }
                _pos++;
            }
            return new RtfToken(RtfTokenType.Text, sb.ToString());
        }

        RtfToken ReadControl()
        {
            _pos++; // backslash
            var c = _rtf[_pos];
            if (!char.IsAsciiLetter(c))
            {
                _pos++;
                if (c == '\'')
                {
                    // \'hh: one byte in hex
                    int value = 0, digits = 0;
                    while (digits < 2 && _pos < _rtf.Length && Uri.IsHexDigit(_rtf[_pos]))
                    {
                        value = value * 16 + Uri.FromHex(_rtf[_pos++]);
                        digits++;
                    }
                    return new RtfToken(RtfTokenType.Control, "'", value, digits > 0);
                }
                if (c == '\r' || c == '\n')
                {
                    // a backslash before a line break is a paragraph mark
                    return new RtfToken(RtfTokenType.Keyword, "par");
                }
                return new RtfToken(RtfTokenType.Keyword, c.ToString());
            }

            var start = _pos;
            while (_pos < _rtf.Length && char.IsAsciiLetter(_rtf[_pos]))
            {
                _pos++;
            }
            var word = _rtf.Substring(start, _pos - start);

            var negative = _pos + 1 < _rtf.Length && _rtf[_pos] == '-' && char.IsAsciiDigit(_rtf[_pos + 1]);
            if (negative)
            {
                _pos++;
            }
            long parameter = 0;
            var hasParameter = false;
            while (_pos < _rtf.Length && char.IsAsciiDigit(_rtf[_pos]))
            {
                parameter = Math.Min(parameter * 10 + (_rtf[_pos++] - '0'), int.MaxValue);
                hasParameter = true;
            }
            // the space that delimits a control word belongs to it
            if (_pos < _rtf.Length && _rtf[_pos] == ' ')
            {
                _pos++;
            }
            return new RtfToken(RtfTokenType.Keyword, word, (int)(negative ? -parameter : parameter), hasParameter);
        }
    }
}
