#region Using Directives

using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.MidiIO;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;

#endregion

namespace MidiIO
{
	/// <summary>
	/// Provides methods for establishing and tearing-down MIDI routes between sources and destinations.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class MidiSignalRouter : SignalRouter<IMidiSource, IMidiDest>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MidiSignalRouter"/> class.
		/// </summary>
		[ImportingConstructor]
		private MidiSignalRouter([Import] Router router)
			: base(MidiIoRegistry.Instance, router) {}

		/// <summary>
		/// The trace source used to log MIDI routing activity.
		/// </summary>
		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource("MidiIO.MidiSignalRouter");

		// The trace source used to log MIDI routing activity.
		protected override SeverityTraceSource Trace { get { return traceSource; } }

		/// <summary>
		/// Creates a connection between the MIDI output source identified by the given address and the MIDI input destination identified by the given address.
		/// </summary>
		/// <param name="sourceAddress">The address of the MIDI source.</param>
		/// <param name="destAddress">The address of the MIDI destination.</param>
		public Result RouteSourceToDest(Address sourceAddress, Address destAddress)
		{
			int outputChannel;
			// The source is resolved first, so when both addresses are unknown the result reports
			// the source, never the destination.
			IMidiSource source = Registries.Sources.GetByAddress(sourceAddress, out outputChannel);
			if (source == null)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "RouteSourceToDest: Failed to recover MIDI source for \"{0}\".", sourceAddress);
				return Result.UnresolvedSourceMoniker;
			}

			int inputChannel;
			IMidiDest dest = Registries.Dests.GetByAddress(destAddress, out inputChannel);
			if (dest == null)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "RouteSourceToDest: Failed to recover MIDI dest for \"{0}\".", destAddress);
				return Result.UnresolvedDestMoniker;
			}

			// The leg pairs the source with its resolved output channel, and the input channel
			// selects where on the destination it is summed; both channels come from the address
			// lookups above.
			if(!dest.SourceSummer.AddSource(new RoutableLeg<IMidiSource>(source, outputChannel), inputChannel))
			{
				// A false return from the summer leaves the route unchanged and is reported as a
				// routing failure, distinct from an unresolved address.
				traceSource.TraceEvent(TraceEventType.Error, 0, "RouteSourceToDest: Failed to feed \"{0}\" with \"{1}\"", dest, source);
				return Result.SignalRoutingFailure;
			}

			traceSource.TraceEvent(TraceEventType.Information, 0, "RouteSourceToDest: Routed \"{0}\" to \"{1}\"", source, dest);

			return Result.OK;
		}

		/// <summary>
		/// Breaks a connection between the MIDI output source identified by the given address and the MIDI input destination identified by the given address.
		/// </summary>
		/// <param name="sourceAddress">The address of the MIDI source.</param>
		/// <param name="destAddress">The address of the MIDI destination.</param>
		public Result UnrouteSourceFromDest(Address sourceAddress, Address destAddress)
		{
			int outputChannel;
			// Same lookup order as RouteSourceToDest: an unknown source is reported before the
			// destination is looked up.
			IMidiSource source = Registries.Sources.GetByAddress(sourceAddress, out outputChannel);
			if (source == null)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "UnrouteSourceFromDest: Failed to recover MIDI source for \"{0}\".", sourceAddress);
				return Result.UnresolvedSourceMoniker;
			}

			int inputChannel;
			IMidiDest dest = Registries.Dests.GetByAddress(destAddress, out inputChannel);
			if (dest == null)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "UnrouteSourceFromDest: Failed to recover MIDI dest for \"{0}\".", destAddress);
				return Result.UnresolvedDestMoniker;
			}

			// Removal builds a new leg from the same source and output channel, so it only matches
			// a route made by RouteSourceToDest with the same pair of addresses.
			if(!dest.SourceSummer.RemoveSource(new RoutableLeg<IMidiSource>(source, outputChannel), inputChannel))
			{
				// A false return here means the summer did not remove the leg, and it is reported
				// as a routing failure.
				traceSource.TraceEvent(TraceEventType.Error, 0, "UnrouteSourceFromDest: Failed to unmake route from \"{0}\" to \"{1}\"", source, dest);
				return Result.SignalRoutingFailure;
			}

			traceSource.TraceEvent(TraceEventType.Information, 0, "UnrouteSourceFromDest: Unmade route from \"{0}\" to \"{1}\"", source, dest);

			return Result.OK;
		}
	}
}
