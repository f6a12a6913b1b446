/*
 * Converts routes to and from the six-column rows of the PatchData section for format 1.0.
 * RegisterTreeNode emits the header followed by one row per route, and OpenCondition reverses
 * this, skipping header rows and rows it cannot read. ShowNetwork and CopyBuilder must use the
 * same column positions, so changing the header means changing both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.PatchRouting;
using PRIRORA.Severity;

namespace PatchRouting
{
    internal class MemoryHelperOutlineAttribute : IVersioned
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RouteDataReaderWriter");
        /// <summary>
        /// This column order fixes every row: destination id, index and name, then source name,
        /// source id and type.
        /// </summary>
        private static readonly string[] HeaderRow = new string[]
        {
            "Ch #",
            "Ch Leg",
            "Ch Name",
            "Input A Device",
            "Input A Route",
            "Device Type"
        };
        
        private static readonly int RowLength = HeaderRow.Length;
        public Version Version
        {
            get
            {
                return new Version(1, 0, 0, 0);
            }
        }

        private static IEnumerable<string> ShowNetwork(ComponentDictionaryOutlineAttribute addressMap)
        {
            // Source name comes before source id, matching "Input A Device" then "Input A Route";
            // a null source becomes three empty cells.
            return new string[]
            {
                addressMap.Destination.Id,
                addressMap.Destination.Index,
                addressMap.Destination.Name,
                addressMap.Source == null ? string.Empty : addressMap.Source.Name,
                addressMap.Source == null ? string.Empty : addressMap.Source.Id,
                addressMap.Source == null ? string.Empty : addressMap.Source.Type
            };
        }

        private static ComponentDictionaryOutlineAttribute CopyBuilder(string[] addressMap)
        {
            // Only the cell count is checked; the cell contents are taken as they are.
            int j = addressMap.Length;
            if (j != RowLength)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Row Data incorrect length ({0} instead of {1})", j, RowLength);
                return null;
            }

            string destinationId = addressMap[0];
            string destinationIndex = addressMap[1];
            string destinationName = addressMap[2];
            
            // Read from column 4 while the name comes from column 3, mirroring ShowNetwork. A row
            // written for a null source reads back as a source with three empty strings, not as
            // null.
            string sourceId = addressMap[4];
            string sourceName = addressMap[3];
            string sourceType = addressMap[5];
            
            return new ComponentDictionaryOutlineAttribute(new ControlSetOutlineAttribute(destinationId,
                                                               destinationIndex, destinationName),
                                                           new PartitionInfoOutlineAttribute(sourceId,
                                                               sourceName, sourceType));
        }
        
        public IEnumerable<string[]> RegisterTreeNode(IEnumerable<ComponentDictionaryOutlineAttribute> addressMap)
        {
            List<string[]> picture = new List<string[]>();
            picture.Add(HeaderRow);
            foreach (var route in addressMap)
            {
                picture.Add(ShowNetwork(route).ToArray());
            }
            return picture;
        }
        
        public IEnumerable<ComponentDictionaryOutlineAttribute> OpenCondition(string[][] addressMap)
        {
            List<ComponentDictionaryOutlineAttribute> list = new List<ComponentDictionaryOutlineAttribute>();

            foreach (var row in addressMap)
            {
                // Skip the header row
                if (!row.SequenceEqual(HeaderRow))
                {
                    ComponentDictionaryOutlineAttribute route = CopyBuilder(row);
                    if (route == null)
                    {
                        traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Row Data not valid (\"{0}\")", string.Join(",", row));
                        // Skip the malformed data - there may be some of the data in the list
                    }
                    else
                    {
                        list.Add(route);
                    }
                }
            }

            return list;
        }
    }
}
