namespace RecallableRouting
{
    using PRIRORA.RecallableRouting;
    using PRIRORA.UtilsLib;
    using PRIRORA.Severity;

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Converts routing data to/from CSV rows.
    /// </summary>
    internal class ControlResolverDatabaseEditor : IVersioned
    {
        /// <summary>
        /// The trace source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RouteDataReaderWriter");

        /// <summary>
        /// The header row.
        /// </summary>
        private static readonly string[] headerRow = new[]
            {
                "Ch #", "Ch Leg", "Ch Name", "Input A Device", "Input A Route",
                "Device Type"
            };

        /// <summary>
        /// The number of columns in a row.
        /// </summary>
        private static readonly int columnCount = headerRow.Length;

        /// <summary>
        /// Gets Version.
        /// </summary>
        public Version Version => new Version(1, 0, 0, 0);

        /// <summary>
        /// Convert from a Line Scope to a CSV row.
        /// </summary>
        /// <param name="lineScope">The specification for Routing data.</param>
        /// <returns>List of strings in with the given format item.</returns>
        private static IEnumerable<string> ToRow(LineScopeDatabaseEditor lineScope)
        {
            // Column order is destination id, index and name, then source name, id and type. This
            // matches headerRow, where "Input A Device" holds the name and "Input A Route" holds
            // the id. A missing source writes three empty cells.
            return new[]
                {
                    lineScope.Destination.Id, lineScope.Destination.Index, lineScope.Destination.Name,
                    lineScope.Source == null ? string.Empty : lineScope.Source.Name,
                    lineScope.Source == null ? string.Empty : lineScope.Source.Id,
                    lineScope.Source == null ? string.Empty : lineScope.Source.Type
                };
        }

        /// <summary>
        /// Convert from a CSV row to Line Scope format.
        /// </summary>
        /// <param name="txtArray">The Row data without the header.</param>
        /// <returns>The routing data in Line Scope format.</returns>
        private static LineScopeDatabaseEditor FromRow(string[] txtArray)
        {
            var lineCount = txtArray.Length;
            // Rows must have exactly the header's six columns; any other length is logged and
            // skipped by the caller.
            if (lineCount != columnCount)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Row Data incorrect length ({0} instead of {1})",
                    lineCount,
                    columnCount);

                return null;
            }

            var destId = txtArray[0];
            var destIndex = txtArray[1];
            var destName = txtArray[2];
            // The source id is read from column 4 and the name from column 3, mirroring the order
            // ToRow writes.
            var sourceId = txtArray[4];
            var sourceName = txtArray[3];
            var sourceType = txtArray[5];

            // A source is always created, even from empty cells, so rows read back never have a
            // null Source.
            return new LineScopeDatabaseEditor(new PackageAttributeDatabaseEditor(destId, destIndex, destName), new RegistryAttributeDatabaseEditor(sourceId, sourceName, sourceType));
        }

        /// <summary>
        /// Convert this version of the data to CSV rows.
        /// </summary>
        /// <param name="routeSpecifications">A Route Specification.</param>
        /// <returns>A set of rows to be saved in the CSV file.</returns>
        public IEnumerable<string[]> JoinCondition(IEnumerable<LineScopeDatabaseEditor> routeSpecifications)
        {
            // The header is always the first row, so an empty input still yields one row.
            var lines = new List<string[]> { headerRow };
            foreach (var spec in routeSpecifications)
            {
                lines.Add(ToRow(spec).ToArray());
            }
            return lines;
        }

        /// <summary>
        /// Convert the Exported data to a Line scope format.
        /// </summary>
        /// <param name="txt">Routing data from a CSV file.</param>
        /// <returns>Routing Data in Line Scope format.</returns>
        public IEnumerable<LineScopeDatabaseEditor> SortStream(string[][] txt)
        {
            var specifications = new List<LineScopeDatabaseEditor>();
            foreach (var txtArray in txt)
            {
                // skip header rows if they exist.
                if (txtArray.SequenceEqual(headerRow))
                {
                    continue;
                }

                var spec = FromRow(txtArray);
                if (spec == null)
                {
                    traceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Row Data not valid (\"{0}\")",
                        string.Join(",", txtArray));
                    continue;
                }

                specifications.Add(spec);
            }

            return specifications;
        }
    }
}
