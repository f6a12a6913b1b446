/*
 * Exposes a set of boolean device parameters as numbered GPIO inputs. The constructor attaches the
 * parameters to the device and subscribes to each one's ValueUpdated event. Any update rebuilds a
 * snapshot of every parameter and passes it to the base class's ApplyStates, with GPIO numbers
 * taken from array position starting at 1.
 */
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;
using static PRIRORA.NetworkTypes.GpioLib.Gpio;

namespace RouterCard
{
    internal sealed class GpiInputDriver : InputDriverBase
    {
        private readonly DeviceIO deviceIO;

        private readonly DeviceParameter<bool>[] parameters;

        #region Constructors

        public GpiInputDriver(DeviceIO device, DeviceParameter<bool>[] inputParameters)
            : base(inputParameters.Length)
        {
            deviceIO = device;
            parameters = inputParameters;
            device.AttachParameters(inputParameters.Cast<DeviceParameter>().ToArray());

            foreach (var parameter in parameters)
            {
                // Every parameter shares one handler, so a change to any single input republishes
                // the full state set, not just the changed entry.
                parameter.ValueUpdated += OnParameterValueUpdated;
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The driver index comes from the device's NetIO, not from anything stored here.
        /// </summary>
        public override int Index { get { return DeviceIO.NetIO.Index; } }

        public DeviceIO DeviceIO { get { return deviceIO; } }

        #endregion Properties

        #region Methods

        private void OnParameterValueUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            ApplyStates(BuildGpioCollection());
        }

        private GpioCollection BuildGpioCollection()
        {
            // Position in the array becomes the 1-based GPIO number, for example values [true,
            // false] give Gpio(1, On) and Gpio(2, Off).
            return new GpioCollection(parameters.Select(parameter => parameter.FormattedValue ? State.On : State.Off).Select((state, index) => new Gpio(index + 1, state)).ToList());
        }

        #endregion Methods
    }
}
