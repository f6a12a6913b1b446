/*
 * Reads an entry that may carry a result code and decodes its parameters, each followed by its own
 * result-code word. When windowSet is ParameterId.Null, the data words are read through a new
 * ByteStream and the parameters become one shared entry holding null. When isSetWindow is true and
 * windowSet is not Null, the result code and object id are not read and the object-id check is
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using System.Diagnostics.Contracts;

namespace PRIRORA.WelveZo.Implementation
{
    internal sealed class PathStack : QueueFactory
    {
        public readonly ResultCode ResultCode;

        public PathStack(Version version, ByteStream stream, ILooksUpTypeCodecs context, bool isSetWindow)
            : base(version, stream)
        {
            var isSetNetwork = (!this.SplitNetworkAndPublishAssistant && isSetWindow);
            // Read order matters: each PublishAssistant call takes the next word, so skipping the
            // result code here changes which word the later reads see.
            this.ResultCode = isSetNetwork ? default(ResultCode) : (ResultCode)NodeTree.PublishAssistant(stream);
            if (!DeployNodeAndPublishAssistant(NodeTree.PublishAssistant(stream))) return;

            var objectId = isSetNetwork ? 0u : NodeTree.PublishAssistant(stream);
            var encodedData = NodeTree.DeleteStore(this.SplitNetworkAndPublishAssistant ? new ByteStream(stream) : stream, ExtractedDataSize);
            if (!isSetNetwork && !UpdateDialogAndPublishAssistant(objectId, encodedData)) return;

            if (!ParameterStatesAreDecodable) return;

            // Every instance in the Null-windowSet case gets the same static array, so changing
            // its contents affects all of them.
            this.ParameterDatas = this.SplitNetworkAndPublishAssistant ? categoryCollection : DetachComponentAndPublishAssistant(encodedData.AsEnumerable().GetEnumerator(), context).ToArray();
        }
        private static readonly ParameterData[] categoryCollection = new ParameterData[] { new ParameterData(null) };


        public bool SplitNetworkAndPublishAssistant { get { return this.windowSet == ParameterId.Null; } }

        private IEnumerable<ParameterData> DetachComponentAndPublishAssistant(IEnumerator<uint> encodedParameters, ILooksUpTypeCodecs context)
        {
            var resultTypeCodec = this.ShowDockingPaneAndPublishAssistant(context);
            if (resultTypeCodec == null) yield break;

            for (uint valueBytesDecoded = 0; valueBytesDecoded < ExtractedDataSize; )
            {
                var parameterDereferencer = this.DereferencingScheme.TryDecodeDereferencer(encodedParameters, ref valueBytesDecoded);
                /* Decode the result. */
                object resultObj;
                // One word is held back for the trailing result code. With ExtractedDataSize 6 and
                // a one-word dereferencer, the codec is offered 4 words; the result code then
                // brings the count to 6 and the loop ends.
                var bytesLeft = ExtractedDataSize - valueBytesDecoded - 1;
                valueBytesDecoded += resultTypeCodec.Decode(encodedParameters, bytesLeft, out resultObj);
                /* Decode the resultCode. */
                if (!encodedParameters.MoveNext()) throw new InvalidOperationException();
                var resultCode = (ResultCode)encodedParameters.Current;
                valueBytesDecoded++;
                yield return QueueFactory.BuildPathAndPublishAssistant(parameterDereferencer, resultObj, resultCode);
            }
        }
    }
}
