/*
 * Turns a Dante device's single GPI input into GPIO state updates. The constructor picks the first
 * SwitchDeviceParameter of the DeviceIO and subscribes to its ValueUpdated event. On each update
 * the handler logs the looked-up device address with the current States. It then builds a
 * one-entry GpioCollection from the switch value and passes it to the base class's ApplyStates.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice.Control;

namespace TempestDante.IODevice.Gpio
{
    internal sealed class InputDriver : InputDriverBase
    {
        private readonly DeviceIO deviceIO;
        private readonly SwitchDeviceParameter stateParameter;
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TempestDante.IODevice.Gpio.InputDriver", SourceLevels.Information);

        public InputDriver(DeviceIO deviceIO)
            : base(1)
        {
            this.deviceIO = deviceIO;
            stateParameter = deviceIO.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();

            // With no switch parameter nothing is subscribed, so the input never reports changes.
            // CreateGpioCollection is reached only from that handler, which is why it can use
            // StateParameter without a null check.
            if (StateParameter != null)
            {
                StateParameter.ValueUpdated += HandleStateValueUpdated;
            }
        }

        private SwitchDeviceParameter StateParameter
        {
            get
            {
                return stateParameter;
            }
        }

        public DeviceIO DeviceIO
        {
            get
            {
                return deviceIO;
            }
        }

        public override int Index
        {
            get
            {
                return DeviceIO.NetIO.Index;
            }
        }

        private void HandleStateValueUpdated(object sender, EventArgs e)
        {
            // States is read before ApplyStates runs, so the message shows the value held before
            // this update.
            traceSource.TraceInformation(string.Format("Received GPI Input data from Dante device address '{0}' {1}", NetManager.Instance.Domains.Lookup(DeviceIO.NetIO.Address), States));

            ApplyStates(CreateGpioCollection());
        }

        private GpioCollection CreateGpioCollection()
        {
            // The single entry is always GPIO number 1, matching base(1). A FormattedValue of true
            // becomes Set and false becomes Reset.
            return new GpioCollection(new PRIRORA.NetworkTypes.GpioLib.Gpio(1, StateParameter.FormattedValue
                                                                                           ? PRIRORA.NetworkTypes.GpioLib.Gpio.State.Set
                                                                                           : PRIRORA.NetworkTypes.GpioLib.Gpio.State.Reset));
        }
    }
}
