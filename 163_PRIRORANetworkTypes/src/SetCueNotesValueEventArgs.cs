using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// This clas represents the Set cue notes command sent to the server via the ICueCmds WCF interface
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class SetCueNotesValueEventArgs :
        CueCmdValueEventArgs
    {
        [ProtoMember(1)]
        [DataMember]
        private string m_newNotes;
        /// <summary>
        /// The new notes are stored as given, and may be null or empty.
        /// </summary>
        public SetCueNotesValueEventArgs(
            int uniqueId,
            string newNotes)
            : base(uniqueId)
        {
            m_newNotes = newNotes;
        } // SetCueNotesValueEventArgs=>

        /// <summary>
        /// Parameterless constructor for deserialization.
        /// </summary>
        public SetCueNotesValueEventArgs()
        {
        } // SetCueNotesValueEventArgs=>

        public string NewNotes
        {
            get { return m_newNotes; }
        }
    } // SetCueNotesValueEventArgs%gt;
} // NetworkTypes namespace.lt;
