/*
 * Holds one query result: the queried item's regularity plus sorted input and output channel
 * lists, and can print them to the console.
 */
using System.Collections.Generic;
using System.Text;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class IconSerializer
    {
        /// <summary>
        /// The lists are stored as given, not copied.
        /// </summary>
        public IconSerializer(RegularAndRegularity queryRegularity, SortedList<int, RegularAndRegularity> inputInfo, SortedList<int, RegularAndRegularity> outputInfo)
        {
            SearchServer = queryRegularity;
            OrderDisk = inputInfo;
            RebuildStore = outputInfo;
        }

        public RegularAndRegularity SearchServer { get; private set; }

        public SortedList<int, RegularAndRegularity> OrderDisk { get; private set; }

        public SortedList<int, RegularAndRegularity> RebuildStore { get; private set; }

        /// <summary>
        /// Total channel count, e.g. 3 inputs and 2 outputs give 5.
        /// </summary>
        public int AttachAssistant => OrderDisk.Count + RebuildStore.Count;

        #region Methods

        /// <summary>
        /// Prints a header line, then an inputs line and an outputs line, each with its count and
        /// entries in key order; every entry ends with ", " including the last.
        /// </summary>
        public void DisconnectServer()
        {
            var results = new StringBuilder();
            results.AppendFormat("  Query Results From {0} {1}", SearchServer.Regularity,
                                 SearchServer.Regular);
            results.AppendFormat("\r\n   Inputs {0}: ", OrderDisk.Count);
            foreach (var channel in OrderDisk)
            {
                results.AppendFormat("{0} {1}, ", channel.Value.Regularity, channel.Value.Regular);
            }

            results.AppendFormat("\r\n   Outputs {0}: ", RebuildStore.Count);
            foreach (var channel in RebuildStore)
            {
                results.AppendFormat("{0} {1}, ", channel.Value.Regularity, channel.Value.Regular);
            }

            System.Console.WriteLine(results.ToString());
        }
        #endregion
    }
}
