/*
 * Describes the main card in one rack slot: slot number, card type, hardware revision and the list
 * of firmware items linked to it, which may include sub-card entries. Properties are set only
 * through the constructor or by deserialisation, and ToString reports either no linked items or
 * their count.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.Oracle.FirmwareUpdate.RackCardsInformation
{
    [DataContract, ProtoContract]
    public class MainCardInfo
    {
        public MainCardInfo(byte cardSlot, CardType mainCardType, byte hardwareRevision,
            List<FirmwareInfo> firmwareInfos)
        {
            CardSlot = cardSlot;
            MainCardType = mainCardType;
            HardwareRevision = hardwareRevision;
            Firmwares = firmwareInfos;
        }

        public MainCardInfo() {} // Requireed by protobuf-net

        [DataMember, ProtoMember(1)]
        public byte CardSlot { get; private set; }

        [DataMember, ProtoMember(2)]
        public CardType MainCardType { get; private set; }

        [DataMember, ProtoMember(3)]
        public byte HardwareRevision { get; private set; }

        // In case the slot is empty, firmwares will be empty as well.
        [DataMember, ProtoMember(4)]
        public List<FirmwareInfo> Firmwares { get; private set; }

        public override string ToString()
        {
            // A null list is reported as having no firmwares, while an empty list is reported with
            // a count of 0.
            if (Firmwares == null)
            {
                return $"Main card in slot {CardSlot}: type {MainCardType}; hardware rev: {HardwareRevision}; with no firmwares/sub-cards related";
            }
            else
            {
                return $"Main card in slot {CardSlot}: type {MainCardType}; hardware rev: {HardwareRevision}; number of firmwares/sub-cards related: {Firmwares.Count}";
            }
        }
    }
}
