/*
 * Firmware item that also records the sub-card's type and hardware revision; the firmware part is
 * copied from an existing description through the base copy constructor, and ToString puts the
 * sub-card details before the base text.
 */
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.Oracle.FirmwareUpdate.RackCardsInformation
{
    [DataContract, ProtoContract]
    public class SubCardInfo : FirmwareInfo
    {
        public SubCardInfo(CardType subCardType, byte hardwareRevision, FirmwareInfo firmware) : base (firmware)
        {
            SubCardType = subCardType;
            HardwareRevision = hardwareRevision;
        }

        public SubCardInfo() { } // Required by protobuf-net

        [DataMember, ProtoMember(1)]
        public CardType SubCardType { get; private set; }

        [DataMember, ProtoMember(2)]
        public byte HardwareRevision { get; private set; }

        public override string ToString()
        {
            return $"Sub card type: {SubCardType} (hardware rev: {HardwareRevision}); " + base.ToString();
        }
    }
}
