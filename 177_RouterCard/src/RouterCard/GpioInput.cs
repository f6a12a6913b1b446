/*
 * Two drivers map a DeviceIO's boolean parameters onto one-based numbered GPIO states. The input
 * driver attaches its parameters to the device, subscribes to each one's ValueUpdated event, and
 * on any change rebuilds the whole state collection and hands it to ApplyStates. The output driver
 * attaches its parameters the same way and, in UpdateHardware, asks each parameter to take the
 * level of the GPIO with the matching number in States.
 */
namespace RouterCard {
    using System;
    using PRIRORA.GpiIO;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes.GpioLib;
    using PRIRORA.UtilsLib;
    using System.Linq;

    internal sealed class GpioInputDriver : InputDriverBase {
        private readonly DeviceIO deviceIO;
        private readonly DeviceParameter<bool>[] parameters;

        /// <summary>
        /// The base is sized by the parameter count, one GPIO per parameter.
        /// </summary>
        public GpioInputDriver(DeviceIO deviceIO, DeviceParameter<bool>[] parameters) : base(parameters.Length) {
            this.deviceIO = deviceIO;
            this.parameters = parameters;
            deviceIO.AttachParameters(parameters.Cast<DeviceParameter>().ToArray());

            foreach (DeviceParameter<bool> p in this.parameters) {
                p.ValueUpdated += this.OnParameterValueUpdated;
            }
        }

        public DeviceIO DeviceIO => this.deviceIO;
        
        /// <inheritdoc />
        public override int Index => this.DeviceIO.NetIO.Index;

        private void OnParameterValueUpdated(object sender, ParameterValueEventArgs<bool> e) {
            this.ApplyStates(this.BuildStates());
        }

        private GpioCollection BuildStates() {
            // Array position sets the GPIO number: parameters whose FormattedValue reads true,
            // false give Gpio(1, High) and Gpio(2, Low).
            return new GpioCollection(this.parameters.Select((DeviceParameter<bool> parameter) => parameter.FormattedValue ? Gpio.State.High : Gpio.State.Low).Select((Gpio.State state, int index) => new Gpio(index + 1, state)).ToList());
        }
    }

    internal sealed class GpioOutputDriver : OutputDriverBase {
        private readonly DeviceIO deviceIO;
        private readonly DeviceParameter<bool>[] parameters;

        public GpioOutputDriver(DeviceIO deviceIO, DeviceParameter<bool>[] parameters) : base(parameters.Length) {
            this.deviceIO = deviceIO;
            this.parameters = parameters;

            deviceIO.AttachParameters(parameters.Cast<DeviceParameter>().ToArray());
        }

        public DeviceIO DeviceIO => this.deviceIO;

        /// <inheritdoc />
        public override int Index => this.DeviceIO.NetIO.Index;

        /// <inheritdoc />
        protected override void UpdateHardware() {
            foreach (Gpio gpio in this.States.GpioList.WhereNotNull()) {
                int index = gpio.Number - 1;

                // GPIO numbers outside 1 to parameters.Length, such as 0, are skipped instead of
                // indexing past the array.
                if (index >= 0 && index < this.parameters.Length) {
                    this.parameters[index].RequestSet(gpio.Status == Gpio.State.High);
                }
            }
        }
    }
}
