using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;

using ProtoBuf;

using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;
using static PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage;

namespace PRIRORA.AudioServer.Snapshots
{
    // A named collection of mementos
    [DataContract]
    [KnownType(nameof(GetKnownMementoTypes))]
    [ProtoContract(IgnoreListHandling = true)]
    [ProtoInclude(100, typeof(PRIRORA.AudioServer.CueAutomation.Scene))]
    public class Snapshot : ISnapshot, ICloneable
    {
        // All known memento types. Memento types need to be registered
        // for snapshot serialization/deserialization to work.
        private static readonly List<Type> s_knownMementoTypes = new List<Type> {
            typeof(SnapshotGenericStorageMemento)
        };

        // When mementos are updated into snapshots, it's possible for
        // the mementos to be put into other snapshots as well. In order
        // for the mementos to not removed from a snapshot the mementos
        // were intended for, ISnapshotFilter.Go() should return false when
        // called on a memento in one snapshot if it got to be in that
        // snapshot by being copied from another snapshot in the same call.
        //  
        // To accomplish this, the ISnapshotFilter.Go() implementation can
        // check the VisitorId in ISnapshotMemento and see if the memento
        // being checked has the same Id as a variable held in ISnapshotFilter 
        // set by a call to GetUniqueVisitorId prior to visiting these mementos.
        private static int s_visitorIdCount;
        /// <summary>
        /// Guards only the shared visitor id counter, so every snapshot instance draws from one
        /// sequence.
        /// </summary>
        private static readonly object s_visitorIdCountLock = new object();

        /// <summary>
        /// Shared by all snapshots. At Warning level the purge-invalid trace messages are written.
        /// </summary>
        private static readonly SeverityTraceSource s_trace =
                new SeverityTraceSource("Snapshot", SourceLevels.Warning);

        /// <summary>
        /// Static events, so a handler added here hears upgrades and downgrades of every snapshot.
        /// Handlers stay registered until removed.
        /// </summary>
        public static event EventHandler<SnapshotUpgradeDowngradeEventArgs> SnapshotUpgradeStart;
        public static event EventHandler<SnapshotUpgradeDowngradeEventArgs> SnapshotUpgradeComplete;
        public static event EventHandler<SnapshotUpgradeDowngradeEventArgs> SnapshotDowngradeStart;
        public static event EventHandler<SnapshotUpgradeDowngradeEventArgs> SnapshotDowngradeComplete;

            
        /// <summary>
        /// The KnownType attribute names this method by string, so it must keep this exact name.
        /// </summary>
        [Obfuscation(Exclude = true, Feature = "renaming")]
        private static IEnumerable<Type> GetKnownMementoTypes()
        {
            // The live list is handed out, so types registered later are still seen by serializers
            // that read it afterwards.
            return s_knownMementoTypes;
        }
        /// <summary>
        /// Register every memento type before the first serialize or deserialize. The list has no
        /// lock and no duplicate check, so register once, at startup.
        /// </summary>
        public static void RegisterKnownMementoType(Type type)
        {
            s_knownMementoTypes.Add(type);
        }

        // constructors ------------------------------------------------

        public Snapshot()
        {
        }

        // event triggers ----------------------------------------------

        private void RaiseSnapshotUpgradeStart(SnapshotUpgradeDowngradeEventArgs e)
        {
            // All four raise helpers pass this snapshot as sender. Handlers run on the calling
            // thread, outside the memento lock.
            SnapshotUpgradeStart?.Invoke(this, e);
        }

        private void RaiseSnapshotUpgradeComplete(SnapshotUpgradeDowngradeEventArgs e)
        {
            SnapshotUpgradeComplete?.Invoke(this, e);
        }

        private void RaiseSnapshotDowngradeStart(SnapshotUpgradeDowngradeEventArgs e)
        {
            SnapshotDowngradeStart?.Invoke(this, e);
        }

        private void RaiseSnapshotDowngradeComplete(SnapshotUpgradeDowngradeEventArgs e)
        {
            SnapshotDowngradeComplete?.Invoke(this, e);
        }

        // Returns a monotonically increasing a unique id for passing to ISnapshotMemento
        // to give them a chance to avoid double-counting during snapshot combine operations.
        private int GetUniqueVisitorId()
        {
            // A lock rather than an unlocked increment, so two concurrent RollUp calls never get
            // the same id.
            lock (s_visitorIdCountLock)
            {
                // Starts at 1, so a memento whose VisitorId is still the int default of 0 never
                // matches a fresh id. Wraps after int.MaxValue calls.
                return ++s_visitorIdCount;
            }
        }

