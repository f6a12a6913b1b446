using System;
using System.Reflection;
using GraphicsAssigner;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.GraphicsAssignerLib
{
    /// <summary>
    /// The switch LED function (TextFileSite), the first-and-another LED (DomainToken) and the rack slot's
    /// DSP-deallocated LED (BookmarkResolver), each on a fresh assigner that is put back afterwards.
    /// </summary>
    public class LedFollowerFunctionsTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>A source function whose shown value the test sets.</summary>
        private sealed class ShownValueFunction : AssignerFunction
        {
            public ShownValueFunction(string name, AssignerRegularity regularity, int regular)
                : base(name, regularity, regular, 0, DisplayAs.DisplayAsNothing, null, InputValidity.InputInvalid, OutputValidity.OutputValid)
            {
            }

            public void Show(ValueEventArgs value) => SendToDisplays(value);

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        private static void OnFreshAssigner(Action test)
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                test();
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }

        private static LedStatus Led(AssignerFunction function) => Assert.IsType<LedValueEventArgs>(function.LastDisplayedValue).LedStatus;

        private static int s_controls;

        private static void Send(AssignerFunction function, SwitchEventType value)
        {
            var control = new EventAssignerControl("LedFollowerFunctionsTests.Switch" + ++s_controls, AssignerRegularity.PerConsole, 0, 0);
            Assigner.TheAssigner.AssignById(control, function.Id);
            control.Send(new SwitchValueEventArgs(value, 0));
        }

        [Fact]
        public void ASwitchLedTogglesOnPressAndGoesOffOnRelease()
        {
            OnFreshAssigner(() =>
            {
                var function = new TextFileSite("LedFollowerFunctionsTests.Toggle", AssignerRegularity.PerConsole, 0, 0);
                Assert.Equal(LedStatus.Off, Led(function));

                Send(function, SwitchEventType.Press);
                Assert.Equal(LedStatus.On, Led(function));
                Send(function, SwitchEventType.Press);
                Assert.Equal(LedStatus.Off, Led(function));
                Send(function, SwitchEventType.Press);
                Send(function, SwitchEventType.Release);
                Assert.Equal(LedStatus.Off, Led(function));
            });
        }

        [Fact]
        public void TheFirstAndAnotherLedIsOnOnlyWhileTheFirstAndTheSecondOrThirdAreOn()
        {
            OnFreshAssigner(() =>
            {
                var first = new TextFileSite("LedFollowerFunctionsTests.First", AssignerRegularity.PerConsole, 0, 0);
                var second = new TextFileSite("LedFollowerFunctionsTests.Second", AssignerRegularity.PerConsole, 0, 0);
                var third = new TextFileSite("LedFollowerFunctionsTests.Third", AssignerRegularity.PerConsole, 0, 0);
                var both = new DomainToken("LedFollowerFunctionsTests.Both",
                    new NetworkFunctionId(first.Id), new NetworkFunctionId(second.Id), new NetworkFunctionId(third.Id));

                Send(first, SwitchEventType.Press);
                Assert.Equal(LedStatus.Off, Led(both));
                Send(third, SwitchEventType.Press);
                Assert.Equal(LedStatus.On, Led(both));
                Send(first, SwitchEventType.Release);
                Assert.Equal(LedStatus.Off, Led(both));
            });
        }

        [Fact]
        public void ARackSlotLedFollowsTheSelectedSlotsDspDeallocatedLed()
        {
            OnFreshAssigner(() =>
            {
                var selectedSlot = new ShownValueFunction("InsertRackSlot2", AssignerRegularity.PerChan, 5);
                var deallocated = new TextFileSite("DSPDeallocated", AssignerRegularity.PerRackSlot, 7, 0);
                var led = new BookmarkResolver("LedFollowerFunctionsTests.Deallocated", AssignerRegularity.PerChan, 5, 0, "2");

                selectedSlot.Show(new EffectsRackSlotIdValueEventArgs(7));
                Send(deallocated, SwitchEventType.Press);
                Assert.Equal(LedStatus.On, Led(led));

                // No slot selected: the LED goes off and no longer follows the slot.
                selectedSlot.Show(new EffectsRackSlotIdValueEventArgs());
                Assert.Equal(LedStatus.Off, Led(led));
                Send(deallocated, SwitchEventType.Press);
                Send(deallocated, SwitchEventType.Press);
                Assert.Equal(LedStatus.Off, Led(led));
            });
        }
    }
}
