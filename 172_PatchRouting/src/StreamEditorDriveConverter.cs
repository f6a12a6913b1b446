using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;

using static PatchRouting.PartitionSiteDriveConverter;

namespace PatchRouting
{
    internal static class StreamEditorDriveConverter
    {
        private static readonly SeverityTraceSource traceSource = 
            new SeverityTraceSource("PatchRoutingCsvDataArrayExtension");

        /// <summary>
        /// Finds the block with the given header. Start is the row after the header, past the last
        /// row when the header is last. End is the row before the next header, or the last row when
        /// no header follows.
        /// For example, with rows [Information], a, b, [PatchData] the result is start 1 and end 2.
        /// </summary>
        internal static bool AddCommand(this CsvDataArray data, string blockName, out ushort blockStart, out ushort blockEnd)
        {
            bool found = false;
            blockStart = 0;
            blockEnd = 0;

            for (ushort h = 0; h < data.NumRows; h++)
            {
                string[] row = data.Data[h];
                if (!found)
                {
                    if (UpdateStub(row[0], blockName))
                    {
                        // information block starts on the next line
                        blockStart = (ushort)(h + 1);
                        found = true;
                    }
                }
                else
                {
                    if (UpdateStub(row[0]))
                    {
                        // reached the next block
                        blockEnd = (ushort)(h - 1);
                        break;
                    }
                }

                blockEnd = h;
            }

            return found;
        }

        /// <summary>
        /// Copies rows start..end inclusive into a new array; returns false if start lies past the
        /// data or if any copy fails.
        /// </summary>
        internal static bool CheckComponent(this CsvDataArray data, ushort start, ushort end, out string[][] rows)
        {
            rows = null;

            if (data.NumRows <= start)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0,
                    "No data in CSV Patch File");
                return false;
            }

            try
            {
                rows = new string[end - start + 1][];
                for (ushort i = start; i <= end; i++)
                {
                    int length = data.Data[i].Length;
                    rows[i - start] = new string[length];
                    Array.Copy(data.Data[i], 0, rows[i - start], 0, length);
                }
            }
            catch
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "Cannot extract CSV Patch Data");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses "key=value" rows in the first column; text after a second '=' is dropped, and a
        /// duplicate key throws from Dictionary.Add.
        /// </summary>
        internal static IEnumerable<KeyValuePair<string, string>> CleanAspect(this CsvDataArray data, ushort start, ushort end)
        {
            Dictionary<string, string> information = new Dictionary<string, string>();
            for (int i = start; i <= end; i++)
            {
                string[] row = data.Data[i];
                if (row.Length < 1)
                {
                    continue;
                }

                string[] keyValue = row[0].Split('=');
                if (keyValue.Length >= 2)
                {
                    information.Add(keyValue[0], keyValue[1]);
                }
            }

            return information;
        }
    }
}
