/*
 * Rack kinds as byte values: Unknown is 0, Centre is 1 and Channel is 2.
 */
namespace PRIRORA.NetworkTypes.Oracle.FirmwareUpdate.RackCardsInformation
{
    public enum RackType : byte
    {
        Unknown = 0x00,
        Centre = 0x01,
        Channel = 0x02
    }
}
