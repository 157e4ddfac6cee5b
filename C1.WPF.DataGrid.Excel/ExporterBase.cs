/*
 * Holds the grid, the options and a source context shared by concrete exporters. The source
 * context is created once in the constructor through a virtual factory. Subclasses implement
 * stream export, and file export wraps it in a new file stream.
 */
using System.IO;

namespace C1.WPF.DataGrid.Excel
{
	/// <summary>
	/// Base class used for exports.
	/// </summary>
    abstract class ExporterBase
    {
        readonly C1DataGrid _dataGrid;
        readonly SaveOptions _options;
        readonly ExportSourceContext _sourceContext;

        public ExporterBase(C1DataGrid dataGrid, SaveOptions options)
        {
            _dataGrid = dataGrid;
            _options = options;
            // This virtual call runs before any derived constructor body, so overrides must rely
            // only on their arguments.
            _sourceContext = CreateSourceContext(dataGrid, options);
        }


        #region ** properties

        public C1DataGrid DataGrid
        {
            get { return _dataGrid; }
        }

        public SaveOptions Options
        {
            get { return _options; }
        }

        public ExportSourceContext SourceContext
        {
            get { return _sourceContext; }
        }

        #endregion


        #region ** public interface

        public abstract void Export(System.IO.Stream stream);

        /// <summary>
        /// Creates or overwrites the file and disposes it after export, even if export throws.
        /// </summary>
        public void Export(string fileName)
        {
            using (FileStream file = new FileStream(fileName, FileMode.Create))
            {
                this.Export(file);
            }
        }

        #endregion


        #region ** protected (overrides)

        protected virtual ExportSourceContext CreateSourceContext(C1DataGrid dataGrid, SaveOptions options)
        {
            return new ExportSourceContext(dataGrid, options);
        }

        #endregion
    }
}
