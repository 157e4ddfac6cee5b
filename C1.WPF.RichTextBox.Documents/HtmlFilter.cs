using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;

namespace C1.WPF.RichTextBox.Documents
{
    /// <summary>
    /// Converts simple HTML into a <see cref="C1Document"/>: paragraphs (&lt;p&gt;), bold
    /// (&lt;strong&gt;), italic (&lt;em&gt;), bulleted lists (&lt;ul&gt;, &lt;li&gt;) and links
    /// (&lt;a href&gt;). Other tags are dropped and their text kept.
    /// </summary>
    public class HtmlFilter
    {
        static readonly Regex _tag = new Regex(@"<(/?)(\w+)([^>]*)>");
        static readonly Regex _href = new Regex(@"href\s*=\s*(?:'([^']*)'|""([^""]*)""|([^\s>]+))", RegexOptions.IgnoreCase);
        static readonly Regex _space = new Regex(@"\s+");

        C1Document _doc;
        C1List _list;
        C1ListItem _item;
        C1Paragraph _paragraph;
        C1Hyperlink _link;
        int _bold, _italic;

        /// <summary>
        /// Converts an HTML string to a <see cref="C1Document"/>; each link becomes a
        /// <see cref="C1Hyperlink"/> whose NavigateUri is the href as written, relative or absolute.
        /// </summary>
        public C1Document ConvertToDocument(string html)
        {
            _doc = new C1Document();
            _list = null;
            _item = null;
            _paragraph = null;
            _link = null;
            _bold = _italic = 0;
            html = html ?? string.Empty;
            int pos = 0;
            foreach (Match m in _tag.Matches(html))
            {
                AddText(html.Substring(pos, m.Index - pos));
                pos = m.Index + m.Length;
                HandleTag(m.Groups[2].Value.ToLowerInvariant(), m.Groups[1].Value.Length == 0, m.Groups[3].Value);
            }
            AddText(html.Substring(pos));
            return _doc;
        }

        void HandleTag(string name, bool open, string attributes)
        {
            switch (name)
            {
                case "p":
                    _paragraph = open ? NewParagraph() : null;
                    break;
                case "ul":
                    _list = open ? new C1List { MarkerStyle = TextMarkerStyle.Disc } : null;
                    if (open)
                    {
                        _doc.Blocks.Add(_list);
                    }
                    _item = null;
                    _paragraph = null;
                    break;
                case "li":
                    _item = open ? new C1ListItem() : null;
                    if (open)
                    {
                        if (_list == null)
                        {
                            HandleTag("ul", true, null);
                        }
                        _list.ListItems.Add(_item);
                    }
                    _paragraph = null;
                    break;
                case "strong":
                    _bold = Math.Max(0, _bold + (open ? 1 : -1));
                    break;
                case "em":
                    _italic = Math.Max(0, _italic + (open ? 1 : -1));
                    break;
                case "a":
                    _link = null;
                    if (open)
                    {
                        var href = _href.Match(attributes);
                        _link = new C1Hyperlink();
                        if (href.Success)
                        {
                            var target = WebUtility.HtmlDecode(href.Groups[1].Value + href.Groups[2].Value + href.Groups[3].Value);
                            _link.NavigateUri = new Uri(target, UriKind.RelativeOrAbsolute);
                        }
                        (_paragraph ?? (_paragraph = NewParagraph())).Inlines.Add(_link);
                    }
                    break;
            }
        }

        // adds a paragraph to the open list item, or else to the document
        C1Paragraph NewParagraph()
        {
            var p = new C1Paragraph();
            if (_item != null)
            {
                _item.Blocks.Add(p);
            }
            else
            {
                _doc.Blocks.Add(p);
            }
            return p;
        }

        // white space collapses to one space; outside a paragraph, text that is only white space
        // (the line breaks between blocks) is dropped and other text starts a paragraph
        void AddText(string text)
        {
            text = _space.Replace(WebUtility.HtmlDecode(text), " ");
            if (_paragraph == null)
            {
                text = text.TrimStart();
                if (text.Length == 0)
                {
                    return;
                }
                _paragraph = NewParagraph();
            }
            if (text.Length == 0)
            {
                return;
            }
            var run = new C1Run { Text = text };
            if (_bold > 0 || _italic > 0)
            {
                SetFormat(run);
            }
            if (_link != null)
            {
                _link.Inlines.Add(run);
            }
            else
            {
                _paragraph.Inlines.Add(run);
            }
        }

        // apart from AddText, so that plain text reaches no WPF type
        [MethodImpl(MethodImplOptions.NoInlining)]
        void SetFormat(C1Run run)
        {
            if (_bold > 0)
            {
                run.FontWeight = FontWeights.Bold;
            }
            if (_italic > 0)
            {
                run.FontStyle = FontStyles.Italic;
            }
        }
    }
}
