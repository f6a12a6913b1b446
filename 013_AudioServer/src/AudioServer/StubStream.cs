/*
 * Turns a stream of incoming frame counts into timed value deliveries for automated entities,
 * using a feeder thread and a playout thread. Frame counts, mix-pass requests and refresh requests
 * each wake the feeder. Under syncRoot, the feeder takes the latest frame count and decides
 * whether to apply a mix pass, merge pending data, seek the tournament or clear its schedule.
 * Outside the lock, it takes packets from the tournament that start within 50 frames and queues
 * them. The playout thread, woken by the feeder, walks that queue under the same lock and hands
 * each started packet's value for the current frame to its entity. frameCount and scheduledPackets
 * are the state the two threads share.
 */
using PRIRORA.AudioServer.Automation;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using DiskConverter = AudioServer.MixPass;
using DockingPaneProvider = AudioServer.AutoPacket;
using FormSite = AudioServer.Tournament;
using Resource = AudioServer.MixDataCombiner;
using ToolboxService = AudioServer.MixPassNameGenerator;
using DeploymentService = AudioServer.AutomationTimecodeMonitor;

namespace AudioServer
{
    internal class StubStream
    {
        private readonly AutomationSystem automationSystem;
        private readonly FormSite tournament;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("AutomationPlayer", SourceLevels.Warning);

        /// <summary>
        /// Used only during rollback, to merge pending data into the current mix pass.
        /// </summary>
        private readonly Resource pendingDataCombiner;
        /// <summary>
        /// Receives incoming frame counts. The feeder takes its latest info each pass, and the
        /// scheduling loop compares its FrameCount with frameCount to stop as soon as a newer count
        /// arrives.
        /// </summary>
        private readonly DeploymentService frameCountSource;

        /// <summary>
        /// Kept in the order the feeder takes packets from the tournament. Playout stops at the
        /// first packet whose start is still ahead, so packets after it wait for a later wake.
        /// </summary>
        private readonly LinkedList<ScheduledPacket> scheduledPackets = new LinkedList<ScheduledPacket>();
        /// <summary>
        /// Guards scheduledPackets and frameCount between the two threads. The feeder also holds it
        /// for its whole decision phase, so playout never sees a half-applied seek or reset.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Auto-reset events release one wait per Set. Several Sets before the wait collapse into
        /// one wake, so the feeder handles the latest state rather than each request in turn.
        /// </summary>
        private readonly AutoResetEvent feederWake = new AutoResetEvent(false);
        private readonly AutoResetEvent playoutWake = new AutoResetEvent(false);

        /// <summary>
        /// Written by ConnectPath and taken atomically by the feeder. A second request that arrives
        /// before the feeder runs replaces the first.
        /// </summary>
        private SymbolSettings requestedMixPass;
        /// <summary>
        /// Forces changedTournament on the next feeder pass, which leads to RestartPendingWrites.
        /// </summary>
        private bool refreshRequested;

        /// <summary>
        /// The frame the feeder last committed under syncRoot. Playout uses it to pick each
        /// packet's value.
        /// </summary>
        private int frameCount;
        private readonly int playbackThreadId;
        private readonly ToolboxService mixPassNaming;

        public StubStream(AutomationSystem automationSystem, PRIRORA.CmdInterp.CmdLevel parentCmds)
        {
            // The tournament is captured once here and used by both threads, so it must exist
            // before any thread starts.
            PriroraAssert.Assert(automationSystem?.Tournament != null);
            this.automationSystem = automationSystem;
            tournament = automationSystem.Tournament;

            pendingDataCombiner = new Resource();
            mixPassNaming = new ToolboxService();
            frameCountSource = new DeploymentService(this.automationSystem);

            // Commands are registered before the threads start, so a Locate issued at once still
            // finds a running feeder after the wake.
            AddCommands(parentCmds);

            Thread thread = new Thread(new ThreadStart(FeederThread))
            {
                IsBackground = true,
                Name = "Automation Feeder Thread"
            };
            ThreadManager.Add(thread);
            thread.Start();

            thread = new Thread(new ThreadStart(PlayoutThread))
            {
                IsBackground = true,
                Name = "Automation Playout Thread"
            };
            ThreadManager.Add(thread);
            thread.Start();
            // The thread variable now refers to the playout thread, so this records the playout
            // thread's id, not the feeder's.
            playbackThreadId = thread.ManagedThreadId;
        }

