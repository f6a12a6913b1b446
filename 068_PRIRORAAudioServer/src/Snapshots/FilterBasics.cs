/*
 * Builds static lookup tables that map the filterable, and separately the recall-protectable,
 * values of AssignerRegularity and AutoSection to dense zero-based indices and back, so derived
 * filters can size arrays by the filterable counts alone. The static constructor builds these
 * tables once, then allocates a shared grid of inquiry flags with one cell per filterable
 * regularity and section. MarkInquired sets a cell and raises a static event, and InquiredOf reads
 * it. Each instance also keeps its own list of sections hidden from the user, and an optional
 * converter registered for the whole type rewrites slave regularities before lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.NetworkTypes;


namespace PRIRORA.AudioServer.Snapshots
{
    /// <summary>
    /// The type is marked for both data-contract and protocol-buffer serialisation, and
    /// PerSceneFilter is carried as a protocol-buffer subtype under tag 100.
    /// </summary>
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof(PerSceneFilter))]
    public class FilterBasics
    {
        /// <summary>
        /// Each ToIndex table is sized by the enum's name count and indexed by the enum value cast
        /// to int, so every enum value must lie in 0 to count-1. Entries for values outside the
        /// filterable set hold -1.
        /// </summary>
        private static int[] s_regularityToIndex = null;
        protected static AssignerRegularity[] s_indexToRegularity = null;
        private static int[] s_autoSectionToIndex = null;
        protected static AutoSection[] s_indexToAutoSection = null;
        /// <summary>
        /// Static field initialisers run before the static constructor body, so these counts are
        /// ready when the mapping tables and the inquiry grid are sized from them.
        /// </summary>
        protected static readonly int NumFilterableAutosections = Enum.GetValues(typeof(AutoSection)).Cast<AutoSection>().Count(
            sutoSection => AutoSectionHelper.AutomationFilterable(sutoSection));
        protected static readonly int NumFilterableRegularities = Enum.GetValues(typeof(AssignerRegularity)).Cast<AssignerRegularity>().Count(
            regularity => AssignerRegularityHelper.AutomationFilterable(regularity));

        protected static readonly int NumProtectableAutosections = Enum.GetValues(typeof(AutoSection)).Cast<AutoSection>().Count(
            sutoSection => AutoSectionHelper.AutomationRecallProtectable(sutoSection));
        /// <summary>
        /// These follow the same scheme as the filterable tables, but over the sections that
        /// AutomationRecallProtectable accepts, so their index space differs from the filterable
        /// one.
        /// </summary>
        private static int[] s_autoSectionProtectableToIndex = null;
        protected static AutoSection[] s_indexToProtectableAutoSection = null;

        /// <summary>
        /// This grid is static, so every filter instance shares it: a cell marked by one instance
        /// reads as inquired from all of them. Rows are dense regularity indices and columns are
        /// dense section indices.
        /// </summary>
        private static readonly bool[][] s_inquired;
        /// <summary>
        /// Add does not reject duplicates, which Contains in SectionHidden tolerates.
        /// </summary>
        private List<AutoSection> m_hiddenSections = new List<AutoSection>();

        /// <summary>
        /// The converter rewrites a regularity and regular number in place, and
        /// ConvertIfSlaveRegularity hands its Boolean result back to the caller.
        /// </summary>
        public delegate Boolean ConvertSlaveToMasterRegularity(ref AssignerRegularity regularity, ref int regular);
        private static ConvertSlaveToMasterRegularity s_slaveToMasterConverter = null;

        // --- constructors ---
        protected FilterBasics() { }

        // --- static constructor ---

        static FilterBasics()
        {
            SetUpRegularityMapping();
            SetUpAutoSectionMapping();

            s_inquired = new bool[NumFilterableRegularities][];
            for (int i = 0; i < NumFilterableRegularities; i++)
            {
                s_inquired[i] = new bool[NumFilterableAutosections];
            }
        }

        /// <summary>
        /// This replaces any earlier converter, since one converter serves the whole type rather
        /// than each instance.
        /// </summary>
        public static void RegisterSlaveToMasterConverter(ConvertSlaveToMasterRegularity slaveToMasterConverter)
        {
            s_slaveToMasterConverter = slaveToMasterConverter;
        }

        private static void SetUpRegularityMapping() 
	    {
            s_regularityToIndex = new int[Enum.GetNames(typeof(AssignerRegularity)).Length];
            s_indexToRegularity = new AssignerRegularity[NumFilterableRegularities];

		    // Indices are handed out in the order AllAssignerRegularities yields values. With
		    // values A, B and C where only B is not filterable, A maps to 0, B to -1 and C to 1,
		    // and s_indexToRegularity becomes [A, C]. The loop relies on yielding exactly
		    // NumFilterableRegularities filterable values, or the reverse array overflows or keeps
		    // unfilled slots.
		    int index = 0;
            foreach (AssignerRegularity regularity in AssignerRegularityHelper.AllAssignerRegularities)
            {
                if (AssignerRegularityHelper.AutomationFilterable(regularity))
                {
                    s_regularityToIndex[(int)regularity] = index;
                    s_indexToRegularity[index] = regularity;
                    index++;
                }
                else
                {
                    // Crash if reference
                    s_regularityToIndex[(int)regularity] = -1;
                }
            }
	    }

        private static void SetUpAutoSectionMapping()
        {
            s_autoSectionToIndex = new int[Enum.GetNames(typeof(AutoSection)).Length];
            s_indexToAutoSection = new AutoSection[NumFilterableAutosections];

            int index = 0;
            
            foreach (AutoSection autoSection in AutoSectionHelper.AllAutoSections)
            {
                if (AutoSectionHelper.AutomationFilterable(autoSection))
                {
                    s_autoSectionToIndex[(int)autoSection] = index;
                    s_indexToAutoSection[index] = autoSection;
                    index++;
                }
                else
                {
                    // Will crash if referenced
                    s_autoSectionToIndex[(int)autoSection] = -1;
                }
            }

            // A second pass builds the protectable tables independently, so a section can have a
            // filterable index, a protectable index, both or neither.
            s_autoSectionProtectableToIndex = new int[Enum.GetNames(typeof(AutoSection)).Length];
            s_indexToProtectableAutoSection = new AutoSection[NumProtectableAutosections];

            int protectableAutoSectionIndex = 0;
            foreach (AutoSection autoSection in AutoSectionHelper.AllAutoSections)
            {
                if (AutoSectionHelper.AutomationRecallProtectable(autoSection))
                {
                    s_autoSectionProtectableToIndex[(int)autoSection] = protectableAutoSectionIndex;
                    s_indexToProtectableAutoSection[protectableAutoSectionIndex] = autoSection;
                    protectableAutoSectionIndex++;
                }
                else
                {
                    // Will crash if referenced
                    s_autoSectionProtectableToIndex[(int)autoSection] = -1;
                }
            }


        }

        /// <summary>
        /// A value that is not filterable maps to -1, which throws IndexOutOfRangeException once it
        /// is used as an index into the inquiry grid.
        /// </summary>
        protected static int RegularityToIndex(AssignerRegularity regularity)
        {
            // crashes if not valid for filtering
            return s_regularityToIndex[(int)regularity];
        }

        protected static AssignerRegularity IndexToRegularity(int index)
        {
            // crashes if not valid for filtering
            return s_indexToRegularity[index];
        }

        protected static int AutoSectionToIndex(AutoSection autoSection)
        {
            // crashes if not valid for filtering
            return s_autoSectionToIndex[(int)autoSection];
        }

        protected static AutoSection IndexToAutosection(int index)
        {
            // crashes if not valid for filtering
            return s_indexToAutoSection[index];
        }

        protected static int AutoSectionProtectableToIndex(AutoSection autoSection)
        {
            // crashes if not valid for filtering
            return s_autoSectionProtectableToIndex[(int)autoSection];
        }

        protected static AutoSection IndexToProtectableAutosection(int index)
        {
            // crashes if not valid for filtering
            return s_indexToProtectableAutoSection[index];
        }


        /// <summary>
        /// When Max is int.MaxValue the regularity is treated as unbounded and the loop range
        /// collapses to 0..0. Otherwise the loop runs from Min to Max inclusive.
        /// </summary>
        protected static int RegularLoopStart(AssignerRegularity regularity)
        {
            if (AssignerRegularityHelper.Max(regularity) >= int.MaxValue) return 0;
            return AssignerRegularityHelper.Min(regularity);
        }

        protected static int RegularLoopEnd(AssignerRegularity regularity)
        {
            int end = AssignerRegularityHelper.Max(regularity);
            if (end >= int.MaxValue) return 0;
            return end;
        }

        /// <summary>
        /// The length is Max+1 so the array can be indexed directly by regular number. For example,
        /// Max 7 gives length 8 even when Min is 1, which leaves slot 0 unused. An unbounded Max
        /// gives length 1, matching the 0..0 loop range.
        /// </summary>
        protected static int RegularArrayLength(AssignerRegularity regularity)
        {
            int end = AssignerRegularityHelper.Max(regularity);
            if (end >= int.MaxValue) return 1;
            return end + 1;
        }

        /// <summary>
        /// Filterability is checked first because the lookup tables map other values to -1. Such
        /// pairs therefore report false rather than throwing.
        /// </summary>
        public bool InquiredOf(AssignerRegularity regularity, AutoSection autoSection)
        {
            if (!AssignerRegularityHelper.AutomationFilterable(regularity)
                    || !AutoSectionHelper.AutomationFilterable(autoSection)) return false;
            return s_inquired[RegularityToIndex(regularity)][AutoSectionToIndex(autoSection)];
        }

		/// <summary>
		/// The event is static, so subscribers hear inquiries from every filter instance, and the
		/// sender is the instance that marked the cell.
		/// </summary>
		protected internal static event EventHandler<IsInquiredEventArgs> MarkInquiredChanged;
        
        /// <summary>
        /// This method does not check filterability, so callers must pass filterable values. The
        /// event fires on every call, even when the cell was already marked.
        /// </summary>
        protected virtual void MarkInquired(AssignerRegularity regularity, AutoSection autoSection)
        {
            s_inquired[RegularityToIndex(regularity)][AutoSectionToIndex(autoSection)] = true;
            if (MarkInquiredChanged != null) MarkInquiredChanged(this, new IsInquiredEventArgs(regularity, autoSection));
        }

        public void HideSectionFromUser(AutoSection section)
        {
            m_hiddenSections.Add(section);
        }

        public bool SectionHidden(AutoSection section)
        {
            return m_hiddenSections.Contains(section);
        }

        protected List<AutoSection> HiddenSections { get { return m_hiddenSections; } }
        /// <summary>
        /// With no converter registered, the values are left unchanged and the result is true.
        /// </summary>
        protected static bool ConvertIfSlaveRegularity(ref AssignerRegularity regularity, ref int regular)
        {
            if (s_slaveToMasterConverter == null) return true;
            return s_slaveToMasterConverter(ref regularity, ref regular);
        }

        /// <summary>
        /// Data-contract deserialisation runs neither constructors nor field initialisers, so the
        /// hidden-section list is created here. The list is not a data member, so hidden sections
        /// always start empty after loading.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            m_hiddenSections = new List<AutoSection>();
        }
    }
}
