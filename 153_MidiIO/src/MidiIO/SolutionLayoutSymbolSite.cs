/*
 * Connects and disconnects MIDI routes between registered sources and destinations and reports
 * each outcome as a Result code. Both methods resolve each address through the shared
 * MidiIoRegistry singleton, which also gives back the channel the address names. They then pass a
 * leg made of the source and its channel to the destination's SourceSummer, on the destination's
 * channel. The source is looked up first, so when both addresses fail only RouterInvalidSource is
 * returned.
 */
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.MidiIO;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;

namespace MidiIO
{
	/// <summary>
	/// Container class for routing MIDI streams between midi IO ports.
	/// </summary>
	internal sealed class SolutionLayoutSymbolSite
	{
		#region Data

		/// <summary>
		/// Static, so every instance writes errors and successful changes to one trace source.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MidiSignalRouter");

		#endregion

		#region Facility

		public Result SaveStream(Address sourceAddress, Address destAddress)
		{
			int sourceChannel;
			// The channel named by the address comes back through the out parameter and is paired
			// with src to build the leg.
			IMidiSource src = MidiIoRegistry.Instance.Sources.GetByAddress(sourceAddress, out sourceChannel);

			if (src == null)
			{
				SolutionLayoutSymbolSite.traceSource.TraceEvent(TraceEventType.Error, 0,
					"RouteSourceToDest: Failed to recover MIDI source for \"{0}\".", sourceAddress);
				return Result.RouterInvalidSource;
			}

			int destChannel;
			IMidiDest dest = MidiIoRegistry.Instance.Dests.GetByAddress(destAddress, out destChannel);

			if (dest == null)
			{
				SolutionLayoutSymbolSite.traceSource.TraceEvent(TraceEventType.Error, 0,
					"RouteSourceToDest: Failed to recover MIDI dest for \"{0}\".", destAddress);
				return Result.RouterInvalidDest;
			}

			// A false return from AddSource is reported as RouterFailedRoute.
			if (!dest.SourceSummer.AddSource(new RoutableLeg<IMidiSource>(src, sourceChannel), destChannel))
			{
				SolutionLayoutSymbolSite.traceSource.TraceEvent(TraceEventType.Error, 0,
					"RouteSourceToDest: Failed to feed \"{0}\" with \"{1}\"", dest, src);
				return Result.RouterFailedRoute;
			}

			SolutionLayoutSymbolSite.traceSource.TraceEvent(TraceEventType.Information, 0,
				"RouteSourceToDest: Routed \"{0}\" to \"{1}\"", src, dest);

			return Result.RouterSuccess;
		}

		public Result ChangeMemory(Address sourceAddress, Address destAddress)
		{
			int sourceChannel;
			IMidiSource src = MidiIoRegistry.Instance.Sources.GetByAddress(sourceAddress, out sourceChannel);

			if (src == null)
			{
				SolutionLayoutSymbolSite.traceSource.TraceEvent(TraceEventType.Error, 0,
					"UnrouteSourceFromDest: Failed to recover MIDI source for \"{0}\".", sourceAddress);
				return Result.RouterInvalidSource;
			}

			int destChannel;
			IMidiDest dest = MidiIoRegistry.Instance.Dests.GetByAddress(destAddress, out destChannel);

			if (dest == null)
			{
				SolutionLayoutSymbolSite.traceSource.TraceEvent(TraceEventType.Error, 0,
					"UnrouteSourceFromDest: Failed to recover MIDI dest for \"{0}\".", destAddress);
				return Result.RouterInvalidDest;
			}

			// A newly built leg with the same source and channel asks for removal, so it finds the
			// leg SaveStream added only if the summer matches legs by their contents.
			if (!dest.SourceSummer.RemoveSource(new RoutableLeg<IMidiSource>(src, sourceChannel), destChannel))
			{
				SolutionLayoutSymbolSite.traceSource.TraceEvent(TraceEventType.Error, 0,
					"UnrouteSourceFromDest: Failed to unmake route from \"{0}\" to \"{1}\"", src, dest);
				return Result.RouterFailedRoute;
			}

			SolutionLayoutSymbolSite.traceSource.TraceEvent(TraceEventType.Information, 0,
				"UnrouteSourceFromDest: Unmade route from \"{0}\" to \"{1}\"", src, dest);

			return Result.RouterSuccess;
		}

        #endregion
    }
}
