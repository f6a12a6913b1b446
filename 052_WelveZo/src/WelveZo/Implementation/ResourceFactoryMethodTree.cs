/*
 * Reads a checked block of words from a byte stream in the constructor and decodes it into
 * ParameterData entries. Each entry pairs a dereferencer with a value decoded by the codec from
 * the inherited ChangeImageAndPublishLine. The read order and early returns match
 * OutlineInvokerMethodTree: leading word, check value, data words. Decoding runs only if the check
 * passes and ParameterStatesAreDecodable holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
	internal class ResourceFactoryMethodTree : BitmapTreeMethodTree
	{
		public ResourceFactoryMethodTree(global::PRIRORA.WelveZo.Version version, global::PRIRORA.WelveZo.Implementation.Streaming.ByteStream stream, global::PRIRORA.WelveZo.Implementation.Streaming.ILooksUpTypeCodecs codecLookup)
            : base(version, stream)
        {
            if (!SaveDatabaseAndPublishLine(MemoryLoaderMethodTree.PublishLine(stream)))
            {
                return;
            }
            uint checkValue = MemoryLoaderMethodTree.PublishLine(stream);
            uint[] array = MemoryLoaderMethodTree.RebuildServer(stream, base.ExtractedDataSize);
            if (!ExtractBuilderAndPublishLine(checkValue, array))
            {
                return;
            }
            if (!ParameterStatesAreDecodable)
            {
                return;
            }
            IEnumerator<uint> words = array.AsEnumerable().GetEnumerator();
            ParameterDatas = DecodeParameterDatas(words, codecLookup).ToArray();
		}

        private IEnumerable<ParameterData> DecodeParameterDatas(IEnumerator<uint> words, global::PRIRORA.WelveZo.Implementation.Streaming.ILooksUpTypeCodecs codecLookup)
        {
            TypeCodec typeCodec = ChangeImageAndPublishLine(codecLookup);
            // Without a codec the sequence is empty, so ParameterDatas becomes an empty array, not
            // null.
            if (typeCodec == null)
            {
                yield break;
            }
            uint position = 0u;
            while (position < ExtractedDataSize)
            {
                ParameterDereferencer parameterDereferencer = DereferencingScheme.TryDecodeDereferencer(words, ref position);
                object value;
                // The codec may read only the words left in the block. For example, with
                // ExtractedDataSize 10 and position 2 after the dereferencer, maxCount is 8; if
                // Decode returns 3, the next entry starts at 5.
                uint maxCount = ExtractedDataSize - position;
                position += typeCodec.Decode(words, maxCount, out value);
                yield return SplitAspectAndPublishLine(parameterDereferencer, value);
            }
        }
	}
}
