using System;
using System.Collections.Generic;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// A set of static functions to encode and decode a resource domain.
    /// </summary>
    internal static class GroupTable
    {
        // the number of words used by the encoding of a domain
        public const ushort WordCount = 3;

        /// <summary>
        /// Gets a sequence of words that encode the specified domain.
        /// </summary>
        /// <param name="resourceId"> The resource ID. </param>
        public static IEnumerable<uint> GetEncoding(
            Domain resourceId)
        {
            // Word order is fixed as id, index, tier; GetDomain reads them back in the same order,
            // so both must change together.
            yield return (uint)resourceId.Id;
            yield return resourceId.Index;
            yield return resourceId.Tier;
        }

        /// <summary>
        /// Gets a resource domain from a sequence of encoded words.
        /// </summary>
        /// <param name="enumerator"> The enumerator. </param>
        /// <param name="wordsRead"> Incremented by the number of words consumed by this operation. </param>
        public static Domain GetDomain(
            IEnumerator<uint> enumerator,
            ref uint wordsRead)
        {
            // Consumes exactly three words from the shared enumerator, leaving it positioned at
            // the next field for the caller.
            var words =  enumerator.Take(3);
            wordsRead += 3;

            // The first word is cast back to DomainId, mirroring the uint cast applied when
            // encoding.
            return Domain.Build((DomainId)words[0], words[1], words[2]);
        }
    }
}
