/*
 * Maps the BIFF8 built-in worksheet function ids to their names and operand classes. The static
 * constructor parses the Table text once into two dictionaries: one from id to FuncItem, and one
 * from name to id. Get turns a function id read from a token into its row. Lookup turns a name
 * from formula text into an id. Both dictionaries are filled before any other member of FuncItem
 * runs and are only read afterwards.
 */
using System;
using System.Collections.Generic;

namespace C1.WPF.Excel
{
	// Ids of the BIFF8 built-in worksheet functions ('_' stands for '.' in names such as
	// ERROR.TYPE); EXTERNAL (255) calls an add-in function named by its first operand.
	internal enum FuncItemType
	{
		/// <summary>
		/// UNKNOWN is Lookup's answer for a name with no row. Numbering has gaps (53 to 55, 79 to
		/// 81 and others). Ids in those gaps, like UNKNOWN itself, have no row, so Get returns null
		/// for them.
		/// </summary>
		UNKNOWN = -1,
		COUNT = 0, IF = 1, ISNA = 2, ISERROR = 3, SUM = 4, AVERAGE = 5, MIN = 6, MAX = 7, ROW = 8, COLUMN = 9,
		NA = 10, NPV = 11, STDEV = 12, DOLLAR = 13, FIXED = 14, SIN = 15, COS = 16, TAN = 17, ATAN = 18, PI = 19,
		SQRT = 20, EXP = 21, LN = 22, LOG10 = 23, ABS = 24, INT = 25, SIGN = 26, ROUND = 27, LOOKUP = 28, INDEX = 29,
		REPT = 30, MID = 31, LEN = 32, VALUE = 33, TRUE = 34, FALSE = 35, AND = 36, OR = 37, NOT = 38, MOD = 39,
		DCOUNT = 40, DSUM = 41, DAVERAGE = 42, DMIN = 43, DMAX = 44, DSTDEV = 45, VAR = 46, DVAR = 47, TEXT = 48, LINEST = 49,
		TREND = 50, LOGEST = 51, GROWTH = 52, PV = 56, FV = 57, NPER = 58, PMT = 59,
		RATE = 60, MIRR = 61, IRR = 62, RAND = 63, MATCH = 64, DATE = 65, TIME = 66, DAY = 67, MONTH = 68, YEAR = 69,
		WEEKDAY = 70, HOUR = 71, MINUTE = 72, SECOND = 73, NOW = 74, AREAS = 75, ROWS = 76, COLUMNS = 77, OFFSET = 78,
		SEARCH = 82, TRANSPOSE = 83, TYPE = 86, ATAN2 = 97, ASIN = 98, ACOS = 99,
		CHOOSE = 100, HLOOKUP = 101, VLOOKUP = 102, ISREF = 105, LOG = 109,
		CHAR = 111, LOWER = 112, UPPER = 113, PROPER = 114, LEFT = 115, RIGHT = 116, EXACT = 117, TRIM = 118, REPLACE = 119,
		SUBSTITUTE = 120, CODE = 121, FIND = 124, CELL = 125, ISERR = 126, ISTEXT = 127, ISNUMBER = 128, ISBLANK = 129,
		T = 130, N = 131, DATEVALUE = 140, TIMEVALUE = 141, SLN = 142, SYD = 143, DDB = 144, INDIRECT = 148,
		CLEAN = 162, MDETERM = 163, MINVERSE = 164, MMULT = 165, IPMT = 167, PPMT = 168, COUNTA = 169,
		PRODUCT = 183, FACT = 184, DPRODUCT = 189, ISNONTEXT = 190, STDEVP = 193, VARP = 194, DSTDEVP = 195, DVARP = 196,
		TRUNC = 197, ISLOGICAL = 198, DCOUNTA = 199, USDOLLAR = 204, FINDB = 205, SEARCHB = 206, REPLACEB = 207, LEFTB = 208, RIGHTB = 209,
		MIDB = 210, LENB = 211, ROUNDUP = 212, ROUNDDOWN = 213, ASC = 214, DBCS = 215, RANK = 216, ADDRESS = 219,
		DAYS360 = 220, TODAY = 221, VDB = 222, MEDIAN = 227, SUMPRODUCT = 228, SINH = 229,
		COSH = 230, TANH = 231, ASINH = 232, ACOSH = 233, ATANH = 234, DGET = 235, INFO = 244, DB = 247,
		FREQUENCY = 252, EXTERNAL = 255, ERROR_TYPE = 261, AVEDEV = 269,
		BETADIST = 270, GAMMALN = 271, BETAINV = 272, BINOMDIST = 273, CHIDIST = 274, CHIINV = 275, COMBIN = 276, CONFIDENCE = 277, CRITBINOM = 278, EVEN = 279,
		EXPONDIST = 280, FDIST = 281, FINV = 282, FISHER = 283, FISHERINV = 284, FLOOR = 285, GAMMADIST = 286, GAMMAINV = 287, CEILING = 288, HYPGEOMDIST = 289,
		LOGNORMDIST = 290, LOGINV = 291, NEGBINOMDIST = 292, NORMDIST = 293, NORMSDIST = 294, NORMINV = 295, NORMSINV = 296, STANDARDIZE = 297, ODD = 298, PERMUT = 299,
		POISSON = 300, TDIST = 301, WEIBULL = 302, SUMXMY2 = 303, SUMX2MY2 = 304, SUMX2PY2 = 305, CHITEST = 306, CORREL = 307, COVAR = 308, FORECAST = 309,
		FTEST = 310, INTERCEPT = 311, PEARSON = 312, RSQ = 313, STEYX = 314, SLOPE = 315, TTEST = 316, PROB = 317, DEVSQ = 318, GEOMEAN = 319,
		HARMEAN = 320, SUMSQ = 321, KURT = 322, SKEW = 323, ZTEST = 324, LARGE = 325, SMALL = 326, QUARTILE = 327, PERCENTILE = 328, PERCENTRANK = 329,
		MODE = 330, TRIMMEAN = 331, TINV = 332, CONCATENATE = 336, POWER = 337,
		RADIANS = 342, DEGREES = 343, SUBTOTAL = 344, SUMIF = 345, COUNTIF = 346, COUNTBLANK = 347,
		ISPMT = 350, DATEDIF = 351, DATESTRING = 352, NUMBERSTRING = 353, ROMAN = 354, GETPIVOTDATA = 358, HYPERLINK = 359,
		PHONETIC = 360, AVERAGEA = 361, MAXA = 362, MINA = 363, STDEVPA = 364, VARPA = 365, STDEVA = 366, VARA = 367, BAHTTEXT = 368,
	}

