using System;
using System.Text;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using C1.WPF.Excel.Tokens;

#if XPF
using C1.Xaml;
#else
using System.Windows;
#endif

namespace C1.WPF.Excel
{
	internal class BiffFormula
	{
		private byte[] _data;
		private byte[] _sharedData;

		internal object _owner;
		private FormulaFlags _options;

		private Stack<Token> _tokens;
		private Stack<Token> _sharedTokens;
		private AreaReference _sharedArea;

		private object _value;

		internal BiffFormula(object owner)
		{
			_owner = owner;
		}

		internal BiffFormula(string formula)
		{
			_value = formula;
		}

		internal BiffFormula(object owner, BiffReader br)
			: this(owner)
		{
			byte type = br.ReadByte();
			br.ReadByte();
			byte flag = br.ReadByte();
			br.ReadBytes(3);
			ushort resultKinds = br.ReadUInt16();

			if (resultKinds != 0xffff)
			{
				br.Position = 6;
				_value = br.ReadDouble();
			}
			else
			{
				switch (type)
				{
					case 0:
						_value = string.Empty;
						break;
					case 1:
						_value = flag != 0;
						break;
					case 2:
						_value = XLCell.GetErrorValue(flag);
						break;
					case 3:
						_value = null;
						break;
				}
			}

			this.Options = (FormulaFlags)br.ReadInt16();
			br.ReadInt32();

			int length = (int)(br.Size - br.Position), parseLength;
			_data = br.ReadBytes(length);
			parseLength = _data[0] + _data[1] * 256;
			using (MemoryStream ms = new MemoryStream(_data, 2, length - 2))
			using (BinaryReader br_ = new BinaryReader(ms))
			{
				_tokens = Parse(br_, this.Book, parseLength);
			}

			BiffCode code = br.PeekCode();
			if (code == BiffCode.SHRFMLA || code == BiffCode.ARRAY)
			{
				br.Read();
				length = (int)(br.Size - br.Position);
				_sharedData = br.ReadBytes(length);
				using (MemoryStream ms_ = new MemoryStream(_sharedData, 0, length))
				using (BinaryReader br_ = new BinaryReader(ms_))
				{
					int row1 = br_.ReadUInt16();
					int row2 = br_.ReadUInt16();
					int column1 = br_.ReadByte();
					int column2 = br_.ReadByte();
					_sharedArea = new AreaReference(new CellReference(row1, column1),
													new CellReference(row2, column2));

                    if (code == BiffCode.ARRAY)
                    {
                        this.Options |= FormulaFlags.ArrayShared;
                        br_.ReadUInt16();
                        br_.ReadUInt16();
                        br_.ReadByte();
                        br_.ReadByte();
                    }
                    else
                    {
                        br_.ReadByte();
                        br_.ReadByte();
                    }
                    parseLength = br_.ReadUInt16();
                    length = _sharedData.Length - (code == BiffCode.ARRAY ? 14 : 10);
                    _sharedTokens = Parse(br_.ReadBytes(length), this.Book, parseLength);

				}
			}
			else if (code == BiffCode.TABLE)
			{
				br.Read();

				int row1 = br.ReadUInt16();
				int row2 = br.ReadUInt16();
				int column1 = br.ReadByte();
				int column2 = br.ReadByte();
				_sharedArea = new AreaReference(new CellReference(row1, column1),
												new CellReference(row2, column2));

				ushort tableOptions = br.ReadUInt16();
				this.Options |= (FormulaFlags)(tableOptions << 16);
				this.InputRow = br.ReadUInt16();
				this.InputColumn = br.ReadUInt16();
				this.SharedRow = br.ReadUInt16();
				this.SharedColumn = br.ReadUInt16();
			}

            if (type == 0 && resultKinds == 0xffff)// read string result
            {
                br.Read();
                if (br.Code == BiffCode.STRINGRESULT)
                    _value = br.ReadString();
            }
		}

        internal byte[] Data
		{
			get
			{
				if (_tokens == null)
					return _data;
				return ToArray(_tokens);
			}
			set { _data = value; }
		}

		internal byte[] SharedData
		{
			get
			{
				if (_sharedTokens == null)
					return _sharedData;
				return GetSharedData();
			}
			set { _sharedData = value; }
		}

		internal FormulaFlags Options
		{
			get { return _options; }
			set { _options = value; }
		}

		public object Value
		{
			get { return _value; }
			set { _value = value; }
		}

		private byte[] GetSharedData()
		{
			byte[] tokensData;
			if ((_options & FormulaFlags.ArrayShared)!=0)
			{
				tokensData = ToArray(SharedToReal(_sharedTokens));
			}
			else
			{
				tokensData = ToArray(_sharedTokens);
			}
			
			CellReference[] crs = _sharedArea.CellReferences;
			using (MemoryStream ms = new MemoryStream())
			using (BinaryWriter bw = new BinaryWriter(ms))
			{
				bw.Write((UInt16)crs[0].Row);
				bw.Write((UInt16)((crs.Length > 1 ? crs[1].Row : crs[0].Row)));
				bw.Write((byte)crs[0].Column);
				bw.Write((byte)((crs.Length > 1 ? crs[1].Column : crs[0].Column)));
				if (IsArray)
				{
                    var opt = ((int)_options) & 3;
                    bw.Write((UInt16)(opt));

                    bw.Write((UInt16)crs[0].Row);
                    bw.Write((byte)crs[0].Column);
                    bw.Write((byte)255); 
				}
				else
				{
					bw.Write((UInt16)0);
				}
				bw.Write(tokensData);
				bw.Flush();
				return ms.ToArray();
			}
		}

        public string Text
        {
            get
            {
                if (Book != null && _tokens != null)
                {
                    try
                    {
                        if (_sharedTokens != null)
                            return ToString(SharedToReal(_sharedTokens));
                        else if (IsShared && Sheet != null)
                        {
                            foreach (BiffFormula item in Sheet._sharedFormulas)
                            {
                                if (IsSharedFormula(item))
                                    return ToString(SharedToReal(item._sharedTokens));
                            }
                            return string.Empty;
                        }
                        else if (IsTable)
                        {
                            if (IsMainTable)
                            {
                                CellReference inputCell = new CellReference(this.InputRow, this.InputColumn);
                                string inputCell2 = string.Empty;
                                string inputCell1 = inputCell.ToString();

                                if ((this.Options & FormulaFlags.DT2D) != 0)
                                {
                                    inputCell = new CellReference(this.SharedRow, this.SharedColumn);
                                    inputCell2 = inputCell.ToString();
                                }

                                return string.Format("TABLE({0};{1})", inputCell2, inputCell1);
                            }
                            else
                            {
                                TableToken table = (TableToken)_tokens.Peek();
                                int index = Sheet._tableFormulas.IndexOf(table.Row, table.Column);
                                if (index >= 0)
                                    return Sheet._tableFormulas[index].Text;
                                return string.Empty;
                            }
                        }
                        else
                            return ToString(_tokens);
                    }
                    catch (Exception)
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    if (!(_value is string))
                        return string.Empty;
                    return _value as string;
                }
            }
            set
            {
                _tokens = ToStack(_owner, value, FormulaType.Cell);
                _sharedData = null;
            }
        }

