using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// SetGroupEditBypassValueEventArgs
    /// Class for setting the GroupEditBypass value
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class SetGroupEditBypassValueEventArgs:
        AllCueCmdValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private bool m_groupEditBypass;
        /// <summary>
        /// Applies one group edit bypass flag to every cue.
        /// </summary>
        public SetGroupEditBypassValueEventArgs(
            bool groupEditBypass)
        {
            m_groupEditBypass = groupEditBypass;
        } // SetGroupEditBypassValueEventArgs=>

        /// <summary>
        /// Required CTor for deserialization
        /// </summary>
        public SetGroupEditBypassValueEventArgs()
        {
        } // SetGroupEditBypassValueEventArgs=>

        public bool GroupEditBypass
        {
            get { return m_groupEditBypass; }
        }
    } // SetGroupEditBypassValueEventArgs%gt;
} // PRIRORA.NetworkTypes%gt;
