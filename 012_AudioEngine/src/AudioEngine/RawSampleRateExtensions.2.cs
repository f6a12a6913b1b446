/*
 * Translates raw bridge sample rate codes into SampleRate values through a fixed table of ten
 * entries.
 */
using System;
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    static internal class RawSampleRateExtensions
    {
        /// <summary>
        /// SlotCard056Count and any integer not named in RawBridgeSampleRate have no entry here.
        /// </summary>
        static private readonly Dictionary<RawBridgeSampleRate, SampleRate> sampleRateLookup =
            new Dictionary<RawBridgeSampleRate, SampleRate>
                {
                    { RawBridgeSampleRate.Fs44, SampleRate.fs44  },
                    { RawBridgeSampleRate.Fs88, SampleRate.fs88  },
                    { RawBridgeSampleRate.Fs176, SampleRate.fs176 },
                    { RawBridgeSampleRate.Fs352, SampleRate.fs352 },

                    { RawBridgeSampleRate.Fs48, SampleRate.fs48  },
                    { RawBridgeSampleRate.Fs96, SampleRate.fs96  },
                    { RawBridgeSampleRate.Fs192, SampleRate.fs192 },
                    { RawBridgeSampleRate.Fs384, SampleRate.fs384 },

                    { RawBridgeSampleRate.Fs705_6, SampleRate.fs705_6 },
                    { RawBridgeSampleRate.Fs768, SampleRate.fs768   }
                };

        /// <summary>
        /// Returns false, with sampleRate set to its default, when the code has no entry.
        /// HcDeviceStatusPushHandler then logs an error and stores that default.
        /// </summary>
        public static Boolean TryGetSampleRate(this RawBridgeSampleRate rawSampleRate, out SampleRate sampleRate)
        {
            return RawSampleRateExtensions.sampleRateLookup.TryGetValue(rawSampleRate, out sampleRate);
        }
 
    }
}
