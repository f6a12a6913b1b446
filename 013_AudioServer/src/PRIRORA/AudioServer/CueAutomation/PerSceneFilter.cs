/*
 * Holds a scene's store and recall filter. For each page (store or recall), each filterable
 * regularity and each auto section, it keeps one boolean slot, which is null when every regular is
 * false, a single true when every regular is true, and one value per regular otherwise. The
 * per-value setters, the bulk operations and the network batch handler all write through
 * SetFilterValue, which expands a slot, writes one regular and squashes the slot back; most public
 * wrappers then raise FilterChanged when something changed. The Store and Recall readers mark a
 * section as inquired of, which raises DisplayChanged the first time, and only inquired sections
 * are exported by the two event-args builders. Serialisation writes the sparse form and rebuilds
 * the table from it after loading, while SetFilterToConform keeps a path in line with its siblings
 * using per-page flags cached until the next FilterChanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using ProtoBuf;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PathNumMapViewer = PRIRORA.RalneRen.Platform.PathNumberMapViewer.PathNumMapViewer;

namespace PRIRORA.AudioServer.CueAutomation
    {
    /// <summary>
    /// Only the two event-args fields carry contract attributes, so only they are serialised. The
    /// boolean table itself is never written directly; it is rebuilt from whichever of the two
    /// fields is filled, in the deserialisation hooks near the end of the class.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class PerSceneFilter : FilterBasics, ISnapshotFilter, ICloneable
        {
        #region Members
        /// <summary>
        /// Indexed as [page][regularity index][auto section index]. Each innermost slot takes one
        /// of three shapes. Null means every regular is false. A one-element array holds a single
        /// value shared by every regular, and compaction keeps that value true. A longer array
        /// holds one value per regular and is indexed by the regular number itself. For example, a
        /// slot of {true} answers true for any regular, because the readers fall back to element 0
        /// whenever the regular lies past the array's end.
        /// </summary>
        private Boolean[][][][] m_filterValues;

        /// <summary>
        /// Dense form with one entry per regular, read only in OnDeserialized. OnSerializing sets
        /// it to null before writing, so data written by this class never carries it, and it is
        /// filled only by data that comes from elsewhere.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        private SceneFilterValueEventArgs m_valueEventArgsForSerialising;

        /// <summary>
        /// Sparse form that keeps each slot's shape. It is filled just before serialisation and
        /// cleared afterwards, and OnDeserialized falls back to it when the dense field is null.
        /// </summary>
        [ProtoMember(2)]
        [DataMember]
        private SceneFilterValueEventArgs m_sparseEventArgsForSerialising;

        /// <summary>
        /// Guards m_filterValues. The helpers lock it again while a caller already holds it, for
        /// example SetFilterValue calling GetStore and then EnsureCompleteRegularitySection. A C#
        /// lock is re-entrant on the same thread, so these nested calls do not block.
        /// OnDeserializing recreates the lock because a deserialiser may build the object without
        /// running field initialisers.
        /// </summary>
        private Object m_lock = new Object ();

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("PerSceneFilter");
        #endregion

        /// <summary>
        /// Field initialisers run before this body, so m_lock and the three flag arrays already
        /// exist when InitialiseFilter locks. A new filter therefore starts with every section of
        /// both pages set to store and recall.
        /// </summary>
        public PerSceneFilter ()
            {
            //  make sure initialized
            InitialiseFilter ();
            }
        /// <summary>
        /// FilterChanged is used to synchronise with Network configuration components
        /// It is triggered whenever the state of a single filter changes. The handler is expected to engage in detailed tracking
        /// The sender and event args are introduced to allow for more efficient tracking
        /// </summary>

        private Action m_filterChanged;

        /// <summary>
        /// These three flags per page hold the classification from the last scan in
        /// SetFilterToConform. They are reused while m_filterChecked stays true and the regularity
        /// is the same.
        /// </summary>
        private bool[] m_singleValue = new bool[Enum.GetNames (typeof(FilterPage)).Length];
        private bool[] m_multiSame = new bool[Enum.GetNames (typeof(FilterPage)).Length];
        private bool[] m_multiDiff = new bool[Enum.GetNames (typeof(FilterPage)).Length];
        /// <summary>
        /// The regularity that the cached flags were worked out for.
        /// </summary>
        private AssignerRegularity m_checkedRegularity;
        /// <summary>
        /// Set to true by SetFilterToConform after it classifies the pages during an add.
        /// RaiseFilterChanged sets it back to false, so the next conform call scans the table again
        /// instead of trusting stale flags.
        /// </summary>
        private bool m_filterChecked;

        /// <summary>
        /// Subscriptions are swapped in without a lock. Each accessor builds a new combined
        /// delegate and publishes it only if the field still holds the delegate it started from.
        /// </summary>
        public event Action FilterChanged
            {
            add
                {
                Action origin;
                Action reset;
                // If another thread changes m_filterChanged between the read and the swap,
                // CompareExchange returns that newer delegate. The comparison then fails and the
                // loop retries from the fresh value, so a concurrent subscription or removal is
                // never overwritten.
                do
                    {
                    origin = m_filterChanged;
                    reset = (Action) Delegate.Combine (origin, value);
                    }
                    while (Interlocked.CompareExchange(ref m_filterChanged, reset, origin) != origin);
                }
            remove
                {
                Action origin;
                Action reset;
                do
                    {
                    origin = m_filterChanged;
                    // Delegate.Remove yields null once the last handler is removed.
                    // RaiseFilterChanged treats null as having no subscribers.
                    reset = (Action) Delegate.Remove (origin, value);
                    }
                    while (Interlocked.CompareExchange(ref m_filterChanged, reset, origin) != origin);
                }
            }

    /// <summary>
    /// DisplayChanged is used to enable the display mechanism for filter changes
    /// </summary>
    private Action m_displayChanged;
        //  multithreaded event according to guidelines in "Framework Design Guidelines" by Brad Abrams & Krzystof Cwalina

        public event Action DisplayChanged
            {
            // Uses the same compare-and-swap retry as FilterChanged, applied to m_displayChanged.
            add
                {
                Action origin;
                Action reset;
                do
                    {
                    origin = m_displayChanged;
                    reset = (Action) Delegate.Combine (origin, value);
                    }
                    while (Interlocked.CompareExchange(ref m_displayChanged, reset, origin) != origin);
                }
            remove
                {
                Action origin;
                Action reset;
                do
                    {
                    origin = m_displayChanged;
                    reset = (Action) Delegate.Remove (origin, value);
                    }
                    while (Interlocked.CompareExchange(ref m_displayChanged, reset, origin) != origin);
                }
            }

        public void Reset()
            {
            DoReset ();
            }
        /// <summary>
        /// Rebuilds the table to the all-true defaults, then notifies both filter and display
        /// listeners. InitialiseFilter takes and releases the lock itself, so both events fire
        /// after the lock is released. The inquired and hidden state kept by the base class is not
        /// touched here.
        /// </summary>
        protected virtual void DoReset()
            {
            InitialiseFilter ();
            RaiseFilterChanged ();
            RaiseDisplayChanged ();
            }

        #region Private Helper Methods
        /// <summary>
        /// Allocate the filter tables and set every section to be stored and recalled
        /// </summary>
        private void InitialiseFilter()
            {
            lock (m_lock)
                {
                // The table is sized by the number of FilterPage names, giving one page per enum
                // member. Each page holds NumFilterableRegularities rows of
                // NumFilterableAutosections slots. Replacing the whole outer array drops any
                // per-regular slots that existed before.
                m_filterValues = new Boolean[Enum.GetNames (typeof(FilterPage)).Length][][][];
                foreach (var i in Enum.GetValues(typeof(FilterPage)))
                    {
                    // Innermost slots are left null here, and ResetAllSections fills each one with
                    // a one-element true array straight afterwards.
                    m_filterValues[(Int32)i] = new Boolean[NumFilterableRegularities][][];
                    for (var j = 0; j < NumFilterableRegularities; j++)
                        {
                        m_filterValues[(Int32)i][j] = new Boolean[NumFilterableAutosections][];
                        }
                    }
                // Every slot on both pages ends as a single true, so a freshly initialised filter
                // stores and recalls every filterable section for every regular.
                ResetAllSections (true, true);
                }
            }

        /// <summary>
        /// Make sure a section holds a single value for all of its regulars
        /// </summary>
        private void EnsureSingleValueSection(FilterPage page, AssignerRegularity regularity, AutoSection autoSection)
            {
            lock (m_lock)
                {
                // RegularityToIndex and AutoSectionToIndex turn the enum values into table
                // positions. Every reader and writer in this class, apart from the index-based
                // loops, goes through the same two mappings to reach a slot.
                Boolean[][] sections = m_filterValues[(Int32)page][RegularityToIndex(regularity)];
                Int32 autoSectionIndex = AutoSectionToIndex (autoSection);
                // A slot that is not already one element long is replaced by a new single false
                // element, and this includes a per-regular array. The caller must therefore write
                // the wanted value into element 0 afterwards, as every caller here does with true.
                if (sections[autoSectionIndex] == null || sections[autoSectionIndex].Length != 1)
                    {
                    sections[autoSectionIndex] = new Boolean[1];
                    }
                }
            }

        /// <summary>
        /// Make sure a section holds one value per regular, expanding a single value across all regulars
        /// </summary>
        private void EnsureCompleteRegularitySection(FilterPage page, AssignerRegularity regularity, AutoSection autoSection)
            {
            lock (m_lock)
                {
                Boolean[][] sections = m_filterValues[(Int32)page][RegularityToIndex(regularity)];
                Int32 autoSectionIndex = AutoSectionToIndex (autoSection);
                // The per-regular array is sized by RegularArrayLenth and indexed directly by
                // regular number. Every regular from RegularLoopStart to RegularLoopEnd therefore
                // has to fall inside it for the writes that follow expansion.
                Int32 length = RegularArrayLenth (regularity);
                // A null slot means every regular is false, which a freshly allocated array
                // already represents, so no copying is needed.
                if (sections[autoSectionIndex] == null)
                    {
                    sections[autoSectionIndex] = new Boolean[length];
                    return;
                    }
                // A slot already at full length is left untouched. Otherwise the one-element slot
                // is expanded. A single true becomes true for each regular in the loop range. For
                // example, for a regularity whose loop runs 0 to 3 and whose length is 4, {true}
                // becomes {true, true, true, true}. Any entries outside the loop range stay false.
                if (sections[autoSectionIndex].Length != length)
                    {
                    if (sections[autoSectionIndex].Length != 1)
                        {
                        s_trace.TraceEvent (TraceEventType.Error, 0, "EnsureCompleteRegularitySection: Unexpected length when expanding array!");
                        }
                    // Only element 0 is read. A length other than one is reported through the
                    // trace first, and element 0 is still used as the value to spread.
                    Boolean singleValue = sections[autoSectionIndex][0];
                    sections[autoSectionIndex] = new Boolean[length];
                    if (singleValue)
                        {
                        for (var regular = RegularLoopStart (regularity); regular <= RegularLoopEnd (regularity); regular++)
                            {
                            sections[autoSectionIndex][regular] = true;
                            }
                        return;
                        }
                    // A single false element is reported because compaction stores an all-false
                    // slot as null. The new array is left all false, which matches that single
                    // value.
                    s_trace.TraceEvent (TraceEventType.Error, 0, "EnsureCompleteRegularitySection: Unexpected null value in single element array!");
                    }
                }
            }

        /// <summary>
        /// Squash a section back to a single value (or null for false) when all of its regulars have the same value
        /// </summary>
        private void CompactRegularitySection(FilterPage page, AssignerRegularity regularity, AutoSection autoSection)
            {
            lock (m_lock)
                {
                Boolean[][] sections = m_filterValues[(Int32)page][RegularityToIndex(regularity)];
                Int32 autoSectionIndex = AutoSectionToIndex (autoSection);
                // A null slot is already in its most compact form and is left alone.
                if (sections[autoSectionIndex] != null)
                    {
                    // Only the regulars in the loop range are compared, against the value at
                    // RegularLoopStart; entries outside that range play no part. For a loop of 0
                    // to 3, {false, false, false, false} becomes null, {true, true, true, true}
                    // becomes {true}, and {true, false, true, true} stays per regular.
                    if (sections[autoSectionIndex].Length > 1)
                        {
                        Boolean allSame = true;
                        Boolean firstValue = sections[autoSectionIndex][RegularLoopStart (regularity)];
                        for (var regular = RegularLoopStart (regularity); regular <= RegularLoopEnd (regularity); regular++)
                            {
                            if (firstValue != sections[autoSectionIndex][regular])
                                {
                                allSame = false;
                                break;
                                }
                            }
                        if (allSame)
                            {
                            if (!firstValue)
                                {
                                sections[autoSectionIndex] = null;
                                }
                            else
                                {
                                // EnsureSingleValueSection puts a fresh one-element array in place
                                // of the per-regular one, so the true value is written into
                                // element 0 after it returns.
                                EnsureSingleValueSection (page, regularity, autoSection);
                                sections[autoSectionIndex][0] = true;
                                }
                            }
                        }
                    else if (!sections[autoSectionIndex][0])
                        {
                        // A one-element false is also turned into null, so a single value survives
                        // only when it is true. GetSparseSceneFilterValueEventArgs and
                        // EnsureCompleteRegularitySection rely on this rule.
                        sections[autoSectionIndex] = null;
                        }
                    }
                }
            }

        /// <summary>
        /// Set all of the values to CurrentState (false or true), this can be used if a new set of paths are added and the state should reset
        /// </summary>
        /// <param name="store"></param>
        /// <param name="recall"></param>
        private void ResetAllSections(Boolean store, Boolean recall)
            {
            // The page indices 0 and 1 used here rely on FilterPage.Store and FilterPage.Recall
            // having those numeric values. For every filterable regularity and auto section, a
            // false flag writes null (all false) and a true flag writes a single true. The two
            // pages are set independently, so ResetAllSections(true, false) stores everything and
            // recalls nothing.
            lock (m_lock)
                {
                for (var regularity = 0; regularity < NumFilterableRegularities; regularity++)
                    {
                    for (var autosection = 0; autosection < NumFilterableAutosections; autosection++)
                        {
                        if (!store)
                            {
                            //  set to null
                            m_filterValues[0][regularity][autosection] = null;
                            }
                        else
                            {
                            EnsureSingleValueSection (FilterPage.Store, IndexToRegularity (regularity), IndexToAutosection (autosection));
                            m_filterValues[0][regularity][autosection][0] = true;
                            }
                        if (!recall)
                            {
                            //  set to null
                            m_filterValues[1][regularity][autosection] = null;
                            }
                        else
                            {
                            EnsureSingleValueSection (FilterPage.Recall
                                , IndexToRegularity (regularity)
                                , IndexToAutosection (autosection));
                            m_filterValues[1][regularity][autosection][0] = true;
                            }
                        }
                    }
                }
            }

        /// <summary>
        /// Create a roll up filter, show what would be recalled if all slave changes were also applied to master
        /// </summary>
        /// <param name="rollUpFilter"></param>
        public void RollUpRecall(PerSceneFilter rollUpFilter)
            {
            // Merges by OR. Each regular that the other filter recalls becomes recalled here, and
            // each regular it does not recall keeps its current value here, so this method never
            // clears a recall value. Store values are untouched and no FilterChanged is raised
            // here. The other filter's GetRecall takes that filter's own lock while this one is
            // held.
            lock (m_lock)
                {
                //  Iterate through the master rather than the others
                for (var regularity = 0; regularity < NumFilterableRegularities; regularity++)
                    {
                    for (var autosection = 0; autosection < NumFilterableAutosections; autosection++)
                        {
                        for (var regular = RegularLoopStart (IndexToRegularity (regularity)); regular <= RegularLoopEnd (IndexToRegularity (regularity)); regular++)
                            {
                            // Reads with markInquired false, so the other filter's sections are
                            // not marked as inquired of and it raises no DisplayChanged.
                            if (rollUpFilter.GetRecall (regular, IndexToRegularity (regularity), IndexToAutosection (autosection), false))
                                {
                                SetFilterValue (FilterPage.Recall, regular, IndexToRegularity (regularity), IndexToAutosection (autosection), true);
                                }
                            }
                        }
                    }
                }
            }
        /// <summary>
        /// Combine the current filters so both mut be set to recall (AND the filters)
        /// </summary>
        /// <param name="andFilter"></param>
        public void AndRecall(PerSceneFilter andFilter)
            {
            // Each recall value becomes this filter's value AND the other filter's value, for
            // every regular of every filterable regularity and auto section. For example, true
            // here and false there gives false, and true in both stays true. Store values are
            // untouched and no FilterChanged is raised.
            lock (m_lock)
                {
                //  Iterate through the master rather than the others
                for (var regularity = 0; regularity < NumFilterableRegularities; regularity++)
                    {
                    for (var autosection = 0; autosection < NumFilterableAutosections; autosection++)
                        {
                        for (var regular = RegularLoopStart (IndexToRegularity (regularity)); regular <= RegularLoopEnd (IndexToRegularity (regularity)); regular++)
                            {
                            SetFilterValue (FilterPage.Recall, regular, IndexToRegularity (regularity), IndexToAutosection(autosection), GetRecall (regular, IndexToRegularity (regularity), IndexToAutosection(autosection), false) && andFilter.GetRecall (regular, IndexToRegularity(regularity), IndexToAutosection(autosection), false));
                            }
                        }
                    }
                }
            }
        /// <summary>
        /// Recall the set of automations that are stored, or not, depending on their values. SEE ALSO CopySettingsAutoSectionToAutoSection which could resolve the problem in a more reliable way
        /// </summary>
        public void SetRecallToMatchStore()
            {
            // Copies each store value into the matching recall value, regular by regular. Going
            // through SetFilterValue means each slot is expanded only when its value differs and
            // is then recompacted, so a slot that was store {true} ends as recall {true}.
            // FilterChanged is raised once afterwards, outside the lock.
            lock (m_lock)
                {
                //  Iterate through the master rather than the others
                for (var regularity = 0; regularity < NumFilterableRegularities; regularity++)
                    {
                    for (var autosection = 0; autosection < NumFilterableAutosections; autosection++)
                        {
                        for (int regular = RegularLoopStart (IndexToRegularity (regularity)); regular <= RegularLoopEnd (IndexToRegularity (regularity)); regular++)
                            {
                            SetFilterValue (FilterPage.Recall, regular, IndexToRegularity (regularity), IndexToAutosection (autosection), this.GetStore(regular, IndexToRegularity (regularity), IndexToAutosection(autosection)));
                            }
                        }
                    }
                }
            RaiseFilterChanged ();
            }
        /// <summary>
        /// Copy all the store/recall settings from this autosection to another autosection
        /// </summary>
        /// <param name="sourceAutoSection"></param>
        /// <param name="destAutoSection"></param>
        public void CopySettingsAutoSectionToAutoSection (AutoSection sourceAutoSection, AutoSection destAutoSection)
            {
            // Runs once per page, so store is copied from store and recall from recall, for every
            // regular of every filterable regularity. Each read and each write takes the lock on
            // its own. No FilterChanged is raised, and the destination's values are replaced
            // regular by regular rather than merged.
            foreach (var functionality in Enum.GetValues(typeof(FilterPage)))
                {
                //  Iterate through the master rather than the others
                for (int regularityIndex = 0; regularityIndex < NumFilterableRegularities; regularityIndex++)
                    {
                    for (int regular = RegularLoopStart (IndexToRegularity (regularityIndex)); regular <= RegularLoopEnd (IndexToRegularity (regularityIndex)); regular++)
                        {
                        // The page is compared through Int32 because Enum.GetValues hands each
                        // member back as an object, and the cast unboxes it to its numeric value.
                        Boolean value = ((Int32) functionality == (Int32) FilterPage.Store) ?
                                        this.GetStore(regular, IndexToRegularity(regularityIndex), sourceAutoSection) :
                                        GetRecall (regular, IndexToRegularity(regularityIndex), sourceAutoSection, false);
                        SetFilterValue ((FilterPage) functionality, regular, IndexToRegularity (regularityIndex), destAutoSection, value);
                        }
                    }
                }
            }

        /// <summary>
        /// Set all store and recall autosections to inactive
        /// </summary>
        public void ClearAllToFalse()
            {
            lock (m_lock)
                {
                // ResetAllSections(false, false) sets every slot of both pages to null, meaning
                // nothing is stored or recalled. Hidden and inquired state are left as they were.
                ResetAllSections (false, false);
                }
            RaiseFilterChanged ();
            }
        #endregion


        #region Events
        protected void RaiseFilterChanged ()
            {
            // The delegate is copied to a local first. A handler removed on another thread between
            // the null test and the call therefore cannot turn the field null under the call.
            Action localMethod = m_filterChanged;
            //  multithreaded event pattern according to guidelines in "Framework Design Guidelines" by Brad Abrams & Krzystof Cwalina
            if (localMethod != null)
                {
                localMethod();
                }
            // Clearing the flag after the handlers have run makes the next SetFilterToConform
            // rescan its pages rather than reuse the classification cached before this change.
            m_filterChecked = false;
            }

    private void RaiseDisplayChanged()
        {
        Action tmpEv = m_displayChanged;
        if (tmpEv != null)
            {
            tmpEv();
            }
        }
        #endregion

        #region Access
        /// <summary>
        /// Override the marking function so that the per scene filter will also raise an event to indicate that the original filter has changed.
        /// </summary>
        /// <param name="regularity"></param>
        /// <param name="autoSection"></param>

        protected override void MarkInquired (AssignerRegularity regularity, AutoSection autoSection)
            {
            // Only the first inquiry of a given regularity and auto section pair reaches the base
            // class and raises DisplayChanged. Later inquiries of the same pair do nothing here.
            if (!this.InquiredOf(regularity, autoSection))
                {
                base.MarkInquired (regularity, autoSection);
                RaiseDisplayChanged ();
                }
            }
        #region Store
        /// <summary>
        /// Query if a snapshot contains an automation that is supposed to be STORED
        /// </summary>
        /// <param name="autoSection"></param>
        /// <param name="markInquired">Marks the section as inquired of when set</param>
        /// <returns></returns>
        private Boolean GetStore(Int32 regular, AssignerRegularity regularity, AutoSection autoSection, Boolean markInquired = false)
            {
            lock (m_lock)
                {
                // ConvertIfSlaveRegularity may rewrite both the regularity and the regular before
                // the lookup. These are by-value parameters, so the caller's variables are not
                // changed. If the conversion returns false, the lookup is abandoned, traced and
                // answered as false.
                if (ConvertIfSlaveRegularity (ref regularity, ref regular))
                    {
                    // Store passes true here. Internal readers such as SetFilterValue, the
                    // builders and DisplayFilter leave it false, so their reads neither mark
                    // sections nor raise DisplayChanged.
                    if (markInquired)
                        {
                        //  If we are querying a bit of information we are by definition using it...
                        MarkInquired (regularity, autoSection);
                        }
                    if (m_filterValues[(Int32)FilterPage.Store][RegularityToIndex(regularity)][AutoSectionToIndex(autoSection)] == null)
                        {
                        return false;
                        }
                    // When the regular is at or beyond the slot's length, which is the case for
                    // any regular once the slot holds a single value, element 0 is read instead.
                    // For a slot {true}, regular 5 reads element 0 and answers true.
                    return m_filterValues[(Int32)FilterPage.Store][RegularityToIndex(regularity)][AutoSectionToIndex(autoSection)][regular < m_filterValues[(Int32)FilterPage.Store][RegularityToIndex(regularity)][AutoSectionToIndex(autoSection)].Length ? regular : 0];
                    }
                s_trace.TraceEvent (TraceEventType.Error, 0, "Store: Failed to convert regularity {0} to master regularity.", regularity);
                return false;
                }
            }

        /// <summary>
        /// Public reader that also marks the section as inquired of. That mark decides whether the
        /// section appears in the exported filter args and in DisplayFilter.
        /// </summary>
        public Boolean Store(Int32 regular, AssignerRegularity regularity, AutoSection autoSection)
            {
            return GetStore (regular, regularity, autoSection, true);
            }
        #endregion
        #region Recall
        /// <summary>
        /// Query if a snapshot contains an automation that is supposed to be RECALLED immediately after being loaded
        /// </summary>
        /// <returns></returns>
        protected Boolean GetRecall(Int32 regular, AssignerRegularity regularity, AutoSection autoSection, Boolean markInquired = false)
            {
            lock (m_lock)
                {
                //  Convert a slave regularity into the master equivalent
                if (ConvertIfSlaveRegularity (ref regularity, ref regular))
                    {
                    if (markInquired)
                        {
                        //  If we are querying a bit of information we are by definition using it...
                        MarkInquired (regularity, autoSection);
                        }
                    // Uses the same null-means-false rule and element-0 fallback as GetStore,
                    // applied to the recall page after the same slave conversion.
                    if (m_filterValues[(Int32)FilterPage.Recall][RegularityToIndex(regularity)][AutoSectionToIndex(autoSection)] == null)
                        {
                        return false;
                        }
                    return m_filterValues[(Int32)FilterPage.Recall][RegularityToIndex(regularity)][AutoSectionToIndex(autoSection)][regular < m_filterValues[(Int32)FilterPage.Recall][RegularityToIndex(regularity)][AutoSectionToIndex(autoSection)].Length ? regular : 0];
                    }
                s_trace.TraceEvent (TraceEventType.Error, 0, "Recall: Failed to convert regularity {0} regular {1} to master regularity.", regularity, regular);
                return false;
                }
            }
        /// <summary>
        /// Public reader that, like Store, marks the section as inquired of and may therefore raise
        /// DisplayChanged.
        /// </summary>
        public Boolean Recall(Int32 regular, AssignerRegularity regularity, AutoSection autoSection)
            {
            return GetRecall(regular, regularity, autoSection, true);
            }
        #endregion
        #endregion

        #region Mutator
        /// <summary>
        /// Set the store or recall value of a single regular in a section.
        /// The section is expanded to one value per regular while it is changed and squashed back to a single value afterwards where possible.
        /// </summary>
        /// <param name="value">null inverts the current value</param>
        /// <returns>True if something changed</returns>
        private Boolean SetFilterValue(FilterPage page, Int32 regular, AssignerRegularity regularity, AutoSection autoSection, Boolean? value)
            {
            Boolean returnValue = false;
            lock (m_lock)
                {
                // The current value is read with the caller's unconverted regularity. GetStore and
                // GetRecall convert it internally and leave the section's inquired state alone.
                Boolean currentValue = (page == FilterPage.Store) ?
                                            this.GetStore (regular, regularity, autoSection) :
                                            GetRecall (regular, regularity, autoSection);
                if (value != null)
                    {
                    Int32 masterRegular = regular;
                    AssignerRegularity masterRegularity = regularity;
                    // A write happens only when the new value differs from the current one and the
                    // regularity converts. Setting true on a slot that already reads true
                    // therefore returns false and leaves the slot's shape alone. The conversion is
                    // repeated here on local copies because the write needs the master regularity
                    // and master regular.
                    if (currentValue != (Boolean)value && ConvertIfSlaveRegularity (ref masterRegularity, ref masterRegular))
                        {
                        //  This is to change the value of a regular option directly
                        //  the slot needs reserving and then the squashing over can occur to regain the memory footprint
                        EnsureCompleteRegularitySection (page, masterRegularity, autoSection);
                        // The slot has just been expanded so that masterRegular has its own
                        // element; it is written and then squashed back. For example, with a loop
                        // of 0 to 3, setting regular 2 false in {true} leaves {true, true, false,
                        // true}. Setting regular 2 back to true then compacts the slot to {true}
                        // again.
                        m_filterValues[(Int32)page][RegularityToIndex(masterRegularity)][AutoSectionToIndex(autoSection)][masterRegular] = (Boolean)value;
                        CompactRegularitySection (page, masterRegularity, autoSection);
                        returnValue = true;
                        }
                    }
                else
                    {
                    //  Invert and pass on the request
                    SetFilterValue(page, regular, regularity, autoSection, !currentValue);
                    // A null value inverts the current value through a recursive call with the
                    // opposite of the value read above. The result is reported as a change
                    // whatever the inner call returns, so a toggle always counts as a change for
                    // the callers.
                    returnValue = true;
                    }
                }
            return returnValue;
            }

        /// <summary>
        /// It allows updating of store values on a section by section basis.
        /// </summary>
        /// <param name="regular"></param>
        /// <param name="regularity"></param>
        /// <param name="autoSection"></param>
        /// <param name="store"></param>
        internal void SetRegularStore(Int32 regular, AssignerRegularity regularity, AutoSection autoSection, Boolean? store)
            {
            // FilterChanged is raised only when SetFilterValue reports a change, which includes
            // every null toggle.
            if (SetFilterValue(FilterPage.Store, regular, regularity, autoSection, store))
                {
                RaiseFilterChanged ();
                }
            }

        /// <summary>
        /// Set a single regular across all sections
        /// </summary>
        /// <param name="regular">The target regular</param>
        /// <param name="regularity">the regularity of the filter</param>
        /// <param name="value">Boolean value to set</param>
        /// <param name="includeHidden">Also set hidden sections</param>
        /// <returns></returns>
        private Boolean SetRegularAllSections(FilterPage page, Int32 regular, AssignerRegularity regularity, Boolean? value, Boolean includeHidden)
            {
            Boolean returnValue = false;
            // Hidden sections are skipped unless includeHidden is set. The result is true if any
            // single write reported a change, and false when every section was skipped or already
            // held the value.
            for (var j = 0; j < NumFilterableAutosections; j++)
                {
                if (!SectionHidden(IndexToAutosection(j)) || includeHidden)
                    {
                    if (this.SetFilterValue(page, regular, regularity, IndexToAutosection(j), value))
                        {
                        returnValue = true;
                        }
                    }
                }
            return returnValue;
            }


        /// <summary>
        /// This method sets the filter value across all configured paths-regulars
        /// </summary>
        /// <returns>True is something changed</returns>
        private Boolean SetSectionAllRegularities(FilterPage page, AutoSection autoSection, Boolean? value)
            {
            Boolean returnValue = false;
            // Walks every regular of every filterable regularity for one auto section. This helper
            // does not check SectionHidden; HandleNetWorkCmd tests it before calling.
            for (var regularityIndex = 0; regularityIndex < NumFilterableRegularities; regularityIndex++)
                {
                for (int regular = RegularLoopStart (IndexToRegularity (regularityIndex)); regular <= RegularLoopEnd (IndexToRegularity (regularityIndex)); regular++)
                    {
                    if (this.SetFilterValue(page, regular, IndexToRegularity(regularityIndex), autoSection, value))
                        {
                        returnValue = true;
                        }
                    }
                }
            return returnValue;
            }

        /// <summary>
        /// Set all Sections of the specified type to a specified Boolean
        /// This is to allow a snapshot editor basic access
        /// </summary>
        /// <param name="autoSection"></param>
        /// <param name="store">(TRUE) If this is true then all will be resolved into store actions by default, FALSE will switch them all OFF, and if the value is null then the OFF behaviour will be assumed</param>
        public void SetSectionStore (AutoSection autoSection, Boolean? store)
            {
            // Changes one auto section on the store page for every regular of every filterable
            // regularity, whether the section is hidden or not. FilterChanged is raised only if at
            // least one value changed.
            if (this.SetSectionAllRegularities (FilterPage.Store, autoSection, store))
                {
                RaiseFilterChanged ();
                }
            }

        /// <summary>
        /// For a specified instance of a regularity of filter (applies to store or recall
        /// </summary>
        /// <returns></returns>
        private Boolean SetRegularityAllSections(FilterPage page, AssignerRegularity regularity, Boolean? value, Boolean includeHidden)
            {
            Boolean returnValue = false;
            // The outer loop runs over the regulars of the regularity and the inner loop over the
            // auto sections. Hidden sections are skipped unless includeHidden is set.
            for (int regular = RegularLoopStart (regularity); regular <= RegularLoopEnd (regularity); regular++)
                {
                for (var autoSectionIndex = 0; autoSectionIndex < NumFilterableAutosections; autoSectionIndex++)
                    {
                    if (!SectionHidden(IndexToAutosection(autoSectionIndex)) || includeHidden)
                        {
                        if (this.SetFilterValue(page, regular, regularity, IndexToAutosection(autoSectionIndex), value))
                            {
                            returnValue = true;
                            }
                        }
                    }
                }
            return returnValue;
            }

        private Boolean SetRegularitySection(FilterPage page, AssignerRegularity regularity, AutoSection autoSection, Boolean? value)
            {
            Boolean returnValue = false;
            // Walks every regular of one regularity within one auto section, without any hidden
            // check, and reports whether any write changed a value.
            for (int regular = RegularLoopStart (regularity); regular <= RegularLoopEnd (regularity); regular++)
                {
                if (this.SetFilterValue(page, regular, regularity, autoSection, value))
                    {
                    returnValue = true;
                    }
                }
            return returnValue;
            }

        /// <summary>
        /// For all paths that exist of a given regularity (consider mixing approach of Path and Regularity subclassing in the GUI instead of fixed huybrid controls??)
        /// </summary>
        /// <param name="regularity"></param>
        public void SetRegularitySectionStore(AssignerRegularity regularity, AutoSection autoSection, Boolean? store)
            {
            // FilterChanged is raised only when at least one regular of the regularity changed in
            // that section.
            if (this.SetRegularitySection(FilterPage.Store, regularity, autoSection, store))
                {
                RaiseFilterChanged ();
                }
            }

        /// <summary>
        /// For all paths that exist of a given regularity
        /// </summary>
        /// <param name="regularity"></param>
        public void SetRegularityStore (AssignerRegularity regularity, Boolean? store)
            {
            // Hidden sections are excluded because includeHidden is passed as false.
            if (SetRegularityAllSections (FilterPage.Store, regularity, store, false))
                {
                RaiseFilterChanged ();
                }
            }

        /// <summary>
        /// It allows updating of recall values on a section by section basis.
        /// </summary>
        /// <param name="regular"></param>
        /// <param name="regularity"></param>
        /// <param name="autoSection"></param>
        /// <param name="recall"></param>
        internal void SetRegularRecall(Int32 regular, AssignerRegularity regularity, AutoSection autoSection, Boolean? recall)
            {
            // Recall counterpart of SetRegularStore: a single regular in one section, with the
            // event raised only on change.
            if (SetFilterValue(FilterPage.Recall, regular, regularity, autoSection, recall))
                {
                RaiseFilterChanged ();
                }
            }

        /// <summary>
        /// Set all Sections of the specified type to a specified Boolean
        /// This is to allow a snapshot editor basic access
        /// </summary>
        /// <param name="autoSection"></param>
        /// <param name="recall">(TRUE) If this is true then all will be resolved into store actions by default, FALSE will switch them all OFF, and if the value is null then the OFF behaviour will be assumed</param>
        public void SetSectionRecall (AutoSection autoSection, Boolean? recall)
            {
            // Recall counterpart of SetSectionStore, covering every regularity, hidden or not.
            if (this.SetSectionAllRegularities (FilterPage.Recall, autoSection, recall))
                {
                RaiseFilterChanged ();
                }
            }
        /// <summary>
        /// For all paths that exist of a given regularity
        /// </summary>
        /// <param name="regularity"></param>
        public void SetRegularitySectionRecall (AssignerRegularity regularity, AutoSection autoSection, Boolean? recall)
            {
            if (this.SetRegularitySection(FilterPage.Recall, regularity, autoSection, recall))
                {
                RaiseFilterChanged ();
                }
            }
        /// <summary>
        /// For all paths that exist of a given regularity
        /// </summary>
        /// <param name="regularity"></param>
        public void SetRegularityRecall (AssignerRegularity regularity, Boolean? recall)
            {
            // Recall counterpart of SetRegularityStore, with hidden sections excluded.
            if (SetRegularityAllSections(FilterPage.Recall, regularity, recall, false))
                {
                RaiseFilterChanged ();
                }
            }

        #region Network Mutator
        /// <summary>
        /// Applies a batch of network updates. The runtime type of the args decides whether the
        /// whole batch goes to the recall page or to the store page. Each item may carry a regular,
        /// an auto section and a regularity, and which of them are present picks the scope of the
        /// write, as set out below; a combination with no matching branch is ignored. FilterChanged
        /// is raised once after the whole batch, whether or not anything changed, and that includes
        /// an empty batch.
        /// </summary>
        public void HandleNetWorkCmd(SetSceneFilterValueEventArgs setSceneFilterValueEventArgs)
            {
            Boolean isChanged = false;

            foreach (FilterUpdateItem item in setSceneFilterValueEventArgs.BatchList)
                {
                // The type test is repeated for each item. Args of neither subtype produce a
                // "Cannot handle" trace once per item and change nothing.
                if (setSceneFilterValueEventArgs is SetSceneRecallValueEventArgs)
                    {
                    try
                        {
                        SetSceneRecallValueEventArgs recallEventArgs = setSceneFilterValueEventArgs as SetSceneRecallValueEventArgs;

                        // Items with a regular are handled here. Regular, section and regularity
                        // together set one value, provided the section is not hidden. Regular with
                        // regularity but no section sets that regular across all non-hidden
                        // sections. A regular with a section but no regularity, or a regular
                        // alone, does nothing.
                        if (item.RawRegular != null) // set single item
                            {
                            if (item.RawSection != null) // section regular item
                                {
                                if (item.RawRegularity != null) // section regularity regular item
                                    {
                                    // A hidden section silently ignores single-value updates, and
                                    // no change is counted for it.
                                    if (!SectionHidden (item.RawSection.Value))
                                        {
                                        isChanged |= SetFilterValue (FilterPage.Recall, item.RawRegular.Value, item.RawRegularity.Value, item.RawSection.Value, recallEventArgs.Recall);
                                        }
                                    }
                                }
                            else if (item.RawRegularity != null)
                                {
                                isChanged |= SetRegularAllSections (FilterPage.Recall, item.RawRegular.Value, item.RawRegularity.Value, recallEventArgs.Recall, false);
                                }
                            }
                        else // set multiply items
                            {
                            // set regularity sections
                            if (item.RawSection != null)
                                {
                                // Items without a regular are handled here. A section with a
                                // regularity sets every regular of that regularity in the section.
                                // A section alone sets every regular of every filterable
                                // regularity in it, and in both cases a hidden section is skipped.
                                // A regularity alone sets it across all non-hidden sections. An
                                // item with none of the three does nothing.
                                if (!SectionHidden (item.RawSection.Value))
                                    {
                                    if (item.RawRegularity != null)
                                        {
                                        isChanged |= this.SetRegularitySection(FilterPage.Recall, item.RawRegularity.Value, item.RawSection.Value, recallEventArgs.Recall);
                                        }
                                    else
                                        {
                                        isChanged |= this.SetSectionAllRegularities(FilterPage.Recall, item.RawSection.Value, recallEventArgs.Recall);
                                        }
                                    }
                                }
                            else if (item.RawRegularity != null)
                                {
                                isChanged |= this.SetRegularityAllSections(FilterPage.Recall, item.RawRegularity.Value, recallEventArgs.Recall, false);
                                }
                            }
                        // Skips the unsupported-type trace at the bottom of the loop once the item
                        // has been handled.
                        continue;
                        }
                    catch
                        {
                        // An exception from one item is traced and the loop moves on. Writes
                        // already made for earlier items stay applied, and later items still run.
                        s_trace.TraceEvent (TraceEventType.Error, 0, "Failed to set recall filter.");
                        continue;
                        }
                    }
                else if (setSceneFilterValueEventArgs is SetSceneStoreValueEventArgs)
                    {
                    try
                        {
                        // Uses the same dispatch as the recall branch, writing
                        // storeEventArgs.Store to the store page instead.
                        SetSceneStoreValueEventArgs storeEventArgs = setSceneFilterValueEventArgs as SetSceneStoreValueEventArgs;

                        if (item.RawRegular != null) // set single item
                            {
                            if (item.RawSection != null) // section regular item
                                {
                                if (item.RawRegularity != null) // section regularity regular item
                                    {
                                    if (!SectionHidden (item.RawSection.Value))
                                        {
                                        isChanged |= SetFilterValue (FilterPage.Store, item.RawRegular.Value, item.RawRegularity.Value, item.RawSection.Value, storeEventArgs.Store);
                                        }
                                    }
                                }
                            else if (item.RawRegularity != null)
                                {
                                isChanged |= SetRegularAllSections (FilterPage.Store, item.RawRegular.Value, item.RawRegularity.Value, storeEventArgs.Store, false);
                                }
                            }
                        else // set multiply items
                            {
                            // set regularity sections
                            if (item.RawSection != null)
                                {
                                if (!SectionHidden (item.RawSection.Value))
                                    {
                                    if (item.RawRegularity != null)
                                        {
                                        isChanged |= this.SetRegularitySection(FilterPage.Store, item.RawRegularity.Value, item.RawSection.Value, storeEventArgs.Store);
                                        }
                                    else
                                        {
                                        isChanged |= this.SetSectionAllRegularities(FilterPage.Store, item.RawSection.Value, storeEventArgs.Store);
                                        }
                                    }
                                }
                            else if (item.RawRegularity != null)
                                {
                                isChanged |= this.SetRegularityAllSections(FilterPage.Store, item.RawRegularity.Value, storeEventArgs.Store, false);
                                }
                            }
                        continue;
                        }
                    catch
                        {
                        // A failure is traced per item, and processing continues with the next
                        // item in the batch.
                        s_trace.TraceEvent (TraceEventType.Error, 0, "Failed to set store filter.");
                        continue;
                        }
                    }
                // Reached only when the args are neither recall nor store args, because both
                // handled branches end with continue.
                s_trace.TraceEvent (TraceEventType.Error, 0, "Cannot handle {0}", setSceneFilterValueEventArgs);
                }

            RaiseFilterChanged ();
            }

        public void ConfigureFromSnapshotFilterValueEventArgs(SnapshotFilterValueEventArgs valueEventArgs)
            {
            // Returns without writing anything or raising an event if the args, or either of its
            // dictionaries, is null.
            if (ValidateArgs (valueEventArgs, nameof(this.ConfigureFromSnapshotFilterValueEventArgs)))
                {
                //  Store the master values
                foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Boolean>> valueSet in valueEventArgs.Store)
                    {
                    // Only regularities and auto sections that report AutomationFilterable are
                    // applied. Each applied entry sets every regular of that regularity in that
                    // section to one value. Entries absent from the args keep their current
                    // values, because nothing is reset first.
                    if (valueSet.Key.AutomationFilterable())
                        {
                        foreach (KeyValuePair<AutoSection, Boolean> setting in valueSet.Value)
                            {
                            if (setting.Key.AutomationFilterable())
                                {
                                this.SetRegularitySection(FilterPage.Store, valueSet.Key, setting.Key, setting.Value);
                                }
                            }
                        }
                    }
                //  Recall the master values
                foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Boolean>> valueSet in valueEventArgs.Recall)
                    {
                    if (valueSet.Key.AutomationFilterable())
                        {
                        foreach (KeyValuePair<AutoSection, Boolean> setting in valueSet.Value)
                            {
                            if (setting.Key.AutomationFilterable())
                                {
                                this.SetRegularitySection(FilterPage.Recall, valueSet.Key, setting.Key, setting.Value);
                                }
                            }
                        }
                    }
                RaiseFilterChanged ();
                }
            }
        /// <summary>
        /// Applies per-regular values on top of the current table, without resetting it and without
        /// ValidateArgs, so Store and Recall must be non-null. Regulars outside RegularLoopStart to
        /// RegularLoopEnd are skipped. For example, with a loop of 0 to 3, a key of 7 is ignored
        /// while key 2 is written through SetFilterValue.
        /// </summary>
        public void ConfigureFromSceneFilterValueEventArgs(SceneFilterValueEventArgs valueEventArgs)
            {
            //  Store the master values
            foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<Int32, Boolean>>> valueSet in valueEventArgs.Store)
                {
                if (valueSet.Key.AutomationFilterable())
                    {
                    foreach (KeyValuePair<AutoSection, Dictionary<Int32, Boolean>> setting in valueSet.Value)
                        {
                        if (setting.Key.AutomationFilterable())
                            {
                            foreach (KeyValuePair<Int32, Boolean> individualRegular in setting.Value)
                                {
                                if (individualRegular.Key >= RegularLoopStart(valueSet.Key) && individualRegular.Key <= RegularLoopEnd(valueSet.Key))
                                    {
                                    SetFilterValue (FilterPage.Store, individualRegular.Key, valueSet.Key, setting.Key, individualRegular.Value);
                                    }
                                }
                            }
                        }
                    }
                }
            //  Recall the master values
            foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<Int32, Boolean>>> valueSet in valueEventArgs.Recall)
                {
                if (valueSet.Key.AutomationFilterable())
                    {
                    foreach (KeyValuePair<AutoSection, Dictionary<Int32, Boolean>> setting in valueSet.Value)
                        {
                        if (setting.Key.AutomationFilterable())
                            {
                            foreach (KeyValuePair<Int32, Boolean> individualRegular in setting.Value)
                                {
                                if (individualRegular.Key >= RegularLoopStart(valueSet.Key) && individualRegular.Key <= RegularLoopEnd(valueSet.Key))
                                    {
                                    SetFilterValue (FilterPage.Recall, individualRegular.Key, valueSet.Key, setting.Key, individualRegular.Value);
                                    }
                                }
                            }
                        }
                    }
                }
            // Hidden sections named in the args are added. Nothing in this method reveals a
            // section that is already hidden.
            if (valueEventArgs.HiddenSections != null)
                {
                foreach (AutoSection filterAutoSection in valueEventArgs.HiddenSections)
                    {
                    this.HideSectionFromUser (filterAutoSection);
                    }
                }
            RaiseFilterChanged ();
            }

        /// <summary>
        /// This method helps to agregate the store and recall filter values, since they are user selectable and can return default values for derelict sections, regulars or indeed Scene regularity
        /// </summary>
        /// <returns></returns>
        public SceneFilterValueEventArgs GetSceneFilterValueEventArgs (Boolean includeHidden = false, Boolean forceDataTableRefresh = false)
            {
            // Builds the dense form. For each filterable regularity and auto section that has been
            // inquired of, and that is not hidden unless includeHidden is set, every regular in
            // the loop range gets an entry on both pages. Sections and regularities with no
            // entries are left out, so store and recall always end up with the same keys. The
            // reads here do not mark anything as inquired of.
            Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<Int32, Boolean>>> storeValues
                    = new Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<Int32, bool>>> ();
            Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<Int32, Boolean>>> recallValues
                    = new Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<Int32, bool>>> ();
            foreach (var regularity in Enum.GetValues(typeof(AssignerRegularity)))
                {
                if (((AssignerRegularity)regularity).AutomationFilterable ())
                    {
                    Dictionary<AutoSection, Dictionary<Int32, Boolean>> storeAutoSection = new Dictionary<AutoSection, Dictionary<Int32, bool>> ();
                    Dictionary<AutoSection, Dictionary<Int32, Boolean>> recallAutoSection = new Dictionary<AutoSection, Dictionary<Int32, bool>> ();
                    foreach (var autoSection in Enum.GetValues(typeof(AutoSection)))
                        {
                        if (((AutoSection)autoSection).AutomationFilterable())
                            {
                            Dictionary<Int32, Boolean> storeRegular = new Dictionary<Int32, bool> ();
                            Dictionary<Int32, Boolean> recallRegular = new Dictionary<Int32, bool> ();
                            for (var regular = FilterBasics.RegularLoopStart ((AssignerRegularity)regularity); regular <= FilterBasics.RegularLoopEnd ((AssignerRegularity)regularity); regular++)
                                {
                                // The inquiry and hidden tests depend only on the regularity and
                                // the section, so they give the same answer for every regular in
                                // this loop.
                                if (this.InquiredOf ((AssignerRegularity)regularity, (AutoSection)autoSection))
                                    {
                                    if (includeHidden || !this.SectionHidden ((AutoSection)autoSection))
                                        {
                                        storeRegular.Add (regular, this.GetStore(regular, (AssignerRegularity)regularity, (AutoSection)autoSection));
                                        recallRegular.Add (regular, this.GetRecall (regular, (AssignerRegularity)regularity, (AutoSection)autoSection));
                                        }
                                    }
                                }
                            if (storeRegular.Count > 0)
                                {
                                storeAutoSection.Add ((AutoSection)autoSection, storeRegular);
                                recallAutoSection.Add ((AutoSection)autoSection, recallRegular);
                                }
                            }
                        }
                    if (storeAutoSection.Count > 0)
                        {
                        storeValues.Add ((AssignerRegularity)regularity, storeAutoSection);
                        recallValues.Add ((AssignerRegularity)regularity, recallAutoSection);
                        }
                    }
                }
            // The hidden list is filled only when includeHidden is set; otherwise null is passed.
            // ConfigureFromSceneFilterValueEventArgs hides nothing when it receives a null list.
            List<AutoSection> hidden = null;
            if (includeHidden)
                {
                hidden = new List<AutoSection> ();
                foreach (AutoSection header in this.HiddenSections)
                    {
                    hidden.Add (header);
                    }
                }
            return new SceneFilterValueEventArgs(storeValues, recallValues, hidden, forceDataTableRefresh);
            }
        /// <summary>
        /// This method returns a version of the GetSceneFilterValueEventArgs EventArgs with all the hidden filter entries rendered as sparse filters.
        /// As a result it only processes each autosection once, Although clean up in the Scene file might be applicable.
        /// </summary>
        /// <returns></returns>
        public SceneFilterValueEventArgs GetSparseSceneFilterValueEventArgs (Boolean includeHidden = false, Boolean forceDataTableRefresh = false)
            {
            Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<Int32, Boolean>>> storeValues
                    = new Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<Int32, bool>>> ();
            Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<Int32, Boolean>>> recallValues
                    = new Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<Int32, bool>>> ();
            // Iterates by table index rather than by enum value. regularityIndex and autoSection
            // are already indices into m_filterValues and are turned back into enum values only
            // for the dictionary keys and the inquiry and hidden checks.
            for (var regularityIndex = 0; regularityIndex < FilterBasics.NumFilterableRegularities; regularityIndex++)
                {
                Dictionary<AutoSection, Dictionary<Int32, Boolean>> storeAutoSection = new Dictionary<AutoSection, Dictionary<Int32, bool>> ();
                Dictionary<AutoSection, Dictionary<Int32, Boolean>> recallAutoSection = new Dictionary<AutoSection, Dictionary<Int32, bool>> ();
                for (var autoSection = 0; autoSection < FilterBasics.NumFilterableAutosections; autoSection++)
                    {
                    if (this.InquiredOf (FilterBasics.IndexToRegularity (regularityIndex), FilterBasics.IndexToAutosection (autoSection)))
                        {
                        if (includeHidden || !this.SectionHidden (FilterBasics.IndexToAutosection (autoSection)))
                            {
                            // One dictionary per page, indexed by the FilterPage value, so
                            // svList[0] is the store page and svList[1] is the recall page when
                            // they are added below.
                            Dictionary<Int32, Boolean>[] svList = new Dictionary<Int32, bool>[Enum.GetNames(typeof(FilterPage)).Length];
                            foreach (FilterPage functionality in Enum.GetValues(typeof(FilterPage)))
                                {
                                lock (m_lock)
                                    {
                                    svList[(Int32)functionality] = new Dictionary<int, bool> ();
                                    //  DONT USE REGULARITY TO INDEX HERE
                                    if (m_filterValues[(Int32)functionality][regularityIndex][autoSection] == null)
                                        {
                                        // A null slot is written as the single entry {0: false}
                                        // and a single-value slot as {0: value}. A per-regular
                                        // slot becomes one entry per regular in the loop range.
                                        // For example, a store slot of null and a recall slot of
                                        // {true, false} over regulars 0 to 1 give store {0: false}
                                        // and recall {0: true, 1: false}.
                                        svList[(Int32)functionality].Add (0, false);
                                        }
                                    else
                                        {
                                        if (m_filterValues[(Int32)functionality][regularityIndex][autoSection].Length == 1)
                                            {
                                            svList[(Int32)functionality].Add (0, m_filterValues[(Int32)functionality][regularityIndex][autoSection][0]);
                                            // Compaction never leaves a single false, so one seen
                                            // here is reported through the trace but is still
                                            // exported as it stands.
                                            if (!m_filterValues[(Int32)functionality][regularityIndex][autoSection][0])
                                                {
                                                s_trace.TraceEvent (TraceEventType.Error, 0, "GetSparseSceneFilterValueEventArgs saw false single value!");
                                                }
                                            // The continue skips the per-regular loop and moves on
                                            // to the next page.
                                            continue;
                                            }
                                        // A per-regular slot yields one entry per regular of the
                                        // loop. LoadSparseFilter reads any one-entry dictionary as
                                        // a single value. This does not clash here, because a slot
                                        // whose loop holds a single regular is compacted by
                                        // CompactRegularitySection after each write.
                                        for (var individualRegular = RegularLoopStart (IndexToRegularity (regularityIndex)); individualRegular <= RegularLoopEnd (IndexToRegularity (regularityIndex)); individualRegular++)
                                            {
                                            svList[(Int32)functionality].Add (individualRegular, m_filterValues[(Int32)functionality][regularityIndex][autoSection][individualRegular]);
                                            }
                                        }
                                    }
                                }
                            storeAutoSection.Add (FilterBasics.IndexToAutosection(autoSection), svList[0]);
                            recallAutoSection.Add (FilterBasics.IndexToAutosection (autoSection), svList[1]);
                            }
                        }
                    }
                if (storeAutoSection.Count > 0)
                    {
                    storeValues.Add (FilterBasics.IndexToRegularity(regularityIndex), storeAutoSection);
                    recallValues.Add (FilterBasics.IndexToRegularity(regularityIndex), recallAutoSection);
                    }
                }
            List<AutoSection> hidden = null;
            if (includeHidden)
                {
                hidden = new List<AutoSection> ();
                foreach (AutoSection header in this.HiddenSections)
                    {
                    hidden.Add (header);
                    }
                }
            return new SceneFilterValueEventArgs(storeValues, recallValues, hidden, forceDataTableRefresh);
            }
        #endregion
        #endregion

        /// <summary>
        /// This method takes the sparse scene filter which can be directly initialised from Scene XML
        /// </summary>
        /// <param name="page"></param>
        /// <param name="values"></param>
        private void LoadSparseFilter(FilterPage page, Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<Int32, Boolean>>> values)
            {
            // Writes straight into the table without going through SetFilterValue, so inquiry
            // marks and change detection are bypassed. A one-entry dictionary is taken as the
            // slot's single value whatever its key: true gives {true} and false gives null.
            foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<Int32, Boolean>>> regularitySets in values)
                {
                if (regularitySets.Key.AutomationFilterable())
                    {
                    foreach (KeyValuePair<AutoSection, Dictionary<Int32, Boolean>> filter in regularitySets.Value)
                        {
                        if (filter.Key.AutomationFilterable())
                            {
                            lock (m_lock)
                                {
                                if (filter.Value.Count == 1)
                                    {
                                    if (filter.Value.First ().Value)
                                        {
                                        EnsureSingleValueSection (page, regularitySets.Key, filter.Key);
                                        m_filterValues[(Int32)page][RegularityToIndex(regularitySets.Key)][AutoSectionToIndex(filter.Key)][0] = true;
                                        }
                                    else
                                        {
                                        m_filterValues[(Int32)page][RegularityToIndex(regularitySets.Key)][AutoSectionToIndex(filter.Key)] = null;
                                        }
                                    continue;
                                    }
                                // Any other dictionary is laid over the slot's current contents
                                // entry by entry, then compacted. An empty dictionary therefore
                                // leaves the slot as it was. After InitialiseFilter that slot is
                                // {true}, which expands to all true and compacts back to {true}.
                                EnsureCompleteRegularitySection (page, regularitySets.Key, filter.Key);
                                foreach (KeyValuePair<Int32, Boolean> regularItem in filter.Value)
                                    {
                                    // Keys outside the regularity's loop range are dropped rather
                                    // than written into the array.
                                    if (regularItem.Key >= RegularLoopStart (regularitySets.Key) && regularItem.Key <= RegularLoopEnd (regularitySets.Key))
                                        {
                                        m_filterValues[(Int32)page][RegularityToIndex(regularitySets.Key)][AutoSectionToIndex(filter.Key)][regularItem.Key] = regularItem.Value;
                                        }
                                    }
                                CompactRegularitySection (page, regularitySets.Key, filter.Key);
                                }
                            }
                        }
                    }
                }
            }
        /// <summary>
        /// This rebuilds the filter from the concise sparse autosection filter version
        /// </summary>
        /// <param name="valueEventArgs"></param>
        private void ConfigureFromSparseFilterValueEventArgs(SceneFilterValueEventArgs valueEventArgs)
            {
            // Resetting first means that any regularity or section missing from the args ends at
            // the all-true default and does not keep earlier values. Only after that are the two
            // pages overlaid and the hidden sections applied.
            InitialiseFilter ();

            LoadSparseFilter(FilterPage.Store, valueEventArgs.Store);

            LoadSparseFilter(FilterPage.Recall, valueEventArgs.Recall);

            if (valueEventArgs.HiddenSections != null)
                {
                foreach (AutoSection filterAutoSection in valueEventArgs.HiddenSections)
                    {
                    this.HideSectionFromUser (filterAutoSection);
                    }
                }

            RaiseFilterChanged ();
            }

        /// <summary>
        /// This method takes each paths regularity and arranges for it to be used in a console display. Paths are classified by their regularity type (mono, lr, midside etc...)
        /// </summary>
        /// <param name="regularity"></param>
        internal void DisplayFilter (AssignerRegularity regularity)
            {
            // The longest regularity name sets the width of the row labels, and the longest auto
            // section name sets how many header rows are printed.
            Int32 maxLen = Enum.GetNames (typeof(AssignerRegularity)).Select(s => s.Length).Max();
            Int32 maxNameLen = Enum.GetNames (typeof(AutoSection)).Select(s => s.Length).Max();
            //  Build pad strings with an optional data colummn for regularity
            String[] autoSectionName = Enum.GetNames (typeof(AutoSection));
            for (Int32 i = 0; i < autoSectionName.Length; i++)
                {
                // Left padding bottom-aligns the names. The header loop below then prints one
                // character of every section name per row, spelling each name downwards in its own
                // column.
                autoSectionName[i] = autoSectionName[i].PadLeft (maxNameLen);
                }
            Int32 noDataCols = 1;
            if (regularity != AssignerRegularity.PerAutomationCue)
                {
                // The 11 extra columns match the row prefix of the per-regular table. A space, a
                // three-wide regular, " [", a three-wide display number and "] " add 1 + 3 + 2 + 3
                // + 2 = 11 to the label width. The summary table's prefix is the label plus one
                // space, hence 1.
                noDataCols = 11;
                Console.WriteLine ("Rolled-up per-scene filter ({0}) - S=Store, R=Recall, B=Both, N=Neither, ?=Mixed", regularity);
                }
            else
                {
                Console.WriteLine ("Rolled-up per-scene filter - S=Store, R=Recall, B=Both, N=Neither, ?=Mixed");
                }
            String blankLine = "";
            blankLine = blankLine.PadLeft (maxLen + noDataCols);
            // One header row is printed per character of the longest section name. Because every
            // name is padded to that length, each column has a character in every row.
            for (var nameLen = 0; nameLen < maxNameLen; nameLen++)
                {
                Console.Write ("{0}", blankLine);
                //  Get the col names for each autosection
                for (var autoSectionIndex = 0; autoSectionIndex < NumFilterableAutosections; autoSectionIndex++)
                    {
                    // The padded name array is indexed by the enum value of the section at this
                    // column index, so the header columns follow the same order as the data cells
                    // printed below.
                    Console.Write ("{0}", autoSectionName[(Int32)IndexToAutosection(autoSectionIndex)][nameLen]);
                    //  New line = true
                    if (autoSectionIndex == NumFilterableAutosections - 1)
                        {
                        Console.WriteLine ("");
                        }
                    }
                }
            // PerAutomationCue selects the summary view, with one row per filterable regularity.
            // Any other value prints one row per regular of that regularity.
            if (regularity == AssignerRegularity.PerAutomationCue)
                {
                for (var regularityIndex = 0; regularityIndex < NumFilterableRegularities; regularityIndex++)
                    {
                    // Each summary row starts with the regularity name right-aligned to the
                    // longest name, followed by one space, matching the header's single extra
                    // blank column.
                    Console.Write ("{0} ", IndexToRegularity(regularityIndex).ToString ().PadLeft (maxLen));
                    for (var autoSectionIndex = 0; autoSectionIndex < NumFilterableAutosections; autoSectionIndex++)
                        {
                        String summary = "";
                        for (var individualRegular = RegularLoopStart (IndexToRegularity(regularityIndex)); individualRegular <= RegularLoopEnd (IndexToRegularity(regularityIndex)); individualRegular++)
                            {
                            // Cell codes: "-" when the pair has never been inquired of; otherwise
                            // B for store and recall, S for store only, R for recall only and N
                            // for neither.
                            String state = InquiredOf (IndexToRegularity(regularityIndex), IndexToAutosection (autoSectionIndex)) ? this.GetStore(individualRegular, IndexToRegularity(regularityIndex), IndexToAutosection(autoSectionIndex)) ? GetRecall(individualRegular, IndexToRegularity(regularityIndex), IndexToAutosection(autoSectionIndex)) ? "B" : "S" : GetRecall(individualRegular, IndexToRegularity(regularityIndex), IndexToAutosection(autoSectionIndex)) ? "R" : "N" : "-";
                            // The first regular sets the summary. The first regular that disagrees
                            // turns it into "?" and ends the scan, so for codes B, B, S the cell
                            // shows "?".
                            if (summary == "")
                                {
                                summary = state;
                                }
                            else if (state != summary)
                                {
                                summary = "?";
                                break;
                                }
                            }
                        Console.Write ("{0}", summary);
                        //  New line = true
                        if (autoSectionIndex == NumFilterableAutosections - 1)
                            {
                            Console.WriteLine ("");
                            }
                        }
                    }
                }
            else
                {
                //  Display the table for the regularity choice the user made
                for (int regular = RegularLoopStart (regularity); regular <= RegularLoopEnd (regularity); regular++)
                    {
                    // The bracketed column shows the number that the path-number map viewer gives
                    // for this regular, next to the internal regular number.
                    Int32 displayRegular = PathNumMapViewer.TheViewer.GetDisplayNumber (regularity, regular);
                    // The row label is right-aligned to the longest regularity name and is
                    // followed by the internal regular and its display number, each three wide.
                    Console.Write ("{0} {1,3} [{2, 3}] ", regularity.ToString ().PadLeft (maxLen), regular, displayRegular);
                    for (var autoSectionIndex = 0; autoSectionIndex < NumFilterableAutosections; autoSectionIndex++)
                        {
                        Console.Write ("{0}", InquiredOf(regularity, IndexToAutosection(autoSectionIndex)) ? this.GetStore(regular, regularity, IndexToAutosection(autoSectionIndex)) ? GetRecall(regular, regularity, IndexToAutosection(autoSectionIndex)) ? "B" : "S" : GetRecall(regular, regularity, IndexToAutosection(autoSectionIndex)) ? "R" : "N" : "-");
                        //  New line = true
                        if (autoSectionIndex == NumFilterableAutosections - 1)
                            {
                            Console.WriteLine ("");
                            }
                        }
                    }
                }
            }

        [OnSerializing]
        void OnSerializing(StreamingContext context)
            {
            // The dense field is cleared, so only the sparse form is written, with hidden sections
            // included.
            m_valueEventArgsForSerialising = null;

            m_sparseEventArgsForSerialising = this.GetSparseSceneFilterValueEventArgs (true);
            }

        [OnSerialized]
        void OnSerialized(StreamingContext context)
            {
            // Both fields are cleared once writing is done, so they do not keep a copy of the
            // table between serialisations.
            m_valueEventArgsForSerialising = null;
            m_sparseEventArgsForSerialising = null;
            }

        [OnDeserializing]
        void OnDeserializing(StreamingContext context)
            {
            m_valueEventArgsForSerialising = null;
            m_sparseEventArgsForSerialising = null;

            // A deserialiser may create the object without running the constructor or field
            // initialisers. The lock, the cached flag arrays and the all-true table are therefore
            // rebuilt here, before any member data is applied.
            m_lock = new Object ();
            m_singleValue = new bool[Enum.GetNames (typeof(FilterPage)).Length];
            m_multiSame = new bool[Enum.GetNames (typeof(FilterPage)).Length];
            m_multiDiff = new bool[Enum.GetNames (typeof(FilterPage)).Length];
            this.InitialiseFilter ();
            }

        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
            {
            // The dense form is preferred when present. OnSerializing always clears it, so data
            // written by this class takes the sparse branch. Both branches validate first and
            // apply their values over the all-true table built in OnDeserializing. If neither form
            // is present, that default table is kept and an error is traced.
            if (this.m_valueEventArgsForSerialising != null)
                {
                if (ValidateArgs (this.m_valueEventArgsForSerialising, "OnDeserialised: ValueEventArgs"))
                    {
                    this.ConfigureFromSceneFilterValueEventArgs (this.m_valueEventArgsForSerialising);
                    }
                }
            else if (this.m_sparseEventArgsForSerialising != null)
                {
                if (ValidateArgs (this.m_sparseEventArgsForSerialising, "OnDeserialised: SparseEventArgs"))
                    {
                    this.ConfigureFromSparseFilterValueEventArgs (this.m_sparseEventArgsForSerialising);
                    }
                }
            else
                {
                s_trace.TraceEvent (TraceEventType.Error, 0, "No data to configure scene filter!");
                }
            m_valueEventArgsForSerialising = null;
            m_sparseEventArgsForSerialising = null;
            }

        /// <summary>
        /// The numeric values double as indices into m_filterValues and into the per-page flag
        /// arrays. ResetAllSections and GetSparseSceneFilterValueEventArgs use 0 and 1 directly.
        /// </summary>
        private enum FilterPage
            {
            Store = 0,
            Recall = 1
            }

        #region Other
        /// <summary>
        /// Make a copy
        /// </summary>
        public Object Clone()
            {
            // The copy starts from the all-true defaults and takes the dense args without hidden
            // sections. Only pairs that were inquired of and are not hidden are carried over.
            // Everything else in the copy stays true, none of its sections are hidden, and these
            // calls mark none of its sections as inquired of.
            PerSceneFilter returnValue = new PerSceneFilter();
            returnValue.ConfigureFromSceneFilterValueEventArgs (this.GetSceneFilterValueEventArgs ());
            return returnValue;
            }
        #endregion

        #region Helper methods
        /// <summary>
        /// Check that the scene filter arguments are usable
        /// </summary>
        /// <param name="valueEventArgs"></param>
        /// <param name="caller"></param>
        private static Boolean ValidateArgs(SceneFilterValueEventArgs valueEventArgs, String caller)
            {
            //  certain areas cannot be null - don't add tracked items!
            Boolean isValid = true;
            // Args count as valid only when the object and both its Store and Recall dictionaries
            // are non-null. A failure is traced with the caller's name.
            if (valueEventArgs == null)
                {
                isValid = false;
                }
            else if (valueEventArgs.Store == null || valueEventArgs.Recall == null)
                {
                isValid = false;
                }
            if (!isValid)
                {
                s_trace.TraceEvent (TraceEventType.Error, 0, "Scene filter has some invalid arguments {0}", caller);
                }
            return isValid;
            }
        private static Boolean ValidateArgs(SnapshotFilterValueEventArgs valueEventArgs, String caller)
            {
            //  certain areas cannot be null - don't add tracked items!
            Boolean isValid = true;
            // Applies the same non-null check to the snapshot form of the args used by
            // ConfigureFromSnapshotFilterValueEventArgs.
            if (valueEventArgs == null)
                {
                isValid = false;
                }
            else if (valueEventArgs.Store == null || valueEventArgs.Recall == null)
                {
                isValid = false;
                }
            if (!isValid)
                {
                s_trace.TraceEvent (TraceEventType.Error, 0, "Snapshot filter has some invalid arguments {0}", caller);
                }
            return isValid;
            }
        #endregion
        /// <summary>
        /// Brings the filter of a path into line with the other paths of its regularity when a path is added or removed
        /// </summary>
        /// <param name="args"></param>
        /// <param name="cueId"></param>
        /// <param name="addPath"></param>
        /// <param name="forceCheck"></param>
        /// <returns></returns>
        public Boolean SetFilterToConform (RegularAndRegularity args, String cueId, Boolean addPath , Boolean forceCheck = false)
            {
            s_trace.TraceEvent (TraceEventType.Information, 0, $"SetFilterToConform for Cue {cueId} - regularity {args.Regularity} regular {args.Regular}");
            // When a path is being added and the path-number map viewer reports no visible
            // regulars for this regularity, there are no siblings to match. Nothing changes, and
            // the cached flags and the checked regularity are left alone.
            if (addPath && PathNumMapViewer.TheViewer.GetVisibleRegulars(args.Regularity).Count == 0)
                {
                s_trace.TraceEvent (TraceEventType.Information, 0, "SetFilterToConform for Cue "+ cueId + " Nothing to do for the first added path");
                return false;
                }
            Boolean returnValue = false;
            // Each page is handled separately with its own cached flags. returnValue becomes true
            // if either page is rewritten.
            lock (m_lock)
                {
                foreach (var page in Enum.GetValues(typeof(FilterPage)))
                    {
                    // vector is the page's array of section slots for this regularity. The helpers
                    // below replace its entries in place, so later reads through vector see the
                    // new arrays.
                    Boolean[][] vector = m_filterValues[(Int32) page][FilterBasics.RegularityToIndex(args.Regularity)];
                    if (vector == null)
                        {
                        s_trace.TraceEvent (TraceEventType.Error, 0, $"SetFilterToConform: No {(FilterPage)page} filter found for regularity: {args.Regularity}");
                        // This early return skips the updates to m_filterChecked and
                        // m_checkedRegularity at the end of the method.
                        return false;
                        }
                    // The classification is worked out again only when forced, after a change or for
                    // another regularity.
                    // Otherwise the flags from the previous call are used.
                    if (forceCheck || !m_filterChecked || m_checkedRegularity != args.Regularity)
                        {
                        Boolean sectionIsSame = false;
                        // The three flags for this page are cleared and rebuilt from the visible
                        // sections in table order. The scan stops at the first section in which a
                        // displayed sibling disagrees.
                        m_singleValue[(Int32)page] = false;
                        m_multiDiff[(Int32)page] = false;
                        m_multiSame[(Int32)page] = false;
                        foreach (AutoSection autoSection in FilterBasics.s_indexToAutoSection)
                            {
                            if (!HiddenSections.Contains(autoSection))
                                {
                                Int32 autoSectionToken = FilterBasics.AutoSectionToIndex(autoSection);
                                if (vector[autoSectionToken] != null)
                                    {
                                    // A per-regular slot is compared against its value at
                                    // RegularLoopStart, ignoring the regular being added or
                                    // removed and any regular that the viewer does not display.
                                    // For example, with a loop of 0 to 3, args.Regular 3 and
                                    // values {true, true, true, false}, regulars 0 to 2 agree and
                                    // the slot counts as multi-same.
                                    if (vector[autoSectionToken].GetLength(0) > 1)
                                        {
                                        m_singleValue[(Int32)page] = false;
                                        sectionIsSame = vector[autoSectionToken][FilterBasics.RegularLoopStart(args.Regularity)];
                                        for (var individualRegular = FilterBasics.RegularLoopStart(args.Regularity); individualRegular <= FilterBasics.RegularLoopEnd(args.Regularity); individualRegular++)
                                            {
                                            // m_multiSame is cleared only when a difference is
                                            // found. Once any visible section is per-regular and
                                            // uniform, the flag stays true, even if later sections
                                            // hold single values or are null.
                                            m_multiSame[(Int32)page] = true;
                                            if (individualRegular != args.Regular && PathNumMapViewer.TheViewer.PathDisplayed(args.Regularity, individualRegular) && (sectionIsSame != vector[autoSectionToken][individualRegular]))
                                                {
                                                m_multiDiff[(Int32)page] = true;
                                                m_multiSame[(Int32)page] = false;
                                                break;
                                                }
                                            }
                                        }
                                    else
                                        {
                                        // Single-value slots and null slots both count as single
                                        // value. This flag is overwritten by each section visited,
                                        // and the branch order below lets it decide the outcome
                                        // only when no per-regular section was seen.
                                        m_singleValue[(Int32)page] = true;
                                        }
                                    }
                                else
                                    {
                                    m_singleValue[(Int32) page] = true;
                                    }
                                s_trace.TraceEvent (TraceEventType.Verbose, 0, $"SetFilterToConform Section {autoSection} state: Single Value = {m_singleValue[(Int32)page]}, Multi Same = {m_multiSame[(Int32)page]}, Value = {sectionIsSame}, Multi Diff = {m_multiDiff[(Int32)page]}, Value is always true");
                                //  If even one regular of the section is different and not hidden then set up for override and carry on...
                                if (m_multiDiff[(Int32) page])
                                    {
                                    //  Do not continue checking if this is set...
                                    break;
                                    }
                                }
                            }
                        }
                    s_trace.TraceEvent (TraceEventType.Verbose, 0, $"SetFilterToConform Page {(FilterPage)page} forced check {forceCheck}, previously checked {m_filterChecked}");
                    s_trace.TraceEvent (TraceEventType.Verbose, 0, $"SetFilterToConform Page {(FilterPage)page} current filter state: Single Value = {m_singleValue[(Int32)page]}, Multi Same = {m_multiSame[(Int32)page]}, Multi Diff = {m_multiDiff[(Int32)page]}");
                    //  If we're in anyway different then set up what we can
                    if (m_multiDiff[(Int32) page])
                        {
                        // Multi-diff case: the siblings disagree, so the path's own regular is set
                        // to true in every visible section on this page. Each slot is expanded,
                        // written and compacted, so a section whose other regulars are all true
                        // folds back to {true}.
                        s_trace.TraceEvent (TraceEventType.Information, 0, "SetFilterToConform  " +
                                                                            "Setting " + (addPath ? 
                                                                                          "new" : 
                                                                                          "old") + " path filter to defaults");
                        foreach (AutoSection autoSection in FilterBasics.s_indexToAutoSection)
                            {
                            if (!HiddenSections.Contains(autoSection))
                                {
                                Int32 autoSectionToken = FilterBasics.AutoSectionToIndex(autoSection);
                                EnsureCompleteRegularitySection ((FilterPage)page, args.Regularity, autoSection);
                                vector[autoSectionToken][args.Regular] = true;
                                CompactRegularitySection ((FilterPage)page, args.Regularity, autoSection);
                                }
                            }
                        returnValue = true;
                        }

                    else if
                        (m_multiSame[(Int32)page])
                        {
                        s_trace.TraceEvent (TraceEventType.Information, 0, "SetFilterToConform " +
                                                                            "Setting " + (addPath ?
                                                                                          "new" :
                                                                                          "old") + " path filter to be same as all other paths values");
                        foreach (AutoSection autoSection in FilterBasics.s_indexToAutoSection)
                            {
                            if (!HiddenSections.Contains(autoSection))
                                {
                                Int32 autoSectionToken = FilterBasics.AutoSectionToIndex(autoSection);
                                // Multi-same case: every visible non-null section is squashed to
                                // the value its siblings share, so the path's regular now matches
                                // them. The value is read at RegularLoopStart for per-regular
                                // slots and from element 0 otherwise. A true value becomes {true}
                                // and a false one becomes null. Null sections are already all
                                // false and are skipped.
                                if (vector[autoSectionToken] != null)
                                    {
                                    Int32 valueIndex = vector[autoSectionToken].Length > 1 ? FilterBasics.RegularLoopStart (args.Regularity) : 0;
                                    s_trace.TraceEvent (TraceEventType.Verbose, 0, $"SetFilterToConform Setting filter [{(FilterPage)page}][{args.Regularity}][{autoSection}] for regular {args.Regular} to be {vector[autoSectionToken][valueIndex]}");
                                    if (!vector[autoSectionToken][valueIndex])
                                        {
                                        vector[autoSectionToken] = null;
                                        //  Nullify
                                        }
                                    else
                                        {
                                        EnsureSingleValueSection ((FilterPage)page, args.Regularity, autoSection);
                                        vector[autoSectionToken][0] = true;
                                        }
                                    }
                                }
                            }
                        // The page is reported as changed even if every visible section was
                        // already in its squashed form.
                        returnValue = true;
                        }
                    //  Otherwise
                        //  If the section which contains all values are consistent and are are adding a path
                            //  it is not required to interact with the user GUI as the value is the same across all regulars/paths 
                    else if (m_singleValue[(Int32)page])
                        {
                        // When no visible section is per-regular, every regular already shares its
                        // section's value, so nothing is written.
                        s_trace.TraceEvent (TraceEventType.Information, 0, "SetFilterToConform " +
                                                                                                                                    "Nothing to do as sections all have same value");
                        }
                    else
                        {
                        // Reached when all three flags are false, for example when every section
                        // of this page is hidden and none was scanned.
                        s_trace.TraceEvent (TraceEventType.Warning, 0, "SetFilterToConform: Unable to determine section values");
                        }
                    }
                }
            // After an add, the classification is marked as done, so the next call without
            // forceCheck, without an intervening change and for the same regularity reuses it. After
            // a removal, the next call scans again.
            m_filterChecked = addPath;
            // Recording the regularity makes a later call for a different regularity rescan, even
            // while m_filterChecked is true. These last two writes happen after the lock has been
            // released.
            m_checkedRegularity = args.Regularity;
            return returnValue;
            }
        }
    }
