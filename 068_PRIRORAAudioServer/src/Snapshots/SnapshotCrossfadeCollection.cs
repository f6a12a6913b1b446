using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;

using System;
using System.Collections.Generic;
using System.Linq;


namespace PRIRORA.AudioServer.Snapshots
{
    // When recalling a crossfade to a shot, this keeps track of the mementos to fire per regularity & crossfade
    public class SnapshotCrossfadeCollection : ISnapshotCrossfadeCollection
    {
        //[<TransitionStyle>][<regularity>][<section>][<regular>]
        // Mapping of which mementos are interested in a given regularity & section & transitionstyle
        readonly List<ISnapshottable>[,,][] m_snapshottables; 

        /// <summary>
        /// The enum name counts size the arrays. Each enum's values must run from 0 to count minus
        /// 1, or the casts below index out of range.
        /// </summary>
        private static readonly string[] s_regularityNames = Enum.GetNames(typeof(AssignerRegularity));
        private static readonly string[] s_sectionNames = Enum.GetNames(typeof(AutoSection));
        private static readonly string[] s_styleNames = Enum.GetNames(typeof(TransitionStyle));
        public SnapshotCrossfadeCollection()
        {
            // Three enum dimensions, then a jagged row per regular. Rows are allocated lazily in
            // Add, so unused combinations stay null.
            m_snapshottables = new List<ISnapshottable>[s_styleNames.Length , s_regularityNames.Length, s_sectionNames.Length][];
        }


        // Remembers which snapshottable mementos, which, when firing a given regularity & crossfade, should
        // be informed that a crossfade event has occurred. 
        public void Add(AssignerRegularity regularity, int regular, AutoSection section, ISnapshottable snapshottable, TransitionStyle transitionStyle)
        {
            //
            // each AssignerRegularity is required to implement AssignerRegularityHelper.Max() appropriately.
            // It returns the maximum number of instances of entity that can exist.
            //
            // Through a combination of global data lists and our regular management facilities, the instance
            // of the AssignerRegularity is stored in a specific row of this data structure.
            // Thus we use the maximum number of possible instances to determine how many rows
            // wee need to allocate for this type.
            //
            // E.g. AdaptorDestinationFacilities.RemoteAdaptor always only ever exists once, so we need only
            //      1 entry in this structure.
            //
            if (NetworkTypes.AssignerRegularityHelper.Max(regularity) == int.MaxValue)
            {
                // An unbounded regularity collapses every regular into slot 0, so all of its
                // instances share one list.
                regular = 0;
            }
			// There are no locks in this class, so concurrent Add or FireAll calls are not
			// guarded.
			if (m_snapshottables[(int)transitionStyle, (int)regularity , (int)section] == null)
            {
                // this gets the number of possible entries for this regularity type
                // and allocates just as many rows.
                m_snapshottables[(int)transitionStyle, (int)regularity, (int)section] = 
                    new List<ISnapshottable>
                        [NetworkTypes.AssignerRegularityHelper.Max(regularity) < int.MaxValue ?
                                NetworkTypes.AssignerRegularityHelper.Max(regularity) + 1 : 1];
            }

            //
            // for this type, if we haven't yet stored anything under this instance number (i.e. regular),
            // we need to allocate a list to do so. Otherwise we will add the object into the list
            // that was already created by another memento.
            //
            if (m_snapshottables[(int)transitionStyle , (int)regularity, (int)section][regular] == null)
            {
                // The row is allocated to Max + 1 entries, so a regular above Max throws
                // IndexOutOfRange. For example, Max = 7 gives slots 0 to 7.
                m_snapshottables[(int)transitionStyle, (int)regularity, (int)section][regular] =
                    new List<ISnapshottable>();
            }

            // There is no duplicate check. The same snapshottable added twice fires twice.
            m_snapshottables[(int)transitionStyle, (int)regularity, (int)section][regular].Add(
                        snapshottable);
        }

