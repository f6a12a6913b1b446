/*
 * Describes Dante devices for data-contract and protobuf serialization: one record holds an
 * optional index, a name and a classification, and an event args type carries a list of these
 * records. The defaults of an empty name and Classification.None stay only on objects made by the
 * private serialization constructor. The public constructor overwrites them with whatever is
 * passed, null included. The list payload reports itself as not immutable, and its list can be
 * changed after it is sent.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.IODevice
{
    [DataContract]
    [ProtoContract]
    public class DanteDeviceInformation
    {
        [DataMember]
        [ProtoMember(1)]
        public int? Index { get; private set; }

        [DataMember] [ProtoMember(2)] public string Name { get; private set; } = string.Empty;

        [DataMember] [ProtoMember(3)] public Classification Classification { get; private set; } = Classification.None;

        public DanteDeviceInformation(int? index, string name, Classification classification) {
            Index = index;
            Name = name;
            Classification = classification;
        }

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        private DanteDeviceInformation() {
            // protobuf-net
        }
    }

    [DataContract]
    [ProtoContract]
    public class DanteDeviceListValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Built by the private constructor, so its list is null, not an empty list; readers must
        /// allow for that.
        /// </summary>
        public static readonly DanteDeviceListValueEventArgs Empty = new DanteDeviceListValueEventArgs();

        public override bool CanBeConsideredImmutable => false;

        [DataMember]
        [ProtoMember(1)]
        public List<DanteDeviceInformation> DanteDeviceInformationValue { get; private set; }

        /// <summary>
        /// The list is stored by reference, so changes the caller makes to it afterwards show up in
        /// this payload.
        /// </summary>
        public DanteDeviceListValueEventArgs(List<DanteDeviceInformation> danteDeviceInformation)
        {
            DanteDeviceInformationValue = danteDeviceInformation;
        }

        private DanteDeviceListValueEventArgs()
        {
            DanteDeviceInformationValue = null;
        }
    }
}
