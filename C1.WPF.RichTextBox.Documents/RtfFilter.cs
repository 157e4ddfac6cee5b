using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Documents;

namespace C1.WPF.RichTextBox.Documents
{
    /// <summary>
    /// Conversion between C1RichTextBox and RTF that is specifically
    /// designed to work with the C1RichTextBox format, based on <see cref="C1Document"/> class.
    /// </summary>
    public class RtfFilter
    {
        #region object model

        /// <summary>
        /// Converts a string in RTF format to a <see cref="C1Document"/> object.
        /// </summary>
        /// <param name="rtf">RTF string to convert.</param>
        /// <returns>A <see cref="C1Document"/> with the equivalent content and formatting.</returns>
        ///<remarks>
        ///<para>The <see cref="RtfFilter"/> parses RTF markup and uses it to create a <see cref="C1Document"/>.
        ///The <see cref="C1Document"/> class has a similar object model to the RTF language, so the
        ///converted documents look nearly identical to the originals.</para>
        ///
        ///<para>This method maintains all the information available in RTF, with the following exceptions:
        ///
        ///<ul>
        ///<li>RTF does not have a Collapsed property, so the property is always
        ///set to false in the resulting section.</li>
        ///<li>RTF does not have a notion of FontStretch or TextEffects, so these properties are left at
        ///their default values in the resulting section.</li>
        ///<li>Hyperlinks are converted to formatted <see cref="C1Hyperlink"/> objects.</li>
        ///</ul></para>
        ///</remarks>
        public C1Document ConvertToDocument(string rtf)
        {
            return ParseDocument(rtf);
        }

        /// <summary>
        /// Converts a <see cref="C1Document"/> object into an equivalent string in RTF format.
        /// </summary>
        /// <param name="doc">Document object to convert.</param>
        /// <returns>The string in RTF format that represents the given document.</returns>
        ///<remarks>
        ///<para>The C1RichTextBox uses objects of the <see cref="C1Document"/> type to store its content
        ///and formatting. The <see cref="RtfFilter"/> class can be used to export serialize a
        ///<see cref="C1Document"/> and store it in an RTF string.</para>
        ///
        ///<para>Documents can be converted from <see cref="C1Document"/> to RTF format and back with
        ///no loss of information. A <see cref="C1Document"/> is nearly equivalent
        ///to an RTF document, which makes conversions between object model and
        ///RTF format very efficient and simple.</para>
        ///
        ///<para>However the following features of RTF are not available in the C1RichTextBox format:
        ///<ul>
        ///<li>Embedded RTF</li>
        ///<li>Tables and lists</li>
        ///</ul></para>
        ///</remarks>
        public string ConvertFromDocument(C1Document doc)
        {
            return GetRtf(doc);
        }

        #endregion

        #region implementation
        // parser global state
        C1Document _doc;
        RtfParser _parser;
        List<Color> _colorTable = new List<Color>();
        Dictionary<int, string> _fontTable = new Dictionary<int, string>();
        Stack<C1Paragraph> _stateStack = new Stack<C1Paragraph>();
        private C1Paragraph _currentStyle;
        private C1Run _currentRunStyle;
        private Dictionary<int, char> _codePage = CodePage.GetCodePage("1252");
        private int _lineSpacingParameter;
        private int _unicodeSkip;
        private C1Hyperlink _pendingLink;
        private int _pendingLinkLevel;

        private C1Document ParseDocument(string rtf)
        {
            // create document
            _doc = new C1Document();
            // 16 px is 12pt at 96 pixels per inch, used as the document font size.
            _doc.FontSize = 16;
            C1Paragraph prg = new C1Paragraph();
            _doc.Blocks.Add(prg);
            C1Run run = new C1Run();
            prg.Inlines.Add(run);

            // clear global state
            _colorTable.Clear();
            _fontTable.Clear();
            _stateStack.Clear();
            _codePage = CodePage.GetCodePage("1252");
            _lineSpacingParameter = 0;
            _pendingLink = null;
            _unicodeSkip = 1;

            // start parsing
            _parser = new RtfParser(rtf);
            for (var token = _parser.GetToken(); token != null && token.Type != RtfTokenType.Eof; token = _parser.GetToken())
            {
                switch (token.Type)
                {
                    case RtfTokenType.GroupStart:
                        PushState();
                        break;
                    case RtfTokenType.GroupEnd:
                        PopState();
                        break;
                    case RtfTokenType.Text:
                        HandleText(token);
                        break;
                    case RtfTokenType.Control:
                        HandleControl(token);
                        break;
                    case RtfTokenType.Keyword:
                        HandleKeyword(token);
                        break;
                }
            }

            // clean up document
            var li = _doc.Blocks.Count - 1; // last index
            var p = _doc.Blocks[li] as C1Paragraph;
            if (p != null && p.Inlines.Count == 1)
            {
                var r = p.Inlines[0] as C1Run;
                if (r != null && string.IsNullOrEmpty(r.Text))
                {
                    _doc.Blocks.RemoveAt(li);
                }
            }

            // return new document
            return _doc;
        }

        // add a string of text to the current paragraph
        private void HandleText(RtfToken token)
        {
            AddText(token.Value);
        }

        // handle a control sequence
        private void HandleControl(RtfToken token)
        {
            switch (token.Value)
            {
                case @"'":
                    // Escaped bytes below 128 are taken as ASCII; higher ones are mapped through
                    // the active code page, whose table holds every byte from 128 to 255.
                    AddText((token.Parameter < 128
                        ? (char)token.Parameter
                        : _codePage[token.Parameter]).ToString());
                    break;
                default:
                    Console.WriteLine(token.Value);
                    break;
            }
        }

