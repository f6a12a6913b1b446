/*
 * Bridges one-pin GPIO state and a device's first switch parameter in both directions. The input
 * driver subscribes to the switch's ValueUpdated event and, on each change, builds a one-entry
 * collection for pin 1 (High when the switch reads true) and passes it to ApplyStates. The output
 * driver does the reverse in UpdateHardware, turning pin 1 of the current States into a set
 * request on its switch. Both drivers report the network IO index as their own.
 */
using System;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.Gpio
{
    internal sealed class GpioInputDriver : InputDriverBase
    {
        private readonly DeviceIO deviceIO;
        private readonly SwitchDeviceParameter shortSwitch;

        public GpioInputDriver(DeviceIO deviceIO)
            : base(1)
        {
            this.deviceIO = deviceIO;
            shortSwitch = deviceIO.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();
            // With no switch parameter there is no subscription, so this driver never applies any
            // states.
            if (shortSwitch != null) shortSwitch.ValueUpdated += OnShortSwitchValueUpdated;
        }

        public DeviceIO DeviceIO
        {
            get { return deviceIO; }
        }

        public override int Index
        {
            get { return DeviceIO.NetIO.Index; }
        }

        private void OnShortSwitchValueUpdated(object sender, EventArgs e)
        {
            ApplyStates(GetGpioCollection());
        }

        private GpioCollection GetGpioCollection()
        {
            return new GpioCollection(new PRIRORA.NetworkTypes.GpioLib.Gpio(1, shortSwitch.FormattedValue ? PRIRORA.NetworkTypes.GpioLib.Gpio.State.High : PRIRORA.NetworkTypes.GpioLib.Gpio.State.Low));
        }
    }

    internal sealed class GpioOutputDriver : OutputDriverBase
    {
        private readonly DeviceIO deviceIO;
        private readonly SwitchDeviceParameter shortSwitch;

        public GpioOutputDriver(DeviceIO deviceIO)
            : base(1)
        {
            this.deviceIO = deviceIO;
            shortSwitch = deviceIO.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();
        }

        public DeviceIO DeviceIO
        {
            get { return deviceIO; }
        }

        public override int Index
        {
            get { return DeviceIO.NetIO.Index; }
        }

        protected override void UpdateHardware()
        {
            foreach (var gpio in States.GpioList.WhereNotNull())
            {
                var index = gpio.Number - 1;
                // Only pin 1 maps to the switch. Pin 1 gives index 0 and is used, while pin 2
                // gives index 1 and is skipped. Without a switch parameter, every pin is skipped.
                if (index < 0 || index >= 1 || shortSwitch == null) continue;

                shortSwitch.RequestSet((gpio.Status == PRIRORA.NetworkTypes.GpioLib.Gpio.State.High));
            }
        }
    }
}