	// A row of the function table: name, argument count (fixed, or the least for a variable
	// count), the class of the result and of each argument (the last repeats).
	internal class FuncItem
	{
		// name, least and most arguments, result class, argument classes (R reference, V value, A array)
		const string Table = @"
COUNT 0 30 V R|IF 2 3 R V R|ISNA 1 1 V V|ISERROR 1 1 V V|SUM 0 30 V R|AVERAGE 1 30 V R|MIN 1 30 V R|MAX 1 30 V R
ROW 0 1 V R|COLUMN 0 1 V R|NA 0 0 V|NPV 2 30 V V R|STDEV 1 30 V R|DOLLAR 1 2 V V V|FIXED 1 3 V V V V|SIN 1 1 V V
COS 1 1 V V|TAN 1 1 V V|ATAN 1 1 V V|PI 0 0 V|SQRT 1 1 V V|EXP 1 1 V V|LN 1 1 V V|LOG10 1 1 V V|ABS 1 1 V V
INT 1 1 V V|SIGN 1 1 V V|ROUND 2 2 V V V|LOOKUP 2 3 V V R|INDEX 2 4 R R V|REPT 2 2 V V V|MID 3 3 V V V V|LEN 1 1 V V
VALUE 1 1 V V|TRUE 0 0 V|FALSE 0 0 V|AND 1 30 V R|OR 1 30 V R|NOT 1 1 V V|MOD 2 2 V V V|DCOUNT 3 3 V R R R
DSUM 3 3 V R R R|DAVERAGE 3 3 V R R R|DMIN 3 3 V R R R|DMAX 3 3 V R R R|DSTDEV 3 3 V R R R|VAR 1 30 V R
DVAR 3 3 V R R R|TEXT 2 2 V V V|LINEST 1 4 A R R V V|TREND 1 4 A R R R V|LOGEST 1 4 A R R V V|GROWTH 1 4 A R R R V
PV 3 5 V V|FV 3 5 V V|NPER 3 5 V V|PMT 3 5 V V|RATE 3 6 V V|MIRR 3 3 V R V V|IRR 1 2 V R V|RAND 0 0 V
MATCH 2 3 V V R R|DATE 3 3 V V|TIME 3 3 V V|DAY 1 1 V V|MONTH 1 1 V V|YEAR 1 1 V V|WEEKDAY 1 2 V V|HOUR 1 1 V V
MINUTE 1 1 V V|SECOND 1 1 V V|NOW 0 0 V|AREAS 1 1 V R|ROWS 1 1 V R|COLUMNS 1 1 V R|OFFSET 3 5 R R V
SEARCH 2 3 V V|TRANSPOSE 1 1 A A|TYPE 1 1 V V|ATAN2 2 2 V V|ASIN 1 1 V V|ACOS 1 1 V V|CHOOSE 2 30 V V R
HLOOKUP 3 4 V V R R V|VLOOKUP 3 4 V V R R V|ISREF 1 1 V R|LOG 1 2 V V|CHAR 1 1 V V|LOWER 1 1 V V|UPPER 1 1 V V
PROPER 1 1 V V|LEFT 1 2 V V|RIGHT 1 2 V V|EXACT 2 2 V V|TRIM 1 1 V V|REPLACE 4 4 V V|SUBSTITUTE 3 4 V V|CODE 1 1 V V
FIND 2 3 V V|CELL 1 2 V V R|ISERR 1 1 V V|ISTEXT 1 1 V V|ISNUMBER 1 1 V V|ISBLANK 1 1 V V|T 1 1 V R|N 1 1 V R
DATEVALUE 1 1 V V|TIMEVALUE 1 1 V V|SLN 3 3 V V|SYD 4 4 V V|DDB 4 5 V V|INDIRECT 1 2 R V|CLEAN 1 1 V V
MDETERM 1 1 V A|MINVERSE 1 1 A A|MMULT 2 2 A A|IPMT 4 6 V V|PPMT 4 6 V V|COUNTA 0 30 V R|PRODUCT 0 30 V R
FACT 1 1 V V|DPRODUCT 3 3 V R|ISNONTEXT 1 1 V V|STDEVP 1 30 V R|VARP 1 30 V R|DSTDEVP 3 3 V R|DVARP 3 3 V R
TRUNC 1 2 V V|ISLOGICAL 1 1 V V|DCOUNTA 3 3 V R|USDOLLAR 1 2 V V|FINDB 2 3 V V|SEARCHB 2 3 V V|REPLACEB 4 4 V V
LEFTB 1 2 V V|RIGHTB 1 2 V V|MIDB 3 3 V V|LENB 1 1 V V|ROUNDUP 2 2 V V|ROUNDDOWN 2 2 V V|ASC 1 1 V V|DBCS 1 1 V V
RANK 2 3 V V R V|ADDRESS 2 5 V V|DAYS360 2 3 V V|TODAY 0 0 V|VDB 5 7 V V|MEDIAN 1 30 V R|SUMPRODUCT 1 30 V A
SINH 1 1 V V|COSH 1 1 V V|TANH 1 1 V V|ASINH 1 1 V V|ACOSH 1 1 V V|ATANH 1 1 V V|DGET 3 3 V R|INFO 1 1 V V|DB 4 5 V V
FREQUENCY 2 2 A R R|EXTERNAL 1 30 V R|ERROR.TYPE 1 1 V V|AVEDEV 1 30 V R|BETADIST 3 5 V V|GAMMALN 1 1 V V
BETAINV 3 5 V V|BINOMDIST 4 4 V V|CHIDIST 2 2 V V|CHIINV 2 2 V V|COMBIN 2 2 V V|CONFIDENCE 3 3 V V|CRITBINOM 3 3 V V
EVEN 1 1 V V|EXPONDIST 3 3 V V|FDIST 3 3 V V|FINV 3 3 V V|FISHER 1 1 V V|FISHERINV 1 1 V V|FLOOR 2 2 V V
GAMMADIST 4 4 V V|GAMMAINV 3 3 V V|CEILING 2 2 V V|HYPGEOMDIST 4 4 V V|LOGNORMDIST 3 3 V V|LOGINV 3 3 V V
NEGBINOMDIST 3 3 V V|NORMDIST 4 4 V V|NORMSDIST 1 1 V V|NORMINV 3 3 V V|NORMSINV 1 1 V V|STANDARDIZE 3 3 V V
ODD 1 1 V V|PERMUT 2 2 V V|POISSON 3 3 V V|TDIST 3 3 V V|WEIBULL 4 4 V V|SUMXMY2 2 2 V A|SUMX2MY2 2 2 V A
SUMX2PY2 2 2 V A|CHITEST 2 2 V A|CORREL 2 2 V A|COVAR 2 2 V A|FORECAST 3 3 V V A|FTEST 2 2 V A|INTERCEPT 2 2 V A
PEARSON 2 2 V A|RSQ 2 2 V A|STEYX 2 2 V A|SLOPE 2 2 V A|TTEST 4 4 V A A V|PROB 3 4 V A A V|DEVSQ 1 30 V R
GEOMEAN 1 30 V R|HARMEAN 1 30 V R|SUMSQ 0 30 V R|KURT 1 30 V R|SKEW 1 30 V R|ZTEST 2 3 V R V|LARGE 2 2 V R V
SMALL 2 2 V R V|QUARTILE 2 2 V R V|PERCENTILE 2 2 V R V|PERCENTRANK 2 3 V R V|MODE 1 30 V A|TRIMMEAN 2 2 V R V
TINV 2 2 V V|CONCATENATE 0 30 V V|POWER 2 2 V V|RADIANS 1 1 V V|DEGREES 1 1 V V|SUBTOTAL 2 30 V V R
SUMIF 2 3 V R V R|COUNTIF 2 2 V R V|COUNTBLANK 1 1 V R|ISPMT 4 4 V V|DATEDIF 3 3 V V|DATESTRING 1 1 V V
NUMBERSTRING 2 2 V V|ROMAN 1 2 V V|GETPIVOTDATA 2 30 V V R V|HYPERLINK 1 2 V V|PHONETIC 1 1 V R|AVERAGEA 1 30 V R
MAXA 1 30 V R|MINA 1 30 V R|STDEVPA 1 30 V R|VARPA 1 30 V R|STDEVA 1 30 V R|VARA 1 30 V R|BAHTTEXT 1 1 V V";

