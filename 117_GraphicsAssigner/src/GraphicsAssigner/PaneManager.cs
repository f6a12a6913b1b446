/*
 * Keeps a sorted list of display numbers with no duplicates for the paths of a group regularity
 * that belong to this group, and sends it to displays. Helper controls, one per path regular and
 * assigned to "VcaInRegulars", are cached in a static table keyed by group regularity. Every
 * instance with the same group regularity reuses them and subscribes to every helper's
 * DisplayChanged. A helper update records the path's display number when its value lists this
 * group, and -1 otherwise. A map change refreshes the numbers of member paths only. The first list
 * is sent only after the helpers have reported as many times as there are helpers.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Linq;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class PaneManager : AssignerFunction
    {
        private int pendingCount;
        private AssignerRegularity groupRegularity;
        private int groupNumber;
        /// <summary>
        /// Key is the path regular and value its display number. -1 marks a path outside the group,
        /// and such entries are left out of every list sent.
        /// </summary>
        private SortedDictionary<int, int> displayNumbers = new SortedDictionary<int, int>();
        private object syncRoot = new object();

        /// <summary>
        /// Filled the first time a given group regularity is seen, then shared by all later
        /// instances with that regularity.
        /// </summary>
        private static System.Collections.Generic.Dictionary<AssignerRegularity, Dictionary<int, EventAssignerControl>> helperControls =
                            new Dictionary<AssignerRegularity, Dictionary<int, EventAssignerControl>>();


        public PaneManager(string name, AssignerRegularity regularity, int regular, int index, string description, AssignerRegularity groupRegularity)
            : base(name, regularity, regular, index, DisplayAs.kLongName, null, InputValidity.kInputValidNoOutput, OutputValidity.kAlwaysValid)
        {
            Dictionary<int, EventAssignerControl> helpers;
            if (!helperControls.TryGetValue(groupRegularity, out helpers))
            {
                // The capacity is only a sizing hint. The loop below adds Max - Min + 1 entries.
                helpers = new Dictionary<int, EventAssignerControl>(AssignerRegularityHelper.Max(groupRegularity) - AssignerRegularityHelper.Min(groupRegularity));
                for (int helperRegular = AssignerRegularityHelper.Min(groupRegularity); helperRegular <= AssignerRegularityHelper.Max(groupRegularity); helperRegular++)
                {
                    EventAssignerControl helper = new EventAssignerControl("GroupedValueHelperCtl", groupRegularity, helperRegular, 0);
                    Assigner.TheAssigner.AssignByName(helper, "VcaInRegulars", groupRegularity, helperRegular, 0, AssignerFunctionLocation.kSeggerFunction);
                    helpers[helperRegular] = helper;
                }
                helperControls[groupRegularity] = helpers;
            }
            this.groupRegularity = groupRegularity;
            // This function's own regular is the group number looked for in each helper's list
            // value.
            this.groupNumber = regular;
            // The count of reports to wait for before the first send. Example: Min 1 and Max 8
            // give 8. It counts reports, not distinct helpers, so one helper reporting twice uses
            // up two.
            this.pendingCount = AssignerRegularityHelper.Max(groupRegularity) - AssignerRegularityHelper.Min(groupRegularity) + 1;
            PathNumMapViewer.TheViewer.MapChanged += new EventHandler<AssignerRegularityEventArgs>(OnMapChanged);
            for (int pathRegular = AssignerRegularityHelper.Min(groupRegularity); pathRegular <= AssignerRegularityHelper.Max(groupRegularity); pathRegular++)
            {
                this.displayNumbers.Add(pathRegular, -1);
                EventAssignerControl helper = helpers[pathRegular];
                helper.DisplayChanged += new EventHandler<ValueEventArgs>(OnHelperDisplayChanged);
            }
        }

        private static SeverityTraceSource trace = new SeverityTraceSource("GroupedValuesFunction", true);


        private void OnMapChanged(object sender, AssignerRegularityEventArgs e)
        {
            if (e.Regularity == this.groupRegularity)
            {
                List<int> numbers;
                lock (this.syncRoot)
                {
                    // Walks the contiguous range of keys that the constructor filled, from Min to
                    // Max.
                    for (int pathRegular = this.displayNumbers.Keys.Min(); pathRegular <= this.displayNumbers.Keys.Max(); pathRegular++)
                    {
                        // Only paths already in the group are refreshed. A path marked -1 stays
                        // out until its helper reports membership.
                        if (this.displayNumbers[pathRegular] >= 0)
                        {
                            this.displayNumbers[pathRegular] = PathNumMapViewer.TheViewer.GetDisplayNumber(this.groupRegularity, pathRegular);
                        }
                    }
                    // SortedSet drops duplicates and orders the numbers. Example: values 5, -1, 3,
                    // 5 give the list 3, 5.
                    numbers = new SortedSet<int>(this.displayNumbers.Values.Where(number => number >= 0)).ToList<int>();
                }
                // The send happens outside the lock, on a copy taken inside it.
                SendToDisplays(new IntListValueEventArgs(numbers));
            }
        }

        private void OnHelperDisplayChanged(object sender, ValueEventArgs e)
        {
            int pathRegular = (sender as EventAssignerControl).Regular;
            // Ignores helpers whose regular is not in this instance's range.
            if (!this.displayNumbers.Keys.Contains(pathRegular))
            {
                return;
            }
            int displayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(this.groupRegularity, pathRegular);
            IntListValueEventArgs groups = e as IntListValueEventArgs;
            // A value that is not an int list counts as not in the group.
            bool inGroup = groups != null && groups.IntListValue.Contains(this.groupNumber);
            bool send = false;
            List<int> numbers = null;

            lock (this.syncRoot)
            {
                if (inGroup)
                {
                    this.displayNumbers[pathRegular] = displayNumber;
                }
                else
                {
                    this.displayNumbers[pathRegular] = -1;
                }
                // During start-up, sends only on the report that brings the count to zero. After
                // that, every report sends.
                if (this.pendingCount > 0)
                {
                    this.pendingCount--;
                    if (this.pendingCount == 0)
                    {
                        send = true;
                    }
                }
                else
                {
                    send = true;
                }
                if (send)
                {
                    numbers = new SortedSet<int>(this.displayNumbers.Values.Where(number => number >= 0)).ToList<int>();
                }
            }
            if (send)
            {
                SendToDisplays(new IntListValueEventArgs(numbers));
            }
        }

        /// <summary>
        /// Surface input is ignored. The list is driven only by the helpers and the path map.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        { }
    }
}
