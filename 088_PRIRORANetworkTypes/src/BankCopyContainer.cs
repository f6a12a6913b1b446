using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /*
     *  As a payload for BankCopyContainerValueEventArgs sent over the network, this class contains the drag 
     *  drop source (multiple selected banks all have the same data context) and where the multiple banks are copied to. */

    [DataContract]
    [ProtoContract]
    public class BankCopyContainer
    {
        /// <summary>
        /// The Data Context of the Banks being copied.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private List<int> m_draggedPathRegulars;

        /// <summary>
        /// The Data Context of the Bank being copied onto.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        private int m_destinationPathRegular;

        //-------------------------------------------------------
        // Getters and Setters
        //-------------------------------------------------------
        public List<int> DraggedPathRegulars
        {
            // The list is returned by reference, so callers edit the stored list directly.
            get { return this.m_draggedPathRegulars; }
            set { this.m_draggedPathRegulars = value; }
        }

        public int DestinationPathRegular
        {
            get { return this.m_destinationPathRegular; }
            set { this.m_destinationPathRegular = value; }
        }

        /// <summary>
        /// The caller's list is kept without copying.
        /// </summary>
        public BankCopyContainer(List<int> draggedPathRegulars, int destinationPathRegular)
        {
            this.m_draggedPathRegulars = draggedPathRegulars;
            this.m_destinationPathRegular = destinationPathRegular;
        }

        /// <summary>
        /// Starts with an empty list so a new container has no null list; the destination defaults
        /// to zero.
        /// </summary>
        public BankCopyContainer()
        {
            this.m_draggedPathRegulars = new List<int>();
        }
    }
}
