using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;
using System.Linq;

namespace RouterCard
{
    /// <summary>
    /// The GPO output module for the Router Card.
    /// </summary>
    internal sealed class GpoOutputDriver : OutputDriverBase
    {
        /// <summary>
        /// Its Domain index is what Index reports.
        /// </summary>
        private readonly DeviceIO deviceIO;
        private readonly DeviceParameter<bool>[] parameters;

        /// <summary>
        /// Create a new instance of <see cref="GpoOutputDriver"/>.
        /// </summary>
        public GpoOutputDriver(DeviceIO deviceIO, DeviceParameter<bool>[] parameters) : base(parameters.Length)
        {
            // Array order fixes the output mapping: parameters[0] serves GPO 1.
            this.deviceIO = deviceIO;
            this.parameters = parameters;

            // No ValueUpdated handler is added here; outputs only send requests and never read
            // remote values back.
            deviceIO.AttachParameters(parameters.Cast<DeviceParameter>().ToArray());
        }

        /// <summary>
        /// The <see cref="DeviceIO"/> that this driver is based on.
        /// </summary>
        public DeviceIO Device => this.deviceIO;

        /// <inheritdoc/>
        public override int Index => ((Domain)Device.NetIO).Index;

        /// <inheritdoc/>
        protected override void UpdateHardware()
        {
            // States have been updated, build new parameter values from them
            foreach (var state in this.States.GpioList.WhereNotNull())
            {
                // Map the GPI/O number, starting at 1, to an index for the parameter array
                var index = state.Number - 1;

                // Numbers below 1 or above the parameter count are ignored: with 8 parameters, GPO
                // 0 and GPO 9 send nothing.
                if (index < 0 || index >= parameters.Length)
                {
                    // Skip invalid number, it's not something we are handling
                    continue;
                }

                // Set the parameter value
                this.parameters[index].RequestSet(state.Status == Gpio.State.High);
            }
        }
    }
}
