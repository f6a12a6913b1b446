using System;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.GpioLib;
using Xunit;

namespace PRIRORA.Tests.GpiIO
{
    public class MultiGpiStatesIOTests
    {
        sealed class Relays : MultiGpiStatesIO<EventArgs>
        {
            public Relays(int count) : base(count) { }
            public override int Index { get { return 1; } }
            public bool Set(int number, Gpio.State state)
            {
                var changed = SetState(number, state);
                if (changed)
                    OnStatesChanged(EventArgs.Empty);
                return changed;
            }
            public void Overwrite(params Gpio[] states) { OverwriteAllStates(states); }
        }

        [Fact]
        public void SetState_ChangesOneRelayAndReportsIt()
        {
            var relays = new Relays(3);
            var raised = 0;
            relays.StatesChanged += (s, e) => raised++;

            Assert.True(relays.Set(2, Gpio.State.Set));
            Assert.False(relays.Set(2, Gpio.State.Set));
            Assert.False(relays.Set(4, Gpio.State.Set));

            Assert.Equal(1, raised);
            Assert.Equal(new[] { false, true, false }, relays.BoolStates);
            Assert.Equal("[1:0][2:1][3:0]", relays.ToString());
            Assert.Equal(new[] { 1, 2, 3 }, relays.States.Numbers.ToArray());
        }

        [Fact]
        public void BadRelayNumberOrStateCount_Throws()
        {
            var relays = new Relays(2);

            Assert.Throws<ArgumentOutOfRangeException>(() => relays.Set(0, Gpio.State.Set));
            Assert.Throws<ArgumentException>(() => relays.Overwrite(new Gpio(1, Gpio.State.Set)));
            Assert.Equal(new[] { false, false }, relays.BoolStates);

            relays.Overwrite(new Gpio(1, Gpio.State.Set), new Gpio(2, Gpio.State.NotSet));
            Assert.Equal(new[] { true, false }, relays.BoolStates);
        }

        [Fact]
        public void Dispose_DropsSubscribers()
        {
            var relays = new Relays(1);
            var raised = 0;
            relays.StatesChanged += (s, e) => raised++;

            relays.Dispose();
            relays.Set(1, Gpio.State.Set);

            Assert.Equal(0, raised);
        }
    }
}
