using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// SetSkipBypassValueEventArgs
    /// Class for setting the SkipBypass value
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class SetSkipBypassValueEventArgs:
        AllCueCmdValueEventArgs
    {
        [ProtoMember(1)]
        [DataMember]
        private bool m_skipBypass;
        /// <summary>
        /// Applies one skip bypass flag to all cues.
        /// </summary>
        public SetSkipBypassValueEventArgs(
            bool skipBypass)
        {
            m_skipBypass = skipBypass;
        } // SetSkipBypassValueEventArgs=>

        /// <summary>
        /// Required CTor for deserialization
        /// </summary>
        public SetSkipBypassValueEventArgs()
        {
        } // SetSkipBypassValueEventArgs=>

        public bool SkipBypass
        {
            get { return m_skipBypass; }
        }
    }
}
