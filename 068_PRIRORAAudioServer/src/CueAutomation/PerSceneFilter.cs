using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

namespace PRIRORA.AudioServer.CueAutomation
{
    /// <summary>
    /// Holds a store flag and a recall flag for every page, regularity, autosection and regular.
    /// Each page/regularity/autosection slot has one of three forms. A null slot means false for
    /// every regular. A one-element array holding true means true for every regular. A full array
    /// indexed by regular holds mixed values. Every writer keeps to these forms, and every reader
    /// relies on them.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class PerSceneFilter : FilterBasics, ISnapshotFilter, ICloneable, ICanBeSetToConform
    {
        /// <summary>
        /// Each value is also the first index into m_filter and m_stateForAllRegulars, so it must
        /// match StorePage and RecallPage. The number of names sets how many pages are allocated.
        /// </summary>
        private enum FilterPage
        {
            Store = 0,
            Recall = 1,
        }

        public event Action FilterChanged;
        public event Action DisplayChanged;
        /// <summary>
        /// These integer copies of FilterPage values let the code index without casting. They must
        /// stay equal to the enum values.
        /// </summary>
        private const int StorePage = 0;
        private const int RecallPage = 1;
        /// <summary>
        /// Shared by every instance. Error traces here stand in for exceptions on bad input, so
        /// many failures only show up in the trace.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("PerSceneFilter");

        /// <summary>
        /// A slot may be null, one element long, or RegularArrayLength long.
        /// CheckCollapseRegularitySection restores the short forms after edits.
        /// </summary>
        private bool[][][][] m_filter;  // Page/regularity/autosection/channel
        /// <summary>
        /// Field 1 is only read back on deserialise. OnSerialising always sets it to null before
        /// writing, so new output carries only field 2.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private SceneFilterValueEventArgs m_valueEventArgsForSerialising;
        /// <summary>
        /// Field 2 carries the sparse form built just before serialising. It is cleared again once
        /// serialising ends, so it holds nothing between saves.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        private SceneFilterValueEventArgs m_sparseEventArgsForSerialising;
        /// <summary>
        /// Cache indexed by page, then regularity, then autosection. A null autosection entry means
        /// the visible regulars disagree or were not examined. A null regularity entry means
        /// nothing is cached yet.
        /// </summary>
        private bool?[][][] m_stateForAllRegulars;
        /// <summary>
        /// Lets UpdateOnFilterChanged skip walking the cache when SetFilterToConform has filled no
        /// entries since the last clear.
        /// </summary>
        private bool m_cachedStatesArraysAllNull;
        /// <summary>
        /// Supplies the starting values on allocation and the fallback states in
        /// SetFilterToConform. This is a shared reference: this filter reads it and never writes to
        /// it.
        /// </summary>
        private PerSceneFilter m_defaultStateFilter;

        /// <summary>
        /// With no default filter, both pages start all true.
        /// </summary>
        public PerSceneFilter() : this(null)
        {
        }

        /// <summary>
        /// Guards m_filter and the cache. It is replaced in OnDeserializing, so do not make it
        /// readonly.
        /// </summary>
        private object m_filterLock = new object();

        /// <summary>
        /// Storage is filled before hidden sections are copied, so the copied values include hidden
        /// sections as well.
        /// </summary>
        public PerSceneFilter(PerSceneFilter defaultStateFilter)
        {
            m_defaultStateFilter = defaultStateFilter;
            AllocateStorageAndInitialise();

            // Hidden sections are taken from the default filter only. Sections hidden on an
            // earlier filter are not carried over.
            if (defaultStateFilter != null)
            {
                foreach (var section in defaultStateFilter.HiddenSections)
                    HideSectionFromUser(section);
            }
        }

// ReSharper disable CSharpWarnings::CS1591
        public void SetDefaultStateFilter(PerSceneFilter defaultStateFilter)
        {
            // Only later allocations and default lookups use the new reference. Current values
            // stay as they are until Reset.
            m_defaultStateFilter = defaultStateFilter; 
        }

        /// <summary>
        /// Discards all edits and the cache, then rebuilds from the default filter or all true.
        /// </summary>
        public void Reset()
        {
            DoReset();
        }

        /// <summary>
        /// FilterChanged is raised before DisplayChanged, and both are raised even when nothing
        /// differs. An override must allocate before raising, or listeners read the old arrays.
        /// </summary>
        protected virtual void DoReset()
        {
            AllocateStorageAndInitialise();
            RaiseFilterChanged();
            RaiseDisplayChanged();
        }

        // ReSharper restore CSharpWarnings::CS1591

        /// <summary>
        /// Allocate storage and initialise to default state. (to either all-true or initialised from m_defaultStateFilter).
        /// </summary>
        /// <remarks>
        /// To save storage space, we only allocate an actual array of values when we have distinct values
        /// of each regular. If a regularity has a single uniform value we just allocate an array of length 1.
        ///
        /// At this point no user interaction has occurred (for either page) so all are in default state.
        /// </remarks>
        private void AllocateStorageAndInitialise()
        {
            // Allocation replaces every array, so readers holding this lock never see a half-built
            // filter.
            lock (m_filterLock)
            {
                // The page count comes from the enum names. With two pages this gives m_filter[0]
                // for Store and m_filter[1] for Recall.
                m_filter = new bool[Enum.GetNames(typeof(FilterPage)).Length][][][];

                m_stateForAllRegulars = new bool?[Enum.GetNames(typeof(FilterPage)).Length][][];

                foreach (var page in Enum.GetValues(typeof(FilterPage)))
                {
                    // Each regularity gets its own array of autosection slots. The slots
                    // themselves start null, which means all false until they are filled below.
                    m_filter[(int)page] = new bool[NumFilterableRegularities][][];
                    m_stateForAllRegulars[(int)page] = new bool?[NumFilterableRegularities][];

                    for (var regularity = 0; regularity < NumFilterableRegularities; regularity++)
                        m_filter[(int)page][regularity] = new bool[NumFilterableAutosections][];
                }
                // The new cache arrays are all null, so the flag must say so. Otherwise
                // UpdateOnFilterChanged would walk arrays that hold nothing.
                m_cachedStatesArraysAllNull = true;

                // With no default filter every slot becomes the one-element true form on both
                // pages.
                if (m_defaultStateFilter == null)
                    SetAll(true, true);
                else
                {
                    // Takes the default filter's lock inside this one while copying. ToArray gives
                    // each slot its own array, so later edits here never reach the default filter,
                    // and edits there never reach this one.
                    lock (m_defaultStateFilter.m_filterLock)
                    {
                        foreach (var page in Enum.GetValues(typeof(FilterPage)))
                        {
                            for (var regularity = 0; regularity < NumFilterableRegularities; regularity++)
                                for (var sectionIndex = 0; sectionIndex < NumFilterableAutosections; sectionIndex++)
                                    m_filter[(int)page][regularity][sectionIndex] =
                                        m_defaultStateFilter.m_filter[(int)page][regularity][sectionIndex]?.ToArray();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clone our exterior state.
        /// </summary>
        /// <remarks>
        /// We must not copy our default state filter reference as that filter forms part of our _defaults_, and again should not be copied.
        /// </remarks>
        public object Clone()
        {
            // The new filter shares the same default reference and gets its hidden sections from
            // it. Values are copied through the dense form, which holds only inquired and
            // non-hidden sections. Any other section keeps the value from the default filter.
            PerSceneFilter newFilter = new PerSceneFilter(m_defaultStateFilter);
            // This replays each regular one at a time, so the copy ends up in collapsed form just
            // like the source.
            newFilter.ConfigureFromSceneFilterValueEventArgs(GetSceneFilterValueEventArgs());
            return newFilter;
        }

        /// <summary>
        /// Ensure that a given page/regularity/section array has at least one element.
        /// </summary>
        /// <remarks>
        /// If initial array was null, then we enable it to represent values of false.
        /// </remarks>
        /// <param name="page">.</param>
        /// <param name="regularity">.</param>
        /// <param name="section">.</param>
        private void EnsureSingleRegularitySection(FilterPage page, AssignerRegularity regularity, AutoSection section)
        {
// ReSharper disable once CSharpWarnings::CS0612
// ReSharper disable InconsistentlySynchronizedField
            lock (m_filterLock)
                if (m_filter[(int)page][RegularityToIndex(regularity)][AutoSectionToIndex(section)]?.Length != 1)
                    m_filter[(int)page][RegularityToIndex(regularity)][AutoSectionToIndex(section)] = new bool[1];
// ReSharper restore InconsistentlySynchronizedField
        }

        /// <summary>
        /// Ensure that a given page/regularity/section array has complete elements indexed by regular.
        /// </summary>
        /// <remarks>
        /// If initial array was null, then we enable it to represent values of false.
        /// If initial array had exactly one element, then we enable it to represent values indexed by regular.
        /// </remarks>
        /// <param name="page">.</param>
        /// <param name="regularity">.</param>
        /// <param name="section">.</param>
        private void EnsureCompleteRegularitySection(FilterPage page, AssignerRegularity regularity, AutoSection section)
        {
            // Turns a null or one-element slot into a full array so that a single regular can be
            // written.
            lock (m_filterLock)
            {
                var sectIndex = AutoSectionToIndex(section);
                var regIndex = RegularityToIndex(regularity);
                // The array is indexed directly by regular number, so its length comes from
                // RegularArrayLength, not from how many regulars are in the loop range.
                var requiredArrayLength = RegularArrayLength(regularity);

                if (m_filter[(int) page][regIndex][sectIndex] == null)
                {
                    // A null slot stands for all false, and a new bool array is already all false,
                    // so no fill is needed.
                    m_filter[(int)page][regIndex][sectIndex] = new bool[requiredArrayLength];
                }
                else
                {
                    // A slot that already has the full length is left alone, so its mixed values
                    // survive.
                    if (m_filter[(int)page][regIndex][sectIndex].Length != requiredArrayLength)
                    {
                        // Only a one-element array is expected here. Any other length is traced
                        // but still rebuilt from its first element.
                        if (m_filter[(int) page][regIndex][sectIndex].Length != 1)
                            s_trace.TraceEvent(TraceEventType.Error, 0,
                                "EnsureCompleteRegularitySection: Unexpected length when expanding array!");
                        // Read element [0] before replacing the array, because the old array is
                        // gone after the next line.
                        bool archivedValue = m_filter[(int)page][regIndex][sectIndex][0];
                        m_filter[(int) page][regIndex][sectIndex] = new bool[requiredArrayLength];
                        // Only indices from RegularLoopStart to RegularLoopEnd are set true. For
                        // example, [true] with length 48 and range 1 to 47 gives index 0 false and
                        // indices 1 to 47 true.
                        if (archivedValue)
                            for (var regular = RegularLoopStart(regularity); regular <= RegularLoopEnd(regularity);
                                regular++)
                                m_filter[(int) page][regIndex][sectIndex][regular] = true;
                        else
                            s_trace.TraceEvent(TraceEventType.Error, 0,
                                "EnsureCompleteRegularitySection: Unexpected null value in single element array!");
                    }
                }
            }
        }

        /// <summary>
        /// Check to see if a regularity/section is now sufficiently uniform that we can condense it to a single element.
        /// </summary>
        /// <param name="page">.</param>
        /// <param name="regularity">.</param>
        /// <param name="section">.</param>
        private void CheckCollapseRegularitySection(FilterPage page, AssignerRegularity regularity, AutoSection section)
        {
            // Call this after every single-regular write, so that uniform slots go back to the
            // short form that GetSparseSceneFilterValueEventArgs and SetFilterToConform expect.
            lock (m_filterLock)
            {
                var sectIndex = AutoSectionToIndex(section);
                var regIndex = RegularityToIndex(regularity);
                if (m_filter[(int) page][regIndex][sectIndex] != null)
                {
                    // Only regulars inside the loop range are compared. Indices outside it do not
                    // stop a collapse.
                    if (m_filter[(int) page][regIndex][sectIndex].Length > 1)
                    {
                        bool allSame = true;
                        var regularStart = RegularLoopStart(regularity);
                        var regularEnd = RegularLoopEnd(regularity);
                        // The first regular in range is the reference value. If the range were
                        // empty, this read would use the start index on its own.
                        bool val = m_filter[(int) page][regIndex][sectIndex][regularStart];
                        for (var regular = regularStart; regular <= regularEnd; regular++)
                        {
                            if (val != m_filter[(int) page][regIndex][sectIndex][regular])
                            {
                                allSame = false;
                                break;
                            }
                        }

                        if (allSame)
                        {
                            // All regulars agree: hold a single true element, or null for false
                            if (val)
                            {
                                // This replaces the full array with a new one-element array. The
                                // true written next is what marks the slot as uniform true.
                                EnsureSingleRegularitySection(page, regularity, section);
                                m_filter[(int) page][regIndex][sectIndex][0] = true;
                            }
                            else
                            {
                                // Uniform false is held as null, never as [false].
                                m_filter[(int) page][regIndex][sectIndex] = null;
                            }
                        }
                    }
                    else if (!m_filter[(int)page][regIndex][sectIndex][0])
                        m_filter[(int)page][regIndex][sectIndex] = null;  // A single false element is held as null
                }
            }
        }

        /// <summary>
        /// Overwrites every slot on the chosen pages with a uniform form. The cache is untouched,
        /// and no events are raised.
        /// </summary>
        private void SetAll(bool store, bool recall)
        {
            lock (m_filterLock)
            {
                for (var regularityIndex = 0; regularityIndex < NumFilterableRegularities; regularityIndex++)
                {
                    var regularity = IndexToRegularity(regularityIndex);
                    for (var autoSectionIndex = 0; autoSectionIndex < NumFilterableAutosections; autoSectionIndex++)
                    {
                        var autoSection = IndexToAutosection(autoSectionIndex);
                        // A true page gets a one-element true array in each slot. A false page
                        // gets null.
                        if (store)
                        {
                            EnsureSingleRegularitySection(FilterPage.Store, regularity, autoSection);
                            m_filter[StorePage][regularityIndex][autoSectionIndex][0] = true;
                        }
                        else
                        {
                            m_filter[StorePage][regularityIndex][autoSectionIndex] = null;
                        }
                        if (recall)
                        {
                            EnsureSingleRegularitySection(FilterPage.Recall, regularity, autoSection);
                            m_filter[RecallPage][regularityIndex][autoSectionIndex][0] = true;
                        }
                        else
                        {
                            m_filter[RecallPage][regularityIndex][autoSectionIndex] = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Performs OR on the recall page: any regular the other filter recalls becomes recalled
        /// here, and none are turned off. No event is raised and the cache is kept, so callers must
        /// follow up themselves.
        /// </summary>
        public void RollUpRecall(PerSceneFilter rollUpFilter)
        {
            lock (m_filterLock)
            {
                for (var regularityIndex = 0; regularityIndex < NumFilterableRegularities; regularityIndex++)
                {
                    var regularity = IndexToRegularity(regularityIndex);
                    var regularStart = RegularLoopStart(regularity);
                    var regularEnd = RegularLoopEnd(regularity);
                    for (var autoSectionIndex = 0; autoSectionIndex < NumFilterableAutosections; autoSectionIndex++)
                    {
                        var autoSection = IndexToAutosection(autoSectionIndex);

                        // Reading rollUpFilter takes its lock while this one is held.
                        for (var regular = regularStart; regular <= regularEnd; regular++)
                            if (rollUpFilter.GetRecall(regular, regularity, autoSection))
                                SilentSetRegularRegularitySection(FilterPage.Recall, regular, regularity, autoSection,
                                    true);
                    }
                }
            }
        }

        /// <summary>
        /// Performs AND on the recall page: a regular stays recalled only if both filters recall
        /// it. No event is raised and the cache is kept.
        /// </summary>
        public void AndRecall(PerSceneFilter andFilter)
        {
            lock (m_filterLock)
            {
                for (var regularityIndex = 0; regularityIndex < NumFilterableRegularities; regularityIndex++)
                {
                    var regularity = IndexToRegularity(regularityIndex);
                    var regularStart = RegularLoopStart(regularity);
                    var regularEnd = RegularLoopEnd(regularity);
                    for (var autoSectionIndex = 0; autoSectionIndex < NumFilterableAutosections; autoSectionIndex++)
                    {
                        var autoSection = IndexToAutosection(autoSectionIndex);
                        for (var regular = regularStart; regular <= regularEnd; regular++)
                            SilentSetRegularRegularitySection(FilterPage.Recall, regular, regularity, autoSection,
                                GetRecall(regular, regularity, autoSection) && andFilter.GetRecall(regular, regularity, autoSection));
                    }
                }
            }
        }

        /// <summary>
        /// Copies every regular's store flag into recall, then raises the change and clears the
        /// cache.
        /// </summary>
        public void SetRecallToMatchStore()
        {
            lock (m_filterLock)
            {
                for (var regularityIndex = 0; regularityIndex < NumFilterableRegularities; regularityIndex++)
                {
                    var regularity = IndexToRegularity(regularityIndex);
                    var regularStart = RegularLoopStart(regularity);
                    var regularEnd = RegularLoopEnd(regularity);
                    for (var autoSectionIndex = 0; autoSectionIndex < NumFilterableAutosections; autoSectionIndex++)
                    {
                        var autoSection = IndexToAutosection(autoSectionIndex);
                        for (var regular = regularStart; regular <= regularEnd; regular++)
                            SilentSetRegularRegularitySection(FilterPage.Recall, regular, regularity, autoSection,
                                GetStore(regular, regularity, autoSection));
                    }
                }
            }

            // Called once after all writes, so listeners see one change and not one per regular.
            UpdateOnFilterChanged();
        }

        /// <summary>
        /// Copies both pages from one autosection to another, regular by regular. It takes no outer
        /// lock and raises no event, so callers must trigger the update.
        /// </summary>
        public void CopySettingsAutoSectionToAutoSection(AutoSection sourceAutoSection, AutoSection destAutoSection)
        {
            foreach (FilterPage page in Enum.GetValues(typeof(FilterPage)))
                for (var regularityIndex = 0; regularityIndex < NumFilterableRegularities; regularityIndex++)
                {
                    var regularity = IndexToRegularity(regularityIndex);
                    var regularStart = RegularLoopStart(regularity);
                    var regularEnd = RegularLoopEnd(regularity);
                    for (var regular = regularStart; regular <= regularEnd; regular++)
                    {
                        var value = page == FilterPage.Store ? GetStore(regular, regularity, sourceAutoSection) : GetRecall(regular, regularity, sourceAutoSection);
                        // Passing a plain bool means the set never toggles. It only writes when
                        // the value differs.
                        SilentSetRegularRegularitySection(page, regular, regularity, destAutoSection, value: value);
                    }
                }
        }

        /// <summary>
        /// Leaves both pages all false, with every slot null. ConfigureNew relies on this to start
        /// from nothing.
        /// </summary>
        public void ClearAllToFalse()
        {
            lock (m_filterLock)
            {
                SetAll(false, false);
            }

            UpdateOnFilterChanged();
        }

        /// <summary>
        /// FilterChanged is raised before the cache is cleared. Handlers that run synchronously can
        /// therefore still see cached all-regular states from before this edit.
        /// </summary>
        private void UpdateOnFilterChanged()
        {
            RaiseFilterChanged();
            lock (m_filterLock)
            {
                // When the flag says the cache is already empty, the walk is skipped.
                if (!m_cachedStatesArraysAllNull)
                {
                    foreach (var page in Enum.GetValues(typeof(FilterPage)))
                    {
                        for (var regularity = 0; regularity < NumFilterableRegularities; regularity++)
                        {
                            m_stateForAllRegulars[(int) page][regularity] = null;
                        }

                    }

                    m_cachedStatesArraysAllNull = true;
                }
            }
        }
// ReSharper disable CSharpWarnings::CS1591
        protected void RaiseFilterChanged()
// ReSharper restore CSharpWarnings::CS1591
        {
            FilterChanged?.Invoke();
        }

        private void RaiseDisplayChanged()
        {
            DisplayChanged?.Invoke();
        }

        /// <summary>
        /// DisplayChanged fires only the first time a regularity and autosection pair is inquired.
        /// Repeated reads stay silent.
        /// </summary>
        protected override void MarkInquired(AssignerRegularity regularity, AutoSection autoSection)
        {
            if (!InquiredOf(regularity, autoSection))
            {
                base.MarkInquired(regularity, autoSection);
                RaiseDisplayChanged();
            }
        }

        /// <summary>
        /// Only Store and Recall pass markInquired true. Internal reads pass false, so they never
        /// change which sections are reported or serialised.
        /// </summary>
        private bool GetStore(int regular, AssignerRegularity regularity, AutoSection autoSection,
            bool markInquired = false)
        {
            lock (m_filterLock)
            {
                // ConvertIfSlaveRegularity may rewrite both the regularity and the regular before
                // indexing. If conversion fails, the result is false and an error is traced.
                if (ConvertIfSlaveRegularity(ref regularity, ref regular))
                {
                    // A regularity or section the filter has no slot for reads as false, as InquiredOf does.
                    if (!AssignerRegularityHelper.AutomationFilterable(regularity) || !AutoSectionHelper.AutomationFilterable(autoSection))
                        return false;

                    if (markInquired)
                        MarkInquired(regularity, autoSection);

                    var regIndex = RegularityToIndex(regularity);
                    var autoIndex = AutoSectionToIndex(autoSection);
                    var arr = m_filter[StorePage][regIndex][autoIndex];
                    // A null slot reads as false for every regular.
                    if (arr == null)
                        return false;
                    // A regular past the end of a one-element array reads element [0]. For
                    // example, regular 5 on [true] returns true. This is how the uniform form
                    // answers for any regular.
                    return arr[regular < arr.Length ? regular : 0];
                }
                s_trace.TraceEvent(TraceEventType.Error, 0, "Store: Failed to convert regularity {0} to master regularity.", regularity);
                return false;
            }
        }
// ReSharper disable CSharpWarnings::CS1591
        public bool Store(int regular, AssignerRegularity regularity, AutoSection autoSection)
// ReSharper restore CSharpWarnings::CS1591
        {
            return GetStore(regular, regularity, autoSection, markInquired: true);
        }

// ReSharper disable CSharpWarnings::CS1591
        protected bool GetRecall(int regular, AssignerRegularity regularity, AutoSection autoSection, bool markInquired = false)
// ReSharper restore CSharpWarnings::CS1591
        {
            lock (m_filterLock)
            {
                if (ConvertIfSlaveRegularity(ref regularity, ref regular))
                {
                    // A regularity or section the filter has no slot for reads as false, as InquiredOf does.
                    if (!AssignerRegularityHelper.AutomationFilterable(regularity) || !AutoSectionHelper.AutomationFilterable(autoSection))
                        return false;

                    if (markInquired)
                        MarkInquired(regularity, autoSection);

                    var regIndex = RegularityToIndex(regularity);
                    var autoIndex = AutoSectionToIndex(autoSection);
                    if (m_filter[RecallPage][regIndex][autoIndex] == null)
                        return false;
                    // A one-element array answers for every regular through element [0].
                    return m_filter[RecallPage][regIndex][autoIndex][regular < m_filter[RecallPage][regIndex][autoIndex].Length
                        ? regular
                        : 0];
                }
                s_trace.TraceEvent(TraceEventType.Error, 0,
                    "Recall: Failed to convert regularity {0} regular {1} to master regularity.", regularity, regular);
                return false;
            }
        }
// ReSharper disable CSharpWarnings::CS1591
        public bool Recall(int regular, AssignerRegularity regularity, AutoSection autoSection)
// ReSharper restore CSharpWarnings::CS1591
        {
            return GetRecall(regular, regularity, autoSection, markInquired: true);
        }

        /// <summary>
        /// Writes one regular on one page and returns whether anything changed. Slots are expanded
        /// only when the value really differs, and collapsed again afterwards. No events are
        /// raised.
        /// </summary>
        private bool SilentSetRegularRegularitySection(FilterPage page, int regular, AssignerRegularity regularity, AutoSection autoSection, bool? value)
        {
            bool changed = false;

            // A regularity or section the filter has no slot for reads as false (GetStore, GetRecall) and is not set.
            if (!AssignerRegularityHelper.AutomationFilterable(regularity) || !AutoSectionHelper.AutomationFilterable(autoSection))
                return changed;

            lock (m_filterLock)
            {
                // The current value is read through the getter, so a slave regularity is converted
                // for the comparison. The write below converts in the same way before indexing.
                var masterRegularity = regularity;
                var masterRegular = regular;
                var currValue = page == FilterPage.Store
                    ? GetStore(regular, regularity, autoSection)
                    : GetRecall(regular, regularity, autoSection);

                if (value != null)
                {
                    // An equal value writes nothing, so a slot already in short form stays short.
                    if (currValue != value.Value && ConvertIfSlaveRegularity(ref masterRegularity, ref masterRegular))
                    {
                        // Expand before writing, because index [regular] on a null or one-element
                        // slot would fail or alias the uniform value.
                        EnsureCompleteRegularitySection(page, masterRegularity, autoSection);
                        m_filter[(int) page][RegularityToIndex(masterRegularity)][AutoSectionToIndex(autoSection)][masterRegular] =
                            value.Value;
                        CheckCollapseRegularitySection(page, masterRegularity, autoSection);
                        changed = true;
                    }
                }
                else
                {
                    // A null value means toggle. It recurses with the inverse of the current
                    // value, and always reports a change.
                    SilentSetRegularRegularitySection(page, regular, regularity, autoSection, !currValue);
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Updates listeners and the cache only when the write changed something.
        /// </summary>
        public void SetRegularRegularitySectionStore(int regular, AssignerRegularity regularity, AutoSection autoSection, bool? store)
        {
            if (SilentSetRegularRegularitySection(FilterPage.Store, regular, regularity, autoSection, store))
                UpdateOnFilterChanged();
        }

        /// <summary>
        /// Applies one regular across every autosection. Hidden sections are skipped unless
        /// doHiddenSectionsToo is set.
        /// </summary>
        private bool SilentSetRegularRegularity(FilterPage page, int regular, AssignerRegularity regularity, bool? state, bool doHiddenSectionsToo)
        {
            bool changed = false;;
            // Iterate over all autosections
            for (var autoSectionIndex = 0; autoSectionIndex < NumFilterableAutosections; autoSectionIndex++)
            {
                if (!SectionHidden(IndexToAutosection(autoSectionIndex)) || doHiddenSectionsToo)
                {
                    if (SilentSetRegularRegularitySection(page, regular, regularity, IndexToAutosection(autoSectionIndex), state))
                        changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Applies one value to every regular of every regularity in one autosection. Hidden state
        /// is not checked here; callers filter hidden sections first.
        /// </summary>
        private bool SilentSetSection(FilterPage page, AutoSection autoSection, bool? store)
        {
            bool changed = false;
            // Iterate over all regularities
            for (var regularityIndex = 0; regularityIndex < NumFilterableRegularities; regularityIndex++)
            {
                // And all regulars in those regularities:
                for (var regular = RegularLoopStart(IndexToRegularity(regularityIndex)); regular <= RegularLoopEnd(IndexToRegularity(regularityIndex)); regular++)
                {
                    if (SilentSetRegularRegularitySection(page, regular, IndexToRegularity(regularityIndex), autoSection, store))
                        changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// This public entry does not check SectionHidden, unlike the network path.
        /// </summary>
        public void SetSectionStore(AutoSection autoSection, bool? store)
        {
            if (SilentSetSection(FilterPage.Store, autoSection, store))
                UpdateOnFilterChanged();
        }

        /// <summary>
        /// Applies to every regular in every autosection of one regularity. A null state toggles
        /// each regular on its own, so mixed values stay mixed but are inverted.
        /// </summary>
        private bool SilentSetRegularity(FilterPage page, AssignerRegularity regularity, bool? state, bool doHiddenSectionsToo)
        {
            bool changed = false;
            // For each regular in this regularity
            for (var regular = RegularLoopStart(regularity); regular <= RegularLoopEnd(regularity); regular++)
            {
                // Iterate over all autosections
                for (var autoSectionIndex = 0; autoSectionIndex < NumFilterableAutosections; autoSectionIndex++)
                {
                    if (!SectionHidden(IndexToAutosection(autoSectionIndex)) || doHiddenSectionsToo)
                    {
                        if (SilentSetRegularRegularitySection(page, regular, regularity,
                            IndexToAutosection(autoSectionIndex), state))
                            changed = true;
                    }
                }
            }

            return changed;
        }

        /// <summary>
        /// Applies to every regular in one regularity and autosection. Hidden state is not checked
        /// here.
        /// </summary>
        private bool SilentSetRegularitySection(FilterPage page, AssignerRegularity regularity, AutoSection autoSection, bool? state)
        {
            bool changed = false;
            // For each regular in this regularity
            for (var regular = RegularLoopStart(regularity); regular <= RegularLoopEnd(regularity); regular++)
            {
                    if (SilentSetRegularRegularitySection(page, regular, regularity, autoSection, state))
                        changed = true;
            }

            return changed;
        }

        public void SetRegularitySectionStore(AssignerRegularity regularity, AutoSection autoSection, bool? store)
        {
            if (SilentSetRegularitySection(FilterPage.Store, regularity, autoSection, store))
                UpdateOnFilterChanged();
        }

        /// <summary>
        /// Hidden sections are left unchanged.
        /// </summary>
        public void SetRegularityStore(AssignerRegularity regularity, bool? store)
        {
            if (SilentSetRegularity(FilterPage.Store, regularity, store, false))
                UpdateOnFilterChanged();
        }

        public void SetRegularRegularitySectionRecall(int regular, AssignerRegularity regularity, AutoSection autoSection, bool? recall)
        {
            if (SilentSetRegularRegularitySection(FilterPage.Recall, regular, regularity, autoSection, recall))
                UpdateOnFilterChanged();
        }

        public void SetSectionRecall(AutoSection autoSection, bool? recall)
        {
            if (SilentSetSection(FilterPage.Recall, autoSection, recall))
                UpdateOnFilterChanged();
        }

        public void SetRegularitySectionRecall(AssignerRegularity regularity, AutoSection autoSection, bool? recall)
        {
            if (SilentSetRegularitySection(FilterPage.Recall, regularity, autoSection, recall))
                UpdateOnFilterChanged();
        }

        /// <summary>
        /// Hidden sections are left unchanged.
        /// </summary>
        public void SetRegularityRecall(AssignerRegularity regularity, bool? recall)
        {
            if (SilentSetRegularity(FilterPage.Recall, regularity, recall, false))
                UpdateOnFilterChanged();
        }

// ReSharper disable CSharpWarnings::CS1591
        public void HandleNetWorkCmd(SetSceneFilterValueEventArgs setSceneFilterValueEventArgs)
// ReSharper restore CSharpWarnings::CS1591
        {
            // Changes from every batch item are gathered so that the update runs once at the end.
            var changed = false;
            // The type check repeats for each item because it tests the outer args, so every item
            // in a batch goes to the same page.
            foreach (var args in setSceneFilterValueEventArgs.BatchList)
            {
                if (setSceneFilterValueEventArgs is SetSceneRecallValueEventArgs exactRecallArgs)
                {
                    try
                    {
                        // The fields present choose the scope. Regular, section and regularity
                        // together mean one cell. Regular and regularity mean that regular in all
                        // visible sections. Section alone means the whole section. Regularity
                        // alone means the whole regularity. A regular with a section but no
                        // regularity is ignored.
                        if (args.RawRegular != null)
                        {
                            if (args.RawSection != null)
                            {
                                if (args.RawRegularity != null)
                                {
                                    // Edits aimed at a hidden section are dropped without a trace.
                                    if (!SectionHidden(args.RawSection.Value))
                                        changed |= SilentSetRegularRegularitySection(FilterPage.Recall,
                                            args.RawRegular.Value, args.RawRegularity.Value, args.RawSection.Value,
                                            exactRecallArgs.Recall);
                                }
                            }
                            else if (args.RawRegularity != null)
                                changed |= SilentSetRegularRegularity(FilterPage.Recall, args.RawRegular.Value,
                                    args.RawRegularity.Value, exactRecallArgs.Recall, false);
                        }
                        else if (args.RawSection != null)
                        {
                            if (!SectionHidden(args.RawSection.Value))
                            {
                                if (args.RawRegularity != null)
                                    changed |= SilentSetRegularitySection(FilterPage.Recall, args.RawRegularity.Value,
                                        args.RawSection.Value, exactRecallArgs.Recall);
                                else
                                    changed |= SilentSetSection(FilterPage.Recall, args.RawSection.Value, exactRecallArgs.Recall);
                            }
                        }
                        else if (args.RawRegularity != null)
                            changed |= SilentSetRegularity(FilterPage.Recall, args.RawRegularity.Value, exactRecallArgs.Recall, false);
                    }
                    catch
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "Failed to set recall filter.");
                    }
                }
                else if (setSceneFilterValueEventArgs is SetSceneStoreValueEventArgs storeArgs)
                {
                    try
                    {
                        if (args.RawRegular != null)
                        {
                            if (args.RawSection != null)
                            {
                                if (args.RawRegularity != null)
                                {
                                    if (!SectionHidden(args.RawSection.Value))
                                        changed |= SilentSetRegularRegularitySection(FilterPage.Store,
                                            args.RawRegular.Value, args.RawRegularity.Value, args.RawSection.Value,
                                            storeArgs.Store);
                                }
                            }
                            else if (args.RawRegularity != null)
                                changed |= SilentSetRegularRegularity(FilterPage.Store, args.RawRegular.Value,
                                    args.RawRegularity.Value, storeArgs.Store, false);
                        }
                        else if (args.RawSection != null)
                        {
                            if (!SectionHidden(args.RawSection.Value))
                            {
                                if (args.RawRegularity != null)
                                    changed |= SilentSetRegularitySection(FilterPage.Store, args.RawRegularity.Value,
                                        args.RawSection.Value, storeArgs.Store);
                                else
                                    changed |= SilentSetSection(FilterPage.Store, args.RawSection.Value, storeArgs.Store);
                            }
                        }
                        else if (args.RawRegularity != null)
                            changed |= SilentSetRegularity(FilterPage.Store, args.RawRegularity.Value, storeArgs.Store, false);
                    }
                    catch
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "Failed to set store filter.");
                    }
                }
                else
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Cannot handle {0}", setSceneFilterValueEventArgs);
            }

            // When nothing changed, FilterChanged is still raised so that the sender's view
            // refreshes back to the unchanged values.
            if (changed)
                UpdateOnFilterChanged();
            else
                RaiseFilterChanged();
        }

        /// <summary>
        /// Snapshot args give one bool? per regularity and autosection, applied to every regular in
        /// it. A null entry toggles each regular. Invalid args are traced, and nothing changes.
        /// </summary>
        public void ConfigureFromSnapshotFilterValueEventArgs(SnapshotFilterValueEventArgs valueEventArgs)
        {
            if (ValidateValueEventArgs(valueEventArgs, "ConfigureFromSnapshotFilterValueEventArgs"))
            {
                foreach (var regularityDictionaryKvp in valueEventArgs.Store)
                {
                    // Regularities and sections that are not filterable are skipped, because they
                    // have no slot in m_filter.
                    if (regularityDictionaryKvp.Key.AutomationFilterable())
                        foreach (var autoSectionKvp in regularityDictionaryKvp.Value)
                            if (autoSectionKvp.Key.AutomationFilterable())
                                SilentSetRegularitySection(FilterPage.Store, regularityDictionaryKvp.Key,
                                    autoSectionKvp.Key, autoSectionKvp.Value);
                }
                foreach (var regularityDictionaryKvp in valueEventArgs.Recall)
                {
                    if (regularityDictionaryKvp.Key.AutomationFilterable())
                        foreach (var autoSectionKvp in regularityDictionaryKvp.Value)
                            if (autoSectionKvp.Key.AutomationFilterable())
                                SilentSetRegularitySection(FilterPage.Recall, regularityDictionaryKvp.Key,
                                    autoSectionKvp.Key, autoSectionKvp.Value);
                }

                UpdateOnFilterChanged();
            }
        }

// ReSharper disable CSharpWarnings::CS1591
        public void ConfigureFromSceneFilterValueEventArgs(SceneFilterValueEventArgs valueEventArgs)
// ReSharper restore CSharpWarnings::CS1591
        {
            // Dense args give a value per regular. Nothing is reset first, so regulars that are
            // absent keep their current values.
            foreach (var regularityDictionaryKvp in valueEventArgs.Store)
            {
                if (regularityDictionaryKvp.Key.AutomationFilterable())
                    foreach (var autoSectionDictionaryKvp in regularityDictionaryKvp.Value)
                        if (autoSectionDictionaryKvp.Key.AutomationFilterable())
                            foreach (var regularValueKvp in autoSectionDictionaryKvp.Value)
                                if (regularValueKvp.Key >= RegularLoopStart(regularityDictionaryKvp.Key) &&
                                    regularValueKvp.Key <= RegularLoopEnd(regularityDictionaryKvp.Key))
                                    SilentSetRegularRegularitySection(FilterPage.Store, regularValueKvp.Key,
                                        regularityDictionaryKvp.Key, autoSectionDictionaryKvp.Key, regularValueKvp.Value);
            }
            foreach (var regularityDictionaryKvp in valueEventArgs.Recall)
            {
                if (regularityDictionaryKvp.Key.AutomationFilterable())
                    foreach (var autoSectionDictionaryKvp in regularityDictionaryKvp.Value)
                        if (autoSectionDictionaryKvp.Key.AutomationFilterable())
                            foreach (var regularValueKvp in autoSectionDictionaryKvp.Value)
                                if (regularValueKvp.Key >= RegularLoopStart(regularityDictionaryKvp.Key) &&
                                    regularValueKvp.Key <= RegularLoopEnd(regularityDictionaryKvp.Key))
                                    SilentSetRegularRegularitySection(FilterPage.Recall, regularValueKvp.Key,
                                        regularityDictionaryKvp.Key, autoSectionDictionaryKvp.Key, regularValueKvp.Value);
            }

            // Hidden sections are only ever added here, never removed.
            if (valueEventArgs.HiddenSections != null)
                foreach (var autoSection in valueEventArgs.HiddenSections)
                    HideSectionFromUser(autoSection);

            // The update runs even when no value changed.
            UpdateOnFilterChanged();
        }


// ReSharper disable CSharpWarnings::CS1591
        public SceneFilterValueEventArgs GetSceneFilterValueEventArgs(bool includeHidden = false, bool forceDataTableRefresh = false)
// ReSharper restore CSharpWarnings::CS1591
        {
            // Builds the dense form, one entry per regular. For a regularity with regulars 1 to
            // 47, each reported section holds 47 entries per page.
            var filterStore = new Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>>();
            var filterRecall = new Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>>();

            foreach (var regularity in AssignerRegularityHelper.AllAutomationFilterableAssignerRegularities)
            {
                var storeDictForThisRegularity = new Dictionary<AutoSection, Dictionary<int, bool>>();
                var recallDictForThisRegularity = new Dictionary<AutoSection, Dictionary<int, bool>>();
                foreach (var autoSection in AutoSectionHelper.AllAutomationFilterableAutoSections)
                {
                    var regularDictionaryForThisAutoSectionStore = new Dictionary<int, bool>();
                    var regularDictionaryForThisAutoSectionRecall = new Dictionary<int, bool>();

                    var regularLoopEnd = RegularLoopEnd(regularity);
                    // Only sections that some caller has read through Store or Recall are
                    // reported. Others are left out entirely, not sent as false.
                    var appliesToThisAutoSection = InquiredOf(regularity, autoSection);
                    for (var regular = RegularLoopStart(regularity); regular <= regularLoopEnd; regular++)
                    {
                        if (appliesToThisAutoSection)
                        {
                            if (includeHidden || !SectionHidden(autoSection))
                            {
                                regularDictionaryForThisAutoSectionStore.Add(regular,
                                    GetStore(regular, regularity, autoSection));
                                regularDictionaryForThisAutoSectionRecall.Add(regular,
                                    GetRecall(regular, regularity, autoSection));
                            }
                        }
                    }

                    // Store and recall entries are added together, so both dictionaries always
                    // have the same keys.
                    if (regularDictionaryForThisAutoSectionStore.Count > 0)
                    {
                        storeDictForThisRegularity.Add(autoSection, regularDictionaryForThisAutoSectionStore);
                        recallDictForThisRegularity.Add(autoSection, regularDictionaryForThisAutoSectionRecall);
                    }
                }

                if (storeDictForThisRegularity.Count > 0)
                {
                    filterStore.Add(regularity, storeDictForThisRegularity);
                    filterRecall.Add(regularity, recallDictForThisRegularity);
                }
            }

            // Hidden sections are sent only when includeHidden is set. Otherwise the field is
            // null, and a receiver adds none.
            var hiddenSectionsList = (List<AutoSection>) null;

            if (includeHidden)
            {
                hiddenSectionsList = new List<AutoSection>();
                foreach (var section in HiddenSections)
                    hiddenSectionsList.Add(section);
            }

            return new SceneFilterValueEventArgs(filterStore, filterRecall, hiddenSectionsList, forceDataTableRefresh);
        }

// ReSharper disable CSharpWarnings::CS1591
        public SceneFilterValueEventArgs GetSparseSceneFilterValueEventArgs(bool includeHidden = false, bool forceDataTableRefresh = false)
// ReSharper restore CSharpWarnings::CS1591
        {
            // Builds the compact form. A uniform slot becomes a single entry under key 0, and a
            // mixed slot becomes one entry per regular in range.
            var filterStore = new Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>>();
            var filterRecall = new Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>>();

            for (var regularityIndex = 0; regularityIndex < NumFilterableRegularities; regularityIndex++)
            {
                var regularity = IndexToRegularity(regularityIndex);
                var storeDictForThisRegularity = new Dictionary<AutoSection, Dictionary<int, bool>>();
                var recallDictForThisRegularity = new Dictionary<AutoSection, Dictionary<int, bool>>();
                for (var autoSectionIndex = 0; autoSectionIndex < NumFilterableAutosections; autoSectionIndex++)
                {
                    var autoSection = IndexToAutosection(autoSectionIndex);
                    if (InquiredOf(regularity, autoSection))
                    {
                        if (includeHidden || !SectionHidden(autoSection))
                        {
                            // Both pages are built for the same section, so the store and recall
                            // dictionaries always list the same autosections.
                            var pageDictionaries = new Dictionary<int, bool>[Enum.GetNames(typeof(FilterPage)).Length];

                            foreach (FilterPage page in Enum.GetValues(typeof(FilterPage)))
                            {
                                lock (m_filterLock)
                                {
                                    pageDictionaries[(int) page] = new Dictionary<int, bool>();
                                    // A null slot becomes {0: false}, and a one-element slot
                                    // becomes {0: true}. ConfigurePageFromDictionary relies on a
                                    // count of one meaning uniform.
                                    if (m_filter[(int) page][regularityIndex][autoSectionIndex] == null)
                                    {
                                        pageDictionaries[(int) page].Add(0, false);
                                    }
                                    else if (m_filter[(int) page][regularityIndex][autoSectionIndex].Length == 1)
                                    {
                                        pageDictionaries[(int) page].Add(0, m_filter[(int) page][regularityIndex][autoSectionIndex][0]);
                                        if (!m_filter[(int)page][regularityIndex][autoSectionIndex][0])
                                            // A single element should only ever hold true - false is held as null
                                            s_trace.TraceEvent(TraceEventType.Error, 0, "GetSparseSceneFilterValueEventArgs saw false single value!");
                                    }
                                    else
                                    {
                                        for (var regular = RegularLoopStart(regularity); regular <= RegularLoopEnd(regularity); regular++)
                                        {
                                            pageDictionaries[(int) page].Add(regular,
                                                m_filter[(int) page][regularityIndex][autoSectionIndex][regular]);
                                        }
                                    }
                                }
                            }
                            // Index 0 is the store page and index 1 the recall page, matching the
                            // FilterPage values.
                            storeDictForThisRegularity.Add(autoSection, pageDictionaries[0]);
                            recallDictForThisRegularity.Add(autoSection, pageDictionaries[1]);
                        }
                    }
                }

                if (storeDictForThisRegularity.Count > 0)
                {
                    filterStore.Add(regularity, storeDictForThisRegularity);
                    filterRecall.Add(regularity, recallDictForThisRegularity);
                }
            }

            // Here hidden sections are copied with ToList. The result is the same list as the
            // dense form builds by hand.
            var hiddenSectionsList = (List<AutoSection>) null;

            if (includeHidden)
            {
                hiddenSectionsList = HiddenSections.ToList();
            }

            return new SceneFilterValueEventArgs(filterStore, filterRecall, hiddenSectionsList,
                forceDataTableRefresh);
        }

        /// <summary>
        /// Reads the compact form from GetSparseSceneFilterValueEventArgs. Undefined or
        /// non-filterable enum values in the data are skipped without a trace.
        /// </summary>
        private void ConfigurePageFromDictionary(FilterPage page, Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> dictionary)
        {
            foreach (var regularityDictionaryKvp in dictionary)
            {
                var regularity = regularityDictionaryKvp.Key;
                if (Enum.IsDefined(typeof(AssignerRegularity), regularity))
                {
                    var regIndex = RegularityToIndex(regularity);
                    var regularStart = RegularLoopStart(regularity);
                    var regularEnd = RegularLoopEnd(regularity);
                    if (regularity.AutomationFilterable())
                        foreach (var autoSectionDictionaryKvp in regularityDictionaryKvp.Value)
                        {
                            var autoSection = autoSectionDictionaryKvp.Key;
                            if (Enum.IsDefined(typeof(AutoSection), autoSection))
                            {
                                var sparseChannelDictionary = autoSectionDictionaryKvp.Value;
                                var autoIndex = AutoSectionToIndex(autoSection);
                                if (autoSection.AutomationFilterable())
                                {
                                    lock (m_filterLock)
                                    {
                                        // A dictionary with exactly one entry is read as the
                                        // uniform value for all regulars, whatever its key.
                                        if (sparseChannelDictionary.Count == 1)
                                        {
                                            if (sparseChannelDictionary.First().Value)
                                            {
                                                // A single value of true is held as a single element, false as null
                                                EnsureSingleRegularitySection(page, regularity, autoSection);
                                                m_filter[(int) page][regIndex][autoIndex][0] = true;
                                            }
                                            else
                                                m_filter[(int) page][regIndex][autoIndex] = null;
                                        }
                                        else
                                        {
                                            // Several entries mean a full array. Expanding starts
                                            // from the value allocated earlier, so regulars absent
                                            // from the dictionary keep the default.
                                            EnsureCompleteRegularitySection(page, regularity, autoSection);
                                            foreach (var regularValueKvp in sparseChannelDictionary)
                                            {
                                                if (regularValueKvp.Key >= regularStart &&
                                                    regularValueKvp.Key <= regularEnd)
                                                    m_filter[(int) page][regIndex][autoIndex][regularValueKvp.Key] =
                                                        regularValueKvp.Value;
                                            }
                                            // Data that turns out uniform is collapsed again, so a
                                            // full array never holds all-equal values.
                                            CheckCollapseRegularitySection(page, regularity, autoSection);
                                        }
                                    }
                                }
                            }
                        }
                }
            }
        }

        /// <summary>
        /// Allocates again first, so values come from the default filter or all true, and the saved
        /// data is then laid over them.
        /// </summary>
        private void ConfigureFromSparseSceneFilterValueEventArgs(SceneFilterValueEventArgs valueEventArgs)
        {
            AllocateStorageAndInitialise();

            ConfigurePageFromDictionary(FilterPage.Store, valueEventArgs.Store);
            ConfigurePageFromDictionary(FilterPage.Recall, valueEventArgs.Recall);

            // Hidden sections arrive only when serialising passed includeHidden, which
            // OnSerialising always does.
            if (valueEventArgs.HiddenSections != null)
                foreach (var autoSection in valueEventArgs.HiddenSections)
                    HideSectionFromUser(autoSection);

            UpdateOnFilterChanged();
        }

// ReSharper disable CSharpWarnings::CS1591
        public void Show(AssignerRegularity showReg)
// ReSharper restore CSharpWarnings::CS1591
        {
            // Column widths come from the longest enum names, so labels line up across both enums.
            var maxRegularityStringLength = Enum.GetNames(typeof(AssignerRegularity)).Select(name => name.Length).Max();
            var maxAutoSectionStringLength = Enum.GetNames(typeof(AutoSection)).Select(name => name.Length).Max();
            var autoSectionStrings = Enum.GetNames(typeof(AutoSection));
            // Every autosection name is padded to the same length, so the header can be printed
            // one character row at a time, reading down.
            for (var autoSectionStringIndex = 0;
                autoSectionStringIndex < autoSectionStrings.Length;
                autoSectionStringIndex++)
                autoSectionStrings[autoSectionStringIndex] =
                    autoSectionStrings[autoSectionStringIndex].PadLeft(maxAutoSectionStringLength);
            int additionalWidthForRegular;
            string prefix;
            if (showReg != AssignerRegularity.PerMaster)
            {
                // The per-regular layout adds a regular number and a bracketed display number
                // before the cells, so the header prefix is wider.
                additionalWidthForRegular = 11;
                Console.WriteLine(
                    "Rolled-up per-scene filter ({0}) - S=Store, R=Recall, B=Both, N=Neither, ?=Mixed",
                    showReg);
            }
            else
            {
                additionalWidthForRegular = 1;
                Console.WriteLine(
                    "Rolled-up per-scene filter - S=Store, R=Recall, B=Both, N=Neither, ?=Mixed");
            }

            prefix = "";
            prefix = prefix.PadLeft(maxRegularityStringLength + additionalWidthForRegular);

            // Prints the autosection names vertically: one console line per character position,
            // one column per autosection.
            for (var autoSectionStringCharIndex = 0;
                autoSectionStringCharIndex < maxAutoSectionStringLength;
                autoSectionStringCharIndex++)
            {
                Console.Write("{0}", prefix);
                for (var autoSectionIndex = 0;
                    autoSectionIndex < NumFilterableAutosections;
                    autoSectionIndex++)
                {
                    Console.Write("{0}",
                        autoSectionStrings[(int) IndexToAutosection(autoSectionIndex)][
                            autoSectionStringCharIndex]);
                    if (autoSectionIndex == NumFilterableAutosections - 1)
                        Console.WriteLine("");
                }
            }

            // The Master view rolls each regularity into one line. A cell shows ? when regulars
            // disagree.
            if (showReg == AssignerRegularity.PerMaster)
            {
                for (var regularityIndex = 0;
                    regularityIndex < NumFilterableRegularities;
                    regularityIndex++)
                {
                    Console.Write("{0} ",
                        IndexToRegularity(regularityIndex).ToString().PadLeft(maxRegularityStringLength));
                    for (var autoSectionIndex = 0;
                        autoSectionIndex < NumFilterableAutosections;
                        autoSectionIndex++)
                    {
                        var str = string.Empty;
                        for (var regular = RegularLoopStart(IndexToRegularity(regularityIndex));
                            regular <= RegularLoopEnd(IndexToRegularity(regularityIndex));
                            regular++)
                        {
                            // A dash marks a section never inquired. Otherwise S, R, B or N comes
                            // from the store and recall pair.
                            var thisSection = !InquiredOf(IndexToRegularity(regularityIndex), IndexToAutosection(autoSectionIndex)) ? "-" : GetStore(regular,
                                IndexToRegularity(regularityIndex),
                                IndexToAutosection(autoSectionIndex))
                                ? GetRecall(regular,
                                    IndexToRegularity(regularityIndex),
                                    IndexToAutosection(autoSectionIndex))
                                    ? "B"
                                    : "S"
                                : GetRecall(regular,
                                    IndexToRegularity(regularityIndex),
                                    IndexToAutosection(autoSectionIndex))
                                    ? "R"
                                    : "N";
                            // The first regular sets the letter. Any later difference gives ? and
                            // stops the scan.
                            if (string.IsNullOrEmpty(str))
                                str = thisSection;
                            else
                            {
                                if (thisSection != str)
                                {
                                    str = "?";
                                    break;
                                }
                            }
                        }

                        Console.Write("{0}", str);
                        if (autoSectionIndex == NumFilterableAutosections - 1)
                            Console.WriteLine("");
                    }
                }
            }
            else
            {
                for (var regular = RegularLoopStart(showReg);
                    regular <= RegularLoopEnd(showReg);
                    regular++)
                {
                    // The internal regular number and the viewer's display number can differ, so
                    // both are printed.
                    var displayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(showReg, regular);

                    Console.Write("{0} {1,3} [{2, 3}] ", showReg.ToString().PadLeft(maxRegularityStringLength), regular,
                        displayNumber);
                    for (var autoSectionIndex = 0; autoSectionIndex < NumFilterableAutosections; autoSectionIndex++)
                    {
                        var thisSection = !InquiredOf(showReg, IndexToAutosection(autoSectionIndex)) ? "-" : GetStore(regular, showReg,
                            IndexToAutosection(autoSectionIndex))
                            ? GetRecall(regular, showReg, IndexToAutosection(autoSectionIndex)) ? "B" : "S"
                            : GetRecall(regular, showReg, IndexToAutosection(autoSectionIndex)) ? "R" : "N";
                        Console.Write("{0}", thisSection);
                        if (autoSectionIndex == NumFilterableAutosections - 1)
                            Console.WriteLine("");
                    }
                }
            }
        }

        /// <summary>
        /// The live arrays are not data members, so the sparse snapshot is built here, just before
        /// writing. includeHidden keeps hidden sections through a save and load.
        /// </summary>
        [OnSerializing]
        private void OnSerialising(StreamingContext context)
        {
            m_valueEventArgsForSerialising = null;
            m_sparseEventArgsForSerialising = GetSparseSceneFilterValueEventArgs(includeHidden: true);
        }

        /// <summary>
        /// The snapshot is dropped after writing, so it does not hold memory or go stale.
        /// </summary>
        [OnSerialized]
        private void OnSerialised(StreamingContext context)
        {
            m_valueEventArgsForSerialising = null;
            m_sparseEventArgsForSerialising = null;
        }

        /// <summary>
        /// DataContract deserialisation does not run constructors or field initialisers, so the
        /// lock and the arrays must be created here before any configure call.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            m_valueEventArgsForSerialising = null;
            m_sparseEventArgsForSerialising = null;
            m_filterLock = new object();
            AllocateStorageAndInitialise();
        }


        /// <summary>
        /// Dense data in field 1 is preferred, and sparse data in field 2 is used otherwise. With
        /// neither, the filter keeps the values allocated in OnDeserializing and traces an error.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialised(StreamingContext context)
        {
            // The default filter reference is not serialised, so after loading it is null until
            // SetDefaultStateFilter is called. Defaults come out all true.
            if (m_valueEventArgsForSerialising != null)
            {
                if (ValidateValueEventArgs(m_valueEventArgsForSerialising, "OnDeserialised: ValueEventArgs"))
                    ConfigureFromSceneFilterValueEventArgs(m_valueEventArgsForSerialising);
            }
            else if (m_sparseEventArgsForSerialising != null)
            {
                if (ValidateValueEventArgs(m_sparseEventArgsForSerialising, "OnDeserialised: SparseEventArgs"))
                    ConfigureFromSparseSceneFilterValueEventArgs(m_sparseEventArgsForSerialising);
            }
            else
                s_trace.TraceEvent(TraceEventType.Error, 0, "No data to configure scene filter!");

            // Both fields are cleared, so a later serialise never sees data left from this load.
            m_valueEventArgsForSerialising = null;
            m_sparseEventArgsForSerialising = null;
        }

        /// <summary>
        /// Accepts only args that are not null and have both the Store and Recall dictionaries. The
        /// section text names the caller in the trace.
        /// </summary>
        private static bool ValidateValueEventArgs(SceneFilterValueEventArgs eventArgs, string section)
        {
            var valid = true;
            if (eventArgs == null)
                valid = false;
            else if (eventArgs.Store == null || eventArgs.Recall == null)
                valid = false;

            if (!valid)
                s_trace.TraceEvent(TraceEventType.Error, 0,
                    "Scene filter has some invalid arguments {0}", section);

            return valid;
        }

        private static bool ValidateValueEventArgs(SnapshotFilterValueEventArgs eventArgs, string section)
        {
            var valid = true;
            if (eventArgs == null)
                valid = false;
            else if (eventArgs.Store == null || eventArgs.Recall == null)
                valid = false;

            if (!valid)
                s_trace.TraceEvent(TraceEventType.Error, 0,
                    "Snapshot filter has some invalid arguments {0}", section);

            return valid;
        }

        /// <summary>
        /// Reads the default filter at regularity.Min() as the value for the whole regularity.
        /// Without a default filter, the state is true.
        /// </summary>
        private bool GetDefaultFilterState(int page, AssignerRegularity regularity, AutoSection autoSection)
        {
            var state = page == StorePage
                ? m_defaultStateFilter?.GetStore(regularity.Min(), regularity, autoSection, markInquired: false)
                : m_defaultStateFilter?.GetRecall(regularity.Min(), regularity, autoSection, markInquired: false);
            return state ?? true;
        }

        /// <summary>
        /// If necessary, set the filter values to conform to a changed regularity or regular.
        /// </summary>
        /// <remarks>
        /// This calculation is complicated:
        ///   1. The 'for all regulars' state must be calculated with all regulars.
        ///   2. The cached 'for all regulars' state must only be valid if nothing relevant to it has occurred since it was last cached, which means 
        ///   the cache must be invalidated in all situations that the underlying cached data may have become invalid:
        ///      a) When path-add or del code repopulates a dictionary - which will either be in DictionaryDraw or in AutomationRuleSets.BeginSetMode
        ///          in either case we should call SceneAutoFilterTable.ClearAllToFalse() which should call ClearCachedStates()
        ///      b) When an action code or CmdInterp type of code toggles either a master regularity store or recall filter.
        ///         Such action code by definition is an override and not via the scene-auto filter table so, it should call ClearCachedStates() explicitly.
        ///      c) when a new snapshot is recalled
        /// </remarks>
        /// <param name="pathRegularityRegular">The path-number that changed.</param>
        /// <param name="cueId">The cue Id within which the path change occurred.</param>
        /// <param name="addPath">Is the path being added (if not a snapshot update is triggered so that the removed path does not have its state memorised).</param>
        /// <returns>Did we change the state - has the caller a recall or store to update prior to recalling a snapshot?</returns>
// ReSharper disable once CSharpWarnings::CS1591
        public virtual bool SetFilterToConform(RegularAndRegularity pathRegularityRegular, string cueId, bool addPath)
        {
            s_trace.TraceEvent(TraceEventType.Information,
                "SetFilterToConform for Cue {0} - regularity/regular {1}, add {2}.", cueId,
                pathRegularityRegular, addPath);
            var changed = false;

            var regularity = pathRegularityRegular.Regularity;
            var regular = pathRegularityRegular.Regular;
            var regularityIndex = RegularityToIndex(regularity);
            // A regularity with no slot is rejected before any array is touched.
            if (regularityIndex < 0 || regularityIndex >= NumFilterableRegularities)
            {
                s_trace.TraceEvent(TraceEventType.Error,
                    String.Format("SetFilterToConform given invalid regularity {0}", regularity));
                return false;
            }

            // The viewer may already reflect the change. If not, the count is moved by one: with 3
            // visible regulars, adding a path not yet displayed gives 4, and deleting a displayed
            // one gives 2.
            var alreadyConforming = addPath == PathNumMapViewer.TheViewer.PathDisplayed(regularity, regular);
            var numVisibleRegulars = PathNumMapViewer.TheViewer.GetVisibleRegulars(regularity).Count;
            if (!alreadyConforming)
                numVisibleRegulars = addPath ? numVisibleRegulars + 1 : numVisibleRegulars - 1;

            // The whole pass runs under one lock, so the cached state and the writes are based on
            // the same arrays.
            lock (m_filterLock)
            {
                foreach (int page in Enum.GetValues(typeof(FilterPage)))
                {
                    // This is a reference to the live per-autosection array, so writes through it
                    // change m_filter directly.
                    var filterForThisRegularity = m_filter[(int) page][regularityIndex];

                    if (filterForThisRegularity == null)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0,
                            $"SetFilterToConform: No {((FilterPage) page).ToString()} filter found for regularity: {pathRegularityRegular.Regularity}");
                        return false;
                    }

                    // First get the "for all regulars" state for this regularity - this is calculated on the master strip for this regularity if there is one.
                    // We cache it until the regulars have changed - that happens when the UI clicks "Add" or "Del", because up to work the whole table is completely cleared.

                    if (!addPath)
                        // The "for all regulars" states are always null, we only use these to set the store and recall values for a path which gets (re)added.
                        m_stateForAllRegulars[(int)page][(int)regularityIndex] = null;
                    else if (numVisibleRegulars <= 1)
                    {
                        // If nothing else exists in the regularity except this path now, just clear the temporary path-levelstate of this path without using the states because
                        // they were presumably cleared by the DictionaryDraw right at the beginning when the path was first added.
                        m_stateForAllRegulars[(int)page][(int)regularityIndex] = null;
                    }
                    else if (m_stateForAllRegulars[(int) page][(int) regularityIndex] == null)
                    {
                        m_stateForAllRegulars[(int) page][(int) regularityIndex] = new bool?[NumFilterableAutosections];
                        m_cachedStatesArraysAllNull = false;
                        s_trace.TraceEvent(TraceEventType.Verbose,
                            "SetFilterToConform checking all regulars for {0} {1}", page, regularity);

                        var regularStart = RegularLoopStart(pathRegularityRegular.Regularity);
                        var regularEnd = RegularLoopEnd(pathRegularityRegular.Regularity);

                        // Hidden sections keep a null entry, so the add branch falls back to the
                        // default filter for them.
                        foreach (var autoSection in s_indexToAutoSection)
                        {
                            if (!HiddenSections.Contains(autoSection))
                            {
                                var autoSectionIndex = AutoSectionToIndex(autoSection);
                                bool? stateForAllRegulars = null;
                                // Uses the short-form invariant: null gives false for all, and one
                                // element gives that value for all.
                                if (filterForThisRegularity[autoSectionIndex] == null)
                                {
                                    // No array means every regular is false for this autosection.
                                    stateForAllRegulars = false;
                                }
                                else if (filterForThisRegularity[autoSectionIndex].Length == 1)
                                {
                                    // The current filter for this regularity has only one element, and therefore all regulars in this regularity have the same setting.
                                    stateForAllRegulars = filterForThisRegularity[autoSectionIndex][0];
                                }
                                else
                                {
                                    // Otherwise - if all regulars are the same, nominate that value as the 'for all regulars' state for this autosection.
                                    bool? checkConsistentValue = null;
                                    for (var regularCounter = regularStart; regularCounter <= regularEnd; regularCounter++)
                                    {
                                        // Skip the regular being addedif we are adding. if we're deleting, so the check was for the state for all regulars in this
                                        // autosection in future after this one has been removed (could be all null).

                                        if (regularCounter != pathRegularityRegular.Regular &&
                                            PathNumMapViewer.TheViewer.PathDisplayed(pathRegularityRegular.Regularity,
                                                regularCounter))
                                        {
                                            if (checkConsistentValue == null)
                                            {
                                                checkConsistentValue =
                                                    filterForThisRegularity[autoSectionIndex][regularCounter];
                                                stateForAllRegulars = checkConsistentValue;
                                            }
                                            else
                                            {
                                                if (filterForThisRegularity[autoSectionIndex][regularCounter] !=
                                                    checkConsistentValue)
                                                {
                                                    stateForAllRegulars = null;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                                m_stateForAllRegulars[(int) page][(int) regularityIndex][autoSectionIndex] =
                                    stateForAllRegulars;
                            }
                        }
                    }

                    // Building the section lists costs a full scan, so it runs only when verbose
                    // tracing is on.
                    if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                    {
                        s_trace.TraceEvent(TraceEventType.Verbose,
                            "SetFilterToConform Page {0} addPath {1} num visible regulars {2}.", (FilterPage) page,
                            addPath, numVisibleRegulars);
                        var stateForAllRegulars = m_stateForAllRegulars[(int) page][(int) regularityIndex];
                        if (stateForAllRegulars == null)
                            s_trace.TraceEvent(TraceEventType.Verbose, "no cached all-regulars state");
                        else
                        {
                            s_trace.TraceEvent(TraceEventType.Verbose, "sections all false: {0}",
                                Enumerable.Range(0, NumFilterableAutosections).Where(curSectionIndex => stateForAllRegulars[curSectionIndex] == false).AsString());
                            s_trace.TraceEvent(TraceEventType.Verbose, "sections with mixed state: {0}",
                                Enumerable.Range(0, NumFilterableAutosections).Where(curSectionIndex => stateForAllRegulars[curSectionIndex] == null).AsString());
                        }
                    }

                    foreach (var autoSection in s_indexToAutoSection)
                    {
                        if (!HiddenSections.Contains(autoSection))
                        {
                            var autoSectionIndex = AutoSectionToIndex(autoSection);
                            if (!addPath)
                            {
                                // We should only be changing the filter value if there is possibly something to change to and back again - i.e. an array of more than one element.
                                // If there was a deleted path then there must have been another existing path, and therefore if this regularity (or this section within the regularity)
                                // has only the regular 0 (or an array of one) because its true under this filter page/regularity/section, there can be nothing to change to. So,
                                // we must only make changes where we already have a more elaborate representation of this regularity in our store.
                                if (filterForThisRegularity[autoSectionIndex]?.Length > 1)
                                {
                                    var pathDefaultState = GetDefaultFilterState(page, regularity, autoSection);
                                    // The removed regular is reset to the default value so that a
                                    // later path reusing this number does not inherit old state.
                                    if (filterForThisRegularity[autoSectionIndex][regular] != pathDefaultState)
                                    {
                                        filterForThisRegularity[autoSectionIndex][regular] = pathDefaultState;
                                        changed = true;
                                        // Resetting a regular can make the array uniform, so it is
                                        // collapsed again here.
                                        CheckCollapseRegularitySection((FilterPage) page, pathRegularityRegular.Regularity, autoSection);
                                    }
                                }
                            }
                            else
                            {
                                // If the path did not exist _before_ (if replacing or moving a path, it already existed) it doesn't matter what value regular zero had, because regular zero is going
                                // to be replaced with the new value by the Add, or is going to be shifted to another regular where it will also be replaced by the new value by the Add. Now,
                                // the Add will always implicitly recall the snapshot after the operation, so what we want for the new path is:
                                //  1. If this path was previously shared, it should copy the mixed state from its neighbours, not bring over whatever value regular 0 may have had. For example,
                                //     if a TM step has a mixed mute state, and then we add a physical path to that step, we must not accidentally set the physical path to mute, because then
                                //     we will have just added a path that isn't as it currently sounds - it may then be a destructive Add operation depending entirely on which snapshot was there
                                //     prior to the new path having previously shifted it from the active snapshot.
                                //  2. If this path is new, the added path cannot sensibly retain the state if the autosection that were in effect for previous scene, and for all other paths in this
                                //     scene - we should be forming a new snapshot that is consistent in its new state, with whatever states other paths have got.
                                // Therefore, we need to apply _within_ this scene a state to this path that is either the state enforced (for this autosection) by this scene for all other paths
                                // (if there are any other paths), or the state that the management view is currently enforcing on this autosection - remember, the scene management UI is modal,
                                // until committed no new scene will exist and no VINC will accidentally try to toggle something, so we are free and responsible in PerSceneAutoFilters to manage
                                // this path's state in a way that makes sense (and the way that makes sense is consistent with old-fashioned VINC type manually toggled scene filters.
                                // This means there may also be some subtle differences between the way Comp9k (which used the scene filters) worked and the way the scene filters behave in
                                // PerSceneAutoFilters when paths are added.

                                bool state;
                                var stateDecided = false;
                                // The first visible path in a regularity takes the default
                                // filter's state for the whole slot.
                                if (numVisibleRegulars == 1)
                                {
                                    // This is the first path in this regularity, so there are no 'all-regular state' values that have been calculated or stored. We have no idea what state
                                    // conformity this regularity should retain in terms of this autosection or any other (for example some regularities may have been muted and automated earlier).
                                    // Therefore, we must bypass the whole process of managing all-regulars states and use whatever we have in default stores or recalls, via the default filter
                                    // passed into the PerSceneFilter constructor (which by definition cannot possibly include a default condition for this regularity because the filter itself
                                    // has no data for it). Please note, after this function has been called the regularity supporting the path will have a state, whatever it is, which will then
                                    // be gathered in calling SceneAutoFilterTable.ApplyNonHiddenSectionStateOverrides which will create the permanent default filter for this scene.
                                    state = GetDefaultFilterState(page, regularity, autoSection);
                                    stateDecided = true;
                                }
                                else
                                {
                                    // The master track has been cleared and now responsibility for managing all-regular state in this regularity is ours, irrespective of whether its new or shared.
                                    // Just replicate the state for all regulars in this regularity (for this autosection) from the state we validly calculated before - or if not possible get it from the default filter
                                    var stateforAllRegulars = m_stateForAllRegulars[page][(int)regularityIndex]?[(int)autoSectionIndex];
                                    // When the other paths agree, the whole slot takes their
                                    // shared value.
                                    if (stateforAllRegulars != null)
                                    {
                                        state = stateforAllRegulars.Value;
                                        stateDecided = true;
                                    }
                                    else
                                        state = GetDefaultFilterState(page, regularity, autoSection);
                                }

                                if (stateDecided)
                                {
                                    if (!state)
                                    {
                                        // If the all-regulars state sets this autosection to oblivion for all paths, we leave oblivious in a simple way, by removing the filter table row, rather than
                                        // expanding it out into all known regulars only to set it to false everywhere.
                                        if (filterForThisRegularity[autoSectionIndex] != null)
                                        {
                                            // Uniform false is written as null, not as an expanded
                                            // array.
                                            filterForThisRegularity[autoSectionIndex] = null;
                                            changed = true;
                                        }
                                    }
                                    else if (filterForThisRegularity[autoSectionIndex]?.Length != 1 ||
                                             filterForThisRegularity[autoSectionIndex][0] != state)
                                    {
                                        // Called through the helper, which replaces the array in
                                        // m_filter. filterForThisRegularity is the same outer
                                        // array, so the index below reaches the new element.
                                        EnsureSingleRegularitySection((FilterPage) page, regularity, autoSection);
                                        filterForThisRegularity[autoSectionIndex][0] = state;
                                        changed = true;
                                    }
                                }
                                else
                                {
                                    // Expands the slot before writing one regular. The slot is not
                                    // collapsed afterwards, so a full array can stay uniform until
                                    // the next edit.
                                    EnsureCompleteRegularitySection((FilterPage) page, pathRegularityRegular.Regularity,
                                        autoSection);
                                    if (filterForThisRegularity[autoSectionIndex][regular] != state)
                                    {
                                        filterForThisRegularity[autoSectionIndex][regular] = state;
                                        changed = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return changed;
        }

        /// <summary>
        /// Configure a new PerSceneFilter from a regularity, regular, autosection selection and an action.
        /// </summary>
        /// <remarks>
        /// A PerSceneFilter is called a Filter in the Post7 saved-show environment where it saves generated show save files that include 
        /// the parameters of filters the user has configured (amongst other things) and the PerSceneFilter is the replacement for that filter type.
        /// The framework for backwards-compatibility between Comp11 writing files for Comp9k and importing them, still contains a 'filter' type for
        /// the sake of the old-style importing code. In Comp9k, the 'filter' was the name of the container, and 'scene filters' - which are the
        /// equivalent of our current PerScene filters - were contained in the show-save file as items in that filter.
        ///
        /// This function is called by a generic function to configure a filter for a scene setting.
        /// </remarks>
        /// <param name="regularity">.</param>
        /// <param name="regular">.</param>
        /// <param name="autoSections">.</param>
        /// <param name="mode">.</param>
        /// <returns>A new PerSceneFilter.</returns>
        public static PerSceneFilter ConfigureNew(AssignerRegularity regularity, int? regular, IReadOnlyList<AutoSection> autoSections, FilterSetMode mode)
        {
            // ClearAllToFalse runs before any section is set, so only the chosen sections end up
            // true. It also raises FilterChanged on a filter that nobody yet listens to.
            var newFilter = new PerSceneFilter();
            newFilter.ClearAllToFalse();

            // An empty list gives an all-false filter, and an error is traced.
            if (autoSections.Count == 0)
            {
                s_trace.TraceEvent(TraceEventType.Error, "ConfigureNew called with no valid auto sections");
                return newFilter;
            }

            foreach (var chosenAs in autoSections)
            {
                if (mode.IsStore())
                {
                    // A given regular sets just that regular. Without one, the whole regularity is
                    // set.
                    if (regular.HasValue)
                        newFilter.SetRegularRegularitySectionStore(regular.Value, regularity, chosenAs, true);
                    else
                        newFilter.SetRegularitySectionStore(regularity, chosenAs, true);
                }

                if (mode.IsRecall())
                {
                    if (regular.HasValue)
                        newFilter.SetRegularRegularitySectionRecall(regular.Value, regularity, chosenAs, true);
                    else
                        newFilter.SetRegularitySectionRecall(regularity, chosenAs, true);
                }
            }

            return newFilter;
        }
    }
}
