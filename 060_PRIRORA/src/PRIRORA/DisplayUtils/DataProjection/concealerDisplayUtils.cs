using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DisplayUtils.Routing;

namespace PRIRORA.DisplayUtils.DataProjection
{
    /// <summary>
    /// Implement the structure of a data matrix that is projected
    /// on 2 axes
    /// </summary>
    public class DataMatrix
    {
        private IEnumerable<IGroupedData>[] groupedDataPoints;
        private object[][] dataPoints;

        private List<AxisEntry> xAxisEntries;
        private List<AxisEntry> yAxisEntries;

        /// <summary>
        /// Constructor, populate internals
        /// </summary>
        /// <param name="dataPoints"></param>
        /// <param name="xAxisEntries"></param>
        /// <param name="yAxisEntries"></param>
        public DataMatrix(IEnumerable<IEnumerable<object>> dataPoints,
                           IEnumerable<AxisEntry> xAxisEntries,
                           IEnumerable<AxisEntry> yAxisEntries)
        {
            // Each inner sequence is copied into an array, so later changes to the caller's
            // sequences do not reach the matrix and rows can be indexed directly.
            this.dataPoints = dataPoints.Select(i => i.ToArray()).ToArray();
            this.xAxisEntries = xAxisEntries.ToList();
            this.yAxisEntries = yAxisEntries.ToList();

            // Only the row count is checked against the Y axis. Row lengths are never compared
            // with the X axis count, so ragged rows are accepted here.
            if (this.dataPoints.Length != this.yAxisEntries.Count)
                throw new ArgumentException("Y axis entry count is not compatible with data provided", nameof(yAxisEntries));
        }

        /// <summary>
        /// Each inner sequence is one row of groups. The groups are flattened into plain data
        /// points for the other constructor, and the grouped form is kept as well.
        /// </summary>
        public DataMatrix(IEnumerable<IEnumerable<IGroupedData>> groupedDataPoints,
                          IEnumerable<AxisEntry> xAxisEntries,
                          IEnumerable<AxisEntry> yAxisEntries)
            : this(groupedDataPoints.Select(i => i.SelectMany(j => j)), xAxisEntries, yAxisEntries)
        {
            // This runs after the chained constructor, so the Y axis check has already passed. A
            // matrix built from plain objects leaves this field null, and GroupedData then returns
            // null.
            this.groupedDataPoints = groupedDataPoints.ToArray();
        }

        /// <summary>
        /// Raw data points
        /// </summary>
        public IEnumerable<IEnumerable<object>> Data { get { return dataPoints; } }

        /// <summary>
        /// Data points that exist as groups at intersections of a given
        /// x and y axis
        /// </summary>
        public IEnumerable<IEnumerable<IGroupedData>> GroupedData { get { return groupedDataPoints; } }

        /// <summary>
        /// X Axis entries
        /// </summary>
        public IEnumerable<AxisEntry> XAxisEntries { get { return xAxisEntries; } }

        /// <summary>
        /// Y axis entries
        /// </summary>
        public IEnumerable<AxisEntry> YAxisEntries { get { return yAxisEntries; } }

        /// <summary>
        /// Given a set of axis that belongs to the same vertical source (e.g. a group of parameters), select all the 
        /// data elements that are contained within the row minor dimension defined by that set of axis
        /// </summary>
        /// <param name="yAxisEntries"></param>
        /// <returns></returns>
        public IEnumerable<object> SelectDataInRows(IEnumerable<AxisEntry> yAxisEntries)
        {
            // this returns all the rows that are defined by the given y axis entry (or entries)
            return yAxisEntries.Select(i => this.yAxisEntries.IndexOf(i))
                               .Where(i => i != -1)
                               .Select(i => dataPoints[i])
                               .SelectMany(i => i);
        }

        /// <summary>
        /// Given a set of axis that belongs to the same vertical source (e.g. a group of parameters), select all the 
        /// data elements that are contained within the column minor dimension defined by that set of axis
        /// </summary>
        /// <param name="xAxisEntries"></param>
        /// <returns></returns>
        public IEnumerable<object> SelectDataInColumns(IEnumerable<AxisEntry> xAxisEntries)
        {
            // Each X entry is looked up by IndexOf, so an entry matches only the first equal
            // element and entries not on the axis are skipped. Indexing j[i] throws
            // IndexOutOfRangeException if any row is shorter than the column index. The result is
            // column by column, e.g. two columns over three rows gives six values, all of the
            // first column before the second.
            return xAxisEntries.Select(i => this.xAxisEntries.IndexOf(i))
                               .Where(i => i != -1)
                               .Select(i => dataPoints.Select(j => j[i]))
                               .SelectMany(i => i);
        }
    }

    /// <summary>
    /// An axis entry that also carries a Grouping and a Key, so entries can be sorted under a broad
    /// classification and a sub entry within it.
    /// </summary>
    public class GroupedAxisEntry : AxisEntry
    {
        public GroupedAxisEntry(object title)
            : base(title)
        {
        }

        /// <summary>
        /// A descriptor that describes the axis entry as a large classification
        /// </summary>
        public object Grouping { get; set; }

        /// <summary>
        /// A descriptor that describes the axis entry as a sub entry of the grouping
        /// </summary>
        public object Key { get; set; }
    }
}
