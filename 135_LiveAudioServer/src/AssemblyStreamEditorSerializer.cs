/*
 * Watches the configured mode of every primary blacklight port and, when a port moves to MADI 1,
 * MADI 2 or concentrator mode, removes the routes tied to its previous mode. Building the port
 * drivers triggers OnPortDriversBuilt, which subscribes to each driver's mode-change event. The
 * handler passes the new mode and port number to ApplyPortMode, which compares them with the mode
 * recorded in portModes. Leaving concentrator mode removes the routes inside the port's local MADI
 * domains. Leaving a bridge mode first removes the dual-domain routes reported by routesReporter,
 * then the local ones. The new mode is recorded only after that teardown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.Blacklight;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
  [Export(typeof(IServerBootstrapComponent))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class AssemblyStreamEditorSerializer : ServerBootstrapComponent
  {
    #region Construction, Finalization, and Disposal

    [ImportingConstructor]
    AssemblyStreamEditorSerializer(BlacklightPortDriversManager portDriversManager,
      AggregatedDualDomainRoutesReporter routesReporter)
    {
      this.portDriversManager = portDriversManager;
      this.routesReporter = routesReporter;
      // OnPortDriversBuilt is registered with the manager so that the mode-change subscriptions
      // are made against the built driver set.
      this.portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
    }

    #endregion Construction, Finalization, and Disposal

    #region Instance Fields

    /// <summary>
    /// Mode of the port currently being applied, loaded from the per-port modes; an unknown port
    /// yields the enum default, which the final branch below asserts is Undeclared.
    /// </summary>
    BlacklightPortMode currentPortMode;
    /// <summary>
    /// Keyed by the port number carried in the event args and written only after a change has been
    /// applied, so a repeated event with the same mode removes nothing.
    /// </summary>
    readonly Dictionary<int, BlacklightPortMode> portModes = new Dictionary<int, BlacklightPortMode>();
    readonly BlacklightPortDriversManager portDriversManager;
    readonly AggregatedDualDomainRoutesReporter routesReporter;

    #endregion Instance Fields
    
    #region Static Fields

    static readonly SeverityTraceSource log = new SeverityTraceSource("LiveAudioServer.AssemblyStreamEditorSerializer",
      SourceLevels.Warning);

    #endregion Static Fields

    #region Instance Methods

    #region Helper Methods

    void OnPortDriversBuilt(object sender,
      EventArgs e)
    {
      foreach (var driver in portDriversManager.AllPrimaryBlacklightPortDrivers)
        driver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += OnBlacklightPortModeChanged;
    }

    void ApplyPortMode(BlacklightPortMode portMode,
      int portNumber)
    {
      // Only these three modes are expected as targets, so Undeclared is never stored for a port.
      PriroraAssert.Assert(portMode == BlacklightPortMode.Madi1 || portMode == BlacklightPortMode.Madi2 ||
        portMode == BlacklightPortMode.Concentrator);

      // On a miss, TryGetValue writes the enum default into the field, which is why the final else
      // branch can treat that value as Undeclared.
      portModes.TryGetValue(portNumber, out currentPortMode);

      // A repeated event with no actual change must not tear down the routes the current mode
      // depends on.
      if (currentPortMode == portMode)
        return;

      // The concentrator check runs first, so a mode that is concentrator mode is never also
      // handled as a bridge mode.
      if (currentPortMode.IsConcentratorMode())
        UnmakeLocalRoutes(portNumber);
      else if (currentPortMode.IsBridgeMode())
      {
        // Dual-domain routes are removed before the port's local routes.
        UnmakeDualDomainRoutes();
        UnmakeLocalRoutes(portNumber);
      }
      else
      {
        PriroraAssert.Assert(currentPortMode == BlacklightPortMode.Undeclared);
      }

      currentPortMode = portMode;
      portModes[portNumber] = portMode;
    }

    void OnBlacklightPortModeChanged(object sender,
      EventArgs e)
    {
      // Events carrying any other argument type are ignored.
      if (e is BlacklightPortModeEventArgs args)
        ApplyPortMode(args.EnumValue,
          args.PortNumber);
    }

    void UnmakeDualDomainRoutes()
    {
      // Each reported route is looked up in the route database by its source and destination
      // addresses, and routes the database does not return are dropped.
      var routes = routesReporter
        .Routes
        .Select(route => RouteDatabase.Instance.GetRoute(route.Source.Address, route.Destination.Address))
        .WhereNotNull()
        .ToArray();

      // With nothing to remove, neither log message is written.
      if (routes.Length == 0)
        return;

      log.TraceInformation(
        $"Starting to unmake {routes.Length} dual-domain route(s) in advance of the configured blacklight port mode changing.");

      // Any result other than Success logs one error. The routes are not retried and the mode
      // change still goes ahead.
      if (Router.Instance.RoutingServer.UnmakeRoutes(routes,
        "RemoveDdrRoutes").Any(result => result.Value != Result.Success))
        log.TraceEvent(TraceEventType.Error,
          0,
          "Failed to unmake all DDR routes.");

      log.TraceInformation(
        "Finished unmaking dual-domain route(s) in advance of the configured blacklight port mode changing.");
    }

    void UnmakeLocalRoutes(int portNumber)
    {
      // Asserts that a main-DSP driver exists for the port, then clears every route within the
      // net-slot domain of each main-DSP-core MADI port driver under it.
      var driver = portDriversManager.GetMainDspPrimaryBlacklightPortDriver(portNumber);
      PriroraAssert.Assert(driver != null);

      ((MadiPortRangeDriver)driver.MadiOnBlacklight)
        .PrimaryMadiPortDrivers
        .OfType<MainDspCorePrimaryMadiPortDriver>()
        .Select(madiDriver => madiDriver.MadiPortNetDomains)
        .ForEach(domains => Router.Instance.RoutingServer.UnmakeAllRoutesWithinDomain(domains.NetSlot.Address,
          "RemoveLocalRoutes"));
    }

    #endregion Helper Methods

    #endregion Instance Methods
  }
}
