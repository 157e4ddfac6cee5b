using System;

namespace C1.WPF.DataGrid.Excel
{
	internal static class TypeExtensions
	{
		/// <summary>
		/// True for the integral and floating-point types and decimal; enums and char are not
		/// numbers.
		/// </summary>
		public static bool IsNumeric(this Type type)
		{
			if (type == null || type.IsEnum)
				return false;
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
					return true;
				default:
					return false;
			}
		}
	}
}
