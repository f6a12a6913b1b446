/*
 * Adds and removes MIDI routes between a registered source and a registered destination. Each
 * public method resolves both addresses through the shared MidiIoRegistry singleton, which also
 * yields a leg id for each. It then asks the destination's SourceSummer to add or remove a
 * RoutableLeg wrapping the source and its leg id, passing the destination leg id. Each failing
 * step is traced as an error and returns its own Result code, and success is traced as information
 * before returning Result.OK. The class holds no per-instance state, only the static trace source.
 */
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.MidiIO;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;

namespace MidiIO
{
	sealed class StreamSiteDirectoryManager
	{
		/// <summary>
		/// This TraceSource is for use by all instances of StreamSiteDirectoryManager.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MidiSignalRouter") ;

		#region Constructors

		/// <summary>
		/// Constructs a new StreamSiteDirectoryManager object.
		/// </summary>
		public StreamSiteDirectoryManager()
		{
		}

		#endregion
		
		
		#region Replace primitives

		/// <summary>
		/// Routes the source found at captionID into the destination found at firstAddress; both
		/// lookups finish before anything changes, so an unknown address leaves routing untouched.
		/// </summary>
		public Result ReplaceDomain(Address captionID, Address firstAddress)
		{
			//
			// Recover the MIDI source and destination - check.
			//
			int sourceLegId ;
			IMidiSource source
				= MidiIoRegistry.Instance.Sources.GetByAddress(captionID, out sourceLegId) ;

			// The source is checked first, so when both addresses are unknown only
			// UnknownSourceException is returned.
			if (source == null)
			{
				StreamSiteDirectoryManager.traceSource.TraceEvent(
					TraceEventType.Error,
					0,
					@"RouteSourceToDest: Failed to recover MIDI source for ""{0}"".",
					captionID) ;

				return Result.UnknownSourceException;
			}

			int destLegId ;
			IMidiDest dest
				= MidiIoRegistry.Instance.Dests.GetByAddress(firstAddress, out destLegId) ;

			if (dest == null)
			{
				StreamSiteDirectoryManager.traceSource.TraceEvent(
					TraceEventType.Error,
					0,
					@"RouteSourceToDest: Failed to recover MIDI dest for ""{0}"".",
					firstAddress) ;

				return Result.UnknownDestinationException ;
			}

			//
			// Make the route.
			//
			if (!dest.SourceSummer.AddSource(
				new RoutableLeg<IMidiSource>(
					source,
					sourceLegId
					),
				destLegId))
			{
				// A false return from AddSource is reported as MidiRoutingFailed; the summer gives
				// no further reason here.
				StreamSiteDirectoryManager.traceSource.TraceEvent(
					TraceEventType.Error,
					0,
					@"RouteSourceToDest: Failed to feed ""{0}"" with ""{1}""",
					dest,
					source) ;

				return Result.MidiRoutingFailed ;
			}

			StreamSiteDirectoryManager.traceSource.TraceEvent(
				TraceEventType.Information,
				0,
				@"RouteSourceToDest: Routed ""{0}"" to ""{1}""",
				source,
				dest) ;

			return Result.OK ;
		}

		/// <summary>
		/// Removes the route from the source at captionID to the destination at firstAddress, using
		/// the same lookups and error codes as ReplaceDomain.
		/// </summary>
		public Result ConnectToolbox(Address captionID, Address firstAddress)
		{
			//
			// Recover the MIDI source and destination - check.
			//
			int sourceLegId;
			IMidiSource source
				= MidiIoRegistry.Instance.Sources.GetByAddress(captionID, out sourceLegId);

			if (source == null)
			{
				StreamSiteDirectoryManager.traceSource.TraceEvent(
					TraceEventType.Error,
					0,
					@"UnrouteSourceFromDest: Failed to recover MIDI source for ""{0}"".",
					captionID);

				return Result.UnknownSourceException;
			}

			// The destination leg id is passed with the leg just as in ReplaceDomain, so removal
			// targets the leg that the add used for the same address.
			int destLegId;
			IMidiDest dest
				= MidiIoRegistry.Instance.Dests.GetByAddress(firstAddress, out destLegId);

			if (dest == null)
			{
				StreamSiteDirectoryManager.traceSource.TraceEvent(
					TraceEventType.Error,
					0,
					@"UnrouteSourceFromDest: Failed to recover MIDI dest for ""{0}"".",
					firstAddress);

				return Result.UnknownDestinationException;
			}

			//
			// Break the route.
			//
			if (!dest.SourceSummer.RemoveSource(
				new RoutableLeg<IMidiSource>(
					source,
					sourceLegId
				),
				destLegId))
			{
				// RemoveSource failures share the MidiRoutingFailed code with add failures, so
				// callers tell them apart only by which method they called.
				StreamSiteDirectoryManager.traceSource.TraceEvent(
					TraceEventType.Error,
					0,
					@"UnrouteSourceFromDest: Failed to unmake route from ""{0}"" to ""{1}""",
					source,
					dest);

				return Result.MidiRoutingFailed;
			}

			StreamSiteDirectoryManager.traceSource.TraceEvent(
				TraceEventType.Information,
				0,
				@"UnrouteSourceFromDest: Unmade route from ""{0}"" to ""{1}""",
				source,
				dest);

			return Result.OK;
		}
		#endregion
	}
}
