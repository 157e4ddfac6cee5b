/*
 * Turns function calls into BIFF8 tFunc and tFuncVar tokens and back, and carries the tAttr
 * control token. FunctionToken resolves its function type through FuncItem, takes its parameter
 * class from the item's return class, and prints the call from operand texts the caller supplies.
 * The fixed form gets its argument count from the item, while the variable form stores it.
 * Constructors from formula text reject unknown names through Known, but constructors from a
 * BinaryReader take any id and leave Item null. AttributeToken keeps a jump table only for CHOOSE
 * and otherwise holds a value or space counts.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace C1.WPF.Excel.Tokens
{
	// tFunc and tFuncVar: a built-in function by its id in the function table; an add-in
	// function (EXTERNAL) takes its name from its first operand, a tNameX.
	internal abstract class FunctionToken : OperationToken
	{
		FuncItemType _type;

		protected FunctionToken(C1XLBook b, byte id, FuncItemType type)
			: base(b, id)
		{
			_type = type;
			Item = GetItem(type);
			// An id with no table entry leaves Item null, and the token then counts as a value.
			ParamClass = Item != null ? Item.ReturnClass : ParamClassType.Value;
		}

		public FuncItem Item { get; private set; }
		public bool IsSpecial { get { return _type == FuncItemType.IF; } }
		public bool IsExternal { get { return _type == FuncItemType.EXTERNAL; } }
		public bool IsOffset { get { return _type == FuncItemType.OFFSET; } }
		public bool IsIndirect { get { return _type == FuncItemType.INDIRECT; } }
		public override bool IsBaseToken { get { return false; } }

		public static FuncItemType LookupIndex(string name)
		{
			return FuncItem.Lookup(name);
		}

		public static FuncItem GetItem(FuncItemType type)
		{
			return FuncItem.Get(type);
		}

		protected static FuncItemType Known(string name)
		{
			var type = LookupIndex(name);
			if (type == FuncItemType.UNKNOWN)
				throw new FormatException(C1XLBook.GetString("Unknown function: ") + name);
			return type;
		}

		protected void WriteIndex(BinaryWriter bw)
		{
			// Only the function type is written, as 16 bits; the reading constructors clear bit 15
			// when they read it back.
			bw.Write((ushort)_type);
		}

		public override string ToFormula(params string[] args)
		{
			// The add-in's name is the first operand text: operands "MYFN", "A1" and "2" print as
			// MYFN(A1,2).
			if (IsExternal && args.Length > 0)
				return args[0] + "(" + string.Join(",", args, 1, args.Length - 1) + ")";
			// A type without an item prints as #NAME?(A1,2), keeping its operands.
			return (Item != null ? Item.Name : "#NAME?") + "(" + string.Join(",", args) + ")";
		}
	}

	// tFunc: a function with a fixed number of arguments.
	internal class FunctionFixedToken : FunctionToken
	{
		public FunctionFixedToken(C1XLBook b, string name)
			: base(b, 0x21, Known(name))
		{
		}

		internal FunctionFixedToken(C1XLBook b, BinaryReader br)
			: base(b, 0x21, (FuncItemType)(br.ReadUInt16() & 0x7fff))
		{
		}

		/// <summary>
		/// An unknown id takes no operands.
		/// </summary>
		public override int OperandCount { get { return Item != null ? Item.ArgumentCount : 0; } }
		public override int Length { get { return 3; } }

		protected override void WriteData(BinaryWriter bw)
		{
			WriteIndex(bw);
		}
	}

	// tFuncVar: a function with the number of arguments given in the token.
	internal class FunctionVariableToken : FunctionToken
	{
		int _count;

		public FunctionVariableToken(C1XLBook b, string name, int count)
			: base(b, 0x22, Known(name))
		{
			_count = count;
		}

		internal FunctionVariableToken(C1XLBook b, BinaryReader br)
			: this(b, br.ReadByte() & 0x7f, (FuncItemType)(br.ReadUInt16() & 0x7fff))
		{
		}

		FunctionVariableToken(C1XLBook b, int count, FuncItemType type)
			: base(b, 0x22, type)
		{
			_count = count;
		}

		public override int OperandCount { get { return _count; } }
		public override int Length { get { return 4; } }

		protected override void WriteData(BinaryWriter bw)
		{
			// The count comes before the index, the order the reading constructor expects.
			bw.Write((byte)_count);
			WriteIndex(bw);
		}
	}

	// tAttr: IF and CHOOSE jumps, skips, SUM of one argument, volatile marks and spaces.
	// A CHOOSE token holds a jump table of Value + 1 offsets counted from the table's start;
	// Cases are the tokens found at those offsets while reading.
	internal class AttributeToken : ControlToken
	{
		public AttributeToken(C1XLBook b, TokenAttributes options, int value)
			: base(b, 0x19)
		{
			Options = options;
			Value = value;
			// This needs an exact match; the reading constructor instead tests the CHOOSE bit and
			// makes the lists itself.
			if (options == TokenAttributes.OptimizedChoose)
			{
				Offsets = new List<int>();
				Cases = new List<Token>();
			}
		}

		public AttributeToken(C1XLBook b, SpacesType type, int count)
			: base(b, 0x19)
		{
			Options = TokenAttributes.Space;
			SpacesType = type;
			Spaces = count;
		}

		internal AttributeToken(C1XLBook b, BinaryReader br)
			: this(b, (TokenAttributes)br.ReadByte(), 0)
		{
			if ((Options & TokenAttributes.OptimizedChoose) != 0)
			{
				Value = br.ReadUInt16();
				Offsets = new List<int>();
				Cases = new List<Token>();
				for (int i = 0; i <= Value; i++)
					Offsets.Add(br.ReadUInt16());
			}
			else if ((Options & TokenAttributes.Space) != 0)
			{
				// Space attributes hold a type byte and a count byte instead of a 16-bit value.
				SpacesType = (SpacesType)br.ReadByte();
				Spaces = br.ReadByte();
			}
			else
				Value = br.ReadUInt16();
		}

		public TokenAttributes Options { get; private set; }
		public SpacesType SpacesType { get; private set; }
		public int Spaces { get; set; }
		public int Value { get; set; }
		public List<int> Offsets { get; private set; }
		public List<Token> Cases { get; private set; }

		/// <summary>
		/// A CHOOSE with Value 2 takes 4 + 2 * 3 = 10 bytes; any other attribute takes the option
		/// byte, two data bytes and one more.
		/// </summary>
		public override int Length { get { return Offsets != null ? 4 + 2 * (Value + 1) : 4; } }

		public override int OperandCount
		{
			// Only the SUM bit makes the token consume an operand.
			get { return (Options & TokenAttributes.SingleAttributeSum) != 0 ? 1 : 0; }
		}

		// SUM of its operand; an IF attribute hands on the IF function's text.
		public override string ToFormula(params string[] args)
		{
			if (args.Length == 0)
				return null;
			if ((Options & TokenAttributes.SingleAttributeSum) != 0)
				return "SUM(" + args[0] + ")";
			// The IF attribute must match exactly; any other option returns null.
			return Options == TokenAttributes.OptimizedIf ? args[0] : null;
		}

		public override Token Clone(C1XLBook book)
		{
			var tkn = (AttributeToken)base.Clone(book);
			if (Offsets != null)
			{
				tkn.Offsets = new List<int>(Offsets);
				// Both lists are new, but the Case tokens are shared with this token.
				tkn.Cases = new List<Token>(Cases);
			}
			return tkn;
		}

		protected override void WriteData(BinaryWriter bw)
		{
			bw.Write((byte)Options);
			if (Offsets != null)
			{
				bw.Write((ushort)Value);
				for (int i = 0; i <= Value; i++)
					bw.Write((ushort)(i < Offsets.Count ? Offsets[i] : 0));
			}
			else if ((Options & TokenAttributes.Space) != 0)
			{
				bw.Write((byte)SpacesType);
				// The cast keeps only the low byte of Spaces.
				bw.Write((byte)Spaces);
			}
			else
				bw.Write((ushort)Value);
		}
	}
}
