/*
 * Decodes a parameter-state collection from a byte stream once the base constructor has read the
 * ParameterId header. It reads a data size and then a checksum value, and after that reads that
 * many content words. It stops early, leaving ParameterDatas null, if the size is over the limit,
 * the checksum does not match, or the state type is not decodable. Otherwise every entry is
 * decoded as an address only, with a null state.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Streaming = PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    using ByteStream = Streaming.ByteStream;

    class BookmarkCollection : QueueFactory
    {
        public BookmarkCollection (Version planVersion,
                               ByteStream byteStream)
            : base(planVersion, byteStream)
        {
            // The first value read becomes ExtractedDataSize. A size over the limit sets
            // DataAssumedCorrupt, and the method returns before any more of the stream is read.
            if (!DeployNodeAndPublishAssistant(NodeTree.PublishAssistant(byteStream))) return;

            // This second value is passed to the checksum comparison as the expected value.
            var expectedSize = NodeTree.PublishAssistant(byteStream);

            // The checksum is tested on the whole word array before anything is decoded from it.
            var contentWordList = NodeTree.DeleteStore(byteStream, this.ExtractedDataSize);
            if (!UpdateDialogAndPublishAssistant( expectedSize, contentWordList))
                return;

            if (!ParameterStatesAreDecodable)
            {
                return;
            }

            var iEnum = contentWordList.AsEnumerable().GetEnumerator();
            ParameterDatas = DetachComponentAndPublishAssistant(iEnum).ToArray();
        }

        private IEnumerable<ParameterData> DetachComponentAndPublishAssistant(
            IEnumerator<UInt32> iNumerator)
        {
            UInt32 wordIndex = 0u;
            // Only TryDecodeDereferencer ends this loop, by advancing wordIndex through the ref
            // argument as it consumes words.
            while (wordIndex < this.ExtractedDataSize)
            {
                var dereferencer =
                    this.DereferencingScheme.TryDecodeDereferencer(
                        iNumerator,
                        ref wordIndex);

                // The state is null, so BuildPathAndPublishAssistant picks the result type from
                // the dereferencer alone.
                yield return BuildPathAndPublishAssistant(dereferencer, null);
            }
        }
    }
}
