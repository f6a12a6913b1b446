/*
 * Drives a Dante device's single GPO output from GPIO states. The constructor finds the first
 * SwitchDeviceParameter of the DeviceIO. The UpdateHardware override logs the target address and
 * States. It then maps each non-null Gpio's Number to an index and requests the switch be set to
 * true for Set and to false for any other state.
 */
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
    internal sealed class OutputDriver : OutputDriverBase
    {
        private readonly DeviceIO deviceIO;
        private readonly SwitchDeviceParameter stateParameter;
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("TempestDante.IODevice.Gpio.OutputDriver", SourceLevels.Information);

        public OutputDriver(DeviceIO deviceIO)
            : base(1)
        {
            this.deviceIO = deviceIO;
            stateParameter = deviceIO.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();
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

        #region Overrides

        protected override void UpdateHardware()
        {
            traceSource.TraceInformation(string.Format("Updating Dante device address '{0}' GPO states with {1}", NetManager.Instance.Domains.Lookup(DeviceIO.NetIO.Address), States));

            foreach (PRIRORA.NetworkTypes.GpioLib.Gpio gpio in States.GpioList.WhereNotNull())
            {
                // Gpio numbers are 1-based: number 1 gives index 0, the only accepted one, while
                // number 2 gives index 1 and is skipped.
                int gpioIndex = gpio.Number - 1;

                // The upper bound of 1 matches base(1). A missing switch parameter turns every
                // entry into a no-op.
                if (gpioIndex >= 0 && gpioIndex < 1 && StateParameter != null)
                {
                    StateParameter.RequestSet(gpio.Status == PRIRORA.NetworkTypes.GpioLib.Gpio.State.Set);
                }
            }
        }

        #endregion
    }
}
