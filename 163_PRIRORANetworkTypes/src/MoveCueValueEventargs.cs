using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// This class represent a move cue command to the server via the ICueCmds WCF interface
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class MoveCueValueEventArgs : 
        CueCmdValueEventArgs
    {
        /// <summary>
        /// A null insert position is kept as null. The move list is not checked for nulls or
        /// duplicates.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private int? m_insertAtId;
        [DataMember]
        [ProtoMember(2)]
        private List<int> m_cuesToMove;

        /// <summary>
        /// CTor for new cue cmd event args
        /// </summary>
        /// <param name="insertAtId">where to move the cue to</param>
        /// <param name="cuesToMove">which cues are to be moved</param>
        public MoveCueValueEventArgs(int? insertAtId, List<int> cuesToMove)
        {
            // Keeps the caller's list reference without copying, so later edits to that list show
            // up in this message.
            m_insertAtId = insertAtId;
            m_cuesToMove = cuesToMove;
        } // MoveCueValueEventArgs=>

        /// <summary>
        /// Parameterless constructor for deserialization, which leaves both fields null.
        /// </summary>
        public MoveCueValueEventArgs()
        {
        } // MoveCueValueEventArgs=>

        /// <summary>
        /// Returns the cue id to insert at
        /// </summary>
        public int? InsertAtId 
        {
            get { return m_insertAtId; }
        } // InsertAtId=>

        /// <summary>
        /// Returns a list of cues to move
        /// </summary>
        public List<int> CuesToMove
        {
            get { return m_cuesToMove; }
        } // CuesToMove=>
    } // MoveCueValueEventArgs=>
} // NetworkTypes namespace.s>
