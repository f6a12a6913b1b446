/*
 * Registers with the port drivers manager so that, once the drivers are built, it subscribes to
 * the configured-mode change event of each primary Blacklight port. On each change it looks up the
 * mode last recorded for that port and does nothing if the mode is the same. Leaving concentrator
 * mode removes the local routes on that port's MADI domains. Leaving bridge mode first unmakes
 * every reported DDR route and then removes the local routes. Only after that is the new mode
 * recorded for the port.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace LiveAudioServer
{
    /// <summary>
    /// When all blacklight port drivers have been built, keeps track of changes to the blacklight port mode of the drivers, and unmakes
    /// DDR routes and local routes when a port leaves bridge or concentrator mode
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BlacklightPortModeRouteCleaner : ServerBootstrapComponent
    {
        [ImportingConstructor]
        BlacklightPortModeRouteCleaner(BlacklightPortDriversManager blacklightPortDriversManager,
                                 AggregatedDualDomainRoutesReporter aggregatedDualDomainRoutesReporter,
                                 RouteDatabase routingDatabase)
        {
            _portDriversManager = blacklightPortDriversManager;
            _dualDomainRoutesReporter = aggregatedDualDomainRoutesReporter;
            _routeDatabase = routingDatabase;

            // The handler is passed to the manager here; subscription to mode changes happens
            // inside OnPortDriversBuilt.
            _portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
        }

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("LiveAudioServer.EditorFactoryGroupAttribute", SourceLevels.Warning);

        private void OnPortDriversBuilt(object sender, System.EventArgs e)
        {
            // Only primary port drivers are subscribed, so mode changes reach this class only
            // through them.
            foreach (var port in _portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                port.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += OnPortModeChanged;
            }
        }

        private void HandlePortModeChange(BlacklightPortMode mode, int portNumber)
        {
            // The handler expects the new mode to be one of these three; a change to any other
            // mode fails this assertion.
            PriroraAssert.Assert(mode == BlacklightPortMode.Bridge ||
                           mode == BlacklightPortMode.BlacklightIIBridge ||
                           mode == BlacklightPortMode.Concentrator);

            BlacklightPortMode previousPortMode;
            // On the first change for a port, the previous mode is the enum's default value, which
            // the final else branch expects to be Regular.
            _currentPortMode = _portModes.TryGetValue(portNumber, out previousPortMode) ? previousPortMode : default(BlacklightPortMode);
            if (_currentPortMode == mode) return;

            // The concentrator test runs before the bridge test, so a mode that passes both is
            // handled as concentrator.
            if (_currentPortMode.IsConcentratorMode())
            {
                RemoveLocalRoutes(portNumber);
            }
            else if (_currentPortMode.IsBridgeMode())
            {
                // The DDR unmake step is not limited to this port: it unmakes every route the
                // aggregated reporter lists, and only after that are this port's local routes
                // removed.
                UnmakeDualDomainRoutes();
                RemoveLocalRoutes(portNumber);
            }
            else
            {
                PriroraAssert.Assert(_currentPortMode == BlacklightPortMode.Regular);
            }

            // A mode is held per port, so changes on different ports are never compared against
            // each other.
            _currentPortMode = mode;
            _portModes[portNumber] = mode;
        }

        private void OnPortModeChanged(object sender, System.EventArgs e)
        {
            var blacklightPortModeEventArgs = e as BlacklightPortModeEventArgs;

            if (blacklightPortModeEventArgs != null)
            {
                HandlePortModeChange(blacklightPortModeEventArgs.EnumValue, blacklightPortModeEventArgs.PortNumber);
            }
        }

        private void UnmakeDualDomainRoutes()
        {
            // Each reported route is looked up again in the route database by source and
            // destination addresses. Routes not found there come back null and are dropped before
            // any unmake call.
            var tryRemoveAllDDRRoutes = _dualDomainRoutesReporter.Routes
                .Select(LookUpRoute)
                .WhereNotNull()
                .Select(PRIRORA.RoutingEngine.Router.Instance.RoutingServer.UnmakeRoute)
                .ToList();
            // ToList runs every unmake call first, so a route that does not report RouteUnmade
            // does not stop the routes after it from being unmade.
            if (tryRemoveAllDDRRoutes.Any(result => result != Result.RouteUnmade))
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to unmake all DDR routes.");
            }
        }

        private void RemoveLocalRoutes(int portNumber)
        {
            // Local routes are removed through the main DSP driver for the port; the assertion
            // expects one to exist for any port whose mode changes.
            var portDriver = _portDriversManager.GetMainDspPrimaryBlacklightPortDriver(portNumber);
            PriroraAssert.Assert(portDriver != null);
            // For every main DSP core primary MADI port driver on this Blacklight port, all routes
            // within its net slot's domain are unmade, tagged "RemoveLocalRoutes".
            portDriver.MadiOnBlacklight.PrimaryMadiPortDrivers.OfType<PRIRORA.BulkIO.MainDspCorePrimaryMadiPortDriver>().Select(driver => driver.MadiPortNetDomains).ForEach(domains => PRIRORA.RoutingEngine.Router.Instance.RoutingServer.UnmakeAllRoutesWithinDomain(domains.NetSlot.Address, "RemoveLocalRoutes"));
        }

        Route LookUpRoute(Route route)
        {
            // Returns the database's own record for the route, or null when there is none, which
            // the caller filters out.
            return _routeDatabase.GetRoute(route.Source.Address, route.Destination.Address);
        }

        private readonly BlacklightPortDriversManager _portDriversManager;
        private readonly AggregatedDualDomainRoutesReporter _dualDomainRoutesReporter;
        private readonly RouteDatabase _routeDatabase;
        /// <summary>
        /// Holds only the most recent change on any port; per-port history lives in _portModes.
        /// </summary>
        private BlacklightPortMode _currentPortMode;
        private readonly Dictionary<int, BlacklightPortMode> _portModes = new Dictionary<int, BlacklightPortMode>();
    }
}
