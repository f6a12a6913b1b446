using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Classifies Blacklight II Bridge sample rate command contents
    /// </summary>
    internal static class AssistantStream
    {
        // Map from raw Blacklight II Bridge data to sample rate
        private static readonly Dictionary<DockingPaneToken, SampleRate> rawSampleRateMap =
            new Dictionary<DockingPaneToken, SampleRate>()
            {
                {DockingPaneToken.activeManager,     (SampleRate)0},
                {DockingPaneToken.linePosition,     (SampleRate)1},
                {DockingPaneToken.optionsCollection,     (SampleRate)2},
                {DockingPaneToken.reasonSet,     (SampleRate)3},
                {DockingPaneToken.nextHandler,    (SampleRate)4},
                {DockingPaneToken.activeLine, (SampleRate)5},
                {DockingPaneToken.childContainer,     (SampleRate)6},
                {DockingPaneToken.windowHeader,    (SampleRate)7},
                {DockingPaneToken.outputDisposed, (SampleRate)8},
                {DockingPaneToken.wrapperSet,         (SampleRate)9},
            };

        /// <summary>
        /// Classify a raw Blacklight II Bridge sample rate
        /// </summary>
        /// <param name="rawSampleRate">The raw Blacklight II Bridge sample rate</param>
        /// <param name="sampleRate">The classified sample rate</param>
        /// <returns>True if known, otherwise false</returns>
        public static bool DisconnectNetwork(this DockingPaneToken rawSampleRate, out SampleRate sampleRate)
        {
            // On a miss, sampleRate is set to its default value and false is returned.
            return rawSampleRateMap.TryGetValue(rawSampleRate, out sampleRate);
        }
    }
}
