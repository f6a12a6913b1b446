/*
 * Mono is 0, so it is the default, and Stereo is 1.
 */
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum ChannelConfigurationMode
    {
        Mono,
        Stereo
    }
}
