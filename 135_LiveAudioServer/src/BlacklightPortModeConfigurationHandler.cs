/*
 * Tears down local routing on a blacklight port when its configured mode changes. Once the port
 * drivers are built, it subscribes to the mode-change event of every primary blacklight port
 * driver. Each event is unwrapped to a mode and a port number and compared with the last mode
 * recorded for that port. On a real change, the work depends on the previous mode: a
 * concentrator-mode port has its MADI connector routes unmade, while a bridge-mode port first has
 * all reported dual-domain routes unmade and then its MADI routes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class BlacklightPortModeConfigurationHandler : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private BlacklightPortModeConfigurationHandler(BlacklightPortDriversManager blacklightPortDrivers,
            AggregatedDualDomainRoutesReporter aggregatedDualDomainRoutesReporter)
        {
            m_blacklightPortDrivers = blacklightPortDrivers;
            m_aggregatedDualDomainRoutesReporter = aggregatedDualDomainRoutesReporter;

            // Mode-change subscriptions need the primary port drivers to exist, so they are set up
            // from the drivers-built callback rather than here.
            m_blacklightPortDrivers.AddPortDriversBuiltHandlerOrCall(BlacklightPortDriversBuiltHandler);
        }

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource(
            "LiveAudioServer.BlacklightPortModeConfigurationHandler", SourceLevels.Warning);

        /// <summary>
        /// Starts at the enum default and holds the last mode seen on any port; transitions are
        /// compared per port using m_mostRecentBlacklightPortModes.
        /// </summary>
        private BlacklightPortMode m_mostRecentBlacklightPortMode;

        /// <summary>
        /// Maps each port number to the last mode handled for it; a port is added only after its
        /// first real change.
        /// </summary>
        private readonly Dictionary<int, BlacklightPortMode> m_mostRecentBlacklightPortModes =
            new Dictionary<int, BlacklightPortMode>();

        private void BlacklightPortDriversBuiltHandler(object sender, EventArgs e)
        {
            foreach (var primaryBlacklightPortDriver in m_blacklightPortDrivers.AllPrimaryBlacklightPortDrivers)
            {
                primaryBlacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged +=
                    BlacklightPortModeChangedEventHandler;
            }
        }

        private void BlacklightPortModeChangedEventHandler(object sender, EventArgs e)
        {
            var eventArgs = e as BlacklightPortModeEventArgs;
            if (eventArgs != null)
                BlacklightPortModeChangedEventHandler(eventArgs.EnumValue, eventArgs.PortNumber);
        }

        private void BlacklightPortModeChangedEventHandler(BlacklightPortMode newBlacklightPortMode, int portNumber)
        {
            PriroraAssert.Assert(newBlacklightPortMode == BlacklightPortMode.F8 ||
                             newBlacklightPortMode == BlacklightPortMode.BridgeVTL ||
                             newBlacklightPortMode == BlacklightPortMode.Bridge);
            BlacklightPortMode mostRecentBlacklightPortMode;
            // For a port not yet recorded, TryGetValue leaves the enum's default value in the
            // local, which then goes through the comparison and the branches below.
            m_mostRecentBlacklightPortModes.TryGetValue(portNumber, out mostRecentBlacklightPortMode);
            // An event that repeats the recorded mode does nothing and updates neither field.
            if (mostRecentBlacklightPortMode == newBlacklightPortMode)
            {
                return;
            }

            // De-provision local stuff
            if (mostRecentBlacklightPortMode.IsConcentratorMode())
            {
                DisableMadiConnectors(portNumber);
            }
            else if (mostRecentBlacklightPortMode.IsBridgeMode())
            {
                // Removes every route the aggregate dual-domain reporter lists, not only this
                // port's routes, before unmaking this port's MADI routes.
                RemoveDdrRoutes();
                DisableMadiConnectors(portNumber);
            }
            else
            {
                // A previous mode that is neither concentrator nor bridge, including the value
                // read for an unrecorded port, is asserted to be Invalid, and nothing is torn down
                // for it.
                PriroraAssert.Assert(mostRecentBlacklightPortMode == BlacklightPortMode.Invalid);
            }

            // The new mode is recorded only after teardown, so the next event is compared against
            // the mode that was actually handled.
            m_mostRecentBlacklightPortModes[portNumber] = newBlacklightPortMode;
            m_mostRecentBlacklightPortMode = newBlacklightPortMode;
        }

        private void RemoveDdrRoutes()
        {
            // Each reported route is resolved to the route database's own entry by source and
            // destination address. Routes the database does not know give null and are dropped, so
            // only known routes reach UnmakeRoutes.
            var routes = m_aggregatedDualDomainRoutesReporter.Routes
                .Select(r => RouteDatabase.Instance.GetRoute(r.Source.Address, r.Destination.Address))
                .WhereNotNull()
                .ToArray();
            if (routes.Length == 0)
                return;

            TraceSource.TraceInformation(
                $"Starting to unmake {routes.Length} dual-domain route(s) in advance of the configured blacklight port mode changing.");
            var results = Router.Instance.RoutingServer.UnmakeRoutes(routes, "RemoveDdrRoutes");
            // DualDomainRemoteSendFailure is this copy's name for the success result (the built
            // DomainFactoryDirectoryManager checks Result.Ok here); any other result value
            // triggers the error trace.
            if (results.Any(kvp => kvp.Value != Result.DualDomainRemoteSendFailure))
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "Failed to unmake all DDR routes.");
            }

            // The finished message is traced whether or not any route failed to unmake.
            TraceSource.TraceInformation(
                $"Finished unmaking dual-domain route(s) in advance of the configured blacklight port mode changing.");
        }

        private void DisableMadiConnectors(int blacklightPortNumber)
        {
            var primaryBlacklightPortDriver =
                m_blacklightPortDrivers.GetMainDspPrimaryBlacklightPortDriver(blacklightPortNumber);
            // The port number must map to a main DSP primary driver; a null here fails the assert.
            PriroraAssert.Assert(primaryBlacklightPortDriver != null);

            // Disable all local MADI connectors: unmake existing routes
            primaryBlacklightPortDriver.MadiOnBlacklight.PrimaryMadiPortDrivers.OfType<MainDspCorePrimaryMadiPortDriver>()
                .Select(m => m.MadiPortNetDomains)
                .ForEach(madiPortNetDomains =>
                {
                    // Only MainDspCorePrimaryMadiPortDriver entries are touched; for each one,
                    // every route inside the domain of its net slot address is unmade.
                    Router.Instance.RoutingServer.UnmakeAllRoutesWithinDomain(madiPortNetDomains.NetSlot.Address,
                        "RemoveLocalRoutes");
                });
        }

        private readonly BlacklightPortDriversManager m_blacklightPortDrivers;
        private readonly AggregatedDualDomainRoutesReporter m_aggregatedDualDomainRoutesReporter;
    }
}
