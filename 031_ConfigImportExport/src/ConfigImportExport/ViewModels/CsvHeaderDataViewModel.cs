namespace ConfigImportExport.ViewModels
{
	using System;
	using System.Linq;
	using System.Text;
	using System.Windows.Input;

	/// <summary>
	///     Stores the csv Header data.
	/// </summary>
	public class CsvHeaderDataViewModel : ImportSelectionDataViewModel
	{
		/// <summary>
		///     Gets the VM for the header data.
		/// </summary>
		private SelectableColumnHeaderViewModel[] m_header;

		/// <summary>
		///     Initializes a new instance of the CsvHeaderDataViewModel class.
		/// </summary>
		/// <param name="numColumns">The number of columns</param>
		/// <param name="selectColumnCommand">ICommand for when a column is selected</param>
		/// <param name="columnWidths">Width of each column</param>
		public CsvHeaderDataViewModel(int numColumns, ICommand selectColumnCommand, double[] columnWidths)
		{
			this.ColumnSelections = new SelectableColumnHeaderViewModel[numColumns];
			for (int i = 0; i < numColumns; i++)
			{
				// columnWidths must hold at least numColumns entries or this throws.
				this.ColumnSelections[i] = new SelectableColumnHeaderViewModel(i, selectColumnCommand)
				                           	{
				                           		ColumnWidth = columnWidths[i],
				                           		IsSelected = false
				                           	};
			}
		}

		/// <summary>
		///     Gets or sets the ColumnSelections property.
		/// </summary>
		public SelectableColumnHeaderViewModel[] ColumnSelections
		{
			get
			{
				return this.m_header;
			}

			private set
			{
				this.m_header = value;
			}
		}

		/// <summary>
		///     Toggles the IsSelected property of a column
		/// </summary>
		/// <param name="vm">The column that got selected</param>
		public void ToggleColumnSelections(SelectableColumnHeaderViewModel vm)
		{
			if (vm != null)
			{
				for (int i = 0; i < this.ColumnSelections.Length; i++)
				{
					// Only the clicked column can be selected and clicking it again clears it, so
					// at most one column is ever selected, as a radio group would allow.
					this.ColumnSelections[i].IsSelected = (i == vm.Index) && !this.ColumnSelections[i].IsSelected;
				}
			}
		}

		/// <summary>
		///     Gets the selected column index
		/// </summary>
		/// <returns>Selected column index or -1 for no selection</returns>
		public int GetSelectedColumn()
		{
			// find the first column selection enabled, else return -1
			var res = this.ColumnSelections.FirstOrDefault(col => col.IsSelected);
			if (res == null)
			{
				return -1;
			}

			return res.Index;
		}

		/// <summary>
		///     Resets all the columns IsSelected to false
		/// </summary>
		public void ResetAllColumns()
		{
			foreach (var col in this.ColumnSelections)
			{
				col.IsSelected = false;
			}
		}

		/// <summary>
		///     Creates an output string for all the column states.
		/// </summary>
		/// <returns>String version of class</returns>
		public override string ToString()
		{
			var sb = new StringBuilder();
			foreach (var col in this.ColumnSelections)
			{
				sb.AppendFormat("[column {0} is {1}]", col.Index, col.IsSelected);
			}

			return sb.ToString();
		}
	}
}
