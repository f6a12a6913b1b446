/*
 * Converts a ParameterId to one word by casting, and reads one back from four big-endian bytes via
 * ReadWord, which throws when fewer than four remain.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo.Implementation.Streaming;


namespace PRIRORA.WelveZo.Implementation
{
    internal static class ParameterIdConversion
    {
        public static IEnumerable<UInt32> ToWords(this ParameterId parameterId)
        {
            yield return (UInt32)parameterId;
        }

        public static ParameterId ReadParameterId(IEnumerator<Byte> byteEnumerator)
        {
            return (ParameterId)ByteWordConversion.ReadWord(byteEnumerator);
        }
    }
}
