/*
 * Carries the outcome of a route query: the queried path plus the paths routed into and out of it,
 * each kept in a SortedList keyed by an int. The constructor stores the caller's lists by
 * reference, so later changes to them show through RoutedPathsIn, RoutedPathsOut and TotalRoutes.
 */
using System.Collections.Generic;
using System.Text;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib.Query
{
    public class QueryResult
    {
        private readonly RegularAndRegularity _queriedPath;
        private readonly SortedList<int, RegularAndRegularity> _routedPathsIn = new SortedList<int, RegularAndRegularity>();
        private readonly SortedList<int, RegularAndRegularity> _routedPathsOut = new SortedList<int, RegularAndRegularity>();

        public QueryResult(RegularAndRegularity regularIn, SortedList<int, RegularAndRegularity> routedPathsIn, SortedList<int, RegularAndRegularity> routedPathsOut)
        {
            _queriedPath = regularIn;
            _routedPathsIn = routedPathsIn;
            _routedPathsOut = routedPathsOut;
        }

        public RegularAndRegularity QueriedPath { get { return _queriedPath; } }
        public SortedList<int, RegularAndRegularity> RoutedPathsIn { get { return _routedPathsIn; } }
        public SortedList<int, RegularAndRegularity> RoutedPathsOut { get { return _routedPathsOut; } }
        /// <summary>
        /// Sum of both list counts; for example, 3 inputs and 2 outputs give 5.
        /// </summary>
        public int TotalRoutes { get { return (_routedPathsIn.Count + _routedPathsOut.Count); } }

        /// <summary>
        /// Writes one console block: a header with the queried path, then the input and output
        /// counts, each followed by its entries in key order. Every entry is written as regularity
        /// and regular plus a trailing comma and space.
        /// </summary>
        public void DebugResult()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("  Query Results From {0} {1}", this._queriedPath.Regularity, this._queriedPath.Regular);
            sb.AppendFormat("\r\n   Inputs {0}: ", RoutedPathsIn.Count);
            foreach(KeyValuePair<int, RegularAndRegularity> pair in RoutedPathsIn)
            {
                sb.AppendFormat("{0} {1}, ", pair.Value.Regularity, pair.Value.Regular);
            }
            sb.AppendFormat("\r\n   Outputs {0}: ", RoutedPathsOut.Count);
            foreach (KeyValuePair<int, RegularAndRegularity> pair in RoutedPathsOut)
            {
                sb.AppendFormat("{0} {1}, ", pair.Value.Regularity, pair.Value.Regular);
            }
            System.Console.WriteLine(sb.ToString());
        }
    }
}
