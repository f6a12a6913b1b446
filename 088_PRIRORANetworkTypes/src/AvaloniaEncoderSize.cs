/*
 * Two encoder sizes: Size93 is 0 and therefore the default, and Size80 is 1.
 */
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum AvaloniaEncoderSize
    {
        Size93 = 0,
        Size80,
    }
}
