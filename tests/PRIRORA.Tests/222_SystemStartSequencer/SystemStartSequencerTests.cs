using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SystemStartSequencerPelberiaLib;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.UtilsLib;
using SystemStartSequencer;
using Xunit;

namespace PRIRORA.Tests.SystemStartSequencer
{
    /// <summary>
    /// The sequencer started once for the run, as its program starts it: the XML configuration read
    /// from next to the executable, then the start sequencer (its service host and the apps of the
    /// configuration). It stays started: a stop waits for the apps' close progress.
    /// </summary>
    internal static class Started
    {
        public static readonly List<int> StartProgress = new List<int>();

        private static readonly Lazy<StreamFactory> service = new Lazy<StreamFactory>(Start);

        /// <summary>The sequencer's service, which the apps' clients call.</summary>
        public static StreamFactory Service => service.Value;

        public static readonly string AppPath = Path.Combine(Path.GetTempPath(), "T222App.exe");

        private static StreamFactory Start()
        {
            // The client library (223) is loaded in this process too, and its terminal level has the
            // sequencer's name, StartSequencer: the first registered is kept. The client's goes first,
            // as its tests expect; the sequencer's service commands join that level.
            Assert.NotNull(PRIRORA.SystemStartSequencerClientLib.SystemStartSequencerClient.Instance);

            string configFile = ProcessUtil.ExecutableRelativePathToAbsolute("SSSConfig.xml");
            string shipped = File.Exists(configFile) ? File.ReadAllText(configFile) : null;
            File.WriteAllText(configFile,
                "<config><applications>" +
                "<application id=\"T222.Recorder\" path=\"" + AppPath + "\" autostart=\"false\" progress=\"true\" />" +
                "<application id=\"T222.Meters\" path=\"" + AppPath + "\" args=\"-m\" autostart=\"false\" progress=\"true\" restartoncritical=\"true\" />" +
                "<application id=\"T222.OnlyOnMain\" path=\"" + AppPath + "\" onlyranks=\"Main\" />" +
                "<application id=\"T222.NoPath\" />" +
                "</applications><args><arg ProductHardwarePlatform=\"PC\" /></args></config>");
            try
            {
                Singleton<DriveStream>.Instance.ConnectLine();
            }
            finally
            {
                if (shipped != null)
                {
                    File.WriteAllText(configFile, shipped);
                }
                else
                {
                    File.Delete(configFile);
                }
            }

            EditorResolver.UnregisterFunction.CheckDirectory(percent => { lock (StartProgress) StartProgress.Add(percent); });
            return (StreamFactory)typeof(EditorResolver).GetField("lastManager", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(EditorResolver.UnregisterFunction);
        }

        public static bool WaitFor(Func<bool> condition)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                if (stopwatch.Elapsed > TimeSpan.FromSeconds(15))
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>Types command lines into the process-wide interpreter and returns what it printed.</summary>
        public static string Type(params string[] lines)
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

    /// <summary>
    /// A sequencer service of its own, on no host, for the rules that change its state for good
    /// (stopping). The started sequencer is made first, so that the console commands stay its own.
    /// </summary>
    internal sealed class OwnSequencer : ActivityResolver
    {
        public OwnSequencer(PRIRORA.SystemStartSequencerPelberiaLib.SystemStartSequencerPelberia peers) : base(peers, null)
        {
        }

        public static OwnSequencer WithApps(PRIRORA.SystemStartSequencerPelberiaLib.SystemStartSequencerPelberia peers, params string[] includedApps)
        {
            Assert.NotNull(Started.Service);
            var sequencer = new OwnSequencer(peers);
            foreach (string app in includedApps)
            {
                sequencer.PrintCommand(app).IncludeInProgress = true;
            }
            return sequencer;
        }
    }

    /// <summary>An app's callback channel that records the overall start progress it is sent.</summary>
    internal sealed class ProgressCallback : ISystemStartSequencerCallback
    {
        public readonly List<int> Totals = new List<int>();
        public void Reply(string appName) { }
        public void Close() { }
        public void PrintStacktraceToLogfile() { }
        public void BeginClose() { }
        public void ForceGarbageCollection() { }
        public void TotalStartupProgress(int progressPercent) { lock (Totals) Totals.Add(progressPercent); }
        public void InformLocalEndpoints(List<string> localEndpoints) { }
        public void DetailedProgress(DetailedProgressEventArgs detailedProgressEventArgs) { }
        public void BringToFront() { }
        public void ResetWindowAttributes() { }
    }

    [Collection("Console")]
    public class SystemStartSequencerTests
    {
        [Fact]
        public void TheStartSequenceRegistersTheConfiguredAppsAndAveragesTheirStartProgress()
        {
            StreamFactory service = Started.Service;

            string metrics = Started.Type("StartSequencer.SystemStartSequencer.Metrics");
            Assert.Contains("Id T222.Recorder", metrics);
            Assert.Contains("Id T222.Meters", metrics);
            Assert.DoesNotContain("T222.OnlyOnMain", metrics);
            Assert.DoesNotContain("T222.NoPath", metrics);

            service.StartProgress("T222.Recorder", true, 100);
            Assert.True(Started.WaitFor(() => { lock (Started.StartProgress) return Started.StartProgress.Contains(50); }));
            service.StartProgress("T222.Meters", false, 100);
            Assert.True(Started.WaitFor(() => { lock (Started.StartProgress) return Started.StartProgress.Contains(100); }));
        }

        [Fact]
        public void TheServiceCommandsShowWhatTheAppsReported()
        {
            StreamFactory service = Started.Service;
            service.Ping("T222.Pinging", false);
            service.InformLocalInformationEndpoint("T222.Pinging", "net.tcp://127.0.0.1:1/T222");

            string shown = Started.Type("StartSequencer.SystemStartSequencer.Metrics", "StartSequencer.SystemStartSequencer.Callbacks");

            Assert.Contains("Id T222.Pinging", shown);
            Assert.Contains("Process Bitness x86", shown);
            Assert.Contains("Local Information Endpoint net.tcp://127.0.0.1:1/T222", shown);
            Assert.Contains("Callbacks available for the following App ID's:", shown);
        }

        [Fact]
        public void WhileStopping_CloseProgressIsAveragedWithoutRegressing_AndStartProgressIsDropped()
        {
            var sequencer = OwnSequencer.WithApps(null, "A", "B");
            sequencer.PrintCommand("Excluded");
            var overall = new List<int>();
            var everyReport = new List<int>();
            sequencer.MacroTable += percent => { lock (overall) overall.Add(percent); };
            sequencer.parentGenerator += percent => { lock (everyReport) everyReport.Add(percent); };
            var started = new List<int>();
            sequencer.ContextTable += percent => { lock (started) started.Add(percent); };

            sequencer.FreeStream();
            sequencer.CloseProgress("A", true, 100);
            sequencer.CloseProgress("A", true, 40);
            sequencer.CloseProgress("Excluded", true, 100);
            sequencer.CloseProgress("B", true, 100);
            sequencer.StartProgress("B", true, 30);

            Assert.True(Started.WaitFor(() => { lock (overall) return overall.Count == 3; }));
            Assert.Equal(new[] { 50, 50, 100 }, overall);
            Assert.True(Started.WaitFor(() => { lock (everyReport) return everyReport.Count == 4; }));
            Assert.Equal(100, sequencer.Reduce("A"));
            ((System.Threading.Tasks.Task)typeof(ActivityResolver).GetField("currentUserData", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(sequencer)).Wait();
            Assert.Empty(started);
            Assert.Equal(0, ((BookmarkManager)sequencer.PrintCommand("B")).PercentStarted);
        }

        [Fact]
        public void StartProgressFromAnExcludedAppWhileNoneIsIncluded_StillSendsTheOverallProgressToTheApps()
        {
            var sequencer = OwnSequencer.WithApps(null);
            sequencer.PrintCommand("Excluded");
            var callback = new ProgressCallback();
            ((Dictionary<string, ISystemStartSequencerCallback>)typeof(ActivityResolver).GetField("logSet", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(sequencer)).Add("Excluded", callback);

            sequencer.StartProgress("Excluded", true, 40);
            ((System.Threading.Tasks.Task)typeof(ActivityResolver).GetField("currentUserData", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(sequencer)).Wait();

            Assert.Equal(new[] { 0 }, callback.Totals);
        }

        [Fact]
        public void AnAppWithANonNumericStartDelayStartsWithNoDelay_AndTheAppsAfterItAreStillRead()
        {
            Assert.NotNull(Started.Service);
            XElement applications = Singleton<DriveStream>.Instance.ApplicationXElements.First().Parent;
            applications.Add(
                new XElement("application", new XAttribute("id", "T222.SoonDelay"), new XAttribute("path", Started.AppPath),
                    new XAttribute("startdelay", "soon"), new XAttribute("autostart", "false"), new XAttribute("progress", "false")),
                new XElement("application", new XAttribute("id", "T222.AfterSoonDelay"), new XAttribute("path", Started.AppPath),
                    new XAttribute("autostart", "false"), new XAttribute("progress", "false")));

            EditorResolver.UnregisterFunction.FindContext(null);

            var apps = (Dictionary<string, ActionDictionary>)typeof(EditorResolver).GetField("urlList", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(EditorResolver.UnregisterFunction);
            Assert.Equal(0, apps["T222.SoonDelay"].UpdateBitmap);
            Assert.True(apps.ContainsKey("T222.AfterSoonDelay"));
        }

        [Fact]
        public void AnOutOfMemoryErrorAsksTheOtherAppsToCollectGarbage_AndRequestsForUnknownAppsAddNone()
        {
            var sequencer = OwnSequencer.WithApps(null, "Faulting", "Other");

            sequencer.FlagError("Faulting", "System.OutOfMemoryException: out of memory");
            sequencer.RequestRestart("Unknown", "test");
            sequencer.RequestRestart("Other", "test");

            Assert.True(Started.WaitFor(() => sequencer.PrintCommand("Other").GarbageCollectionRequested));
            Assert.True(sequencer.PrintCommand("Other").RestartRequested);
            Assert.True(sequencer.PrintCommand("Faulting").Faulted);
            Assert.False(sequencer.PrintCommand("Faulting").GarbageCollectionRequested);
            Assert.Equal(0, sequencer.Reduce("Unknown"));
        }

        [Fact]
        public void AnAppProcessIsStartedWithItsArguments_AndRestartedWithTheRestartFlag()
        {
            string output = Path.Combine(Path.GetTempPath(), "t222run" + Guid.NewGuid().ToString("N"));
            var app = new BookmarkManager("T222.Shell");
            var process = new global::SystemStartSequencer.ControlInfo("/bin/sh", "-c 'echo \"$0\" >> " + output + "'", false, app);
            int stops = 0;
            process.idEnabled += (s, e) => Interlocked.Increment(ref stops);
            try
            {
                process.PrintCommand();
                Assert.True(Started.WaitFor(() => File.Exists(output) && File.ReadAllText(output).Contains("sh")));

                process.FreeClient();
                Assert.True(Started.WaitFor(() => File.ReadAllText(output).Contains("-R")));
                Assert.True(app.Restarted);
                Assert.Equal(1, stops);
            }
            finally
            {
                process.Dispose();
                File.Delete(output);
            }
        }

        [Fact]
        public void AnAppWhoseExecutableIsMissingIsNotReportedRunning_AndCanBeStopped()
        {
            string missing = Path.Combine(Path.GetTempPath(), "t222missing" + Guid.NewGuid().ToString("N") + ".exe");
            var process = new global::SystemStartSequencer.ControlInfo(missing, "", false, new BookmarkManager("T222.Missing"));

            process.PrintCommand();

            Assert.False(process.SelectServer);
            process.Dispose();
        }

        [Fact]
        public void AnArgumentIsAddedAndRemovedWhole_BesideALongerArgumentItPrefixes()
        {
            var process = new global::SystemStartSequencer.ControlInfo("/bin/true", "-x -ab", false, new BookmarkManager("T222.Args"));
            var oldOut = Console.Out;
            var added = new StringWriter();
            var removed = new StringWriter();
            try
            {
                process.PublishActivity("-a");
                Console.SetOut(added);
                process.RebuildTextFile("");
                process.ExitControl("-a");
                Console.SetOut(removed);
                process.RebuildTextFile("");
            }
            finally
            {
                Console.SetOut(oldOut);
            }

            Assert.Contains("Arguments \"-x -ab -a\"", added.ToString());
            Assert.Contains("Arguments \"-x -ab\"", removed.ToString());
        }

        [Fact]
        public void ARestartedMonitorEndsTheLoopOfTheThreadItReplaced()
        {
            var app = new BookmarkManager("T222.Replaced") { Suspended = true };
            var monitor = new ActionDictionary(Started.AppPath, "", null, false, app, null, false) { UpdateBitmap = 5 };
            FieldInfo monitorThread = typeof(ConfigTree).GetField("monitorThread", BindingFlags.NonPublic | BindingFlags.Instance);
            try
            {
                monitor.PrintCommand();
                var replaced = (Thread)monitorThread.GetValue(monitor);

                // The first thread still sleeps its start delay, so the restart's one-second wait for it runs out.
                monitor.PrintCommand();

                Assert.True(Started.WaitFor(() => !replaced.IsAlive));
                Assert.True(monitor.Monitoring);
            }
            finally
            {
                monitor.IncreaseFunction();
            }
        }
    }

    [Collection("HostNetwork")]
    public class SystemStartSequencerPeerTests
    {
        [Fact]
        public void AFullStackDumpRequestReachesThePeerSequencersAddedByTheApps()
        {
            var served = Singleton<PRIRORA.SystemStartSequencerPelberiaLib.SystemStartSequencerPelberia>.Instance;
            served.InitService();
            var received = new ManualResetEventSlim();
            EventHandler handler = (s, e) => received.Set();
            served.Delegate.StackDumpRequested += handler;
            try
            {
                var sequencer = OwnSequencer.WithApps(new PRIRORA.SystemStartSequencerPelberiaLib.SystemStartSequencerPelberia());
                sequencer.AddConnectedRemoteClient(PRIRORA.NetworkUtils.HostNetworkInfo.Instance.GetMainOrLoopbackIpAddress(), 1);

                // The peer is added on a task of its own: the request is repeated until it is there.
                for (int attempt = 0; attempt < 50 && !received.IsSet; attempt++)
                {
                    sequencer.RequestCompleteStackDump();
                    received.Wait(200);
                }

                Assert.True(received.IsSet);
            }
            finally
            {
                served.Delegate.StackDumpRequested -= handler;
            }
        }
    }
}
