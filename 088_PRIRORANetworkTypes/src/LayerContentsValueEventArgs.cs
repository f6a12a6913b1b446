/*
 * Sends a layer number with the regular and regularity entries for its paths, as an extension of
 * the regular-and-regularity list value. The ProtoInclude tag and the KnownType attribute register
 * the bank-level subclass, so both serializers can send and rebuild it through this base type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Sends the Layer number and Path Regulars associated with all Banks.
    /// </summary>
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof(LayerBankContentsValueEventArgs))]
    [KnownType(typeof(LayerBankContentsValueEventArgs))]
    public class LayerContentsValueEventArgs : RegularAndRegularityListValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public int LayerRegular { get; private set; }

        /// <summary>
        /// The entries are copied into a new list with ToList before reaching the base, so later
        /// changes to the caller's list do not show; a null list throws.
        /// </summary>
        public LayerContentsValueEventArgs(int layerRegular, IReadOnlyList<RegularAndRegularity> regularAndRegularities)
            :base(regularAndRegularities.ToList())
        {
            this.LayerRegular = layerRegular;
        }

        public LayerContentsValueEventArgs()
        {
        }
    }
}
