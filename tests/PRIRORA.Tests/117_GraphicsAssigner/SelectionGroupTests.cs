using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.GraphicsAssignerLib
{
    /// <summary>The selection groups the small screen, tablet and effects builders make (SelectThumb, SelectMG, SelectSSFx...Thumb).</summary>
    public class SelectionGroupTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        /// <summary>Buttons 1 to count of the group, their LEDs watched.</summary>
        private static List<EventAssignerControl> Buttons(string name, int count, out List<List<ValueEventArgs>> leds)
        {
            leds = new List<List<ValueEventArgs>>();
            var buttons = new List<EventAssignerControl>();
            for (int index = 1; index <= count; index++)
            {
                var shown = new List<ValueEventArgs>();
                var control = new EventAssignerControl(name + ".Button" + index, AssignerRegularity.PerConsole, 0, 0);
                control.DisplayChanged += (s, e) => shown.Add(e);
                s_assigner.Value.AssignById(control, new FunctionId(name, AssignerRegularity.PerConsole, 2, index));
                leds.Add(shown);
                buttons.Add(control);
            }
            return buttons;
        }

        private static LedStatus[] Last(List<List<ValueEventArgs>> leds) => leds.Select(shown => ((LedValueEventArgs)shown[shown.Count - 1]).LedStatus).ToArray();

        [Fact]
        public void APressSelectsItsButtonAndClearsTheOthers()
        {
            Assert.NotNull(s_assigner.Value);
            string name = "SelectThumb.117." + Interlocked.Increment(ref s_next);
            new SelectionGroup(name, 3, AssignerRegularity.PerConsole, 2, 1);
            var buttons = Buttons(name, 3, out var leds);
            Assert.Equal(new[] { LedStatus.On, LedStatus.Flash, LedStatus.Flash }, Last(leds));

            buttons[2].Send(SwitchValueEventArgs.Press);
            Assert.Equal(new[] { LedStatus.Flash, LedStatus.Flash, LedStatus.On }, Last(leds));

            // Without AllowNoSelection a press on the selected button keeps it selected.
            buttons[2].Send(SwitchValueEventArgs.Press);
            Assert.Equal(LedStatus.On, Last(leds)[2]);
        }

        [Fact]
        public void WithNoSelectionAllowedAPressOnTheSelectedButtonClearsIt()
        {
            Assert.NotNull(s_assigner.Value);
            string name = "SelectMG.117." + Interlocked.Increment(ref s_next);
            new SelectionGroup(name, 2, AssignerRegularity.PerConsole, 2) { AllowNoSelection = true };
            var buttons = Buttons(name, 2, out var leds);
            Assert.Equal(new[] { LedStatus.Flash, LedStatus.Flash }, Last(leds));

            buttons[0].Send(SwitchValueEventArgs.Press);
            Assert.Equal(new[] { LedStatus.On, LedStatus.Flash }, Last(leds));
            buttons[0].Send(SwitchValueEventArgs.Press);
            Assert.Equal(new[] { LedStatus.Flash, LedStatus.Flash }, Last(leds));
        }
    }
}
