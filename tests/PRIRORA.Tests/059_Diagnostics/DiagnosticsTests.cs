using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.Diagnostics.Csv;
using PRIRORA.Diagnostics.DispatcherWork;
using PRIRORA.Diagnostics.Environmental;
using PRIRORA.Diagnostics.Timing;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.Diagnostics
{
    /// <summary>
    /// Types command lines into the process-wide interpreter and returns what it printed.
    /// </summary>
    internal static class Console59
    {
        private static readonly object Sync = new object();

        internal static string Type(params string[] lines)
        {
            lock (Sync)
            {
                var oldIn = Console.In;
                var oldOut = Console.Out;
                var output = new StringWriter();
                try
                {
                    Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
                    Console.SetOut(output);
                    Singleton<Interp>.Instance.CmdInterpLoop();
                }
                finally
                {
                    Console.SetIn(oldIn);
                    Console.SetOut(oldOut);
                }
                return output.ToString();
            }
        }
    }

    public class QueryTests
    {
        [Fact]
        public void Run_AppliesTheFiltersInTheOrderAdded()
        {
            int[] source = { 5, 1, 8, 3, 9, 2 };
            using (var query = new Query<int>(filter => (filter == null ? source : filter(source)).ToArray()))
            {
                Assert.Equal(source, query.Run());

                query.AddFilter(items => items.Where(i => i > 2));
                query.AddFilter(items => items.Take(2));

                Assert.Equal(2u, query.NumFilters);
                Assert.Equal(new[] { 5, 8 }, query.Run());
            }
        }
    }

    [Collection("Console")]
    public class CsvTests
    {
        public sealed class Row
        {
            public string Name { get; set; }
            public object Value { get; set; }
        }

        [Fact]
        public void ExportCommand_WritesTheResultsToTheFileGivenWithTheFilePathSwitch()
        {
            // Switches start with '-', so the path holds none.
            var path = Path.Combine(Path.GetTempPath(), "t059export" + Guid.NewGuid().ToString("N"));
            var rows = new[] { new Row { Name = "a,b", Value = 1 }, new Row { Name = "say \"hi\"", Value = new DateTime(2020, 1, 5) } };
            bool exported = false;
            Singleton<Interp>.Instance.FindOrAddLevel("T059", "Diagnostics tests")
                .AddCmd(new Cmd("EXPort", "Exports the rows", args => exported = rows.TryExportToCsvFile(args), CsvExtensions.FilePathArgument));

            var output = Console59.Type("T059.EXPort -f " + path);

            Assert.True(exported);
            Assert.Contains("Exporting results to " + path + ".csv", output);
            var lines = File.ReadAllLines(path + ".csv");
            File.Delete(path + ".csv");
            Assert.Equal(new[] { "sep=,", "Name,Value", "\"a,b\",1", "\"say \"\"hi\"\"\",2020-01-05" }, lines);
        }

        [Fact]
        public void TryExportToCsvFile_WithoutAPath_WritesNothing()
        {
            bool? exported = null;
            Singleton<Interp>.Instance.FindOrAddLevel("T059", "Diagnostics tests")
                .AddCmd(new Cmd("NOPath", "Exports nothing", args => exported = new[] { new Row() }.TryExportToCsvFile(args), CsvExtensions.FilePathArgument));

            Console59.Type("T059.NOPath");

            Assert.False(exported);
        }

        [Fact]
        public void CsvExport_LeavesCellsEmptyForMissingFieldsAndNulls()
        {
            using (var export = new CsvExport())
            {
                export.AddRow()["x"] = 1;
                export.AddRow()["y"] = null;
                Assert.Equal("sep=,\r\nx,y\r\n1,\r\n,\r\n".Replace("\r\n", Environment.NewLine), export.Export());
            }
        }

        [Fact]
        public void ALongQuotedValueCutInsideADoubledQuote_StaysOneClosedCell()
        {
            // Quoted, the value is a quote, 29998 letters and a doubled quote, so the cut at
            // 30000 characters falls between the two quotes of the pair.
            var value = new string('a', 29998) + "\"b";

            Assert.Equal("\"" + new string('a', 29998) + "\"", value.MakeValueCsvFriendly());
        }
    }

    [Collection("Console")]
    public class GarbageTestTests
    {
        private static readonly List<string> Events = new List<string>();
        private static readonly ManualResetEventSlim HighRaised = new ManualResetEventSlim();

        // One monitor for the process: its constructor registers the Garbage commands and starts
        // the reporter thread. Anything above one byte counts as high use.
        private static readonly GarbageTest Monitor = CreateMonitor();

        private static GarbageTest CreateMonitor()
        {
            GarbageTest.HighMemoryUse += (s, e) => { lock (Events) Events.Add("high"); HighRaised.Set(); };
            return new GarbageTest(highMemoryUse: 1);
        }

        [Fact]
        public void GrabAndFreeCommands_HoldAndReleaseChunksOfMemory()
        {
            Assert.NotNull(Monitor);
            var output = Console59.Type("Garbage.GRAB 1048576 3", "Garbage.FREE 2", "Garbage.FREE");

            Assert.Contains("Grabbing 3 chunks of 1MB, total 3MB", output);
            Assert.Contains("Freed 2MB in total. Now 1 chunks left.", output);
            Assert.Contains("Freed 1MB in total. Now 0 chunks left.", output);
        }

        [Fact]
        public void Monitoring_RaisesHighMemoryUseOnceWhenAboveTheHighLevel()
        {
            Assert.NotNull(Monitor);
            // The reporter samples every ten seconds.
            Assert.True(HighRaised.Wait(TimeSpan.FromSeconds(25)));
            Thread.Sleep(100);
            lock (Events)
                Assert.Equal(new[] { "high" }, Events);
        }

        [Fact]
        public void MonitorStop_PrintsNoFurtherMemoryReport()
        {
            Assert.NotNull(Monitor);
            var oldOut = Console.Out;
            var late = new StringWriter();
            string output;
            try
            {
                // The timer callback may print after the command returns, so the console is
                // watched a little longer.
                Console.SetOut(late);
                output = Console59.Type("Garbage.MONitor stop");
                Thread.Sleep(500);
            }
            finally
            {
                Console.SetOut(oldOut);
            }

            Assert.Contains("Monitor stopped", output);
            Assert.DoesNotContain("Memory used", output + late);
        }
    }

    [Collection("Console")]
    public class ProcessUtilCommandsTests
    {
        static ProcessUtilCommandsTests()
        {
            // The settings file's standard folder depends on the software platform.
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            Singleton<Interp>.Instance.AddCmd(CommandsBuilder.Build());
        }

        [Fact]
        public void Show_ListsThePublicStaticPropertiesOfProcessUtil()
        {
            var output = Console59.Type("ProcessUtil.Show");

            Assert.Contains("ExecutableName", output);
            Assert.Contains(ProcessUtil.ExecutableName, output);
            Assert.True(output.IndexOf("BuildType", StringComparison.Ordinal) < output.IndexOf("ExecutableName", StringComparison.Ordinal));
        }

        [Fact]
        public void Write_SavesTheSettingsToTheGivenFile()
        {
            var path = Path.Combine(Path.GetTempPath(), "059-settings-" + Guid.NewGuid().ToString("N") + ".cfg");

            var output = Console59.Type("ProcessUtil.Write \"" + path + "\"");

            Assert.Contains("Successfully wrote global settings to file at " + path, output);
            Assert.Contains("PretendOnAConsole", File.ReadAllText(path));
            File.Delete(path);
        }
    }

    [Collection("Console")]
    public class ProfilingCommandsTests
    {
        static ProfilingCommandsTests()
        {
            ProfilingInit.AddCommands();
        }

        [Fact]
        public void CounterCommands_ListAndShowTheRegisteredCounters()
        {
            var counter = new WindowConverter("t059counter", 2);
            counter[0] = 3;

            var output = Console59.Type("PROFiling.ListC", "PROFiling.ShowAllC", "PROFiling.ShowSW nosuchwatch");

            Assert.Contains(Environment.NewLine + "t059counter" + Environment.NewLine, output);
            Assert.Contains("t059counter: 3 0", output);
            Assert.Contains("Could not find stopwatch.", output);
            GC.KeepAlive(counter);
        }
    }

    public class TimingTests
    {
        [Fact]
        public void UsingStopwatches_PoolTheirDurationsByIdentifier()
        {
            using (var diagnostics = new UsingStopWatchDiagnostics(0))
            {
                var warnings = 0;
                for (int i = 0; i < 3; i++)
                    using (diagnostics.CreateUsingStopwatch("work", null, 0, () => warnings++))
                        Thread.Sleep(20);
                using (var other = diagnostics.CreateUsingStopwatch("other", null))
                {
                }

                var data = new UsingStopwatch.UsingStopwatchData(0);
                using (new UsingStopwatch("single", data, null, int.MaxValue))
                    Thread.Sleep(20);

                Assert.Equal(3, warnings);
                Assert.Equal(1, data.NumSamples);
                Assert.True(data.Min >= 19);
            }
        }

        [Fact]
        public void UsingStopwatchData_BucketsSamplesByRoundedDuration()
        {
            var data = new UsingStopwatch.UsingStopwatchData(1);
            data.AddSample(2.04);
            data.AddSample(1.96);
            data.AddSample(4.0);

            Assert.Equal(3, data.NumSamples);
            Assert.Equal(2.0, data.Min);
            Assert.Equal(4.0, data.Max);
            Assert.Equal(8.0 / 3, data.Average.Value, 6);
            Assert.Equal("2.0ms had 2 entries." + Environment.NewLine + "4.0ms had 1 entries." + Environment.NewLine, data.ToDetailedTimingString());

            data.Clear();
            Assert.Equal("No profiling information yet", data.ToAvgMinMaxAndCountString());
        }

        [Fact]
        public void MinMaxTickTiming_KeepsTheExtremesUntilReset()
        {
            var timing = new MinMaxTickTiming();
            Assert.Equal("No data.", timing.ToString());
            timing.SetMinMax(7);
            timing.SetMinMax(3);
            timing.SetMinMax(11);
            var text = timing.ToString();
            Assert.Contains("3", text);
            Assert.Contains("11", text);
            timing.Reset();
            Assert.Equal("No data.", timing.ToString());
        }
    }

    [Collection("Console")]
    public class ExportReportTests
    {
        [Fact]
        public void DumpInfo_RunsTheRegisteredActionsInOrderBetweenHeaders()
        {
            var report = Singleton<ExportReport>.Instance;
            report.RegisterInfoAction("First section", () => Console.WriteLine("first info"));
            report.RegisterInfoAction("Second section", () => Console.WriteLine("second info"));
            var waited = false;
            report.RegisterWaitForOutputAction(() => waited = true);

            var output = Console59.Type("ExportReport.DumpInfo");

            Assert.True(waited);
            var start = output.IndexOf(" EXPORT REPORT INFO DUMP ", StringComparison.Ordinal);
            var first = output.IndexOf("first info", StringComparison.Ordinal);
            var second = output.IndexOf("second info", StringComparison.Ordinal);
            var end = output.IndexOf(" EXPORT REPORT INFO DUMP COMPLETE ", StringComparison.Ordinal);
            Assert.True(start >= 0 && start < first && first < second && second < end);
            Assert.Contains(new string('#', 37) + " First section " + new string('#', 38), output);
        }

        [Fact]
        public void DumpInfo_WithANameAsLongAsTheHeader_ShowsTheNameAsTheHeader()
        {
            var name = new string('N', 90);
            Singleton<ExportReport>.Instance.RegisterInfoAction(name, () => Console.WriteLine("long name info"));

            var output = Console59.Type("ExportReport.DumpInfo");

            Assert.Contains(name + Environment.NewLine + "long name info", output);
            Assert.Contains(" EXPORT REPORT INFO DUMP COMPLETE ", output);
        }
    }

    [Collection("Console")]
    public class ThreadTestTests
    {
        [Fact]
        public void RunTimesCommand_ReportsLatencyPerThreadPriorityOnceStarted()
        {
            var test = new ThreadTest(0, false);
            var before = Console59.Type("Threadtest.RUntimes");
            Assert.Contains("Event wait threads not running", before);

            Console59.Type("Threadtest.Start");
            Thread.Sleep(1500);
            var after = Console59.Type("Threadtest.RUntimes");
            Console59.Type("Threadtest.STop");

            Assert.Contains("Event wait 1ms test data:", after);
            Assert.Contains("Normal", after);
        }
    }

    public class DispatcherProfilerTests
    {
        private static void OnDispatcherThread(Action<Dispatcher> action)
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try { action(Dispatcher.CurrentDispatcher); }
                catch (Exception e) { failure = e; }
            });
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromSeconds(20)));
            if (failure != null)
                throw new Exception("failed on the dispatcher thread", failure);
        }

        // Start and Stop attach to the dispatcher's hooks, which Mono's WindowsBase does not
        // fully provide; the rest of the profiler's bookkeeping runs here.
        [Fact]
        public void AProfilerIsFoundFromItsDispatcherThreadUntilDisposed()
        {
            OnDispatcherThread(dispatcher =>
            {
                using (var profiler = new DispatcherProfiler(dispatcher, 50))
                {
                    Assert.Same(profiler, DispatcherProfiler.Current);
                    Assert.Equal(50u, profiler.SamplingPeriodMilliseconds);
                    Assert.False(profiler.HasEverRun);
                    Assert.Null(profiler.RunDuration);
                    var created = profiler.LastResetTime;
                    Thread.Sleep(20);

                    profiler.Reset();

                    Assert.True(profiler.LastResetTime > created);
                    Assert.False(profiler.HasRunSinceReset);
                    Assert.False(profiler.Stop());
                }
                Assert.Null(DispatcherProfiler.Current);
            });
        }

        [Fact]
        public void DispatcherCallOut_WithoutADispatcherCallOnTheStack_IsNull()
        {
            Assert.Null(DispatcherCallOut.GetCurrent());
        }

        [Fact]
        public void ASecondProfilerForTheSameDispatcher_IsRefused()
        {
            OnDispatcherThread(dispatcher =>
            {
                using (new DispatcherProfiler(dispatcher))
                    Assert.Throws<ArgumentException>(() => new DispatcherProfiler(dispatcher));
                using (new DispatcherProfiler(dispatcher))
                {
                }
            });
        }
    }

    public class DispatcherLatencyTestTests
    {
        // The per-priority statistics of the dispatcher latency test, fed tick times directly
        // (its dispatcher timers do not tick under Mono).
        [Fact]
        public void BeforeAHundredGaps_TheRollingAverageIsTheAverageOfTheGapsHeld()
        {
            var statsType = typeof(DispatcherProfiler).Assembly.GetType("PRIRORA.Diagnostics.DispatcherLatencyTest+LatencyStats", true);
            var stats = System.Activator.CreateInstance(statsType, true);
            var addSample = statsType.GetMethod("AddSample");
            var tick = System.Diagnostics.Stopwatch.Frequency / 100;
            for (long i = 1; i <= 11; i++)
                addSample.Invoke(stats, new object[] { i * tick });

            var text = stats.ToString();
            var lifetime = text.Substring(text.IndexOf("Lifetime average:", StringComparison.Ordinal) + "Lifetime average:".Length).Split(' ')[0];
            var rolling = text.Substring(text.IndexOf("Rolling average:", StringComparison.Ordinal) + "Rolling average:".Length).Trim();

            Assert.Equal(lifetime, rolling);
        }

        [Fact]
        public void WithNoGapRecorded_MinAndMaxShowZero()
        {
            var statsType = typeof(DispatcherProfiler).Assembly.GetType("PRIRORA.Diagnostics.DispatcherLatencyTest+LatencyStats", true);
            var stats = System.Activator.CreateInstance(statsType, true);
            statsType.GetMethod("AddSample").Invoke(stats, new object[] { System.Diagnostics.Stopwatch.Frequency });

            var text = stats.ToString();

            Assert.StartsWith("Min:0  Max:0  ", text);
        }
    }

    [Collection("Console")]
    public class DispatcherProfilingCommandsTests
    {
        static DispatcherProfilingCommandsTests()
        {
            var thread = new Thread(() =>
            {
                using (var profiler = new DispatcherProfiler(Dispatcher.CurrentDispatcher))
                    PRIRORA.Diagnostics.DispatcherWork.Commands.DispatcherProfilingCommands.Build(profiler);
            });
            thread.Start();
            thread.Join();
        }

        [Fact]
        public void TheDispatcherLevel_ReportsAndResetsItsProfiler()
        {
            var output = Console59.Type("DISPatcher.STatus", "DISPatcher.Reset", "DISPatcher.AUTOreset sometimes");

            Assert.Contains("Dispatcher profiling has never run.", output);
            Assert.Contains("Reset Dispatcher profiling.", output);
            Assert.Contains("Invalid mode \"sometimes\"", output);
        }

        [Fact]
        public void AnAutoResetDurationOfZero_IsRefusedAndTheDurationKept()
        {
            var output = Console59.Type("DISPatcher.AUTOreset -d 45", "DISPatcher.AUTOreset -d 0", "DISPatcher.AUTOreset");

            Assert.Contains("Invalid duration; must be greater than or equal to 1s.", output);
            Assert.DoesNotContain("exception", output);
            Assert.DoesNotContain("Auto-reset duration is 00:00:00.", output);
            var last = output.Substring(output.LastIndexOf("Auto-reset duration is", StringComparison.Ordinal));
            Assert.StartsWith("Auto-reset duration is 00:00:45.", last);
        }

        [Fact]
        public void AModeAndADurationInOneCommand_AreBothTaken()
        {
            var output = Console59.Type("DISPatcher.AUTOreset -d 45", "DISPatcher.AUTOreset off -d 60");

            var last = output.Substring(output.LastIndexOf("Auto-reset duration is", StringComparison.Ordinal));
            Assert.StartsWith("Auto-reset duration is 00:01:00.", last);
        }
    }
}
