/*
 * Backs the CSV column header row with one selectable header view model per column, each built
 * with its column index and precomputed width. At most one column is selected at a time:
 * ToggleColumnSelections drives this, and GetSelectedColumn reads it back. ResetAllColumns clears
 * every selection, and ToString dumps the state of each column for diagnostics.
 */
using System.Linq;
using System.Text;
using System.Windows.Input;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    public class CsvHeaderDataViewModel : ImportSelectionDataViewModel
    {
        #region class members
        private SelectableColumnHeaderViewModel[] m_selectionsArray;
        #endregion

        #region public CTOR
        /// <summary>
        /// columnWidths must hold at least numColumns entries, otherwise building the headers
        /// throws IndexOutOfRangeException; every header starts out unselected.
        /// </summary>
        public CsvHeaderDataViewModel(int numColumns, ICommand selectColumnCommand, 
            double[] columnWidths)
        {
            this.ColumnSelections = 
                new SelectableColumnHeaderViewModel[numColumns];
            for (int i = 0; i < numColumns; i++)
            {
                this.ColumnSelections[i] = new SelectableColumnHeaderViewModel(i, selectColumnCommand)
                                            {ColumnWidth = columnWidths[i],
                                                IsSelected = false};
            }
        }
        #endregion

        #region public properties

        #region public ColumnSelections property
        public SelectableColumnHeaderViewModel[] ColumnSelections
        {
            get { return this.m_selectionsArray; }
            private set
            {
                this.m_selectionsArray = value;
            }
        }
        #endregion
        #endregion

        #region public methods

        #region public ToggleColumnSelections method
        /// <summary>
        /// Handles updating the presentation layer's UI based on the user
        /// selecting a different column.
        /// </summary>
        /// <param name="vm">the column header that was clicked</param>
        public void ToggleColumnSelections(SelectableColumnHeaderViewModel vm)
        {
            // A null header is ignored, so a command fired without a matching parameter changes
            // nothing.
            if (vm != null)
            {
                for (int i = 0; i < this.ColumnSelections.Length; i++)
                {
                    // Only the clicked column can end up selected, and clicking it again clears
                    // it. For example, if column 2 is selected, clicking 2 gives false for every
                    // column, so none is selected; clicking 3 then sets only column 3 to true.
                    this.ColumnSelections[i].IsSelected = (i == vm.Index)
                                                   && !this.ColumnSelections[i]
                                                            .IsSelected;
                }
            }
        }
        #endregion

        #region public GetSelectedColumn method
        /// <summary>
        /// Get the index of the column that was selected
        /// </summary>
        /// <returns>index of selected column</returns>
        public int GetSelectedColumn()
        {
            // Because toggling keeps at most one column selected, the first match is the only one.
            var selectedValue = this.ColumnSelections.FirstOrDefault
                                        (
                                            vm =>
                                            vm.IsSelected
                                         );
            // Returns -1 when no column is selected, which callers test with column >= 0.
            return selectedValue != null ? selectedValue.Index : -1;
        }
        #endregion

        #region public ResetAllColumns method
        public void ResetAllColumns()
        {
            foreach (var c in this.ColumnSelections)
            {
                c.IsSelected = false;
            }
        }
        #endregion

        #region public method ToString()
        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var c in ColumnSelections)
            {
                // Produces text such as "[column 0 is False][column 1 is True]" for tracing.
                sb.AppendFormat("[column {0} is {1}]", c.Index, c.IsSelected);
            }
            return sb.ToString();
        }
        #endregion // public method ToString()
        #endregion
    }
}
