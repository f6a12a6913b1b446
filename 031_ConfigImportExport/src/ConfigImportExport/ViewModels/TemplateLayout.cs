using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Input;
using PRIRORA.NetworkTypes;
 
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    /// <summary>
    /// Template type, use as interface to do Init of table containing CsvDataArray.
    /// </summary>
    public class TemplateLayout : LineLoader 
    {
        private const string ErrStr = "There was an error reading this CSV file.";
        private readonly double m_tableWidth;
        private readonly CsvDataArray m_csvDataArray;
        private TeltanexEventArgs m_headerColumns;
 
        private readonly ImageOptions m_widthTable = new ImageOptions();
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("CsvImportDataViewModel", SourceLevels.Warning);

        /// <summary>
        /// Primary constructor
        /// </summary>
        /// <param name="metadata">Metadata structure, used to display status/summary </param>
        /// <param name="numRows">Number of rows in the structure</param>
        /// <param name="numColumns">Number of columns in the structure</param>
        public TemplateLayout(CsvFileMetadata metadata, int numRows, int numColumns, double tableWidth)
        {
            m_tableWidth = tableWidth;
            m_csvDataArray = metadata.CsvData;
            DisplayFileName = metadata.DisplayName;
            Init(numRows, numColumns);
            // This runs after Init, so a data-invalid message replaces whatever Init set,
            // and Init's own error text on failure is kept.
            UserInfoStr = metadata.DataValid && UserInfoStr != ErrStr ? "" : ErrStr;
        }

        #region Public Properties

        private string m_displayFileName;
        /// <summary>
        /// The basic filename. Should be shown as the first row and header as the "label" for the table view
        /// </summary>
        public string DisplayFileName
        {
            get
            {
                return m_displayFileName;
            }
            private set
            {
                m_displayFileName = value;
            }
        }

        /// <summary>
        /// list of row view models, convert necessary to get this in the right form for the table view
        /// </summary>
        public List<DatabaseTree> CsvRows
        {
            get
            {
                // SelectableDataTable holds the column header at position 0, so filtering by type
                // leaves only the data rows.
                return SelectableDataTable.OfType<DatabaseTree>().ToList();
            }
        }

        /// <summary>
        /// The column header view model, the only important thing here is the IsSelected flag
        /// </summary>
        public TeltanexEventArgs HeaderColumns
        {
            get
            {
                return m_headerColumns;
            }
        }


        private List<ActivityCollection> m_pTableDataList;
        /// <summary>
        /// This is the richest part of the structure, the row and column headers of the datagrid
        /// are derived from this property in the View
        /// </summary>
        public List<ActivityCollection> SelectableDataTable
        {
            get
            {
                return m_pTableDataList;
            }
            private set
            {
                m_pTableDataList = value;
            }
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// This method is called by the top level structure, CvsImportDataViewModelCache, when numRows size changes.
        /// It will set row and column selections as necessary to meet that numRows constraint
        /// </summary>
        /// <param name="numRows">Maximum number of rows that will be imported. excess selected rows will be deselected</param>
        public void ReplaceWindowAndTestStream(int numRows)
        {
            // The limit must be set before FindLastSelectedRow runs, because that method reads it.
            m_nRowLimit = numRows;
            // Rows past the one where the selected count reaches the limit are deselected. A limit
            // of zero or less deselects every row.
            DeselectRowsAfter(FindLastSelectedRow());
            UpdateValidForImport();
            UpdateUserInfo();
        }

        /// <summary>
        /// Returns the array of strings summarizing the selected rows
        /// </summary>
        /// <returns></returns>
        public override List<string> ClearOutline()
        {
            var summaryStrings = new List<string>();
            if (ValidForImport)
            {
                // The summary is built only when import is valid and a column is selected.
                // Otherwise the list is empty.
                int iSelectedColumnIndex = m_headerColumns.AddDeviceAndTestStream();
                if (iSelectedColumnIndex >= 0)
                {
                    summaryStrings.AddRange(CsvRows.Where(row => row.IsSelected).Select(row => row.RowData[iSelectedColumnIndex].FieldStr));
                }
            }
            return summaryStrings;
        }

        #endregion

        /// <summary>
        /// Updates the valid import status of this view model
        /// </summary>
        private void UpdateValidForImport()
        {
            var csvRows = CsvRows;

            var validForImport = csvRows.Any(row => row.IsSelected) && m_headerColumns.ColumnSelections.Any(col => col.IsSelected);
            ValidForImport = validForImport;
        }

        /// <summary>
        /// Update the status/summary message for this view model
        /// </summary>
        private void UpdateUserInfo()
        {
            // The warning compares the total row count against the limit, not the selected count,
            // so it shows even when few rows are selected.
            string msg = CsvRows.Count > m_nRowLimit ? "Cannot import all rows in this file as there is not enough free DSP, extra rows will be deselected" : "";
            UserInfoStr = msg;
        }

        #region RowLimit

        private int m_nRowLimit;
        /// <summary>
        /// Counts the selected rows and returns the index of the row at which the row limit is reached,
        /// or of the last row if it is not reached.
        /// </summary>
        /// <returns></returns>
        private int FindLastSelectedRow()
        {
            // Stays -1 when the limit is not positive, and DeselectRowsAfter(-1) then clears every
            // row.
            int iLastSelectedRow = -1;
            int numRowsSelected = 0;
            if (m_nRowLimit > 0)
            {
                foreach (var row in CsvRows)
                {
                    numRowsSelected = row.IsSelected ? numRowsSelected + 1 : numRowsSelected;
                    // The scan stops at the row where the count reaches the limit. Example: limit
                    // 2 with rows 1 and 3 selected returns 3. Without enough selected rows it
                    // returns the last row.
                    iLastSelectedRow = row.RowIndex;
                    if (numRowsSelected >= m_nRowLimit)
                        break;
                }
            }
            return iLastSelectedRow;
        }

        /// <summary>
        /// Finds the last row in the column that has an entry
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <returns></returns>
        private int FindLastUsedRow(int columnIndex)
        {
            // Returns -1 if the column is blank in every row, which makes the trim deselect
            // everything.
            return CsvRows.FindLastIndex(row => !string.IsNullOrWhiteSpace(row.RowData[columnIndex].FieldStr));
        }

        private void TrimSelectedRows()
        {
            var csvRows = CsvRows;
            int selectedColumnIndex = m_headerColumns.AddDeviceAndTestStream();
            if ((selectedColumnIndex >= 0) && csvRows.Any())
            {
                // find the last selected row and the last row with valid content in the selected column
                int lastSelectedRow = FindLastSelectedRow();
                int lastUsedValue = FindLastUsedRow(selectedColumnIndex);

                // Selection is cut at the earlier of the row limit and the column's last non-blank
                // cell.
                int minValue = Math.Min(lastSelectedRow, lastUsedValue);
                DeselectRowsAfter(minValue);
                // Row 0 is always deselected here, matching Init, which leaves row 0 unselected.
                csvRows[0].IsSelected = false;
            }
        }


        /// <summary>
        /// Deselect any rows selected below the lastValidIndex
        /// </summary>
        /// <param name="lastValidIndex"></param>
        private void DeselectRowsAfter(int lastValidIndex)
        {
            foreach (DatabaseTree row in CsvRows.Where(row => row.RowIndex > lastValidIndex))
                row.IsSelected = false;
        }

        #endregion

        #region SelectionCommands

        private void CreateCommands()
        {
            m_selectColumnCommand = new AttachedCommandBehavior.SimpleCommand { ExecuteDelegate = param => ToggleColumn(param) };
            m_selectRowCommand = new AttachedCommandBehavior.SimpleCommand { ExecuteDelegate = param => ToggleRow(param) };
        }

        private void ToggleColumn(object param)
        {
            var toggledColumn = param as ViewScope;
            m_headerColumns.BuildDirectoryAndTestStream(toggledColumn);
            // Validity is recomputed after trimming, so rows the trim deselects are taken into
            // account.
            TrimSelectedRows();
            UpdateValidForImport();
        }

        private void ToggleRow(object param)
        {
            var toggledRow = param as DatabaseTree;
            if (toggledRow != null)
            {
                toggledRow.IsSelected = !toggledRow.IsSelected;
                UpdateValidForImport();
            }
        }

        private ICommand m_selectColumnCommand;
        private ICommand m_selectRowCommand;
        #endregion

        /// <summary>
        /// Builds the ActivityCollection of row and column table headers and the rows with cells.
        /// </summary>
        /// <param name="numRows">Number of rows in this CSV structure</param>
        /// <param name="numColumns">Number of columns in this CSV structure</param>
        private void Init(int numRows, int numColumns)
        {
            // The commands must exist before the header and rows are built, because both capture
            // them.
            CreateCommands();
            SelectableDataTable = new List<ActivityCollection>();
            try
            {
                m_widthTable.InsertPane(m_csvDataArray.Data, numRows, numColumns, m_tableWidth);
                m_headerColumns = new TeltanexEventArgs(numColumns, m_selectColumnCommand, m_widthTable.WidthsArray);
                SelectableDataTable.Add(m_headerColumns);
                for (int i = 0; i < numRows; i++)
                {
                    var row = new DatabaseTree(i, m_csvDataArray.Data[i], m_widthTable.WidthsArray, m_selectRowCommand);
                    // Row 0 starts unselected and every other row starts selected.
                    row.IsSelected = i != 0;
                    SelectableDataTable.Add(row);
                }
                
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Exception during Init(): {0}", e);
                UserInfoStr = ErrStr;
            }
        }


        #region OverridesAndToString

        private string RowsToString()
        {
            var sb = new StringBuilder();
            foreach (var row in CsvRows)
            {
                sb.Append(row.HideTreeNodeAndTestStream());
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// This ToString returns all the rows and columns in a multine string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return RowsToString();
        }

        #endregion
    }


}
