/*
 * Reads a block of words from a byte stream and decodes it into ParameterData entries, each with a
 * dereferencer, a codec-decoded value and a ResultCode word. The header words read depend on
 * isShortForm and on whether timerInstance is 0. The short form skips previousLog and the check
 * value. When timerInstance is 0, the data words come through a new ByteStream built from the
 * stream, and the entries become one ParameterData built from null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
	internal sealed class ToolbarHelperMethodTree : BitmapTreeMethodTree
	{
		public readonly ResultCode previousLog;

        private static readonly ParameterData[] nullParameterDatas = new ParameterData[] { new ParameterData(null) };

        public bool DisconnectActivatorAndPublishLine
        {
            get
            {
                return timerInstance == 0;
            }
        }
		public ToolbarHelperMethodTree(global::PRIRORA.WelveZo.Version version, global::PRIRORA.WelveZo.Implementation.Streaming.ByteStream stream, global::PRIRORA.WelveZo.Implementation.Streaming.ILooksUpTypeCodecs codecLookup, bool isShortForm)
			: base(version, stream)
		{
			// The flag is true only when timerInstance is nonzero and isShortForm is set; with
			// timerInstance 0, every header word is read whatever isShortForm is.
			bool flag = !DisconnectActivatorAndPublishLine & isShortForm;
			previousLog = (ResultCode)(flag ? 0u : MemoryLoaderMethodTree.PublishLine(stream));
			// The result of this call is ignored here, so construction goes on either way.
			SaveDatabaseAndPublishLine(MemoryLoaderMethodTree.PublishLine(stream));
			uint checkValue = (flag ? 0u : MemoryLoaderMethodTree.PublishLine(stream));
			uint[] array = MemoryLoaderMethodTree.RebuildServer(DisconnectActivatorAndPublishLine ? new global::PRIRORA.WelveZo.Implementation.Streaming.ByteStream(stream) : stream, base.ExtractedDataSize);
			// The check runs only when the check value was actually read, that is, when flag is
			// false.
			if (!flag && !ExtractBuilderAndPublishLine(checkValue, array))
			{
				return;
			}
			if (!ParameterStatesAreDecodable)
			{
				return;
			}
			ParameterDatas = (DisconnectActivatorAndPublishLine ? nullParameterDatas : DecodeParameterDatas(array.AsEnumerable().GetEnumerator(), codecLookup).ToArray());
		}

        private IEnumerable<ParameterData> DecodeParameterDatas(IEnumerator<uint> words, global::PRIRORA.WelveZo.Implementation.Streaming.ILooksUpTypeCodecs codecLookup)
        {
            TypeCodec typeCodec = ChangeImageAndPublishLine(codecLookup);
            if (typeCodec == null)
            {
                yield break;
            }
            uint position = 0u;
            while (position < ExtractedDataSize)
            {
                ParameterDereferencer parameterDereferencer = DereferencingScheme.TryDecodeDereferencer(words, ref position);
                object value;
                // One word is held back for the ResultCode after each value. For example, with
                // ExtractedDataSize 10 and position 2, maxCount is 7; if Decode returns 3,
                // position becomes 5, and the result word brings it to 6.
                uint maxCount = ExtractedDataSize - position - 1;
                position += typeCodec.Decode(words, maxCount, out value);
                // If no word follows the value, the ResultCode is missing, and
                // InvalidOperationException ends decoding.
                if (!words.MoveNext())
                {
                    throw new InvalidOperationException();
                }
                ResultCode result = (ResultCode)words.Current;
                position++;
                yield return SplitAspectAndPublishLine(parameterDereferencer, value, result);
            }
        }
	}
}
