/*
 * Presents an array of boolean device parameters as numbered GPI inputs. The constructor registers
 * the parameters with the device and subscribes to each one's ValueUpdated event. Any single
 * update rebuilds a snapshot of every parameter and hands it to the base ApplyStates. Input
 * numbers start at 1 and follow the array order. Index is the device's NetIO index.
 */
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.GpioLib;

namespace RouterCard
{
    internal sealed class ParameterGpiInputDriver : InputDriverBase
    {
        private readonly DeviceIO device;
        private readonly DeviceParameter<bool>[] parameters;

        /// <summary>
        /// The base is sized by the parameter count, one input per parameter.
        /// </summary>
        public ParameterGpiInputDriver(DeviceIO device, DeviceParameter<bool>[] parameters)
            : base(parameters.Length)
        {
            this.device = device;
            this.parameters = parameters;

            var list = parameters
                .Cast<DeviceParameter>()
                .ToArray();

            device.AttachParameters(list);

            foreach (var parameter in this.parameters)
                parameter.ValueUpdated += OnParameterValueUpdated;
        }

        public DeviceIO Device
        {
            get { return device; }
        }

        public override int Index
        {
            get { return Device.NetIO.Index; }
        }

        private void OnParameterValueUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            // A change in one parameter still republishes every input state, not just the changed
            // one.
            ApplyStates(CreateGpioCollection());
        }

        private GpioCollection CreateGpioCollection()
        {
            // Each parameter maps to Gpio(arrayIndex + 1, state); for example, values [true,
            // false] give Gpio(1, On) and Gpio(2, Off).
            return new GpioCollection(parameters
                .Select(parameter => parameter.FormattedValue ? Gpio.State.On : Gpio.State.Off)
                .Select((state, index) => new Gpio(index + 1, state))
                .ToList());
        }
    }
}
