using System;

namespace C1.WPF.Excel
{
	/// <summary>
	/// File formats a <see cref="C1XLBook"/> is saved in and loaded from.
	/// </summary>
	public enum XLFileFormat
	{
		/// <summary>Excel 97-2003 binary file (.xls, BIFF8).</summary>
		Biff8,
		/// <summary>Office Open XML spreadsheet (.xlsx).</summary>
		OpenXml,
	}

	/// <summary>
	/// Line styles of cell borders (BIFF8 codes).
	/// </summary>
	public enum XLLineStyleEnum
	{
		None = 0,
		Thin = 1,
		Medium = 2,
		Dashed = 3,
		Dotted = 4,
		Thick = 5,
		Double = 6,
		Hair = 7,
		MediumDashed = 8,
		ThinDashDotted = 9,
		MediumDashDotted = 10,
		ThinDashDotDotted = 11,
		MediumDashDotDotted = 12,
		SlantedMediumDashDotted = 13,
	}

	/// <summary>
	/// Horizontal alignment of cell content (BIFF8 codes).
	/// </summary>
	public enum XLAlignHorzEnum
	{
		General = 0,
		Left = 1,
		Center = 2,
		Right = 3,
		Fill = 4,
		Justify = 5,
		Selection = 6,
		Undefined = 8,
	}

	/// <summary>
	/// Vertical alignment of cell content (BIFF8 codes).
	/// </summary>
	public enum XLAlignVertEnum
	{
		Top = 0,
		Center = 1,
		Bottom = 2,
		Justify = 3,
		Undefined = 4,
	}

	/// <summary>
	/// Background fill patterns (BIFF8 codes).
	/// </summary>
	public enum XLPatternEnum
	{
		None = 0,
		Solid = 1,
	}

	/// <summary>
	/// Diagonal lines drawn in a cell.
	/// </summary>
	[Flags]
	public enum XLDiagonalFlags
	{
		Empty = 0,
		Backward = 1,
		Forward = 2,
	}

	/// <summary>
	/// How a picture is sized inside its cell.
	/// </summary>
	public enum ImageScaling
	{
		/// <summary>Fits the picture inside the cell, keeping its aspect ratio.</summary>
		AspectFit,
	}

	// XF "attributes used" bits (bits 2 to 7 of the XF record's used byte).
	[Flags]
	internal enum AttributeFlags : byte
	{
		Format = 4,
		Font = 8,
		Align = 16,
		Border = 32,
		Background = 64,
		Protection = 128,
	}
}
