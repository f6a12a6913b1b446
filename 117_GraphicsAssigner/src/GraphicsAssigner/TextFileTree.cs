using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class TextFileTree
    {
        readonly RegularAndRegularity source;
        /// <summary>
        /// Keyed by int, so entries enumerate in ascending key order and a key can appear only
        /// once.
        /// </summary>
        readonly SortedList<int, RegularAndRegularity> trackIns = new SortedList<int, RegularAndRegularity>();
        readonly SortedList<int, RegularAndRegularity> trackOuts = new SortedList<int, RegularAndRegularity>();
        /// <summary>
        /// The regularity + regular of the returning message
        /// </summary>
        public RegularAndRegularity DeployIcon { get { return source; } }
        /// <summary>
        /// Regularity + regular value of each track-in for the coupled Function.
        /// </summary>
        public SortedList<int, RegularAndRegularity> PrintStub { get { return trackIns; } }
        /// <summary>
        /// Regularity + regular value of each track-out for the coupled Function.
        /// </summary>
        public SortedList<int, RegularAndRegularity> DisconnectAspect { get { return trackOuts; } }
        /// <summary>
        /// Count of tracking values (track-in + track-out) for the coupled Function.
        /// </summary>
        public int QuoteReference { get { return trackIns.Count + trackOuts.Count; } }

        /// <summary>
        /// The lists are kept as passed, not copied, so later changes by the caller show through
        /// PrintStub, DisconnectAspect and QuoteReference.
        /// </summary>
        public TextFileTree(RegularAndRegularity source, SortedList<int, RegularAndRegularity> trackIns, SortedList<int, RegularAndRegularity> trackOuts) 
        {
            this.source = source;
            this.trackIns = trackIns;
            this.trackOuts = trackOuts;
        }

        /// <summary>
        /// Writes one multi-line summary to the console; for example two inputs give "   Inputs 2:
        /// a 1, b 2, " with a trailing comma and space. An empty list prints only its count.
        /// </summary>
        public void UncheckMethod()
        {
            StringBuilder s = new StringBuilder();
            s.AppendFormat("  Query Results From {0} {1}", source.Regularity, source.Regular);
            s.AppendFormat("\r\n   Inputs {0}: ", PrintStub.Count);
            foreach (KeyValuePair<int, RegularAndRegularity> item in PrintStub)
                s.AppendFormat("{0} {1}, ", item.Value.Regularity, item.Value.Regular);
            s.AppendFormat("\r\n   Outputs {0}: ", DisconnectAspect.Count);
            // Outputs are listed in key order, the same as inputs.
            foreach (KeyValuePair<int, RegularAndRegularity> item in DisconnectAspect)
                s.AppendFormat("{0} {1}, ", item.Value.Regularity, item.Value.Regular);

            Console.WriteLine(s.ToString());
        }
    }
}
