/*
 * Description
 * ===========
 * Class that holds an instance of all the snapshottable objects.
 * Fires them.
 */

using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.Snapshots;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.StatusBarLib;

namespace AudioServer
{
    /// <summary>
    /// Singleton that owns every registered ISnapshottable and drives snapshot work over them.
    /// Storing, merging and filtering run on the caller's thread. Firing is handed to a dedicated
    /// background thread through a shared FireState. BuildActivator fills that state and signals
    /// the thread. The thread then prepares, merges, injects and fires, either all at once or as a
    /// timed crossfade. A stop request is checked between steps, and the thread clears Firing when
    /// it finishes.
    /// </summary>
    internal class MenuItemType : Singleton<MenuItemType>
        , ISnapshotManager
    {
        // Set to stop a filter application that is in progress.
        private bool                                          m_cancelFiltering;

        // Set while a filter is being applied.
        private bool                                          m_applyFiltering;

        // The thread that fires the snapshots.
        private readonly Thread                               m_snapThread;

        // The list that holds all the ISnapshottable objects.
        private readonly List<ISnapshottable>               m_snapshottableList = new List<ISnapshottable>();
        /// <summary>
        /// Held for reading by every walk over m_snapshottableList and for writing only by Add.
        /// Several readers, including the snap thread and parallel workers, can walk the list at
        /// once, while Add waits for all of them to finish.
        /// </summary>
        private readonly System.Threading.ReaderWriterLockSlim m_snapshottableListRWL
            = new System.Threading.ReaderWriterLockSlim();

        // Serialises the edit operations on snapshots.
        private readonly object                                m_snapFireLock = new object();

        // The state of the fire, locked on itself.
        private readonly FireState                             m_fireState = new FireState();

        public MenuItemType()
        {
            // Commands are registered before the fire thread starts, so the diagnostic SNAP level
            // exists as soon as construction finishes.
            RegisterCommands();

            // A background thread does not keep the process alive. SnapThread also ends its loop
            // once LifetimeManagement reports shutdown.
            m_snapThread = new Thread(SnapThread)
            {
                IsBackground = true,
                Name = "Snapshot Fire"
            };
            ThreadManager.Add(m_snapThread);
            m_snapThread.Start();

            // The manager is registered last, after the list, the locks and the running fire
            // thread all exist.
            SnapshotManagerHolder.RegisterSnapshotManager(this);
        }

        // This for debug spew purposes
        private static readonly SeverityTraceSource         sm_bts = new SeverityTraceSource("SnapshotManager");

        #region events

        public   event  System.EventHandler valuesList;

        public   event  System.EventHandler firstColor;

        public   event  System.EventHandler<ImageList> lineInitialized;

        public   event  System.EventHandler<ImageList> fontPosition;

        /// <summary>
        /// Subscribed to each snapshottable's UserInput in Add. It forwards the original sender and
        /// args to valuesList subscribers.
        /// </summary>
        private void UserInputHandler(object sender, System.EventArgs args)
        {
            valuesList?.Invoke(sender, args);
        }

        /// <summary>
        /// Raised at the start of each fire frame. DoAllFire raises it once, and DoCrossfadeFire
        /// raises it on every 20 ms loop pass.
        /// </summary>
        private void OnFireFrameStarting()
        {
            firstColor?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Both events receive the same ImageList instance. The flag is always true after an
        /// instant fire. After a crossfade frame it is true only if a SwitchAt path or a
        /// zero-duration fade fired in that frame.
        /// </summary>
        private void OnFireFrameFinished(bool nonPercentageThingsWereFired)
        {
            ImageList e = new ImageList(nonPercentageThingsWereFired);
            lineInitialized?.Invoke(this, e);
            fontPosition?.Invoke(this, e);
        }

        public bool InsertDockingPane
        {
            // True only when called on the snapshot fire thread, for example from code reached
            // through Fire or FireToCrossfade.
            get { return System.Threading.Thread.CurrentThread.ManagedThreadId == m_snapThread.ManagedThreadId; }
        }

        /// <summary>
        /// Applies the filter to every snapshottable in parallel, with at most four at once. It
        /// returns false if RegisterMenu asked for cancellation before the loop ended, and true
        /// otherwise. The read lock is held for the whole loop, so Add blocks until filtering ends.
        /// </summary>
        public bool DisconnectDialog(ISnapshotFilter filter, FilterSetMode mode)
        {
            ApplyFilterWorker worker = new ApplyFilterWorker()
            {
                manager = this
                ,
                filter = filter
                ,
                mode = mode
            };

            bool e = true;

            // The busy flag is set before the cancel flag is cleared, so a RegisterMenu call that
            // arrives from here on waits for this run to finish.
            m_applyFiltering = true;
            m_cancelFiltering = false;

            using (m_snapshottableListRWL.Read())
            {
                ParallelOptions settingsForPackage = new ParallelOptions()
                {
                    MaxDegreeOfParallelism = 4
                };
                // Parallel.ForEach returns only after all started iterations end, so
                // m_cancelFiltering is stable when it is read below.
                Parallel.ForEach(m_snapshottableList, settingsForPackage, worker.Apply);
            }

            if (m_cancelFiltering)
                e = false;

            m_applyFiltering = false;

            return e;

        }

        /// <summary>
        /// Asks any running DisconnectDialog to stop and blocks, polling every 10 ms, until that
        /// run has cleared m_applyFiltering. It returns at once if no filtering is in progress.
        /// </summary>
        public void RegisterMenu()
        {
            m_cancelFiltering = true;
            while (m_applyFiltering)
                System.Threading.Thread.Sleep(10);
        }

        /// <summary>
        /// Queues a fire for the snap thread and returns without waiting. The outcome comes later
        /// through fireCompletes, which receives true if a stop was requested. A null snapshot or a
        /// fire that is already in progress is only traced, and the call is dropped without
        /// invoking fireCompletes.
        /// </summary>
        public void BuildActivator(Snapshot snapToFire, Snapshot snapToInject, FireMode fireMode, CueFireStats 
            stats, Action<bool> fireCompletes, CrossfadeFilter crossfadeFilter = null, ISnapshotFilter changesMergeFilter = null, 
            Snapshot changesSnap = null, System.Threading.ThreadPriority priority = System.Threading.ThreadPriority.Normal)
        {
            // This timestamp is taken before the null check, so it is recorded even for a rejected
            // request.
            stats.FireAsCurrentGetsFire = Environment.TickCount;

            if (snapToFire == null)
            {
                sm_bts.TraceEvent(TraceEventType.Error, 0, "Attempt to fire NULL Snapshot.");
                return;
            }

            lock (m_fireState)
            {
                if (m_fireState.Firing)
                {
                    sm_bts.TraceEvent(TraceEventType.Error, 0, "Asked to fire Snapshot when already firing a Snapshot!");
                    return;
                }

                m_fireState.SnapToFire = snapToFire;
                m_fireState.SnapToInject = snapToInject;
                m_fireState.FireMode = fireMode;
                m_fireState.CrossfadeFilter = crossfadeFilter;
                m_fireState.ChangesSnap = changesSnap;
                m_fireState.ChangesMergeFilter = changesMergeFilter;

                // Firing is set inside the same lock as the parameters, so ClearDialog and
                // PrintAction report the fire as running from this point on. A second
                // BuildActivator is rejected until SnapThread clears the flag.
                m_fireState.Firing = true;
                // Clearing StopRequested here lets an earlier ChangeMethod stop request stay in
                // force until the next fire is queued.
                m_fireState.StopRequested = false;
                m_fireState.Progress = 0.0;
                m_fireState.Stats = stats;
                m_fireState.FireCompletes = fireCompletes;
                m_fireState.Priority = priority;

                // The AutoResetEvent releases the waiting SnapThread once and then resets, so each
                // request wakes the thread for exactly one DoFire.
                m_fireState.WaitForFire.Set();

                stats.FireAsCurrentRequested = Environment.TickCount;
            }
        }

        internal bool ClearDialog()
        {
            lock (m_fireState)
                return m_fireState.Firing;
        }

        /// <summary>
        /// Reports fire progress from 0.0 to 1.0. Only crossfades advance it, and it reads 0.0
        /// whenever no fire is running.
        /// </summary>
        internal double PrintAction()
        {
            lock (m_fireState)
            {
                if (m_fireState.Firing)
                    return m_fireState.Progress;
                return 0.0;
            }
        }

        /// <summary>
        /// Requests a stop and blocks until the snap thread clears Firing, polling every 10 ms.
        /// DoFire and DoCrossfadeFire react at their next StopRequested check. The thread then
        /// still invokes fireCompletes with true before the next poll sees Firing cleared.
        /// </summary>
        public void ChangeMethod()
        {
            bool isInProgress;

            lock (m_fireState)
            {
                m_fireState.StopRequested = true;

                isInProgress = m_fireState.Firing;
            }

            while (isInProgress)
            {
                System.Threading.Thread.Sleep(10);

                lock (m_fireState)
                    isInProgress = m_fireState.Firing;
            }
        }

        /// <summary>
        /// Runs the snapshot's mementos through the edit path while holding m_snapFireLock. It
        /// clears edit mementos, injects the snapshot as edit state, fires those edit mementos, and
        /// clears them again so none stay behind. CopyCommand uses it to apply a copied snapshot.
        /// </summary>
        public void FreeDevice(Snapshot snapshot)
        {
            lock (m_snapFireLock)
            {
                snapshot.AllClearEditMemento();
                snapshot.AllInjectForEdit();
                snapshot.AllFireEditMemento();
                snapshot.AllClearEditMemento();
            }
        }

        /// <summary>
        /// Adding the same object twice puts it in the list twice and subscribes its UserInput
        /// twice, so it is stored, fired and forwarded twice.
        /// </summary>
        public void Add(ISnapshottable snapshottableThing)
        {
            using (m_snapshottableListRWL.Write())
            {
                m_snapshottableList.Add(snapshottableThing);

                // hook up UserInput event to our UserInputHandler
                snapshottableThing.UserInput += UserInputHandler;
            }
        }

        /// <summary>
        /// This is the only store here that uses StoreMode.StoreNewAll. The other store walks,
        /// StoreAutosectionAndFormat, BatchBuildDockingPane, NavigateTeltanex and CopyMethod, use
        /// StoreMode.StoreNew.
        /// </summary>
        public void CloseOutline(Snapshot snapshot, ISnapshotFilter filter)
        {
            using (m_snapshottableListRWL.Read())
            {
                foreach (ISnapshottable snapshottable in m_snapshottableList)
                {
                    snapshottable.StoreInSnapshot(snapshot, StoreMode.StoreNewAll, filter);
                }
            }
        }

        private void StoreAutosectionAndFormat(Snapshot snapshot, ISnapshotFilter filter)
        {
            using (m_snapshottableListRWL.Read())
            {
                foreach (ISnapshottable snapshottable in m_snapshottableList)
                {
                    snapshottable.StoreInSnapshot(snapshot, StoreMode.StoreNew, filter);
                }
            }
        }

        public void BatchBuildDockingPane(Snapshot snapshot, ISnapshotFilter filter)
        {
            using (m_snapshottableListRWL.Read())
            {
                foreach (ISnapshottable snapshottable in m_snapshottableList)
                {
                    snapshottable.StoreInSnapshot(snapshot, StoreMode.StoreNew, filter);
                }
            }
        }

        /// <summary>
        /// Builds a new partial snapshot limited to the given sections of one regularity. A
        /// non-null regular limits it further to that single regular. The filter starts with
        /// everything cleared, so with no sections nothing is enabled in it. Example: regularity R,
        /// regular 3 and sections {S1, S2} enable only (R, 3, S1) and (R, 3, S2).
        /// </summary>
        public Snapshot SaveVector(AssignerRegularity regularity, int? regular, params AutoSection[] sections)
        {
            // The section list is only formatted when Information tracing is on, which avoids
            // building the string on every call.
            if (sm_bts.Switch.ShouldTrace(TraceEventType.Information))
            {
                StringBuilder sectionText = new StringBuilder("[");
                foreach (AutoSection tmpSect in sections)
                    sectionText.Append(tmpSect).Append(" ");
                sectionText.Append("]");

                sm_bts.TraceEvent(TraceEventType.Information, 0, "TakeNewPartialSnapshot: Regularity:{0} Regular{1} AutoSections:{2}", regularity, regular, sectionText);
            }

            Snapshot   snapshot      = new Snapshot();
            PerSceneFilter   filter  = new PerSceneFilter();

            filter.ClearAllToFalse();

            foreach (AutoSection section in sections)
            {
                if (regular != null)
                    filter.SetRegularRegularitySectionStore(regular.Value, regularity, section, true);
                else
                    filter.SetRegularitySectionStore(regularity, section, true);
            }

            StoreAutosectionAndFormat(snapshot, filter);

            if (sm_bts.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                sm_bts.TraceEvent(TraceEventType.Verbose, 0, "TakeNewPartialSnapshot: Mementos in partial snapshot:");
                snapshot.ShowMementos("");
            }

            return snapshot;
        }

        public void NavigateTeltanex(Snapshot snapshot, ISnapshotFilter filter)
        {
            using (m_snapshottableListRWL.Read())
            {
                foreach (ISnapshottable snapshottable in m_snapshottableList)
                {
                    snapshottable.StoreInSnapshot(snapshot, StoreMode.StoreNew, filter);
                }
            }
        }

        public void CopyMethod(Snapshot snapshot, ISnapshotFilter filter)
        {
            using (m_snapshottableListRWL.Read())
            {
                foreach (ISnapshottable snapshottable in m_snapshottableList)
                {
                    snapshottable.StoreInSnapshot(snapshot, StoreMode.StoreNew, filter);
                }
            }
        }

        /// <summary>
        /// Merges changes into target under m_snapFireLock. MergeAbsolute maps to StoreModifyAbs,
        /// and any other MergeType maps to StoreModifyRel. Target is first injected for edit, and
        /// its edit mementos are cleared afterwards so the edit state is not left set.
        /// </summary>
        public void ListEmulator(Snapshot target, Snapshot changes, ISnapshotFilter filter, MergeType mergeType)
        {
            lock (m_snapFireLock)
            {
                target.AllInjectForEdit();
                changes.AllMergeChanges(target, filter,
                    mergeType == MergeType.MergeAbsolute ? StoreMode.StoreModifyAbs : StoreMode.StoreModifyRel);
                target.AllClearEditMemento();
            }
        }

        /// <summary>
        /// Unlike ListEmulator, this merges with StoreMode.StoreNew and takes no lock.
        /// </summary>
        public void BatchBuildMethod(Snapshot target, ISnapshotFilter filter, Snapshot changes)
        {
            changes.AllMergeChanges(target, filter, StoreMode.StoreNew);
        }

        /// <summary>
        /// Asks each snapshottable, in list order, whether it differs from the current snapshot
        /// under the filter. The shared flag is passed by ref, and the walk stops at the first one
        /// that sets it. An empty list returns false.
        /// </summary>
        public bool RebuildVector(ISnapshotFilter filter)
        {
            bool e = false;

            using (m_snapshottableListRWL.Read())
            {
                foreach (ISnapshottable snapshottable in m_snapshottableList)
                {
                    snapshottable.PendingChanges(ref e, filter, PendingChangesMode.FromCurrentSnapshot);

                    if (e)
                        break;
                }
            }

            return e;
        }

        private void SnapThread()
        {
            // Add this thread's name to the thread list if there isn't one already
            ThreadManager.Add((string)null);

            // Each pass handles one fire request. An exception in one fire is reported and the
            // loop keeps serving requests, unless ProcessUtil says unhandled exceptions must end
            // the process.
            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    // Wait for Fire() to signal us;
                    m_fireState.WaitForFire.WaitOne();

                    // Stats and Priority were set by BuildActivator before it signalled the event,
                    // so they are the current request's values here.
                    m_fireState.Stats.SnapThreadGetsFire = Environment.TickCount;
                    Thread.CurrentThread.Priority = m_fireState.Priority;

                    DoFire();

                    Action<bool> fireCompletes;
                    bool stopRequested;

                    // Completion data is read and Firing is cleared under one lock. A ChangeMethod
                    // waiter then sees the end, and a new BuildActivator is accepted from here on.
                    lock (m_fireState)
                    {
                        fireCompletes = m_fireState.FireCompletes;
                        stopRequested = m_fireState.StopRequested;
                        m_fireState.Progress = 0.0;
                        m_fireState.Firing = false;
                        m_fireState.Stats.SnapThreadCompletesFire = Environment.TickCount;
                    }

                    // The callback runs outside the lock after Firing is false, so it can queue
                    // another fire itself without blocking.
                    fireCompletes?.Invoke(stopRequested);
                }
                catch (Exception e)
                {
                    // If DoFire throws, Firing is cleared here so later requests are accepted, but
                    // fireCompletes is not invoked for the failed fire.
                    m_fireState.Firing = false;
                    StatusBar.SendMessage(new ErrorMsgEventArgs("Error firing Cue.", PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long));
                    sm_bts.TraceEvent(TraceEventType.Error, 0, "Exception during Snapshot fire: {0}", e);

                    // Carry on unless asked not to
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
                finally
                {
                    // Runs after every pass, so a raised or lowered priority for one fire never
                    // carries over to the idle wait or the next request.
                    Thread.CurrentThread.Priority = ThreadPriority.Normal;
                }
            }
        }

        private void ClearAllCurrentMementos()
        {
            using (m_snapshottableListRWL.Read())
            {
                foreach (ISnapshottable snapshottable in m_snapshottableList)
                {
                    snapshottable.ClearCurrentMemento();
                }
            }
        }

        /// <summary>
        /// Clears the edit memento of every snapshottable. The current memento, cleared by
        /// ClearAllCurrentMementos, is left alone.
        /// </summary>
        public void DisconnectMenuItem()
        {
            using (m_snapshottableListRWL.Read())
            {
                foreach (ISnapshottable snapshottable in m_snapshottableList)
                {
                    snapshottable.ClearEditMemento();
                }
            }
        }

        /// <summary>
        /// Runs PrepareForFire on every snapshottable in parallel, with at most four at once. It
        /// passes the snap thread's id because the workers run on pool threads whose
        /// ManagedThreadId is different.
        /// </summary>
        private void AllPrepareForFire(int threadId)
        {
            PrepareForFireWorker worker = new PrepareForFireWorker()
            {
                threadId = threadId
            };

            using (m_snapshottableListRWL.Read())
            {
                ParallelOptions settingsForPackage = new ParallelOptions()
                {
                    MaxDegreeOfParallelism = 4
                };
                Parallel.ForEach(m_snapshottableList, settingsForPackage, worker.Prepare);
            }
        }

        /// <summary>
        /// Fires each snapshottable once, in the order they were added, as a single frame. The stop
        /// flag is checked after each one, so a stop leaves the rest unfired. The finally block
        /// raises the frame-finished events even after a stop or an exception.
        /// </summary>
        private void DoAllFire()
        {
            using (m_snapshottableListRWL.Read())
            {
                OnFireFrameStarting();
                try
                {
                    foreach (ISnapshottable iso in m_snapshottableList)
                    {
                        iso.Fire();
                        {
                            lock (m_fireState)
                            {
                                if (m_fireState.StopRequested)
                                    return;
                            }
                        }
                    }
                }
                finally
                {
                    OnFireFrameFinished(true);
                }
            }
        }

        /// <summary>
        /// Runs one fire on the snap thread. It prepares all snapshottables, merges any changes
        /// into a copy of the snapshot, and injects the result. It then fires at once or as a
        /// crossfade and finally resets current mementos. StopRequested is checked between steps,
        /// and an early return skips the later stats timestamps.
        /// </summary>
        private void DoFire()
        {
            sm_bts.TraceEvent(TraceEventType.Information, 0, "############# DO FIRE ###############");

            m_fireState.Stats.ActualFireBegins = Environment.TickCount;

            sm_bts.TraceEvent(TraceEventType.Information, 0, "FireMode is {0}", m_fireState.FireMode);

            Snapshot     snapToFire, snapToUse;
            ISnapshotFilter   filter;
            FireMode    fireMode;
            Snapshot     changesToBeMerged;

            lock (m_fireState)
            {
                if (m_fireState.StopRequested)
                    return;
            }

            m_fireState.Stats.AllPrepStarts = Environment.TickCount;

            sm_bts.TraceEvent(TraceEventType.Information, 0, "ALL PREPARE FOR FIRE");

            // Prepare all the snapshottables for fire
            AllPrepareForFire(Thread.CurrentThread.ManagedThreadId);

            m_fireState.Stats.AllPrepEnds = Environment.TickCount;

            lock (m_fireState)
            {
                if (m_fireState.StopRequested)
                    return;
                snapToFire = m_fireState.SnapToFire;
            }

            // Without changes to merge, the master snapshot itself is injected and fired.
            snapToUse = snapToFire;

            m_fireState.Stats.MergeChangeStarts = Environment.TickCount;

            changesToBeMerged = null;
            filter = null;

            lock (m_fireState)
            {
                if (m_fireState.ChangesSnap != null)
                {
                    changesToBeMerged = m_fireState.ChangesSnap;
                    filter = m_fireState.ChangesMergeFilter;
                }
            }

            // Reconcile with any changes if required
            if (changesToBeMerged != null)
            {
                sm_bts.TraceEvent(TraceEventType.Information, 0, "MERGE CHANGES");

                // Problem with just merging changes straight into this snapshot, it's a
                // master snapshot and may have existing data embedded in it from a previous
                // operation, we need to clone it, apply the changes as things don't seem to 
                // reset fully upon reinitialisation (in the merge sense)
                snapToUse = (Snapshot)snapToFire.Clone();
                // The roll-up is applied only to the clone, so the master snapshot in
                // FireState.SnapToFire is left unchanged by the merge.
                snapToUse.RollUp(changesToBeMerged, filter, null, false, true);
            }

            m_fireState.Stats.MergeChangeEnds = Environment.TickCount;

            if (sm_bts.Switch.ShouldTrace(TraceEventType.Information))
            {
                sm_bts.TraceEvent(TraceEventType.Information, 0, "SNAP LOOKS LIKE THIS:");
                snapToUse.ShowMementos("    ");
                sm_bts.TraceEvent(TraceEventType.Information, 0, "SNAP LOOKS LIKE THIS END:");
            }

            m_fireState.Stats.InjectStarts = Environment.TickCount;

            sm_bts.TraceEvent(TraceEventType.Information, 0, "INJECT INCOMING");

            // Loads snapToUse, either the merged clone or the master, into the snapshottables as
            // incoming data. DoAllFire and DoCrossfadeFire then fire that data.
            snapToUse.AllInjectIncoming();

            m_fireState.Stats.InjectEnds = Environment.TickCount;

            lock (m_fireState)
            {
                if (m_fireState.StopRequested)
                    return;
            }

            lock (m_fireState)
            {
                if (m_fireState.StopRequested)
                    return;
                fireMode = m_fireState.FireMode;
            }

            m_fireState.Stats.FireWorkStarts = Environment.TickCount;

            // Every FireMode other than InstantFire takes the crossfade path, which reads
            // FireState.CrossfadeFilter.
            if (fireMode == FireMode.InstantFire)
            {
                sm_bts.TraceEvent(TraceEventType.Information, 0, "ALL FIRE");
                DoAllFire();
            }
            else
            {
                sm_bts.TraceEvent(TraceEventType.Information, 0, "CROSSFADE FIRE");
                DoCrossfadeFire();
            }

            m_fireState.Stats.FireWorkEnds = Environment.TickCount;

            m_fireState.Stats.AllClearAndSetStarts = Environment.TickCount;

            Snapshot        incomingSnap = null;

            lock (m_fireState)
            {
                if (m_fireState.StopRequested)
                    return;
                incomingSnap = m_fireState.SnapToInject;
            }

            // Now set the automation and changes to the current memento
            if (changesToBeMerged != null || incomingSnap != null)
            {
                sm_bts.TraceEvent(TraceEventType.Information, 0, "CLEAR FOR MERGED SNAP");
                // Because some don't get overwritten (in particular the nudgables) need to clear the current/edit assuming ListMemory restores this!
                snapToUse.AllClearSnapshottablesCurrentMemento();

                lock (m_fireState)
                {
                    if (m_fireState.StopRequested)
                        return;
                }

                if (incomingSnap != null)
                {
                    sm_bts.TraceEvent(TraceEventType.Information, 0, "ALL SET FOR SNAP TO INJECT");
                    incomingSnap.AllSetCurrentMemento();
                }
                else
                {
                    sm_bts.TraceEvent(TraceEventType.Information, 0, "ALL SET FOR SNAP TO FIRE");
                    snapToFire.AllSetCurrentMemento();
                }
            }

            m_fireState.Stats.AllClearAndSetEnds = Environment.TickCount;

            m_fireState.Stats.ActualFireEnds = Environment.TickCount;

            sm_bts.TraceEvent(TraceEventType.Information, 0, "############# DO FIRE COMPLETE ###############");
        }

        /// <summary>
        /// Each snapshottable adds its own entries to the collection, which is later fired by
        /// regularity, regular, section and TransitionStyle.
        /// </summary>
        private void FillCrossfadeCollection(SnapshotCrossfadeCollection collection)
        {
            using (m_snapshottableListRWL.Read())
            {
                foreach (ISnapshottable iso in m_snapshottableList)
                {
                    iso.FireToCrossfade(collection, null);
                }
            }
        }

        /// <summary>
        /// Fires the crossfade collection in frames of about 20 ms until the filter's maximum
        /// crossfade time has passed. SwitchAt entries fire at 0.0 once their switch time is
        /// reached. PercentageFade entries fire at the share of their duration that has elapsed
        /// since their start time. Progress is updated after each frame.
        /// </summary>
        private void DoCrossfadeFire()
        {
            sm_bts.TraceEvent(TraceEventType.Information, 0, "Crossfade fire!");

            // All elapsed times are measured from this tick, taken before the collection is
            // filled, so the time spent filling counts toward every path's start and switch times.
            ulong tickCount = EnvironmentEx.TickCount64;

            lock (m_fireState)
                m_fireState.Progress = 0;

            SnapshotCrossfadeCollection   collection = new SnapshotCrossfadeCollection();

            // Collect all of the ISnapshottables into the crossfade collection.
            FillCrossfadeCollection(collection);

            // Check StopRequested now all the iso's have been added to the collection
            lock (m_fireState)
            {
                if (m_fireState.StopRequested)
                    return;
            }

            // Get the filter
            uint  turfToClear;
            CrossfadeFilter cff;
            lock (m_fireState)
            {
                cff = m_fireState.CrossfadeFilter;
                // Example: a maximum of 2000 ms gives a crossfade of about 2000 ms, plus the first
                // frame that starts after it.
                turfToClear = (uint)cff.GetMaxCrossfadeTimeMilliseconds();
                sm_bts.TraceEvent(TraceEventType.Information, 0, "Max time is {0}", turfToClear);
            }

            lock (m_fireState)
            {
                if (m_fireState.StopRequested)
                    return;
            }

            // Fire path by path, timing all the indivdual fires to ensure that
            // they come in at the right time.
            ulong latencyStart = EnvironmentEx.TickCount64;

            AssignerRegularity[] everything = collection.AllStoredRegularities();
            while (true)
            {
                // Find the indexes we'll use
                ulong   thisFrameStart = EnvironmentEx.TickCount64;
                int     timeElapsed = (int)(thisFrameStart - tickCount);

                bool    havePercentageThatIsNot0to100Percent = false;

                OnFireFrameStarting();
                try
                {

                    foreach (AssignerRegularity regularity in everything)
                    {
                        foreach (AutoSection section in Enum.GetValues(typeof(AutoSection)))
                        {
                            // Iterate through regulars
                            for (int regular = AssignerRegularityHelper.Min(regularity); regular <= (AssignerRegularityHelper.Max(regularity) < int.MaxValue ? AssignerRegularityHelper.Max(regularity) : 0); regular++)
                            {
                                if (collection.NumSnapShottables(regularity, regular, section, TransitionStyle.SwitchAt) > 0)
                                {
                                    // Example: switchAt 500 with timeElapsed 520 fires these
                                    // entries at 0.0 this frame. With timeElapsed 480 they wait
                                    // for a later frame.
                                    int switchAtMsec = cff.GetSwitchAtMilliseconds(regularity, regular, section);
                                    // Fire immediately because switchover has happened!
                                    if (switchAtMsec <= timeElapsed)
                                    {
                                        collection.FireAll(regularity, regular, section, TransitionStyle.SwitchAt, 0.0);

                                        havePercentageThatIsNot0to100Percent = true;
                                    }
                                }

                                // Check that this path has some to fire
                                if (collection.NumSnapShottables(regularity, regular, section, TransitionStyle.PercentageFade) > 0)
                                {
                                    // How long should it take?
                                    int   startTime = cff.GetStartTimeMilliseconds(regularity, regular, section);
                                    int   duration = cff.GetDurationMilliseconds(regularity, regular, section);

                                    // Check start time for nudgables
                                    if (startTime <= timeElapsed)
                                    {
                                        // Transitioning...
                                        double  percentage = 1.0;

                                        if (duration > 0)
                                        {
                                            // Example: startTime 100, duration 400 and timeElapsed
                                            // 300 give (300 - 100) / 400 = 0.5. At timeElapsed 700
                                            // the value 1.5 is capped to 1.0.
                                            percentage = (double)(timeElapsed - startTime) / duration;
                                            if (percentage > 1.0)
                                                percentage = 1.0;
                                        }
                                        else // zero length transition so is immediate.
                                        {
                                            // With zero or negative duration the percentage stays
                                            // 1.0, so the path jumps to its end value as soon as
                                            // its start time is reached.
                                            havePercentageThatIsNot0to100Percent = true;
                                        }

                                        // Fire the path at the new percentage
                                        collection.FireAll(regularity, regular, section, TransitionStyle.PercentageFade, percentage);
                                    }
                                    // else, still awaiting start time for this path(nudgable)
                                }

                                // Checked after every regular, so a stop request takes effect
                                // within one path rather than at the end of the frame.
                                lock (m_fireState)
                                {
                                    // Check StopRequested
                                    if (m_fireState.StopRequested)
                                        return;
                                }
                            }
                        }// for section
                    }// for regularity
                    lock (m_fireState)
                    {
                        // Check StopRequested
                        if (m_fireState.StopRequested)
                            return;
                    }
                }
                finally
                {
                    // Raised even when a stop request returns from inside the loop, so each
                    // firstColor frame start is matched by a finished event.
                    OnFireFrameFinished(havePercentageThatIsNot0to100Percent);
                }

                // Update the progress bar.
                if (turfToClear > 0)
                {
                    lock (m_fireState)
                    {
                        m_fireState.Progress = (double)(EnvironmentEx.TickCount64 - tickCount) / turfToClear;
                        if (m_fireState.Progress > 1.0)
                            m_fireState.Progress = 1.0;
                    }
                }

                // Leave?
                if (thisFrameStart > tickCount + turfToClear)
                {
                    // Done
                    break;
                }

                // Stagger until 20mS has passed since start of frame
                // Ie, if it took 5mS (due to loading) then sleep 15mS,
                // if it took 20mS, then sleep 0, and if it took 30mS,
                // then don't sleep at all, possibly worth making a note.
                int     frameTime = (int)(EnvironmentEx.TickCount64 - thisFrameStart);
                int     frameLeft = 20 - frameTime;
                if (frameLeft > 0)
                {
                    // frameLeft is never more than 20 here, so Math.Min does not change the value.
                    Thread.Sleep(Math.Min(frameLeft, 20));   // Sleep 20mS or frame time remaining.
                }
                else
                {
                    // More than one frame has been taken over this iteration
                    sm_bts.TraceEvent(TraceEventType.Warning, 0, "DoCrossfadeFire: mS of frame left was {0}", frameLeft);
                }
            }// while true

            // Done
            ulong   endTick = EnvironmentEx.TickCount64;
            // Measured from the first frame's start, so it excludes the setup time before the
            // loop.
            int     actualGlideTime = (int)(endTick - latencyStart);

            sm_bts.TraceEvent(TraceEventType.Information, 0, "DoCrossfadeFire: Desired glide time was {0} latency was {1} actual glide time was {2} total time was {3}", turfToClear, latencyStart - tickCount, actualGlideTime, endTick - tickCount);

            // At this point there should be nothing left in the stream...
            if (collection.NumSnapshottables() > 0)
            {
                sm_bts.TraceEvent(TraceEventType.Error, 0, "DoCrossfadeFire: ISnapshottables left in crossfade collection after crossfade fire!");
                collection.Show();
            }
        }

        /// Register the diagnostic commands (done by the constructor)
        private void RegisterCommands()
        {
            // The Copy and Show commands live under a SNAP level beneath the shared AUTO level,
            // which is created if it does not exist yet.
            CmdLevel    snapLevel = new CmdLevel("SNAP", "Snapshot manager diagnositcs.");
            Singleton<Interp>.Instance.FindOrAddLevel("AUTO").AddCmd(snapLevel);

            snapLevel.AddCmd(new Cmd("Copy", "Copy from one path to another", CopyCommand,
                new MandatoryArgument("regularity", "Regularity to copy from")
                , new MandatoryArgument("regular", "Regular to copy from")
                , new MandatoryArgument("section", "AutoSection to copy from")
                , new MandatoryArgument("destRegular", "Destination regular")
                , new OptionalArgument("destRegularity", "Destination regularity")
                , new SwitchArgument('f', "format", "Copy path format too")
                , new SwitchArgument('a', "all", "Copy all sections (bar format)")
                ));

            snapLevel.AddCmd(new Cmd("Show", "Show all ISnapshottable things", ShowCommand));
        }

        /// <summary>
        /// Prints every registered snapshottable through its ToString while holding the read lock.
        /// </summary>
        private void ShowCommand()
        {
            using (m_snapshottableListRWL.Read())
            {
                foreach (ISnapshottable iso in m_snapshottableList)
                {
                    System.Console.WriteLine("{0}", iso);
                }
            }
        }

        /// <summary>
        /// Copies one path's data to another regular, and optionally another regularity. It takes a
        /// partial snapshot of the source sections, points its mementos at the destination, prints
        /// them and applies them through FreeDevice. Without destRegularity the source regularity
        /// is reused.
        /// </summary>
        private void CopyCommand(UserArgumentValues args)
        {
            // Get the regularity
            args.GetEnumValueForArgument<AssignerRegularity>("regularity", out AssignerRegularity regularity);

            // Get the regular
            args.GetInt32ValueForArgument("regular", out int   regular);

            // Get the section
            args.GetEnumValueForArgument<AutoSection>("section", out AutoSection section);

            // Get the destination regular
            args.GetInt32ValueForArgument("destRegular", out int   destRegular);

            // Get the destination regularity
            AssignerRegularity  destRegularity = regularity;
            if (args.ArgumentIsPresent("destRegularity"))
                args.GetEnumValueForArgument<AssignerRegularity>("destRegularity", out destRegularity);

            System.Console.WriteLine("Copy from \"{0}\" {1} -> \"{2}\" {3}", regularity, regular, destRegularity, destRegular);

            // Array of sections
            AutoSection[]  sections = new AutoSection[Enum.GetNames(typeof(AutoSection)).Length];

            if (args.ArgumentIsPresent("all"))
            {
                System.Console.WriteLine("    Copying all sections");

                // Any format?
                if (args.ArgumentIsPresent("format"))
                {
                    System.Console.WriteLine("    Copying format");
                    // Slot 0 is kept for Format. The loop below fills from slot 1 upward, so it
                    // never overwrites it.
                    sections[0] = AutoSection.Format;
                }

                // Add every section bar format
                Array   allSections = Enum.GetValues(typeof(AutoSection));
                int counter = 0;
                foreach (AutoSection eachSection in allSections)
                {
                    if (eachSection != AutoSection.Format)
                        sections[++counter] = eachSection;
                }
            }
            else
            {
                System.Console.WriteLine("    Copying section {0}", section);
                sections[0] = section;

                // Any format?
                if (args.ArgumentIsPresent("format"))
                {
                    System.Console.WriteLine("    Copying format");
                    // In the single-section case the chosen section is in slot 0 and Format goes
                    // in slot 1.
                    sections[1] = AutoSection.Format;
                }
            }

            // The parsed regular is always passed, so SaveVector filters by regular as well as
            // regularity.
            Snapshot   source = SaveVector(regularity, regular, sections);
            source.AllReconnectToThis(destRegular, destRegularity, true);

            System.Console.WriteLine("Snapshot contains {0} mementos:", source.NumMementos);
            source.ShowMementos("");

            // FreeDevice fires the copied mementos through the edit path, which writes them to the
            // destination.
            FreeDevice(source);
        }

        #endregion events

        #region Private Types

        /// <summary>
        /// Holds one fire request and its live status. It is shared between BuildActivator, the
        /// query and stop methods and the snap thread, and it is also the lock object for that
        /// sharing.
        /// </summary>
        private class FireState
        {
            private Snapshot        m_snapToInject;
            private Snapshot        m_snapToFire;
            private FireMode        m_fireMode;
            private Snapshot        m_changesSnap;
            private ISnapshotFilter m_changesMergeFilter;
            private CrossfadeFilter m_crossfadeFilter;
            private bool            m_stopRequested;
            private readonly AutoResetEvent m_waitForFire;
            private bool            m_firing;
            private double          m_progress;
            private CueFireStats   m_stats;
            private Action<bool>    m_fireCompletes;
            private ThreadPriority  m_priority;

            #region Constructor

            public FireState()
            {
                // Starts unsignalled, so SnapThread blocks on WaitOne until the first
                // BuildActivator call.
                m_waitForFire = new AutoResetEvent(false);
            }

            #endregion Constructor

            #region Properties

            public Snapshot SnapToInject
            {
                get { return m_snapToInject; }
                set { m_snapToInject = value; }
            }

            public Snapshot SnapToFire
            {
                get { return m_snapToFire; }
                set { m_snapToFire = value; }
            }

            public FireMode FireMode
            {
                get { return m_fireMode; }
                set { m_fireMode = value; }
            }

            public Snapshot ChangesSnap
            {
                get { return m_changesSnap; }
                set { m_changesSnap = value; }
            }

            public ISnapshotFilter ChangesMergeFilter
            {
                get { return m_changesMergeFilter; }
                set { m_changesMergeFilter = value; }
            }

            public CrossfadeFilter CrossfadeFilter
            {
                get { return m_crossfadeFilter; }
                set { m_crossfadeFilter = value; }
            }

            public bool StopRequested
            {
                get { return m_stopRequested; }
                set { m_stopRequested = value; }
            }

            public AutoResetEvent WaitForFire
            {
                get { return m_waitForFire; }
            }

            public bool Firing
            {
                get { return m_firing; }
                set { m_firing = value; }
            }

            public double Progress
            {
                get { return m_progress; }
                set { m_progress = value; }
            }

            public CueFireStats Stats
            {
                get { return m_stats; }
                set { m_stats = value; }
            }

            public Action<bool> FireCompletes
            {
                get { return m_fireCompletes; }
                set { m_fireCompletes = value; }
            }

            public ThreadPriority Priority
            {
                get { return m_priority; }
                set { m_priority = value; }
            }

            #endregion Properties
        }

        #endregion Private Types

        #region Public Event Types

        /// <summary>
        /// Event data for lineInitialized and fontPosition. It carries the flag that
        /// OnFireFrameFinished received for the frame.
        /// </summary>
        public class ImageList : EventArgs
        {
            private readonly bool m_nonPercentageThingsWereFired;

            public ImageList(bool nonPercentageThingsWereFired)
            {
                this.m_nonPercentageThingsWereFired = nonPercentageThingsWereFired;
            }

            public bool NonPercentageThingsWereFired
            {
                get { return m_nonPercentageThingsWereFired; }
            }
        }

        #endregion Public Event Types

        #region Private Workers

        /// <summary>
        /// Carries the filter parameters into Parallel.ForEach, whose Apply delegate receives only
        /// the item and the loop state.
        /// </summary>
        private sealed class ApplyFilterWorker
        {
            public MenuItemType manager;
            public ISnapshotFilter filter;
            public FilterSetMode mode;

            internal void Apply(ISnapshottable snapshottable, ParallelLoopState loopState)
            {
                // Stop keeps Parallel.ForEach from starting further items once RegisterMenu has
                // set the cancel flag.
                if (this.manager.m_cancelFiltering)
                    loopState.Stop();

                try
                {
                    // Each pool thread gets a debug name while it works, and the finally block
                    // clears it even if SetFilter throws.
                    ThreadManager.AddAndSetDebugName("Parallel Apply Filter");
                    snapshottable.SetFilter(this.filter, mode, null);
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }
        }

        /// <summary>
        /// Carries the snap thread's id into Parallel.ForEach, because Prepare runs on pool threads
        /// with their own ids.
        /// </summary>
        private sealed class PrepareForFireWorker
        {
            public int threadId;

            internal void Prepare(ISnapshottable snapshottable)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("Parallel AllPrepareForFire");
                    snapshottable.PrepareForFire(this.threadId);
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }
        }

        #endregion Private Workers
    }
}
