/*
 * Writes an unsigned level as one word and reads one big-endian word back as that level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class BuilderAttributeDirectoryManager
    {
        public const ushort captionID = 1;

        /// <summary>
        /// Yields exactly one word, the level unchanged.
        /// </summary>
        public static IEnumerable<UInt32> ReplaceDomain(UInt32 level)
        {
            yield return level;
        }

        public static UInt32 ConnectToolbox(BinaryReader reader)
        {
            PriroraAssert.Assert(reader != null);
            return reader.ReadUInt32BigEndian();
        }
    }
}
