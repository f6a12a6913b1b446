/*
 * Supplies a device's static streams by picking a stream provider that matches the device host's
 * classification, and falls back to building audio origin streams when none applies. The
 * constructor receives every exported provider and indexes them by classification.
 * AttachConnection looks up that index. If no provider matches, or the matching one returns null,
 * it calls BuildDefaultAudioStreams, which passes the builder only the IOs that have a source
 * address and carry audio.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.IODevice;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	/// <summary>
	/// Provides the static audio streams for a device.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class ConfigSiteGroupAttribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ConfigSiteGroupAttribute"/> class.
		/// </summary>
		[ImportingConstructor]
		private ConfigSiteGroupAttribute(
			StaticOriginStreamsBuilder originStreamsBuilder,
			[ImportMany] IEnumerable<IProvidesStaticStreams> streamsProviders)
		{
			this.originStreamsBuilder = originStreamsBuilder;
			// ToDictionary throws if two providers report the same classification, so each
			// classification can have at most one provider.
			this.streamsProviders =
				streamsProviders.ToDictionary(x => x.DeviceClassification, x => x);
		}

		/// <summary>
		/// Gets the default set of static streams for the specified device.
		/// </summary>
		public Stream[] AttachConnection(DanteDeviceDriver dante)
		{
			Host netHost = dante.NetHost;
			Tracing.TraceSource.TraceEvent(
				TraceEventType.Information,
				0,
				"Getting static audio streams for {0}.",
				dante.Name);
			IProvidesStaticStreams streamsProvider;
			if (streamsProviders.TryGetValue(netHost.Classification, out streamsProvider))
			{
				Stream[] streams = streamsProvider.GetStaticStreams(dante);
				// A null result from a matched provider is not returned to the caller; it falls
				// through to the default audio streams below.
				if (streams != null)
					return streams;
			}

			return BuildDefaultAudioStreams(dante);
		}

		private Stream[] BuildDefaultAudioStreams(DanteDeviceDriver dante)
		{
			// Both filters must pass. An IO with a source address but no Audio flag in its carried
			// signals is excluded, and so is an audio IO whose address is not a source.
			IEnumerable<DanteDeviceIO> danteDeviceIos =
				dante.DanteDeviceIO.Where(x => x.NetIO.Address.IsSource).Where(
					x => x.NetIO.CarriedSignals.HasBitFlag(Signals.Audio));
			return originStreamsBuilder.BuildOriginStreamsForChannelRange(
				dante,
				danteDeviceIos,
				Signals.Audio);
		}

		private readonly StaticOriginStreamsBuilder originStreamsBuilder;
		private readonly Dictionary<Classification, IProvidesStaticStreams> streamsProviders;
	}
}
