/*
 * Connects arrays of boolean device parameters on a DeviceIO to GPIO state collections in both
 * directions. The input driver listens to each parameter and, on any change, builds a snapshot of
 * all GPIOs and passes it to ApplyStates. The output driver reads its States and asks each
 * matching parameter to take that value. Both attach their parameters to the device in the
 * constructor and take their Index from the device's NetIO.
 */
using System;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;

namespace RouterCard
{
    // gpio input driver
    internal sealed class GpioInputDriver : InputDriverBase
    {
        private readonly DeviceIO _deviceIO;
        private readonly DeviceParameter<bool>[] _parameters;

        public GpioInputDriver(DeviceIO deviceIO, DeviceParameter<bool>[] parameters)
            : base(parameters.Length)
        {
            _deviceIO = deviceIO;
            _parameters = parameters;
            deviceIO.AttachParameters(parameters.Cast<DeviceParameter>().ToArray());
            foreach (var parameter in _parameters)
            {
                // A change to any single parameter rebuilds the whole collection, not just the
                // GPIO that changed.
                parameter.ValueUpdated += OnParameterValueUpdated;
            }
        }

        public DeviceIO DeviceIO
        {
            get { return _deviceIO; }
        }

        public override int Index
        {
            get { return DeviceIO.NetIO.Index; }
        }

        // gpio input has been updated; build new gpio collection and apply it
        private void OnParameterValueUpdated(object deviceIO, ParameterValueEventArgs<bool> args)
        {
            ApplyStates(BuildGpioCollection());
        }

        private GpioCollection BuildGpioCollection()
        {
            // GPIO numbers are array positions plus one, so parameters [true, false] give Gpio 1
            // High and Gpio 2 Low.
            return new GpioCollection(_parameters
                .Select(param => param.FormattedValue ? Gpio.State.High : Gpio.State.Low)
                .Select((state, i) => new Gpio(i + 1, state))
                .ToList());
        }
    }

    // gpio output driver
    internal sealed class GpioOutputDriver : OutputDriverBase
    {
        private readonly DeviceIO _deviceIO;
        private readonly DeviceParameter<bool>[] _parameters;

        public GpioOutputDriver(DeviceIO deviceIO, DeviceParameter<bool>[] parameters)
            : base(parameters.Length)
        {
            _deviceIO = deviceIO;
            _parameters = parameters;
            deviceIO.AttachParameters(parameters.Cast<DeviceParameter>().ToArray());
        }

        public DeviceIO DeviceIO
        {
            get { return _deviceIO; }
        }

        public override int Index
        {
            get { return DeviceIO.NetIO.Index; }
        }

        protected override void UpdateHardware()
        {
            // copy target states to device
            foreach (var gpio in States.GpioList.WhereNotNull())
            {
                // Turns the 1-based GPIO number into an array index, so number 3 maps to index 2.
                // Number 0, or any number past the array, is skipped.
                var n = gpio.Number - 1;
                if (n >= 0 && n < _parameters.Length)
                {
                    // Any status other than High requests false.
                    _parameters[n].RequestSet(gpio.Status == Gpio.State.High);
                }
            }
        }
    }
}
