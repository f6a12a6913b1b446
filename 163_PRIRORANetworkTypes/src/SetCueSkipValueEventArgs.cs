using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// This clas represents the Set cue skip command sent to the server via the ICueCmds WCF interface
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class SetCueSkipValueEventArgs :
        CueCmdValueEventArgs
    {
        [ProtoMember(1)]
        [DataMember]
        private bool m_skip;
        /// <summary>
        /// Sets the skip flag for one cue, unlike the skip-all message.
        /// </summary>
        public SetCueSkipValueEventArgs(
            int uniqueId,
            bool skip)
            : base(uniqueId)
        {
            m_skip = skip;
        } // SetCueSkipValueEventArgs=>

        /// <summary>
        /// Parameterless constructor for deserialization.
        /// </summary>
        public SetCueSkipValueEventArgs()
        {
        } // SetCueSkipValueEventArgs=>

        public bool Skip
        {
            get { return m_skip; }
        }
    } // SetCueSkipValueEventArgs%gt;
} // NetworkTypes namespace.lt;
