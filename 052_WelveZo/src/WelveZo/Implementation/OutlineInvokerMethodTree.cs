/*
 * Decodes a record from a byte stream inside the constructor. It reads a leading word, a check
 * value and ExtractedDataSize data words, in that order, and verifies the check. It then turns the
 * data words into ParameterData entries built from a dereferencer alone. A failed step returns
 * early and leaves ParameterDatas unassigned here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
	internal class OutlineInvokerMethodTree : BitmapTreeMethodTree
	{
		public OutlineInvokerMethodTree(global::PRIRORA.WelveZo.Version version, global::PRIRORA.WelveZo.Implementation.Streaming.ByteStream stream)
            : base(version, stream)
        {
            // All three reads come from the same stream, so their order fixes the layout: leading
            // word, check value, then data words.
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
            // ToArray runs the lazy decoder at once, so all decoding finishes inside the
            // constructor.
            ParameterDatas = DecodeParameterDatas(words).ToArray();
		}

        private IEnumerable<ParameterData> DecodeParameterDatas(IEnumerator<uint> words)
        {
            uint position = 0u;
            // The ref argument moves position forward past the words each dereferencer uses, and
            // the loop ends once position reaches ExtractedDataSize.
            while (position < ExtractedDataSize)
            {
                ParameterDereferencer parameterDereferencer = DereferencingScheme.TryDecodeDereferencer(words, ref position);
                yield return SplitAspectAndPublishLine(parameterDereferencer);
            }
        }
	}
}
