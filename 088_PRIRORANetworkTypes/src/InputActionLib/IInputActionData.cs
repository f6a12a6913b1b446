/*
 * Comparable input action data, exposing its integers as an enumerable sequence through the
 * non-generic IComparable.
 */
using System.Collections.Generic;

namespace PRIRORA.NetworkTypes.InputActionLib
{
    public interface IInputActionData : System.IComparable
    {
        IEnumerable<int> Numbers { get; }
    }
}
