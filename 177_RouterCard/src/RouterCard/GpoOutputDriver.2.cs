/*
 * Pushes the driver's current GPIO states out to boolean device parameters. The constructor
 * attaches the parameters to the device. UpdateHardware then maps GPIO number n onto parameter n-1
 * and requests On as true and any other status as false.
 */
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;

namespace RouterCard
{
    internal sealed class GpoOutputDriver : OutputDriverBase
    {
        private readonly DeviceIO deviceIO;

        private readonly DeviceParameter<bool>[] parameters;

        #region Constructors

        public GpoOutputDriver(DeviceIO device, DeviceParameter<bool>[] outputParameters)
            : base(outputParameters.Length)
        {
            deviceIO = device;
            parameters = outputParameters;
            device.AttachParameters(outputParameters.Cast<DeviceParameter>().ToArray());
        }

        public DeviceIO DeviceIO { get { return deviceIO; } }

        #endregion Constructors

        #region Properties

        public override int Index { get { return DeviceIO.NetIO.Index; } }

        #endregion Properties

        #region Methods

        protected override void UpdateHardware()
        {
            // Null entries in the state list are skipped by WhereNotNull.
            foreach (var gpio in this.States.GpioList.WhereNotNull())
            {
                int index = gpio.Number - 1;

                // Numbers outside 1 to Length are ignored, for example with four parameters a Gpio
                // numbered 0 or 5 sets nothing.
                if (index >= 0 && index < parameters.Length)
                {
                    parameters[index].RequestSet(gpio.Status == Gpio.State.On);
                }
            }
        }

        #endregion Methods
    }
}
