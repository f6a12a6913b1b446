/*
 * Fixed limits: at most four MADI ports and 256 channels.
 */
namespace PRIRORA.Blacklight.Bridge
{
    public static class BlacklightBridgeConstants
    {
        public const int MaxMadiPorts = 4;
        public const ushort MaxChannels = 256;
    }
}
