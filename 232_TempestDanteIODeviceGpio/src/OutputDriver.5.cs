/*
 * Pushes GPO states from the base class onto a Dante device's switch parameter whenever
 * UpdateHardware runs. Only one output is handled, through the first switch parameter found on the
 * device IO.
 */
using System.Diagnostics;
using System.Linq;

using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using PRIRORA.TempestDante.IODevice.Control;

namespace TempestDante.IODevice.Gpio
{
    internal sealed class OutputDriver : OutputDriverBase
    {
        public OutputDriver(DeviceIO deviceIO)
            : base(1)
        {
		    this.deviceIO = deviceIO;
		    stateParameter = deviceIO.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();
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

        protected override void UpdateHardware()
        {
            Trace.TraceInformation(string.Format("Updating Dante device address '{0}' GPO states with {1}", DeviceIO.NetIO.Address, States));

			foreach (PRIRORA.NetworkTypes.GpioLib.Gpio gpio in States.GpioList.WhereNotNull())
            {
                int v = (gpio.Number - 1); // make zero indexed.

                // Only GPIO number 1 passes: number 1 gives v 0 and is applied, number 2 gives v 1
                // and is skipped, and number 0 gives -1 and is skipped; with no switch parameter
                // every entry is skipped.
                if (v < 0 || v >= 1 || StateParameter == null)
                {
                    continue;
                }

                // On requests true and any other status requests false; several entries numbered 1
                // each issue a request in turn.
                StateParameter.RequestSet(gpio.Status == PRIRORA.NetworkTypes.GpioLib.Gpio.State.On);
            }
        }

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("TempestDante.IODevice.Gpio.OutputDriver",
                                                                                                SourceLevels.Information);
    }
}
