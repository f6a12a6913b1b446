using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.AssignerConfig.GroupBuilders;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.FrontPanel.AssignerConfig
{
    /// <summary>The overview's root builder: its paging numbers, each kept within the range its ".Min"/".Max" children set.</summary>
    public class OverviewRootGroupsTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() =>
        {
            lock (typeof(Assigner))
            {
                Assigner assigner = Assigner.TheAssigner ?? new TestAssigner();
                // The builder registers its functions process-wide, so it is run once.
                new OverviewRootGroups().BuildGroups();
                return assigner;
            }
        });

        private static EventAssignerControl Control(string function, List<ValueEventArgs> shown)
        {
            Assigner assigner = s_assigner.Value;
            var control = new EventAssignerControl("OverviewRootGroupsTests." + function, AssignerRegularity.PerConsole, 0, 0);
            control.DisplayChanged += (s, e) => shown.Add(e);
            assigner.AssignById(control, new FunctionId(function, AssignerRegularity.PerConsole, 0, 0));
            return control;
        }

        [Fact]
        public void APageSetBeyondTheNewMaximumIsBroughtBackToIt()
        {
            var pages = new List<ValueEventArgs>();
            var limits = new List<ValueEventArgs>();
            EventAssignerControl pager = Control("PagingOverviewInputs", pages);
            EventAssignerControl max = Control("PagingOverviewInputs.Max", limits);

            // The pages start as 1 to 1: a page past the maximum is held at it until the maximum is raised.
            pager.Send(new IntValueEventArgs(3));
            Assert.Equal(1, ((IntValueEventArgs)pages[pages.Count - 1]).IntValue);
            max.Send(new IntValueEventArgs(3));
            pager.Send(new IntValueEventArgs(3));
            Assert.Equal(3, ((IntValueEventArgs)pages[pages.Count - 1]).IntValue);

            max.Send(new IntValueEventArgs(2));
            Assert.Equal(2, ((IntValueEventArgs)limits[limits.Count - 1]).IntValue);
            Assert.Equal(2, ((IntValueEventArgs)pages[pages.Count - 1]).IntValue);
        }
    }
}
