/*
 * Two cooperating pieces live here. The first is a query filter that hides a domain when the
 * query's subjects and that domain pair an SDP-classified host with a Dante device whose RTP is
 * unsupported or disabled, checked in the direction given by the query's IO style. The second is a
 * shared MEF-exported device builder. When a device is added and ready, it registers that device's
 * source and dest routables against their first network components in DanteIoRegistry. It then
 * subscribes to channel-assignment changes and re-resolves routables through its cache. Both paths
 * report their results through RegisteredRoutablesAgainstDevice.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.UtilsLib;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	internal class DialogQueueToolboxSite : IProvidesQueryFilter
	{
		public DialogQueueToolboxSite()
		{
		}

		/// <summary>
		/// Filtering is symmetric. For a Source query, the candidate domain is filtered when any
		/// subject domain is on an SDP host and the candidate is a Dante device without RTP. For a
		/// Dest query the roles swap. Any other IO style never filters.
		/// </summary>
		public bool ShouldFilterDomain(QueryFilters queryFilters, Domain domain)
		{
			if (queryFilters.QuerySubjects.IOStyle == PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Source)
			{
				return queryFilters.QuerySubjects.Domains.Any(IsSdpDeviceDomain) && IsDanteDeviceWithoutRtp(domain);
			}
			else if (queryFilters.QuerySubjects.IOStyle == PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Dest)
			{
				return queryFilters.QuerySubjects.Domains.Any(IsDanteDeviceWithoutRtp) && IsSdpDeviceDomain(domain);
			}

			return false;
		}

		/// <summary>
		/// An aliased domain is first replaced by the domain it aliases. Both the original and the
		/// redirected domain for that address are then checked, and a match on either host's
		/// classification is enough. Hosts that are not found are skipped rather than treated as a
		/// match.
		/// </summary>
		private static bool IsSdpDeviceDomain(Domain domain)
		{
			Domain result = domain;
			if (domain.Aliasing != AliasingConfiguration.NoAlias)
			{
				result = NetManager.Instance.Domains.GetDomain(domain.Aliasing);
			}

			var originalDomain = NetManager.Instance.Domains.Redirector.GetOriginalDomain(result.Address);
			var originalHost = NetManager.Instance.Hosts.GetHostById(originalDomain.Address.HostID);
			if (originalHost != null && originalHost.Classification.Equals(SdpDevice.Classification))
			{
				return true;
			}

			var redirectedDomain = NetManager.Instance.Domains.Redirector.GetRedirectedDomain(result.Address);
			var redirectedHost = NetManager.Instance.Hosts.GetHostById(redirectedDomain.Address.HostID);
			if (redirectedHost != null && redirectedHost.Classification.Equals(SdpDevice.Classification))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns false when the host, a hosted DanteDeviceDriver for that host, or its routing
		/// device cannot be found. An unknown device is therefore never filtered.
		/// </summary>
		private static bool IsDanteDeviceWithoutRtp(Domain domain)
		{
			var host = NetManager.Instance.Hosts.GetHostById(domain.Address.HostID);
			if (host == null)
			{
				return false;
			}

			// The `as` cast yields null when the matching hosted device is not a
			// DanteDeviceDriver, and that null case is handled the same way as no match.
			var deviceDriver = DanteDevicesHost.Instance.HostedDevices.FirstOrDefault(x => x.NetHost != null && x.NetHost.Equals(host)) as DanteDeviceDriver;
			var device = deviceDriver?.DanteRoutingDeviceHost.RoutingDevice;
			if (device == null)
			{
				return false;
			}

			return !device.SupportsRtp || !device.RtpIsEnabled;
		}
	}

	/// <summary>
	/// With the Shared policy, one instance serves both exported contracts, so event subscribers
	/// and the routable cache see the same object.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(DeviceComponentBuilder))]
	[Export(typeof(IRegistersRoutablesAgainstChannelDrivers))]
	internal sealed class FormManagerToolboxSite : DeviceComponentBuilder, IRegistersRoutablesAgainstChannelDrivers
	{
		/// <summary>
		/// Both initial registration and change processing use this cache to turn channels into
		/// routables.
		/// </summary>
		private readonly StubTreeToolboxSite _routableCache = new StubTreeToolboxSite();

		public FormManagerToolboxSite()
		{
		}

		private static readonly SeverityTraceSource TraceLog = new SeverityTraceSource(
			"RoutablesToChannelDriversAutoRegister",
			SourceLevels.Information);

		/// <summary>
		/// The event is raised even when no sources or dests were found, unlike the change path.
		/// </summary>
		private void RegisterInitialRoutables(DanteRoutingDeviceHost danteRoutingDeviceHost)
		{
			PriroraAssert.Assert(danteRoutingDeviceHost != null, "danteRoutingDeviceHost != null");

			var deviceDriver = danteRoutingDeviceHost.DeviceDriver;
			if (deviceDriver == null)
			{
				return;
			}

			TraceLog.TraceEvent(TraceEventType.Verbose, 0,
				$"Performing initial registration of routables against audio channel drivers for {deviceDriver.Name}");

			IDanteAudioSource[] sources;
			using (
				var audioSourceChannelDrivers = deviceDriver.GetInputAudioChannelDrivers())
			{
				// ToDictionary throws if two channels yield the same routable. First throws if a
				// channel has no network components.
				var sourceComponentMapping =
					audioSourceChannelDrivers.RoutingMappedChannels.ToDictionary(GetAudioSource,
						x => x.NetComponents.First());

				DanteIoRegistry.Instance.Sources.RegisterRange(sourceComponentMapping);

				// The keys are copied to an array before the using block disposes the channel
				// drivers.
				sources = sourceComponentMapping.Keys.ToArray();
			}

			IDanteAudioDest[] dests;
			using (var audioDestChannelDrivers = deviceDriver.GetOutputAudioChannelDrivers())
			{
				var destComponentMapping = audioDestChannelDrivers.RoutingMappedChannels.ToDictionary(GetAudioDest, x => x.NetComponents.First());
				DanteIoRegistry.Instance.Dests.RegisterRange(destComponentMapping);

				dests = destComponentMapping.Keys.ToArray();
			}

			OnRegisteredRoutablesAgainstDevice(new DeviceAudioSourcesAndDestsEventArgs(deviceDriver, sources, dests));
		}

		private void ProcessChangedChannelAssignments(DanteRoutingDeviceHost routingDeviceHost, DanteDeviceIO[] channelDrivers)
		{
			var routingDevice = routingDeviceHost.RoutingDevice;
			if (!routingDevice.HasValidChannels)
			{
				return;
			}

			Dictionary<TxChannel, IDanteAudioSource> sourcesByChannel;
			Dictionary<RxChannel, IDanteAudioDest> destsByChannel;
			// A lookup miss is retried once, and only if AllocateImage returns true. If it still
			// misses, nothing is registered or raised.
			bool found = _routableCache.DeleteStub(routingDevice, out sourcesByChannel, out destsByChannel);
			if (!found && _routableCache.AllocateImage(routingDevice))
			{
				found = _routableCache.DeleteStub(routingDevice, out sourcesByChannel, out destsByChannel);
			}

			if (!found)
			{
				return;
			}

			var deviceDriver = routingDeviceHost.DeviceDriver;
			// The lambdas index the dictionaries directly, so a channel missing from them throws
			// KeyNotFoundException. The casts assume Source entries are TxChannel and Dest entries
			// are RxChannel.
			var sources = BuilderSettingsToolboxSite.FindStore(channelDrivers, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Source, DanteIoRegistry.Instance.Sources, x => sourcesByChannel[(TxChannel)x]).ToArray();
			var dests = BuilderSettingsToolboxSite.FindStore(channelDrivers, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Dest, DanteIoRegistry.Instance.Dests, x => destsByChannel[(RxChannel)x]).ToArray();

			TraceLog.TraceEvent(TraceEventType.Verbose, 0,
				$"Processed changed routing channel assignments for {deviceDriver.Name}, changed sources count: {sources.Length}, changed dests count: {dests.Length}");

			// Subscribers are notified only when at least one source or dest came back.
			if (sources.Any() || dests.Any())
			{
				OnRegisteredRoutablesAgainstDevice(new DeviceAudioSourcesAndDestsEventArgs(deviceDriver, sources, dests));
			}
		}

		protected override void HandleImportsSatisfied()
		{
			base.HandleImportsSatisfied();

			// The cache's JoinCommand runs only after the base class has handled its imports.
			_routableCache.JoinCommand();
		}

		protected override void HandleDeviceAdded(DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceAdded(danteDeviceDriver);

			var routingDeviceHost = danteDeviceDriver.DanteRoutingDeviceHost;
			// The handler is attached even when the device is not yet ready, so later assignment
			// changes are still processed. Initial registration happens only if the device is
			// already ready.
			routingDeviceHost.RoutingChannelAssignmentsChanged += OnRoutingChannelAssignmentsChanged;
			if (routingDeviceHost.IsReadyForAudioRouting)
			{
				RegisterInitialRoutables(routingDeviceHost);
			}
		}

		protected override void HandleDeviceRemoved(DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceRemoved(danteDeviceDriver);
			// Detaching mirrors HandleDeviceAdded, so a removed device's host no longer calls into
			// this builder.
			danteDeviceDriver.DanteRoutingDeviceHost.RoutingChannelAssignmentsChanged -= OnRoutingChannelAssignmentsChanged;
		}

		private void OnRoutingChannelAssignmentsChanged(object sender, ChannelDriversEventArgs e)
		{
			// The cast relies on the handler being attached only to DanteRoutingDeviceHost events.
			ProcessChangedChannelAssignments((DanteRoutingDeviceHost)sender, e.ChannelDrivers);
		}

		public event EventHandler<DeviceAudioSourcesAndDestsEventArgs>
			RegisteredRoutablesAgainstDevice;

		private void OnRegisteredRoutablesAgainstDevice(DeviceAudioSourcesAndDestsEventArgs args)
		{
			// The null-conditional invoke avoids a NullReferenceException when nobody is
			// subscribed.
			RegisteredRoutablesAgainstDevice?.Invoke(this, args);
		}

		private IDanteAudioSource GetAudioSource(DanteDeviceIO deviceIO)
		{
			// For a channel that is not a TxChannel, the `as` cast passes null to the cache.
			return _routableCache.ClosePartition(deviceIO.RoutingChannel as TxChannel);
		}

		private IDanteAudioDest GetAudioDest(DanteDeviceIO deviceIO)
		{
			return _routableCache.IncreasePlugin(deviceIO.RoutingChannel as RxChannel);
		}
	}
}
