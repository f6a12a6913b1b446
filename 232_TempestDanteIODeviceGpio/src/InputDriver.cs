/*
 * Drives one Dante GPIO input as a single-pin routing source. It finds the input's switch
 * parameter. Each time that parameter's value updates, it logs the device address and States, then
 * applies a one-entry GPIO collection to the base class. The index it reports comes from the
 * input's network IO.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.GpiIO;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Control;

namespace TempestDante.IODevice.Gpio
{
    using PRIRORA.NetworkTypes.GpioLib;

    internal sealed class InputDriver : InputDriverBase
    {
        private static readonly SeverityTraceSource SeverityTraceSource =
            new SeverityTraceSource("TempestDante.IODevice.Gpio.InputDriver", SourceLevels.Information);

        private readonly SwitchDeviceParameter switchDeviceParameter;
        private readonly DeviceIO deviceIO;

        private SwitchDeviceParameter StateParameter
        {
            get { return switchDeviceParameter; }
        }

        public DeviceIO DeviceIO
        {
            get { return deviceIO; }
        }

        /// <summary>
        /// Passes 1 to the base, and the collection built below always holds exactly one GPIO,
        /// numbered 1.
        /// </summary>
        public InputDriver(DeviceIO deviceIO)
          : base(1)
        {
            this.deviceIO = deviceIO;

            // Only the first switch parameter is used. With none, no handler is attached and this
            // input never reports a change.
            switchDeviceParameter = deviceIO.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();

            if(StateParameter != null)
                StateParameter.ValueUpdated += DeviceParameterUpdated;
        }

        public override int Index
        {
            get { return DeviceIO.NetIO.Index; }
        }

        private void DeviceParameterUpdated(object sender, EventArgs e)
        {
            // States is read for the trace before ApplyStates is called with the new collection.
            SeverityTraceSource.TraceInformation("Received GPI Input data from Dante device address '{0}' {1}",
                                                 NetManager.Instance.Domains.Lookup(DeviceIO.NetIO.Address), States);

            ApplyStates(GetGpioCollection());
        }

        /// <summary>
        /// Maps the switch value to pin 1, so true gives On and false gives Off. StateParameter
        /// needs no null check here because this runs only from the handler attached when the
        /// parameter exists.
        /// </summary>
        private GpioCollection GetGpioCollection()
        {
            return new GpioCollection(new Gpio(1,
                                               StateParameter.FormattedValue
                                                   ? Gpio.State.On
                                                   : Gpio.State.Off));
        }
    }
}
