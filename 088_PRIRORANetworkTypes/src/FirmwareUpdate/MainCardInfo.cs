/*
 * Describes one card in a rack slot: the slot number, the card type, the hardware revision and the
 * firmware records that belong to it. Because Firmwares is typed as List<FirmwareInfo>, its
 * entries can be MainCardFirmware or SubCardInfo objects, which the base class's include tags let
 * survive serialization. All values are fixed after construction except through serializers.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.FirmwareUpdate
{
    [DataContract]
    [ProtoContract]
    public class MainCardInfo
    {
        /// <summary>
        /// Keeps the caller's list reference without copying it, so later changes to that list show
        /// up here; a null list is accepted.
        /// </summary>
        public MainCardInfo(byte cardSlot, MainCardType mainCardType, byte hardwareRevision, List<FirmwareInfo> firmwareInfos)
        {
            CardSlot = cardSlot;
            MainCardType = mainCardType;
            HardwareRevision = hardwareRevision;
            Firmwares = firmwareInfos;
        }

        public MainCardInfo()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        public byte CardSlot { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public MainCardType MainCardType { get; private set; }

        [DataMember]
        [ProtoMember(3)]
        public byte HardwareRevision { get; private set; }

        [DataMember]
        [ProtoMember(4)]
        public List<FirmwareInfo> Firmwares { get; private set; }

        /// <summary>
        /// A null Firmwares list, as left by the parameterless constructor, gives the "no
        /// firmwares" text; otherwise the text reports the list's count.
        /// </summary>
        public override string ToString()
        {
            if (Firmwares == null)
                return $"Main card in slot {CardSlot}: type {MainCardType}; hardware rev: {HardwareRevision};" +
                       $" with no firmwares/sub-cards related";
            return $"Main card in slot {CardSlot}: type {MainCardType}; hardware rev: {HardwareRevision};" +
                   $" number of firmwares/sub-cards related: {Firmwares.Count}";
        }
    }
}
