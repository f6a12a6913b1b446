/*
 * Returns the static audio streams for a Dante device driver. MEF-imported providers are keyed by
 * the device classification each one declares. GetStaticStreams first asks the provider matching
 * the host's classification. If there is no such provider, or it returns null, streams are built
 * from the driver's source IOs that carry audio.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace PRIRORA.TempestDante.IODevice.Routing {
	/// <summary>
	/// Provides the static audio streams of a device, either from a provider for its classification or built from its source channels.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared), Export]
	internal sealed class StaticStreamsResolver {
		private readonly StaticOriginStreamsBuilder originStreamsBuilder;
		private readonly Dictionary<Classification, IProvidesStaticStreams> staticStreamsProviders;

		[ImportingConstructor]
		private StaticStreamsResolver(StaticOriginStreamsBuilder originStreamsBuilder, [ImportMany] IEnumerable<IProvidesStaticStreams> staticStreamsProviders) {
			this.originStreamsBuilder = originStreamsBuilder;
			// ToDictionary throws if two imported providers declare the same classification, so
			// composition allows at most one provider per classification.
			this.staticStreamsProviders = staticStreamsProviders.ToDictionary(provider => provider.DeviceClassification, provider => provider);
		}

		public Stream[] GetStaticStreams(DanteDeviceDriver deviceDriver) {
			Host host = deviceDriver.NetHost;
			Tracing.TraceSource.TraceEvent(TraceEventType.Information, 0, "Getting static audio streams for {0}.", deviceDriver.Name);

			IProvidesStaticStreams provider;
			if (staticStreamsProviders.TryGetValue(host.Classification, out provider)) {
				Stream[] streams = provider.GetStaticStreams(deviceDriver);
				// A null result sends control to the default build, while an empty array is
				// returned as it is.
				if (streams != null) return streams;
			}

			return BuildDefaultStaticStreams(deviceDriver);
		}

		private Stream[] BuildDefaultStaticStreams(DanteDeviceDriver deviceDriver) {
			// Keeps only IOs whose address is a source and whose carried signals include the Audio
			// flag. A source IO without that flag is skipped.
			IEnumerable<DanteDeviceIO> audioSources = deviceDriver.DanteDeviceIO
				.Where(io => io.NetIO.Address.IsSource)
				.Where(io => io.NetIO.CarriedSignals.HasBitFlag(Signals.Audio));
			return originStreamsBuilder.BuildOriginStreamsForChannelRange(deviceDriver, audioSources, Signals.Audio);
		}
	}
}
