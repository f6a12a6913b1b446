/*
 * Holds the fixed identity of one cell in a preset filter table (its type string, column position
 * and whether it is a column header) plus an Enabled flag that can change later; derived cells
 * send change notification through the base view model's OnPropertyChanged.
 */
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.Presets
{
    public abstract class PresetFilterTableCell : PRIRORA.UIFramework.ViewModel
    {
        protected PresetFilterTableCell(string type, int columnIndex, bool isColumnHeader, bool enabled)
        {
            this.cellType = type;
            this.columnIndex = columnIndex;
            this.isColumnHeader = isColumnHeader;
            this.Enabled = enabled;
        }

        public string CellType
        {
            get
            {
                return this.cellType;
            } 
        }

        public int ColumnIndex 
        { 
            get
            {
                return this.columnIndex;
            } 
        }

        public bool IsColumnHeader
        {
            get
            {
                return this.isColumnHeader;
            }
        }

        public bool Enabled 
        {
            get
            {
                return this.enabled;
            }
            internal set
            {
                // Skipping equal values keeps bound views from getting a notification when nothing
                // changed; only code in the same assembly can set this.
                if (this.enabled == value)
                {
                    return;
                }
                this.enabled = value;
                this.OnPropertyChanged("Enabled");
            }
        }

        readonly private string cellType;
        readonly private int columnIndex;
        readonly private bool isColumnHeader;
        bool enabled;
    }
}
