using System;
using System.Reflection;
using GraphicsAssigner;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.GraphicsAssignerLib
{
    /// <summary>
    /// The first-and-another LED (DomainToken) and the rack slot's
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

        private static void Light(ShownValueFunction function, LedStatus status) => function.Show(LedValueEventArgs.Create(status));

        [Fact]
        public void TheFirstAndAnotherLedIsOnOnlyWhileTheFirstAndTheSecondOrThirdAreOn()
        {
            OnFreshAssigner(() =>
            {
                var first = new ShownValueFunction("LedFollowerFunctionsTests.First", AssignerRegularity.PerConsole, 0);
                var second = new ShownValueFunction("LedFollowerFunctionsTests.Second", AssignerRegularity.PerConsole, 0);
                var third = new ShownValueFunction("LedFollowerFunctionsTests.Third", AssignerRegularity.PerConsole, 0);
                var both = new DomainToken("LedFollowerFunctionsTests.Both",
                    new NetworkFunctionId(first.Id), new NetworkFunctionId(second.Id), new NetworkFunctionId(third.Id));

                Light(first, LedStatus.On);
                Assert.Equal(LedStatus.Off, Led(both));
                Light(third, LedStatus.On);
                Assert.Equal(LedStatus.On, Led(both));
                Light(first, LedStatus.Off);
                Assert.Equal(LedStatus.Off, Led(both));
            });
        }

        [Fact]
        public void ARackSlotLedFollowsTheSelectedSlotsDspDeallocatedLed()
        {
            OnFreshAssigner(() =>
            {
                var selectedSlot = new ShownValueFunction("InsertRackSlot2", AssignerRegularity.PerChan, 5);
                var deallocated = new ShownValueFunction("DSPDeallocated", AssignerRegularity.PerRackSlot, 7);
                var led = new BookmarkResolver("LedFollowerFunctionsTests.Deallocated", AssignerRegularity.PerChan, 5, 0, "2");

                selectedSlot.Show(new EffectsRackSlotIdValueEventArgs(7));
                Light(deallocated, LedStatus.On);
                Assert.Equal(LedStatus.On, Led(led));

                // No slot selected: the LED goes off and no longer follows the slot.
                selectedSlot.Show(new EffectsRackSlotIdValueEventArgs());
                Assert.Equal(LedStatus.Off, Led(led));
                Light(deallocated, LedStatus.Off);
                Light(deallocated, LedStatus.On);
                Assert.Equal(LedStatus.Off, Led(led));
            });
        }
    }
}
