/*
 * Keeps a master path's format, meaning the set of slave paths allocated one per format component,
 * along with which processing block types are switched off, and records and restores this state in
 * snapshots. PathFormatter owns the master path (m_selectionResolver), a list of slave paths taken
 * from and returned to a ReferenceDictionary, the deactivated-type set and one Activate function
 * per block type. Its nested memento holds a format id, the deactivated types, one master snapshot
 * and one snapshot per slave. Store calls build mementos and then fill them through
 * StoreMasterAndSlaves. Fire first re-applies the format through CopyAssembly and then pushes
 * master and slave snapshots onto the paths, pairing slave snapshots with slave paths by index
 * only when their counts match. m_pathPackageLock guards the slave list and
 * m_deactivatedProcessingBlockTypesLock guards the deactivated set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using AudioServer;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using SelectionResolver = AudioServer.SelectionResolver;

namespace PRIRORA.AudioServer.PathLib
{
    /// <summary>
    /// Joins snapshot participation (ISnapshottable), DSP allocation (GroupSettings) and block
    /// activation for one master path identified by m_regularity and m_regular.
    /// </summary>
    internal class PathFormatter : ISnapshottable, GroupSettings, MethodCollection
    {
        /// <summary>
        /// The path mementos are known to the snapshots' serializers (presets, show files).
        /// </summary>
        static PathFormatter()
        {
            // A static constructor runs once, before the first PathFormatter is created or any
            // static member is used, so the memento type is registered before any path can produce
            // one.
            Snapshot.RegisterKnownMementoType(typeof(PathFormatterMemento));
        }

        /// <summary>
        /// Only members tagged DataMember/ProtoMember 1–6 are serialised. The owner link and
        /// visitor id are not, so a deserialised memento has no owner until Reconnect or
        /// ReconnectToThis looks the path up again.
        /// </summary>
        [DataContract, ProtoContract]
        public class PathFormatterMemento : ISnapshotMemento, ICloneable
        {
            /// <summary>
            /// Back-reference to the owning formatter. It is null after deserialisation or after a
            /// failed reconnect, and every method that acts through it checks for null first and
            /// then does nothing.
            /// </summary>
            private PathFormatter m_pathFormatter = null;
            [DataMember, ProtoMember(1)] private int m_regular;
            [DataMember, ProtoMember(2)] private AssignerRegularity m_regularity;
            /// <summary>
            /// Null means the format section was not captured because the filter refused it.
            /// FormatId.NoFormatId means it was captured and the path had no format. Recall code
            /// only changes the format when this is non-null.
            /// </summary>
            [DataMember, ProtoMember(3)] private FormatId m_formatId;
            [DataMember, ProtoMember(4)] private Snapshot m_masterSnapshot;
            /// <summary>
            /// One snapshot per format component. Index i belongs to slave path i of the owner. The
            /// list is null when there is no format or the format has no components.
            /// </summary>
            [DataMember, ProtoMember(5)] private List<Snapshot> m_slaveSnapshots;
            /// <summary>
            /// Null when the format section was filtered out. Otherwise it is a private copy of the
            /// owner's set taken at store time.
            /// </summary>
            [DataMember, ProtoMember(6)] private HashSet<Path.ProcessingBlockType> m_deactivatedProcessingBlockTypes;

            private int m_visitorId = 0;

            /// <summary>
            /// Used by the serialisers and by Clone, which fill every field themselves.
            /// </summary>
            private PathFormatterMemento() { }

            /// <summary>
            /// Captures identity, format and deactivated types straight away but leaves every
            /// snapshot empty; StoreMasterAndSlaves fills them afterwards. The owner's store-filter
            /// flag applies unless snapFilt is given, in which case the filter is asked about the
            /// Format section. For example, with a filter that refuses the format, m_formatId and
            /// the type set stay null, yet two empty slave snapshots are still made for a
            /// two-component format when filterSatisfied is true (the default).
            /// </summary>
            public PathFormatterMemento(PathFormatter pathFormatter, ISnapshotFilter snapFilt = null, bool filterSatisfied = true)
            {
                m_pathFormatter = pathFormatter;
                m_regular = m_pathFormatter.IncreaseServer;
                m_regularity = m_pathFormatter.DeleteDevice;

                var format = m_pathFormatter.SearchDatabase();
                bool filterAllows = m_pathFormatter.m_formatFilterAllows;
                if (snapFilt != null)
                {
                    filterAllows = snapFilt.Store(m_regular, m_regularity, AutoSection.Format);
                }
                if (filterAllows)
                {
                    // The set is copied under the owner's lock, so later activation changes on the
                    // path do not alter what this memento recorded.
                    lock (m_pathFormatter.m_deactivatedProcessingBlockTypesLock)
                    {
                        m_deactivatedProcessingBlockTypes = new HashSet<Path.ProcessingBlockType>(m_pathFormatter.m_deactivatedProcessingBlockTypes);
                    }
                    m_formatId = FormatIdForFormat(format);
                }
                m_masterSnapshot = new Snapshot();

                // Slave snapshots exist only for a format with components, and only when the
                // format section is allowed or the caller says the filter is satisfied anyway.
                if (format != null && format.NumComponents > 0 && 
                    (filterAllows || filterSatisfied))
                {
                    m_slaveSnapshots = new List<Snapshot>(format.NumComponents);
                    for (int i = 0; i < format.NumComponents; i++ )
                    {
                        m_slaveSnapshots.Add(new Snapshot());
                    }
                }
            }

            private static readonly SeverityTraceSource logger = new SeverityTraceSource("PathFormatterMemento", SourceLevels.Warning);

            /// <summary>
            /// Shared, never-modified source for the empty set given to mementos being
            /// deserialised.
            /// </summary>
            private static readonly HashSet<Path.ProcessingBlockType> emptyProcessingBlocksTypeSet = new HashSet<Path.ProcessingBlockType>();

            #region serialise
            /// <summary>
            /// Runs before the members are read in. A stream that carries no deactivated types
            /// therefore yields an empty set rather than null.
            /// </summary>
            [OnDeserializing]
            private void BeforeDeserializing(StreamingContext context)
            {
                m_deactivatedProcessingBlockTypes = new HashSet<Path.ProcessingBlockType>(emptyProcessingBlocksTypeSet);
            }
            #endregion

            public FormatId ListMemory
            {
                get
                {
                    return m_formatId;
                }
            }

            public Snapshot ExitPackage
            {
                get
                {
                    return m_masterSnapshot;
                }
            }
            /// <summary>
            /// Returns the live list, not a copy. Callers index it in step with the owner's slave
            /// paths and compare its count with theirs before pairing.
            /// </summary>
            public List<Snapshot> InsertControl
            {
                get
                {
                    return m_slaveSnapshots;
                }
            }
            public HashSet<Path.ProcessingBlockType> FormatStream
            {
                get
                {
                    return m_deactivatedProcessingBlockTypes;
                }
            }

            public int VisitorId
            {
                get
                {
                    return m_visitorId;
                }
                set
                {
                    m_visitorId = value;
                }
            }
            /// <summary>
            /// Produces a deep copy of the snapshots and of the deactivated set, so changes to the
            /// clone's contents do not reach this memento. The owner link is shared, and the
            /// visitor id is not copied.
            /// </summary>
            public object Clone()
            {
                PathFormatterMemento memento = new PathFormatterMemento();
                memento.m_pathFormatter = m_pathFormatter;
                memento.m_regular = m_regular;
                memento.m_regularity = m_regularity;
                memento.m_formatId = m_formatId;
                memento.m_deactivatedProcessingBlockTypes = m_deactivatedProcessingBlockTypes != null ? new HashSet<Path.ProcessingBlockType>(m_deactivatedProcessingBlockTypes) : null;
                memento.m_masterSnapshot = (Snapshot)m_masterSnapshot.Clone();
                if (m_slaveSnapshots != null)
                {
                    memento.m_slaveSnapshots = new List<Snapshot>(m_slaveSnapshots.Count);
                    foreach (var snap in m_slaveSnapshots) memento.m_slaveSnapshots.Add((Snapshot)snap.Clone());
                }
                return memento;
            }

            /// <summary>
            /// Compares only the path identity and ignores format and contents. With excludeRegular
            /// true, PerChan 3 and PerChan 5 count as the same; with it false they do not.
            /// </summary>
            public bool SameIdentity(ISnapshotMemento memento, bool excludeRegular)
            {
                PathFormatterMemento pathFormatterMemento = memento as PathFormatterMemento;

                // The same as long as both are PathFormatterMemento and they have the same type and iteration.
                return pathFormatterMemento != null && ((m_regular == pathFormatterMemento.m_regular || excludeRegular) && m_regularity == pathFormatterMemento.m_regularity);
            }

            /// <summary>
            /// Checks type, identity, format id, deactivated set, slave count, master contents and
            /// then each slave pair, returning false at the first mismatch. A non-null diagPreamble
            /// turns on console tracing, and it gets two extra spaces of indent for nested snapshot
            /// checks.
            /// </summary>
            public bool SameIdentityAndValue(ISnapshotMemento memento, string diagPreamble = null)
            {
                if(diagPreamble != null)
                {
                    System.Console.WriteLine("{0}PathFormatter SameIdentityAndValue checking {1} against {2}", diagPreamble, this, memento);
                }


                PathFormatterMemento pathFormatterMemento = memento as PathFormatterMemento;

                if (pathFormatterMemento == null)
                {
                    if (diagPreamble != null)
                    {
                        System.Console.WriteLine("{0}PathFormatter - type different", diagPreamble);
                    }                    
                    return false;
                }

                if (!SameIdentity(memento, false))
                {
                    if (diagPreamble != null)
                    {
                        System.Console.WriteLine("{0}PathFormatter - identity different", diagPreamble);
                    }
                    return false;
                }

                if (!FormatIdsAreTheSame(m_formatId, pathFormatterMemento.m_formatId))
                {
                    if (diagPreamble != null)
                    {
                        System.Console.WriteLine("{0}PathFormatter - formats different", diagPreamble);
                    }
                    return false;
                }

                // Null matches only null here, so a memento with the format section filtered out
                // differs from one holding an empty set.
                if (!DeactivatedTypesAreTheSame(m_deactivatedProcessingBlockTypes, pathFormatterMemento.m_deactivatedProcessingBlockTypes))
                {
                    if (diagPreamble != null)
                    {
                        System.Console.WriteLine("{0}PathFormatter - deactivated block types different", diagPreamble);
                    }
                    return false;
                }

                // A null slave list counts as zero slaves, so a null list and an empty list
                // compare equal.
                int slaveCount = m_slaveSnapshots == null ? 0 : m_slaveSnapshots.Count;
                int otherSlaveCount = pathFormatterMemento.m_slaveSnapshots == null ? 0 : pathFormatterMemento.m_slaveSnapshots.Count;
                if (slaveCount != otherSlaveCount)
                {
                    if (diagPreamble != null)
                    {
                        System.Console.WriteLine("{0}PathFormatter - slave counts different", diagPreamble);
                    }            
                    return false;
                }

                if(!m_masterSnapshot.AllSameIdentityAndValue(pathFormatterMemento.m_masterSnapshot, diagPreamble == null ? null : diagPreamble + "  "))
                {
                    if (diagPreamble != null)
                    {
                        System.Console.WriteLine("{0}PathFormatter - master snaps different", diagPreamble);
                    }            
                    return false;
                }

                for(int i = 0; i < slaveCount; i++)
                {
                    if (!m_slaveSnapshots[i].AllSameIdentityAndValue(pathFormatterMemento.m_slaveSnapshots[i], diagPreamble == null ? null : diagPreamble + "  "))
                    {
                        if (diagPreamble != null)
                        {
                            System.Console.WriteLine("{0}PathFormatter - slave snaps different", diagPreamble);
                        }            
                        return false;
                    }
                }

                if (diagPreamble != null)
                {
                    System.Console.WriteLine("{0}PathFormatter - the same so return true.", diagPreamble);
                }
                return true;
            }

            /// <summary>
            /// Determines whether this memento differs from defaults and therefore needs to be added to the snapshot.
            /// </summary>
            /// <returns></returns>
            public bool ExtractControl()
            {
                // Example: a memento with a null id or NoFormatId, an empty master snapshot and no
                // slave snapshot holding a memento returns false, and store callers then leave it
                // out of the snapshot.
                if (m_formatId != null && !m_formatId.Equals(FormatId.NoFormatId)) return true;
                if (m_masterSnapshot.NumMementos > 0) return true;
                if(m_slaveSnapshots != null)
                {
                    // An empty list makes Any return false.
                    return m_slaveSnapshots.Any(comp => comp.NumMementos > 0);
                }
                return false;
            }

            /// <summary>
            /// Turns "no format" into the explicit NoFormatId so that the id is null only when the
            /// format is filtered out.
            /// </summary>
            private static FormatId FormatIdForFormat(Format format)
            {
                if(format == null)
                {
                    return FormatId.NoFormatId;
                }
                return format.GetFormatId();
            }

            /// <summary>
            /// Updates the format id and reshapes the slave list to the new format. It returns true
            /// only when the list was replaced or dropped, which tells callers the slave snapshots
            /// are new and must be filled from scratch. Example: going from two slaves to a
            /// four-component format gives four empty snapshots and true; going from two slaves to
            /// a different two-component format keeps the existing slave snapshots and returns
            /// false.
            /// </summary>
            public bool SearchVector(Format format, bool filterSatisfied)
            {
                bool changed = false;
                if (filterSatisfied)
                {
                    m_formatId = FormatIdForFormat(format);
                }
                else
                {
                    // Null, not NoFormatId, marks the format as not stored, so a later recall
                    // leaves the path's format alone.
                    m_formatId = null;
                }

                if (format != null && format.NumComponents > 0)
                {
                    if (m_slaveSnapshots == null || m_slaveSnapshots.Count != format.NumComponents)
                    {
                        m_slaveSnapshots = new List<Snapshot>(format.NumComponents);
                        for (int i = 0; i < format.NumComponents; i++)
                        {
                            m_slaveSnapshots.Add(new Snapshot());
                        }
                        changed = true;
                    }
                }
                else
                {
                    if (m_slaveSnapshots != null)
                    {
                        m_slaveSnapshots = null;
                        changed = true;
                    }
                }
                return changed;
            }

            /// <summary>
            /// Makes this memento the owner's current one without touching the slave snapshots;
            /// SetCurrentMemento also reconnects them.
            /// </summary>
            public void InjectIncoming()
            {
                if(m_pathFormatter != null)
                {
                    m_pathFormatter.m_currentMemento = this;
                }
            }

            /// <summary>
            /// Looks the Format up by id on every call, and a null id gives null. Callers compare
            /// the result by reference with the owner's m_currentFormat.
            /// </summary>
            public Format EditSymbol()
            {
                if(m_formatId != null)
                {
                    return Format.FindById(m_formatId);
                }
                return null;
            }

            /// <summary>
            /// The owner reconnects each slave snapshot to the slave path at the same index and
            /// marks the snapshots current; without an owner only an error is logged.
            /// </summary>
            public void SetCurrentMemento()
            {
                if (m_pathFormatter != null)
                {
                    m_pathFormatter.m_currentMemento = this;
                    m_pathFormatter.ReconnectAndSetCurrentMementosForSlaves();
                }
                else
                {
                    logger.TraceEvent(TraceEventType.Error, 0, "No pathformatter when SetMemento called.");
                }
            }

            public void ClearSnapshottablesCurrentMemento()
            {
                if (m_pathFormatter != null)
                {
                    ((ISnapshottable)m_pathFormatter).ClearCurrentMemento();
                }
            }

            /// <summary>
            /// Reconnects to this memento's own identity and also tries the slaves. A failure is
            /// logged as unexpected.
            /// </summary>
            public void Reconnect(bool tryReconnectSlaves)
            {
                ReconnectToThisMementoI(m_regular, m_regularity, tryReconnectSlaves, true);
            }
            /// <summary>
            /// The owner link is cleared first, so a failed lookup leaves the memento without an
            /// owner. Only master regularities are looked up. Slave snapshots are re-pointed only
            /// when their count equals the path's current slave count; otherwise they keep their
            /// old identities and an information message may be logged.
            /// </summary>
            private void ReconnectToThisMementoI(int regular, AssignerRegularity regularity, bool tryReconnectSlaves, bool warningNotExpected)
            {
                logger.TraceEvent(TraceEventType.Verbose, 0, "ReconnectToThis: {0} \"{1}\"", regular, regularity);

                m_pathFormatter = null;

                // A non-master regularity leaves the owner null and, when warnings are expected,
                // is reported by the check below.
                if (AssignerRegularityHelper.IsMasterRegularity(regularity))
                {
                    m_pathFormatter = DiskLoader.IncreaseProject.ConnectPath(regularity, regular);

                    if (m_pathFormatter != null)
                    {
                        m_masterSnapshot.AllReconnectToThis(regular, regularity, warningNotExpected);
                        if (tryReconnectSlaves && m_slaveSnapshots != null)
                        {
                            if (m_slaveSnapshots.Count == m_pathFormatter.InsertPath.Count())
                            {
                                int i = 0;
                                foreach (var slaveSnap in m_slaveSnapshots)
                                {
                                    // Slave snapshot i is bound to the identity of slave path i.
                                    // This relies on m_pathPackages keeping the component order
                                    // that CopyAssembly allocated.
                                    slaveSnap.AllReconnectToThis(m_pathFormatter.m_pathPackages[i].Regular, m_pathFormatter.m_pathPackages[i].Regularity, true);
                                    i++;
                                }
                            }
                            else
                            {
                                if(warningNotExpected)
                                {
                                    logger.TraceEvent(TraceEventType.Information, 0, "ReconnectToThis failed to reconnect {0} slaves for {1}", m_slaveSnapshots.Count, this);
                                }
                            }
                        }
                    }
                }
                if (m_pathFormatter == null && warningNotExpected)
                {
                    logger.TraceEvent(TraceEventType.Warning, 0, "ReconnectToThis failed for memento {0}", this);
                }
            }

            /// <summary>
            /// The master snapshot gets metadata naming this path first, followed by any caller
            /// metadata. Each slave snapshot gets metadata numbered upward from the minimum of the
            /// slave regularity in list order; for example, if that minimum were 1, three slave
            /// snapshots would be tagged 1, 2 and 3. PerMaster coming back from the helper means no
            /// slave regularity could be found, and the slaves are then left unconverted.
            /// </summary>
            public void UpgradeDowngrade(ISnapshot snapshot, int automationVersion, UpgradeDowngrade upgradeDowngrade, List<UpgradeDowngradeMetadata> upgradeDowngradeMetadata)
            {
                if (m_masterSnapshot != null)
                {
                    var localUpgradeDowngradeMetadata = new List<UpgradeDowngradeMetadata>();
                    localUpgradeDowngradeMetadata.Add(new PathFormatterUpgradeDowngradeMetadata(m_regular, m_regularity));
                    if (upgradeDowngradeMetadata != null)
                    {
                        localUpgradeDowngradeMetadata.AddRange(upgradeDowngradeMetadata);
                    }
                    m_masterSnapshot.AllUpgradeDowngrade(upgradeDowngrade, automationVersion, localUpgradeDowngradeMetadata);
                }
                if (m_slaveSnapshots != null)
                {
                    // If we can calculate the slave regularity
                    var slaveRegularity = AssignerRegularityHelper.GetSlaveRegularity(m_regularity);
                    if(slaveRegularity != AssignerRegularity.PerMaster)
                    {
                        var slaveNum = AssignerRegularityHelper.Min(slaveRegularity);
                        foreach (var snap in m_slaveSnapshots)
                        {
                            var localUpgradeDowngradeMetadata = new List<UpgradeDowngradeMetadata>();
                            localUpgradeDowngradeMetadata.Add(new PathFormatterUpgradeDowngradeMetadata(slaveNum++, slaveRegularity));
                            if (upgradeDowngradeMetadata != null)
                            {
                                localUpgradeDowngradeMetadata.AddRange(upgradeDowngradeMetadata);
                            }

                            snap.AllUpgradeDowngrade(upgradeDowngrade, automationVersion, localUpgradeDowngradeMetadata);
                        }
                    }
                    else
                    {
                        logger.TraceEvent(TraceEventType.Error, 0, "UpgradeDowngrade failed to find the slave regularity.");
                    }
                }
            }

            /// <summary>
            /// Unlike Reconnect, this never touches the slave snapshots and lets the caller choose
            /// whether a failure is worth a warning.
            /// </summary>
            public void ReconnectToThis(int regular, AssignerRegularity regularity, bool warningNotExpected = true)
            {
                ReconnectToThisMementoI(regular, regularity, false, warningNotExpected);
            }

            public void InjectForEdit()
            {
                if (m_pathFormatter != null)
                {
                    m_pathFormatter.m_editMemento = this;
                }
            }

            public void ClearEditMemento()
            {
                if (m_pathFormatter != null) m_pathFormatter.m_editMemento = null;
            }

            /// <summary>
            /// The merge is done by the owner because it may first have to create or reshape its
            /// edit or current memento to match the live format.
            /// </summary>
            public void MergeChanges(ISnapshot mergeSnapshot, ISnapshotFilter filter, StoreMode storeMode)
            {
                if(m_pathFormatter != null) m_pathFormatter.FormatAwareMerge(this, mergeSnapshot, filter, storeMode);
            }

            /// <summary>
            /// Two null ids are equal, and a null id never equals a non-null one.
            /// </summary>
            private bool FormatIdsAreTheSame(FormatId idA, FormatId idB)
            {
                if (idA == null && idB == null) return true;
                if (idA == null || idB == null) return false;

                return idA.Equals(idB);
            }

            private bool DeactivatedTypesAreTheSame(HashSet<Path.ProcessingBlockType> typesA, HashSet<Path.ProcessingBlockType> typesB)
            {
                if (typesA == null && typesB == null) return true;
                if (typesA == null || typesB == null) return false;

                return typesA.SetEquals(typesB);
            }

#region RollMemento
            /// <summary>
            /// Rolls the contents of a roll memento into this one. When the format section passes
            /// the recall filter and the format id differs, the roll memento's id is adopted and
            /// the slave list is reshaped to its slave count with empty snapshots (old slave
            /// contents are dropped), or set to null. A differing deactivated set is taken over by
            /// reference. The master is always rolled. Slaves are rolled pairwise when counts
            /// match; otherwise the two fallback branches below apply.
            /// </summary>
            public void RollModify(ISnapshotMemento rollMem, ISnapshotFilter snapFilt, SnapshotFilterArgs filterArgs, bool combineMode)
            {
                if (m_pathFormatter != null)
                {
                    // I can't see this cast failing unless someone changes the behaviour of RollModify
                    // to return mementos that are not of the same type it was called with on the master node
                    PathFormatterMemento formatRollMemento = rollMem as PathFormatterMemento;
                    if (formatRollMemento != null)
                    {
                        // snapFilt must not be null here, because it is dereferenced without a
                        // check.
                        bool filterSatisfied = snapFilt.Recall(m_regular, m_regularity, AutoSection.Format);

                        if (filterSatisfied)
                        {
                            if (!FormatIdsAreTheSame(formatRollMemento.m_formatId, m_formatId))
                            {
                                m_formatId = formatRollMemento.m_formatId;

                                if(formatRollMemento.m_slaveSnapshots != null)
                                {
                                    if(m_slaveSnapshots == null || m_slaveSnapshots.Count != formatRollMemento.m_slaveSnapshots.Count)
                                    {
                                        m_slaveSnapshots = new List<Snapshot>(formatRollMemento.m_slaveSnapshots.Count);
                                        for (int ii = 0; ii < formatRollMemento.m_slaveSnapshots.Count; ii++)
                                        {
                                            m_slaveSnapshots.Add(new Snapshot());
                                        }
                                    }
                                }
                                else
                                {
                                    m_slaveSnapshots = null;
                                }
                            }

                            if (!DeactivatedTypesAreTheSame(formatRollMemento.m_deactivatedProcessingBlockTypes, m_deactivatedProcessingBlockTypes))
                            {
                                m_deactivatedProcessingBlockTypes = formatRollMemento.m_deactivatedProcessingBlockTypes;
                            }
                        }

                        // The master rollup passes no filter args and false, while slave rollups
                        // below pass this path's identity and true.
                        m_masterSnapshot.RollUp(formatRollMemento.m_masterSnapshot, snapFilt, null, false, combineMode);

                        // Even though we have a slave rollup memento, we have to find out if it relates to the same format
                        // as the start memento, which may not be true if some filter was explicitly removed and then the format changed.
                        // When storing the value of the roll memento we record changes to the format and master filter.
                        // At recall time we have to see if the master filter was satisfied and store a different rollMemento based on that info,
                        // which may or may not lead to the right slaves being interfered with.

                        SnapshotFilterArgs slaveFilterArgs = new SnapshotFilterArgs(m_regularity, m_regular);

                        if (m_slaveSnapshots != null && formatRollMemento.m_slaveSnapshots != null && m_slaveSnapshots.Count == formatRollMemento.m_slaveSnapshots.Count)
                        {

                            for (int i = 0; i < m_slaveSnapshots.Count; i++)
                            {
                                m_slaveSnapshots[i].RollUp(formatRollMemento.m_slaveSnapshots[i], snapFilt, slaveFilterArgs, true, combineMode);
                            }
                        }
                        else
                        {
                            // The format itself is not recalled, but the roll memento's slaves
                            // match the live format's component count, so fresh slave snapshots
                            // are built and rolled into. Example: live format with three
                            // components and a roll memento with three slaves gives three new
                            // snapshots.
                            if(!filterSatisfied && formatRollMemento.m_slaveSnapshots != null && 
                                formatRollMemento.m_slaveSnapshots.Count == (m_pathFormatter.m_currentFormat == null ? 0 : m_pathFormatter.m_currentFormat.NumComponents))
                            {
                                m_slaveSnapshots = new List<Snapshot>(formatRollMemento.m_slaveSnapshots.Count);
                                for (int i = 0; i < formatRollMemento.m_slaveSnapshots.Count; i++)
                                {
                                    m_slaveSnapshots.Add(new Snapshot());
                                    m_slaveSnapshots[i].RollUp(formatRollMemento.m_slaveSnapshots[i], snapFilt, slaveFilterArgs, true, combineMode);
                                }
                            }
                            else
                            {
                                // The format is not recalled and the slave shapes disagree, so
                                // rolling an empty snapshot into each existing slave is used to
                                // clear them.
                                if (!filterSatisfied && m_slaveSnapshots != null)
                                {
                                    // Nullify the slaves

                                    for (int i = 0; i < m_slaveSnapshots.Count; i++)
                                    {
                                        m_slaveSnapshots[i].RollUp(new Snapshot(), snapFilt, slaveFilterArgs, true, combineMode);
                                    }
                                }

                            }
                            
                        }
                    }
                }
            }

            /// <summary>
            /// Adds memento to snapshot as a precurser to a RollRemove operation.
            /// </summary>
            /// <param name="snapshot"></param>
            /// <param name="snapFilt"></param>
            /// <param name="filterArgs"></param>
            /// <param name="combineMode"></param>
            /// <returns>The memento added to the snapshot, or null when it holds nothing but defaults.</returns>
            public ISnapshotMemento RollAdd(ISnapshot snapshot, ISnapshotFilter snapFilt, SnapshotFilterArgs filterArgs, bool combineMode)
            {
                // A shallow copy keeps identity, the owner link, the format id and the deactivated
                // set; the master and slave snapshots are replaced below so the rollup starts from
                // empty ones.
                var rollTarget = (PathFormatterMemento)this.MemberwiseClone();

                bool filterSatisfied = snapFilt.Recall(m_regular, m_regularity, AutoSection.Format);
                // When the format is not recalled, both format fields are nulled, so the added
                // memento will not change the path's format.
                if(!filterSatisfied)
                {                    
                    rollTarget.m_deactivatedProcessingBlockTypes = null;
                    rollTarget.m_formatId = null;
                }

                rollTarget.m_masterSnapshot = new Snapshot();

                if (m_slaveSnapshots != null)
                {
                    // just in case master filter not satisfied.
                    rollTarget.m_slaveSnapshots = new List<Snapshot>(m_slaveSnapshots.Count);
                    for (int ii = 0; ii < m_slaveSnapshots.Count; ii++)
                    {
                        rollTarget.m_slaveSnapshots.Add(new Snapshot());
                    }
                }

                rollTarget.m_masterSnapshot.RollUp(m_masterSnapshot, snapFilt, null, false, combineMode);

                var slaveFilterArgs = new SnapshotFilterArgs(m_regularity, m_regular);

                if (m_slaveSnapshots != null && rollTarget.m_slaveSnapshots != null)
                {
                    for (int i = 0; i < m_slaveSnapshots.Count; i++)
                    {
                        rollTarget.m_slaveSnapshots[i].RollUp(m_slaveSnapshots[i], snapFilt, slaveFilterArgs, true, combineMode);
                    }
                }


                // Only a memento that still differs from defaults after the rollup is added;
                // otherwise the caller gets null and the snapshot is unchanged.
                if (rollTarget.ExtractControl())
                {
                    snapshot.Add(rollTarget);
                    return rollTarget;
                }
                else
                {
                    return null;
                }

            }

            /// <summary>
            /// Removes this memento's master and slave contents as part of a roll remove operation.
            /// </summary>
            /// <param name="snapFilt"></param>
            /// <param name="filterArgs"></param>
            /// <returns>
            /// true if everything was removed from the master and all slaves and the master filter is satisfied for recall.
            /// </returns>
            public bool RollRemove(ISnapshotFilter snapFilt, SnapshotFilterArgs filterArgs)
            {
                // The master is cleared with no filter args, and the slaves with args carrying
                // this path's identity.
                bool result = m_masterSnapshot.AllRollRemove(snapFilt, null);

                SnapshotFilterArgs slaveFilterArgs = new SnapshotFilterArgs(m_regularity, m_regular);

                if (m_slaveSnapshots != null)
                {
                    foreach (var snap in m_slaveSnapshots)
                    {
                        // Removal continues over every slave even after a failure, so all slaves
                        // are processed and only the overall result records the failure.
                        if (!snap.AllRollRemove(snapFilt, slaveFilterArgs))
                        {
                            result = false;
                        }
                    }
                }

                // Example: master and slaves all fully removed but the format section not recalled
                // still gives false, so the memento is kept.
                if (result)
                {
                    result = snapFilt.Recall(m_regular, m_regularity, AutoSection.Format);
                }
                return result;
            }
#endregion
            
            public override string ToString()
            {
                return base.ToString() + " " + m_regular.ToString() + " " + m_regularity.ToString() + " Format: " + m_formatId;
            }

            public void Show(string preamble)
            {
                var d = m_pathFormatter == null ? "!" : 
                    ReferenceEquals(m_pathFormatter.m_currentMemento, this) ? "*" : 
                    ReferenceEquals(m_pathFormatter.m_editMemento, this) ? "&" : "+";
                if (m_pathFormatter != null && m_pathFormatter.IncreaseServer != m_regular)
                {
                    d = d + "{@" + m_pathFormatter.IncreaseServer.ToString() + "}";
                }
                Console.WriteLine("{0}PathFormatter[{1} {2} {3}] Format: {4}", preamble, m_regularity, m_regular, 
                    d, m_formatId == null ? "Null" : m_formatId.ToString());
                if (m_masterSnapshot == null)
                {
                    Console.WriteLine("  {0}Master: NULL!", preamble);
                }
                else
                {
                    Console.WriteLine("  {0}Master:", preamble);
                    m_masterSnapshot.ShowMementos(preamble + "    ");
                }
                if (m_slaveSnapshots == null)
                {
                    Console.WriteLine("  {0}Slaves: NULL.", preamble);
                    return;
                }
                Console.WriteLine("  {0}Slaves ({1}):", preamble, m_slaveSnapshots.Count);
                for (int ii = 0; ii < m_slaveSnapshots.Count; ii++)
                {
                    Console.WriteLine("  {0}Slave {1}:", preamble + "  ", ii);
                    if (m_slaveSnapshots[ii] == null)
                    {
                        Console.WriteLine("  {0}Null!", preamble + "    ");
                    }
                    else
                    {
                        m_slaveSnapshots[ii].ShowMementos(preamble + "      ");
                    }
                }

            }

            /// <summary>
            /// Tells the PathFormatter to enact the edit memento
            /// </summary>
            public void FireEditMemento()
            {
                if (m_pathFormatter != null)
                {
                    m_pathFormatter.FireEditMemento();
                }
            }

            /// <summary>
            /// Removes any memento from this path formatter's master and slave snapshots that match mementoToMatch.
            /// </summary>
            /// <param name="mementoToMatch">Must be a SnapshotGenericStorageMemento</param>
            public void RemoveAllMementosWhichMatchThisMementosIdentity(ISnapshotMemento mementoToMatch)
            {
                SnapshotStorageGenericStorage.SnapshotGenericStorageMemento snapshotGenericStorageMemento = mementoToMatch as SnapshotStorageGenericStorage.SnapshotGenericStorageMemento;
                if(snapshotGenericStorageMemento != null)
                {
                    if (snapshotGenericStorageMemento.Regularity == m_regularity && snapshotGenericStorageMemento.Regular == m_regular)
                    {
                        if (m_masterSnapshot != null)
                        {
                            m_masterSnapshot.RemoveAllMementosWhichMatchThisMementosIdentity(mementoToMatch);
                        }

                        var clone = (SnapshotStorageGenericStorage.SnapshotGenericStorageMemento)((ICloneable)mementoToMatch).Clone();

                        clone.Regular = -1;
                        clone.Regularity = AssignerRegularity.PerMaster;

                        if (m_slaveSnapshots != null)
                        {
                            foreach (var snap in m_slaveSnapshots)
                            {
                                snap.RemoveAllMementosWhichMatchThisMementosIdentity(clone);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// If this is the path formatter's current memento it will be going away very soon so clear that.
            /// </summary>
            public void MementoGoing()
            {
                // Only the memento the owner currently holds is detached. The snapshots are told
                // they are going so that they can do the same for their own paths.
                if(m_pathFormatter != null && ReferenceEquals(m_pathFormatter.m_currentMemento, this))
                {
                    m_pathFormatter.m_currentMemento = null;
                    m_masterSnapshot.AllMementoGoing();
                    if(InsertControl != null)
                    {
                        foreach(var snap in InsertControl)
                        {
                            snap.AllMementoGoing();
                        }
                    }
                }
            }

            /// <summary>
            /// The master is purged with false and each slave with true. The return value is the
            /// total count removed across all of them.
            /// </summary>
            public int PurgeDuplicates()
            {
                int count = m_masterSnapshot.AllPurgeDuplicates(false);
                if (m_slaveSnapshots != null) 
                {
                    foreach(var slave in m_slaveSnapshots)
                        count += slave.AllPurgeDuplicates(true);
                }

                return count;

            }

            public int PurgeDefaultValues()
            {
                int count = m_masterSnapshot.AllPurgeDefaultValues();
                if (m_slaveSnapshots != null) 
                {
                    foreach(var slave in m_slaveSnapshots)
                        count += slave.AllPurgeDefaultValues();
                }
                return count;
            }

            public int PurgeInvalidMementos()
            {
                int count = m_masterSnapshot.AllPurgeInvalidMementos();
                if (m_slaveSnapshots != null)
                {
                    foreach (var slave in m_slaveSnapshots)
                        count += slave.AllPurgeInvalidMementos();
                }
                return count;
            }

            /// <summary>
            /// Returns true at the first snapshot reporting an invalid value, checking the master
            /// before the slaves in order.
            /// </summary>
            public bool IsInvalid()
            {
                if (m_masterSnapshot.AnyInvalidValues())
                {
                    return true;
                }
                if (m_slaveSnapshots != null)
                {
                    foreach (var slave in m_slaveSnapshots)
                    {
                        if(slave.AnyInvalidValues())
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Stricter than ExtractControl: snapshots must hold only default values, rather than
            /// merely no mementos.
            /// </summary>
            public bool IsDefaultValue()
            {
                // If the format is supplied and not "NONE" then the state is not default.
                if (m_formatId != null && !m_formatId.Equals(FormatId.NoFormatId)) return false;

                // If the master snapshot is not defaults - then the state is not default
                if (m_masterSnapshot.AllDefaultValues() == false) return false;

                // if any slave has something that is not default - then the state is not default.
                if (m_slaveSnapshots != null)
                {
                    foreach (var slave in m_slaveSnapshots)
                    {
                        if (slave.AllDefaultValues() == false)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            /// <summary>
            /// The master is subtracted even when the slave counts differ; in that case the slaves
            /// are left as they are and an error is logged.
            /// </summary>
            public void Subtract(ISnapshotMemento subtractMemento, string diagPreamble = null)
            {
                PathFormatterMemento pathFormatterMemento = subtractMemento as PathFormatterMemento;
                if (pathFormatterMemento != null)
                {
                    m_masterSnapshot.Subtract(pathFormatterMemento.ExitPackage, diagPreamble == null ? null : diagPreamble + "  ");
                    int slaveCount = m_slaveSnapshots == null ? 0 : m_slaveSnapshots.Count;
                    int otherSlaveCount = pathFormatterMemento.InsertControl == null ? 0 : pathFormatterMemento.InsertControl.Count;
                    if (slaveCount == otherSlaveCount)
                    {
                        for (int i = 0; i < slaveCount; i++)
                        {
                            m_slaveSnapshots[i].Subtract(pathFormatterMemento.InsertControl[i], diagPreamble == null ? null : diagPreamble + "  ");
                        }
                    }
                    else
                    {
                        logger.TraceEvent(TraceEventType.Error, 0, "Subtract: Different slave snap counts!");
                    }
                }
                else
                {
                    logger.TraceEvent(TraceEventType.Error, 0, "Subtract: Subtract memeto is not the same type.");
                }
            }

            /// <summary>
            /// Visits the master's mementos first and then each slave snapshot in component order.
            /// </summary>
            public void ForEveryMemento(Action<ISnapshotMemento> callback)
            {
                m_masterSnapshot.ForEveryMemento(callback);
                if(m_slaveSnapshots != null)
                {                    
                    foreach (var snap in m_slaveSnapshots)
                    {
                        snap.ForEveryMemento(callback);
                    }
                }
            }
        }

        private enum GroupingAction
        {
            Set = 0,
            Remove = 1,
        }

        #region Path Formatter Data and Access
        /// <summary>
        /// Identity of the master path, fixed for this formatter's lifetime and copied into every
        /// memento it makes.
        /// </summary>
        private readonly int m_regular;
        private readonly AssignerRegularity m_regularity;
        /// <summary>
        /// The master path. It is handed to SetGrouping as the grouping master and treated as a
        /// Path in GenerateClient.
        /// </summary>
        private readonly SelectionResolver m_selectionResolver;

        /// <summary>
        /// Null means no format. It is set only in CopyAssembly, under m_pathPackageLock, after the
        /// slaves are allocated, and it is cleared in SplitNetwork. Code elsewhere compares it by
        /// reference.
        /// </summary>
        private Format m_currentFormat = null;

        /// <summary>
        /// Set once by GenerateNetwork. Recall falls back to it when there is no current memento,
        /// and pending-change checks compare against it.
        /// </summary>
        private Format m_defaultFormat = null;

        // Groups master and slaves together so that we can query them for things like num processing blocks, and guarantee the order of the path iteration.
        private readonly ReferenceDictionary m_playLists;

        /// <summary>
        /// Memento last recalled or stored as current. Fire reads its format and snapshots, and
        /// store-update code may replace it.
        /// </summary>
        private PathFormatterMemento m_currentMemento;
        /// <summary>
        /// Memento being edited; FormatAwareMerge may create it and FireEditMemento applies it.
        /// </summary>
        private PathFormatterMemento m_editMemento;

        /// <summary>
        /// Identity args handed to slave paths in SetFilter and crossfade so that they can resolve
        /// filters against this master.
        /// </summary>
        private readonly SnapshotFilterArgs m_snapFilterArgs;
        /// <summary>
        /// Fade time saved by PrepareForFire and handed to each slave's PrepareForFire during Fire,
        /// after the format has been re-applied.
        /// </summary>
        private int m_fadeTime;

        /// <summary>
        /// Slave paths in format-component order. The list is replaced with a new one rather than
        /// cleared, so any list reference a caller already holds stays unchanged.
        /// </summary>
        private List<MenuItemEventArgs> m_pathPackages = new List<MenuItemEventArgs>();
        private readonly object m_pathPackageLock = new object();

        private readonly object m_deactivatedProcessingBlockTypesLock = new object();
        /// <summary>
        /// Contains all processing block types that are inactive
        /// - it is initialised with all the processing block types for which this has an activation function.
        /// </summary>
        private readonly HashSet<Path.ProcessingBlockType> m_deactivatedProcessingBlockTypes = new HashSet<Path.ProcessingBlockType>();
        /// <summary>
        /// One Activate function per block type. Its keys decide which types DeactivateAll,
        /// SetDeactivatedTypes and CopyAssembly iterate, and it is filled only during construction.
        /// </summary>
        private readonly Dictionary<Path.ProcessingBlockType, ConnectionSettings> m_deactivationRegisterFunctions = new Dictionary<Path.ProcessingBlockType, ConnectionSettings>();

        /// <summary>
        /// Store and recall permissions for the Format section, refreshed by SetFilter. Both start
        /// true, so the format is stored and recalled until a filter says otherwise.
        /// </summary>
        private bool m_formatFilterAllows = true;
        private bool m_formatRecallAllows = true;

        protected static SeverityTraceSource logger = new SeverityTraceSource("PathFormatter", SourceLevels.Information);
        /// <summary>
        /// Selects which path LogFilterDebug traces; a regular of -1 matches every path of that
        /// regularity.
        /// </summary>
        private static AssignerRegularity s_filterDebugRegularity = AssignerRegularity.PerChan;
        private static int s_filterDebugRegular = 1;
        #endregion

        /// <summary>
        /// The master path must exist before AddActivationFunctions, which looks up its processing
        /// blocks. Every block type begins deactivated and stays so until CheckAspect turns it on.
        /// Change events from the master are forwarded as this formatter's UserInput.
        /// </summary>
        public PathFormatter(AssignerRegularity regularityArg, int regularArg, ReferenceDictionary slaveDictionary, PageToken currentText)
        {
            PriroraAssert.Assert(slaveDictionary != null);

            m_regular = regularArg;
            m_regularity = regularityArg;

            m_playLists = slaveDictionary;

            m_snapFilterArgs = new SnapshotFilterArgs(m_regularity, m_regular);

            m_selectionResolver = new SelectionResolver(regularityArg, regularArg, this);
            m_selectionResolver.GenerateDatabase(this);

            AddActivationFunctions(currentText);

            ((ISnapshottable)m_selectionResolver).UserInput += OnUserInput;

            // Paths of interop regularities are also announced to the AssistantDesigner singleton.
            if (AssistantDesigner.InteropRegularities.Contains(regularityArg)) Singleton<AssistantDesigner>.Instance.IncreaseProcess(regularityArg, regularArg, this);
        }

        public int IncreaseServer
        {
            get
            {
                return m_regular;
            }
        }
        public AssignerRegularity DeleteDevice
        {
            get
            {
                return m_regularity;
            }
        }
        public SelectionResolver UpdateWindow
        {
            get
            {
                // Something has upset the assignment between paths and selection resolvers.
                PriroraAssert.Assert(m_selectionResolver != null);
                return m_selectionResolver;
            }
        }
        /// <summary>
        /// Returns the live list without taking m_pathPackageLock.
        /// </summary>
        public IEnumerable<MenuItemEventArgs> InsertPath
        {
            get
            {
                PriroraAssert.Assert(m_pathPackages != null);

                return m_pathPackages;
            }
        }
        /// <summary>
        /// True only when there is at least one slave and every slave reports LoadMenuItem. Zero
        /// slaves gives false, and the loop stops at the first false.
        /// </summary>
        public bool LoadMenuItem
        {
            get
            {
                lock (m_pathPackageLock)
                {
                    int numPaths = m_pathPackages.Count;
                    bool res = numPaths > 0;
                    for (int i = 0; i < numPaths && res; i++)
                    {
                        res &= m_pathPackages[i].LoadMenuItem;
                    }
                    return res;
                }
            }
        }
        /// <summary>
        /// True when the type is in the deactivated set.
        /// </summary>
        public bool CheckTextFile(Path.ProcessingBlockType type)
        {
            lock (m_deactivatedProcessingBlockTypesLock)
            {
                return m_deactivatedProcessingBlockTypes.Contains(type);
            }
        }
        /// <summary>
        /// Creates an Activate function for every processing block type of this path's regularity
        /// and links it to the block's functions through switches.
        /// </summary>
        private void AddActivationFunctions(PageToken currentText)
        {
            // Each processor type for this regularity is added to the deactivated set and given an
            // Activate function. Every function of that block is then tied to the Activate
            // function by a TwoToOneSwitch whose id is the function's name plus "/Activate"; for
            // example, a function named "Gain" gets "Gain/Activate".
            foreach (var processorType in FunctionContext.ReplaceVector(m_regularity))
            {
                m_deactivatedProcessingBlockTypes.Add(processorType);

                ConfigLayout dataStruct = null;

                if (currentText != null)
                {
                    // The page token, when given, supplies layout data for the Activate function;
                    // without one the function is built with null layout.
                    dataStruct = currentText.IncreaseProject(m_regularity, processorType);
                }

                var actValue = new ConnectionSettings("Activate" + processorType, m_regularity, m_regular, 0, this, processorType, dataStruct);
                m_deactivationRegisterFunctions.Add(processorType, actValue);

                BitmapSettings audioBlock = m_selectionResolver.GetProcessingBlock(processorType) as BitmapSettings;

                if(audioBlock != null)
                {
                    foreach(PathLoader function in audioBlock.LoadDisk())
                    {
                        FunctionId activateId = actValue.Id;
                        FunctionId functionId = ((AssignableFunction)function.GenericAssignerFunction).Id;
                        new TwoToOneSwitch(activateId, functionId, new FunctionId(functionId.Name + "/Activate", m_regularity, m_regular, 0), activateId, null, TwoToOneSwitchBase.FunctionType.OnFunction, TwoToOneSwitchBase.FunctionType.OnFunction, null, null);
                    }
                }
                else
                {
                    logger.TraceEvent(TraceEventType.Error, 0, "AddActivation Functions failed to find AudioProcessingBlock for type {0} in {1}", processorType, this);
                }
            }

        }

        #region MANIPULATING PATH

        /// <summary>
        /// Deactivates every type that has an Activate function; types already deactivated are
        /// skipped inside ClearForm.
        /// </summary>
        private void DeactivateAll()
        {
            foreach (var blockType in m_deactivationRegisterFunctions.Keys)
            {
                ClearForm(blockType);
            }
        }

        /// <summary>
        /// Types in the set are deactivated and every other registered type is activated. Types in
        /// the set without an Activate function are ignored.
        /// </summary>
        private void SetDeactivatedTypes(HashSet<Path.ProcessingBlockType> blockTypes)
        {
            PriroraAssert.Assert(blockTypes != null);

            foreach (var blockType in m_deactivationRegisterFunctions.Keys)
            {
                if (blockTypes.Contains(blockType))
                {
                    ClearForm(blockType);
                }
                else
                {
                    CheckAspect(blockType);
                }
            }
        }
        #endregion

        #region Split functions.
        public event Action<PathFormatter> valuesSet;
        /// <summary>
        /// Only block types present on both master and slave are grouped or ungrouped. moreToCome
        /// is passed through, and callers set it true for every slave but the last.
        /// </summary>
        private static void SetGrouping(Path slavePath, Path masterPath, GroupingAction action, bool moreToCome)
        {
            PriroraAssert.Assert(slavePath != null);
            PriroraAssert.Assert(masterPath != null);

            foreach (var type in masterPath.AllProcessingBlockTypes)
            {
                var masterBlock = masterPath.GetProcessingBlock(type);
                var slaveBlock = slavePath.GetProcessingBlock(type);

                if (masterBlock != null && slaveBlock != null)
                {
                    if (action == GroupingAction.Set)
                    {
                        slaveBlock.SetGroupingMaster(masterBlock, false, moreToCome);
                    }
                    else if (action == GroupingAction.Remove)
                    {
                        slaveBlock.RemoveGroupingMaster(masterBlock, moreToCome);
                    }
                }
            }
        }
        private void PreFormatChange(FormatChangeType formatChangeType)
        {
            m_selectionResolver.SearchBuilder(formatChangeType);
        }
        /// <summary>
        /// Subscribers to valuesSet hear of the change before the master and each affected slave
        /// are told its change type.
        /// </summary>
        private void PostFormatChange(List<MenuItemEventArgs> pathPackages, FormatChangeType formatChangeType)
        {
            if (valuesSet != null)
            {
                valuesSet(this);
            }
            m_selectionResolver.PrintEditor(formatChangeType);
            foreach (var pathPackage in pathPackages)
            {
                pathPackage.UncheckDockingPane(formatChangeType);
            }
        }
        /// <summary>
        /// Extra slave paths may be requested only during a load, only with interop mode supported,
        /// only when the designer's ViewStore is off, and only for interop regularities.
        /// </summary>
        private bool CanAddInteropPaths(FormatChangeType formatChangeType)
        {
            return Options.Options.SupportsInteropMode
                   && !Singleton<AssistantDesigner>.Instance.ViewStore
                   && formatChangeType == FormatChangeType.Load
                   && AssistantDesigner.InteropRegularities.Contains(DeleteDevice);
        }

        /// <summary>
        /// Removes the format from this path.
        /// Note this also deletes data representing the path's state, which is reconstructed again if needed.
        /// </summary>
        /// <param name="formatChangeType"></param>
        /// <param name="clearAutomationData"></param>
        public void SplitNetwork(FormatChangeType formatChangeType = FormatChangeType.SetFormat, bool clearAutomationData = true)
        {
            List<MenuItemEventArgs> oldPathPackages = new List<MenuItemEventArgs>();
            bool dspWasNotAllocated = false;

            PreFormatChange(formatChangeType);

            // Monitor locks are re-entrant, so reading LoadMenuItem inside this lock does not
            // block.
            lock (m_pathPackageLock)
            {
                if (m_pathPackages.Count > 0)
                {
                    if (!LoadMenuItem)
                    {
                        dspWasNotAllocated = true;
                    }
                    foreach (var pathPackage in m_pathPackages)
                    {
                        // Each slave is detached from its component and this formatter, and it
                        // stops forwarding change events, before it is ungrouped and handed back.
                        pathPackage.IncreasePath(null, 0, null);
                        ((ISnapshottable)pathPackage).UserInput -= OnUserInput;
                    }

                    oldPathPackages.AddRange(m_pathPackages);

                    foreach (var pathPackage in m_pathPackages)
                    {
                        SetGrouping(pathPackage, m_selectionResolver, GroupingAction.Remove, !ReferenceEquals(pathPackage, m_pathPackages.Last()));
                    }

                    // The slaves are returned to the shared dictionary, and m_currentFormat is
                    // cleared together with the list, inside the same lock.
                    m_playLists.ToggleDirectory(m_pathPackages);
                    m_pathPackages = new List<MenuItemEventArgs>();
                    m_currentFormat = null;
                }
            }

            PostFormatChange(oldPathPackages, formatChangeType);

            // The designer is refreshed only when the released slaves had not all been allocated
            // DSP.
            if (dspWasNotAllocated)
            {
                UpdateAssistantDesigner();
            }

            // Automation data and cue-list mementos for this path are cleared, and cue filters are
            // updated with false to mark that the format was removed.
            if (clearAutomationData)
            {
                logger.TraceEvent(TraceEventType.Verbose, 0, "ClearFormat clearing automation data");
                ClearDynamicAutomationData();
                DisableStub();
                Singleton<CueManager>.Instance.UpdateFiltersAfterPathFormatChange(new RegularAndRegularity(DeleteDevice, IncreaseServer), false);
            }
        }

        /// <summary>
        /// The default format can be set only once; a second call throws. The format is applied
        /// without resetting any stored data and without linking slave paths.
        /// </summary>
        public bool GenerateNetwork(Format format)
        {
            if (m_defaultFormat != null)
            {
                throw new InvalidOperationException("Can only set the default format for a path once.");
            }
            else
            {
                m_defaultFormat = format;
                return CopyAssembly(format, false, false, false, null, true, null);
            }
            
        }
        /// <summary>
        /// Sets the format of this path, allocating a slave path for each component of the format.
        /// </summary>
        public bool CopyAssembly(Format newFormat, bool removeOldData = true, bool removeOldMemonto = true, bool removeAutomationData = true,
            FormatChangeType? formatChangeType = null, bool linkPaths = true, HashSet<Path.ProcessingBlockType> deactivatedTypes = null)
        {
            int ts = System.Environment.TickCount;
            bool res = true;

            Format localCurrentFormat = m_currentFormat;

            bool notifyDesigner = false;

            FormatChangeType ct = formatChangeType.HasValue ? formatChangeType.Value : 
                (localCurrentFormat != null && newFormat != null) ? FormatChangeType.ReFormat : FormatChangeType.SetFormat;

            // A format is refused when it needs more slave paths than are available.
            if(newFormat != null)
            {
                // Only the extra slaves are counted against what is free. Example: going from 2 to
                // 6 components needs 4 more, and if ConnectPath() reports 3 the format is refused
                // unless interop paths can be added to make up the gap. Shrinking gives a negative
                // extent, which always passes.
                int extent = newFormat.NumComponents - (localCurrentFormat == null ? 0 : localCurrentFormat.NumComponents);
                if (extent > m_playLists.ConnectPath())
                {
                    if (CanAddInteropPaths(ct))
                    {
                        Singleton<AssistantDesigner>.Instance.RegisterAssembly();

                        // Still not enough paths available?
                        if (extent > m_playLists.ConnectPath())
                        {
                            res = false;
                        }
                    }
                    else
                    {
                        res = false;
                    }
                }
            }

            if (res == true)
            {
                // Records whether SplitNetwork already cleared automation data, so that it is not
                // cleared twice below.
                var splitNetworkAlreadyCalledForThisMemento = false;
                if (m_currentFormat != null)
                {
                    SplitNetwork(ct, removeOldData);
                    splitNetworkAlreadyCalledForThisMemento = removeOldData;
                }
                // A null type set deactivates every block, as on a fresh path; a given set is
                // applied exactly.
                if (deactivatedTypes == null)
                {
                    DeactivateAll();
                }
                else
                {
                    SetDeactivatedTypes(deactivatedTypes);
                }

                if(newFormat != null)
                {
                    List<MenuItemEventArgs> pathPackages = new List<MenuItemEventArgs>();

                    // Change things based on removeOldData flag.
                    foreach (var genericFunction in UpdateWindow.AllGenericFunctions)
                    {
                        bool reset = false;
                        if(genericFunction.GenericStorage is SnapshotStorageGenericStorage)
                        {
                            reset = removeOldData;
                        }
                        else if (genericFunction.GenericStorage is ShowfileStorageGenericStorage)
                        {
                            reset = removeOldMemonto;
                        }
                        else
                        {
                            reset = removeAutomationData;
                        }
                        
                        if(reset)
                        {
                            genericFunction.Reset();
                        }
                    }

                    if (removeOldData)
                    {
                        logger.TraceEvent(TraceEventType.Verbose, 0, "SetFormat clearing automation data");
                        if(!splitNetworkAlreadyCalledForThisMemento) 
                        {
                            ClearDynamicAutomationData();
                            DisableStub();
                        }
                        Singleton<CueManager>.Instance.UpdateFiltersAfterPathFormatChange(new RegularAndRegularity(DeleteDevice, IncreaseServer), true);
                    }

                    bool registerAssembly = false;
                    lock (m_pathPackageLock)
                    {
                        // Another caller set a format between the SplitNetwork above and this
                        // lock, so this request is dropped and reported as failed.
                        if (m_currentFormat != null)
                        {
                            logger.TraceEvent(TraceEventType.Warning, 0, "Request to set format to {0} ignored as it clashed with setting it to {1}", newFormat, m_currentFormat);
                            res = false;
                        }
                        else
                        {
                            var formatComponents = newFormat.FormatComponents;
                            var numFormatComps = formatComponents.Count;

                            if (numFormatComps > 0)
                            {
                                // Interop paths loaded while the designer's ViewStore is on are
                                // allocated without linking.
                                bool bypassPathLinking = AssistantDesigner.InteropRegularities.Contains(DeleteDevice) && Singleton<AssistantDesigner>.Instance.ViewStore && ct == FormatChangeType.Load;
                                bool link = linkPaths && !bypassPathLinking;

                                bool isDefault;
                                // When nothing could be allocated and the dictionary reports the
                                // default case, a second unlinked attempt is made for interop
                                // paths. If it succeeds, the designer is asked to register the
                                // assembly after the lock is released.
                                m_pathPackages = m_playLists.CheckEmulator(numFormatComps, link, this, out isDefault);
                                if(m_pathPackages.Count == 0 && isDefault && CanAddInteropPaths(ct))
                                {
                                    bool unused;
                                    m_pathPackages = m_playLists.CheckEmulator(numFormatComps, false, this, out unused);
                                    if(m_pathPackages.Count != 0)
                                    {
                                        link = false;
                                        registerAssembly = true;
                                    }
                                }
                                if (m_pathPackages.Count == 0)
                                {
                                    logger.TraceEvent(TraceEventType.Error, 0, "Failed to allocate {0} Slave paths when setting format to {1} for {2}", numFormatComps, newFormat, this);
                                    res = false;
                                }
                                else
                                {
                                    pathPackages.AddRange(m_pathPackages);

                                    // Slave i is bound to format component i. It is grouped under
                                    // the master, forwards its change events, and receives the
                                    // current deactivation state for every registered block type.
                                    for (int compId = 0; compId < m_pathPackages.Count; compId++)
                                    {
                                        var pathPackage = m_pathPackages[compId];

                                        pathPackage.IncreasePath(formatComponents[compId], compId, this);

                                        SetGrouping(pathPackage, m_selectionResolver, GroupingAction.Set, compId < m_pathPackages.Count - 1);

                                        // Subscribe to know when the slave path changes.
                                        ((ISnapshottable)pathPackage).UserInput += OnUserInput;

                                        // Set which blocks are deactivated.
                                        foreach (var blockType in m_deactivationRegisterFunctions.Keys)
                                        {
                                            bool deactivated;
                                            lock (m_deactivatedProcessingBlockTypesLock)
                                            {
                                                deactivated = m_deactivatedProcessingBlockTypes.Contains(blockType);
                                            }
                                            pathPackage.JoinAssistant(blockType, deactivated);
                                        }
                                    }

                                    // save for next time.
                                    m_currentFormat = newFormat;

                                    // Unlinked allocation is followed by a designer refresh once
                                    // the lock is released.
                                    if (!link)
                                    {
                                        notifyDesigner = true;
                                    }
                                }
                            }
                        }
                    }

                    if (registerAssembly)
                    {
                        Singleton<AssistantDesigner>.Instance.RegisterAssembly();
                    }

                    PostFormatChange(pathPackages, ct);
                }
            }
            if (notifyDesigner)
            {
                UpdateAssistantDesigner();
            }

            // Raised whether or not the format change succeeded, so snapshot listeners can
            // re-check for pending changes.
            OnUserInput(this, null);

            if (localCurrentFormat != null || newFormat != null)
            {
                logger.TraceEvent(ProcessUtil.IsInDevelopmentMode ? TraceEventType.Verbose : TraceEventType.Information, 0, "Set PathFormatter {0} {1} to Format {2} (removeOldData {3}, origin {4}). Result: {5}. Now {6} Slaves. Took {7} ms.",
                     DeleteDevice, IncreaseServer, newFormat == null ?  "None" : newFormat.DisplayName, removeOldData, formatChangeType.HasValue ? formatChangeType.ToString() : "Unspecified", res ? "Succeeded" : "Failed", m_pathPackages.Count, System.Environment.TickCount - ts);
            }

            return res;
        }
        /// <summary>
        /// The current format associated with this path.
        /// </summary>
        public Format SearchDatabase()
        {
            return m_currentFormat;
        }

        /// <summary>
        /// Allocates DSP to the slave paths of this path.
        /// </summary>
        /// <param name="reason"></param>
        /// <returns></returns>
        public bool SortMenu(out string reason)
        {
            PriroraAssert.Assert(LoadMenuItem == false);

            List<MenuItemEventArgs> pathPackages = null;
            bool allocatedNewPaths = false;

            reason = null;
            lock (m_pathPackageLock)
            {
                if (!m_selectionResolver.InUse)
                {
                    logger.TraceEvent(TraceEventType.Error, 0, "Can't Allocate DSP to Path {0} {1} as it isn't InUse.", DeleteDevice, IncreaseServer);
                }
                else
                {
                    allocatedNewPaths = m_playLists.AddTemplate(m_pathPackages, out reason);

                    pathPackages = m_pathPackages;
                }
            }

            m_selectionResolver.PrintEditor(FormatChangeType.DspAllocation);
            RefreshPath(m_selectionResolver);
            if (pathPackages != null)
            {
                foreach (var pathPackage in pathPackages)
                {
                    RefreshPath(pathPackage);
                }
            }

            UpdateAssistantDesigner();

            return allocatedNewPaths;
        }

        /// <summary>
        /// Releases the processing blocks held by the slave paths of this PathFormatter.
        /// </summary>
        public void ProcessControl()
        {
            List<MenuItemEventArgs> pathPackages;
            lock (m_pathPackageLock)
            {
                m_playLists.CloneStub(m_pathPackages);
                pathPackages = m_pathPackages;
            }
            m_selectionResolver.PrintEditor(FormatChangeType.DspAllocation);
            RefreshPath(m_selectionResolver);
            foreach (var pathPackage in pathPackages)
            {
                RefreshPath(pathPackage);
            }

            UpdateAssistantDesigner();
        }

        /// <summary>
        /// Activates the block of the given type on all slave paths.
        /// </summary>
        /// <param name="blockType">The block to activate.</param>
        /// <returns>True if the activation worked, false otherwise (the block is then deactivated again).</returns>
        public bool CheckAspect(Path.ProcessingBlockType blockType)
        {
            bool result = true;

            bool removed;
            lock (m_deactivatedProcessingBlockTypesLock)
            {
                removed = m_deactivatedProcessingBlockTypes.Remove(blockType);
            }
            if (removed)
            {
                List<MenuItemEventArgs> pathPackages;
                lock (m_pathPackageLock)
                {
                    foreach (var path in m_pathPackages)
                    {
                        if (path.ReplaceConfig(blockType))
                        {
                            path.JoinAssistant(blockType, false);
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    pathPackages = m_pathPackages;
                }
                if (result)
                {
                    UpdateActivateFunctionLed(blockType);
                    UpdateAssignerFunctionEnables(blockType);

                    m_selectionResolver.DetachTreeNode(blockType);
                    foreach (var pathPackage in pathPackages)
                    {
                        pathPackage.DetachTreeNode(blockType);
                    }
                }
                else
                {
                    ClearForm(blockType);
                }
            }

            return result;
        }
        /// <summary>
        /// Deactivates the block of the given type on all slave paths.
        /// </summary>
        /// <param name="blockType">The block to deactivate.</param>
        public void ClearForm(Path.ProcessingBlockType blockType)
        {
            bool added;
            lock (m_deactivatedProcessingBlockTypesLock)
            {
                added = m_deactivatedProcessingBlockTypes.Add(blockType);
            }
            if (added)
            {
                List<MenuItemEventArgs> pathPackages;
                lock (m_pathPackageLock)
                {
                    foreach (var path in m_pathPackages)
                    {
                        path.JoinAssistant(blockType, true);
                        path.ReplaceConfig(blockType);
                    }
                    pathPackages = m_pathPackages;
                }

                UpdateActivateFunctionLed(blockType);
                UpdateAssignerFunctionEnables(blockType);

                m_selectionResolver.DetachTreeNode(blockType);
                foreach (var pathPackage in pathPackages)
                {
                    pathPackage.DetachTreeNode(blockType);
                }
            }
        }

        /// <summary>
        /// For the block of given type, locates the associated Activate function.
        /// </summary>
        /// <param name="blockType">The block type to look for an Activate function for.</param>
        /// <returns>The Activate function if it is located, null otherwise.</returns>
        public ConnectionSettings JoinTreeNode(Path.ProcessingBlockType blockType)
        {
            ConnectionSettings result;

            m_deactivationRegisterFunctions.TryGetValue(blockType, out result);

            return result;
        }
        /// <summary>
        /// Refreshes the Activate function's state and publishes it. A missing function is only
        /// logged.
        /// </summary>
        private void UpdateActivateFunctionLed(Path.ProcessingBlockType blockType)
        {
            var af = JoinTreeNode(blockType);
            if (af != null)
            {
                af.ExitEmulator();
                af.PublishDisk();
            }
            else
            {
                logger.TraceEvent(TraceEventType.Error, 0, "UpdateActivateFunctionLed can't find function to update for block {0}", blockType);
            }
        }
        private void UpdateAssignerFunctionEnables(Path.ProcessingBlockType blockType)
        {
            foreach (var path in m_pathPackages)
            {
                path.UpdateAssignerFunctionEnables(blockType);
            }
            m_selectionResolver.UpdateAssignerFunctionEnables(blockType);
        }
        private static void UpdateAssistantDesigner()
        {
            Singleton<AssistantDesigner>.Instance.AddWindow();
        }
        /// <summary>
        /// A null block type is passed here to refresh the whole path rather than one block.
        /// </summary>
        private static void RefreshPath(BuilderInvoker path)
        {
            path.DetachTreeNode(null);
        }

        /// <summary>
        /// A fresh memento of this path is built only to carry its identity to the cue manager,
        /// which then drops every memento matching it.
        /// </summary>
        public void DisableStub()
        {
            Singleton<CueManager>.Instance.RemoveAllMementosWhichMatchThisMementosIdentity(new PathFormatterMemento(this, null, true));
        }

        /// <summary>
        /// Does nothing unless dynamic automation is supported. A missing automation cluster is
        /// logged and skipped.
        /// </summary>
        private void ClearDynamicAutomationData()
        {
            if (Options.Options.SupportsDynamicAutomation)
            {
                var automationData = TextFileResolver.ConnectPath(DeleteDevice, IncreaseServer);
                if (automationData == null)
                {
                    logger.TraceEvent(TraceEventType.Error, 0, "ClearDynamicAutomationData failed to find automatedObjectCluster for {0} {1}", DeleteDevice, IncreaseServer);
                    return;
                }
                automationData.AddTemplate();
            }
        }

        /// <summary>
        /// Resets every generic function of the blocks of the given type
        /// on this path and on all its slave paths.
        /// </summary>
        /// <param name="blockType">The block type whose functions are reset.</param>
        public void GenerateClient(Path.ProcessingBlockType blockType)
        {
            // The slave list and the master are copied under the lock, so the resets run without
            // holding it. Paths lacking a block of this type are skipped.
            List<Path> allPaths;

            lock (m_pathPackageLock)
            {
                allPaths = new List<Path>(m_pathPackages);

                allPaths.Add(m_selectionResolver);
            }

            foreach (ProcessingBlock processor in allPaths.Select(path => path.GetProcessingBlock(blockType)).WhereNotNull())
            {
                foreach (var genFunc in processor.AllGenericFunctions)
                {
                    genFunc.Reset();
                }
            }
        }
        #endregion

        #region GroupSettings Interface Methods
        /// <summary>
        /// Allocation is needed only for a master in use whose slaves are not all allocated.
        /// </summary>
        bool GroupSettings.CleanCommand()
        {
            return m_selectionResolver.InUse && LoadMenuItem == false;
        }
        /// <summary>
        /// Returns true when DSP is already allocated and false for a master not in use; otherwise
        /// it returns SortMenu's result and reason.
        /// </summary>
        bool GroupSettings.CheckOptions(out string callback)
        {
            bool res = true;
            callback = null;
            if (LoadMenuItem == false)
            {
                if (m_selectionResolver.InUse)
                {
                    res = SortMenu(out callback);
                }
                else
                {
                    res = false;
                }
            }
            return res;
        }

        void GroupSettings.ReduceIcon()
        {
            ProcessControl();
        }

        bool GroupSettings.ProcessBookmark()
        {
            return m_selectionResolver.InUse;
        }
        #endregion

        /// <summary>
        /// Reads the slave count without taking m_pathPackageLock.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1} ({2} slaves)", DeleteDevice, IncreaseServer, m_pathPackages.Count);
        }
        public string IncreaseDialog()
        {
            lock (m_pathPackageLock)
            {
                StringBuilder s = new StringBuilder("Master: ").Append(m_selectionResolver);
                if (m_currentFormat == null)
                {
                    s.Append(" - No Format");
                }
                else
                {
                    s.Append(" - Format: ").Append(m_currentFormat);
                }
                s.Append("\nSlaves: ");
                m_pathPackages.ForEach(pathPackage => s.Append("\n  ").Append(pathPackage).Append(" (DSP ").Append(pathPackage.LoadMenuItem ? "allocated" : "not allocated").Append(")"));
                return s.ToString();
            }
        }

        #region ISnapshottable Methods
        public event EventHandler UserInput;
        /// <summary>
        /// The handler is copied to a local first, so a subscriber removing itself between the test
        /// and the call cannot cause a null call.
        /// </summary>
        private void OnUserInput(object sender, EventArgs e)
        {
            var handler = UserInput;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
        /// <summary>
        /// Traces the filtered member only for the debug path; the result tells whether it was
        /// traced.
        /// </summary>
        protected bool LogFilterDebug(string memberWhichWasFiltered)
        {
            if (m_regularity == s_filterDebugRegularity && (m_regular == s_filterDebugRegular || s_filterDebugRegular == -1))
            {
                logger.TraceEvent(TraceEventType.Verbose, 0, "Pathformatter {0} {1} \"{2}\"", m_regularity, m_regular, memberWhichWasFiltered);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Clears the current memento here, on the master and on every slave, so the next store or
        /// recall starts without one.
        /// </summary>
        void ISnapshottable.ClearCurrentMemento()
        {
            m_currentMemento = null;
            ((ISnapshottable)m_selectionResolver).ClearCurrentMemento();
            lock (m_pathPackageLock)
            {
                foreach (ISnapshottable path in m_pathPackages)
                {
                    path.ClearCurrentMemento();
                }
            }
        }

        void ISnapshottable.ClearEditMemento()
        {
            m_editMemento = null;

            ((ISnapshottable)m_selectionResolver).ClearEditMemento();
            lock (m_pathPackageLock)
            {
                foreach (ISnapshottable path in m_pathPackages)
                {
                    path.ClearEditMemento();
                }
            }
        }

        /// <summary>
        /// Works on the caller's field through ref, so a newly made memento replaces
        /// m_currentMemento or m_editMemento directly. A memento is added when there is none and a
        /// format is set, and it is reshaped when its format differs by reference from the live
        /// one. True means its slave snapshots are new and need a full store.
        /// </summary>
        private bool CheckChangeMementoFormat(ref PathFormatterMemento crpfmm, bool subFilterSatisfied, ISnapshot snapshot)
        {
            bool requirePreparationForMerge = false;

            // exception is when the new format is null... so we don't create empty mementos all the time...
            if (crpfmm == null && m_currentFormat != null)
            {
                LogFilterDebug("CheckChangeMementoFormat: Adding format memento");
                snapshot.Add(crpfmm = new PathFormatterMemento(this, null, true));
                requirePreparationForMerge = true;
            }
            // this is when the formats are changing.
            else if (crpfmm != null && crpfmm.EditSymbol() != m_currentFormat)
            {
                LogFilterDebug("CheckChangeMementoFormat: Changing format memento");
                requirePreparationForMerge = crpfmm.SearchVector(SearchDatabase(), m_formatFilterAllows);
            }
            return requirePreparationForMerge;
        }
        /// <summary>
        /// Each target snapshot is put into edit mode for the merge and taken out afterwards.
        /// Slaves are merged pairwise only when the counts match.
        /// </summary>
        private void MergeIntoEditMemento(PathFormatterMemento from, PathFormatterMemento to, ISnapshotFilter filter, StoreMode storeMode)
        {
            to.ExitPackage.AllInjectForEdit();

            from.ExitPackage.AllMergeChanges(to.ExitPackage, filter, storeMode);
            to.ExitPackage.AllClearEditMemento();
            if (from.InsertControl != null && from.InsertControl.Count == to.InsertControl.Count)
            {
                int slaveIndex = 0;

                foreach (var snapshot in from.InsertControl)
                {
                    to.InsertControl[slaveIndex].AllInjectForEdit();
                    snapshot.AllMergeChanges(to.InsertControl[slaveIndex], filter, storeMode);
                    to.InsertControl[slaveIndex].AllClearEditMemento();
                    slaveIndex++;
                }
            }
        }
        private void MergeIntoCurrentMemento(PathFormatterMemento from, ISnapshotFilter filter, StoreMode storeMode)
        {
            from.ExitPackage.AllMergeChanges(m_currentMemento.ExitPackage, filter, storeMode);
            if (from.InsertControl != null && from.InsertControl.Count == m_currentMemento.InsertControl.Count)
            {
                int slaveIndex = 0;
                foreach (var snapshot in from.InsertControl)
                {
                    snapshot.AllMergeChanges(m_currentMemento.InsertControl[slaveIndex++], filter, storeMode);
                }
            }
        }
        /// <summary>
        /// Modify stores merge into the edit memento and the current-absolute store merges into the
        /// current memento; in both cases the target is made to match the live format first. Any
        /// other mode is logged as an error.
        /// </summary>
        private void FormatAwareMerge(PathFormatterMemento from, ISnapshot to, ISnapshotFilter filter, StoreMode storeMode)
        {
            LogFilterDebug(string.Format("FormatAwareMerge for {0}", this));

            if (storeMode == StoreMode.StoreModifyAbs || storeMode == StoreMode.StoreModifyRel)
            {
                CheckChangeMementoFormat(ref m_editMemento, filter.Store(m_regular, m_regularity, AutoSection.Format), to);
                MergeIntoEditMemento(from, m_editMemento, filter, storeMode);
            }
            else if (storeMode == StoreMode.StoreModifyCurAbs)
            {
                CheckChangeMementoFormat(ref m_currentMemento, m_formatFilterAllows, to);
                MergeIntoCurrentMemento(from, filter, storeMode);
            }
            else
            {
                logger.TraceEvent(TraceEventType.Error, 0, "Bad store mode in format aware merge.");
            }
        }
        /// <summary>
        /// The master is stored with storeMode and the slaves with recallMode, which lets a caller
        /// store freshly created slave snapshots in full. Slaves are stored only with a format set
        /// and a matching slave count.
        /// </summary>
        private void StoreMasterAndSlaves(PathFormatterMemento pathFormatterMemento, StoreMode storeMode, StoreMode recallMode, ISnapshotFilter snapFilt)
        {
            if (pathFormatterMemento != null)
            {
                ((ISnapshottable)m_selectionResolver).StoreInSnapshot(pathFormatterMemento.ExitPackage, storeMode, snapFilt);

                if (m_currentFormat != null && pathFormatterMemento.InsertControl != null && pathFormatterMemento.InsertControl.Count == m_pathPackages.Count)
                {
                    int slaveIndex = 0;
                    foreach (ISnapshottable path in m_pathPackages)
                    {
                        path.StoreInSnapshot(pathFormatterMemento.InsertControl[slaveIndex++], recallMode, snapFilt);
                    }
                }
            }
        }

        void ISnapshottable.StoreInSnapshot(ISnapshot newSnapshot, StoreMode storeMode, ISnapshotFilter snapFilt)
        {
            // This if allows in the case of spill, to not store when format filter not satisfied and format is null.
            if (m_currentFormat == null && m_formatFilterAllows == false)
            {
                return;
            }

            // A memento is made only when the path differs from its current snapshot, and the
            // filter decides whether the format section is captured.
            if (storeMode == StoreMode.StoreChangesFromCurrent)
            {
                lock (m_pathPackageLock)
                {
                    bool anyDifference = false;
                    ((ISnapshottable)this).PendingChanges(ref anyDifference, snapFilt, PendingChangesMode.FromCurrentSnapshot);
                    if (anyDifference == true)
                    {
                        PathFormatterMemento pathFormatterMemento = new PathFormatterMemento(this, snapFilt, true);
                        newSnapshot.Add(pathFormatterMemento);
                        StoreMasterAndSlaves(pathFormatterMemento, storeMode, storeMode, snapFilt);
                    }
                }
            }
            else if (storeMode == StoreMode.StoreNewCurrent)
            {
                lock (m_pathPackageLock)
                {
                    PathFormatterMemento pathFormatterMemento = null;
                    bool anyDifference = false;
                    ((ISnapshottable)this).PendingChanges(ref anyDifference, snapFilt, PendingChangesMode.FromDefault);
                    if (anyDifference == true)
                    {
                        newSnapshot.Add(pathFormatterMemento = new PathFormatterMemento(this, null, true));
                        StoreMasterAndSlaves(pathFormatterMemento, storeMode, storeMode, snapFilt);
                    }
                    m_currentMemento = pathFormatterMemento;
                }
            }
            else if (storeMode == StoreMode.StoreNew || storeMode == StoreMode.StoreNewAll)
            {
                lock (m_pathPackageLock)
                {
                    PathFormatterMemento pathFormatterMemento = new PathFormatterMemento(this, snapFilt, true);
                    StoreMasterAndSlaves(pathFormatterMemento, storeMode, storeMode, snapFilt);
                    if (pathFormatterMemento.ExtractControl() == true)
                    {
                        newSnapshot.Add(pathFormatterMemento);
                    }
                }
            }
            else if (storeMode == StoreMode.StoreUpdateCurrent)
            {
                bool pendingChanges = false;
                ((ISnapshottable)this).PendingChanges(ref pendingChanges, snapFilt, PendingChangesMode.FromCurrentSnapshot);
                if (pendingChanges == true)
                {
                    LogFilterDebug("StoreUpdateCurrent: There are changes.");
                    lock (m_pathPackageLock)
                    {
                        StoreMode recallMode = storeMode;
                        if (CheckChangeMementoFormat(ref m_currentMemento, m_formatFilterAllows, newSnapshot))
                        {
                            LogFilterDebug("StoreUpdateCurrent: memento format changed..");
                            recallMode = StoreMode.StoreNewCurrent;
                        }

                        StoreMasterAndSlaves(m_currentMemento, storeMode, recallMode, snapFilt);
                    }
                }
            }
            else
            {
                logger.TraceEvent(TraceEventType.Error, 0, "Unknown store mode {0}", storeMode);
            }
        }
        /// <summary>
        /// Only ever sets the flag to true, and returns as soon as it is true, so callers must
        /// start it at false. With no format nothing is checked, not even the master. The format
        /// itself is compared first, when its section is allowed, then the master, then each slave
        /// in order.
        /// </summary>
        void ISnapshottable.PendingChanges(ref bool pendingChanges, ISnapshotFilter dnp, PendingChangesMode modeFrom)
        {
            if (m_currentFormat == null)
            {
                return;
            }

            bool subSnapFilterSatisfied = m_formatFilterAllows;

            if (dnp != null)
            {
                subSnapFilterSatisfied = dnp.Store(m_regular, m_regularity, AutoSection.Format);
            }

            if (subSnapFilterSatisfied)
            {
                // have to do a slightly different compare when we want to check whether this is an edit and the previous item 
                // was a path formatter memento with a format other than the current format.
                if (modeFrom == PendingChangesMode.FromCurrentSnapshot)
                {
                    // Example: no current memento and a format other than the default (compared by
                    // reference) counts as a change even if every path value is unchanged.
                    if (m_currentMemento == null && m_currentFormat != m_defaultFormat)
                    {
                        pendingChanges = true;
                        LogFilterDebug("PendingChanges: FromCurrentSnapshot: Format differs from default.");
                        return;
                    }
                    else if (m_currentMemento != null && m_currentMemento.EditSymbol() != m_currentFormat)
                    {
                        pendingChanges = true;
                        LogFilterDebug("PendingChanges: FromCurrentSnapshot: Format differs from current memento's format.");
                        return;
                    }
                }
                else if (modeFrom == PendingChangesMode.FromDefault)
                {
                    if (m_currentFormat != m_defaultFormat)
                    {
                        pendingChanges = true;
                        LogFilterDebug("PendingChanges: FromDefault: Format differs from default.");
                        return;
                    }
                }
            }

            ((ISnapshottable)m_selectionResolver).PendingChanges(ref pendingChanges, dnp, modeFrom);

            if (pendingChanges)
            {
                return;
            }

            lock (m_pathPackageLock)
            {
                foreach (ISnapshottable path in m_pathPackages)
                {
                    path.PendingChanges(ref pendingChanges, dnp, modeFrom);
                    if (pendingChanges)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Skips everything when there is no format and the format may not be recalled. The current
        /// memento is cleared so that Fire uses whichever memento is injected next or falls back to
        /// defaults. Slaves only lose their current memento here; their own PrepareForFire runs
        /// inside Fire, after the format is re-applied.
        /// </summary>
        void ISnapshottable.PrepareForFire(int fadeTime)
        {
            if (m_currentFormat == null && m_formatRecallAllows == false)
            {
                return;
            }

            m_currentMemento = null;

            m_fadeTime = fadeTime;

            ((ISnapshottable)m_selectionResolver).PrepareForFire(fadeTime);
            lock (m_pathPackageLock)
            {
                foreach (ISnapshottable path in m_pathPackages)
                {
                    path.ClearCurrentMemento();
                }
            }
        }

        /// <summary>
        /// Slave snapshots are re-pointed at slave path i in order and then made current. A count
        /// mismatch leaves the slaves untouched and logs a warning.
        /// </summary>
        private void ReconnectAndSetCurrentMementosForSlaves()
        {
            if(m_currentMemento != null)
            {
                m_currentMemento.ExitPackage.AllSetCurrentMemento();
                if(m_currentMemento.InsertControl != null)
                {
                    if(m_currentMemento.InsertControl.Count == m_pathPackages.Count)
                    {
                        int i = 0;
                        foreach(var snap in m_currentMemento.InsertControl)
                        {
                            snap.AllReconnectToThis(m_pathPackages[i].Regular, m_pathPackages[i].Regularity, true);
                            i++;
                            snap.AllSetCurrentMemento();
                        }
                    }
                    else
                    {
                        logger.TraceEvent(TraceEventType.Warning, 0, "ReconnectAndSet: slave counts differ for [{0} {1}]: slaves {2} snaps {3}", m_regularity, m_regular, m_pathPackages.Count, m_currentMemento.InsertControl.Count);
                    }
                }
            }
            else
            {
                logger.TraceEvent(TraceEventType.Error, 0, "ReconnectAndSet: memento was NULL!");
            }
        }

        /// <summary>
        /// A load-type format change that keeps snapshot and showfile data, resets other automation
        /// data and links slave paths.
        /// </summary>
        private void ChangeFormatForRecall(Format format, HashSet<Path.ProcessingBlockType> deactivateTypes)
        {
            CopyAssembly(format, false, false, true, FormatChangeType.Load, true, deactivateTypes);
        }
        /// <summary>
        /// The order matters: the format is re-applied first because it may replace every slave
        /// path; then the master is injected and fired; then each new slave is prepared with the
        /// saved fade time, matched to its snapshot by index and fired. With no current memento the
        /// default format is recalled and a null type set deactivates every block. CopyAssembly
        /// runs while m_pathPackageLock is held, which works because the lock is re-entrant.
        /// </summary>
        void ISnapshottable.Fire()
        {
            if (m_currentFormat == null && m_formatRecallAllows == false)
            {
                return;
            }

            if(m_formatRecallAllows)
            {
                lock(m_pathPackageLock)
                {
                    Format pathFormat = m_defaultFormat;
                    HashSet<Path.ProcessingBlockType> blockTypes = null;
                    if (m_currentMemento != null)
                    {
                        pathFormat = m_currentMemento.EditSymbol();
                        blockTypes = m_currentMemento.FormatStream;
                    }
                    ChangeFormatForRecall(pathFormat, blockTypes);
                }
            }

            if (m_currentMemento != null && m_currentMemento.ExitPackage != null)
            {
                m_currentMemento.ExitPackage.AllInjectIncoming();
            }
            ((ISnapshottable)m_selectionResolver).Fire();

            lock (m_pathPackageLock)
            {
                foreach (ISnapshottable path in m_pathPackages)
                {
                    path.PrepareForFire(m_fadeTime);
                }
                if (m_currentMemento != null && m_currentMemento.InsertControl != null && m_currentMemento.InsertControl.Count == m_pathPackages.Count)
                {
                    int i = 0;
                    foreach (var snap in m_currentMemento.InsertControl)
                    {
                        snap.AllReconnectToThis(m_pathPackages[i].Regular, m_pathPackages[i].Regularity, true);
                        i++;
                        snap.AllInjectIncoming();
                    }
                }
                foreach (ISnapshottable path in m_pathPackages)
                {
                    path.Fire();
                }
            }
        }

        /// <summary>
        /// Percentage recall is refused outright for path formatters.
        /// </summary>
        void ISnapshottable.FirePercentage(double percentage)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Follows the same order as Fire, except that the master and the slaves receive this
        /// path's own filter args rather than the caller's.
        /// </summary>
        void ISnapshottable.FireToCrossfade(ISnapshotCrossfadeCollection fadeStructure, SnapshotFilterArgs args)
        {
            if (m_currentFormat == null && m_formatRecallAllows == false)
            {
                return;
            }

            if (m_formatRecallAllows)
            {
                lock (m_pathPackageLock)
                {
                    Format pathFormat = m_defaultFormat;
                    HashSet<Path.ProcessingBlockType> blockTypes = null;
                    if (m_currentMemento != null)
                    {
                        pathFormat = m_currentMemento.EditSymbol();
                        blockTypes = m_currentMemento.FormatStream;
                    }
                    ChangeFormatForRecall(pathFormat, blockTypes);
                }
            }

            if (m_currentMemento != null && m_currentMemento.ExitPackage != null)
            {
                m_currentMemento.ExitPackage.AllInjectIncoming();
            }
            ((ISnapshottable)m_selectionResolver).FireToCrossfade(fadeStructure, m_snapFilterArgs);
            lock (m_pathPackageLock)
            {
                foreach (ISnapshottable path in m_pathPackages)
                {
                    path.PrepareForFire(m_fadeTime);
                }
                if (m_currentMemento != null && m_currentMemento.InsertControl != null && m_currentMemento.InsertControl.Count == m_pathPackages.Count)
                {
                    int i = 0;
                    foreach (var snap in m_currentMemento.InsertControl)
                    {
                        snap.AllReconnectToThis(m_pathPackages[i].Regular, m_pathPackages[i].Regularity, true);
                        i++;
                        snap.AllInjectIncoming();
                    }
                }
                foreach (ISnapshottable path in m_pathPackages)
                {
                    path.FireToCrossfade(fadeStructure, m_snapFilterArgs);
                }
            }
        }

        /// <summary>
        /// When the edit memento carries a format, a different format (compared by reference) is
        /// re-applied together with its types; the same format only re-applies the types, if any.
        /// Each snapshot is then cleared, put into edit mode, fired and cleared again. Slaves take
        /// part only when there is at least one and the count matches.
        /// </summary>
        public void FireEditMemento()
        {
            if(m_editMemento.ListMemory != null)
            {
                Format newFormat = Format.FindById(m_editMemento.ListMemory);
                if(newFormat != m_currentFormat)
                {
                    ChangeFormatForRecall(newFormat, m_editMemento.FormatStream);
                }
                else if (m_editMemento.FormatStream != null)
                {
                    SetDeactivatedTypes(m_editMemento.FormatStream);
                }
            }

            m_editMemento.ExitPackage.AllClearEditMemento();
            m_editMemento.ExitPackage.AllInjectForEdit();
            m_editMemento.ExitPackage.AllFireEditMemento();
            m_editMemento.ExitPackage.AllClearEditMemento();

            if (m_editMemento.InsertControl != null && 
                m_editMemento.InsertControl.Count > 0 &&
                m_editMemento.InsertControl.Count == m_pathPackages.Count)
            {
                int i = 0;
                foreach (var snap in m_editMemento.InsertControl)
                {
                    snap.AllReconnectToThis(m_pathPackages[i].Regular, m_pathPackages[i].Regularity, true);
                    i++;
                    snap.AllClearEditMemento();
                    snap.AllInjectForEdit();
                    snap.AllFireEditMemento();
                    snap.AllClearEditMemento();
                }
            }
        }

        /// <summary>
        /// Updates the store and recall flags according to the mode. With no format and both flags
        /// false nothing is passed on. Otherwise the master receives null args and each slave
        /// receives this path's identity args.
        /// </summary>
        void ISnapshottable.SetFilter(ISnapshotFilter snapFilt, FilterSetMode mementoSelectedDisplaySetting, SnapshotFilterArgs args)
        {
            if (mementoSelectedDisplaySetting == FilterSetMode.Store || mementoSelectedDisplaySetting == FilterSetMode.Both)
            {
                m_formatFilterAllows = snapFilt.Store(m_regular, m_regularity, AutoSection.Format);
            }

            if (mementoSelectedDisplaySetting == FilterSetMode.Recall || mementoSelectedDisplaySetting == FilterSetMode.Both)
            {
                m_formatRecallAllows = snapFilt.Recall(m_regular, m_regularity, AutoSection.Format);
            }

            if (m_currentFormat == null && m_formatRecallAllows == false && m_formatFilterAllows == false)
            {
                return;
            }

            ((ISnapshottable)m_selectionResolver).SetFilter(snapFilt, mementoSelectedDisplaySetting, null);
            lock (m_pathPackageLock)
            {
                foreach (ISnapshottable path in m_pathPackages)
                {
                    path.SetFilter(snapFilt, mementoSelectedDisplaySetting, m_snapFilterArgs);
                }
            }
        }
        #endregion
    }
}
