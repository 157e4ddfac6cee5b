using System;
using System.Collections.Generic;

namespace C1.WPF.Excel
{
	public partial class XLSheet
	{
		// formulas read from SHRFMLA/ARRAY records and from TABLE records, by their first cell
		internal FormulaCollection _sharedFormulas = new FormulaCollection();
		internal FormulaCollection _tableFormulas = new FormulaCollection();
	}

	public partial class XLCell
	{
		// BIFF8 error codes and their texts
		static readonly byte[] _errorCodes = { 0x00, 0x07, 0x0F, 0x17, 0x1D, 0x24, 0x2A };
		static readonly string[] _errorTexts = { "#NULL!", "#DIV/0!", "#VALUE!", "#REF!", "#NAME?", "#NUM!", "#N/A" };

		// The value of an error cell: an exception whose message is the error text, e.g. "#DIV/0!".
		internal static Exception GetErrorValue(byte code)
		{
			int i = Array.IndexOf(_errorCodes, code);
			return new Exception(i < 0 ? "#N/A" : _errorTexts[i]);
		}

		// The BIFF8 code of an error whose message is its text, with or without '#' and the
		// closing '!' or '?'; throws for other texts.
		internal static short GetErrorCode(Exception error)
		{
			string text = error.Message.Trim().TrimStart('#').TrimEnd('!', '?');
			for (int i = 0; i < _errorTexts.Length; i++)
				if (string.Equals(_errorTexts[i].TrimStart('#').TrimEnd('!', '?'), text, StringComparison.OrdinalIgnoreCase))
					return _errorCodes[i];
			throw new FormatException(C1XLBook.GetString("Unknown error value: ") + error.Message);
		}
	}

	// Formulas of a sheet that other cells point to (shared, array and table formulas).
	internal class FormulaCollection : List<BiffFormula>
	{
		// Position of the formula whose range holds the cell, or -1.
		public int IndexOf(int row, int col)
		{
			return FindIndex(f => f.SharedArea != null && f.SharedArea.Contains(row, col));
		}
	}
}
