using System.Collections.Generic;
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.MeterDataReceiverLib
{
    /// <summary>
    /// The metering profiles a program registers with the meter slots.
    /// </summary>
    public static class MeteringProfiles
    {
        /// <summary>
        /// A standard app's profiles: the DSP and DAW meter domains that the meter data receiver
        /// fills (the same profile instances it registers).
        /// </summary>
        public static IReadOnlyList<MeteringProfile> StandardTempestAppProfiles { get; } =
            new[] { MeterDataReceiver.daw_profile, MeterDataReceiver.dsp_profile };
    }
}
