using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement;
using PRIRORA.DeviceManagement.AssignerControls;
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.DeviceManagement
{
    internal static class Surface
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>One assigner per process, as in the program.</summary>
        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        /// <summary>The meter manager the device manager makes before any meter control.</summary>
        private static readonly Lazy<PriroraDeviceMeterManager> s_meters = new Lazy<PriroraDeviceMeterManager>(() => { _ = TileBed.Manager; return PriroraDeviceMeterManager.Instance; });

        private static int s_next;

        public static Assigner TheAssigner => s_assigner.Value;

        public static void WithMeters() { _ = TheAssigner; _ = s_meters.Value; }

        public static string Unique(string name) => name + ".210." + Interlocked.Increment(ref s_next);
    }

    public class RgbLedColoursTests
    {
        [Fact]
        public void AColourBecomesTheTileRgbWordAndItsDimForm()
        {
            Assert.Equal(0xF00F, LedColourType.Red.ToTileRgb().GetBitValue());
            Assert.Equal(0xF005, LedColourType.Red.ToTileDimRgb().GetBitValue());
        }
    }

    public class MeterAssignerControlTests
    {
        private class Driver : TileMeterDriver
        {
            public readonly List<double> Fractions = new List<double>();
            public override void TurnOff() { }
            public override void SendLevel(double level) { }
            public override void SendLevel(double level, double peakLevel, bool overload) { }
            public override void DisplayTestModeFraction(double fractionLit) => Fractions.Add(fractionLit);
        }

        private sealed class SegmentedDriver : Driver, IDrivesSegmentedMeter
        {
            public SegmentedDriver(int segments) { NumSegments = segments; }
            public int NumSegments { get; }
        }

        private sealed class Range : IHasMeterRangeInfo
        {
            public double MinMeterdB => -60;
            public double MaxMeterdB => 0;
            public double InitialMeterdB => -60;
        }

        [Fact]
        public void ATestModeSegmentCountLightsItsShareOfTheMeter()
        {
            Surface.WithMeters();
            var driver = new Driver();
            var meter = new SignalMeterAssignerControl(Surface.Unique("Meter"), AssignerRegularity.PerConsole, 0, 0, new Range(), driver);

            meter.Display(new IntValueEventArgs(7));

            Assert.Equal(0.5, driver.Fractions.Single(), 3);
        }

        [Fact]
        public void SegmentsFillTheLegsInOrder()
        {
            Surface.WithMeters();
            var first = new SegmentedDriver(10);
            var second = new SegmentedDriver(30);
            var meter = new SignalMeterAssignerControl(Surface.Unique("Meter"), AssignerRegularity.PerConsole, 0, 0,
                new IHasMeterRangeInfo[] { new Range(), new Range() }, new TileMeterDriver[] { first, second });

            meter.Display(new IntValueEventArgs(20));
            meter.Display(new IntValueEventArgs(0));

            Assert.Equal(new[] { 1.0, 0.0 }, first.Fractions.Select(f => Math.Round(f, 3)));
            Assert.Equal(new[] { 0.333, 0.0 }, second.Fractions.Select(f => Math.Round(f, 3)));
        }
    }

    public class TileTestFunctionTests
    {
        private static LedStatus? LastLed(List<ValueEventArgs> displays)
        {
            lock (displays) return (displays.LastOrDefault() as LedValueEventArgs)?.LedStatus;
        }

        [Fact]
        public void InInteractiveTestEachReleaseTogglesTheSwitchLed()
        {
            var assigner = Surface.TheAssigner;
            var function = new TestPushSwitchFunction(Surface.Unique("TestSwitch"), AssignerRegularity.PerConsole, 0, 0);
            var displays = new List<ValueEventArgs>();
            var button = new EventAssignerControl(Surface.Unique("Button"), AssignerRegularity.PerConsole, 0, 0);
            button.DisplayChanged += (s, e) => { lock (displays) displays.Add(e); };
            assigner.AssignById(button, function.Id);

            function.TestMode = TileTestModeType.Interactive;
            Assert.Equal(LedStatus.Off, LastLed(displays));

            button.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            button.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));
            Assert.Equal(LedStatus.On, LastLed(displays));

            button.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));
            Assert.Equal(LedStatus.Off, LastLed(displays));
        }

        [Fact]
        public void TheMoleTestLightsTheLedUntilTheButtonIsReleased()
        {
            var assigner = Surface.TheAssigner;
            var function = new TestPushSwitchFunction(Surface.Unique("MoleSwitch"), AssignerRegularity.PerConsole, 0, 0);
            var displays = new List<ValueEventArgs>();
            var button = new EventAssignerControl(Surface.Unique("Button"), AssignerRegularity.PerConsole, 0, 0);
            button.DisplayChanged += (s, e) => { lock (displays) displays.Add(e); };
            assigner.AssignById(button, function.Id);

            function.TestMode = TileTestModeType.WhackAMole;
            Assert.Equal(LedStatus.On, LastLed(displays));

            button.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            Assert.Equal(LedStatus.On, LastLed(displays));
            button.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));
            Assert.Equal(LedStatus.Off, LastLed(displays));
        }
    }
}