        // handle an RTF keyword
        private void HandleKeyword(RtfToken token)
        {
            switch (token.Value) // elements have their own state
            {

                // document level keywords
                case @"ansicpg": // the current ANSI character set
                    _codePage = CodePage.GetCodePage(token.Parameter.ToString());
                    break;

                case @"colortbl": // state: color table
                    HandleColorTable(token);
                    PopState(); // the table's group end is read above, not by the main loop
                    break;

                case @"fonttbl": // state: font table
                    HandleFontTable(token);
                    PopState();
                    // Font 0 becomes the document default font, the one \deff0 points to in the
                    // RTF written by this class.
                    if (_fontTable.TryGetValue(0, out var fontFamilyStr))
                    {
                        _doc.FontFamily = new FontFamily(fontFamilyStr);
                    }
                    break;
                case @"field":
                    HandleField(token);
                    break;
                case @"pict":
                    HandlePicture(token);
                    break;

                // spacing keywords
                case @"par":
                    GetNewParagraph();
                    break;

                case @"cbpat":
                    C1Paragraph p = GetLastParagraph();
                    p.Background = token.Parameter <= 0 ? null : new SolidColorBrush(GetColor(token.Parameter)); // 0: no shading
                    break;

                case @"ql":
                    p = GetLastParagraph();
                    p.TextAlignment = C1TextAlignment.Left;
                    break;

                case @"qc":
                    p = GetLastParagraph();
                    p.TextAlignment = C1TextAlignment.Center;
                    break;

                case @"qr":
                    p = GetLastParagraph();
                    p.TextAlignment = C1TextAlignment.Right;
                    break;

                case @"qj":
                    p = GetLastParagraph();
                    p.TextAlignment = C1TextAlignment.Justify;
                    break;

                case @"sb": // vertical spacing before
                    p = GetLastParagraph();
                    var m1 = p.Margin;
                    // RTF distances are twips, 1440 per inch, and WPF uses 96 pixels per inch, so
                    // 240 twips become 16 px.
                    var dt = token.Parameter / 1440f * 96f;
                    p.Margin = new Thickness(m1.Left, dt, m1.Right, m1.Bottom);
                    break;

                case @"sa": // vertical spacing after
                    p = GetLastParagraph();
                    var m2 = p.Margin;
                    var db = token.Parameter / 1440f * 96f;
                    p.Margin = new Thickness(m2.Left, m2.Top, m2.Right, db);
                    break;

                case @"li": // left indent
                    p = GetLastParagraph();
                    var m3 = p.Margin;
                    var dl = token.Parameter / 1440f * 96f;
                    p.Margin = new Thickness(dl, m3.Top, m3.Right, m3.Bottom);
                    break;

                case @"ri": // right indent
                    p = GetLastParagraph();
                    var m4 = p.Margin;
                    var dr = token.Parameter / 1440f * 96f;
                    p.Margin = new Thickness(m4.Left, m4.Top, dr, m4.Bottom);
                    break;

                case @"sl":
                    _lineSpacingParameter = token.Parameter;
                    break; // vertical line spacing

                case @"slmult":
                    // \slmult only acts after a non-zero \sl has been seen; the \sl value is kept
                    // in a field because it arrives as a separate keyword before \slmult.
                    if (_lineSpacingParameter != 0)
                    {
                        p = GetLastParagraph();
                        if (token.Parameter == 1)
                        {
                            // With \slmult1 the \sl value is in 240ths of a line, so 360 gives
                            // 1.5; the sign is dropped because a negative \sl only marks an exact
                            // height.
                            p.LineHeight = Math.Abs(_lineSpacingParameter / 240f); // multiple line spacing
                        }
                        else
                        {
                            double spacing = Math.Abs(_lineSpacingParameter) / 20f / 72 * 96; // fixed line spacing
                            // LineHeight is a multiple of the font size, so a fixed height in
                            // twips is turned into pixels and divided by the last run's size;
                            // \sl360 is 18pt, 24px, which at a 16px font gives 1.5.
                            p.LineHeight = spacing / GetLastInline().FontSize; // lineHeight is relative, not absolute.
                        }
                    }
                    break;

                // run-level keywords
                case @"f": // set current font
                    C1Run r = GetNewRun();
                    var fontFamily = GetFont(token.Parameter);
                    r.FontFamily = new FontFamily(fontFamily);
                    break;

                case @"fs": // font size
                    r = GetNewRun();
                    // \fs is in half-points: \fs24 is 12pt, which is 16 px at 96 per inch.
                    r.FontSize = (token.Parameter / 2f / 72f) * 96f;
                    break;

                case @"cf": // set foreground color
                    r = GetNewRun();
                    r.Foreground = new SolidColorBrush(GetColor(token.Parameter));
                    break;

                case @"highlight": // set background color
                    r = GetNewRun();
                    // Highlight index 0 or below means no highlight, so the background is cleared
                    // rather than looked up.
                    r.Background = token.Parameter <= 0 ? null : new SolidColorBrush(GetColor(token.Parameter));
                    break;

                case @"b": // bold
                    r = GetNewRun();
                    // A bare \b turns bold on and \b0 turns it off; any other parameter also means
                    // on.
                    r.FontWeight = token.HasParameter && token.Parameter == 0 ? FontWeights.Normal : FontWeights.Bold;
                    break;

                case @"i": // italic
                    r = GetNewRun();
                    r.FontStyle = token.HasParameter && token.Parameter == 0 ? FontStyles.Normal : FontStyles.Italic;
                    break;

                case @"ul": // underlined
                case @"uld":
                case @"uldash":
                case @"uldashd":
                case @"uldashdd":
                case @"uldb":
                    r = GetNewRun();
                    r.TextDecorations = token.HasParameter && token.Parameter == 0 ? null : C1TextDecorations.Underline;
                    break;
                case @"ulnone": // no underline
                    r = GetNewRun();
                    r.TextDecorations = null;
                    break;

                // text reset keywords
                case @"pard": // reset to default paragraph properties
                    p = GetLastParagraph();
                    p.Style.Clear();
                    break;

                case @"plain": // reset to default character properties
                    GetNewRun().Style.Clear(); // a new run, so that the text before keeps its format
                    break;

                // escaped chars
                case @"uc": // number of alternate characters after each \u
                    _unicodeSkip = token.Parameter;
                    break;
                case @"u": // unicode
                    AddText(new string((char)token.Parameter, 1));
                    // the alternate representation that follows is skipped: \ucN characters,
                    // each a \'hh byte or a character of text
                    for (var n = _unicodeSkip; n > 0;)
                    {
                        var alternate = _parser.PeekToken();
                        if (alternate.Type == RtfTokenType.Control)
                        {
                            n--;
                        }
                        else if (alternate.Type == RtfTokenType.Text)
                        {
                            var skipped = Math.Min(n, alternate.Value.Length);
                            AddText(alternate.Value.Substring(skipped));
                            n -= skipped;
                        }
                        else
                        {
                            break;
                        }
                        _parser.GetToken();
                    }
                    break;
                case @"tab": // tab

                    AddText("\t");
                    break;

                // flow control keywords
                case @"line":
                case @"page":
                    AddText("\n");
                    break;

                case @"emdash":
                    AddText("—");
                    break;

                case @"endash":
                case @"_":
                    AddText("-");
                    break;

                case @"emspace":
                case @"enspace":
                case @"~":
                    AddText(" ");
                    break;

                case @"bullet":
                    AddText("•");
                    break;

                case @"lquote":
                    AddText("‘");
                    break;

                case @"rquote":
                    AddText("’");
                    break;

                case @"ldblquote":
                    AddText("“");
                    break;

                case @"rdblquote":
                    AddText("”");
                    break;

                case @"chdate":
                case @"chdpa":
                    AddText(DateTime.Today.ToShortDateString());
                    break;

                case @"chdpl":
                    AddText(DateTime.Today.ToLongDateString());
                    break;

                case @"chtime":
                    AddText(DateTime.Now.ToShortTimeString());
                    break;

                case @"*": // destination
                    {
                        // A \* destination is skipped as unknown unless it is \shppict, which
                        // holds a picture and must be parsed rather than thrown away.
                        RtfToken next = _parser.PeekToken();
                        if (next != null && next.Value == @"shppict") // shapes, like pictures and group stamps
                            break;
                        SkipGroup();
                        PopState();
                        break;
                    }

                case @"nonshppict":
                case @"stylesheet":
                case @"info":
                    SkipGroup();
                    PopState();
                    break;

                default:
                    break;
            }
        }

