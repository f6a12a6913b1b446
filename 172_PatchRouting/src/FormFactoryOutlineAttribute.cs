/*
 * Extension methods that find a bracketed section in a parsed CSV patch file and pull its rows
 * out. ReplacePage yields the row range between a named header and the next header. ShowNetwork
 * copies a row range into a fresh jagged array, and AttachWindow reads the "key=value" cells of a
 * range into a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using static System.Diagnostics.TraceEventType;

namespace PatchRouting
{
    internal static class FormFactoryOutlineAttribute
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("PatchRoutingCsvDataArrayExtension");

        /// <summary>
        /// highestMatchIndex receives the first row after the header, and lowestMatchIndex the last
        /// row before the next header. With rows "[Information]", "DataVersion=V1.0",
        /// "[PatchData]", searching "Information" gives 1 and 1. Every row must have a first cell.
        /// </summary>
        internal static bool ReplacePage(this CsvDataArray addressMap, string keyValueSeparator, out ushort highestMatchIndex, out ushort lowestMatchIndex)
        {
            bool isFound = false;

            highestMatchIndex = 0;
            lowestMatchIndex = 0;
            for (ushort i = 0; i < addressMap.NumRows; ++i)
            {
                string[] row = addressMap.Data[i];
                if (!isFound)
                {
                    if (AspectServiceOutlineAttribute.SaveAssembly(row[0], keyValueSeparator))
                    {
                        // Clamped so that a header on the final row yields its own index as the
                        // start.
                        highestMatchIndex = (ushort)Math.Min(i + 1, addressMap.NumRows - 1);
                        isFound = true;
                    }
                }
                else if (AspectServiceOutlineAttribute.SaveAssembly(row[0]))
                {
                    // Kept no lower than the start, so a header followed directly by another gives
                    // a one-row range holding that next header.
                    lowestMatchIndex = (ushort)Math.Max(i - 1, highestMatchIndex);
                    break;
                }
                // Runs for every row that does not end in break, so without a later header the end
                // is the last row.
                lowestMatchIndex = i;
            }
            return isFound;
        }

        internal static bool ShowNetwork(this CsvDataArray addressMap, ushort startIndex, ushort endIndex, out string[][] picture)
        {
            picture = null;

            if (addressMap.NumRows <= startIndex)
            {
                traceSource.TraceEvent(Warning, 0, "No data in CSV Patch File");
                return false;
            }

            try
            {
                // An endIndex beyond the data, or below startIndex, throws here or in the loop and
                // ends in the catch. The array may already be allocated by then, so the return
                // value is what tells success.
                picture = new string[endIndex - startIndex + 1][];

                for (ushort rowIndex = startIndex; rowIndex <= endIndex; ++rowIndex)
                {
                    int columnCount = addressMap.Data[rowIndex].Length;
                    picture[rowIndex - startIndex] = new string[columnCount];
                    // Each copied row is a new array, but the strings in it are shared.
                    Array.Copy(addressMap.Data[rowIndex], 0, picture[rowIndex - startIndex], 0, columnCount);
                }
            }
            catch
            {
                traceSource.TraceEvent(Error, 0, "Cannot extract CSV Patch Data");
                return false;
            }

            return true;
        }

        internal static IEnumerable<KeyValuePair<string, string>> AttachWindow(this CsvDataArray addressMap, ushort startIndex, ushort endIndex)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            for (ushort rowIndex = startIndex; rowIndex <= endIndex; ++rowIndex)
            {
                string[] row = addressMap.Data[rowIndex];
                if (row.Length >= 1)
                {
                    // Only the first two parts are kept, so "a=b=c" maps "a" to "b"; cells without
                    // '=' are skipped.
                    string[] keyValuePair = row[0].Split(new[] { '=' });
                    if (keyValuePair.Length >= 2)
                    {
                        // Add throws if a key appears twice within the range.
                        dictionary.Add(keyValuePair[0], keyValuePair[1]);
                    }
                }
            }
            return dictionary;
        }
    }
}
