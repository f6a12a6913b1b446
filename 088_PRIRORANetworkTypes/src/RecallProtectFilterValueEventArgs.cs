/*
 * Describes one recall-protect filter update for a single regularity and integer index: a filter
 * mode plus a map of flags per automation section. It is serialisable with protobuf-net and
 * DataContract.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [DataContract]
    public class RecallProtectFilterValueEventArgs : ValueEventArgs
    {
        #region Private Fields

        [DataMember]
        [ProtoMember(1)]
        private readonly ProtectFilterMode m_protectFilterMode;

        [DataMember]
        [ProtoMember(2)]
        private readonly Dictionary<AutoSection, bool> m_recallProtectFilter;

        [DataMember]
        [ProtoMember(3)]
        private readonly AssignerRegularity m_regularity;

        /// <summary>
        /// ProtoMember tags 1 to 4 define the serialised layout, so changing any of them changes
        /// the wire format.
        /// </summary>
        [DataMember]
        [ProtoMember(4)]
        private readonly int m_regular;

        #endregion

        /// <summary>
        /// Readonly only fixes the field references. RecallProtectFilter exposes the same
        /// dictionary as IDictionary, so its entries can still be changed.
        /// </summary>
        public override bool CanBeConsideredImmutable => false;

        #region Public Properties

        public ProtectFilterMode ProtectFilterMode => m_protectFilterMode;

        public AssignerRegularity Regularity => m_regularity;

        public int Regular => m_regular;

        public IDictionary<AutoSection, bool> RecallProtectFilter => m_recallProtectFilter;

        #endregion

        #region Constructors / Destructors

        public RecallProtectFilterValueEventArgs(AssignerRegularity regularity, int regular,
                                                 ProtectFilterMode filterMode,
                                                 Dictionary<AutoSection, bool> recallFilter)
        {
            m_regularity = regularity;
            m_regular = regular;
            m_protectFilterMode = filterMode;
            m_recallProtectFilter = recallFilter;
        }

        /// <summary>
        /// Used by serialisers. It leaves mode, regularity and index at their defaults and gives an
        /// empty filter map.
        /// </summary>
        private RecallProtectFilterValueEventArgs()
        {
            m_recallProtectFilter = new Dictionary<AutoSection, bool>();
        }

        #endregion
    }
}
