/*
 * Store counterpart of SetGlobalRecallValueEventArgs: the same target fields from the base class,
 * plus one flag saying whether storing is on for that target.
 */
using System;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract(),DataContract]
    public class SetGlobalStoreValueEventArgs : SetGlobalFilterValueEventArgs
    {
        #region Properties
        [ProtoMember(1), DataMember]
        private Boolean m_store;
        #endregion

        #region Construction
        /// <summary>
        /// The regularity and section go into the base's FilterUpdateItem, and only the flag is
        /// kept here.
        /// </summary>
        public SetGlobalStoreValueEventArgs(AssignerRegularity regularity, AutoSection section, Boolean store)
            : base(regularity, section)
        {
            this.m_store = store;
        }

        public SetGlobalStoreValueEventArgs()
        {

        }
        #endregion

        #region Public Properties
        public Boolean Store { get { return this.m_store; } }
        #endregion
    }
}
