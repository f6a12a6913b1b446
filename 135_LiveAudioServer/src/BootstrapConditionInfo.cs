/*
 * Sets up the live audio server as a local client and supplies the composition parts it needs. The
 * bootstrap class gives the load order and the late-init steps, and it ties the assigner's input
 * timeout to command-mode changes. The exported parts supply group names, grouping ids for network
 * devices, and a check that blocks new dual-domain routes when bandwidth headroom runs out. An
 * abstract grouper listens to configured-device detectors and moves Dante devices into and out of
 * the "DDR" group. It tracks the devices it has grouped in a locked set.
 */
namespace LiveAudioServer
{
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Linq;

	using PRIRORA.AssignerLib;

	using PRIRORA.BulkIO;

	using PRIRORA.DualDomainRouting;
	using PRIRORA.DualDomainRouting.Reporting;

	using PRIRORA.IODevice;

	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.SolraLor.Groups;

	using PRIRORA.NetworkTypes;

	using PRIRORA.ProjectLib;
	using PRIRORA.RoutingEngine;
	using PRIRORA.RoutingEngine.ClientServices.Querying;

	using PRIRORA.StatusBarLib;

	using PRIRORA.TempestDante.IODevice;

	using PRIRORA.UtilsLib;
	using PRIRORA.UtilsLib.Composition;

	internal class LiveServerBootstrap : ClientInit
	{
		public LiveServerBootstrap(ComponentType componentType)
			: base(componentType, ClientLocation.Local)
		{
		}

		/// <summary>
		/// A new list is built on every read, so a caller that changes the returned list does not
		/// affect later reads.
		/// </summary>
		public override System.Collections.Generic.List<string> LoadOrderList
		{
			get
			{
				return new List<string>
				{
					"LegacyBeforeLoad",
					"InteropDisables",
					"Misc",
					"Matrices",
					"MuteGroup",
					"Meter",
					"Project Snapshot",
					"Changes Snapshot",
					"Cue#",
					"Cue List",
					"IO Configuration",
					"Routes",
					"Solo",
					"PanningSetup",
					"LegacyLoadOnly"
				};
			}
		}

		/// <summary>
		/// Creates the assigner functions before subscribing to mode changes, so the handler can
		/// reach the assigner once the background checker starts.
		/// </summary>
		public override void DoLateInitTasks(Client client)
		{
			Singleton<Project>.Instance.CreateAudioServerAssignerFunctions();

			client.CommandModeChanged += OnCommandModeChanged;

			Singleton<Project>.Instance.Server.BackgroundCtrl.StartBackgroundChecker();
		}

		/// <summary>
		/// Entering Features mode from any mode disables the input timeout. Only a return from
		/// Features to Normal re-enables it, after a delay. Leaving Features for any other mode
		/// leaves the timeout disabled.
		/// </summary>
		private static void OnCommandModeChanged(object sender, CommandModeChangedEventArgs e)
		{
			if (e.NewMode == CommandMode.Features)
			{
				Assigner.TheAssigner.DisableInputtimout();
			}
			else if (e.OldMode == CommandMode.Features && e.NewMode == CommandMode.Normal)
			{
				Assigner.TheAssigner.EnableInputTimoutAfterDelay();
			}
		}
	}

	[
		PartCreationPolicy(CreationPolicy.Shared),
		Export(typeof(ISpecifiesGroupNames))
	]
	internal class GroupNamesProvider : ISpecifiesGroupNames
	{
		private readonly string[] groupNames;

		[ImportingConstructor]
		private GroupNamesProvider(IProvidesLocalHost localHostProvider)
		{
			// The third name matches the grouping id that ConfiguredNetworkIOGroupingIdsProvider
			// gives to static and dynamic network devices.
			this.groupNames = new[]
			{
				localHostProvider.HostGroupingId.GroupName,

				DeviceManager.DefaultGroupingId.GroupName,

				"Configured Network IO"
			};
		}

		IEnumerable<string> ISpecifiesGroupNames.GroupNames
		{
			get
			{
				return this.groupNames;
			}
		}
	}

	[
		PartCreationPolicy(CreationPolicy.Shared),
		Export(typeof(IInhibitsRouting))
	]
	internal sealed class DualDomainRouteInhibitor : IInhibitsRouting
	{
		private readonly AggregatedDualDomainRoutesReporter routesReporter;
		private readonly IReportsDualDomainResourcesUsage usageReporter;

