/*
 * Voice counts stored as positions: Two is 0 and Eight is 3.
 */
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum ChorusVoices
    {
        Two = 0,
        Four,
        Six,
        Eight,
    }
}
