/*
 * Encodes a set of parameter values for one parameter id. Each ParameterData becomes its own word
 * array, and the arrays go into an EncoderOutput. The payload trailer adds two words: an item
 * count and a value computed by LineSet.SplitReference.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.WelveZo.Implementation.Streaming.ParameterDeferencing;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal sealed class ReferenceSet : PackageToken
    {
        public ReferenceSet(ParameterId parameterId) : base(parameterId)
        {
        }

        public EncoderOutput ExitQueueAndClearCommand(IEnumerable<ParameterData> parameterDatas)
        {
            // Each value keeps its own array, so the per-item boundaries are preserved in the
            // output.
            var valueWords = parameterDatas.Select(MarkToolbarAndClearCommand).ToArray();
            return SortDirectoryAndClearCommand(valueWords);
        }

        protected override uint SelectStoreAndClearCommand
        {
            get
            {
                // This 2 must match the two words yielded by BatchBuildTemplateAndClearCommand.
                return 2;
            }
        }

        protected override IEnumerable<uint> BatchBuildTemplateAndClearCommand(IEnumerable<uint> payload)
        {
            // # of items count
            yield return (uint) payload.Count();

            // ResourceInfo's checksum test uses the same function. Payload is enumerated twice
            // here, once by Count and once here, so it must give the same sequence both times.
            yield return LineSet.SplitReference(payload);
        }

        private static uint[] MarkToolbarAndClearCommand(ParameterData parameterData)
        {
            return BitmapToken.IncreaseProcess(parameterData).ToArray();
        }
    }
}
