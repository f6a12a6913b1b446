/*
 * Batched scene filter update that also carries a nullable recall flag. A second constructor wraps
 * a single regular, regularity and section into a one-item batch.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [DataContract]
    public class SetSceneRecallValueEventArgs : SetSceneFilterValueEventArgs
    {
        #region Private Fields

        /// <summary>
        /// Tag 1 does not clash with the base class's tag 1, because protobuf-net keeps a
        /// ProtoInclude subtype's fields in their own nested message.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private bool? m_recall;

        #endregion

        #region Public Properties

        public bool? Recall => m_recall;

        #endregion

        #region Public Constructors

        public SetSceneRecallValueEventArgs(FilterUpdateMode mode, IEnumerable<FilterUpdateItem> batchItems,
                                            bool? recall)
            : base(mode, batchItems)
        {
            m_recall = recall;
        }

        /// <summary>
        /// Builds one FilterUpdateItem from the nullable values and passes it to the batch
        /// constructor, which copies it into the base list.
        /// </summary>
        public SetSceneRecallValueEventArgs(FilterUpdateMode mode, int? regular, AssignerRegularity? regularity,
                                            AutoSection? section, bool? recall)
            : this(mode, new List<FilterUpdateItem>
                         {
                             new FilterUpdateItem(regular, regularity, section)
                         },
                   recall)
        {
        }

        /// <summary>
        /// Used by serialisers; recall stays null and the batch is empty.
        /// </summary>
        public SetSceneRecallValueEventArgs()
        {
        }

        #endregion
    }
}
