using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation.Streaming
{
    /// <summary>
    /// Includes some utility methods for working with a <see cref="Domain"/>.
    /// </summary>
    internal static class DomainWords
    {
        /// <summary>
        /// The size of this type when encoded, in words.
        /// </summary>
        public const ushort EncodedSize = 3;

        /// <summary>
        /// Writes three words in the order ID, index, tier; decode reads them back in that order.
        /// </summary>
        public static IEnumerable<UInt32> Encode(Domain subject)
        {
            //ID
            yield return (UInt32)subject.Id;
            //Index
            yield return subject.Index;
            // Tier
            yield return subject.Tier;
        }

        /// <summary>
        /// Adds the three words to the caller's running count, so the count passed in must already
        /// hold the words consumed before.
        /// </summary>
        public static Domain Decode(IEnumerator<UInt32> subject, ref UInt32 wordCount)
        {
            var inputs = subject.Take(EncodedSize);
            wordCount += EncodedSize;
            // The ID word is cast back to DomainId; index and tier are passed through as read.
            return Domain.Build((DomainId)inputs[0], inputs[1], inputs[2]);
        }
    }
}
