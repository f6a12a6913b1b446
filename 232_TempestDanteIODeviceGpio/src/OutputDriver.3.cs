/*
 * Drives a single GPO on a Dante device. When the base class calls UpdateHardware, the driver logs
 * the device's domain address with the States to send. It then writes each non-null GPIO numbered
 * 1 to the device's first switch parameter as a set request.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using PRIRORA.GpiIO;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using System.Linq;


namespace TempestDante.IODevice.Gpio
{
    internal sealed class OutputDriver : OutputDriverBase
    {
        private readonly SwitchDeviceParameter stateParameter;
        private readonly DeviceIO deviceIO;

        /// <summary>
        /// The base count of 1 matches the one output this driver can set; if the IO has no switch
        /// parameter, updates are still logged but nothing is written.
        /// </summary>
        public OutputDriver(DeviceIO deviceIO)
            : base(1)
        {
            this.deviceIO = deviceIO;
            stateParameter = deviceIO.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();
        }

        #region Private Variables

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TempestDante.IODevice.Gpio.OutputDriver", SourceLevels.Information);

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

        public override int Index
        {
            get { return DeviceIO.NetIO.Index; }
        }

        #endregion

        #region Protected Methods

        protected override void UpdateHardware()
        {
            trace.TraceInformation(string.Format("Updating Dante device address '{0}' GPO states with {1}", NetManager.Instance.Domains.Lookup(DeviceIO.NetIO.Address), States));

            foreach (var gpio in States.GpioList.WhereNotNull())
            {
                // GPIO numbers are 1-based, so number 1 gives index 0, the only one accepted.
                // Number 2 gives 1 and is ignored, as are 0 and negative numbers.
                var outNum = gpio.Number - 1;
                if (outNum >= 0 && outNum < 1 && StateParameter != null)
                {
                    // ON requests true and any other status requests false; if several entries are
                    // numbered 1, each is requested in list order.
                    StateParameter.RequestSet(gpio.Status == PRIRORA.NetworkTypes.GpioLib.Gpio.State.ON);
                }
            }
        }
        #endregion
    }
}
