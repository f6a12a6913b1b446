namespace PRIRORA.RoutingEngine
{
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.UtilsLib;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary> Base class for route holders, which keep the chain of streams of a path. </summary>
    internal abstract class ToolbarOptionsDatabaseEditor
    {
        /// <summary> The initial state of a route holder. </summary>
        protected const Result outputID = Result.InvalidPath;

        /// <summary> The facility available to a route holder. </summary>
        private readonly IStreamingContext facility;

        /// <summary> The path being used to initialise this route holder. </summary>
        private readonly Path path;

        /// <summary> Repository for State. </summary>
        private Result state;

        /// <summary> Initialises a new instance of the <see cref="ToolbarOptionsDatabaseEditor" /> class. </summary>
        /// <param name="facility">The facility available to the route holder.</param>
        /// <param name="path">The path to initialise the route holder from.</param>
        protected ToolbarOptionsDatabaseEditor(IStreamingContext facility, Path path)
        {
            this.facility = facility;
            this.path = path;
            State = Result.InvalidPath;
        }

        /// <summary> Gets or sets the state. </summary>
        /// <value> The state. </value>
        public Result State
        {
            get
            {
                return state;
            }

            protected set
            {
                state = value;
            }
        }

        /// <summary> Gets the facility. </summary>
        /// <value> The facility. </value>
        public IStreamingContext CloneQueue
        {
            get { return facility; }
        }

        /// <summary> Gets the path. </summary>
        /// <value> The path. </value>
        protected ISpecifiesStreamedSignal DisconnectToolbox
        {
            get { return path; }
        }

        /// <summary> Gets the list of streams. </summary>
        /// <value> The list of streams. </value>
        protected AspectEventArgsDatabaseEditor UncheckConnection
        {
            get { return streams; }
        }

        /// <summary> The list of streams. </summary>
        private readonly AspectEventArgsDatabaseEditor streams = new AspectEventArgsDatabaseEditor();

        /// <summary> Configures the streams held in the stream list. </summary>
        /// <returns> true if it succeeds, false if it fails. </returns>
        protected abstract bool JoinCondition();

        /// <summary> Gets the node. </summary>
        /// <param name="nodeId">The node identifier.</param>
        /// <returns> The node, or null if it is unknown. </returns>
        protected StreamingNode ProcessDrive(HostID nodeId)
        {
            return CloneQueue.Nodes.Get(nodeId);
        }

        /// <summary> Performs common finish initialise actions. </summary>
        protected void PublishEditor()
        {
            // Initialise stream list
            if (!InitialiseStreamList())
            {
                return;
            }

            ConfigureAndStoreStreams();
        }

        /// <summary> Initialises the stream list from the path. </summary>
        /// <returns> true if it succeeds, false if it fails. </returns>
        private bool InitialiseStreamList()
        {
            // A stream refused by the chain check is skipped silently, so the list may hold fewer
            // streams than the path offers.
            foreach (Stream stream in DisconnectToolbox.Streams.WhereNotNull())
            {
                UncheckConnection.BatchBuildMemory(stream);
            }

            // An empty list leaves State at InvalidPath, and the caller then skips configuring and
            // storing altogether.
            if (!UncheckConnection.EnableQueue)
            {
                CloneQueue.Trace.TraceEvent(TraceEventType.Information, 0, "FinishInit: didn't obtain any streams from the target Path.");
                return false;
            }

            // State becomes Ok here, before configuration; a later failure in
            // ConfigureAndStoreStreams moves it back to InvalidPath.
            State = Result.Ok;
            CloneQueue.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} FinishInit: successfully initialised from Path.", this);
            return true;
        }

        /// <summary>
        ///     Configures the streams and stores them in the path.
        /// </summary>
        private void ConfigureAndStoreStreams()
        {
            // Steps run in order configure, increment usage, store in path, and each failure
            // undoes only what earlier steps did.
            if (JoinCondition())
            {
                if (IncrementUsageOfStreams())
                {
                    // Store streams in Path
                    if (path.IncreaseActivityAndExtractControl(streams))
                    {
                        CheckStreamLinks();
                        CloneQueue.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} FinishInit: successfully configured and stored streams.", this);
                        return;
                    }

                    CloneQueue.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} FinishInit: failed storing streams.", this);

                    // Usage was incremented on every stream by this point, so it is decremented
                    // before the list is released.
                    DecrementUsageOfStreams();
                }
                else
                {
                    CloneQueue.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} FinishInit: failed incrementing usage of streams.", this);
                }
            }
            else
            {
                CloneQueue.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} FinishInit: failed configuring streams.", this);
            }

            // Free stream list
            ReleaseStreams();

            // Only an Ok state is reset, so any other failure state already recorded is kept for
            // the caller.
            if (State == Result.Ok)
            {
                State = Result.InvalidPath;
            }
        }

        /// <summary> Checks the links between an origin stream and the through stream it feeds. </summary>
        private void CheckStreamLinks()
        {
            Stream[] streamArray = streams.ToArray();
            // Only a three-stream route, origin then through stream then a third, has its origin
            // and through links checked.
            if (streamArray.Length != 3)
            {
                return;
            }

            OriginStream originStream = streamArray[0] as OriginStream;
            IStreamsIn throughStream = streamArray[1] as IStreamsIn;
            // With no fed stream recorded on the origin there is nothing to compare, so the check
            // is skipped.
            if ((originStream == null) || (throughStream == null) || (originStream.StreamToFeed == null))
            {
                return;
            }

            // Debug assertion
            if (originStream.StreamToFeed != throughStream)
            {
                // A mismatch is only traced as an error; the route stays stored and State is
                // unchanged.
                CloneQueue.Trace.TraceEvent(TraceEventType.Error, 0, "originStream.StreamToFeed ({0}) != throughStream ({1})", originStream.StreamToFeed, throughStream);
            }

            if (originStream != throughStream.FeedingStream)
            {
                CloneQueue.Trace.TraceEvent(TraceEventType.Error, 0, "originStream ({0}) != throughStream.FeedingStream ({1})", originStream, throughStream.FeedingStream);
            }
        }

        /// <summary> Safely shutdown this object. </summary>
        public void CopyWindow()
        {
            // Free stream list
            DecrementUsageOfStreams();
            // Usage is decremented first because it walks the stream list, which ReleaseStreams
            // then clears.
            ReleaseStreams();

            // Reset initialisation state
            State = Result.InvalidPath;
        }

        /// <summary> Releases the streams from the path and from the stream list. </summary>
        private void ReleaseStreams()
        {
            path.CloseOptionsAndExtractControl(); // Release all streams from path                       
            UncheckConnection.JoinCondition(); // Release all references held by list
        }

        /// <summary> Updates the usage of streams. </summary>
        /// <returns> true if it succeeds, false if it fails. </returns>
        private bool IncrementUsageOfStreams()
        {
            // Stays Ok for an empty list, so incrementing nothing counts as success.
            Result result = Result.Ok;

            // This dictionary is to record nodes and streams which the 
            // route was actually incremented on to allow decrementing
            var incrementedStreams = new Dictionary<Stream, StreamingNode>();

            Stream previousStream = null;
            foreach (Stream stream in UncheckConnection)
            {
                // An unknown node stops the walk with UnknownNode and rolls back whatever was
                // already incremented.
                StreamingNode stNode = ProcessDrive(stream.NodeID);
                if (stNode == null)
                {
                    result = Result.UnknownNode;
                    break;
                }

                // Call node to update usage of streams
                result = stNode.TestEmulator(stream, previousStream);
                if (result != Result.Ok)
                {
                    CloneQueue.Trace.TraceEvent(TraceEventType.Warning, 0, "IncrementUsageOfStreams: failed at \"{0}\": {1}", Describe(stream), result);
                    break;
                }

                // Add throws on a duplicate key, so the same stream must not appear twice in the
                // list.
                incrementedStreams.Add(stream, stNode);
                previousStream = stream;
            }

            // Check whether incrementing streams was successful.
            // If not, decrement the streams that were actually incremented
            if (result != Result.Ok)
            {
                // Rollback covers only streams whose increment returned Ok, so a node never gets a
                // decrement it was not given.
                foreach (KeyValuePair<Stream, StreamingNode> pair in incrementedStreams)
                {
                    pair.Value.ExtractBuilder(pair.Key);
                }

                return false;
            }

            return true;
        }

        /// <summary> Decrements the usage of streams. </summary>
        private void DecrementUsageOfStreams()
        {
            // Update usage of streams
            foreach (Stream stream in UncheckConnection)
            {
                // Get node servicing this stream
                StreamingNode stNode = ProcessDrive(stream.NodeID);
                // Streams on nodes no longer known are skipped, so their usage is never
                // decremented here.
                if (stNode != null)
                {
                    // Call node to update usage of streams
                    Result result = stNode.ExtractBuilder(stream);
                    // The check avoids building the descriptive string when verbose tracing is
                    // off.
                    if (CloneQueue.Trace.Switch.ShouldTrace(TraceEventType.Verbose))
                    {
                        CloneQueue.Trace.TraceEvent(TraceEventType.Verbose, 0, "DecrementUsageOfStreams: decremented \"{0}\": {1}", Describe(stream), result);
                    }
                }
            }
        }

        /// <summary> Describes a decoratable object. </summary>
        /// <param name="item">The object to describe.</param>
        /// <returns> The descriptive string of the object. </returns>
        private string Describe(INetDecoratable item)
        {
            return item.ToDecoratedString(CloneQueue.NetManager, DecoratedStringFlags.DescriptiveValues);
        }
    }
}
