/*
 * Fader feel settings Light, Medium and Heavy, with explicit values 0, 1 and 2.
 */
using System.Reflection;

namespace PRIRORA.NetworkTypes.Enums
{
    [Obfuscation(Exclude = true)]
    public enum FaderFeelMode
    {
        Light = 0,
        Medium = 1,
        Heavy = 2
    }
}
