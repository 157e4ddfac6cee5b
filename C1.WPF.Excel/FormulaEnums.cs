using System;

namespace C1.WPF.Excel
{
	// FORMULA record options (grbit in the low bits), the library's shared/array marks, and the
	// TABLE record options shifted 16 bits up.
	[Flags]
	internal enum FormulaFlags
	{
		AlwaysCalc = 1,
		PartShared = 8,
		ArrayShared = 0x100,
		DT2D = 0x80000,
	}

	// Where a formula stands; selects the operand classes of its tokens.
	internal enum FormulaType
	{
		Cell,
		Shared,
		Array,
		ReArray,
		Table,
		NamedRange,
		DataValidation,
	}

	// Operand class of a token: the class bits of its ptg id.
	internal enum ParamClassType
	{
		None = 0,
		Ref = 0x20,
		Value = 0x40,
		Array = 0x60,
	}

	// Kinds of tAttrSpace (0xff: none).
	internal enum SpacesType : byte
	{
		Before = 0,
		CrBefore = 1,
		BeforeOpenParen = 2,
		CrBeforeOpenParen = 3,
		BeforeCloseParen = 4,
		CrBeforeCloseParen = 5,
		AfterEquality = 6,
	}

	// tAttr option bits (1, volatile, is only read).
	[Flags]
	internal enum TokenAttributes : byte
	{
		OptimizedIf = 2,
		OptimizedChoose = 4,
		Skip = 8,
		SingleAttributeSum = 16,
		Goto = 32,
		Space = 64,
	}
}
