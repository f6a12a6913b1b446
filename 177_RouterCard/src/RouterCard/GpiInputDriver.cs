using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.GpioLib;
using System.Linq;

namespace RouterCard
{
    /// <summary>
    /// The GPI input module for the Router Card.
    /// </summary>
    internal sealed class GpiInputDriver : InputDriverBase
    {
        /// <summary>
        /// Read through Device to report the domain index; the base class may not hold it.
        /// </summary>
        private readonly DeviceIO deviceIO;
        private readonly DeviceParameter<bool>[] parameters;

        /// <summary>
        /// Create a new instance of <see cref="GpiInputDriver"/>.
        /// </summary>
        public GpiInputDriver(DeviceIO deviceIO, DeviceParameter<bool>[] parameters) : base(parameters.Length)
        {
            // The same array is kept without copying, so its order fixes which GPI number each
            // parameter feeds.
            this.deviceIO = deviceIO;
            this.parameters = parameters;

            // Parameters are attached before subscribing, so updates only arrive for parameters
            // the device already owns.
            deviceIO.AttachParameters(parameters.Cast<DeviceParameter>().ToArray());

            foreach (var element in this.parameters)
            {
                element.ValueUpdated += this.OnParameterValueUpdated;
            }
        }

        /// <summary>
        /// The <see cref="DeviceIO"/> that this driver is based on.
        /// </summary>
        public DeviceIO Device => this.deviceIO;

        /// <inheritdoc/>
        public override int Index => ((Domain)Device.NetIO).Index;

        /// <summary>
        /// Any single change rebuilds every input state, not just the one that changed.
        /// </summary>
        private void OnParameterValueUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            // New parameter value received from the remote GPIO, update our state
            ApplyStates(this.BuildGpioCollection());
        }

        /// <summary>
        /// Position in the array gives the GPI number, starting at 1: parameters[0] becomes input
        /// 1, parameters[2] becomes input 3.
        /// </summary>
        private GpioCollection BuildGpioCollection()
        {
            // Convert the set of device parameters into a set of Gpio states to apply locally
            return new GpioCollection(this.parameters.Select(p => p.FormattedValue ? Gpio.State.High : Gpio.State.Low).Select((s, i) => new Gpio(i + 1, s)).ToList());
        }
    }
}
