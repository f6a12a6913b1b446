/*
 * Supplies the MEF-composed environment, channel, metering and base types that connect Dante
 * devices to the I/O device layer. The shared environment builds on a metering server, lets an
 * optional configuration switch metering off, and limits monitoring to Dante-enabled devices.
 * After each ConMon client change it calls DisposeIcon on every imported view resolver, then
 * raises ClientAvailable when a client is present. GenericDanteDeviceInput creates 1-based audio
 * inputs for a slot, either by count or from receive channels. DanteDeviceMeteringClient pushes
 * slot numbers to meter parameters whenever the slot range or the metered components change, while
 * the abstract bases answer their interfaces with fixed results or NotSupportedException.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SolteRen;

    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.DanteDotNet.Routing;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Groups;

    using PRIRORA.IODevice;

    using PRIRORA.NetworkTypes;

    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.Metering;

    using PRIRORA.Severity;

    using PRIRORA.UtilsLib;

    /// <summary>
    ///     Singleton MEF Component for Tempest Dante I/O device support for PRIRORA.IODevice.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(TempestDanteEnvironment))]
    [System.ComponentModel.Composition.Export(typeof(IProvidesPrimaryClient))]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    internal sealed class TempestDanteIODeviceEnvironment : TempestDanteEnvironment, IProvidesPrimaryClient
    {
        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="networkManager"></param>
        /// <param name="meteringServer">Metering server</param>
        /// <param name="environmentConfiguration"></param>
        [System.ComponentModel.Composition.ImportingConstructor]
        private TempestDanteIODeviceEnvironment(
            NetManager networkManager,
            MeteringServer meteringServer,
            [System.ComponentModel.Composition.Import(AllowDefault = true)]
            ISpecifiesEnvironmentConfiguration environmentConfiguration)
            : base(meteringServer)
        {
            // Import AllowDefault lets composition pass null when no configuration is exported, so
            // every later use must allow for null.
            this.environmentConfiguration = environmentConfiguration;
        }

        /// <summary>
        ///     Name of this instance.
        /// </summary>
        public override string Name
        {
            get
            {
                return "Tempest Dante I/O device client";
            }
        }

        /// <summary>
        ///     True if metering is enabled on this client.
        /// </summary>
        public override bool MeteringIsEnabled
        {
            get
            {
                // Metering is forced off only when a configuration exists and disables it. A null
                // configuration, or one that enables metering, leaves the decision to the base
                // value.
                if (this.environmentConfiguration != null && !this.environmentConfiguration.MeteringIsEnabled)
                {
                    return false;
                }

                return base.MeteringIsEnabled;
            }
        }

        /// <summary>
        ///     Parameters to specify which node we are monitored
        /// </summary>
        public override NodeFilterSpecification NodeFilters
        {
            get
            {
                // The filter is built once in its field initializer, so every read returns the
                // same instance.
                return this.nodeFilters;
            }
        }

        /// <summary>
        ///     Handler for network activity.
        /// </summary>
        protected override IHandlesNetworkActivity NetworkActivityHandler
        {
            get
            {
                // The field is filled by a MEF import after construction, so it holds null until
                // composition completes.
                return this.networkActivityHandler;
            }
        }

        /// <summary>
        ///     Called after the ConMon client has been changed.
        /// </summary>
        protected override void HandleConMonClientChanged()
        {
            // The base runs first, so ConMonClient already holds the new client, or null, before
            // the resolvers and listeners see it.
            base.HandleConMonClientChanged();

            // Each resolver receives the current client, which can be null. An empty import makes
            // the loop do nothing.
            foreach (ViewAttributeMemoryResolver clientAvailabilityHandler in this.clientAvailabilityHandlers)
            {
                clientAvailabilityHandler.DisposeIcon(this.ConMonClient);
            }

            // Clearing the client raises no event, so ClientAvailable fires only when a non-null
            // client is in place.
            if (this.ConMonClient != null)
            {
                this.OnClientAvailable();
            }
        }

        /// <summary>
        ///     IProvidesClient.
        /// </summary>
        Client IProvidesPrimaryClient.Client
        {
            get
            {
                // The explicit interface member returns the same ConMonClient that
                // HandleConMonClientChanged reports on.
                return this.ConMonClient;
            }
        }

        /// <summary>
        ///     Notification that a client has become available.
        /// </summary>
        public event EventHandler ClientAvailable;

        private void OnClientAvailable()
        {
            // The null-conditional call makes raising the event a no-op when nothing is
            // subscribed.
            this.ClientAvailable?.Invoke(this, EventArgs.Empty);
        }

        bool IProvidesPrimaryClient.ClientIsAvailable
        {
            get
            {
                // The explicit member forwards to the base property, so both views of availability
                // agree.
                return base.ClientIsAvailable;
            }
        }

        [System.ComponentModel.Composition.Import]
        private TextFileAttributeMemoryResolver networkActivityHandler;

        /// <summary>
        /// ImportMany fills this with every exported resolver, and the sequence may be empty.
        /// </summary>
        [System.ComponentModel.Composition.ImportMany]
        private IEnumerable<ViewAttributeMemoryResolver> clientAvailabilityHandlers;

        private readonly ISpecifiesEnvironmentConfiguration environmentConfiguration;
        /// <summary>
        /// Only devices whose IsDanteEnabled is true pass the filter.
        /// </summary>
        private readonly NodeFilterSpecification nodeFilters = new NodeFilterSpecification(new NodeFilter(c => c.Device.IsDanteEnabled));
    }

    /// <summary>
    ///     IODevice channel for Dante Devices.
    /// </summary>
    internal sealed class GenericDanteDeviceInput : DanteDeviceIO
    {
        /// <summary>
        ///     Trace messages from this class.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TempestDante.IODevice.GenericDanteDeviceInput");

        /// <summary>
        ///     Create a collections of IODevices for a specific domain (1-based).
        /// </summary>
        public static GenericDanteDeviceInput[] Create(Slot domain, int count)
        {
            // For count 3 this yields inputs with indices 1, 2 and 3 and no routing channel. A
            // count of 0 gives an empty array, and a negative count makes Enumerable.Range throw
            // ArgumentOutOfRangeException.
            return Enumerable.Range(1, count).Select(index => new GenericDanteDeviceInput(domain, index)).ToArray();
        }

        /// <summary>
        ///     Create a collections of IODevices for a specific domain (1-based).
        /// </summary>
        public static GenericDanteDeviceInput[] Create(Slot domain, DeviceRxChannels channels)
        {
            // The cast exposes AllChannels, and Select supplies zero-based positions. Three
            // channels therefore become inputs 1, 2 and 3, each bound to its own RxChannel. An
            // argument of any other runtime type throws InvalidCastException.
            return ((DeviceChannels<RxChannel>)channels).AllChannels.Select((channel, index) => new GenericDanteDeviceInput(domain, index + 1, channel)).ToArray(); // Index is 1-based.
        }

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="index">Index</param>
        /// <param name="routingChannel">For channel I/O devices</param>
        private GenericDanteDeviceInput(Slot domain, int index, RxChannel routingChannel = null)
            : base(new DeviceIODomainsBuilder(domain, index, numConnections: 1, type: RoutingAssignerArgs.IoStyle.audio, signal: Signals.SignalAudio, bitsPerSample: 1))
        {
            // The base was handed a builder with one audio connection, so this only records the
            // optional channel.
            this.RoutingChannel = routingChannel; // May be null for device IODevices
        }

        /// <summary>
        ///     Trace messages for diagnosing issues.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get
            {
                return trace;
            }
        }
    }

    /// <summary>
    ///     IODevice client for Dante Metering.
    /// </summary>
    internal class DanteDeviceMeteringClient : MeteringClient
    {
        private readonly IProvidesMeteredComponents meteredComponentsProvider;
        private readonly SlotRange slotRange;

        /// <summary>
        ///     The client has dropped from the server.
        /// </summary>
        protected override void HandleDroppedFromServer()
        {
            // Unsubscribing both handlers stops a dropped client from writing slot numbers in
            // response to later events.
            base.HandleDroppedFromServer();
            this.slotRange.NumbersChanged -= this.HandleSlotNumbersChanged;
            this.meteredComponentsProvider.MeteredComponentsUpdated -= this.HandleMeteredComponentsUpdated;
        }

        /// <summary>
        ///     Acceptable hardware slots.
        /// </summary>
        public override SlotRange SlotRange
        {
            get
            {
                return this.slotRange;
            }
        }

        /// <summary>
        ///     Metering client (named for convenience).
        /// </summary>
        public DanteDeviceMeteringClient(IProvidesMeteredComponents meteredComponentsProvider, DeviceId deviceId, DanteChannelRanges channelRanges)
            : base(deviceId, channelRanges)
        {
            this.meteredComponentsProvider = meteredComponentsProvider;
            // The subscription is made before the components are counted, so updates during
            // construction still reach the handler.
            this.meteredComponentsProvider.MeteredComponentsUpdated += this.HandleMeteredComponentsUpdated;

            // The slot range is sized from the component count at this moment. With 8 components
            // the range holds 8 slots.
            int deviceParamsCount = this.meteredComponentsProvider.MeteredComponents.Count();
            this.slotRange = new SlotRange((uint)deviceParamsCount);

            this.slotRange.NumbersChanged += this.HandleSlotNumbersChanged;
        }

        private void UpdateMeterSlots(IEnumerable<int> slotNumbers)
        {
            // Components without a meter parameter are removed before Zip, so the nth remaining
            // parameter pairs with the nth slot number, and Zip stops at the shorter sequence. For
            // components A(param), B(none), C(param) and slots 10, 11, 12, A gets 10, C gets 11
            // and 12 is unused.
            var deviceParams = this.meteredComponentsProvider.MeteredComponents.Select(al => al.MeterSlotParameter).WhereNotNull().Zip(slotNumbers, (signalLevelParameter, slotNumber) => new { signalLevelParameter, slotNumber });
            foreach (var meterSlot in deviceParams)
            {
                // Each parameter is asked to take its slot number through RequestSet, one call per
                // pair.
                meterSlot.signalLevelParameter.RequestSet(meterSlot.slotNumber);
            }
        }

        private void HandleSlotNumbersChanged(object sender, EventArgs e)
        {
            // Any renumbering resends the whole pairing instead of only the changed slots.
            this.UpdateMeterSlots(this.slotRange.Numbers);
        }

        private void HandleMeteredComponentsUpdated(object sender, EventArgs e)
        {
            // A change in the component list re-pairs the parameters with the current slot
            // numbers.
            this.UpdateMeterSlots(this.slotRange.Numbers);
        }
    }

    internal abstract class DetectedDevicesCheckerBase : IChecksDetectedDevices
    {
        protected DetectedDevicesCheckerBase()
        {
        }

        bool IChecksDetectedDevices.CheckDevice(DanteDeviceDriver device)
        {
            // Every device is rejected here, whatever its state.
            return false;
        }
    }

    internal abstract class GroupingIdsProviderBase : IProvidesGroupingIds
    {
        protected GroupingIdsProviderBase()
        {
        }

        GroupingID IProvidesGroupingIds.GetGroupingId(DeviceOrigin origin)
        {
            // Any call through the interface throws, so callers reaching this base get no grouping
            // ID.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    ///     Parent for clients which provide access to audio channel drivers.
    /// </summary>
    internal abstract class AudioChannelDriversProviderBase : IProvidesAudioChannelDrivers, IDisposable
    {
        /// <summary>
        /// Derived classes must supply disposal, because this base holds no resources of its own.
        /// </summary>
        public abstract void Dispose();

        protected AudioChannelDriversProviderBase()
        {
        }

        IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.AllChannels
        {
            get
            {
                // The interface members are implemented explicitly and throw, so reading them
                // through IProvidesAudioChannelDrivers always fails here.
                throw new NotSupportedException();
            }
        }

        IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.RoutingMappedChannels
        {
            get
            {
                // Reading it through the interface throws in the same way as AllChannels.
                throw new NotSupportedException();
            }
        }
    }

    internal abstract class DanteDeviceIOHostBase : IHostsDanteDeviceIO
    {
        protected DanteDeviceIOHostBase()
        {
        }

        IEnumerable<DanteDeviceIO> IHostsDanteDeviceIO.DanteDeviceIO
        {
            get
            {
                // Enumerating hosted I/O through the interface always throws NotSupportedException
                // from this base.
                throw new NotSupportedException();
            }
        }
    }
}
