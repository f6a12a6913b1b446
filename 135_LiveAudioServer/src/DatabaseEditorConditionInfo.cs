/*
 * Keeps streaming-node registration in step with the configured device type of each primary
 * Blacklight port driver. Once the port drivers manager reports all drivers built, it hooks every
 * driver's ConfiguredDeviceTypeChanged and evaluates each primary driver straight away. For a
 * Hydra card, it looks up the Dante device by tie-line card device name and registers it as a
 * streaming node. For Dp48 and Dp88 cards, it inhibits and deregisters by bridge host ID. If that
 * host ID is still Default, deregistration waits on a one-shot HostIdChanged handler, which a
 * later Hydra registration cancels.
 */
namespace LiveAudioServer
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.Blacklight;
    using PRIRORA.BlacklightIIBridge.DualDomain;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Routing.Construction;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Composition;

    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class DatabaseEditorConditionInfo : IServerBootstrapComponent
    {
        readonly BlacklightPortDriversManager _blacklightPortDriversManager;
        readonly RouteStreamer _routeStreamer;
        readonly BlacklightBridgeHostIdProviders _blacklightBridgeHostIdProviders;
        readonly StreamingNodeBuilder _streamingNodeBuilder;
        readonly DeviceDriverLookup _deviceDriverLookup;
        readonly IProvidesBlacklightBridgeDeviceNames _providesBlacklightBridgeDeviceNames;
        readonly StreamingNodeRegistrationInhibitor _streamingNodeRegistrationInhibitor;

        [ImportingConstructor]
        DatabaseEditorConditionInfo(BlacklightPortDriversManager blacklightPortDriversManager, RouteStreamer routeStreamer, BlacklightBridgeHostIdProviders blacklightBridgeHostIdProviders, StreamingNodeBuilder streamingNodeBuilder, DeviceDriverLookup deviceDriverLookup, IProvidesBlacklightBridgeDeviceNames providesBlacklightBridgeDeviceNames, StreamingNodeRegistrationInhibitor streamingNodeRegistrationInhibitor)
        {
            _blacklightPortDriversManager = blacklightPortDriversManager;
            _routeStreamer = routeStreamer;
            _blacklightBridgeHostIdProviders = blacklightBridgeHostIdProviders;
            _streamingNodeBuilder = streamingNodeBuilder;
            _deviceDriverLookup = deviceDriverLookup;
            _providesBlacklightBridgeDeviceNames = providesBlacklightBridgeDeviceNames;
            _streamingNodeRegistrationInhibitor = streamingNodeRegistrationInhibitor;
            // All further setup starts from OnPortDriversBuilt, which is handed to the port
            // drivers manager here rather than run from the constructor.
            _blacklightPortDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);

        }

        void OnPortDriversBuilt(object sender, EventArgs e) // This is called once when all the port drivers are built.
        {
            _blacklightPortDriversManager.AllBlacklightPortDrivers.ForEach(SetupBlacklightPortDriver);

        }

        void OnConfiguredDeviceTypeChanged(object sender, EventArgs e)
        {
            // Secondary drivers are subscribed too in SetupBlacklightPortDriver, but only primary
            // drivers are acted on here.
            var primaryBlacklightPortDriver = sender as PrimaryBlacklightPortDriver;
            if (primaryBlacklightPortDriver != null) 
                UpdateStreamingNodeForPrimaryBlacklightPortDriverConfiguredDeviceType(primaryBlacklightPortDriver);
        }

        void UpdateStreamingNodeForPrimaryBlacklightPortDriverConfiguredDeviceType(PrimaryBlacklightPortDriver primaryBlacklightPortDriver)
        {
            PriroraAssert.Assert(primaryBlacklightPortDriver != null);

            var configuredDeviceType = primaryBlacklightPortDriver.ConfiguredDeviceType;
            // A null device type falls through to the throw below, as does any value other than
            // Dp48, Dp88 and Hydra.
            if (configuredDeviceType != null)
            {
                switch (configuredDeviceType.Value)
                {
                    case BlacklightDeviceType.Dp48:
                    case BlacklightDeviceType.Dp88:
                        UnregisterStreamingNodeForPrimaryBlacklightPortDriver(primaryBlacklightPortDriver);
                        return; // Not supported
                    case BlacklightDeviceType.Hydra:
                        RegisterStreamingNodeForPrimaryBlacklightPortDriverAudioCard(primaryBlacklightPortDriver);
                        return;
                }
            }
            // Because this method also runs from SetupBlacklightPortDriver, a throw here
            // propagates out of the ForEach in OnPortDriversBuilt, and the drivers after this one
            // are not set up.
            throw new InvalidOperationException("Invalid BlacklightDeviceType");
        }
        
        void RegisterStreamingNodeForPrimaryBlacklightPortDriverAudioCard(PrimaryBlacklightPortDriver primaryBlacklightPortDriver)
        {
            // The host ID provider is found from the driver's IndexInRange in the Blacklight port
            // range, while the device name below uses its GlobalIndex in the tie-line card range.
            var hostIdProvider = _blacklightBridgeHostIdProviders.GetBlacklightBridgeHostIdProviderByPort(AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightPorts, primaryBlacklightPortDriver.IndexInRange));
            if (hostIdProvider != null)
                hostIdProvider.HostIdChanged -= OnHostIdChanged;
            var deviceName = _providesBlacklightBridgeDeviceNames.GetDeviceName(AssignerRegularityHelper.ToRegular(AssignerRegularity.TieLineCards, primaryBlacklightPortDriver.GlobalIndex));
            // A missing device name or Dante driver leaves the node unregistered without error,
            // and registration is attempted again only when the configured device type next
            // changes.
            if (deviceName == null)
                return;

            var dante = _deviceDriverLookup.GetDeviceDrivers(deviceName, false).FirstOrDefault();
            if (dante == null)
                return;

            // The inhibit set by an earlier deregistration is lifted before registering, the
            // reverse of the order used in the deregistration path.
            _streamingNodeRegistrationInhibitor.UninhibitStreamingNode(dante.NetHost.Address.HostID);
            _streamingNodeBuilder.RegisterStreamingNodeAgainstDevice(dante);
        }

        void UnregisterStreamingNodeForPrimaryBlacklightPortDriver(PrimaryBlacklightPortDriver primaryBlacklightPortDriver)
        {
            var hostIdProvider = _blacklightBridgeHostIdProviders.GetBlacklightBridgeHostIdProviderByPort(AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightPorts, primaryBlacklightPortDriver.IndexInRange));
            if (hostIdProvider == null)
                return;
    
            // A Default host ID means the bridge host is not yet known, so unregistering waits for
            // the first HostIdChanged. Repeated calls while still Default keep a single handler.
            if (hostIdProvider.HostId == HostID.Default)
            {
                hostIdProvider.HostIdChanged -= OnHostIdChanged;
                hostIdProvider.HostIdChanged += OnHostIdChanged;
            }
            else
                UnregisterStreamingNodeForPrimaryBlacklightPortDriver(hostIdProvider.HostId);
        }

        void UnregisterStreamingNodeForPrimaryBlacklightPortDriver(HostID hostId)
        {
            // The inhibit is set before deregistering and is lifted again only by
            // UninhibitStreamingNode in the Hydra registration path.
            _streamingNodeRegistrationInhibitor.InhibitStreamingNode(hostId);
            _routeStreamer.DeregisterStreamingNode(hostId);
        }

        void OnHostIdChanged(object sender, EventArgs e)
        {
            var blacklightBridgeHostIdProvider = sender as BlacklightBridgeHostIdProvider;
            if (blacklightBridgeHostIdProvider != null)
            {
                // Unsubscribing first makes the handler one-shot, so only the first host ID change
                // after a deferral leads to deregistration. The new ID is not checked against
                // Default.
                blacklightBridgeHostIdProvider.HostIdChanged -= OnHostIdChanged;
                UnregisterStreamingNodeForPrimaryBlacklightPortDriver(blacklightBridgeHostIdProvider.HostId);
            }
        }

        void SetupBlacklightPortDriver(BlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.ConfiguredDeviceTypeChanged += OnConfiguredDeviceTypeChanged;

            // Primary drivers are evaluated at once so their current device type applies without
            // waiting for a change event.
            var primaryBlacklightPortDriver = blacklightPortDriver as PrimaryBlacklightPortDriver;
            if (primaryBlacklightPortDriver != null) 
                UpdateStreamingNodeForPrimaryBlacklightPortDriverConfiguredDeviceType(primaryBlacklightPortDriver);
        }
    }
}
