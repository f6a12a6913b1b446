using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// This class implements serializing the recalling of snapshots and guaranteeing
    /// that recalling a snapshot happens atomically.  Provides snapshot save and recall
    /// facilities.
    /// 
    /// Fires are executed one at a time on a single dedicated fire thread.
    /// </summary>
    internal class WindowScope : PRIRORA.UtilsLib.Singleton<WindowScope>, ISnapshotManager
    {
        /// <summary>
        /// Data for the current fire request.
        /// </summary>
        private class FireRequest
        {
            /// <summary>
            /// The Snapshot to inject from when we fire.
            /// </summary>
            public Snapshot SnapToInject
            {
                get;
                set;
            }

            /// <summary>
            /// The Snapshot we will fire to when we fire.
            /// </summary>
            public Snapshot SnapToFire
            {
                get;
                set;
            }

            /// <summary>
            /// This is the fire mode of the given snapshot.
            /// </summary>
            public FireMode FireMode
            {
                get;
                set;
            }

            /// <summary>
            /// This snapshot is the one that contains mementos we will merge into the
            /// snapshot we actually recall, according to the given filter.
            /// If it is null no merging happens.
            /// This functionality is for supporting Changes snapshots.
            /// </summary>
            public Snapshot ChangesSnap
            {
                get;
                set;
            }

            /// <summary>
            /// ChangesMergeFilter lists the paths we will merge from ChangesSnap.
            /// Only meaningful if ChangesSnap is not null.
            /// </summary>
            public ISnapshotFilter ChangesMergeFilter
            {
                get;
                set;
            }

            /// <summary>
            /// The filter that defines the crossfade time for all parameters specified for crossfade.  This
            /// filter filters by regularity, regular, and AutoSection.
            /// 
            /// Only used during a crossfade fire.
            /// </summary>
            public CrossfadeFilter CrossfadeFilter
            {
                get;
                set;
            }

            /// <summary>
            /// Caller sets to true to have firer stop
            /// </summary>
            public bool StopRequested
            {
                get;
                set;
            }

            /// <summary>
            /// Dispatch threads wait on here for requested fires.
            /// </summary>
            public AutoResetEvent WaitForFire
            {
                get { return _waitForFire; }
            }

            public FireRequest()
            {
                _waitForFire = new AutoResetEvent(false);
            }

            /// <summary>
            /// Is our firer firing or not.
            /// </summary>
            public bool Firing
            {
                get
                {
                    return _firing;
                }
                set
                {
                    _firing = value;
                }
            }

            /// <summary>
            /// Provides percentage (0 - 1) of current Fire completed, if any.
            /// </summary>
            public double Progress
            {
                get
                {
                    return _progress;
                }
                set
                {
                    _progress = value;
                }
            }

            /// <summary>
            /// Performance statistics
            /// </summary>
            public BitmapProvider Stats
            {
                get;
                set;
            }

            /// <summary>
            /// Callback for when fire completes.  Called on the fire thread.  True if a stop was requested
            /// while firing, false otherwise.  If this value is NULL no callback is made.
            /// </summary>
            public Action<Boolean> FireCompletes
            {
                get;
                set;
            }

            /// <summary>
            /// Priority the firing thread is at.
            /// </summary>
            public System.Threading.ThreadPriority Priority
            {
                get;
                set;
            }

            private bool _firing;
            private double _progress;
            private readonly AutoResetEvent _waitForFire;
        }

        /// <summary>
        /// Event args raised after each fire pass completes or is aborted.
        /// </summary>
        public class AspectStack : EventArgs
        {
            /// <summary>
            /// True if things that do not crossfade were fired in this pass.
            /// </summary>
            public Boolean NonPercentageThingsWereFired
            {
                get { return _nonPercentageThingsWereFired; }
            }

            private readonly Boolean _nonPercentageThingsWereFired;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="nonPercentageThingsWereFired"></param>
            public AspectStack( Boolean nonPercentageThingsWereFired )
            {
                _nonPercentageThingsWereFired = nonPercentageThingsWereFired;
            }
        }

        /// <summary>
        /// Raised when a managed ISnapshottable reports user input.
        /// </summary>
        public event EventHandler fontCount;

        /// <summary>
        /// Raised before each fire pass over the managed ISnapshottables.
        /// </summary>
        public event EventHandler lockSet;

        /// <summary>
        /// Raised after each fire pass completes or aborts.
        /// </summary>
        public event EventHandler<AspectStack> variableHeader;
        /// <summary>
        /// Also raised after each fire pass completes or aborts.
        /// </summary>
        public event EventHandler<AspectStack> previousAddress;

        private void OnSnapshottableUserInput( object sender, EventArgs e )
        {
            if( fontCount != null )
            {
                fontCount( sender, e );
            }
        }

        private void RaiseFirePassStarting()
        {
            if( lockSet != null )
            {
                lockSet( this, EventArgs.Empty );
            }
        }

        private void RaiseFirePassCompleted( Boolean nonPercentageThingsWereFired )
        {
            var args = new AspectStack( nonPercentageThingsWereFired );
            // Both events get the same args object, in this fixed order.
            if( variableHeader != null )
            {
                variableHeader( this, args );
            }
            if( previousAddress != null )
            {
                previousAddress( this, args );
            }
        }

        static readonly SeverityTraceSource Tracer = new SeverityTraceSource( "SnapshotManager" );

        //Use a list for snapshottable things so we preserve our order.
        readonly List<ISnapshottable> snapshottables = new List<ISnapshottable>();

        //Data for the current fire request.
        readonly FireRequest fireRequest = new FireRequest();

        //Mutex protected our thing-to-snapshot-able list.
        readonly ReaderWriterLockSlim snapshottablesLock = new ReaderWriterLockSlim();

        //Mutex preventing snaps being copied simultaneously.
        readonly object snapCopyLock = new object();

        //Thread that fires are executed on.
        readonly Thread fireThread;

        //Set when a running filter sync needs to be canceled.
        bool stopSyncRequested = false;

        //True while a filter sync is running.
        bool syncing = false;

        #region Singleton Implementation
        public WindowScope()
        {
            RegisterCommands();

            //Spawn a thread for executing fires in.
            fireThread = new Thread( FireThreadLoop );
            fireThread.IsBackground = true;
            fireThread.Name = "Snapshot Fire";
            ThreadManager.Add( fireThread );
            fireThread.Start();

            //Add ourselves as the provider for the Snapshottables.
            PRIRORA.AudioServer.Common.Snapshots.SnapshotManagerHolder.RegisterSnapshotManager( this );
        }
        #endregion

        /// <summary>
        /// Get whether our caller is the dispatch thread
        /// </summary>
        public Boolean NavigateBuilder
        {
            get
            {
                // True only on the dedicated fire thread; code that waits for a fire to end must
                // check this first.
                return Thread.CurrentThread.ManagedThreadId == fireThread.ManagedThreadId;
            }
        }

        /// <summary>
        /// This method calls ISnapshottable.SetFilter(filter, mode) on
        /// all of this manager's ISnapshottable objects, in parallel.
        /// </summary>
        /// <param name="filter">Filter to set ISnapshottables to</param>
        /// <param name="mode">This value controls which ISnapshottable mementos to apply the filter to</param>
        /// <returns>True If filter was successfully applied to all existing ISnapshottables, false if aborted.</returns>
        public bool CloneToolbox( ISnapshotFilter filter, FilterSetMode mode )
        {
            //Context data alloc'd for Parallel.ForEach call must be alloc'd here,
            //because if it gets alloc'd in the thread the parallel call gives us a *new*, non-thread-safe stack
            SyncFilterContext parallelLoopContext = new SyncFilterContext();
            parallelLoopContext.manager = this;
            parallelLoopContext.filter = filter;
            parallelLoopContext.mode = mode;

            Boolean completed = true;
            //We are now syncing our list, therefore try to set our flag.
            syncing = true;
            //If StopSync is called, try to set a flag.
            stopSyncRequested = false;

            using( snapshottablesLock.Read() )
            {
                //Apply the filter in a massively parrallel fashion.
                Parallel.ForEach( snapshottables, new ParallelOptions() { MaxDegreeOfParallelism = 4 }, parallelLoopContext.ApplyFilter );
            }

            //Check if we were asked to stop syncing this filter before our call to sync completed.
            if( stopSyncRequested )
            {
                completed = false;
            }

            //Signal that we are not syncing any more.
            syncing = false;

            return completed;
        }

        /// <summary>
        /// Request SnapshotManager to stop what it is doing ASAP.
        /// </summary>
        public void UnregisterTeltanex()
        {
            //Request that a running SyncFilter call be canceled.
            stopSyncRequested = true;

            //Wait until the SyncFilter call actually gets canceled.
            while( syncing )
            {
                Thread.Sleep( 10 );
            }
        }

        /// <summary>
        /// Requests a fire of the given snapshot on the fire thread.  Does nothing if a fire is
        /// already in progress.
        /// </summary>
        /// <param name="snapToFire">Snapshot to fire</param>
        /// <param name="snapToInject">Snapshot whose mementos are set as current after the fire - can be null</param>
        /// <param name="fireMode">Fire mode</param>
        /// <param name="stats">Statistics on how long things take to fire and setup to fire.</param>
        /// <param name="fireCompletes">Callback to make when fire completes or gets aborted</param>
        /// <param name="crossfadeFilter">Gets used for obtaining times for things specified for crossfade</param>
        /// <param name="changesFilter">Paths to merge from changesSnap</param>
        /// <param name="changesSnap">
        /// This snapshot is the one that contains mementos we will merge into the
        /// snapshot we actually recall, according to changesFilter.
        /// If it is null no merging happens.
        /// </param>
        /// <param name="priority">Priority fires run at</param>
        public void DetachAssembly( Snapshot snapToFire, Snapshot snapToInject, FireMode fireMode, BitmapProvider stats, Action<bool> fireCompletes, CrossfadeFilter crossfadeFilter = null, ISnapshotFilter changesFilter = null, Snapshot changesSnap = null, ThreadPriority priority = ThreadPriority.Normal )
        {
            // stats is used before the null check on snapToFire, so callers need to pass stats
            // even when the snapshot may be null.
            stats.FireAsCurrentGetsFire = Environment.TickCount;
            if( snapToFire == null )
            {
                Tracer.TraceEvent( TraceEventType.Error, 0, "Attempt to fire NULL Snapshot." );
                return;
            }

            // The request fields are written under the same lock that the fire thread and the
            // status queries use, and the event is set last so the fire thread never sees a
            // half-filled request.
            lock( fireRequest )
            {
                //This shouldn't hapen - callers should make sure we arent firing before calling here.
                if( fireRequest.Firing )
                {
                    Tracer.TraceEvent( TraceEventType.Error, 0, "Asked to fire Snapshot when already firing a Snapshot!" );
                    return;
                }
                fireRequest.SnapToFire = snapToFire;
                fireRequest.SnapToInject = snapToInject;
                fireRequest.FireMode = fireMode;
                fireRequest.CrossfadeFilter = crossfadeFilter;
                fireRequest.ChangesSnap = changesSnap;
                fireRequest.ChangesMergeFilter = changesFilter;
                fireRequest.Firing = true;
                fireRequest.StopRequested = false;
                fireRequest.Progress = 0;
                fireRequest.Stats = stats;
                fireRequest.FireCompletes = fireCompletes;
                fireRequest.Priority = priority;

                //Wake the dispatch thread.
                fireRequest.WaitForFire.Set();
                stats.FireAsCurrentRequested = Environment.TickCount;
            }
        }

        /// <summary>
        /// Return true if we're firing, false otherwise
        /// </summary>
        /// <returns>True while a fire is in progress</returns>
        internal bool BuildWindow()
        {
            lock( fireRequest )
            {
                return fireRequest.Firing;
            }
        }

        /// <summary>
        /// Returns the ratio complete on the current crossfade, if any.  Returns 0 if no fire is in
        /// progress.
        /// </summary>
        /// <returns>percentage of completion of current crossfade, if any.</returns>
        internal double ChangeCondition()
        {
            lock( fireRequest )
            {
                if( fireRequest.Firing )
                {
                    return fireRequest.Progress;
                }
                return 0;
            }
        }

        /// <summary>
        /// Tell this firing object to stop and wait until the current fire has ended.
        /// </summary>
        public void OpenMenuItem()
        {
            // Stop is set first and then Firing is polled every 10 ms under the lock; this blocks
            // forever if called on the fire thread itself or from a completion callback.
            bool firing;
            lock( fireRequest )
            {
                fireRequest.StopRequested = true;
                firing = fireRequest.Firing;
            }
            while( firing )
            {
                Thread.Sleep( 10 );
                lock( fireRequest )
                {
                    firing = fireRequest.Firing;
                }
            }
        }

        /// <summary>
        /// Save a snapshot to registered ISnapshottables
        /// </summary>
        /// <param name="snap">Snap to capture to</param>
        public void QuoteBuilder( Snapshot snap )
        {
            //This lock prevents snap manager copying snaps simultaneously.
            lock( snapCopyLock )
            {
                // Edit mementos are cleared before and after the capture, so stale edits do not
                // leak in and none are left behind.
                snap.AllClearEditMemento();
                snap.AllInjectForEdit();
                snap.OpenFile();
                snap.AllClearEditMemento();
            }
        }

        /// <summary>
        /// Registers an ISnapshottable to be managed.  Fires will only affect machines hooked to this snap manager
        /// via the use of this method.
        /// </summary>
        /// <param name="snapshottableThing">Thing to start managing memento's for</param>
        public void Add( ISnapshottable snapshottableThing )
        {
            using( snapshottablesLock.Write() )
            {
                snapshottables.Add( snapshottableThing );
                // The handler is attached while holding the write lock and is never detached here,
                // so an added ISnapshottable stays hooked for the life of this manager.
                snapshottableThing.UserInput += OnSnapshottableUserInput;
            }
        }

        /// <summary>
        /// This method calls StoreInSnapshot for all the ISnapshottables this class knows about.
        /// Use it to capture the current state of all the machines, limited by the filter.
        /// </summary>
        /// <param name="snap">Snapshot to update with current states of all ISnapshottables manager knows about</param>
        /// <param name="filter">Filter used to prevent all but certain ISnapshottables from submitting current states</param>
        public void SearchWindow( Snapshot snap, ISnapshotFilter filter )
        {
            using( snapshottablesLock.Read() )
            {
                foreach( ISnapshottable snapshottable in snapshottables )
                {
                    snapshottable.StoreInSnapshot( snap, StoreMode.Current, filter );
                }
            }
        }

        /// <summary>
        /// This method calls StoreInSnapshot for all the ISnapshottables this class knows about.
        /// Use it to capture the state of all the machines, limited by the filter.
        /// </summary>
        /// <param name="snap">Snapshot to update with states of all ISnapshottables manager knows about</param>
        /// <param name="filter">Filter used to prevent all but certain ISnapshottables from submitting states</param>
        void CaptureStates( Snapshot snap, ISnapshotFilter filter )
        {
            using( snapshottablesLock.Read() )
            {
                foreach( ISnapshottable snapshottable in snapshottables )
                {
                    snapshottable.StoreInSnapshot( snap, StoreMode.Capture, filter );
                }
            }
        }

        /// <summary>
        /// This method calls StoreInSnapshot for all the ISnapshottables this class knows about.
        /// Use it to capture the -previous- state of all the machines - the on-disk / off-the-machine aspect
        /// of known machines, limited by the filter.
        /// </summary>
        /// <param name="snap">Snapshot to update with previous states of all ISnapshottables manager knows about</param>
        /// <param name="filter">Filter used to prevent all but certain ISnapshottables from submitting previous states</param>
        public void SearchBookmark( Snapshot snap, ISnapshotFilter filter )
        {
            using( snapshottablesLock.Read() )
            {
                foreach( ISnapshottable snapshottable in snapshottables )
                {
                    snapshottable.StoreInSnapshot( snap, StoreMode.Previous, filter );
                }
            }
        }

        /// <summary>
        /// Creates a snapshot with mementos of all ISnapshottables of the given regularity and AutoSections.
        /// 
        /// Useful if you want to asynchrynously dispatch a fire to a given snap later or if you want to
        /// do operations on the snap before firing it.
        /// </summary>
        /// <param name="regularity">Regularity of ISnapshottables to receive notification to capture</param>
        /// <param name="regular">Regular instance to receive notification to capture, or null for all</param>
        /// <param name="automationSections">AutoSections to capture mementos for.</param>
        /// <returns>A Snapshot containing mementos for the specified params</returns>
        public Snapshot GenerateSymbol( AssignerRegularity regularity, Int32? regular, params AutoSection[] automationSections )
        {
            if( Tracer.Switch.ShouldTrace( TraceEventType.Information ) )
            {
                StringBuilder s = new StringBuilder("[");
                foreach ( var sect in automationSections )
                {
                    s.Append( sect ).Append( " " );
                }
                s.Append( "]" );
                Tracer.TraceEvent( TraceEventType.Information, 0, "TakeNewPartialSnapshot: Regularity:{0} Regular{1} AutoSections:{2}", regularity, regular, s );
            }
            Snapshot o = new Snapshot();
            PerSceneFilter filter = new PerSceneFilter();

            // Invert it, whose sense is currently "don't do" - they need to be 'do do"
            filter.ClearAllToFalse();

            foreach( var section in automationSections )
            {
                // With a regular given only that one regular is enabled; with null every regular
                // of the regularity is enabled.
                if( regular.HasValue )
                {
                    filter.NavigateStub( (int)regular, regularity, section, true );
                }
                else
                {
                    filter.SetRegularitySectionStore( regularity, section, true );
                }
            }

            CaptureStates( o, filter );
            if( Tracer.Switch.ShouldTrace( TraceEventType.Verbose ) )
            {
                Tracer.TraceEvent( TraceEventType.Verbose, 0, "TakeNewPartialSnapshot: Mementos in partial snapshot:" );
                o.PublishView( "" );
            }
            return o;
        }

        /// <summary>
        /// This method calls StoreInSnapshot for all the ISnapshottables this class knows about.
        /// Use it to capture the -edit- state of all the machines - the "we're thinking about
        /// doing X" aspect of known machines, limited by the filter.
        /// </summary>
        /// <param name="snap">Snapshot to update with current edit states of all ISnapshottables manager knows about</param>
        /// <param name="filter">Filter used to prevent all but certain ISnapshottables from submitting edit states</param>
        public void ReducePackage( Snapshot snap, ISnapshotFilter filter )
        {
            using( snapshottablesLock.Read() )
            {
                foreach( ISnapshottable snapshottable in snapshottables )
                {
                    snapshottable.StoreInSnapshot( snap, StoreMode.Edit, filter );
                }
            }
        }

        /// <summary>
        /// This method calls StoreInSnapshot for all the ISnapshottables this class knows about.
        /// Use it to capture the -injected- state of all the machines - the "we want machines to
        /// do X but haven't done it yet" aspect of known machines, limited by the filter.
        /// </summary>
        /// <param name="snap">Snapshot to update with current injected states of all ISnapshottables manager knows about</param>
        /// <param name="filter">Filter used to prevent all but certain ISnapshottables from submitting injected states</param>
        public void SplitNetwork( Snapshot snap, ISnapshotFilter filter )
        {
            using( snapshottablesLock.Read() )
            {
                foreach( ISnapshottable snapshottable in snapshottables )
                {
                    snapshottable.StoreInSnapshot( snap, StoreMode.Inject, filter );
                }
            }
        }

        /// <summary>
        /// This method applies alterables to concretes in a collection according to merge rules specified.
        /// </summary>
        /// <param name="concretes">Snapshot to use concretes from</param>
        /// <param name="alterables">Snapshot to use alterables from</param>
        /// <param name="filter">What paths to merge on</param>
        /// <param name="mergeMode">How to do the merge</param>
        public void InsertBookmark( Snapshot concretes, Snapshot alterables, ISnapshotFilter filter, MergeType mergeMode )
        {
            //This lock prevents snap manager copying snaps simultaneously.
            lock( snapCopyLock )
            {
                // Concretes are copied into their edit state first so the merge has a working
                // copy; the edit state is cleared again afterwards.
                concretes.AllInjectForEdit();
                // SnapToTarget merges into current mementos; any other merge type merges into
                // injected mementos.
                alterables.AllMergeChanges( concretes, filter, mergeMode == MergeType.SnapToTarget ? StoreMode.MergeToCurrent : StoreMode.MergeToInject );
                concretes.AllClearEditMemento();
            }
        }

        /// <summary>
        /// This method applies changes to targets.
        /// </summary>
        /// <param name="targets">Snapshot to apply the changes to</param>
        /// <param name="filter">Paths to merge on</param>
        /// <param name="changes">Snapshot to use as a source of changes</param>
        public void CopyGroup( Snapshot targets, ISnapshotFilter filter, Snapshot changes )
        {
            changes.AllMergeChanges( targets, filter, StoreMode.MergeToEdit );
        }

        /// <summary>
        /// This method returns true if any of the mementos in the various ISnapshottables' edit state differ from their previous state
        /// </summary>
        /// <returns>True if the edit mementos of the ISnapshottables differ from the corresponding previous mementos</returns>
        public Boolean ViewView( ISnapshotFilter filter )
        {
            Boolean diff = false;
            using( snapshottablesLock.Read() )
            {
                foreach( ISnapshottable snapshottable in snapshottables )
                {
                    // diff is passed by reference and each ISnapshottable can only set it;
                    // scanning stops at the first one reporting a difference.
                    snapshottable.PendingChanges( ref diff, filter, PendingChangesMode.EditToPrevious );
                    if( diff )
                    {
                        break;
                    }
                }
            }
            return diff;
        }

        /// <summary>
        /// Fire thread loop
        /// </summary>
        void FireThreadLoop()
        {
            ThreadManager.Add();
            //Keep looping until the program shuts down.
            while( !LifetimeManagement.ApplicationIsShuttingDown )
            {
                try
                {
                    //Wait until a fire is requested.
                    fireRequest.WaitForFire.WaitOne();
                    // Stats is read without the lock; DetachAssembly sets it before signalling the
                    // event, so it belongs to the current request.
                    fireRequest.Stats.SnapThreadGetsFire = Environment.TickCount;
                    // The thread takes the priority requested for this fire, and the finally block
                    // puts it back to Normal even when the fire throws.
                    System.Threading.Thread.CurrentThread.Priority = fireRequest.Priority;

                    DoFire();

                    Action<bool> fireCompletes;
                    bool stopped;
                    // Completion state is read and Firing cleared under the lock, but the callback
                    // is invoked after the lock is released so it can start a new fire without
                    // deadlocking.
                    lock( fireRequest )
                    {
                        fireCompletes = fireRequest.FireCompletes;
                        stopped = fireRequest.StopRequested;
                        fireRequest.Progress = 0;
                        fireRequest.Firing = false;
                        fireRequest.Stats.SnapThreadCompletesFire = Environment.TickCount;
                    }
                    if( fireCompletes != null )
                    {
                        fireCompletes( stopped );
                    }
                }
                catch( Exception e )
                {
                    // Firing is cleared on failure so later DetachAssembly calls are not refused;
                    // the completion callback is not made on this path.
                    fireRequest.Firing = false;
                    StatusBar.SendMessage( new ErrorMsgEventArgs( "Error firing Cue.", MsgAssignerArgs.StatusMessageDuration.Medium ) );
                    Tracer.TraceEvent( TraceEventType.Error, 0, "Exception during Snapshot fire: {0}", e );
                    // The exception is rethrown only when unhandled exceptions are configured to
                    // end the process; otherwise the loop waits for the next fire.
                    if( ProcessUtil.UnhandledExceptionsTerminateProcess )
                    {
                        throw;
                    }
                }
                finally
                {
                    System.Threading.Thread.CurrentThread.Priority = ThreadPriority.Normal;
                }
            }
        }

        void ClearAllCurrentMementos()
        {
            using( snapshottablesLock.Read() )
            {
                foreach( ISnapshottable snapshottable in snapshottables )
                {
                    snapshottable.ClearCurrentMemento();
                }
            }
        }

        /// <summary>
        /// Call ClearEditMemento method on each managed iSnapshottable object
        /// </summary>
        public void UpdatePartition()
        {
            using( snapshottablesLock.Read() )
            {
                foreach( ISnapshottable snapshottable in snapshottables )
                {
                    snapshottable.ClearEditMemento();
                }
            }
        }

        /// <summary>
        /// Context for applying a filter to the ISnapshottables in parallel.
        /// </summary>
        private sealed class SyncFilterContext
        {
            public WindowScope manager;
            public ISnapshotFilter filter;
            public FilterSetMode mode;

            /// <summary>
            /// Apply the filter to one ISnapshottable, stopping the loop if a stop was requested.
            /// </summary>
            /// <param name="snapshottable">ISnapshottable to apply the filter to</param>
            /// <param name="loopState">State of the parallel loop</param>
            internal void ApplyFilter( ISnapshottable snapshottable, ParallelLoopState loopState )
            {
                // Stop only prevents further iterations from starting; this item is still applied
                // after Stop is called.
                if( manager.stopSyncRequested )
                {
                    loopState.Stop();
                }
                try
                {
                    PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName( "Parallel Apply Filter" );
                    snapshottable.SetFilter( filter, mode, null );
                }
                finally
                {
                    PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
                }
            }
        }

        /// <summary>
        /// Context for preparing the ISnapshottables for a fire in parallel.
        /// </summary>
        private sealed class PrepareForFireContext
        {
            public int fireThreadId;

            /// <summary>
            /// Call the PrepareForFire method on a ISnapshottable.
            /// </summary>
            /// <param name="snapshottable">ISnapshottable to call PrepareForFire method on </param>
            internal void Prepare( ISnapshottable snapshottable )
            {
                try
                {
                    PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName( "Parallel AllPrepareForFire" );
                    snapshottable.PrepareForFire( fireThreadId );
                }
                finally
                {                    
                    PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
                }
            }
        }

        void AllPrepareForFire( int fireThreadId )
        {
            PrepareForFireContext context = new PrepareForFireContext();
            context.fireThreadId = fireThreadId;
            using( snapshottablesLock.Read() )
            {
                Parallel.ForEach( snapshottables, new ParallelOptions() { MaxDegreeOfParallelism = 4 }, context.Prepare );
            }
        }

        void DoFireAll()
        {
            using( snapshottablesLock.Read() )
            {
                RaiseFirePassStarting();
                try
                {
                    foreach( ISnapshottable snapshottable in snapshottables )
                    {
                        snapshottable.Fire();

                        lock( fireRequest )
                        {
                            if( fireRequest.StopRequested )
                            {
                                return;
                            }
                        }
                    }
                }
                finally
                {
                    RaiseFirePassCompleted( true );
                }
            }
        }

        /// <summary>
        /// Actual work of firing is happening on 'this' firer dispatch thread.
        /// </summary>
        void DoFire()
        {
            Tracer.TraceEvent( TraceEventType.Information, 0, "############# DO FIRE ###############" );
            fireRequest.Stats.ActualFireBegins = Environment.TickCount;

            Tracer.TraceEvent( TraceEventType.Information, 0, "FireMode is {0}", fireRequest.FireMode );

            // Stop is polled under the lock between every stage so OpenMenuItem can end a fire
            // between steps; an early return still goes through the completion code in
            // FireThreadLoop.
            lock( fireRequest )
            {
                if( fireRequest.StopRequested )
                {
                    return;
                }
            }

            fireRequest.Stats.AllPrepStarts = Environment.TickCount;
            Tracer.TraceEvent( TraceEventType.Information, 0, "ALL PREPARE FOR FIRE" );
            AllPrepareForFire( System.Threading.Thread.CurrentThread.ManagedThreadId );
            fireRequest.Stats.AllPrepEnds = Environment.TickCount;

            lock( fireRequest )
            {
                if( fireRequest.StopRequested )
                {
                    return;
                }
            }

            Snapshot liveSnap;
            lock( fireRequest )
            {
                liveSnap = fireRequest.SnapToFire;
            }
            Snapshot fireSnap = liveSnap;

            fireRequest.Stats.MergeChangeStarts = Environment.TickCount;
            Snapshot mergeOn = null;
            ISnapshotFilter mergeFilter = null;
            lock( fireRequest )
            {
                if( fireRequest.ChangesSnap != null )
                {
                    mergeOn = fireRequest.ChangesSnap;
                    mergeFilter = fireRequest.ChangesMergeFilter;
                }
            }

            if( mergeOn != null )
            {
                Tracer.TraceEvent( TraceEventType.Information, 0, "MERGE CHANGES" );

                // Merging is done on a clone so the requested snapshot stays unchanged; later,
                // liveSnap rather than the merged copy is set as current when there is no inject
                // snapshot.
                fireSnap = (Snapshot)liveSnap.Clone();
                fireSnap.RollUp( mergeOn, mergeFilter, null, false, true );
            }
            fireRequest.Stats.MergeChangeEnds = Environment.TickCount;

            if( Tracer.Switch.ShouldTrace( TraceEventType.Information ) )
            {
                Tracer.TraceEvent( TraceEventType.Information, 0, "SNAP LOOKS LIKE THIS:" );
                fireSnap.PublishView( "    " );
                Tracer.TraceEvent( TraceEventType.Information, 0, "SNAP LOOKS LIKE THIS END:" );
            }

            fireRequest.Stats.InjectStarts = Environment.TickCount;
            Tracer.TraceEvent( TraceEventType.Information, 0, "INJECT INCOMING" );
            fireSnap.AllInjectIncoming();
            fireRequest.Stats.InjectEnds = Environment.TickCount;

            lock( fireRequest )
            {
                if( fireRequest.StopRequested )
                {
                    return;
                }
            }

            FireMode fireMode;


            lock( fireRequest )
            {
                if( fireRequest.StopRequested )
                {
                    return;
                }
                fireMode = fireRequest.FireMode;
            }

            fireRequest.Stats.FireWorkStarts = Environment.TickCount;

            // Any mode other than FireAll, including values not listed here, is run as a
            // crossfade.
            switch ( fireMode )
            {
                case FireMode.FireAll:
                    Tracer.TraceEvent( TraceEventType.Information, 0, "ALL FIRE" );
                    DoFireAll();
                    break;

                case FireMode.Crossfade:
                default:
                    Tracer.TraceEvent( TraceEventType.Information, 0, "CROSSFADE FIRE" );
                    DoCrossfadeFire();
                    break;
            }

            fireRequest.Stats.FireWorkEnds = Environment.TickCount;

            fireRequest.Stats.AllClearAndSetStarts = Environment.TickCount;

            lock( fireRequest )
            {
                if( fireRequest.StopRequested )
                {
                    return;
                }
            }

            Snapshot injectMe;
            lock( fireRequest )
            {
                injectMe = fireRequest.SnapToInject;
            }

            // Current mementos are only rewritten when a merge happened or an inject snapshot was
            // supplied; a plain fire leaves them as the ISnapshottables set them.
            if( mergeOn != null || injectMe != null )
            {
                Tracer.TraceEvent( TraceEventType.Information, 0, "CLEAR FOR MERGED SNAP" );
                // Stop is checked after clearing but before setting, so a stop at this point can
                // leave the merged snapshot cleared with no current memento set.
                fireSnap.DeleteNetwork();

                lock( fireRequest )
                {
                    if( fireRequest.StopRequested )
                    {
                        return;
                    }
                }

                if( injectMe != null )
                {
                    Tracer.TraceEvent( TraceEventType.Information, 0, "ALL SET FOR SNAP TO INJECT" );
                    injectMe.AllSetCurrentMemento();
                }
                else
                {
                    Tracer.TraceEvent( TraceEventType.Information, 0, "ALL SET FOR SNAP TO FIRE" );
                    liveSnap.AllSetCurrentMemento();
                }
            }
            fireRequest.Stats.AllClearAndSetEnds = Environment.TickCount;

            fireRequest.Stats.ActualFireEnds = Environment.TickCount;

            Tracer.TraceEvent( TraceEventType.Information, 0, "############# DO FIRE COMPLETE ###############" );
        }

        /// <summary>
        /// Every ISnapshottable adds its crossfade mementos to the shared context in list order,
        /// before any timing starts.
        /// </summary>
        void AllFireToCrossfade( DomainContext crossfadeContext )
        {
            using( snapshottablesLock.Read() )
            {
                foreach( ISnapshottable snapshottable in snapshottables )
                {
                    snapshottable.FireToCrossfade( crossfadeContext, null );
                }
            }
        }

        /// <summary>
        /// Do a crossfade fire.
        /// 
        /// Works in 20mS timeslices until the longest crossfade time in the crossfade filter has elapsed.
        /// Punch in/out items are fired once their switch time is reached, crossfading items are
        /// fired with the ratio of their fade completed.
        /// </summary>
        void DoCrossfadeFire()
        {
            Tracer.TraceEvent( TraceEventType.Information, 0, "Crossfade fire!" );
            lock( fireRequest )
            {
                fireRequest.Progress = 0;
            }

            // startTime is taken before mementos are collected, so the collection time counts
            // toward the glide; latencyStart below measures that setup separately for the trace.
            ulong startTime = EnvironmentEx.TickCount64;

            // Workspace to collect all the crossfades by regularity.
            DomainContext crossfadeContext = new DomainContext( );

            AllFireToCrossfade( crossfadeContext );
            lock( fireRequest )
            {
                if( fireRequest.StopRequested )
                {
                    return;
                }
            }

            CrossfadeFilter filter;
            uint maximumTimeMilliseconds;
            lock( fireRequest )
            {
                filter = fireRequest.CrossfadeFilter;
                // The crossfade filter is read without a null check, so a Crossfade fire, or any
                // unrecognised mode that falls to the default branch, needs a non-null filter in
                // the request.
                maximumTimeMilliseconds = (uint)filter.GetMaxCrossfadeTimeMilliseconds();
                Tracer.TraceEvent( TraceEventType.Information, 0, "Max time is {0}", maximumTimeMilliseconds );
            }
            lock( fireRequest )
            {
                if( fireRequest.StopRequested )
                {
                    return;
                }
            }

            // Capture the latencyStart time for later
            ulong latencyStart = EnvironmentEx.TickCount64;

            AssignerRegularity[] regs = crossfadeContext.ChangeVector();

            // Keep going until EnvironmentEx.TickCount64 > (startTime + maximumTimeMilliseconds)
            while( true )
            {
                ulong iterationTime = EnvironmentEx.TickCount64;
                // Despite its name this is milliseconds elapsed since startTime, and every switch,
                // start and ratio test in the pass compares against it.
                int millisecondsSinceMaximum = (int)( iterationTime - startTime );
                Boolean somethingFired = false;

                RaiseFirePassStarting();
                try
                {
                    // Loop over every regularity, AutoSection and regular collected in the crossfade context.
                    foreach( AssignerRegularity regularity in regs )
                    {
                        foreach( AutoSection automationSection in Enum.GetValues( typeof( AutoSection ) ) )
                        {
                            // A Max of int.MaxValue means an open-ended regularity, so its range
                            // collapses to end 0 and only indices from Min up to 0 are visited;
                            // with Min above 0 the loop runs no times for that regularity.
                            int end = AssignerRegularityHelper.Max( regularity ) < int.MaxValue ? AssignerRegularityHelper.Max( regularity ) : 0;
                            for( int regular = AssignerRegularityHelper.Min( regularity ); regular <= end; regular++ )
                            {
                                if( crossfadeContext.ConnectEmulator( regularity, regular, automationSection, TransitionStyle.PunchInOut ) > 0 )
                                {
                                    // Punch in/out items switch in a single step once the elapsed
                                    // time reaches their switch time; they are fired on every pass
                                    // from then on while the context still reports them.
                                    if( filter.GetSwitchAtMilliseconds( regularity, regular, automationSection ) <= millisecondsSinceMaximum )
                                    {
                                        crossfadeContext.FireAll( regularity, regular, automationSection, TransitionStyle.PunchInOut, 0 );
                                        somethingFired = true;
                                    }
                                }
                                if( crossfadeContext.ConnectEmulator( regularity, regular, automationSection, TransitionStyle.Crossfade ) > 0 )
                                {
                                    Int16 start = filter.GetStartTimeMilliseconds( regularity, regular, automationSection );
                                    Int16 dur = filter.GetDurationMilliseconds( regularity, regular, automationSection );
                                    if( start <= millisecondsSinceMaximum )
                                    {
                                        double fadeRatio = 1;

                                        if( dur > 0 )
                                        {
                                            // Ratio is elapsed time past the item's own start over
                                            // its duration, clamped to 1; for example start 100,
                                            // duration 400, 300 ms elapsed gives (300 - 100) / 400
                                            // = 0.5.
                                            fadeRatio = (double)( millisecondsSinceMaximum - start ) / (double)( dur );
                                            if( fadeRatio > 1 )
                                                fadeRatio = 1;
                                        }
                                        else
                                        {
                                            // A zero-duration crossfade fires at ratio 1 and
                                            // counts as a non-percentage fire, while a timed fade
                                            // at a partial ratio leaves somethingFired false so
                                            // listeners can tell a percentage-only pass.
                                            somethingFired = true;
                                        }
                                        crossfadeContext.FireAll( regularity, regular, automationSection, TransitionStyle.Crossfade, fadeRatio );
                                    }
                                }

                                lock( fireRequest )
                                {
                                    if( fireRequest.StopRequested )
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    lock( fireRequest )
                    {
                        if( fireRequest.StopRequested )
                        {
                            return;
                        }
                    }
                }
                finally
                {
                    RaiseFirePassCompleted( somethingFired );
                }

                if( maximumTimeMilliseconds > 0 )
                {
                    lock( fireRequest )
                    {
                        // Progress runs from 0 to 1 over the longest crossfade time; for example
                        // 1500 ms into a 3000 ms maximum gives 0.5. With a maximum of 0 this step
                        // is skipped and Progress stays 0 until the fire ends.
                        fireRequest.Progress = (double)( EnvironmentEx.TickCount64 - startTime ) / (double)( maximumTimeMilliseconds );
                        if( fireRequest.Progress > 1 )
                            fireRequest.Progress = 1;
                    }
                }

                // The test uses the time taken at the start of this pass, so one more full pass
                // always runs after the maximum time is reached; that final pass sees every ratio
                // at 1 before the loop ends.
                if( iterationTime > ( startTime + maximumTimeMilliseconds ) )
                {
                    break;
                }

                // Target timeslice is 20mS
                int elapsedTime = (int)( EnvironmentEx.TickCount64 - iterationTime );
                // Each pass aims for a 20 ms slice; for example a pass that took 7 ms sleeps 13
                // ms, and one that overran is logged as a warning and the next pass starts at
                // once.
                int timeToSleep = 20 - elapsedTime;
                if( timeToSleep > 0 )
                {
                    System.Threading.Thread.Sleep( Math.Min( timeToSleep, 20 ) );
                }
                else
                {
                    Tracer.TraceEvent( TraceEventType.Warning, 0, "DoCrossfadeFire: mS of frame left was {0}", timeToSleep );
                }
            }

            ulong resetTime = EnvironmentEx.TickCount64;

            // compute exactly how long we took
            int thisFade = (int)( resetTime - latencyStart );
            Tracer.TraceEvent( TraceEventType.Information, 0, "DoCrossfadeFire: Desired glide time was {0} latency was {1} actual glide time was {2} total time was {3}",
                maximumTimeMilliseconds,
                latencyStart-startTime,
                thisFade,
                resetTime-startTime );

            // This is a developer diagnostic check - All crossfade mementos should have been fired by now.
            if( crossfadeContext.JoinCommand() > 0 )
            {
                Tracer.TraceEvent( TraceEventType.Error, 0, "DoCrossfadeFire: ISnapshottables left in crossfade collection after crossfade fire!" );
                crossfadeContext.DeleteStub();
            }
        }

        void RegisterCommands()
        {
            // ReSharper disable once InconsistentNaming
            CmdLevel snapCmdLevel;
            PRIRORA.UtilsLib.Singleton<Interp>.Instance.FindOrAddLevel( "AUTO" ).AddCmd( snapCmdLevel = new CmdLevel( "SNAP", "Snapshot manager diagnositcs." ) );
            snapCmdLevel.AddCmd( new Cmd( "Copy", "Copy from one path to another", CopyCmd,
                new MandatoryArgument( "regularity", "Regularity to copy from" ),
                new MandatoryArgument( "regular", "Regular to copy from" ),
                new MandatoryArgument( "section", "AutoSection to copy from" ),
                new MandatoryArgument( "destRegular", "Destination regular" ),
                new OptionalArgument( "destRegularity", "Destination regularity" ),
                new SwitchArgument( 'f', "format", "Copy path format too" ),
                new SwitchArgument( 'a', "all", "Copy all sections (bar format)" )
                ) );
            snapCmdLevel.AddCmd( new Cmd( "Show", "Show all ISnapshottable things", ShowCmd ) );
        }

        void ShowCmd()
        {
            using( snapshottablesLock.Read() )
            {
                foreach( ISnapshottable s in snapshottables )
                {
                    Console.WriteLine( "{0}", s );
                }
            }
        }

        void CopyCmd( UserArgumentValues args )
        {
            AssignerRegularity regularity;
            args.GetEnumValueForArgument( "regularity", out regularity );
            Int32 regular;
            args.GetInt32ValueForArgument( "regular", out regular );
            AutoSection section;
            args.GetEnumValueForArgument( "section", out section );

            Int32 destRegular;
            args.GetInt32ValueForArgument( "destRegular", out destRegular );

            AssignerRegularity destRegularity = regularity;
            if( args.ArgumentIsPresent( "destRegularity" ) )
            {
                args.GetEnumValueForArgument( "destRegularity", out destRegularity );
            }

            Console.WriteLine( "Copy from \"{0}\" {1} -> \"{2}\" {3}", regularity, regular, destRegularity, destRegular );
            // The array is sized to the number of AutoSection names; entries left unset hold the
            // default AutoSection value.
            var sections = new AutoSection[System.Enum.GetNames( typeof( AutoSection ) ).Length];

            if( args.ArgumentIsPresent( "all" ) )
            {
                Console.WriteLine( "    Copying all sections" );
                if( args.ArgumentIsPresent( "format" ) )
                {
                    Console.WriteLine( "    Copying format" );
                    sections[0] = AutoSection.Format;
                }
                Array forAllValues = Enum.GetValues( typeof( AutoSection ) );
                int counter = 0;
                foreach( AutoSection section1 in forAllValues )
                {
                    if( section1 != AutoSection.Format )
                    {
                        // Pre-incrementing leaves slot 0 for Format; without the format switch
                        // slot 0 keeps the default value.
                        sections[++counter] = section1;
                    }
                }
            }
            else
            {
                Console.WriteLine( "    Copying section {0}", section );
                sections[0] = section;
                if( args.ArgumentIsPresent( "format" ) )
                {
                    Console.WriteLine( "    Copying format" );
                    // Format goes after the chosen section; if the chosen section is Format itself
                    // it is listed twice.
                    sections[1] = AutoSection.Format;
                }
            }

            Snapshot snapshot = GenerateSymbol( regularity, regular, sections );
            // Captured mementos are retargeted to the destination regular and regularity before
            // QuoteBuilder writes them into the system.
            snapshot.AllReconnectToThis( destRegular, destRegularity, true );
            Console.WriteLine( "Snapshot contains {0} mementos:", snapshot.NumMementos );
            snapshot.PublishView( "" );
            QuoteBuilder( snapshot );
        }
    }
}
