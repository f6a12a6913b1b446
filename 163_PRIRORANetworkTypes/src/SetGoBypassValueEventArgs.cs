using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// SetGoBypassValueEventArgs
    /// Class for setting the Go bypass value
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class SetGoBypassValueEventArgs:
        AllCueCmdValueEventArgs
    {
        /// <summary>
        /// This flag applies to all cues, so the message carries no cue id.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private bool m_goBypass;

        /// <summary>
        /// Applies one Go bypass flag to every cue.
        /// </summary>
        public SetGoBypassValueEventArgs(
            bool goBypass)
        {
            m_goBypass = goBypass;
        } // SetGoBypassValueEventArgs=>

        /// <summary>
        /// Required CTor for deserialization
        /// </summary>
        public SetGoBypassValueEventArgs()
        {
        } // SetGoBypassValueEventArgs=>

        /// <summary>
        /// True = bypass the auto-follow from current -> follow when its time comes
        /// to go.
        /// False = allow the auto-follow function
        /// </summary>
        public bool GoBypass
        {
            get { return m_goBypass; }
        }
    } // SetGoBypassValueEventArgs%gt;
} // PRIRORA.NetworkTypes%gt;
