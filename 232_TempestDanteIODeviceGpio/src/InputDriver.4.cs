/*
 * Turns a Dante device's switch parameter into a single GPI input state. Each time the parameter's
 * value updates, the driver logs the device's domain address with the current States. It then
 * builds a one-entry GpioCollection numbered 1 from the switch's formatted value and passes it to
 * the base class through ApplyStates.
 */
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using PRIRORA.GpiIO;
using System.Linq;


namespace TempestDante.IODevice.Gpio
{
    internal sealed class InputDriver : InputDriverBase
    {
        private readonly SwitchDeviceParameter stateParameter;
        private readonly DeviceIO deviceIO;

        /// <summary>
        /// The base is given a count of 1, matching the one GPI numbered 1 that this driver
        /// reports. Only the first switch parameter is used; if there is none, no handler is
        /// attached and the input never updates.
        /// </summary>
        public InputDriver(DeviceIO deviceIO) : base(1)
        {
            this.deviceIO = deviceIO;
            stateParameter = deviceIO.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();
            if (StateParameter != null)
            {
                StateParameter.ValueUpdated += HandleStateValueUpdated;
            }
        }

        #region Private Variables

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TempestDante.IODevice.Gpio.InputDriver", SourceLevels.Information);

        #endregion

        #region Private Properties

        private SwitchDeviceParameter StateParameter
        {
            get { return stateParameter; }
        }

        #endregion

        #region Public Properties

        public DeviceIO DeviceIO
        {
            get { return deviceIO; }
        }

        /// <summary>
        /// The index comes from the underlying network IO, so it follows the device's own
        /// numbering.
        /// </summary>
        public override int Index
        {
            get { return DeviceIO.NetIO.Index; }
        }

        #endregion

        #region Private Methods

        private void HandleStateValueUpdated(object sender, EventArgs e)
        {
            trace.TraceInformation(string.Format("Received GPI Input data from Dante device address '{0}' {1}", NetManager.Instance.Domains.Lookup(DeviceIO.NetIO.Address), States));

            ApplyStates(CreateGpioCollection());
        }

        private GpioCollection CreateGpioCollection()
        {
            // A true formatted value maps to State.ON and false maps to State.OFF.
            return new GpioCollection(new PRIRORA.NetworkTypes.GpioLib.Gpio(1, StateParameter.FormattedValue ? PRIRORA.NetworkTypes.GpioLib.Gpio.State.ON : PRIRORA.NetworkTypes.GpioLib.Gpio.State.OFF));
        }

        #endregion
    }
}
