using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// This class represent a duplicate cue command to the server via the ICueCmds WCF interface
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class DuplicateCueValueEventArgs :
        CueCmdValueEventArgs
    {
        /// <summary>
        /// A null insert position is kept as null. The cue list is left as given, so it may be null
        /// or contain duplicates.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private int? m_insertAtId;
        [DataMember]
        [ProtoMember(2)]
        private List<int> m_cuesToCopy;

        /// <summary>
        /// CTor for new cue duplicate at id command event args
        /// </summary>
        /// <param name="insertAtId">where to insert the copied cues</param>
        /// <param name="cuesToCopy">which cues are to be copied</param>
        public DuplicateCueValueEventArgs(int? insertAtId, List<int> cuesToCopy)
        {
            // Keeps the caller's list reference, so later edits to that list show up in this
            // message.
            m_insertAtId = insertAtId;
            m_cuesToCopy = cuesToCopy;
        } // DuplicateCueValueEventArgs=>

        /// <summary>
        /// Parameterless constructor for deserialization, which leaves both fields null.
        /// </summary>
        public DuplicateCueValueEventArgs()
        {
        } // DuplicateCueValueEventArgs=>

        public int? InsertAtId
        {
            get { return m_insertAtId; }
        } // InsertAtId=>

        public List<int> CuesToCopy
        {
            get { return m_cuesToCopy; }
        } // CuesToCopy=>
    } // DuplicateCueValueEventArgs=>
} // NetworkTypes namespace.s>
