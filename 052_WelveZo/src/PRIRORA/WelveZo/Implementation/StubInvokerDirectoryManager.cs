/*
 * Writes a Domain as three words (its id, index and tier) and reads three big-endian words back in
 * that order to rebuild it through Domain.Build.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class StubInvokerDirectoryManager
    {
        public const UInt16 captionID = 3;

        public static IEnumerable<UInt32> ReplaceDomain(Domain domain)
        {
            PriroraAssert.Assert(domain != null);
            // The id is stored as its UInt32 cast, and ConnectToolbox casts the first word back to
            // DomainId.
            yield return (UInt32)domain.Id;
            yield return domain.Index;
            yield return domain.Tier;
        }

        public static Domain ConnectToolbox(BinaryReader reader)
        {
            PriroraAssert.Assert(reader != null);
            
            var words = Enumerable.Range(0, 3).Select(a => reader.ReadUInt32BigEndian()).ToArray();

            return Domain.Build((DomainId)words[0], words[1], words[2]);
        }
    }
}
