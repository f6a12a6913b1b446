using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.ConfigImportExport.ViewModels
{
  public class AssistantOptions
  {
    private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("CsvImportDataViewModelCache", System.Diagnostics.SourceLevels.Warning);

    /// <summary>
    /// Retrieve a view model given a data structure.
    /// </summary>
    /// <param name="metadata"></param>
    /// <returns></returns>
    public LineLoader JoinAspect(CsvFileMetadata metadata)
    {
      // The fallback model is returned on every early exit and on any exception.
      LineLoader viewModel = new BookmarkStack("Invalid CSV data file");

      if (metadata.CsvData == null || metadata.FullPath == null) return viewModel;

      int numRows, numCols;
      bool dataOk = ValidCsvData(metadata.CsvData, out numRows, out numCols);
      if (!dataOk)
      {
        s_trace.TraceEvent(TraceEventType.Warning, 0, "GetCsvImportData could not validate CSV data in {0}", metadata.FullPath);
        return viewModel;
      }

      try
      {
        int id = 0;
        // The key combines the data hash and the path hash. Two different files whose hashes sum
        // to the same value would share one cached model.
        id = metadata.CsvData.HashCode + metadata.FullPath.GetHashCode();

        if (!m_modelCache.ContainsKey(id))
        {
          s_trace.TraceEvent(TraceEventType.Information, 0, "GetCsvImportData called with new file \"{0}\"", metadata.FullPath);
          m_modelCache[id] = new TemplateLayout(metadata, numRows, numCols, m_tableWidth);
        }
        s_trace.TraceEvent(TraceEventType.Information, 0, "GetCsvImportData returning VM for \"{0}\" with id {1}", metadata.FullPath, id);
        var model = m_modelCache[id];
        // A cached model is reused with its row selections kept, but its column selection is
        // cleared on every call.
        model.HeaderColumns.OpenClientAndTestStream();

        viewModel = model;
      }
      catch (Exception e)
      {
        s_trace.TraceEvent(TraceEventType.Error, 0, "GetCsvImportData threw {0}", e);
      }

      return viewModel;
    }

    /// <summary>
    /// Must call this before importing a new set of CSV data. Clears all cached view models.
    /// </summary>
    public void UnregisterEditor()
    {
      m_modelCache.Clear();
    }

    /// <summary>
    /// Pass the width of the datagrid control so that the cached view models will be set up to fit
    /// in that available width.
    /// </summary>
    /// <param name="width"></param>
    public void InsertPane(double width)
    {
      // The width is applied only while the cache is empty, because models already built keep the
      // width they were sized with.
      if (m_modelCache.Count == 0) // if no view models have been created yet then set our column width
        m_tableWidth = width;
    }

    /// <summary>
    /// Used for validating input, figures out how many rows and columns are in use.
    /// </summary>
    /// <param name="dataArray"></param>
    /// <param name="numRows"></param>
    /// <param name="numColumns"></param>
    /// <returns></returns>
    private bool ValidCsvData(CsvDataArray dataArray, out int numRows, out int numColumns)
    { 
      numRows = 0;
      numColumns = 0;

      for (int i = 0; i < dataArray.NumRows; i++)
      { 
        for (int j = 0; j < dataArray.NumColumns; j++)
        {
          bool contentOk = !string.IsNullOrWhiteSpace(dataArray.Data[i][j]);
          if (contentOk)
          {
            // These track the highest index that holds content, not a count, so blank trailing
            // rows and columns are ignored.
            if (i > numRows)
              numRows = i;
            if (j > numColumns)
              numColumns = j;
          } 
        }
      }
      // Converting the last index to a count. Example: last content at row 4 and column 2 gives 5
      // rows and 3 columns.
      numRows++;   // tricky, we have numRows etc here = to index of last row, not to total number of rows
      numColumns++;

      s_trace.TraceEvent(TraceEventType.Information, 0,
            "ValidCsvData called with original size [{0}][{1}] validated size [{2}][{3}]",
            dataArray.NumRows, dataArray.NumColumns, numRows, numColumns);
      // At least two rows are required. All-blank data still counts as one row and one column, so
      // it fails this check.
      return ((numColumns >= 1) && (numRows >= 2));
    }

    private readonly Dictionary<int, TemplateLayout> m_modelCache = new Dictionary<int, TemplateLayout>();
    private double m_tableWidth; // This should be the grid control render size. 
  }
}
