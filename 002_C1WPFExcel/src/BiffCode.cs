namespace C1.WPF.Excel
{
	// BIFF8 record ids.
	internal enum BiffCode : ushort
	{
		CONTINUE = 0x003C,
		XF = 0x00E0,
	}
}
