using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace C1.WPF.Excel
{
	// Reads a BIFF8 stream record by record. Each record is a little-endian id and length
	// followed by its data; the data of CONTINUE records that follow a record is joined to it.
	// Position and Size are offsets within the current record's (joined) data.
	internal class BiffReader
	{
		BinaryReader _br;
		byte[] _data = new byte[0];
		int _size;
		int _pos;
		// offsets in _data where a CONTINUE record's data starts
		List<int> _continues = new List<int>();

		internal BiffReader(Stream stream)
		{
			_br = new BinaryReader(stream);
		}

		public BiffCode Code { get; private set; }
		public long Size { get { return _size; } }
		public long Position
		{
			get { return _pos; }
			set { _pos = (int)value; }
		}

		// Id of the next record without reading it; 0 at the end of the stream.
		public BiffCode PeekCode()
		{
			var s = _br.BaseStream;
			if (s.Length - s.Position < 4)
				return 0;
			var code = (BiffCode)_br.ReadUInt16();
			s.Position -= 2;
			return code;
		}

		// Moves to the next record; false at the end of the stream.
		public bool Read()
		{
			var s = _br.BaseStream;
			if (s.Length - s.Position < 4)
				return false;
			Code = (BiffCode)_br.ReadUInt16();
			_size = 0;
			_pos = 0;
			_continues.Clear();
			Append(_br.ReadUInt16());
			while (PeekCode() == BiffCode.CONTINUE)
			{
				_br.ReadUInt16();
				_continues.Add(_size);
				Append(_br.ReadUInt16());
			}
			return true;
		}

		void Append(int length)
		{
			if (_data.Length < _size + length)
				Array.Resize(ref _data, Math.Max(_size + length, _data.Length * 2));
			int read = _br.Read(_data, _size, length);
			if (read < length)
				throw new EndOfStreamException();
			_size += length;
		}

		void Need(int count)
		{
			if (_pos + count > _size)
				throw new EndOfStreamException(C1XLBook.GetString("Read past the end of a BIFF record."));
		}

		public byte ReadByte()
		{
			Need(1);
			return _data[_pos++];
		}

		public byte[] ReadBytes(int count)
		{
			Need(count);
			var bytes = new byte[count];
			Array.Copy(_data, _pos, bytes, 0, count);
			_pos += count;
			return bytes;
		}

		public short ReadInt16()
		{
			Need(2);
			short value = BitConverter.ToInt16(_data, _pos);
			_pos += 2;
			return value;
		}

		public ushort ReadUInt16()
		{
			return (ushort)ReadInt16();
		}

		public int ReadInt32()
		{
			Need(4);
			int value = BitConverter.ToInt32(_data, _pos);
			_pos += 4;
			return value;
		}

		public double ReadDouble()
		{
			Need(8);
			double value = BitConverter.ToDouble(_data, _pos);
			_pos += 8;
			return value;
		}

		// A BIFF8 unicode string with a 16-bit character count.
		public string ReadString()
		{
			return ReadString(ReadUInt16());
		}

		// A BIFF8 unicode string of the given character count (the count read by the caller, 8 or
		// 16 bits): option flags, rich-text run count and extended data length if flagged, the
		// characters (1 or 2 bytes each), then the runs and extended data, which are skipped. When
		// the characters go on in a CONTINUE record, it starts with new option flags.
		public string ReadString(int count)
		{
			byte flags = ReadByte();
			int runs = (flags & 0x08) != 0 ? ReadUInt16() : 0;
			int ext = (flags & 0x04) != 0 ? ReadInt32() : 0;
			var sb = new StringBuilder(count);
			bool wide = (flags & 0x01) != 0;
			while (sb.Length < count)
			{
				if (_continues.Contains(_pos))
					wide = (ReadByte() & 0x01) != 0;
				sb.Append(wide ? (char)ReadUInt16() : (char)ReadByte());
			}
			_pos += runs * 4 + ext;
			return sb.ToString();
		}
	}
}
