/*
 * Drives an array of boolean device parameters from GPO output states. The constructor only
 * registers the parameters with the device. UpdateHardware walks the non-null entries of the base
 * States and maps each GPIO number to a parameter position. It then requests that parameter be set
 * true for On and false otherwise.
 */
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;

namespace RouterCard
{
    internal sealed class ParameterGpoOutputDriver : OutputDriverBase
    {
        private readonly DeviceIO device;
        private readonly DeviceParameter<bool>[] parameters;

        public ParameterGpoOutputDriver(DeviceIO device, DeviceParameter<bool>[] parameters)
            : base(parameters.Length)
        {
            this.device = device;
            this.parameters = parameters;

            var list = parameters
                .Cast<DeviceParameter>()
                .ToArray();

            device.AttachParameters(list);
        }

        public DeviceIO Device
        {
            get { return device; }
        }

        public override int Index
        {
            get { return Device.NetIO.Index; }
        }

        protected override void UpdateHardware()
        {
            foreach (var gpio in States.GpioList.WhereNotNull())
            {
                // GPIO numbers are 1-based, so number 1 addresses parameters[0].
                var index = gpio.Number - 1;

                // Numbers outside 1 to parameters.Length are skipped silently; with three
                // parameters, numbers 0 and 4 change nothing.
                if (index >= 0 && index < parameters.Length)
                    parameters[index].RequestSet(gpio.Status == Gpio.State.On);
            }
        }
    }
}
