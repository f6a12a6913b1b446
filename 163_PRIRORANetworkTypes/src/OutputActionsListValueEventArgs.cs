/*
 * Bundles a cue's id, its output actions, routing ids and fire points into one serializable event
 * value. The full constructor turns the action list into a dictionary keyed by list position,
 * dropping null entries while the remaining actions keep their original index. The parameterless
 * constructor gives empty collections instead of nulls.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.Severity;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class OutputActionsListValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Sentinel routing id meaning no routing is configured.
        /// </summary>
        public const int UnconfiguredRoutingUid = -1;

        [DataMember]
        [ProtoMember(1)]
        private int m_cueUniqueId;
        [DataMember]
        [ProtoMember(2)]
        private Dictionary<int, OutputActionLib.OutputActionEventArgs> m_outputActions;

        [DataMember]
        [ProtoMember(3)]
        private readonly int[] m_routingUids;

        [DataMember]
        [ProtoMember(4)]
        private List<CueOutputActionFirePoint> m_outputActionFirePoints;

        public OutputActionsListValueEventArgs(int cueUniqueId,
            List<OutputActionLib.OutputActionEventArgs> outputActions,
            int[] routingUids,
            List<CueOutputActionFirePoint> outputActionFirePoints)
        {
            m_cueUniqueId = cueUniqueId;
            m_outputActions = new Dictionary<int, OutputActionLib.OutputActionEventArgs>();
            // Keys are list indexes, so they may have gaps; for example [a, null, b] becomes {0:
            // a, 2: b}. A null list throws here.
            for (int i=0; i<outputActions.Count; i++)
            {
                OutputActionLib.OutputActionEventArgs args = outputActions[i];
                if (args != null)
                    m_outputActions.Add(i, args);
            }
            // The array and list are stored as given, not copied, so later changes by the caller
            // show through.
            m_routingUids = routingUids;
            m_outputActionFirePoints = outputActionFirePoints;
        }

        public OutputActionsListValueEventArgs()
        {
            m_outputActions = new Dictionary<int, OutputActionLib.OutputActionEventArgs>();
            m_routingUids = new int[] { };
            m_outputActionFirePoints = new List<CueOutputActionFirePoint>();
        }

        public int CueUniqueId { get { return m_cueUniqueId; } }
        /// <summary>
        /// Returns the live dictionary, so changes made through it alter this instance.
        /// </summary>
        public Dictionary<int, OutputActionLib.OutputActionEventArgs> OutputActions { get { return m_outputActions; } }
        public int[] RoutingUids { get { return m_routingUids; } }
        public List<CueOutputActionFirePoint> OutputActionFirePoints { get { return m_outputActionFirePoints; } }
    }
}
