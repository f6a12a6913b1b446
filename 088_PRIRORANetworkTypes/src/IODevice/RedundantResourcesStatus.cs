/*
 * Redundancy status values; NotApplicable is 0 and the default, Unsafe is 1 and Safe is 2.
 */
using System.Reflection;

namespace PRIRORA.NetworkTypes.IODevice
{
    [Obfuscation(Exclude = true)]
    public enum RedundantResourcesStatus
    {
        NotApplicable,
        Unsafe,
        Safe
    }
}
