/*
 * Wraps a list of assigner regularities as a serializable event value. The parameterless
 * constructor starts with an empty list, and the other keeps the caller's list reference.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class BusFeedCopyBatchParamsValueEventArgs: ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        List<AssignerRegularity> m_assignerRegularities;

        public override bool CanBeConsideredImmutable
        {
            get { return false; }
        }

        /// <summary>
        /// Returns the stored list itself, so callers can add or remove entries in place.
        /// </summary>
        public List<AssignerRegularity> AssignerRegularities => m_assignerRegularities;

        public BusFeedCopyBatchParamsValueEventArgs(List<AssignerRegularity> assignerRegularities):base()
        {
            m_assignerRegularities = assignerRegularities;
        }

        public BusFeedCopyBatchParamsValueEventArgs():base()
        {
            m_assignerRegularities = new List<AssignerRegularity>();
        }
    }
}
