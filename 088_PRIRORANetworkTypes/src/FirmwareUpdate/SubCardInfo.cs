/*
 * Firmware record for a sub-card; it adds the sub-card type and hardware revision to the
 * FirmwareInfo values it copies. Its ProtoMember tags 1 and 2 sit in protobuf-net's separate
 * section for this subtype, so they do not clash with the base tags.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.FirmwareUpdate
{
    [DataContract]
    [ProtoContract]
    public class SubCardInfo : FirmwareInfo
    {
        /// <summary>
        /// A null firmware argument throws ArgumentNullException from the base copy constructor.
        /// </summary>
        public SubCardInfo(SubCardType subCardType, byte hardwareRevision, FirmwareInfo firmware)
            : base(firmware)
        {
            SubCardType = subCardType;
            HardwareRevision = hardwareRevision;
        }

        public SubCardInfo() : base()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        public SubCardType SubCardType { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public byte HardwareRevision { get; private set; }

        public override string ToString()
        {
            return $"Sub card type: {SubCardType} (hardware rev: {HardwareRevision}); " + base.ToString();
        }
    }
}
