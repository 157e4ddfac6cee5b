/*
 * Models the constant operands of a BIFF8 formula token stream. Each class fixes its token id
 * through the base constructor, reports its byte size in Length, writes its payload in WriteData
 * and prints its formula text in ToString. A string is stored as a count, an option flag and 8- or
 * 16-bit characters, and ArrayToken reuses StringToken's ReadString and WriteString for its string
 * elements. An array constant is split in two: the token carries placeholder bytes, while
 * ReadValues and WriteValues handle its elements, so those calls are made apart from reading and
 * writing the token itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace C1.WPF.Excel.Tokens
{
	// tMissArg: an argument left out; prints as nothing.
	internal class MissingArgumentToken : ConstantToken
	{
		public MissingArgumentToken(C1XLBook b) : base(b, 0x16) { }

		public override string ToString()
		{
			// Empty text makes a left-out argument show as nothing between the commas a function
			// token joins, so operands "A1", "" and "2" print as IF(A1,,2).
			return string.Empty;
		}
	}

	// tStr: a string of up to 255 characters, printed in quotes. The formula text's doubled
	// quotes stand for one.
	internal class StringToken : ConstantToken
	{
		string _value;

		public StringToken(C1XLBook b, string value)
			: base(b, 0x17)
		{
			// The limit is checked on the formula text before doubled quotes collapse, and it
			// matches the single count byte WriteData writes.
			if (value.Length > 255)
				throw new FormatException(C1XLBook.GetString("Formula strings are limited to 255 characters."));
			_value = value.Replace("\"\"", "\"");
		}

		internal StringToken(C1XLBook b, BinaryReader br)
			: base(b, 0x17)
		{
			// The count byte comes first; ReadString then reads the flag byte and that many
			// characters.
			_value = ReadString(br, br.ReadByte());
		}

		/// <summary>
		/// The 3 covers the count and flag bytes plus one byte beyond WriteData's output, as in
		/// every Length here; then each character takes 1 byte, or 2 bytes for every character once
		/// any is above 0xFF: "abc" is 3 + 3 = 6, "ab€" is 3 + 6 = 9.
		/// </summary>
		public override int Length { get { return 3 + _value.Length * (IsWide(_value) ? 2 : 1); } }

		protected override void WriteData(BinaryWriter bw)
		{
			bw.Write((byte)_value.Length);
			WriteString(bw, _value);
		}

		public override string ToString()
		{
			// Inner quotes are doubled again, undoing the constructor: the value a"b prints as
			// "a""b".
			return "\"" + _value.Replace("\"", "\"\"") + "\"";
		}

		/// <summary>
		/// A single character above 0xFF is enough to store the whole string as 16-bit characters.
		/// </summary>
		static bool IsWide(string text)
		{
			foreach (char c in text)
				if (c > 0xff)
					return true;
			return false;
		}

		// Option flags and characters of a BIFF8 string whose count was read by the caller.
		internal static string ReadString(BinaryReader br, int count)
		{
			// Only bit 0 of the flag byte is tested; it selects 16-bit characters.
			bool wide = (br.ReadByte() & 1) != 0;
			var sb = new StringBuilder(count);
			for (int i = 0; i < count; i++)
				sb.Append(wide ? (char)br.ReadUInt16() : (char)br.ReadByte());
			return sb.ToString();
		}

		internal static void WriteString(BinaryWriter bw, string text)
		{
			bool wide = IsWide(text);
			// Flag 1 or 0 is the bit ReadString tests, so a written string reads back with the
			// same character width.
			bw.Write((byte)(wide ? 1 : 0));
			foreach (char c in text)
			{
				if (wide)
					bw.Write((ushort)c);
				else
					bw.Write((byte)c);
			}
		}
	}

	// tBool.
	internal class BooleanToken : ConstantToken
	{
		bool _value;

		public BooleanToken(C1XLBook b, bool value)
			: base(b, 0x1D)
		{
			_value = value;
		}

		public override int Length { get { return 2; } }

		protected override void WriteData(BinaryWriter bw)
		{
			bw.Write((byte)(_value ? 1 : 0));
		}

		public override string ToString()
		{
			return _value ? "TRUE" : "FALSE";
		}
	}

	// tErr: a BIFF error code.
	internal class ErrorToken : ConstantToken
	{
		byte _code;

		public ErrorToken(C1XLBook b, short code)
			: base(b, 0x1C)
		{
			// Only the low byte of the code is kept, and that byte is the token's whole payload.
			_code = (byte)code;
		}

		public override int Length { get { return 2; } }

		protected override void WriteData(BinaryWriter bw)
		{
			bw.Write(_code);
		}

		public override string ToString()
		{
			return XLCell.GetErrorValue(_code).Message;
		}
	}

	// tNum.
	internal class NumberToken : ConstantToken
	{
		double _value;

		public NumberToken(C1XLBook b, double value)
			: base(b, 0x1F)
		{
			_value = value;
		}

		public override int Length { get { return 9; } }

		protected override void WriteData(BinaryWriter bw)
		{
			// BinaryWriter writes the double as 8 bytes, which with the extra byte gives Length 9.
			bw.Write(_value);
		}

		public override string ToString()
		{
			// The invariant culture keeps '.' as the decimal separator, so 1.5 never prints as
			// 1,5.
			return _value.ToString(CultureInfo.InvariantCulture);
		}
	}

	// tInt: an integer from 0 to 65535.
	internal class IntegerToken : ConstantToken
	{
		ushort _value;

		public IntegerToken(C1XLBook b, int value)
			: base(b, 0x1E)
		{
			// The cast keeps only the low 16 bits of value.
			_value = (ushort)value;
		}

		public override int Length { get { return 3; } }

		protected override void WriteData(BinaryWriter bw)
		{
			bw.Write(_value);
		}

		public override string ToString()
		{
			return _value.ToString(CultureInfo.InvariantCulture);
		}
	}

	// tArray: an array constant. The token holds 7 unused bytes; the values (numbers, strings,
	// booleans, errors, empty) follow the whole token stream, column count less one, row count
	// less one, then row by row.
	internal class ArrayToken : ConstantToken
	{
		List<object> _values = new List<object>();

		public ArrayToken(C1XLBook b)
			: base(b, 0x60)
		{
			// Add does not change Rows or Columns, and WriteValues writes them as they are set, so
			// they must agree with the number of values added.
			Rows = Columns = 1;
		}

		internal ArrayToken(C1XLBook b, byte ptg, BinaryReader br)
			: base(b, ptg)
		{
			// Only the placeholder bytes are skipped here; ReadValues reads the elements later.
			br.ReadBytes(7);
		}

		public int Rows { get; set; }
		public int Columns { get; set; }

		public override int Length { get { return 8; } }

		public override Token Clone(C1XLBook book)
		{
			var tkn = (ArrayToken)base.Clone(book);
			// A new list keeps additions to the clone out of this token; the elements themselves
			// are shared.
			tkn._values = new List<object>(_values);
			return tkn;
		}

		// One element from its formula text: a quoted string, TRUE/FALSE, an error or a number.
		public void Add(string value)
		{
			// Trimming lets " 1 " parse, and turns whitespace-only text into an empty element.
			value = value.Trim();
			// Requiring more than one character keeps a lone quote from counting as a string; it
			// falls through to double.Parse, which throws FormatException.
			if (value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"')
				_values.Add(value.Substring(1, value.Length - 2).Replace("\"\"", "\""));
			else if (string.Equals(value, "TRUE", StringComparison.OrdinalIgnoreCase))
				_values.Add(true);
			else if (string.Equals(value, "FALSE", StringComparison.OrdinalIgnoreCase))
				_values.Add(false);
			else if (value.StartsWith("#"))
				_values.Add(XLCell.GetErrorValue((byte)XLCell.GetErrorCode(new Exception(value))));
			else if (value.Length == 0)
				_values.Add(null);
			else
				_values.Add(double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture));
		}

		protected override void WriteData(BinaryWriter bw)
		{
			bw.Write(new byte[7]);
		}

		public void ReadValues(BinaryReader br)
		{
			// Bytes 02 then 01 00 give 3 columns and 2 rows, so 6 elements follow, read row by
			// row.
			Columns = br.ReadByte() + 1;
			Rows = br.ReadUInt16() + 1;
			_values.Clear();
			for (int i = Rows * Columns; i > 0; i--)
			{
				byte type = br.ReadByte();
				switch (type)
				{
					case 0x01: _values.Add(br.ReadDouble()); break;
					case 0x02: _values.Add(StringToken.ReadString(br, br.ReadUInt16())); break;
					// Booleans and errors fill an 8-byte slot, one value byte and 7 padding bytes,
					// the same size as a number.
					case 0x04: _values.Add(br.ReadByte() != 0); br.ReadBytes(7); break;
					case 0x10: _values.Add(XLCell.GetErrorValue(br.ReadByte())); br.ReadBytes(7); break;
					// Any other type code counts as empty, and its 8 bytes are skipped.
					default: _values.Add(null); br.ReadBytes(8); break;
				}
			}
		}

		public void WriteValues(BinaryWriter bw)
		{
			bw.Write((byte)(Columns - 1));
			bw.Write((ushort)(Rows - 1));
			foreach (object value in _values)
			{
				if (value is double)
				{
					bw.Write((byte)0x01);
					bw.Write((double)value);
				}
				else if (value is string)
				{
					bw.Write((byte)0x02);
					bw.Write((ushort)((string)value).Length);
					StringToken.WriteString(bw, (string)value);
				}
				else if (value is bool)
				{
					bw.Write((byte)0x04);
					// A long writes the value byte and 7 zero bytes in one little-endian write,
					// filling the 8-byte slot ReadValues expects.
					bw.Write((long)((bool)value ? 1 : 0));
				}
				else if (value is Exception)
				{
					bw.Write((byte)0x10);
					bw.Write((long)XLCell.GetErrorCode((Exception)value));
				}
				else
				{
					// Null and any unrecognised element type are written as empty: type 0 and 8
					// zero bytes.
					bw.Write((byte)0x00);
					bw.Write(0L);
				}
			}
		}

		public override string ToString()
		{
			var sb = new StringBuilder("{");
			for (int i = 0; i < _values.Count; i++)
			{
				if (i > 0)
					sb.Append(i % Columns == 0 ? ';' : ',');
				object value = _values[i];
				if (value is string)
					sb.Append('"').Append(((string)value).Replace("\"", "\"\"")).Append('"');
				else if (value is bool)
					sb.Append((bool)value ? "TRUE" : "FALSE");
				else if (value is double)
					sb.Append(((double)value).ToString(CultureInfo.InvariantCulture));
				else if (value is Exception)
					sb.Append(((Exception)value).Message);
			}
			return sb.Append('}').ToString();
		}
	}
}