        // A crossfade is taking place, so fire the mementos which are interested in hearing about it. Remove the fired mementos from
        // any list being maintained in the event that 100% was requested or TransitionStyle was instant. If we were receiving a partial
        // percentage (i.e. tc of 1.2 seconds, 500 millisecond fire), leave the mementos in place to listen to the next fire.
        public void FireAll(
            AssignerRegularity regularity, 
            int regular, 
            AutoSection section,
            TransitionStyle transitionStyle,
            double percent = 0.0)
        {
            // Like Add, this collapses regular to 0 for unbounded regularities.
            if (NetworkTypes.AssignerRegularityHelper.Max(regularity) == int.MaxValue)
            {
                regular = 0;
            }
            if ( m_snapshottables[(int)transitionStyle, (int)regularity, (int)section] != null && m_snapshottables[(int)transitionStyle , (int)regularity, (int)section][regular] != null)
            {
                foreach (ISnapshottable snapshottable in m_snapshottables[(int)transitionStyle , (int)regularity, (int)section][regular])
                {
                    // An instant transition ignores percent completely.
                    if (transitionStyle == TransitionStyle.SwitchAt) // keep going with existing behavior.. no min time
                    {
                        snapshottable.Fire();
                    }
                    else
                    {
                            // Fired on every partial call, so a listener may receive many
                            // FirePercentage calls before it is dropped.
                            snapshottable.FirePercentage(percent);
                    }
                }
                // A row is dropped once percent reaches 1.0 or above, or at once for an instant
                // transition. Below 1.0, for example 0.42, the listeners stay for the next call.
                if (transitionStyle == TransitionStyle.SwitchAt || percent>= 1.0)
                {
                    // Only the per-regular slot is nulled. The outer array stays, so
                    // AllStoredRegularities keeps reporting this regularity.
                    m_snapshottables[(int)transitionStyle, (int)regularity, (int)section][regular] = null;
                }
            }
        }

        // Number of items in the list of mementos interested in this crossfade event.
        public int NumSnapShottables(AssignerRegularity regularity, int regular, AutoSection section, TransitionStyle transitionStyle)
        {
            // There is no regular collapse here, so a bounded regular above Max throws.
            if (m_snapshottables[(int)transitionStyle, (int)regularity, (int)section] != null && m_snapshottables[(int)transitionStyle, (int)regularity, (int)section][regular] != null)
            {
                return m_snapshottables[(int)transitionStyle , (int)regularity, (int)section][regular].Count;
            }
            return 0;
        }

        // Total number of items in the list of mementos interested in all crossfade events.
        public int NumSnapshottables()
        {
            int count = 0;

            for (int tstyle= 0; tstyle < s_styleNames.Length; tstyle++)
            {
                for (int r =0; r< s_regularityNames.Length; r++)
                {
                    for (int s =0; s < s_sectionNames.Length; s++)
                    {
                        if (this.m_snapshottables[tstyle, r, s] != null)
                        {

                            // GetUpperBound(0) is Length - 1, so the loop uses <= here.
                            for (int re = 0; re <= this.m_snapshottables[tstyle, r, s].GetUpperBound(0); re++)
                            {
                                if (m_snapshottables[tstyle, r, s][re] != null)
                                {
                                    count += m_snapshottables[tstyle, r, s][re].Count;
                                }
                            }
                        }
                    }
                 }
            }
            return count;
        }

        // Return an array of all of the regularities whose mementos are set to be fired
        public AssignerRegularity[] AllStoredRegularities()
        {
            HashSet<AssignerRegularity>   uniq = new HashSet<AssignerRegularity>();

            for (int tstyle = 0; tstyle < s_styleNames.Length; tstyle++)
            {
                for (int r = 0; r < s_regularityNames.Length; r++)
                {
                    for (int s = 0; s < s_sectionNames.Length; s++)
                    {
                        if (this.m_snapshottables[tstyle,r , s] != null)
                        {
                            // A regularity counts once any of its rows was allocated, even if
                            // every slot was later emptied by FireAll.
                            uniq.Add((AssignerRegularity)r);
                        }
                    }
                }
            }
            return uniq.ToArray();
        }


        public void Show() // used for debug only
        {
            for (int tstyle = 0; tstyle < s_styleNames.Length; tstyle++)
            {
                for (int r = 0; r < s_regularityNames.Length; r++)
                {
                    for (int s = 0; s < s_sectionNames.Length; s++)
                    {
                        if (this.m_snapshottables[tstyle,r , s] != null)
                        {

                            for (int re = 0; re <= this.m_snapshottables[tstyle,r, s].GetUpperBound(0); re++)
                            {
                                if (m_snapshottables[tstyle , r, s][re] != null)
                                {
                                    Console.WriteLine("{0} {1} {2} {3} ({4} items)"
                                        , (TransitionStyle)tstyle, (AssignerRegularity)r, (AutoSection)s, re, m_snapshottables[tstyle,r, s][re].Count);
                                    foreach (var i in m_snapshottables[tstyle,r, s][re])
                                    {
                                        Console.WriteLine("  {0}", i);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
