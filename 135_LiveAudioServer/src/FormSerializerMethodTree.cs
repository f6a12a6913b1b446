/*
 * Watches the configured mode of every primary Blacklight port and unmakes the routes a
 * concentrator or bridge mode relied on when a port moves away from it. Subscription to the
 * mode-changed events waits until the port drivers are built. Each event goes through
 * HandleContainerModeChange, which compares the new mode with the last one seen and picks the
 * cleanup from the old mode: leaving concentrator mode clears the port's MADI domains, while
 * leaving bridge mode first unmakes the reported dual-domain routes and then clears those domains.
 */
namespace LiveAudioServer
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.Blacklight;

    using PRIRORA.BulkIO;

    using PRIRORA.DualDomainRouting.Reporting;

    using PRIRORA.NetworkTypes.IODevice;

    using PRIRORA.RoutingEngine;

    using PRIRORA.Severity;

    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Platform.Composition;

    /// <summary>
    ///     Unmakes routes when a blacklight port container mode changes away from a concentrator or bridge mode
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class FormSerializerMethodTree : ServerBootstrapComponent
    {
        #region Static Fields/Precalculated Data

        private static readonly SeverityTraceSource Logger =
            new SeverityTraceSource("LiveAudioServer.FormSerializerMethodTree", SourceLevels.Warning);

        #endregion

        #region Precalculated Data

        /// <summary>
        /// Last mode seen from any port; this one field is shared by all ports, so a change on one
        /// port is compared with whatever port changed before it.
        /// </summary>
        private BlacklightPortMode m_containerMode;

        private readonly BlacklightPortDriversManager m_blacklightPortDriversManager;

        private readonly AggregatedDualDomainRoutesReporter m_dualDomainRoutesManager;

        private readonly RouteDatabase m_routeDb;

        #endregion

        #region Interface

        [ImportingConstructor]
        private FormSerializerMethodTree(
            BlacklightPortDriversManager blacklightPortDriversManager,
            AggregatedDualDomainRoutesReporter dualDomainRoutesManager,
            RouteDatabase routeDb)
        {
            this.m_blacklightPortDriversManager = blacklightPortDriversManager;
            this.m_dualDomainRoutesManager = dualDomainRoutesManager;
            this.m_routeDb = routeDb;

            this.m_blacklightPortDriversManager.AddPortDriversBuiltHandlerOrCall(this.OnPortDriversBuilt);
        }

        #endregion

        #region Methods

        private void OnPortDriversBuilt(object sender, EventArgs e)
        {
            // Only primary drivers are subscribed, and a subscription is added each time this
            // handler runs.
            foreach (PrimaryBlacklightPortDriver driver in this.m_blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                driver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged +=
                    this.OnBlacklightPortModeChanged;
            }
        }

        private void HandleContainerModeChange(
            BlacklightPortMode containerMode,
            int oneThroughFour)
        {
            // this System does not support blacklight port container mode NoConnectorInstalled
            PriroraAssert.Assert(
                containerMode == BlacklightPortMode.SC_Mode 
                || containerMode == BlacklightPortMode.BlacklightBridgeMode 
                || containerMode == BlacklightPortMode.XLightBridgeMode);

            // Same mode as before means there is nothing to clean up and the stored mode stays as
            // it is.
            if (this.m_containerMode == containerMode)
            {
                return;
            }

            // The cleanup is chosen by the mode being left, not the one being entered.
            if (this.m_containerMode.IsConcentratorMode())
            {
                this.CheckPortContainerModeIsNotBridge(oneThroughFour);
            }
            else if (this.m_containerMode.IsBridgeMode())
            {
                this.CheckContainerIsNotBridge();
                this.CheckPortContainerModeIsNotBridge(oneThroughFour);
            }
            else
            {
                PriroraAssert.Assert(
                    this.m_containerMode == BlacklightPortMode.NoConnectorInstalled);
            }

            // Stored only after the cleanup, so the next event compares against this mode.
            this.m_containerMode = containerMode;
        }

        private void OnBlacklightPortModeChanged(object sender, EventArgs e)
        {
            // Events carrying any other argument type are ignored.
            BlacklightPortModeEventArgs blacklightPortModeEventArgs
                = e as BlacklightPortModeEventArgs;
            if (blacklightPortModeEventArgs != null)
            {
                this.HandleContainerModeChange(
                    blacklightPortModeEventArgs.EnumValue,
                    blacklightPortModeEventArgs.PortNumber);
            }
        }

        private void CheckContainerIsNotBridge()
        {
            // Each reported DDR route is mapped to its local route in the database; routes with no
            // local match are skipped. Any result other than RouteNotPermitted counts as a
            // failure. Every route is unmade before the results are checked.
            if (this.m_dualDomainRoutesManager
                .Routes
                .Select(this.RouteLocal)
                .WhereNotNull()
                .Select(Router.Instance.RoutingServer.UnmakeRoute)
                .ToList()
                .Any(t => t != Result.RouteNotPermitted))
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "Failed to unmake all DDR routes.");
            }
        }

        private void CheckPortContainerModeIsNotBridge(
            int oneThroughFour)
        {
            PrimaryBlacklightPortDriver blacklightPortDriver =
                this.m_blacklightPortDriversManager
                .GetMainDspPrimaryBlacklightPortDriver(oneThroughFour);
            // The port number comes straight from the event, so a main DSP driver must exist for
            // every port that can raise one.
            PriroraAssert.Assert(blacklightPortDriver != null);
            // For each MainDsp core MADI port driver on the port, every route within the domain of
            // its net slot address is unmade; other MADI port driver types are skipped by OfType.
            blacklightPortDriver
                .MadiOnBlacklight
                .PrimaryMadiPortDrivers
                .OfType<MainDspCorePrimaryMadiPortDriver>()
                .Select(madiPortDriver => madiPortDriver.MadiPortNetDomains)
                .ForEach(madiSection =>
                    Router.Instance.RoutingServer.UnmakeAllRoutesWithinDomain(
                        madiSection.NetSlot.Address,
                        "RemoveLocalRoutes"));
        }

        /// <summary>
        /// Looks up the locally stored route with the same source and destination addresses, and
        /// that stored route is what gets passed on for unmaking.
        /// </summary>
        private Route RouteLocal(
            Route route)
        {
            return this.m_routeDb.GetRoute(
                route.Source.Address,
                route.Destination.Address);
        }

        #endregion
    }
}
