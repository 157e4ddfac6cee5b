/*
 * Tests the RTF tokenizer, the code page byte maps and the HTML import filter. The tokenizer tests
 * pull tokens until Eof, then check each token's type, value and numeric parameter, and how the
 * parser's Level follows braces. The other classes check the 128 high bytes of each code page map
 * and the blocks built from a short HTML fragment.
 */
using System.Collections.Generic;
using System.Linq;
using C1.WPF.RichTextBox.Documents;
using Xunit;

namespace FreeDocumentViewer.Tests
{
    public class RtfParserTests
    {
        /// <summary>
        /// Collects every token up to, but not including, Eof.
        /// </summary>
        private static List<RtfToken> Tokens(string rtf)
        {
            var parser = new RtfParser(rtf);
            var list = new List<RtfToken>();
            for (var t = parser.GetToken(); t.Type != RtfTokenType.Eof; t = parser.GetToken())
            {
                list.Add(t);
            }
            return list;
        }

        /// <summary>
        /// A keyword without a number has HasParameter false and Parameter 0. That is what sets it
        /// apart from an explicit 0, such as in \b0.
        /// </summary>
        private static void AssertKeyword(RtfToken t, string word, int? parameter)
        {
            Assert.Equal(RtfTokenType.Keyword, t.Type);
            Assert.Equal(word, t.Value);
            Assert.Equal(parameter.HasValue, t.HasParameter);
            Assert.Equal(parameter ?? 0, t.Parameter);
        }

        [Fact]
        public void GroupsSetTheLevelAndTheEndGivesEof()
        {
            var parser = new RtfParser(@"{\rtf1{\b x}}");
            var levels = new List<int>();
            var types = new List<RtfTokenType>();
            RtfToken t;
            do
            {
                t = parser.GetToken();
                types.Add(t.Type);
                levels.Add(parser.Level);
            } while (t.Type != RtfTokenType.Eof);
            Assert.Equal(new[] { RtfTokenType.GroupStart, RtfTokenType.Keyword, RtfTokenType.GroupStart, RtfTokenType.Keyword,
                RtfTokenType.Text, RtfTokenType.GroupEnd, RtfTokenType.GroupEnd, RtfTokenType.Eof }, types);
            // Level is read after each token, so a { reports the raised level and a } the lowered
            // one. Eof stays at 0 and keeps being returned.
            Assert.Equal(new[] { 1, 1, 2, 2, 2, 1, 0, 0 }, levels);
            Assert.Equal(RtfTokenType.Eof, parser.GetToken().Type);
        }

        [Fact]
        public void ControlWordEatsOneSpaceAndReadsSignedParameter()
        {
            var t = Tokens(@"\fs24  Hi\u-4064?\b0x\par");
            AssertKeyword(t[0], "fs", 24);
            Assert.Equal(" Hi", t[1].Value);
            AssertKeyword(t[2], "u", -4064);
            Assert.Equal("?", t[3].Value);
            AssertKeyword(t[4], "b", 0);
            Assert.Equal("x", t[5].Value);
            AssertKeyword(t[6], "par", null);
            Assert.Equal(7, t.Count);
        }

        [Fact]
        public void ControlSymbolsAndHexBytes()
        {
            // \' gives a Control token whose Parameter is the hex byte. The last one has a single
            // hex digit and still yields 4.
            var t = Tokens(@"\'e9\*\~\'4");
            Assert.Equal(RtfTokenType.Control, t[0].Type);
            Assert.Equal("'", t[0].Value);
            Assert.Equal(0xe9, t[0].Parameter);
            AssertKeyword(t[1], "*", null);
            AssertKeyword(t[2], "~", null);
            Assert.Equal(4, t[3].Parameter);
        }

        [Fact]
        public void EscapedBracesAndBackslashJoinTheText()
        {
            // An escaped backslash and escaped braces become literal characters and merge with the
            // text around them into one token.
            var t = Tokens(@"a\\b\{c\}d\line");
            Assert.Equal(RtfTokenType.Text, t[0].Type);
            Assert.Equal(@"a\b{c}d", t[0].Value);
            AssertKeyword(t[1], "line", null);
        }

