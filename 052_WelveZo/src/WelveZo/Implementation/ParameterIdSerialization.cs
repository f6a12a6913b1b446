/*
 * Writes a ParameterId as a single 32-bit word and reads one back from the next four big-endian
 * bytes, throwing ArgumentException when fewer remain.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation
{
    using PRIRORA.WelveZo;

    static class ParameterIdSerialization
    {
        public static IEnumerable<uint> ToUInt32s(this ParameterId parameterId)
        {
            yield return (UInt32) parameterId;
        }

        public static PRIRORA.WelveZo.ParameterId ReadParameterId(IEnumerator<byte> byteEnumerator)
        {
            return (ParameterId) byteEnumerator.ReadUInt32();
        }
    }
}