        // handle the color table
        private void HandleColorTable(RtfToken token)
        {
            byte red = 0, green = 0, blue = 0;
            for (var end = false; !end;)
            {
                // get next token
                token = _parser.GetToken();

                // handle color table (doesn't look like readm.htm is accurate--the color is always specified in the order, red, green, blue)
                switch (token.Type)
                {
                    case RtfTokenType.Keyword:
                        switch (token.Value)
                        {
                            case @"red":
                                red = (byte)token.Parameter;
                                break;
                            case @"green":
                                green = (byte)token.Parameter;
                                break;
                            case @"blue":
                                blue = (byte)token.Parameter;
                                break;
                        }
                        break;

                    // terminate on semicolon, eof or group end
                    case RtfTokenType.Eof:
                    case RtfTokenType.GroupEnd:
                        end = true;
                        break;
                    // Each semicolon, read as text, ends one entry and adds the colour built from
                    // the channels seen since the last one. An entry with no channels, as in the
                    // leading ';' of most tables, gives black, so RTF colour indexes stay in line
                    // with list positions.
                    case RtfTokenType.Text:
                        _colorTable.Add(Color.FromArgb(255, red, green, blue));
                        blue = green = red = 0;
                        break;
                }
            }
        }

        // handle the font table
        private void HandleFontTable(RtfToken token)
        {
            var level = _parser.Level;
            var font = 0;
            for (var end = false; !end;)
            {
                // get next token
                token = _parser.GetToken();

                // handle font table
                switch (token.Type)
                {
                    // starting a new font, extract index of this font
                    case RtfTokenType.Keyword:
                        if (token.Value == "f")
                        {
                            font = token.Parameter;
                        }
                        break;

                    // append text to font name
                    case RtfTokenType.Text:
                        // Font names are read in the font table itself or one level inside it (one
                        // group per font); text in deeper groups, such as panose data, is skipped.
                        if (_parser.Level <= level + 1) // ignore panaffe on the font tables
                        {
                            var name = token.Value;
                            // The name ends with the semicolon that separates table entries; an
                            // empty name leaves an earlier entry for that index in place.
                            name = name.TrimEnd(';');
                            if (!string.IsNullOrEmpty(name))
                            {
                                _fontTable[font] = name;
                            }
                        }
                        break;

                    // exit when we reach the end of the font table
                    case RtfTokenType.GroupEnd:
                        // The font table ends at the group end that takes the level below the one
                        // where \fonttbl was read.
                        if (_parser.Level < level)
                        {
                            end = true;
                        }
                        break;

                    // skip nested groups
                    case RtfTokenType.GroupStart:
                        if (_parser.Level > level + 1)
                        {
                            SkipGroup();
                        }
                        break;
                    case RtfTokenType.Eof:
                        end = true;
                        break;
                }
            }
        }

