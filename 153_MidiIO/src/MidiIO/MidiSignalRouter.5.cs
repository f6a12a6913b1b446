/*
 * Connects and disconnects MIDI routes named by a source address and a dest address, as one MEF
 * instance built from the imported registry and router. Each public method looks up the source and
 * then the dest through the registries. It returns SrcInvalid or DstInvalid as soon as a lookup
 * yields null. Otherwise it asks the dest's source summer to add or remove a leg made from the
 * source and its index. Every outcome is traced, and a summer refusal becomes Result.Fail.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.MidiIO;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;

namespace MidiIO
{
	[Export]
	[PartCreationPolicy (CreationPolicy.Shared)]
	internal sealed class MidiSignalRouter : SignalRouter <IMidiSource, IMidiDest> {

		[ImportingConstructor]
		private MidiSignalRouter (
			[Import] MidiIORegistry registry,
			[Import] Router router) : base (registry, router) { }

		/// <summary>
		/// One trace source is shared by every instance and handed to the base class through the
		/// Trace override.
		/// </summary>
		private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource ("MidiIO.MidiSignalRouter");
		protected override PRIRORA.Severity.SeverityTraceSource Trace { get { return trace; } }


		public Result RouteSourceToDest (Address srcAddress, Address dstAddress) {

			int srcIndex;
			// The index from the source lookup is paired with the source in the leg given to the
			// summer.
			var src = Registries.Sources.GetByAddress (srcAddress, out srcIndex);
			if (null == src) {
				trace.TraceEvent (TraceEventType.Error, 0,
					"RouteSourceToDest: Failed to recover MIDI source for \"{0}\".", srcAddress);
				return Result.SrcInvalid;
			}

			int token;
			// The dest lookup's out value is not used here except as the token passed to the
			// summer.
			var dst = Registries.Dests.GetByAddress (dstAddress, out token);
			if (null == dst) {
				trace.TraceEvent (TraceEventType.Error, 0,
					"RouteSourceToDest: Failed to recover MIDI dest for \"{0}\".", dstAddress);
				return Result.DstInvalid;
			}


			// The route is reported as made only after AddSource returns true.
			if (!dst.SourceSummer.AddSource (new RoutableLeg<IMidiSource> (src, srcIndex), token)) {
				trace.TraceEvent (TraceEventType.Error, 0,
					"RouteSourceToDest: Failed to feed \"{0}\" with \"{1}\"", dst, src );
				return Result.Fail;
			}

			trace.TraceEvent (TraceEventType.Information, 0,
				"RouteSourceToDest: Routed \"{0}\" to \"{1}\"", src, dst);
			return Result.Ok;
		}

		public Result UnrouteSourceFromDest (Address srcAddress, Address dstAddress) {

			int srcIndex;
			var src = Registries.Sources.GetByAddress (srcAddress, out srcIndex);
			if (null== src) {
				trace.TraceEvent (TraceEventType.Error, 0,
					"UnrouteSourceFromDest: Failed to recover MIDI source for \"{0}\".", srcAddress);
				return Result.SrcInvalid;
			}

			int token;
			var dst = Registries.Dests.GetByAddress (dstAddress, out token);
			if (null== dst) {
				trace.TraceEvent (TraceEventType.Error, 0,
					"UnrouteSourceFromDest: Failed to recover MIDI dest for \"{0}\".", dstAddress);
				return Result.DstInvalid;
			}


			// The leg is built the same way as in RouteSourceToDest, from the source and its
			// lookup index.
			if (!dst.SourceSummer.RemoveSource (new RoutableLeg<IMidiSource> (src, srcIndex), token)) {
				trace.TraceEvent (TraceEventType.Error, 0,
					"UnrouteSourceFromDest: Failed to unmake route from \"{0}\" to \"{1}\"",
					src, dst);
				return Result.Fail;
			}

			trace.TraceEvent (TraceEventType.Information, 0,
				"UnrouteSourceFromDest: Unmade route from \"{0}\" to \"{1}\"", src, dst);
			return Result.Ok;
		}
	}
}
