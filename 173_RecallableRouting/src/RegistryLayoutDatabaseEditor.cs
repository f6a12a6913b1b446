namespace RecallableRouting
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Extension Methods for <see cref="CsvDataArray"/>.
    /// </summary>
    internal static class RegistryLayoutDatabaseEditor
    {
        /// <summary>
        /// The Severity Trace Source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(nameof(RecallableRouting) + nameof(CsvDataArray) + "Extension");

        /// <summary>
        /// Find the rows between the given row label and the next row label.
        /// </summary>
        /// <param name="csvData">CSV Data as a CsvDataArray.</param>
        /// <param name="rowLabel">The row label that starts the section.</param>
        /// <param name="firstRow">First row of data.</param>
        /// <param name="lastRow">Last row of data.</param>
        /// <returns>Has Data.</returns>
        internal static bool ExtractControl(this CsvDataArray csvData, string rowLabel, out ushort firstRow, out ushort lastRow)
        {
            // keep looking until we need to 
            var startOfDevices = false;
            firstRow = 0;
            lastRow = 0;

            // Scans from the top; the section starts at the first row whose label matches rowLabel
            // and ends just before the next bracketed label.
            for (ushort i = 0; i < csvData.NumRows; i++)
            {
                var txtArray = csvData.Data[i];

                if (!startOfDevices)
                {
                    if (ComponentTokenDatabaseEditor.DisconnectToolbox(txtArray[0], rowLabel))
                    {
                        // A label on the final row points past the data, which EnableQueue rejects;
                        // for example, a label at row 4 of 5 rows gives firstRow 5.
                        firstRow = (ushort)(i + 1);
                        startOfDevices = true;
                    }
                }
                else if (ComponentTokenDatabaseEditor.DisconnectToolbox(txtArray[0]))
                {
                    // Ends the section one row above the next label, but never before firstRow, so
                    // an empty section reports a single row.
                    lastRow = (ushort)Math.Max(i - 1, firstRow);
                    break;
                }

                // With no closing label, lastRow tracks the final row scanned, so the section runs
                // to the end of the data.
                lastRow = i;
            }

            return startOfDevices;
        }

        /// <summary>
        /// Extract the Updating Data.
        /// </summary>
        /// <param name="csvData">The current data we are working on.</param>
        /// <param name="firstRow">The start walking in.</param>
        /// <param name="lastRow">The end to stop walking.</param>
        /// <param name="rows">The data as an string array.</param>
        /// <returns>true/false in success.</returns>
        internal static bool EnableQueue(this CsvDataArray csvData, ushort firstRow, ushort lastRow, out string[][] rows)
        {
            rows = null;
            // Guards against a firstRow beyond the data, which ExtractControl returns as 0 when no
            // label was found.
            if (csvData.NumRows <= firstRow)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "No data in CSV Patch File");

                return false;
            }

            try
            {
                // Rows are copied, not shared, so callers may change the result without altering
                // csvData. Any out-of-range index is caught below and reported as a failure.
                rows = new string[lastRow - firstRow + 1][];
                for (ushort i = firstRow; i <= lastRow; i++)
                {
                    var dataLength = csvData.Data[i].Length;
                    rows[i - firstRow] = new string[dataLength];
                    Array.Copy(csvData.Data[i], 0, rows[i - firstRow], 0, dataLength);
                }
            }
            catch
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot extract CSV Patch Data");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Extract the Updating Data.
        /// </summary>
        /// <param name="lines">The lines of data to extract from.</param>
        /// <param name="startLineIndex">The row to start reading from.</param>
        /// <param name="endLineIndex">The row to read to.</param>
        /// <returns>List of Key/Value pairs.</returns>
        internal static IEnumerable<KeyValuePair<string, string>> InsertXmlFile(this CsvDataArray lines, ushort startLineIndex, ushort endLineIndex)
        {
            var updatingSetting = new Dictionary<string, string>();
            for (var i = startLineIndex; i <= endLineIndex; i++)
            {
                var txtArray = lines.Data[i];
                if (txtArray.Length < 1)
                {
                    continue;
                }

                // Only the first two '=' parts are used; "a=b=c" gives key "a" and value "b".
                var keyValue = txtArray[0].Split('=');
                if (keyValue.Length < 2)
                {
                    continue;
                }

                // Add throws on a duplicate key, so a repeated setting in the section fails the
                // whole read.
                updatingSetting.Add(keyValue[0], keyValue[1]);
            }

            return updatingSetting;
        }
    }
}
