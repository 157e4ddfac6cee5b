using System;
using System.Windows.Media;

namespace C1.WPF.Excel
{
	/// <summary>
	/// Represents a font used in a book: name, size in points, bold, italic, underline and color.
	/// </summary>
	/// <remarks>
	/// Fonts are values: Equals compares name, size and style (not the color), and
	/// <see cref="Clone(Color)"/> gives a copy in another color. A transparent color means
	/// the automatic (window text) color.
	/// </remarks>
	public class XLFont
	{
		string _name;
		float _size;
		bool _bold, _italic, _underline;
		Color _color;

		/// <summary>
		/// Initializes a new instance of the <see cref="XLFont"/> class.
		/// </summary>
		/// <param name="fontName">Font family name.</param>
		/// <param name="fontSize">Size in points.</param>
		public XLFont(string fontName, float fontSize)
			: this(fontName, fontSize, false, false, false, Color.FromArgb(0, 0, 0, 0))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="XLFont"/> class.
		/// </summary>
		public XLFont(string fontName, float fontSize, bool bold, bool italic)
			: this(fontName, fontSize, bold, italic, false, Color.FromArgb(0, 0, 0, 0))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="XLFont"/> class.
		/// </summary>
		public XLFont(string fontName, float fontSize, bool bold, bool italic, bool underline, Color color)
		{
			_name = string.IsNullOrEmpty(fontName) ? "Arial" : fontName;
			_size = fontSize > 0 ? fontSize : 10;
			_bold = bold;
			_italic = italic;
			_underline = underline;
			_color = color;
		}

		/// <summary>Gets the font family name.</summary>
		public string FontName { get { return _name; } }
		/// <summary>Gets the font size in points.</summary>
		public float FontSize { get { return _size; } }
		/// <summary>Gets whether the font is bold.</summary>
		public bool Bold { get { return _bold; } }
		/// <summary>Gets whether the font is italic.</summary>
		public bool Italic { get { return _italic; } }
		/// <summary>Gets whether the font is underlined.</summary>
		public bool Underline { get { return _underline; } }
		/// <summary>Gets the font color (transparent for the automatic color).</summary>
		public Color Color { get { return _color; } }

		/// <summary>
		/// Returns a copy of this font in another color.
		/// </summary>
		public XLFont Clone(Color color)
		{
			var font = (XLFont)MemberwiseClone();
			font._color = color;
			return font;
		}

		/// <summary>
		/// Determines whether the specified object is a font with the same name, size and style.
		/// </summary>
		public override bool Equals(object obj)
		{
			var font = obj as XLFont;
			return font != null
				&& string.Equals(font._name, _name, StringComparison.OrdinalIgnoreCase)
				&& font._size == _size
				&& font._bold == _bold
				&& font._italic == _italic
				&& font._underline == _underline;
		}

		/// <summary>
		/// Returns the hash code of this font.
		/// </summary>
		public override int GetHashCode()
		{
			return StringComparer.OrdinalIgnoreCase.GetHashCode(_name) ^ _size.GetHashCode() ^ (_bold ? 1 : 0) ^ (_italic ? 2 : 0) ^ (_underline ? 4 : 0);
		}
	}
}
