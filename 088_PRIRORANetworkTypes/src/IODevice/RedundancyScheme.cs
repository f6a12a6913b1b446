/*
 * Redundancy schemes numbered 0 to 2; None is the default.
 */
using System.Reflection;

namespace PRIRORA.NetworkTypes.IODevice
{
    [Obfuscation(Exclude = true)]
    public enum RedundancyScheme
    {
        None,
        OddEvenAdjacent,
        Parallel
    }
}
