using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using AttachedCommandBehavior;
using System.Windows.Input;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    /// <summary>
    /// CsvImportDataViewModel manages the view model for CSV file import UI.
    /// </summary>
    public class CsvImportDataViewModel : ImportDataViewModel
    {
        private const string ErrStr = "There was an error reading this CSV file.";
        
        #region class members
        private static readonly SeverityTraceSource s_trace = 
            new SeverityTraceSource(
                    "CsvImportDataViewModel", SourceLevels.Warning);
        private CsvHeaderDataViewModel m_columnSelection;
        private readonly double m_uiWidth;
        private readonly CsvColumnWidths m_columnWidthsGenerator =
                                            new CsvColumnWidths();
        private string m_fileName;
        private readonly CsvDataArray m_data;
        private List<ImportSelectionDataViewModel> m_defaultList;
        #endregion

        #region private ICommands
        private ICommand m_selectColumnCommand;
        private ICommand m_selectRowCommand;
        #endregion

        #region private int members
        int m_availableDspPaths;
        int m_minDspPathCnt;
        #endregion

        #region public CTOR
        /// <summary>
        /// CTOR takes CSV metadata and initializes the VM
        /// </summary>
        /// <param name="mData">CSV file metadata</param>
        /// <param name="maxRows">number of rows in the CSV</param>
        /// <param name="maxCols">number of columns in the CSV</param>
        /// <param name="uiWidth">available UI width</param>
        public CsvImportDataViewModel(CsvFileMetadata mData, int maxRows,
                    int maxCols, double uiWidth)
        {
            this.m_uiWidth = uiWidth;
            m_data = mData.CsvData;
            this.DisplayFileName = mData.DisplayName;
            this.InitSelectableData(maxRows, maxCols);
            // A file whose metadata is not valid shows the error text straight away; a failure in
            // InitSelectableData also sets it.
            this.UserInfoStr = mData.DataValid && this.UserInfoStr != ErrStr ? "" : ErrStr;
        }
        #endregion
        
        #region public methods

        #region public DisplayFileName member
        public string DisplayFileName
        {
            get
            {
                return this.m_fileName;
            }
            private set
            {
                this.m_fileName = value;
            }
        }
        #endregion
       
        #region public property CsvRows
        public List<SelectableCsvRowDataViewModel> CsvRows
        {
            get
            {
                return SelectableDataTable
                    .OfType <SelectableCsvRowDataViewModel>()
                    .ToList();
            }
        }
        #endregion

        #region public HeaderColumns property
        /// <summary>
        /// Keeps track of all columns
        /// </summary>
        public CsvHeaderDataViewModel HeaderColumns
        {
            get
            {
                return this.m_columnSelection;
            }
        }
        #endregion

        #region public SelectableDataTable property
        public List<ImportSelectionDataViewModel> SelectableDataTable
        { 
            get { return this.m_defaultList; }
            private set
            {
                this.m_defaultList = value;
            }
        }
        #endregion
        #region public SetMaxImportablePaths method
        /// <summary>
        /// Handles setting the maximum number of importable paths
        /// </summary>
        /// <param name="maxPaths">number of available paths</param>
        public void SetMaxImportablePaths(int maxPaths)
        {
            // m_minDspPathCnt counts rows that were deselected automatically, and it drives the
            // "automatically deselected" message.
            s_trace.TraceEvent(TraceEventType.Information, 0,
                "SetMaxImportablePaths called with {0}", maxPaths);
            //Don't clear out the min value if this is the same value,
            //but nonzero.  This is because we only want to clear out what's
            //defaulted if the user is coming in fresh.
            var notequalNonzero = maxPaths > m_availableDspPaths;
            m_availableDspPaths = maxPaths;
            if (notequalNonzero)
            {
                this.m_minDspPathCnt = 0;
            }
            else
            {
                this.DefaultRowSelectionsToContraints(
                        this.UpdateMaxImportableRows());
            }
            this.RefreshUserInfoDisplay();
        }
        #endregion

        #region public GetSelectedPathNamesForImport
        public override List<string> GetSelectedPathNamesForImport()
        {
            var selectedPaths = new List<string>();
            if (ValidForImport)
            {
                var column = this.m_columnSelection.GetSelectedColumn();
                if (column >= 0)
                {
                    // Each selected row gives the text of its cell in the chosen column; this runs
                    // only if at least one row and one column are selected.
                    selectedPaths.AddRange(this.CsvRows
                            .Where(r => r.IsSelected)
                            .Select(r=>r.RowData[column].FieldStr));
                }
            }
            return selectedPaths;
        }
        #endregion
        
        #region private UpdateImportableStatus
        private void UpdateImportableStatus()
        {
            // Import is possible only with at least one selected row and exactly the selected
            // column set.
            this.ValidForImport = this.CsvRows.Any(r => r.IsSelected)
                                  && this.HeaderColumns.ColumnSelections
                                      .Any(cvm => cvm.IsSelected);
        }
        #endregion

        #region private RefreshUserInfoDisplay
        private void RefreshUserInfoDisplay()
        {
            var pathsAvailStr = string.Format("{0} DSP paths available:", m_availableDspPaths);
            var rowsavailstr = string.Empty;
            var selectedrowscount = this.CsvRows.Count(r=>r.IsSelected);
            // Over the limit takes precedence over the auto-deselect note, which takes precedence
            // over the plain count.
            if (selectedrowscount > m_availableDspPaths)
            {
                rowsavailstr = selectedrowscount == 1 ? "Cannot import the selected channel row in this file as not enough DSP paths available."
                                        : string.Format("Cannot import all {0} channel rows in this file as not enough DSP paths available.", selectedrowscount);
            }
            else if (m_minDspPathCnt > 0)
            {
                rowsavailstr = string.Format("Some rows were automatically deselected to stay within DSP path limit.");
            }
            else
            {
                rowsavailstr = string.Format("{0} out of {1} rows selected.",selectedrowscount, CsvRows.Count);
            }
            this.UserInfoStr = pathsAvailStr + " " + rowsavailstr;
        }
        #endregion

        #region private UpdateMaxImportableRows
        /// <summary>
        /// Find index of first row that exceeds the max importable paths
        /// </summary>
        /// <returns>the lowest of either the maximum importable rows,
        /// or the lowest valid index</returns>
        private int UpdateMaxImportableRows()
        {
            //beyondLastValidIndex holds the first index of a selection that
            //exceeds the available available dsp paths.  If we can import
            //every row, this value will be the default (-1)
            //numRowsSelected is used to track how many rows the user
            //has actually attempted to select
            var beyondLastValidIndex = -1;
            var numRowsSelected = 0;
            
            //if we don't have enough available dsp paths, then go through
            //all of the selected rows, until we find the last row that
            //will fit in the list
            if (m_availableDspPaths > 0)
            {
                foreach (var r in this.CsvRows)
                {
                    // Example: with a limit of 2 and rows 1 and 3 selected, the loop stops at row
                    // 3 and returns 3, so row 3 and everything after it can stay selected, while
                    // later selections are cleared.
                    numRowsSelected = (r.IsSelected) ? ++numRowsSelected : numRowsSelected;
                    // If the limit is never reached, this ends as the last row index and nothing
                    // is trimmed.
                    beyondLastValidIndex = r.RowIndex;
                    if (numRowsSelected >= m_availableDspPaths)
                    {
                        break;
                    }
                }
            }
            return beyondLastValidIndex;
        }
        #endregion
        
        #region private RemoveInvalidRowSelectionsToContraints
        /// <summary>
        /// Finds index of last row that appears to be a valid DSP path
        /// </summary>
        /// <returns>the lowest of either the maximum importable rows,
        /// or the lowest valid index</returns>
        private int RemoveInvalidRowSelectionsToContraints(int column)
        {

            //the last valid should be the last row as you count 
            //up (until you reach the top), that doesn't have an 
            //empty cell where the column is
            var lastValidPathIndex = this.CsvRows
                    .FindLastIndex(r =>
                            !string.IsNullOrWhiteSpace(r.RowData[column].FieldStr)
                                    );
            return lastValidPathIndex;
        }
        #endregion

        #region private DefaultRowSelectionsToContraints

        /// <summary>
        /// Update row selections according to constraints
        /// </summary>
        private void DefaultRowSelectionsToContraints()
        {
            var column = this.m_columnSelection.GetSelectedColumn();
            //if we don't at least have a valid column, we will not do anything
            //as this isn't intended to be used when a column hasn't been picked yet (or already
            //was picked and it's been cleared
            if (column >= 0 
                && this.CsvRows.Any())
            {
                //Shortcut to force deselect the first row, which should always
                //be a column header.  This is a bit hacky, but it
                //prevents us from having to put awkward logic in the
                //selection loop
                this.CsvRows[0].IsSelected = false;
                // Keeps the tighter of the two cut-offs: the DSP path limit and the last non-blank
                // row in the chosen column.
                DefaultRowSelectionsToContraints(
                    Math.Min(this.UpdateMaxImportableRows(), 
                        this.RemoveInvalidRowSelectionsToContraints(column)));
                this.RefreshUserInfoDisplay();
            }    
        }
        #endregion

        #region DefaultRowSelectionsToContraints(int lastValidIndex)
        private void DefaultRowSelectionsToContraints(int lastValidIndex)
        {

            // Counts the rows deselected here; only a higher count replaces the stored count, so
            // the warning is not lowered by a later, smaller trim.
            var selectedPaths = 0;
            //deselect every selected row that is later than our
            //invalid selection threshold
            foreach (var crvm in
                this.CsvRows.Where(r => r.RowIndex > lastValidIndex))
            {
                if (crvm.IsSelected)
                {
                    crvm.IsSelected = false;
                    ++selectedPaths;
                }
            }
            //save the minimum selected row count to let us inform
            //the user that we have deselected rows for them
            if (selectedPaths > m_minDspPathCnt)
            {
                m_minDspPathCnt = selectedPaths;
            }
            UpdateImportableStatus();
        }
        #endregion
        #region private InitSelectableData method
        /// <summary>
        /// Initialize the data layer to support a given number of rows,
        /// cols
        /// </summary>
        /// <param name="maxRows">number of rows in our CSV</param>
        /// <param name="maxCols">number of cols in our CSV</param>
        private void InitSelectableData(int maxRows, int maxCols)
        {
            // The commands must exist before the header and rows are built, because they receive
            // these command instances.
            InitAllwaysNonNull();
            SelectableDataTable = new List<ImportSelectionDataViewModel>();
            try
            {
                this.m_columnWidthsGenerator.CalculateOptimalWidths(
                    this.m_data.Data, maxRows, maxCols, m_uiWidth);
                
                this.m_columnSelection = new CsvHeaderDataViewModel(maxCols,
                    m_selectColumnCommand, this.m_columnWidthsGenerator.WidthsArray);
                this.SelectableDataTable.Add(this.m_columnSelection);
                // The header goes at index 0 of SelectableDataTable, so CsvRows, which filters
                // only row view models, starts at CSV row 0.
                for (int i = 0; i < maxRows; ++i)
                {
                    this.SelectableDataTable.Add(
                        new SelectableCsvRowDataViewModel( i,
                                                           m_data.Data[i],
                                                           this.m_columnWidthsGenerator.WidthsArray,
                                                           m_selectRowCommand));
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0,
                    "Exception during Init(): {0}", e);
                this.UserInfoStr = ErrStr;
            }
        }
        #endregion

        #region ToStringWork workhorse for ToString()
        private string ToStringWork()
        {
            var sb = new StringBuilder();
            foreach (var crvm in this.CsvRows)
            {
                sb.Append(crvm.RowDataAsSingleString());
                sb.AppendLine();
            }
            return sb.ToString();
        }
        #endregion

        #region public ToString() override
        public override string ToString()
        {
            return this.ToStringWork();
        }
        #endregion

        #region public method ResetRowsToDefault()
        public void ResetRowsToDefault()
        {
            foreach (var r in SelectableDataTable.OfType<SelectableCsvRowDataViewModel>())
            {
                // Row 0 is taken to be the column header, so it starts deselected; all other rows
                // start selected.
                r.IsSelected = (r.RowIndex != 0);
            }

            UpdateImportableStatus();
        }
        #endregion // public method ResetRowsToDefault()
        #region private methods

        private void HandleSelectColumnCommand(object parameter)
        {
            ToggleColumnSelection(parameter);
        }

        private void HandleSelectRowCommand(object parameter)
        {
            ToggleRowSelection(parameter);
        }
        #endregion

        #region private ToggleColumnSelection
        private void ToggleColumnSelection(object colheadervm)
        {
            var selectedcolheader = colheadervm as SelectableColumnHeaderViewModel;
            if (selectedcolheader != null)
            {
                this.HeaderColumns.ToggleColumnSelections(selectedcolheader);
                DefaultRowSelectionsToContraints();
                UpdateImportableStatus();
            }
        }
        #endregion// ToggleColumnSelection

        #region private ToggleRowSelection
        private void ToggleRowSelection(object selecteditem)
        {
            var seticem = selecteditem as SelectableCsvRowDataViewModel;
            if (seticem != null)
            {
                seticem.IsSelected = !seticem.IsSelected;
                // A manual toggle clears the auto-deselect note, because the selection now
                // reflects the user's own choice.
                this.m_minDspPathCnt = 0;
                this.UpdateImportableStatus();
                this.RefreshUserInfoDisplay();    
            }
        }
        #endregion
        #endregion

        #region private InitAllwaysNonNull
        private void InitAllwaysNonNull()
        {
            this.m_selectColumnCommand =
                new SimpleCommand
                {
                    ExecuteDelegate = this.HandleSelectColumnCommand
                };
            this.m_selectRowCommand =
                new SimpleCommand
                {
                    ExecuteDelegate = this.HandleSelectRowCommand
                };
        }
        #endregion
    }
}
