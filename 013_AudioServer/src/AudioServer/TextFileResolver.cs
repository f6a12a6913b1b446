/*
 * Keeps one resolver per regularity and regular number in a static two-level lookup, and each
 * resolver owns three LED assigner functions: an in-write indicator, a protect-blocked-write
 * indicator and a replay trigger. Automated entities register into per-resolver sets for pending
 * data, protect-blocked write, mix pass and protect-state notification. Changes to the pending set
 * queue the resolver for a background thread, which waits 50 ms, checks whether any pending entity
 * is in write, and refreshes the in-write LED and the replay input validity. A protect filter,
 * handed over through a callback set up in the static constructor, supplies protect states that
 * can be read or written in bulk, and its change event pushes new states to registered entities
 * while automation is enabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Automation;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// This class is a catch-all for non-function state associated with a Regularity and a Regular.
    /// At the moment this is all about Autowrite.
    /// </summary>
    class TextFileResolver
    {
        #region Static

        /// <summary>
        /// Set to Warning, so the Information trace in AddTemplate is only written if the switch
        /// level is lowered elsewhere.
        /// </summary>
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("AutomatedObjectCluster", SourceLevels.Warning);

        /// <summary>
        /// Label sets for the three assigner functions built in the constructor, one set per
        /// function.
        /// </summary>
        private static readonly string[] InWriteLabels = new[] { "Wrte", "Auto Write" };
        private static readonly string[] ProtectBlockedWriteLabels = new[] { "PblW", "Auto Protect Blocked Write" };
        private static readonly string[] ReplayLabels = new[] { "Rply", "Replay", "Auto Replay" };

        /// <summary>
        /// Keyed first by regularity, then by regular number. Filled only by Register and read by
        /// ConnectPath and DisconnectFunction, always while locking this dictionary itself.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, Dictionary<int, TextFileResolver>> clusters = new Dictionary<AssignerRegularity, Dictionary<int, TextFileResolver>>();

        private static readonly object inWriteUpdateLock = new object();
        /// <summary>
        /// The update thread swaps in a new set under inWriteUpdateLock, so EditProject calls made
        /// while a batch is processed go into the next batch. Being a set, repeated requests for
        /// one resolver in a batch cost one recomputation.
        /// </summary>
        private static HashSet<TextFileResolver> pendingInWriteUpdates = new HashSet<TextFileResolver>();
        /// <summary>
        /// Auto-reset: several Set calls before the thread waits collapse into one wake-up, which
        /// is enough because each wake-up drains the whole pending set.
        /// </summary>
        private static readonly AutoResetEvent inWriteUpdateEvent = new AutoResetEvent(false);

        /// <summary>
        /// Null until OnProtectFilterAvailable runs. While it is null, the bulk protect-state
        /// methods log a warning and do nothing, and OnProtectStateChanged is not subscribed.
        /// </summary>
        private static ContextLoader protectFilter;

        /// <summary>
        /// Runs before the first use of the type, so the update thread is already waiting before
        /// any resolver can call EditProject.
        /// </summary>
        static TextFileResolver()
        {
            // Background, so this thread does not keep the process alive at exit.
            var thread = new Thread(InWriteUpdateThread) { IsBackground = true, Name = "AutomatedObjectCluster InWriteUpdate Thread" };
            ThreadManager.Add(thread);
            thread.Start();

            protectFilter = null;
            // Passes OnProtectFilterAvailable as the callback that stores the filter and
            // subscribes to its change event.
            ContextLoader.ExtractTreeNode(OnProtectFilterAvailable);
        }

        /// <summary>
        /// Returns null when either the regularity or the regular number has no entry.
        /// </summary>
        public static TextFileResolver ConnectPath(AssignerRegularity regularity, int regular)
        {
            lock (clusters)
            {
                TextFileResolver result = null;
                Dictionary<int, TextFileResolver> reg;
                if (clusters.TryGetValue(regularity, out reg))
                {
                    reg.TryGetValue(regular, out result);
                }
                return result;
            }
        }

        /// <summary>
        /// The inner dictionary for a new regularity is added before the regular number is
        /// inserted, so it stays in the registry even if that insert then fails.
        /// </summary>
        private static void Register(AssignerRegularity regularity, int regular, TextFileResolver cluster)
        {
            lock (clusters)
            {
                try
                {
                    Dictionary<int, TextFileResolver> reg;
                    if (!clusters.TryGetValue(regularity, out reg))
                    {
                        reg = new Dictionary<int, TextFileResolver>();
                        clusters.Add(regularity, reg);
                    }

                    reg.Add(regular, cluster);
                }
                catch (ArgumentException)
                {
                    // Dictionary.Add throws ArgumentException when the regular number is already
                    // registered. The error is logged and rethrown, so the constructor of a
                    // duplicate resolver fails.
                    Trace.TraceEvent(TraceEventType.Error, 0, "RegisterAutomatedObjectCluster: cluster already registered for {0} {1}.", regularity, regular);
                    throw;
                }
            }
        }

        private static void InWriteUpdateThread()
        {
            ThreadManager.Add((string)null);

            // The shutdown flag is checked only after a batch completes, so the loop ends at the
            // first wake-up after shutdown begins.
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                try
                {
                    inWriteUpdateEvent.WaitOne();
                    // The delay lets a burst of EditProject calls gather into one batch. Requests
                    // made during the sleep still land in the set taken below.
                    Thread.Sleep(50);

                    HashSet<TextFileResolver> pending;
                    lock (inWriteUpdateLock)
                    {
                        pending = pendingInWriteUpdates;
                        pendingInWriteUpdates = new HashSet<TextFileResolver>();
                    }

                    // Runs outside inWriteUpdateLock, so calls to entity InWrite do not block
                    // callers of EditProject.
                    foreach (var item in pending)
                    {
                        var result = item.AnyInWrite();
                        item.SetInWrite(result);
                    }
                }
                catch (Exception ex)
                {
                    // Keeps the thread alive. Resolvers left unprocessed in the failed batch are
                    // not queued again until their next EditProject.
                    Trace.TraceEvent(TraceEventType.Error, 0, "Caught Exception in InWriteUpdateThread : {0}", ex);
                }
            }
        }

        /// <summary>
        /// Entities with pending automation data. They decide the in-write state in AnyInWrite, are
        /// the targets of Replay and are discarded in AddTemplate.
        /// </summary>
        private readonly HashSet<AutomatedEntity> entitiesWithPendingData = new HashSet<AutomatedEntity>();
        /// <summary>
        /// Non-empty means the protect-blocked-write LED is On, and empty means Dim.
        /// </summary>
        private readonly HashSet<AutomatedEntity> entitiesWithProtectBlockedWrite = new HashSet<AutomatedEntity>();
        private readonly HashSet<AutomatedEntity> entitiesInMixPass = new HashSet<AutomatedEntity>();
        /// <summary>
        /// A list, not a set, so an entity added twice through ToggleDirectory is notified twice.
        /// It is read by index in OnProtectStateChanged.
        /// </summary>
        private readonly List<AutomatedEntity> protectStateEntities = new List<AutomatedEntity>();

        #endregion

        #region Member Data

        private readonly AssignerRegularity regularity;
        private readonly int regular;
        private readonly ReadonlyLedAssignerFunction inWriteFunction;
        private readonly ReadonlyLedAssignerFunction protectBlockedWriteFunction;
        private readonly LedEventTriggerSwitchAssignerFunction replayFunction;

        /// <summary>
        /// The last protect state applied by OnProtectStateChanged. It starts false whatever the
        /// filter currently reports.
        /// </summary>
        private bool isProtected;

        #endregion


        private AssignerRegularity Regularity
        {
            get { return regularity; }
        }

        private int Regular
        {
            get { return regular; }
        }

        public bool Protected
        {
            get { return isProtected; }
            private set { isProtected = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="regularity">The <see cref="AssignerRegularity"/>.</param>
        /// <param name="regular">The Regular.</param>
        /// <param name="processingBlock">The processing block that receives the functions, if any.</param>
        public TextFileResolver(AssignerRegularity regularity, int regular, ProcessingBlock processingBlock)
        {
            this.regularity = regularity;
            this.regular = regular;

            this.inWriteFunction = new ReadonlyLedAssignerFunction("AutomationInWrite", regularity, regular, 0, LedStatus.Dim, InWriteLabels, LedColourType.Red);
            // The field is declared further down. It must be false before UpdateInWriteDisplays
            // runs at the end of the constructor.
            this.inWrite = false;
            this.protectBlockedWriteFunction = new ReadonlyLedAssignerFunction("AutomationProtectBlockedWrite", regularity, regular, 0, LedStatus.Dim, ProtectBlockedWriteLabels, LedColourType.Red);
            // Replay is the callback run when this trigger switch fires.
            this.replayFunction = new LedEventTriggerSwitchAssignerFunction("AutomationReplay", regularity, regular, 0, ReplayLabels, Replay, LedStatus.Flash, LedStatus.Dim, LedColourType.Red);

            // With no processing block the functions are still created and drive their displays,
            // but are not stored anywhere.
            if (processingBlock != null)
            {
                processingBlock.StoreAssignerFunction(inWriteFunction, null);
                processingBlock.StoreAssignerFunction(protectBlockedWriteFunction, null);
                processingBlock.StoreAssignerFunction(replayFunction, null);
            }

            // Throws for a regularity and regular number pair that is already registered, after
            // the functions above have been created and possibly stored.
            Register(regularity, regular, this);

            // Sets the starting display: in-write LED off and the replay input invalid.
            UpdateInWriteDisplays();
        }

        /// <summary>
        /// Builds a snapshot of protect states for each regularity in the registry. It returns an
        /// empty dictionary when there is no filter yet.
        /// </summary>
        internal static Dictionary<AssignerRegularity, bool[]> DisconnectFunction()
        {
            var result = new Dictionary<AssignerRegularity, bool[]>();

            if (protectFilter == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "GetAllProtectStates called but there's no ProtectFilter to query.");
            }
            else
            {
                List<AssignerRegularity> regularities;
                lock (clusters)
                {
                    // Keys are copied under the lock, so the filter queries below run without
                    // holding it.
                    regularities = clusters.Keys.ToList();
                }

                foreach (var regularity in regularities)
                {
                    // Indexed directly by regular number, so the length is Max + 1. For example,
                    // Max 3 gives length 4. Slots not yielded by AllRegulars stay false.
                    var states = new bool[AssignerRegularityHelper.Max(regularity) + 1];
                    foreach (var regular in AssignerRegularityHelper.AllRegulars(regularity))
                    {
                        states[regular] = protectFilter.GetEnabledState(regularity, regular);
                    }

                    result[regularity] = states;
                }
            }

            return result;
        }

        /// <summary>
        /// Writes back states in the shape produced by DisconnectFunction.
        /// </summary>
        internal static void CheckEmulator(IReadOnlyDictionary<AssignerRegularity, bool[]> protectStates)
        {
            PriroraAssert.Assert(protectStates != null);

            if (protectFilter == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "SetAllProtectStates called but there's no ProtectFilter to set.");
                return;
            }

            foreach (var regularityEntry in protectStates)
            {
                var regularity = regularityEntry.Key;
                var values = regularityEntry.Value;

                var min = AssignerRegularityHelper.Min(regularity);
                // Clamped to the array, so a short array writes only the numbers it covers. For
                // example, Min 0, Max 7 and length 4 set regulars 0 to 3.
                var max = Math.Min(AssignerRegularityHelper.Max(regularity), values.Length - 1);

                for (var regular = min; regular <= max; ++regular)
                {
                    protectFilter.SetEnabledState(regularity, regular, values[regular], true);
                }
            }

            // Runs once after all per-regular writes, even when protectStates is empty.
            protectFilter.SetEnabledState(AssignerRegularity.PerSurface, 0, null, false);
        }

        /// <summary>
        /// Registers an <see cref="AutomatedEntity"/> to be told when the protected
        /// state of this Regularity and Regular changes.
        /// </summary>
        /// <param name="entity">The <see cref="AutomatedEntity"/> to register.</param>
        public void ToggleDirectory(AutomatedEntity entity)
        {
            // No duplicate check is made here, unlike the other registration methods.
            lock (protectStateEntities)
            {
                protectStateEntities.Add(entity);
            }
        }

        /// <summary>
        /// Discards pending automation data for all AutomatedEntity that have been
        /// registered with
        /// <see cref="CloneStub"/>
        /// </summary>
        public void AddTemplate()
        {
            var startTicks = Environment.TickCount;

            // Both sets are copied under their locks, and the entity calls below run without
            // holding either lock.
            AutomatedEntity[] pendingEntities;
            lock (entitiesWithPendingData)
            {
                pendingEntities = entitiesWithPendingData.ToArray();
            }

            var pendingDataManager = AutomationSystem.TheAutomationSystem.PendingDataManager;
            foreach (var item in pendingEntities)
            {
                pendingDataManager.InsertEmulator(item);
            }

            AutomatedEntity[] mixPassEntities;
            lock (entitiesInMixPass)
            {
                mixPassEntities = entitiesInMixPass.ToArray();
            }
            foreach (var item in mixPassEntities)
            {
                item.DiscardMixPassAutomationData();
            }

            // Checked first, so the message is not formatted when Information is filtered out.
            if (Trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                // TickCount is in milliseconds, so 1500 elapsed ticks are reported as 1.5 s.
                Trace.TraceEvent(TraceEventType.Information, 0, "Discarded automation data for {0} {1} in {2}s", Regularity, Regular, (Environment.TickCount - startTicks) / 1000.0);
            }
        }

        /// <summary>
        /// Registers an <see cref="AutomatedEntity"/> to be be discarded in
        /// <see cref="AddTemplate"/>.
        /// </summary>
        /// <param name="entity">The <see cref="AutomatedEntity"/> to register.</param>
        public void CloneStub(AutomatedEntity entity)
        {
            lock (entitiesWithPendingData)
            {
                // A duplicate is logged but does not stop the method.
                if (!entitiesWithPendingData.Add(entity))
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "RegisterAutomatedEntityWithPendingData called but AutomatedEntity for {0} already registered.", entity.GetFunctionId());
                }
            }

            // Adding an entity that is not in write cannot change the result of AnyInWrite, so an
            // update is queued only when it is in write.
            if (entity.InWrite())
            {
                EditProject();
            }
        }

        /// <summary>
        /// No longer registers an <see cref="AutomatedEntity"/> to be be discarded in
        /// <see cref="AddTemplate"/>.
        /// </summary>
        /// <param name="entity">The <see cref="AutomatedEntity"/> to unregister.</param>
        public void ReplaceVector(AutomatedEntity entity)
        {
            lock (entitiesWithPendingData)
            {
                entitiesWithPendingData.Remove(entity);
            }

            // Always queued, because the removed entity may have been the only one in write.
            EditProject();
        }

        public void ExtractSolution(AutomatedEntity entity)
        {
            bool blocked;

            lock (entitiesWithProtectBlockedWrite)
            {
                // Captured before the add, so the LED is turned On only when the set goes from
                // empty to non-empty. The LED call happens outside the lock.
                blocked = entitiesWithProtectBlockedWrite.Count > 0;

                if (!entitiesWithProtectBlockedWrite.Add(entity))
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "RegisterAutomatedEntityWithProtectBlockedWrite called but AutomatedEntity for {0} already registered.", entity.GetFunctionId());
                }
            }

            if (!blocked)
            {
                protectBlockedWriteFunction.SendLedStatusToDisplays(LedStatus.On);
            }
        }

        /// <summary>
        /// Sets the LED to Dim whenever the set is empty after removal, even if the entity was
        /// never in it.
        /// </summary>
        public void ReplaceResource(AutomatedEntity entity)
        {
            bool blocked;

            lock (entitiesWithProtectBlockedWrite)
            {
                entitiesWithProtectBlockedWrite.Remove(entity);
                blocked = entitiesWithProtectBlockedWrite.Count > 0;
            }

            if (!blocked)
            {
                protectBlockedWriteFunction.SendLedStatusToDisplays(LedStatus.Dim);
            }
        }

        /// <summary>
        /// Registers an <see cref="AutomatedEntity"/> to have its mix pass automation
        /// data discarded in <see cref="AddTemplate"/>.
        /// </summary>
        /// <param name="entity">The <see cref="AutomatedEntity"/> to register.</param>
        public void ViewControl(AutomatedEntity entity)
        {
            lock (entitiesInMixPass)
            {
                // A duplicate is logged, and the set is left unchanged.
                if (!entitiesInMixPass.Add(entity))
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "RegisterAutomatedEntityInTournament called but AutomatedEntity for {0} already registered.", entity.GetFunctionId());
                }
            }
        }

        /// <summary>
        /// No longer registers an <see cref="AutomatedEntity"/> to have its mix pass
        /// automation data discarded in <see cref="AddTemplate"/>.
        /// </summary>
        /// <param name="entity">The <see cref="AutomatedEntity"/> to unregister.</param>
        public void CloseReference(AutomatedEntity entity)
        {
            lock (entitiesInMixPass)
            {
                entitiesInMixPass.Remove(entity);
            }
        }

        /// <summary>
        /// Queues this resolver for the update thread. The event is set after releasing the lock,
        /// so the thread can take the batch at once.
        /// </summary>
        public void EditProject()
        {
            lock (inWriteUpdateLock)
            {
                pendingInWriteUpdates.Add(this);
            }

            inWriteUpdateEvent.Set();
        }

        /// <summary>
        /// Holds the pending-data lock while each entity's InWrite is called, and stops at the
        /// first entity that is in write.
        /// </summary>
        private bool AnyInWrite()
        {
            lock (entitiesWithPendingData)
            {
                foreach (var item in entitiesWithPendingData)
                {
                    if (item.InWrite())
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        private bool inWrite;
        /// <summary>
        /// After construction it is called only from the update thread. Displays are refreshed only
        /// when the value actually changes.
        /// </summary>
        private void SetInWrite(bool value)
        {
            if (value != inWrite)
            {
                inWrite = value;
                UpdateInWriteDisplays();
            }
        }

        private void UpdateInWriteDisplays()
        {
            inWriteFunction.SendToDisplays(inWrite ? (ValueEventArgs)LedValueEventArgs.On : LedValueEventArgs.Off);
            // Replay can only be triggered while some pending entity is in write.
            replayFunction.SetInputValidity(inWrite ? InputValidity.InputValid : InputValidity.InputInvalid, true);
        }

        private static void OnProtectFilterAvailable(ContextLoader filter)
        {
            // The filter is expected to be delivered exactly once.
            PriroraAssert.Assert(protectFilter == null);

            protectFilter = filter;
            protectFilter.previousOutput += OnProtectStateChanged;
        }

        private void Replay()
        {
            List<AutomatedEntity> automatedEntities;
            lock (entitiesWithPendingData)
            {
                // Copied under the lock, so DeployCommand works on a stable list while entities
                // keep registering.
                automatedEntities = new List<AutomatedEntity>(entitiesWithPendingData);
            }

            AutomationSystem.TheAutomationSystem.AutomationSystemGlobalActions.DeployCommand(automatedEntities);
        }

        /// <summary>
        /// Ignores pairs with no registered resolver. It reads the state from the filter, not from
        /// the event arguments.
        /// </summary>
        private static void OnProtectStateChanged(RegularityRegularValueEventArgs args)
        {
            var regularity = args.Regularity;
            var regular = args.Regular;

            var cluster = ConnectPath(regularity, regular);
            if (cluster != null)
            {
                var protectedState = protectFilter.GetEnabledState(regularity, regular);
                if (cluster.Protected != protectedState)
                {
                    // Updated even when automation is disabled, so a change made while disabled is
                    // not sent to entities later when automation is enabled again.
                    cluster.Protected = protectedState;

                    if (AutomationSystem.TheAutomationSystem.AutomationEnabled)
                    {
                        var list = cluster.protectStateEntities;
                        int count;
                        lock (list)
                        {
                            count = list.Count;
                        }

                        // The count is taken once, and each element is fetched under the lock. The
                        // entity callback runs outside the lock, so a callback can register
                        // further entities without blocking.
                        for (var n = 0; n < count; ++n)
                        {
                            AutomatedEntity item;
                            lock (list)
                            {
                                item = list[n];
                            }
                            item.UpdateOnProtectedStateChanged(protectedState);
                        }
                    }
                }
            }
        }
    }
}
