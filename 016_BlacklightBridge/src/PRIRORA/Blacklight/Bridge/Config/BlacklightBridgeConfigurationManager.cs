/*
 * Builds one DeviceConfiguration per Blacklight port, pairing that port's transmit and receive
 * channel configurations, and tells listeners whenever a configuration is rebuilt. Rebuilds are
 * triggered by VTL count changes and by device-name changes. A name change is handled according to
 * the port mode last reported by the assigner. Each rebuild first sends "changing" to the single
 * connected handler, stores the configuration if it differs from the stored one, then sends
 * "changed" to the handler and raises ConfigurationChanged. The public lookups read the stored
 * configurations by port number or by device name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight.Bridge.Config
{
    /// <summary>
    /// Links to BlacklightBridgeDualDomainChannelsConfiguration and BlacklightBridgeVirtualTieLineCountManager instances
    /// to manage channel (hence VTL) configuration for each port of Blacklight Bridge.
    /// Records the BlacklightPortMode of each port of Blacklight Bridge.
    /// Informs handlers of configuration changes.
    /// </summary>
    [Export]
    [Export(typeof(IProvidesBlacklightBridgeDualDomainDevices))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BlacklightBridgeConfigurationManager : IProvidesBlacklightBridgeDualDomainDevices, IProvidesDualDomainDevices
    {
        private static readonly SeverityTraceSource log =
            new SeverityTraceSource("BlacklightBridgeConfigurationManager", SourceLevels.Verbose);

        /// <summary>
        /// The current configuration per port. It is overwritten only when a rebuilt configuration
        /// differs by Equals.
        /// </summary>
        private readonly Dictionary<int, DeviceConfiguration> configurations;

        /// <summary>
        /// One assigner control per port. Its display changes feed the modes dictionary.
        /// </summary>
        private readonly Dictionary<int, AutoEventAssignerControl> modeSubscribers;

        /// <summary>
        /// The last mode reported per port. DeviceNameChanged asserts and drops the event for a
        /// port that has no entry here.
        /// </summary>
        private readonly Dictionary<int, BlacklightPortMode> modes;

        /// <summary>
        /// Channel configurations keyed by port and signal flow. A port has two when both of its
        /// providers exist.
        /// </summary>
        private readonly LookupByIndexAndSignalFlows<BlacklightBridgeDualDomainChannelsConfiguration>
            channelsConfigs;

        private readonly IProvidesBlacklightBridgeVirtualTieLineCountManager vtlCounts;

        /// <summary>
        /// Null until ConnectConfigurator sets it. While it is null, the changing and changed calls
        /// to it are skipped.
        /// </summary>
        private IHandlesDualDomainConfiguation configurationChangeHandler;

        private EventHandler configurationChanged;

        [ImportingConstructor]
        private BlacklightBridgeConfigurationManager(
            IProvidesBlacklightBridgeVirtualTieLineCountManager vtlCounts)
        {
            this.vtlCounts = vtlCounts;

            configurations = new Dictionary<int, DeviceConfiguration>();
            modeSubscribers = new Dictionary<int, AutoEventAssignerControl>();
            modes = new Dictionary<int, BlacklightPortMode>();
            channelsConfigs = new LookupByIndexAndSignalFlows<BlacklightBridgeDualDomainChannelsConfiguration>();

            // This subscription is made before any mode is recorded. A name change that arrives
            // before its port's mode has been reported is dropped by DeviceNameChanged.
            BlacklightBridgeDeviceNameProvider.DeviceNameChanged += DeviceNameChanged;

            // The order matters. CreateBdc reads channelsConfigs, so the channel configurations
            // must exist before the device configurations are built.
            CreateVtlCountConfigurations();
            CreateDeviceConfigurations();
            CreateModeSubscribers();
        }

        #region Public Methods

        public event EventHandler ConfigurationChanged
        {
            // Lock-free add: the loop combines the handler with the delegate it read and swaps the
            // result in only if the field is unchanged. If another thread replaced the field in
            // the meantime, it rereads the field and retries, so no concurrent subscription is
            // lost.
            add
            {
                EventHandler eh;
                var sc = configurationChanged;
                do
                {
                    eh = sc;
                    var nsc = eh + value;
                    sc = Interlocked.CompareExchange(ref configurationChanged, nsc, eh);
                } while (!ReferenceEquals(sc, eh));
            }
            // Uses the same compare-and-retry loop as add, but removes the handler.
            remove
            {
                EventHandler eh;
                var sc = configurationChanged;
                do
                {
                    eh = sc;
                    var nsc = eh - value;
                    sc = Interlocked.CompareExchange(ref configurationChanged, nsc, eh);
                } while (!ReferenceEquals(sc, eh));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates AutoEventAssignerControl to detect assignment of BlacklightPortMode to each blacklight port.
        /// </summary>
        private void CreateModeSubscribers()
        {
            foreach (var port in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBlacklightCard))
            {
                // Guards against a port number appearing twice in the regular range.
                PriroraAssert.Assert(!modeSubscribers.ContainsKey(port));
                modeSubscribers[port] = new AutoEventAssignerControl(
                    $"Configured{nameof(BlacklightPortMode)}Ctrl", AssignerRegularity.PerBlacklightCard, port, 0);
                // Each iteration has its own foreach variable, so each handler reports the port it
                // was created for.
                modeSubscribers[port].DisplayChanged += (sender, args) => DsModeChanged(args, port);

                Assigner.TheAssigner.AssignByName(modeSubscribers[port],
                                                  "Configured" + nameof(BlacklightPortMode),
                                                  AssignerRegularity.PerBlacklightCard, port, 0,
                                                  AssignerFunctionLocation.AudioServer);
            }
        }

        /// <summary>
        /// Cycles through all Blacklight Bridge ports and creates an input and an output
        /// BlacklightBridgeDualDomainChannelsConfiguration for each.
        /// </summary>
        private void CreateVtlCountConfigurations()
        {
            foreach (var blkPortNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBlacklightCard))
            {
                // Creates both directions, so every port normally ends up with a Receive and a
                // Transmit entry.
                CreateBlacklightBridgeDualDomainChannelsConfiguration(blkPortNumber,
                                                                      SignalFlows.Receive);
                CreateBlacklightBridgeDualDomainChannelsConfiguration(blkPortNumber,
                                                                      SignalFlows.Transmit);
            }
        }

        /// <summary>
        /// Using BlacklightBridgeVirtualTieLineCountManager, asks for instances of 
        /// BlacklightBridgeVirtualTieLineCountProvider corresponding to a given Blacklight Bridge port
        /// number and signal flow. Creates BlacklightBridgeDualDomainChannelsConfiguration instances accordingly.
        /// <para>
        /// Stores BlacklightBridgeDualDomainChannelsConfiguration instances in channelsConfigs.
        /// DOES NOT store BlacklightBridgeVirtualTieLineCountProvider instances. This is responsibility of
        /// BlacklightBridgeVirtualTieLineCountManager.
        /// </para>
        /// </summary>
        private void CreateBlacklightBridgeDualDomainChannelsConfiguration(int blkPortNumber,
                                                                           SignalFlows signalFlows)
        {
            var bledVcp = vtlCounts.GetTieLineCountProvider(blkPortNumber, signalFlows);
            // A missing provider leaves that port and flow absent. CreateBdc then returns null for
            // the port, and the port gets no device configuration.
            if (bledVcp == null)
            {
                log.TraceEvent(TraceEventType.Error, 0,
                               $"Could not get a dual domain configuration for port {blkPortNumber}, {nameof(SignalFlows)} {signalFlows}");
                return;
            }

            var bledCc = new BlacklightBridgeDualDomainChannelsConfiguration(bledVcp);
            channelsConfigs.Add(bledCc, blkPortNumber, signalFlows);

            // A VTL count change on either direction rebuilds the whole device configuration
            // through ChcCountChanged.
            bledCc.CountChanged += ChcCountChanged;
        }

        /// <summary>
        /// Creates a DeviceConfiguration for a Blacklight Bridge port from its stored input and output
        /// BlacklightBridgeDualDomainChannelsConfiguration instances.
        /// </summary>
        private DeviceConfiguration CreateBdc(int blkPortNumber, string deviceName)
        {
            // The device's input side is looked up under Transmit and its output side under
            // Receive.
            var sfIn = SignalFlows.Transmit;
            var sfOut = SignalFlows.Receive;
            var inputDualDomainChannels =
                channelsConfigs.TryGetItem(blkPortNumber, sfIn);
            var outputDualDomainChannels =
                channelsConfigs.TryGetItem(blkPortNumber, sfOut);

            // Without both directions no configuration is built. Callers treat null as "skip this
            // port".
            if (inputDualDomainChannels == null)
            {
                log.TraceEvent(TraceEventType.Error, 0,
                               $"Could not find a Dual Domain configuration for port {blkPortNumber}, {nameof(SignalFlows)} {sfIn}");

                return null;
            }
            if (outputDualDomainChannels == null)
            {
                log.TraceEvent(TraceEventType.Error, 0,
                               $"Could not find a Dual Domain configuration for port {blkPortNumber}, {nameof(SignalFlows)} {sfOut}");

                return null;
            }

            return new DeviceConfiguration(deviceName, blkPortNumber,
                                           inputDualDomainChannels, outputDualDomainChannels);
        }

        #endregion

        #region Subscriptions

        /// <summary>
        /// Creates and stores the initial DeviceConfiguration of each blacklight port and notifies
        /// ConfigurationChanged handlers.
        /// </summary>
        private void CreateDeviceConfigurations()
        {
            foreach (var port in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBlacklightCard))
            {
                var port1 = port;
                var deviceName = GetDeviceName(port1);
                var bc = CreateBdc(port1, deviceName);
                if (bc == null)
                {
                    log.TraceEvent(TraceEventType.Error, 0,
                                   $"Could not get {nameof(DeviceConfiguration)} for blacklight port {port}");
                    // Skips only this port; later ports are still configured and notified.
                    continue;
                }

                configurations[port] = bc;

                // This runs inside the constructor, before any handler can be connected or any
                // subscriber added, so these notifications reach nobody.
                NotifyListenersOfConfigChange(bc);
            }
        }

        /// <summary>
        /// When the device name of a blacklight port changes, a new dual domain configuration
        /// for that port is created.
        /// </summary>
        /// <param name="argsObject"></param>
        /// <param name="args"></param>
        private void DeviceNameChanged(object argsObject, IntValueEventArgs args)
        {
            // args.IntValue carries the port number of the renamed device.
            if (args == null)
            {
                return;
            }

            BlacklightPortMode mode;
            if (!modes.TryGetValue(args.IntValue, out mode))
            {
                PriroraAssert.Assert(false);
                return;
            }

            // In concentrator mode the port is always rebuilt with an empty name, whatever name
            // the provider now holds.
            if (BlacklightPortModeExtensiosns.IsConcentratorMode(mode))
            {
                RecreateDualDomainConfiguration(args.IntValue, core: string.Empty);
                log.TraceEvent(TraceEventType.Verbose, 0,
                               $"Changing to concentrator mode on blacklight port {args.IntValue}, " +
                               "configuration refreshed with blank name.");
            }
            else if (BlacklightPortModeExtensiosns.IsBridgeMode(mode))
            {
                var deviceName = GetDeviceName(args.IntValue);

                // A rename from one non-empty name to another is done in two steps. For example,
                // going from stored "A" to "B" rebuilds with "" and then with "B". Going from
                // stored "" to "B", or from any name to "", rebuilds once.
                var devNameChanging = !string.IsNullOrEmpty(deviceName) 
                                   && IsDeviceNameChanging(args.IntValue, deviceName);

                if (devNameChanging)
                {
                    RecreateDualDomainConfiguration(args.IntValue, core: string.Empty);
                }
                RecreateDualDomainConfiguration(args.IntValue, deviceName);

                log.TraceEvent(TraceEventType.Verbose, 0,
                               $"Bridge device name on blacklight port {args.IntValue} changed to {deviceName}.");
            }
            else
            {
                PriroraAssert.Assert(false,
                                 $"Blacklight bridge configuration failed as blacklight port mode {mode} not handled.");
            }
        }

        /// <summary>
        /// When the BlacklightPortMode of a Blacklight TDM port changes, record it here for use by DeviceNameChanged.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="port"></param>
        private void DsModeChanged(ValueEventArgs args, int port)
        {
            // Value args of any other type are ignored, so no mode is recorded for them.
            var eargs = args as EnumValueEventArgs<BlacklightPortMode>;
            if (eargs == null)
            {
                return;
            }

            modes[port] = eargs.EnumValue;
        }

        private void ChcCountChanged(object sender, EventArgs args)
        {
            // The sender is the channel configuration whose VTL count changed. Its port is rebuilt
            // using the name the provider returns now.
            var bdc = sender as BlacklightBridgeDualDomainChannelsConfiguration;
            if (bdc != null)
            {
                RecreateDualDomainConfiguration(bdc.BlacklightPortNumber,
                                                       GetDeviceName(bdc.BlacklightPortNumber));
            }
        }

        #endregion

        #region Utility

        private string GetDeviceName(int blkPortNumber)
        {
            return BlacklightBridgeDeviceNameProvider.GetDeviceName(blkPortNumber);
        }

        private void RecreateDualDomainConfiguration(int tdmPortNumber, string core)
        {
            // If CreateBdc fails, no handler or subscriber is told anything.
            var bc = CreateBdc(tdmPortNumber, core);
            if (bc == null)
            {
                return;
            }

            RecreateDualDomainConfiguration(bc);
        }

        private void RecreateDualDomainConfiguration(DeviceConfiguration config)
        {
            // "Changing" is sent before storing, so during that call
            // GetConfigurationAtTdmPortNumber still returns the previous configuration.
            PropagateDeviceConfigChange(config);

#pragma warning disable S1067
            // Equals compares channel configurations by reference. A rebuild from the same channel
            // objects with the same name and port therefore keeps the stored instance, which still
            // reads the new counts live.
            if (!configurations.ContainsKey(config.TdmPortNumber) ||
                !configurations[config.TdmPortNumber].Equals(config))
#pragma warning restore S1067
            {
                log.TraceEvent(TraceEventType.Information, 0, "Storing {0}.", config);
                configurations[config.TdmPortNumber] = config;
            }

            // Listeners are notified even when the stored configuration was left unchanged.
            NotifyListenersOfConfigChange(config);
        }

        internal void ConnectConfigurator(IHandlesDualDomainConfiguation configurationUpdater)
        {
            // The first handler stays connected. Later calls are logged and ignored.
            if (configurationChangeHandler != null)
            {
                log.TraceEvent(TraceEventType.Warning, 0,
                               "An attempt was made to attach multiple configuration handlers.");
                return;
            }

            configurationChangeHandler = configurationUpdater;
        }

        public ISpecifiesDualDomainDevice GetConfigurationAtTdmPortNumber(int tdmPortNumber)
        {
            DeviceConfiguration result;
            return configurations.TryGetValue(tdmPortNumber, out result) ? result : null;
        }

        public ISpecifiesDualDomainDevice GetConfigurationOfDevice(string deviceName)
        {
            // Returns the first match in dictionary order. With an empty name, several ports in
            // concentrator mode can match.
            return configurations.Values.FirstOrDefault(c => c.DeviceName == deviceName);
        }

        private void PropagateDeviceConfigChange(DeviceConfiguration config)
        {
            configurationChangeHandler?.HandleConfigurationChanging(config);
        }

        private void NotifyListenersOfConfigChange(DeviceConfiguration config)
        {
            // The connected handler is told before ConfigurationChanged subscribers are.
            configurationChangeHandler?.HandleConfigurationChanged(config);

            configurationChanged?.Invoke(this, EventArgs.Empty);
        }

        private bool IsDeviceNameChanging(int tdmPortNumber, string deviceName)
        {
            DeviceConfiguration currentDeviceConfig;
            if (configurations.TryGetValue(tdmPortNumber, out currentDeviceConfig))
            {
                // Returns false when there is no stored configuration or the stored name is null
                // or empty. It returns true only when a stored non-empty name differs from the new
                // one.
                return !string.IsNullOrEmpty(currentDeviceConfig.DeviceName)
                    && (!currentDeviceConfig.DeviceName.Equals(deviceName));
            }
            return false;
        }

        #endregion
    }
}
