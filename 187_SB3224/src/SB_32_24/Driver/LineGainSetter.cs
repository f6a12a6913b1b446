/*
 * Keeps a line gain's decibel range in step with an accumulated range shift: an integer parameter
 * is handed to the accumulator, the accumulator's change event reconfigures the line gain range
 * from the decibel parameter's range and the current shift, and disposal releases the accumulator
 * and clears both fields so that later events do nothing.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Control;

namespace SB_32_24.Driver
{
    internal sealed class LineGainSetter : HardwareObject
    {
        /// <summary>
        /// Created with the object so the constructor can subscribe to its change event before any
        /// offset parameter is set.
        /// </summary>
        private GainRangeShiftAccumulator rangeShiftAccumulator = new GainRangeShiftAccumulator();
        private DecibelValueDeviceParameter setter;

        public LineGainSetter(DecibelValueDeviceParameter decibel)
        {
            setter = decibel;
            rangeShiftAccumulator.AccumulatedRangeShiftChanged += RangeShiftAccumulator_AccumulatedRangeShiftChanged;
        }

        public void SetRangeShiftOffset(IntParameter parameter) { rangeShiftAccumulator.SetContinuousRangeOffsetter(parameter); }

        private void OnRangeShiftChanged()
        {
            // The fields are read once so that a Dispose nulling them between the check and the call
            // cannot cause a null dereference.
            var localSetter = setter;
            var localRangeShiftAccumulator = rangeShiftAccumulator;
            if (localSetter != null && localRangeShiftAccumulator != null) { LineGain.ConfigureLineGainRange(localSetter.Range, localRangeShiftAccumulator.AccumulatedRangeShift); }
        }

        private void RangeShiftAccumulator_AccumulatedRangeShiftChanged(object sender, System.EventArgs e) { OnRangeShiftChanged(); }

        /// <summary>
        /// The finally block makes base disposal run even if disposing the accumulator throws.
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