        // Handle embedded object as field
        private void HandleField(RtfToken token)
        {
            bool readField = false;
            string linkName = string.Empty;
            bool end = false;
            while (!end)
            {
                token = _parser.GetToken();
                switch (token.Type)
                {
                    case RtfTokenType.Text:
                        // Only the first non-blank text after \fldinst is kept as the instruction;
                        // readField then turns off so later text cannot overwrite it.
                        if (readField)
                        {
                            var str = token.Value.Trim();
                            if (str.Length > 0)
                            {
                                linkName = str;
                                readField = false;
                            }
                        }
                        break;

                    case RtfTokenType.Keyword:
                        switch (token.Value)
                        {
                            case "fldinst":
                                readField = true;
                                break;

                            case "fldrslt":
                                if (linkName.StartsWith("HYPERLINK", StringComparison.OrdinalIgnoreCase))
                                {
                                    C1Hyperlink link = new C1Hyperlink();
                                    // "HYPERLINK" is 9 characters; the rest, with spaces and
                                    // quotes trimmed, is the target.
                                    string targetName = linkName.Substring(9).Trim(' ', '"');
                                    link.TargetName = targetName;
                                    if (targetName.Length > 0)
                                    {
                                        try
                                        {
                                            // A target with a colon is taken as absolute, for
                                            // example "http:" or "mailto:"; any other is relative.
                                            // A target the Uri constructor rejects leaves
                                            // NavigateUri unset.
                                            link.NavigateUri = new Uri(targetName, targetName.IndexOf(':') > -1 ? UriKind.Absolute : UriKind.Relative);
                                        }
                                        catch { }
                                    }
                                    CopyStyle(link, GetLastInline());
                                    _pendingLink = link;
                                    // The parser level at \fldrslt is kept so PopState can tell
                                    // when the result group has closed.
                                    _pendingLinkLevel = _parser.Level;
                                    ProxyCollection<C1Inline> inlines = GetLastParagraph().Inlines;
                                    // The link goes before the last inline, the run that receives
                                    // the field result text; PopState later moves that run and
                                    // anything after it into the link.
                                    inlines.Insert(inlines.Count - 1, link);
                                }
                                end = true;
                                break;
                        }
                        break;

                    case RtfTokenType.GroupStart:
                        PushState();
                        break;

                    case RtfTokenType.GroupEnd:
                        PopState();
                        break;
                    case RtfTokenType.Eof:
                        end = true;
                        break;
                }
            }
        }

        // Embedded object as picture
        private void HandlePicture(RtfToken token)
        {
            C1InlineUIContainer cont = new C1InlineUIContainer()
            {
                ContentTemplate = ImageAttach.ImageTemplate
            };

            CopyStyle(cont, GetLastInline());
            var done = false;
            while (!done)
            {
                token = _parser.GetToken();
                switch (token.Type)
                {
                    case RtfTokenType.Keyword:
                        switch (token.Value)
                        {
                            case "picwgoal":
                                cont.Width = new C1Length((token.Parameter / 1440f) * 96f);
                                break;
                            case "pichgoal":
                                cont.Height = new C1Length((token.Parameter / 1440f) * 96f);
                                break;
                        }
                        break;

                    case RtfTokenType.Text:
                        var str = token.Value;
                        bool isPng = true;
                        // The image bytes are found by searching the hex text for the PNG
                        // signature, then for a JPEG header; data before the match is dropped, and
                        // text with neither gives no picture.
                        var index = str.IndexOf("89504e470d0a1a0a", StringComparison.OrdinalIgnoreCase);
                        if (index < 0)
                        {
                            isPng = false;
                            index = str.IndexOf("ffd8ffe000104a464946", StringComparison.OrdinalIgnoreCase);
                        }
                        if (index > -1)
                        {
                            str = str.Substring(index);
                            // Two hex digits make one byte; an odd trailing digit is ignored by
                            // the integer division.
                            byte[] data = new byte[str.Length / 2];
                            for (int i = 0; i < data.Length; ++i)
                            {
                                data[i] = GetByte(str, i << 1);
                            }

                            try
                            {
                                var bitmap = new BitmapImage();
                                bitmap.BeginInit();
                                bitmap.StreamSource = new MemoryStream(data);
                                bitmap.EndInit();
                                // The raw bytes and their MIME type are attached to the bitmap so
                                // that the writer can emit the original PNG or JPEG data.
                                ImageAttach.SetStream(bitmap, data);
                                ImageAttach.SetFormat(bitmap, isPng ? "image/png" : "image/jpeg");
                                cont.Content = bitmap;
                            }
                            catch { }
                        }
                        // Only the first text token is read as picture data; the picture ends
                        // there even if its group is still open.
                        done = true;
                        break;
                    case RtfTokenType.GroupStart:
                        SkipGroup();
                        break;
                    case RtfTokenType.GroupEnd:
                        // The group end that closes the picture also pops the state pushed at its
                        // start, since the main loop never sees that token.
                        PopState();
                        done = true;
                        break;
                }
            }
            C1Paragraph p = GetLastParagraph();
            p.Inlines.Add(cont);
        }

        private static byte GetByte(string s, int i)
        {
            // The first hex digit is the high nibble: "4e" gives 4 << 4 | 14 = 78.
            return (byte)((GetByte(s[i]) << 4) | GetByte(s[i + 1]));
        }

        private static byte GetByte(char c)
        {
            if (!Char.IsDigit(c))
            {
                // Letters map from 'a' = 10 up; 'F' lowers to 'f' and gives 15. Characters that
                // are not hex digits yield undefined bytes.
                return (byte)(Char.ToLower(c) - 97 + 10);
            }
            return (byte)(c - '0');
        }

        // adds a string to the document
        private void AddText(string text)
        {
            // append to current run
            C1Run run = GetLastInline() as C1Run;
            if (run != null)
            {
                // Text always joins the last run; if the last inline is a picture or link, a new
                // run styled like it is started.
                run.Text = run.Text + text;
            }
            else
            {
                run = GetNewRun();
                run.Text = text;
            }
        }

