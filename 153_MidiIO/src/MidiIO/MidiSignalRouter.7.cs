using System.Diagnostics;
using System.ComponentModel.Composition;

using PRIRORA.SolraLor;
using PRIRORA.Utils;
using PRIRORA.Severity;
using PRIRORA.MidiIO;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;

namespace MidiIO {
	/// <summary>
	/// Aggregates all the sinks and sources that are known, providing a means of managing
	/// the process of routing them, and the error handling that comes with that.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class MidiSignalRouter : SignalRouter<IMidiSource, IMidiDest>
	{
		/// <summary>
		/// MEF calls this constructor; with the Shared policy one router instance serves all
		/// importers.
		/// </summary>
		[ImportingConstructor]
		MidiSignalRouter([Import] MidiIORegistry registry, [Import] Router router) : base(registry, router)
		{
		}

		/// <summary>
		/// Static, so every instance shares one trace source under this name.
		/// </summary>
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("MidiIO.MidiSignalRouter", true);
		protected override SeverityTraceSource Trace {
			get {
				return trace;
			}
		}

		/// <summary>
		/// Create a route from a source to a destination.
		/// </summary>
		/// <param name="source">Name of the source.</param>
		/// <param name="dest">Name of the destination.</param>
		/// <returns>The result of the operation.</returns>
		public Result RouteSourceToDest (Address source, Address dest)
		{
			int count;
			IMidiSource src = Registries.Sources.GetByAddress (source, out count);
			// Source lookup runs first, so when both addresses fail to resolve only ERROR_NONAME
			// is returned and the dest is never looked up.
			if (src == null) {
				Trace.TraceEvent (TraceEventType.Error, 0, "RouteSourceToDest: Failed to recover MIDI source for \"{0}\".", source);
				return Result.ERROR_NONAME;
			}
			int k;
			IMidiDest dst = Registries.Dests.GetByAddress (dest, out k);
			if (dst == null) {
				Trace.TraceEvent (TraceEventType.Error, 0, "RouteSourceToDest: Failed to recover MIDI dest for \"{0}\".", dest);
				return Result.ERROR_NONAME2;
			}
			// The leg carries the source's out count and the summer call takes the dest's out
			// count k, so each lookup's out value must stay paired with its own object.
			if (!dst.SourceSummer.AddSource (new RoutableLeg<IMidiSource> (src, count), k)) {
				Trace.TraceEvent (TraceEventType.Error, 0, "RouteSourceToDest: Failed to feed \"{0}\" with \"{1}\"", dst, src);
				return Result.GENERAL_FAILURE;
			} else {
				Trace.TraceEvent (TraceEventType.Information, 0, "RouteSourceToDest: Routed \"{0}\" to \"{1}\"", src, dst);
				// Success returns POINT_FORWARDED rather than a generic OK; callers compare
				// against that code.
				return Result.POINT_FORWARDED;
			}
		}

		/// <summary>
		/// Remove a route from a source to a destination.
		/// </summary>
		/// <param name="source">Name of the source.</param>
		/// <param name="dest">Name of the destination.</param>
		/// <returns>The result of the operation.</returns>
		public Result UnrouteSourceFromDest (Address source, Address dest)
		{
			int count;
			IMidiSource src = Registries.Sources.GetByAddress (source, out count);
			if (src == null) {
				Trace.TraceEvent (TraceEventType.Error, 0, "UnrouteSourceFromDest: Failed to recover MIDI source for \"{0}\".", source);
				return Result.ERROR_NONAME;
			}
			int k;
			IMidiDest dst = Registries.Dests.GetByAddress (dest, out k);
			if (dst == null) {
				Trace.TraceEvent (TraceEventType.Error, 0, "UnrouteSourceFromDest: Failed to recover MIDI dest for \"{0}\".", dest);
				return Result.ERROR_NONAME2;
			}
			// Removal builds a new leg from the same source and count as when routing, so a route
			// added with a different count will not match here.
			if (!dst.SourceSummer.RemoveSource (new RoutableLeg<IMidiSource> (src, count), k)) {
				Trace.TraceEvent (TraceEventType.Error, 0, "UnrouteSourceFromDest: Failed to unmake route from \"{0}\" to \"{1}\"", src, dst);
				return Result.GENERAL_FAILURE;
			} else {
				Trace.TraceEvent (TraceEventType.Information, 0, "UnrouteSourceFromDest: Unmade route from \"{0}\" to \"{1}\"", src, dst);
				// Unrouting reports the same success code as routing.
				return Result.POINT_FORWARDED;
			}
		}

	}
}
