/*
 * Wraps Dante receive and transmit channels as routing destinations and sources, and links
 * routables to the channel drivers of each Dante device in a shared registry. When a device is
 * added, the registrar subscribes to its routing channel assignment changes. If the host is ready
 * for audio routing, it also registers every routing-mapped input and output channel driver right
 * away. Later assignment changes build routing objects for the device if needed, then pass the
 * changed drivers, the registry and a channel lookup to
 * RoutingChannelAssignmentExtensions.ExtractControl. Both paths raise
 * RegisteredRoutablesAgainstDevice with the device and the affected sources and dests, while
 * removing a device only unsubscribes.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Dante = PRIRORA.DanteRouting;
using DanteNet = PRIRORA.DanteDotNet;
using IO = PRIRORA.RoutingEngine.IO;
using IODevice = PRIRORA.TempestDante.IODevice;
using SolraLor = PRIRORA.SolraLor;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    /// <summary>
    /// Represents a routing point in Dante destination.
    /// </summary>
    sealed class DanteRxChannelAudioDest
        : Dante.IDanteAudioDest
    {
        /// <summary>
        /// The wrapped receive channel, which supplies Index and the debug name used by ToString.
        /// </summary>
        readonly DanteNet::Routing.RxChannel rxChannel;

        public DanteRxChannelAudioDest(DanteNet::Routing.RxChannel rxChannel)
        {
            this.rxChannel = rxChannel;
        }

        public DanteNet::Routing.RxChannel RxChannel
        {
            get { return rxChannel; }
        }

        /// <inheritdoc/>
        public int Index
        {
            get { return RxChannel.Index; }
        }

        /// <inheritdoc/>
        public string RouteName
        {
            // Every destination reports the fixed route name "Input", and every source reports
            // "Output".
            get { return "Input"; }
        }

        /// <inheritdoc/>
        public NetworkTypes::RoutingAssignerArgs.RoutingPoint RoutingPoint
        {
            get { return NetworkTypes::RoutingAssignerArgs.RoutingPoint.Destination; }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Appends the channel's debug name in brackets to the base text, which for object is
            // the full type name.
            return string.Format("{0} [{1}]", base.ToString(), RxChannel.DebugName);
        }
    }

    /// <summary>
    /// Represents a routing point in Dante source.
    /// </summary>
    sealed class DanteTxChannelAudioSource
        : Dante.IDanteAudioSource
    {
        readonly DanteNet::Routing.TxChannel txChannel;

        public DanteTxChannelAudioSource(DanteNet::Routing.TxChannel txChannel)
        {
            this.txChannel = txChannel;
        }

        public DanteNet::Routing.TxChannel TxChannel
        {
            get { return txChannel; }
        }

        /// <inheritdoc/>
        public int Index
        {
            get { return TxChannel.Index; }
        }

        /// <inheritdoc/>
        public string RouteName
        {
            get { return "Output"; }
        }

        /// <inheritdoc/>
        public NetworkTypes::RoutingAssignerArgs.RoutingPoint RoutingPoint
        {
            get { return NetworkTypes::RoutingAssignerArgs.RoutingPoint.Source; }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Format("{0} [{1}]", base.ToString(), TxChannel.DebugName);
        }
    }

    /// <summary>
    /// Registers routable objects against the audio channel drivers of Dante devices when they are added
    /// and when their routing channel assignments change.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IODevice::Routing.IRegistersRoutablesAgainstChannelDrivers))]
    [Export(typeof(IODevice::Construction.DeviceComponentBuilder))]
    sealed class RoutablesToChannelDriversAutoRegister
        : IODevice::Construction.DeviceComponentBuilder
        , IODevice::Routing.IRegistersRoutablesAgainstChannelDrivers
    {
        /// <summary>
        /// At the Information level, the Verbose events traced below are filtered out unless the
        /// switch is configured otherwise.
        /// </summary>
        static readonly SeverityTraceSource trace = new SeverityTraceSource(
            "RoutablesToChannelDriversAutoRegister", SourceLevels.Information);

        /// <summary>
        /// The registry is the process-wide singleton, so every registration made here is visible
        /// to every other user of DanteIoRegistry.Instance.
        /// </summary>
        readonly Dante::DanteIoRegistry registry = Dante::DanteIoRegistry.Instance;

        /// <summary>
        /// Filled in by MEF composition, so the lookup helpers below work only after the part has
        /// been composed.
        /// </summary>
        [Import]
        Dante::IO.ILooksUpAudioRoutablesByChannel routableLookup;

        [Import]
        Dante::IO.IBuildsAudioRoutables routableBuilder;

        public RoutablesToChannelDriversAutoRegister()
        { }

        void RegisterInitialRoutables(IODevice::Routing.DanteRoutingDeviceHost danteRoutingDeviceHost)
        {
            #region CodeContracts
            PriroraAssert.Assert(danteRoutingDeviceHost != null, "danteRoutingDeviceHost != null");
            #endregion CodeContracts

            IODevice::DanteDeviceDriver deviceDriver = danteRoutingDeviceHost.DeviceDriver;
            // A host without a device driver registers nothing and raises no event.
            if (deviceDriver is null)
            {
                return;
            }

            trace.TraceEvent(TraceEventType.Verbose, 0,
                "Performing initial registration of routables against audio channel drivers for {0}",
                deviceDriver.Name);

            // Register Sources
            Dante::IDanteAudioSource[] sources;
            // The driver collection is disposed when this block ends, so the registered keys are
            // copied to an array inside it.
            using (var inputDrivers = deviceDriver.GetInputAudioChannelDrivers())
            {
                // Each driver's looked-up source becomes a key, and the driver's first net
                // component becomes its value. First throws if a driver has no net components. Two
                // drivers resolving to the same source make ToDictionary throw, and then nothing
                // from this block is registered.
                var routables = inputDrivers.RoutingMappedChannels.ToDictionary(
                    LookupSource,
                    dio => dio.NetComponents.First());

                registry.Sources.RegisterRange(routables);
                sources = routables.Keys.ToArray();
            }

            // Register Dests
            Dante::IDanteAudioDest[] dests;
            using (IODevice::IProvidesAudioChannelDrivers outputDrivers = deviceDriver.GetOutputAudioChannelDrivers())
            {
                // Built the same way as the sources, with each receive channel looked up as a
                // destination.
                var routables = outputDrivers.RoutingMappedChannels.ToDictionary(
                    LookupDest,
                    dio => dio.NetComponents.First());

                registry.Dests.RegisterRange(routables);
                dests = routables.Keys.ToArray();
            }

            // Raised once with both arrays, even when the device has no mapped channels and both
            // are empty.
            OnRegisteredRoutablesAgainstDevice(new IODevice::Routing.DeviceAudioSourcesAndDestsEventArgs(deviceDriver, sources,
                dests));
        }

        /// <summary>
        /// Replaces existing routable channel driver links against a device with a new combination
        /// when the device's channel drivers are changed.
        /// </summary>
        void ReplaceChangedRoutables(IODevice::Routing.DanteRoutingDeviceHost danteRoutingDeviceHost,
            IODevice::DanteDeviceIO[] channelDrivers)
        {
            DanteNet::Routing.RoutingDevice routingDevice = danteRoutingDeviceHost.RoutingDevice;
            // Routing objects are built only for a device with valid channels that has none built
            // yet. If building fails, the change is dropped with no extraction and no event. A
            // device without valid channels skips building and goes straight to extraction.
            if (routingDevice.HasValidChannels)
            {
                if (!routableBuilder.HasBuiltAudioRoutablesForDevice(routingDevice))
                {
                    if (!routableBuilder.TryBuildRoutingObjects(routingDevice))
                    {
                        return;
                    }
                }
            }

            IODevice::DanteDeviceDriver deviceDriver = danteRoutingDeviceHost.DeviceDriver;
            // Input-style drivers are matched against the registered sources, and their channels
            // are resolved through LookupSourceForChannel. Output-style drivers are matched the
            // same way against the dests below.
            Dante::IDanteAudioSource[] sources = RoutingChannelAssignmentExtensions
                .ExtractControl(channelDrivers, NetworkTypes::RoutingAssignerArgs.IoStyle.Input, registry.Sources, LookupSourceForChannel).ToArray()
                ;
            Dante::IDanteAudioDest[] dests = RoutingChannelAssignmentExtensions
                .ExtractControl(channelDrivers, NetworkTypes::RoutingAssignerArgs.IoStyle.Output, registry.Dests, LookupDestForChannel).ToArray()
                ;

            trace.TraceEvent(TraceEventType.Verbose, 0,
                                      "Processed changed routing channel assignments for {0}, changed sources count: {1}, changed dests count: {2}",
                                      deviceDriver.Name, sources.Length, dests.Length);

            // The event is raised only when at least one source or dest came out of the
            // extraction.
            if (sources.Any() || (dests != null && dests.Any()))
            {
                OnRegisteredRoutablesAgainstDevice(new IODevice::Routing.DeviceAudioSourcesAndDestsEventArgs(deviceDriver, sources, dests));
            }
        }

        /// <inheritdoc/>
        protected override void HandleDeviceAdded(IODevice::DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceAdded(danteDeviceDriver);

            IODevice::Routing.DanteRoutingDeviceHost routingDeviceHost = danteDeviceDriver.DanteRoutingDeviceHost;
            // The handler is attached before the readiness check, so a host that is not yet ready
            // still gets its routables through a later assignment change.
            routingDeviceHost.RoutingChannelAssignmentsChanged += HandleRoutingChannelAssignmentsChanged;

            if (routingDeviceHost.IsReadyForAudioRouting)
            {
                RegisterInitialRoutables(routingDeviceHost);
            }
        }

        /// <inheritdoc/>
        protected override void HandleDeviceRemoved(IODevice::DanteDeviceDriver danteDeviceDriver)
        {
            // Only the change subscription is removed here; nothing registered for the device is
            // taken out of the registry.
            base.HandleDeviceRemoved(danteDeviceDriver);
            danteDeviceDriver.DanteRoutingDeviceHost.RoutingChannelAssignmentsChanged -= HandleRoutingChannelAssignmentsChanged;
        }

        void HandleRoutingChannelAssignmentsChanged(object sender, IODevice::ChannelDriversEventArgs e)
        {
            // The sender is cast directly, so an event raised by anything other than a
            // DanteRoutingDeviceHost throws InvalidCastException.
            ReplaceChangedRoutables((IODevice::Routing.DanteRoutingDeviceHost)sender, e.ChannelDrivers);
        }

        /// <inheritdoc/>
        public event EventHandler<IODevice::Routing.DeviceAudioSourcesAndDestsEventArgs> RegisteredRoutablesAgainstDevice;

        void OnRegisteredRoutablesAgainstDevice(IODevice::Routing.DeviceAudioSourcesAndDestsEventArgs e)
        {
            // The null-conditional call makes raising the event a no-op when nothing is
            // subscribed.
            RegisteredRoutablesAgainstDevice?.Invoke(this, e);
        }

        Dante::IDanteAudioSource LookupSource(IODevice::DanteDeviceIO deviceIO)
        {
            // The "as" cast passes null to the lookup when the routing channel is not a TxChannel.
            // The channel-based helpers below use hard casts, which throw instead.
            return routableLookup.LookupAudioSource(deviceIO.RoutingChannel as DanteNet::Routing.TxChannel);
        }

        Dante::IDanteAudioDest LookupDest(IODevice::DanteDeviceIO deviceIO)
        {
            return routableLookup.LookupAudioDest(deviceIO.RoutingChannel as DanteNet::Routing.RxChannel);
        }

        Dante::IDanteAudioSource LookupSourceForChannel(SolteRen.Routing.Channel channel)
        {
            return routableLookup.LookupAudioSource((DanteNet::Routing.TxChannel)channel);
        }

        Dante::IDanteAudioDest LookupDestForChannel(SolteRen.Routing.Channel channel)
        {
            return routableLookup.LookupAudioDest((DanteNet::Routing.RxChannel)channel);
        }
    }
}
