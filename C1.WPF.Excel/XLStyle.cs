using System;
using System.Windows;
using System.Windows.Media;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Text;

namespace C1.WPF.Excel
{
	/// <summary>
	/// Represents a style applied to an Excel cell or range.
	/// </summary>
    public class XLStyle : ICloneable
    {
		internal const int CLR_WINDOWFRAME =	65;
		internal const int CLR_WINDOW =			64;
		internal const int CLR_WINDOWINFO		= 80;
		internal const int CLR_WINDOWTEXT		= 32767;
		private static int[] _palette 
			= {	0x000000, 0xffffff, 0x0000ff, 0x00ff00, 0xff0000, 0x00ffff, 0xff00ff, 0xffff00, 
				  0x000000, 0xffffff, 0x0000ff, 0x00ff00, 0xff0000, 0x00ffff, 0xff00ff, 0xffff00,
				  0x000084, 0x008600, 0x840000, 0x008684, 0x840084, 0x848600, 0xc6c7c6, 0x848684,
				  0xff9e9c, 0x63289c, 0xceffff, 0xffffce, 0x630063, 0x8486ff, 0xce6100, 0xffcfce,
				  0x840000, 0xff00ff, 0x00ffff, 0xffff00, 0x840084, 0x000084, 0x848600, 0xff0000,
				  0xffcf00, 0xffffce, 0xceffce, 0x9cffff, 0xffcf9c, 0xce9eff, 0xff9ece, 0x9ccfff,
				  0xff6131, 0xcecf31, 0x00cf9c, 0x00cfff, 0x009eff, 0x0061ff, 0x9c6163, 0x949694, 
				  0x632800, 0x639e31, 0x002800, 0x002831, 0x01289c, 0x63289c, 0x9c2831, 0x312831,
				  0xffffff, 0xffffff, 0x000000, 0xdeedef, 0x000000, 0xffffff, 0x99a8ac, 0xc56a31,
				  0x000000, 0xc8d0d4, 0x000000, 0xffffff, 0x000000, 0x000000, 0xffffff, 0x000000,
		};

		private C1XLBook _book;
		private XLFont	_font;
		private Color	_backColor;
		private Color	_patternColor;
        private string _format;
        private XLAlignHorzEnum _alignHorz;
        private XLAlignVertEnum _alignVert;
        private bool _wrap;

        // cache date format detection to optimize XLCell.SetValue performance:
        // if a style is applied to 1000 cells, then we don't need to run SetValue 
        // 1000+ times on the same string...
        static char[] _dateTimeChars = new char[] { 'd', 'm', 'y', 's', 'D', 'M', 'Y', 'S' };
		static char[] _numberChars = new char[] { '0', '#' };
		internal bool _isDateFormat = false;

		static char[] _timeChars = new char[] { 's', 'a', ':' };
		static char[] _dateChars = new char[] { 'd', 'y', '/' };
		static Regex _rxCurrency = new Regex(@"\[\$([^\-\]]+)[^\]]*\]", RegexOptions.Singleline);
		static Regex _rxCharDigits = new Regex(@"^[A-Za-z][0-9]+$", RegexOptions.Singleline);
		static Regex _rxBrackets = new Regex(@"\[[^\]]*\]", RegexOptions.Singleline);
		static Regex _rxFraction = new Regex(@" \?+/[0-9\?]+$", RegexOptions.Singleline);

		/*
		 * This style uses the following properties from the BIFF record:
		 * ifnt, ifmt, flocked, alc, rot, indent, used, icvLeft, icvTop, icvFore
		 */
		internal short	_ifnt;			// index to font	(BIFF2..)
		internal short	_ifmt;			// index to format	(BIFF2..)
		internal short _flocked;		// cell is locked/protected (BIFF2..)
		internal byte	_alc;			// horz/vert alignment (BIFF2..)
		internal byte	_rot;			// rotation 90 CCW (BIFF2..)
		internal byte	_indent;		// indentation (BIFF2+..)
		internal byte	_used;			// attributes used (BIFF2+..)
		internal int	_icvLeft;		// border and used colors of left and right border (BIFF4..)
		internal int	_icvTop;		// border and used colors of top and bottom border (BIFF4..)
		internal short	_icvFore;		// foreground and background area color (BIFF2..)

		internal static Color ColorFromIndex(int index)
		{
			// Reserved system indices are checked before the palette lookup. Index 64 falls inside
			// the palette range but maps to the window color, not to its table entry.
			if (index == CLR_WINDOW)
				return SystemColors.WindowColor;
			if (index == CLR_WINDOWFRAME)
				return SystemColors.WindowFrameColor;
			if (index == CLR_WINDOWTEXT)
				return SystemColors.WindowTextColor;
			if (index == CLR_WINDOWINFO)
				return SystemColors.InfoColor;
			// Index 0 maps to fully transparent black, not to palette black. The transparency
			// checks elsewhere treat it as "no color".
			if (index == 0)
				return Color.FromArgb(0, 0, 0, 0);
			// Indices past the table (80 and up, apart from the reserved ones) give opaque black
			// instead of throwing.
			if (index >= _palette.Length)
				return Color.FromArgb(0xff, 0, 0, 0);

			// palette entries are stored as 0xBBGGRR
			int bgr = _palette[index];
			// Palette entries are packed 0xBBGGRR, so the low byte is red. For example 0x0000ff
			// gives R=255, G=0, B=0.
			return Color.FromArgb(0xff, (byte)(bgr & 0xff), (byte)((bgr & 0xff00) >> 8), (byte)((bgr & 0xff0000) >> 16));
		}

