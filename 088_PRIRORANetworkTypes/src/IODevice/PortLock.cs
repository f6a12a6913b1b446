/*
 * Port lock states; Unknown (0) is the default, ahead of Unlocked and Locked.
 */
using System.Reflection;

namespace PRIRORA.NetworkTypes.IODevice
{
    [Obfuscation(Exclude = true)]
    public enum PortLock
    {
        Unknown,
        Unlocked,
        Locked
    }
}