		internal bool IsShared
		{
			get
			{
				if (Book != null && _tokens == null && Text.Length > 0)
					_tokens = ToStack(_owner, Text, FormulaType.Shared);
				if (_tokens != null && _tokens.Count == 1 && _tokens.Peek() is ExpressionToken)
					return true;
				return false;
			}
		}

		internal bool IsArray
		{
			get
			{
				if (_sharedTokens != null && (_options & FormulaFlags.PartShared) == 0
					&& (_options & FormulaFlags.ArrayShared) != 0)
					return true;
				return false;
			}
		}

		internal bool IsTable
		{
			get
			{
				if (Book != null && _tokens == null && Text.Length > 0)
					_tokens = ToStack(_owner, Text, FormulaType.Table);
				if (_tokens != null && _tokens.Count == 1 && _tokens.Peek() is TableToken)
					return true;
				return false;
			}
		}

		internal bool IsMainTable
		{
			get
			{
				if (IsTable && SharedArea != null)
					return true;
				return false;
			}
		}

        internal bool IsParentShared
        {
            get
            {
                if (IsShared && _sharedTokens != null && _sharedTokens.Count > 0)
                    return true;
                return false;
            }
        }

        internal C1XLBook Book
		{
			get
			{
				if (_owner is C1XLBook)
					return (C1XLBook)_owner;
				else if (_owner is XLSheet)
					return ((XLSheet)_owner).Book;
				return null;
			}
			set { _owner = value; }
		}

		internal XLSheet Sheet
		{
			get
			{
				if (!(_owner is XLSheet))
					return null;
				return (XLSheet)_owner;
			}
			set { _owner = value; }
		}

		internal Token[] Tokens
		{
			get
			{
				if (_tokens == null)
					return new Token[0];
				return _tokens.ToArray();
			}
			set { _tokens = (value != null) ? new Stack<Token>(value) : null; }
		}

		internal Token[] SharedTokens
		{
			get
			{
				if (_sharedTokens == null)
					return new Token[0];
				return RealToShared(_sharedTokens);
			}
			set { _sharedTokens = (value != null) ? new Stack<Token>(value) : null; }
		}

		internal AreaReference SharedArea
		{
			get { return _sharedArea; }
			set { _sharedArea = value; }
		}

		internal int InputRow { get; set; }
		internal int InputColumn { get; set; }
		internal int SharedRow { get; set; }
		internal int SharedColumn { get; set; }

		internal int SharedIndex
		{
			get
			{
				if (Sheet != null)
					return Sheet._sharedFormulas.IndexOf(SharedRow, SharedColumn);
				return -1;
			}
		}

        internal string SharedText
        {
            get
            {
                if (Book != null && _sharedTokens != null)
                    return ToString(SharedToReal(_sharedTokens));
                return string.Empty;
            }
        }

        internal void SetSharedText(string formula, FormulaType type)
        {
            Token[] tkns = RealToShared(ToStack(_owner, formula, type));
            _sharedTokens = new Stack<Token>(tkns.Length);
            if (type == FormulaType.Array || type == FormulaType.ReArray)
                _options |= FormulaFlags.ArrayShared;
            for (int i = tkns.Length - 1; i >= 0; i--)
                _sharedTokens.Push(tkns[i]);
            _sharedData = null;
        }

		internal bool IsSharedFormula(BiffFormula bf)
		{
			if (bf.Book != Book)
				return false;
            if (_tokens == null || _tokens.Count != 1)
                return false;

			Token[] tkns = bf.Tokens;
			if (tkns == null || tkns.Length != 1)
				return false;

			ExpressionToken et1 = _tokens.Peek() as ExpressionToken;
			if (et1 == null || !(tkns[0] is ExpressionToken))
				return false;
			return et1.Row == ((ExpressionToken)tkns[0]).Row && et1.Column == ((ExpressionToken)tkns[0]).Column;
		}

		private Token[] SharedToReal(Stack<Token> tokens)
		{
			return SharedToReal(tokens.ToArray());
		}

		private Token[] SharedToReal(Token[] tkns)
		{
			Token[] list = new Token[tkns.Length];
			for (int i = 0; i < list.Length; i++)
			{
				if (tkns[i] is AreaNToken)
					list[i] = ((AreaNToken)tkns[i]).GetRealArea(SharedRow, SharedColumn);
				else if (tkns[i] is ReferenceNToken)
					list[i] = ((ReferenceNToken)tkns[i]).GetRealReference(SharedRow, SharedColumn);
				else
					list[i] = tkns[i];
			}
			return list;
		}

		private Token[] RealToShared(Stack<Token> tokens)
		{
			return RealToShared(tokens.ToArray());
		}

		private Token[] RealToShared(Token[] tkns)
		{
			Token[] list = new Token[tkns.Length];
			for (int i = 0; i < list.Length; i++)
			{
				if (tkns[i] is AreaToken)
					list[i] = ((AreaToken)tkns[i]).GetSharedArea(SharedRow, SharedColumn);
				else if (tkns[i] is ReferenceToken)
					list[i] = ((ReferenceToken)tkns[i]).GetSharedReference(SharedRow, SharedColumn);
				else
					list[i] = tkns[i];
			}
			return list;
		}

		public BiffFormula Clone(C1XLBook book)
		{
			BiffFormula newBf = (BiffFormula)this.MemberwiseClone();
			if (_tokens != null)
			{
				List<Token> tl = new List<Token>();
				newBf._tokens = new Stack<Token>();
				foreach (Token tkn in _tokens)
					tl.Insert(0, tkn);
				foreach (var tkn in tl)
					newBf._tokens.Push(tkn.Clone(book));
			}
			if (_sharedTokens!=null)
			{
				List<Token> tl = new List<Token>();
				newBf._sharedTokens = new Stack<Token>();
				foreach (Token tkn in _sharedTokens)
					tl.Insert(0, tkn);
				foreach (var tkn in tl)
					newBf._sharedTokens.Push(tkn.Clone(book));
			}
			return newBf;
		}

		internal static Stack<Token> Parse(BinaryReader br, C1XLBook book, int parseLength)
		{
			int pos = 0;
			int valueCount = -1;
			int valuePos = -1;
			AttributeToken attribute = null;

			Stack<Token> list = new Stack<Token>();
			int extraLength = (int)(br.BaseStream.Length - parseLength);
			while (pos < parseLength)
			{
				Token tkn = Token.Create(br, book);
				if (tkn != null)
				{
					if (tkn is AttributeToken && ((AttributeToken)tkn).Offsets != null)
					{
						attribute = tkn as AttributeToken;
						valuePos = pos + 4;
						valueCount = 0;
					}
					else if (valueCount >= 0 && pos - valuePos == attribute.Offsets[valueCount])
					{
						attribute.Cases.Add(tkn);
						if (valueCount < attribute.Value)
							valueCount++; else valueCount = -1;
					}
					pos += tkn.Length;
					list.Push(tkn);
				}
			}

			if (extraLength > 0)
			{
				List<ArrayToken> arrayTokens = new List<ArrayToken>();
				foreach (Token token in list.ToArray())
				{
					if (token is ArrayToken)
						arrayTokens.Insert(0, (ArrayToken)token);
				}
				foreach (ArrayToken tkn in arrayTokens)
					tkn.ReadValues(br);
			}
			return list;
		}

