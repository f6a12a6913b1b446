/*
 * Reconfigures the mic gain range from a decibel parameter's range and an accumulated range shift
 * when its change handler runs, and on disposal releases the accumulator and clears both fields so
 * the handler then does nothing.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Control;

namespace SB_32_24.Driver
{
    internal sealed class MicGainSetter : HardwareObject
    {
        private GainRangeShiftAccumulator rangeShiftAccumulator;
        private DecibelValueDeviceParameter setter;

        /// <summary>
        /// Passes the integer parameter to the accumulator, whose accumulated shift the change
        /// handler reads.
        /// </summary>
        public void SetRangeShiftOffset(IntParameter parameter) { rangeShiftAccumulator.SetContinuousRangeOffsetter(parameter); }

        private void OnRangeShiftChanged()
        {
            // The fields are read once so that a concurrent Dispose cannot null them between the check
            // and the use.
            var localSetter = setter;
            var localRangeShiftAccumulator = rangeShiftAccumulator;
            if (localSetter != null && localRangeShiftAccumulator != null) { MicGain.ConfigureMicGainRange(localSetter.Range, localRangeShiftAccumulator.AccumulatedRangeShift); }
        }

        private void RangeShiftAccumulator_AccumulatedRangeShiftChanged(object sender, System.EventArgs e) { OnRangeShiftChanged(); }

        /// <summary>
        /// Only a disposing call releases the accumulator; the finally block runs base disposal
        /// even if that release throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    var localRangeShiftAccumulator = rangeShiftAccumulator;
                    if (localRangeShiftAccumulator != null)
                    {
                        localRangeShiftAccumulator.Dispose();
                        rangeShiftAccumulator = null;
                    }
                    setter = null;
                }
            }
            finally { base.Dispose(disposing); }
        }
    }
}
