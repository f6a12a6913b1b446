using System.Linq;
using PRIRORA.DeviceManagement.AssignerControls;
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.NetworkTypes;
using PRIRORA.TelviLor.AssignerControls;
using Xunit;

namespace PRIRORA.Tests.DeviceManagement
{
    public class LedRingDisplayTests
    {
        private sealed class Led : ILed
        {
            public LedColourType MainColour { get; set; }
            public double MainBrightnessPercentage { get; set; }
            public LedStatus LedStatus { get; set; }
        }

        private static RealPrepareEventArgs Level(OutputValidity outputValid) => new RealPrepareEventArgs
        {
            DisplayAs = DisplayAs.DisplayAsReal, OutputValid = outputValid, InputValid = InputValidity.InputValid,
            TravelMin = 0, TravelMax = 100, ScaledMin = 0, ScaledMax = 100, BaseColour = LedColourType.Blue,
        };

        [Fact]
        public void ARealValueFillsTheRingFromTheLeft()
        {
            var leds = Enumerable.Range(0, 5).Select(i => new Led()).ToArray();
            IDisplayer ring = new LedRingDisplay(leds);

            ring.RequestPrepare(Level(OutputValidity.OutputValid));
            ring.RequestDisplayValue(new RealValueEventArgs(50));

            Assert.Equal(new[] { LedStatus.On, LedStatus.On, LedStatus.On, LedStatus.Off, LedStatus.Off }, leds.Select(l => l.LedStatus).ToArray());
            Assert.All(leds, l => Assert.Equal(LedColourType.Blue, l.MainColour));
        }

        [Fact]
        public void InvalidOutputTurnsTheRingOff()
        {
            var leds = Enumerable.Range(0, 5).Select(i => new Led()).ToArray();
            IDisplayer ring = new LedRingDisplay(leds);
            ring.RequestPrepare(Level(OutputValidity.OutputValid));
            ring.RequestDisplayValue(new RealValueEventArgs(100));
            Assert.All(leds, l => Assert.Equal(LedStatus.On, l.LedStatus));

            ring.RequestPrepare(Level(OutputValidity.OutputInvalid));

            Assert.All(leds, l => Assert.Equal(LedStatus.Off, l.LedStatus));
        }
    }
}
