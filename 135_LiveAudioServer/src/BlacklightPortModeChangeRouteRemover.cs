/*
 * Removes routes when a primary blacklight port's configured mode changes. Once the port drivers
 * are built, it subscribes to the mode-change event of every primary port driver. Each event
 * passes the new mode and port number to ExecuteNumsOnBlacklightPortModeChange, which clears
 * routes based on the mode last recorded and then records the new one. Leaving a concentrator mode
 * unmakes the local routes inside the port's MADI domains. Leaving a bridge mode also unmakes
 * every dual-domain route first.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using BlacklightPortMode = PRIRORA.NetworkTypes.IODevice.BlacklightPortMode;
using PRIRORA.DualDomainRouting.Reporting;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BlacklightPortModeChangeRouteRemover : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private BlacklightPortModeChangeRouteRemover(
            BlacklightPortDriversManager defBlacklightPortDriversManager,
            AggregatedDualDomainRoutesReporter defAggregatedDualDomainRoutesReporter)
        {
            _blacklightPortDriversManager = defBlacklightPortDriversManager;
            _aggregatedDualDomainRoutesReporter = defAggregatedDualDomainRoutesReporter;
            _blacklightPortDriversManager.AddPortDriversBuiltHandlerOrCall(RegisterForBlacklightPortModeChangeNotifications);
        }

        private static readonly SeverityTraceSource TraceSource
            = new SeverityTraceSource(
                $"{nameof(LiveAudioServer)}.{nameof(BlacklightPortModeChangeRouteRemover)}",
                SourceLevels.Warning);

        /// <summary>
        /// A single last-seen mode shared by all ports, starting at SrcDst. A change on any port is
        /// compared against it and then overwrites it.
        /// </summary>
        BlacklightPortMode _blacklightPortMode = BlacklightPortMode.SrcDst;
        private readonly BlacklightPortDriversManager _blacklightPortDriversManager;
        private readonly AggregatedDualDomainRoutesReporter _aggregatedDualDomainRoutesReporter;

        private void RegisterForBlacklightPortModeChangeNotifications(object sender, EventArgs e)
        {
            foreach (var primaryBlacklightPortDriver in _blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                primaryBlacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged
                    += ConfiguredBlacklightPortModeChangedHandler;
            }
        }

        /// <summary>
        /// Example: starting from SrcDst, a change to Dst removes nothing and records Dst, and a
        /// repeated Dst is then ignored. The new mode must be E20, Dst or Src, so SrcDst is only
        /// ever the starting value.
        /// </summary>
        private void ExecuteNumsOnBlacklightPortModeChange(BlacklightPortMode blacklightPortMode, int portNumber)
        {
            PriroraAssert.Assert(
                blacklightPortMode == BlacklightPortMode.E20
                || blacklightPortMode == BlacklightPortMode.Dst
                || blacklightPortMode == BlacklightPortMode.Src);

            if (_blacklightPortMode == blacklightPortMode) return;

            if (_blacklightPortMode.IsConcentratorMode())
            {
                RemoveRoutes(portNumber);
            }
            else if (_blacklightPortMode.IsBridgeMode())
            {
                // Dual-domain routes are unmade before the port's local domain routes are cleared.
                UnmakeRoutesToOrFromBridge();
                RemoveRoutes(portNumber);
            }
            else
            {
                PriroraAssert.Assert(_blacklightPortMode == BlacklightPortMode.SrcDst);
            }

            _blacklightPortMode = blacklightPortMode;
        }

        private void ConfiguredBlacklightPortModeChangedHandler(object sender, EventArgs e)
        {
            // Events carrying any other argument type are ignored.
            if (e is BlacklightPortModeEventArgs blacklightPortModeEventArgs)
            {
                ExecuteNumsOnBlacklightPortModeChange(
                    blacklightPortModeEventArgs.EnumValue,
                    blacklightPortModeEventArgs.PortNumber);
            }
        }

        private void UnmakeRoutesToOrFromBridge()
        {
            // Reported routes are matched to routing-database routes by source and destination
            // address, and those with no database entry are dropped. If none remain, nothing is
            // logged or unmade. Unlike RemoveRoutes, this covers every reported dual-domain route,
            // not just those of the changing port.
            Route[] ddrRoutes = _aggregatedDualDomainRoutesReporter.Routes
                .Select(route => RouteDatabase.Instance.GetRoute(route.Source.Address, route.Destination.Address))
                .WhereNotNull()
                .ToArray();

            if (ddrRoutes.Length == 0)
                return;

            TraceSource.TraceInformation(
                "Starting to unmake {0} dual-domain route(s) in advance of the configured blacklight port mode changing."
                    .FormatInvariant(ddrRoutes.Length));

            // One non-OKAY result in the batch is enough to log the error, and the finishing
            // message is logged either way.
            if (Router.Instance.RoutingServer.UnmakeRoutes(ddrRoutes, "RemoveDdrRoutes")
                .Any(keyValuePair => keyValuePair.Value != Result.OKAY))
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to unmake all DDR routes.");
            }

            TraceSource.TraceInformation(
                "Finished unmaking dual-domain route(s) in advance of the configured blacklight port mode changing.");
        }

        private void RemoveRoutes(int portNumber)
        {
            PrimaryBlacklightPortDriver blacklightPortDriver
                = _blacklightPortDriversManager.GetMainDspPrimaryBlacklightPortDriver(portNumber);
            PriroraAssert.Assert(blacklightPortDriver != null);

            // Only MainDspCorePrimaryMadiPortDriver instances are used, and for each of them every
            // route within its NetSlot domain is unmade.
            blacklightPortDriver.MadiOnBlacklight.PrimaryMadiPortDrivers
                .OfType<MainDspCorePrimaryMadiPortDriver>()
                .Select(primaryMadiPortDriver => primaryMadiPortDriver.MadiPortNetDomains)
                .ForEach(madiPortNetDomains =>
                    Router.Instance.RoutingServer.UnmakeAllRoutesWithinDomain(
                        madiPortNetDomains.NetSlot.Address, "RemoveLocalRoutes"));
        }
    }
}
