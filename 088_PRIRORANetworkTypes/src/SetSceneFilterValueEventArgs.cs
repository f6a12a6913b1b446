/*
 * Base event for batched scene filter updates, holding an update mode and a list of
 * FilterUpdateItem entries. Its protobuf and DataContract attributes let the store and recall
 * subclasses be serialised and restored through this base type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using ProtoBuf;

using PRIRORA.UtilsLib;

// ReSharper disable SuggestVarOrType_BuiltInTypes

// ReSharper disable SuggestBaseTypeForParameter

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// ProtoInclude tags 100 and 101 identify the subtype on the wire and must stay distinct from
    /// this class's member tags.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(100, typeof(SetSceneStoreValueEventArgs))]
    [ProtoInclude(101, typeof(SetSceneRecallValueEventArgs))]
    [DataContract]
    [KnownType(typeof(SetSceneStoreValueEventArgs))]
    [KnownType(typeof(SetSceneRecallValueEventArgs))]
    public class SetSceneFilterValueEventArgs : ValueEventArgs
    {
        #region Private Fields

        [DataMember]
        [ProtoMember(1)]
        private List<FilterUpdateItem> m_batchList;

        [DataMember]
        [ProtoMember(2)]
        private FilterUpdateMode m_mode;

        #endregion

        public override bool CanBeConsideredImmutable => false;

        #region Public Properties

        public IEnumerable<FilterUpdateItem> BatchList => m_batchList;

        public FilterUpdateMode UpdateMode => m_mode;

        #endregion

        #region Public Constructors

        public SetSceneFilterValueEventArgs(FilterUpdateMode mode, IEnumerable<FilterUpdateItem> batchItems)
        {
            // Copies the items into a new list, so later changes to the caller's sequence do not
            // affect the batch; a null sequence makes the List constructor throw
            // ArgumentNullException.
            m_batchList = new List<FilterUpdateItem>(batchItems);
            m_mode = mode;
        }

        /// <summary>
        /// Leaves the mode at its default value with an empty batch.
        /// </summary>
        public SetSceneFilterValueEventArgs()
        {
            m_batchList = new List<FilterUpdateItem>();
        }

        #endregion
    }
}
