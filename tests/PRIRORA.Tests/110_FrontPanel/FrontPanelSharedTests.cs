using System;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.FrontPanelShared
{
    public class FrontPanelSharedTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>One assigner per process: every test uses this one.</summary>
        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        private static string Unique(string name) => name + ".110." + Interlocked.Increment(ref s_next);

        public FrontPanelSharedTests()
        {
            // Functions register with the assigner as they are made.
            _ = s_assigner.Value;
        }

        [Fact]
        public void TheQueryStateSwitchFollowsThePressesOfTheControlItIsAssignedTo()
        {
            var function = new QueryStateFunction(Unique("QueryState"), AssignerRegularity.PerConsole, 0, 0);
            var control = new EventAssignerControl(Unique("Control"), AssignerRegularity.PerConsole, 0, 0);
            s_assigner.Value.AssignById(control, ((AssignableFunction)function.GenericAssignerFunction).Id);

            Assert.False(function.LocallyOnWithoutGrouping);
            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            Assert.True(function.LocallyOnWithoutGrouping);
            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            Assert.False(function.LocallyOnWithoutGrouping);
        }
    }
}
