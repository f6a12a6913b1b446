using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PatchRouting
{
    /// <summary>
    /// Extension methods that read the sections of CSV patch data.
    /// </summary>
    internal static class ConnectionDictionaryActivityQueue
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("PatchRoutingCsvDataArrayExtension");

        internal static bool FindStore(this CsvDataArray csv, string sectionName, out ushort firstRow, out ushort lastRow)
        {
            bool found = false;
            firstRow = 0;
            lastRow = 0;

            for (ushort index = 0; index < csv.NumRows; index++)
            {
                var data = csv.Data[index];
                if (!found)
                {
                    if (ActionManagerActivityQueue.ClearStore(data[0], sectionName))
                    {
                        // A section header on the last row gives firstRow past the end, so the
                        // section is empty.
                        firstRow = (ushort)(index + 1);       // index + 1 is the first data element as long as its within data length, because there
                                                                        // will be a title
                        found = true;
                    }
                }
                else
                {
                    // The next section header of any name ends this section.
                    if (ActionManagerActivityQueue.ClearStore(data[0]))
                    {
                        // The row before the next header ends the section; right after the
                        // section's own header that is below firstRow, an empty section.
                        lastRow = (ushort)(index - 1);
                        break;
                    }
                }
                // With no later header, the section runs to the last row in the file.
                lastRow = index;
            }

            return found;
        }

        internal static bool BuildAssistant(this CsvDataArray csv, ushort firstRow, ushort lastRow, out string[][] rows)
        {
            rows = null;
            // A firstRow past the data means there is nothing to copy.
            if (csv.NumRows <= firstRow)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "No data in CSV Patch File");
                return false;
            }

            try
            {
                // add one, because start and end are 0-based i.e. last is same index as number of elements
                rows = new string[lastRow - firstRow + 1][];
                for (ushort index = firstRow; index <= lastRow; index++)
                {
                    int numCols = csv.Data[index].Length;
                    rows[index - firstRow] = new string[numCols];
                    // Rows are copied so changes to the result leave the CSV data as it was.
                    Array.Copy(csv.Data[index], 0, rows[index - firstRow], 0, numCols);
                }
            }
            catch
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Cannot extract CSV Patch Data");
                return false;
            }

            return true;
        }

        internal static IEnumerable<KeyValuePair<string, string>> FreeCondition(this CsvDataArray csv, ushort firstRow, ushort lastRow)
        {
            var dataDictionary = new Dictionary<string, string>();
            for (ushort index = firstRow; index <= lastRow; index++)
            {
                var data = csv.Data[index];
                // Empty rows are skipped.
                if (data.Length < 1)
                    continue;

                // Only the first two parts are kept, so a value containing '=' is cut at that '='.
                var pairStrings = data[0].Split('=');
                if (pairStrings.Length < 2)
                    continue;

                // A repeated key throws here rather than being overwritten.
                dataDictionary.Add(pairStrings[0], pairStrings[1]);
            }

            return dataDictionary;
        }
    }
}
