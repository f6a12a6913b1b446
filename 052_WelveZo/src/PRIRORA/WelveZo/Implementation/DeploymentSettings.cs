/*
 * Encodes new parameter values with the type codec found for this item. It hands them on with a
 * three-word header: the result code, the item count and a word from ConnectionLoader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using System.Diagnostics.Contracts;

namespace PRIRORA.WelveZo.Implementation
{
    internal sealed class DeploymentSettings : XmlFileCollection
    {
        public const ResultCode DefaultResultCode = default(ResultCode);

        public DeploymentSettings(ParameterId itemId)
            : base(itemId)
        {
            this.ParameterResultCode = default(ResultCode);
        }

        private ResultCode versionDisposed;

        public ResultCode ParameterResultCode
        {
            get { return this.versionDisposed; }
            set { this.versionDisposed = value; }
        }

        public EncoderOutput DisableTextFileAndPublishAssistant(ILooksUpTypeCodecs context, IEnumerable<ParameterData> newValues)
        {
            var typeCodec = this.ViewBuilderAndPublishAssistant(context);
            // Without a codec for this item, the call throws NotSupportedException before any
            // value is encoded.
            if (typeCodec == null) throw new System.NotSupportedException();
            var encodedArrays = newValues.Select(valueObj => ActivatorSite.HideEmulator(valueObj, typeCodec).ToArray()).ToArray();
            return ReplaceFileAndPublishAssistant(encodedArrays);
        }

        protected override uint AttachAssistantAndPublishAssistant {
            // Matches the three words that InsertNetworkAndPublishAssistant yields.
            get { return 3u; }
        }

        protected override IEnumerable<uint> InsertNetworkAndPublishAssistant(IEnumerable<uint> itemsBeingModified)
        {
            // ParameterResultCode is written as the first header word; it stays the default
            // ResultCode unless it is set after construction.
            yield return (uint)this.ParameterResultCode;
            yield return (uint)itemsBeingModified.Count();
            yield return ConnectionLoader.HideEmulator(itemsBeingModified);
        }
    }
}
