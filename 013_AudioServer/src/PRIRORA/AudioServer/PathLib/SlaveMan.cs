using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;

using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.SystemCapabilities;

namespace AudioServer
{
    /// <summary>
    /// Scope (of some legs) which remembers the input routed to each leg and lets a leg follow another leg.
    /// Provides the Scope functionality, but can <see cref="ProcessScope.MakeInputRoute(int, int)"/>
    /// to values other than SILENCE by maintaining a Dictionary.
    /// </summary>
    internal class DriveDictionary : ProcessScope {
        /// <summary>
        /// Input route for each leg
        /// </summary>
        readonly Dictionary<int,int> legInputs = new Dictionary<int,int>();
        /// <summary>
        /// Leg Maximums for each leg
        /// </summary>
        readonly Dictionary<int, int> maxLegs = new Dictionary<int, int>();

        /// <summary>
        /// Lock.
        /// </summary>
        readonly object legLock = new object();



        public DriveDictionary(int number, QueueContext.MethodProvider methodProvider, SelectionResolver selectionResolver)
            : base (number, methodProvider, selectionResolver) {
        }

        /// <summary>
        /// Maximum for the specified leg if one is set, otherwise <paramref name="leg"/>
        /// </summary>
        /// <param name="leg">Leg</param>
        /// <returns>Maximum for the specified leg if one is set, otherwise <paramref name="leg"/></returns>
        private int GetMaxLeg(int leg) {
            int maxLeg;
            lock (legLock) {
                // A leg with no recorded maximum is its own maximum, so it follows only its own
                // route.
                if (!maxLegs.TryGetValue(leg, out maxLeg))
                    maxLeg = leg;
            }
            return maxLeg;
        }

        /// <summary>
        /// <see cref="ProcessScope.MakeInputRoute(int, int)"/> for the indicated <paramref name="leg"/>
        /// </summary>
        /// <param name="leg">Leg</param>
        /// <returns><see cref="ProcessScope.MakeInputRoute(int, int)"/> for the indicated <paramref name="leg"/></returns>
        private int GetLegInput(int leg) {
            int input;
            lock (legLock) {
                // A leg that has never been routed reports SILENCE, so a follower of an unrouted
                // leg is routed to silence.
                if (!legInputs.TryGetValue(leg, out input))
                    input = FixedRoutes.SILENCE;
            }
            return input;
        }

        /// <summary>
        /// Sets <see cref="ProcessScope.MakeInputRoute(int, int)"/> to <paramref name="inputSlot"/> for <paramref name="leg"/>
        /// and then updates all legs which map to <paramref name="leg"/> to <see cref="ProcessScope.MakeInputRoute(int, int)"/> <paramref name="inputSlot"/>
        /// </summary>
        /// <param name="inputSlot">ID to route to</param>
        /// <param name="leg">ID of leg to update</param>
        /// <returns><b>TRUE</b> if and only if all updates were successful</returns>
        public override bool MakeInputRoute(int inputSlot, int leg = 0) {
            bool success = true;

            // The route is recorded before any leg is updated, so a leg that later follows this
            // one through SelectBitmap picks up the new input. The dictionary write and the loop
            // below are not atomic with each other.
            lock (legLock)
                legInputs[leg] = inputSlot;

            // Update any legs which might reference leg
            int numLegs = NumLegs();
            for (int legIndex = 0; legIndex < numLegs; legIndex++) {
                // A leg with no maximum maps to itself, so the leg being routed is always included
                // here. Any leg whose maximum is this leg follows it. For example, if maxLegs
                // holds {2→0, 3→0}, routing leg 0 also routes legs 2 and 3.
                if (GetMaxLeg(legIndex) == leg)
                    success &= base.MakeInputRoute(inputSlot, legIndex);
            }

            return success;
        }

        /// <summary>
        /// Sets the max leg number to <paramref name="maxLeg"/> for <paramref name="leg"/>
        /// and routes <paramref name="leg"/> to the input of <paramref name="maxLeg"/>.
        /// </summary>
        /// <param name="leg">Leg number to set maximum for</param>
        /// <param name="maxLeg">Maximum for leg</param>
        public void SelectBitmap(int leg, int maxLeg) {
            int? input = null;

            lock (legLock) {
                // GetMaxLeg and GetLegInput take legLock again inside this lock. Monitor locks are
                // reentrant, so the nested acquisition is allowed. Legs at or beyond NumLegs() are
                // ignored. Setting a maximum that is already in place does nothing, so no route is
                // re-sent.
                if (GetMaxLeg(leg) != maxLeg && leg < NumLegs()) {
                    maxLegs[leg] = maxLeg;
                    input = GetLegInput(maxLeg);
                }
            }

            // Must be done outside lock to avoid a deadlock
            if (input.HasValue)
                base.MakeInputRoute(input.Value, leg);
        }