        // gets the last block in the document
        private C1Paragraph GetLastParagraph()
        {
            return _doc.Blocks[_doc.Blocks.Count - 1] as C1Paragraph;
        }

        // gets a new paragraph
        private C1Paragraph GetNewParagraph()
        {
            return GetNewParagraph(true);
        }
        private C1Paragraph GetNewParagraph(bool copyStyle)
        {
            // get current inline
            C1Inline inline = GetLastInline();

            // create new run
            C1Run run = new C1Run();
            if (copyStyle)
            {
                CopyStyle(run, inline);
            }

            // create new paragraph
            C1Paragraph para = new C1Paragraph();
            if (copyStyle)
            {
                // A new paragraph copies the previous paragraph's style and the last inline's
                // style, so formatting carries over \par.
                CopyStyle(para, GetLastParagraph());
            }
            _doc.Blocks.Add(para);
            para.Inlines.Add(run);

            // all done
            return para;
        }

        // gets the last run in the document
        private C1Inline GetLastInline()
        {
            C1Paragraph p = GetLastParagraph();
            return p.Inlines[p.Inlines.Count - 1];
        }

        // gets a new inline
        private C1Run GetNewRun()
        {
            return GetNewRun(true);
        }
        private C1Run GetNewRun(bool copyStyle)
        {
            // if current inline is empty, we're done...
            C1Inline inline = GetLastInline();
            var run = inline as C1Run;
            // An empty last run is reused, so a chain of formatting keywords changes one run
            // instead of leaving empty runs behind.
            if (run != null && string.IsNullOrEmpty(run.Text))
            {
                return run;
            }

            // ...otherwise create a new run
            C1Run newRun = new C1Run();
            C1Paragraph paragraph = GetLastParagraph();
            paragraph.Inlines.Add(newRun);
            if (copyStyle)
            {
                CopyStyle(newRun, inline);
            }
            return newRun;
        }

        // gets color by index
        Color GetColor(int index)
        {
            // An index out of range falls back to the first table entry, or to opaque black if the
            // table is empty.
            return index < 0 || index >= _colorTable.Count
                ? (_colorTable.Count > 0 ? _colorTable[0] : Color.FromArgb(255, 0, 0, 0))
                : _colorTable[index];
        }

        // gets a font name by index
        string GetFont(int index)
        {
            // An unknown font index falls back to font 0, then to an empty name.
            if (!_fontTable.TryGetValue(index, out string font)
                && !_fontTable.TryGetValue(0, out font))
            {
                font = "";
            }

            // all done
            return font;
        }

        // save/restore state on RtfGoupStart/RtfGroupEnd
        void PushState()
        {
            // Group state is saved as a detached paragraph and run that copy the current paragraph
            // and inline styles, so PopState can restore both when the group closes.
            var p = new C1Paragraph();
            var r = new C1Run();
            p.Inlines.Add(r);
            CopyStyle(p, GetLastParagraph());
            CopyStyle(r, GetLastInline());
            _stateStack.Push(p);
        }
        void PopState()
        {
            if (_stateStack.Count > 0)
            {
                var state = _stateStack.Pop();
                // Each saved state holds one paragraph with a single run, made in PushState, so
                // index 0 is always that run.
                var oldRun = (C1Run)state.Inlines[0];
                // A run is started without copying style, because the group's own formatting must
                // not carry past its end; the style saved at group start is copied in its place.
                var newRun = GetNewRun(false);
                CopyStyle(newRun, oldRun);
                // The paragraph style saved at group start goes back to the current paragraph.
                var p = GetLastParagraph();
                CopyStyle(p, state);
                // Once the parser has left the group that held \fldrslt, every inline added after
                // the hyperlink in its paragraph is moved into the hyperlink, so the result text
                // becomes the link content; empty runs are dropped on the way.
                if (_pendingLink != null && _parser.Level < _pendingLinkLevel)
                {
                    p = _pendingLink.Parent as C1Paragraph;
                    var collection = p.Inlines;
                    // The loop removes at i each time, so i never advances and the loop ends when
                    // the paragraph holds nothing after the link.
                    int i = collection.IndexOf(_pendingLink) + 1;
                    while (i < collection.Count)
                    {
                        var inline = collection[i];
                        collection.RemoveAt(i);
                        newRun = inline as C1Run;
                        if (newRun == null || newRun.Text.Length > 0)
                        {
                            _pendingLink.Inlines.Add(inline);
                        }
                    }
                    _pendingLink = null;
                }
            }
        }

        // copies one property collection into another
        void CopyStyle(C1TextElement dest, C1TextElement source)
        {
            dest.Style.Clear();
            foreach (var p in source.Style.Keys)
            {
                dest.Style[p] = source.Style[p];
            }
        }

        // skip a parser group
        void SkipGroup()
        {
            // save position
            int gl = _parser.Level;
            // Nested groups inside the skipped one still push state through other paths; popping
            // back to the saved depth keeps the state stack matched to the parser level.
            int si = _stateStack.Count;

            // scan until we're back at the group level
            for (var end = false; !end;)
            {
                var rt = _parser.GetToken();
                if (rt == null || rt.Type == RtfTokenType.Eof)
                {
                    end = true;
                }
                // The group is over only when a group end takes the parser below the level where
                // skipping began; ends of nested groups are passed over.
                else if (rt.Type == RtfTokenType.GroupEnd && _parser.Level < gl)
                {
                    end = true;
                }
            }

            // correct the state stack (in case there were nested groups)
            while (_stateStack.Count > si)
            {
                PopState();
            }
        }
        #endregion

        #region doc To rtf

