namespace C1.WPF.Excel
{
	// An EXTERNNAME entry: an add-in function name (a formula's unknown function) and its formula text.
	internal class BiffExtName
	{
		public BiffExtName(C1XLBook book, string name, string formula)
		{
			Name = name;
			Formula = formula;
		}

		public string Name { get; private set; }
		public string Formula { get; private set; }
	}
}
