/*
 * Converts routes to and from the six-column rows of the patch data section. The columns are
 * destination Id, Index and Name, followed by source Name, source Id and source Type. This matches
 * the heading row that ToRows writes first. FromRows reverses ToRows, and a route written with no
 * source comes back with a source of empty strings.
 */
using PRIRORA.RecallableRouting;
using PRIRORA.Severity;
using System.Collections.Generic;
using System.Linq;

namespace RecallableRouting
{
    /// <summary>
    /// Routes configuration documents with a given format.
    /// </summary>
    class RouteDataReaderWriter : IVersioned
    {
        #region Class Data
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("RouteDataReaderWriter");

        /// <summary>
        /// The number of headings sets the width that every data row must have when read back.
        /// </summary>
        private static readonly string[] Headings = { "Ch #", "Ch Leg", "Ch Name", "Input A Device", "Input A Route", "Device Type" };

        private static readonly int ColumnCount = Headings.Length;
        #endregion Class Data

        #region IVersioned Members
        /// <summary>
        /// Returns the version number for the object supporting this interface.
        /// </summary>
        /// <remarks>
        /// The version number conforms to conventional major.minor.build.revision format applied elsewhere throughout the project. 
        /// </remarks>
        public System.Version Version { get { return new System.Version( 1, 0, 0, 0 ); } } 

        #endregion IVersioned Members

        private static IEnumerable<string> ToRowData(PatchRoute route)
        {
            // Source Name goes in column 3 before source Id in column 4, the reverse of
            // RouteSource's constructor order. FromRowData reads them back from the same columns.
            var rowData = new[] { route.Destination.Id, route.Destination.Index, route.Destination.Name, route.Source == null ? string.Empty : route.Source.Name,
												route.Source == null ? string.Empty : route.Source.Id, route.Source == null ? string.Empty : route.Source.Type };
            return rowData;
        }

        private static PatchRoute FromRowData(string[] rowData)
        {
            var length = rowData.Length;

            // Example: a row of five cells is traced and rejected with null.
            if (length != ColumnCount)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Row Data incorrect length ({0} instead of {1})", length, ColumnCount);
                return null;
            }

            var destinationId = rowData[0];
            var destinationIndex = rowData[1];
            var destinationName = rowData[2];

            var sourceId = rowData[4];
            var sourceName = rowData[3];
            var sourceType = rowData[5];

            return new PatchRoute(
                                    new RouteDestination( destinationId, destinationIndex, destinationName ),
                                    new RouteSource( sourceId, sourceName, sourceType )
                                );
        }

        public IEnumerable<string[]> ToRows( IEnumerable<PatchRoute> routes ) {
            var result = new List<string[]>();
            result.Add(Headings);

            foreach (var route in routes)
            {
                result.Add(ToRowData(route).ToArray());
            }
            return result;
        }

        public IEnumerable<PatchRoute> FromRows(string [][] rows)
        {
            var result = new List<PatchRoute>();

            foreach (var rowData in rows)
            {
                // A row equal to the headings is skipped wherever it appears, not only when it
                // comes first. SequenceEqual compares cell by cell with case-sensitive string
                // equality.
                if (!rowData.SequenceEqual(Headings))
                {
                    PatchRoute route = FromRowData(rowData);

                    // A rejected row is traced twice, once for its length and once with its joined
                    // text, and the remaining rows are still read.
                    if (route == null)
                    {
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Row Data not valid (\"{0}\")", string.Join(",", rowData));
                        continue;
                    }

                    result.Add(route);
                }
            }
            return result;
        }
    }
}
