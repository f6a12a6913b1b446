using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.MeterSlotsLib;
using PRIRORA.MeterSlotsLib.LatchedOverloads;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.MeterSlots
{
    /// <summary>
    /// MeterSlots keeps one process-wide registry of domains, so every test registers its own domain.
    /// </summary>
    public class MeterSlotsTests
    {
        static int nextDomain = 1000;

        static MeterValuesCache Register(SignalFormat format, bool latch = false, short types = 2, int slots = 8)
        {
            var domain = (MeterDomain)Interlocked.Increment(ref nextDomain);
            var profile = new MeteringProfile(domain, types, slots, 1) { SignalFormat = format, LatchOverloads = latch };
            return global::PRIRORA.MeterSlotsLib.MeterSlots.RegisterMetering(profile);
        }

        static MeterEntry Entry(MeterValuesCache cache, short type, int slot) => new MeterEntry(cache.Domain, type, slot);

        [Fact]
        public void UpdatedSlotValueIsReadBackThroughTheRegistry()
        {
            var cache = Register(SignalFormat.Linear);
            cache.UpdateMeter(1, 3, 0.25, null, null, 10, 10);

            Assert.Equal(0.25, global::PRIRORA.MeterSlotsLib.MeterSlots.GetRawMeterValue(Entry(cache, 1, 3)));
            Assert.Equal(SignalFormat.Linear, global::PRIRORA.MeterSlotsLib.MeterSlots.GetSignalFormat(Entry(cache, 1, 3)));
            Assert.True(double.IsNaN(cache.GetRawMeterValue(Entry(cache, 0, 3))));
        }

        [Fact]
        public void RegisteringADomainTwiceThrows()
        {
            var cache = Register(SignalFormat.Linear);
            var again = new MeteringProfile(cache.Domain, 1, 1, 1);
            Assert.Throws<ArgumentException>(() => global::PRIRORA.MeterSlotsLib.MeterSlots.RegisterMetering(again));
        }

        [Fact]
        public void LinearSlotsHoldThePeakAndRaiseOverloadAtFullScale()
        {
            var cache = Register(SignalFormat.Linear);
            var entry = Entry(cache, 0, 1);
            cache.UpdateMeter(0, 1, 0.8, null, null, 10, 10);
            cache.UpdateMeter(0, 1, 0.3, null, null, 10, 10);

            Assert.Equal(new[] { 0.3, 0.8 }, cache.GetRawAndPeakMeterValue(entry));
            Assert.False(cache.GetMeterOverload(entry));

            cache.UpdateMeter(0, 1, 1.0, null, null, 10, 10);
            cache.UpdateMeter(0, 1, 0.1, null, null, 10, 10);
            Assert.True(cache.GetMeterOverload(entry));

            cache.ResetPeakHold(entry);
            Assert.True(double.IsNaN(cache.GetRawAndPeakMeterValue(entry)[1]));
        }

        [Fact]
        public void LogarithmicSlotsHoldThePeakButNeverOverloadFromLevel()
        {
            var cache = Register(SignalFormat.Logarithmic);
            var entry = Entry(cache, 0, 0);
            cache.UpdateMeter(0, 0, -3, null, null, 10, 10);
            cache.UpdateMeter(0, 0, 5, null, null, 10, 10);
            cache.UpdateMeter(0, 0, -20, null, null, 10, 10);

            Assert.Equal(5, cache.GetRawAndPeakMeterValue(entry)[1]);
            Assert.False(cache.GetMeterOverload(entry));
        }

        [Fact]
        public void LogarithmicSlotsTakeTheNextLevelAsPeakAfterAPeakReset()
        {
            var cache = Register(SignalFormat.Logarithmic);
            var entry = Entry(cache, 0, 3);
            cache.UpdateMeter(0, 3, -3, null, null, 10, 10);
            cache.ResetPeakHold(entry);
            cache.UpdateMeter(0, 3, -20, null, null, 10, 10);

            Assert.Equal(-20, cache.GetRawAndPeakMeterValue(entry)[1]);
        }

        [Fact]
        public void ExplicitPeakAndOverloadOverrideTheDerivedOnes()
        {
            var cache = Register(SignalFormat.Linear);
            var entry = Entry(cache, 0, 2);
            cache.UpdateMeter(0, 2, 0.5, 0.9, false, 10, 10);
            cache.UpdateMeter(0, 2, 1.5, 0.7, false, 10, 10);

            var contents = cache.GetRawPeakOverloadValue(entry).Value;
            Assert.Equal(1.5, contents.Level);
            Assert.Equal(0.7, contents.Peak);
            Assert.False(contents.IsOverload);
        }

        [Fact]
        public void LatchedOverloadStaysUntilResetAndIsAnnouncedOnce()
        {
            var cache = Register(SignalFormat.Linear, latch: true);
            var entry = Entry(cache, 1, 4);
            var announced = new List<MeterEntry>();
            cache.LatchedOverloadActivated += (s, e) => announced.Add(e.Entry);

            cache.UpdateMeter(1, 4, 0.2, null, true, 10, 10);
            cache.UpdateMeter(1, 4, 0.2, null, true, 10, 10);
            cache.UpdateMeter(1, 4, 0.2, null, false, 10, 10);
            Assert.True(cache.GetMeterOverload(entry));
            Assert.Equal(new[] { entry }, announced);

            Assert.True(cache.ResetLatchedOverload(1, 4));
            Assert.False(cache.GetMeterOverload(entry));
        }

        [Fact]
        public void ResetLatchedOverloadRefusesWithoutLatchingOrOutOfRange()
        {
            var unlatched = Register(SignalFormat.Linear);
            unlatched.UpdateMeter(0, 0, 0.2, null, true, 10, 10);
            Assert.False(unlatched.ResetLatchedOverload(0, 0));
            Assert.True(unlatched.GetMeterOverload(Entry(unlatched, 0, 0)));

            var latched = Register(SignalFormat.Linear, latch: true);
            Assert.False(latched.ResetLatchedOverload(0, 8));
            Assert.False(latched.ResetLatchedOverload(2, 0));
        }

        [Fact]
        public void OutOfRangeEntriesAnswerDefaults()
        {
            var cache = Register(SignalFormat.Linear);
            var outside = Entry(cache, 0, 8);
            cache.UpdateMeter(0, 8, 0.5, null, null, 10, 10);

            Assert.Equal(0.0, global::PRIRORA.MeterSlotsLib.MeterSlots.GetRawMeterValue(outside));
            Assert.Equal(new double[2], cache.GetRawAndPeakMeterValue(outside));
            Assert.Null(global::PRIRORA.MeterSlotsLib.MeterSlots.GetRawPeakOverloadValue(outside));
            Assert.Null(global::PRIRORA.MeterSlotsLib.MeterSlots.GetRawPeakOverloadValue(new MeterEntry((MeterDomain)30000, 0, 0)));
        }

        [Fact]
        public void ResetOfASlotRangeClearsOnlyThatRange()
        {
            var cache = Register(SignalFormat.Linear);
            for (var slot = 0; slot < 4; slot++)
                cache.UpdateMeter(0, slot, 0.5, null, true, 10, 10);

            cache.Reset(0, 1, 2);

            Assert.Equal(0.5, cache.GetRawMeterValue(Entry(cache, 0, 0)));
            Assert.True(double.IsNaN(cache.GetRawMeterValue(Entry(cache, 0, 1))));
            Assert.False(cache.GetMeterOverload(Entry(cache, 0, 2)));
            Assert.Equal(0.5, cache.GetRawMeterValue(Entry(cache, 0, 3)));

            cache.Reset(0, 3, 9);
            Assert.Equal(0.5, cache.GetRawMeterValue(Entry(cache, 0, 3)));
        }

        [Fact]
        public void MeteredValueCombinesSlotsAfterConversionAndOffset()
        {
            var cache = Register(SignalFormat.Linear);
            cache.UpdateMeter(0, 0, 0.1, null, null, 10, 10);
            cache.UpdateMeter(0, 1, 1.0, null, null, 10, 10);
            var info = new MeterFormatConverter.SingleMeterBarInfo();
            info.MeterEntries.AddRange(new[] { Entry(cache, 0, 0), Entry(cache, 0, 1), Entry(cache, 0, 2) });

            var value = new MeteredValue
            {
                MeterInfo = info,
                NullValue = -100,
                Offset = 2,
                ConversionMethod = MeteredValue.SlotValueConversionMethod.LinearToDb,
                CombinationMethod = MeteredValue.MultiSlotCombinationMethod.Max
            };
            value.Refresh();
            Assert.Equal(-2, value.Value, 6);

            value.CombinationMethod = MeteredValue.MultiSlotCombinationMethod.Min;
            value.Refresh();
            Assert.Equal(-100, value.Value);
        }

        [Fact]
        public void ThresholdLevelComparesLogarithmicReadingsInLinearTerms()
        {
            var cache = Register(SignalFormat.Logarithmic);
            cache.UpdateMeter(0, 0, -10, null, null, 10, 10);
            var info = new MeterFormatConverter.SingleMeterBarInfo();
            info.MeterEntries.Add(Entry(cache, 0, 0));
            var level = new MeteredThresholdLevel(-12) { MeterInfo = info };

            level.Refresh();
            Assert.True(level.LevelIsOverThreshold);

            level.ThresholdDb = -6;
            Assert.True(level.LevelIsUnderThreshold);

            level.Reset();
            Assert.False(level.LevelIsAtOrOverThreshold);
        }

        [Fact]
        public void ThresholdLevelTakesAMissingLogarithmicReadingAsSilence()
        {
            var cache = Register(SignalFormat.Logarithmic);
            var info = new MeterFormatConverter.SingleMeterBarInfo();
            info.MeterEntries.Add(Entry(cache, 0, 0));
            var level = new MeteredThresholdLevel(-12) { MeterInfo = info };

            level.Refresh();
            Assert.True(level.LevelIsUnderThreshold);
        }

        [Fact]
        public void SignalLevelFollowsTheLoudestSlotWithItsHeldPeakAndOverload()
        {
            var cache = Register(SignalFormat.Logarithmic);
            cache.UpdateMeter(0, 0, -6, null, true, 10, 10);
            cache.UpdateMeter(0, 1, -20, null, false, 10, 10);
            var info = new MeterFormatConverter.SingleMeterBarInfo();
            info.MeterEntries.AddRange(new[] { Entry(cache, 0, 0), Entry(cache, 0, 1) });
            var level = new MeteredSignalLevel(-100) { MeterInfo = info, AttackDeltaDb = 1e12, ReleaseDeltaDb = -1e12 };
            level.SetMeterDisplayType(MeterDisplayType.SignalLarge);

            level.Refresh();
            Assert.Equal(-6, level.SignalLevelDecibels, 6);
            Assert.True(level.IsOverloaded);

            cache.UpdateMeter(0, 0, -30, null, false, 10, 10);
            Thread.Sleep(20);
            level.Refresh();
            Assert.Equal(-20, level.SignalLevelDecibels, 6);
            Assert.Equal(-6, level.PeakLevelDecibels, 6);
            Assert.False(level.IsOverloaded);
        }

        sealed class Overload : ILatchedMeterOverload
        {
            public MeterEntry Entry { get; set; }
            public bool IsOverloaded { get; set; } = true;
            public void ClearOverload() => IsOverloaded = false;
        }

        sealed class OverloadSource : ILatchedMeterOverloadsCache
        {
            public event EventHandler<LatchedMeterOverloadEventArgs> OverloadActivated;
            public void MeterOverloadsCleared() { }
            public void Activate(Overload o) => OverloadActivated?.Invoke(this, new LatchedMeterOverloadEventArgs(o));
        }

        sealed class Updater : IGlobalLatchedOverloadsUpdater
        {
            public readonly List<bool> States = new List<bool>();
            public void UpdateOverloadState(bool isOverloaded) => States.Add(isOverloaded);
        }

        [Fact]
        public void OverloadsManagerTracksLatchedOverloadsUntilCleared()
        {
            var source = new OverloadSource();
            var updater = new Updater();
            var manager = new LatchedMeterOverloadsManager(source, updater);
            var first = new Overload { Entry = new MeterEntry(MeterDomain.Dsp, 0, 1) };
            var second = new Overload { Entry = new MeterEntry(MeterDomain.Dsp, 0, 2) };

            source.Activate(first);
            source.Activate(first);
            source.Activate(second);
            Assert.Equal(new[] { true, true }, updater.States);

            manager.ClearLatchedOverloads(new[] { first.Entry });
            Assert.False(first.IsOverloaded);
            Assert.True(second.IsOverloaded);
            Assert.True(updater.States[2]);

            manager.ClearAllLatchedOverloads();
            Assert.False(second.IsOverloaded);
            Assert.False(updater.States[3]);
        }

        [Fact]
        public void WatchdogCallsBackWhenMeterDataStops()
        {
            using (var fired = new ManualResetEventSlim())
            using (var watchdog = new ActionMeterDataWatchdog(100, "MeterSlotsTests", fired.Set))
            {
                Assert.Equal(0UL, watchdog.TimeSinceLastReveiveMs);
                watchdog.MeterDataReceived();
                Assert.True(fired.Wait(5000));
            }
        }
    }
}
