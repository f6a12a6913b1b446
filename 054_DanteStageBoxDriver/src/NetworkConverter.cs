/*
 * Keeps a decibel gain parameter's range in step with a switched range shift. A
 * GainRangeShiftAccumulator is given the switch parameter as a -20 shifter. Whenever its
 * accumulated shift changes, ConfigureGainRange has MicGain reconfigure the gain range from the
 * current mode flag and that shift. Dispose releases the accumulator and drops the parameter
 * references.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.IODevice.Control;
using System;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class NetworkConverter : HardwareObject
    {
        private DecibelValueDeviceParameter gainParameter;
        private GainRangeShiftAccumulator rangeShiftAccumulator = new GainRangeShiftAccumulator();
        private BoolParameter modeParameter;

        public NetworkConverter(DecibelValueDeviceParameter gainParameter, SwitchDeviceParameter switchParameter)
        {
            this.gainParameter = gainParameter;
            rangeShiftAccumulator.AccumulatedRangeShiftChanged += this.OnAccumulatedRangeShiftChanged;
            // The handler is hooked up before the shifter is attached, so any shift change the
            // accumulator reports from then on reaches ConfigureGainRange.
            rangeShiftAccumulator.AttachSwitchedRangeShifter((BoolParameter)switchParameter.NetParameter, -20f);
        }

        private bool ModeEnabled
        {
            get
            {
                BoolParameter parameter = modeParameter;
                bool flag;
                // False when no mode parameter is set or its value cannot be read; only a readable
                // true value enables the mode.
                return (object)parameter != null && parameter.GetValue(out flag) && flag;
            }
        }

        private void UpdateMode()
        {
            // While the mode is enabled the accumulator's switched shifting is suspended, and the
            // range is reconfigured either way so it reflects the new mode.
            rangeShiftAccumulator.SwitchedRangeShiftingIsSuspended = ModeEnabled;
            ConfigureGainRange();
        }

        private void ConfigureGainRange()
        {
            DecibelValueDeviceParameter parameter = gainParameter;
            if ((object)parameter != null)
            {
                MicGain.ConfigureMicGainRange(parameter.Range, ModeEnabled, rangeShiftAccumulator.AccumulatedRangeShift);
            }
        }

        private void OnModeParameterUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            UpdateMode();
        }

        private void OnAccumulatedRangeShiftChanged(object sender, EventArgs e)
        {
            ConfigureGainRange();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Copied to a local and set to null after disposal, so a second Dispose call
                    // skips it.
                    GainRangeShiftAccumulator accumulator = rangeShiftAccumulator;
                    if ((object)accumulator != null)
                    {
                        accumulator.Dispose();
                        rangeShiftAccumulator = null;
                    }
                    gainParameter = null;
                    if ((object)modeParameter != null)
                    {
                        modeParameter.ValueUpdated -= this.OnModeParameterUpdated;
                        modeParameter = null;
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