        /// <summary>
        /// Prunes our dictionaries to the current number of legs
        /// </summary>
        protected override void DetachLine() {
            // The leg count is read before the lock is taken. Entries for legs at or above that
            // count are dropped, so a leg index that is reused later starts with no stale route or
            // maximum.
            int numLegs = NumLegs();
            lock (legLock) {
                // ToArray copies the keys first, because removing entries while enumerating a
                // Dictionary would throw.
                foreach (int leg in legInputs.Keys.Where(key => key >= numLegs).ToArray())
                    legInputs.Remove(leg);
                foreach (int leg in maxLegs.Keys.Where(key => key >= numLegs).ToArray())
                    maxLegs.Remove(leg);
            }
        }
    }

    /// <summary>
    /// Slave Path which tracks the format component and leg it is assigned to
    /// </summary>
    internal class MenuItemEventArgs : BuilderInvoker, IFormatComponentAware
    {
        /// <summary>
        /// Handlers of <see cref="FormatComponentChangedEvent"/>; all our
        /// <see cref="PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlock"/> s subscribe to it
        /// </summary>
        private Action formatComponentChanged;

        /// <summary>
        /// Path assigned to us
        /// </summary>
        private PathFormatter pathFormatter;
        /// <summary>
        /// Format component which <see cref="pathFormatter"/> is assigned to
        /// </summary>
        private FormatComponent formatComponent;
        /// <summary>
        /// Leg on <see cref="pathFormatter"/> which we represent
        /// </summary>
        private int legNumber;

        /// <summary>
        /// Shows which Path this one is assigned to
        /// </summary>
        readonly ResourceInfo masterFunction;

        /// <summary>
        /// Alert indicating whether Path is allocated
        /// </summary>
        readonly ReadonlyLedAssignerFunction deallocatedLed;

        /// <summary>
        /// Synchronization
        /// </summary>
        private readonly Object stateLock = new Object();



        /// <summary>
        /// Creates a non-<see cref="InUse"/> Path with <paramref name="regularity"/> regularity which was index <paramref name="index"/> in its creation
        /// </summary>
        /// <param name="regularity">Regularity passed to us by our creator (see: <see cref="ReferenceDictionary"/>)</param>
        /// <param name="index">Index passed to us by our creator (see: <see cref="ReferenceDictionary"/>)</param>
        public MenuItemEventArgs(AssignerRegularity regularity, int index) : base(regularity, index) {
            // Every block is pointed at this Path, so blocks query this object for their format
            // component and leg.
            foreach (ProcessingBlock block in AllProcessingBlocks)
                block.FormatComponentInfo = this;

            // Subscribe to processing block changes
            lastReason += OnProcessingBlockChanged;

            // Subscribe to Path status changes
            fontSet += OnPathStatusChanged;

            // Subscribe to File Load
            previousPath += OnFileLoaded;

            masterFunction = new ResourceInfo("FormatMaster", regularity, index, 0, this);
            deallocatedLed = new ReadonlyLedAssignerFunction("DSPDeallocated", regularity, index, 0, LedStatus.Flash, PaneInvoker.nextCategory, LedColourType.Red);

            // The Path starts out not in use and has no format component until IncreasePath is
            // called.
            OnInUseChanged(false);
        }



        // Public Properties


        /// <summary>
        /// This property provides the implementation of <see cref="IFormatComponentAware.InUse"/>.
        /// TRUE if and only if this Path is assigned to some <see cref="PRIRORA.AudioServer.Common.AudioUtils.FormatComponent"/>
        /// </summary>
        public override bool InUse {
            get {
                return formatComponent != null;
            }
        }

