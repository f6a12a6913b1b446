using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// SetSkipAllValueEventArgs
    /// Class for setting the Skip All value
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class SetSkipAllValueEventArgs:
        AllCueCmdValueEventArgs
    {
        [ProtoMember(1)]
        [DataMember]
        private bool m_skip;
        /// <summary>
        /// Sets the skip flag for all cues at once.
        /// </summary>
        public SetSkipAllValueEventArgs(
            bool skip)
        {
            m_skip = skip;
        }  // SetSkipAllValueEventArgs=>

        /// <summary>
        /// Required CTor for deserialization
        /// </summary>
        public SetSkipAllValueEventArgs()
        {
        } // SetSkipAllValueEventArgs=> 

        public bool Skip
        {
            get { return m_skip; }
        }
    } // SetSkipAllValueEventArgs%gt;
} // PRIRORA.NetworkTypes%gt;
