using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// This clas represents the Set cue name command sent to the server via the ICueCmds WCF interface
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class SetCueNameValueEventArgs :
        CueCmdValueEventArgs
    {
        [ProtoMember(1)]
        [DataMember]
        private string m_newName;
        /// <summary>
        /// The new name is stored as given, and may be null or empty.
        /// </summary>
        public SetCueNameValueEventArgs(
            int uniqueId,
            string newName)
            : base(uniqueId)
        {
            m_newName = newName;
        } // SetCueNameValueEventArgs=>

        /// <summary>
        /// Parameterless constructor for deserialization.
        /// </summary>
        public SetCueNameValueEventArgs()
        {
        } // SetCueNameValueEventArgs=>

        public string NewName
        {
            get { return m_newName; }
        }
    } // SetCueNameValueEventArgs%gt;
} // NetworkTypes namespace.lt;
