/*
 * Clears routes when a primary port's configured mode changes. Once the port drivers are built,
 * OnPortDriversBuilt subscribes to the mode-changed event of each primary port driver. Each event
 * goes through ChangePortMode, which compares the new mode with a single stored mode. Leaving a
 * concentrator mode unmakes the port's local MADI routes. Leaving a bridge mode first unmakes the
 * reported dual-domain routes and then the local MADI routes. The new mode is then stored. One
 * currentPortMode field serves every port, so the comparison is against the last mode seen on any
 * port.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.IODevice.NetworkTypes;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.UtilsLib.IO;
using PRIRORA.UtilsLib.Loggable;
using PRIRORA.UtilsLib.Mac;
using PRIRORA.UtilsLib.Reflection;
using PRIRORA.XLightBridge.Driver;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.CmdInterp;
using PRIRORA.HardwareDevices;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BookmarkSerializerDatabaseEditor : ServerBootstrapComponent
    {
        readonly BlacklightPortDriversManager                 portDriversManager;
        readonly AggregatedDualDomainRoutesReporter           dualDomainRoutesReporter;
        readonly RouteDatabase                                      routeDatabase;
        /// <summary>
        /// Holds the mode last passed to ChangePortMode for any port; before the first change it is
        /// the enum's default value.
        /// </summary>
        BlacklightPortMode                                      currentPortMode;

        static readonly SeverityTraceSource trace = new SeverityTraceSource(typeof(BookmarkSerializerDatabaseEditor).ToString(), SourceLevels.Warning);

        [ImportingConstructor]
        BookmarkSerializerDatabaseEditor(BlacklightPortDriversManager blacklightPortDriversManager, AggregatedDualDomainRoutesReporter aggregatedDualDomainRoutesReporter, RouteDatabase routeDatabase)
        {
            this.portDriversManager = blacklightPortDriversManager;
            this.dualDomainRoutesReporter = aggregatedDualDomainRoutesReporter;
            this.routeDatabase = routeDatabase;

            this.portDriversManager.AddPortDriversBuiltHandlerOrCall(this.OnPortDriversBuilt); 
        }

        void OnPortDriversBuilt(object sender, EventArgs eventArgs)
        {
            foreach (PrimaryBlacklightPortDriver prim in this.portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                prim.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += this.OnBlacklightPortModeChanged;
            }
        }

        void ChangePortMode(BlacklightPortMode newMode, int portNumber)
        {
            // Only the three listed modes are expected as targets; Madi is never a target here.
            PriroraAssert.Assert(newMode==BlacklightPortMode.BlacklightIIBridge || newMode==BlacklightPortMode.Recwide || newMode==BlacklightPortMode.Concentrator);

            // A repeated report of the same mode does nothing, so routes are not unmade twice.
            if (this.currentPortMode == newMode)
            {
                return;
            }

            // Concentrator mode has only local routes to clear, while bridge mode also has
            // dual-domain routes, which are removed before the local ones.
            if (this.currentPortMode.IsConcentratorMode())
            {
                this.UnmakeLocalMadiRoutes(portNumber);
            }
            else if (this.currentPortMode.IsBridgeMode())
            {
                this.UnmakeDualDomainRoutes();
                this.UnmakeLocalMadiRoutes(portNumber);
            }
            else
            {     
                // Any other previous mode is expected to be plain Madi, which has nothing to
                // unmake.
                PriroraAssert.Assert(this.currentPortMode == BlacklightPortMode.Madi);
            }

            // The mode is stored even if unmaking failed, so a later event for the same mode will
            // not retry.
            this.currentPortMode = newMode;
        }

        void OnBlacklightPortModeChanged(object sender, EventArgs eventArgs)
        {
            // Events without BlacklightPortModeEventArgs are ignored.
            var args = eventArgs as BlacklightPortModeEventArgs;
            if (args != null)
            {
                this.ChangePortMode(args.EnumValue, args.PortNumber);
            }
        }

        void UnmakeDualDomainRoutes()
        {
            // Each reported route is replaced by the database route with the same source and
            // destination addresses, and routes that have no match are dropped. ToList makes every
            // UnmakeRoute call run before Any checks the results, so one failure does not stop the
            // rest. A single error is logged if any result is not Ok.
            if (dualDomainRoutesReporter.Routes.Select(this.LookupRoute)
                    .WhereNotNull()
                    .Select(Router.Instance.RoutingServer.UnmakeRoute)
                    .ToList()
                    .Any(result => result != Result.Ok))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to unmake all DDR routes.");
            }     
        }

        void UnmakeLocalMadiRoutes(int blacklightPortNumber)
        {
            // The main DSP primary driver for this port is required; the assert checks it before
            // it is used.
            PrimaryBlacklightPortDriver blacklightPortDriver = portDriversManager.GetMainDspPrimaryBlacklightPortDriver(blacklightPortNumber);
            PriroraAssert.Assert(blacklightPortDriver != null);

            // Only MainDspCorePrimaryMadiPortDriver drivers are handled; for each one, every route
            // within its net slot's domain is unmade.
            blacklightPortDriver.MadiOnBlacklight.PrimaryMadiPortDrivers
                .OfType<MainDspCorePrimaryMadiPortDriver>()
                .Select(driver => driver.MadiPortNetDomains)
                .ForEach(domains => Router.Instance.RoutingServer.UnmakeAllRoutesWithinDomain(domains.NetSlot.Address, "RemoveLocalRoutes"));
        }

        Route LookupRoute(Route route)
        {
            // The reporter's route is used only for its addresses; the database's own route object
            // is the one passed to UnmakeRoute.
            return routeDatabase.GetRoute(route.Source.Address, route.Destination.Address);
        }
    }
}