        /// <summary>
        /// Gets rtf representation of document.
        /// </summary>
        /// <param name="doc">Document.</param>
        /// <returns>Rtf string.</returns>
        private string GetRtf(C1Document doc)
        {
            _doc = doc;
            // start with an empty tables
            BuildFontAndColorTables();

            // create initial rtf
            StringBuilder sb = new StringBuilder();

            // render header
            sb.AppendLine(@"{\rtf1\ansi\ansicpg1252\deff0\deflang1033\deflangfe1033");

            // add font table
            sb.AppendLine("{\\fonttbl");
            // The font indexes written here are the table keys, 0, 1, 2 in insertion order, which
            // GetFontKey maps back to.
            foreach (int k in _fontTable.Keys)
            {
                sb.AppendFormat("{{\\f{0} {1};}}\r\n", k, _fontTable[k]);
            }
            sb.AppendLine("}");

            // add color table
            // entry 0 is the empty auto colour, so no colour is written as \highlight0 (none)
            sb.AppendLine("{\\colortbl;");
            for (int i = 0; i < _colorTable.Count; i++)
            {
                var color = _colorTable[i];
                sb.AppendFormat("\\red{0}\\green{1}\\blue{2};\r\n", color.R, color.G, color.B);
            }
            sb.AppendLine("}");

            // initialize formatting context
            _currentStyle = new C1Paragraph();
            _currentRunStyle = new C1Run();

            RenderContent(doc, sb);
            sb.AppendLine("}");

            // all done
            return sb.ToString();
        }

        void BuildFontAndColorTables()
        {
            _colorTable.Clear();
            _fontTable.Clear();
            FillTables(_doc);
        }
        void FillTables(C1TextElement e)
        {
            var ff = e.FontFamily;
            if (ff != null && !_fontTable.ContainsValue(ff.Source))
            {
                // The key is the current count, so indexes are dense from 0; the first font found,
                // the document's, becomes \f0.
                _fontTable.Add(_fontTable.Count, ff.Source);
            }
            var bgb = e.Background as SolidColorBrush;
            if (bgb != null && !_colorTable.Contains(bgb.Color))
            {
                _colorTable.Add(bgb.Color);
            }
            var fgb = e.Foreground as SolidColorBrush;
            if (fgb != null && !_colorTable.Contains(fgb.Color))
            {
                _colorTable.Add(fgb.Color);
            }
            var borderBrush = e.BorderBrush as SolidColorBrush;
            if (borderBrush != null && !_colorTable.Contains(borderBrush.Color))
            {
                _colorTable.Add(borderBrush.Color);
            }
            foreach (C1TextElement child in e)
            {
                FillTables(child);
            }
        }

        // render each element into the rtf string
        void RenderContent(C1TextElement e, StringBuilder sb)
        {
            var doc = e as C1Document;
            if (doc != null)
            {
                foreach (C1TextElement child in e)
                {
                    RenderContent(child, sb);
                }
                return;
            }

            var listItem = e as C1ListItem;
            if (listItem != null)
            {
                RenderListItem(listItem, sb);
                return;
            }

            var block = e as C1Block;
            if (block != null)
            {
                RenderFormat(e, sb);
                foreach (C1TextElement child in e)
                {
                    RenderContent(child, sb);
                }
                if (block is C1Paragraph) // lists, items, tables, rows and cells hold paragraphs that end with their own mark
                {
                    sb.AppendLine(@"\par");
                }
                return;
            }

            var link = e as C1Hyperlink;
            if (link != null)
            {
                RenderHyperlink(link, sb);
                return;
            }

            var span = e as C1Span;
            if (span != null)
            {
                RenderFormat(e, sb);
                foreach (C1TextElement child in e)
                {
                    RenderContent(child, sb);
                }
                return;
            }

            var run = e as C1Run;
            if (run != null)
            {
                RenderFormat(e, sb);
                RenderText(run.Text, sb);
                return;
            }

            var uiContainer = e as C1InlineUIContainer;
            if (uiContainer != null)
            {
                RenderUIContainer(uiContainer, sb);
                return;
            }
        }

        // render hyperlink into the rtf string
        void RenderHyperlink(C1Hyperlink link, StringBuilder sb)
        {
            RenderFormat(link, sb);
            // A reader takes back the format of the group's start at its end, so the format
            // written inside the field is forgotten after it.
            var saved = new C1Paragraph();
            var savedRun = new C1Run();
            CopyStyle(saved, _currentStyle);
            CopyStyle(savedRun, _currentRunStyle);
            sb.Append(@"{\field");
            // Braces are doubled because this is a format string; the output is
            // {\*\fldinst{HYPERLINK "target"}}.
            sb.AppendFormat(@"{{\*\fldinst{{HYPERLINK ""{0}""}}}}", link.NavigateUri);
            sb.Append(@"{\fldrslt{");
            foreach (C1TextElement c in link)
            {
                RenderContent(c, sb);
            }
            // Closes the inner result group, \fldrslt and \field.
            sb.Append(@"}}}");
            CopyStyle(_currentStyle, saved);
            CopyStyle(_currentRunStyle, savedRun);
        }

