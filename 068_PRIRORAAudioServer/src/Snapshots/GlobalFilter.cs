/*
 * Holds a console-wide table of two flags for every regularity and section pair: whether a
 * snapshot stores that value and whether a recall restores it. All flags start true. Setters
 * change single cells or whole section columns, where null toggles, and each change raises
 * FilterChanged and DisplayChanged. Store and Recall convert slave regularities, mark the cell in
 * the shared inquiry grid of FilterBasics and return the flag; that grid decides what Show prints
 * and what serialisation keeps. Serialisation passes the table through a
 * SnapshotFilterValueEventArgs snapshot, and optional terminal commands show or set cells.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Snapshots
{
    /// <summary>
    /// Table class that forms a part of the cue automation subsystem.
    /// Shows which fields will be recalled/stored for which cue.
    /// The idea is that something like 'input trim', doesn't
    /// get recalled from memory if you don't want it to.
    /// </summary>
    [DataContract]
    public class GlobalFilter : FilterBasics, ISnapshotFilter
    {

        #region data

        // There are 4 options:
        // Store Flag, Recall Flag
        // 1 1 : Store and Recall (usually)
        // 1 0 : Store but don't recall (this might be used for 'mutes' to prevent them recalling a cue)
        // 0 1 : Recall but no store (this might be used for speaker volume to prevent it storing, and therefore
        //                            clobbering, the normally stored volume)
        // 0 0 : Neither store nor recall (Maybe this entire section would be automationInhibit...)

        bool[,] m_storeFilter;	    // Bool as to whether the variable in question should be stored per cue
        bool[,] m_recallFilter;     // Bool as to whether the variable in question should be recalled with a cue

        /// <summary>
        /// The flag arrays are sized by these name counts and indexed by enum values cast to int.
        /// They cover every regularity and section, filterable or not, unlike the base class's
        /// inquiry grid.
        /// </summary>
        private static readonly string[] s_regularityNames = Enum.GetNames(typeof(AssignerRegularity));
        private static readonly string[] s_sectionNames = Enum.GetNames(typeof(AutoSection));

        #endregion

        #region events

        public event Action FilterChanged;
        public event Action DisplayChanged;

        #endregion

        #region constructors

        /// <summary>
        /// A null topLevel skips registering the terminal commands.
        /// </summary>
        public GlobalFilter(CmdLevel topLevel = null)
        {
            AllocateStorageAndInitialise();

            if (topLevel != null) AddDiagnostics(topLevel);
            RaiseDisplayChanged();

        }

        /// <summary>
        /// Only the flags are reset, because inquiry marks live in the shared static grid and keep
        /// their state.
        /// </summary>
        public void Reset()
        {
            InitialiseValues();

            RaiseFilterChanged();
            RaiseDisplayChanged();
        }

        private void InitialiseValues()
        {
            for (int regularity = 0; regularity < s_regularityNames.Length; regularity++)
            {
                for (int section = 0; section < s_sectionNames.Length; section++)
                {
                    m_storeFilter[regularity, section] = true;
                    m_recallFilter[regularity, section] = true;
                }
            }
        }

        /// <summary>
        /// Both the constructor and OnDeserializing call this, because deserialisation bypasses the
        /// constructor.
        /// </summary>
        private void AllocateStorageAndInitialise()
        {
            m_storeFilter = new bool[s_regularityNames.Length, s_sectionNames.Length];
            m_recallFilter = new bool[s_regularityNames.Length, s_sectionNames.Length];

            InitialiseValues();
        }

        private void RaiseFilterChanged()
        {
            if (FilterChanged != null) FilterChanged();
        }

        /// <summary>
        /// This adds a Globfilt level holding the SHow and SEt commands under the given level, and
        /// both commands act on this instance.
        /// </summary>
        private void AddDiagnostics(CmdLevel topLevel)
        {
            var cmdLevel = new CmdLevel("Globfilt", "Global snapshot filter diagnostics");
            cmdLevel.AddCmd(new Cmd("SHow", "Show the global snapshot filter here on the terminal!", ShowCmd));
            cmdLevel.AddCmd(new Cmd("SEt", "<Regularity> <Section> <S|R|B|N> Set filter.", SetCmd));
            topLevel.AddCmd(cmdLevel);
        }

        private void RaiseDisplayChanged()
        {
            if (DisplayChanged != null) DisplayChanged();
        }


        #endregion

        #region diagnostics

        private void SetCmd()
        {
            // With no arguments, the command lists each enum name with its numeric value, and
            // these are the numbers SEt expects.
            if (Singleton<Interp>.Instance.EndOfLine())
            {
                Console.WriteLine("Regularities:");
                foreach (AssignerRegularity regularity in Enum.GetValues(typeof (AssignerRegularity)))
                {
                    Console.WriteLine("{0} = {1}", Enum.GetName(typeof (AssignerRegularity), regularity), (int) regularity);
                }
                Console.WriteLine("");
                Console.WriteLine("Sections:");
                foreach (AutoSection section in Enum.GetValues(typeof(AutoSection)))
                {
                    Console.WriteLine("{0} = {1}", Enum.GetName(typeof(AutoSection), section), (int)section);
                }
            }
            else
            {
                // Arguments are read as a regularity number, a section number and then a
                // one-letter state. S stores only, R recalls only, B does both and N does neither,
                // and the comparison is case-sensitive.
                int regularity;
                Singleton<Interp>.Instance.GetInt(out regularity);
                int section;
                Singleton<Interp>.Instance.GetInt(out section);
                string state = Singleton<Interp>.Instance.GetToken();
                if (state == "S")
                {
                    m_storeFilter[(int) regularity, (int) section] = true;
                    m_recallFilter[(int) regularity, (int) section] = false;
                }
                else if (state == "R")
                {
                    m_storeFilter[(int) regularity, (int) section] = false;
                    m_recallFilter[(int) regularity, (int) section] = true;
                }
                else if (state == "B")
                {
                    m_storeFilter[(int) regularity, (int) section] = true;
                    m_recallFilter[(int) regularity, (int) section] = true;
                }
                else if (state == "N")
                {
                    m_storeFilter[(int) regularity, (int) section] = false;
                    m_recallFilter[(int) regularity, (int) section] = false;
                }
                else
                {
                    // An unknown letter changes no flag, yet both events below are still raised.
                    Console.WriteLine("Unknown state {0}", state);
                }
                RaiseFilterChanged();
                RaiseDisplayChanged();
            }
        }

        private void ShowCmd()
        {
            Show();
        }

        /// <summary>
        /// Prints the section names vertically as column headings, then one row per regularity with
        /// a letter per cell. Each cell shows B, S, R or N from its two flags, or - for a cell not
        /// yet inquired, which includes every non-filterable pair. Reading goes through InquiredOf,
        /// so showing the table marks nothing.
        /// </summary>
        public void Show()
        {
            int maxRegularityNameLength = s_regularityNames.Select(name => name.Length).Max();
            int maxSectionNameLength = s_sectionNames.Select(name => name.Length).Max();
            // Padding every section name to the longest length lets letterPosition index each name
            // without running past its end. The padded names are written back into the static
            // array, so later calls find them already at full length and PadLeft leaves them
            // unchanged.
            for (int i = 0; i < s_sectionNames.Length; i++)
            {
                s_sectionNames[i] = s_sectionNames[i].PadLeft(maxSectionNameLength);
            }

            Console.WriteLine("Global filter - S=Store, R=Recall, B=Both, N=Neither");
            string indent = "";
            // The indent equals the padded regularity name plus the space printed after it, so
            // heading letters line up over the cell columns.
            indent = indent.PadLeft(maxRegularityNameLength + 1);
            for (int letterPosition = 0; letterPosition < maxSectionNameLength; letterPosition++)
            {
                Console.Write("{0}", indent);
                for (int sectionIndex = 0; sectionIndex < s_sectionNames.Length; sectionIndex++)
                {
                    Console.Write("{0}", s_sectionNames[sectionIndex][letterPosition]);
                    if (sectionIndex == s_sectionNames.Length - 1)
                    {
                        Console.WriteLine("");
                    }
                }
            }

            // Loop indices are cast straight to the enums, which relies on the enum values being 0
            // to count-1.
            for (int regularity = 0; regularity < s_regularityNames.Length; regularity++)
            {
                string regularityName = s_regularityNames[regularity].PadLeft(maxRegularityNameLength);
                Console.Write("{0} ", regularityName);

                for (int section = 0; section < s_sectionNames.Length; section++)
                {

                    Console.Write("{0}", InquiredOf((AssignerRegularity) regularity, (AutoSection) section)
                                              ? m_storeFilter[regularity, section]
                                                    ? m_recallFilter[regularity, section] ? "B" : "S"
                                                    : m_recallFilter[regularity, section] ? "R" : "N"
                                              : "-");
                    if (section == s_sectionNames.Length - 1)
                    {
                        Console.WriteLine("");
                    }
                }
            }
        }

        #endregion

        #region accessors

        /// <summary>
        /// A null store toggles the cell and a value sets it. The cell is indexed by enum values
        /// directly, so pairs that are not filterable can be set too.
        /// </summary>
        public void SetRegularitySectionStore(AssignerRegularity regularity, AutoSection autoSection, bool? store)
        {
             if (store.HasValue) 
            {
                m_storeFilter[(int) regularity, (int) autoSection] = store.Value;
            }
            else
            {
                m_storeFilter[(int) regularity, (int) autoSection] = !m_storeFilter[(int) regularity, (int) autoSection];
            }
            RaiseFilterChanged();
            RaiseDisplayChanged();
        }

        /// <summary>
        /// Applies the set-or-toggle rule to this section's cell in every regularity row. When
        /// toggling, each row flips on its own, so rows holding true and false become false and
        /// true.
        /// </summary>
        public void SetSectionStore(AutoSection autoSection, bool? store)
        {
            for (int regularity = 0; regularity <= m_storeFilter.GetUpperBound(0); regularity++)
            {
                if (store.HasValue)
                {
                    m_storeFilter[regularity, (int)autoSection] = store.Value;
                }
                else
                {
                    m_storeFilter[regularity, (int)autoSection] = !m_storeFilter[regularity, (int)autoSection];
                }
            }
            RaiseFilterChanged();
            RaiseDisplayChanged();
        }

        /// <summary>
        /// This is the recall counterpart of SetRegularitySectionStore and follows the same rule
        /// that null toggles the cell.
        /// </summary>
        public void SetRegularitySectionRecall(AssignerRegularity regularity, AutoSection autoSection, bool? recall)
        {
            if (recall.HasValue)
            {
                m_recallFilter[(int)regularity, (int)autoSection] = recall.Value;
            }
            else
            {
                m_recallFilter[(int)regularity, (int)autoSection] = !m_recallFilter[(int)regularity, (int)autoSection];
            }
            RaiseFilterChanged();
            RaiseDisplayChanged();
        }

        public void SetSectionRecall(AutoSection autoSection, bool? recall)
        {
            for (int regularity = 0; regularity <= m_recallFilter.GetUpperBound(0); regularity++)
            {
                if (recall.HasValue)
                {
                    m_recallFilter[regularity, (int)autoSection] = recall.Value;
                }
                else
                {
                    m_recallFilter[regularity, (int)autoSection] = !m_recallFilter[regularity, (int)autoSection];
                }
            }
            RaiseFilterChanged();
            RaiseDisplayChanged();
        }



        /// <summary>
        /// The event fires only on the first inquiry of a cell, so repeated queries do not cause
        /// redraws. A cell outside the filterable sets has no inquiry slot and is not marked.
        /// </summary>
        protected override void MarkInquired(AssignerRegularity regularity, AutoSection autoSection)
        {
            if (regularity.AutomationFilterable() && autoSection.AutomationFilterable() && !InquiredOf(regularity, autoSection))
            {
                base.MarkInquired(regularity, autoSection);
                RaiseDisplayChanged();
            }
        }

        #region filter accessors

        /// <summary>
        /// The converter runs first, so a slave regularity is answered through its master. If the
        /// regularity is still a slave afterwards, or is one of the two rack-object regularities,
        /// the query throws. The regular number only feeds the converter, and the answer depends on
        /// regularity and section alone.
        /// </summary>
        public bool Store(int regular, AssignerRegularity regularity, AutoSection autoSection)
        {
            ConvertIfSlaveRegularity(ref regularity, ref regular);

            if (AssignerRegularityHelper.IsSlaveRegularity(regularity))
            {
                throw new ArgumentException("Should not ask filter for slave regularities.");
            }
            if (regularity == AssignerRegularity.PerRackObject || regularity == AssignerRegularity.PerDspRackObject) 
            {
                throw new ArgumentException("Should not ask about rack object.");
            }
            MarkInquired(regularity, autoSection);
            return m_storeFilter[(int) regularity, (int) autoSection];
        }

        /// <summary>
        /// This performs the same conversion, checks and inquiry marking as Store, but reads the
        /// recall flag instead.
        /// </summary>
        public bool Recall(int regular, AssignerRegularity regularity, AutoSection autoSection)
        {
            ConvertIfSlaveRegularity(ref regularity, ref regular);

            if (AssignerRegularityHelper.IsSlaveRegularity(regularity))
            {
                throw new ArgumentException("Should not ask filter for slave regularities.");
            }
            if (regularity == AssignerRegularity.PerRackObject || regularity == AssignerRegularity.PerDspRackObject) 
            {
                throw new ArgumentException("Should not ask about rack object.");
            }
            MarkInquired(regularity, autoSection);
            return m_recallFilter[(int) regularity, (int) autoSection];
        }

        #endregion

        #endregion

        #region XML

        /// <summary>
        /// Only cells present in the dictionaries are written and all others keep their current
        /// flags, so a sparse snapshot is laid over the existing table.
        /// </summary>
        private void ConfigureFromSnapshotFilterValueEventArgs(SnapshotFilterValueEventArgs valueEventArgs)
        {

            foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, bool>> regularityRow in valueEventArgs.Store)
            {
                foreach (KeyValuePair<AutoSection, bool> autoSectionItem in regularityRow.Value)
                {
                    m_storeFilter[(int)regularityRow.Key, (int)autoSectionItem.Key] = autoSectionItem.Value;
                }
            }
            foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, bool>> regularityRow in valueEventArgs.Recall)
            {
                foreach (KeyValuePair<AutoSection, bool> autoSectionItem in regularityRow.Value)
                {
                    m_recallFilter[(int)regularityRow.Key, (int)autoSectionItem.Key] = autoSectionItem.Value;
                }
            }
            RaiseFilterChanged();
            RaiseDisplayChanged();
        }

        /// <summary>
        /// This requests every cell, including hidden ones and ones not yet inquired, so all of the
        /// source's flags are copied.
        /// </summary>
        public void ConfigureFromFilter(GlobalFilter filter)
        {
            ConfigureFromSnapshotFilterValueEventArgs(filter.GetSnapshotFilterValueEventArgs(true, true));
        }

        /// <summary>
        /// A cell is included if it has been inquired, or always when evenNotInquired is set. Its
        /// section must also not be hidden in this instance, unless includeHidden is set.
        /// Regularities with no included cell are left out of both dictionaries, so the store and
        /// recall dictionaries always share the same keys.
        /// </summary>
        public SnapshotFilterValueEventArgs GetSnapshotFilterValueEventArgs(bool includeHidden = false, bool evenNotInquired = false)
        {
            var storeDict = new Dictionary<AssignerRegularity, Dictionary<AutoSection, bool>>();
            var recallDict = new Dictionary<AssignerRegularity, Dictionary<AutoSection, bool>>();

            foreach (AssignerRegularity regularity in AssignerRegularityHelper.AllAssignerRegularities)
            {
                var regularityStoreDictionary = new Dictionary<AutoSection, bool>();
                var regularityRecallDictionary = new Dictionary<AutoSection, bool>();
                foreach (AutoSection autoSection in AutoSectionHelper.AllAutoSections)
                {
                    if (InquiredOf(regularity, autoSection) || evenNotInquired)
                    {
                        if (includeHidden || ! SectionHidden(autoSection))
                        {
                            regularityStoreDictionary.Add(autoSection, m_storeFilter[(int)regularity, (int)autoSection]);
                            regularityRecallDictionary.Add(autoSection, m_recallFilter[(int)regularity, (int)autoSection]);
                        }
                    }
                }
                if (regularityStoreDictionary.Count > 0)
                {
                    storeDict.Add(regularity, regularityStoreDictionary);
                    recallDict.Add(regularity, regularityRecallDictionary);
                }
            }

            return new SnapshotFilterValueEventArgs(storeDict, recallDict);
        }

        #region Serialisation callbacks
		
        /// <summary>
        /// Only this snapshot is a data member, and the flag arrays are rebuilt from it on load.
        /// </summary>
        [DataMember]
        private SnapshotFilterValueEventArgs m_valueEventArgsForSerialising;

        [OnSerializing]
        void OnSerialising(StreamingContext context)
		{
		    // Hidden sections are kept, but cells never inquired are left out, so those come back
		    // as true after loading.
		    m_valueEventArgsForSerialising = GetSnapshotFilterValueEventArgs(true, false);
		}

        [OnDeserializing]
        void OnDeserializing(StreamingContext context)
		{
		    // Deserialisation bypasses the constructor, so the arrays must exist before
		    // OnDeserialized writes into them. Every cell starts out true.
		    AllocateStorageAndInitialise();
		}

        [OnDeserialized]
        void OnDeseriaised(StreamingContext context)
		{
		    // The snapshot is applied and then cleared. When there is no snapshot, every flag
		    // stays at its initial true.
		    if (m_valueEventArgsForSerialising != null)
		    {
		        ConfigureFromSnapshotFilterValueEventArgs(m_valueEventArgsForSerialising);
		        m_valueEventArgsForSerialising = null;
		    }
            else
		    {
                Console.WriteLine("No data to configure global filter!");
		    }
		}

        #endregion

        #endregion
    }
}
