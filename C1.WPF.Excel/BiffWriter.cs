using System;
using System.Collections.Generic;
using System.IO;

namespace C1.WPF.Excel
{
	// Writes a BIFF8 stream record by record: Open starts a record, the Write methods append
	// little-endian data and Close writes it with its id and length. Data past 8224 bytes goes on
	// in CONTINUE records; a value is never split, and a string split across records repeats its
	// option flags at the start of the CONTINUE record.
	internal class BiffWriter
	{
		const int MaxData = 8224;
		BinaryWriter _bw;
		BiffCode _code;
		// data of the current record: the first part and one per CONTINUE record
		List<MemoryStream> _parts = new List<MemoryStream>();

		internal BiffWriter(Stream stream)
		{
			_bw = new BinaryWriter(stream);
		}

		MemoryStream Part { get { return _parts[_parts.Count - 1]; } }

		public void Open(BiffCode code)
		{
			_code = code;
			_parts.Clear();
			_parts.Add(new MemoryStream());
		}

		// Starts a CONTINUE record unless count more bytes fit in the current one.
		void Room(int count)
		{
			if (Part.Length + count > MaxData)
				_parts.Add(new MemoryStream());
		}

		void Put(byte[] bytes)
		{
			Room(bytes.Length);
			Part.Write(bytes, 0, bytes.Length);
		}

		public void Write(byte value) { Room(1); Part.WriteByte(value); }
		public void Write(short value) { Put(BitConverter.GetBytes(value)); }
		public void Write(ushort value) { Put(BitConverter.GetBytes(value)); }
		public void Write(int value) { Put(BitConverter.GetBytes(value)); }
		public void Write(double value) { Put(BitConverter.GetBytes(value)); }

		// Raw bytes, split across records wherever needed.
		public void Write(byte[] bytes)
		{
			for (int done = 0; done < bytes.Length; )
			{
				Room(1);
				int n = (int)Math.Min(bytes.Length - done, MaxData - Part.Length);
				Part.Write(bytes, done, n);
				done += n;
			}
		}

		// A BIFF8 unicode string: character count (16 bits, or 8 if shortCount), option flags
		// and the characters, 1 byte each if all fit in Latin-1, else 2.
		public void WriteString(string text, bool shortCount)
		{
			text = text ?? string.Empty;
			bool wide = false;
			foreach (char c in text)
				wide |= c > 0xff;
			Room(shortCount ? 2 : 3);
			if (shortCount)
				Part.WriteByte((byte)text.Length);
			else
				Part.Write(BitConverter.GetBytes((ushort)text.Length), 0, 2);
			Part.WriteByte((byte)(wide ? 1 : 0));
			int size = wide ? 2 : 1;
			foreach (char c in text)
			{
				if (Part.Length + size > MaxData)
				{
					_parts.Add(new MemoryStream());
					Part.WriteByte((byte)(wide ? 1 : 0));
				}
				if (wide)
					Part.Write(BitConverter.GetBytes(c), 0, 2);
				else
					Part.WriteByte((byte)c);
			}
		}

		public void Close()
		{
			for (int i = 0; i < _parts.Count; i++)
			{
				_bw.Write((ushort)(i == 0 ? _code : BiffCode.CONTINUE));
				_bw.Write((ushort)_parts[i].Length);
				_bw.Write(_parts[i].GetBuffer(), 0, (int)_parts[i].Length);
			}
			_bw.Flush();
			_parts.Clear();
		}
	}
}
