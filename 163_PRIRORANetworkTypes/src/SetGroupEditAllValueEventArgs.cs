using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// SetGroupEditAllValueEventArgs
    /// Class for setting the Group Edit All value
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class SetGroupEditAllValueEventArgs:
        AllCueCmdValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private bool m_groupEditAll;
        /// <summary>
        /// Applies one group edit all flag to every cue.
        /// </summary>
        public SetGroupEditAllValueEventArgs(
            bool groupEditAll)
        {
            m_groupEditAll = groupEditAll;
        } // SetGroupEditAllValueEventArgs=>

        /// <summary>
        /// Required CTor for deserialization
        /// </summary>
        public SetGroupEditAllValueEventArgs()
        {
        } // SetGroupEditAllValueEventArgs=>

        public bool GroupEditAll
        {
            get { return m_groupEditAll; }
        }
    } // SetGroupEditAllValueEventArgs%gt;
} // PRIRORA.NetworkTypes%gt;
