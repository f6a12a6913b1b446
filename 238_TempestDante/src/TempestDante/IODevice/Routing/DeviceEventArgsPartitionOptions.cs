/*
 * Chooses the static audio streams for a Dante device driver. MEF composes one shared instance
 * with every exported IProvidesStaticStreams, indexed by the classification each one reports.
 * SaveStream asks the provider that matches the driver's host classification. When there is no
 * such provider, or it returns null, it builds default streams from the driver's audio source IOs.
 */
namespace PRIRORA.TempestDante.IODevice.Routing
{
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
	using PRIRORA.UtilsLib;

	[Export, PartCreationPolicy(CreationPolicy.Shared)]
	sealed class DeviceEventArgsPartitionOptions
	{
		/// <summary>
		/// Holds one provider per classification. ToDictionary throws if two providers report the
		/// same classification, so composing this part fails in that case.
		/// </summary>
		readonly Dictionary<Classification, IProvidesStaticStreams> _providers;

		[ImportingConstructor]
		DeviceEventArgsPartitionOptions(
			[ImportMany] IEnumerable<IProvidesStaticStreams> providers) =>
			this._providers = providers.ToDictionary(provider => provider.DeviceClassification,
				provider => provider);

		public Stream[] SaveStream(DanteDeviceDriver danteDeviceDriver)
		{
			PriroraAssert.Assert(danteDeviceDriver != null, "GetStaticAudioStreams: danteDeviceDriver is null");

			var host = danteDeviceDriver.NetHost;
			Tracing.TraceSource.TraceEvent(
				TraceEventType.Information,
				default (int),
				"Getting static audio streams for {0}.",
				danteDeviceDriver.Name);

			IProvidesStaticStreams provider;
			// A null result from a matching provider is treated the same as having no provider, so
			// the default build below still runs.
			if (this._providers.TryGetValue(host.Classification, out provider))
			{
				var streams = provider.GetStaticStreams(danteDeviceDriver);
				if (streams != null)
					return streams;
			}
			return BuildDefaultStaticAudioStreamsForDevice(danteDeviceDriver);
		}

        private Stream[] BuildDefaultStaticAudioStreamsForDevice(DanteDeviceDriver danteDeviceDriver)
        {
            PriroraAssert.Assert(danteDeviceDriver != null, "BuildDefaultStaticAudioStreamsForDevice: danteDeviceDriver is null");

            // Keeps only IOs whose address is a source and whose carried signals include the audio
            // flag, so an IO that carries audio plus other signals still qualifies.
            var sourceIOs = danteDeviceDriver.DanteDeviceIO.Where(io => io.NetIO.Address.IsSource)
                .Where(io => io.NetIO.CarriedSignals.HasBitFlag(PRIRORA.SolraLor.Signals.Audio));

            return StaticOriginStreamsBuilder.BuildOriginStreamsForChannelRange(danteDeviceDriver, sourceIOs, PRIRORA.SolraLor.Signals.Audio);
        }
    }
}
