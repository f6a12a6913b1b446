using System.Collections.Generic;
using System.ComponentModel.Composition;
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
  /// <summary>Handles detecting unviable Dante Dual-domain routes, and providing necessary reporting.</summary>
  [Export(typeof(IInhibitsRouting)), PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class DualDomainRouteInhibitor : IInhibitsRouting
  {
    private readonly AggregatedDualDomainRoutesReporter routesReporter;
    private readonly IReportsDualDomainResourcesUsage resourcesUsageReporter;
    private readonly HostID localHostId;
    private readonly List<bool> routeResults = new List<bool>();
    private SignalFlows lastSignalFlow;

    #region Construction
    // ReSharper disable once SuggestBaseTypeForParameter
    [ImportingConstructor]
    private DualDomainRouteInhibitor(AggregatedDualDomainRoutesReporter routesReporter, AggregatedProjectedResourcesUsageReporter resourcesUsageReporter)
    {
      this.routesReporter = routesReporter;
      this.resourcesUsageReporter = resourcesUsageReporter;
      localHostId = Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost.Address.HostID;
    }

    #endregion
    #region IInhibitsRouting Members
    /// <summary>
    ///   Prepares a database of failed routes.
    /// </summary>
    public void HandlePrepare()
    {
      routeResults.Clear();
    }

    /// <summary>
    ///   Determines whether a route is expected to break, and thus should not be made.
    /// </summary>
    /// <param name="route">Route to consider.</param>
    /// <returns>true if route should be inhibited.</returns>
    public bool IsRouteInhibited(Route route)
    {
      // Only routes whose client is this host are judged here; routes for any other client are
      // never inhibited.
      if (!route.ClientID.Equals(localHostId))
      {
        return false;
      }
      if (!route.IsDualDomain(localHostId))
      {
        return false;
      }

      // Usage is read before the early returns below, but it is used only for the bandwidth check.
      ResourcesUsage resourcesUsage = resourcesUsageReporter.Usage;
      SignalFlows signalFlow = route.GetSignalFlowWithRespectToHost(localHostId);
      if (signalFlow == SignalFlows.None)
      {
        return false;
      }
      // Kept for the cleanup summary, which names only the flow of the last route that was judged.
      lastSignalFlow = signalFlow;

      // A source that is already routed is counted as made and never blocked.
      if (routesReporter.SourceIsAlreadyRouted(route.Source.Address))
      {
        routeResults.Add(false);
        return false;
      }

      BandwidthUsage bandwidthUsage = resourcesUsage.BandwidthUsageByDanteDirection[signalFlow];
      // A route is blocked only when no headroom at all is left in its direction.
      bool inhibited = bandwidthUsage.Headroom == 0u;
      routeResults.Add(inhibited);
      return inhibited;
    }

    /// <summary>
    ///   Reports a route that should not be made. Only
    ///   called for routes for which <see cref="IInhibitsRouting.IsRouteInhibited"/> returns
    ///   true.
    /// </summary>
    /// <param name="route">Route.</param>
    /// <param name="routingContext">Routing context. Can be used to resolve network data.</param>
    public void HandleInhibitedRoute(Route route, IRoutingContext routingContext)
    {
      /* Get names of source and dest and send message */
      string sourceName =
        route.Source.Address.ToDecoratedString(routingContext.NetManager,
          DecoratedStringFlags.DeviceName).Decorate(GetNameDecorators());
      string destName =
        route.Destination.Address.ToDecoratedString(routingContext.NetManager,
          DecoratedStringFlags.DeviceName).Decorate(GetNameDecorators());

      #pragma warning disable 612
      StatusBar.SendMessage(new WarningMsgEventArgs("Route not made: " + sourceName + " to " + destName + "."));
      #pragma warning restore 612
    }

    /// <summary>Hook called after all routes are processed, for performing cleanup.</summary>
    public void HandleCleanup()
    {
      // No dual-domain route was judged in this pass, so no summary message is sent.
      if (!routeResults.Any())
      {
        return;
      }

      // The three messages cover all made, all blocked, or a mix. Routes skipped before the flow
      // check are not counted.
      if (routeResults.All(inhibited => !inhibited))
      {
        #pragma warning disable 612
        StatusBar.SendMessage(new StatusMsgEventArgs("All Dante dual-domain routes have been made."));
        #pragma warning restore 612
      }
      else if (routeResults.All(inhibited => inhibited))
      {
        #pragma warning disable 612
        StatusBar.SendMessage(new WarningMsgEventArgs("No routes have been made: Insufficient Dante dual-domain " +
                                                      lastSignalFlow.ToDisplayName() + ".",
          MsgAssignerArgs.StatusMessageDuration.KeepUntilNextMsgOrRefresh));
        #pragma warning restore 612
      }
      else
      {
        #pragma warning disable 612
        StatusBar.SendMessage(new WarningMsgEventArgs("Some routes have not been made: Insufficient Dante dual-domain " +
                                                        lastSignalFlow.ToDisplayName() + ".",
          MsgAssignerArgs.StatusMessageDuration.KeepUntilNextMsgOrRefresh));
        #pragma warning restore 612
      }
    }

    private static NameDecorator GetNameDecorators()
    {
      return NameDecorator.RemoveDots | NameDecorator.Compact | NameDecorator.RemoveMadiMultiplier;
    }
    #endregion
  }
}
