/*
 * Bridges a Dante device's GPIO to a switch device parameter. The provider exports the injected
 * GPI signal streamer through MEF. The input driver turns each switch change into a single GPIO
 * state and applies it. The output driver writes received GPIO states back to the switch. When a
 * device is integrated, the builder wraps the device's GPIO IO collection in a port driver and
 * registers it with the injected registry.
 */
namespace TempestDante.IODevice.Gpio
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.GpiIO;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes.GpioLib;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Gpio;
    using PRIRORA.TempestDante.IODevice.Routing.Streaming;
    using PRIRORA.UtilsLib;


    /// <summary>
    /// Exported under the interface type, so MEF consumers asking for a signal streamer provider
    /// get this class; MEF calls the private importing constructor.
    /// </summary>
    [Export(typeof(IProvidesDanteDeviceSignalStreamer))]
    internal sealed class GpioSignalStreamerProvider : IProvidesDanteDeviceSignalStreamer
    {
        #region Field
        private IStreamsSignalTypes signalStreamer;
        #endregion

        #region Factory Method
        [ImportingConstructor]
        private GpioSignalStreamerProvider(GpiSignalStreamer gpiSignalStreamer)
        {
            this.SignalStreamer = gpiSignalStreamer;
        }
        #endregion

        #region Properties
        public IStreamsSignalTypes SignalStreamer { get { return this.signalStreamer; } private set { this.signalStreamer = value; } }
        #endregion
    }

    /// <summary>
    /// Publishes the switch state as GPIO number 1, the single GPIO that the 1 passed to the base
    /// stands for.
    /// </summary>
    internal sealed class GpioInputDriver : InputDriverBase
    {
        #region Fields
        private readonly DeviceIO deviceIO;
        private readonly SwitchDeviceParameter switchParameter;
        #endregion

        #region Constructor
        public GpioInputDriver(DeviceIO deviceIO)
            : base(1)
        {
            this.deviceIO = deviceIO;
            // Only the first switch parameter is used; with none, nothing is subscribed and this
            // driver never produces states.
            this.switchParameter = deviceIO.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();

            if (this.switchParameter != null)
            {
                this.switchParameter.ValueUpdated += this.HandleSwitchValueUpdated;
            }
        }
        #endregion

        #region Properties
        public DeviceIO DeviceIO { get { return this.deviceIO; } }

        /// <summary>
        /// The index comes from the device IO's network IO, so it follows that IO rather than being
        /// fixed.
        /// </summary>
        public override int Index { get { return this.DeviceIO.NetIO.Index; } }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Each switch value change rebuilds the full state collection and applies it, so every
        /// update carries the current value, not a delta.
        /// </summary>
        private void HandleSwitchValueUpdated(object sender, EventArgs e)
        {
            this.ApplyStates(this.CreateGpioStates());
        }
        #endregion

        #region Service Methods
        private GpioCollection CreateGpioStates()
        {
            // Example: a switch whose FormattedValue is true yields Gpio(1, High); false yields
            // Gpio(1, Low).
            return new GpioCollection(new Gpio(1, this.switchParameter.FormattedValue ? Gpio.State.High : Gpio.State.Low));
        }
        #endregion
    }

    internal sealed class GpioOutputDriver : OutputDriverBase
    {
        #region Fields
        private readonly DeviceIO deviceIO;
        /// <summary>
        /// May be null when the device has no switch parameter, in which case every incoming state
        /// is ignored.
        /// </summary>
        private readonly SwitchDeviceParameter switchParameter;
        #endregion

        #region Constructor
        public GpioOutputDriver(DeviceIO deviceIO)
            : base(1)
        {
            this.deviceIO = deviceIO;
            this.switchParameter = deviceIO.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();
        }
        #endregion

        #region Properties
        public DeviceIO DeviceIO { get { return this.deviceIO; } }

        public override int Index { get { return this.DeviceIO.NetIO.Index; } }
        #endregion

        #region Service Methods
        protected override void UpdateHardware()
        {
            // Null entries in the state list are skipped before any GPIO number is read.
            foreach (Gpio gpio in this.States.GpioList.WhereNotNull())
            {
                // GPIO numbers are 1-based, and only index 0 passes the range check. Example:
                // number 1 gives index 0 and is applied; number 2 gives index 1 and is ignored.
                int index = gpio.Number - 1;
                if (index >= 0 && index < 1 && this.switchParameter != null)
                {
                    // High sets the switch on and Low sets it off; a null switch parameter is
                    // skipped, as in the input driver.
                    this.switchParameter.RequestSet(gpio.Status == Gpio.State.High);
                }
            }
        }
        #endregion
    }

    [Export(typeof(DeviceComponentBuilder))]
    internal sealed class GpioComponentBuilder : DeviceComponentBuilder
    {
        #region Field
        private readonly GpiIORegistry gpiIORegistry;
        #endregion

        #region Factory Method
        [ImportingConstructor]
        private GpioComponentBuilder(GpiIORegistry gpiIORegistry)
        {
            this.gpiIORegistry = gpiIORegistry;
        }
        #endregion

        #region Service Methods
        /// <summary>
        /// The base handler runs first; GPIO setup only follows for devices that return a GPIO
        /// collection.
        /// </summary>
        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceIntegrated(danteDeviceDriver);

            var gpio = danteDeviceDriver.GetDeviceIOCollection(SubHostId.Gpio);
            // A device without a GPIO collection gets no port driver and nothing is registered.
            if (gpio != null)
            {
                GpioPortDriver gpioPortDriver = new GpioPortDriver(gpio);
                // Registration with the shared registry is what makes this device's GPIO available
                // for routing.
                gpioPortDriver.RegisterRoutableIO(this.gpiIORegistry);
            }
        }
        #endregion
    }
}