		internal static short IndexFromColor(Color color)
		{
			if (color == SystemColors.WindowColor)
				return CLR_WINDOW;
			if (color == SystemColors.WindowFrameColor)
				return CLR_WINDOWFRAME;
			if (color == SystemColors.WindowTextColor)
				return CLR_WINDOWTEXT;
			if (color == SystemColors.InfoColor)
				return CLR_WINDOWINFO;
			// Transparent colors are written as the window color. Read back, they come out as
			// SystemColors.WindowColor, not as transparent.
			if (IsTransparent(color))
				return CLR_WINDOW;

			// find the closest palette entry
			int index = 0;
			int minDistance = int.MaxValue;
			// The search starts at 8, so indices 0 to 7 are never returned, even though 0 to 7
			// repeat 8 to 15. It stops early on an exact match (distance 0), so the lowest
			// matching index wins.
			for (int i = 8; i < CLR_WINDOW && minDistance > 0; i++)
			{
				var entry = ColorFromIndex(i);
				int dr = color.R - entry.R;
				int dg = color.G - entry.G;
				int db = color.B - entry.B;
				// The distance is squared Euclidean RGB; alpha is ignored. For example (250,0,0)
				// vs palette red gives 25.
				int distance = dr * dr + dg * dg + db * db;
				if (distance < minDistance)
				{
					minDistance = distance;
					index = i;
				}
			}
			return (short)index;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="XLStyle"/> class.
		/// </summary>
		/// <param name="book">Book that contains this style.</param>
		public XLStyle(C1XLBook book)
		{
            if (book == null)
            {
                throw new ArgumentException(C1XLBook.GetString("Invalid parameter in XLStyle ctor ('book' must be non-null)."));
            }
			_book = book;
			Locked = true;
			BackColor = Color.FromArgb(0, 0xff, 0xff, 0xff);
			PatternColor = Color.FromArgb(0, 0xff, 0xff, 0xff);
			AlignVert = XLAlignVertEnum.Undefined;
			AlignHorz = XLAlignHorzEnum.Undefined;
		}

        internal XLStyle(C1XLBook book, BiffReader rc)
		{
			_book = book;

			_ifnt    = rc.ReadInt16();		// Index to FONT record
			_ifmt    = rc.ReadInt16();		// Index to FORMAT record
			_flocked = rc.ReadInt16();		// Cell is locked/protected
			_alc     = rc.ReadByte();		// horizontal/vertical alignment
			_rot     = rc.ReadByte();		// Rotation 90CCW
			_indent  = rc.ReadByte();		// Indentation
			_used    = rc.ReadByte();		// Attributes used
			_icvLeft = rc.ReadInt32();
			_icvTop  = rc.ReadInt32();
			_icvFore = rc.ReadInt16();
			UpdateGDI();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="XLStyle"/> class.
		/// </summary>
		/// <param name="book">Book that contains this style.</param>
		/// <param name="ifnt">Font index.</param>
		/// <param name="ifmt">Format index.</param>
		/// <param name="flocked">Protection flags.</param>
		/// <param name="used">Attribute flags.</param>
		internal XLStyle(C1XLBook book, 
			int ifnt, int ifmt, int flocked, int used)
		{
			_book = book;
			_ifnt    = (short)ifnt;			// Index to FONT record
			_ifmt    = (short)ifmt;			// Index to FORMAT record
			_flocked = (short)flocked;		// Cell is locked/protected
			// 0x20 sets vertical alignment 2 with horizontal 0 and no wrap. UpdateBiff writes the
			// same 32 when alignment is undefined.
			_alc     = 0x20 | 0;	// horizontal/vertical alignment
			_rot     = 0;			// Rotation 90CCW
			_indent  = 0;			// Indentation
			_used    = (byte)used;	// Attributes used
			_icvLeft = 0;
			_icvTop  = 0;
			// This packs back color 64 and pattern color 130 into one short: 130<<6 = 8320, plus
			// 64 = 8384. It is the same default UpdateBiff writes when there is no background.
			_icvFore = 130 << 6 | 64;// foreground and background area color
			UpdateGDI();
		}

        internal XLStyle Parent
        {
            get
            {
                // Bits 4 to 15 of the protection word hold the parent XF index. 0xfff means "no
                // parent". Out-of-range indices are also treated as no parent instead of throwing.
                int ixfParent = (_flocked >> 4) & 0xfff;
                if (ixfParent == 0xfff || ixfParent >= _book._styles.Count)
                    return null;
                return _book._styles[ixfParent];
            }
        }
        internal bool IsStyleXF
        {
            get
            {
                // Bit 2 marks a style XF rather than a cell XF. UpdateGDI uses it to invert the
                // used-attribute flags.
                return (_flocked & 0x0004) != 0;
            }
        }
		internal void SetAttribute(AttributeFlags att, bool value)
		{
			if (value)
				_used |= (byte)att;
			else
				_used &= (byte)~(byte)att;
		}
		internal bool IsDefined(AttributeFlags att)
		{
			return (_used & (byte)att) != 0;
		}

		internal void Save(BiffWriter bw)
		{
			bw.Open(BiffCode.XF);
			bw.Write(_ifnt);
			bw.Write(_ifmt);
			bw.Write(_flocked);
			bw.Write(_alc);
			// Fill and Selection alignment are always saved with rotation 0, whatever Rotation
			// holds.
			bw.Write((byte)((AlignHorz == XLAlignHorzEnum.Fill || AlignHorz == XLAlignHorzEnum.Selection) ? 0 : _rot));	// rotation 0
			bw.Write(_indent);
			bw.Write(_used);
			bw.Write(_icvLeft);
			bw.Write(_icvTop);
			bw.Write(_icvFore);
			bw.Close();
		}

		void UpdateGDI()
		{
            // Low 7 bits hold the back color index and bits 7 to 13 the pattern color index. For
            // example the default (130<<6)|64 = 8384 gives back 64 (window) and pattern 65.
            _backColor = ColorFromIndex(_icvFore & 0x7F);
            _patternColor = ColorFromIndex((_icvFore & 0x3f80) >> 7);
			_alignHorz = (XLAlignHorzEnum)(_alc & 7);
			_alignVert = (XLAlignVertEnum)((_alc & 0x30) >> 4);
			_wrap = (_alc & 0x8) != 0;

			// Font: find lowest level definition.
			// ----------------------------------
			var font = (_ifnt < _book._fonts.Count) ? _book._fonts[_ifnt] : _book._defaultFont;
			// _ifnt past the font list falls back to the book default. A null default leaves Font
			// unchanged.
			if (font != null)
				Font = font;

			// Format: find lowest level 
			// --------------------------
			Format = _book._formats[_ifmt];
			// A format counts as a date only if no unquoted '0'/'#' appears and some unquoted
			// d/m/y/s does. So "0.00" is a number and "dd/mm/yy" is a date.
			_isDateFormat = IndexOfAnyUnquoted(Format, _numberChars) < 0 && IndexOfAnyUnquoted(Format, _dateTimeChars) > -1;

			// Coalesce to resemble MSEXCEL's behaviour
			if (IsStyleXF || _used == 0)
				_used = (byte)~_used;
			_used &= 0xfc;

			// Skip, if we have no parent
			if (Parent == null)
				return;

			// Background, font and alignment not marked as defined are cleared to their
			// "undefined" values, so Merge can later take them from another style.
			if (!IsDefined(AttributeFlags.Background) || BackPattern == XLPatternEnum.None)
			{
                BackColor = Color.FromArgb(0, 0xff, 0xff, 0xff);
                PatternColor = Color.FromArgb(0, 0xff, 0xff, 0xff);
			}
			if (!IsDefined(AttributeFlags.Font))
			{
				Font = null;
                ForeColor = Color.FromArgb(0, 0xff, 0xff, 0xff);
			}
			if (!IsDefined(AttributeFlags.Align))
			{
				AlignHorz = XLAlignHorzEnum.Undefined;
				AlignVert = XLAlignVertEnum.Undefined;
			}
		}

		// This function is called right before we write out to BIFF.
		// It's goal is to update index and format fields.
        internal void UpdateBiff(C1XLBook book)
		{
			// Set protection flags.
			SetAttribute(AttributeFlags.Protection, true);

			// Update number format.
			_ifmt = -1;
			SetAttribute(AttributeFlags.Format, false);
			if (Format != null && Format.Length > 0)
			{
				SetAttribute(AttributeFlags.Format, true);
				var srcfmt = Format;
				short maxid = 0;
				foreach (short ifmt in book._formats.Keys)
				{
					maxid = Math.Max(maxid, ifmt);
					// Built-in format ids below 176 are reused only when the UI culture is
					// "en-US". Custom ids (176 and up) are always compared.
					if (ifmt >= 176 || System.Globalization.CultureInfo.CurrentUICulture.Name.Equals("en-US"))
					{
						var curfmt = book._formats[ifmt];
						if (curfmt.Equals(srcfmt))
						{
							_ifmt = ifmt;
							break;
						}
					}
				}
				if (_ifmt < 0)
				{
					// New formats get an id of at least 176, one above the largest id seen. With
					// ids {0..49, 180} the new id is 181.
					_ifmt = (short)Math.Max(176, maxid + 1);
					book._formats[_ifmt] = srcfmt;
				}
			}
			if (_ifmt < 0)
				_ifmt = 0;

			// Font: custom or general.
			_ifnt = -1;
			SetAttribute(AttributeFlags.Font, false);
			if (Font != null || !IsTransparent(ForeColor))
			{
				SetAttribute(AttributeFlags.Font, true);
				var clr = ForeColor;
				XLFont font = Font;
				if (font == null)
					font = book.DefaultFont;
				if (IsTransparent(clr))
                    clr = IsTransparent(BackColor) ? BackColor : SystemColors.WindowColor;
				for (short ifnt = 0; ifnt < book._fonts.Count; ifnt++)
				{
					var fnt = book._fonts[ifnt];
					// Fonts are shared across styles. A font is reused only if both the font and
					// its color match; otherwise a colored clone is added to the book's font list.
					if (fnt.Equals(font) && fnt.Color == clr)
					{
						_ifnt = ifnt;
						break;
					}
				}
				if (_ifnt < 0)
				{
                    var clone = font.Clone(clr);
					book._fonts.Add(clone);
					_ifnt = (short)(book._fonts.Count - 1);
				}
			}
			if (_ifnt < 0)
				_ifnt = 0;

			// Alignment
			_alc = 32;
			SetAttribute(AttributeFlags.Align, false);
			if (AlignHorz != XLAlignHorzEnum.Undefined
				|| AlignVert != XLAlignVertEnum.Undefined
				|| WordWrap)
			{
				SetAttribute(AttributeFlags.Align, true);

				// Alignment byte layout: bits 0 to 2 horizontal, bit 3 wrap, bits 4 and 5
				// vertical. Undefined parts default to General and Bottom. For example Center(2) +
				// Top(0) + wrap gives 0x0A.
				_alc = (byte)(WordWrap ? 0x08 : 0);
				var horz = (AlignHorz != XLAlignHorzEnum.Undefined) ? AlignHorz : XLAlignHorzEnum.General;
				_alc |= (byte)((int)horz & 7);
				var vert = (AlignVert != XLAlignVertEnum.Undefined) ? AlignVert : XLAlignVertEnum.Bottom;
				_alc |= (byte)(((int)vert << 4) & 0x30);
			}

			// Background
			_icvFore = (130 << 6) | 64;
			SetAttribute(AttributeFlags.Background, false);
			if (!IsTransparent(BackColor) || !IsTransparent(PatternColor))
			{
				SetAttribute(AttributeFlags.Background, true);
				int fg = IndexFromColor(BackColor);
				int bg = IndexFromColor(PatternColor);
                // Background color goes in bits 0 to 6 and pattern color in bits 7 to 13, matching
                // the decode in UpdateGDI.
                _icvFore = (short)((fg & 0x7F) | (bg << 7 & 0x3f80));
			}

            // make sure we save colors for borders that are not 'None'
            if (BorderTop != XLLineStyleEnum.None && IsTransparent(BorderColorTop))
                BorderColorTop = Colors.Black;

            if (BorderBottom != XLLineStyleEnum.None && IsTransparent(BorderColorBottom))
                BorderColorBottom = Colors.Black;

            if (BorderLeft != XLLineStyleEnum.None && IsTransparent(BorderColorLeft))
                BorderColorLeft = Colors.Black;

            if (BorderRight != XLLineStyleEnum.None && IsTransparent(BorderColorRight))
                BorderColorRight = Colors.Black;

            if (Diagonal != XLDiagonalFlags.Empty && DiagonalStyle != XLLineStyleEnum.None && IsTransparent(DiagonalColor))
                DiagonalColor = Colors.Black;
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }
        /// <summary>
		/// Returns a copy of this style.
		/// </summary>
		/// <returns>The copy of this style.</returns>
		public XLStyle Clone()
		{
			return Clone(_book);
		}
		internal XLStyle Clone(C1XLBook book)
		{
			// The clone is shallow. Font is a shared reference, but ForeColor's setter replaces
			// _font with a clone instead of mutating it.
			var xf = (XLStyle)MemberwiseClone();
			xf._book = book;
			return xf;
		}

		/// <summary>
		/// Gets or sets the font of this style.
		/// </summary>
		public XLFont Font
		{
			get { return _font; }
			set { _font = value; }
		}
	
		/// <summary>
		/// Gets or sets the foreground color of this style.
		/// </summary>
		public Color ForeColor
		{
			get
			{
				// A missing font or a transparent font color reads as the system window-text
				// color. This getter never returns transparent.
				if (_font == null || IsTransparent(_font.Color))
					return SystemColors.WindowTextColor;
				return _font.Color;
			}
			set
			{
				// Setting a color clones the font, so other styles sharing the previous XLFont
				// instance are unaffected.
				if (ForeColor != value)
				{
					if (_font == null)
						_font = _book.DefaultFont;
					_font = _font.Clone(value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the background color of this style.
		/// </summary>
		public Color BackColor
		{
            get { return _backColor; }
            set
            {
                // Transparent or window-colored backgrounds are stored as transparent white with
                // no pattern. Any other color forces the Solid pattern, overwriting a previously
                // set BackPattern.
                if (IsTransparent(value) || value == SystemColors.WindowColor)
                {
                    _backColor = Color.FromArgb(0, 0xff, 0xff, 0xff);
                    BackPattern = XLPatternEnum.None;
                    return;
                }
                _backColor = value;
                BackPattern = XLPatternEnum.Solid;
            }
		}

		/// <summary>
		/// Gets or sets the background pattern applied to this style.
		/// </summary>
		public XLPatternEnum BackPattern
		{
			get 
			{
				// The pattern lives in the top 6 bits of _icvTop. The arithmetic shift can give a
				// negative value when bit 31 is set.
				return (XLPatternEnum)(short)(_icvTop >> 26);
			}
			set
			{
				long mask = _icvTop & 0x3ffffff;
				// The low 26 bits (top/bottom/diagonal colors and diagonal style) are preserved.
				// The value is shifted into bits 26 to 31.
				_icvTop = (int)mask | ((short)value << 26);
			}
		}

		/// <summary>
		/// Gets or sets the pattern color of this style.
		/// </summary>
		public Color PatternColor
		{
            get { return _patternColor; }
            set { _patternColor = IsTransparent(value) ? Color.FromArgb(0, 0xff, 0xff, 0xff) : value; }
		}

		/// <summary>
		/// Gets or sets the format string applied to this style.
		/// </summary>
		public string Format
		{
			get
			{
				if (_format == null)
					return string.Empty;
				return _format;
			}
			set 
			{ 
				_format = value; 
				_isDateFormat = IndexOfAnyUnquoted(Format, _numberChars) < 0 && IndexOfAnyUnquoted(Format, _dateTimeChars) > -1; 
			}
		}

		/// <summary>
		/// Gets or sets the horizontal alignment applied to this style.
		/// </summary>
		public XLAlignHorzEnum AlignHorz
		{
			get { return _alignHorz; }
			set 
			{ 
				_alignHorz = value; 
				// This clears the Align flag when Undefined is set, even if the other alignment or
				// wrap is still defined. UpdateBiff recomputes the flag before saving.
				SetAttribute(AttributeFlags.Align, value != XLAlignHorzEnum.Undefined);
			}
		}
		/// <summary>
		/// Gets or sets the vertical alignment applied to this style.
		/// </summary>
		public XLAlignVertEnum AlignVert
		{
			get { return _alignVert; }
			set 
			{ 
				_alignVert = value; 
				SetAttribute(AttributeFlags.Align, value != XLAlignVertEnum.Undefined); 
			}
		}
		/// <summary>
		/// Gets or sets the word wrapping flag of this style.
		/// </summary>
		public bool WordWrap
		{
			get { return _wrap; }
			// Setting WordWrap marks alignment as defined even when the value is false.
			set { _wrap = value; SetAttribute(AttributeFlags.Align, true); }
		}
		/// <summary>
		/// Gets or sets the rotation angle applied to this style.
		/// </summary>
		public int Rotation
		{
			get { return _rot; }
			set 
			{ 
				// Valid values are 0 to 180, or 255. Anything else is silently stored as 0.
				if (value < 0 || (value > 180 && value != 255))
					value = 0;
				_rot = (byte)value; 
				SetAttribute(AttributeFlags.Align, true); 
			}
		}
		/// <summary>
		/// Gets or sets a value indicating whether or not cells using this style are locked.
		/// </summary>
		public bool Locked
		{
			get { return (_flocked & 1) != 0; }
			set
			{
				int flocked = _flocked & ~1;
				if (value)
					flocked |= 1;
				_flocked = (short)flocked;
			}
		}

		/// <summary>
		/// Sets the same style on all four borders.
		/// </summary>
		/// <param name="style">Line style applied to the borders.</param>
		public void SetBorderStyle(XLLineStyleEnum style)
		{
			BorderLeft = style;
			BorderTop = style;
			BorderRight = style;
			BorderBottom = style;
		}

		/// <summary>
		/// Sets the same color on all four borders.
		/// </summary>
		/// <param name="color">Color applied to the borders.</param>
		public void SetBorderColor(Color color)
		{
			BorderColorLeft = color;
			BorderColorTop = color;
			BorderColorRight = color;
			BorderColorBottom = color;
		}



		/// <summary>
		/// Gets or sets the style applied to the left border.
		/// </summary>
		public XLLineStyleEnum BorderLeft
		{
            // _icvLeft layout: bits 0 to 15 hold the four 4-bit border styles (left, right, top,
            // bottom), bits 16 to 22 the left color, bits 23 to 29 the right color, and bits 30
            // and 31 the diagonal flags.
            get { return (XLLineStyleEnum)(byte)(_icvLeft & 0x0f); }
            set
            {
                _icvLeft &= ~0x0f;
                _icvLeft |= (byte)value;
                SetBorderAttribute();
            }
		}
		/// <summary>
		/// Gets or sets the style applied to the right border.
		/// </summary>
		public XLLineStyleEnum BorderRight
		{
			get { return (XLLineStyleEnum)(byte)((_icvLeft & 0xf0) >> 4); }
            set
            {
                _icvLeft &= ~0xf0;
                _icvLeft |= (byte)value << 4;
                SetBorderAttribute();
            }
		}
		/// <summary>
		/// Gets or sets the style applied to the top border.
		/// </summary>
		public XLLineStyleEnum BorderTop
		{
			get { return (XLLineStyleEnum)(byte)((_icvLeft & 0xf00) >> 8); }
            set
            {
                _icvLeft &= ~0xf00;
                _icvLeft |= (byte)value << 8;
                SetBorderAttribute();
            }
		}
		/// <summary>
		/// Gets or sets the style applied to the bottom border.
		/// </summary>
		public XLLineStyleEnum BorderBottom
		{
			get { return (XLLineStyleEnum)(byte)((_icvLeft & 0xf000) >> 12); }
            set
            {
                _icvLeft &= ~0xf000;
                _icvLeft |= (byte)value << 12;
                SetBorderAttribute();
            }
		}

		void SetBorderAttribute()
		{
			bool hasBorder = BorderLeft != XLLineStyleEnum.None
				|| BorderRight != XLLineStyleEnum.None
				|| BorderTop != XLLineStyleEnum.None
				|| BorderBottom != XLLineStyleEnum.None;
			SetAttribute(AttributeFlags.Border, hasBorder);
		}


		/// <summary>
		/// Gets or sets the color of the left border.
		/// </summary>
		public Color BorderColorLeft
		{
            get { return ColorFromIndex((_icvLeft & 0x7f0000) >> 16); }
            set
            {
                _icvLeft &= ~0x7f0000;
                // A transparent color leaves index 0, which reads back as transparent.
                if (!IsTransparent(value))
                    _icvLeft |= (IndexFromColor(value) & 0x7f) << 16;
            }
		}
		/// <summary>
		/// Gets or sets the color of the right border.
		/// </summary>
		public Color BorderColorRight
		{
			get { return ColorFromIndex((_icvLeft & 0x3f800000) >> 23); }
            set
            {
                _icvLeft &= ~0x3f800000;
                if (!IsTransparent(value))
                    _icvLeft |= (IndexFromColor(value) & 0x7f) << 23;
            }
		}
		/// <summary>
		/// Gets or sets the color of the top border.
		/// </summary>
		public Color BorderColorTop
		{
			// _icvTop layout: bits 0 to 6 top color, bits 7 to 13 bottom color, bits 14 to 20
			// diagonal color, bits 21 to 24 diagonal style, bits 26 to 31 pattern.
			get { return ColorFromIndex(_icvTop & 0x7f); }
            set
            {
                _icvTop &= ~0x7f;
                if (!IsTransparent(value))
                    _icvTop |= IndexFromColor(value) & 0x7f;
            }
		}
		/// <summary>
		/// Gets or sets the color of the bottom border.
		/// </summary>
		public Color BorderColorBottom
		{
			get { return ColorFromIndex((_icvTop & 0x3f80) >> 7); }
            set
            {
                _icvTop &= ~0x3f80;
                if (!IsTransparent(value))
                    _icvTop |= (IndexFromColor(value) & 0x7f) << 7;
            }
		}

		/// <summary>
		/// Gets or sets diagonal flags.
		/// </summary>
		public XLDiagonalFlags Diagonal
		{
			get { return (XLDiagonalFlags)(byte)((_icvLeft & 0xC0000000L) >> 30); }
			set 
			{
				// The mask clears bits 30 and 31 before the 2-bit flags are shifted in. The byte
				// cast lets larger enum values spill past bit 31 and be lost.
				_icvLeft &= 0x3fffffff; 
				_icvLeft |= (byte)value << 30; 
			}
		}
		/// <summary>
		/// Gets or sets the line style of the diagonal border.
		/// </summary>
		public XLLineStyleEnum DiagonalStyle
		{
			get { return (XLLineStyleEnum)(byte)((_icvTop & 0x1e00000) >> 21); }
            set
            {
                _icvTop &= ~0x1e00000;
                _icvTop |= (byte)value << 21;
            }
		}
		/// <summary>
		/// Gets or sets the color of the diagonal border.
		/// </summary>
		public Color DiagonalColor
		{
			get { return ColorFromIndex((_icvTop & 0x1fc000) >> 14); }
            set
            {
                _icvTop &= ~0x1fc000;
                if (!IsTransparent(value))
                    _icvTop |= (IndexFromColor(value) & 0x7f) << 14;
            }
		}


		internal static string GetHexColor(Color clr)
		{
			return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", clr.A, clr.R, clr.G, clr.B); 
		}
		internal static string GetColorToText(Color clr)
		{
			// Colors that survive the palette round trip unchanged and have a name are named. All
			// others are written as AARRGGBB hex.
			int bgrIndex = XLStyle.IndexFromColor(clr);
			Color testColor = XLStyle.ColorFromIndex(bgrIndex);
            if (clr != testColor)
            {
                if (clr == SystemColors.MenuColor)
                    return "buttonFace [67]";
                else return String.Format("{0:X2}{1:X2}{2:X2}{3:X2}", clr.A, clr.R, clr.G, clr.B);
            }
            else
            {
                switch (bgrIndex)
                {
                    case CLR_WINDOWINFO: return "infoBackground [80]";
                    case CLR_WINDOWTEXT: return "windowText [64]";
                    case 9: return "white [9]";
                }
            }

            return GetHexColor(clr);
		}
		internal static Color GetColorFromText(string text)
		{
			switch (text)
			{
				case "white [9]": return Color.FromArgb(255, 255, 255, 255);
				case "windowText [64]": return SystemColors.WindowTextColor;
				case "infoBackground [80]": return SystemColors.InfoColor;
				case "buttonFace [67]": return SystemColors.MenuColor;
			}
			// AARRGGBB hex; other unrecognized text maps to the info background color.
			uint argb;
			if (text != null && text.Length == 8 && uint.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out argb))
				return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
			return SystemColors.InfoColor;
		}

		internal static bool IsEmpty(Color clr)
		{
			return clr.A == 0 && clr.R == 0 && clr.G == 0 && clr.B == 0;
		}
		internal static bool IsTransparent(Color clr)
		{
			return clr.A == 0;
		}

		internal XLStyle Merge(XLStyle style)
		{
			return Merge(style, true);
		}
		internal XLStyle Merge(XLStyle style, bool full)
		{
			if (style == null)
				return this;

			// settings of the given style win, empty ones are taken from this style
			var merged = style.Clone();
			if (merged.Font == null && Font != null)
				merged.Font = Font;
			// The ForeColor getter never returns transparent, so this condition is never true.
			if (full && IsTransparent(merged.ForeColor) && merged.ForeColor != ForeColor)
				merged.ForeColor = ForeColor;
			if (full && IsTransparent(merged.BackColor) && merged.BackColor != BackColor)
				merged.BackColor = BackColor;
			if (full && merged.Format == string.Empty && merged.Format != Format)
				merged.Format = Format;
			if (full && merged.AlignHorz == XLAlignHorzEnum.Undefined && merged.AlignHorz != AlignHorz)
				merged.AlignHorz = AlignHorz;
			if (full && merged.AlignVert == XLAlignVertEnum.Undefined && merged.AlignVert != AlignVert)
				merged.AlignVert = AlignVert;
			if (full && !merged.WordWrap && merged.WordWrap != WordWrap)
				merged.WordWrap = true;
			if (full && merged.Rotation == 0 && merged.Rotation != Rotation)
				merged.Rotation = Rotation;

			// borders
			if (merged.BorderLeft == XLLineStyleEnum.None && merged.BorderLeft != BorderLeft)
				merged.BorderLeft = BorderLeft;
			if (merged.BorderTop == XLLineStyleEnum.None && merged.BorderTop != BorderTop)
				merged.BorderTop = BorderTop;
			if (merged.BorderRight == XLLineStyleEnum.None && merged.BorderRight != BorderRight)
				merged.BorderRight = BorderRight;
			if (merged.BorderBottom == XLLineStyleEnum.None && merged.BorderBottom != BorderBottom)
				merged.BorderBottom = BorderBottom;
			if (IsTransparent(merged.BorderColorLeft) && merged.BorderColorLeft != BorderColorLeft)
				merged.BorderColorLeft = BorderColorLeft;
			if (IsTransparent(merged.BorderColorTop) && merged.BorderColorTop != BorderColorTop)
				merged.BorderColorTop = BorderColorTop;
			if (IsTransparent(merged.BorderColorRight) && merged.BorderColorRight != BorderColorRight)
				merged.BorderColorRight = BorderColorRight;
			if (IsTransparent(merged.BorderColorBottom) && merged.BorderColorBottom != BorderColorBottom)
				merged.BorderColorBottom = BorderColorBottom;

			if (full && merged.Diagonal == XLDiagonalFlags.Empty && merged.Diagonal != Diagonal)
				merged.Diagonal = Diagonal;
			if (full && merged.DiagonalStyle == XLLineStyleEnum.None && merged.DiagonalStyle != DiagonalStyle)
				merged.DiagonalStyle = DiagonalStyle;
			if (full && IsTransparent(merged.DiagonalColor) && merged.DiagonalColor != DiagonalColor)
				merged.DiagonalColor = DiagonalColor;
			if (full && merged.BackPattern == XLPatternEnum.None && merged.BackPattern != BackPattern)
				merged.BackPattern = BackPattern;
			if (full && IsTransparent(merged.PatternColor) && merged.PatternColor != PatternColor)
				merged.PatternColor = PatternColor;
			if (full && !merged.Locked && merged.Locked != Locked)
				merged.Locked = true;
			return merged;
		}

		/// <summary>
		/// Determines whether the specified object is a style with the same settings as this one.
		/// </summary>
		/// <param name="obj">Object to compare with this style.</param>
		/// <returns>True if both styles have the same settings.</returns>
		public override bool Equals(object obj)
		{
			var style = obj as XLStyle;
			if (style == null)
				return false;
			if ((style.Font == null) != (Font == null))
				return false;
			if (style.Font != null && !style.Font.Equals(Font))
				return false;
			return style.ForeColor == ForeColor
				&& style.BackColor == BackColor
				&& style.Format == Format
				&& style.AlignHorz == AlignHorz
				&& style.AlignVert == AlignVert
				&& style.WordWrap == WordWrap
				&& style.Rotation == Rotation
				&& style.BorderLeft == BorderLeft
				&& style.BorderTop == BorderTop
				&& style.BorderRight == BorderRight
				&& style.BorderBottom == BorderBottom
				&& style.BorderColorLeft == BorderColorLeft
				&& style.BorderColorTop == BorderColorTop
				&& style.BorderColorRight == BorderColorRight
				&& style.BorderColorBottom == BorderColorBottom
				&& style.Diagonal == Diagonal
				&& style.DiagonalStyle == DiagonalStyle
				&& style.DiagonalColor == DiagonalColor
				&& style.BackPattern == BackPattern
				&& style.PatternColor == PatternColor
				&& style.Locked == Locked;
		}

		/// <summary>
		/// Returns the hash code of this style.
		/// </summary>
		/// <returns>The hash code.</returns>
		public override int GetHashCode()
		{
			// Built from settings Equals compares, so that equal styles hash alike.
			return Format.GetHashCode() ^ BackColor.GetHashCode() ^ ForeColor.GetHashCode() ^ (int)AlignHorz ^ ((int)AlignVert << 4) ^ (_icvLeft & 0xffff) << 8;
		}

		#region Format

		static int _lcid = -1;

		/// <summary>
		/// Converts a .NET format string to an Excel format string.
		/// </summary>
		/// <param name="fmt">.NET format string.</param>
		/// <param name="dataType">Optional data type used to interpret formats with no fractional part.</param>
		/// <remarks>
		/// To reduce inconsistencies when loading Excel files, use the overload
		/// without the <paramref name="dataType"/> parameter AND DATE VALUES
		/// with no fractional parts in their default format, because a date
		/// without a time part is considered a number by the Excel engine.
		/// </remarks>
		public static string FormatDotNetToXL(string fmt, Type dataType)
		{
			fmt = FormatDotNetToXLInternal(fmt, dataType);
			if (dataType == typeof(System.DateTime)
				&& fmt.IndexOf("$-") < 0)
			{
				// The culture LCID is read once and cached for the process. Later culture changes
				// are ignored, and a failure caches 0.
				if (_lcid < 0)
				{
					try
					{
						_lcid = System.Globalization.CultureInfo.CurrentCulture.LCID;
					}
					catch
					{
						_lcid = 0;
					}
				}
				// 0x0411 is the Japanese culture LCID. Date formats get the [$-411] locale prefix
				// unless one with "$-" is already there.
				if (_lcid == 0x0411)
					fmt = "[$-411]" + fmt;
			}
			return fmt;
		}

		/// <summary>
		/// Converts a .NET format string to an Excel format string.
		/// </summary>
		/// <param name="fmt">.NET format string.</param>
		/// <returns>Converted Excel format string.</returns>
		/// <remarks>
		/// <para>Internally, this method calls <see cref="FormatDotNetToXL(string, Type)"/> with a <b>null</b> value for the 
		/// second parameter (<b>dataType</b> parameter.)</para> 
		/// <para>To reduce inconsistencies when loading Excel files, 
		/// use the overload  which takes the type of the formatted value as a parameter
		/// (so formats with no fractional part like DateTime default format can be handled correctly).</para>
		/// </remarks>
		public static string FormatDotNetToXL(string fmt)
		{
			return FormatDotNetToXLInternal(fmt, null);
		}

		/// <summary>
		/// Converts an Excel format string to a .NET format string.
		/// </summary>
		/// <param name="fmt">Excel format string.</param>
		/// <returns>Converted .NET format string.</returns>
		public static string FormatXLToDotNet(string fmt)
		{
			return FormatXLToDotNetInternal(fmt);
		}

		/// <summary>
		/// Converts a .NET format string to an Excel format string.
		/// </summary>
		/// <param name="fmt">.NET format string.</param>
		/// <param name="dataType">Optional data type used to interpret formats with no fractional part.</param>
		/// <returns>Converted Excel format string.</returns>
		private static string FormatDotNetToXLInternal(string fmt, Type dataType)
		{
			// handle special cases
			if (fmt == null || fmt.Length == 0)
				return dataType == typeof(DateTime) ? FormatDotNetToXLInternal("d", dataType) : string.Empty;

			// if we don't know the type of the value, decide based on .NET format
			bool autoType = dataType == null
				|| dataType == typeof(object)
				|| dataType == typeof(DateTime);

			var ri = CultureInfo.CurrentCulture;
			var nfi = ri.NumberFormat;
			var dfi = ri.DateTimeFormat;

            // get precision
			int prec = nfi.NumberDecimalDigits;
			if (fmt[0] == 'c' || fmt[0] == 'C')
				prec = nfi.CurrencyDecimalDigits;
			// Single letter plus digits, like "N3" or "D5", sets the precision explicitly and
			// forces numeric meaning. For example "N3" gives "#,##0.000" and "D5" gives "00000".
			if (_rxCharDigits.Match(fmt).Success)
            {
                if (Int32.TryParse(fmt.Substring(1), out prec))
                {
                    fmt = fmt.Substring(0, 1);
                    autoType = false;
                }
            }

			// get precision string
			string strPrec = string.Empty;
			if (prec > 0)
				strPrec = "." + new string('0', prec);

			// replace single-char codes
			switch (fmt)
			{
				case "c":
				case "C":
					return GetCurrencyFormat(nfi, strPrec);
				case "n":
				case "N":
					return string.Format("#,##0{0}", strPrec);
				case "p":
				case "P":
					return string.Format("0{0}%", strPrec);
				case "e":
				case "E":
					if (strPrec.Length > 0)
						return string.Format("0{0}E+000", strPrec);
					// "E" with zero precision gives a fixed 6-digit mantissa.
					return "000000E+000";
				case "x":
				case "X":
					return string.Empty; // not supported
				case "D":
				case "d":
					if (!autoType)
						return new string('0', System.Math.Max(1, prec));
					break;
				case "f":
				case "F":
					if (!autoType)
						return string.Format("0{0}", strPrec);
					break;
				case "g":
				case "G":
					if (!autoType)
						return string.Empty;
					break;
			}

			// replace multi-char codes
			if (autoType)
			{
				switch (fmt)
				{
					case "D": fmt = dfi.LongDatePattern; break;
					case "d": fmt = dfi.ShortDatePattern; break;
					case "t": fmt = dfi.ShortTimePattern; break;
					case "T": fmt = dfi.LongTimePattern; break;
					case "f": fmt = string.Format("{0} {1}", dfi.LongDatePattern, dfi.ShortTimePattern); break;
					case "F": fmt = string.Format("{0} {1}", dfi.LongDatePattern, dfi.LongTimePattern); break;
					case "g": fmt = string.Format("{0} {1}", dfi.ShortDatePattern, dfi.ShortTimePattern); break;
					case "G": fmt = string.Format("{0} {1}", dfi.ShortDatePattern, dfi.LongTimePattern); break;
					case "m":
					case "M": fmt = dfi.MonthDayPattern; break;
					case "r":
					case "R": fmt = dfi.RFC1123Pattern; break;
					case "s": fmt = dfi.SortableDateTimePattern; break;
					case "u": fmt = dfi.UniversalSortableDateTimePattern; break;
					case "U": fmt = dfi.FullDateTimePattern; break;
					case "y":
					case "Y": fmt = dfi.YearMonthPattern; break;
				}
			}

			if (autoType)
			{
				// fix timespan vs. datetimeformats:
				// (timespan: TotalSeconds > 60.0, Minute == 0, Hour == 0, Day >= 1 etc)
				string fmtLower = fmt.ToLower();
				if (IndexOfAnyUnquoted(fmtLower, _timeChars) > -1)
				{
					fmt = ReplaceUnquoted(fmt, ".ff", ".00");
					fmt = ReplaceUnquoted(fmt, ".f", ".0");
					// A format with an AM/PM marker ('t') has its hours uppercased before "tt"
					// becomes "AM/PM".
					if (fmt.IndexOf('t') > -1)
						fmt = ReplaceUnquoted(fmt, "h", "H");
				}
				if (IndexOfAnyUnquoted(fmtLower, _dateChars) > -1)
				{
					// Month, day and year are switched to case forms the spreadsheet accepts.
					// Lowercase "m" is used for month because date formats tell it apart from
					// minutes by context.
					fmt = ReplaceUnquoted(fmt, "M", "m");
					fmt = ReplaceUnquoted(fmt, "d", "D");
					fmt = ReplaceUnquoted(fmt, "y", "Y");
				}

				// replace Time modifiers
				fmt = ReplaceUnquoted(fmt, "tt", "AM/PM");
				// "tt" must be replaced before "t", or "tt" would become "A/PA/P".
				fmt = ReplaceUnquoted(fmt, "t", "A/P");

                    // Japanese culture: the Japanese locale prefix.
                    if (System.Globalization.CultureInfo.CurrentCulture.ToString().ToLower().Equals("ja-jp"))
                        fmt = "[$-411]" + fmt;
            }

			// convert quotes
			fmt = fmt.Replace("'", "\"");

			// done
			return fmt;
		}
		static string GetCurrencyFormat(NumberFormatInfo nfi, string strDigits)
		{
			string format = string.Empty;
			// Grouping is used when the first group size is positive. The pattern numbers follow
			// NumberFormatInfo's currency pattern codes, with '$' standing for the symbol.
			string digits = nfi.CurrencyGroupSizes.Length > 0 && nfi.CurrencyGroupSizes[0] > 0
				? "#,##0"
				: "0";
			digits += strDigits;
			switch (nfi.CurrencyPositivePattern)
			{
				case 1: format = digits + "$;"; break;
				case 2: format = "$ " + digits + ";"; break;
				case 3: format = digits + " $;"; break;
				default: format = "$" + digits + ";"; break;
			}
			switch (nfi.CurrencyNegativePattern)
			{
				case 1: format = format + "-$" + digits; break;
				case 2: format = format + "$-" + digits; break;
				case 3: format = format + "$" + digits + "-"; break;
				case 4: format = format + "(" + digits + "$)"; break;
				case 5: format = format + "-" + digits + "$"; break;
				case 6: format = format + digits + "-$"; break;
				case 7: format = format + digits + "$-"; break;
				case 8: format = format + "-" + digits + " $"; break;
				case 9: format = format + "-$ " + digits; break;
				case 10: format = format + digits + " $-"; break;
				case 11: format = format + "$ " + digits + "-"; break;
				case 12: format = format + "$ -" + digits; break;
				case 13: format = format + digits + "- $"; break;
				case 14: format = format + "($ " + digits + ")"; break;
				case 15: format = format + "(" + digits + " $)"; break;
				default: format = format + "($" + digits + ")"; break;
			}
			// Non-dollar symbols are quoted as literals. For example "€" gives "\"€\"#,##0.00".
			if (nfi.CurrencySymbol != "$")
				format = format.Replace("$", "\"" + nfi.CurrencySymbol + "\"");
			return format;
		}

		/// <summary>
		/// Converts an Excel format string to a .NET format string.
		/// </summary>
		/// <param name="fmt">Excel format string.</param>
		/// <returns>Converted .NET format string.</returns>
		private static string FormatXLToDotNetInternal(string fmt)
		{
			// sanity
			if (fmt == null || fmt.Length == 0) return fmt;

			// fix currency strings
			fmt = _rxCurrency.Replace(fmt, "'$1'");

			// remove Excel tags
			fmt = _rxBrackets.Replace(fmt, string.Empty); // brackets
			// A trailing fraction like " ??/??" becomes up to four decimals.
			fmt = _rxFraction.Replace(fmt, ".####"); // fractions

			fmt = ReplaceUnquoted(fmt, "*", string.Empty);
			fmt = ReplaceUnquoted(fmt, "\\", string.Empty);
			fmt = ReplaceUnquoted(fmt, "_(", string.Empty);
			fmt = ReplaceUnquoted(fmt, "_)", string.Empty);
			fmt = ReplaceUnquoted(fmt, "_-", string.Empty);
			// "_(" and similar pairs are removed before a lone "_", so the padding character goes
			// with them.
			fmt = ReplaceUnquoted(fmt, @"_", string.Empty);
			fmt = ReplaceUnquoted(fmt, @"@", string.Empty);

			// check whether these are date/time fromats
			string ffmt = fmt.ToLower();
			// The date and time checks use ffmt, which is computed before these replacements.
			// Sections after the first ';' are dropped for date and time formats.
			if (IndexOfAnyUnquoted(ffmt, _timeChars) > -1)
			{
				fmt = ReplaceUnquoted(fmt, "h", "H");
				fmt = ReplaceUnquoted(fmt, "S", "s");
				fmt = ReplaceUnquoted(fmt, ".00", ".ff");
				fmt = ReplaceUnquoted(fmt, ".0", ".f");
				if (IndexOfAnyUnquoted(ffmt, _dateChars) > -1)
				{
					// When a date is present, M right after ':' means minutes and must stay
					// lowercase. That restore runs again after the date block uppercases m.
					fmt = ReplaceUnquoted(fmt, ":MM", ":mm");
					fmt = ReplaceUnquoted(fmt, ":M", ":m");
				}
				else
				{
					fmt = ReplaceUnquoted(fmt, "M", "m");
				}
				fmt = ReplaceUnquoted(fmt, "am/pm", "tt", true);
				fmt = ReplaceUnquoted(fmt, "a/p", "t", true);
				if (fmt.IndexOf('t') > -1)
					fmt = ReplaceUnquoted(fmt, "H", "h");

				int i = fmt.IndexOf(';');
				if (i > -1)
					fmt = fmt.Substring(0, i);
            }

			// date modifiers
			if (IndexOfAnyUnquoted(ffmt, _dateChars) > -1)
			{
				fmt = ReplaceUnquoted(fmt, "m", "M");
				fmt = ReplaceUnquoted(fmt, "D", "d");
				fmt = ReplaceUnquoted(fmt, "Y", "y");
				if (IndexOfAnyUnquoted(ffmt, _timeChars) > -1)
				{
					fmt = ReplaceUnquoted(fmt, ":MM", ":mm");
					fmt = ReplaceUnquoted(fmt, ":M", ":m");
				}

				int i = fmt.IndexOf(';');
				if (i > -1)
					fmt = fmt.Substring(0, i);
            }

			// convert quotes
			fmt = fmt.Replace("\"", "'");
			return fmt;
		}
		// ** case-sensitive search and replace
		internal static string ReplaceUnquoted(string s, string find, string replace)
		{
			return ReplaceUnquoted(s, find, replace, false);
		}
		internal static string ReplaceUnquoted(string s, string find, string replace, bool ignoreCase)
		{
			// For case-insensitive calls, the fast exit is skipped, because an ordinal IndexOf
			// could miss a match.
			if (!ignoreCase && s.IndexOf(find) < 0)
				return s;
			bool quote = false;
			bool apos = false;
			bool escape = false;
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (!quote && !apos && !escape)
				{
					// Matching is skipped inside "...", '...' and right after a backslash, so
					// literal text is never rewritten.
					if (string.Compare(s, i, find, 0, find.Length, ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture) == 0)
					{
						i += find.Length - 1;
						sb.Append(replace);
						continue;
					}
				}
				sb.Append(c);
				// A backslash escapes only the next character. "\\\\" does not escape the third
				// character.
				escape = !escape && c == '\\';
				if (c == '\'' && !quote)
					apos = !apos;
				if (c == '\"' && !apos)
					quote = !quote;
			}
			return sb.ToString();
		}

		internal static int IndexOfAnyUnquoted(string s, params char[] chars)
		{
			bool quote = false;
			bool apos = false;
			bool escape = false;
			bool brace = false;
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				// Text inside [...] is also skipped here, so "[Red]" does not count as date
				// letters. ReplaceUnquoted does not skip brackets.
				if (!quote && !apos && !escape && !brace)
				{
					foreach (char ch in chars)
						if (c == ch) return i;
				}
				escape = !escape && c == '\\';
				if (c == '\'' && !quote)
					apos = !apos;
				if (c == '\"' && !apos)
					quote = !quote;
				if (c == '[' && !quote && !apos)
					brace = true;
				if (c == ']' && !quote && !apos)
					brace = false;
			}
			return -1;
		}
		#endregion
	}
}
