using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AssignerLib
{
    /// <summary>
    /// The OR of switches (the centre section's solo clear, the send blocks' "any send selected"): lit
    /// while any of its switches is on; in first-function mode a press reaches the first switch only.
    /// </summary>
    public class OrSwitchFunctionTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void APressReachesTheFirstSwitchAndLightsTheOr()
        {
            Assigner assigner;
            lock (typeof(Assigner)) assigner = Assigner.TheAssigner ?? new TestAssigner();
            string tag = ".005.or." + Guid.NewGuid().ToString("N");
            var first = new ToggleSwitchFunction("First" + tag, AssignerRegularity.PerConsole, 0, 0);
            var second = new ToggleSwitchFunction("Second" + tag, AssignerRegularity.PerConsole, 0, 0);
            var any = new OrSwitchFunction("Any" + tag, AssignerRegularity.PerConsole, 0, 0, new[] { "Any" },
                new[] { first.Id, second.Id }, OrSwitchFunction.SwitchInputBehaviour.InputToFirstFunction);
            var button = new EventAssignerControl("Button" + tag, AssignerRegularity.PerConsole, 0, 0);
            var secondButton = new EventAssignerControl("SecondButton" + tag, AssignerRegularity.PerConsole, 0, 0);
            var leds = new List<LedStatus>();
            var secondLeds = new List<LedStatus>();
            button.DisplayChanged += (s, e) => { if (e is LedValueEventArgs led) leds.Add(led.LedStatus); };
            secondButton.DisplayChanged += (s, e) => { if (e is LedValueEventArgs led) secondLeds.Add(led.LedStatus); };
            assigner.AssignById(button, any.Id);
            assigner.AssignById(secondButton, second.Id);

            button.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));

            Assert.Equal(LedStatus.Off, leds[0]);
            Assert.Equal(LedStatus.On, leds[leds.Count - 1]);
            Assert.DoesNotContain(LedStatus.On, secondLeds);
        }
    }
}
