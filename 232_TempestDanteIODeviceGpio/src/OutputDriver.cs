/*
 * Drives one Dante GPIO output as a single-pin routing destination. When the base class asks for a
 * hardware update, it logs the device address and the current States. It then asks the device's
 * switch parameter to take the On or Off value of each non-null GPIO entry. Unlike the input side,
 * it attaches no handler to parameter updates.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.GpiIO;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.Gpio
{
    using PRIRORA.NetworkTypes.GpioLib;

    internal sealed class OutputDriver : OutputDriverBase
    {
        private static readonly SeverityTraceSource SeverityTraceSource =
            new SeverityTraceSource("TempestDante.IODevice.Gpio.OutputDriver", SourceLevels.Information);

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

        public OutputDriver(DeviceIO deviceIO)
          : base(1)
        {
            this.deviceIO = deviceIO;

            // Only the first switch parameter is kept. If there is none, each update logs and then
            // skips every entry.
            switchDeviceParameter = deviceIO.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();
        }

        public override int Index
        {
            get { return DeviceIO.NetIO.Index; }
        }

        protected override void UpdateHardware()
        {
            SeverityTraceSource.TraceInformation("Updating Dante device address '{0}' GPO states with {1}",
                                                 NetManager.Instance.Domains.Lookup(DeviceIO.NetIO.Address),
                                                 States);

            foreach(var gpio in States.GpioList.WhereNotNull())
            {
                // GPIO numbers are 1-based, so number 1 gives index 0, while number 2 gives index
                // 1 and is skipped.
                var gpioIndex = gpio.Number - 1;
                // Any number other than 1 falls outside the single supported pin and is skipped, as is
                // any state when the device has no switch parameter.
                if(gpioIndex < 0 || gpioIndex >= 1 || StateParameter == null)
                    continue;
                // True is requested only for On, and any other status requests false. Several
                // entries numbered 1 are each requested in turn.
                StateParameter.RequestSet(gpio.Status == Gpio.State.On);
            }
        }
    }
}
