using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.GenericFunctionLib
{
    /// <summary>
    /// The inverted switch (an input whose on/off sense is reversed): the switch follows the input's
    /// on and off, and its LED shows them the other way round.
    /// </summary>
    public class InvertedSwitchGenericAssignerFunctionTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class InvertedSwitch : BoolGenericFunction
        {
            public readonly List<bool> HardwareValues = new List<bool>();

            public InvertedSwitch(string name) : base(BoolValueEventArgs.GetBoolValueEventArgs(false))
            {
                SetFunctions(new InvertedSwitchGenericAssignerFunction(name, AssignerRegularity.PerConsole, 0, 0, new[] { "IN" }, this),
                             new NoGenericStorage(this),
                             new NoGenericGrouping(this));
            }

            protected override void UpdateHardware() => HardwareValues.Add(LocallyOnWithoutGrouping);
        }

        [Fact]
        public void An_inverted_switch_follows_on_and_off_and_lights_its_led_the_other_way_round()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                Assigner assigner;
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    assigner = new TestAssigner();
                }
                var function = new InvertedSwitch("InvertedSwitch.113");
                var control = new EventAssignerControl("InvertedSwitchControl.113", AssignerRegularity.PerConsole, 0, 0);
                var leds = new List<LedStatus>();
                control.DisplayChanged += (s, e) => leds.Add(((LedValueEventArgs)e).LedStatus);
                assigner.AssignById(control, ((AssignableFunction)function.GenericAssignerFunction).Id);

                control.Send(new SwitchValueEventArgs(SwitchEventType.On, 0));
                Assert.Equal(new[] { true }, function.HardwareValues.ToArray());
                Assert.Equal(LedStatus.Off, leds[leds.Count - 1]);

                control.Send(new SwitchValueEventArgs(SwitchEventType.Off, 0));
                Assert.Equal(new[] { true, false }, function.HardwareValues.ToArray());
                Assert.Equal(LedStatus.On, leds[leds.Count - 1]);
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
