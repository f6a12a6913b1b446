using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// SetCueGroupValueEventArgs:
    /// This clas represents the set cue group command sent to the server via the ICueCmds WCF interface
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class SetCueGroupValueEventArgs:
        CueCmdValueEventArgs
    {
        [ProtoMember(1)]
        [DataMember]
        private CueGroupId m_groupId;
        /// <summary>
        /// Sets the group of the cue with this unique id.
        /// </summary>
        public SetCueGroupValueEventArgs(
            int uniqueId,
            CueGroupId groupId)
            : base(uniqueId)
        {
            m_groupId = groupId;
        } // SetCueGroupValueEventArgs=>

        /// <summary>
        /// Parameterless constructor for deserialization.
        /// </summary>
        public SetCueGroupValueEventArgs()
        {
        } // SetCueGroupValueEventArgs=>

        public CueGroupId GroupId
        {
            get { return m_groupId; }
        } // GroupId=>
    } // SetCueGroupValueEventArgs%gt;
} // NetworkTypes namespace.lt;
