/*
 * Checks the BIFF record writer and reader against each other and against the raw bytes they
 * produce. This includes how long records and strings are split into CONTINUE records, and how
 * column letters, indices and A1 references convert.
 */
using System;
using System.IO;
using System.Text;
using C1.WPF.Excel;
using Xunit;

namespace FreeDocumentViewer.Tests
{
	// The workbook library's paths that touch no WPF type: the BIFF record reader and writer and
	// the A1 cell references of .xlsx parts. (Books, styles and fonts hold WPF colors, so saving
	// and loading a book cannot run here.)
	public class ExcelBookTests
	{
		/// <summary>
		/// Runs the writes on a fresh stream and rewinds it, so a BiffReader built on the result
		/// starts at the first record header.
		/// </summary>
		static MemoryStream Records(Action<BiffWriter> write)
		{
			var ms = new MemoryStream();
			write(new BiffWriter(ms));
			ms.Position = 0;
			return ms;
		}

		[Fact]
		public void RecordsReadBackInOrderWithPeekAndEnd()
		{
			var ms = Records(w =>
			{
				w.Open(BiffCode.XF);
				w.Write((byte)7);
				w.Write((short)-2);
				w.Write(0x12345678);
				w.Write(1.25);
				w.WriteString("Hé", false);
				w.Close();
				w.Open(BiffCode.EOF);
				w.Close();
			});
			// Each record starts with its code and a 16-bit data size, little-endian. The numbers
			// take 1 + 2 + 4 + 8 = 15 bytes, and the string takes the other 5 of size 20.
			Assert.Equal(new byte[] { 0xE0, 0, 20, 0, 7, 0xFE, 0xFF, 0x78, 0x56, 0x34, 0x12 }, ms.ToArray()[..11]);
			var r = new BiffReader(ms);
			Assert.Equal(BiffCode.XF, r.PeekCode());
			Assert.True(r.Read());
			Assert.Equal(BiffCode.XF, r.Code);
			Assert.Equal(20, r.Size);
			Assert.Equal(7, r.ReadByte());
			Assert.Equal(-2, r.ReadInt16());
			Assert.Equal(0x12345678, r.ReadInt32());
			Assert.Equal(1.25, r.ReadDouble());
			Assert.Equal("Hé", r.ReadString());
			// Reads stop at the end of the current record, even though the stream goes on.
			Assert.Throws<EndOfStreamException>(() => r.ReadByte());
			Assert.Equal(BiffCode.EOF, r.PeekCode());
			Assert.True(r.Read());
			Assert.Equal(0, r.Size);
			// Read returns false once no record header is left.
			Assert.False(r.Read());
		}

		[Fact]
		public void LongRecordsGoOnInContinueRecordsAndReadJoined()
		{
			var data = new byte[9000];
			for (int i = 0; i < data.Length; i++)
				data[i] = (byte)i;
			var ms = Records(w => { w.Open(BiffCode.XF); w.Write(data); w.Close(); });
			var raw = ms.ToArray();
			Assert.Equal(9000 + 8, raw.Length);
			// Data beyond 8224 bytes goes into a CONTINUE record, so the 9000 bytes split as 8224
			// + 776 under two 4-byte headers. The reader joins them back into Size 9000.
			Assert.Equal(8224, BitConverter.ToUInt16(raw, 2));
			Assert.Equal((ushort)BiffCode.CONTINUE, BitConverter.ToUInt16(raw, 4 + 8224));
			Assert.Equal(776, BitConverter.ToUInt16(raw, 6 + 8224));
			var r = new BiffReader(ms);
			Assert.True(r.Read());
			Assert.Equal(9000, r.Size);
			Assert.Equal(data, r.ReadBytes(9000));
			Assert.False(r.Read());
		}

		[Fact]
		public void StringsSplitAcrossContinueRecordsRepeatTheirOptionFlags()
		{
			string wide = new string('Ω', 20), narrow = new string('x', 30);
			var ms = Records(w =>
			{
				w.Open(BiffCode.XF);
				w.Write(new byte[8200]);
				w.WriteString(wide, false);
				w.Write(new byte[8190]);
				w.WriteString(narrow, true);
				w.Close();
			});
			var raw = ms.ToArray();
			// 10 wide characters fit in the first record; the CONTINUE record starts with the flags
			Assert.Equal(8200 + 3 + 20, BitConverter.ToUInt16(raw, 2));
			// After the 8200 bytes, 24 are left for the 3-byte header and 10 two-byte characters.
			// The first record ends at 8223 rather than splitting a character.
			Assert.Equal((ushort)BiffCode.CONTINUE, BitConverter.ToUInt16(raw, 4 + 8223));
			Assert.Equal(1, raw[8 + 8223]);
			// the narrow string is split too: three records, each split adding its flags byte
			Assert.Equal(3 * 4 + 8200 + 3 + 40 + 1 + 8190 + 2 + 30 + 1, raw.Length);
			var r = new BiffReader(ms);
			Assert.True(r.Read());
			r.Position = 8200;
			Assert.Equal(wide, r.ReadString());
			r.ReadBytes(8190);
			Assert.Equal(narrow, r.ReadString(r.ReadByte()));
			// Position ends at Size, so both split strings were read back whole, up to the end of
			// the joined record.
			Assert.Equal(r.Size, r.Position);
		}

		[Fact]
		public void CellReferencesConvertBetweenLettersAndIndices()
		{
			Assert.Equal("A", XlsxWriter.ColumnName(0));
			Assert.Equal("Z", XlsxWriter.ColumnName(25));
			Assert.Equal("AA", XlsxWriter.ColumnName(26));
			Assert.Equal("XFD", XlsxWriter.ColumnName(16383));
			int row, col;
			// Letters count in base 26 from A = 1, and both parts come back zero-based: AB is 1 ×
			// 26 + 2 − 1 = 27, and row 12 becomes 11.
			Assert.True(XlsxReader.ParseReference("AB12", out row, out col));
			Assert.Equal(11, row);
			Assert.Equal(27, col);
			Assert.True(XlsxReader.ParseReference("XFD1048576", out row, out col));
			Assert.Equal(16383, col);
			// A reference needs column letters and a row number of at least 1.
			Assert.False(XlsxReader.ParseReference("12", out row, out col));
			Assert.False(XlsxReader.ParseReference("A0", out row, out col));
		}
	}
}
