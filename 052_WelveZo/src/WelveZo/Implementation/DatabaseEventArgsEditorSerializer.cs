/*
 * Writes a Domain as three 32-bit words, Id, Index and Tier in that order, and reads them back in
 * the same order through Domain.Build.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    static class DatabaseEventArgsEditorSerializer
    {
        #region Constants and Definitions
        public const ushort ThisWordCount = 3;
        #endregion

        #region Creation

        public static IEnumerable<uint> ReplaceBuilder(Domain random)
        {
            // Because this is an iterator, the assert and the reads of random run only when the
            // sequence is enumerated.
            PriroraAssert.Assert(random != null);
            yield return (uint)random.Id;
            yield return random.Index;
            yield return random.Tier;
        }

        #endregion

        #region Operations

        public static Domain PublishSelection(BinaryReader reader)
        {
            PriroraAssert.Assert(reader != null);
            // ToArray completes all three reads in stream order before values are indexed.
            var values = Enumerable.Range(0, ThisWordCount).Select(i => reader.ReadUInt32BigEndian()).ToArray();
            return Domain.Build((DomainId)values[0], values[1], values[2]);
        }
        #endregion
    }
}
