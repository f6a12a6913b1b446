using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof (IInhibitsRouting))]
  sealed class BookmarkResolverEditorSerializer : IInhibitsRouting
  {
    [ImportingConstructor]
    BookmarkResolverEditorSerializer(AggregatedDualDomainRoutesReporter routesReporter,
      AggregatedProjectedResourcesUsageReporter resourcesUsageReporter)
    {
      _danteDualDomainRoutesReporter = routesReporter;
      _projectedResourcesUsageReporter = resourcesUsageReporter;
      _hostId = Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost.Address.HostID;
    }

    public void HandlePrepare()
    {
      // Clears per-pass results so each routing pass reports only its own routes.
      _counter.Clear();
    }

    /// <summary>
    /// Only routes requested by this host that cross domains are counted; every other route passes
    /// uninhibited and leaves the counter untouched.
    /// </summary>
    public bool IsRouteInhibited(Route route)
    {
      if (!route.ClientID.Equals(_hostId))
        return false;

      // Route is internal, if these inhibits arise we can cont and make the route.
      if (!route.IsDualDomain(_hostId))
        return false;

      var resourceUsages = _projectedResourcesUsageReporter.Usage;
      var signalFlow = route.GetSignalFlowWithRespectToHost(_hostId);

      // Doesn't matter what is reported show.  If there are no channels available we can't route it in a dual domain manner.
      if (signalFlow == SignalFlows.Unknown)
        return false;

      // Remembers the last flow seen, so cleanup messages name the direction of the last counted
      // route.
      _currSigflow = signalFlow;

      // This needs to be checked else we double count.  The aggregated resources usage reporter will return 0 on the port with insufficient 2:1 redundant channels but
      // since we still have enough to route a single route, the routing engine will continue to route though the port has insufficient channels for 2:1 redundancy.
      if (_danteDualDomainRoutesReporter.SourceIsAlreadyRouted(route.Source.Address))
      {
        // Recorded as made so a source already routed does not count against the remaining
        // bandwidth.
        _counter.Add(false);
        return false;
      }

      var bandWidthUsage = resourceUsages.BandwidthUsageByDanteDirection[signalFlow];
      // Inhibited only when no headroom is left in the route's Dante direction.
      var inhibited = bandWidthUsage.Headroom == 0;
      _counter.Add(inhibited);
      return inhibited;
    }

    public void HandleInhibitedRoute(Route route)
    {
      var factory = GetDisplayNameOptions();
      var srcToDT = route.Source.Address.ToDecoratedString(DecoratedStringFlags.Verbose).ChangeProcess(factory);
      var destToDT = route.Destination.Address.ToDecoratedString(DecoratedStringFlags.Verbose).ChangeProcess(factory);
      StatusBar.SendMessage(new WarningMsgEventArgs(
        $"Route not made: {srcToDT} to {destToDT}.", MsgAssignerArgs.StatusMessageDuration.Medium));
    }

    /// <summary>
    /// Summarises one routing pass: all made, none made, or some made. Nothing is shown when no
    /// dual-domain route was checked.
    /// </summary>
    public void HandleCleanup()
    {
      if (!_counter.Any())
        return;

      // No inhibits, so all routes have been made?
      var noInhibited = _counter.All(x => !x);
      if (noInhibited)
      {
        StatusBar.SendMessage(new StatusMsgEventArgs(
          "All Dante dual-domain routes have been made.",
          MsgAssignerArgs.StatusMessageDuration.Medium));
        return;
      }

      // All inhibited and we made no routes, no dual domain resources available?
      var allInhibited = _counter.All(x => x);
      if (allInhibited)
      {
        StatusBar.SendMessage(new WarningMsgEventArgs(
          $"No routes have been made: Insufficient Dante dual-domain {_currSigflow.ChangeProcess()}.",
          MsgAssignerArgs.StatusMessageDuration.Indefinite));
        return;
      }

      // Routed some, some inhibited, no dual domain resources available?
      StatusBar.SendMessage(new WarningMsgEventArgs(
        $"Some routes have not been made: Insufficient Dante dual-domain {_currSigflow.ChangeProcess()}.",
        MsgAssignerArgs.StatusMessageDuration.Indefinite));
    }

    static DeploymentInfoEditorSerializer GetDisplayNameOptions()
    {
      return DeploymentInfoEditorSerializer.cancelAvailable | DeploymentInfoEditorSerializer.containerDisposed |
             DeploymentInfoEditorSerializer.sessionPosition;
    }

    private readonly List<bool> _counter = new List<bool>();
    private readonly AggregatedDualDomainRoutesReporter _danteDualDomainRoutesReporter;
    private readonly IReportsDualDomainResourcesUsage _projectedResourcesUsageReporter;
    private readonly HostID _hostId;
    private SignalFlows _currSigflow;
  }
}
