/*
 * Describes one rack: its type and number, the main cards it holds and the protocol version it
 * reports. Properties have private setters, so values come from a constructor or from
 * deserialisation; the copy constructor assigns the source's main card list reference, so both
 * objects share the same list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.Oracle.FirmwareUpdate.RackCardsInformation
{
    [DataContract, ProtoContract]
    public class RackCardInfo
    {
        // Requireed by protobuf-net
        public RackCardInfo() { }

        public RackCardInfo(RackCardInfo rackCardInfo)
        {
            RackTypeAndNumber = rackCardInfo.RackTypeAndNumber;
            MainCardsList = rackCardInfo.MainCardsList;
        }

        public RackCardInfo(RackTypeAndNumber rackTypeAndNumber, List<MainCardInfo> mainCardsList, RackProtocolVersion rackProtocolVersion)
        {
            RackTypeAndNumber = rackTypeAndNumber;
            MainCardsList = mainCardsList;
            RackProtocolVersion = rackProtocolVersion;
        }

        [DataMember, ProtoMember(1)]
        public RackTypeAndNumber RackTypeAndNumber { get; private set; }

        [DataMember, ProtoMember(2)]
        public List<MainCardInfo> MainCardsList { get; private set; }

        [DataMember, ProtoMember(3)]
        public RackProtocolVersion RackProtocolVersion { get; private set; }

        public override string ToString()
        {   
            // A null list reads as no main cards; otherwise the count is printed, for example
            // "Channel rack, number 3 with 4 main cards (protocol v1.2)".
            if (MainCardsList == null)
            {
                return $"{RackTypeAndNumber.RackType} rack, number {RackTypeAndNumber.RackNumber} with no main cards (protocol v{RackProtocolVersion})";
            }
            else 
            {
                return $"{RackTypeAndNumber.RackType} rack, number {RackTypeAndNumber.RackNumber} with {MainCardsList.Count} main cards (protocol v{RackProtocolVersion})";
            }
        }
    }
}
