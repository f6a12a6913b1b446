using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Storage of a function's value in the snapshots of its auto section, and the function's
    /// entry into dynamic automation through the registered <see cref="IGenericStorageAutomator"/>.
    /// The value a snapshot holds for the function is a <see cref="SnapshotGenericStorageMemento"/>:
    /// the current memento is the value of the snapshot last recalled (or stored as current), the
    /// edit memento the one of the snapshot being edited.
    /// </summary>
    public class SnapshotStorageGenericStorage : GenericStorage, ISnapshottable
    {
        private static IGenericStorageAutomator s_storageAutomator;

        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SnapshotStorageGenericStorage", SourceLevels.Warning);

        private readonly object automatedEntityLock = new object();
        private readonly GenericFunction genericFunction;
        protected readonly AutoSection m_autoSection;
        private readonly bool? dynamicallyAutomateValue;
        private IAutomatedEntity automatedEntity;

        /// <summary>The memento of the snapshot last recalled or stored as current; null for none.</summary>
        protected SnapshotGenericStorageMemento m_currentMemento;

        /// <summary>The memento of the snapshot being edited; null when no edit is open.</summary>
        protected SnapshotGenericStorageMemento m_editMemento;

        /// <summary>Set by PrepareForFire when the recall filter lets this function be recalled.</summary>
        protected bool m_somethingToFire;

        private ISnapshotFilter storeFilter;

        /// <summary>
        /// Set while the function's storage is suspended (a mute in safe): snapshots then do not record its value.
        /// </summary>
        private bool m_storageSuspended;

        /// <summary>
        /// Set while playout is blocked: recalled and automation values are then not driven into the function.
        /// </summary>
        private bool m_playoutBlocked;

        private ISnapshotFilter recallFilter;
        private SnapshotFilterArgs filterArgs;

        public SnapshotStorageGenericStorage(GenericFunction genericFunction, AutoSection autoSection, bool? dynamicallyAutomateValue = null)
        {
            this.genericFunction = genericFunction;
            m_autoSection = autoSection;
            this.dynamicallyAutomateValue = dynamicallyAutomateValue;
            lock (s_storages)
            {
                s_storages.Add(this);
            }
        }

        /// <summary>
        /// The automation system registers itself once; storages build their automated entities
        /// through it.
        /// </summary>
        public static void RegisterGenericStorageAutomator(IGenericStorageAutomator storageAutomator)
        {
            s_storageAutomator = storageAutomator;
        }

        /// <summary>
        /// Whether a scene recall always applies as a dynamic automation write (the automation system's
        /// "SceneRecallGlobalWrite" setting).
        /// </summary>
        public static bool SceneRecallAlwaysAppliesDynamicAutomationWrite { get; set; }

        public GenericFunction GenericFunction => genericFunction;

        public AutoSection AutoSection => m_autoSection;

        /// <summary>
        /// True on the automation playback thread, which fires recalled values into the function;
        /// a value set there is not passed on to linked functions.
        /// </summary>
        public bool IsPreparedForFireOnThisThread
        {
            get
            {
                int? playbackThreadId = s_storageAutomator?.PlaybackThreadId;
                return playbackThreadId != null && playbackThreadId == Thread.CurrentThread.ManagedThreadId;
            }
        }

        /// <summary>
        /// The function's automated entity, built on first use; null while no automator is
        /// registered.
        /// </summary>
        public IAutomatedEntity GetAutomatedEntity()
        {
            lock (automatedEntityLock)
            {
                if (automatedEntity == null && s_storageAutomator != null)
                {
                    automatedEntity = s_storageAutomator.BuildAutomatedEntity(this);
                }

                return automatedEntity;
            }
        }

        /// <summary>
        /// A new value is written into the automation while the function's automated entity is in
        /// write.
        /// </summary>
        public override void StoreEvent(ValueEventArgs ungroupedVal, FunctionNewValueOrigin valueOrigin)
        {
            IAutomatedEntity entity;
            lock (automatedEntityLock)
            {
                entity = automatedEntity;
            }

            if (entity != null && entity.InWrite())
            {
                entity.AddEvent(ungroupedVal);
            }

            // Values recalled or played back are not the user's input.
            if (valueOrigin == FunctionNewValueOrigin.Unknown && !Loading)
            {
                UserInput?.Invoke(this, EventArgs.Empty);
            }
        }

        #region Snapshot machinery

        private static readonly List<SnapshotStorageGenericStorage> s_storages = new List<SnapshotStorageGenericStorage>();

        private static readonly Dictionary<string, List<KeyValuePair<ISnapshotStorageGenericStorageUpgrader, AssignerRegularity?>>> s_upgraders =
            new Dictionary<string, List<KeyValuePair<ISnapshotStorageGenericStorageUpgrader, AssignerRegularity?>>>();

        public event EventHandler UserInput;

        /// <summary>
        /// Registers an upgrader for the mementos of the named function (of every regularity when
        /// regularity is null); a snapshot's upgrade hands it each matching memento.
        /// </summary>
        public static void RegisterUpgrader(ISnapshotStorageGenericStorageUpgrader upgrader, string name, AssignerRegularity? regularity = null)
        {
            lock (s_upgraders)
            {
                if (!s_upgraders.TryGetValue(name, out var upgraders))
                {
                    s_upgraders[name] = upgraders = new List<KeyValuePair<ISnapshotStorageGenericStorageUpgrader, AssignerRegularity?>>();
                }

                upgraders.Add(new KeyValuePair<ISnapshotStorageGenericStorageUpgrader, AssignerRegularity?>(upgrader, regularity));
            }
        }

        /// <summary>
        /// A snapshot's upgrade starts: every registered upgrader opens its upgrade of that snapshot, before the
        /// snapshot's mementos are handed to it (the snapshots' upgrade start event).
        /// </summary>
        public static void UpgradeStarts(ISnapshot snapshot)
        {
            foreach (var upgrader in RegisteredUpgraders())
            {
                upgrader.UpgradeStarts(snapshot);
            }
        }

        /// <summary>
        /// A snapshot's upgrade is complete: every registered upgrader ends its upgrade of that snapshot (the
        /// snapshots' upgrade complete event).
        /// </summary>
        public static void UpgradeEnds(ISnapshot snapshot, int automationVersion, List<UpgradeDowngradeMetadata> upgradeDowngradeMetadata)
        {
            foreach (var upgrader in RegisteredUpgraders())
            {
                upgrader.UpgradeEnds(snapshot, automationVersion, upgradeDowngradeMetadata);
            }
        }

        private static List<ISnapshotStorageGenericStorageUpgrader> RegisteredUpgraders()
        {
            lock (s_upgraders)
            {
                return s_upgraders.Values.SelectMany(upgraders => upgraders.Select(upgrader => upgrader.Key)).Distinct().ToList();
            }
        }

        /// <summary>
        /// Builds the function's automated entity when the function is automated: as the
        /// constructor asked, or else as the automator automates its regularity and section.
        /// </summary>
        public void RegisterForDynamicAutomationIfRequired()
        {
            if (s_storageAutomator == null)
            {
                return;
            }

            bool automate = dynamicallyAutomateValue ??
                            (s_storageAutomator.RegularityShouldBeAutomatedByDefault(Regularity) &&
                             s_storageAutomator.AutoSectionShouldBeAutomatedByDefault(m_autoSection));

            if (automate)
            {
                GetAutomatedEntity();
            }
        }

        private AssignerRegularity Regularity => filterArgs?.Regularity ?? ((AssignableFunction)GenericFunction.GenericAssignerFunction).Regularity;

        private int Regular => filterArgs?.Regular ?? ((AssignableFunction)GenericFunction.GenericAssignerFunction).Regular;

        /// <summary>
        /// The value of the current snapshot; without a current memento the initial value.
        /// </summary>
        private ValueEventArgs CurrentSnapshotValue => m_currentMemento != null ? m_currentMemento.Value : GenericFunction.InitValue;

        protected ValueEventArgs GetUngroupedValueToUse()
        {
            return GenericFunction.CurrentUngroupedValue;
        }

        /// <summary>
        /// Drives the function to a recalled value; the value is not the user's input.
        /// </summary>
        protected void PlayoutValue(ValueEventArgs ungroupedValue, FunctionNewValueOrigin valueOrigin)
        {
            if (m_playoutBlocked)
            {
                return;
            }
            GenericFunction.DisconnectDrive(ungroupedValue, true, valueOrigin);
        }

        /// <summary>
        /// The function's current ungrouped value, as the automated entity records it.
        /// </summary>
        public ValueEventArgs GetFunctionCurrentUngroupedValue() => GetUngroupedValueToUse();

        /// <summary>
        /// The function's initial value, the automated entity's default.
        /// </summary>
        public ValueEventArgs GetFunctionInitValue() => GenericFunction.InitValue;

        /// <summary>
        /// Drives the function to a value played out by dynamic automation.
        /// </summary>
        public void ApplyAutomationPlayoutValue(ValueEventArgs value) => PlayoutValue(value, FunctionNewValueOrigin.DynamicAutomationPlayback);

        protected void DebugMe(string message)
        {
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "{0}: {1}", GenericFunction, message);
        }

        private bool StoreAllowed(ISnapshotFilter filter)
        {
            ISnapshotFilter useFilter = filter ?? storeFilter;
            return useFilter == null || useFilter.Store(Regular, Regularity, m_autoSection);
        }

        /// <summary>
        /// A relative modify: a value that cannot be scaled is stored absolutely into the edit
        /// memento.
        /// </summary>
        protected virtual void RelativeUpdate(ISnapshot snapShot)
        {
            AbsoluteUpdate(snapShot);
        }

        private void AbsoluteUpdate(ISnapshot snapShot)
        {
            if (m_editMemento != null)
            {
                m_editMemento.Value = GetUngroupedValueToUse();
            }
            else
            {
                snapShot.Add(m_editMemento = new SnapshotGenericStorageMemento(this, GetUngroupedValueToUse()));
            }
        }

        /// <summary>
        /// A value that cannot be scaled switches to the snapshot value at the crossfade's switch
        /// point.
        /// </summary>
        protected virtual void AddToCrossfadeCollection(ISnapshotCrossfadeCollection crossfadeCollection, SnapshotFilterArgs filterArgs)
        {
            AssignableFunction assignerFunction = GenericFunction.GenericAssignerFunction;
            crossfadeCollection.Add(filterArgs?.Regularity ?? assignerFunction.Regularity, filterArgs?.Regular ?? assignerFunction.Regular,
                                    m_autoSection, this, TransitionStyle.SwitchAt);
        }

        public void ClearCurrentMemento()
        {
            m_currentMemento = null;
        }

        public void ClearEditMemento()
        {
            m_editMemento = null;
        }

        public void FireEditMemento()
        {
            if (m_editMemento != null)
            {
                PlayoutValue(m_editMemento.Value, FunctionNewValueOrigin.SnapshotRecall);
            }
        }

        public void StoreInSnapshot(ISnapshot snapShot, StoreMode storeMode, ISnapshotFilter filter)
        {
            if (m_storageSuspended)
            {
                return;
            }

            // StoreNewAll stores every function; the other modes only those the filter lets store.
            if (storeMode != StoreMode.StoreNewAll && !StoreAllowed(filter))
            {
                return;
            }

            ValueEventArgs value = GetUngroupedValueToUse();
            switch (storeMode)
            {
            case StoreMode.StoreNew:
            case StoreMode.StoreNewAll:
                snapShot.Add(new SnapshotGenericStorageMemento(this, value));
                break;
            case StoreMode.StoreNewCurrent:
                snapShot.Add(m_currentMemento = new SnapshotGenericStorageMemento(this, value));
                break;
            case StoreMode.StoreUpdateCurrent:
                if (m_currentMemento != null)
                {
                    m_currentMemento.Value = value;
                }
                else
                {
                    snapShot.Add(m_currentMemento = new SnapshotGenericStorageMemento(this, value));
                }
                break;
            case StoreMode.StoreChangesFromCurrent:
                if (!value.Equals(CurrentSnapshotValue))
                {
                    snapShot.Add(new SnapshotGenericStorageMemento(this, value));
                }
                break;
            case StoreMode.StoreModifyAbs:
                AbsoluteUpdate(snapShot);
                break;
            case StoreMode.StoreModifyRel:
                RelativeUpdate(snapShot);
                break;
            case StoreMode.StoreModifyCurAbs:
                // Only a value moved from the current snapshot modifies the edited one.
                if (!value.Equals(CurrentSnapshotValue))
                {
                    AbsoluteUpdate(snapShot);
                }
                break;
            }
        }

        /// <summary>
        /// Suspends or resumes storing the function's value in snapshots (the fader mute while it is safe).
        /// </summary>
        public void SetSuspendStorage(bool suspend)
        {
            m_storageSuspended = suspend;
        }

        /// <summary>
        /// Blocks or unblocks the playout of recalled and automation values into the function.
        /// </summary>
        public void SetBlockPlayout(bool block)
        {
            m_playoutBlocked = block;
        }

        /// <summary>
        /// Only the recall filter decides; values fired are played into the function directly, so
        /// the thread needs no marking.
        /// </summary>
        public void PrepareForFire(int threadId)
        {
            m_somethingToFire = recallFilter == null || recallFilter.Recall(Regular, Regularity, m_autoSection);
        }

        public void Fire()
        {
            if (m_somethingToFire)
            {
                PlayoutValue(CurrentSnapshotValue, FunctionNewValueOrigin.SnapshotRecall);
                m_somethingToFire = false;
            }
        }

        public virtual void FirePercentage(double percentage)
        {
            if (m_somethingToFire && percentage >= 1.0)
            {
                PlayoutValue(CurrentSnapshotValue, FunctionNewValueOrigin.SnapshotRecall);
            }
        }

        public void FireToCrossfade(ISnapshotCrossfadeCollection crossfadeCollection, SnapshotFilterArgs filterArgs)
        {
            if (m_somethingToFire)
            {
                AddToCrossfadeCollection(crossfadeCollection, filterArgs);
            }
        }

        public void PendingChanges(ref bool changes, ISnapshotFilter filter, PendingChangesMode changesMode)
        {
            if (!StoreAllowed(filter))
            {
                return;
            }

            ValueEventArgs baseline = changesMode == PendingChangesMode.FromDefault ? GenericFunction.InitValue : CurrentSnapshotValue;
            if (!GetUngroupedValueToUse().Equals(baseline))
            {
                changes = true;
            }
        }

        public void SetFilter(ISnapshotFilter snapFilt, FilterSetMode setMode, SnapshotFilterArgs filtArgs)
        {
            if (setMode != FilterSetMode.Recall)
            {
                storeFilter = snapFilt;
            }

            if (setMode != FilterSetMode.Store)
            {
                recallFilter = snapFilt;
            }

            filterArgs = filtArgs;
        }

        /// <summary>
        /// The storage of the function a memento names; the latest made wins.
        /// </summary>
        private static SnapshotStorageGenericStorage FindStorage(SnapshotGenericStorageMemento memento)
        {
            lock (s_storages)
            {
                // The storages are indexed by their function's id, again whenever storages were made since: a
                // snapshot's fire reconnects each of its mementos, which a search of every storage made too slow.
                if (s_storageIndexCount != s_storages.Count)
                {
                    s_storageIndex.Clear();
                    foreach (var storage in s_storages)
                    {
                        if (storage.GenericFunction.GenericAssignerFunction is AssignableFunction id)
                        {
                            s_storageIndex[Tuple.Create(id.Name, id.Regularity, id.Regular, id.Index)] = storage;
                        }
                    }
                    s_storageIndexCount = s_storages.Count;
                }
                s_storageIndex.TryGetValue(Tuple.Create(memento.Name, memento.Regularity, memento.Regular, memento.Index), out var found);
                return found;
            }
        }

        private static readonly Dictionary<Tuple<string, AssignerRegularity, int, int>, SnapshotStorageGenericStorage> s_storageIndex =
            new Dictionary<Tuple<string, AssignerRegularity, int, int>, SnapshotStorageGenericStorage>();

        private static int s_storageIndexCount = -1;

        /// <summary>
        /// One function's value in a snapshot, named by the function's name, regularity, regular
        /// and index. A regular or index of -1 and an unset regularity match any.
        /// </summary>
        [ProtoContract]
        [DataContract]
        public class SnapshotGenericStorageMemento : ISnapshotMemento, ICloneable
        {
            private SnapshotStorageGenericStorage owner;

            public SnapshotGenericStorageMemento()
            {
            }

            public SnapshotGenericStorageMemento(SnapshotStorageGenericStorage owner, ValueEventArgs value)
            {
                this.owner = owner;
                AssignableFunction id = owner.GenericFunction.GenericAssignerFunction;
                Name = id.Name;
                Regularity = id.Regularity;
                Regular = id.Regular;
                Index = id.Index;
                AutoSection = owner.AutoSection;
                Value = value;
            }

            [DataMember]
            [ProtoMember(1)]
            public string Name { get; set; }

            [DataMember]
            [ProtoMember(2)]
            public AssignerRegularity Regularity { get; set; }

            [DataMember]
            [ProtoMember(3)]
            public int Regular { get; set; }

            [DataMember]
            [ProtoMember(4)]
            public int Index { get; set; }

            [DataMember]
            [ProtoMember(5)]
            public ValueEventArgs Value { get; set; }

            [DataMember]
            [ProtoMember(6)]
            public AutoSection AutoSection { get; set; }

            public int VisitorId { get; set; }

            public object Clone()
            {
                return MemberwiseClone();
            }

            private bool Allowed(ISnapshotFilter snapFilt, SnapshotFilterArgs filterArgs)
            {
                return snapFilt == null || snapFilt.Store(filterArgs?.Regular ?? Regular, filterArgs?.Regularity ?? Regularity, AutoSection);
            }

            public void InjectIncoming()
            {
                if (owner != null)
                {
                    owner.m_currentMemento = (SnapshotGenericStorageMemento)Clone();
                }
            }

            public void SetCurrentMemento()
            {
                if (owner != null)
                {
                    owner.m_currentMemento = this;
                }
            }

            public void ClearSnapshottablesCurrentMemento()
            {
                owner?.ClearCurrentMemento();
            }

            public void Reconnect(bool tryReconnectSlaves)
            {
                owner = FindStorage(this);
            }

            public void ReconnectToThis(int regular, AssignerRegularity regularity, bool warningNotExpected = true)
            {
                Regular = regular;
                Regularity = regularity;
                Reconnect(false);
                if (owner == null && warningNotExpected)
                {
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "ReconnectToThis: no function for {0}", this);
                }
            }

            public void UpgradeDowngrade(ISnapshot snapshot, int automationVersion, UpgradeDowngrade upgradeDowngrade, List<UpgradeDowngradeMetadata> upgradeDowngradeMetadata)
            {
                if (upgradeDowngrade != GenericFunctionLib.UpgradeDowngrade.Upgrade || Name == null)
                {
                    return;
                }

                List<KeyValuePair<ISnapshotStorageGenericStorageUpgrader, AssignerRegularity?>> upgraders;
                lock (s_upgraders)
                {
                    if (!s_upgraders.TryGetValue(Name, out upgraders))
                    {
                        return;
                    }

                    upgraders = upgraders.ToList();
                }

                foreach (var upgrader in upgraders.Where(u => u.Value == null || u.Value == Regularity))
                {
                    upgrader.Key.UpgradeMemento(snapshot, automationVersion, this);
                }
            }

            public void InjectForEdit()
            {
                if (owner != null)
                {
                    owner.m_editMemento = this;
                }
            }

            public void ClearEditMemento()
            {
                if (owner != null && owner.m_editMemento == this)
                {
                    owner.m_editMemento = null;
                }
            }

            public void MergeChanges(ISnapshot mergeSnapshot, ISnapshotFilter filter, StoreMode storeMode)
            {
                if (!Allowed(filter, null))
                {
                    return;
                }

                if (mergeSnapshot.FindWithSameIdentity(this, false) is SnapshotGenericStorageMemento found)
                {
                    found.Value = Value;
                }
                else
                {
                    mergeSnapshot.Add((SnapshotGenericStorageMemento)Clone());
                }
            }

            public bool SameIdentity(ISnapshotMemento memento, bool excludeRegular)
            {
                return memento is SnapshotGenericStorageMemento other && Name == other.Name &&
                       (Regularity == AssignerRegularity.NotSet || other.Regularity == AssignerRegularity.NotSet || Regularity == other.Regularity) &&
                       (excludeRegular || Regular == -1 || other.Regular == -1 || Regular == other.Regular) &&
                       (Index == -1 || other.Index == -1 || Index == other.Index);
            }

            public bool SameIdentityAndValue(ISnapshotMemento memento, string diagPreamble = null)
            {
                bool same = SameIdentity(memento, false) && Equals(Value, ((SnapshotGenericStorageMemento)memento).Value);
                if (diagPreamble != null)
                {
                    Console.WriteLine("{0}{1} against {2}: {3}", diagPreamble, this, memento, same);
                }

                return same;
            }

            public void RollModify(ISnapshotMemento rollMem, ISnapshotFilter snapFilt, SnapshotFilterArgs filterArgs, bool combineMode)
            {
                if (Allowed(snapFilt, filterArgs))
                {
                    Value = ((SnapshotGenericStorageMemento)rollMem).Value;
                }
            }

            public ISnapshotMemento RollAdd(ISnapshot snapshot, ISnapshotFilter snapFilt, SnapshotFilterArgs filterArgs, bool combineMode)
            {
                if (!Allowed(snapFilt, filterArgs))
                {
                    return null;
                }

                var added = (SnapshotGenericStorageMemento)Clone();
                snapshot.Add(added);
                return added;
            }

            public bool RollRemove(ISnapshotFilter snapFilt, SnapshotFilterArgs filterArgs)
            {
                return Allowed(snapFilt, filterArgs);
            }

            public void Show(string preamble)
            {
                Console.WriteLine("{0}{1}", preamble, this);
            }

            public void FireEditMemento()
            {
                owner?.PlayoutValue(Value, FunctionNewValueOrigin.SnapshotRecall);
            }

            public void RemoveAllMementosWhichMatchThisMementosIdentity(ISnapshotMemento mementoToMatch)
            {
                // A function's memento holds no mementos of its own.
            }

            public void MementoGoing()
            {
                if (owner != null)
                {
                    if (owner.m_currentMemento == this)
                    {
                        owner.m_currentMemento = null;
                    }

                    if (owner.m_editMemento == this)
                    {
                        owner.m_editMemento = null;
                    }
                }
            }

            public int PurgeDuplicates()
            {
                return 0;
            }

            public int PurgeDefaultValues()
            {
                return 0;
            }

            public int PurgeInvalidMementos()
            {
                return 0;
            }

            /// <summary>
            /// A memento without a value, or whose function is not there, is invalid. A loaded memento is purged
            /// before it is reconnected, so its function is looked up.
            /// </summary>
            public bool IsInvalid()
            {
                return Value == null || (owner ?? FindStorage(this)) == null;
            }

            public bool IsDefaultValue()
            {
                return owner != null && Equals(Value, owner.GenericFunction.InitValue);
            }

            public void Subtract(ISnapshotMemento subtractMemento, string diagPremable = null)
            {
                // One value has nothing left to subtract once it differs.
            }

            public void ForEveryMemento(Action<ISnapshotMemento> callback)
            {
                callback(this);
            }

            public override string ToString()
            {
                return string.Format("{0} {1} {2} {3} = {4}", Name, Regularity, Regular, Index, Value);
            }
        }

        #endregion
    }
}
