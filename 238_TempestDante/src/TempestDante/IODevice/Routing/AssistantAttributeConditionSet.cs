#region Header

#region Using Directives

using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

#endregion

#endregion


namespace PRIRORA.TempestDante.IODevice.Routing
	{
	/// <summary>
	/// Gets static audio streams for a Dante device.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class AssistantAttributeConditionSet
		{
		/// <summary>
		/// Construct an instance of <see cref="AssistantAttributeConditionSet"/>.
		/// </summary>
		/// <param name="streamsBuilder">A component for building origin streams.</param>
		/// <param name="staticStreamProviders">Classification-specialized providers of static streams.</param>
		[ImportingConstructor]
		private AssistantAttributeConditionSet(
			StaticOriginStreamsBuilder streamsBuilder,
			[ImportMany]
			IEnumerable<IProvidesStaticStreams> staticStreamProviders)
			{
			this.streamsBuilder = streamsBuilder;
			// ToDictionary throws if two imported providers report the same classification, so
			// composition fails unless each classification has at most one provider.
			this.staticStreamProviders = staticStreamProviders.ToDictionary(x => x.DeviceClassification, x => x);
			}

		/// <summary>
		/// Get static streams for a specific Dante device.
		/// </summary>
		/// <param name="device">The Dante device.</param>
		/// <returns>An array of static streams.</returns>
		public Stream[] DeleteStore(DanteDeviceDriver device)
			{
			Domains.Host host = device.NetHost;

			Tracing.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information,
				0,
				"Getting static audio streams for {0}.",
				device.Name);

			IProvidesStaticStreams provider;
			// A device whose classification has no provider, or whose provider returns null, falls
			// back to streams built from its audio source channels.
			if (staticStreamProviders.TryGetValue(host.Classification, out provider))
				{
				Stream[] streams = provider.GetStaticStreams(device);
				if (streams != null)
					return streams;
				}

			return GetOriginStreams(device);
			}

		/// <summary>
		/// Get origin streams for the device's audio source channels, produced by a builder.
		/// </summary>
		/// <param name="device">Device assembled into streams.</param>
		/// <returns>Origin streams</returns>
		private Stream[] GetOriginStreams(DanteDeviceDriver device)
			{
			// Only channels that are sources and carry the audio signal flag are passed on, so a
			// device with none of them yields whatever the builder makes of an empty range.
			IEnumerable<DanteDeviceIO> audioSourceIOs = device.DanteDeviceIO
				.Where(x => x.NetIO.Address.IsSource)
				.Where(x => x.NetIO.CarriedSignals.HasBitFlag(Signals.AudioSignal));

			return streamsBuilder.BuildOriginStreamsForChannelRange(
				device,
				audioSourceIOs,
				Signals.AudioSignal);
			}

		/// <summary>
		/// Builds origin streams.
		/// </summary>
		private readonly StaticOriginStreamsBuilder streamsBuilder;

		/// <summary>
		/// Classification-specialized providers of static streams.
		/// </summary>
		private readonly Dictionary<Classification, IProvidesStaticStreams> staticStreamProviders;
		}
	}