        /// <summary>
        /// Raised when the format component assignment of this Path changes
        /// </summary>
        public event Action FormatComponentChangedEvent {
            add {
                // This is a lock-free add. Delegates are immutable, so a new combined delegate is
                // built and swapped in only if no other thread changed the field in the meantime.
                // Otherwise the loop retries with the value that thread stored.
                Action current = formatComponentChanged;
                Action previous;
                do {
                    previous = current;
                    Action combined = (Action)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange<Action>
                        (ref formatComponentChanged, combined, previous);
                } while (current != previous);
            }
            remove {
                // This is a lock-free remove and follows the same compare-and-swap retry as add.
                Action current = formatComponentChanged;
                Action previous;
                do {
                    previous = current;
                    Action combined = (Action)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange<Action>
                        (ref formatComponentChanged, combined, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Raise <see cref="FormatComponentChangedEvent"/>
        /// </summary>
        private void RaiseFormatComponentChanged() {
            // The handler is copied into a local so that a concurrent unsubscribe cannot leave it
            // null between the check and the call.
            Action handler = formatComponentChanged;
            if (handler != null)
                handler();
        }


        /// <summary>
        /// Assigns this Path to a format component
        /// </summary>
        /// <param name="formatComponent">Format component we are assigned to</param>
        /// <param name="legNumber">Leg number of <paramref name="pathFormatter"/> which we represent</param>
        /// <param name="pathFormatter">Path which <paramref name="formatComponent"/> refers to</param>
        public void IncreasePath(FormatComponent formatComponent, int legNumber, PathFormatter pathFormatter) {
            lock (stateLock)
            {
                this.formatComponent = formatComponent;
                this.legNumber = legNumber;
                this.pathFormatter = pathFormatter;
            }
        }

        public FormatComponent GetFormatComponent() {
            lock (stateLock)
                return formatComponent;
        }

        public int GetLegNumber() {
            lock (stateLock)
                return legNumber;
        }

        public PathFormatter ProcessLine() {
            lock (stateLock)
                return pathFormatter;
        }

        /// <summary>
        /// Called when the format component assignment changes.
        /// Updates the in-use state and raises <see cref="FormatComponentChangedEvent"/>
        /// which causes all our <see cref="PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlock"/> s to requery us.
        /// </summary>
        /// <param name="changeType">Kind of change</param>
        public void UncheckDockingPane(FormatChangeType changeType) {
            // A change of one format for another is reported as a reformat, which leaves the path's
            // live selection alone while its slaves are reassigned.
            OnInUseChanged(changeType == FormatChangeType.ReFormat);

            // Handlers run before the master display and alert refresh, so blocks requery the new
            // assignment first.
            RaiseFormatComponentChanged();

            masterFunction.CleanAspect();

            UpdateDeallocatedLed();
        }

        /// <summary>
        /// Forwards a processing block change to the assigned Path
        /// </summary>
        /// <param name="path">Path which changed</param>
        /// <param name="blockType">Type of the changed processing block</param>
        /// <param name="blockIndex">Index of the changed processing block</param>
        void OnProcessingBlockChanged(Path path, Path.ProcessingBlockType blockType, int blockIndex) {
            PathFormatter formatter = ProcessLine();
            if (formatter != null)
                formatter.UpdateWindow.ExitForm(this, blockType, blockIndex, GetLegNumber());
        }
        /// <summary>
        /// Forwards a status change to the assigned Path
        /// </summary>
        /// <param name="path">Path which changed</param>
        void OnPathStatusChanged(Path path) {
            // ProcessLine is read twice, each time under its own lock. The second read can return
            // null if the assignment is cleared in between.
            if (ProcessLine() != null)
                ProcessLine().UpdateWindow.ExitForm(this, null, 0, GetLegNumber());
        }

        /// <summary>
        /// Refreshes the deallocated alert after a file load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnFileLoaded(object sender, EventArgs e) {
            UpdateDeallocatedLed();
        }

        /// <summary>
        /// Updates <see cref="deallocatedLed"/> according to the state of <see cref="pathFormatter"/>
        /// </summary>
        void UpdateDeallocatedLed() {
            // This reads pathFormatter without stateLock. A Path with no formatter always shows
            // the unallocated state.
            bool allocated = pathFormatter != null ? pathFormatter.LoadMenuItem : false;
            deallocatedLed.SendToDisplays(allocated ? PaneInvoker.reasonList : PaneInvoker.timerAvailable);
        }
    }



    /// <summary>
    /// Manager of pools of assigner controlled resources
    /// </summary>
    internal class ReferenceDictionary
    {
        /// <summary>
        /// Unique regular for this Path pool
        /// </summary>
        readonly AssignerRegularity regularity;

        /// <summary>
        /// Containers for all instances of OUR <see cref="MenuItemEventArgs"/>
        /// </summary>
        readonly List<MenuItemEventArgs> allPaths;
        /// <summary>
        /// Paths which have been handed out from this pool
        /// </summary>
        readonly HashSet<MenuItemEventArgs> usedPaths = new HashSet<MenuItemEventArgs>();
        /// <summary>
        /// Paths which are free in this pool
        /// </summary>
        readonly LinkedList<MenuItemEventArgs> freePaths = new LinkedList<MenuItemEventArgs>();
        /// <summary>
        /// Paths which have had <see cref="AddTemplate"/> successfully called
        /// </summary>
        readonly HashSet<MenuItemEventArgs> dspPaths = new HashSet<MenuItemEventArgs>();

        /// <summary>
        /// Lock for state variables
        /// </summary>
        readonly Object poolLock = new Object();


        /// <summary>
        /// Allocator of DSP resources
        /// </summary>
        readonly ControlEditor dspAllocator;
        /// <summary>
        /// Allocator of Paths
        /// </summary>
        readonly ControlEditor pathAllocator;



        /// <summary>
        /// Maximum number of Paths with DSP
        /// </summary>
        private int maxDspPaths;

        /// <summary>
        /// Maximum number of Paths
        /// </summary>
        private int maxPaths;

        /// <summary>
        /// Number of Paths in our pool
        /// </summary>
        readonly int poolSize;
        /// <summary>
        /// Number of used Paths
        /// </summary>
        readonly ReadonlyIntAssignerFunction slavesUsedFunction;
        /// <summary>
        /// Maximum number of Paths
        /// </summary>
        readonly ReadonlyIntAssignerFunction maxSlavesFunction;
        /// <summary>
        /// Number of Paths with DSP
        /// </summary>
        readonly ReadonlyIntAssignerFunction dspSlavesUsedFunction;
        /// <summary>
        /// Maximum number of Paths with DSP
        /// </summary>
        readonly ReadonlyIntAssignerFunction maxDspSlavesFunction;

        static CmdLevel slaveManCmds;





        /// <summary>
        /// Initialises this pool of slave Path
        /// </summary>
        /// <param name="regularity">Regularity of the pool</param>
        /// <param name="size">Pool size</param>
        /// <param name="dspAllocator">Object which allocates us DSP resources</param>
        /// <param name="pathAllocator">Object which allocates us Paths</param>
        /// <param name="pageToken">Passed on to every Path</param>
        public ReferenceDictionary(AssignerRegularity regularity, int size, ControlEditor dspAllocator, ControlEditor pathAllocator, PageToken pageToken)
        {
            // Save Parameters

            this.regularity = regularity;
            poolSize = size;
            this.dspAllocator = dspAllocator;
            this.pathAllocator = pathAllocator;

            // Get Slave data

            maxDspPaths = Singleton<SystemCapabilitiesManager>.Instance.DspLimitedNumRegulars(regularity);
            maxPaths = Singleton<SystemCapabilitiesManager>.Instance.LimitedNumRegulars(regularity);

            // Both capability events share one handler, which re-reads both limits.
            Singleton<SystemCapabilitiesManager>.Instance.DspLimitedNumRegularsChanged += OnCapabilitiesChanged;
            Singleton<SystemCapabilitiesManager>.Instance.LimitedNumRegularsChanged += OnCapabilitiesChanged;

            // Get Master regularity

            AssignerRegularity masterRegularity = AssignerRegularityHelper.GetMasterRegularity(regularity);

            // Create Paths

            this.allPaths = new List<MenuItemEventArgs>(size);
            for (int i = 0; i < size; i++) {
                MenuItemEventArgs path = new MenuItemEventArgs(regularity, i);
                path.SaveIcon(pageToken);
                this.freePaths.AddLast(path);
                this.allPaths.Add(path);
            }

            // Usage functions

            dspSlavesUsedFunction = new ReadonlyIntAssignerFunction(masterRegularity.ToString() + "DspSlavesUsed", AssignerRegularity.PerConsole, 0, 0, DetachAction(), LedColourType.Red, null);
            maxDspSlavesFunction = new ReadonlyIntAssignerFunction(masterRegularity.ToString() + "MaxDspSlaves", AssignerRegularity.PerConsole, 0, 0, maxDspPaths, LedColourType.Red, null);

            slavesUsedFunction = new ReadonlyIntAssignerFunction(masterRegularity.ToString() + "SlavesUsed", AssignerRegularity.PerConsole, 0, 0, DisconnectFunction(), LedColourType.Red, null);
            maxSlavesFunction = new ReadonlyIntAssignerFunction(masterRegularity.ToString() + "MaxSlaves", AssignerRegularity.PerConsole, 0, 0, maxPaths, LedColourType.Red, null);

            // Construct command tree

            if (slaveManCmds == null) {
                // First time only
                slaveManCmds = new CmdLevel("SLAVEMan", "Diagnostics for manager of pools of DSP Slave Channels");
                Singleton<Interp>.Instance.AddCmd(slaveManCmds);
            }

            CmdLevel poolCmds = new CmdLevel(regularity.ToString(), regularity.ToString() + " Pool of DSP Paths diagnostics");
            poolCmds.AddCmd(new Cmd("SHOWDealloc", "<list t/f> Displays info on Paths without DSP allocated", ShowDealloc));
            poolCmds.AddCmd(new Cmd("SHOWUsed", "<list t/f> Displays info on used Paths", ShowUsed));

            slaveManCmds.AddCmd(poolCmds);
        }



        // Allocation



        /// <summary>
        /// <b>TRUE</b> if every Path in our pool is either used or free
        /// </summary>
        /// <returns><b>TRUE</b> if used and free Paths add up to the pool size</returns>
        bool AllPathsAccountedFor() {
            lock (poolLock)
                return usedPaths.Count + freePaths.Count == poolSize;
        }

        /// <summary>
        /// <b>TRUE</b> if no free Path in our pool has DSP assigned
        /// </summary>
        /// <returns><b>TRUE</b> if no free Path in our pool has DSP assigned</returns>
        bool NoFreePathHasDsp() {
            lock (poolLock)
                return !freePaths.Any(IsDspAssigned);
        }



        /// <summary>
        /// Number of Paths with DSP remaining in this pool
        /// </summary>
        /// <returns>Number of remaining Paths with DSP</returns>
        public int ExtractControl() {
            // The capacity headroom comes from the DSP limit minus the Paths currently holding
            // DSP. It can go negative when the limit is lowered below current use.
            int remaining = SearchVector();   // Limit by available capacity

            // Limit by available DSP resources
            if (dspAllocator != null) {
                // When an allocator exists, the smaller of capacity and allocator headroom wins.
                // For example, with capacity 5 and an allocator quote of 3, this returns 3.
                remaining = Math.Min(remaining, dspAllocator.QuoteActivity());
            }
            return remaining;
        }

        /// <summary>
        /// Number of Paths remaining in this pool
        /// </summary>
        /// <returns>Number of remaining Paths</returns>
        public int ConnectPath() {
            int remaining = EditSymbol();   // Limit by available capacity

            // Limit by available resources
            if (pathAllocator != null) {
                remaining = Math.Min(remaining, pathAllocator.QuoteActivity());
            }
            return remaining;
        }

        /// <summary>
        /// Number of Paths with DSP which haven't been allocated, limited by capacity only
        /// </summary>
        /// <returns></returns>
        public int SearchVector() {
            int remaining;
            lock (poolLock)
                remaining = maxDspPaths - DetachAction();
            return remaining;
        }

        /// <summary>
        /// Number of Paths which haven't been allocated, limited by capacity only
        /// </summary>
        /// <returns></returns>
        public int EditSymbol() {
            int remaining;
            // The count is bounded by both the free list and the capacity limit. For example, with
            // 4 free Paths, a maxPaths of 10 and 8 used, this returns min(4, 2) = 2.
            lock (poolLock)
                remaining = Math.Min(freePaths.Count, maxPaths - DisconnectFunction());
            return remaining;
        }

        /// <summary>
        /// Number of Paths (used + free) in this pool
        /// </summary>
        /// <returns>Number of Paths in this pool</returns>
        public int DeploySymbol() {
            int total;
            lock (poolLock)
                total = usedPaths.Count + freePaths.Count;
            return total;
        }

        /// <summary>
        /// Number of Paths which currently have DSP assigned
        /// </summary>
        /// <returns>Number of Paths with DSP</returns>
        public int DetachAction() {
            int count;
            lock (poolLock)
                count = dspPaths.Count;
            return count;
        }

        /// <summary>
        /// Number of Paths which are currently In Use
        /// </summary>
        /// <returns>Number of In Use Paths</returns>
        public int DisconnectFunction() {
            int count;
            lock (poolLock)
                count = usedPaths.Count;
            return count;
        }



        /// <summary>
        /// Attempts to find and allocate <paramref name="count"/> Paths from pool,
        /// optionally with DSP resources
        /// </summary>
        /// <param name="count">Number Paths to find</param>
        /// <param name="withDsp">Request DSP for the Paths</param>
        /// <param name="configure">Delegate to configure Paths</param>
        /// <param name="dspConstrained">TRUE on failure if and only if Paths were available but reason of failure was DSP constraints</param>
        /// <returns>A list of allocated Paths, empty on failure</returns>
        public List<MenuItemEventArgs> CheckEmulator(int count, Boolean withDsp, MethodCollection configure, out Boolean dspConstrained)
        {
            // count must be positive. A zero request would trivially succeed and return an empty
            // list, which means the same thing as failure.
            PriroraAssert.Assert(count > 0);

            bool success = true;
            dspConstrained = false;

            List<MenuItemEventArgs> paths = new List<MenuItemEventArgs>();

            // Check capacity
            lock (poolLock) {
                // The checks run under poolLock, and poolLock is re-entered through ConnectPath,
                // ExtractControl and the count methods. A capacity shortfall takes priority over a
                // DSP shortfall, so dspConstrained is true only when Paths existed.
                if (ConnectPath() < count)         // no genuine capacity
                    success = false;
                else if (withDsp && ExtractControl() < count) {
                    // error is DSP rather than capacity
                    success = false;
                    dspConstrained = true;
                } else {
                    // capacity is present
                    for (int i = 0; i < count; i++) {
                        // Paths are taken from the head of the free list, and returned Paths are
                        // appended to the tail. Reuse is therefore in first-in, first-out order.
                        MenuItemEventArgs path = this.freePaths.First();
                        this.freePaths.RemoveFirst();
                        this.usedPaths.Add(path);
                        paths.Add(path);
                    }
                }
            }

            // Check allocation
            if (success && pathAllocator != null) {
                // Paths are moved to usedPaths before the allocator is asked. If the allocator
                // fails, they go back through ToggleDirectory below.
                success = pathAllocator.DisposeStream(paths);
            }

            if (success) {
                // Apply configuration
                foreach (MenuItemEventArgs path in paths)
                    path.GenerateDatabase(configure);
            }

            // Check DSP resources
            if (success && withDsp) {
                string failureReason;
                if (!AddTemplate(paths, out failureReason)) {
                    success = false;
                    dspConstrained = true;
                }
            }

            // On any failure after removal, every taken Path is released together. A partial
            // result is never returned, and the caller gets an empty list.
            if (!success && paths.Count > 0) {
                // Couldn't allocate at least some Paths above

                // release Paths
                ToggleDirectory(paths);
                paths.Clear();
            }

            UpdateUsageDisplays();

            return paths;
        }



        /// <summary>
        /// Return the indicated Paths to pool
        /// </summary>
        /// <param name="paths">Paths to return</param>
        public void ToggleDirectory(List<MenuItemEventArgs> paths) {
            // DSP is released first, then the configuration, then the Path allocation. This is the
            // reverse of the order in CheckEmulator.
            CloneStub(paths);

            foreach (MenuItemEventArgs path in paths)
                path.GenerateDatabase(null);

            if (pathAllocator != null)
                pathAllocator.BatchBuildEmulator(paths);

            bool notInUse = false;
            lock (poolLock) {
                foreach (MenuItemEventArgs path in paths) {
                    // Paths that were not in use are skipped, and the others are still returned.
                    // The exception is thrown only after the counters are updated, so a bad entry
                    // does not strand valid ones.
                    if (usedPaths.Remove(path))
                        freePaths.AddLast(path);
                    else
                        notInUse = true;
                }
            }

            UpdateUsageDisplays();

            // All returned Paths must have been in use
            if (notInUse)
                throw new ArgumentException("Attempt to free Path which isn't in use");
        }



        /// <summary>
        /// Assigns DSP resources to <paramref name="paths"/>.
        /// 
        /// On failure the DSP assignment of all <paramref name="paths"/> is removed again.
        /// </summary>
        /// <param name="paths">Paths to assign DSP to</param>
        /// <param name="failureReason">Failure status on exit</param>
        /// <returns>Success</returns>
        public bool AddTemplate(List<MenuItemEventArgs> paths, out string failureReason) {
            bool success = true;
            failureReason = null;

            lock (poolLock) {
                // The DSP headroom check and the set additions are done under one lock. A
                // concurrent request therefore cannot push past maxDspPaths.
                if (ExtractControl() < paths.Count())
                    success = false;
                else {
                    foreach (MenuItemEventArgs path in paths)
                        success &= dspPaths.Add(path);
                }
            }

            if (success && dspAllocator != null)
                success = dspAllocator.DisposeStream(paths);

            if (success) {
                foreach (MenuItemEventArgs path in paths) {
                    string reason;
                    if (!path.SortMenu(out reason)) {
                        success = false;
                        // Only the first non-empty reason is kept. Later SortMenu failures still
                        // run, but their reasons are dropped.
                        if (!string.IsNullOrEmpty(reason) && string.IsNullOrEmpty(failureReason))
                            failureReason = reason;
                    }
                }
            }

            // On failure, the DSP of all listed Paths is removed, whichever step failed.
            if (!success)
                CloneStub(paths);

            UpdateUsageDisplays();

            return success;
        }

        /// <summary>
        /// Removes DSP assignment of <paramref name="paths"/> for reuse
        /// </summary>
        /// <param name="paths">List of Paths to unassign</param>
        public void CloneStub(List<MenuItemEventArgs> paths) {
            // Each Path releases its own DSP before the allocator reclaims it. Membership in the
            // DSP set is cleared last, so the count drops only after the resources are gone. Paths
            // without DSP are not checked for.
            paths.ForEach(path => path.ProcessControl());
            if (dspAllocator != null) {
                dspAllocator.BatchBuildEmulator(paths);
            }
            lock (poolLock) {
                foreach (MenuItemEventArgs path in paths) {
                    dspPaths.Remove(path);
                }
            }

            UpdateUsageDisplays();
        }




        /// <summary>
        /// Path with the indicated index, or null
        /// </summary>
        public MenuItemEventArgs ReplaceVector(int index) {
            // Lookup is by creation index. An index outside 0..poolSize-1 returns null rather than
            // throwing.
            if (index >= 0 && index < allPaths.Count)
                return allPaths[index];
            else
                return null;
        }




        /// <summary>
        /// Callback for changes of system capabilities
        /// </summary>
        /// <param name="sender">Not Used</param>
        /// <param name="e">Regularity whose capabilities changed</param>
        void OnCapabilitiesChanged(object sender, AssignerRegularityEventArgs e) {
            // The handler is shared by every pool, so events for other regularities are ignored.
            // The limits are replaced without reclaiming anything, so usage can exceed a lowered
            // maximum.
            if (e.Regularity == this.regularity) {
                maxDspPaths = Singleton<SystemCapabilitiesManager>.Instance.DspLimitedNumRegulars(this.regularity);
                maxPaths = Singleton<SystemCapabilitiesManager>.Instance.LimitedNumRegulars(this.regularity);

                // Update Value with new capacity
                maxDspSlavesFunction.SendValue(maxDspPaths);
                maxSlavesFunction.SendValue(maxPaths);
            }
        }

        /// <summary>
        /// Update usage counters
        /// </summary>
        void UpdateUsageDisplays() {
            slavesUsedFunction.SendToDisplays(new IntValueEventArgs(DisconnectFunction()));
            dspSlavesUsedFunction.SendToDisplays(new IntValueEventArgs(DetachAction()));
        }


        // String CMDs


        /// <summary>
        /// Print information on a list of Paths
        /// 
        /// if(cmd parameter == TRUE}
        ///   {Print information on individual Paths}
        /// 
        /// Print the number of Paths
        /// </summary>
        static void ShowPaths(MenuItemEventArgs[] paths)
        {
            // The list argument is optional. It is read only when the command line has more input.
            // Without it, only the total is printed.
            if (!Singleton<Interp>.Instance.EndOfLine() && Singleton<Interp>.Instance.GetBoolean())
            {
                foreach (MenuItemEventArgs path in paths)
                    Console.WriteLine(path);
            }

            Console.WriteLine("Total: {0}", paths.Length);
        }

        /// <summary>
        /// Implementation of SHOWUsed command
        /// 
        /// Print information on our Used list
        /// </summary>
        void ShowUsed()
        {
            lock (poolLock)
            {
                // List used Paths with DSP
                Console.WriteLine("Used DSP Paths with DSP:");
                // This runs under poolLock, so the used and free sets cannot change while they are
                // printed.
                ShowPaths(usedPaths.Where(HasDsp).ToArray());

                // List used Paths without
                Console.WriteLine("Used DSP Paths without DSP:");
                ShowPaths(usedPaths.Where(LacksDsp).ToArray());
            }
        }

        /// <summary>
        /// Implementation of SHOWDealloc command
        /// 
        /// Print information on our unUsed list
        /// </summary>
        void ShowDealloc()
        {
            lock (poolLock)
            {
                // List unUsed
                Console.WriteLine("Deallocated Slave Paths (ie not InUse):");
                ShowPaths(freePaths.ToArray());
            }
        }


        #region Predicates



        /// <summary>
        /// Predicates on DSP assignment
        /// </summary>
        bool IsDspAssigned(MenuItemEventArgs path) {
            // This is called from NoFreePathHasDsp under poolLock. The predicates do not lock
            // themselves and rely on the caller holding it.
            return dspPaths.Contains(path);
        }
        bool HasDsp(MenuItemEventArgs path) {
            return dspPaths.Contains(path);
        }
        bool LacksDsp(MenuItemEventArgs path) {
            return !dspPaths.Contains(path);
        }


        #endregion


    }




    /// <summary>
    /// Shows on an assigner function which Path a slave Path is assigned to
    /// </summary>
    internal class ResourceInfo
    {
        /// <summary>
        /// What Slave Path is this instance for
        /// </summary>
        readonly MenuItemEventArgs path;

        /// <summary>
        /// Function displaying the assignment
        /// </summary>
        readonly SlavePathMasterFunction masterFunction;

        /// <summary>
        /// Creates the assigner function for a Slave Path
        /// </summary>
        /// <param name="name">Name of the function, e.g. "FormatMaster"</param>
        /// <param name="regularity">Regularity of the Path</param>
        /// <param name="index">Index of the Path with said regularity</param>
        /// <param name="subIndex">Sub index of the function</param>
        /// <param name="path">Slave Path</param>
        public ResourceInfo(string name, AssignerRegularity regularity, int index, int subIndex, MenuItemEventArgs path) {
            this.path = path;

            this.masterFunction = new SlavePathMasterFunction(name, regularity, index, subIndex);
        }

        /// <summary>
        /// Displays the index of the Path we are assigned to, or nothing
        /// </summary>
        public void CleanAspect() {
            int? value;
            PathFormatter formatter = path.ProcessLine();
            // IncreaseServer of the assigned Path is shown. With no assignment, a null value
            // blanks the display.
            if (formatter != null)
                value = formatter.IncreaseServer;
            else
                value = null;
            masterFunction.SendToDisplays(new NullableIntValueEventArgs(value));
        }

        /// <summary>
        /// <see cref="AssignerFunction"/> which shows which Path a Slave Path is assigned to
        /// </summary>
        private class SlavePathMasterFunction : AssignerFunction {

            /// <summary>
            /// Creates the function
            /// </summary>
            /// <param name="name">Name of our new function</param>
            /// <param name="regularity">Regularity of our function</param>
            /// <param name="index">index of our function</param>
            /// <param name="subIndex">sub index of our function</param>
            public SlavePathMasterFunction(string name, AssignerRegularity regularity, int index, int subIndex)
                : base(name, regularity, index, subIndex, DisplayAs.DisplayAsNullableInt, new NullableIntValueEventArgs(),
                InputValidity.InputValid, OutputValidity.OutputInvalid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Red, true) {
                // Legend
                AddLegends(Legends);
            }

            static readonly string[] Legends = new string[] { "Master" };

            /// <summary>
            /// SlavePathMasterFunction accepts no Input
            /// </summary>
            /// <param name="e">Ignored</param>
            protected override void Input(ValueEventArgs e) {
                // This function only displays output. Any input sent to it is logged as an error
                // and ignored.
                GroupStack.nameToken.TraceEvent(TraceEventType.Error, 0,
                    "SlavePathMasterFunction received Input {0}", e);
            }
        }
    }

}
