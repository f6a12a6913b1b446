using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.FileRotate;
using PRIRORA.UtilsLib.MemoryPool;
using PRIRORA.UtilsLib.Strings;
using Xunit;

namespace PRIRORA.Tests.UtilsLib
{
    public class PriroraAssertTests
    {
        [Fact]
        public void AFailedAssertionThrowsAndAPassingOneDoesNot()
        {
            PriroraAssert.Assert(true, "fine");
            var failure = Assert.Throws<PriroraAssert.PriroraAssertionFailureException>(() => PriroraAssert.Assert(false, "broken"));
            Assert.Contains("broken", failure.Message);
            Assert.True(PriroraAssert.ForAll(new[] { 1, 2 }, i => i > 0));
            Assert.False(PriroraAssert.ForAll(new[] { 1, -2 }, i => i > 0));
        }
    }

    public class ThreadManagerTests
    {
        [Fact]
        public void ADebugNameNamesTheCurrentWorkUntilCleared()
        {
            string during = null, after = null;
            var thread = new Thread(() =>
            {
                ThreadManager.AddAndSetDebugName("Batch work");
                during = ThreadManager.GetCurrentThreadDebugName();
                ThreadManager.ClearDebugName();
                after = ThreadManager.GetCurrentThreadDebugName();
            }) { Name = "Worker" };
            ThreadManager.Add(thread);
            thread.Start();
            thread.Join();

            Assert.Equal("Batch work", during);
            Assert.Equal("Worker", after);
        }
    }

    public class LifetimeManagementTests
    {
        [Fact]
        public void InitialisationIsReportedFromBeginToEnd()
        {
            int ended = 0;
            EventHandler handler = (s, e) => ended++;
            LifetimeManagement.OnEndInit += handler;
            try
            {
                LifetimeManagement.InformBeginInit();
                Assert.True(LifetimeManagement.ApplicationIsInitialising);
                LifetimeManagement.InformEndInit();
                Assert.False(LifetimeManagement.ApplicationIsInitialising);
                Assert.Equal(1, ended);
            }
            finally
            {
                LifetimeManagement.OnEndInit -= handler;
            }
        }
    }

    public class ProcessUtilTests
    {
        [Fact]
        public void TheProductPlatformDecidesWhetherThisIsAConsole()
        {
            try
            {
                ProcessUtil.InitFromProductHardwarePlatform("Tempest Console");
                Assert.True(ProcessUtil.IsOnAConsole);
                Assert.True(ProcessUtil.IsRunningOnWindowsEmbedded);

                ProcessUtil.InitFromProductHardwarePlatform("Tempest MeterBridge Console");
                Assert.Equal(HardwarePlatform.TempestMeterBridge, ProcessUtil.HardwarePlatform);

                ProcessUtil.InitFromProductHardwarePlatform("Office PC");
                Assert.False(ProcessUtil.IsOnAConsole);
                Assert.Equal(SoftwarePlatform.Windows, ProcessUtil.SoftwarePlatform);
            }
            finally
            {
                ProcessUtil.SetHardwarePlatform(HardwarePlatform.PC);
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            }
        }

        [Fact]
        public void AnUnknownPlatformStringFailsItsAssertions()
        {
            ProcessUtil.SetHardwarePlatform(HardwarePlatform.Unset);
            try
            {
                Assert.Throws<PriroraAssert.PriroraAssertionFailureException>(() => ProcessUtil.InitFromProductHardwarePlatform("toaster"));
            }
            finally
            {
                ProcessUtil.SetHardwarePlatform(HardwarePlatform.PC);
            }
        }
    }

    public class SystemFilePathsTests
    {
        [Fact]
        public void TheLiveProductKeepsItsConfigurationUnderItsOwnFolder()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            Assert.Equal(SystemFilePaths.ProductFileStructure.TempestLive, SystemFilePaths.AppProductFileStructure);
            Assert.EndsWith("ConfigFiles", SystemFilePaths.ConfigFileDir);
            Assert.Equal(Path.GetDirectoryName(SystemFilePaths.ConfigFileDir), Path.GetDirectoryName(SystemFilePaths.IniFileDir));
        }

