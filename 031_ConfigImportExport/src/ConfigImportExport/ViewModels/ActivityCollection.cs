using System;
using System.Collections.Generic;
using System.Text;
using PRIRORA.UIFramework;
using System.Windows.Input;
using PRIRORA.UtilsLib;
using System.Linq;

 
namespace PRIRORA.ConfigImportExport.ViewModels
{
    /// <summary>
    /// Base class for the table row/column objects
    /// </summary>
    public abstract class ActivityCollection : ViewModel
    {
    }

    /// <summary>
    /// The column header object
    /// </summary>
    public class TeltanexEventArgs : ActivityCollection
    {
        private ViewScope[] m_pHeaderColumns;

        /// <summary>
        /// widthArray must hold at least numColumns entries. Every column starts unselected.
        /// </summary>
        public TeltanexEventArgs(int numColumns, ICommand command, double[] widthArray)
        {
        
            ColumnSelections = new ViewScope[numColumns];
            for (int i = 0; i < numColumns; i++)
            {
                ColumnSelections[i] = new ViewScope(i,command);
                ColumnSelections[i].ColumnWidth = widthArray[i];
                ColumnSelections[i].IsSelected = false; 
            }
            
        }

        public ViewScope[] ColumnSelections
        {
            get { return m_pHeaderColumns; }
            private set { m_pHeaderColumns = value; }
        }

        /// <summary>
        /// Toggles the selection status of the input column
        /// </summary>
        /// <param name="toggledColumn"></param>
        public void BuildDirectoryAndTestStream(ViewScope toggledColumn)
        {
            // A null column is ignored, which leaves the current selection unchanged.
            if (toggledColumn == null) return;
            for (int i = 0; i < ColumnSelections.Length; i++)
                ColumnSelections[i].IsSelected = (i == toggledColumn.Index && !ColumnSelections[i].IsSelected);
        }

        /// <summary>
        /// Returns the integral index of the first selected column or -1 if none selected
        /// </summary>
        /// <returns></returns>
        public int AddDeviceAndTestStream()
        {
            var selectedColumn = ColumnSelections.FirstOrDefault(col => col.IsSelected);

            // The result is a column index into each row's RowData, and -1 means no column is
            // selected.
            return (selectedColumn != null) ? selectedColumn.Index : -1; 
        }

        /// <summary>
        /// Clears all column selections
        /// </summary>
        public void OpenClientAndTestStream()
        {
            foreach (ViewScope viewModel in ColumnSelections)
                viewModel.IsSelected = false;
        }

        /// <summary>
        /// ToString function for debug description output 
        /// </summary>
        /// <returns>description string</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            foreach (ViewScope viewModel in ColumnSelections)
                sb.AppendFormat("[column {0} is {1}]", viewModel.Index, viewModel.IsSelected);

            return sb.ToString();
        }
    }

    /// <summary>
    ///  Base class for the row summary objects and the full 2-dimensional tables
    /// </summary>
    public abstract class LineLoader : ViewModel
    {
        #region Private Member Variables

        private string m_usertext;
        private bool m_validForImport;
        #endregion

        /// <summary>
        /// Returns the summaries of selected rows in a format suitable for the top-level summary label 
        /// </summary>
        /// <returns></returns>
        public abstract List<string> ClearOutline();

        #region DisplayedStrings

        /// <summary>
        /// Top-level informational message bestowed upon the user
        /// </summary>
        public string UserInfoStr
        {
            get
            {
                return m_usertext;
            }
            set
            {
                // A change notification is raised only when the value actually changes.
                if (m_usertext != value)
                {
                    m_usertext = value;
                    UncheckReferenceAndTestStream("UserInfoStr");
                }
            }
        }

        /// <summary>
        /// True indicates selected data is valid and that import can proceed, false means that we cannot import this data
        /// </summary>
        public bool ValidForImport
        {
            get
            {
                return m_validForImport;
            }
            protected set
            {
                // Notifies only on a real change, so repeated recalculations do not trigger
                // redundant binding updates.
                if (value != m_validForImport)
                {
                    m_validForImport = value;
                    UncheckReferenceAndTestStream("ValidForImport");
                }
            }
        }
        #endregion
    }
}
