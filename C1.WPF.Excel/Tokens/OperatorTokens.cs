/*
 * Operator and parenthesis tokens of a formula: each subclass fixes only its token id and the text
 * it prints, and ToFormula builds the text from operand strings already formatted by the caller.
 * No parentheses are added around operands. They appear only where a ParenthesesToken wraps its
 * operand, so precedence shows only as the stream records it.
 */
namespace C1.WPF.Excel.Tokens
{
	// Operators of two operands: they print as "left op right".
	internal abstract class BinaryToken : OperationToken
	{
		/// <summary>
		/// The symbol goes between the operands with no added spaces: "A1" and "2" with "+" give
		/// A1+2.
		/// </summary>
		string _symbol;

		protected BinaryToken(C1XLBook book, byte id, string symbol)
			: base(book, id)
		{
			_symbol = symbol;
		}

		public override int OperandCount { get { return 2; } }

		public override string ToFormula(params string[] args)
		{
			// With fewer than two operands, string.Join prints what there is: one operand alone,
			// or an empty string for none.
			return args.Length < 2 ? string.Join(_symbol, args) : args[0] + _symbol + args[1];
		}
	}

	internal class AdditionToken : BinaryToken
	{
		public AdditionToken(C1XLBook b) : base(b, 0x03, "+") { }
	}

	internal class SubtractionToken : BinaryToken
	{
		public SubtractionToken(C1XLBook b) : base(b, 0x04, "-") { }
	}

	internal class MultiplicationToken : BinaryToken
	{
		public MultiplicationToken(C1XLBook b) : base(b, 0x05, "*") { }
	}

	internal class DivisionToken : BinaryToken
	{
		public DivisionToken(C1XLBook b) : base(b, 0x06, "/") { }
	}

	internal class ExponentiationToken : BinaryToken
	{
		public ExponentiationToken(C1XLBook b) : base(b, 0x07, "^") { }
	}

	internal class ConcatenationToken : BinaryToken
	{
		public ConcatenationToken(C1XLBook b) : base(b, 0x08, "&") { }
	}

	internal class LessToken : BinaryToken
	{
		public LessToken(C1XLBook b) : base(b, 0x09, "<") { }
	}

	internal class LessEqualToken : BinaryToken
	{
		public LessEqualToken(C1XLBook b) : base(b, 0x0A, "<=") { }
	}

	internal class EqualToken : BinaryToken
	{
		public EqualToken(C1XLBook b) : base(b, 0x0B, "=") { }
	}

	internal class GreaterEqualToken : BinaryToken
	{
		public GreaterEqualToken(C1XLBook b) : base(b, 0x0C, ">=") { }
	}

	internal class GreaterToken : BinaryToken
	{
		public GreaterToken(C1XLBook b) : base(b, 0x0D, ">") { }
	}

	internal class NotEqualToken : BinaryToken
	{
		public NotEqualToken(C1XLBook b) : base(b, 0x0E, "<>") { }
	}

	internal class IntersectionToken : BinaryToken
	{
		/// <summary>
		/// The symbol itself is a space, so A1:B2 and B1:C5 print as A1:B2 B1:C5.
		/// </summary>
		public IntersectionToken(C1XLBook b) : base(b, 0x0F, " ") { }
	}

	internal class UnionToken : BinaryToken
	{
		/// <summary>
		/// Operands print joined by a comma, as in A1,C3.
		/// </summary>
		public UnionToken(C1XLBook b) : base(b, 0x10, ",") { }
	}

	internal class RangeToken : BinaryToken
	{
		/// <summary>
		/// Two operands A1 and B2 print as A1:B2.
		/// </summary>
		public RangeToken(C1XLBook b) : base(b, 0x11, ":") { }
	}

	// Operators of one operand: prefix or suffix text.
	internal abstract class UnaryToken : OperationToken
	{
		/// <summary>
		/// Each subclass sets one of these and passes null for the other.
		/// </summary>
		string _prefix, _suffix;

		protected UnaryToken(C1XLBook book, byte id, string prefix, string suffix)
			: base(book, id)
		{
			_prefix = prefix;
			_suffix = suffix;
		}

		public override int OperandCount { get { return 1; } }

		public override string ToFormula(params string[] args)
		{
			// C# concatenation treats a null prefix or suffix as empty: PercentToken on "50" gives
			// 50%, UnaryMinusToken on "A1" gives -A1, and no operand leaves just the sign.
			return _prefix + (args.Length > 0 ? args[0] : string.Empty) + _suffix;
		}
	}

	internal class UnaryPlusToken : UnaryToken
	{
		public UnaryPlusToken(C1XLBook b) : base(b, 0x12, "+", null) { }
	}

	internal class UnaryMinusToken : UnaryToken
	{
		public UnaryMinusToken(C1XLBook b) : base(b, 0x13, "-", null) { }
	}

	internal class PercentToken : UnaryToken
	{
		public PercentToken(C1XLBook b) : base(b, 0x14, null, "%") { }
	}

	// tParen: the operand in parentheses.
	internal class ParenthesesToken : ControlToken
	{
		public ParenthesesToken(C1XLBook b) : base(b, 0x15) { }

		public override int OperandCount { get { return 1; } }

		public override string ToFormula(params string[] args)
		{
			// A missing operand prints as "()".
			return "(" + (args.Length > 0 ? args[0] : string.Empty) + ")";
		}
	}
}
