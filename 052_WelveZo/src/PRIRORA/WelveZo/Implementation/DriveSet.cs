/*
 * Encodes new parameter values through ActivatorSite.DeleteStore, which needs no type codec. It
 * passes the arrays to ReplaceFileAndPublishAssistant under a two-word header of item count and a
 * ConnectionLoader word.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using System.Diagnostics.Contracts;

namespace PRIRORA.WelveZo.Implementation
{
    internal sealed class DriveSet : XmlFileCollection
    {
        public DriveSet(ParameterId itemId)
            : base(itemId)
        { }

        public EncoderOutput DisableTextFileAndPublishAssistant(IEnumerable<ParameterData> newValues)
        {
            Contract.Requires(newValues != null);

            // Each value becomes its own word array, and the outer array keeps the order of
            // newValues.
            var encodedArrays = newValues.Select(elem => ActivatorSite.DeleteStore(elem).ToArray()).ToArray();
            return ReplaceFileAndPublishAssistant(encodedArrays);
        }

        /// <summary>
        /// Matches the two header words yielded below.
        /// </summary>
        protected override uint AttachAssistantAndPublishAssistant { get { return 2u; } }

        protected override IEnumerable<uint> InsertNetworkAndPublishAssistant(IEnumerable<uint> itemsBeingModified)
        {
            yield return (uint)itemsBeingModified.Count();
            yield return ConnectionLoader.HideEmulator(itemsBeingModified);
        }
    }
}
