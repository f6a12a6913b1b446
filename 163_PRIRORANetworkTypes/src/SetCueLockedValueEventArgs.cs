using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// This clas represents the Set cue locked command sent to the server via the ICueCmds WCF interface
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class SetCueLockedValueEventArgs :
        CueCmdValueEventArgs
    {
        [ProtoMember(1)]
        [DataMember]
        private bool m_locked;
        /// <summary>
        /// Sets the locked state of the single cue with this unique id.
        /// </summary>
        public SetCueLockedValueEventArgs(
            int uniqueId,
            bool locked)
            : base(uniqueId)
        {
            m_locked = locked;
        } // SetCueLockedValueEventArgs=>

        /// <summary>
        /// Parameterless constructor for deserialization.
        /// </summary>
        public SetCueLockedValueEventArgs()
        {
        } // SetCueLockedValueEventArgs=>

        public bool Locked
        {
            get { return m_locked; }
        }
    } // SetCueLockedValueEventArgs%gt;
} // NetworkTypes namespace.lt;