		internal static Stack<Token> Parse(byte[] buffer, C1XLBook book, int parseLength)
		{
			using (MemoryStream ms = new MemoryStream(buffer, 0, buffer.Length))
			using (BinaryReader br = new BinaryReader(ms))
			{
				return Parse(br, book, parseLength);
			}
		}

		internal static int ToMemoryToken(C1XLBook book, Stack<Token> tokens, int level, ParamClassType paramClass)
		{
			if (tokens.Count - level <= 1)
				return tokens.Count;
			if (tokens.Peek().NumTokens >= (tokens.Count - level - 1))
				return tokens.Count;
			if (tokens.Peek() is ParenthesesToken)
				return tokens.Count;

			int length = 0;
			Stack<Token> tkns = new Stack<Token>();
			while (tokens.Count > level)
			{
				Token tkn = tokens.Pop();
				length += tkn.Length;
				tkns.Push(tkn);
			}

			tokens.Push(new MemoryFunctionToken(book, length));
			tokens.Peek().ParamClass = paramClass;

			while (tkns.Count > 0)
				tokens.Push(tkns.Pop());
			return tokens.Count;
		}

		internal static byte[] ToArray(Stack<Token> tokens)
		{
			return ToArray(tokens.ToArray());
		}

		internal static byte[] ToArray(Token[] tokens)
		{
			using (MemoryStream ms = new MemoryStream())
			using (BinaryWriter bw = new BinaryWriter(ms))
			{
				bw.Write((ushort)0);
				Write(bw, tokens);
				bw.Flush();
				bw.Seek(0, SeekOrigin.Begin);
				bw.Write((UInt16)(ms.Length - 2));
				List<ArrayToken> atl = new List<ArrayToken>();
				foreach (Token tkn in tokens)
				{
					if (tkn is ArrayToken)
						atl.Insert(0, (ArrayToken)tkn);
				}
				if (atl.Count > 0)
				{
					bw.Seek(0, SeekOrigin.End);
					foreach (ArrayToken tkn in atl)
						tkn.WriteValues(bw);
				}
				bw.Flush();
				return ms.ToArray();
			}
		}

		internal static void Write(BinaryWriter bw, Stack<Token> tokens)
		{
			if (tokens != null)
				Write(bw, tokens.ToArray());
		}

		internal static void Write(BinaryWriter bw, Token[] tokens)
		{
			if (tokens != null)
			{
				for (var count = tokens.Length; count > 0; count--)
				{
					Token tkn = tokens[count - 1];
					tkn.Write(bw);
				}
			}
		}

		internal static Stack<Token> ToStack(object owner, string formula, FormulaType type)
		{
			BiffFormula.Parser parser = new BiffFormula.Parser(owner, formula, type);
			return parser.Parse();
		}

		internal static int GetLength(Stack<Token> tokens)
		{
			int value = 0;
			if (tokens != null)
			{
				Token[] aTokens = tokens.ToArray();
				for (int i = 0; i < aTokens.Length; i++)
					value += aTokens[i].Length;
			}
			return value;
		}

