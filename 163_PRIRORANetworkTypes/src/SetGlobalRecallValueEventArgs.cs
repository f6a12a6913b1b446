/*
 * Asks for the recall filter of one regularity and section to be turned on or off, reusing the
 * base class for the target.
 */
using System;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract(),DataContract]
    public class SetGlobalRecallValueEventArgs : SetGlobalFilterValueEventArgs
    {
        #region Properties
        /// <summary>
        /// Tag 1 does not clash with the base's tag 1 because protobuf-net writes each subtype's
        /// fields in their own nested message.
        /// </summary>
        [ProtoMember(1), DataMember]
        private Boolean m_recall;
        #endregion

        #region Construction
        public SetGlobalRecallValueEventArgs(AssignerRegularity regularity, AutoSection section, Boolean recall)
            : base(regularity, section)
        {
            this.m_recall = recall;
        }

        public SetGlobalRecallValueEventArgs()
        {

        }
        #endregion

        #region Public Properties
        public Boolean Recall { get { return this.m_recall; } }
        #endregion
    }
}