		private readonly IProvidesLocalHost localHostProvider;
		private HostID LocalHostId
		{
			get
			{
				return this.localHostProvider.LocalHost.Address.HostID;
			}
		}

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

		/// <summary>
		/// Returns true only when all of these hold: the route belongs to the local host, it is
		/// dual-domain, and it has a signal flow relative to the host. Its source must also not
		/// already be routed, and the bandwidth headroom in that direction must be exactly zero.
		/// For example, a headroom of 0 inhibits the route and a headroom of 1 lets it through.
		/// </summary>
		public bool InhibitsProspectiveRoute(Route route)
		{
			// We limit the failure to dual-domain routing that we are actually responsible for
			if (route.ClientID.Equals(this.LocalHostId) == false)
				return false;

			//	Internal DD routes don't use the DD resources.
			if (route.IsDualDomain(this.LocalHostId) == false)
				return false;

			var usage = this.usageReporter.Usage;
			var direction = route.GetSignalFlowWithRespectToHost(this.LocalHostId);
			if (direction == SignalFlows.None)
				return false;

			// A source that is already routed is let through even when headroom is zero.
			if (routesReporter.SourceIsAlreadyRouted(route.Source.Address))
				return false;

			var usageInDirection = usage.BandwidthUsageByDanteDirection[direction];
			return usageInDirection.Headroom == 0;
		}

		/// <summary>
		/// Reports the inhibited route as a long warning on the status bar, naming both ends with
		/// their domains. The route itself is not changed here.
		/// </summary>
		public void HandleInhibitedRoute(
			Route route,
			IRoutingContext routingContext)
		{
			var sourceDecoratedName = route.Source.Address.ToDecoratedString(routingContext.NetManager, DecoratedStringFlags.IncludeDomain);
			var destinationDecoratedName = route.Destination.Address.ToDecoratedString(routingContext.NetManager, DecoratedStringFlags.IncludeDomain);

			var routeDescriptor = string.Format("{0} to {1}", sourceDecoratedName, destinationDecoratedName);

			StatusBar.SendMessage(
				new WarningMsgEventArgs(
					string.Format("Inhibited new route ({0}): insufficient dual-domain routing resources.", routeDescriptor),
					StatusMessageDuration.Long,
					default(System.Guid)));
		}
	}

	[
		PartCreationPolicy(CreationPolicy.Shared),
		Export(typeof(IProvidesGroupingIds))
	]
	internal sealed class ConfiguredNetworkIOGroupingIdsProvider : IProvidesGroupingIds
	{
		private static readonly GroupingID ConfiguredNetworkIOGroupingId = new GroupingID("Configured Network IO");

		GroupingID IProvidesGroupingIds.GetGroupingId(DeviceOrigin deviceOrigin)
		{
			// Static and dynamic network devices share one grouping and grouping aliases fall back
			// to the default grouping. Unknown throws NotSupportedException, and any other value
			// throws ArgumentOutOfRangeException.
			switch (deviceOrigin)
			{
				case DeviceOrigin.Unknown:
					throw new System.NotSupportedException("Unknown device origin is not supported");
				case DeviceOrigin.StaticNetworkDevice:
				case DeviceOrigin.DynamicNetworkDevice:
					return ConfiguredNetworkIOGroupingId;
				case DeviceOrigin.GroupingAlias:
					return DefaultDeviceGroupingIdsProvider.DefaultGroupingId;
				default:
					throw new System.ArgumentOutOfRangeException("deviceOrigin");
			}
		}
	}

	internal abstract class DualDomainDeviceGrouper : IServerBootstrapComponent
	{
		public const string DualDomainGroupName = "DDR";

