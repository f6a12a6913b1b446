/*
 * Marks a FirmwareInfo as main card firmware; it adds no data and only prefixes the base ToString
 * text with "Main card".
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.FirmwareUpdate
{
    [DataContract]
    [ProtoContract]
    public class MainCardFirmware : FirmwareInfo
    {
        public MainCardFirmware(FirmwareInfo firmware) : base(firmware) { }

        public MainCardFirmware() : base() { }

        public override string ToString()
        {
            return $"Main card {base.ToString()}";
        }
    }
}
