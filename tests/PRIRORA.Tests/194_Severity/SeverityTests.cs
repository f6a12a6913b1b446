using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.TermMan;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.Severity
{
    /// <summary>
    /// Sets Severity up as the program does: the log directories first, then the console wrapped in a
    /// MultiWriter (here writing to a string instead of the screen), which also writes the log file.
    /// </summary>
    public sealed class SeveritySetup : IDisposable
    {
        public readonly string BaseDir;
        public readonly string CurrentDir;
        public readonly StringWriter Screen = new StringWriter();
        public readonly MultiWriter ConsoleWriter;
        public readonly SeverityTraceSource Early;

        public SeveritySetup()
        {
            BaseDir = Path.Combine(Path.GetTempPath(), "SeverityTests_" + Guid.NewGuid().ToString("N"));
            CurrentDir = Path.Combine(BaseDir, "CurrentRun");

            Early = new SeverityTraceSource("Tests.Early", SourceLevels.Information);
            Early.TraceEvent(TraceEventType.Information, 0, "traced before the log exists");

            Singleton<SeveritySetter>.Instance.EarlyInit(BaseDir, CurrentDir, "_Tests");
            ConsoleWriter = new MultiWriter("Severity tests console", Screen);
            TextWriter oldOut = Console.Out;
            Console.SetOut(ConsoleWriter);
            try
            {
                Singleton<SeveritySetter>.Instance.LateInit(ConsoleWriter);
            }
            finally
            {
                Console.SetOut(oldOut);
            }
        }

        /// <summary>
        /// Everything the log files of this run hold so far.
        /// </summary>
        public string Log()
        {
            ConsoleWriter.WaitForOutputToBeWritten(2000);
            return string.Concat(Directory.GetFiles(CurrentDir, "*.log").OrderBy(f => f).Select(Read));
        }

        public static string Read(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Waits a little for the console writer's thread to pass the text on.
        /// </summary>
        public bool LogSoonContains(string text)
        {
            for (int i = 0; i < 50; i++)
            {
                if (Log().Contains(text)) return true;
                Thread.Sleep(20);
            }
            return false;
        }

        public static string Type(params string[] lines)
        {
            TextWriter oldOut = Console.Out;
            TextReader oldIn = Console.In;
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

        public void Dispose()
        {
        }
    }

    [Collection("Console")]
    public class SeverityTests : IClassFixture<SeveritySetup>
    {
        private readonly SeveritySetup setup;

        public SeverityTests(SeveritySetup setup)
        {
            this.setup = setup;
        }

        [Fact]
        public void ATracedEventReachesTheConsoleAndTheLogFileAsOneTimestampedLine()
        {
            var trace = new SeverityTraceSource("Tests.Job", SourceLevels.Information);

            trace.TraceEvent(TraceEventType.Warning, 0, "disk nearly full");
            trace.TraceEvent(TraceEventType.Error, 7, "disk {0}", "full");

            Assert.True(setup.LogSoonContains("| Tests.Job | 7 | disk full"));
            string log = setup.Log();
            Assert.Matches(new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d \| Warning \| Tests\.Job \| disk nearly full\r?$", RegexOptions.Multiline), log);
            Assert.Contains("| Error | Tests.Job | 7 | disk full", setup.Screen.ToString());
        }

        [Fact]
        public void EventsTracedBeforeTheLogExistsAreKeptUntilTheEarlyTraceIsWritten()
        {
            Singleton<SeveritySetter>.Instance.PrintPartition();

            Assert.True(setup.LogSoonContains("| Information | Tests.Early | traced before the log exists"));
        }

        [Fact]
        public void TheUserActionTraceRecordsInformation()
        {
            SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "pressed MUTE");

            Assert.True(setup.LogSoonContains("| Information | UserAction | pressed MUTE"));
        }

        [Fact]
        public void ATraceCommandRaisesTheLevelOfASource()
        {
            var trace = new SeverityTraceSource("Tests.Level");
            trace.TraceInformation("held back");

            string output = SeveritySetup.Type("TRACE.SET tests.level INF f");
            trace.TraceInformation("let through");

            Assert.Contains("Set Tests.Level to Information", output);
            Assert.True(setup.LogSoonContains("| Tests.Level | let through"));
            Assert.DoesNotContain("held back", setup.Log());
        }

        [Fact]
        public void BeginAndEndAreLoggedWhateverTheLevel()
        {
            var trace = new SeverityTraceSource("Tests.Program", SourceLevels.Off);

            trace.Begin();
            trace.End();

            Assert.True(setup.LogSoonContains("| Stop | Tests.Program | End"));
            Assert.Contains("| Start | Tests.Program | Begin", setup.Log());
        }

        [Fact]
        public void BeginNewStartsAContinuationLogThatNamesTheOldOne()
        {
            var trace = new SeverityTraceSource("Tests.Rollover");

            SeveritySetup.Type("TRACE.BEGinnew");
            trace.TraceEvent(TraceEventType.Warning, 0, "after the roll-over");

            string cont = Directory.GetFiles(setup.CurrentDir, "*_Cont.log").Single();
            for (int i = 0; i < 50 && !SeveritySetup.Read(cont).Contains("after the roll-over"); i++) Thread.Sleep(20);
            string text = SeveritySetup.Read(cont);
            Assert.Contains("Transferred logging from file '", text);
            Assert.Contains("| Tests.Rollover | after the roll-over", text);
        }

        [Fact]
        public void SetNameSetsEveryTraceContainingTheTextAndSaysSoWhenNoneDoes()
        {
            var first = new SeverityTraceSource("Tests.Name.First");
            var second = new SeverityTraceSource("Tests.Name.Second");

            string output = SeveritySetup.Type("TRACE.SETName TESTS.NAME VER", "TRACE.SETName nosuchtrace ERR");

            Assert.Equal(SourceLevels.Verbose, first.Switch.Level);
            Assert.Equal(SourceLevels.Verbose, second.Switch.Level);
            Assert.Contains("No matching traces found", output);
        }

        [Fact]
        public void AnUnknownLevelOrTraceIsRefusedAndNothingChanges()
        {
            var trace = new SeverityTraceSource("Tests.Refused");

            string output = SeveritySetup.Type("TRACE.SET Tests.Refused LOUD", "TRACE.SET Tests.Missing INF");

            Assert.Contains("Unrecognised trace level.", output);
            Assert.Contains("VERbose", output);
            Assert.Contains("Trace not found", output);
            Assert.Equal(SourceLevels.Warning, trace.Switch.Level);
        }

        [Fact]
        public void TheConsoleLevelHoldsBackLowerEventsOfEverySource()
        {
            var trace = new SeverityTraceSource("Tests.ConsoleLevel", SourceLevels.All);
            try
            {
                string output = SeveritySetup.Type("TRACE.SETCon ERR", "TRACE.SHowCon");
                trace.TraceEvent(TraceEventType.Warning, 0, "warning below the console level");
                trace.TraceEvent(TraceEventType.Error, 0, "error at the console level");

                Assert.Contains("Console trace listener Level Error", output);
                Assert.True(setup.LogSoonContains("error at the console level"));
                Assert.DoesNotContain("warning below the console level", setup.Log());
            }
            finally
            {
                SeveritySetup.Type("TRACE.SETCon ALL");
            }
        }

        [Fact]
        public void UnlistenTakesATraceOffTheConsoleAndListenPutsItBack()
        {
            var trace = new SeverityTraceSource("Tests.Listen");

            string output = SeveritySetup.Type("TRACE.UNListen tests.listen", "TRACE.SHow tests.listen");
            trace.TraceEvent(TraceEventType.Error, 0, "while off the console");
            SeveritySetup.Type("TRACE.Listen tests.listen");
            trace.TraceEvent(TraceEventType.Error, 0, "back on the console");

            Assert.Contains("Removed console trace listener from Tests.Listen", output);
            Assert.Matches(@"Tests\.Listen Level Warning \r?\n", output);
            Assert.True(setup.LogSoonContains("back on the console"));
            Assert.DoesNotContain("while off the console", setup.Log());
        }

        [Fact]
        public void ASourceIsRegisteredOnceByNameAndRemovingItTakesItsListeners()
        {
            var first = new SeverityTraceSource("Tests.Twice");
            var second = new SeverityTraceSource("Tests.Twice", false);

            Assert.False(Singleton<SeveritySetter>.Instance.Add(second));
            Assert.True(Singleton<SeveritySetter>.Instance.Remove(first));
            Assert.Equal(0, first.Listeners.Count);
            Assert.Throws<PriroraAssert.PriroraAssertionFailureException>(() => Singleton<SeveritySetter>.Instance.Add(null));
        }

        [Fact]
        public void AMessageWithBracesIsWrittenAsItStandsWhenThereAreNoArguments()
        {
            var trace = new SeverityTraceSource("Tests.Braces");

            trace.TraceEvent(TraceEventType.Warning, 0, "value {not a placeholder}", null);

            Assert.True(setup.LogSoonContains("| Tests.Braces | value {not a placeholder}"));
        }

        [Fact]
        public void ALogFileThatAlreadyExistsIsWrittenAfterItsOldLines()
        {
            string path = Path.Combine(Path.GetTempPath(), "SeverityTests_existing_" + Guid.NewGuid().ToString("N") + ".log");
            try
            {
                File.WriteAllText(path, "an earlier line that is longer than the new one\n");

                var listener = new VectorEditor(path);
                listener.WriteLine("new line");
                listener.Close();

                Assert.Equal("an earlier line that is longer than the new one\nnew line" + Environment.NewLine, SeveritySetup.Read(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void BeginNewBeforeTheLogIsSetUpOpensNoFile()
        {
            string oldName = SeveritySetter.LogName;
            string name = "NotStarted" + Guid.NewGuid().ToString("N");
            var notStarted = new SeveritySetter();
            try
            {
                SeveritySetter.LogName = name;

                notStarted.ResetLog();

                Assert.Empty(Directory.GetFiles(setup.CurrentDir, name + "*"));
            }
            finally
            {
                SeveritySetter.LogName = oldName;
            }
        }

        [Fact]
        public void LogTimesKeepTheirColonsWhateverTheCultureSeparator()
        {
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.DateTimeFormat.TimeSeparator = ".";
            try
            {
                Thread.CurrentThread.CurrentCulture = culture;

                Assert.Equal("2024-03-05 14:07:09", LogTimeFormatter.Format(new DateTime(2024, 3, 5, 14, 7, 9)));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = old;
            }
        }
    }
    public class ThrottledTraceTests
    {
        private static int Count(StringWriter written, string text)
        {
            return written.ToString().Split('\n').Count(line => line.Contains(text));
        }

        [Fact]
        public void RepeatedEventsOfAnIdGetThroughLessAndLessOften()
        {
            var written = new StringWriter();
            var trace = new SampledSeverityTraceSource("Tests.Throttled", SourceLevels.All, false);
            trace.Listeners.Add(new TextWriterTraceListener(written));

            for (int i = 1; i <= 25; i++) trace.GenerateDockingPane(TraceEventType.Warning, 0, "repeat " + i);
            trace.GenerateDockingPane(TraceEventType.Warning, 3, "an id of its own");

            Assert.Equal(11, Count(written, ": repeat "));
            Assert.Equal(1, Count(written, ": repeat 20"));
            Assert.Equal(1, Count(written, "an id of its own"));
        }

        [Fact]
        public void ALimitedIdStopsAtItsLimitUntilItIsReset()
        {
            var written = new StringWriter();
            var trace = new SampledSeverityTraceSource("Tests.Limited", SourceLevels.All, false);
            trace.Listeners.Add(new TextWriterTraceListener(written));
            trace.QuoteReference(5, new SampledSeverityTraceSource.ConstantSampling(2));

            for (int i = 0; i < 3; i++) trace.GenerateDockingPane(TraceEventType.Error, 5, "limited");
            trace.UncheckMethod(5);
            trace.GenerateDockingPane(TraceEventType.Error, 5, "limited");

            Assert.Equal(3, Count(written, ": limited"));
        }
    }
}
