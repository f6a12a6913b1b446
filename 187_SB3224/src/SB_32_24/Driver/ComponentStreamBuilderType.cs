using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.SB_32_24;
using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Parameters;

namespace SB_32_24.Driver
{
    /// <summary>
    /// This class is used to apply limits to a line gain DecibelValueDeviceParameter
    /// based on the range shift accumulated by a GainRangeShiftAccumulator (as AccumulatedRangeShift).
    /// </summary>
    internal sealed class ComponentStreamBuilderType : HardwareObject
    {
        /// <summary>
        /// Caps the line gain range using the accumulated shift. The parameter is nulled on
        /// dispose, and then no update takes place.
        /// </summary>
        private DecibelValueDeviceParameter lineGain;
        private GainRangeShiftAccumulator rangeShiftAccumulator = new GainRangeShiftAccumulator();

        public ComponentStreamBuilderType(DecibelValueDeviceParameter lineGain)
        {
            this.lineGain = lineGain;

            // Subscribes before any offsetter is set, so the first shift change already triggers a
            // range update.
            rangeShiftAccumulator.AccumulatedRangeShiftChanged += OnAccumulatedRangeShiftChanged;
        }

        public void CopyDatabaseAndClearCommand(IntParameter rangeOffsetter)
        {
            rangeShiftAccumulator.SetContinuousRangeOffsetter(rangeOffsetter);
        }

        /// <summary>
        /// Reconfigures min and max value range on LineGain, and applies the accumulated range shift.
        /// </summary>
        private void UpdateLineGainRange()
        {
            // The local copies mean a concurrent Dispose that nulls the fields cannot cause a null
            // dereference between the check and the use.
            DecibelValueDeviceParameter gain = lineGain;
            GainRangeShiftAccumulator accumulator = rangeShiftAccumulator;

            if (gain != null && accumulator != null)
            {
                LineGain.ConfigureLineGainRange(gain.Range, accumulator.AccumulatedRangeShift);
            }
        }

        /// <summary>
        /// This event handler is invoked when the accumulated value reported by the GainRangeShiftAccumulator has
        /// been altered. It calls the UpdateLineGainRange method.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">EventArgs describing the event.</param>
        private void OnAccumulatedRangeShiftChanged(object sender, EventArgs e)
        {
            UpdateLineGainRange();
        }

        protected override void Dispose(Boolean disposing)
        {
            try
            {
                if ( disposing )
                {
                    // The accumulator is disposed and the field cleared only once; a second
                    // Dispose skips it.
                    GainRangeShiftAccumulator accumulator = rangeShiftAccumulator;

                    if ( accumulator != null )
                    {
                        accumulator.Dispose();
                        rangeShiftAccumulator = null;
                    }
                    lineGain = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
