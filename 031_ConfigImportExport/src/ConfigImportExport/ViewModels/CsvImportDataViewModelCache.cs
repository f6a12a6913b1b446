namespace ConfigImportExport.ViewModels
{
	using PRIRORA.NetworkTypes;
	using PRIRORA.Severity;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;

	/// <summary>
	///     Class used to cache CsvImportDataViewModels
	/// </summary>
	public class CsvImportDataViewModelCache
	{
		/// <summary>
		///     Annex storage for UiWidth property.
		/// </summary>
		private double m_uiWidth;

		/// <summary>
		///     Stores the CsvImportDataViewModel instances
		/// </summary>
		private readonly Dictionary<int, CsvImportDataViewModel> m_dataVmInstances = new Dictionary<int, CsvImportDataViewModel>();

		/// <summary>
		///     Stores the Trace
		/// </summary>
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("CsvImportDataViewModelCache", SourceLevels.Warning);

		/// <summary>
		///     Gets the CSV import data VM for this file.
		/// </summary>
		/// <param name="mData">The MetaData for the CSV file.</param>
		/// <returns>A new CsvImportDataViewModel or hashed version from the cache</returns>
		public ImportDataViewModel GetCsvImportDataVm(CsvFileMetadata mData)
		{
			ImportDataViewModel ret = new UnknownImportDataViewModel("Invalid CSV data file");
			// Missing data or a missing path returns a placeholder view model instead of throwing.
			if (mData.CsvData == null || mData.FullPath == null)
			{
				return ret;
			}

			int numRows, numCols;
			if (!this.ValidDataDimensions(mData.CsvData, out numRows, out numCols))
			{
				s_trace.TraceEvent(TraceEventType.Warning, 0, "GetCsvImportData could not validate CSV data in {0}", mData.FullPath);
				return ret;
			}

			try
			{
				int hash = 0;

				// Hash uniqueness is a bit misleading due to the deep arch below us which expects this hash to be unique per file(?)
				hash = mData.CsvData.HashId + mData.FullPath.GetHashCode();
				if (!this.m_dataVmInstances.ContainsKey(hash))
				{
					s_trace.TraceEvent(TraceEventType.Information, 0, "GetCsvImportData called with new file \"{0}\"", mData.FullPath);
					// The view model is built with the UI width current at first load; later width
					// changes do not rebuild cached entries.
					this.m_dataVmInstances[hash] = new CsvImportDataViewModel(mData, numRows, numCols, this.m_uiWidth);
				}

				s_trace.TraceEvent(TraceEventType.Information, 0, "GetCsvImportData returning VM for \"{0}\" with id {1}", mData.FullPath, hash);

				// Always reset the state of the returned view model before vending.
				var vm = this.m_dataVmInstances[hash];
				// A cached view model is reset on every request, so selections never carry over
				// between requests.
				vm.HeaderColumns.ResetAllColumns();
				vm.ResetRowsToDefault();

				// return the data
				ret = vm;
			}
			catch (Exception e)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "GetCsvImportData threw {0}", e);
			}

			return ret;
		}

		/// <summary>
		///     Clears all the entries in the instance cache
		/// </summary>
		public void Clear()
		{
			this.m_dataVmInstances.Clear();
		}

		/// <summary>
		///     Sets the UI width.
		/// </summary>
		/// <param name="width">The UI width to use.</param>
		public void SetUiWidth(double width)
		{
			// Do not set if there are already instances to prevent odd results
			// Public API : Caller should clear cache and then this then trigger load phase
			if (!this.m_dataVmInstances.Any())
			{
				// Width changes are ignored while entries exist; callers must Clear first so that
				// every view model shares the same width.
				this.m_uiWidth = width;
			}
		}

		/// <summary>
		///     Checks if the given CsvData array is valid.
		/// </summary>
		/// <param name="dataArray">The data to check</param>
		/// <param name="numRowsValid">The number of rows that seem valid</param>
		/// <param name="numColsValid">The number of columns that seem valid</param>
		/// <returns>True if boundaries make sense.</returns>
		private bool ValidDataDimensions(CsvDataArray dataArray, out int numRowsValid, out int numColsValid)
		{
			// For each row and col check if the width is greater than 0 in length.
			// Update the output variables
			numRowsValid = 0;
			numColsValid = 0;
			for (int j = 0; j < dataArray.NumRows; j++)
			{
				for (int i = 0; i < dataArray.NumColumns; i++)
				{
					// Compare against only empty strings
					if (string.IsNullOrWhiteSpace(dataArray.Data[j][i]))
					{
						// Whitespace-only cells do not count, so trailing blank rows and columns
						// are trimmed from the size.
						continue;
					}

					if (j > numRowsValid)
					{
						// The highest non-blank row and column are tracked independently, so
						// interior blanks are kept. Data in cells [0][3] and [4][1] gives 5 rows
						// by 4 columns.
						numRowsValid = j;
					}

					if (i > numColsValid)
					{
						numColsValid = i;
					}
				}
			}

			// Account for zero Indexing
			numRowsValid++;
			// If every cell is blank this produces 1 by 1, which the row check below rejects.
			numColsValid++;

			s_trace.TraceEvent(
				TraceEventType.Information,
				0,
				"ValidCsvData called with original size [{0}][{1}] validated size [{2}][{3}]",
				dataArray.NumRows,
				dataArray.NumColumns,
				numRowsValid,
				numColsValid);

			// A single row is pointless
			// Return false for any error condition
			return numColsValid >= 1 && !(numRowsValid < 2);
		}
	}
}