        [Fact]
        public void FontNameKeepsItsSemicolonInOneToken()
        {
            // The space after \fcharset0 is eaten, and the semicolon that ends the name stays in
            // the same text token.
            var t = Tokens(@"{\fonttbl{\f0\fswiss\fcharset0 Times New Roman;}}");
            var text = t.Where(x => x.Type == RtfTokenType.Text).ToList();
            Assert.Single(text);
            Assert.Equal("Times New Roman;", text[0].Value);
        }

        [Fact]
        public void PictureHexIsOneTokenWithoutLineBreaks()
        {
            // Tokens 0 to 3 are the brace and three keywords. The hex digits spread over CRLF and
            // LF come back as one token with the line breaks dropped.
            var t = Tokens("{\\pict\\pngblip\\picw2\r\n89504e47\r\n0d0a\n1a0a}");
            Assert.Equal(RtfTokenType.Text, t[4].Type);
            Assert.Equal("89504e470d0a1a0a", t[4].Value);
            Assert.Equal(RtfTokenType.GroupEnd, t[5].Type);
        }

        [Fact]
        public void PeekLeavesTokenAndLevelInPlace()
        {
            // \* is read first. Peeking at the brace reports it without raising Level; only the
            // next GetToken raises it.
            var parser = new RtfParser(@"\*{\shppict}");
            parser.GetToken();
            Assert.Equal(RtfTokenType.GroupStart, parser.PeekToken().Type);
            Assert.Equal(0, parser.Level);
            Assert.Equal(RtfTokenType.GroupStart, parser.GetToken().Type);
            Assert.Equal(1, parser.Level);
            Assert.Equal("shppict", parser.GetToken().Value);
        }
    }

    public class CodePageTests
    {
        [Theory]
        [InlineData("1252")]
        [InlineData("932")]
        [InlineData("nonsense")]
        public void EveryHighByteIsMapped(string name)
        {
            // Every byte from 128 to 255 maps to a character, even for a name that is not a
            // number.
            var map = CodePage.GetCodePage(name);
            Assert.All(Enumerable.Range(128, 128), b => Assert.True(map.ContainsKey(b)));
        }

        [Fact]
        public void BytesMapThroughTheNamedCodePage()
        {
            Assert.Equal('€', CodePage.GetCodePage("1252")[0x80]);
            Assert.Equal('é', CodePage.GetCodePage("1252")[0xe9]);
            Assert.Equal('А', CodePage.GetCodePage("1251")[0xc0]);
            // An unknown number such as 99999 still maps 0xE9 to é, as 1252 does.
            Assert.Equal('é', CodePage.GetCodePage("99999")[0xe9]);
        }
    }

    public class HtmlFilterTests
    {
        [Fact]
        public void ParagraphsListItemsAndRelativeLinks()
        {
            // The whitespace between the tags makes no blocks, so the fragment yields one
            // paragraph and one list of two items.
            var doc = new HtmlFilter().ConvertToDocument(
                "<p>Intro  text</p>\r\n\r\n<ul><li>xulrunner [<a href='xulrunner_License'>show license</a>]</li>\r\n\r\n<li>GeckoFX</li></ul>");
            Assert.Equal(2, doc.Blocks.Count);
            var intro = Assert.IsType<C1Paragraph>(doc.Blocks[0]);
            // The two spaces inside the paragraph collapse to one.
            Assert.Equal("Intro text", Assert.IsType<C1Run>(Assert.Single(intro.Inlines)).Text);

            var list = Assert.IsType<C1List>(doc.Blocks[1]);
            Assert.Equal(2, list.ListItems.Count);
            var item = Assert.IsType<C1Paragraph>(Assert.Single(list.ListItems[0].Blocks));
            Assert.Equal(3, item.Inlines.Count);
            Assert.Equal("xulrunner [", ((C1Run)item.Inlines[0]).Text);
            var link = Assert.IsType<C1Hyperlink>(item.Inlines[1]);
            // A relative href stays a relative Uri with its text unchanged, and the text before
            // and after the link becomes separate runs.
            Assert.False(link.NavigateUri.IsAbsoluteUri);
            Assert.Equal("xulrunner_License", link.NavigateUri.OriginalString);
            Assert.Equal("show license", ((C1Run)Assert.Single(link.Inlines)).Text);
            Assert.Equal("]", ((C1Run)item.Inlines[2]).Text);
        }
    }
}