		/// <summary>
		/// Keyed by function id; holds one FuncItem per table row.
		/// </summary>
		static Dictionary<FuncItemType, FuncItem> _items = new Dictionary<FuncItemType, FuncItem>();
		/// <summary>
		/// Case-insensitive, so "sum" and "SUM" resolve alike. Keys keep the table's spelling, so
		/// it is ERROR.TYPE with its dot, not the enum's underscore form.
		/// </summary>
		static Dictionary<string, FuncItemType> _names = new Dictionary<string, FuncItemType>(StringComparer.OrdinalIgnoreCase);

		static FuncItem()
		{
			// Splitting on '|', '\r' and '\n' yields one entry per function. RemoveEmptyEntries
			// drops the empty piece before the first row and the ones between '\r' and '\n'.
			foreach (string row in Table.Split(new[] { '|', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				// Fields are separated by single spaces: f[0] name, f[1] least and f[2] most
				// arguments, f[3] result class, f[4] onward the argument classes.
				string[] f = row.Split(' ');
				// Enum.Parse throws for a name with no enum member. That fails the type
				// initializer, and every later use of FuncItem then throws
				// TypeInitializationException, so each table name must match a member.
				var type = (FuncItemType)Enum.Parse(typeof(FuncItemType), f[0].Replace('.', '_'));
				int min = int.Parse(f[1]), max = int.Parse(f[2]);
				ParamClassType[] classes = null;
				// Functions that take no arguments (NA, PI, TRUE, FALSE, RAND, NOW, TODAY) keep
				// null ParamClasses.
				if (max > 0)
				{
					// Length is the larger of the least count (raised to 1) and the number of
					// listed classes. For MATCH 2 3 V V R R, three classes are listed and least is
					// 2, so the length is 3: Value, Ref, Ref. For DATE 3 3 V V, one class is
					// listed and least is 3, so the length is 3.
					classes = new ParamClassType[Math.Max(Math.Max(min, 1), f.Length - 4)];
					// Math.Min clamps the index to the last field, so slots past the listed
					// classes repeat the last one. DATE gets Value three times; SUM 0 30 V R gets
					// a single Ref slot.
					for (int i = 0; i < classes.Length; i++)
						classes[i] = ClassOf(f[Math.Min(4 + i, f.Length - 1)]);
				}
				// A later row with the same id would replace the earlier one; each id appears once
				// in the table.
				_items[type] = new FuncItem(f[0], min, max, ClassOf(f[3]), classes);
				// Besides these, the name "SPECIAL" is added after the loop and also maps to IF.
				_names[f[0]] = type;
			}
			// IF as the parser builds it, with its jump attributes
			_names["SPECIAL"] = FuncItemType.IF;
		}

		static ParamClassType ClassOf(string code)
		{
			// Any code other than R or A, V included, gives Value.
			return code == "R" ? ParamClassType.Ref : code == "A" ? ParamClassType.Array : ParamClassType.Value;
		}

		FuncItem(string name, int min, int max, ParamClassType returnClass, ParamClassType[] paramClasses)
		{
			Name = name;
			// Only the least count is stored; the most count from the table is not kept.
			ArgumentCount = min;
			// True when least equals most. ROUND 2 2 is fixed at two arguments; IF 2 3 is not.
			Fixed = min == max;
			ReturnClass = returnClass;
			// Null for functions without arguments; otherwise at least one entry, indexed by
			// argument position.
			ParamClasses = paramClasses;
		}

		public string Name { get; private set; }
		public ParamClassType ReturnClass { get; private set; }
		public ParamClassType[] ParamClasses { get; private set; }
		public int ArgumentCount { get; private set; }
		public bool Fixed { get; private set; }

		internal static FuncItem Get(FuncItemType type)
		{
			FuncItem item;
			// Null when the id has no row, for example UNKNOWN or an id in a gap of the numbering.
			return _items.TryGetValue(type, out item) ? item : null;
		}

		internal static FuncItemType Lookup(string name)
		{
			FuncItemType type;
			// Matching ignores case and uses the table spelling, so "error.type" finds ERROR_TYPE
			// while "ERROR_TYPE" gives UNKNOWN.
			return _names.TryGetValue(name, out type) ? type : FuncItemType.UNKNOWN;
		}
	}
}
