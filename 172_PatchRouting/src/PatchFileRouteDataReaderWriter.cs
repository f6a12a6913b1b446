using System.Linq;

namespace PatchRouting
{
    /// <summary> Handles reading and writing the Patch File Route Data (Reader Writer). </summary>
    internal class PatchFileRouteDataReaderWriter : PRIRORA.PatchRouting.IVersioned
    {
        /// <summary> The trace source for the Data Reader Writer. </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("RouteDataReaderWriter");
        /// <summary> The Headings for the first version of the Patch File. </summary>
        private static readonly string[] headings = new[] { "Ch #", "Ch Leg", "Ch Name", "Input A Device", "Input A Route", "Device Type" };
        
        /// <summary> The size of the first version of the Patch File. </summary>
        private static readonly int rowLength = headings.Length;

        /// <summary> Gets the Version of the Patch File Data Reader Writer. </summary>
        public System.Version Version
        {
            get { return new System.Version(1, 0, 0, 0); }
        }

        /// <summary> Gets a string array representing an item in the Patch collection. </summary>
        /// <param name="route"> The Route Item. </param>
        /// <returns> An array representing this (CSV) row. </returns>
        private static System.Collections.Generic.IEnumerable<string> ToRowData(PatchFileRouteData route)
        {
            // The order here has to match headings: Input A Device holds the source name and Input
            // A Route holds the source id. When there is no source, the last three cells are
            // written as empty strings, so a row always has six cells.
            return new[]
                       {
                           route.Destination.Id,
                           route.Destination.Index,
                           route.Destination.Name,
                           route.Source == null ? string.Empty : route.Source.Name,
                           route.Source == null ? string.Empty : route.Source.Id,
                           route.Source == null ? string.Empty : route.Source.Type,
                       };
        }

        /// <summary> Gets a Route from the specified CSV row data. </summary>
        /// <param name="row"> The CSV string array. </param>
        /// <remarks> Validates the data before returning it. </remarks>
        /// <returns> A Route created from the specified string array, or null if the row is not valid. </returns>
        private static PatchFileRouteData FromRowData(string[] row)
        {
            // A row is accepted only when it has exactly six cells. Short rows, long rows and rows
            // from a different layout are all rejected here.
            int length = row.Length;
            if (length != rowLength)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Row Data incorrect length ({0} instead of {1})", length, rowLength);
                return null;
            }

            string destinationId = row[0];
            string destinationIndex = row[1];
            string destinationName = row[2];
            // The source id is read from column 4 and the name from column 3. This is the reverse
            // of the constructor's parameter order and mirrors ToRowData.
            string sourceId = row[4];
            string sourceName = row[3];
            string sourceType = row[5];
            
            // A source object is always created, even when its cells are empty, so routes read
            // from a file never have a null Source.
            return new PatchFileRouteData(new PatchFileDeviceRowData(destinationId, destinationIndex, destinationName), new PatchFileRouteDeviceSourceData(sourceId, sourceName, sourceType));
        }

        /// <summary> Gets CSV Data from the provided Routes. </summary>
        /// <param name="routes"> The Routing Assignments. </param>
        /// <returns> The Patch File Data as a CSV string array. </returns>
        public System.Collections.Generic.IEnumerable<string[]> GetPatchData(System.Collections.Generic.IEnumerable<PatchFileRouteData> routes)
        {
            System.Collections.Generic.List<string[]> rows = new System.Collections.Generic.List<string[]>();
            // The heading row goes first, and GetRoutes relies on it by skipping any row equal to
            // headings.
            rows.Add(headings);
            foreach (PatchFileRouteData route in routes)
            {
                rows.Add(ToRowData(route).ToArray());
            }

            return rows;
        }

        /// <summary> Gets Patch File Route Data from the given CSV data. </summary>
        /// <param name="rows"> The Patch File Data. </param>
        /// <returns> An array of Routes representing the Patch File Data. </returns>
        public System.Collections.Generic.IEnumerable<PatchFileRouteData> GetRoutes(string[][] rows)
        {
            System.Collections.Generic.List<PatchFileRouteData> routes = new System.Collections.Generic.List<PatchFileRouteData>();
            foreach (string[] row in rows)
            {
                // Heading rows are matched by exact cell sequence and skipped wherever they
                // appear. A heading with different spelling or spacing would fail the length or
                // content check instead.
                if (!row.SequenceEqual(headings))
                {
                    PatchFileRouteData route = FromRowData(row);
                    if (route == null)
                    {
                        // Invalid rows are logged and dropped, so the returned list can be shorter
                        // than the input, or empty.
                        traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Row Data not valid (\"{0}\")", string.Join(",", row));
                    }
                    else
                    {
                        routes.Add(route);
                    }
                }
            }

            return routes;
        }
    }
}
