namespace ConfigImportExport.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Text;
	using System.Windows;
	using System.Windows.Input;
	using AttachedCommandBehavior;
	using PRIRORA.NetworkTypes;
	using PRIRORA.Severity;

	/// <summary>
	///     Stores the Csv Import data.
	/// </summary>
	public class CsvImportDataViewModel : ImportDataViewModel
	{
		/// <summary>
		///     Stores the Error String
		/// </summary>
		private const string ErrStr = "There was an error reading this CSV file.";

		/// <summary>
		///     UI Width in pixels for calculating optimal column widths
		/// </summary>
		private readonly double m_uiWidth;

		/// <summary>
		///     The CSV data we were given on initialization
		/// </summary>
		private readonly CsvDataArray m_csvData;

		/// <summary>
		///     Stores the Header VM
		/// </summary>
		private CsvHeaderDataViewModel m_header;

		/// <summary>
		///     Can be bound to in the View to make column selections
		/// </summary>
		private ICommand m_selectColumnCommand;

		/// <summary>
		///     Can be bound to in the View to make row selections
		/// </summary>
		private ICommand m_selectRowCommand;

		/// <summary>
		///     Stores the maximum number of DSP paths available for import
		/// </summary>
		private int m_maxDspPaths;

		/// <summary>
		///     Stores the number of rows that were automatically deselected
		/// </summary>
		private int m_numAutoDeselect;

		/// <summary>
		///     Annex storage for the DisplayFileName property.
		/// </summary>
		private string m_displayFileName;

		/// <summary>
		///     Annex storage for the SelectableDataTable property.
		/// </summary>
		private List<ImportSelectionDataViewModel> m_selectableDataTable;

		/// <summary>
		///     Used to size each column
		/// </summary>
		private readonly CsvColumnWidths m_csvColumnWidths = new CsvColumnWidths();

		/// <summary>
		///     Initializes a new instance of the <see cref="CsvImportDataViewModel" /> class.
		/// </summary>
		/// <param name="mData">Metadata of the loaded data</param>
		/// <param name="maxRows">Max number of rows the data contains</param>
		/// <param name="maxCols">Max number of columns the data contains</param>
		/// <param name="uiWidth">The display width for this ViewModel's UI</param>
		public CsvImportDataViewModel(CsvFileMetadata mData, int maxRows, int maxCols, double uiWidth)
		{
			this.m_uiWidth = uiWidth;
			this.m_csvData = mData.CsvData;
			this.DisplayFileName = mData.DisplayName;
			this.Init(maxRows, maxCols);
			this.UserInfoStr = mData.DataValid && this.UserInfoStr != ErrStr ? string.Empty : ErrStr;
		}

		/// <summary>
		///     Stores the trace.
		/// </summary>
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("CsvImportDataViewModel", SourceLevels.Warning);

		/// <summary>
		///     Gets the display file name
		/// </summary>
		public string DisplayFileName
		{
			get
			{
				return this.m_displayFileName;
			}

			private set
			{
				this.m_displayFileName = value;
			}
		}

		/// <summary>
		///     Gets the cast list of csv import data rows.
		/// </summary>
		public List<SelectableCsvRowDataViewModel> CsvRows
		{
			get
			{
				return this.SelectableDataTable.OfType<SelectableCsvRowDataViewModel>().ToList();
			}
		}

		/// <summary>
		///     Gets the rows for this file
		/// </summary>
		public CsvHeaderDataViewModel HeaderColumns
		{
			get
			{
				return this.m_header;
			}
		}

		/// <summary>
		///     Gets the table of the header and all the rows.
		/// </summary>
		public List<ImportSelectionDataViewModel> SelectableDataTable
		{
			get
			{
				return this.m_selectableDataTable;
			}

			private set
			{
				this.m_selectableDataTable = value;
			}
		}

		/// <summary>
		///     Sets the maximum number of importable paths that we are going to be accepting.
		/// </summary>
		/// <param name="maxPaths">Total number of DSP paths available for import</param>
		public void SetMaxImportablePaths(int maxPaths)
		{
			s_trace.TraceEvent(TraceEventType.Information, 0, string.Format("SetMaxImportablePaths called with {0}", maxPaths));

			// Detect DSP count changes that would affect the row selection behavior
			bool countIncrement = maxPaths > this.m_maxDspPaths;

			this.m_maxDspPaths = maxPaths;

			// Reset the deselection count if the DSP has increased
			// Otherwise, keep deselecting to prevent UI thrashing
			if (countIncrement)
			{
				// When more paths become available the auto-deselect notice is cleared; when
				// fewer, rows are trimmed again immediately.
				this.m_numAutoDeselect = 0;
			}
			else
			{
				// GetBottomMostSelectedRowIndex returns -1 when the limit is zero or less, so
				// every selected row is then deselected.
				this.DeselectRowsBeyond(this.GetBottomMostSelectedRowIndex());
			}

			this.UpdateAvailableDspInfo();
		}

		/// <summary>
		///     Gets all the selected rows
		/// </summary>
		/// <returns>public flag to indicate that we are all good</returns>
		public override List<string> GetSelectedPathNamesForImport()
		{
			var chosenRoutes = new List<string>();

			if (this.ValidForImport)
			{
				int selectedCol = this.m_header.GetSelectedColumn();
				if (selectedCol >= 0)
				{
					// only parse for selected rows if we actually have a selected column
					chosenRoutes.AddRange(this.CsvRows.Where(row => row.IsSelected).Select(row => row.RowData[selectedCol].FieldStr));
				}
			}

			return chosenRoutes;
		}

		/// <summary>
		///     Checks that we have at least one selected row and one selected column.
		/// </summary>
		private void ValidateSelections()
		{
			// Import needs at least one selected row and one selected column; several callers
			// depend on this to update ValidForImport.
			this.ValidForImport = this.CsvRows.Any(r => r.IsSelected) && this.m_header.ColumnSelections.Any(h => h.IsSelected);
		}

		/// <summary>
		///     Publishes Feedback to the User
		/// </summary>
		private void UpdateAvailableDspInfo()
		{
			// The doubled string.Format is harmless because the inner result contains no braces.
			string msg1 = string.Format(string.Format("{0} DSP paths available:", this.m_maxDspPaths));
			string msg2 = string.Empty;

			int numSelectedRows = this.CsvRows.Count(x => x.IsSelected);

			// The over-limit warning takes priority over the auto-deselect notice and the
			// selected-count summary.
			if (numSelectedRows > this.m_maxDspPaths)
			{
				if (numSelectedRows == 1)
				{
					msg2 = "Cannot import the selected channel row in this file as not enough DSP paths available.";
				}
				else
				{
					msg2 = string.Format(string.Format("Cannot import all {0} channel rows in this file as not enough DSP paths available.", numSelectedRows));
				}
			}
			else if (this.m_numAutoDeselect > 0)
			{
				msg2 = "Some rows were automatically deselected to stay within DSP path limit.";
			}
			else
			{
				msg2 = string.Format(string.Format("{0} out of {1} rows selected.", numSelectedRows, this.CsvRows.Count));
			};

			this.UserInfoStr = msg1 + " " + msg2;
		}

		/// <summary>
		///     Gets the bottommost selected row in the UI
		/// </summary>
		/// <returns>Adds the first bottom most row index or -1 for no rows selected</returns>
		private int GetBottomMostSelectedRowIndex()
		{
			// Bottom Most Selected Index
			// Recreates the view logic that gathers the selected rows for import
			// but stops as soon as more than the maximum number of DSP paths have been selected
			// and just returns the index of the bottom most row that was selected.
			int bottomMostSelectedIndex = -1;
			// The scan counts rows in order until the limit is reached, so the returned index is
			// the row holding the Nth selection when N is the path limit. If there are fewer
			// selections than the limit it is the last row, so nothing gets trimmed.
			int selectedCounter = 0;
			if (this.m_maxDspPaths > 0)
			{
				foreach (var csvRow in this.CsvRows)
				{
					// The index advances on unselected rows too, so it ends on a row and not
					// necessarily on a selected one.
					selectedCounter = csvRow.IsSelected ? selectedCounter + 1 : selectedCounter;

					// we have found the max selected row
					bottomMostSelectedIndex = csvRow.RowIndex;

					// break once we have the number of rows we are looking for
					if (selectedCounter >= this.m_maxDspPaths)
					{
						break;
					}
				}
			}

			return bottomMostSelectedIndex;
		}

		/// <summary>
		///     Gets the bottommost not-empty row in the UI
		/// </summary>
		/// <param name="selectedColIndex">The column that is selected.</param>
		/// <returns>Index of the last row with data in the selected column, or -1 if there is none</returns>
		private int GetBottomMostNotEmptyRowIndex(int selectedColIndex)
		{
			// Least not-empty row index
			// The least not empty row is the last, valid entry in the contained row data
			// Because we cannot have an empty column in between valid rows
			// AND we cannot have an empty rows in between valid columns.
			return this.CsvRows.FindLastIndex(context => !string.IsNullOrWhiteSpace(context.RowData[selectedColIndex].FieldStr));
		}

		/// <summary>
		///     Resets the selection states of all the rows based on the new column enable.
		/// </summary>
		/// <remarks>
		///    Pseudo-algorithm being used for this final step is as follows:
		///      * Find bottomMostSelectedRow.
		///      * Find bottomMostNotEmptyRow.
		///      * minIndex_to_validRows = min(bottomMostSelectedRow, bottomMostNotEmptyRow)
		///      * DeselectRowsBeyond(minIndex_to_validRows)
		/// </remarks>
		private void UpdateRowSelectionsForColumn()
		{
			int selectedColIndex = this.m_header.GetSelectedColumn();

			if (selectedColIndex >= 0 && this.CsvRows.Any())
			{
				// Always leave the first row deselected.
				this.CsvRows[0].IsSelected = false;

				// Apply another selection constraint: arbitrary DSP paths limit
				int bottomMostSelectedRow = this.GetBottomMostSelectedRowIndex();

				// Apply the selection constaint: Not-Empty Check based on currently selected column
				int bottomMostNotEmptyRow = this.GetBottomMostNotEmptyRowIndex(selectedColIndex);

				// Finally, do the deselections for the two occassions that require so,
				// based on well-defined selection constraint logic.
				int minIndex_to_validRows = Math.Min(bottomMostSelectedRow, bottomMostNotEmptyRow);

				this.DeselectRowsBeyond(minIndex_to_validRows);

				// Update Import Button and Release Information
				this.UpdateAvailableDspInfo();
			}
		}

		/// <summary>
		///     Called to determine which rows to deselect based on a given index.
		/// </summary>
		/// <param name="indexOfMinimumValidRow">Rows with a greater index are deselected</param>
		private void DeselectRowsBeyond(int indexOfMinimumValidRow)
		{
			int numAutoDeselect = 0;
			foreach (var csvRow in this.CsvRows.Where(csvRow => csvRow.RowIndex > indexOfMinimumValidRow))
			{
				if (csvRow.IsSelected == true)
				{
					// save and flip the bit
					csvRow.IsSelected = false;
					// Only rows that were actually selected are counted, so the notice reflects
					// real changes.
					numAutoDeselect++;
				}
			}

			// Update the m_numAutoDeselect count so the user info reports the deselection
			if (numAutoDeselect > this.m_numAutoDeselect)
			{
				// Only update if it is larger than previous value
				this.m_numAutoDeselect = numAutoDeselect;
			}

			// Finally, call fx to determine whether we have a set of valid selections
			this.ValidateSelections();
		}

		/// <summary>
		///     Inits the commands of this view model.
		/// </summary>
		private void InitCommands()
		{
			// Init the ICommands
			this.m_selectColumnCommand = new SimpleCommand { ExecuteDelegate = col => this.OnSelectColumn(col) };
			this.m_selectRowCommand = new SimpleCommand { ExecuteDelegate = row => this.OnSelectRow(row) };
		}

		/// <summary>
		///     Callback for the SelectCommand execute delegate
		/// </summary>
		/// <param name="sender">The object being passed from the View.</param>
		private void SelectColumn(object sender)
		{
			var col = sender as SelectableColumnHeaderViewModel;

			// should never be null!
			if (col != null)
			{
				// Because for the ImportView UI each column IsSelected is a radiobutton exclusive, call fx to maintain this.
				this.m_header.ToggleColumnSelections(col);

				// Route maintenance
				this.UpdateRowSelectionsForColumn();

				// Remove any invalid selections based on the new added rows
				this.ValidateSelections();
			}
		}

		/// <summary>
		///     Callback for the SelectCommand execute delegate
		/// </summary>
		/// <param name="sender">The object being passed from the View.</param>
		private void SelectRow(object sender)
		{
			var row = sender as SelectableCsvRowDataViewModel;

			// should never be null!
			if (row != null)
			{
				// A manual toggle is not checked against the path limit here; an excess is
				// reported by UpdateAvailableDspInfo instead.
				row.IsSelected = !row.IsSelected;

				// Reset the auto deselect flag
				this.m_numAutoDeselect = 0;

				// Remove any invalid selections based on the new added rows
				this.ValidateSelections();
				this.UpdateAvailableDspInfo();
			}
		}

		/// <summary>
		///     Build the list of SelectableDataRows and the Header
		/// </summary>
		/// <param name="maxRows">Max rows we can have.</param>
		/// <param name="maxCols">Max columns we can have.</param>
		private void Init(int maxRows, int maxCols)
		{
			// The commands must exist before the header and rows are created, because they are
			// handed to them.
			this.InitCommands();

			this.SelectableDataTable = new List<ImportSelectionDataViewModel>();
			try
			{
				// Setup Column widths
				this.m_csvColumnWidths.CalculateOptimalWidths(this.m_csvData.Data, maxRows, maxCols, this.m_uiWidth);

				// Add the header first so it is in the first position in the table
				this.m_header = new CsvHeaderDataViewModel(maxCols, this.m_selectColumnCommand, this.m_csvColumnWidths.WidthsArray);
				// The header must stay at index 0 of the table, since the CsvRows filter relies on
				// row order.
				this.SelectableDataTable.Add(this.m_header);

				// Init the SelectableCsvRowDataViewModels
				for (int i = 0; i < maxRows; ++i)
				{
					// Add the current row to the table
					this.SelectableDataTable.Add(new SelectableCsvRowDataViewModel(i, this.m_csvData.Data[i], this.m_csvColumnWidths.WidthsArray, this.m_selectRowCommand));
				}
			}
			catch (Exception e)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "Exception during Init(): {0}", e);
				// After a failure the table may hold only part of the rows and m_header may still
				// be null.
				this.UserInfoStr = ErrStr;
			}
		}

		/// <summary>
		///     Builds a string representing all the data selected
		/// </summary>
		/// <returns>All the data selected as a single string</returns>
		private string GetDataAsString()
		{
			var sb = new StringBuilder();
			foreach (var row in this.CsvRows)
			{
				sb.Append(row.RowDataAsSingleString());
				sb.AppendLine();
			}

			return sb.ToString();
		}

		/// <summary>
		///     Debug Call
		/// </summary>
		/// <returns>String output of the entire csv data and selection states.</returns>
		public override string ToString()
		{
			return this.GetDataAsString();
		}

		/// <summary>
		///     Faster way to reset all the rows, without having to re-init all the view models
		/// </summary>
		public void ResetRowsToDefault()
		{
			var rows = this.SelectableDataTable.OfType<SelectableCsvRowDataViewModel>();
			foreach (var row in rows)
			{
				// Always Select All rows unless some particular behavior is defined
				// Currently Select + Deselect all rows except the first row of the file
				row.IsSelected = row.RowIndex == 0 ? false : true;
			}

			// Remove any invalid selections based on the new added rows
			this.ValidateSelections();
		}

		/// <summary>
		///     Callback for the SelectCommand execute delegate
		/// </summary>
		/// <param name="sender">The object being passed from the View.</param>
		private void OnSelectColumn(object sender)
		{
			this.SelectColumn(sender);
		}

		/// <summary>
		///     Callback for the SelectCommand execute delegate
		/// </summary>
		/// <param name="sender">The object being passed from the View.</param>
		private void OnSelectRow(object sender)
		{
			this.SelectRow(sender);
		}
	}
}
