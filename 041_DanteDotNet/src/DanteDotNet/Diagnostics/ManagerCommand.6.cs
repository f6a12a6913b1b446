/*
 * Implements the MANager command. It creates a ConMon manager client, runs it on a background task
 * and waits for it to report ready. It then optionally sets the client's active interfaces and
 * prints its state. The Verbose switch raises the shared trace level for one run only, and nested
 * finally blocks dispose the manager and restore the previous level on every exit path, including
 * the timeout return and exceptions.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;
using Environment = PRIRORA.DanteDotNet.Environment;
using EnvironmentAccessor = PRIRORA.DanteDotNet.EnvironmentAccessor;

namespace PRIRORA.DanteDotNet.Diagnostics {
    [Export(typeof (Command))]
    internal class ManagerCommand: Command {
        private const string ClientDescription = "ConMon Manager Client diagnostics";
        private const string CommandName = "MANager";

        static private readonly OptionalArgument InterfacesArg
            = new OptionalArgument(
                                   "SetActiveInterfaces",
                                   "Set the active network interface(s); comma-separate in quotes, i.e. \"primary, secondary\".");

        static private readonly SwitchArgument VerboseArg
            = new SwitchArgument(
                                 'v', "Verbose", "Display verbose output.");

        private const int MaxWaitSeconds = 5;

        /// <summary>
        /// Wraps the manager in an object so Task.Run can start an instance method. The thread
        /// carries a debug name while Run executes. An exception is printed, and it is rethrown
        /// only when ProcessUtil says unhandled exceptions should end the process.
        /// </summary>
        private sealed class ManagerRunner {
            public ManagerClient Manager;

            internal void Run() {
                try {
                    ThreadManager.AddAndSetDebugName("PRIRORA.DanteDotNet.Diagnostics.ConMon.CmdCallback");
                    Manager.Run();
                }
                catch (Exception ex) {
                    Console.WriteLine("CmdCallback: Exception {0}", ex);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
                }
                finally {
                    ThreadManager.ClearDebugName();
                }
            }
        }

        private readonly Environment environment;

        [ImportingConstructor]
        private ManagerCommand([Import(RequiredCreationPolicy = CreationPolicy.Shared)] EnvironmentAccessor accessor)
        {
            environment = accessor.Environment;
        }

        public override CmdBase Cmd {
            get {
                return new Cmd(
                               CommandName,
                               "Interact with the ConMon Manager; provide no args for status.",
                               RunManager,
                               InterfacesArg,
                               VerboseArg);
            }
        }

        private void RunManager(UserArgumentValues args) {
            // The old level is captured before any change so the outer finally can put it back,
            // even when the run fails or returns early.
            System.Diagnostics.SourceLevels previousLevel = Trace.Switch.Level;
            if (args.ArgumentIsPresent(VerboseArg.Name)) {
                Trace.Switch.Level = System.Diagnostics.SourceLevels.Verbose;
            }

            try {
                var runner = new ManagerRunner();
                runner.Manager = new ManagerClient(environment, Trace, ClientDescription);

                try {
                    // The task is not awaited. This thread polls IsReady instead, while Run
                    // continues on the pool thread.
                    Task.Run(runner.Run);
                    if (!WaitUntilReady(runner.Manager)) return;

                    string interfaces;

                    if (args.GetValueForArgument(InterfacesArg.Name, out interfaces)) {
                        // Splits on commas, trims each piece and drops empty ones, so "primary, ,
                        // secondary" becomes ["primary", "secondary"].
                        string[] names = interfaces.Split(',')
                            .Select(t => t.Trim())
                            .Where(t => t.Length > 0)
                            .ToArray();

                        Console.WriteLine("Setting interfaces to {0}...", names.AsString(ignoreBrackets: true));
                        runner.Manager.SetActiveInterfaces(names);
                    }

                    ManagerPrinter.PrintManager(runner.Manager);
                }
                finally {
                    runner.Manager?.Dispose();
                }
            }
            finally {
                Trace.Switch.Level = previousLevel;
            }
        }

        /// <summary>
        /// Polls once per second, and the elapsed check comes after each sleep. The wait gives up
        /// once more than 5000 ms have passed since the first check, which takes roughly five or
        /// six seconds; it then logs an error and returns false. A manager that is already ready on
        /// entry returns true without sleeping.
        /// </summary>
        static private bool WaitUntilReady(ManagerClient manager) {
            int start = System.Environment.TickCount;

            while (!manager.IsReady) {
                Trace.TraceEvent(
                                 System.Diagnostics.TraceEventType.Information,
                                 0,
                                 "Waiting for ConMon Manager Client to be ready...");

                Thread.Sleep(1000);

                if (System.Environment.TickCount - start > 5000) {
                    Trace.TraceEvent(
                                     System.Diagnostics.TraceEventType.Error,
                                     0,
                                     "Failed to configure ConMon Manager Client in time.");
                    return false;
                }
            }
            return true;
        }
    }
}
