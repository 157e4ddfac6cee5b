/*
 * Writes the rows of a C1DataGrid into the first sheet of a new C1XLBook and saves it in the
 * format the options choose. Export walks the source context row by row: group rows open headers
 * and close pending footers through a stack, and item rows become data cells. Every Generate
 * method shares one ExcelTargetContext. Its VertOffset is the next free sheet row, and Export sets
 * ContentIndent and GroupLevel before each call. Cell styles merge grid, column, row and cell
 * property bags into XLStyle objects, with colors blended over a substrate color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Markup;
using C1.WPF.DataGrid;
using C1.WPF.Excel;

namespace C1.WPF.DataGrid.Excel
{
    /// <summary>
    /// Implements exporting grid's contents to Excel format.
    /// </summary>
    /// <remarks>
    /// Supported features of this exporter include: various styles, grid lines, multi-level grouping, images.
    /// </remarks>
    internal class ExcelExporter : ExporterBase
    {
        readonly ExcelSaveOptions _options;
        /// <summary>
        /// Base color that every filled background is set to or blended over. It comes from the
        /// source context's substrate brush, or is white.
        /// </summary>
        readonly System.Windows.Media.Color _substrateColor;

        /// <summary>
        /// Row height in twips applied to each data row. It stays null unless KeepRowHeights is set
        /// and the grid row height is absolute, which leaves rows at the sheet default.
        /// </summary>
        int? _rowHeightTw = null;

        /// <summary>
        /// Border line style used for grid lines in styles built from property bags.
        /// </summary>
        const XLLineStyleEnum GridLineStyle = XLLineStyleEnum.Thin;

        #region ** properties

        /// <summary>
        /// Dependency properties used as keys in the property bags. InitExcelStyleFromStandardBag
        /// compares each bag key against these fields.
        /// </summary>
        internal static readonly DependencyProperty PropGridColumn_HorizontalAlignment = DataGridColumn.HorizontalAlignmentProperty;
        internal static readonly DependencyProperty PropGridColumn_VerticalAlignment = DataGridColumn.VerticalAlignmentProperty;
        internal static readonly DependencyProperty PropGridBoundColumn_TextWrapping = DataGridBoundColumn.TextWrappingProperty;
        internal static readonly DependencyProperty PropControl_Background = Control.BackgroundProperty;
        internal static readonly DependencyProperty PropControl_Foreground = Control.ForegroundProperty;
        internal static readonly DependencyProperty PropControl_FontFamily = Control.FontFamilyProperty;
        internal static readonly DependencyProperty PropControl_FontSize = Control.FontSizeProperty;
        internal static readonly DependencyProperty PropControl_FontStretch = Control.FontStretchProperty;
        internal static readonly DependencyProperty PropControl_FontStyle = Control.FontStyleProperty;
        internal static readonly DependencyProperty PropControl_FontWeight = Control.FontWeightProperty;
        internal static readonly DependencyProperty PropControl_VerticalAlignment = FrameworkElement.VerticalAlignmentProperty;
        internal static readonly DependencyProperty PropGrid_HorizontalGridLinesBrush = C1DataGrid.HorizontalGridLinesBrushProperty;
        internal static readonly DependencyProperty PropGrid_VerticalGridLinesBrush = C1DataGrid.VerticalGridLinesBrushProperty;

        /// <summary>
        /// Keys passed to ExportUtils.GetStyleProperties when reading a cell presenter style. Text
        /// wrapping and the grid line brushes come from other bags instead.
        /// </summary>
        static readonly DependencyProperty[] _rowCellStyleProperties = new DependencyProperty[]
        {
            PropGridColumn_HorizontalAlignment,
            PropGridColumn_VerticalAlignment,
            PropControl_Background,
            PropControl_Foreground,
            PropControl_FontFamily,
            PropControl_FontSize,
            PropControl_FontStretch,
            PropControl_FontStyle,
            PropControl_FontWeight
        };

        /// <summary>
        /// Column headers read the same property list; this is the same array instance.
        /// </summary>
        static readonly DependencyProperty[] _columnHeaderStyleProperties = _rowCellStyleProperties;

        public ExcelSaveOptions Options
        {
            get { return _options; }
        }

        private System.Windows.Media.Color SubstrateColor
        {
            get { return _substrateColor; }
        }

        /// <summary>
        /// True only when the options ask for collapsible groups and the grid has at least one
        /// grouping level. Otherwise outline levels and collapsing are skipped.
        /// </summary>
        private bool EffectiveCollapsibleGroups
        {
            get { return this.Options.CollapsibleGroups && this.SourceContext.GroupCount > 0; }
        }

        #endregion


        #region ** ctor

        /// <summary>
        /// The base constructor has already built SourceContext through CreateSourceContext, so the
        /// substrate brush can be read here.
        /// </summary>
        public ExcelExporter(C1DataGrid dataGrid, ExcelSaveOptions options)
            : base(dataGrid, options)
        {
            _options = options;

            _substrateColor = this.GetSubstrateColor(this.SourceContext.SubstrateBrush);
        }


        #endregion


        #region ** protected (overrides)

        /// <summary>
        /// Runs from the base constructor before this constructor's body, so it may use only its
        /// parameters. The options must be an ExcelSaveOptions, or the cast throws.
        /// </summary>
        protected override ExportSourceContext CreateSourceContext(C1DataGrid dataGrid, SaveOptions options)
        {
            return new ExcelSourceContext(dataGrid, (ExcelSaveOptions)options);
        }

        #endregion


        #region ** IExporter Members

		public override void Export(Stream stream)
		{
			ExcelTargetContext targetContext = new ExcelTargetContext();
			var groupCount = SourceContext.GroupCount;
			var startCol = 0;
			// Group headers whose footers are still pending, innermost on top.
			var groupRowStack = new Stack<DataGridGroupRow>();

			var book = new C1XLBook();
			var sheet = book.Sheets[0];

			targetContext.HorzOffset = startCol;
			targetContext.Sheet = sheet;
			
            this.GenerationStarted();

            this.GenerateDocumentHeader(targetContext);

            // The page header starts after one indent column per grouping level.
            targetContext.ContentIndent = groupCount;
            this.GeneratePageHeader(targetContext);

            while (SourceContext.MoveNext())
            {
                if (SourceContext.CurrentAsGroupRow != null)
                {
                    var groupRow = SourceContext.CurrentAsGroupRow;

                    // Closes each pending group at the same or a deeper level than the new group,
                    // innermost first, and stops at the first shallower one. Example with levels
                    // 0, 1, 1, 0: the second level-1 row closes the first, and the last level-0
                    // row closes the open level-1 group and then the first level-0 group. Groups
                    // left on the stack after the last row get no footer call.
                    while (groupRowStack.Count > 0)
                    {
                        var groupFooterToBeDone = groupRowStack.Peek();
                        if (groupRow.Level <= groupFooterToBeDone.Level)
                        {
                            targetContext.ContentIndent = groupFooterToBeDone.Level;
                            targetContext.GroupLevel = groupFooterToBeDone.Level;
                            this.GenerateGroupFooter(targetContext, groupFooterToBeDone);
                            groupRowStack.Pop();
                        }
                        if (groupRow.Level >= groupFooterToBeDone.Level)
                        {
                            break;
                        }
                    }

                    groupRowStack.Push(groupRow);
                    // Group text is indented by its level, so a level-1 header lands one column
                    // right of a level-0 header.
                    targetContext.ContentIndent = groupRow.Level;
                    targetContext.GroupLevel = groupRow.Level;
                    this.GenerateGroupHeader(targetContext, groupRow);
                }
                else if (SourceContext.CurrentRow.Type == DataGridRowType.Item)
                {
                    // Item rows always start after all indent columns; row types other than group
                    // and item are skipped.
                    targetContext.ContentIndent = groupCount;
                    this.GenerateRow(targetContext, SourceContext.CurrentRow);
                }
            }

            targetContext.ContentIndent = groupCount;
            this.GeneratePageFooter(targetContext);

            targetContext.ContentIndent = startCol;
            this.GenerateDocumentFooter(targetContext);

            // The stream receives nothing until this save, which uses the native format from the
            // options.
            book.Save(stream, Options.NativeFileFormat);
		}


        #endregion

        #region ** private methods

        private void GenerationStarted()
        {
            // Converts the grid row height, at least 1 pixel, to twips once so every GenerateRow
            // call can reuse it.
            if (Options.KeepRowHeights)
            {
                var rowHeight = DataGrid.RowHeight;
                if (rowHeight.IsAbsolute)
                {
                    _rowHeightTw = this.PixelsToTwips(System.Math.Max(1, DataGrid.RowHeight.Value));
                }
            }
        }

		private void GenerateDocumentHeader(ExcelTargetContext targetContext)
		{
		}

		private void GenerateDocumentFooter(ExcelTargetContext targetContext)
		{
		}

        /// <summary>
        /// Freezes the grid's frozen top rows plus the header row, and the frozen columns plus
        /// every indent column. Example: one frozen top row with headers shown and VertOffset 0
        /// freezes 2 rows; one frozen column with 2 groups and HorzOffset 0 freezes 3 columns. When
        /// headers are shown, it then writes the header row at VertOffset.
        /// </summary>
        private void GeneratePageHeader(ExcelTargetContext targetContext)
        {
            var frozenRowsCount = DataGrid.FrozenTopRowsCount;
            if (SourceContext.ShowColumnHeaders)
            {
                frozenRowsCount++;
            }

            if (frozenRowsCount > 0)
            {
                targetContext.Sheet.Rows.Frozen = frozenRowsCount + targetContext.VertOffset;
            }
            if (DataGrid.FrozenColumnCount > 0)
            {
                targetContext.Sheet.Columns.Frozen = targetContext.HorzOffset + SourceContext.GroupCount + DataGrid.FrozenColumnCount;
            }

            if (SourceContext.ShowColumnHeaders)
            {
                // Uses the indent set by Export, so header cells line up with data cells.
                var startColIdx = targetContext.HorzOffset + targetContext.ContentIndent;

                // col widths and headers
                for (int i = 0; i < SourceContext.ExportColumns.Count; i++)
                {
                    int colIdx = startColIdx + i;
                    ExportColumn exportColumn = SourceContext.ExportColumns[i];
                    XLColumn excelCol = targetContext.Sheet.Columns[colIdx];
                    // A zero actual width keeps the sheet's default column width.
                    if (Options.KeepColumnWidths && exportColumn.GridColumn.ActualWidth > 0)
                    {
                        excelCol.Width = this.PixelsToTwips(exportColumn.GridColumn.ActualWidth);
                    }
                    XLCell excelCell = targetContext.Sheet[targetContext.VertOffset, colIdx];
                    excelCell.Value = exportColumn.GetHeaderText();
                    excelCell.Style = this.CreateExcelColumnHeaderStyle(targetContext, i);
                }

                // header bg color
                this.FillCells(targetContext.Sheet, targetContext.VertOffset, targetContext.VertOffset, targetContext.HorzOffset, startColIdx - 1, SubstrateColor, true, true, true);

                // update widths of indent columns (keep them to 1px)
                int indentWidth = this.PixelsToTwips(System.Math.Max(1, this.DataGrid.IndentWidth));
                // Indent columns run from HorzOffset to the column before the first data column;
                // with no grouping this loop does not run.
                for (int i = targetContext.HorzOffset; i < startColIdx; i++)
                {
                    targetContext.Sheet.Columns[i].Width = indentWidth;
                }

                // A negative header height is clamped to zero before conversion.
                targetContext.Sheet.Rows[targetContext.VertOffset].Height = this.PixelsToTwips(Math.Max(0.0, this.DataGrid.ColumnHeaderHeight));

                // Content rows start below the header row.
                targetContext.VertOffset++;
            }
        }

        private void GeneratePageFooter(ExcelTargetContext targetContext)
        {
        }

        /// <summary>
        /// Writes the group text in the column matching its level. Indent cells to its left get
        /// substrate fill, and the text column through the last data column get the substrate
        /// shaded by DarkeningColor. Only top and bottom borders can appear, and only when
        /// horizontal grid lines are shown. Example: HorzOffset 0, 2 groups, 3 columns, level 1:
        /// column 0 is indent fill, the text goes in column 1, and the shaded fill covers columns 1
        /// to 4.
        /// </summary>
        private void GenerateGroupHeader(ExcelTargetContext targetContext, DataGridGroupRow groupRow)
        {
            int colIdx = targetContext.HorzOffset + targetContext.ContentIndent;

            XLRow row = targetContext.Sheet.Rows[targetContext.VertOffset];
            XLCell cell = targetContext.Sheet[targetContext.VertOffset, colIdx];
            String groupText = groupRow.GetGroupText();
            // Falls back to the data item's text, or to an empty string when there is no data
            // item.
            if (String.IsNullOrEmpty(groupText))
            {
                groupText = (groupRow.DataItem != null ? groupRow.DataItem.ToString() : String.Empty);
            }
            cell.Value = groupText;

            // header bg color
            this.FillCells(targetContext.Sheet, targetContext.VertOffset, targetContext.VertOffset, targetContext.HorzOffset, colIdx - 1, SubstrateColor);
            this.FillCells(targetContext.Sheet, targetContext.VertOffset, targetContext.VertOffset, 
                colIdx, targetContext.HorzOffset + SourceContext.GroupCount + SourceContext.ExportColumns.Count - 1, 
                ExportUtils.BlendColors(SubstrateColor, DarkeningColor), false, SourceContext.ShowHorzGridLines, true);

            if (this.EffectiveCollapsibleGroups)
            {
                // A group header sits at its own level, so level-0 headers stay outside every
                // outline group.
                row.OutlineLevel = targetContext.GroupLevel;
                this.AdjustCollapsibleGroupingVisibility(row);
            }

            targetContext.VertOffset++;
        }

        /// <summary>
        /// Adds an empty spacer row after a closed group, only for collapsible groups and only for
        /// levels above the innermost one. The row takes outline level GroupLevel + 1, so it folds
        /// with the group's contents. Example: with 2 grouping levels only level-0 groups get this
        /// row, at outline level 1.
        /// </summary>
        private void GenerateGroupFooter(ExcelTargetContext targetContext, DataGridGroupRow groupRow)
        {
            if (this.EffectiveCollapsibleGroups)
            {
                if (targetContext.GroupLevel < this.SourceContext.GroupCount - 1)
                {
                    var row = targetContext.Sheet.Rows[targetContext.VertOffset];
                    row.OutlineLevel = targetContext.GroupLevel + 1;
                    this.FillCells(targetContext.Sheet, targetContext.VertOffset, targetContext.VertOffset,
                        targetContext.HorzOffset, 
                        targetContext.HorzOffset + SourceContext.GroupCount + SourceContext.ExportColumns.Count - 1,
                        SubstrateColor);
                    // The empty string goes into sheet column 0, whatever HorzOffset is.
                    targetContext.Sheet[targetContext.VertOffset, 0].Value = String.Empty;
                    this.AdjustCollapsibleGroupingVisibility(row);
                    targetContext.VertOffset++;
                }
            }
        }

        /// <summary>
        /// Writes one data row at VertOffset. Each export column gets a value, a style and, for
        /// bound columns, an optional number format. Indent cells get substrate fill, and the row's
        /// outline level is one deeper than the current group level.
        /// </summary>
        private void GenerateRow(ExcelTargetContext targetContext, DataGridRow row)
        {
            int startColIdx = targetContext.HorzOffset + targetContext.ContentIndent;

            XLRow excelRow = targetContext.Sheet.Rows[targetContext.VertOffset];
            if (_rowHeightTw.HasValue)
            {
                excelRow.Height = _rowHeightTw.Value;
            }

            for (int i = 0; i < SourceContext.ExportColumns.Count; i++)
            {
                ExportColumn exportColumn = SourceContext.ExportColumns[i];
                XLCell excelCell = targetContext.Sheet[targetContext.VertOffset, startColIdx + i];

                // GetAdjustedCellValue turns every BitmapSource into a WriteableBitmap, so images
                // reach the branch below.
                var cellValue = this.GetAdjustedCellValue(exportColumn.GetValue(row));
                var cellValueWritableImage = cellValue as WriteableBitmap;
                if (cellValueWritableImage != null)
                {
                    if (Options.SaveImages)
					{
						// The picture is sized to the cell's current column width and row height,
						// using sheet defaults where either is unset. It is centered with aspect
						// fit.
						var shape = new XLPictureShape(
							cellValueWritableImage,
							new Size(
								EffectiveColumnWidth(targetContext.Sheet, startColIdx + i),
								EffectiveRowHeightTw(targetContext.Sheet, targetContext.VertOffset)),
							HorizontalAlignment.Center,
							VerticalAlignment.Center,
							ImageScaling.AspectFit);
						var sr = shape.Rectangle;
						// Inflating by -15 moves every edge 15 units inward. This shrinks the
						// width and height by 30 each, leaving a margin around the image.
						sr.Inflate(-15, -15);
						shape.Rectangle = sr;
                        excelCell.Value = shape;
                    }
                    else
                    {
                        // With SaveImages off, the image cell is left empty.
                        excelCell.Value = null;
                    }
                }
                else
                {
                    excelCell.Value = cellValue;
                }
                excelCell.Style = this.CreateExcelRowCellStyle(targetContext, row, i);

				var dataGridBoundColumn = exportColumn.GridColumn as DataGridBoundColumn;
				if (dataGridBoundColumn != null)
				{
					// A format is converted when the value is a DateTime, even without a column
					// Format, or when the column has a Format. A null value passes a null type. If
					// the conversion yields nothing, the style's format is left alone.
					var dataType = ExportUtils.IsAnyNull(cellValue) ? null : cellValue.GetType();
					var format = dataGridBoundColumn.Format ?? String.Empty;
					string xlsFormat = null;
					if (typeof(DateTime).Equals(dataType) || !String.IsNullOrEmpty(format))
					{
						xlsFormat = XLStyle.FormatDotNetToXL(format, dataType);
					}
					if (!String.IsNullOrEmpty(xlsFormat))
					{
						// Creates a style if the cell has none, so the format has a style to live
						// on.
						if (excelCell.Style == null)
						{
							excelCell.Style = new XLStyle(targetContext.Sheet.Book);
						}
						excelCell.Style.Format = xlsFormat;
					}
				}
			}

            // Indent cells to the left of the data get plain substrate fill without borders.
            this.FillCells(targetContext.Sheet, targetContext.VertOffset, targetContext.VertOffset, targetContext.HorzOffset, startColIdx - 1, SubstrateColor);

            if (this.EffectiveCollapsibleGroups)
            {
                // Data rows sit one outline level below their group header; under a level-1 header
                // they get level 2.
                excelRow.OutlineLevel = targetContext.GroupLevel + 1;
                this.AdjustCollapsibleGroupingVisibility(excelRow);
            }

            targetContext.VertOffset++;
        }

        /// <summary>
        /// Builds a new workbook style for one data cell. Foreground alternates by LocalIndex
        /// parity: index 3 is odd, so it uses AlternatingRowForeground. Grid line brushes are added
        /// only for the lines shown. The column's alignment and wrapping and the cell presenter
        /// style are joined through ExportUtils.MergePropertyBags. The background starts at the
        /// substrate, blends in the row background, then the cell style background.
        /// </summary>
        private XLStyle CreateExcelRowCellStyle(ExcelTargetContext targetContext, DataGridRow row, int columnIdx)
        {
            var exportColumn = SourceContext.ExportColumns[columnIdx];
            var gridColumn = exportColumn.GridColumn;
            var gridBoundColumn = gridColumn as DataGridBoundColumn;

            // properties set at different levels
            bool isOddRow = (row.LocalIndex % 2 == 1);
            Style gridCellStyle = row.GetCellPresenterStyle(gridColumn);
            Style gridRowStyle = row.GetRowPresenterStyle();
            Dictionary<DependencyProperty, object> gridCellStyleBag = ExportUtils.GetStyleProperties(_rowCellStyleProperties, gridCellStyle);
            Dictionary<DependencyProperty, object> gridColumnPropertyBag = new Dictionary<DependencyProperty, object>()
            {
                { PropGridColumn_HorizontalAlignment, gridColumn.HorizontalAlignment },
                { PropGridColumn_VerticalAlignment, gridColumn.VerticalAlignment }
            };

            if (gridBoundColumn != null)
            {
                // TextWrapping exists only on bound columns.
                gridColumnPropertyBag.Add(PropGridBoundColumn_TextWrapping, gridBoundColumn.TextWrapping);
            }
            Dictionary<DependencyProperty, object> gridSpecialPropertyBag = new Dictionary<DependencyProperty, object>()
            {
                {
                    PropControl_Foreground,
                    isOddRow ? DataGrid.AlternatingRowForeground: DataGrid.RowForeground
                }
            };
            ExportUtils.AddFontPropertiesToBag(DataGrid, gridSpecialPropertyBag);

            if (SourceContext.ShowHorzGridLines)
            {
                gridSpecialPropertyBag[PropGrid_HorizontalGridLinesBrush] = DataGrid.HorizontalGridLinesBrush;
            }
            if (SourceContext.ShowVertGridLines)
            {
                gridSpecialPropertyBag[PropGrid_VerticalGridLinesBrush] = DataGrid.VerticalGridLinesBrush;
            }

            var compoundBag = ExportUtils.MergePropertyBags(gridSpecialPropertyBag, gridColumnPropertyBag, gridCellStyleBag);

            Brush backgroundBrush;
            // A background set in the row presenter style replaces the grid's row and alternating
            // backgrounds.
            if (!ExportUtils.TryGetStyleValue(PropControl_Background, gridRowStyle, out backgroundBrush))
            {
                backgroundBrush = isOddRow ?
                    DataGrid.AlternatingRowBackground : DataGrid.RowBackground;
            }
            var mergedBackgroundColor = SubstrateColor;
            // A null brush, or one BrushToColor gives no color for, leaves the substrate color
            // unchanged.
            if (backgroundBrush != null)
            {
                var wpfColor = ExportUtils.BrushToColor(backgroundBrush);
                if (wpfColor.HasValue)
                {
                    mergedBackgroundColor = ExportUtils.BlendColors(mergedBackgroundColor, wpfColor.Value);
                }
            }

            // cell background overrides other backgrounds
            object cellBackgroundBrushOrColor;
            if (gridCellStyleBag.TryGetValue(PropControl_Background, out cellBackgroundBrushOrColor))
            {
                var cellBackgroundBrush = cellBackgroundBrushOrColor as Brush;
                if (cellBackgroundBrush != null)
                {
                    var cellBackgroundColor = ExportUtils.BrushToColor(cellBackgroundBrush);
                    if (cellBackgroundColor.HasValue)
                    {
                        mergedBackgroundColor = ExportUtils.BlendColors(mergedBackgroundColor, cellBackgroundColor.Value);
                    }
                }

            }
            // Stored as a Color, which InitExcelStyleFromStandardBag accepts as well as brushes.
            compoundBag[PropControl_Background] = mergedBackgroundColor;

            // workbook level shared style instance
            if (compoundBag.Count > 0)
            {
                var excelStyle = new XLStyle(targetContext.Sheet.Book);
                InitExcelStyleFromStandardBag(excelStyle, compoundBag);
                return excelStyle;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a header cell style from base values: the grid font, both grid line brushes
        /// whatever the shown-lines settings are, and centered vertical alignment. These are merged
        /// with the column's header presenter style, and the background is blended over the
        /// substrate.
        /// </summary>
        private XLStyle CreateExcelColumnHeaderStyle(ExcelTargetContext targetContext, int columnIdx)
        {
            var exportColumn = SourceContext.ExportColumns[columnIdx];
            var gridColumn = exportColumn.GridColumn;

            Style gridStyle = gridColumn.GetColumnHeaderPresenterStyle();

            Dictionary<DependencyProperty, object> workingPropertyBag = new Dictionary<DependencyProperty, object>(5);
            ExportUtils.AddFontPropertiesToBag(DataGrid, workingPropertyBag);
			workingPropertyBag[PropGrid_HorizontalGridLinesBrush] = DataGrid.HorizontalGridLinesBrush;
			workingPropertyBag[PropGrid_VerticalGridLinesBrush] = DataGrid.VerticalGridLinesBrush;
			workingPropertyBag[PropGridColumn_VerticalAlignment] = VerticalAlignment.Center;

            var elementPropertyBag = ExportUtils.GetStyleProperties(_columnHeaderStyleProperties, gridStyle);
            elementPropertyBag = ExportUtils.MergePropertyBags(workingPropertyBag, elementPropertyBag);

            var mergedBackgroundColor = SubstrateColor;
            object cellBackgroundBrushOrColor;
            if (elementPropertyBag.TryGetValue(PropControl_Background, out cellBackgroundBrushOrColor))
            {
                var cellBackgroundBrush = cellBackgroundBrushOrColor as Brush;
                if (cellBackgroundBrush != null)
                {
                    var cellBackgroundColor = ExportUtils.BrushToColor(cellBackgroundBrush);
                    if (cellBackgroundColor.HasValue)
                    {
                        mergedBackgroundColor = ExportUtils.BlendColors(mergedBackgroundColor, cellBackgroundColor.Value);
                    }
                }
            }
            elementPropertyBag[PropControl_Background] = mergedBackgroundColor;

            // workbook level shared style instance
            var excelStyle = new XLStyle(targetContext.Sheet.Book);
            InitExcelStyleFromStandardBag(excelStyle, elementPropertyBag);
            return excelStyle;
        }

		/// <summary>
		/// Copies each recognized bag entry onto the style; unknown keys and values of the wrong
		/// type are ignored. Font parts are collected in the loop and applied after it. The font is
		/// built only when both family and size are present, and it takes ForeColor whatever order
		/// the bag enumerates in.
		/// </summary>
		private static void InitExcelStyleFromStandardBag(XLStyle style, Dictionary<DependencyProperty, object> propertyBag)
		{
			if (style == null || propertyBag == null)
				return;

			FontFamily family = null;
			double? size = null;
			FontStretch? stretch = null;
			FontStyle? fStyle = null;
			FontWeight? weight = null;

			foreach (var pair in propertyBag)
			{
				var propInfo = pair.Key;
				object value = pair.Value;
				if (propInfo == PropGridColumn_HorizontalAlignment)
				{
					if (value is HorizontalAlignment)
						style.AlignHorz = GetExcelHorzAlignment((HorizontalAlignment)value);
				}
				else if (propInfo == PropGridColumn_VerticalAlignment)
				{
					if (value is VerticalAlignment)
						style.AlignVert = GetExcelVertAlignment((VerticalAlignment)value);
				}
				else if (propInfo == PropGridBoundColumn_TextWrapping)
				{
					if (value is TextWrapping)
						style.WordWrap = (TextWrapping)value != TextWrapping.NoWrap;
				}
				else if (propInfo == PropControl_Background)
				{
					var color = GetColorFromBrushOrColor(value);
					if (color.HasValue)
						style.BackColor = color.Value;
				}
				else if (propInfo == PropControl_Foreground)
				{
					var color = GetColorFromBrushOrColor(value);
					if (color.HasValue)
						style.ForeColor = color.Value;
				}
				else if (propInfo == PropGrid_HorizontalGridLinesBrush)
				{
					var color = GetColorFromBrushOrColor(value);
					if (color.HasValue)
					{
						style.BorderColorTop = color.Value;
						style.BorderColorBottom = color.Value;
					}
					// Border lines are set even when no color can be taken from the brush.
					style.BorderTop = GridLineStyle;
					style.BorderBottom = GridLineStyle;
				}
				else if (propInfo == PropGrid_VerticalGridLinesBrush)
				{
					var color = GetColorFromBrushOrColor(value);
					if (color.HasValue)
					{
						style.BorderColorLeft = color.Value;
						style.BorderColorRight = color.Value;
					}
					style.BorderLeft = GridLineStyle;
					style.BorderRight = GridLineStyle;
				}
				else if (propInfo == PropControl_FontFamily)
				{
					family = value as FontFamily;
				}
				else if (propInfo == PropControl_FontSize)
				{
					size = ExportUtils.ToNullable<double>(value);
				}
				else if (propInfo == PropControl_FontStretch)
				{
					stretch = ExportUtils.ToNullable<FontStretch>(value);
				}
				else if (propInfo == PropControl_FontStyle)
				{
					fStyle = ExportUtils.ToNullable<FontStyle>(value);
				}
				else if (propInfo == PropControl_FontWeight)
				{
					weight = ExportUtils.ToNullable<FontWeight>(value);
				}
			}
			if (family != null && size.HasValue)
			{
				style.Font = ExportUtils.GetExcelFont(
					family,
					size.Value,
					stretch,
					fStyle,
					weight,
					style.ForeColor);
			}
		}

        /// <summary>
        /// Background-only fill with no borders.
        /// </summary>
        private void FillCells(XLSheet sheet, int fromRow, int toRow, int fromCol, int toCol, Color backColor)
        {
            this.FillCells(sheet, fromRow, toRow, fromCol, toCol, backColor, false, false, false);
        }

        /// <summary>
        /// Gives each cell in the inclusive rectangle a style, creating one if missing, and sets
        /// its background. Grid line flags add thin borders in the grid's line colors. With outline
        /// on, only the rectangle's outer edges get them; otherwise every cell gets all four.
        /// Example: columns 0 to 2 with outline and vertical lines give column 0 a left border,
        /// column 2 a right one and column 1 none. A toCol below fromCol writes nothing.
        /// </summary>
        private void FillCells(XLSheet sheet, int fromRow, int toRow, int fromCol, int toCol, Color backColor, bool vertGridLines, bool horzGridLines, bool outline)
        {
            var verticalGridlinesColor = vertGridLines ? GetColorFromBrushOrColor(SourceContext.DataGrid.VerticalGridLinesBrush) : null;
            var horizontalGridlinesColor = horzGridLines ? GetColorFromBrushOrColor(SourceContext.DataGrid.HorizontalGridLinesBrush) : null;

            // otherwise we see black outline around header
            for (int i = fromRow; i <= toRow; i++)
            {
                for (int j = fromCol; j <= toCol; j++)
                {
                    XLCell cell = sheet[i, j];
                    if (cell.Style == null)
                    {
                        cell.Style = new XLStyle(sheet.Book);
                    }
                    cell.Style.BackColor = backColor;

                    if (verticalGridlinesColor != null)
                    {
                        if (!outline || j == fromCol)
                        {
                            cell.Style.BorderLeft = XLLineStyleEnum.Thin;
                            cell.Style.BorderColorLeft = verticalGridlinesColor.Value;
                        }
                        if (!outline || j == toCol)
                        {
                            cell.Style.BorderRight = XLLineStyleEnum.Thin;
                            cell.Style.BorderColorRight = verticalGridlinesColor.Value;
                        }
                    }

                    if (horizontalGridlinesColor != null)
                    {
                        if (!outline || i == fromRow)
                        {
                            cell.Style.BorderTop = XLLineStyleEnum.Thin;
                            cell.Style.BorderColorTop = horizontalGridlinesColor.Value;
                        }
                        if (!outline || i == toRow)
                        {
                            cell.Style.BorderBottom = XLLineStyleEnum.Thin;
                            cell.Style.BorderColorBottom = horizontalGridlinesColor.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps strings, booleans, DateTimes and numeric types as typed values. Turns any
        /// BitmapSource into a WriteableBitmap for the picture path. Any other value becomes its
        /// ToString text.
        /// </summary>
        private object GetAdjustedCellValue(object value)
        {
			if (ExportUtils.IsAnyNull(value))
				return null;
            Type type = value.GetType();
            if (value is String)
				return value;
            if (value is Boolean)
				return value;
			if (value is DateTime)
				return value;
			if (type.IsNumeric())
				return value;

			var bs = value as BitmapSource;
			if (bs != null)
			{
				var uc = bs as IUriContext;
				// A bitmap without a base URI gets the grid's, so a relative source can resolve
				// before the copy.
				if (uc != null && uc.BaseUri == null)
					uc.BaseUri = System.Windows.Navigation.BaseUriHelper.GetBaseUri(DataGrid);
				return new WriteableBitmap(bs);
			}

            return value.ToString();
        }

        /// <summary>
        /// Hides rows whose outline level is deeper than CollapsedGroupLevel and marks hidden
        /// header and footer rows as collapsed; a negative level leaves every row visible. Example
        /// with 2 groups and CollapsedGroupLevel 0: level-0 headers stay visible, rows at outline 1
        /// are hidden and collapsed, and data rows at outline 2 are only hidden.
        /// </summary>
        private void AdjustCollapsibleGroupingVisibility(XLRow row)
        {
            if (this.EffectiveCollapsibleGroups && this.Options.CollapsedGroupLevel >= 0)
            {
                if (row.OutlineLevel > this.Options.CollapsedGroupLevel)
                {
                    row.Visible = false;
                    if (row.OutlineLevel < this.SourceContext.GroupCount)
                    {
                        row.Collapsed = true;
                    }
                }
            }
        }

		private int EffectiveRowHeightTw(XLSheet sheet, int rowIdx)
		{
			// A negative height means none is set, so the sheet default applies.
			int h = sheet.Rows[rowIdx].Height;
			if (h < 0)
			{
				return sheet.DefaultRowHeight;
			}
			return h;
		}

		private int EffectiveColumnWidth(XLSheet sheet, int colIdx)
		{
			// A negative width means none is set, so the sheet default applies.
			var w = sheet.Columns[colIdx].Width;
			if (w < 0)
			{
				return sheet.DefaultColumnWidth;
			}
			return w;
		}

        private int PixelsToTwips(double pixels)
        {
            // The cast truncates toward zero, so 1.9 twips become 1.
            return (int)ExportUtils.PixelsToTwips(pixels);
        }

		private static XLAlignHorzEnum GetExcelHorzAlignment(HorizontalAlignment alignment)
		{
			// Stretch, and any other unlisted value, maps to Center.
			switch (alignment)
			{
				case HorizontalAlignment.Left:
					return XLAlignHorzEnum.Left;
				case HorizontalAlignment.Right:
					return XLAlignHorzEnum.Right;
				case HorizontalAlignment.Center:
				default:
					return XLAlignHorzEnum.Center;
			}
		}

        private static XLAlignVertEnum GetExcelVertAlignment(VerticalAlignment alignment)
        {
            // Stretch maps to Justify; Top and any unlisted value map to Top.
            switch (alignment)
            {
                case VerticalAlignment.Bottom:
                    return XLAlignVertEnum.Bottom;
                case VerticalAlignment.Center:
                    return XLAlignVertEnum.Center;
                case VerticalAlignment.Stretch:
                    return XLAlignVertEnum.Justify;
                case VerticalAlignment.Top:
                default:
                    return XLAlignVertEnum.Top;
            }
        }

		/// <summary>
		/// Accepts a Brush, reduced through ExportUtils.BrushToColor, or a boxed Color. Anything
		/// else gives null, which callers treat as no color.
		/// </summary>
		private static Color? GetColorFromBrushOrColor(object brushOrColor)
		{
			var brush = brushOrColor as Brush;
			if (brush != null)
				return ExportUtils.BrushToColor(brush);
			if (brushOrColor is Color)
				return (Color)brushOrColor;
			return null;
		}
			
        /// <summary>
        /// Black at alpha 32 of 255, blended over the substrate to shade group header rows.
        /// </summary>
        private static readonly Color DarkeningColor = Color.FromArgb(32, 0, 0, 0);

        private Color GetSubstrateColor(System.Windows.Media.Brush brush)
        {
            // Falls back to white when the brush yields no color.
            var brushColor = ExportUtils.BrushToColor(brush);
            return (brushColor.HasValue ? brushColor.Value : Colors.White);
        }

        #endregion
    }
}
