/*
 * Builds one talkback group for each regular number of the TalkbackGroup regularity and keeps them
 * keyed by that number. BuildAssistant returns the group for a number, or logs an error and
 * returns null when the number is unknown.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    class XmlFileInvoker
    {
        #region private static readonly SeverityTraceSource Category = new SeverityTraceSource ("TalkbackGroups", SourceLevels.Warning);
        private static readonly SeverityTraceSource Category = new SeverityTraceSource("TalkbackGroups", SourceLevels.Warning);
        #endregion
        #region private readonly Dictionary<int, TalkbackGroup> _TalkbackGroups = new Dictionary<int, TalkbackGroup> ();
        private readonly Dictionary<int, NodeAttribute> currentKeywords = new Dictionary<int, NodeAttribute>();
        #endregion

        #region public XmlFileInvoker ()
        public XmlFileInvoker()
        {
            // Constructing each group also adds it to NodeAttribute's static list of groups.
            foreach (int i in AssignerRegularity.TalkbackGroup.AllRegulars())
                currentKeywords[i] = new NodeAttribute(i);
        }
        #endregion

        #region public TalkbackGroup GetTalkbackGroup (int queryHeader)
        /// <summary>
        /// Returns the TalkbackGroup object. Used to add and delete users from the talkback group.
        /// </summary>
        /// <param name="queryHeader"> The number of the talkback group. </param>
        public NodeAttribute BuildAssistant(int queryHeader)
        {
            NodeAttribute group;
            // An unknown number logs an error and leaves group null, so callers must check the
            // result before use.
            if (!currentKeywords.TryGetValue(queryHeader, out group))
                Category.TraceEvent(
                    TraceEventType.Error,
                    0,
// ReSharper disable PossiblyMistakenUseOfParamsMethod
                    "GetTalkbackGroup given invalid group num {0}.", queryHeader);
// ReSharper restore PossiblyMistakenUseOfParamsMethod
            return group;
        }
        #endregion
    }
}
