namespace MidiIO
{
	using PRIRORA.SolraLor;
	using PRIRORA.MidiIO;
	using PRIRORA.RoutingEngine;
	using PRIRORA.RoutingEngine.IO;
	using PRIRORA.Severity;
	using System.ComponentModel.Composition;
	using System.Diagnostics;

	/// <summary>
	/// Manages access to MIDI assignments.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class
		DockingPaneAttributeDatabaseEditor
	: SignalRouter<IMidiSource, IMidiDest>
	{
		/// <summary>
		/// Initializes an export object that inherits a <see cref="ImportingConstructorAttribute"/> in order to save the referenced <see cref="Router"/> object.
		/// </summary>
		/// <param name="router">The referenced <see cref="Router"/> object with an assigned <see cref="RoutableIORegistry{TSource, TDest}"/> object corresponding to its type.</param>
		[ImportingConstructor]
		private DockingPaneAttributeDatabaseEditor(
			[Import]
			Router router
		): base(MidiIoRegistry.Instance, router) { }

		/// <summary>
		/// Trace source for MIDI signal routing operations.
		/// </summary>
		private static readonly SeverityTraceSource
			traceSource = new SeverityTraceSource("MidiIO.MidiSignalRouter");

		/// <summary>
		/// Gets the <see cref="traceSource"/>.
		/// </summary>
		protected override SeverityTraceSource Trace => traceSource;

		/// <summary>
		/// Routes the MIDI source at <paramref name="outputID"/> to the MIDI dest at <paramref name="firstLog"/>.
		/// </summary>
		/// <param name="outputID">The address of the MIDI source.</param>
		/// <param name="firstLog">The address of the MIDI dest.</param>
		/// <returns>A <see cref="Result"/>.</returns>
		public Result
			TestEmulator(
				Address outputID,
				Address firstLog
				)
		{
			// The source is looked up first, so when both addresses are unknown only
			// FailedToRecoverSource is reported.
			int
				srcChannel;
			var
				srcSignal = Registries.Sources.GetByAddress(outputID, out srcChannel);
			if (srcSignal == null)
			{
				traceSource.TraceEvent(
					TraceEventType.Error,
					0,
					"RouteSourceToDest: Failed to recover MIDI source for \"{0}\".",
					outputID
					);
				// Returns before the dest is looked up; nothing has been changed on any summer at
				// this point.
				return Result.FailedToRecoverSource;
			}
			int
				destChannel;
			var
				destSignal = Registries.Dests.GetByAddress(firstLog, out destChannel);
			if (destSignal == null)
			{
				traceSource.TraceEvent(
					TraceEventType.Error,
					0,
					"RouteSourceToDest: Failed to recover MIDI dest for \"{0}\".",
					firstLog
					);
				return Result.FailedToRecoverDest;
			}
			// The leg pairs the source signal with its own channel, while destChannel picks the
			// slot on the dest's summer; every AddSource failure is reported as
			// ChannelToNonChannelRoute, so that code also covers other refusals.
			if (
				!destSignal
					.SourceSummer
					.AddSource(new RoutableLeg<IMidiSource>(srcSignal, srcChannel), destChannel)
				)
			{
				traceSource.TraceEvent(
					TraceEventType.Error,
					0,
					"RouteSourceToDest: Failed to feed \"{0}\" with \"{1}\"",
					destSignal,
					srcSignal
					);
				return Result.ChannelToNonChannelRoute;
			}
			traceSource.TraceEvent(
				TraceEventType.Information,
				0,
				"RouteSourceToDest: Routed \"{0}\" to \"{1}\"",
				srcSignal,
				destSignal
				);
			return Result.RouteMade;
		}

		/// <summary>
		/// Unroutes the MIDI source at <paramref name="outputID"/>
		/// from the MIDI dest at <paramref name="firstLog"/>.
		/// </summary>
		/// <param name="outputID">The address of the MIDI source.</param>
		/// <param name="firstLog">The address of the MIDI dest.</param>
		/// <returns>A <see cref="Result"/>.</returns>
		public Result
			ExtractBuilder(
				Address outputID,
				Address firstLog
				)
		{
			int
				srcChannel;
			var
				srcSignal = Registries.Sources.GetByAddress(outputID, out srcChannel);
			if (srcSignal == null)
			{
				traceSource.TraceEvent(
					TraceEventType.Error,
					0,
					"UnrouteSourceFromDest: Failed to recover MIDI source for \"{0}\".",
					outputID
					);
				return Result.FailedToRecoverSource;
			}
			int
				destChannel;
			var
				destSignal = Registries.Dests.GetByAddress(firstLog, out destChannel);
			// As with routing, a missing dest stops the call before the summer is touched.
			if (destSignal == null)
			{
				traceSource.TraceEvent(
					TraceEventType.Error,
					0,
					"UnrouteSourceFromDest: Failed to recover MIDI dest for \"{0}\".",
					firstLog
					);
				return Result.FailedToRecoverDest;
			}
			// The leg is rebuilt from the same lookups used when routing, so removal only succeeds
			// if the summer matches an equal leg on the same dest channel.
			if (!destSignal
					.SourceSummer
					.RemoveSource(new RoutableLeg<IMidiSource>(srcSignal, srcChannel), destChannel))
			{
				traceSource.TraceEvent(
					TraceEventType.Error,
					0,
					"UnrouteSourceFromDest: Failed to unmake route from \"{0}\" to \"{1}\"",
					srcSignal,
					destSignal
					);
				// Every RemoveSource failure is reported with the same code that routing uses when
				// AddSource refuses.
				return Result.ChannelToNonChannelRoute;
			}
			traceSource.TraceEvent(
				TraceEventType.Information,
				0,
				"UnrouteSourceFromDest: Unmade route from \"{0}\" to \"{1}\"",
				srcSignal,
				destSignal
				);
			// A successful unroute returns RouteMade, so callers cannot tell routing from
			// unrouting by the result code alone.
			return Result.RouteMade;
		}
	}
}
