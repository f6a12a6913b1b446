using System;
using System.Collections.Generic;

using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;

namespace AudioEngine {
    internal static class HcSampleRateCodeExtensions {
        /// <summary>
        /// Convert raw HC sample rate code to sample rate.
        /// </summary>
        private static readonly Dictionary<PluginHelper, SampleRate> CODE_TO_SAMPLE_RATE = new Dictionary<PluginHelper, SampleRate>() {
            { PluginHelper.queryHeader, SampleRate.None },
            { PluginHelper.parentQuery, SampleRate.Rate32k },
            { PluginHelper.timerMap, SampleRate.Rate44k1 },
            { PluginHelper.outputID, SampleRate.Rate48k },
            { PluginHelper.namesSet, SampleRate.Rate88k2 },
            { PluginHelper.previousOutput, SampleRate.Rate96k },
            { PluginHelper.nextReason, SampleRate.Rate176k4 },
            { PluginHelper.nodeLength, SampleRate.Rate192k },
            { PluginHelper.firstUserData, SampleRate.Rate352k8 },
            { PluginHelper.currentKeywords, SampleRate.Rate384k }
        };

        /// <summary>
        /// Helper method to get dictionary match w/ out encountering exception.
        /// </summary>
        /// <param name="codeIn">Raw sample rate code to look for.</param>
        /// <param name="sampleRateOut">The sample rate.</param>
        /// <returns> Successful SampleRate retrieval.</returns>
        public static bool TryGetSampleRate(this PluginHelper codeIn, out SampleRate sampleRateOut) {
            // Returns false for an unmapped code and leaves the out value at its default, rather
            // than throwing.
            return CODE_TO_SAMPLE_RATE.TryGetValue(codeIn, out sampleRateOut);
        }
    }
    /// <summary>
    /// Represents the backing data behind the Sample Rate property.
    /// </summary>
    internal class HcSampleRateStatus : SampleRateStatus {
        #region Ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="HcSampleRateStatus"/> class.
        /// </summary>
        public HcSampleRateStatus() {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets the sample rate.
        /// </summary>
        /// <param name="newSampleRate">The new sample rate.</param>
        internal void SetSampleRate(SampleRate newSampleRate) {
            SampleRate = newSampleRate;
        }
        #endregion

    }
}
