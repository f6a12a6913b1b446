using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
    /// <summary>
    /// When a Blacklight port leaves concentrator or bridge mode, the routes within the
    /// domains of its main DSP MADI ports are unmade.
    /// When it leaves bridge mode, all routes reported in the DDR domain are unmade first.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    sealed class AddLocalRouteRemovingOnInputUnmonitorAndHandleVirtualTieLineGroupingRuleUpdates
        : ServerBootstrapComponent
    {
        // Constructor marked for import by MEF
        [ImportingConstructor]
        // ReSharper disable once UnusedMember.Local
        private AddLocalRouteRemovingOnInputUnmonitorAndHandleVirtualTieLineGroupingRuleUpdates(
            BlacklightPortDriversManager blacklightPortDriversManager,
            AggregatedDualDomainRoutesReporter aggregatedDualDomainRoutesReporter,
            RouteDatabase routeDatabase
            )
        {
            m_blacklightPortDriversManager = blacklightPortDriversManager;
            m_aggregatedDualDomainRoutesReporter = aggregatedDualDomainRoutesReporter;
            m_routeDatabase = routeDatabase;

            // Registers now or waits for the port drivers to be built, so the mode handlers can
            // subscribe to every primary port driver.
            m_blacklightPortDriversManager.AddPortDriversBuiltHandlerOrCall(OnBlacklightPortDriversBuilt);
        }

        private static readonly SeverityTraceSource s_logger =
            new SeverityTraceSource("LiveAudioServer.AddLocalRouteRemovingOnInputUnmonitorAndHandleVirtualTieLineGroupingRuleUpdates",
                SourceLevels.Warning);

        /// <summary>
        /// Holds the last mode of the port whose change is being handled, loaded per port from
        /// the map below.
        /// </summary>
        private BlacklightPortMode m_previousBlacklightPortMode;

        private readonly Dictionary<int, BlacklightPortMode> m_previousBlacklightPortModesByPort =
            new Dictionary<int, BlacklightPortMode>();

        private readonly BlacklightPortDriversManager m_blacklightPortDriversManager;

        private readonly AggregatedDualDomainRoutesReporter m_aggregatedDualDomainRoutesReporter;

        private readonly RouteDatabase m_routeDatabase;

        private void OnBlacklightPortDriversBuilt(object sender, EventArgs e)
        {
            foreach (PrimaryBlacklightPortDriver primaryBlacklightPortDriver in m_blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                primaryBlacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged +=
                    OnBlacklightPortModeChanged;
            }
        }

        // This event is raised even if the new mode is the same as the old.
        private void OnBlacklightPortModeChanged(object sender, EventArgs eventArgs)
        {
            BlacklightPortModeEventArgs args = eventArgs as BlacklightPortModeEventArgs;
            if (args != null)
            {
                OnBlacklightPortModeChanged(args.EnumValue, args.PortNumber);
            }
            else { /* Some other event besides Blacklight port mode change */}
        }

        private void OnBlacklightPortModeChanged(BlacklightPortMode normalizedBlacklightPortMode, int portNumber)
        {
            PriroraAssert.Assert(normalizedBlacklightPortMode == BlacklightPortMode.Concentrator ||
                   normalizedBlacklightPortMode == BlacklightPortMode.Bridge ||
                   normalizedBlacklightPortMode == BlacklightPortMode.Disabled
                   );

            BlacklightPortMode previousModeOfPort;
            m_previousBlacklightPortModesByPort.TryGetValue(portNumber, out previousModeOfPort);
            PreviousBlacklightPortMode = previousModeOfPort;

            // The mode event also fires when the mode is unchanged, so without this check the
            // routes would be unmade again with nothing to clear.
            if (PreviousBlacklightPortMode == normalizedBlacklightPortMode)
            {
                // Nothing changed.
                return;
            }

            // Cleanup is chosen by the mode being left, not by the new one, so Disabled to Bridge
            // unmakes nothing.
            if ((PreviousBlacklightPortMode).IsConcentratorMode())
            {
                // Concentrator to Bridge OR Concentrator to Disabled
                AddLocalRoutesBetweenTransformedInputAndOutputPaths(portNumber);
            }
            else if (PreviousBlacklightPortMode.IsBridgeMode())
            {
                // Bridge to Concentrator OR Bridge to Disabled
                RemoveAllLocalRoutesInDdrDomain();
                AddLocalRoutesBetweenTransformedInputAndOutputPaths(portNumber);
            }
            else
            {
                // No mode has been seen yet
                PriroraAssert.Assert(PreviousBlacklightPortMode == default(BlacklightPortMode));
            }

            // This is set only after the cleanup, so a later event is compared with the mode that
            // was cleaned up for.
            PreviousBlacklightPortMode = normalizedBlacklightPortMode;
            m_previousBlacklightPortModesByPort[portNumber] = normalizedBlacklightPortMode;
        }

        /// <summary>
        /// Unmakes every route reported in the DDR domain that is still in the route database.
        /// </summary>
        private void RemoveAllLocalRoutesInDdrDomain()
        {
            // Reported routes are matched against the route database by source and destination,
            // and only the ones still there are unmade.
            bool anyFailed = m_aggregatedDualDomainRoutesReporter
                .Routes
                .Select(LookUpRoute)
                .WhereNotNull()
                .Select(Router.Instance.RoutingServer.UnmakeRoute)
                .Count(r => r != Result.Success) > 0;
            if (anyFailed)
            {
                s_logger.TraceEvent(TraceEventType.Error, 0,
                    "Failed to unmake all DDR routes.");
            }
            else { /* No failure */ }
        }

        private void AddLocalRoutesBetweenTransformedInputAndOutputPaths(int blacklightPortNumber)
        {
            PrimaryBlacklightPortDriver drv = m_blacklightPortDriversManager
                                                  .GetMainDspPrimaryBlacklightPortDriver(blacklightPortNumber);
            PriroraAssert.Assert(drv != null);

            // Only main DSP core MADI ports are cleared; other MADI port drivers on the same
            // Blacklight are skipped.
            drv.MadiOnBlacklight
               .PrimaryMadiPortDrivers
               .OfType<MainDspCorePrimaryMadiPortDriver>()
               .Select(p => p.MadiPortNetDomains)
               .ForEach(RemoveLocalRoutesInDomain);
        }

        private Route LookUpRoute(Route r)
        {
            return m_routeDatabase.GetRoute(
                r.Source.Address,
                r.Destination.Address);
        }

        private void RemoveLocalRoutesInDomain(MadiPortNetDomains domains)
        {
            // The reason text passed here is the same for every domain cleared this way.
            Router.Instance.RoutingServer.UnmakeAllRoutesWithinDomain(
                domains.NetSlot.Address,
                "RemoveLocalRoutes");
        }

        private BlacklightPortMode PreviousBlacklightPortMode
        {
            get { return m_previousBlacklightPortMode; }
            set { m_previousBlacklightPortMode = value; }
        }
    }
}
