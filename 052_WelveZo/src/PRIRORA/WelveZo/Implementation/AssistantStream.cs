/*
 * Reads an entry from a ByteStream and decodes its parameters. Words are read in a fixed order: a
 * word for DeployNodeAndPublishAssistant, then an object id, then ExtractedDataSize data words.
 * Any failed check returns early without decoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using System.Diagnostics.Contracts;

namespace PRIRORA.WelveZo.Implementation
{
    internal class AssistantStream : QueueFactory
    {
        public AssistantStream(Version version, ByteStream stream, ILooksUpTypeCodecs context)
            : base(version, stream)
        {
            if (!DeployNodeAndPublishAssistant(NodeTree.PublishAssistant(stream))) return;

            var objectId = NodeTree.PublishAssistant(stream);
            var encodedData = NodeTree.DeleteStore(stream, ExtractedDataSize);
            if (!UpdateDialogAndPublishAssistant(objectId, encodedData)) return;

            if (!ParameterStatesAreDecodable) return;

            var encodedParameters = encodedData.AsEnumerable().GetEnumerator();
            // ToArray runs the lazy decoder here, so decoding finishes inside the constructor; a
            // null result codec gives an empty array.
            this.ParameterDatas = DetachComponentAndPublishAssistant(encodedParameters, context).ToArray();
        }

        private IEnumerable<ParameterData> DetachComponentAndPublishAssistant(IEnumerator<uint> encodedParameters, ILooksUpTypeCodecs context)
        {
            var resultTypeCodec = this.ShowDockingPaneAndPublishAssistant(context);
            if (resultTypeCodec == null) yield break;

            for (uint valueBytesDecoded = 0; valueBytesDecoded < ExtractedDataSize; )
            {
                // The dereferencer and the result codec read from the same enumerator, so this
                // call must come first; it advances valueBytesDecoded itself.
                var parameterDereferencer = this.DereferencingScheme.TryDecodeDereferencer(encodedParameters, ref valueBytesDecoded);
                /* Decode the result. */
                object resultObj;
                // For example, with ExtractedDataSize 5 and a one-word dereferencer, the codec is
                // offered 4 words; if it takes all 4, the loop ends after one entry.
                var bytesLeft = ExtractedDataSize - valueBytesDecoded;
                valueBytesDecoded += resultTypeCodec.Decode(encodedParameters, bytesLeft, out resultObj);
                yield return QueueFactory.BuildPathAndPublishAssistant(parameterDereferencer, resultObj, default(ResultCode));
            }
        }
    }
}