        // ICloneable implementation -----------------------------------

        public virtual object Clone()
        {
            Snapshot clone;
            // MemberwiseClone shares the memento list and the lock object, so both are replaced
            // before anything is added.
            clone = (Snapshot)MemberwiseClone();
            clone.m_mementos = new List<ISnapshotMemento>();
            // The clone needs its own lock. If it shared this one, locking either snapshot would
            // block the other.
            clone.m_snapLock = new object();

            lock (m_snapLock)
            {
                foreach (ISnapshotMemento memento in m_mementos)
                {
                    // Each memento must implement ICloneable or this cast throws. A child snapshot
                    // inside a memento is cloned by that memento's own Clone.
                    clone.Add((ISnapshotMemento)((ICloneable)memento).Clone());
                }
            }

            return clone;
        }


        // implicit interface implementation actions -------------------

        [DataMember]
        [ProtoMember(1)]
        List<ISnapshotMemento> m_mementos = new List<ISnapshotMemento>();
       

        /// <summary>
        /// Returns the live list without copying it. Callers that enumerate it must hold
        /// SnapLock(), as Subtract does with the other snapshot.
        /// </summary>
        public IEnumerable<ISnapshotMemento> Mementos { get => m_mementos; }

        // object used for taking a lock on during iteration over the collection
        // taken by Mementos
        private object m_snapLock = new object();
        /// <summary>
        /// The lock is replaced after deserialization, so fetch it again each time rather than
        /// caching it across a load.
        /// </summary>
        public object SnapLock()
        {
            return m_snapLock;
        }

