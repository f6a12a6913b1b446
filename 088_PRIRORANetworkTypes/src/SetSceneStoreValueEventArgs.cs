/*
 * Store-side counterpart of the recall update: a batched scene filter update carrying a nullable
 * store flag, with a constructor for a single item.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [DataContract]
    public class SetSceneStoreValueEventArgs : SetSceneFilterValueEventArgs
    {
        #region Private Fields

        [DataMember]
        [ProtoMember(1)]
        private bool? m_store;

        #endregion

        #region Public Properties

        public bool? Store => m_store;

        #endregion

        #region Public Constructors

        public SetSceneStoreValueEventArgs(FilterUpdateMode mode, IEnumerable<FilterUpdateItem> batchItems,
                                           bool? store)
            : base(mode, batchItems)
        {
            m_store = store;
        }

        /// <summary>
        /// Wraps one FilterUpdateItem built from the nullable regular, regularity and section, then
        /// delegates to the batch constructor.
        /// </summary>
        public SetSceneStoreValueEventArgs(FilterUpdateMode mode, int? regular, AssignerRegularity? regularity,
                                           AutoSection? section, bool? store)
            : this(mode, new List<FilterUpdateItem>
                         {
                             new FilterUpdateItem(regular, regularity, section)
                         },
                   store)
        {
        }

        /// <summary>
        /// Parameterless form for serialisers; the store flag stays null and the batch empty.
        /// </summary>
        public SetSceneStoreValueEventArgs()
        {
        }

        #endregion
    }
}
