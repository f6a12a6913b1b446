using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.SolraLor.Domains;
using System.ComponentModel.Composition;

using PRIRORA.DualDomainRouting;

namespace LiveAudioServer
{
	/// <summary>
	/// Inhibits new dual-domain routes when no dual-domain routing resources are left.
	/// </summary>
	[Export(typeof(IInhibitsRouting))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DualDomainRouteInhibitor : IInhibitsRouting
	{
		/// <summary>
		/// Used to check whether a source's multicast stream already exists.
		/// </summary>
		private readonly AggregatedDualDomainRoutesReporter routesReporter;
		/// <summary>
		/// Holds the projected usage, so routes still pending count against headroom.
		/// </summary>
		private readonly IReportsDualDomainResourcesUsage usageReporter;
		private readonly IProvidesLocalHost localHostProvider;

		[ImportingConstructor]
		private DualDomainRouteInhibitor(
			AggregatedDualDomainRoutesReporter routesReporter,
			AggregatedProjectedResourcesUsageReporter usageReporter,
			IProvidesLocalHost localHostProvider)
		{
			this.routesReporter = routesReporter;
			this.usageReporter = usageReporter;
			this.localHostProvider = localHostProvider;
		}

		private HostID LocalHostId
		{
			// The cast assumes LocalHost is always a Domain; any other type throws
			// InvalidCastException.
			get { return ((Domain) localHostProvider.LocalHost).Address.HostID; }
		}

		/// <summary>
		/// Returns true only for a new local dual-domain route that needs a fresh channel in a
		/// direction that has zero headroom.
		/// </summary>
		public bool InhibitsProspectiveRoute(Route route)
		{
			// Test routes affecting this host alone
			if (!route.ClientID.Equals(LocalHostId))
				return false;
			// Test dual-domain routes
			if (!route.IsDualDomain(LocalHostId))
				return false;

			// Retrieve the basis for this inhibition: resources utilisation
			ResourcesUsage usage = usageReporter.Usage;

			// Determine the Dante signal flow direction the route refers to
			SignalFlows signalFlowDirection = route.GetSignalFlowWithRespectToHost(LocalHostId);
			// Test inputs/outputs
			if (signalFlowDirection == SignalFlows.Ignored)
				return false;

			// Test multicast groups
			if (routesReporter.SourceIsAlreadyRouted(route.Source.Address))
				return false;

			// Retrieve usage relative to a specific Dante signal flow direction
			BandwidthUsage bandwidthUsage = usage.BandwidthUsageByDanteDirection[signalFlowDirection];

			// Test available headroom
			return bandwidthUsage.Headroom == 0;
		}

		/// <summary>
		/// Only reports the inhibition; the route itself is rejected by the caller.
		/// </summary>
		public void HandleInhibitedRoute(Route route, IRoutingContext routingContext)
		{
			var fromDecoratedString = route.Source.Address.ToDecoratedString(routingContext.NetManager,
				DecoratedStringFlags.StripPrefix);
			var toDecoratedString = route.Destination.Address.ToDecoratedString(routingContext.NetManager,
				DecoratedStringFlags.StripPrefix);
			var routeString = string.Format("{0} to {1}", fromDecoratedString, toDecoratedString);
			var msgString = string.Format("Inhibited new route ({0}): insufficient dual-domain routing resources.", routeString);
			StatusBar.SendMessage(new WarningMsgEventArgs(msgString));
		}
	}
}
