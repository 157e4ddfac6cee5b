using System;
using System.IO;
using C1.WPF.Excel;
using Xunit;

namespace FreeDocumentViewer.Tests
{
	// Formula text to BIFF8 tokens and back through BiffFormula. A book holds WPF colors, so these
	// formulas have no owner: they use no single-cell references or names, which the parser looks
	// up in the book (and saving a book as .xls cannot run here).
	public class ExcelFormulaTests
	{
		static byte[] Tokens(string text)
		{
			var formula = new BiffFormula((object)null);
			formula.Text = text;
			return formula.Data;
		}

		static string Text(byte[] data)
		{
			using (var br = new BinaryReader(new MemoryStream(data, 2, data.Length - 2)))
				return BiffFormula.ToString(BiffFormula.Parse(br, null, data[0] + data[1] * 256));
		}

		[Theory]
		[InlineData("SUM(A1:B2)*2")]
		[InlineData("MAX(A1:B2,3.5,-4)")]
		[InlineData("\"say \"\"hi\"\"\"&\"!\"")]
		[InlineData("IF(1>0,#DIV/0!,#N/A)")]
		[InlineData("CHOOSE(2,1+1,\"b\",SUM(B1:B2))")]
		[InlineData("1+SUM(A1:B2)%")]
		[InlineData("SUM({1,2;3,4})")]
		[InlineData("-MAX(A1:B2,1+1)*-(2-3)")]
		[InlineData("SUM(A1:B2 B1:C3)")]
		[InlineData("MAX(1,SUM(A1:B2),3)")]
		[InlineData("IF(1,2,SUM(A1:B2))+1")]
		public void FormulaTextSurvivesTokensAndBack(string text)
		{
			Assert.Equal(text, Text(Tokens(text)));
		}

		[Fact]
		public void TokensAreBiff8Ptgs()
		{
			// tArea (reference class), tAttrSum, tInt 2, tMul
			Assert.Equal(new byte[] { 17, 0, 0x25, 0, 0, 1, 0, 0, 0xC0, 1, 0xC0, 0x19, 0x10, 0, 0, 0x1E, 2, 0, 0x05 },
				Tokens("SUM(A1:B2)*2"));
			// tFuncVar (value class) with 3 arguments of MAX (7)
			byte[] max = Tokens("MAX(A1:B2,3.5,-4)");
			Assert.Equal(new byte[] { 0x42, 3, 7, 0 }, max[^4..]);
			// tAttrChoose with 2 choices: jump table from its start to each choice and to tFuncVar CHOOSE
			byte[] choose = Tokens("CHOOSE(2,1+1,\"b\")");
			Assert.Equal(new byte[] { 0x1E, 2, 0, 0x19, 0x04, 2, 0, 6, 0, 17, 0, 25, 0 }, choose[2..15]);
			Assert.Equal(new byte[] { 0x19, 0x08, 3, 0, 0x42, 3, 100, 0 }, choose[^8..]);
			// a missing argument leaves the operand classes of the formula as they are: IF stays tFuncVarV
			Assert.Equal(new byte[] { 0x42, 3, 1, 0 }, Tokens("IF(1,2,3)+MAX(1,,2)")[23..27]);
			// array constant: 2 columns, 2 rows after the tokens
			byte[] array = Tokens("{1,2;3,4}");
			Assert.Equal(new byte[] { 1, 1, 0 }, array[10..13]);
		}

		[Fact]
		public void NumbersWithExponentsAreNumbers()
		{
			Assert.Equal("0.0025+1000+50", Text(Tokens("2.5E-3+1E3+.5e2")));
		}

		[Theory]
		[InlineData("SUM(A1:)")]
		[InlineData("[Book1]Sheet1!A1:B2")]
		[InlineData("#FOO!")]
		public void BadFormulasAreRefused(string text)
		{
			Assert.ThrowsAny<Exception>(() => Tokens(text));
		}
	}
}
