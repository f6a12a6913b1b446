using System;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.SolraLor.Parameters;

namespace SB_32_24.Driver
{
    /// <summary>
    /// This class is used to apply limits to the MicGain DecibelValueDeviceParameter 
    /// based on the range shift accumulated by a GainRangeShiftAccumulator (as AccumulatedRangeShift).
    /// </summary>
    internal sealed class DockingPaneInvokerBuilderType : HardwareObject
    {
        /// <summary>
        /// Nothing in this class assigns either field, so CopyDatabaseAndClearCommand throws on the
        /// null accumulator and the handler is never subscribed.
        /// </summary>
        private GainRangeShiftAccumulator rangeShiftAccumulator;
        private DecibelValueDeviceParameter micGain;
        public void CopyDatabaseAndClearCommand(IntParameter rangeOffsetter)
        {
            rangeShiftAccumulator.SetContinuousRangeOffsetter(rangeOffsetter);
        }

        /// <summary>
        /// Reconfigures min and max value range on MicGain, and applies the accumulated range shift.
        /// </summary>
        private void UpdateMicGainRange()
        {
            // The local copies guard against micGain and the accumulator being nulled by Dispose
            // during the update.
            DecibelValueDeviceParameter gain = micGain;
            GainRangeShiftAccumulator accumulator = rangeShiftAccumulator;

            if (gain != null && accumulator != null)
            {
                MicGain.ConfigureMicGainRange(gain.Range, accumulator.AccumulatedRangeShift);
            }
        }

        /// <summary>
        /// This event handler is invoked when the accumulated value reported by the GainRangeShiftAccumulator has
        /// been altered. It calls the UpdateMicGainRange method.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">EventArgs describing the event.</param>
        private void OnAccumulatedRangeShiftChanged(object sender, EventArgs e)
        {
            UpdateMicGainRange();
        }

        protected override void Dispose(Boolean disposing)
        {
            try
            {
                if ( disposing )
                {
                    GainRangeShiftAccumulator accumulator = rangeShiftAccumulator;

                    if ( accumulator != null )
                    {
                        accumulator.Dispose();
                        rangeShiftAccumulator = null;
                    }
                    micGain = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

    }
}
