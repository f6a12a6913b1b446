using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    /// <summary>
    /// This class just caches a CsvImportDataViewModel, so that we can update it in-place rather than reloading every single time
    /// the user changes the selection.
    /// </summary>
    public class CsvImportDataViewModelCache
   {
        #region class members
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource(
                    "CsvImportDataViewModelCache", SourceLevels.Warning);

        private double m_uiWidth;
        private readonly Dictionary<int, CsvImportDataViewModel> m_cache
             = new Dictionary<int, CsvImportDataViewModel>();
        #endregion
        #region public method GetCsvImportDataVm
        /// <summary>
        /// Allows a user to try to retrieve a possibly cached 
        /// CsvImportDataViewModel
        /// </summary>
        /// <param name="mData">file meta data</param>
        /// <returns>cached VM of interest, or new VM</returns>
        public ImportDataViewModel GetCsvImportDataVm(CsvFileMetadata mData)
        {
            // The placeholder result is returned for null data or path, a failed shape check, or
            // an exception.
            ImportDataViewModel result =
                    new UnknownImportDataViewModel("Invalid CSV data file");
            if (mData.CsvData == null
                || mData.FullPath == null)
            {
                return result;
            }
            int maxrows, maxcols;
            // maxrows and maxcols are cut to the bounding box of non-blank cells, so trailing
            // blank rows and columns are never shown.
            if (!CleanAspect(mData.CsvData, out maxrows, out maxcols))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0,
                    "GetCsvImportData could not validate CSV data in {0}", mData.FullPath);
                return result;
            }
            try
            {
                int id=0;
                // The key is the sum of the content hash and the path hash. Two different files
                // whose sums are equal would share one entry.
                id = mData.CsvData.HashId + mData.FullPath.GetHashCode();
                if (!m_cache.ContainsKey(id))
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0,
                        "GetCsvImportData called with new file \"{0}\"", mData.FullPath);
                    m_cache[id] = new CsvImportDataViewModel(
                                mData,
                                maxrows,
                                maxcols,
                                this.m_uiWidth);
                }
                s_trace.TraceEvent(TraceEventType.Information, 0,
                    "GetCsvImportData returning VM for \"{0}\" with id {1}", mData.FullPath, id);
                var transientvm = m_cache[id];
                // A cached view model keeps no column or row choice between visits; each retrieval
                // starts from the defaults.
                transientvm.HeaderColumns.ResetAllColumns();
                transientvm.ResetRowsToDefault();
                result = transientvm;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetCsvImportData threw {0}", e);
            }
            return result;
        }
        #endregion
        #region public method Clear()
        public void Clear()
        {
            m_cache.Clear();
        }
        #endregion

        #region public SetUiWidth method
        /// <summary>
        /// Column widths are calculated when a VM is created, so the UI
        /// width is only taken over while the cache is still empty.
        /// </summary>
        /// <param name="width">UI width</param>
        public void SetUiWidth(double width)
        {
            // A width set after the first view model is built is ignored, so all cached view
            // models use one UI width until Clear empties the cache.
            if (!m_cache.Any())
            {
                this.m_uiWidth = width;
            }
        }
        #endregion
        #region private CleanAspect
        /// <summary>
        /// Verifies that the format of the CSV data is valid, and begins
        /// at row 0, column 0
        /// </summary>
        /// <param name="data">CSV data structure</param>
        /// <param name="nonEmptyRows">The number of non-empty rows
        /// in the data structure</param>
        /// <param name="nonEmptyCols">the number of non-empty columns
        /// in the data structure</param>
        /// <returns>True if the CSV data appears valid, false if invalid</returns>
        private bool CleanAspect(CsvDataArray data, out int nonEmptyRows, out int nonEmptyCols)
        {
            nonEmptyRows = 0;
            nonEmptyCols = 0;
            for (int r = 0; r < data.NumRows; ++r)
            {
                for (int c = 0; c < data.NumColumns; ++c)
                {
                    if (!String.IsNullOrWhiteSpace(data.Data[r][c]))
                    {
                        if (r > nonEmptyRows)
                        {
                            nonEmptyRows = r;
                        }
                        if (c > nonEmptyCols)
                        {
                            nonEmptyCols = c;
                        }
                    }
                }
            }
            // Converts the highest index to a size. Example: text at most in row 4 and column 2
            // gives 5 rows by 3 columns.
            nonEmptyRows++;
            nonEmptyCols++;
            s_trace.TraceEvent(TraceEventType.Information, 0,
                "ValidCsvData called with original size [{0}][{1}] validated size [{2}][{3}]", data.NumRows,
                data.NumColumns, nonEmptyRows, nonEmptyCols);
            // At least 2 rows are required, the header row plus one data row; a column count of 1
            // or more always holds after the increment.
            return (nonEmptyCols >= 1) && !(nonEmptyRows < 2);
        }
        #endregion
    }
}