        // render image
        void RenderUIContainer(C1InlineUIContainer container, StringBuilder sb)
        {
            var data = container.Content as BitmapImage;
            if (data == null)
            {
                var image = container.Content as Image;
                if (image != null)
                {
                    data = image.Source as BitmapImage;
                }
            }
            if (data != null && ImageAttach.GetStream(data) != null)
            {
                sb.Append("{\\pict");
                var format = ImageAttach.GetFormat(data);
                if (format != null &&
                    (format == "image/png" ||
                        format == "image/jpeg"))
                {
                    // A format other than PNG or JPEG adds no blip type keyword, though the bytes
                    // are still written.
                    sb.Append(format == "image/png" ? @"\pngblip" : @"\jpegblip");
                }
                sb.Append(@"\picw");
                sb.Append(data.PixelWidth);
                if (container.Width.IsAbsolute)
                {
                    sb.Append(@"\picwgoal");
                    sb.Append((int)(container.Width.Value * 1440 / 96));
                }
                sb.Append(@"\pich");
                sb.Append(data.PixelHeight);
                if (container.Height.IsAbsolute)
                {
                    sb.Append(@"\pichgoal");
                    sb.Append((int)(container.Height.Value * 1440 / 96));
                }
                sb.Append(" ");
                byte[] array = ImageAttach.GetStream(data);
                foreach (var b in array)
                {
                    // Picture bytes go out as lowercase hex, two digits per byte, the form the
                    // parser searches for.
                    sb.Append(string.Format("{0:x2}", b));
                }
                sb.Append("}");
            }
            else
            {
                // Without stored image bytes only an empty metafile placeholder with its size is
                // written, so the picture itself is lost.
                sb.Append(@"{\pict\wmetafile8");
                if (container.Width.IsAbsolute)
                {
                    sb.AppendFormat(@"\picwgoal{0}", (int)(container.Width.Value * 1440 / 96));
                }
                if (container.Height.IsAbsolute)
                {
                    sb.AppendFormat(@"\pichgoal{0}", (int)(container.Height.Value * 1440 / 96));
                }
                sb.AppendLine("}");
            }
        }

        // render list item into the rtf string
        // adds leading text according to list marker style that defined in parent list.
        void RenderListItem(C1ListItem item, StringBuilder sb)
        {
            var list = item.Parent as C1List;
            if (list != null)
            {
                RenderFormat(item, sb);

                switch (list.MarkerStyle)
                {
                    case TextMarkerStyle.Disc:
                    case TextMarkerStyle.Circle:
                    case TextMarkerStyle.Box:
                    case TextMarkerStyle.Square:
                        sb.Append(@"\bullet\tab ");
                        break;

                    case TextMarkerStyle.Decimal:
                    case TextMarkerStyle.LowerLatin:
                    case TextMarkerStyle.UpperLatin:
                    case TextMarkerStyle.UpperRoman:
                    case TextMarkerStyle.LowerRoman:
                        int index = list.ListItems.IndexOf(item);
                        // Numbered items are always written as "1.", "2." and so on, whatever the
                        // list's letter or roman style.
                        sb.AppendFormat(@"{0}.\tab ", index + 1);
                        break;
                }

                // the item's paragraphs end with \par themselves
                foreach (C1TextElement c in item)
                {
                    RenderContent(c, sb);
                }
            }
        }

        // render text into the rtf string
        void RenderFormat(C1TextElement e, StringBuilder sb)
        {
            // save current string length
            int len = sb.Length;

            // render format changes
            SetFontFamily(e, sb);
            SetFontSize(e, sb);
            SetFontWeight(e, sb);
            SetFontStyle(e, sb);
            SetTextDecorations(e, sb);
            SetForeground(e, sb);
            SetBackground(e, sb);

            // render block-level changes
            var block = e as C1Block;
            if (block != null)
            {
                SetTextAlignment(block, sb);
                SetMargin(block, sb);
                SetLineSpacing(block, sb);
            }

            // if anything changed, add a space
            if (sb.Length != len)
            {
                sb.AppendLine();
            }
        }
        void SetFontFamily(C1TextElement e, StringBuilder sb)
        {
            var ff = e.FontFamily;
            // Only changes from the last written state are emitted; _currentStyle records what the
            // RTF stream already states.
            if (ff != null && ff != _currentStyle.FontFamily)
            {
                _currentStyle.FontFamily = ff;
                sb.AppendFormat(@"\f{0}", GetFontKey(ff));
            }
        }
        void SetFontSize(C1TextElement e, StringBuilder sb)
        {
            var sz = e.FontSize;
            if (sz != _currentStyle.FontSize)
            {
                _currentStyle.FontSize = sz;
                // Pixels go to half-points with rounding: 16 px is 12pt, written as \fs24.
                sb.AppendFormat(@"\fs{0}", (int)((((sz / 96)) * 72 * 2) + 0.5));
            }
        }
        void SetFontWeight(C1TextElement e, StringBuilder sb)
        {
            var fw = e.FontWeight;
            if (fw != _currentStyle.FontWeight)
            {
                _currentStyle.FontWeight = fw;
                // Only Bold, ExtraBold and ExtraBlack count as bold; other weights such as
                // SemiBold are written as \b0.
                var isbold = fw == FontWeights.Bold || fw == FontWeights.ExtraBold || fw == FontWeights.ExtraBlack;
                sb.Append(isbold ? @"\b" : @"\b0");
            }
        }
        void SetFontStyle(C1TextElement e, StringBuilder sb)
        {
            var fl = e.FontStyle;
            if (fl != _currentStyle.FontStyle)
            {
                _currentStyle.FontStyle = fl;
                sb.Append(e.FontStyle == FontStyles.Italic
                    ? @"\i"
                    : @"\i0");
            }
        }
        void SetTextDecorations(C1TextElement e, StringBuilder sb)
        {
            var td = e.TextDecorations;
            if (td != _currentStyle.TextDecorations)
            {
                _currentStyle.TextDecorations = td;
                sb.Append(e.TextDecorations != null
                    ? @"\ul"
                    : @"\ul0");
            }
        }
        void SetForeground(C1TextElement e, StringBuilder sb)
        {
            var fg = e.Foreground as SolidColorBrush;
            if (fg != null)
            {
                Color fore = fg.Color;
                var curr = _currentStyle.Foreground as SolidColorBrush;
                var currColor = curr != null
                    ? curr.Color
                    : System.Windows.Media.Colors.Transparent;
                // A missing current brush counts as transparent, so the first colour other than
                // transparent is always written.
                if (fore != currColor)
                {
                    _currentStyle.Foreground = e.Foreground;
                    sb.AppendFormat(@"\cf{0}", GetColorKey(fore));
                }
            }
            else if (_currentStyle.Foreground != null)
            {
                // no colour after a colour is the automatic one, entry 0
                _currentStyle.Foreground = null;
                sb.Append(@"\cf0");
            }
        }
        void SetBackground(C1TextElement e, StringBuilder sb)
        {
            var bg = e.Background as SolidColorBrush;
            // a run's background (\highlight) is tracked apart from a block's (\cbpat)
            var current = e is C1Inline ? _currentRunStyle : (C1TextElement)_currentStyle;
            if (bg != null)
            {
                Color back = bg.Color;
                var curr = current.Background as SolidColorBrush;
                var currColor = curr != null
                    ? curr.Color
                    : System.Windows.Media.Colors.Transparent;
                if (back != currColor)
                {
                    current.Background = e.Background;
                    sb.AppendFormat(e is C1Inline ? @"\highlight{0}" : @"\cbpat{0}", GetColorKey(back));
                }
            }
            else if (current.Background != null)
            {
                // no background after one: index 0 is none
                current.Background = null;
                sb.Append(e is C1Inline ? @"\highlight0" : @"\cbpat0");
            }
        }
        void SetTextAlignment(C1Block block, StringBuilder sb)
        {
            var ta = block.TextAlignment;
            if (ta != _currentStyle.TextAlignment)
            {
                _currentStyle.TextAlignment = ta;
                switch (ta)
                {
                    case C1TextAlignment.Left:
                        sb.Append(@"\ql");
                        break;
                    case C1TextAlignment.Right:
                        sb.Append(@"\qr");
                        break;
                    case C1TextAlignment.Center:
                        sb.Append(@"\qc");
                        break;
                    case C1TextAlignment.Justify:
                        sb.Append(@"\qj");
                        break;
                }
            }
        }

