/*
 * Encodes new parameter values with this item's type codec through ActivatorSite.PublishAssistant.
 * It passes the arrays to ReplaceFileAndPublishAssistant with a two-word header: the item count
 * and a word from ConnectionLoader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using System.Diagnostics.Contracts;

namespace PRIRORA.WelveZo.Implementation
{
    internal sealed class DirectoryList : XmlFileCollection
    {
        public DirectoryList(ParameterId itemId)
            : base(itemId)
        { }

        public EncoderOutput DisableTextFileAndPublishAssistant(ILooksUpTypeCodecs context, IEnumerable<ParameterData> newValues)
        {
            var typeCodec = this.ViewBuilderAndPublishAssistant(context);
            // With no codec for this item, the call throws NotSupportedException before encoding
            // anything.
            if (typeCodec == null) throw new System.NotSupportedException();
            var encodedArrays = newValues.Select(valueObj => ActivatorSite.PublishAssistant(valueObj, typeCodec).ToArray()).ToArray();
            return ReplaceFileAndPublishAssistant(encodedArrays);
        }

        /// <summary>
        /// Matches the two words yielded below.
        /// </summary>
        protected override uint AttachAssistantAndPublishAssistant { get { return 2u; } }

        protected override IEnumerable<uint> InsertNetworkAndPublishAssistant(IEnumerable<uint> itemsBeingModified)
        {
            yield return (uint)itemsBeingModified.Count();
            yield return ConnectionLoader.HideEmulator(itemsBeingModified);
        }
    }
}
