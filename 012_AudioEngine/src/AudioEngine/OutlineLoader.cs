/*
 * Maps TemplateAttribute codes to SampleRate values through a fixed table of ten entries.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    internal static class OutlineLoader
    {
        private static readonly Dictionary<TemplateAttribute, SampleRate> SampleRates = new Dictionary<TemplateAttribute, SampleRate>{{TemplateAttribute.parentName, SampleRate.Undefined}, {TemplateAttribute.propStore, SampleRate.Unsupported}, {TemplateAttribute.containerSet, SampleRate.Resvered}, {TemplateAttribute.firstUri, SampleRate.SR44_1khz}, {TemplateAttribute.activeQuery, SampleRate.SR48khz}, {TemplateAttribute.timerEnabled, SampleRate.SR88_2khz}, {TemplateAttribute.optionsPosition, SampleRate.SR96khz}, {TemplateAttribute.previousNode, SampleRate.SR176_4khz}, {TemplateAttribute.nextWrapper, SampleRate.SR192khz}, {TemplateAttribute.lastSyncObject, SampleRate.Unregulated}};
        /// <summary>
        /// Returns false, with sampleRate left at its default, for any attribute not in the table;
        /// for example activeQuery yields SR48khz and true.
        /// </summary>
        public static bool ClearCommand(this TemplateAttribute attribute, out SampleRate sampleRate)
        {
            return SampleRates.TryGetValue(attribute, out sampleRate);
        }
    }
}
