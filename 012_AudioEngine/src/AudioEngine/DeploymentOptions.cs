/*
 * Maps raw OutlineManager codes to SampleRate values through a fixed static table. VectorSettings
 * casts the incoming integer to OutlineManager and calls PublishAssistant on it.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    internal static class DeploymentOptions
    {
        /// <summary>
        /// Returns false for a code missing from the table and leaves sampleRate at its default.
        /// </summary>
        public static bool PublishAssistant(this OutlineManager that, out SampleRate sampleRate)
        {
            return sLookupTable.TryGetValue(that, out sampleRate);
        }

        /// <summary>
        /// The table is fixed at type load and only read afterwards.
        /// </summary>
        private static readonly Dictionary<OutlineManager, SampleRate> sLookupTable = new Dictionary<OutlineManager, SampleRate>()
        {
            { OutlineManager.wrapperLength, SampleRate.SAMPLE_RATE_UNDEFINED }, 
            { OutlineManager.currentPropStore, SampleRate.SAMPLE_RATE_48_KHZ }, 
            { OutlineManager.nextMessage, SampleRate.SAMPLE_RATE_44_1_KHZ }, 
            { OutlineManager.nameHeader, SampleRate.SAMPLE_RATE_88_2_KHZ }, 
            { OutlineManager.childWindow, SampleRate.SAMPLE_RATE_96_KHZ }, 
            { OutlineManager.variable, SampleRate.SAMPLE_RATE_176_4_KHZ }, 
            { OutlineManager.childContainer, SampleRate.SAMPLE_RATE_192_KHZ }, 
            { OutlineManager.activeOutput, SampleRate.SAMPLE_RATE_32_KHZ }, 
            { OutlineManager.nextHandler, SampleRate.SAMPLE_RATE_352_8_KHZ }, 
            { OutlineManager.wrapperAvailable, SampleRate.SAMPLE_RATE_384_KHZ }
        };

    }
}
