using System;
using System.Collections.Generic;
using System.IO;

namespace C1.WPF.Excel.Tokens
{
	// A parsed-expression token (ptg) of a BIFF8 formula. Each token reads, writes and prints itself;
	// a formula is a stack of tokens in reverse Polish order.
	internal abstract class Token
	{
		protected C1XLBook _book;
		// ptg id; for tokens with an operand class, its reference-class form (0x20 to 0x3F)
		protected byte _id;
		List<Token> _children = new List<Token>();

		protected Token(C1XLBook book, byte id)
		{
			_book = book;
			_id = id;
		}

		// Bytes written, the ptg id included.
		public virtual int Length { get { return 1; } }

		// Number of tokens below this one in the stack that belong to it.
		public int NumTokens
		{
			get
			{
				int count = 0;
				foreach (Token child in _children)
					count += 1 + child.NumTokens;
				return count;
			}
		}

		public ParamClassType ParamClass { get; set; }

		// Operand tokens (the tops of their sub-expressions) gathered by the parser.
		public List<Token> Children { get { return _children; } }

		// True for tokens without an operand class, which the class rules leave alone.
		public virtual bool IsBaseToken { get { return true; } }

		public virtual Token Clone(C1XLBook book)
		{
			var tkn = (Token)MemberwiseClone();
			tkn._book = book;
			tkn._children = new List<Token>(_children);
			return tkn;
		}

		public void Write(BinaryWriter bw)
		{
			bw.Write(IsBaseToken ? _id : (byte)((_id & 0x1f) | (int)ParamClass));
			WriteData(bw);
		}

		protected virtual void WriteData(BinaryWriter bw)
		{
		}

		// Sheet name as a 3-D reference prints it (quoted when needed), and its position.
		internal string SheetName(int sheet)
		{
			if (sheet < 0 || sheet >= _book.Sheets.Count)
				return "#REF";
			string name = _book.Sheets[sheet].Name;
			foreach (char c in name)
				if (!char.IsLetterOrDigit(c) && c != '_' && c != '.')
					return "'" + name.Replace("'", "''") + "'";
			return name;
		}

		internal int SheetIndex(string name)
		{
			for (int i = 0; i < _book.Sheets.Count; i++)
				if (string.Equals(_book.Sheets[i].Name, name, StringComparison.OrdinalIgnoreCase))
					return i;
			throw new FormatException(C1XLBook.GetString("Unknown sheet: ") + name);
		}

		// Reads one token; throws on ids that are not BIFF8 formula tokens.
		public static Token Create(BinaryReader br, C1XLBook book)
		{
			byte ptg = br.ReadByte();
			if (ptg >= 0x20)
			{
				byte id = (byte)(0x20 | (ptg & 0x1f));
				Token tkn;
				switch (id)
				{
					case 0x20: tkn = new ArrayToken(book, ptg, br); break;
					case 0x21: tkn = new FunctionFixedToken(book, br); break;
					case 0x22: tkn = new FunctionVariableToken(book, br); break;
					case 0x23: tkn = new NameToken(book, br); break;
					case 0x24:
					case 0x2A: tkn = new ReferenceToken(book, id, br); break;
					case 0x25:
					case 0x2B: tkn = new AreaToken(book, id, br); break;
					case 0x26:
					case 0x27:
					case 0x28: tkn = new MemoryAreaToken(book, id, br); break;
					case 0x29: tkn = new MemoryFunctionToken(book, br.ReadUInt16()); break;
					case 0x2C: tkn = new ReferenceNToken(book, br); break;
					case 0x2D: tkn = new AreaNToken(book, br); break;
					case 0x39: tkn = new ExternalNameToken(book, br); break;
					case 0x3A:
					case 0x3C: tkn = new Reference3DToken(book, id, br); break;
					case 0x3B:
					case 0x3D: tkn = new Area3DToken(book, id, br); break;
					default:
						throw new NotSupportedException(string.Format(C1XLBook.GetString("Formula token 0x{0:X2} is not supported."), ptg));
				}
				tkn.ParamClass = (ParamClassType)(ptg & 0x60);
				return tkn;
			}
			switch (ptg)
			{
				case 0x01: return new ExpressionToken(book, br);
				case 0x02: return new TableToken(book, br);
				case 0x03: return new AdditionToken(book);
				case 0x04: return new SubtractionToken(book);
				case 0x05: return new MultiplicationToken(book);
				case 0x06: return new DivisionToken(book);
				case 0x07: return new ExponentiationToken(book);
				case 0x08: return new ConcatenationToken(book);
				case 0x09: return new LessToken(book);
				case 0x0A: return new LessEqualToken(book);
				case 0x0B: return new EqualToken(book);
				case 0x0C: return new GreaterEqualToken(book);
				case 0x0D: return new GreaterToken(book);
				case 0x0E: return new NotEqualToken(book);
				case 0x0F: return new IntersectionToken(book);
				case 0x10: return new UnionToken(book);
				case 0x11: return new RangeToken(book);
				case 0x12: return new UnaryPlusToken(book);
				case 0x13: return new UnaryMinusToken(book);
				case 0x14: return new PercentToken(book);
				case 0x15: return new ParenthesesToken(book);
				case 0x16: return new MissingArgumentToken(book);
				case 0x17: return new StringToken(book, br);
				case 0x19: return new AttributeToken(book, br);
				case 0x1C: return new ErrorToken(book, br.ReadByte());
				case 0x1D: return new BooleanToken(book, br.ReadByte() != 0);
				case 0x1E: return new IntegerToken(book, br.ReadUInt16());
				case 0x1F: return new NumberToken(book, br.ReadDouble());
			}
			throw new NotSupportedException(string.Format(C1XLBook.GetString("Formula token 0x{0:X2} is not supported."), ptg));
		}
	}

	// Operators, functions and control tokens: they take operands off the stack of texts.
	internal abstract class OperationToken : Token
	{
		protected OperationToken(C1XLBook book, byte id)
			: base(book, id)
		{
		}

		// Operands taken; a negative count takes all.
		public abstract int OperandCount { get; }

		// The text of the operation applied to its operands' texts (null when it prints nothing).
		public abstract string ToFormula(params string[] args);
	}

	// Literal operands.
	internal abstract class ConstantToken : Token
	{
		protected ConstantToken(C1XLBook book, byte id)
			: base(book, id)
		{
		}
	}

	// Tokens that steer evaluation: parentheses and attributes.
	internal abstract class ControlToken : OperationToken
	{
		protected ControlToken(C1XLBook book, byte id)
			: base(book, id)
		{
		}
	}
}
