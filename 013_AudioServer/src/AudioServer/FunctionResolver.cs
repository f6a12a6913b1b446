using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	/// <summary>
	/// Handles PathLive source and destination selection for one owner.
	/// </summary>
	internal class FunctionResolver
	{
		/// <summary>
		/// Signalled whenever something needs processing on the PathLive thread.
		/// </summary>
		private readonly AutoResetEvent updateEvent = new AutoResetEvent(false);

		/// <summary>
		/// Paths waiting to be rechecked.  When this is null, all paths need rechecking.
		/// </summary>
		private HashSet<Path> pendingPaths = new HashSet<Path>();

		/// <summary>
		/// Lock protecting the pending paths.
		/// </summary>
		private readonly object pendingLock = new object();

		/// <summary>
		/// Routing tag source paths that match the sources in use.
		/// </summary>
		private readonly HashSet<Path> routingTagPaths = new HashSet<Path>();

		/// <summary>
		/// Backing field for PathLive.
		/// </summary>
		private bool pathLive;

		/// <summary>
		/// Set when the requested sources need rebuilding.
		/// </summary>
		private bool sourcesDirty;

		/// <summary>
		/// Requested source paths.  This is set in the PathLive thread and read in the UI thread.
		/// </summary>
		private HashSet<Path> requestedSources = new HashSet<Path>();

		/// <summary>
		/// Requested destination paths.  This is set in the PathLive thread and read in the UI thread.
		/// </summary>
		private HashSet<Path> requestedDestinations = new HashSet<Path>();

		/// <summary>
		/// Set when the requested destinations need rebuilding.
		/// </summary>
		private bool destinationsDirty;

		/// <summary>
		/// Set when the PathLive state needs an update.
		/// </summary>
		private bool stateDirty;

		/// <summary>
		/// Paths that could be used for routing without interrupting anything.  This is written only by the PathLive thread.
		/// </summary>
		private HashSet<Path> availablePaths = new HashSet<Path>();

		/// <summary>
		/// Set during a search when a path still being searched was reached.  Used only by the PathLive thread.
		/// </summary>
		private bool searchReachedInProgress;

		/// <summary>
		/// The owner of this PathLive logic.
		/// </summary>
		private readonly CommandTable owner;

		/// <summary>
		/// Trace source.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("PathLiveLogic");

		/// <summary>
		/// Throttle for error tracing.
		/// </summary>
		private static readonly IThrottles errorThrottle = new HotThrottler(0.05, 1000u, 0.5);

		/// <summary>
		/// The thread priority to use with the PathLive thread.
		/// </summary>
		private static readonly ThreadPriority threadPriority = ThreadPriority.BelowNormal;

		/// <summary>
		/// Intermediate PathLive buses.
		/// </summary>
		private static Path[] intermediateBuses;

		/// <summary>
		/// Routing tag source paths.
		/// </summary>
		private static Path[] routingTagSources;

		/// <summary>
		/// Empty path set.
		/// </summary>
		private static readonly HashSet<Path> noPaths = new HashSet<Path>();

		/// <summary>
		/// Empty path array.
		/// </summary>
		private static readonly Path[] noPathArray = new Path[0];

		/// <summary>
		/// Source regularities.
		/// </summary>
		private static readonly AssignerRegularity[] sourceRegularities = { AssignerRegularity.Signal, AssignerRegularity.Interface };

		/// <summary>
		/// Change-detecting regularities.
		/// </summary>
		private static readonly AssignerRegularity[] changeDetectingRegularities = { AssignerRegularity.Band, AssignerRegularity.Interface };

		/// <summary>
		/// Regularities whose paths are routing tag sources.
		/// </summary>
		private static readonly AssignerRegularity[] routingTagRegularities = { AssignerRegularity.Signal };

		/// <summary>
		/// Regularities whose paths are intermediate PathLive buses.
		/// </summary>
		private static readonly AssignerRegularity[] intermediateBusRegularities = { AssignerRegularity.Interface };

		/// <summary>
		/// Array of all regularities.
		/// </summary>
		private static readonly AssignerRegularity[] allRegularities = new HashSet<AssignerRegularity>(sourceRegularities.Concat(changeDetectingRegularities).Concat(intermediateBusRegularities)).ToArray();

		/// <summary>
		/// Regularities that can request function control attachment.
		/// </summary>
		private static readonly HashSet<AssignerRegularity> attachableRegularities = new HashSet<AssignerRegularity>(sourceRegularities.Concat(changeDetectingRegularities).Concat(intermediateBusRegularities));

		/// <summary>
		/// Regularities whose destinations are set outside the main control area.
		/// </summary>
		private static readonly HashSet<AssignerRegularity> outsideControlRegularities = new HashSet<AssignerRegularity>(changeDetectingRegularities.Concat(intermediateBusRegularities));

		/// <summary>
		/// Regularities that require exclusive routing buses.
		/// </summary>
		private static readonly HashSet<AssignerRegularity> exclusiveRegularities = new HashSet<AssignerRegularity>(sourceRegularities.Concat(intermediateBusRegularities));

		/// <summary>
		/// Set up PathLive instance.
		/// </summary>
		/// <param name="owner">The object whose routing we're handling</param>
		public FunctionResolver(CommandTable owner)
		{
			// The bus and routing tag tables are static and filled once, by the first instance;
			// later instances reuse them.
			if (intermediateBuses == null)
				FindIntermediateBuses();

			if (routingTagSources == null)
				FindRoutingTagSources();

			// The owner must be set before the thread starts, because the processing loop reads it
			// straight away.
			this.owner = owner;

			// Spin up a thread to manage all this processing.
			Thread thread = new Thread(ProcessingLoop) {
				IsBackground = true,
				Name = "Path Live Logic " + owner.Regularity + " " + owner.Regular + " Thread",
				Priority = threadPriority,
			};
			// The thread is registered before it starts, and it also registers itself again inside
			// ProcessingLoop.
			ThreadManager.Add(thread);
			thread.Start();

			// Register for change notifications.
			SymbolTable.SaveStream(this);
		}

		/// <summary>
		/// True when PathLive routing is possible.
		/// </summary>
		public bool PathLive
		{
			get => pathLive;
			private set => pathLive = value;
		}

		/// <summary>
		/// Paths that can be used for routing without interrupting anything.
		/// </summary>
		public HashSet<Path> SortPackage => new HashSet<Path>(availablePaths);

		/// <summary>
		/// Requested source paths.
		/// </summary>
		public HashSet<Path> IncreaseProject => new HashSet<Path>(requestedSources);

		/// <summary>
		/// Requested destination paths.
		/// </summary>
		public HashSet<Path> RemoveProcess => new HashSet<Path>(requestedDestinations);

		/// <summary>
		/// Source regularities.
		/// </summary>
		public static AssignerRegularity[] DisableActivator => sourceRegularities;

		/// <summary>
		/// Change-detecting regularities.
		/// </summary>
		public static AssignerRegularity[] DisconnectContext => changeDetectingRegularities;

		/// <summary>
		/// All users of PathLive.
		/// </summary>
		public static AssignerRegularity[] DetachReference => allRegularities;

		/// <summary>
		/// Users that can request function control attachment.
		/// </summary>
		public static HashSet<AssignerRegularity> CopyConfig => attachableRegularities;

		/// <summary>
		/// Users whose destinations are set outside the main control area.
		/// </summary>
		public static HashSet<AssignerRegularity> CloneForm => outsideControlRegularities;

		/// <summary>
		/// Users who require exclusive routing buses.
		/// </summary>
		public static HashSet<AssignerRegularity> ListMemory => exclusiveRegularities;

		/// <summary>
		/// Identify intermediate routing buses.
		/// </summary>
		private static void FindIntermediateBuses()
		{
			PriroraAssert.Assert(intermediateBuses == null);

			// Collect all intermediate buses.
			List<Path> destinationValues = new List<Path>();

			foreach (AssignerRegularity regularity in intermediateBusRegularities)
			{
				foreach (int assignerReg in AssignerRegularityHelper.AllRegulars(regularity))
				{
					Path path = VectorList.IncreaseDeployment.FindPath(regularity, assignerReg);
					if (path != null)
						destinationValues.Add(path);
					else
						PriroraAssert.Assert(false, "Failed to find intermediate PathLive bus for " + regularity + " " + assignerReg);
				}
			}

			intermediateBuses = destinationValues.ToArray();
		}

		/// <summary>
		/// Identify routing tag sources.
		/// </summary>
		private static void FindRoutingTagSources()
		{
			PriroraAssert.Assert(routingTagSources == null);

			// Collect all paths that carry routing tags.
			List<Path> sourceValues = new List<Path>();

			foreach (AssignerRegularity regularity in routingTagRegularities)
			{
				foreach (int assignerReg in AssignerRegularityHelper.AllRegulars(regularity))
				{
					Path path = VectorList.IncreaseDeployment.FindPath(regularity, assignerReg);
					if (path != null)
						sourceValues.Add(path);
					else
						PriroraAssert.Assert(false, "Failed to find routing tag source Path for " + regularity + " " + assignerReg);
				}
			}

			routingTagSources = sourceValues.ToArray();
		}

		/// <summary>
		/// Request a recheck of all PathLive paths.
		/// </summary>
		public void HideResource()
		{
			// A null pending set makes the PathLive thread recheck every path.
			lock (pendingLock)
				pendingPaths = null;
			// The event is set outside the lock so that the woken thread does not block on
			// pendingLock.
			updateEvent.Set();
		}

		/// <summary>
		/// Update PathLive paths.
		/// </summary>
		/// <param name="path">The path that changed.</param>
		public void ReduceDatabase(Path path)
		{
			lock (pendingLock)
			{
				// A null set already means every path will be rechecked, so adding a single path
				// is not needed.
				if (pendingPaths != null)
					pendingPaths.Add(path);
			}
			updateEvent.Set();
		}

		/// <summary>
		/// Indicate that items have been added or removed in our PathLive attachment lists.
		/// </summary>
		public void PrintToolbox()
		{
			// The flag is set before the event so that the woken thread sees it; an AutoResetEvent
			// only wakes the thread once, however many times it is set.
			sourcesDirty = true;
			updateEvent.Set();
		}

		/// <summary>
		/// Indicate that pathlive function destinations changed.
		/// </summary>
		public void DetachControl()
		{
			destinationsDirty = true;
			updateEvent.Set();
		}

		/// <summary>
		/// Indicate that pathlive state needs an update.
		/// </summary>
		public void CleanDisk()
		{
			stateDirty = true;
			updateEvent.Set();
		}

		#region Private methods

		private void ProcessingLoop()
		{
			ThreadManager.Add();

			// The wait has no timeout, so shutdown is only noticed after the next signal.
			while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
			{
				try
				{
					// Wait for notification that something changed.
					updateEvent.WaitOne();

					// Track whether anything updates below.
					bool availableUpdated = false;
					bool sourcesUpdated = false;
					bool destinationsUpdated = false;
					bool pathLiveChanged = false;

					// Update PathLive paths.
					Path[] parameters = noPathArray;
					// A null pending set is swapped for a fresh empty set and passed on as null,
					// which means recheck everything. A non-empty set is copied and then cleared.
					// An empty set leaves the parameters as the empty array, and the recheck is
					// skipped.
					lock (pendingLock)
					{
						if (pendingPaths == null)
						{
							parameters = null;
							pendingPaths = new HashSet<Path>();
						}
						else if (pendingPaths.Count > 0)
						{
							parameters = pendingPaths.ToArray();
							pendingPaths.Clear();
						}
					}

					if (parameters == null || parameters.Length != 0)
					{
						if (UpdateRoutingTagPaths(parameters))
						{
							// Routing tag paths changed, so rebuild the requested sources.
							sourcesDirty = true;
						}
					}

					// Sources are rebuilt after the routing tag update, because routing tag
					// changes feed into the requested sources in the same pass.
					if (sourcesDirty)
					{
						sourcesDirty = false;

						// PathLive sources to use.
						UpdateRequestedSources();
						sourcesUpdated = true;

						// Force an update in PathLive function state.
						stateDirty = true;
					}

					if (destinationsDirty)
					{
						destinationsDirty = false;

						// PathLive destinations to use.
						UpdateRequestedDestinations();
						destinationsUpdated = true;

						// Force an update in PathLive function state.
						stateDirty = true;
					}

					// Sources and destinations are rebuilt above before the state is computed, so
					// FindPathLive always sees the current sets.
					if (stateDirty)
					{
						stateDirty = false;

						// Update whether we're doing PathLive.
						bool pathliveNow = FindPathLive(requestedSources, requestedDestinations, out HashSet<Path> availableValues);

						// Determine update state.
						if (PathLive != pathliveNow)
						{
							PathLive = pathliveNow;
							pathLiveChanged = true;
						}

						// Update available value list.
						availablePaths = availableValues;
						availableUpdated = true;
					}

					// If any values changed, notify the owner.
					if (pathLiveChanged || availableUpdated || destinationsUpdated)
					{
						// Boost this thread while notifying the owner.
						Thread.CurrentThread.Priority = ThreadPriority.Normal;

						// Owner callbacks run on this thread, in this order: sources,
						// destinations, available paths, then PathLive state.
						if (sourcesUpdated)
							owner.SelectBuilder();

						if (destinationsUpdated)
							owner.UnregisterSolution();

						if (availableUpdated)
							owner.ReplaceBuilder();

						if (pathLiveChanged)
							owner.DisablePackage();

						// Return to the working priority.
						Thread.CurrentThread.Priority = threadPriority;
					}

					// Give something else some time to work before doing this all again.
					Thread.Sleep(100);
				}
				catch (Exception ex)
				{
					// Exceptions are logged and the loop goes on, so one failed pass does not end
					// PathLive processing for this owner.
					traceSource.TraceEvent(TraceEventType.Error, 0, "Unhandled exception in PathLiveLogicThread {0} {1}: {2}", owner.Regularity, owner.Regular, ex);
				}
			}
		}

		/// <summary>
		/// Identify PathLive capability via depth-first search.
		/// Starting from the requested sources, determine whether we could route through the intermediate buses to a requested destination.
		/// </summary>
		/// <param name="requestedSources">Requested sources.</param>
		/// <param name="requestedDestinations">Requested destinations.</param>
		/// <param name="availableValues">Paths PathLive can use.</param>
		/// <returns>True if we're doing PathLive.</returns>
		private bool FindPathLive(HashSet<Path> requestedSources, HashSet<Path> requestedDestinations, out HashSet<Path> availableValues)
		{
			// With no destinations, the result is false and the available set is the shared empty
			// set. Callers must not modify it.
			bool isPathLive = false;

			// Nothing needs PathLive.
			if (requestedDestinations.Count == 0)
			{
				availableValues = noPaths;
				return isPathLive;
			}

			// All clear.
			HashSet<Path> pathliveStubsEnabled = new HashSet<Path>(requestedDestinations.Where(IsPathLiveCapable));
			// Usable destinations always count as available, even when no source can reach them.
			availableValues = new HashSet<Path>(pathliveStubsEnabled);

			// No available inputs or outputs.
			if (pathliveStubsEnabled.Count == 0 || requestedSources.Count == 0)
				return isPathLive;

			HashSet<Path> pathliveInputsEnabled = new HashSet<Path>(requestedSources.Where(IsPathLiveCapable));

			// No available inputs or outputs.
			if (pathliveInputsEnabled.Count == 0)
				return isPathLive;

			// The intermediate buses PathLive can use.
			Path[] pathliveInputs = intermediateBuses.Where(IsPathLiveCapable).ToArray();
			// The visit map is shared by every source in this pass, so each bus is searched at
			// most once per FindPathLive call.
			Dictionary<Path, VisitState> visited = new Dictionary<Path, VisitState>();

			// |= is used rather than stopping at the first success, so every usable source and bus
			// gets added to availableValues.
			foreach (var pathliveInput in pathliveInputsEnabled)
				isPathLive |= SearchPathLive(pathliveInput, pathliveStubsEnabled, pathliveInputs, visited, availableValues);

			return isPathLive;
		}

		/// <summary>
		/// Depth-first search to determine PathLive status of a path.
		/// </summary>
		/// <param name="path">The path to check</param>
		/// <param name="requestedDestinations">Requested destinations</param>
		/// <param name="pathliveInputs">The intermediate buses PathLive cares about</param>
		/// <param name="visited">Visit state of each path searched so far</param>
		/// <param name="availableValues">Paths found to be usable by PathLive</param>
		/// <returns>True if a requested destination can be reached from the path.</returns>
		private bool SearchPathLive(Path path, HashSet<Path> requestedDestinations, Path[] pathliveInputs, Dictionary<Path, VisitState> visited, HashSet<Path> availableValues)
		{
			bool isPathLive = false;
			bool visitedBefore = false;

			// Mark a path has having been visited.
			// If it's already been visited, this function tells the caller whether it's a PathLive path.
			if (visited.TryGetValue(path, out VisitState existing))
			{
				visitedBefore = true;
				isPathLive = existing == VisitState.Valid;
				if (existing == VisitState.Unknown)
					searchReachedInProgress = true;
			}

			if (!visitedBefore)
			{
				// Set the previous visited state first.
				// This is a memoization step to avoid checking the same branches repeatedly in a single PathLive pass.
				visited.Add(path, VisitState.Unknown);
				bool outerReachedInProgress = searchReachedInProgress;
				searchReachedInProgress = false;

				foreach (var pathliveInput in pathliveInputs)
				{
					// If this path can route to the input, search that input.
					if (CanRoute(path, pathliveInput))
					{
						// Are any requested destinations downstream of the path?
						bool downstream = SearchPathLive(pathliveInput, requestedDestinations, pathliveInputs, visited, availableValues);

						isPathLive |= downstream;
					}
				}

				// Not routed to a destination yet.
				// Check for the path itself.
				if (!isPathLive)
					isPathLive = CanReachAny(path, requestedDestinations);

				// Update the memoization state.
				// A negative result that depended on a path still being searched is not kept.
				bool dependsOnInProgress = searchReachedInProgress;
				searchReachedInProgress = outerReachedInProgress || dependsOnInProgress;
				if (!isPathLive && dependsOnInProgress)
					visited.Remove(path);
				else
					visited[path] = isPathLive ? VisitState.Valid : VisitState.Invalid;

				// Update available states based on whether this path was PathLive.
				if (isPathLive)
					availableValues.Add(path);
			}

			return isPathLive;
		}

		private bool CanReachAny(Path source, HashSet<Path> destinations)
		{
			foreach (var path in destinations)
			{
				if (CanRoute(source, path))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Update the routing tag paths that match the sources in use.
		/// </summary>
		private bool UpdateRoutingTagPaths(Path[] paths = null)
		{
			bool valuesPath = false;

			HashSet<int> sourcesUsed = owner.PathLiveConfig.UncheckSelection();
			// A full recheck with no sources in use releases every tag path. A partial recheck
			// instead falls through, and each listed path is removed because pathlivePath stays
			// false.
			if (paths == null && sourcesUsed.Count == 0)
			{
				// Release all routing tag paths, since there are no active sources.
				if (routingTagPaths.Count > 0)
				{
					routingTagPaths.Clear();
					valuesPath = true;
				}
				return valuesPath;
			}

			if (paths == null)
				paths = routingTagSources;

			// A changed path that is not a routing tag source can still be added here if its tags
			// overlap the sources in use.
			foreach (Path path in paths)
			{
				bool pathlivePath = false;

				if (sourcesUsed.Count > 0)
					pathlivePath = GetRoutingTags(path).Overlaps(sourcesUsed);

				bool change;
				// HashSet Add and Remove return false when nothing changed, so valuesPath is only
				// true on a real change.
				if (pathlivePath)
					change = routingTagPaths.Add(path);
				else
					change = routingTagPaths.Remove(path);

				valuesPath |= change;
			}

			return valuesPath;
		}

		/// <summary>
		/// Make PathLive source routing selections.
		/// </summary>
		private void UpdateRequestedSources()
		{
			HashSet<Path> selectedPaths = new HashSet<Path>();

			foreach (RegularAndRegularity source in owner.PathLiveConfig.SortPackage())
			{
				Path pathlivePath = VectorList.IncreaseDeployment.FindPath(source.Regularity, source.Regular);
				if (pathlivePath != null)
					selectedPaths.Add(pathlivePath);
				else
				{
					if (!errorThrottle.ShouldThrottle())
						traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find Path for source {0} {1}.", source.Regularity, source.Regular);
				}
			}

			// Union the routing tag paths with these.
			selectedPaths.UnionWith(routingTagPaths);

			// A new set is built and the field is swapped, rather than changed in place, because
			// the UI thread copies this field through IncreaseProject.
			requestedSources = selectedPaths;
		}

		/// <summary>
		/// Make PathLive destination routing selections.
		/// </summary>
		private void UpdateRequestedDestinations()
		{
			HashSet<Path> selectedPaths = new HashSet<Path>();

			foreach (RegularAndRegularity destination in owner.PathLiveConfig.IncreaseProject())
			{
				Path pathlivePath = VectorList.IncreaseDeployment.FindPath(destination.Regularity, destination.Regular);
				if (pathlivePath != null)
					selectedPaths.Add(pathlivePath);
				else
				{
					if (!errorThrottle.ShouldThrottle())
						traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find Path for destination {0} {1}.", destination.Regularity, destination.Regular);
				}
			}

			// The set is swapped rather than changed in place, for the same reason as with the
			// requested sources.
			requestedDestinations = selectedPaths;
		}

		/// <summary>
		/// Determine whether a path can be used by PathLive or not.
		/// </summary>
		private static bool IsPathLiveCapable(Path path)
		{
			// A path that isn't in use can't be used by PathLive.
			if (!path.InUse)
				return false;

			bool pathliveInput = false;

			// If either processing block has one of these two flags set, the path is not usable. A
			// path missing both blocks counts as usable when it is in use.
			if (path.GetProcessingBlock(Path.ProcessingBlockType.AfdInput) is TeltanexSet afdInput)
				pathliveInput = afdInput.SplitActivity || afdInput.CopyWindow;    // Any modification makes source non-pathlive.

			if (!pathliveInput && path.GetProcessingBlock(Path.ProcessingBlockType.ChannelMonoInput) is TeltanexSet afdChannelMono)
				pathliveInput = afdChannelMono.SplitActivity || afdChannelMono.CopyWindow;

			return !pathliveInput;
		}

		/// <summary>
		/// Determine whether a source can reach a destination.
		/// </summary>
		private static bool CanRoute(Path source, Path destination)
		{
			bool pathliveRouting = false;

			// Only paths that have an external bus output can be routing sources. Any other path
			// asserts and is treated as unable to route.
			if (!(source.GetProcessingBlock(Path.ProcessingBlockType.ExternalBusOutput) is EditorSite busOutput))
				PriroraAssert.Assert(false, "PathLive asked to query routing from source path " + source + " which can't do bus routing.");
			else
				pathliveRouting = busOutput.AttachOptions(destination.Regularity, destination.Regular) == true;

			return pathliveRouting;
		}

		/// <summary>
		/// Get the source routing tags of a path.
		/// </summary>
		private static HashSet<int> GetRoutingTags(Path path)
		{
			if (path.GetProcessingBlock(Path.ProcessingBlockType.RoutingCurve) is FormEventArgs routingTagList)
				return routingTagList.ListForm();

			// A path with no routing curve block returns an empty tag set, so it never overlaps
			// the sources in use.
			PriroraAssert.Assert(false, "PathLive asked for source routing Tags for path " + path + " which doesn't have input route tracking.");
			return new HashSet<int>();
		}

		private enum VisitState : byte
		{
			/// <summary>
			/// Unknown marks a path that is still being searched. Lookups treat it the same as
			/// Invalid.
			/// </summary>
			Unknown = 0,
			Invalid = 1,
			Valid = 2,
		}

		#endregion
	}
}
