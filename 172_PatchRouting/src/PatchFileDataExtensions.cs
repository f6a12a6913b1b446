namespace PatchRouting
{
    /// <summary>
    /// Provides extension methods for csv data arrays
    /// </summary>
    /// <remarks>These are methods designed SPECIFICALLY for the patch file and not general extensions.</remarks>
    internal static class PatchFileDataExtensions
    {
        /// <summary> The trace source for these extensions. </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("PatchRoutingCsvDataArrayExtension");

        /// <summary> Finds the rows of the specified Section. </summary>
        /// <param name="csvData"> The csv Data Array. </param>
        /// <param name="sectionName"> The Section to find. </param>
        /// <param name="startRow"> The first row of the Section. </param>
        /// <param name="endRow"> The last row of the Section. </param>
        /// <returns> True if the Section was found. </returns>
        internal static bool TryFindSection(this PRIRORA.NetworkTypes.CsvDataArray csvData, string sectionName, out ushort startRow, out ushort endRow)
        {
            bool found = false;
            startRow = 0;
            endRow = 0;
            // The scan is linear, so the first matching section tag wins. A later duplicate of the
            // same section is not reached.
            for (ushort rowIndex = 0; rowIndex < csvData.NumRows; rowIndex++)
            {
                string[] row = csvData.Data[rowIndex];
                if (!found)
                {
                    // Find the start of the specified Section.
                    if (PatchFileSections.IsSection(row[0], sectionName))
                    {
                        // A tag on the final row gives startRow past the data, so the section is
                        // empty. For example, with 5 rows and the tag at row 4, startRow is 5.
                        startRow = (ushort)(rowIndex + 1);
                        found = true;
                    }
                }
                else if (PatchFileSections.IsSection(row[0]))
                {
                    // Find the start of any subsequent Section.
                    // Note that other tags (eg. standard config) will also be found.
                    endRow = (ushort)(rowIndex - 1);
                    break;
                }

                // When no later tag is found, the section runs to the last row. Before a match,
                // this value is overwritten and only the end value matters.
                endRow = rowIndex;
            }

            return found;
        }

        /// <summary> Extracts the Section as a Csv Data Array. </summary>
        /// <param name="csvData"> The csv Data Array. </param>
        /// <param name="startRow"> The first row of the Section. </param>
        /// <param name="endRow"> The last row of the Section. </param>
        /// <param name="rows"> The Section rows. </param>
        /// <returns> True if successful. </returns>
        internal static bool TryExtractSection(this PRIRORA.NetworkTypes.CsvDataArray csvData, ushort startRow, ushort endRow, out string[][] rows)
        {
            rows = null;
            // Inverted ranges are not rejected here. The array size would then be zero or
            // negative, and the catch handles that.
            if (csvData.NumRows <= startRow)
            {
                PatchFileDataExtensions.traceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "No data in CSV Patch File");
                return false;
            }

            try
            {
                // Extract the Section Rows.
                rows = new string[endRow - startRow + 1][];
                // The end is inclusive. Each row is copied so that callers do not share the CSV
                // arrays.
                for (ushort rowIndex = startRow; rowIndex <= endRow; rowIndex++)
                {
                    int length = csvData.Data[rowIndex].Length;
                    rows[rowIndex - startRow] = new string[length];
                    System.Array.Copy(csvData.Data[rowIndex], 0, rows[rowIndex - startRow], 0, length);
                }
            }
            catch
            {
                PatchFileDataExtensions.traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot extract CSV Patch Data");
                return false;
            }

            return true;
        }

        /// <summary> Gets the key=value properties of the specified rows. </summary>
        /// <param name="csvData"> The csv Data Array. </param>
        /// <param name="startRow"> The first row. </param>
        /// <param name="endRow"> The last row. </param>
        /// <returns> The properties found in the rows. </returns>
        internal static System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> GetProperties(this PRIRORA.NetworkTypes.CsvDataArray csvData, ushort startRow, ushort endRow)
        {
            System.Collections.Generic.Dictionary<string, string> properties = new System.Collections.Generic.Dictionary<string, string>();
            for (ushort rowIndex = startRow; rowIndex <= endRow; rowIndex++)
            {
                string[] row = csvData.Data[rowIndex];
                if (row.Length >= 1)
                {
                    // Only the first cell is read. For "a=b=c", the key is "a" and the value is
                    // "b", and anything after the second '=' is dropped.
                    string[] parts = row[0].Split(new char[] { '=' });
                    if (parts.Length >= 2)
                    {
                        // Add throws on a duplicate key, so the same property appearing twice in a
                        // range raises an exception here.
                        properties.Add(parts[0], parts[1]);
                    }
                }
            }

            return properties;
        }
    }
}
