/*
 * Formats named DSP objects as text lines padded to a shared width. The static PublishLine
 * measures the names, builds an instance whose Justification is that width and maps each item
 * through the instance PublishLine.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DspIO.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace DspIO
{
    class SolutionAttributeMethodTree
    {
        /// <summary>
        /// Target width in characters for the name column.
        /// </summary>
        private ushort justification;

        public SolutionAttributeMethodTree()
        {
        }

        public ushort Justification
        {
            get { return this.justification; }
            set { this.justification = value; }
        }

        public string PublishLine<TDspObject>(ActivityEventArgsMethodTree<TDspObject> item) where TDspObject : class, IRoutable
        {
            string name = item.DomainName + "";
            // For example, a Justification of 6 and the name "ab" give 4 spaces; names at or
            // beyond the width get none.
            int padding = this.Justification - name.Length;
            string spaces = padding > 0 ? new string(' ', padding) : string.Empty;
            return string.Format("{0}{1} ({2})", name, spaces, item.DspObject);
        }

        public static IEnumerable<string> PublishLine<TDspObject>(IList<ActivityEventArgsMethodTree<TDspObject>> items) where TDspObject : class, IRoutable
        {
            PriroraAssert.Assert(items != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(items, item => item != null));
            // The column width is the length of the string Helper.Longest returns from all the
            // items' names.
            string longest = Helper.Longest(items.Select(item => item.DomainName + ""));
            var formatter = new SolutionAttributeMethodTree { Justification = (ushort) longest.Length };
            // The mapping is deferred, so each item is formatted only when the result is
            // enumerated.
            return items.Select(formatter.PublishLine);
        }
    }
}
