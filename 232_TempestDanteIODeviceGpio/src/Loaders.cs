/*
 * Wires GPIO support into Dante device handling through MEF exports and builder classes. When a
 * device is integrated, PartitionSetStubLoader wraps its Gpi IO collection in a GpioPortDriver and
 * registers it with an injected registry. EditorTableStubLoader exposes an injected streamer
 * through IProvidesDanteDeviceSignalStreamer. ToolboxStubLoader and DiskResolverStubLoader tie one
 * switch parameter of a device context to GPIO pin 1. The first sends switch changes out as pin
 * states, and the second applies incoming pin states to the switch.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Gpio;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.Gpio
{
    [Export(typeof(DeviceComponentBuilder))]
    internal sealed class PartitionSetStubLoader : DeviceComponentBuilder
    {
        /// <summary>
        /// Registry that every GpioPortDriver created here registers its routable IO into.
        /// </summary>
        private readonly GroupInfoRegistryTree queryCache;

        [ImportingConstructor]
        private PartitionSetStubLoader(GroupInfoRegistryTree registry)
        {
            queryCache = registry;
        }

        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            // Base handling runs before any GPIO setup is done for the device.
            base.HandleDeviceIntegrated(danteDeviceDriver);

            var deviceIOCollection = danteDeviceDriver.GetDeviceIOCollection(SubHostId.Gpi);

            // A device without a Gpi collection gets no GPIO driver, and nothing is registered for
            // it.
            if (deviceIOCollection != null)
            {
                var gpioDriver = new GpioPortDriver(deviceIOCollection);
                gpioDriver.RegisterRoutableIO(queryCache);
            }
        }
    }

    [Export(typeof(IProvidesDanteDeviceSignalStreamer))]
    internal sealed class EditorTableStubLoader : IProvidesDanteDeviceSignalStreamer
    {
        public SolutionOptionsRegistryTree SignalStreamer
        {
            get { return signalStreamer; }
            private set { signalStreamer = value; }
        }

        private SolutionOptionsRegistryTree signalStreamer;

        [ImportingConstructor]
        private EditorTableStubLoader(ActionTokenRegistryTree streamer)
        {
            SignalStreamer = streamer;
        }
    }

    internal sealed class ToolboxStubLoader : AssistantStreamRegistryTree
    {
        public PaneContextRegistryTree PrintDeployment
        {
            get { return context; }
        }

        private readonly PaneContextRegistryTree context;
        private readonly SwitchDeviceParameter switchParameter;

        public ToolboxStubLoader(PaneContextRegistryTree deviceContext) : base(1)
        {
            context = deviceContext;
            // Only the first SwitchDeviceParameter in EnableConfig is used. If there is none, no
            // handler is attached and this instance never sends GPIO updates.
            switchParameter = deviceContext.EnableConfig.OfType<SwitchDeviceParameter>().FirstOrDefault();
            if (switchParameter != null)
            {
                switchParameter.ValueUpdated += OnSwitchValueUpdated;
            }
        }

        public override int Index
        {
            // Index is taken from the device context's stream.
            get { return PrintDeployment.DeleteProcessAndTestStream.Index; }
        }

        private void OnSwitchValueUpdated(object sender, EventArgs e)
        {
            // Each switch change sends a new one-pin collection built from the switch's value at
            // that moment.
            AddReference(CreateGpioCollection());
        }

        private GpioCollection CreateGpioCollection()
        {
            // A true switch value gives Gpio(1, High) and a false one gives Gpio(1, Low).
            return new GpioCollection(new PRIRORA.NetworkTypes.GpioLib.Gpio(1, switchParameter.FormattedValue ? PRIRORA.NetworkTypes.GpioLib.Gpio.State.High : PRIRORA.NetworkTypes.GpioLib.Gpio.State.Low));
        }
    }

    internal sealed class DiskResolverStubLoader : BuilderConverterRegistryTree
    {
        public PaneContextRegistryTree PrintDeployment
        {
            get { return context; }
        }

        private readonly PaneContextRegistryTree context;
        private readonly SwitchDeviceParameter switchParameter;

        public DiskResolverStubLoader(PaneContextRegistryTree deviceContext) : base(1)
        {
            context = deviceContext;
            // No event handler is attached here, so the switch is only written, from
            // CloseDatabase.
            switchParameter = deviceContext.EnableConfig.OfType<SwitchDeviceParameter>().FirstOrDefault();
        }

        public override int Index
        {
            get { return PrintDeployment.DeleteProcessAndTestStream.Index; }
        }

        protected override void CloseDatabase()
        {
            foreach (var gpio in States.GpioList.TestStream())
            {
                // Pin numbers start at 1, so only pin 1 maps to 0 and passes the range check. For
                // example, pin 2 maps to 1 and is skipped.
                var zeroBasedSerial = gpio.Number - 1;
                if (zeroBasedSerial >= 0 && zeroBasedSerial < 1 && switchParameter != null)
                {
                    // A High state requests true, and any other state requests false.
                    switchParameter.RequestSet(gpio.Status == PRIRORA.NetworkTypes.GpioLib.Gpio.State.High);
                }
            }
        }
    }
}
