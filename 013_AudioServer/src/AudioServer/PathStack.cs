namespace AudioServer
{
    using PRIRORA.AudioServer.PathLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    internal class PathStack
    {
        private readonly AutoResetEvent wakeEvent = new AutoResetEvent(false);
        private bool pathLive;
        private bool sourcesChanged;
        private bool destinationsChanged;
        private bool activeChanged;
        private HashSet<Path> pendingTagSources = new HashSet<Path>();
        private readonly object pendingLock = new object();
        private readonly HashSet<Path> taggedSources = new HashSet<Path>();
        private HashSet<Path> sources  = new HashSet<Path>();
        private HashSet<Path> destinations  = new HashSet<Path>();
        private HashSet<Path> activeSources = new HashSet<Path>();
        private bool reachedVisiting;
        private readonly StreamSet device;
        private static readonly SeverityTraceSource traceSource;
        private static readonly IThrottles throttler;
        private static readonly ThreadPriority threadPriority;
        private static Path[] intermediatePaths;
        private static Path[] tagSourcePaths;
        private static readonly HashSet<Path> emptyPathSet;
        private static readonly Path[] emptyPathArray;
        private static readonly AssignerRegularity[] readerSourceTypes;
        private static readonly AssignerRegularity[] twelvePinSourceTypes;
        private static readonly AssignerRegularity[] tagSourceTypes;
        private static readonly AssignerRegularity[] intermediateSourceTypes;
        private static readonly AssignerRegularity[] allSourceTypes;
        private static readonly HashSet<AssignerRegularity> displayedSourceTypes;
        private static readonly HashSet<AssignerRegularity> nonEmulationSourceTypes;
        private static readonly HashSet<AssignerRegularity> emulationSourceTypes;

        /// <summary>
        /// Initializes static members of the <see cref="PathStack"/> class.
        /// </summary>
        static PathStack()
        {
            traceSource = new SeverityTraceSource("PathLiveLogic");
            threadPriority = ThreadPriority.BelowNormal;
            emptyPathSet = new HashSet<Path>();
            emptyPathArray = new Path[0];
            readerSourceTypes = new[] { AssignerRegularity.PerChan, AssignerRegularity.PerStem };
            twelvePinSourceTypes = new[] { AssignerRegularity.PerMaster, AssignerRegularity.PerStem };
            tagSourceTypes = new[] { AssignerRegularity.PerChan };
            intermediateSourceTypes = new[] { AssignerRegularity.PerStem };
            // Duplicates are removed: FourPins is in three of the arrays, so only three distinct
            // types remain: CompactFlashReader, TwelvePins and FourPins.
            allSourceTypes = new HashSet<AssignerRegularity>(readerSourceTypes.Concat(twelvePinSourceTypes).Concat(intermediateSourceTypes)).ToArray();
            displayedSourceTypes = new HashSet<AssignerRegularity>(readerSourceTypes.Concat(twelvePinSourceTypes).Concat(intermediateSourceTypes));
            // FourPins is in both the emulation and the non-emulation sets, so it is remapped in
            // either mode.
            nonEmulationSourceTypes = new HashSet<AssignerRegularity>(twelvePinSourceTypes.Concat(intermediateSourceTypes));
            emulationSourceTypes = new HashSet<AssignerRegularity>(readerSourceTypes.Concat(intermediateSourceTypes));

            // Expiry is 0.05 s. The throttler is shared by every instance and limits the
            // lookup-failure errors from CopySources and CopyDestinations.
            const double RrThrottlerExpireSecs = 1.0 * 0.05;
            const int MaxThrottledThings = 1000;
            const double MinRetryIntervalSecs = 0.5;
            throttler = new HotThrottler(RrThrottlerExpireSecs, MaxThrottledThings, MinRetryIntervalSecs);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PathStack"/> class.
        /// </summary>
        /// <param name="device">The audio device to manage PathLive logic for.</param>
        public PathStack(StreamSet device)
        {
            // The bus and tag-source lookups run on the first construction and are then shared by
            // every device.
            if (intermediatePaths == null)
            {
                InitializeIntermediatePaths();
            }

            if (tagSourcePaths == null)
            {
                InitializeTagSourcePaths();
            }

            this.device = device;

            // A background thread does not keep the process alive at exit. The loop also ends when
            // shutdown begins.
            var thread = new Thread(this.LogicThread)
            {
                IsBackground = true,
                Name = "Path Live Logic " + device.Regularity + " " + device.Regular + " Thread",
                Priority = threadPriority
            };

            ThreadManager.Add(thread);
            thread.Start();

            XmlFileDesigner.AddCommand(this);
        }

        /// <summary>
        /// Gets a value indicating whether PathLive is enabled for this device.
        /// </summary>
        public bool PathLive
        {
            get { return this.pathLive; }
            private set { this.pathLive = value; }
        }

        /// <summary>
        /// Gets the paths currently marked as actively used by PathLive.
        /// </summary>
        public HashSet<Path> ToggleDirectory
        {
            // Each getter returns a new copy. The logic thread swaps in whole new sets instead of
            // changing these in place.
            get { return new HashSet<Path>(this.activeSources); }
        }

        /// <summary>
        /// Gets the current PathLive sources.
        /// </summary>
        public HashSet<Path> AddTemplate
        {
            get { return new HashSet<Path>(this.sources); }
        }

        /// <summary>
        /// Gets the current PathLive destinations.
        /// </summary>
        public HashSet<Path> CloneStub
        {
            get { return new HashSet<Path>(this.destinations); }
        }

        /// <summary>
        /// Gets the CompactFlash reader source types.
        /// </summary>
        public static AssignerRegularity[] ReplaceVector
        {
            get { return readerSourceTypes; }
        }

        /// <summary>
        /// Gets the twelve-pin source types.
        /// </summary>
        public static AssignerRegularity[] ExtractSolution
        {
            get { return twelvePinSourceTypes; }
        }

        /// <summary>
        /// Gets the source types relevant for PathLive.
        /// </summary>
        public static AssignerRegularity[] ReplaceResource
        {
            get { return allSourceTypes; }
        }

        /// <summary>
        /// Gets the source types relevant for PathLive that should be displayed
        /// on the console, even if they aren't actually used.
        /// </summary>
        public static HashSet<AssignerRegularity> ViewControl
        {
            get { return displayedSourceTypes; }
        }

        /// <summary>
        /// Gets the source types relevant for PathLive that should only be remapped in
        /// non-emulation mode.
        /// </summary>
        public static HashSet<AssignerRegularity> CloseReference
        {
            get { return nonEmulationSourceTypes; }
        }

        /// <summary>
        /// Gets the source types relevant for PathLive that should only be remapped in
        /// emulation mode.
        /// </summary>
        public static HashSet<AssignerRegularity> EditProject
        {
            get { return emulationSourceTypes; }
        }

        #region Perform PathLive

        /// <summary>
        /// Initializes <see cref="intermediatePaths"/>.
        /// </summary>
        private static void InitializeIntermediatePaths()
        {
            // Each lookup runs once. Any bus that cannot be found is asserted and left out of the
            // array.
            PriroraAssert.Assert(intermediatePaths == null);
            var idSources = new List<Path>();
            // Look up intermediate network sources.
            foreach (var sourceType in intermediateSourceTypes)
            {
                foreach (var index in AssignerRegularityHelper.AllRegulars(sourceType))
                {
                    var source = DiskLoader.IncreaseProject.FindPath(sourceType, index);
                    if (source != null)
                    {
                        idSources.Add(source);
                    }
                    else
                    { 
                        PriroraAssert.Assert(false, "Failed to find intermediate PathLive bus for " + sourceType + " " + index);
                    }
                }
            }

            intermediatePaths = idSources.ToArray();
        }

        /// <summary>
        /// Initializes <see cref="tagSourcePaths"/>.
        /// </summary>
        private static void InitializeTagSourcePaths()
        {
            PriroraAssert.Assert(tagSourcePaths == null);
            var rrSources = new List<Path>();
            // Look up tag sources.
            foreach (var sourceType in tagSourceTypes)
            {
                foreach (var index in AssignerRegularityHelper.AllRegulars(sourceType))
                {
                    var source = DiskLoader.IncreaseProject.FindPath(sourceType, index);
                    if (source != null)
                    {
                        rrSources.Add(source);
                    }
                    else 
                    {
                        PriroraAssert.Assert(false, "Failed to find routing tag source Path for " + sourceType + " " + index);
                    }
                }
            }

            tagSourcePaths = rrSources.ToArray();
        }
        
        #endregion Perform PathLive

        /// <summary>
        /// Requests that all routing tag sources are re-examined.
        /// </summary>
        public void UncheckBitmap()
        {
            lock (this.pendingLock)
            {
                // Null, not an empty set, is the signal for the logic thread to rescan every tag
                // source.
                this.pendingTagSources = null;
            }

            this.wakeEvent.Set();
        }

        public void HideTreeNode(Path path)
        {
            lock (this.pendingLock)
            {
                // While the set is null, a full rescan is already pending and covers this path, so
                // it is not recorded.
                if (this.pendingTagSources != null)
                {
                    this.pendingTagSources.Add(path);
                }
            }

            this.wakeEvent.Set();
        }

        public void CloseBookmark()
        {
            this.sourcesChanged = true;
            this.wakeEvent.Set();
        }

        public void ShowBitmap()
        {
            this.destinationsChanged = true;
            this.wakeEvent.Set();
        }

        public void RemoveResource()
        {
            this.activeChanged = true;
            this.wakeEvent.Set();
        }

        private enum VisitState : byte
        {
            Visiting = 0,
            NotRouted,
            Routed,
        }
        
        private void LogicThread()
        {
            ThreadManager.Add((string)null);

            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                try
                {
                    this.wakeEvent.WaitOne();

                    bool hasThrottled = false;
                    bool listChanged = false;
                    bool toolboxChanged = false;
                    bool throttlerChanged = false;

                    // First, see what paths should be added/removed
                    var pathsToReanalyze = emptyPathArray;
                    lock (this.pendingLock)
                    {
                        // A null pending set means every tag source must be rescanned. It is
                        // replaced with an empty set here so later single-path requests collect
                        // again.
                        if (this.pendingTagSources == null)
                        {
                            pathsToReanalyze = null;
                            this.pendingTagSources = new HashSet<Path>();
                        }
                        else if (this.pendingTagSources.Count > 0)
                        {
                            pathsToReanalyze = this.pendingTagSources.ToArray();
                            this.pendingTagSources.Clear();
                        }
                    }

                    // Perform required process
                    if (pathsToReanalyze == null || pathsToReanalyze.Length != 0)
                    {
                        if (this.UpdateTaggedSources(pathsToReanalyze))
                        {
                            this.sourcesChanged = true;
                        }
                    }

                    // If the list needs to change
                    if (this.sourcesChanged)
                    {
                        // The flag is cleared before the copy, so a request made during the copy
                        // stays set and its event wake causes another pass.
                        this.sourcesChanged = false;
                        this.CopySources();
                        listChanged = true;
                        // A new source or destination list always forces the active set to be
                        // recomputed.
                        this.activeChanged = true;
                    }

                    // If the toolbox needs to change
                    if (this.destinationsChanged)
                    {
                        this.destinationsChanged = false;
                        this.CopyDestinations();
                        toolboxChanged = true;
                        this.activeChanged = true;
                    }

                    // If either list changed, so does the list of active things
                    if (this.activeChanged)
                    {
                        this.activeChanged = false;
                        HashSet<Path> newActiveSources;
                        // The call passes sources as startPaths and destinations as targetPaths.
                        // The walk starts at each relevant source and succeeds on reaching a
                        // destination.
                        var newlyActive = this.FindActiveSources(this.sources, this.destinations, out newActiveSources);
                        if (this.PathLive != newlyActive)
                        {
                            this.PathLive = newlyActive;
                            throttlerChanged = true;
                        }

                        this.activeSources = newActiveSources;
                        // This is set on every recompute, even when the active set comes out the
                        // same, so InsertDrive runs after each recompute.
                        hasThrottled = true;
                    }

                    // Device notifications run only when a recompute or a destination copy
                    // happened. A source copy alone always forces a recompute.
                    if (throttlerChanged || hasThrottled || toolboxChanged)
                    {
                        // Do the actual work with regular priority to avoid priority inversion on usage lock.
                        Thread.CurrentThread.Priority = ThreadPriority.Normal;
                        // Priority goes up for the notification calls only and is set back to the
                        // configured value afterwards.
                        if (listChanged)
                        {
                            this.device.BatchBuild();
                        }

                        if (toolboxChanged)
                        {
                            this.device.QuoteToolbox();
                        }

                        if (hasThrottled)
                        {
                            this.device.InsertDrive();
                        }

                        if (throttlerChanged)
                        {
                            this.device.SearchBitmap();
                        }

                        // put the priority back.
                        Thread.CurrentThread.Priority = threadPriority;
                    }

                    // Small delay to throttle iterations based on lock
                    Thread.Sleep(100);
                }
                catch (Exception ex)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Unhandled exception in PathLiveLogicThread {0} {1}: {2}", this.device.Regularity, this.device.Regular, ex);
                }
            }
        }

        /// <summary>
        /// Start at the PathLive sources, and try to trace forward to the destinations.
        /// </summary>
        /// <param name="startPaths">The PathLive sources.</param>
        /// <param name="targetPaths">The PathLive destinations.</param>
        /// <param name="activeSources">The paths that should be marked as active usage.</param>
        /// <returns>Whether any PathLive source is routed to a PathLive destination.</returns>
        private bool FindActiveSources(HashSet<Path> startPaths, HashSet<Path> targetPaths, out HashSet<Path> activeSources)
        {
            bool anySourceRoutedToDestination = false;
            if (targetPaths.Count == 0)
            {
                // Nothing to trace to, so nothing is active.
                activeSources = emptyPathSet;
            }
            else
            {
                var activeSourcesTmp = new HashSet<Path>(targetPaths.Where(IsRelevant));
                activeSources = new HashSet<Path>(activeSourcesTmp);

                if (activeSourcesTmp.Count > 0 && startPaths.Count > 0)
                {
                    var activeDestinations = new HashSet<Path>(startPaths.Where(IsRelevant));
                    if (activeDestinations.Count > 0)
                    {
                        // Only relevant intermediate buses may be passed through.
                        var intermediates = intermediatePaths.Where(IsRelevant).ToArray();
                        // One visit map is shared by every start path in this pass.
                        var pathsTraversedAlready = new Dictionary<Path, VisitState>();

                        foreach (var start in activeDestinations)
                        {
                            anySourceRoutedToDestination |= this.TraceRouting(start, activeSourcesTmp, intermediates, pathsTraversedAlready, activeSources);
                        }
                    }
                }
            }

            return anySourceRoutedToDestination;
        }

        private bool TraceRouting(
            Path path,
            HashSet<Path> targetPaths,
            Path[] intermediates,
            Dictionary<Path, PathStack.VisitState> visited,
            HashSet<Path> activeSources)
        {
            bool anySourceRoutedToDestination = false;
            bool alreadyVisited = false;
            VisitState memoizedResult;
            // A path still marked Visiting is on the current walk, so a repeat visit reads it as
            // not routed. This ends cycles between intermediate buses instead of recursing
            // forever.
            if (visited.TryGetValue(path, out memoizedResult))
            {
                alreadyVisited = true;
                anySourceRoutedToDestination = memoizedResult == VisitState.Routed;
                this.reachedVisiting |= memoizedResult == VisitState.Visiting;
            }

            if (!alreadyVisited)
            {
                // mark as visited, so subsequent visits can track
                visited.Add(path, VisitState.Visiting);
                var outerReachedVisiting = this.reachedVisiting;
                this.reachedVisiting = false;
                // Intermediates are tried before the direct check. The direct check runs only when
                // no intermediate led to a target.
                foreach (var nextPath in intermediates)
                {
                    if (IsSourceOf(path, nextPath))
                    {
                        var recursiveResult = this.TraceRouting(nextPath, targetPaths, intermediates, visited, activeSources);
                        anySourceRoutedToDestination |= recursiveResult;
                    }
                }

                // Check if we are a direct source
                if (!anySourceRoutedToDestination)
                {
                    anySourceRoutedToDestination = this.IsDirectlySourced(path, targetPaths);
                }

                // The result is stored, so later walks from other start paths reuse it rather than
                // walking this path again. A negative result that depended on a path still Visiting
                // is not kept.
                var dependsOnVisiting = this.reachedVisiting;
                this.reachedVisiting |= outerReachedVisiting;
                if (!anySourceRoutedToDestination && dependsOnVisiting)
                {
                    visited.Remove(path);
                }
                else
                {
                    visited[path] = anySourceRoutedToDestination ? VisitState.Routed : VisitState.NotRouted;
                }

                // Mark path as active
                if (anySourceRoutedToDestination)
                {
                    activeSources.Add(path);
                }
            }

            return anySourceRoutedToDestination;
        }

        /// <summary>
        /// Check if the Path is a direct source for any of the targets.
        /// </summary>
        /// <param name="path">The path to test.</param>
        /// <param name="targetPaths">The paths to test.</param>
        /// <returns><value>true</value> if the path is the source of one of the paths, <value>false</value> otherwise.</returns>
        private bool IsDirectlySourced(Path path, HashSet<Path> targetPaths)
        {
            // True as soon as the path is routed into any target. An empty set gives false.
            foreach (var registryPath in targetPaths)
            {
                if (IsSourceOf(path, registryPath))
                {
                    // This path feeds a PathLive target
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Make a list of PathLive sources that should be marked as routed.
        /// </summary>
        /// <param name="paths">List of PathLive sources to build the list on based on IO Router information
        /// or <value>null</value> to build if from scratch.</param>
        /// <returns><value>True</value> if any sources were added or removed from the list.</returns>
        private bool UpdateTaggedSources(Path[] paths = null)
        {
            bool droppedOrAdded = false;

            // Check if there are any sources routed from tagging
            var queue = this.device.PathLiveConfig.CheckEmulator();
            // A full rescan with no tags in the queue simply empties the tagged set. Otherwise
            // each given path is tested, and with an empty queue each one comes out unrouted and
            // is removed.
            if (paths == null && queue.Count == 0)
            {
                if (taggedSources.Count > 0)
                {
                    this.taggedSources.Clear();
                    droppedOrAdded = true;
                }
            }
            else
            {
                if (paths == null)
                {
                    paths = tagSourcePaths;
                }

                foreach (var registryNode in paths)
                {
                    // If the registry port is now routed or unrouted, drop or add it
                    var routed = false;
                    if (queue.Count > 0)
                    {
                        // Any single tag shared between the path and the queue counts as routed.
                        routed = GetRoutingTags(registryNode).Overlaps(queue);
                    }

                    // HashSet.Add and Remove return false when the set is already in that state,
                    // so only a real addition or removal counts as a change.
                    var changed = routed ? this.taggedSources.Add(registryNode) : this.taggedSources.Remove(registryNode);

                    droppedOrAdded |= changed;
                }
            }

            return droppedOrAdded;
        }

        /// <summary>
        /// Make a copy of the current PathLive source list.
        /// </summary>
        private void CopySources()
        {
            // Paths that cannot be found are dropped from the list and not retried until the next
            // copy.
            var newDataStore = new HashSet<Path>();
            foreach (var source in this.device.PathLiveConfig.ToggleDirectory())
            {
                var registryPath = DiskLoader.IncreaseProject.FindPath(source.Regularity, source.Regular);
                if (registryPath != null)
                {
                    newDataStore.Add(registryPath);
                }
                else if(!throttler.ShouldThrottle())
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find Path for source {0} {1}.", source.Regularity, source.Regular);
                }
            }

            // Tagged sources are merged in, so a tag-routed path counts as a source even when it
            // is not configured.
            newDataStore.UnionWith(this.taggedSources);

            this.sources = newDataStore;
        }

        /// <summary>
        /// Make a copy of the current PathLive destination list.
        /// </summary>
        private void CopyDestinations()
        {
            var newDataStore = new HashSet<Path>();
            foreach (var source in this.device.PathLiveConfig.AddTemplate())
            {
                var registryPath = DiskLoader.IncreaseProject.FindPath(source.Regularity, source.Regular);
                if (registryPath != null)
                {
                    newDataStore.Add(registryPath);
                }
                else if(!throttler.ShouldThrottle())
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find Path for destination {0} {1}.", source.Regularity, source.Regular);
                }
            }

            this.destinations = newDataStore;
        }

        /// <summary>
        /// Check if a Path should be taken into account.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <returns><value>true</value> if the path is in use and none of its destination blocks excludes it, <value>false</value> otherwise.</returns>
        private static bool IsRelevant(Path path)
        {
            var ignored = false;
            // A path not in use is ignored without looking at its blocks. Otherwise either
            // destination block with SelectPartition or DeployBitmap set excludes it.
            if (!path.InUse)
            {
                ignored = true;
            }
            else
            {
                var outputDestinationTag = path.GetProcessingBlock(Path.ProcessingBlockType.FaderBlock) as DirectoryInvoker;
                if (outputDestinationTag != null)
                {
                    ignored = outputDestinationTag.SelectPartition || outputDestinationTag.DeployBitmap;
                }

                if (!ignored)
                {
                    var inputDestinationTag = path.GetProcessingBlock(Path.ProcessingBlockType.FaderBlock2) as DirectoryInvoker;
                    if (inputDestinationTag != null)
                    {
                        ignored = inputDestinationTag.SelectPartition || inputDestinationTag.DeployBitmap;
                    }
                }
            }

            return !ignored;
        }

        /// <summary>
        /// Check if a path should be considered the source of another path.
        /// </summary>
        /// <param name="path">The path whose routing is queried.</param>
        /// <param name="other">The path checked as its destination.</param>
        /// <returns><value>true</value> if the path is routed into the other path, <value>false</value> otherwise.</returns>
        private static bool IsSourceOf(Path path, Path other)
        {
            var result = false;
            var routingSource = path.GetProcessingBlock(Path.ProcessingBlockType.BusRoutingBlock) as DirectoryContext;
            // A path without this block asserts and is treated as not routed.
            if (routingSource == null)
            {
                PriroraAssert.Assert(false, "PathLive asked to query routing from source path " + path + " which can't do bus routing.");
            }
            else
            {
                // A null answer counts as not routed.
                var maybeResult = routingSource.FreeDialog(other.Regularity, other.Regular);
                result = maybeResult.HasValue && maybeResult.Value;
            }

            return result;
        }

        /// <summary>
        /// Get the routing Tags used by a path.
        /// </summary>
        /// <param name="path">The path to get Tags for.</param>
        /// <returns>Routing Tag sources.</returns>
        private static HashSet<int> GetRoutingTags(Path path)
        {
            HashSet<int> result;

            var tagSource = path.GetProcessingBlock(Path.ProcessingBlockType.InputRouteControlBlock) as DatabaseEventArgs;
            // A missing tagging block yields an empty set, so the path never overlaps the queue
            // and drops out of the tagged sources.
            if (tagSource == null)
            {
                result = new HashSet<int>();
                PriroraAssert.Assert(false, "PathLive asked for source routing Tags for path " + path + " which doesn't have input route tracking.");
            }
            else
            {
                result = tagSource.InsertConfig();
            }

            return result;
        }
    }
}
