/*
 * Turns a Dante device's switch parameter into GPI input state. The constructor takes the first
 * SwitchDeviceParameter of the DeviceIO and subscribes to its ValueUpdated event. Each update logs
 * the current States, builds a one-point GpioCollection from the switch value and hands it to the
 * base driver's ApplyStates. If the device has no switch parameter, nothing is subscribed and the
 * driver reports no changes.
 */
using System;
using System.Diagnostics;
using System.Linq;

using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.Severity;

using GpioPoint = PRIRORA.NetworkTypes.GpioLib.Gpio;


namespace TempestDante.IODevice.Gpio
{
    /// <summary>
    /// Implements a Dante GPIO port driver.
    /// </summary>
    internal sealed class GpioInputDriver : InputDriverBase
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TempestDante.IODevice.Gpio.InputDriver", SourceLevels.Information);

        private readonly SwitchDeviceParameter stateParameter;
        private readonly DeviceIO deviceIO;

        public GpioInputDriver(DeviceIO deviceIo) : base(1)
        {
            deviceIO = deviceIo;
            stateParameter = deviceIo.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();
            // Subscribing only when a switch parameter exists is what lets CreateGpioCollection
            // use StateParameter without a null check.
            if (StateParameter != null)
                StateParameter.ValueUpdated += HandleStateParameterValueUpdated;
        }

        private SwitchDeviceParameter StateParameter
        {
            get { return stateParameter; }
        }

        public DeviceIO DeviceIO
        {
            get { return deviceIO; }
        }

        public override int Index
        {
            get { return DeviceIO.NetIO.Index; }
        }

        private void HandleStateParameterValueUpdated(object sender, EventArgs e)
        {
            traceSource.TraceInformation(String.Format("Received GPI Input data from Dante device address '{0}' {1}",
                DeviceIO.NetIO.Address, States));
            ApplyStates(CreateGpioCollection());
        }

        private GpioCollection CreateGpioCollection()
        {
            // A switch value of true yields GPIO 1 in state Closed; false yields GPIO 1 in state
            // Open.
            var gpios = new GpioCollection(new GpioPoint(1,
                StateParameter.FormattedValue ? GpioPoint.State.Closed : GpioPoint.State.Open));

            return gpios;
        }
    }
}
