/*
 * Bundles, for one cue given by its unique id, a set of output actions, routing ids and fire
 * points. The building constructor turns the action list into a dictionary keyed by list position.
 * The getters hand out the stored collections themselves, so callers can change the shared
 * contents.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.OutputActionLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    ///     This struct is used by SHOW FILE to send context specific
    ///     information to playback devices. These playback devices can then use this context specific
    ///     information to decide behavior.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class OutputActionsListValueEventArgs : ValueEventArgs
    {
        
        public const int UnconfiguredRoutingUid = -1;

        // Protobuf
        public OutputActionsListValueEventArgs()
        {
            // Starts every collection empty, so a deserialized message with no entries, which
            // protobuf does not write, still yields non-null collections.
            m_outputActions = new Dictionary<int, OutputActionEventArgs>();
            m_routingUids = Array.Empty<int>();
            m_outputActionFirePoints = new List<CueOutputActionFirePoint>();
        }

        public OutputActionsListValueEventArgs(int cueUniqueId,
                                               List<OutputActionEventArgs> outputActions,
                                               int[] routingUids, 
                                               List<CueOutputActionFirePoint> outputActionFirePoints )
        {
            m_cueUniqueId = cueUniqueId;
            m_outputActions = new Dictionary<int, OutputActionEventArgs>();
            // Keys are the original list indexes and null entries are dropped, which leaves gaps:
            // [a, null, b] becomes {0: a, 2: b}. A null outputActions list throws here.
            for (int i = 0; i < outputActions.Count; i++)
            {
                OutputActionEventArgs action = outputActions[i];
                if (action != null)
                {
                    m_outputActions.Add(i, action);
                }
            }
            // The array and the fire point list are assigned directly, not copied, so later
            // changes by the caller show through the getters.
            m_routingUids = routingUids;
            m_outputActionFirePoints = outputActionFirePoints;
        }

        public override bool CanBeConsideredImmutable => false; // Because the list of output action could in theory be modified.

        #region Protobuf Members

        [DataMember]
        [ProtoMember(1)]
        int m_cueUniqueId;

        [DataMember]
        [ProtoMember(2)]
        Dictionary<int, OutputActionEventArgs> m_outputActions;

        [DataMember]
        [ProtoMember(3)]
        private readonly int[] m_routingUids;

        [DataMember]
        [ProtoMember(4)]
        List<CueOutputActionFirePoint> m_outputActionFirePoints;
        
        #endregion

        #region Getters
        public int CueUniqueId => m_cueUniqueId;

        public Dictionary<int, OutputActionEventArgs> OutputActions => m_outputActions;

        public int[] RoutingUids => m_routingUids;

        public List<CueOutputActionFirePoint> OutputActionFirePoints => m_outputActionFirePoints;

        #endregion
    }
}
