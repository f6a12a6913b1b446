/*
 * Writes a ParameterId as one word and reads one back from four big-endian bytes through
 * IconDictionary, casting the numeric value in both directions.
 */
using System.Collections.Generic;

using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class QueueScope
    {
        public static IEnumerable<uint> ProcessIcon(this ParameterId parameterId)
        {
            yield return (uint)parameterId;
        }

        public static ParameterId JoinDirectory(IEnumerator<byte> bytes)
        {
            var value = IconDictionary.JoinDirectory(bytes);
            return (ParameterId)value;
        }
    }
}
