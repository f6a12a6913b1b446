/*
 * Encodes a parameter's dereferencing data as 32-bit words and decodes it back.
 * EncodeDereferencing writes the channel number first and then the ownership-domain words. Scheme
 * reads them in that same order, using flags derived from the parameter ID, and adds the words it
 * consumes to a counter passed by reference.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo.Implementation;

namespace PRIRORA.WelveZo.Implementation.Streaming
{
    public static class ParameterDeferencing
    {
        /// <summary>
        /// Encodes the dereferencing data (channel number or ownership domain) as a stream of words.
        /// </summary>
        public static IEnumerable<uint> EncodeDereferencing(this ParameterData parameterData)
        {
            var paramChannelData = parameterData as ParameterChannelData;
            // The null-conditional check skips both data that is not channel data and channel data
            // whose Channel has no value, so neither case emits a channel word.
            if (paramChannelData?.Channel != null)
            {
                yield return paramChannelData.Channel.Value;
            }

            var paramOwnershipData = parameterData as OwnershipDomainData;

            // Data that is not ownership-domain data ends the sequence here, so plain channel data
            // yields exactly one word and other data yields none.
            if (paramOwnershipData == null)
            {
                yield break;
            }

            foreach (var word in LineCollectionMethodTree.PublishLine(paramOwnershipData.Domain))
            {
                yield return word;
            }
        }

        /// <summary>
        /// Decodes the dereferencing data of a parameter from a stream of words.
        /// </summary>
        public class Scheme
        {
            public Scheme(ParameterId parameterId)
            {
                // The flags are fixed when the scheme is built, so every decode with this scheme
                // expects the same word layout.
                DecodeChannelNumbers = ParameterIdHelpers.IsDereferencedByChannel(parameterId);
                DecodeOwnershipDomains = ParameterIdHelpers.IsDereferencedByOwnershipDomain(parameterId);
            }

            private bool DecodeChannelNumbers { get; set; }

            private bool DecodeOwnershipDomains { get; set; }

            public ParameterDereferencer TryDecodeDereferencer(IEnumerator<uint> wordStream, ref uint wordCounter)
            {
                var dereferencer = new ParameterDereferencer();

                // Both are decoded when both flags are set, the channel number first.
                if (DecodeChannelNumbers)
                {
                    if (!wordStream.MoveNext())
                    {
                        throw new InvalidOperationException("Stream of words could not be advanced far enough to decode a channel number");
                    }

                    // The counter is shared with the caller and is passed on by reference to the
                    // domain decoding below.
                    ++wordCounter;
                    dereferencer.ChannelNumber = wordStream.Current;
                }

                if (DecodeOwnershipDomains)
                {
                    dereferencer.OwnershipDomain = LineCollectionMethodTree.RebuildServer(wordStream, ref wordCounter);
                }

                // With neither flag set, no words are read and a freshly constructed dereferencer
                // is returned.
                return dereferencer;
            }
        }
    }
}
