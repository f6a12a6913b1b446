/*
 * Wraps one BankCopyContainer in a ValueEventArgs so it can travel through protobuf-net (field 1)
 * and data-contract serialisation, and the public setter lets callers replace it after
 * construction.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract, DataContract]
    public class BankCopyContainerValueEventArgs : ValueEventArgs
    {
        [ProtoMember(1), DataMember]
        BankCopyContainer m_bankCopyContainer;        

        public BankCopyContainerValueEventArgs(BankCopyContainer bankCopyContainer)
        {
            m_bankCopyContainer = bankCopyContainer;
        }

        /// <summary>
        /// The container stays null here until field 1 is read in or the setter assigns it.
        /// </summary>
        public BankCopyContainerValueEventArgs()
        {
            //Deserialisation
        }

        public BankCopyContainer BankCopyContainer
        {
            get { return m_bankCopyContainer; }
            set { m_bankCopyContainer = value; }
        }
    }
}
