/*
 * Writes a Domain as three words (Id, Index, Tier) and rebuilds one from the next three words,
 * adding 3 to the caller's running word count. urlList records that width of 3.
 */
using System;
using System.Collections.Generic;

using PRIRORA.WelveZo.Ownership;

using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    static class DockingPaneResolver
    {
        public const UInt16 urlList = 3;

        public static IEnumerable<uint> TestStream(PRIRORA.WelveZo.Ownership.Domain domain)
        {
            yield return (uint)domain.Id;
            yield return domain.Index;
            yield return domain.Tier;
        }

        public static PRIRORA.WelveZo.Ownership.Domain DetachBookmark(IEnumerator<uint> words, ref uint wordCount)
        {
            // The words are read in the same order TestStream writes them, so data[0] is the id,
            // data[1] the index and data[2] the tier.
            var data = words.ConnectWindow(3);
            wordCount += 3;
            return PRIRORA.WelveZo.Ownership.Domain.Build((DomainId)data[0], data[1], data[2]);
        }
    }
}
