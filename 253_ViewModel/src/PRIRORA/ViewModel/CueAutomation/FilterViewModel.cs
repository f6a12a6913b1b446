/*
 * Holds per-row filter state: each object pairs an AssignerRegularity with a Hashtable of column
 * states keyed by AutoSection. The global variant copies one bool per column. The scene variant
 * copies each column's scene map into a SortedList<int, bool>, so the table's value type depends
 * on which subclass built it. Both variants copy the entries, so later edits to the caller's
 * dictionaries are not seen.
 */
namespace PRIRORA.ViewModel.CueAutomation
{
    using System.Collections;
    using System.Collections.Generic;

    using NetworkTypes;

    /// <summary>
    /// Top level collections for updating filters.
    /// </summary>
    public class BaseDataPerAssignerRegularity
    {
        protected AssignerRegularity m_assignerRegularity;
        protected Hashtable m_columnState;

        public BaseDataPerAssignerRegularity(AssignerRegularity assignerRegularity)
        {
            m_assignerRegularity = assignerRegularity;
            // Starts empty; only the subclass constructors fill it.
            m_columnState = new Hashtable();
        }

        public AssignerRegularity GetRow
        {
            get
            {
                return m_assignerRegularity;
            }
        }

        public Hashtable GetColumnsState
        {
            get
            {
                return m_columnState;
            }
        }
    }

    /// <summary>
    /// Top level generic global filter without scenes.
    /// </summary>
    public class DataPerAssignerRegularity : BaseDataPerAssignerRegularity
    {
        public DataPerAssignerRegularity(AssignerRegularity assignerRegularity,
            Dictionary<AutoSection, bool> columnState)
            : base(assignerRegularity)
        {
            foreach (var kvp in columnState)
            {
                m_columnState.Add(kvp.Key, kvp.Value);
            }
        }
    }

    /// <summary>
    /// Top level scene filter
    /// </summary>
    public class SceneDataPerAssignerRegularity : BaseDataPerAssignerRegularity
    {
        public SceneDataPerAssignerRegularity(AssignerRegularity assignerRegularity,
            Dictionary<AutoSection, Dictionary<int, bool>> columnState)
            : base(assignerRegularity)
        {
            foreach (var kvp in columnState)
            {
                // A SortedList keeps each column's scene numbers in ascending key order, whatever
                // order the source dictionary had.
                var newSceneDict = new SortedList<int, bool>();
                foreach (var kvp2 in kvp.Value)
                {
                    newSceneDict.Add(kvp2.Key, kvp2.Value);
                }

                m_columnState.Add(kvp.Key, newSceneDict);
            }
        }
    }
}
