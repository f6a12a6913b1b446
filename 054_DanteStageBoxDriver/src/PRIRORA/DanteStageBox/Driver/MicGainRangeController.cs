/*
 * Keeps a gain parameter's range in step with range shifts and auto-pad. An accumulator sums range
 * shifts, including the -20 dB shift attached for the range-shift switch, and raises an event on
 * change. Each change makes UpdateGainRange reconfigure the gain parameter's mic range from the
 * current auto-pad state and accumulated shift. ApplyAutoPadState suspends switch-driven shifting
 * while auto-pad is on, then recomputes the range. Dispose releases the accumulator and drops the
 * gain and auto-pad references, after which range updates do nothing.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor;
using System;

namespace PRIRORA.DanteStageBox.Driver
{
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.SolraLor.Parameters;
    
    internal sealed class MicGainRangeController : HardwareObject
    {
        #region Construction/destruction

        public MicGainRangeController(DecibelValueDeviceParameter gainParameter,
            SwitchDeviceParameter rangeShiftSwitch)
        {
            this.gainParameter = gainParameter;
            rangeShiftAccumulator.AccumulatedRangeShiftChanged += OnAccumulatedRangeShiftChanged;
            // The direct cast throws InvalidCastException if the switch's network parameter is not
            // a BoolParameter.
            rangeShiftAccumulator.AttachSwitchedRangeShifter((BoolParameter)rangeShiftSwitch.NetParameter, -20f);
        }
        /// <summary>
        /// False when there is no auto-pad parameter, when its value cannot be read, or when it
        /// reads false.
        /// </summary>
        private bool IsAutoPadEnabled => autoPadEnable != null && autoPadEnable.GetValue(out bool result) && result;        

        private DecibelValueDeviceParameter gainParameter;

        private BoolParameter autoPadEnable;

        #endregion

        #region Functionality

        private void ApplyAutoPadState()
        {
            // While auto-pad is on, the switch no longer shifts the range. The range is then
            // recomputed with the new state.
            rangeShiftAccumulator.SwitchedRangeShiftingIsSuspended = IsAutoPadEnabled;
            UpdateGainRange();
        }

        private void UpdateGainRange()
        {
            // The null-conditional makes this a no-op once Dispose has cleared the gain parameter.
            gainParameter?.Range.ConfigureMicGainRange(IsAutoPadEnabled,
                rangeShiftAccumulator.AccumulatedRangeShift);
        }

        private void OnAutoPadEnableUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            ApplyAutoPadState();
        }

        private void OnAccumulatedRangeShiftChanged(object sender, EventArgs e)
        {
            UpdateGainRange();
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so the accumulator already
        /// exists when the constructor subscribes to it.
        /// </summary>
        private GainRangeShiftAccumulator rangeShiftAccumulator = new GainRangeShiftAccumulator();


        #endregion

        #region Overrides of HardwareObject

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The null checks make a repeated Dispose harmless.
                    if (rangeShiftAccumulator != null)
                    {
                        rangeShiftAccumulator.Dispose();
                        rangeShiftAccumulator = null;
                    }

                    gainParameter = null;

                    if (autoPadEnable != null)
                    {
                        // Unsubscribes so the auto-pad parameter no longer holds a reference to
                        // this controller.
                        autoPadEnable.ValueUpdated -= OnAutoPadEnableUpdated;
                        autoPadEnable = null;
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