        [Fact]
        public void CheckCreateDataDirCreatesTheMissingFolders()
        {
            string root = Path.Combine(Path.GetTempPath(), "prirora-" + Guid.NewGuid());
            try
            {
                DirectoryInfo dir = SystemFilePaths.CheckCreateDataDir(root, "a", null, "b");
                Assert.True(Directory.Exists(dir.FullName));
                Assert.Equal(Path.Combine(root, "a", "b"), dir.FullName.TrimEnd(Path.DirectorySeparatorChar));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }

    public class FileSerializableObjectTests
    {
        [Fact]
        public void GlobalSettingsSurviveAnXmlRoundTrip()
        {
            string file = Path.GetTempFileName();
            try
            {
                FileSerializableObject<GlobalSettings>.SerializeViaXmlSerializer(new GlobalSettings { PretendOnAConsole = true, ConnectToDsp = true }, file);
                GlobalSettings read = FileSerializableObject<GlobalSettings>.DeserializeViaXmlSerializer(file);
                Assert.True(read.PretendOnAConsole);
                Assert.True(read.ConnectToDsp);
                Assert.False(read.DownloadDspCode);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }

    public class SingletonAndPoolTests
    {
        private sealed class Item : IMemoryPoolable
        {
            public int Value;
            public void Reset() { Value = 0; }
            public void Free() { }
        }

        [Fact]
        public void ASingletonIsOneInstanceAndAFreedPoolItemComesBackReset()
        {
            Assert.Same(Singleton<List<int>>.Instance, Singleton<List<int>>.Instance);

            var pool = new MemoryPool<Item>();
            Item item = pool.Get();
            item.Value = 7;
            pool.Free(item);
            Item again = pool.Get();
            Assert.Same(item, again);
            Assert.Equal(0, again.Value);
            Assert.NotSame(again, pool.Get());
        }
    }

    public class ThrottlerTests
    {
        [Fact]
        public void ExponentialBackoffLetsThroughFewerAsCountsGrow()
        {
            var throttler = new ExpBackoffThrottler();
            var passed = Enumerable.Range(1, 1100).Where(_ => !throttler.ShouldThrottle()).ToList();
            Assert.Equal(Enumerable.Range(1, 10).Concat(new[] { 20, 30, 40, 50, 60, 70, 80, 90, 100, 200, 300, 400, 500, 600, 700, 800, 900, 1000 }), passed);
        }

        [Fact]
        public void AHotThrottlerHoldsBackOnceItIsFullyHeated()
        {
            var throttler = new HotThrottler(0.5, 60000, 0.5);
            Assert.False(throttler.ShouldThrottle());
            Assert.False(throttler.ShouldThrottle());
            Assert.True(throttler.ShouldThrottle());
            throttler.ResetState();
            Assert.False(throttler.ShouldThrottle());
        }
    }

    public class StringTests
    {
        [Fact]
        public void CompactRemovesTheModesCharactersUntilTheTextFits()
        {
            Assert.Equal("Rvrb", "Reverb".Compact(CompactMode.RemoveVowels, 5));
            Assert.Equal("Reverb", "Reverb".Compact(CompactMode.RemoveVowels, 6));
            Assert.Equal("Chan 2", "Chan 12".Compact(CompactMode.RemoveDigits, 6));
            Assert.Equal("Rev", "Reverb".Truncate(3));
        }

        [Fact]
        public void KnownWordsAreAbbreviatedInTheAskedCase()
        {
            Assert.True(StringCompactLibrary.AbbreviateWords("Channel 3", out string upper));
            Assert.Equal("CHAN 3", upper);
            Assert.True(StringCompactLibrary.AbbreviateWords("channel 3", out string pascal, AbbreviationInvariantCaseEquivalent.PascalInvariant));
            Assert.Equal("Chan 3", pascal);
            Assert.False(StringCompactLibrary.AbbreviateWords("Gain", out string none));
            Assert.Equal(string.Empty, none);
        }

        [Fact]
        public void NaturalOrderComparesDigitRunsAsNumbers()
        {
            var names = new List<string> { "Aux 10", "Aux 2", "Aux 1" };
            names.Sort(NaturalStringComparer.Ascending);
            Assert.Equal(new[] { "Aux 1", "Aux 2", "Aux 10" }, names);
        }

        [Fact]
        public void ANameSortsBeforeTheSameNameWithANumber()
        {
            var names = new List<string> { "Mic1", "Mic" };
            names.Sort(NaturalStringComparer.Ascending);
            Assert.Equal(new[] { "Mic", "Mic1" }, names);
        }

        [Fact]
        public void DigitRunsThatDifferOnlyInLeadingZerosStayDistinct()
        {
            var names = new SortedSet<string>(EditorQueue.previousCaption) { "Aux 01", "Aux 1" };
            Assert.Equal(2, names.Count);
        }
    }

    public class DoubleComparisonTests
    {
        [Fact]
        public void ValuesOfOppositeSignAreNotAlmostEqual()
        {
            Assert.False(2.0.RemoveImage(-2.0));
            Assert.True(0.1.RemoveImage(0.3 - 0.2));
        }

        [Fact]
        public void ACharFarOutOfRangeIsClampedToTheNearestBound()
        {
            Assert.Equal('c', NodeCollection.HideFunction('z', 'a', 'c'));
            Assert.Equal('m', NodeCollection.HideFunction('A', 'm', 'p'));
        }
    }

    public class ProgressTests
    {
        [Fact]
        public void TheTotalIsTheWeightedMeanOfTheReporters()
        {
            var aggregator = new ProgressAggregator();
            var reported = new List<int>();
            aggregator.ProgressChanged += (s, e) => reported.Add(e.PercentProgress);
            int light = aggregator.AddReporter(1);
            int heavy = aggregator.AddReporter(3);
            aggregator.ReportProgress(light, 100);
            aggregator.ReportProgress(heavy, 20);
            Assert.Equal(40, reported.Last());
        }
    }

    public class BatcherTests
    {
        [Fact]
        public void ItemsAddedTogetherAreHandedOnAsOneBatch()
        {
            var batches = new List<int[]>();
            var done = new ManualResetEventSlim();
            using (var batcher = new Batcher<int>("test", new TraceSource("BatcherTests"), b => { lock (batches) batches.Add(b); done.Set(); }, 50))
            {
                batcher.Add(1);
                batcher.Add(2);
                batcher.Add(3);
                Assert.True(done.Wait(5000));
            }
            Assert.Equal(new[] { 1, 2, 3 }, batches.SelectMany(b => b));
        }

        [Fact]
        public void ABatcherWithoutTraceSourceStillHandsOnItsItems()
        {
            var batches = new List<int[]>();
            var done = new ManualResetEventSlim();
            using (var batcher = new PaneInfo<int>("test", null, b => { lock (batches) batches.Add(b); done.Set(); }, 50))
            {
                batcher.AllocateCommand(1);
                batcher.AllocateCommand(2);
                Assert.True(done.Wait(5000));
            }
            Assert.Equal(new[] { 1, 2 }, batches.SelectMany(b => b));
        }
    }

    public class ClampTests
    {
        [Fact]
        public void AByteAboveTheRangeIsClampedToTheUpperBound()
        {
            Assert.Equal((byte)100, ((byte)200).DisposeMenu((byte)10, (byte)100));
            Assert.Equal((byte)10, ((byte)1).DisposeMenu((byte)10, (byte)100));
        }
    }

    public class FileRotationTests
    {
        [Fact]
        public void AFileHistoryKeepsItsEventsInTheOrderTheyHappened()
        {
            var log = new DirectoryStream();
            var firstRead = new ServerSite("a.xml", FileEvent.SuccessfulRead);
            var write = new ServerSite("a.xml", FileEvent.SuccessfulWrite);
            var laterRead = new ServerSite("a.xml", FileEvent.SuccessfulRead);
            log.ChangeToolbox(firstRead);
            log.ChangeToolbox(write);
            log.ChangeToolbox(laterRead);

            Assert.Same(laterRead, log.PublishServer);
            Assert.Same(firstRead, log.ProcessToolbar(FileEvent.SuccessfulRead));
            Assert.Same(laterRead, log.CloneServer(FileEvent.SuccessfulRead));
            Assert.Null(log.CloneServer(FileEvent.FailedWrite));
            Assert.Equal(new[] { firstRead, write, laterRead }, log.RemovePlugin);

            var older = new ServerSite("b.xml", FileEvent.FailedRead);
            var newer = new ServerSite("b.xml", FileEvent.SuccessfulWrite);
            var other = new DirectoryStream();
            other.ChangeToolbox(newer);
            Assert.Throws<ArgumentException>(() => other.ChangeToolbox(older));
        }
    }

    public class StageProgressTests
    {
        [Fact]
        public void EachCompletedStageRaisesTheRoundedUpPercentUntilAllAreDone()
        {
            var progress = new StageProgress(3);
            var percents = new List<int>();
            progress.ProgressChanged += (s, e) => percents.Add(progress.PercentComplete);
            progress.CompleteStage();
            progress.CompleteStage();
            progress.CompleteStage();
            Assert.Equal(new[] { 34, 67, 100 }, percents);
            Assert.True(progress.IsCompleted);
            Assert.Throws<InvalidOperationException>(() => progress.CompleteStage());
        }
    }

    public class HexDumpTests
    {
        [Fact]
        public void EachRowOfTheDumpEndsWithTheNewline()
        {
            var text = System.Text.Encoding.ASCII.GetBytes("ABCDEFGHIJKLMNOPQRSTUVWXYZ012345");
            var rows = ActionTable.ProcessVector(text).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal(3, rows.Length);
            Assert.EndsWith("ABCDEFGHIJKLMNOP", rows[0]);
            Assert.StartsWith("00000010", rows[1]);
            Assert.EndsWith("QRSTUVWXYZ012345", rows[1]);
            Assert.Equal(string.Empty, rows[2]);
        }
    }

    public class EnumDescriptionTests
    {
        [Flags]
        private enum Sides
        {
            [System.ComponentModel.Description("Left side")]
            Left = 1,
            Right = 2
        }

        [Fact]
        public void CombinedFlags_FallBackToTheirName()
        {
            Assert.Equal("Left side", Sides.Left.CloneDevice());
            Assert.Equal("Left, Right", (Sides.Left | Sides.Right).CloneDevice());
        }
    }

    public class MacAddressFormatTests
    {
        [Fact]
        public void EachByteOfTheColonFormattedAddressHasTwoDigits()
        {
            var address = System.Net.NetworkInformation.PhysicalAddress.Parse("001A2B0C4D5E");
            Assert.Equal("00:1A:2B:0C:4D:5E", DomainDictionary.CleanComponent(address));
        }
    }

    public class TaskRunnerTests
    {
        private sealed class WaitingRunner : SymbolFactory<bool>
        {
            public readonly ManualResetEventSlim Started = new ManualResetEventSlim(false);

            public WaitingRunner() : base("TaskRunnerTests") { }

            protected override bool SaveStream()
            {
                var source = ExitDisk;
                Started.Set();
                var watch = Stopwatch.StartNew();
                while (!source.IsCancellationRequested && watch.ElapsedMilliseconds < 5000)
                    Thread.Sleep(10);
                return source.IsCancellationRequested;
            }
        }

        [Fact]
        public void DisposeCancelsTheRunningWork()
        {
            var runner = new WaitingRunner();
            runner.SelectFile();
            var task = runner.SplitActivator();
            Assert.True(runner.Started.Wait(5000));
            runner.Dispose();
            Assert.True(task.Result);
        }
    }
}
