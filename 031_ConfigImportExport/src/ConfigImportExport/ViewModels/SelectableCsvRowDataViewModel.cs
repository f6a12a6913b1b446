using System.Windows.Input;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    /// <summary>
    /// View model context object for a single row of CSV data.
    /// </summary>
    public class SelectableCsvRowDataViewModel : ImportSelectionDataViewModel
    {
        /// <summary>
        /// Command invoker for this instance. Will be initialized in the ctor to the 
        /// click command on the 'parent' ICollection viewmodel.
        /// </summary>
        public ICommand SelectionCommand { get; private set; }

        /// <summary>
        /// One string per field.
        /// </summary>
        public RowFieldData[] RowData
        {
            get { return rowData; }
            private set { rowData = value; }
        }
        /// <summary>
        /// This lets the referenced FileContextViewModelAtom know which row to import.
        /// </summary>
        public int RowIndex
        {
            get { return rowIndex; }
            private set { rowIndex = value; }
        }
        /// <summary>
        /// Bound to check in the UI is IsSelected == true.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                // Raising the change only when the value differs keeps a two-way binding from
                // echoing the same value back and notifying again.
                if (value != isSelected)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Ctor initializes the collection of RowFieldData.
        /// </summary>
        /// <param name="index">Row index.</param>
        /// <param name="rowStrings">Data string array for this row.</param>
        /// <param name="rowWidths">Column widths for this row.</param>
        /// <param name="selectionCommand">Command with which this viewmodel can 
        /// communicate corresponding submission/deselection changes with its 
        /// owning <see cref="FileContextViewModelAtom"/>.</param>
        public SelectableCsvRowDataViewModel(int index, 
            string[] rowStrings, double[] rowWidths, ICommand selectionCommand)
        {
            // RowIndex is set first so the row is identified before its fields are built.
            RowIndex = index;
            AllocateRowData(rowStrings, rowWidths);
            // The command is stored as given and may be null; this class never invokes it.
            SelectionCommand = selectionCommand;
        }

        /// <summary>
        /// Allocates the RowData vector via two equal-length wrapper vectors.
        /// </summary>
        /// <param name="fieldStrings"></param>
        /// <param name="fieldWidths"></param>
        void AllocateRowData(string[] fieldStrings, double[] fieldWidths)
        {
            // The array is sized from fieldWidths, so extra strings are dropped and fewer strings
            // than widths throws IndexOutOfRangeException; a null argument throws
            // NullReferenceException.
            RowData = new RowFieldData[fieldWidths.Length];
            for (int i = 0; i < fieldWidths.Length; ++i)
            {
                RowData[i] = new RowFieldData()
                {
                    FieldStr = fieldStrings[i], 
                    FieldWidth = fieldWidths[i]
                };
            }
        }
        /// <summary>
        /// Conversion stub.
        /// </summary>
        /// <returns><see cref="RowDataAsSingleString()"/>.</returns>
        public override string ToString()
        {
            // Overridden so a binding with no template shows the row's field text rather than the
            // type name.
            return RowDataAsSingleString();
        }
        /// <summary>
        /// Constructs a single string from the data/field/column strings.
        /// </summary>
        /// <returns></returns>
        public string RowDataAsSingleString()
        {
            // RowData is only null if AllocateRowData did not complete, so the marker text shows
            // up in debug output instead of an exception.
            if (RowData == null)
            {
                return "NULL ROW DATA!";
            }
            // The fields are joined with a single space, e.g. fields "a" and "b" give "a b".
            return RowData.AsString(false, true, " ");
        }
        /// <summary>
        /// Wrapper vector object, with 1 object per row field. 
        /// Pegs the per-column width.
        /// </summary>
        RowFieldData[] rowData;
        /// <summary>
        /// for "IsSelected"
        /// </summary>
        bool isSelected;
        /// <summary>
        /// for "RowIndex"
        /// </summary>
        int rowIndex;
    }
}
