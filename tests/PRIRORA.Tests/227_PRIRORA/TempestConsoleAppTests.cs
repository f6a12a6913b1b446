using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.TempestAppInit;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.TempestAppInit
{
    /// <summary>
    /// Starts the test application (tests/TempestConsoleTestApp, a TempestConsoleApp as the programs
    /// build theirs) as a process of its own, with its telnet port on a free port of 127.0.0.1, and
    /// ends it afterwards.
    /// </summary>
    public sealed class ConsoleAppProcess : IDisposable
    {
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();

        public readonly int Port;

        public ConsoleAppProcess()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TempestConsoleTestApp.exe");
            bool onMono = System.Type.GetType("Mono.Runtime") != null;
            var start = new ProcessStartInfo(onMono ? "mono" : exe, (onMono ? "\"" + exe + "\" " : "") + Port)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            };
            process = Process.Start(start);
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>
        /// Types a command on a telnet connection and returns what comes back until the text
        /// <paramref name="until"/> has arrived (or 30 s have passed).
        /// </summary>
        public string Type(string command, string until)
        {
            using (var client = Connect())
            {
                var stream = client.GetStream();
                var bytes = Encoding.ASCII.GetBytes(command + "\r\n");
                stream.Write(bytes, 0, bytes.Length);

                var seen = new StringBuilder();
                var buffer = new byte[4096];
                var end = DateTime.UtcNow.AddSeconds(30);
                while (!seen.ToString().Contains(until) && DateTime.UtcNow < end)
                {
                    try
                    {
                        int n = stream.Read(buffer, 0, buffer.Length);
                        if (n == 0) break;
                        seen.Append(Encoding.ASCII.GetString(buffer, 0, n));
                    }
                    catch (IOException)
                    {
                    }
                }
                return seen.ToString();
            }
        }

        private TcpClient Connect()
        {
            // The application starts in a few seconds: commands are typed once it has traced the end
            // of its start (telnet may already listen before, when EnableTelnet.cfg is there).
            var until = DateTime.UtcNow.AddSeconds(60);
            while (!Output.Contains("Startup complete"))
            {
                Assert.False(process.HasExited, "The application ended: " + Output);
                Assert.True(DateTime.UtcNow < until, "The application did not start: " + Output);
                Thread.Sleep(100);
            }
            for (; ; )
            {
                Assert.False(process.HasExited, "The application ended: " + Output);
                var client = new TcpClient();
                try
                {
                    client.Connect(IPAddress.Loopback, Port);
                    client.GetStream().ReadTimeout = 1000;
                    return client;
                }
                catch (SocketException)
                {
                    client.Close();
                    if (DateTime.UtcNow > until) throw;
                    Thread.Sleep(200);
                }
            }
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit(10000);
            process.Dispose();
        }
    }

    public class TempestConsoleAppTests : IClassFixture<ConsoleAppProcess>
    {
        private readonly ConsoleAppProcess app;

        public TempestConsoleAppTests(ConsoleAppProcess app)
        {
            this.app = app;
        }

        private static void AssertInOrder(string text, params string[] parts)
        {
            int at = -1;
            foreach (var part in parts)
            {
                int next = text.IndexOf(part, at + 1, StringComparison.Ordinal);
                Assert.True(next > at, $"'{part}' not found after position {at} in:\n{text}");
                at = next;
            }
        }

        [Fact]
        public void TheStartedApplicationAnswersATypedCommandOnItsTelnetPort()
        {
            // The listing's last line is indented; the start's own trace lines ("| LoadSpecialBatchFiles")
            // may come on the same connection before it.
            var answer = app.Type("Initialisation.ShowInitOrder", "    LoadSpecialBatchFiles");

            AssertInOrder(answer, "Init Order:", "PriroraApp.Begin:", "InitTelnetAndSeverity",
                "TempestApp.Begin:", "InitLogFileArchiver", "StartNetworkDatabaseDiscovery",
                "TempestConsoleApp.Begin:", "StartCmdInterp", "AddCommonCommands",
                "TempestConsoleApp.Main:", "EnableTelnet",
                "TempestConsoleApp.End:", "InitGroupDebugging", "EndInitialisation", "ForceGc2",
                "MakeDiscoverable", "WaitForAssignerClientsToConnect", "CompleteTrace",
                "InitProgressReporter (100%)", "LoadSpecialBatchFiles");
            // Neither an assigner server, nor telnet access control, nor a project client is asked for.
            Assert.DoesNotContain("OpenAssignerService", answer);
            Assert.DoesNotContain("InitTelnetAccessControl", answer);
            Assert.DoesNotContain("WaitForProjectClientRestore", answer);
        }

        [Fact]
        public void TheCommonCommandsShowTheProcessSettingsThePlatformWasSetTo()
        {
            var answer = app.Type("TempestUtils.Show", "UnhandledExceptionsTerminateProcess");

            // Off embedded Windows the start sets a PC running (desktop) Windows.
            Assert.Matches(@"HardwarePlatform\s*\|PC\s", answer);
            Assert.Matches(@"SoftwarePlatform\s*\|Windows\s", answer);
        }
    }

    public class WaitActionWithProgressTests
    {
        private sealed class Wait : WaitActionWithProgress
        {
            private readonly Action action;

            public Wait(int initialProgress, int maxProgress, Action action) : base(initialProgress, maxProgress)
            {
                this.action = action;
            }

            public bool Ran { get; private set; }

            protected override void BlockingWaitAction()
            {
                Ran = true;
                action();
            }
        }

        [Fact]
        public void AWaitThatFailsIsTracedAndTheStartGoesOn()
        {
            var wait = new Wait(86, 95, () => throw new TimeoutException("no clients"));

            wait.WaitWhilstSendingProgressToSssClient();

            Assert.True(wait.Ran);
        }

        [Fact]
        public void AnEmptyProgressRangeIsRefused()
        {
            Assert.Throws<PriroraAssert.PriroraAssertionFailureException>(() => new Wait(95, 95, () => { }));
        }
    }

    /// <summary>
    /// The queue list command that AddCommonCommands adds: the work queues register themselves.
    /// </summary>
    [Collection("Console")]
    public class ListQueuesTests
    {
        static ListQueuesTests()
        {
            ListQueues.AddCommands();
        }

        private static string Run(string line)
        {
            lock (typeof(Interp))
            {
                var oldIn = Console.In;
                var oldOut = Console.Out;
                var output = new StringWriter();
                try
                {
                    Console.SetIn(new StringReader(line + "\n"));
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

        [Fact]
        public void AWorkQueueIsListedWithItsDepthsUntilItIsDisposed()
        {
            var working = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            var queue = new PcDataQueue<int>("ListQueuesTestWorker", new TraceSource("ListQueuesTests"), item =>
            {
                working.Set();
                release.Wait(10000);
            });
            try
            {
                queue.SetMaxDepth(10);
                queue.Enqueue(0);
                Assert.True(working.Wait(10000));
                queue.Enqueue(1);
                queue.Enqueue(2);
                queue.Enqueue(3);

                var list = Run("QueueList.List");

                // Name, depth 3, deepest 3, max 10, running.
                Assert.Matches(@"ListQueuesTestWorker\s+3\s+3\s+10\s+True", list);
            }
            finally
            {
                queue.Dispose();
                release.Set();
            }
            Assert.DoesNotContain(QueueManager.GetQueues(), info => info.Queue == queue);
        }
    }
}
