using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// The contents of the Layer and Bank for the path regulars on this page.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class LayerBankContentsValueEventArgs : LayerContentsValueEventArgs
    {
        /// <summary>
        /// The BankRegular 1 based, being edited.
        /// </summary>
        /// <remarks>
        /// The path at index 1 matches Bank 1, index 2 Bank 2, etc.
        /// Note there may be -1's, and arrays may be of different lengths.
        /// </remarks>
        [DataMember]
        [ProtoMember(1)]
        public int BankRegular { get; private set; }

        /// <summary>
        /// Layer and path list are handed to the base, which copies the list.
        /// </summary>
        public LayerBankContentsValueEventArgs(int layerRegular, int bankRegular, IReadOnlyList<RegularAndRegularity> regularAndRegularities)
            :base(layerRegular,regularAndRegularities)
        {
            this.BankRegular = bankRegular;
        }

        public LayerBankContentsValueEventArgs()
        {
        }

    }
}
