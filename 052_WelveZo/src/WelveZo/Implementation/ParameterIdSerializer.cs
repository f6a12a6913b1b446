/*
 * Writes a ParameterId as one word of its numeric value and reads it back from the next four
 * big-endian bytes of a byte stream.
 */
using System.Collections.Generic;
using PRIRORA.WelveZo;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class ParameterIdSerializer
    {
        public static IEnumerable<uint> ToWords(this ParameterId parameterId)
        {
            yield return (uint)parameterId;
        }

        public static ParameterId ReadParameterId(IEnumerator<byte> bytes)
        {
            return (ParameterId)BigEndianWords.ReadWord(bytes);
        }
    }
}
