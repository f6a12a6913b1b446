using System;
using System.Collections.Generic;
using System.Text;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System.Collections;

namespace GraphicsAssigner
{
    /// <summary>
    /// Helper class to store and manage query items.
    /// </summary>
    public class DiskInfo
    {
        /// <summary>
        /// The queried item.
        /// </summary>
        private readonly RegularAndRegularity queried;
        /// <summary>
        /// Sorted list of inputs.
        /// </summary>
        private readonly SortedList<int, RegularAndRegularity> inputs = new SortedList<int, RegularAndRegularity>();
        /// <summary>
        /// Sorted list of outputs.
        /// </summary>
        private readonly SortedList<int, RegularAndRegularity> outputs = new SortedList<int, RegularAndRegularity>();
        /// <summary>
        /// Creates a query result.
        /// </summary>
        public DiskInfo(RegularAndRegularity queried, SortedList<int, RegularAndRegularity> inputs, SortedList<int, RegularAndRegularity> outputs)
        {
            this.queried = queried;
            // The caller's lists are kept by reference rather than copied, so later changes the
            // caller makes show up here; this replaces the empty lists created by the field
            // initialisers.
            this.inputs = inputs;
            this.outputs = outputs;
        }
        /// <summary>
        /// Gets the queried item.
        /// </summary>
        public RegularAndRegularity PublishClient
        {
            get { return queried; }
        }

        /// <summary>
        /// Gets the sorted list of inputs.
        /// </summary>
        public SortedList<int, RegularAndRegularity> BatchBuildTemplate
        {
            get { return inputs; }
        }

        /// <summary>
        /// Gets the sorted list of outpputs.
        /// </summary>
        public SortedList<int, RegularAndRegularity> SortPlugin
        {
            get { return outputs; }
        }

        /// <summary>
        /// Gets the number of regulars in the query.
        /// </summary>
        public int UncheckAction
        {
            // Counts inputs plus outputs. Passing null for either list makes this throw.
            get { return inputs.Count + outputs.Count; }
        }
        /// <summary>
        /// Dumps a query to standard output.
        /// </summary>
        public void ExitXmlFile()
        {
            StringBuilder builder = new StringBuilder();
            // Written to the console as a diagnostic: the queried item, then each input and output
            // in key order, each followed by a comma.
            builder.AppendFormat("  Query Results From {0} {1}", (object)queried.Regularity, (object)queried.Regular);
            builder.AppendFormat("\r\n   Inputs {0}: ", (object)BatchBuildTemplate.Count);
            foreach (KeyValuePair<int, RegularAndRegularity> keyValuePair in BatchBuildTemplate)
                builder.AppendFormat("{0} {1}, ", (object)keyValuePair.Value.Regularity, (object)keyValuePair.Value.Regular);
            builder.AppendFormat("\r\n   Outputs {0}: ", (object)SortPlugin.Count);
            foreach (KeyValuePair<int, RegularAndRegularity> keyValuePair in SortPlugin)
                builder.AppendFormat("{0} {1}, ", (object)keyValuePair.Value.Regularity, (object)keyValuePair.Value.Regular);
            Console.WriteLine(builder.ToString());
        }
    }
}
