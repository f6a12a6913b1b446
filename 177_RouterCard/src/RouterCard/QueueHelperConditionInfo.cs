/*
 * Exposes a set of boolean device parameters as one GPI input, with one bit per parameter. The
 * constructor attaches the parameters to the device and subscribes to each one's updates. Any
 * single update rebuilds and applies the state of every bit, not just the one that changed.
 */
using System;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.Severity;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.SolraLor;
using PRIRORA.IODevice.Parameter;


namespace RouterCard
{
    /// <summary>
    /// Logical grouping of individual GPIO bits
    /// </summary>
    /// <remarks>
    /// GPI state driven by parameter processing
    /// </remarks>
    sealed class QueueHelperConditionInfo : InputDriverBase
    {
        readonly DeviceIO deviceIO;
        readonly DeviceParameter<bool>[] gpiParameters;

        public QueueHelperConditionInfo(DeviceIO deviceIO, DeviceParameter<bool>[] parameters)
            : base(parameters.Length)
        {
            this.deviceIO = deviceIO;
            gpiParameters = parameters;
            deviceIO.AttachParameters(parameters.Cast<DeviceParameter>().ToArray());
            foreach (DeviceParameter<bool> p in gpiParameters)
            {
                p.ValueUpdated += OnParameterValueUpdated;
            }
        }

        public DeviceIO SaveRegistry { get { return deviceIO; } }

        /// <summary>
        /// The index comes from the device's network IO rather than being stored here.
        /// </summary>
        public override int Index
        {
            get { return SaveRegistry.NetIO.Index; }
        }

        void OnParameterValueUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            ApplyStates(GetGpioStates());
        }

        /// <summary>
        /// Bits are numbered from 1 in parameter order, each taken from its parameter's
        /// FormattedValue; for example, parameters [true, false] give Gpio(1, On) and Gpio(2, Off).
        /// </summary>
        GpioCollection GetGpioStates()
        {
            return new GpioCollection(
                gpiParameters.Select(p => p.FormattedValue ? Gpio.State.On : Gpio.State.Off).Select((state, index) => new Gpio(index + 1, state)).ToList());
        }
    }
}