		private readonly DomainsManager domainsManager;
		private readonly IProvidesGroupingIds groupingIdsProvider;
		private readonly ConfiguredDeviceDetector[] detectors;
		/// <summary>
		/// Holds the devices this instance has put in the DDR group, and also serves as the lock
		/// for every change to that membership.
		/// </summary>
		private readonly HashSet<DanteDeviceDriver> groupedDevices = new HashSet<DanteDeviceDriver>();
		/// <summary>
		/// The detectors are copied to an array once, so every later configured check asks the same
		/// fixed set of detectors.
		/// </summary>
		protected DualDomainDeviceGrouper(
			DomainsManager domainsManager,
			IProvidesGroupingIds groupingIdsProvider,
			IEnumerable<ConfiguredDeviceDetector> detectors)
		{
			this.domainsManager = domainsManager;
			this.groupingIdsProvider = groupingIdsProvider;
			this.detectors = detectors.ToArray();

			foreach (var configuredDeviceDetector in this.detectors)
			{
				configuredDeviceDetector.DetectedConfiguredDevice += this.HandleDetectedConfiguredDevice;
				configuredDeviceDetector.DeviceConfigurationChanged += this.HandleDeviceConfigurationChanged;
				configuredDeviceDetector.PreConfiguredDeviceRemoved += this.HandlePreConfiguredDeviceRemoved;
			}
		}

		/// <summary>
		/// A device counts as configured if any detector reports it. With no detectors, every
		/// device counts as unconfigured.
		/// </summary>
		protected bool IsConfiguredDevice(DanteDeviceDriver device)
		{
			return this.detectors.Any(detector => detector.DeviceIsConfigured(device));
		}

		protected virtual void UngroupUnconfiguredDevices()
		{
			// Take a copy of all of the devices and
			// check each one to see if we can remove it
			lock (groupedDevices)
			{
				// Iterates over a copy because RemoveFromDualDomainGroup removes from the set. The
				// nested lock in that method is re-entrant on the same object, so it does not
				// block.
				foreach (var port in this.groupedDevices.ToArray().Where(this.IsUnconfiguredDevice))
					this.RemoveFromDualDomainGroup(port);
			}
		}

		// Place this device in a grouping if appropriate
		protected void AddToDualDomainGroup(DanteDeviceDriver device)
		{
			lock (this.groupedDevices)
			{
				// A duplicate add returns early, so the domains manager is not told about the same
				// device twice.
				if (this.groupedDevices.Contains(device))
					return;

				this.domainsManager.AssignToGroup(device.NetHost.Address, new GroupingID(DualDomainGroupName));
				this.groupedDevices.Add(device);

				// After each add, any grouped device that no detector reports as configured is
				// moved out again. This includes the device just added.
				this.UngroupUnconfiguredDevices();
			}
		}

		protected void RemoveFromDualDomainGroup(DanteDeviceDriver device)
		{
			lock (groupedDevices)
			{
				if (groupedDevices.Contains(device) == false)
					return;

				this.groupedDevices.Remove(device);
				// An ungrouped device goes to whatever grouping the provider returns for the
				// GroupingAlias origin.
				this.domainsManager.AssignToGroup(device.NetHost.Address, this.groupingIdsProvider.GetGroupingId(DeviceOrigin.GroupingAlias));
			}
		}

		/// <summary>
		/// Derived classes override these hooks. The private handlers subscribed in the constructor
		/// forward to them, so the overrides receive the events.
		/// </summary>
		protected virtual void OnDetectedConfiguredDevice(object sender, ConfiguredDualDomainDeviceEventArgs e)
		{
			this.AddToDualDomainGroup(e.DanteDevice);
		}

		protected virtual void OnDeviceConfigurationChanged(object sender, ConfiguredDualDomainDeviceEventArgs e)
		{
			this.AddToDualDomainGroup(e.DanteDevice);
		}

		protected virtual void OnPreConfiguredDeviceRemoved(object sender, DanteDeviceEventArgs e)
		{
			this.RemoveFromDualDomainGroup(e.DanteDevice);
		}

		private void HandleDetectedConfiguredDevice(object sender, ConfiguredDualDomainDeviceEventArgs e)
		{
			this.OnDetectedConfiguredDevice(sender, e);
		}

		private void HandleDeviceConfigurationChanged(object sender, ConfiguredDualDomainDeviceEventArgs e)
		{
			this.OnDeviceConfigurationChanged(sender, e);
		}

		private void HandlePreConfiguredDeviceRemoved(object sender, DanteDeviceEventArgs e)
		{
			this.OnPreConfiguredDeviceRemoved(sender, e);
		}

		private bool IsUnconfiguredDevice(DanteDeviceDriver device)
		{
			return !this.IsConfiguredDevice(device);
		}
	}
}