        public int ListMemory => frameCount;
        internal int? ExitPackage => frameCountSource.PassStartCount;
        public event EventHandler firstId;
        private void RaiseFirstId() => firstId?.Invoke(this, EventArgs.Empty);
        internal int PlaybackThreadId => playbackThreadId;

        /// <summary>
        /// Only wakes the feeder, which then re-reads the automation-enabled flag and the latest
        /// frame count.
        /// </summary>
        public void FormatStream()
            => feederWake.Set();

        /// <summary>
        /// The count is handed to the source before the wake, so the woken feeder is sure to see
        /// it.
        /// </summary>
        public void ExtractControl(int newFrameCount)
        {
            frameCountSource.ProcessNewIncomingFrameCount(newFrameCount);
            feederWake.Set();
        }

        /// <summary>
        /// A null request is asserted and ignored, which leaves any earlier request still pending.
        /// </summary>
        public void ConnectPath(SymbolSettings request)
        {
            if (request == null)
            {
                PriroraAssert.Assert(false, "AutomationPlayer.SetMixPass given null MixPassRequest");
                return;
            }
            requestedMixPass = request;
            feederWake.Set();
        }

        public void SearchVector()
        {
            refreshRequested = true;
            feederWake.Set();
        }

        /// <summary>
        /// Merges pending data into a new mix pass covering passStartFrameCount up to
        /// rollbackFrameCount, and applies it. Entities with TournamentIndex -1 are added to the
        /// tournament first so the combiner can place them. If the combiner returns the same object
        /// as the current mix pass, nothing is applied. It is called by the feeder while syncRoot
        /// is held, before the seek.
        /// </summary>
        private void DoRollbackIfRequired(int passStartFrameCount, int rollbackFrameCount)
        {
            Dictionary<AutomatedEntity, OptionsToken> pendingData = automationSystem.PendingDataManager.ReplacePage();
            // Locking the dictionary itself holds off other code that locks it while the keys are
            // read and merged.
            lock (pendingData)
            {
                if (pendingData.Count > 0)
                {
                    List<AutomatedEntity> unassigned = new List<AutomatedEntity>();
                    foreach (AutomatedEntity entity in pendingData.Keys)
                        if (entity.TournamentIndex == -1)
                            unassigned.Add(entity);
                    tournament.AddElements(unassigned, out int unusedResult);

                    DiskConverter currentMixPass = tournament.CurrentMixPass;
                    DiskConverter mergedMixPass = pendingDataCombiner.CombinePendingData(currentMixPass, pendingData, passStartFrameCount, rollbackFrameCount, automationSystem.SectionStartFrameCount, automationSystem.AutomationModeManager.GetModesForBlocks(), currentMixPass.MixPassName + ".RollbackMerge");
                    if (mergedMixPass != currentMixPass)
                    {
                        // The ".RollbackMerge" name given to the combiner is replaced here by a
                        // unique name derived from the current mix pass name.
                        mergedMixPass.SetName(mixPassNaming.MakeUniqueName(currentMixPass.MixPassName));
                        ApplyMixPass(new SymbolSettings(mergedMixPass, NodeContext.activeKeywords));
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Information, 0, "DoRollbackIfRequired at FrameCount {0} doing nothing as CombinePendingData didn't generate a new MixPass.", rollbackFrameCount);
                    }
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "DoRollbackIfRequired at FrameCount {0} doing nothing as there's no pending data.", rollbackFrameCount);
                }
            }
        }

        /// <summary>
        /// With restart true, each pending entry flagged as in write whose entity is no longer in
        /// write gets IncreaseProject. With restart false, nothing but the dictionary fetch
        /// happens.
        /// </summary>
        private void RestartPendingWrites(bool restart)
        {
            Dictionary<AutomatedEntity, OptionsToken> pendingData = automationSystem.PendingDataManager.ReplacePage();
            if (restart)
            {
                lock (pendingData)
                {
                    foreach (KeyValuePair<AutomatedEntity, OptionsToken> entry in pendingData)
                    {
                        if (entry.Value.PendingDataInWrite)
                        {
                            AutomatedEntity entity = entry.Key;
                            if (!entity.InWrite())
                                entity.IncreaseProject();
                        }
                    }
                }
            }
        }

        private void Seek(int targetFrameCount) => tournament.SeekTournament(targetFrameCount);
        private void ApplyMixPass(SymbolSettings request) => tournament.SetTournamentMixPass(request);

        private void FeederThread()
        {
            ThreadManager.Add();

            // These three hold a packet taken from the tournament but not yet queued because it
            // starts too far ahead. It carries over between passes until it is queued or a reset
            // drops it.
            AutomatedEntity currPlayer = null;
            DockingPaneProvider emuNugget = null;
            int emuIdx = -1;
            bool prevAutomation = false;
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                try
                {
                    bool automation;
                    lock (syncRoot)
                    {
                        bool changedTournament = false;
                        bool rollback = false;
                        bool reset = false;

                        automation = automationSystem.AutomationEnabled;
                        // The source is told whenever the enabled state differs from the last
                        // state acted on.
                        if (automation != prevAutomation)
                            frameCountSource.SetHandleTransportFrameCounts(automation);

                        IncomingFrameCountInfo nextFrameInfo = frameCountSource.TakeLatestIncomingFrameCountInfo();
                        int nextFrameCount = nextFrameInfo.FrameCount;

                        // The atomic swap means a request arriving at the same moment is either
                        // taken now or left for the next pass, never lost or applied twice.
                        SymbolSettings userRequestedMixpass = Interlocked.Exchange(ref requestedMixPass, null);  // Take it, replacing with null

                        if (refreshRequested)
                        {
                            refreshRequested = false;
                            changedTournament = true;
                        }

                        // A rollback reported by the frame source is acted on only while
                        // automation is on. Pending data is merged here, before the seek further
                        // down.
                        if (nextFrameInfo.Rollback)
                        {
                            if (automation)
                            {
                                DoRollbackIfRequired(nextFrameInfo.PassStartFrameCount, nextFrameInfo.RollbackFrameCount);
                                rollback = true;
                            }
                        }

                        bool identicalMixPass = false;
                        if (userRequestedMixpass != null)
                        {
                            // If the requested pass carries the same MixData object, it is applied
                            // without a seek or reset, so the queue and playback position are
                            // kept.
                            if (userRequestedMixpass.MixPassToApply.MixData == tournament.CurrentMixPass?.MixData)
                            {
                                ApplyMixPass(userRequestedMixpass);
                                trace.TraceEvent(TraceEventType.Information, 0, "FeederThread requested to load MixPass with identical data so skipping reseek etc.");
                                identicalMixPass = true;
                            }
                        }

                        if (!identicalMixPass)
                        {
                            // Turning automation on forces a seek and reset. Turning it off resets
                            // only if it was on before. A new mix pass alone follows the current
                            // state.
                            if (automation != prevAutomation || userRequestedMixpass != null)
                            {
                                changedTournament = true;
                                if (userRequestedMixpass != null)
                                    ApplyMixPass(userRequestedMixpass);

                                if (automation)
                                {
                                    rollback = true;
                                }
                                else
                                {
                                    reset = prevAutomation;
                                }
                                prevAutomation = automation;
                            }
                            else if (nextFrameInfo.FrameCount != frameCount)
                            {
                                // Example: with frameCount 1000, next 990 gives -10, so rollback
                                // and changedTournament. Next 1200 gives 200 > 150, so a seek
                                // without a write restart. Next 1100 gives 100, so no seek, and
                                // scheduling continues from the existing queue. Exactly 150 does
                                // not seek.
                                if (automation)
                                {
                                    int seekDistance = nextFrameCount - frameCount;
                                    if (seekDistance < 0)
                                    {
                                        rollback = true;
                                        changedTournament = true;
                                    }
                                    else if (seekDistance > 150)
                                    {
                                        rollback = true;
                                    }
                                }
                            }
                        }

                        // Every rollback seeks. The reset then clears the queue and any held
                        // packet, so packets from the old position are not played.
                        if (rollback)
                        {
                            Seek(nextFrameCount);
                            reset = true;
                        }
                        if (reset)
                        {
                            scheduledPackets.Clear();
                            currPlayer = null;
                            emuNugget = null;
                            emuIdx = -1;
                        }
                        // Committed under the lock, so playout reads the new frame together with
                        // the rebuilt queue.
                        frameCount = nextFrameCount;
                        if (automation)
                        {
                            RaiseFirstId();
                        }
                        if (changedTournament)
                        {
                            // Writes restart only when automation is on and this pass did not
                            // reset.
                            RestartPendingWrites(automation && !reset);
                        }
                        // Playout is woken every pass, so values for the new frame are emitted
                        // even when nothing new gets queued.
                        playoutWake.Set();
                    }

                    bool notify = false;
                    bool stop = false;
                    if (automation)
                    {
                        // Runs outside the lock. Example: at frameCount 1000, a packet starting at
                        // 1040 is queued and the loop continues. A packet starting at 1060 is held
                        // and the loop stops until a later wake.
                        for (; automationSystem.AutomationEnabled && frameCount == frameCountSource.FrameCount && !stop;)
                        {
                            if (emuNugget == null)
                            {
                                // A new packet is taken only when none is held, so a packet that
                                // was too far ahead is retried instead of dropped.
                                tournament.TakeTournamentWinner(out currPlayer, out emuNugget, out emuIdx);
                            }

                            // A null result from the tournament also ends the loop.
                            if (emuNugget != null && emuNugget.StartFrameCount <= frameCount + 50)
                            {
                                lock (syncRoot)
                                {
                                    scheduledPackets.AddLast(new ScheduledPacket(currPlayer, emuNugget, emuIdx));
                                }
                                // Playout is woken early only when a queued packet is already due
                                // at this frame.
                                if (emuNugget.StartFrameCount <= frameCount)
                                {
                                    notify = true;
                                }

                                currPlayer = null;
                                emuNugget = null;
                                emuIdx = -1;
                            }
                            else
                            {
                                stop = true;
                            }
                        }

                        if (notify)
                        {
                            playoutWake.Set();
                        }
                    }

                    // Blocks until the next Set from an input method.
                    feederWake.WaitOne();
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Exception in Automation FeederThread: {0}", ex);
                    // Otherwise the error is only traced and the loop carries on with its held
                    // state.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }

            }
        }

        private void PlayoutThread()
        {
            ThreadManager.Add();

            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                // Waiting happens before the lock, so the feeder can take syncRoot meanwhile.
                playoutWake.WaitOne();
                try
                {
                    lock (syncRoot)
                    {
                        int lastFrameCount = frameCount;
                        if (automationSystem.AutomationEnabled)
                        {
                            for (LinkedListNode<ScheduledPacket> listNode = scheduledPackets.First; listNode != null;)
                            {
                                ScheduledPacket packet = listNode.Value;
                                DockingPaneProvider nugget = packet.AutoPacket;
                                if (lastFrameCount < nugget.StartFrameCount)
                                    break;
                                // The next node is saved first because Remove below detaches the
                                // current node.
                                LinkedListNode<ScheduledPacket> nextNode = listNode.Next;

                                ValueEventArgs value;
                                // Example: start 100 and end 110. At frame 105 it delivers
                                // Values[5]. At 110 or later it delivers LastValue once and
                                // removes the packet. At 99 the walk stops at the break above.
                                if (lastFrameCount >= nugget.EndFrameCount)
                                {
                                    value = nugget.LastValue;
                                    scheduledPackets.Remove(listNode);
                                }
                                else
                                {
                                    value = nugget.Values[lastFrameCount - nugget.StartFrameCount];
                                }
                                // The tournament index taken with the packet is passed back with
                                // the value.
                                packet.AutomatedEntity.ExitPackage(value, packet.AutomatedEntityTournamentIndex);

                                listNode = nextNode;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the feeder, errors here are never rethrown, so playout keeps waiting
                    // for wakes.
                    trace.TraceEvent(TraceEventType.Error, 0, "Exception in Automation PlayoutThread: {0}", ex);
                }

            }
        }

        private void AddCommands(CmdLevel parentCmds)
        {
            CmdLevel playerCmds = new CmdLevel("Player", "Tournament playback/timecode following diagnostics");
            playerCmds.AddCmd(new Cmd("Locate", "<frame count> Sets automation system to specified time/frame count. Triggers rollback etc. if appropriate.", LocateCmd));

            parentCmds.AddCmd(playerCmds);
        }

        // I.e. tell AudioServer to "go-to" the specified frame count
        private void LocateCmd()
        {
            // The integer argument goes through ExtractControl, just like an external frame count.
            int pos = Singleton<Interp>.Instance.GetInt();
            ExtractControl(pos);
        }

        /// <summary>
        /// Pairs a packet with the entity and tournament index it was taken with, so playout can
        /// deliver values without asking the tournament again.
        /// </summary>
        private struct ScheduledPacket
        {
            private readonly AutomatedEntity col;
            private readonly DockingPaneProvider emu;
            private readonly int idx;

            public ScheduledPacket(AutomatedEntity col, DockingPaneProvider emu, int idx)
            {
                this.col = col;
                this.emu = emu;
                this.idx = idx;
            }

            public AutomatedEntity AutomatedEntity
                => col;

            public DockingPaneProvider AutoPacket
                => emu;

            public int AutomatedEntityTournamentIndex
                => idx;
        }
    }
}
