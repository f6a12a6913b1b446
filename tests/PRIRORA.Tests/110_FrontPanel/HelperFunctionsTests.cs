using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Functions;
using PRIRORA.FrontPanel.Shared.Helper;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.FrontPanelShared
{
    public class HelperFunctionsTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>One assigner per process: every test uses this one.</summary>
        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next = 5000;

        private static int Next() => Interlocked.Increment(ref s_next);

        public HelperFunctionsTests()
        {
            _ = s_assigner.Value;
        }

        [Fact]
        public void TheStripHighlightReportsOnlyTheReleaseOfItsSwitch()
        {
            var function = new StripHighlightAssignerFunction(3, Next());
            var reported = new List<StripHighlightAssignerFunction>();
            function.OnPressReceived += f => reported.Add(f);
            var control = new EventAssignerControl("StripHighlightCtrl." + Next(), AssignerRegularity.PerConsole, 0, 0);
            s_assigner.Value.AssignById(control, function.Id);

            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            Assert.Empty(reported);
            control.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));
            Assert.Equal(new[] { function }, reported);
        }

        [Fact]
        public void TheListScrollTravelsOverTheAttachedListAndIsDisabledWhileItIsEmpty()
        {
            var n = Next();
            var list = new ReadonlyStringListAssignerFunction("ScrollList." + n, AssignerRegularity.PerConsole, 0, 0,
                new StringListValueEventArgs(new List<string> { "a", "b", "c", "d" }));
            var scroll = new ListScrollPositionAssignerFunction(new FunctionId("ListScroll." + n, AssignerRegularity.PerConsole, 0, 0));
            var control = new EventAssignerControl("ListScrollCtrl." + n, AssignerRegularity.PerConsole, 0, 0);
            PrepareEventArgs prepared = null;
            ValueEventArgs shown = null;
            control.PrepareChanged += (s, e) => prepared = e;
            control.DisplayChanged += (s, e) => shown = e;
            s_assigner.Value.AssignById(control, scroll.Id);

            scroll.AttachListFunction(list.Id);
            Assert.Equal(4d, ((RealPrepareEventArgs)prepared).TravelMax);
            Assert.Equal(InputValidity.InputValid, prepared.InputValid);

            control.Send(new RealValueEventArgs(3));
            Assert.Equal(3d, ((RealValueEventArgs)shown).RealValue);

            // A shorter list pulls the position back within it.
            list.SendValue(new List<string> { "a", "b" });
            Assert.Equal(2d, ((RealPrepareEventArgs)prepared).TravelMax);
            Assert.Equal(2d, ((RealValueEventArgs)shown).RealValue);

            scroll.DetachListFunction();
            Assert.Equal(InputValidity.InputInvalid, prepared.InputValid);
            Assert.Equal(OutputValidity.OutputInvalid, prepared.OutputValid);
        }
    }
}
