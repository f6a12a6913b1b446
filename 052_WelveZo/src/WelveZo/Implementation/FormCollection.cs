/*
 * Reads a body from a ByteStream and decodes its ExtractedDataSize words into ParameterDatas. The
 * body can start with a result code and count, and a word is passed to a base-class check. Unlike
 * the count-only layout, each decoded value is followed by its own result code word. When
 * outputToken is zero, the block is read through a new ByteStream built from the stream, and
 * ParameterDatas becomes a single entry holding null.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;


namespace PRIRORA.WelveZo.Implementation
{
    internal sealed class FormCollection
      : ContextProvider
    {
        static readonly ParameterData[] nullParameterDatas = new[] { new ParameterData((object)null) };


        public readonly ResultCode optionsMap;


        public FormCollection(Version version, ByteStream stream, ILooksUpTypeCodecs codecs, bool skipHeader)
          : base(version, stream)
        {
            // The non-short-circuit & evaluates both sides. The result code and count are skipped
            // only when skipHeader is set and outputToken is nonzero; optionsMap is then 0 and the
            // count check is bypassed.
            bool dynamicRestore = !ReduceProjectAndDisconnectNetwork & skipHeader;
            optionsMap = dynamicRestore ? 0 : (ResultCode)AddinEditor.DisconnectNetwork(stream);

            ShowConditionAndDisconnectNetwork(AddinEditor.DisconnectNetwork(stream));

            uint count = dynamicRestore ? 0u : AddinEditor.DisconnectNetwork(stream);
            var asData = AddinEditor.ReplaceControl(ReduceProjectAndDisconnectNetwork ? new ByteStream(stream) : stream, ExtractedDataSize);
            if (!dynamicRestore && !ClearDeploymentAndDisconnectNetwork(count, asData))
                return;

            if (!ParameterStatesAreDecodable)
                return;

            ParameterDatas = ReduceProjectAndDisconnectNetwork ? nullParameterDatas : DecodeParameterDatas(asData.AsEnumerable().GetEnumerator(), codecs).ToArray();
        }

        public bool ReduceProjectAndDisconnectNetwork => outputToken == (ParameterId)0;


        IEnumerable<ParameterData> DecodeParameterDatas(IEnumerator<uint> data, ILooksUpTypeCodecs codecs)
        {
            TypeCodec codec = CheckComponentAndDisconnectNetwork(codecs);
            if (codec == null)
                yield break;

            uint consumed = 0u;
            while (consumed < ExtractedDataSize)
            {
                ParameterDereferencer optionId = DereferencingScheme.TryDecodeDereferencer(data, ref consumed);
                object obj;
                // One word is held back from the codec for the trailing result code. For example,
                // with ExtractedDataSize 10 and 3 words used by the dereferencer, the codec may
                // read up to 6.
                uint remaining = ExtractedDataSize - consumed - 1u;
                consumed += codec.Decode(data, remaining, out obj);

                // Next is a ResultCode:
                if (!data.MoveNext())
                    throw new System.InvalidOperationException();
                // Counting the result code word keeps consumed in step with the words actually
                // read, so the loop ends at the block's end.
                consumed++;
                var resultCode = (ResultCode)data.Current;

                yield return NavigateXmlFileAndDisconnectNetwork(optionId, obj, resultCode);
            }
        }
    }
}
