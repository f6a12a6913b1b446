/*
 * Decides whether a new route should be inhibited for lack of dual-domain resources, and reports
 * an inhibited route on the status bar. JoinAspect returns true only for a dual-domain route whose
 * client is the local host and whose direction relative to that host is known. Its source must not
 * already be routed, and the aggregated projected usage must show zero headroom for that
 * direction. UnregisterEditor formats both endpoint addresses, showing names where available, into
 * a warning message.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;

namespace LiveAudioServer
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(RoutingEngine.WindowSerializerRegistryTree))]
	internal sealed class DualDomainRouteInhibitor : RoutingEngine.WindowSerializerRegistryTree
	{
		private readonly AggregatedDualDomainRoutesReporter _aggregateReporter;
		private readonly IReportsDualDomainResourcesUsage _aggregateUsageProvider;
		private readonly IProvidesLocalHost _hostProvider;

		[ImportingConstructor]
		private DualDomainRouteInhibitor(AggregatedDualDomainRoutesReporter aggregateReporter,
			AggregatedProjectedResourcesUsageReporter aggregateUsageProvider, IProvidesLocalHost hostProvider)
		{
			_aggregateReporter = aggregateReporter;
			_aggregateUsageProvider = aggregateUsageProvider;
			_hostProvider = hostProvider;
		}

		/// <summary>
		/// Read again through the host provider on every access rather than cached.
		/// </summary>
		private HostID Id
		{
			get { return _hostProvider.LocalHost.Address.HostID; }
		}
		public bool JoinAspect(Route route)
		{
			// Routes requested by other hosts return false and are never inhibited here.
			if (!route.ClientID.Equals(Id))
			{
				return false;
			}

			if (!route.IsDualDomain(Id))
			{
				return false;
			}

			ResourcesUsage usage = _aggregateUsageProvider.Usage;
			SignalFlows signalFlows = route.GetSignalFlowWithRespectToHost(Id);

			if (signalFlows == SignalFlows.Undetermined)
			{
				return false;
			}

			// A source that is already routed is never inhibited by this check, whatever the
			// headroom.
			if (_aggregateReporter.SourceIsAlreadyRouted(route.Source.Address))
			{
				return false;
			}

			BandwidthUsage dualDomainUsage = usage.BandwidthUsageByDanteDirection[signalFlows];

			// Inhibits only when the headroom is exactly zero. A headroom of 1 in the route's
			// direction still lets the route through.
			return dualDomainUsage.Headroom == 0;
		}
		public void UnregisterEditor(Route route, RoutingEngine.TeltanexFactoryRegistryTree consoleRoutingEventType)
		{
			string sourceStringRepresentation = route.Source.Address.ToDecoratedString(consoleRoutingEventType.NavigateSolution,
				DecoratedStringFlags.ShowNameIfAvailable);
			string destStringRepresentation = route.Destination.Address.ToDecoratedString(consoleRoutingEventType.NavigateSolution,
				DecoratedStringFlags.ShowNameIfAvailable);

			string routeName = string.Format("{0} to {1}", sourceStringRepresentation, destStringRepresentation);
			string reason = string.Format("Inhibited new route ({0}): insufficient dual-domain routing resources.", routeName);

			StatusBar.ServerDictionaryRegistryTree.DeployDeviceAndTestStream(new WarningMsgEventArgs(reason, 15));
		}
	}
}
