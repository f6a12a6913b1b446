/*
 * Drives a Dante device's switch parameter from the GPO states held by the base output driver. The
 * constructor takes the first SwitchDeviceParameter of the DeviceIO, or none. When the base class
 * calls UpdateHardware, the current States are logged and each non-null GPIO point is checked.
 * Only point number 1 maps to the single switch, which is requested on for Closed and off for any
 * other state.
 */
using System;
using System.Diagnostics;
using System.Linq;

using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;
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
    internal sealed class GpioOutputDriver : OutputDriverBase
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TempestDante.IODevice.Gpio.OutputDriver", SourceLevels.Information);

        private readonly SwitchDeviceParameter stateParameter;
        private readonly DeviceIO deviceIO;

        public GpioOutputDriver(DeviceIO deviceIo) : base(1)
        {
            deviceIO = deviceIo;
            stateParameter = deviceIo.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();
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

        protected override void UpdateHardware()
        {
            traceSource.TraceInformation(String.Format("Updating Dante device address '{0}' GPO states with {1}",
                DeviceIO.NetIO.Address, States));
            foreach (var gpio in States.GpioList.WhereNotNull())
            {
                //GPIO uses 1 base indexing
                var gpiIndex = gpio.Number - 1;

                // The range test admits only index 0, that is GPIO number 1; numbers such as 0 or
                // 2 give -1 or 1 and are skipped, as is every point when no switch parameter was
                // found.
                if (gpiIndex >= 0 && gpiIndex < 1 && StateParameter != null)
                {
                    StateParameter.RequestSet(gpio.Status == GpioPoint.State.Closed);
                }
            }
        }
    }
}
