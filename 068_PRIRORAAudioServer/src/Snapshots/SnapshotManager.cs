/*
 * Records the state of registered snapshottable objects into snapshots and plays snapshots back to
 * them on one dedicated background thread. Store, filter and query calls walk the registered list
 * under a reader-writer lock; registration takes the write side. FireAsCurrentSnapshot copies a
 * request into the shared FireThreadControl and signals its event. The fire thread then prepares
 * every object, merges any changes snapshot into a clone, injects it, fires it either all at once
 * or as a timed crossfade, and finally sets current mementos. Callers poll Firing, Progress and
 * StopFiring through the same lock, and a second request while one is firing is rejected with an
 * error trace.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.Snapshots;
using PRIRORA.AudioServer.Common.SnapshotManagerArgs;
using PRIRORA.AudioServer.CueAutomation;

using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;

using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Snapshots
{
    /// <summary>
    /// Only one instance is meant to exist; the constructor starts the fire thread, so creating an
    /// instance also creates a thread.
    /// </summary>
    public sealed class SnapshotManager : Singleton<SnapshotManager>, ISnapshotManager, IDisposable
    {
        /// <summary>
        /// Trace source shared by all instances; several methods check its switch first so that
        /// costly log text is only built when that level is enabled.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(SnapshotManager));

        /// <summary>
        /// Set by StopApplyFilter and read by the ApplyFilter workers between items; ApplyFilter
        /// clears it at the start of each call.
        /// </summary>
        private bool m_stopApplyingFilter;

        /// <summary>
        /// True for the whole run of ApplyFilter; StopApplyFilter spins on it to wait until the
        /// filter pass has ended.
        /// </summary>
        private bool m_applyingFilter;
        public event EventHandler UserInput;

        /// <summary>
        /// Background thread that runs SnapshotThread; OnSnapshotRecallThread compares against its
        /// managed id.
        /// </summary>
        private readonly Thread m_snapshotRecallThread;
        public event EventHandler SnapshotFirePassBeginning;
        public event EventHandler<SnapshotFirePassCompleteEventArgs> SnapshotFirePassCompletePreEvent;
        public event EventHandler<SnapshotFirePassCompleteEventArgs> SnapshotFirePassComplete;

        // non-static (singleton)
        private readonly List<ISnapshottable> m_snapshottableThings = new List<ISnapshottable>();
        /// <summary>
        /// Readers are the store, fire and filter passes; only Add takes the write side, so a
        /// registration waits for any pass in progress.
        /// </summary>
        private readonly ReaderWriterLockSlim m_snapshottableLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Serialises the inject, fire or merge, then clear sequences on edit mementos so two
        /// callers cannot mix their edit state.
        /// </summary>
        private readonly object m_editMementoLock = new object();

        /// <summary>
        /// Request and status block shared between callers and the fire thread; code locks on this
        /// object itself when reading or writing it.
        /// </summary>
        private readonly FireThreadControl m_fireThreadControl = new FireThreadControl();

        /// <summary>
        /// Field initialisers run before this body, so the control block and its event exist before
        /// the thread below starts waiting on them.
        /// </summary>
        public SnapshotManager()
        {
            AddDiagnostics();

            // A background thread does not keep the process alive, so shutdown is not blocked by
            // it waiting for a fire request.
            m_snapshotRecallThread = new Thread(SnapshotThread){ IsBackground = true, Name="Snapshot Fire"};
            ThreadManager.Add(m_snapshotRecallThread);
            m_snapshotRecallThread.Start();

            // Registration comes last, after the diagnostics and the fire thread are set up.
            SnapshotManagerHolder.RegisterSnapshotManager(this);
        }

        private void OnUserInput(object sender, EventArgs e)
        {
            UserInput?.Invoke(sender, e);
        }

        private void OnSnapshotFirePassBeginning()
        {
            SnapshotFirePassBeginning?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The flag tells listeners whether the pass fired anything that is not a partial crossfade
        /// step; AllFire always passes true.
        /// </summary>
        private void OnSnapshotFirePassComplete(bool nonPercentageThingsWereFired)
        {
            SnapshotFirePassCompleteEventArgs args = new SnapshotFirePassCompleteEventArgs(nonPercentageThingsWereFired);

            // The pre-event handlers run before the main handlers, with the same args object, so
            // they see the pass first.
            SnapshotFirePassCompletePreEvent?.Invoke(this, args);
            SnapshotFirePassComplete?.Invoke(this, args);
        }

        /// <summary>
        /// Lets snapshottable code check whether it is being called from inside a fire pass.
        /// </summary>
        public bool OnSnapshotRecallThread => Thread.CurrentThread.ManagedThreadId == m_snapshotRecallThread.ManagedThreadId;

        /// <summary>
        /// Returns false when StopApplyFilter was called during the run, even if every object had
        /// already received the filter.
        /// </summary>
        public bool ApplyFilter(ISnapshotFilter filter, FilterSetMode setMode)
        {
            var success = true;
            m_applyingFilter = true;
            m_stopApplyingFilter = false;

            // The read lock keeps Add from changing the list while the parallel loop enumerates
            // it.
            using (var _ = m_snapshottableLock.Read())
            {
                // Up to four objects are handled at once, so SetFilter must tolerate being called
                // on different objects from different threads concurrently.
                Parallel.ForEach(m_snapshottableThings, new ParallelOptions{MaxDegreeOfParallelism = 4}, (snapshottable, state) =>
                {
                    // state.Stop only keeps new iterations from starting; the object already taken
                    // by this worker still gets SetFilter below.
                    if(m_stopApplyingFilter)
                    {
                        state.Stop();
                    }

                    try
                    {
                        // Each pool thread is named for debugging and the name is cleared in the
                        // finally block, since pool threads are reused by other work.
                        ThreadManager.AddAndSetDebugName("Parallel Apply Filter");

                        snapshottable.SetFilter(filter, setMode);
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }

            // Checked after the loop has fully finished, so the result reflects a stop request
            // made at any point during the run.
            if(m_stopApplyingFilter)
            {
                success = false;
            }

            m_applyingFilter = false;

            return success;
        }

        /// <summary>
        /// Blocks the caller, polling every 10 ms, until ApplyFilter has returned from its loop; it
        /// returns at once if no filter is being applied.
        /// </summary>
        public void StopApplyFilter()
        {
            m_stopApplyingFilter = true;

            while(m_applyingFilter)
            {
                Thread.Sleep(10);
            }
        }
        /// <summary>
        /// Only queues the request and returns at once; the actual fire runs on the snapshot
        /// thread, and fireSnapshotCompletes is called from that thread with true when the fire was
        /// stopped.
        /// </summary>
        public void FireAsCurrentSnapshot(Snapshot snapToFire, Snapshot snapToInject, FireMode fireMode, CueFireStats stats, Action<bool> fireSnapshotCompletes, CrossfadeFilter crossfadeFilter = null, ISnapshotFilter changesMergeFilter = null, Snapshot changesSnap = null, ThreadPriority priority = ThreadPriority.Normal)
        {
            // Timing marks in stats are Environment.TickCount values taken at each stage, so stage
            // durations are differences between them.
            stats.FireAsCurrentGetsFire = Environment.TickCount;

            // A null snapshot is rejected before the lock, leaving any fire in progress untouched.
            if (snapToFire == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Attempt to fire NULL Snapshot.");
                return;
            }

            lock (m_fireThreadControl)
            {
                // Only one fire runs at a time; a request that arrives while firing is dropped
                // rather than queued, and its callback is never invoked.
                if (m_fireThreadControl.Firing)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Asked to fire Snapshot when already firing a Snapshot!");
                    return;
                }

                // All request fields are written under the lock before the event is set, so the
                // fire thread reads a complete request.
                m_fireThreadControl.SnapToFire = snapToFire;
                m_fireThreadControl.SnapToInject = snapToInject;
                m_fireThreadControl.FireMode = fireMode;
                m_fireThreadControl.CrossfadeFilter = crossfadeFilter;
                m_fireThreadControl.ChangesSnap = changesSnap;
                m_fireThreadControl.ChangesMergeFilter = changesMergeFilter;

                // Firing is set here, not on the fire thread, so a second request made right after
                // this one is already rejected.
                m_fireThreadControl.Firing = true;
                m_fireThreadControl.StopRequested = false;
                m_fireThreadControl.Progress = 0;
                m_fireThreadControl.Stats = stats;
                m_fireThreadControl.FireCompletes = fireSnapshotCompletes;
                m_fireThreadControl.Priority = priority;
                // The auto-reset event releases the waiting fire thread exactly once and then
                // resets itself.
                m_fireThreadControl.WaitForFire.Set();

                stats.FireAsCurrentRequested = Environment.TickCount;
            }
        }

        /// <summary>
        /// Locked read so callers see the value most recently written by the fire thread.
        /// </summary>
        internal bool Firing()
        {
            lock (m_fireThreadControl)
            {
                return m_fireThreadControl.Firing;
            }
        }
        /// <summary>
        /// Reports 0.0 when idle, so a finished fire does not leave a stale progress value; during
        /// a crossfade it runs from 0.0 to 1.0.
        /// </summary>
        internal double Progress()
        {
            lock (m_fireThreadControl)
            {
                return m_fireThreadControl.Firing ? m_fireThreadControl.Progress : 0.0;
            }
        }
        /// <summary>
        /// Sets the stop flag and then blocks, polling every 10 ms, until the fire thread clears
        /// Firing. The lock is released while sleeping so the fire thread can take it to check the
        /// flag and finish.
        /// </summary>
        public void StopFiring()
        {
            bool stillFiring;
            lock (m_fireThreadControl)
            {
                m_fireThreadControl.StopRequested = true;
                stillFiring = m_fireThreadControl.Firing;
            }
            // Returns at once when nothing is firing; the stop flag then has no effect because the
            // next request resets it.
            while(stillFiring)
            {
                Thread.Sleep(10);
                lock (m_fireThreadControl)
                {
                    stillFiring = m_fireThreadControl.Firing;
                }
            }
        }

        /// <summary>
        /// Applies a snapshot through edit mementos rather than through the fire thread, so it runs
        /// on the caller's thread and does not touch Firing or Progress.
        /// </summary>
        public void FirePartialSnapshot(Snapshot snap, ISnapshotFilter recallFilter = null)
        {
            lock (m_editMementoLock)
            {
                // Clearing first keeps edit mementos left over from an earlier edit from being
                // fired along with this snapshot.
                snap.AllClearEditMemento();

                snap.AllInjectForEdit();
                snap.AllFireEditMemento(recallFilter);

                // Clearing again afterwards leaves no edit mementos behind for the next edit
                // sequence.
                snap.AllClearEditMemento();
            }
        }
        /// <summary>
        /// The object also gets its UserInput forwarded to this manager's UserInput event; there is
        /// no removal path here, so objects stay registered for the life of the manager.
        /// </summary>
        public void Add(ISnapshottable snapshottableThing)
        {
            using (var _ = m_snapshottableLock.Write())
            {
                m_snapshottableThings.Add(snapshottableThing);
                // Subscribing inside the write lock means the object is never in the list without
                // its input being forwarded.
                snapshottableThing.UserInput += OnUserInput;
            }
        }

        /// <summary>
        /// The store methods below differ only in the StoreMode passed, which tells each object
        /// which kind of state to write into the snapshot.
        /// </summary>
        public void TakeNewCurrentSnapshot(Snapshot newCurrentSnapshot, ISnapshotFilter filter)
        {
            using (var _ = m_snapshottableLock.Read())
            {
                foreach (ISnapshottable snapshottableThing in m_snapshottableThings)
                {
                    snapshottableThing.StoreInSnapshot(newCurrentSnapshot, StoreMode.Current, filter);
                }
            }
        }

        /// <summary>
        /// Uses StoreMode.All; TakeNewPartialSnapshot relies on this to capture everything the
        /// filter allows.
        /// </summary>
        private void TakeNewAllSnapshot(Snapshot newSnapshot, ISnapshotFilter filter)
        {
            using (var _ = m_snapshottableLock.Read())
            {
                foreach (ISnapshottable snapshottableThing in m_snapshottableThings)
                {
                    snapshottableThing.StoreInSnapshot(newSnapshot, StoreMode.All, filter);
                }
            }
        }

        /// <summary>
        /// Each registered object writes its own mementos, filtered by filter, into newSnapshot in
        /// list order.
        /// </summary>
        public void TakeNewSnapshot(Snapshot newSnapshot, ISnapshotFilter filter)
        {
            using (var _ = m_snapshottableLock.Read())
            {
                foreach (ISnapshottable snapshottableThing in m_snapshottableThings)
                {
                    snapshottableThing.StoreInSnapshot(newSnapshot, StoreMode.Normal, filter);
                }
            }
        }

        /// <summary>
        /// Builds a snapshot of just the given regularity, regular and sections. Example:
        /// regularity R, regular 3 and sections A and B give a filter for exactly those paths, and
        /// only matching state is stored.
        /// </summary>
        public Snapshot TakeNewPartialSnapshot(AssignerRegularity regularity, int? regular, params AutoSection[] sections)
        {
            // The section list is built only when Information tracing is on; for sections A and B
            // it reads "[A B ]".
            if (s_trace.Switch.ShouldTrace(TraceEventType.Information)) // not really a lot of temporal cohesion with this information, but it is easily found in logs.
            {
                var snapDescr = new StringBuilder("[");
                foreach(var section in sections)
                {
                    snapDescr.Append($"{section} ");
                }
                snapDescr.Append("]");
                s_trace.TraceEvent(TraceEventType.Information, 0, $"TakeNewPartialSnapshot: Regularity:{regularity} Regular{regular} AutoSections:{snapDescr}");
            }

            var newSnapshot = new Snapshot();

            // The set mode passed is irrelevant for storing, as the trailing comment says; the
            // filter only chooses which paths are captured.
            var filter = PerSceneFilter.ConfigureNew(regularity, regular, sections, FilterSetMode.Replace); // doesn't use set mode, doesn't matter

            // Storing into a fresh snapshot means the result holds nothing but what this filter
            // selected.
            TakeNewAllSnapshot(newSnapshot, filter);

            // Listing every memento can be long, so it is limited to Verbose tracing.
            if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose)) // not really a lot of temporal cohesion with this information, but it is easily found in logs.
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "TakeNewPartialSnapshot: Mementos in partial snapshot:");
                newSnapshot.ShowMementos(String.Empty);
            }

            return newSnapshot;
        }

        /// <summary>
        /// Same walk as TakeNewSnapshot but with StoreMode.Saved, writing the stored form of each
        /// object's state into an existing snapshot.
        /// </summary>
        public void StoreSnapshot(Snapshot snapToStore, ISnapshotFilter filter)
        {
            using (var _ = m_snapshottableLock.Read())
            {
                foreach (ISnapshottable snapshottableThing in m_snapshottableThings)
                {
                    snapshottableThing.StoreInSnapshot(snapToStore, StoreMode.Saved, filter);
                }
            }
        }

        /// <summary>
        /// StoreMode.Changes asks each object to write its changes into changesSnap, which DoFire
        /// can later merge into a snapshot being fired.
        /// </summary>
        public void StoreChangesSnapshot(Snapshot changesSnap, ISnapshotFilter filter)
        {
            using(var _ = m_snapshottableLock.Read())
            {
                foreach(var snapshottableThing in m_snapshottableThings)
                {
                    snapshottableThing.StoreInSnapshot(changesSnap, StoreMode.Changes, filter);
                }
            }
        }

        /// <summary>
        /// Runs under the edit memento lock so the inject, merge, clear sequence on mergeIntoSnap
        /// is not interleaved with FirePartialSnapshot or another merge.
        /// </summary>
        public void MergeChangesWithSnapshot(Snapshot mergeIntoSnap, Snapshot changesToMergeSnap, ISnapshotFilter filter, MergeType mergeType)
        {
            lock (m_editMementoLock)
            {
                // The target is injected for edit first so the merge below has edit mementos to
                // write into.
                mergeIntoSnap.AllInjectForEdit();

                // BlockingControls maps to StoreMode.BlockingCurrent; every other merge type maps
                // to StoreMode.FreewheelingCurrent.
                changesToMergeSnap.AllMergeChanges(mergeIntoSnap, filter, mergeType == MergeType.BlockingControls ? StoreMode.BlockingCurrent : StoreMode.FreewheelingCurrent);

                // Edit mementos are cleared afterwards so they do not carry into the next edit
                // sequence.
                mergeIntoSnap.AllClearEditMemento();
            }
        }

        /// <summary>
        /// Takes no lock of its own; changes are merged into the current snapshot with
        /// StoreMode.RecalledCurrent.
        /// </summary>
        public void MergeChanges(Snapshot thisMustBeCurrentSnap, ISnapshotFilter filter, Snapshot changesSnap)
        {
            changesSnap.AllMergeChanges(thisMustBeCurrentSnap, filter, StoreMode.RecalledCurrent);
        }

        /// <summary>
        /// Returns false for an empty list; otherwise each object may set the shared flag through
        /// the ref argument, and the walk stops at the first object that sets it.
        /// </summary>
        public bool PendingChanges(ISnapshotFilter filter)
        {
            bool pendingChanges = false;

            using (var _ = m_snapshottableLock.Read())
            {
                foreach (var item in m_snapshottableThings)
                {
                    // The flag is passed by ref, so an object sees the value left by earlier
                    // objects as well as setting its own.
                    item.PendingChanges(ref pendingChanges, filter, PendingChangesMode.CountFaders);

                    if (pendingChanges)
                    {
                        break;
                    }
                }
            }

            return pendingChanges;
        }

        /// <summary>
        /// Body of the fire thread: one loop turn handles one fire request, and the shutdown flag
        /// is only checked between requests.
        /// </summary>
        private void SnapshotThread()
        {
            // Registers the running thread itself with ThreadManager; the constructor only added
            // the Thread object before starting it.
            ThreadManager.Add();

            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    // Blocks until FireAsCurrentSnapshot sets the event; the request fields are
                    // already filled in by then.
                    m_fireThreadControl.WaitForFire.WaitOne();

                    m_fireThreadControl.Stats.SnapThreadGetsFire = Environment.TickCount;

                    // The requested priority applies only to this fire; the finally block puts it
                    // back to Normal.
                    Thread.CurrentThread.Priority = m_fireThreadControl.Priority;
                    DoFire();

                    Action<bool> fireComplete;
                    bool fireStopped;
                    // Firing is cleared in the same locked section that reads the stop flag, so
                    // StopFiring sees the fire as ended only after this state is settled.
                    lock (m_fireThreadControl)
                    {
                        fireComplete = m_fireThreadControl.FireCompletes;
                        fireStopped = m_fireThreadControl.StopRequested;

                        // Resetting progress here lets Progress report 0 for the next fire even
                        // before it starts its crossfade.
                        m_fireThreadControl.Progress = 0;
                        m_fireThreadControl.Firing = false;

                        m_fireThreadControl.Stats.SnapThreadCompletesFire = Environment.TickCount;
                    }

                    // Called outside the lock and after Firing is false, so the callback can start
                    // another fire without it being rejected as already firing.
                    fireComplete?.Invoke(fireStopped);
                }
                catch (Exception ex)
                {
                    // Clears Firing so later requests are not rejected; the completion callback is
                    // not invoked on this path.
                    m_fireThreadControl.Firing = false;
                    StatusBar.SendMessage(new ErrorMsgEventArgs("Error firing Cue.", MsgAssignerArgs.StatusMessageDuration.UntilNext));
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Exception during Snapshot fire: {0}", ex);

                    // When the process is set to terminate on unhandled exceptions the error is
                    // rethrown, which ends this thread; otherwise the loop waits for the next
                    // request.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                finally
                {
                    // Restores the thread's priority whether the fire succeeded, was stopped or
                    // threw.
                    Thread.CurrentThread.Priority = ThreadPriority.Normal;
                }
            }
        }

        /// <summary>
        /// Walks every registered object under the read lock and clears its current memento.
        /// </summary>
        private void AllClearCurrentMemento()
        {
            using (var _ = m_snapshottableLock.Read())
            {
                foreach (ISnapshottable snapshottableThing in m_snapshottableThings)
                {
                    snapshottableThing.ClearCurrentMemento();
                }
            }
        }

        /// <summary>
        /// Clears edit mementos on every registered object, as opposed to
        /// Snapshot.AllClearEditMemento, which works through a snapshot's own contents.
        /// </summary>
        public void AllClearEditMemento()
        {
            using (var _ = m_snapshottableLock.Read())
            {
                foreach (ISnapshottable snapshottableThing in m_snapshottableThings)
                {
                    snapshottableThing.ClearEditMemento();
                }
            }
        }

        /// <summary>
        /// threadId is the fire thread's managed id, passed to each object so it knows which thread
        /// will do the fire.
        /// </summary>
        private void AllPrepareForFire(int threadId)
        {
            using (var _ = m_snapshottableLock.Read())
            {
                // Up to four objects prepare in parallel, so PrepareForFire must tolerate
                // concurrent calls on different objects.
                Parallel.ForEach(m_snapshottableThings, new ParallelOptions{MaxDegreeOfParallelism = 4}, (snapshottable, state) =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("Parallel AllPrepareForFire");
                        snapshottable.PrepareForFire(threadId);
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
        }

        /// <summary>
        /// Fires every registered object once, in list order, as a single pass with the begin and
        /// complete events around it.
        /// </summary>
        private void AllFire()
        {
            using (var _ = m_snapshottableLock.Read())
            {
                // Raised inside the read lock so the list cannot change between the begin event
                // and the fire loop.
                OnSnapshotFirePassBeginning();

                try
                {
                    foreach (ISnapshottable snapshottableThing in m_snapshottableThings)
                    {
                        snapshottableThing.Fire();

                        // The stop check comes after each Fire, so a stop request lets the current
                        // object finish before the loop breaks.
                        lock (m_fireThreadControl)
                        {
                            if (m_fireThreadControl.StopRequested)
                            {
                                break;
                            }
                        }
                    }
                }
                finally
                {
                    // In the finally block so listeners always get the complete event, even when
                    // stopped or when an object throws.
                    OnSnapshotFirePassComplete(true);
                }
            }
        }

        /// <summary>
        /// Runs one fire request on the snapshot thread. The stop flag is checked between stages;
        /// an early return skips the remaining stages, including setting current mementos.
        /// </summary>
        private void DoFire()
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "############# DO FIRE ###############");
            m_fireThreadControl.Stats.ActualFireBegins = Environment.TickCount;

            s_trace.TraceEvent(TraceEventType.Information, 0, "FireMode is {0}", m_fireThreadControl.FireMode);

            // A stop that arrived before the thread woke ends the fire before anything is
            // prepared.
            lock (m_fireThreadControl)
            {
                if (m_fireThreadControl.StopRequested)
                {
                    return;
                }
            }

            m_fireThreadControl.Stats.AllPrepStarts = Environment.TickCount;

            s_trace.TraceEvent(TraceEventType.Information, 0, "ALL PREPARE FOR FIRE");
            // Passes this thread's managed id, the same id OnSnapshotRecallThread tests against.
            AllPrepareForFire(Thread.CurrentThread.ManagedThreadId);

            m_fireThreadControl.Stats.AllPrepEnds = Environment.TickCount;

            Snapshot snapToFire;

            // The request fields are read under the lock, one stage at a time, as each is needed.
            lock (m_fireThreadControl)
            {
                if (m_fireThreadControl.StopRequested)
                {
                    return;
                }

                snapToFire = m_fireThreadControl.SnapToFire;
            }

            // When a changes snapshot is given, a clone is fired instead, so the caller's
            // snapToFire keeps its contents.
            Snapshot snapForRecallThisTime = snapToFire; // this is the snapshot we fire; if there are changes we merge them but don't change snapToFire.

            m_fireThreadControl.Stats.MergeChangeStarts = Environment.TickCount;

            Snapshot changesSnap = null;
            ISnapshotFilter changesMergeFilter = null;
            // The merge filter is only read when a changes snapshot is present; otherwise both
            // stay null and no merge happens.
            lock (m_fireThreadControl)
            {
                if (m_fireThreadControl.ChangesSnap != null)
                {
                    changesSnap = m_fireThreadControl.ChangesSnap;
                    changesMergeFilter = m_fireThreadControl.ChangesMergeFilter;
                }
            }

            if(changesSnap != null)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "MERGE CHANGES");

                // RollUp with removeFromSelf works on the clone, so snapToFire is left as passed
                // in.
                snapForRecallThisTime = (Snapshot)snapToFire.Clone();
                snapForRecallThisTime.RollUp(changesSnap, changesMergeFilter, null, writeThrough:false, removeFromSelf:true);
            }

            m_fireThreadControl.Stats.MergeChangeEnds = Environment.TickCount;

            if (s_trace.Switch.ShouldTrace(TraceEventType.Information)) // not really a lot of temporal cohesion with this information, but it is easily found in logs.
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "SNAP LOOKS LIKE THIS:");
                snapForRecallThisTime.ShowMementos("    ");
                s_trace.TraceEvent(TraceEventType.Information, 0, "SNAP LOOKS LIKE THIS END:");
            }

            m_fireThreadControl.Stats.InjectStarts = Environment.TickCount;

            s_trace.TraceEvent(TraceEventType.Information, 0, "INJECT INCOMING");
            // Injection is done before the fire stage, and on the merged snapshot when there is
            // one.
            snapForRecallThisTime.AllInjectIncoming();

            m_fireThreadControl.Stats.InjectEnds = Environment.TickCount;

            lock (m_fireThreadControl)
            {
                if (m_fireThreadControl.StopRequested)
                {
                    return;
                }
            }

            FireMode fireMode;
            lock (m_fireThreadControl)
            {
                if (m_fireThreadControl.StopRequested)
                {
                    return;
                }

                fireMode = m_fireThreadControl.FireMode;
            }

            m_fireThreadControl.Stats.FireWorkStarts = Environment.TickCount;

            // FireMode.All fires every object at once; every other mode goes through the timed
            // crossfade.
            if (fireMode == FireMode.All)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "ALL FIRE");
                AllFire();
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "CROSSFADE FIRE");
                DoCrossfadeFire();
            }

            m_fireThreadControl.Stats.FireWorkEnds = Environment.TickCount;
            m_fireThreadControl.Stats.AllClearAndSetStarts = Environment.TickCount;

            // Read under the lock because the inject snapshot is only needed after firing.
            Snapshot snapToInject;
            lock (m_fireThreadControl)
            {
                if(m_fireThreadControl.StopRequested)
                {
                    return;
                }

                snapToInject = m_fireThreadControl.SnapToInject;
            }

            // Nothing is cleared or set when there were no changes and no inject snapshot.
            // Example: with changesSnap set and snapToInject null, current mementos are cleared
            // through the merged snapshot and then set from the unmerged snapToFire.
            if (changesSnap != null || snapToInject != null)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "CLEAR FOR MERGED SNAP");
                // Clearing goes through the merged snapshot so every object it touched loses its
                // old current memento before the new one is set.
                snapForRecallThisTime.AllClearSnapshottablesCurrentMemento();

                lock (m_fireThreadControl)
                {
                    if (m_fireThreadControl.StopRequested)
                    {
                        return;
                    }
                }

                // An inject snapshot takes priority, so snapToFire is then never made the current
                // memento.
                if (snapToInject != null) // FireMode.Inject must inject pending changes at assignment time but not set current memento.
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "ALL SET FOR SNAP TO INJECT");
                    snapToInject.AllSetCurrentMemento();
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "ALL SET FOR SNAP TO FIRE");
                    snapToFire.AllSetCurrentMemento();
                }
            }

            m_fireThreadControl.Stats.AllClearAndSetEnds = Environment.TickCount;
            m_fireThreadControl.Stats.ActualFireEnds = Environment.TickCount;

            s_trace.TraceEvent(TraceEventType.Information, 0, "############# DO FIRE COMPLETE ###############");
        }

        /// <summary>
        /// Each registered object places itself into the collection with its target state, ready
        /// for the timed passes below.
        /// </summary>
        private void AllFireToCrossfadeCollection(SnapshotCrossfadeCollection crossfadeCollection)
        {
            using (var _ = m_snapshottableLock.Read())
            {
                foreach (var thing in m_snapshottableThings)
                {
                    thing.FireToCrossfade(crossfadeCollection, null);
                }
            }
        }

        /// <summary>
        /// Fires a crossfade as a series of passes about 20 ms apart until the filter's longest
        /// crossfade time has passed, updating Progress after each pass.
        /// </summary>
        private void DoCrossfadeFire()
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "Crossfade fire!");
            var startTime = EnvironmentEx.TickCount64;

            lock (m_fireThreadControl)
            {
                m_fireThreadControl.Progress = 0.0;
            }

            // A new collection per fire, so nothing from an earlier crossfade is carried over.
            var crossfadeCollection = new SnapshotCrossfadeCollection();

            AllFireToCrossfadeCollection(crossfadeCollection);

            lock (m_fireThreadControl)
            {
                if (m_fireThreadControl.StopRequested)
                {
                    return;
                }
            }

            CrossfadeFilter crossfadeFilter;
            uint desiredEndTime;
            // The crossfade filter is read only here, so a crossfade request is expected to carry
            // a non-null filter.
            lock (m_fireThreadControl)
            {
                crossfadeFilter = m_fireThreadControl.CrossfadeFilter;
                // desiredEndTime is the longest crossfade time in milliseconds and decides when
                // the loop ends.
                desiredEndTime = (uint) crossfadeFilter.GetMaxCrossfadeTimeMilliseconds();
                s_trace.TraceEvent(TraceEventType.Information, 0, "Max time is {0}", desiredEndTime);
            }

            lock (m_fireThreadControl)
            {
                if (m_fireThreadControl.StopRequested)
                {
                    return;
                }
            }

            // Time taken to fill the collection before this point is logged at the end as latency.
            var latencyTime = EnvironmentEx.TickCount64;

            // Only regularities that have entries in the collection are walked in each pass.
            var regularities = crossfadeCollection.AllStoredRegularities();

            // Each turn is one frame; the loop ends by the time check below or by returning on a
            // stop request.
            for (;;)
            {
                var frameStart = EnvironmentEx.TickCount64;
                // Milliseconds since the crossfade began; every switch and linear time below is
                // compared with this value.
                var currentMs = (int)(frameStart - startTime);

                var nonPercentageThingsWereFired = false;
                // Every frame is a separate pass with its own begin and complete events.
                OnSnapshotFirePassBeginning();
                try
                {
                    foreach (var regularity in regularities)
                    {
                        foreach (var section in AutoSectionHelper.AllAutoSections)
                        {
                            // When the regularity's maximum is int.MaxValue the bound becomes 0
                            // instead, so ++regular cannot overflow and loop forever; the loop
                            // then runs only if the minimum is 0 or less.
                            for (var regular = AssignerRegularityHelper.Min(regularity); regular <= (AssignerRegularityHelper.Max(regularity) < int.MaxValue ? AssignerRegularityHelper.Max(regularity) : 0); ++regular)
                            {

                                // Switch entries jump straight to their target at 0.0 once the
                                // filter's switch time for that path is reached.
                                if ((crossfadeCollection.NumSnapShottables(regularity, regular, section, TransitionStyle.Switch) > 0) && // we did not change how we fire switch snapshottables, still delay to SwitchAtMs, as in M/1.2
                                    (crossfadeFilter.GetSwitchAtMilliseconds(regularity, regular, section) <= currentMs))
                                {
                                    crossfadeCollection.FireAll(regularity, regular, section, TransitionStyle.Switch, 0.0);
                                    nonPercentageThingsWereFired = true;
                                }

                                // Linear entries are faded from the path's start time over its
                                // duration.
                                if (crossfadeCollection.NumSnapShottables(regularity, regular, section, TransitionStyle.Linear) > 0)
                                {
                                    var linearStart = crossfadeFilter.GetStartTimeMilliseconds(regularity, regular, section);
                                    var linearDuration = crossfadeFilter.GetDurationMilliseconds(regularity, regular, section);

                                    if (linearStart <= currentMs)
                                    {
                                        // Starts at 1.0 so a zero duration jumps straight to the
                                        // target.
                                        var percent = 1.0;
                                        if (linearDuration> 0)
                                        {
                                            // Example: start 200, duration 400, currentMs 400
                                            // gives (400 - 200) / 400 = 0.5; at currentMs 700 it
                                            // is 1.25 and is capped to 1.0.
                                            percent = (currentMs - linearStart) / (double)linearDuration;

                                            if (percent > 1.0)
                                            {
                                                percent = 1.0;
                                            }
                                        }
                                        else
                                        {
                                            // A zero-length linear fade counts as a non-percentage
                                            // fire, the same as a switch.
                                            nonPercentageThingsWereFired = true;
                                        }

                                        crossfadeCollection.FireAll(regularity, regular, section, TransitionStyle.Linear, percent);
                                    }
                                }

                                // Checked after every regular so a stop request ends the crossfade
                                // within one path, not one whole frame.
                                lock (m_fireThreadControl)
                                {
                                    if (m_fireThreadControl.StopRequested)
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    lock (m_fireThreadControl)
                    {
                        if (m_fireThreadControl.StopRequested)
                        {
                            return;
                        }
                    }
                }
                finally // if break or return don't matter here
                {
                    // Runs on every exit from the pass, including the stop returns, so every begin
                    // event has a matching complete event.
                    OnSnapshotFirePassComplete(nonPercentageThingsWereFired);
                }

                // With a zero end time Progress stays at the 0.0 set at the start. Example: 250 ms
                // into a 1000 ms crossfade, Progress is 0.25.
                if (desiredEndTime > 0)
                {
                    lock (m_fireThreadControl)
                    {
                        m_fireThreadControl.Progress = (EnvironmentEx.TickCount64 - startTime) / (double) desiredEndTime;

                        if (m_fireThreadControl.Progress > 1.0)
                        {
                            m_fireThreadControl.Progress = 1.0;
                        }
                    }
                }

                // Uses the frame's start time, so the frame that began after the end time is the
                // last one, and its linear percentages are already capped at 1.0.
                if (frameStart > (startTime + desiredEndTime))
                {
                    break;
                }

                // Frames aim at 20 ms each: a frame that took 5 ms sleeps 15 ms; one that took 25
                // ms gives -5, sleeps not at all and logs a warning.
                var frameToEnd = (int)(EnvironmentEx.TickCount64 - frameStart);
                var remainingSleep = 20 - frameToEnd;
                if (remainingSleep > 0)
                {
                    Thread.Sleep(Math.Min(remainingSleep, 20));
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "DoCrossfadeFire: ms of frame left was {0}", remainingSleep);
                }
            }

            // Actual glide time is measured from after the collection was filled, so the logged
            // total minus latency equals the glide time.
            var endTime = EnvironmentEx.TickCount64;
            var actualGlideTime = (int)(endTime - latencyTime);

            s_trace.TraceEvent(TraceEventType.Information, 0, "DoCrossfadeFire: Desired glide time was {0} latency was {1} actual glide time was {2} total time was {3}", desiredEndTime, latencyTime - startTime, actualGlideTime, endTime - startTime);

            // After a complete crossfade the collection is expected to be empty; any entries left
            // are logged as an error and listed.
            if (crossfadeCollection.NumSnapshottables() > 0)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "DoCrossfadeFire: ISnapshottables left in crossfade collection after crossfade fire!");
                crossfadeCollection.Show();
            }
        }

        /// <summary>
        /// Only the lock is disposed here.
        /// </summary>
        public void Dispose()
        {
            m_snapshottableLock.Dispose();
        }

        #region Diagnostics

        /// <summary>
        /// Adds a SNAP level under the AUTO command level with Copy and Show commands.
        /// </summary>
        private void AddDiagnostics()
        {
            CmdLevel snapshotDiagnostics;
            // FindOrAddLevel reuses the AUTO level if it already exists, so other code can share
            // it.
            Singleton<Interp>.Instance.FindOrAddLevel("AUTO").AddCmd(snapshotDiagnostics = new CmdLevel("SNAP", "Snapshot manager diagnositcs."));

            // Copy takes a source path, a destination regular, an optional destination regularity
            // and the -f and -a switches.
            snapshotDiagnostics.AddCmd(new Cmd("Copy", "Copy from one path to another", CopyCmd,
                                               new MandatoryArgument("regularity", "Regularity to copy from"),
                                               new MandatoryArgument("regular", "Regular to copy from"),
                                               new MandatoryArgument("section", "AutoSection to copy from"),
                                               new MandatoryArgument("destRegular", "Destination regular"),
                                               new OptionalArgument("destRegularity", "Destination regularity"),
                                               new SwitchArgument('f', "format", "Copy path format too"),
                                               new SwitchArgument('a', "all", "Copy all sections (bar format)")));
            snapshotDiagnostics.AddCmd(new Cmd("Show", "Show all ISnapshottable things", ShowCmd));
        }

        /// <summary>
        /// Prints each registered object under the read lock, in registration order.
        /// </summary>
        private void ShowCmd()
        {
            using (var _ = m_snapshottableLock.Read())
            {
                foreach (var thing in m_snapshottableThings)
                {
                    Console.WriteLine("{0}", thing);
                }
            }
        }

        /// <summary>
        /// Captures the chosen source path into a partial snapshot, points it at the destination
        /// path, and fires it there at once.
        /// </summary>
        private void CopyCmd(UserArgumentValues args)
        {
            AssignerRegularity regularity = default(AssignerRegularity);
            args.GetEnumValueForArgument("regularity", ref regularity);

            int regular;
            args.GetInt32ValueForArgument("regular", out regular);

            AutoSection section = default(AutoSection);
            args.GetEnumValueForArgument("section", ref section);

            int destRegular;
            args.GetInt32ValueForArgument("destRegular", out destRegular);

            // Without a destRegularity argument the copy stays within the source regularity.
            var destRegularity = regularity;
            if (args.ArgumentIsPresent("destRegularity"))
            {
                args.GetEnumValueForArgument("destRegularity", ref destRegularity);
            }

            Console.WriteLine("Copy from \"{0}\" {1} -> \"{2}\" {3}", regularity, regular, destRegularity, destRegular);

            // One slot per AutoSection name; slots not assigned below keep default(AutoSection).
            AutoSection[] sections = new AutoSection[Enum.GetNames(typeof(AutoSection)).Length];

            if(args.ArgumentIsPresent("all"))
            {
                Console.WriteLine("    Copying all sections");
                if (args.ArgumentIsPresent("format"))
                {
                    Console.WriteLine("    Copying format");
                    // Index 0 is kept for Format in the all-sections case, so the other sections
                    // start at index 1.
                    sections[0] = AutoSection.Format;
                }

                // Pre-increment below puts the first non-Format section at index 1. Example: with
                // four sections including Format, indexes 1 to 3 receive the other three.
                var freeSlot = 0;
                foreach(AutoSection s in Enum.GetValues(typeof(AutoSection)))
                {
                    if(s != AutoSection.Format)
                    {
                        // Format is skipped here so it is only copied when -f is given.
                        sections[++freeSlot] = s;
                    }
                }
            }
            else
            {
                Console.WriteLine("    Copying section {0}", section);
                // A single section takes index 0 and Format, when asked for, takes index 1.
                sections[0] = section;

                if (args.ArgumentIsPresent("format"))
                {
                    Console.WriteLine("    Copying format");
                    sections[1] = AutoSection.Format;
                }
            }

            // The partial snapshot is taken from the source regularity and regular.
            var snap = TakeNewPartialSnapshot(regularity, regular, sections);
            // Reconnects every memento in the snapshot to the destination regular and regularity
            // before firing it.
            snap.AllReconnectToThis(destRegular, destRegularity, true);

            Console.WriteLine("Snapshot contains {0} mementos:", snap.NumMementos);
            snap.ShowMementos(String.Empty);

            // Fired through edit mementos on the caller's thread, not through the fire thread.
            FirePartialSnapshot(snap);
        }

        #endregion // Diagnostics

        /// <summary>
        /// Holds one fire request together with its live status; the request fields are written by
        /// FireAsCurrentSnapshot and read by the fire thread.
        /// </summary>
        private class FireThreadControl
        {
            public FireThreadControl()
            {
                // Created unsignaled so the fire thread blocks until the first request arrives.
                WaitForFire = new AutoResetEvent(false);
            }

            public Snapshot SnapToInject { get; set; } // if we are in FireMode.Inject then we actually want to set current memento to this snap, and don't want to set changes, don't want to set current memento to fire snapshot.
            public Snapshot SnapToFire { get; set; }
            public FireMode FireMode { get; set; }
            public Snapshot ChangesSnap { get; set; }
            public ISnapshotFilter ChangesMergeFilter { get; set; }
            public CrossfadeFilter CrossfadeFilter { get; set; }
            /// <summary>
            /// Set by StopFiring and checked by the fire thread between stages; each new request
            /// clears it.
            /// </summary>
            public bool StopRequested { get; set; }
            public AutoResetEvent WaitForFire { get; }
            /// <summary>
            /// True from acceptance of a request until the fire thread finishes or fails; it gates
            /// new requests.
            /// </summary>
            public bool Firing { get; set; }
            public double Progress { get; set; }
            public CueFireStats Stats { get; set; }
            /// <summary>
            /// Receives true when the fire was stopped before completing.
            /// </summary>
            public Action<bool> FireCompletes { get; set; }
            public ThreadPriority Priority { get; set; }
        }
    }
}
