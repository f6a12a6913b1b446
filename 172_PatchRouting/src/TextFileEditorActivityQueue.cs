/*
 * Converts patches to rows of six string cells and back. JoinCommand writes the column header row
 * followed by one row per patch. ChangeVector skips any row equal to the header, rebuilds a patch
 * from each remaining row, and logs and drops rows that cannot be read.
 */
using PRIRORA.PatchRouting;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PatchRouting
{
    /// <summary>
    /// Implementation for file data arrays with version number 1.0.0.0
    /// </summary>
    /// <remarks>
    /// A data array is simply an array-of-array of string. <para>
    /// Each row holds the destination channel number, leg and name followed by the source device, route and device type.
    /// </para>
    /// </remarks>
    internal class TextFileEditorActivityQueue : IVersioned
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("RouteDataReaderWriter");

        public Version Version
        {
            get { return new Version(1, 0, 0, 0); }
        }

        /// <summary>
        /// Column order shared by ToRow and FromRow: destination id, index and name, then source
        /// name, source id and source type.
        /// </summary>
        private static readonly string[] columnHeaders = { "Ch #", "Ch Leg", "Ch Name", "Input A Device", "Input A Route", "Device Type" };
        private static readonly int columnCount = columnHeaders.Length;

        private static IEnumerable<string> ToRow(AssistantConverterActivityQueue item)
        {
            // A patch with no source gets three empty cells. The source name is written before the
            // source id.
            return new[]
            {
                item.Destination.Id, item.Destination.Index, item.Destination.Name, item.Source == null ? string.Empty : item.Source.Name, item.Source == null ? string.Empty : item.Source.Id,
                item.Source == null ? string.Empty : item.Source.Type
            };
        }

        private static AssistantConverterActivityQueue FromRow(string[] row)
        {
            // A row with, for example, five cells fails the check and yields null after logging
            // both counts.
            int c = row.Length;
            if (c != columnCount)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Row Data incorrect length ({0} instead of {1})", c, columnCount);
                return null;
            }

            string destId = row[0];
            string destIndex = row[1];
            string destName = row[2];

            // Cells 3 and 4 are read back in the order ToRow wrote them. A source object is always
            // created, so a row written with no source reads back with a source holding empty
            // strings.
            string sourceId = row[4];
            string sourceName = row[3];
            string sourceType = row[5];

            return new AssistantConverterActivityQueue(new SymbolSerializerActivityQueue(destId, destIndex, destName), 
                                                          new MenuItemDictionaryActivityQueue(sourceId, sourceName, sourceType));
        }

        public IEnumerable<string[]> JoinCommand(IEnumerable<AssistantConverterActivityQueue> patches)
        {
            var dataList = new List<string[]>();
            // The header row added here is the static columnHeaders array itself.
            dataList.Add(columnHeaders);

            foreach (var row in patches)
            {
                dataList.Add(ToRow(row).ToArray());
            }
            return dataList;
        }

        public IEnumerable<AssistantConverterActivityQueue> ChangeVector(string[][] rows)
        {
            var filtration = new List<AssistantConverterActivityQueue>();
            // Header rows are matched exactly and case-sensitively wherever they appear. A null
            // rows argument throws.
            foreach (var row in rows.Where(e => !e.SequenceEqual(columnHeaders)))
            {
                var selector = FromRow(row);
                if (selector == null)
                {
                    // A wrong-length row is logged twice, once in FromRow and once here with its
                    // cells joined by commas.
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Row Data not valid (\"{0}\")", string.Join(",", row));
                }
                else
                {
                    filtration.Add(selector);
                }
            }
            return filtration;
        }
    }
}
