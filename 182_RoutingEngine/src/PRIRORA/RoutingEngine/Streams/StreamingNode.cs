/*
 * Keeps a node's streams in four lists by kind and drives their lifecycle through usage counts.
 * AddStream and RemoveStream move a stream into or out of its list after checking that it belongs
 * to this host. IncrementStreamUsage starts a stream when its count goes from zero to one.
 * DecrementStreamUsage stops it at zero, clears its feeding link and removes it unless
 * StreamIsStatic keeps it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using Terminal = PRIRORA.SolraLor.Connections.Terminal;

namespace PRIRORA.RoutingEngine.Streams {

	public abstract class StreamingNode {

        public static readonly SeverityTraceSource Trace = new SeverityTraceSource("Routing.Streams.StreamingNode", true);

        private readonly Host host;
		private readonly IStreamConfigurator stateChanger;
		private readonly SynchronizedList<InternalStream> internalStreams = new SynchronizedList<InternalStream>();
		private readonly SynchronizedList<OriginStream> originStreams = new SynchronizedList<OriginStream>();
		private readonly SynchronizedList<ThroughStream> throughStreams = new SynchronizedList<ThroughStream>();
		private readonly SynchronizedList<TerminalStream> terminalStreams = new SynchronizedList<TerminalStream>();

		internal StreamingNode(Host host, IStreamConfigurator stateChanger) {
            this.host = host;
			this.stateChanger = stateChanger;
		}

		protected abstract bool StreamIsStatic(Stream stream);

		public HostID LocalID => host.Address.HostID;

		public IEnumerable<InternalStream> InternalStreams => internalStreams;

		public IEnumerable<OriginStream> OriginStreams => originStreams;

		public IEnumerable<ThroughStream> ThroughStreams => throughStreams;

		public IEnumerable<TerminalStream> TerminalStreams => terminalStreams;

		/// <summary>
		/// Returns null when no fed terminal stream matches the destination and terminal, or when
		/// that destination already has as many terminal streams for the signal as its summing
		/// count. For example, with a summing count of 2 and one matching stream, 1 &lt; 2 adds a
		/// copy sharing ServerId, Signal and Rx; a second call counts 2 and returns null. A device
		/// that does not sum signals gives 0, so nothing is added.
		/// </summary>
		public TerminalStream AddAdditionalTerminalStream(Address destination, Terminal rxTerminal) {
            var terminalStream = TerminalStreams.FirstOrDefault(s => ((IStreamsIn)s).FeedingStream != null &&
	                                                s.Rx.Address == destination &&
	                                                s.Rx.Terminal.Equals(rxTerminal));

			if(terminalStream == null)
				return null;
				
			var destSignalCount = GetSummingCount(terminalStream.Destination);
			var referrersCount = CountTerminalStreams(terminalStream.Destination, terminalStream.Signal);

			TerminalStream newTerminalStream = null;
			if(referrersCount < destSignalCount) {
				newTerminalStream = new TerminalStream(terminalStream.ServerId, terminalStream.Signal, terminalStream.Rx);
				terminalStreams.Add(newTerminalStream);
			}
			return newTerminalStream;
		}

		/// <summary>
		/// A stream belongs here only when it is non-null and its NodeID equals this host's ID;
		/// every add, remove and usage change checks this first.
		/// </summary>
		protected bool ValidateStream(Stream stream) =>
			stream != null && stream.NodeID == LocalID;

		protected Result AddStream(Stream stream) {
			if(!ValidateStream(stream))
				return Result.InvalidStream;

			switch(stream) {
				case InternalStream s:
					internalStreams.Add(s);
					return Result.Ok;

				case TerminalStream s:
					terminalStreams.Add(s);
					return Result.Ok;

				case OriginStream t:
					originStreams.Add(t);
					return Result.Ok;

				case ThroughStream t:
					throughStreams.Add(t);
					return Result.Ok;

				default:
					return Result.NotSupported;
			}
		}

		protected Result RemoveStream(Stream stream) {
			if(!ValidateStream(stream))
				return Result.InvalidStream;

			switch(stream) {
				case InternalStream s:
					internalStreams.Remove(s);
					return Result.Ok;
				case TerminalStream s:
					terminalStreams.Remove(s);
					return Result.Ok;
				case OriginStream t:
					originStreams.Remove(t);
					return Result.Ok;
				case ThroughStream t:
					throughStreams.Remove(t);
					return Result.Ok;
				default:
					return Result.NotSupported;
			}
		}

		/// <summary>
		/// Only the step from zero to one user starts the stream; if the start fails, the warning
		/// is traced and the count is rolled back to zero, so the next caller tries the start
		/// again.
		/// </summary>
		internal Result IncrementStreamUsage(Stream stream, Stream feedingStream = null) {
			if(!ValidateStream(stream))
				return Result.InvalidStream;

            Result result;
			try {
                // The feeding link is set before incrementing because SetFeedingStream writes it
                // only while the count is still zero.
                SetFeedingStream(stream, feedingStream);

                if(!stream.TryIncrementUsage())
					return Result.InvalidStream;

				if(stream.UsageCount == 1) {
                    result = stateChanger.ChangeState(StateChange.Start, stream);
					if(result != Result.Ok) {
						Trace.TraceEvent(TraceEventType.Warning, 0, "IncrementStreamUsage encountered problem starting stream {0}: {1}", stream, result);
						stream.TryDecrementUsage();
						return result;
					}
				}
				return Result.Ok;
			}
			finally {
				// If the stream ends with no users because the increment or the start failed, the
				// link set above is cleared so a failed first use leaves no feeding stream behind.
				if(stream is IStreamsIn s && stream.UsageCount == 0)
					s.FeedingStream = null;
			}
		}

		internal Result DecrementStreamUsage(Stream stream) {
			if(!ValidateStream(stream))
				return Result.InvalidStream;

			if(!stream.TryDecrementUsage())
				return Result.InvalidStream;

			// A failed stop is only traced; the caller still gets Result.Ok, and the stream is
			// still unlinked and, if not static, removed.
			if(stream.UsageCount == 0) {
                var result = stateChanger.ChangeState(StateChange.Stop, stream);
				if(result != Result.Ok) {
					Trace.TraceEvent(TraceEventType.Error, 0, "DecrementStreamUsage encountered problem stopping stream {0}: {1}", stream, result);
				}
				if(stream is IStreamsIn s)
					s.FeedingStream = null;

				if(!StreamIsStatic(stream))
					RemoveStream(stream);
			}

			return Result.Ok;
		}

		private static void SetFeedingStream(Stream stream, Stream feedingStream) {
			if(feedingStream == null)
				return;

			var outStream = feedingStream as IStreamsOut;

			var inStream = stream as IStreamsIn;

			// Only the first user fixes the feeding link; a later caller's feedingStream is
			// ignored.
			if(stream.UsageCount == 0)
				inStream.FeedingStream = outStream;
		}

		/// <summary>
		/// Returns the destination device's summing count, or 0 when it does not implement
		/// ISumsSignals.
		/// </summary>
		private uint GetSummingCount(Address destination) {
			uint destSignalCount = 0;

			var dev = host.Get(destination);
			if(dev is ISumsSignals s)
				destSignalCount = s.SummingCount;

			return destSignalCount;
		}

		private int CountTerminalStreams(Address destination, Signals signal) =>
			TerminalStreams.Count(s => s.Destination == destination && s.Signal == signal);
	}
}
