/*
 * Marks firmware as belonging to a main card: it copies an existing firmware description and
 * prefixes the base ToString text with "Main card".
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.Oracle.FirmwareUpdate.RackCardsInformation
{
    [DataContract, ProtoContract]
    public class MainCardFirmware : FirmwareInfo
    {
        public MainCardFirmware(FirmwareInfo firmware) : base(firmware)
        {
        }

        public MainCardFirmware(){} // Required by protobuf-net

        public override string ToString()
        {
            return $"Main card {base.ToString()}";
        }
    }
}
