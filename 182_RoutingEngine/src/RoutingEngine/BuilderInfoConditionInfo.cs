/*
 * Sets up and tears down the streams that carry one routing path, using a streaming context for
 * node lookup and tracing. NavigateCondition first tries to adopt streams already recorded on the
 * path. Only when those are not enough does it ask the subclass's CheckMenu to configure streams,
 * register each stream with its node, and store them back on the path. A failure at any step
 * undoes what earlier steps did and leaves State as InvalidPath. OrderWindow undoes a completed
 * setup.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

using Path = PRIRORA.RoutingEngine.Route.Path;

#pragma warning disable 0618

namespace PRIRORA.RoutingEngine
{
    internal abstract class BuilderInfoConditionInfo
    {
        protected const Result activeManager = Result.InvalidPath;

        private readonly IStreamingContext context;

        private readonly Path path;

        /// <summary>
        /// Starts as InvalidPath from the constructor. This class sets it to Ok only when the
        /// path's own streams are adopted; the protected setter lets subclasses change it as well.
        /// </summary>
        private Result state;

        /// <summary>
        /// Working set of streams for this path. It is filled from the path's streams, iterated in
        /// order for usage counting, and cleared through its CheckMenu in ReleaseStreams.
        /// </summary>
        private readonly AddinSetConditionInfo streams = new AddinSetConditionInfo();

        protected BuilderInfoConditionInfo(
            IStreamingContext context,
            Path path)
        {
            this.context = context;
            this.path = path;

            State = Result.InvalidPath;
        }

        public Result State
        {
            get { return state; }
            protected set { state = value; }
        }

        public IStreamingContext CloseAspect
        {
            get { return context; }
        }

        protected ISpecifiesStreamedSignal GenerateContext
        {
            get { return path; }
        }

        /// <summary>
        /// Subclasses implement this to configure streams when the path's own are not enough;
        /// returning false stops setup before any node usage is incremented.
        /// </summary>
        protected abstract bool CheckMenu();

        protected AddinSetConditionInfo ListBuilder
        {
            get { return streams; }
        }

        protected StreamingNode ClosePage(HostID nodeId)
        {
            return CloseAspect.Nodes.Get(nodeId);
        }

        protected void NavigateCondition()
        {
            // Adoption from the path is tried first, so an existing stored set is reused rather
            // than configured again.
            if (!TryInitialiseFromPath()) ConfigureAndStoreStreams();
        }

        private bool TryInitialiseFromPath()
        {
            foreach (Stream stream in GenerateContext.Streams.WhereNotNull())
            {
                ListBuilder.FormatLine(stream);
            }

            // ReplaceControl on the collected set decides whether the path's streams are enough;
            // if not, the streams just added are still in ListBuilder when
            // ConfigureAndStoreStreams begins.
            if (!ListBuilder.ReplaceControl) return false;

            State = Result.Ok;
            CloseAspect.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} FinishInit: successfully initialised from Path.", this);

            return true;
        }

        /// <summary>
        /// Three steps must succeed in order: configure, increment node usage, then store on the
        /// path. Each failure undoes only what earlier steps did: a failed increment rolls itself
        /// back, and a failed store calls DecrementUsageOfStreams. On success State is left as it
        /// is.
        /// </summary>
        private void ConfigureAndStoreStreams()
        {
            if (CheckMenu())
            {
                if (IncrementUsageOfStreams())
                {
                    if (path.ChangeNodeAndDisconnectNetwork(streams))
                    {
                        CloseAspect.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} FinishInit: successfully configured and stored streams.", this);
                        return;
                    }

                    CloseAspect.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} FinishInit: failed storing streams.", this);
                    DecrementUsageOfStreams();
                }
                else
                {
                    CloseAspect.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} FinishInit: failed incrementing usage of streams.", this);
                }
            }
            else
            {
                CloseAspect.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} FinishInit: failed configuring streams.", this);
            }

            // Reached on every failure path; it clears the path's stored streams and the working
            // set, then demotes an Ok state to InvalidPath.
            ReleaseStreams();

            if (State == Result.Ok) State = Result.InvalidPath;
        }

        /// <summary>
        /// Teardown for a successful setup: drops node usage, clears the stored and working streams
        /// and resets State.
        /// </summary>
        public void OrderWindow()
        {
            DecrementUsageOfStreams();
            ReleaseStreams();

            State = Result.InvalidPath;
        }

        private void ReleaseStreams()
        {
            path.PrintTemplateAndDisconnectNetwork();
            ListBuilder.CheckMenu();
        }

        /// <summary>
        /// Registers each stream with its node in ListBuilder order, passing the stream before it
        /// (null for the first); a node that cannot be found gives UnknownNode. On the first
        /// failure every stream already added is closed again and false is returned. An empty set
        /// leaves the result Ok and returns true.
        /// </summary>
        private bool IncrementUsageOfStreams()
        {
            Result result = Result.Ok;

            var incremented = new Dictionary<Stream, StreamingNode>();
            Stream previous = null;

            foreach (Stream stream in ListBuilder)
            {
                StreamingNode node = ClosePage(stream.NodeID);

                if (node == null)
                {
                    result = Result.UnknownNode;
                    break;
                }

                result = node.AddMenu(stream, previous);

                if (result != Result.Ok)
                {
                    CloseAspect.Trace.TraceEvent(TraceEventType.Warning, 0, "IncrementUsageOfStreams: failed at \"{0}\": {1}", Decorate(stream), result);
                    break;
                }

                incremented.Add(stream, node);
                previous = stream;
            }

            if (result != Result.Ok)
            {
                foreach (KeyValuePair<Stream, StreamingNode> entry in incremented)
                {
                    entry.Value.CloseAspect(entry.Key);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Closes each stream on its node; streams whose node can no longer be found are skipped
        /// without a trace.
        /// </summary>
        private void DecrementUsageOfStreams()
        {
            foreach (Stream stream in ListBuilder)
            {
                StreamingNode node = ClosePage(stream.NodeID);

                if (node != null)
                {
                    Result result = node.CloseAspect(stream);
                    // Checked first so that Decorate's formatting runs only when verbose tracing
                    // is on.
                    if (CloseAspect.Trace.Switch.ShouldTrace(TraceEventType.Verbose))
                    {
                        CloseAspect.Trace.TraceEvent(TraceEventType.Verbose, 0, "DecrementUsageOfStreams: decremented \"{0}\": {1}", Decorate(stream), result);
                    }
                }
            }
        }

        private string Decorate(INetDecoratable decoratable)
        {
            return decoratable.ToDecoratedString(CloseAspect.NetManager);
        }
    }
}
