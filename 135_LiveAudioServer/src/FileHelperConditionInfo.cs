/*
 * Clears routes when a Blacklight port's mode changes. After all port drivers are built, it
 * subscribes to each driver's configured port mode provider. A switch to Madi unmakes every route
 * within the net domains of the MADI ports on that port's main DSP primary driver. A switch to
 * MainDspBlacklightPort unmakes each route reported by the aggregated dual-domain routes reporter
 * that is also found in the local route database.
 */
namespace LiveAudioServer
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.Blacklight;
    using PRIRORA.DualDomainRouting.Reporting;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Composition;

    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class FileHelperConditionInfo : IServerBootstrapComponent
    {
        readonly BlacklightPortDriversManager _blacklightPortDriversManager;
        readonly AggregatedDualDomainRoutesReporter _aggregatedRoutesReporter;
        /// <summary>
        /// Turns each reported source and destination pair back into a stored route object that the
        /// routing server can unmake.
        /// </summary>
        readonly RouteDatabase _localRouteDatabase;

        [ImportingConstructor]
        FileHelperConditionInfo(BlacklightPortDriversManager blacklightPortDriversManager, AggregatedDualDomainRoutesReporter aggregatedRoutesReporter, DomainsManager domainsManager, RouteDatabase localRouteDatabase)
        {
            _blacklightPortDriversManager = blacklightPortDriversManager;
            _aggregatedRoutesReporter = aggregatedRoutesReporter;
            _localRouteDatabase = localRouteDatabase;

            _blacklightPortDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
        }

        static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("LiveAudioServer.FileHelperConditionInfo");

        void OnPortDriversBuilt(object sender, EventArgs e)
        {
            foreach (var bppd in _blacklightPortDriversManager.AllBlacklightPortDrivers)
                bppd.ConfiguredBlacklightPortModeProvider.BlacklightPortModeChanged += OnBlacklightPortModeChanged;
        }
        
        void UpdateRoutingForPortDriver(BlacklightPortMode newMode, int portNumber)
        {
            PriroraAssert.Assert((newMode == BlacklightPortMode.Madi) || (newMode == BlacklightPortMode.MainDspBlacklightPort)); // Only Madi and MainDsp are supported at this time.

            if (newMode == BlacklightPortMode.Madi)
            {
                var mainDspPrimaryBlacklightPortDriver = _blacklightPortDriversManager.GetMainDspPrimaryBlacklightPortDriver(portNumber);
                // Without a main DSP primary driver for the port there are no MADI domains to
                // clear, so the change is logged and dropped.
                if (mainDspPrimaryBlacklightPortDriver == null)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, $"There is no Main Dsp PrimaryBlacklightPortDriver for port {portNumber}");
                    return;
                }

                // Only MainDspCorePrimaryMadiPortDriver instances are considered. Routes are
                // unmade per NetSlot address of each one's domain, with the method name passed as
                // the string argument.
                mainDspPrimaryBlacklightPortDriver.MadiOnBlacklight.PrimaryMadiPortDrivers.OfType<PRIRORA.BulkIO.MainDspCorePrimaryMadiPortDriver>().
                    Select(d => d.MadiPortNetDomains).ForEach(madiPortNetDomains => PRIRORA.RoutingEngine.Router.Instance.RoutingServer.UnmakeAllRoutesWithinDomain(madiPortNetDomains.NetSlot.Address, "UpdateRoutingForPortDriver"));

                // This return keeps a Madi switch from also unmaking the dual-domain routes
                // handled below.
                return;
            }

            // WhereNotNull skips reported routes that are missing from the local database. ToList
            // forces UnmakeRoute to run for every remaining route before Any inspects the results,
            // so the check cannot cut the unmaking short.
            if (_aggregatedRoutesReporter.Routes.Select(r => _localRouteDatabase.GetRoute(r.Source.Address, r.Destination.Address)).WhereNotNull().
                Select(route => PRIRORA.RoutingEngine.Router.Instance.RoutingServer.UnmakeRoute(route)).ToList().Any(result => result != Result.Failure))
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to unmake all DDR routes.");
            }
        }

        void OnBlacklightPortModeChanged(object sender, EventArgs e)
        {
            // Event arguments of any other type are ignored.
            var args = e as BlacklightPortModeEventArgs;
            if (args != null)
                UpdateRoutingForPortDriver(args.EnumValue, args.PortNumber);
        }
    }
}
