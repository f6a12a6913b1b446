namespace PatchRouting {

  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;
  using PRIRORA.NetworkTypes;
  using PRIRORA.Severity;

#pragma warning disable SA1600
  /// <summary>
  /// Provides extension methods for CSV data processing.
  /// </summary>
  internal static class FunctionHelperDirectoryManager {
    /// <summary>
    /// The source for Severity tracing.
    /// </summary>
    private static readonly SeverityTraceSource traceSource =
      new SeverityTraceSource("PatchRoutingCsvDataArrayExtension");

    /// <summary>
    /// Finds the rows of the named section in the CSV data array.
    /// </summary>
    /// <param name="data">The CSV data array.</param>
    /// <param name="sectionName">The section name.</param>
    /// <param name="startRow">When this method returns, contains the first row of the section.</param>
    /// <param name="endRow">When this method returns, contains the last row of the section.</param>
    /// <returns><c>true</c> if the section was found; otherwise, <c>false</c>.</returns>
    internal static bool ReplaceDomain(this CsvDataArray data, string sectionName,
      out ushort startRow, out ushort endRow) {
      Boolean mapping = false;
      startRow = 0;
      endRow = 0;

      for (Int32 i = 0; i < data.NumRows; i++) {
        String[] mapName = data.Data[i];

        if (!mapping) {
          // Search for section start.
          if (SolutionTableDirectoryManager.RemoveTeltanex(mapName[0], sectionName)) {
            // The start is clamped to the last row, so a header found on the final row yields a
            // start row equal to that header's own index.
            startRow = (UInt16) Math.Min(i + 1, data.NumRows - 1);
            mapping = true;
          }
        } else {
          // Search for section end.
          if (SolutionTableDirectoryManager.RemoveTeltanex(mapName[0])) {
            // An empty section, where one header directly follows another, gives an end row equal
            // to the start row, never one before it.
            endRow = (UInt16) Math.Max(i - 1, startRow);
            return mapping;
          }
        }

        // Each row scanned keeps extending the end, so a section that runs to the end of the file
        // ends on the last row.
        endRow = (ushort) i;
      }

      return mapping;
    }

    /// <summary>
    /// Copies a range of rows of the CSV data array and returns them along with a boolean
    /// value indicating success.
    /// </summary>
    /// <param name="data">The CSV data array.</param>
    /// <param name="startRow">The first row of the range.</param>
    /// <param name="endRow">The last row of the range.</param>
    /// <param name="rows">The copied rows.</param>
    /// <returns>A boolean value indicating success.</returns>
    internal static bool ConnectToolbox(this CsvDataArray data, UInt16 startRow, UInt16 endRow,
        out string[][] rows) {
      rows = null;

      // A start row at or past the row count means the section has no data rows to copy.
      if (data.NumRows <= startRow) {
        traceSource.TraceEvent(TraceEventType.Warning, 0, "No data in CSV Patch File");
        return false;
      }

      try {
        // The range is inclusive; for example, rows 3 to 5 give 3 copied rows.
        rows = new String[endRow - startRow + 1][];

        for (UInt16 i = startRow; i <= endRow; i++) {
          Int32 routeLength = data.Data[i].Length;

          rows[i - startRow] = new String[routeLength];
          // Each row gets its own array, so later changes to the result do not alter the source
          // data.
          Array.Copy(data.Data[i], 0, rows[i - startRow], 0, routeLength);
        }
      } catch {
        traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot extract CSV Patch Data");
        return false;
      }

      return true;
    }

    /// <summary>
    /// Reads the name=value pairs in the first column of a range of rows.
    /// </summary>
    /// <param name="data">The CSV data array.</param>
    /// <param name="startRow">The first row of the range.</param>
    /// <param name="endRow">The last row of the range.</param>
    /// <returns>A dictionary containing the key-value pairs.</returns>
    internal static IEnumerable<KeyValuePair<String, String>> SortStore(this CsvDataArray data,
      UInt16 startRow, UInt16 endRow) {
      Dictionary<String, String> response = new Dictionary<String, String>();

      for (UInt16 rowIndex = startRow; rowIndex <= endRow; rowIndex++) {
        String[] field = data.Data[rowIndex];

        if (field.Length >= 1) {
          // Only the first column is read; for "a=b=c", the name is "a" and the value is "b", and
          // everything after the second "=" is dropped.
          String[] nameAndValue = field[0].Split('=');

          if (nameAndValue.Length >= 2) {
            // Add throws on a repeated name, so a section that holds the same key twice fails as a
            // whole.
            response.Add(nameAndValue[0], nameAndValue[1]);
          }
        }
      }

      return response;
    }
  }
#pragma warning restore SA1600
}