        void SetMargin(C1Block block, StringBuilder sb)
        {
            var mrg = GetBlockMargin(block);
            var cur = _currentStyle.Margin;

            // Each side is written only when it differs from the last written margin; 16 px goes
            // out as 240 twips.
            if (mrg.Left != cur.Left)
            {
                sb.AppendFormat(@"\li{0}", (int)(mrg.Left * 1440 / 96));
            }
            if (mrg.Top != cur.Top)
            {
                sb.AppendFormat(@"\sb{0}", (int)(mrg.Top * 1440 / 96));
            }
            if (mrg.Right != cur.Right)
            {
                sb.AppendFormat(@"\ri{0}", (int)(mrg.Right * 1440 / 96));
            }
            if (mrg.Bottom != cur.Bottom)
            {
                sb.AppendFormat(@"\sa{0}", (int)(mrg.Bottom * 1440 / 96));
            }
            _currentStyle.Margin = mrg;
        }

        void SetLineSpacing(C1Block block, StringBuilder sb)
        {
            var spacing = block.LineHeight; // multi-line spacing
            if (spacing != _currentStyle.LineHeight)
            {
                _currentStyle.LineHeight = spacing;
                // RTF line spacing with \slmult1 is in 240ths of a single line, so LineHeight 1.5
                // is written as \sl360; the parser divides by 240 to get 1.5 back.
                sb.AppendFormat(@"\sl{0}\slmult1"/*mult : 0.n, not mult : (-n) - RTF specs, Word multiplied this value on 240*/, (int)(spacing * 240));
            }
        }

        // gets a block element effective margin
        static Thickness GetBlockMargin(C1Block block)
        {
            Thickness m = block.Margin;
            Thickness p = block.Padding;
            var effective = new Thickness(
                m.Left + p.Left,
                m.Top + p.Top,
                m.Right + p.Right,
                m.Bottom + p.Bottom
                );

            var parentBlock = block.Parent as C1Block;
            if (parentBlock != null)
            {
                // Only the left side adds the parent block's margin, so indents of nested blocks
                // add up.
                effective.Left += GetBlockMargin(parentBlock).Left;
            }

            return effective;
        }

        // gets a key to find a font family in the font table
        int GetFontKey(FontFamily ff)
        {
            var s = ff.Source;
            foreach (var k in _fontTable.Keys)
            {
                if (_fontTable[k] == s) return k;
            }

            return 0;
        }
        int GetColorKey(Color clr)
        {
            return _colorTable.IndexOf(clr) + 1;
        }
        // render text string into rich text string
        void RenderText(string text, StringBuilder sb)
        {
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                var special = false;
                switch (c)
                {
                    case '\\':
                    case '{':
                    case '}':
                        sb.AppendFormat(@"\{0}", c);
                        special = true;
                        break;
                    case '\n':
                    // Both CR and LF become \line, so a CRLF pair gives two line breaks.
                    case '\r':
                        sb.Append(@"\line ");
                        special = true;
                        break;
                    case '\t':
                        sb.Append(@"\tab ");
                        special = true;
                        break;
                    case '•':
                        sb.Append(@"\bullet ");
                        special = true;
                        break;
                    case '‘':
                        sb.Append(@"\lquote ");
                        special = true;
                        break;
                    case '’':
                        sb.Append(@"\rquote ");
                        special = true;
                        break;
                    case '“':
                        sb.Append(@"\ldblquote ");
                        special = true;
                        break;
                    case '”':
                        sb.Append(@"\rdblquote ");
                        special = true;
                        break;
                }

                // quit on special text
                if (special) continue;

                // escape control (non-ascii) chars
                if (c < 256)
                {
                    // append ascii character
                    sb.Append(c);
                }
                else
                {
                    // escape unicode character
                    sb.AppendFormat(@"\u{0}{1}", (int)c, '?');
                }
            }
        }
        #endregion
    }
}
