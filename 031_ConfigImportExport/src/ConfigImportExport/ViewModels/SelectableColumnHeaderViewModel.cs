/*
 * Column header view model that keeps the position given at construction and a selection command
 * supplied by its creator, so many headers can share one command. Selection state is the only
 * property here that raises change notification; ColumnWidth is a plain stored value.
 */
using System;
using System.Windows.Input;

using PRIRORA.UIFramework;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    /// <summary>
    /// Represents a selectable column with an index into collection of RowFieldData.
    /// </summary>
    public class SelectableColumnHeaderViewModel : ViewModel
    {
        private bool _isSelected;
        private int _index;
        private double _columnWidth;

        public SelectableColumnHeaderViewModel(int index, ICommand selectCommand)
        {
            Index = index;
            SelectionCommand = selectCommand;
        }

        public int Index
        {
            get { return _index; }
            private set { _index = value; }
        }

        public ICommand SelectionCommand { get; private set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Notifies only on an actual change, so re-selecting a selected header raises
                // nothing.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public double ColumnWidth
        {
            get { return _columnWidth; }
            set { _columnWidth = value; }
        }
    }
}
