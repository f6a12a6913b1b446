/*
 * Keeps the streams a host holds, in four synchronized lists split by stream kind, and manages
 * their usage. When a stream is first used, IncrementStreamUsage links it to its feeding stream
 * and starts it through the node facade. When it is no longer used, DecrementStreamUsage stops it,
 * unlinks it from its feeder and, unless the subclass marks it static, drops it from the lists.
 * AddStream and RemoveStream accept only streams whose NodeID is this host's ID.
 * AddAdditionalTerminalStream adds a terminal stream to a destination that sums signals, provided
 * the destination still has room.
 */
namespace PRIRORA.RoutingEngine.Streaming
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using Severity;
    using SolraLor;
    using SolraLor.Connections;
    using SolraLor.Domains;
    using UtilsLib;

    public abstract class StreamingNode
    {
        private readonly Host host;

        private readonly global::PRIRORA.RoutingEngine.StreamStateConfigurer nodeFacade;

        /// <summary>
        /// There is one list per stream kind, so the typed properties below can expose each kind
        /// without filtering.
        /// </summary>
        private readonly SynchronizedList<InternalStream> internalStreams = new SynchronizedList<InternalStream>();
        private readonly SynchronizedList<OriginStream> originStreams = new SynchronizedList<OriginStream>();
        private readonly SynchronizedList<ThroughStream> throughStreams = new SynchronizedList<ThroughStream>();
        private readonly SynchronizedList<TerminalStream> terminalStreams = new SynchronizedList<TerminalStream>();

        internal StreamingNode(Host host, global::PRIRORA.RoutingEngine.StreamStateConfigurer nodeFacade)
        {
            this.host = host;

            this.nodeFacade = nodeFacade;
        }

        public static readonly SeverityTraceSource Trace = new SeverityTraceSource("Routing.Streams.StreamingNode");

        public HostID LocalID
        {
            get { return this.host.Address.HostID; }
        }

        public IEnumerable<InternalStream> InternalStreams
        {
            get { return this.internalStreams; }
        }

        public IEnumerable<OriginStream> OriginStreams
        {
            get { return this.originStreams; }
        }

        public IEnumerable<ThroughStream> ThroughStreams
        {
            get { return this.throughStreams; }
        }

        public IEnumerable<TerminalStream> TerminalStreams
        {
            get { return this.terminalStreams; }
        }

        /// <summary>
        /// Copies an existing fed terminal stream to the same destination and terminal, as long as
        /// the destination can sum more inputs. For example, if the destination has a summing count
        /// of 2 and one terminal stream already carries this signal, then 1 is less than 2 and a
        /// copy is added; a third request returns null. A destination that does not sum signals
        /// yields a count of 0, so no copy is ever made for it.
        /// </summary>
        public TerminalStream AddAdditionalTerminalStream(Address destination, Terminal rxTerminal)
        {
            var firstTerminalStreamOnBoard = this.TerminalStreams.FirstOrDefault(terminalStream => ((IStreamsIn)terminalStream).FeedingStream != null &&
                                                                                                   terminalStream.Rx.Address == destination &&
                                                                                                   terminalStream.Rx.Terminal.Equals(rxTerminal));
            if (firstTerminalStreamOnBoard == null)
            {
                return null;
            }

            var maxSummingCount = this.GetSummingCount(firstTerminalStreamOnBoard.Destination);
            var connectionCount = this.GetTerminalStreamsToSameDestinationCount(firstTerminalStreamOnBoard.Destination, firstTerminalStreamOnBoard.Signal);

            TerminalStream adtlTerminalStream = null;
            // The count covers every terminal stream to the destination with this signal,
            // including the new ones added here, so repeated calls stop at the summing limit.
            if (connectionCount < maxSummingCount)
            {
                adtlTerminalStream = new TerminalStream(firstTerminalStreamOnBoard.ServerId, firstTerminalStreamOnBoard.Signal, firstTerminalStreamOnBoard.Rx);
                this.terminalStreams.Add(adtlTerminalStream);
            }

            return adtlTerminalStream;
        }

        /// <summary>
        /// A stream belongs to this node only when its NodeID equals the host ID; a null stream is
        /// rejected.
        /// </summary>
        protected bool ValidateStream(Stream stream)
        {
            return (stream != null) && stream.NodeID == this.LocalID;
        }

        protected Result AddStream(Stream stream)
        {
            if (!this.ValidateStream(stream))
            {
                return Result.InvalidStream;
            }

            // The first matching type wins, so each stream goes into exactly one list;
            // RemoveStream tests in the same order so that it finds the same list.
            if (stream is InternalStream)
            {
                this.internalStreams.Add(stream as InternalStream);

                return Result.Ok;
            }
            else if (stream is TerminalStream)
            {
                this.terminalStreams.Add(stream as TerminalStream);

                return Result.Ok;
            }
            else if (stream is OriginStream)
            {
                this.originStreams.Add(stream as OriginStream);

                return Result.Ok;
            }
            else if (stream is ThroughStream)
            {
                this.throughStreams.Add(stream as ThroughStream);

                return Result.Ok;
            }
            else
            {
                return Result.NotSupported;
            }
        }

        protected Result RemoveStream(Stream stream)
        {
            if (!this.ValidateStream(stream))
            {
                return Result.InvalidStream;
            }

            if (stream is InternalStream)
            {
                this.internalStreams.Remove(stream as InternalStream);

                return Result.Ok;
            }
            else if (stream is TerminalStream)
            {
                this.terminalStreams.Remove(stream as TerminalStream);

                return Result.Ok;
            }
            else if (stream is OriginStream)
            {
                this.originStreams.Remove(stream as OriginStream);

                return Result.Ok;
            }
            else if (stream is ThroughStream)
            {
                this.throughStreams.Remove(stream as ThroughStream);

                return Result.Ok;
            }
            else
            {
                return Result.NotSupported;
            }
        }

        /// <summary>
        /// The feeding link is set before the usage is built, and the stream is started only when
        /// the count reads 1 afterwards, which is taken as its first use. If the start fails,
        /// PublishCommandAndClearCommand is called, the same call DecrementStreamUsage uses, and
        /// the start error is returned.
        /// </summary>
        internal Result IncrementStreamUsage(Stream stream, Stream feedingStream = null)
        {
            if (!this.ValidateStream(stream))
            {
                return Result.InvalidStream;
            }

            try
            {
                SetFeedingStream(stream, feedingStream);

                if (!stream.BatchBuildMethodAndClearCommand())
                {
                    return Result.InvalidStream;
                }

                if (stream.UsageCount == 1)
                {
                    // Start the stream if necessary.
                    var result = this.nodeFacade.ChangeStateOfStream(StateChange.Start, stream);
                    if (result != Result.Ok)
                    {
                        Trace.TraceEvent(TraceEventType.Warning, 0, "IncrementStreamUsage encountered problem starting stream {0}: {1}", stream, result);

                        stream.PublishCommandAndClearCommand();

                        return result;
                    }
                }

                return Result.Ok;
            }
            finally
            {
                var streamsIn = stream as IStreamsIn;

                // Clear the feeding stream on exit if the stream is not in use.
                if ((streamsIn != null) && (stream.UsageCount == 0))
                {
                    streamsIn.FeedingStream = null;
                }
            }
        }

        /// <summary>
        /// The feeder is set only while the stream has no users; a stream already in use keeps the
        /// feeder it has, and a null feeder changes nothing.
        /// </summary>
        private static void SetFeedingStream(Stream stream, Stream feedingStream)
        {
            if (feedingStream == null)
            {
                return;
            }

            var streamsOut = feedingStream as IStreamsOut;
            var streamsIn = stream as IStreamsIn;

            if (stream.UsageCount == 0)
            {
                // Configure input stream when its the first usage.
                streamsIn.FeedingStream = streamsOut;
            }
        }

        /// <summary>
        /// Stopping the stream at zero usage is only traced if it fails; the method still goes on
        /// to unlink the stream, remove it and return Ok.
        /// </summary>
        internal Result DecrementStreamUsage(Stream stream)
        {
            if (!this.ValidateStream(stream))
            {
                return Result.InvalidStream;
            }

            if (!stream.PublishCommandAndClearCommand())
            {
                return Result.InvalidStream;
            }

            if (stream.UsageCount == 0)
            {
                var result = this.nodeFacade.ChangeStateOfStream(StateChange.Stop, stream);
                if (result != Result.Ok)
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0, "DecrementStreamUsage encountered problem stopping stream {0}: {1}", stream, result);
                }

                var streamsIn = stream as IStreamsIn;

                if (streamsIn != null)
                {
                    // Clean the input from its old chain allowing it to be fed from another stream
                    streamsIn.FeedingStream = null;
                }

                // Static streams stay in the node's lists at zero usage so they can be reused; all
                // other streams are discarded.
                if (!this.StreamIsStatic(stream))
                {
                    this.RemoveStream(stream);
                }
            }

            return Result.Ok;
        }

        /// <summary>
        /// Returns 0 when the host has no device at the address, or when the device does not
        /// implement ISumsSignals.
        /// </summary>
        private uint GetSummingCount(Address destination)
        {
            uint count = 0;

            var summable = this.host.Get(destination) as ISumsSignals;
            if (summable != null)
            {
                count = summable.SummingCount;
            }

            return count;
        }

        private int GetTerminalStreamsToSameDestinationCount(Address destination, Signals signal)
        {
            return this.TerminalStreams.Count(terminalStream => terminalStream.Destination == destination &&
                                                              terminalStream.Signal == signal);
        }

        /// <summary>
        /// Decides which streams stay listed after their usage reaches zero.
        /// </summary>
        protected abstract bool StreamIsStatic(Stream stream);
    }
}
