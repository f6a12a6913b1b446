using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /*
     *  This object is used in the Row Dragging operation in the Path Bank table.
     *  When a bank is dropped, we need to associate it with the Bank that was Grabbed.
     *  (Data Context of the bank you are dragging, and the Data Context of the target for the drop) */

    [DataContract]
    [ProtoContract]
    public class BankCopyContainerValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// The container is settable and shared, so the event is not immutable.
        /// </summary>
        public override bool CanBeConsideredImmutable { get { return false; } }

        [DataMember]
        [ProtoMember(1)]
        private BankCopyContainer m_bankCopyContainer;

        public BankCopyContainer BankCopyContainer
        {
            get { return m_bankCopyContainer; }
            set { m_bankCopyContainer = value; }
        }

        /// <summary>
        /// The container is stored by reference and may be null.
        /// </summary>
        public BankCopyContainerValueEventArgs(BankCopyContainer bankCopyContainer)
        {
            this.m_bankCopyContainer = bankCopyContainer;
        }

        /// <summary>
        /// Parameterless constructor for serialisation; the container stays null until set.
        /// </summary>
        public BankCopyContainerValueEventArgs()
        {
        }
    }
}
