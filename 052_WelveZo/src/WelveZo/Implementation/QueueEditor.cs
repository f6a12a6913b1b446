/*
 * Encodes a sequence of ParameterData into an EncoderOutput. Each item becomes its own uint array
 * through AddinList.ClearServer, using the codec for this parameter, and DeleteIconAndClearServer
 * combines those arrays. The override emits the word count followed by
 * SolutionContext.CloseActivator over the words.
 */
using System;
using System.Collections.Generic;

using PRIRORA.UtilsLib;
using System.Linq;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.WelveZo;

namespace PRIRORA.WelveZo.Implementation
{
    internal sealed class QueueEditor : LineService
    {
        public QueueEditor(ParameterId parameterId)
            : base(parameterId)
        {
        }

        public EncoderOutput EditMenuAndClearServer(ILooksUpTypeCodecs codecs, IEnumerable<ParameterData> parameterDatas)
        {
            var registeredTypeEncoder = ExtractPackageAndClearServer(codecs);
            if (registeredTypeEncoder == null)
            {
                // ExtractPackageAndClearServer found no codec for this parameter, so nothing can
                // be encoded.
                throw new NotSupportedException();
            }

            var encodedPacket = parameterDatas.Select(paramData => AddinList.ClearServer(paramData, registeredTypeEncoder).ToArray()).ToArray();

            return DeleteIconAndClearServer(encodedPacket);
        }

        protected override uint AttachDockingPaneAndClearServer
        {
            // Equals the number of words ViewToolboxAndClearServer yields: the count and the
            // CloseActivator value.
            get { return 2; }
        }

        protected override IEnumerable<uint> ViewToolboxAndClearServer(IEnumerable<uint> words)
        {
            yield return (uint)words.Count();
            yield return SolutionContext.CloseActivator(words);
        }
    }
}
