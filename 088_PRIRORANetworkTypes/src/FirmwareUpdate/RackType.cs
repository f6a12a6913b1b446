/*
 * Rack kinds as bytes: Unknown is 0, Centre is 1 and Channel is 2.
 */
namespace PRIRORA.NetworkTypes.FirmwareUpdate
{
    public enum RackType : byte
    {
        Unknown,
        Centre,
        Channel
    }
}
