using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.SystemStartSequencerClientLib
{
    /// <summary>
    /// The client of the test process. Its callback handler is what WCF hands the System Start
    /// Sequencer's requests to, so the tests call it as the supervisor would.
    /// </summary>
    internal static class Sss
    {
        public static SystemStartSequencerClient Client => SystemStartSequencerClient.Instance;

        public static ISystemStartSequencerCallback Callback =>
            (ISystemStartSequencerCallback)typeof(SystemStartSequencerClient)
                .GetField("m_CallbackHandler", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(Client);

        public static bool WaitFor(Func<bool> condition)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                if (stopwatch.Elapsed > TimeSpan.FromSeconds(10))
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>Runs the action with the console's output read into the returned writer.</summary>
        public static string CaptureConsole(Action action, Func<string, bool> until)
        {
            var oldOut = Console.Out;
            var output = new StringWriter();
            // The dump thread may still be writing while the text is read (no lock is taken, as the
            // dump may suspend threads): a read that meets a write is tried again.
            Func<string> read = () => { while (true) { try { return output.ToString(); } catch (ArgumentOutOfRangeException) { } } };
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                action();
                WaitFor(() => until(read()));
            }
            finally
            {
                Console.SetOut(oldOut);
            }
            return read();
        }
    }

    [Collection("Console")]
    public class SystemStartSequencerClientTests
    {
        [Fact]
        public void AnAppNotStartedByTheSequencerSeesItsOwnStartProgress()
        {
            var seen = new List<int>();
            EventHandler<SystemStartSequencerClient.TotalStartProgressEventArgs> handler = (s, e) => { lock (seen) seen.Add(e.StartupPercent); };
            Sss.Client.TotalStartProgressChanged += handler;
            try
            {
                Assert.False(SystemStartSequencerClient.IsStartedUsingSss);

                SystemStartSequencerClient.SendStartProgressIfStartedBySss(40);

                Assert.Equal(new[] { 40 }, seen);
                Assert.Equal(40, Sss.Client.TotalStartupProgressPercent);
            }
            finally
            {
                Sss.Client.TotalStartProgressChanged -= handler;
            }
        }

        [Fact]
        public void TheSequencersTotalStartProgressReachesTheAppInTheOrderSent()
        {
            var seen = new List<int>();
            EventHandler<SystemStartSequencerClient.TotalStartProgressEventArgs> handler = (s, e) => { lock (seen) seen.Add(e.StartupPercent); };
            Sss.Client.TotalStartProgressChanged += handler;
            try
            {
                foreach (int percent in new[] { 10, 40, 70, 100 })
                {
                    Sss.Callback.TotalStartupProgress(percent);
                }

                Assert.True(Sss.WaitFor(() => { lock (seen) return seen.Count == 4; }));
                Assert.Equal(new[] { 10, 40, 70, 100 }, seen);
            }
            finally
            {
                Sss.Client.TotalStartProgressChanged -= handler;
            }
        }

        [Fact]
        public void TheSequencersDetailedProgressReachesTheApp()
        {
            DetailedProgressEventArgs received = null;
            EventHandler<DetailedProgressEventArgs> handler = (s, e) => received = e;
            Sss.Client.DetailedProgressReceived += handler;
            try
            {
                var sent = new DetailedProgressEventArgs(new Dictionary<string, Progress> { { "CLive.FrontPanel", new Progress(ProgressStatus.Running, 60) } });

                Sss.Callback.DetailedProgress(sent);

                Assert.True(Sss.WaitFor(() => received != null));
                Assert.Same(sent, received);
            }
            finally
            {
                Sss.Client.DetailedProgressReceived -= handler;
            }
        }

        [Fact]
        public void TheSequencersBringToFrontRequestReachesTheApp()
        {
            int requests = 0;
            EventHandler handler = (s, e) => Interlocked.Increment(ref requests);
            Sss.Client.BringToFrontRequestReceived += handler;
            try
            {
                Sss.Callback.BringToFront();

                Assert.True(Sss.WaitFor(() => requests == 1));
            }
            finally
            {
                Sss.Client.BringToFrontRequestReceived -= handler;
            }
        }

        [Fact]
        public void TheSequencersResetWindowAttributesRequestReachesTheApp()
        {
            int requests = 0;
            EventHandler handler = (s, e) => Interlocked.Increment(ref requests);
            Sss.Client.ResetWindowAttributesRequestReceived += handler;
            try
            {
                Sss.Callback.ResetWindowAttributes();

                Assert.True(Sss.WaitFor(() => requests == 1));
            }
            finally
            {
                Sss.Client.ResetWindowAttributesRequestReceived -= handler;
            }
        }

        [Fact]
        public void TheSequencersCloseRequestsRunTheAppsHandlersAndBeginCloseOnlyOnce()
        {
            int beginCloses = 0;
            int closes = 0;
            Sss.Client.Load("Test.SssClient", false, () => Interlocked.Increment(ref closes), () => Interlocked.Increment(ref beginCloses));
            try
            {
                Sss.Callback.BeginClose();
                Assert.True(Sss.WaitFor(() => beginCloses == 1));
                Sss.Callback.BeginClose();
                Sss.Callback.Close();

                Assert.True(Sss.WaitFor(() => closes == 1));
                Assert.Equal(1, beginCloses);
            }
            finally
            {
                Sss.Client.StopRunning();
            }
        }

        [Fact]
        public void TheSequencersStackDumpRequestPrintsTheRegisteredThreads()
        {
            using (var stop = new ManualResetEvent(false))
            {
                var worker = new Thread(() => stop.WaitOne()) { Name = "SssStackDumpTestWorker", IsBackground = true };
                ThreadManager.Add(worker);
                worker.Start();
                try
                {
                    string output = Sss.CaptureConsole(() => Sss.Callback.PrintStacktraceToLogfile(),
                                                       text => text.Contains("SssStackDumpTestWorker"));

                    Assert.Contains("\"SssStackDumpTestWorker\"", output);
                }
                finally
                {
                    stop.Set();
                }
            }
        }

        [Fact]
        public void TheTerminalShowsTheClientsState()
        {
            Assert.NotNull(Sss.Client);
            var oldIn = Console.In;
            try
            {
                Console.SetIn(new StringReader("StartSequencer.Show\n"));
                string output = Sss.CaptureConsole(() => Singleton<Interp>.Instance.CmdInterpLoop(), text => true);

                Assert.Contains("Ping interval 3000ms", output);
                Assert.Contains("Total GuiTestingStartDelay 120000ms", output);
            }
            finally
            {
                Console.SetIn(oldIn);
            }
        }
    }

    [Collection("HostNetwork")]
    public class SystemStartSequencerClientNetworkTests
    {
        [Fact]
        public void AnExitAndShutdownRequestFailsWhenNoSequencerListens()
        {
            Assert.False(Sss.Client.RequestExitAndShutdown());
        }
    }
}
