namespace C1.WPF.DataGrid.Excel
{
	/// <summary>
	/// Base class used to configure different formats of export.
	/// </summary>
    public abstract class SaveOptions
    {
        /// <summary>
        /// Each concrete options type builds the exporter for its own format.
        /// </summary>
        internal abstract ExporterBase CreateExporter(C1DataGrid dataGrid);
    }
}
