/*
 * Creates, during static initialisation, one instance per integer in the inclusive range given by
 * the Min and Max for MiddayTest. Each instance owns an EventAssignerControl built with its index.
 * Callers enumerate SortPlugin to reach the instances and forward switch events through
 * SearchComponent to the matching control.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace RehearseMode
{
    internal sealed class ViewResolverAspectToken
    {
        public const string queryID = "RecordReturnIn";
        private static readonly ViewResolverAspectToken[] instances;
        private readonly int index;
        private readonly EventAssignerControl control;

        static ViewResolverAspectToken()
        {
            int min = AssignerRegularityHelper.Min(AssignerRegularity.MiddayTest);
            // Adding one makes the range inclusive: a min of 1 and a max of 4 give length 4 and
            // the indices 1, 2, 3 and 4.
            int length = AssignerRegularityHelper.Max(AssignerRegularity.MiddayTest) - min + 1;
            IEnumerable<int> values = Enumerable.Range(min, length);
            instances = values.Select(Create).ToArray();
        }

        private ViewResolverAspectToken(int index)
        {
            this.index = index;
            // UncheckAction here reads the index assigned just above, so that assignment must stay
            // first.
            control = new EventAssignerControl(queryID, AssignerRegularity.MiddayTest,
                                               UncheckAction, 0);
        }

        public static IEnumerable<ViewResolverAspectToken> SortPlugin
        {
            get { return instances; }
        }

        public int UncheckAction
        {
            get { return index; }
        }

        public ControlId ExitXmlFile
        {
            get { return control.Id; }
        }

        public void SearchComponent(SwitchValueEventArgs args)
        {
            control.Send(args);
        }

        private static ViewResolverAspectToken Create(int index)
        {
            return new ViewResolverAspectToken(index);
        }
    }
}
