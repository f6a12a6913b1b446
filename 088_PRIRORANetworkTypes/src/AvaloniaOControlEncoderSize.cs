/*
 * Has one member, Size80 = 0, which is also the default value.
 */
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum AvaloniaOControlEncoderSize
    {
        Size80 = 0,
    }
}