        /// <summary>
        /// Returns true for an empty snapshot.
        /// </summary>
        public bool AllDefaultValues()
        {
            lock (m_snapLock)
            {
                foreach (ISnapshotMemento memento in m_mementos)
                {
                    if (!memento.IsDefaultValue())
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false for an empty snapshot.
        /// </summary>
        public bool AnyInvalidValues()
        {
            lock (m_snapLock)
            {
                foreach (ISnapshotMemento memento in m_mementos)
                {
                    if (memento.IsInvalid())
                        return true;
                }
            }
            return false;
        }

        public int NumMementos
        {
            get
            {
                // Read without the lock, so the count can be stale while another thread is
                // changing the list.
                return m_mementos.Count;
            }
        }


        public void Add(ISnapshotMemento memento)
        {
            lock (m_snapLock)
            {
                // Duplicates are allowed here. AllPurgeDuplicates removes them later.
                m_mementos.Add(memento);
            }
        }

        public void AddList(IEnumerable<ISnapshotMemento> mementos)
        {
            lock (m_snapLock)
            {
                // The argument is enumerated inside the lock. Passing this snapshot's own Mementos
                // would throw because the list changes while it is read.
                m_mementos.AddRange(mementos);
            }
        }

        /// <summary>
        /// Memento objects are shared, not copied, so a later edit through either snapshot shows in
        /// both.
        /// </summary>
        public void AddMementosFromSnapshot(Snapshot snapshot)
        {
            lock (m_snapLock)
            {
                // The other snapshot's lock is not taken here. Passing this same snapshot adds its
                // contents a second time.
                m_mementos.AddRange(snapshot.m_mementos);
            }
        }

        /// <summary>
        /// Removes each of mementos in list passed (won't remove quiet changes)
        /// </summary>
        /// <param name="mementos">List containing mementos to remove</param>
        public void RemoveList(IEnumerable<ISnapshotMemento> mementos)
        {
            lock (m_snapLock)
            {
                foreach (ISnapshotMemento memento in mementos)
                {
                    // List.Remove uses Equals and removes only the first match, so a duplicate
                    // entry stays.
                    m_mementos.Remove(memento);
                }
            }
        }

        // Remove all mementos in Subtract Snapshot from this snapshot.
        // Removes mementos with same identity and value.
        // For mementos with the same identity, but different value: calls memento.Subtract(...)
        //     which decomposes into complex types with subtraction
        // diagPreamble != null implies diagnostics on.        
        public void Subtract(Snapshot subtractShot, string diagPreamble = null)
        {
            if (diagPreamble != null)
                Console.WriteLine("{0}SUBTRACT START", diagPreamble);

            // The lock order here is the other snapshot, then this one, for each removal. A caller
            // that takes the two locks in the opposite order on another thread can deadlock.
            lock (subtractShot.SnapLock())
            {
                foreach (ISnapshotMemento st in subtractShot.Mementos)
                {
                    // The first match only. If there are duplicates, later copies are left
                    // untouched.
                    ISnapshotMemento o = FindWithSameIdentity(st);
                    if (o != null)
                    {
                        if (diagPreamble != null)
                            Console.WriteLine("{0}  Subtract Found with same identity {1}", diagPreamble, o);

                        if (o.SameIdentityAndValue(st, diagPreamble == null ? null : diagPreamble + "  "))
                        {
                            if (diagPreamble != null)
                                Console.WriteLine("{0}  Subtract AND has SAME IDENTITY & VAL so removing...", diagPreamble);
                            
                            lock (m_snapLock)
                            {
                                // Removal happens while subtractShot's list is being enumerated.
                                // If both are the same snapshot, this throws.
                                m_mementos.Remove(o);
                            }
                        }
                        else
                        {
                            if (diagPreamble != null)
                                Console.WriteLine("{0}  Subtract NOT SAME IDENTITY & VAL so calling subtract on it...", diagPreamble);
                            // Identity matches but the value differs, so the memento trims itself.
                            // It stays in the list even if that leaves it empty.
                            o.Subtract(st, diagPreamble == null ? null : diagPreamble + "  ");
                        }
                    }
                }

            }

            if (diagPreamble != null)
                Console.WriteLine("{0}SUBTRACT END", diagPreamble);
        }

        // Remove all mementos in 'rollSnap' from this snapshot which match the filter. Unless combineMode is on,
        // then mementos present in this snapshot will be modified to match the values contained within rollSnap.
        public void RollUp(ISnapshot rollSnap, ISnapshotFilter snapFilt, SnapshotFilterArgs filterArgs, bool excludeRegular, bool combineMode)
        {
            // The id marks every memento touched in this pass, so the remove step below spares
            // them.
            int visitorId = GetUniqueVisitorId();

            // rollSnap must be a Snapshot or these casts throw.
            lock (((Snapshot)rollSnap).m_snapLock)
            {
                foreach (ISnapshotMemento iroMem in ((Snapshot)rollSnap).m_mementos)
                {
                    ISnapshotMemento found = FindWithSameIdentity(iroMem, excludeRegular);
                    if (found != null)
                    {
                        // The id is stamped after RollModify, so any id the memento sets inside
                        // RollModify is overwritten.
                        found.RollModify(iroMem, snapFilt, filterArgs, combineMode);
                        found.VisitorId = visitorId;
                    }
                    else
                    {
                        // Since this memento will be persisted unmodified by the above on the rollSnapshot, we
                        // need to mark this in the datastore so that on the next profile traversal it is not
                        // caught by the remove step below.
                        var addedMemento = iroMem.RollAdd(this, snapFilt, filterArgs, combineMode);
                        // RollAdd may decline, returning null. Nothing is marked then.
                        if (addedMemento != null) { addedMemento.VisitorId = visitorId; }
                    }
                }
            }
            // Combine mode only adds or modifies. Otherwise, any of this snapshot's mementos that
            // were not visited in this pass are removed if RollRemove agrees.
            if (!combineMode)
            {
                lock (m_snapLock)
                {
                    // The id check is evaluated first, so RollRemove is never called on a memento
                    // visited in this pass.
                    m_mementos.RemoveAll(iroMem => iroMem.VisitorId != visitorId && iroMem.RollRemove(snapFilt, filterArgs));
                }
            }
        }

        // Attempt to find the memento with the same identity as the passed in memento. optionally excludes regulars.
        public ISnapshotMemento FindWithSameIdentity(ISnapshotMemento memento, bool excludeRegular = false)
        {
            lock (m_snapLock)
            {
                // Returns the first match in list order, or null.
                return m_mementos.Find(
                    delegate (ISnapshotMemento m)
                    {
                        return m.SameIdentity(memento, excludeRegular);
                    }
                );
            }
        }

        // Purge duplicate mementos from the snapshot (e.g. two mementos which refer to control ack: 0, index: 12).
        // Used after changing which inputs point to which datastore slots.
        // This will be called frequently during recalls because of the constant remapping.
        public int AllPurgeDuplicates(bool excludeRegular = false)
        {
            int count = 0;
        
            lock (m_snapLock)
            {
                // Build just one list entry per uniquely identified memento (effectively 
                // eliminating any duplicates).
                List<ISnapshotMemento> noDuplicates = new List<ISnapshotMemento>(m_mementos.Count);
                foreach (ISnapshotMemento memento in m_mementos)
                {
                    // The lookup is linear, so the whole pass is quadratic in the memento count.
                    var existingIndex = noDuplicates.FindIndex(m => m.SameIdentity(memento, excludeRegular));
                    if (existingIndex != -1)
                    {
                        // The later duplicate replaces the earlier one but keeps the earlier
                        // position. For example, A1, B, A2 becomes A2, B, with a count of 1.
                        noDuplicates[existingIndex] = memento;
                        count++;
                    }
                    else
                    {
                        noDuplicates.Add(memento);
                    }
                }
                // The list object is swapped for a new one. Anyone holding the old Mementos
                // enumerable keeps the stale list.
                m_mementos = noDuplicates;

                // Then filter any child mementos the same way.
                foreach (ISnapshotMemento memento in m_mementos)
                {
                    // Each child is purged after this level is deduplicated, so discarded
                    // duplicates are never visited.
                    count += memento.PurgeDuplicates();
                }
            }
            return count;
        }

        // Purging default value mementos from the snapshot. Purging zero valued gain is handled separately.
        // This should be called occasionally, after a snapshot has been stripped of the mementos which 
        // specify non-defaults for a given instances, leaving some lingering (default valued) mementos
        // for the instanc.
        public int AllPurgeDefaultValues()
        {
            int count = 0;

            lock (m_snapLock)
            {
                foreach (ISnapshotMemento memento in m_mementos)
                {
                    // Children are purged first, so a memento that becomes all-default by losing
                    // its children is then removed by the next step.
                    count += memento.PurgeDefaultValues();
                }

                int num1 = m_mementos.Count;
                m_mementos.RemoveAll(m => m.IsDefaultValue());
                // Count = child removals + top-level removals. For example, 3 + (10 - 7) = 6.
                count += (num1 - m_mementos.Count);
            }
            return count;
        }

        // Purging invalid mementos from the snapshot.
        // Only may be done after all instances have been created.
        // e.g. Any control acks higher than we currently have may not be restored
        // because we are switching to legacy card mode.
        public int AllPurgeInvalidMementos()
        {
            int count = 0;

            lock (m_snapLock)
            {
                foreach (ISnapshotMemento memento in m_mementos)
                {
                    // Children are purged before the parent's own IsInvalid check, as in
                    // AllPurgeDefaultValues.
                    count += memento.PurgeInvalidMementos();
                }

                int num1 = m_mementos.Count;
                // Each removal is traced at Warning level, so every one appears under the default
                // trace level.
                m_mementos.RemoveAll(m => {
                    if (m.IsInvalid())
                    {
                        s_trace.TraceEvent(TraceEventType.Warning, 0, "Purging invalid memento {0}", m);
                        return true;
                    }
                    return false;

                });
                count += (num1 - m_mementos.Count);
            }
            return count;
        }

        // Call InjectIncoming on each memento
        public void AllInjectIncoming()
        {
            lock (m_snapLock)
            {
                foreach (ISnapshotMemento memento in m_mementos)
                {
                    memento.InjectIncoming();
                }
            }
        }

        // Call SetCurrentMemento on each snapshot. This can be useful if needing to speed through setting up the recall
        // of a recall shot, but provides incorrect current shot values.
        public void AllSetCurrentMemento()
        {
            lock (m_snapLock)
            {
                foreach (ISnapshotMemento memento in m_mementos)
                {
                    memento.SetCurrentMemento();
                }
            }
        }

        // Call ClearSnapshottablesCurrentMemento on each memento.
        public void AllClearSnapshottablesCurrentMemento()
        {
            lock (m_snapLock)
            {
                foreach (ISnapshotMemento memento in m_mementos)
                {
                    memento.ClearSnapshottablesCurrentMemento();
                }
            }
        }

        // When deserializing a Snapshot, this function recreates the snapshot lock.
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {

        }
        [OnDeserialized]
        public void OnDeserialised(StreamingContext context)
        {
            // Deserialization can skip field initializers, which would leave the lock null. Every
            // method here locks on it.
            m_snapLock = new object();
        }

        // run memento.Reconnect on each snapshot (tells mementos to remap their slots after deserialization). If
        // tryReconnectSlaves is set the mementos will also tell their slaves to refresh their remaps.
        public void AllReconnect(bool tryReconnectSlaves)
        {
            lock (m_snapLock)
            {
                // Reconnect all mementos to the corresponding object
                foreach (ISnapshotMemento memento in m_mementos)
                {
                    memento.Reconnect(tryReconnectSlaves);
                }
            }
        }

        // After adding a new object to a server, it is necessary to allow all existing mementos to check if they should not now
        // be mapped to the new instance. For example it is common to store an input in a source pickoff memento, however legacy
        // vccas can only have 8 sources for an input; if a new input pickoff instance were added to a legacy vcca it should know
        // not to point to the existing mementos, which are practically in the legacy memory area.
        public void AllReconnectToThis(int regular, AssignerRegularity regularity, bool warningNotExpected = true)
        {
            lock (m_snapLock)
            {
                // Reconnect all mementos to the corresponding object
                foreach (ISnapshotMemento memento in m_mementos)
                {
                    memento.ReconnectToThis(regular, regularity, warningNotExpected);
                }
            }
        }

        // Switch between automation protocol versions. In all cases this must call some form of Memento.Reconnect; for
        // example moving to a lower automation protocol usually means things like switching to legacy channel mode, in
        // which case applying input source mementos to the status server will incorrectly cause datastores to be requested
        // which are not allowed in legacy channel mode; they must be remapped.
        public void AllUpgradeDowngrade(
            UpgradeDowngrade upgradeDowngrade, 
            int automationVersion, 
            List<UpgradeDowngradeMetadata> upgradeDowngradeMetadata = null)
        {
            // The same args instance goes to both the start and the complete events.
            var args = new SnapshotUpgradeDowngradeEventArgs(this, automationVersion, upgradeDowngradeMetadata);

            // Any value other than Upgrade is treated as a downgrade.
            if (upgradeDowngrade == UpgradeDowngrade.Upgrade)
                RaiseSnapshotUpgradeStart(args);
            else
                RaiseSnapshotDowngradeStart(args);

            // Start handlers run before the lock is taken, and complete handlers after it is
            // released. So handlers can lock this snapshot without deadlocking.
            lock (m_snapLock)
            {
                foreach (ISnapshotMemento memento in m_mementos)
                {
                    // The snapshot is passed in, but mementos must not add to or remove from its
                    // list here, because it is being enumerated.
                    memento.UpgradeDowngrade(this, automationVersion, upgradeDowngrade, upgradeDowngradeMetadata);
                }
            }

            if (upgradeDowngrade == UpgradeDowngrade.Upgrade)
                RaiseSnapshotUpgradeComplete(args);
            else
                RaiseSnapshotDowngradeComplete(args);
        }

        // For overloaded mementos, which are automated via some means other than simply firing the memento - 
        // e.g. position mementos store a percentage, which needs to have the absolute x value injected before
        // firing the memento.
        public void AllInjectForEdit()
        {
            lock (m_snapLock)
            {
                foreach (ISnapshotMemento memento in m_mementos)
                {
                    memento.InjectForEdit();
                }
            }
        }

        // Call this after firing edit mementos, to clear the edit memento. This can be skipped for performance
        // purposes when there shouldn't be any edit mementos (i.e. EnsembleInSceneBin).
        public void AllClearEditMemento()
        {
            lock (m_snapLock)
            {
                foreach (ISnapshotMemento memento in m_mementos)
                {
                    memento.ClearEditMemento();
                }
            }
        }

        // Merge recalled changes into a storage snapshot, which may already contain lingering edits since the last store.
        // Specific merging behavior for quiet/normal/super quiet are in the mementos which override ISnapshotMemento::MergeChanges.
        public void AllMergeChanges(ISnapshot mergeSnapshot, ISnapshotFilter filter, StoreMode storeMode)
        {
            lock (m_snapLock)
            {
                foreach (ISnapshotMemento memento in m_mementos)
                {
                    memento.MergeChanges(mergeSnapshot, filter, storeMode);
                }
            }
        }

        // For debugging only, display string representations of the proto objects in the shot. The optional preamble can
        // be used to indent the strings. This function is recursive.
        public void ShowMementos(string preamble = "")
        {
            lock (m_snapLock)
            {
                foreach (ISnapshotMemento memento in m_mementos)
                {
                    memento.Show(preamble);
                }
            }
        }

        // After modifying stored destination rows, segments or sources edits which refer to these instances must be
        // updated to correctly reference them.
        public void AllFireEditMemento(ISnapshotFilter recallFilter = null)
        {
            lock (m_snapLock)
            {
                foreach (ISnapshotMemento memento in m_mementos)
                {
                    memento.FireEditMemento();
                }
            }
        }

        // Delete a set of mementos which match controlAck. Could accidentally grab more than one control per ack, if,
        // for example, a segment is stored in a source pickoff or a destination row. Use caution when calling this function.
        // If there were an issue with lost DSP, one would need to call this on the MementoGenericStorageControlAck whose deletion
        // had failed.
        public void RemoveAllMementosWhichMatchThisMementosIdentity(ISnapshotMemento mementoToMatch)
        {
            lock (m_snapLock)
            {
                // There could be two of the same memento to remove, for example when a segment is stored in a source
                // pickoff or desination row; so find any which match, then remove them after calling MementoGoing().
                var matches = m_mementos.FindAll(m => m.SameIdentity(mementoToMatch, excludeRegular: false));
                // RemoveAll is skipped when nothing matched, which saves a second scan.
                bool callRemoveAll = false;
                foreach (var memento in matches)
                {
                    memento.MementoGoing();
                    callRemoveAll = true;
                }
                if (callRemoveAll)
                {
                    // The same predicate as FindAll, so exactly the notified mementos are removed.
                    m_mementos.RemoveAll(m => m.SameIdentity(mementoToMatch, excludeRegular: false));
                }

                // Recurse into child Snapshots. There's no need to call MementoGoing on a child Snapshot, so traversing directly
                // into this loop should be fine.
                foreach (var memento in m_mementos)
                {
                    // Recursion reaches only the remaining mementos, so the removed ones are never
                    // asked to search their children.
                    memento.RemoveAllMementosWhichMatchThisMementosIdentity(mementoToMatch);
                }
            }
        }

        // Call MementoGoing on every memento in this Snapshot, this is the preferred method of calling this function prior
        // to clearing out the list of mementos.
        public void AllMementoGoing()
        {
            lock (m_snapLock)
            {
                foreach (ISnapshotMemento memento in m_mementos)
                {
                    memento.MementoGoing();
                }
            }
        }

        public bool AllRollRemove(ISnapshotFilter snapFilt, SnapshotFilterArgs filterArgs)
        {
            lock (m_snapLock)
            {
                // The removal is recursive. Each memento decides for itself, possibly after
                // pruning its own children.
                this.m_mementos.RemoveAll(m => m.RollRemove(snapFilt, filterArgs));
            }
            // Read after the lock is released, so a concurrent Add can make this result stale.
            return this.m_mementos.Count == 0;
        }

        // diagPreamble != null implies diagnostics on.
        public bool AllSameIdentityAndValue(Snapshot snapshot, string diagPreamble = null)
        {
            // The lock order is this snapshot, then the other. A concurrent call with the
            // arguments swapped can deadlock.
            lock (m_snapLock)
            {
                lock (snapshot.SnapLock())
                {
                    if (diagPreamble != null)
                        Console.WriteLine("{0}AllSameIdentityAndValue checking...", diagPreamble);

                    // The count check comes first, so lists of different lengths are never indexed
                    // past the end.
                    if (NumMementos != snapshot.NumMementos)
                    {
                        if (diagPreamble != null)
                            Console.WriteLine("{0}AllSameIdentityAndValue num mementos different {1} VS {2}.", diagPreamble, NumMementos, snapshot.NumMementos);

                        return false;
                    }

                    // The comparison is positional, so the same mementos in a different order
                    // compare as unequal.
                    for (int index = 0; index < m_mementos.Count; index++)
                    {
                        if (!m_mementos[index].SameIdentityAndValue(snapshot.m_mementos[index],
                                diagPreamble == null ? null : diagPreamble + "  "))
                        {
                            if (diagPreamble != null)
                                Console.WriteLine("{0}AllSameIdentityAndValue mementos differ", diagPreamble);

                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Depth-first pre-order. Each memento is passed to the callback before its children.
        /// </summary>
        public void ForEveryMemento(Action<ISnapshotMemento> callback)
        {
            lock (m_snapLock)
            {
                foreach (var memento in m_mementos)
                {
                    // The callback runs under the lock, so it must not add to or remove from this
                    // snapshot.
                    callback(memento);
                    memento.ForEveryMemento(callback);
                }
            }
        }
        
    }
}
