/*
 * Binds a set of boolean device parameters to a device IO and reports their states through the
 * base class's ApplyStates. The constructor attaches the parameters to the device IO and
 * subscribes to each one's ValueUpdated event. Any single update rebuilds the state of every
 * parameter, so each ApplyStates call carries a complete snapshot.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.GpiIO;

namespace RouterCard
{
    internal sealed class GpiInputDriver : InputDriverBase
    {
        private readonly DeviceIO deviceIO;
        private readonly DeviceParameter<bool>[] gpioParameters;

        /// <summary>
        /// The base class is sized by the number of parameters, which fixes the GPIO count for this
        /// driver's lifetime.
        /// </summary>
        public GpiInputDriver(DeviceIO deviceIO, DeviceParameter<bool>[] gpioParameters)
            : base(gpioParameters.Length)
        {
            this.deviceIO = deviceIO;
            this.gpioParameters = gpioParameters;
            deviceIO.AttachParameters(gpioParameters.Cast<DeviceParameter>().ToArray());

            foreach (var gpioParameter in this.gpioParameters)
                gpioParameter.ValueUpdated += OnParameterValueUpdated;
        }
        public DeviceIO DeviceIO
        {
            get { return deviceIO; }
        }

        public override int Index
        {
            get { return DeviceIO.NetIO.Index; }
        }

        private void OnParameterValueUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            ApplyStates(BuildGpioCollection());
        }

        private GpioCollection BuildGpioCollection()
        {
            // Position decides numbering, so the parameter at array index 0 becomes Gpio 1 and
            // index 4 becomes Gpio 5; a true FormattedValue maps to On and false to Off.
            return new GpioCollection(gpioParameters.Select(x => x.FormattedValue ? Gpio.State.On : Gpio.State.Off)
                .Select((state, idx) => new Gpio(idx + 1, state)).ToList());
        }
    }    
}