		internal static string ExcludeQuoted(string text)
		{
			bool quoted = false;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == '"')
				{
					quoted = !quoted;
					continue;
				}
				if (!quoted)
					sb.Append(text[i]);
			}
			return sb.ToString();
		}

		internal static string ToString(Stack<Token> tokens)
		{
			if (tokens == null || tokens.Count == 0)
				return "#NAME";
			return ToString(tokens.ToArray());
		}

		internal static string ToString(Token[] tkns)
		{
			if (tkns == null || tkns.Length == 0)
				return "#NAME";
			int spaces = 0;
			SpacesType spType = SpacesType.Before;
			Stack<string> strs = new Stack<string>();
			Stack<AttributeToken> ifTokens = new Stack<AttributeToken>();
			for (int j = tkns.Length; j > 0; j--)
			{
				string str = null;
				Token tkn = tkns[j - 1];
				if (tkn is OperationToken && j > 0)
				{
					if (tkn is AttributeToken && ((AttributeToken)tkn).Options == TokenAttributes.OptimizedIf)
					{
						ifTokens.Push((AttributeToken)tkn);
						continue;
					}
					if (tkn is AttributeToken && ((AttributeToken)tkn).Options == TokenAttributes.Space)
					{
						spType = ((AttributeToken)tkn).SpacesType;
						spaces = ((AttributeToken)tkn).Spaces;
						continue;
					}

					int nArg = ((OperationToken)tkn).OperandCount;
					int cArg = (nArg < 0) ? strs.Count : Math.Min(nArg, strs.Count);

					// This determines how many arguments to a function 
					// are string-denoting tokens or list-type tokens
					// Since list-type tokens can't be identified a priori
					// we just check for the more common list-type indicators 
					// operator "="  or keyword "GOTO".  There are only a few 
					// sheets functions which are listtype functions.
					if (nArg >= 9 && cArg > 0)
					{
						string[] paras = strs.ToArray();
						if (j - 1 > 0 && tkns[j - 2] is BinaryToken)
							cArg--;
						for (int i = 0; i < cArg; i++)
						{
							string paraText = ExcludeQuoted(paras[i]);
							if (paraText.IndexOf('=') != -1 || paraText.StartsWith("GOTO"))
							{
								cArg = Math.Max(1, i);
								break;
							}
						}
					}

					string[] args = new string[cArg];
					for (int i = 0; i < cArg; i++)
					{
						string arg = strs.Pop();
						if (spaces > 0 && i == cArg - 1)
						{
							switch (spType)
							{
								case SpacesType.Before:
									if (tkn is BinaryToken)
										arg += new string(' ', spaces);
									else
										arg = new string(' ', spaces) + arg;
									spaces = 0;
									break;
								case SpacesType.CrBefore:
									arg = Environment.NewLine + arg;
									spaces = 0;
									break;
								case SpacesType.AfterEquality:
									arg = arg + new string(' ', spaces);
									spaces = 0;
									break;
							}
						}
						args[cArg - (i + 1)] = arg;
					}

					if (tkn is FunctionToken && ((FunctionToken)tkn).IsSpecial && ifTokens.Count > 0)
					{
						str = ifTokens.Peek().ToFormula(((OperationToken)tkn).ToFormula(args));
						ifTokens.Pop();
					}
					else if (tkn is ParenthesesToken && spaces > 0)
					{
						switch (spType)
						{
							case SpacesType.BeforeCloseParen:
								if (args.Length > 0)
								{
									args[0] = args[0] + new string(' ', spaces);
								}
								str = ((ParenthesesToken)tkn).ToFormula(args);
								break;
							case SpacesType.BeforeOpenParen:
								str = new string(' ', spaces) + ((ParenthesesToken)tkn).ToFormula(args);
								break;
							case SpacesType.CrBeforeCloseParen:
								if (args.Length > 0)
								{
									args[0] = args[0] + Environment.NewLine;
								}
								str = ((ParenthesesToken)tkn).ToFormula(args);
								break;
							case SpacesType.CrBeforeOpenParen:
								str = Environment.NewLine + ((ParenthesesToken)tkn).ToFormula(args);
								break;
						}
						spaces = 0;
					}
					else
						str = ((OperationToken)tkn).ToFormula(args);

					if (!string.IsNullOrEmpty(str))
						strs.Push(str);
				}
				else
				{
					if (tkn is MemoryFunctionToken)
					{
						int length = ((MemoryFunctionToken)tkn).ExpressionLength;
						List<Token> lt = new List<Token>();
						while (length > 0)
						{
							j--;
							if (j <= 0)
								break;
							length -= tkns[j - 1].Length;
							lt.Insert(0, tkns[j - 1]);
						}
						str = ToString(lt.ToArray());
					}
					else
						str = tkn.ToString();

					if (spaces > 0)
					{
						switch (spType)
						{
							case SpacesType.Before:
								str = new string(' ', spaces) + str;
								break;
							case SpacesType.CrBefore:
								str = Environment.NewLine + str;
								break;
							case SpacesType.AfterEquality:
								str = str + new string(' ', spaces);
								break;
							default:
								str = new string(' ', spaces) + str;
								break;
						}
						spaces = 0;
					}

					if (strs.Count > 0 || str != string.Empty)
						strs.Push(str);
				}
			}
			return strs.Pop();
		}

		private class Parser
		{
			private object _owner;
			private Stack<Token> _tokens;
			private Stack<Token> _outsides;
			private Stack<List<int>> _args;
			private Stack<ParamClassType> _params;
			private Stack<int> _levels;

			private string _text;
			private int _position;
			private SpacesType _space;

			private NameToken _arrayToken;
            private FormulaType _type;

            private bool _expression;

			public Parser(object owner, string formula, FormulaType type)
			{
				_params = new Stack<ParamClassType>();
				_args = new Stack<List<int>>();
				_outsides = new Stack<Token>();
				_tokens = new Stack<Token>();
				_levels = new Stack<int>();
				_text = formula.Trim(new char[] { ' ', '=' });
				_space = (SpacesType)0xff;
				_owner = owner;
				_type = type;
			}

			private char Char
			{
				get { return _position < _text.Length ? _text[_position] : '\0'; }
			}

			private char NextChar
			{
				get { return _position + 1 < _text.Length ? _text[_position + 1] : '\0'; }
			}

			private char PreviousChar
			{
				get { return (_position > 0 && _position <= _text.Length) ? _text[_position - 1] : '\0'; }
			}

			private bool IsUnion
			{
				get
				{
					if (_tokens.Count == 0 && 
                        _outsides.Count > 0 && _outsides.Peek() is UnaryMinusToken)
						return true;

					if (_tokens.Count > 0 && 
                        _tokens.Peek() is IntersectionToken && _outsides.Count > 0 && 
                        _outsides.Peek() is UnaryMinusToken)
						return true;

					if (_tokens.Count > 0 && _tokens.Peek() is UnaryMinusToken)
						return true;

					if (_tokens.Count > 0 && _tokens.Peek() is UnionToken)
						return true;
					return false;
				}
			}

			public string Text
			{
				get { return _text; }
			}

			public C1XLBook Book
			{
				get { return (_owner is XLSheet) ? Sheet.Book : _owner as C1XLBook; }
			}

			public XLSheet Sheet
			{
				get { return _owner as XLSheet; }
			}

			public Stack<Token> Parse()
			{
				_tokens.Clear();
				SkipWhite();
				Expression();
				Transform();
				return _tokens;
			}

			private static bool IsSingleSum(Token token)
			{
				if (token is AttributeToken)
				{
					AttributeToken atbt = (AttributeToken)token;
					if ((atbt.Options & TokenAttributes.SingleAttributeSum) != 0)
						return true;
				}
				return false;
			}

			private static bool IsSimpleValueFunction(Token token)
			{
				if (token is FunctionToken)
				{
					FunctionToken aft = (FunctionToken)token;
					FuncItem fi = aft.Item;
					if (fi.ReturnClass != ParamClassType.Value)
						return false;
					int argNum = Math.Max(1, fi.ArgumentCount);
					for (int i = 0; i < argNum; i++)
					{
						if (fi.ParamClasses != null && fi.ParamClasses[i] != ParamClassType.Value)
							return false;
					}
					return true;
				}
				return false;
			}


			private ParamClassType Transform(ParamClassType currentOperandClass, ParamClassType desiredOperandClass, bool callerForceArrayFlag)
			{
				switch (desiredOperandClass)
				{
					case ParamClassType.Value:
						if (!callerForceArrayFlag)
							return currentOperandClass;
						return ParamClassType.Array;
					case ParamClassType.Array:
						return ParamClassType.Array;
					case ParamClassType.Ref:
						if (callerForceArrayFlag)
							return currentOperandClass;
						else
							return ParamClassType.Ref;
				}
				return currentOperandClass;
			}

			private void Transform()
			{
				ParamClassType p = ParamClassType.None;
				switch (_type)
				{
                    case FormulaType.Cell:
					case FormulaType.Shared:
                    case FormulaType.Table:
						p = ParamClassType.Value;
						break;
					case FormulaType.Array:
					case FormulaType.ReArray:
						p = ParamClassType.Array;
						break;
					case FormulaType.NamedRange:
					case FormulaType.DataValidation:
						p = ParamClassType.Ref;
						break;
				}

				Token tkn = _tokens.Peek();
				Transform(tkn, p, false);

				if (_type == FormulaType.ReArray)
				{
					tkn.ParamClass = ParamClassType.Value;
					for (int i = 0; i < tkn.Children.Count; i++)
						if (tkn.Children[i] is ReferenceToken)
							tkn.Children[i].ParamClass = ParamClassType.Value;
				}
			}

			private void Transform(Token token, ParamClassType desiredOperandClass, bool callerForceArrayFlag)
			{
				List<Token> children = token.Children;
				if (IsSimpleValueFunction(token))
				{
					bool forceArray = desiredOperandClass == ParamClassType.Array;
					for (int i = 0; i < children.Count; i++)
						Transform(children[i], desiredOperandClass, forceArray);
					if (callerForceArrayFlag || desiredOperandClass == ParamClassType.Array)
						token.ParamClass = ParamClassType.Array;
					else
						token.ParamClass = ParamClassType.Value;
				}
				else if (token is BinaryToken || token is ControlToken
					|| token is MemoryFunctionToken || token is MemoryAreaToken
					|| token is ConcatenationToken)
				{
					ParamClassType p = ((desiredOperandClass == ParamClassType.Ref) && !(token is BinaryToken))
						? ParamClassType.Value : desiredOperandClass;

					for (int i = 0; i < children.Count; i++)
					{
						Transform(children[i], p, callerForceArrayFlag);
						if (children[i].ParamClass == ParamClassType.Array)
							callerForceArrayFlag = true;
					}
				}
				else if (token is FunctionToken && !((FunctionToken)token).IsExternal)
				{
					if (!(((FunctionToken)token).IsOffset && children.Count > 0
						&& children[children.Count - 1] is FunctionToken
						&& ((FunctionToken)children[children.Count - 1]).IsIndirect))
						Transform((FunctionToken)token, children, desiredOperandClass, callerForceArrayFlag);
				}
				else if (!token.IsBaseToken)
				{
					token.ParamClass = Transform(token.ParamClass, desiredOperandClass, callerForceArrayFlag);
				}
			}

			private void Transform(FunctionToken afp, List<Token> children, ParamClassType desiredOperandClass, bool callerForceArrayFlag)
			{
				bool forceArray = false;
				ParamClassType originalClass = afp.Item.ReturnClass;

				if (callerForceArrayFlag)
				{
					switch (originalClass)
					{
						case ParamClassType.Ref:
							if (desiredOperandClass == ParamClassType.Ref)
								afp.ParamClass = ParamClassType.Ref;
							else if (!afp.IsSpecial && !afp.IsIndirect && !afp.IsOffset)
								afp.ParamClass = ParamClassType.Array;
							forceArray = afp.IsSpecial || afp.IsIndirect || afp.IsOffset;
							break;
						case ParamClassType.Value:
						case ParamClassType.Array:
							afp.ParamClass = ParamClassType.Array;
							forceArray = true;
							break;
					}
				}
				else
				{
					if (originalClass == desiredOperandClass)
					{
						forceArray = false;
						afp.ParamClass = originalClass;
					}
					else
					{
						switch (desiredOperandClass)
						{
							case ParamClassType.Value:
								afp.ParamClass = ParamClassType.Value;
								forceArray = false;
								break;
							case ParamClassType.Array:
								switch (originalClass)
								{
									case ParamClassType.Ref:
										afp.ParamClass = ParamClassType.Ref;
										break;
									case ParamClassType.Value:
										afp.ParamClass = ParamClassType.Array;
										break;
								}
								forceArray = afp.IsSpecial || afp.IsIndirect || afp.IsOffset
									|| originalClass == ParamClassType.Value;
								break;
							case ParamClassType.Ref:
								switch (originalClass)
								{
									case ParamClassType.Value:
									case ParamClassType.Array:
										afp.ParamClass = originalClass;
										break;
								}
								forceArray = false;
								break;
						}
					}
				}
				for (int i = 0; i < children.Count; i++)
				{
					Token child = children[i];
					ParamClassType[] items = afp.Item.ParamClasses;
					ParamClassType cItem = i < items.Length ? items[i] : items[0];

					Transform(child, cItem, forceArray);
				}
			}

			private static bool ContainsChild(List<Token> list, Token child)
			{
				if (list.Contains(child))
					return true;
				foreach (Token t in list)
				{
					if (ContainsChild(t.Children, child))
						return true;
				}
				return false;
			}

			private static bool AddChild(List<Token> list, Token child)
			{
				if (ContainsChild(list, child))
					return false;
				list.Add(child);
				return true;
			}

			private void PushWithChildren(Token token)
			{
				int level = _levels.Peek();
				PushWithChildren(token, level);
			}

			private void PushWithChildren(Token token, int level)
			{
				List<Token> tl2 = new List<Token>(_tokens.ToArray());
				int cdn = tl2.Count - level;
				for (int i = 0; i < cdn; i++)
					AddChild(token.Children, tl2[i]);

				_tokens.Push(token);
			}

			private void PushSpace(SpacesType spacesType)
			{
				PushSpace(spacesType, 1);
			}

            private void PushSpace(SpacesType spacesType, int count)
			{
                AttributeToken peek = _tokens.Count > 0 ? (_tokens.Peek() as AttributeToken) : null;
				if (peek != null && peek.Options == TokenAttributes.Space
					&& peek.SpacesType == spacesType)
				{
					peek.Spaces += count;
					return;
				}
				_tokens.Push(new AttributeToken(Book, spacesType, count));
			}

			private void SkipWhite()
			{
				while (Char == ' ' || Char == '\t')
					_position++;
			}

			private void Next()
			{
				_position++;
			}

			private void Next(bool skipWhite)
			{
				_position++;
				if (skipWhite)
					SkipWhite();
			}

			private void Next(char ch)
			{
				Next(ch, true);
			}

			private void Next(char ch, bool skipWhite)
			{
				_position++;
				if (skipWhite)
					SkipWhite();
			}

			//
			// Names like text, functions, ranges
			//

			private string GetName()
			{
				return GetName(true);
			}

			private string GetName(bool skipWhite)
			{
				StringBuilder sb = new StringBuilder();
				while (IsExNameChar(Char))
				{
					sb.Append(Char);
					Next();
				}
				if (skipWhite)
					SkipWhite();
				return sb.ToString();
			}

			private static bool IsNameChar(char ch)
			{
				if (char.IsLetter(ch))
					return true;
				if (ch > 127)
					return true;
				switch (ch)
				{
					case '$':
						return true;
				}
				return false;
			}

			private static bool IsExNameChar(char ch)
			{
				if (IsNameChar(ch))
					return true;
				if (char.IsDigit(ch))
					return true;
				if (ch > 255)
					return true;
				switch (ch)
				{
					case '.':
						return true;
					case '_':
						return true;
				}
				return false;
			}

			private static bool IsTextChar(char ch)
			{
				if (IsNameChar(ch))
					return true;
				switch (ch)
				{
					case ':':
					case ' ':
					case ',':
					case ';':
					case '/':
					case '\\':
						return true;
				}
				return false;
			}

			private string GetText()
			{
				StringBuilder sb = new StringBuilder();
				while (IsTextChar(Char))
				{
					sb.Append(Char);
					Next();
				}
				SkipWhite();
				return sb.ToString();
			}

			private string GetText(params char[] ends)
			{
				StringBuilder sb = new StringBuilder();
				while (Char != '\0')
				{
					if (Array.IndexOf(ends, Char) >= 0)
					{
						if (Char != NextChar)
							break;
						sb.Append(Char);
						Next();
					}
					sb.Append(Char);
					Next();
				}
				SkipWhite();
				return sb.ToString();
			}

			private string GetNumber()
			{
				StringBuilder sb = new StringBuilder();
				while (char.IsDigit(Char))
				{
					sb.Append(Char);
					Next();
				}
				SkipWhite();
				return sb.ToString();
			}

			// The exponent after a number's digits ("E-3"), or an empty string.
			private string GetExponent()
			{
				int start = _position;
				if (Char == 'E' || Char == 'e')
				{
					Next();
					if ((Char == '+' || Char == '-') && char.IsDigit(NextChar))
						Next();
					if (char.IsDigit(Char))
						return _text.Substring(start, _position - start) + GetNumber();
				}
				_position = start;
				return string.Empty;
			}

			private int GetArguments()
			{
				int num = 0;
				_levels.Push(_tokens.Count);
				if (Char != ')')
				{
					_args.Peek().Add(_tokens.Count);
					Expression();
					num++;
				}
				while (Char == ',' || Char == ';')
				{
					_args.Peek().Add(_tokens.Count);
					Next(true);

					_levels.Push(_tokens.Count);
					if (Char == ',' || Char == ';')
					{
						_tokens.Push(new MissingArgumentToken(Book));
						_levels.Pop();
						num++;
					}
					else
					{
						Expression();
						// a SUM of one argument ends in its tAttrSum, which is the argument itself
						if (_tokens.Peek() is AttributeToken && ((AttributeToken)_tokens.Peek()).Options != TokenAttributes.SingleAttributeSum)
						{
							Next();
							Expression();
						}
						_levels.Pop();
						num++;
					}
				}
				_levels.Pop();
				return num;
			}

			private void Function(string name)
			{
				ParamClassType pc = ParamClassType.None;
				FuncItemType fit = FunctionToken.LookupIndex(name);
				if (fit != FuncItemType.UNKNOWN)
				{
					FuncItem fi = FunctionToken.GetItem(fit);
					if (fi.ParamClasses != null && fi.ParamClasses.Length > 0)
						pc = fi.ParamClasses[0];
				}

				_args.Push(new List<int>());
				_params.Push(pc);

				int level = _tokens.Count;
				Next('(');
				Stack<Token> outsides = _outsides;
				_outsides = new Stack<Token>();
				int count = GetArguments();
				_outsides = outsides;
				Next(')');

				Token tkn = GetFunction(name, count, level);
				_tokens.Push(tkn);

				_params.Pop();
				_args.Pop();
			}

			private Token GetFunction(string name, int count, int level)
			{
				int size = _tokens.Count - level;
				int args = 0;
				Token[] tkns;
				AttributeToken av;
				int i;

				string upperName = name.ToUpper();
				switch (upperName)
				{
					case "IF":
						return GetOptimizedIf(count);
					case "CHOOSE":
						return GetOptimizedChoose(count);
					case "GOTO":
						return new AttributeToken(Book, TokenAttributes.Goto, 0);
					case "SUM":
						if (count <= 2)
						{
							tkns = _tokens.ToArray();
							av = new AttributeToken(Book, TokenAttributes.SingleAttributeSum, 0);
							for (i = 0; i < size; i++)
							{
								AddChild(av.Children, tkns[i]);
								i += tkns[i].NumTokens;
								args++;
							}
							if (args == 1) return av;
						}
						break;
					case " ":
						return new AttributeToken(Book, SpacesType.Before, 1);
				}

				FuncItemType fit = FunctionToken.LookupIndex(name);
				FuncItem fi;
				FunctionToken afp;
				if (fit != FuncItemType.UNKNOWN)
				{
					fi = FunctionToken.GetItem(fit);
					if (fi.Fixed)
						afp = new FunctionFixedToken(Book, name);
					else
						afp = new FunctionVariableToken(Book, name, count);
				}
				else
				{
					fit = FuncItemType.EXTERNAL;
					fi = FunctionToken.GetItem(fit);
					afp = new FunctionVariableToken(Book, "EXTERNAL", count + 1);

					int index = Book._extNames.Count;
					Book._extNames.Add(new BiffExtName(Book, name, "#REF!"));

					int ex = (Sheet != null) ? Book.Sheets.IndexOf(Sheet) : 0;
					InsertToken(level, new ExternalNameToken(Book, ex, index));
				}

				tkns = _tokens.ToArray();
				ParamClassType ret = fi.ReturnClass;

				int count2 = 0;
				// first parameter is on bottom of list
				for (i = 0; i < size; i++)
				{
					afp.Children.Add(tkns[i]);
					if (tkns[i] is AreaToken) count2++;
					i += tkns[i].NumTokens;
					args++;
				}
				afp.ParamClass = ret;
				if (count2 > 1 && afp.ParamClass == ParamClassType.Value)
					foreach (Token tkn in afp.Children)
						if (tkn is AreaToken) tkn.ParamClass = ParamClassType.Ref;
				
				if (_tokens.Count > 0)
					if (_arrayToken != null
						&& _tokens.Peek() is NameToken
						&& _arrayToken.Index == ((NameToken)_tokens.Peek()).Index)
						afp.ParamClass = ParamClassType.Array;

				return afp;
			}

			private Token GetOptimizedChoose(int count)
			{
				List<int> args = _args.Peek();

				Stack<Token> stk = new Stack<Token>();

				int level = _tokens.Count - args[0];
				int size = level - args[1] + args[0];
				List<int> jump = new List<int>();

				int position = 0;

				FunctionVariableToken fc = new FunctionVariableToken(Book, "CHOOSE", count);
				AttributeToken af2 = new AttributeToken(Book, TokenAttributes.OptimizedChoose, count-1);
				for (int i = 0; i < level; i++)
				{
					Token tkn = _tokens.Pop();
					AddChild(fc.Children, tkn);
					if (i < size && (i == 0 || args.IndexOf(_tokens.Count + 1) > 1))
					{
						stk.Push(new AttributeToken(Book, TokenAttributes.Skip, position + 3));
						position += 4;
						jump.Add(position);
					}
					else if (i == size)
					{
						stk.Push(af2);
						position += af2.Length;
						jump.Add(position);
					}
					position += tkn.Length;
					stk.Push(tkn);
				}

				if (jump.Count > 0)
				{
					int count2 = jump.Count;
					int len = jump[count2 - 1];
					af2.Offsets.Add(2 * count2);
					for (int i = count2 - 1; i > 0; i--)
						af2.Offsets.Add(len - jump[i - 1]);
				}

				while (stk.Count > 0)
				{
					Token tkn = stk.Pop();
					_tokens.Push(tkn);
				}

				return fc;
			}

			private Token GetOptimizedIf(int count)
			{
				List<int> args = _args.Peek();

				List<Token> jump = new List<Token>();
				Stack<Token> stk = new Stack<Token>();

				int level = _tokens.Count - args[0];
				int position = 0;

				FunctionVariableToken fc = new FunctionVariableToken(Book, "SPECIAL", count);

				for (int i = 0; i < level - args[1] + args[0]; i++)
				{
					Token tkn = _tokens.Pop();
					AddChild(fc.Children, tkn);
					position += tkn.Length;
					stk.Push(tkn);
				}

				AttributeToken at = new AttributeToken(Book, TokenAttributes.OptimizedIf, position + 4);
				at.Children.Add(_tokens.Peek());
				AddChild(fc.Children, at);

				_tokens.Push(at);
				jump.Add(at);
				if (args.Count > 2)
				{
					for (int i = 0; i < args[2] - args[1]; i++)
					{
						Token tkn = stk.Pop();
						AddChild(fc.Children, tkn);
						position -= tkn.Length;
						_tokens.Push(tkn);
					}
					at.Value -= position;
					_tokens.Push(new AttributeToken(Book, TokenAttributes.Skip, position + 7));
					AddChild(fc.Children, _tokens.Peek());
					jump.Add(_tokens.Peek());
				}

				int offset = args.Count > 2 ? args[2] : args[1];
				for (int i = 0; i < level - offset + args[0]; i++)
				{
					Token tkn = stk.Pop();
					AddChild(fc.Children, tkn);
					position -= tkn.Length;
					_tokens.Push(tkn);
				}
				_tokens.Push(new AttributeToken(Book, TokenAttributes.Skip, 3));
				AddChild(fc.Children, _tokens.Peek());
				jump.Add(_tokens.Peek());
				if (_arrayToken != null || _type == FormulaType.Array || _type == FormulaType.ReArray)
				{
					fc.ParamClass = ParamClassType.Ref;
					_arrayToken = null;
				}
				return fc;
			}

			private void Identifier(bool union)
			{
				string refer;

				if (Char == '\'')
				{
					Next('\'', false);
					refer = GetText('\'');
					Next('\'');
				}
				else
				{
					refer = GetName(false);
				}

				if (refer == string.Empty)
				{
					Expression();
					return;
				}

				if (Char == '(')
				{
                    Function(refer.ToUpper());
					return;
				}

				string name, begin, end;
				if (Char == ':')
				{
                    Next(':');
                    _tokens.Push(new AreaToken(Book, refer.ToUpper() + ":" + GetName(false).ToUpper()));
					return;
				}
				if (Char == '!')
				{
					Next('!');
					name = refer;
					begin = GetName(false).ToUpper();
					if (Char == ':')
					{
						Next(':');
						end = GetName(false).ToUpper();
						_tokens.Push(new Area3DToken(Book, name, begin + ":" + end));
						return;
					}
					else
					{
						_tokens.Push(new Reference3DToken(Book, name, begin));
						return;
					}
				}

				int index = Book.NamedRanges.IndexOf(refer);
                if (index != -1)
				{
                    var p = ParamClassType.Ref;
					XLCellRange range = Book.NamedRanges[index].CellRange;
					if(range != null && !range.IsZero)
					{
						switch (_type)
						{
							case FormulaType.Shared:
								if (range.RowCount > 1 && range.ColumnCount > 1)
									break;
								p = ParamClassType.Value;
								break;
							case FormulaType.Array:
								if (range.RowCount > 1 || range.ColumnCount > 1)
								{
									p = ParamClassType.Array;
									break;
								}
								p = ParamClassType.Value;
								break;
                            default:
                                if(range.RowCount <= 1 && range.ColumnCount <= 1)
                                    p = ParamClassType.Value;
                                break;
						}
					}
					_tokens.Push(new NameToken(Book, index + 1, p));
					return;
				}
				if (refer.ToUpper().Equals("TRUE"))
				{
					_tokens.Push(new BooleanToken(Book, true));
					return;
				}
				if (refer.ToUpper().Equals("FALSE"))
				{
					_tokens.Push(new BooleanToken(Book, false));
					return;
				}
                if (IsReference(refer.ToUpper()))
				{
					_tokens.Push(new ReferenceToken(Book, refer));
					return;
				}
				Book.NamedRanges.Add(refer, new XLCellRange());
				_tokens.Push(new NameToken(Book, Book.NamedRanges.Count));
			}

			internal static bool IsReference(string text)
			{
				bool hadDigit = false;
                foreach (var c in text)
                {
					if (char.IsDigit(c))
					{
						if (!hadDigit && c == '0')
							return false;
						hadDigit = true;
					}
					else if (char.IsLower(c))
						return false;
					else if (char.IsPunctuation(c) || char.IsWhiteSpace(c))
						return false;
					else if (char.IsLetter(c) && hadDigit)
						return false;
				}
				return hadDigit;
			}

			private void Multiply()
			{
				Next('*');
				Factor(false);
				PushWithChildren(new MultiplicationToken(Book));
			}

			private void Divide()
			{
				Next('/');
				Factor(false);
				PushWithChildren(new DivisionToken(Book));
			}

			private void Factor(bool union)
			{
				if (Char == ' ')
				{
					Next(' ');
					_space = SpacesType.Before;
				}

				if (Char == '(')
				{
					Next('(');
					SpacesType temp = _space;
					_space = (SpacesType)0xff;
					
					_expression = true;
					Stack<Token> outsides = _outsides;
					_outsides = new Stack<Token>();
					
					Expression();
					
					_outsides = outsides;
					_expression = false;
					
					_space = temp;

					Next(')', false);
					_tokens.Push(new ParenthesesToken(Book));
				}
				else if (Char == '\'' || IsNameChar(Char))
				{
					Identifier(union);
				}
				else if (Char == '"')
				{
					Next('"', false);
					string temp = GetText('"');
					Next('"');
					_tokens.Push(new StringToken(Book, temp));
				}
				else if (Char == '+')
				{
					_outsides.Push(new UnaryPlusToken(Book));
					Next('+', false);
					Expression();
					if (_outsides.Count > 0)
						_tokens.Push(_outsides.Pop());
				}
				else if (Char == '-')
				{
					_outsides.Push(new UnaryMinusToken(Book));
					Next('-', false);
					Expression();
					if (_outsides.Count > 0)
						_tokens.Push(_outsides.Pop());
				}
				else if (Char == '#')
				{
					Next('#', false);
					int start = _position;
					while (char.IsLetterOrDigit(Char) || Char == '/')
						Next();
					if (Char == '!' || Char == '?')
						Next();
					string error = _text.Substring(start, _position - start);
					short errorCode = XLCell.GetErrorCode(new Exception(error));
					_tokens.Push(new ErrorToken(Book, errorCode));
				}
				else if (Char == '.')
				{
					Next('.');
					if (char.IsDigit(Char))
					{
						string fraction = string.Format("0.{0}", GetNumber()) + GetExponent();
						_tokens.Push(new NumberToken(Book,
							Convert.ToDouble(fraction, CultureInfo.InvariantCulture)));
					}
				}
				else if (char.IsDigit(Char))
				{
					char preChar = PreviousChar;
					
					string value = GetNumber();
					string exponent = Char == '.' ? null : GetExponent();
					if (Char == '.')
					{
						Next('.');
						if (char.IsDigit(Char))
							value = value + "." + GetNumber();
						_tokens.Push(new NumberToken(Book,
							Convert.ToDouble(value + GetExponent(), CultureInfo.InvariantCulture)));
					}
					else if (exponent.Length > 0)
						_tokens.Push(new NumberToken(Book, Convert.ToDouble(value + exponent, CultureInfo.InvariantCulture)));
					else if (Char == '_' || Char == '\'' || IsNameChar(Char))
					{
						_position -= value.Length;
						Identifier(false);
					}
					else
					{
						try
						{
							short nValue = Convert.ToInt16(value);
							if (preChar == '-' && _outsides.Count > 0 && _outsides.Peek() is UnaryMinusToken)
							{
								_outsides.Pop();
								_tokens.Push(new NumberToken(Book, -nValue));
							}
							else
								_tokens.Push(new IntegerToken(Book, nValue));
						}
						catch (OverflowException)
						{
							double dValue = Convert.ToDouble(value);
							if (_outsides.Count > 0 && _outsides.Peek() is UnaryMinusToken)
							{
								_outsides.Pop();
								dValue = -dValue;
							}
							_tokens.Push(new NumberToken(Book, dValue));
						}
					}
				}
				else if (Char == '{')
				{
					Next('{');
					ArrayToken array = new ArrayToken(Book);
					do
					{
						array.Add(GetText(',', ';', '}'));
						if (Char == ',')
						{
							Next(',');
							if (array.Rows == 1)
								array.Columns++;
						}
						else if (Char == ';')
						{
							Next(';');
							array.Rows++;
						}
						else
							break;
					}
					while (true);
					Next('}');
					_tokens.Push(array);
				}
				else if (Char == '[')
				{
					throw new NotSupportedException();
				}
			}

			private void InsertToken(int level, Token insertedToken)
			{
				Stack<Token> list = new Stack<Token>();
				while (_tokens.Count > level)
				{
					Token tkn = _tokens.Pop();
					list.Push(tkn);
				}

				_tokens.Push(insertedToken);
				while (list.Count > 0)
				{
					_tokens.Push(list.Pop());
				}
			}

			private void OutsideTokens()
			{
				ToMemoryToken(_levels.Peek());
				if (_space != (SpacesType)0xff)
				{
					PushSpace(_space);
					_space = (SpacesType)0xff;
				}
				while (_outsides.Count > 0)
					_tokens.Push(_outsides.Pop());
			}

			private int ToMemoryToken(int level)
			{
				return BiffFormula.ToMemoryToken(Book, _tokens, level, ParamClassType.Value);
			}

			private void Add()
			{
				Next('+', false);
				Factor(false);
				NextExpression();
				
				PushWithChildren(new AdditionToken(Book));
			}

			private void Subtract()
			{
				Next('-', false);
				Factor(false);
				NextExpression();
				
				PushWithChildren(new SubtractionToken(Book));
			}

			private void Concat()
			{
				char ch = PreviousChar;

				Next('&', false);
				if (!(_tokens.Peek() is ConcatenationToken))
				{
					ToMemoryToken(_levels.Peek());
					OutsideTokens();
				}
				_levels.Push(_tokens.Count);
				bool union = IsUnion;
				if (union && Char == ' ')
				{
					Next(' ');
					PushSpace(SpacesType.Before);
				}
				FactorWithTerm(union);
				ToMemoryToken(_levels.Peek());
				NextExpression();
				_levels.Pop();
				if (ch == ' ' && !(_tokens.Peek() is AttributeToken))
					PushSpace(SpacesType.Before);
				PushWithChildren(new ConcatenationToken(Book));
			}

			private void Power()
			{
				Next('^');
				Factor(false);
				PushWithChildren(new ExponentiationToken(Book));
			}

			private void Equal()
			{
				Next('=');
				Factor(false);
				PushWithChildren(new EqualToken(Book));
			}

			private void Percent()
			{
				Next('%');

				List<Token> tl = new List<Token>();
				while (_tokens.Peek() is BinaryToken)
				{
					if (_tokens.Count <= 1)
						return;
					tl.Add(_tokens.Pop());
				}
				_tokens.Push(new PercentToken(Book));
				for (int i = tl.Count - 1; i >= 0; i--)
					_tokens.Push(tl[i]);
			}

			private void Less()
			{
				Next('<');
				Factor(false);
				PushWithChildren(new LessToken(Book));
			}

			private void LessEqual()
			{
				Next('<');
				Next('=');
				Factor(false);
				PushWithChildren(new LessEqualToken(Book));
			}

			private void Greater()
			{
				Next('>');
				Factor(false);
				PushWithChildren(new GreaterToken(Book));
			}

			private void GreaterEqual()
			{
				Next('>');
				Next('=');
				Factor(false);
				PushWithChildren(new GreaterEqualToken(Book));
			}

			private void NotEqual()
			{
				Next('!');
				Next('=');
				Factor(false);
				PushWithChildren(new NotEqualToken(Book));
			}

			private void FactorWithTerm(bool run)
			{
				FactorWithTerm(run, IsUnion);
			}

			private void FactorWithTerm(bool run, bool union)
			{
				Factor(union);
				if (run)
				{
					if (!union && _expression)
						union = true;
					Term(run, union);
				}
			}

			private void Term(bool run, bool union)
			{
				while (true)
				{
					switch (Char)
					{
						case '*':
							OutsideTokens();
							Multiply();
							union = false;
							break;
						case '/':
							OutsideTokens();
							Divide();
							union = false;
							break;
						case '+':
							OutsideTokens();
							Add();
							union = false;
							break;
						case '-':
							OutsideTokens();
							Subtract();
							union = false;
							break;
						case '^':
							OutsideTokens();
							Power();
							union = false;
							break;
						case '&':
							Concat();
							break;
						case '=':
							Equal();
							break;
						case '%':
							Percent();
							break;
						case '<':
							if (NextChar == '=')
								LessEqual();
							else if (NextChar == '>')
								NotEqual();
							else Less();
							break;
						case '>':
							if (NextChar == '=')
								GreaterEqual();
							else
								Greater();
							break;
						case '!':
							if (NextChar == '=')
								NotEqual();
							else
								run = false;
							break;
						case ',':
							if (!union)
							{
								run = false;
							}
							else
							{
								Next(',', false);
								if (Char == ' ')
								{
									Next(' ');
									PushSpace(SpacesType.Before);
								}
								int level = _tokens.Count;
								Factor(true);
								do
								{
									Term(false, false);
								} while (Char == ' ');
								PushWithChildren(new UnionToken(Book), level);
							}
							break;
						case ' ':
							Next(' ', false);
							Token prev = _tokens.Count > 0 ? _tokens.Peek() : null;
							if (Char == ' ')
							{
								Next(' ');
								if (prev is AttributeToken
									&& ((AttributeToken)prev).Options == TokenAttributes.Space)
									PushSpace(SpacesType.Before);
								else
								{
									if (_space != (SpacesType)0xff)
										PushSpace(_space);
									_space = SpacesType.Before;
								}
							}

							if (Char == '*' || Char == '/' || Char == '^'
								|| Char == '&' || Char == '=' || Char == '%'
								|| Char == '<' || Char == '>')
							{
								if (prev is AttributeToken
									&& ((AttributeToken)prev).Options == TokenAttributes.Space)
								{
									PushSpace(SpacesType.Before);
									_space = (SpacesType)0xff;
								}
								else if (prev is NameToken)
								{
									PushSpace(SpacesType.Before);
									_tokens.Push(new IntersectionToken(Book));
								}
								else if (prev is IntersectionToken)
								{
									prev = _tokens.Pop();
									PushSpace(SpacesType.Before);
									_tokens.Push(prev);
								}
								break;
							}
							if (Char == '(')
							{
								if (_tokens.Count == 0)
								{
									_space = SpacesType.BeforeOpenParen;
									Factor(union);
									continue;
								}
								Factor(union);
								_tokens.Push(new IntersectionToken(Book));
								continue;
							}
							if (Char == ')')
								_space = SpacesType.BeforeCloseParen;
							else if (Char == ',' || Char == '+' || Char == '-')
								_space = SpacesType.Before;
							else
							{
								if (_tokens.Count == 0)
									PushSpace(SpacesType.Before);
								else if (_space != (SpacesType)0xff
									&& _tokens.Count == 1)
								{
									InsertToken(0, new AttributeToken(Book, _space, 1));
									_space = (SpacesType)0xff;
								}

								bool lastPushedToken = prev is NameToken || prev is IntersectionToken
									|| prev is ParenthesesToken || prev is AreaToken || prev is ReferenceToken;
								Factor(true);
								if (lastPushedToken)
									_tokens.Push(new IntersectionToken(Book));
							}
							break;
						case ':':
							Next(':');
							Factor(false);
							_tokens.Push(new RangeToken(Book));
							break;
						default:
							run = false;
							break;
					}
					if (!run)
						break;
				}
			}

			private void Expression()
			{
				_levels.Push(_tokens.Count);

				// EXP1 ( {+|-|} ..... )
				char nChar = Char;

				if (nChar == '+')
				{
					Next('+', false);
					_outsides.Push(new UnaryPlusToken(Book));
				}
				else if (nChar == '-')
				{
					Next('-', false);
					_outsides.Push(new UnaryMinusToken(Book));
				}

				FactorWithTerm(true);

				// EXP1 ( {+|-|} EXP2 )
				if (nChar == '+' || nChar == '-')
				{
					if (_outsides.Count > 0)
						OutsideTokens();
				}

				NextExpression();

				_levels.Pop();
			}

			private void NextExpression()
			{
				if (_space != (SpacesType)0xff)
				{
					PushSpace(_space);
					_space = (SpacesType)0xff;
				}
				while (true)
				{
					if (Char == '+')
					{
						Add();
					}
					else if (Char == '-')
					{
						Subtract();
					}
					else if (Char == '*')
					{
						Multiply();
					}
					else if (Char == '/')
					{
						Divide();
					}
					else
						break;
				}
			}
		}
	}
}
