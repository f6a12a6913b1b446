/*
 * Encodes a Domain as three words, in the order Id, Index, Tier, and decodes them back in the same
 * order. The decoder also adds the three consumed words to the caller's running wordCount.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.UtilsLib;
    internal static class FormScope {
        public const ushort handlerCount = 3;
        public static IEnumerable<uint> ClearServer(Domain domain)
        {            
            yield return (uint)domain.Id;
            yield return domain.Index;
            yield return domain.Tier;
        }

        public static Domain AttachConnection(IEnumerator<uint> words, ref uint wordCount)
        {
            var q = words.Take(FormScope.handlerCount);
            wordCount += FormScope.handlerCount;
            return Domain.Build((DomainId)(int)q[0], q[1], q[2]);
        }
    }
}
