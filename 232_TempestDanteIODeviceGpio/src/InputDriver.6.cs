/*
 * Turns changes of a Dante device's switch parameter into GPI input states. The constructor picks
 * the first switch parameter of the device IO and subscribes to its updates. Each update logs the
 * states and feeds a one-entry GPIO collection into the base class through ApplyStates.
 */
using System;
using System.Diagnostics;
using System.Linq;

using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;

using PRIRORA.TempestDante.IODevice.Control;

namespace TempestDante.IODevice.Gpio
{
    internal sealed class InputDriver : InputDriverBase
    {
        public InputDriver(DeviceIO deviceIO)
            : base(1)
        {
		    this.deviceIO = deviceIO;
		    stateParameter = deviceIO.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();

            // Without a switch parameter nothing is subscribed, so the handler and
            // CreateGpioCollection never run with a null parameter.
            if(StateParameter != null) StateParameter.ValueUpdated += HandleStateValueUpdated;
        }

        private SwitchDeviceParameter StateParameter
		{
			get { return stateParameter; }
		}
        private readonly SwitchDeviceParameter stateParameter;

		public DeviceIO DeviceIO
		{
			get { return deviceIO; }
		}
        private readonly DeviceIO deviceIO;
        
        public override int Index
        {
            get { return DeviceIO.NetIO.Index; }
        }

        private void HandleStateValueUpdated(object sender, EventArgs e)
        {
            // Logs States as it stands before the new collection is applied.
            Trace.TraceInformation(string.Format("Received GPI Input data from Dante device address '{0}' {1}", DeviceIO.NetIO.Address, States));

            ApplyStates(CreateGpioCollection());
        }

        private GpioCollection CreateGpioCollection()
        {
            // Always holds one entry numbered 1: a true formatted value maps to On and false to
            // Off, so a switch reading true yields GPIO 1 On.
            GpioCollection collection = new GpioCollection(
                new PRIRORA.NetworkTypes.GpioLib.Gpio(
                    1,
                    StateParameter.FormattedValue ? PRIRORA.NetworkTypes.GpioLib.Gpio.State.On : PRIRORA.NetworkTypes.GpioLib.Gpio.State.Off
                )
           );

		    return collection;
        }
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("TempestDante.IODevice.Gpio.InputDriver",
                                                                                               SourceLevels.Information);
    }
}
