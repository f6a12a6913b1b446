using System.Collections.Generic;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.GpioLib;
using Xunit;

namespace PRIRORA.Tests.GpiIO
{
    public class GpioStateListTests
    {
        static List<Gpio> TwoOff()
        {
            return new List<Gpio> { new Gpio(1, Gpio.State.NotSet), new Gpio(2, Gpio.State.NotSet) };
        }

        [Fact]
        public void UpdateFrom_StoresChangedStatesAndReportsThemAsGpis()
        {
            var states = TwoOff();

            var changed = states.UpdateFrom(new[] { new Gpio(2, Gpio.State.Set), null, new Gpio(5, Gpio.State.Set) });

            var gpi = Assert.Single(changed);
            Assert.Equal(2, gpi.Number);
            Assert.Equal(Gpi.State.RisingEdge, gpi.Status);
            Assert.Equal(Gpio.State.Set, states[1].Status);
            Assert.Equal(Gpio.State.NotSet, states[0].Status);
        }

        [Fact]
        public void UpdateFrom_UnchangedOrUnknownStates()
        {
            var states = TwoOff();
            Assert.Empty(states.UpdateFrom(new[] { new Gpio(1, Gpio.State.NotSet) }));

            // Anything but a set input is reported as the open (falling) state.
            var changed = states.UpdateFrom(new[] { new Gpio(1, Gpio.State.Unknown) });
            Assert.Equal(Gpi.State.FallingEdge, Assert.Single(changed).Status);
        }

        [Fact]
        public void UpdateAtIndexFromActivity_SetsTheLegFromTheNamedInput()
        {
            var states = TwoOff();
            var activity = new GpiCollection(new List<Gpi> { new Gpi(3, Gpi.State.FallingEdge), new Gpi(7, Gpi.State.RisingEdge) });

            var gpi = states.UpdateAtIndexFromActivity(1, activity, 7);

            Assert.Equal(2, gpi.Number);
            Assert.Equal(Gpi.State.RisingEdge, gpi.Status);
            Assert.Equal(Gpio.State.Set, states[1].Status);
            Assert.Equal(2, states[1].Number);
        }

        [Fact]
        public void UpdateAtIndexFromActivity_NoChangeGivesNull()
        {
            var states = TwoOff();
            var activity = new GpiCollection(new List<Gpi> { new Gpi(7, Gpi.State.FallingEdge) });

            Assert.Null(states.UpdateAtIndexFromActivity(0, activity, 7));   // same state
            Assert.Null(states.UpdateAtIndexFromActivity(0, activity, 8));   // input not in the activity
            Assert.Null(states.UpdateAtIndexFromActivity(5, activity, 7));   // leg beyond the list
            Assert.True(states.All(s => s.Status == Gpio.State.NotSet));
        }
    }
}
