/*
 * Base message for a global store or recall filter change on one regularity and section. The
 * target is kept in a FilterUpdateItem with no regular number, and the subtypes add the on or off
 * flag.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract(), ProtoInclude(100, typeof(SetGlobalStoreValueEventArgs)), ProtoInclude(101, typeof(SetGlobalRecallValueEventArgs))]
    [DataContract, KnownType(typeof(SetGlobalStoreValueEventArgs)), KnownType(typeof(SetGlobalRecallValueEventArgs))]
    public class SetGlobalFilterValueEventArgs : ValueEventArgs
    {
        #region Properties
        [ProtoMember(1), DataMember]
        private FilterUpdateItem m_updateItem;
        #endregion

        #region Construction
        public SetGlobalFilterValueEventArgs(AssignerRegularity regularity, AutoSection section)
        {
            this.m_updateItem = new FilterUpdateItem(null, regularity, section);
        }

        /// <summary>
        /// Leaves m_updateItem null, so Regularity and Section can only be read after
        /// deserialization has filled it.
        /// </summary>
        public SetGlobalFilterValueEventArgs()
        {

        }
        #endregion

        #region Public Properties
        public AssignerRegularity Regularity { get { return this.m_updateItem.Regularity; } }
        public AutoSection Section { get { return this.m_updateItem.Section; } }
        #endregion
    }
}
