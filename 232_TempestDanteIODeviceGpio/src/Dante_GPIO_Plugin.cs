/*
 * Connects the GPIO pins of Dante devices to the GPIO routing registry and streamer through MEF
 * exports. When a device is integrated, the builder finds the device's GPIO IO collection, wraps
 * it in a port driver and registers it with the imported registry. The provider only exposes the
 * imported GPI signal streamer. Each input or output driver handles a single pin tied to the first
 * switch parameter of its device: the input side reports switch changes as pin states, and the
 * output side turns incoming pin-1 states into switch set requests.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.Streams;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Gpio;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;
using PRIRORA.UtilsLib;
using Domain = PRIRORA.SolraLor.Domains.Domain;

namespace TempestDante.IODevice.Gpio
{
    using Gpio = PRIRORA.NetworkTypes.GpioLib.Gpio;

    #region import export stuff (DeviceModel)
    [Export(typeof (DeviceComponentBuilder))]
    internal sealed class GpioComponentBuilder : DeviceComponentBuilder
    {
        private readonly GpiIORegistry gpiRegistry;

        [ImportingConstructor]
        private GpioComponentBuilder(GpiIORegistry registry)
        {
            gpiRegistry = registry;
        }

        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            // The base handling runs first, before any GPIO registration for the device.
            base.HandleDeviceIntegrated(danteDeviceDriver);

            var gpioIO = danteDeviceDriver.GetDeviceIOCollection(SubHostId.Gpio);
            // A null collection means the device has no GPIO sub-host, so nothing is registered.
            if (gpioIO != null)
                new GpioPortDriver(gpioIO).RegisterRoutableIO(gpiRegistry);
        }
    }
    #endregion
    #region GPIO Routes Now
    [Export(typeof (IProvidesDanteDeviceSignalStreamer))]
    internal sealed class GpioSignalStreamerProvider : IProvidesDanteDeviceSignalStreamer
    {
        private IStreamsSignalTypes signalStreamer;

        [ImportingConstructor]
        private GpioSignalStreamerProvider(GpiSignalStreamer streamer)
        {
            SignalStreamer = streamer;
        }

        public IStreamsSignalTypes SignalStreamer
        {
            get { return signalStreamer; }
            private set { signalStreamer = value; }
        }
    }
    #endregion

    #region Storm IO Stuff
    internal sealed class GpioInputDriver : InputDriverBase
    {
        private readonly DeviceIO deviceIO;
        private readonly SwitchDeviceParameter switchParameter;

        /// <summary>
        /// The base is sized for one pin. Only the first switch parameter is used, and if there is
        /// none, no handler is attached and this input never reports a state.
        /// </summary>
        public GpioInputDriver(DeviceIO device) : base(1)
        {
            deviceIO = device;

            switchParameter =
                device.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();

            if (switchParameter != null)
                switchParameter.ValueUpdated += OnSwitchValueUpdated;
        }

        public DeviceIO Device
        {
            get { return deviceIO; }
        }

        public override int Index
        {
            // The device's NetIO must be a Domain, or the cast throws an InvalidCastException.
            get { return ((Domain)Device.NetIO).Index; }
        }

        private void OnSwitchValueUpdated(object sender, EventArgs e)
        {
            // Each switch update rebuilds the whole one-pin state and applies it.
            ApplyStates(CreateStates());
        }

        private GpioCollection CreateStates()
        {
            // Pin 1 is reported High when the switch value is true and Low when it is false.
            return new GpioCollection(new[]
                                          {
                                              new Gpio(1,
                                                       switchParameter.FormattedValue
                                                           ? Gpio.State.High
                                                           : Gpio.State.Low),
                                          });
        }
    }

    internal sealed class GpioOutputDriver : OutputDriverBase
    {
        private readonly DeviceIO deviceIO;
        private readonly SwitchDeviceParameter switchParameter;

        public GpioOutputDriver(DeviceIO device) : base(1)
        {
            deviceIO = device;
            switchParameter =
                device.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();
        }

        public DeviceIO Device
        {
            get { return deviceIO; }
        }

        public override int Index
        {
            get { return ((Domain)Device.NetIO).Index; }
        }

        protected override void UpdateHardware()
        {
            int num;
            foreach (
                Gpio gpio in States.GpioList.WhereNotNull())
            {
                // Pin numbers are 1-based, so only pin 1 maps to index 0 and passes the range
                // check. For example, pin 2 gives 1, which is rejected.
                num = gpio.Number - 1;
                // Each pin-1 entry requests the switch set, and null entries are skipped
                // beforehand.
                if (num >= 0 && num < 1 && switchParameter != null)
                    switchParameter.RequestSet(gpio.Status == Gpio.State.High);
            }
        }
    }
    #endregion
}
