/*
 * Carries a list of AssignerRegularity values as a value event that both DataContract and
 * protobuf-net can serialize. The list is the only payload field, and the AssignerRegularities
 * property returns that same stored list.
 */
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using ProtoBuf;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class BusFeedCopyBatchParamsValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private List<AssignerRegularity> m_assignerRegularities;

        /// <summary>
        /// Keeps the caller's list itself, so later changes the caller makes to it show through
        /// AssignerRegularities.
        /// </summary>
        public BusFeedCopyBatchParamsValueEventArgs(List<AssignerRegularity> assignerRegularities)
        {
            m_assignerRegularities = assignerRegularities;
        }

        /// <summary>
        /// Starts with an empty list, so a default-built instance never exposes a null list.
        /// </summary>
        public BusFeedCopyBatchParamsValueEventArgs()
        {
            m_assignerRegularities = new List<AssignerRegularity>();
        }

        public List<AssignerRegularity> AssignerRegularities { get { return m_assignerRegularities; } }
    }
}
