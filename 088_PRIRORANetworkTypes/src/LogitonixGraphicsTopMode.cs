/*
 * Defines top-mode values with explicit numbers 0 to 6, so reordering the members does not change
 * any value.
 */
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum LogitonixGraphicsTopMode
    {
        Off = 0,
        PostPre = 1,
        Mute = 2,
        Text = 3,
        SubModeSpecific = 4,
        TextUserColour = 5,
        TextAndPrePost = 6,
    }
}
