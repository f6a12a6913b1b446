/*
 * Wraps a shared DispatcherProfiler in four console commands for the command interpreter: status,
 * reset, start and stop. Each class's constructor stores the profiler and builds one Cmd from a
 * name, help text and a delegate to its own private handler; a caller takes the finished command
 * from the Cmd property. When a command runs, the handler reads or changes the profiler's state
 * and writes its result with Console.WriteLine. All four classes act on whatever profiler instance
 * they are given, so commands built from the same instance see each other's effects. A delegate
 * type taking a DomainTable and returning bool is also declared.
 */
namespace PRIRORA.Diagnostics
{
    #region DatabaseList

    internal sealed class DatabaseList
    {
        #region Public

        public DatabaseList(PRIRORA.Diagnostics.DispatcherWork.DispatcherProfiler dispatcherProfiler)
        {
            this.dispatcherProfiler = dispatcherProfiler;
            // The command is built here, so Cmd is set once construction finishes, and the
            // delegate is bound to this instance's ReportStatus and therefore to this profiler.
            Cmd = new PRIRORA.CmdInterp.Cmd("STatus",
                                        "Reports profiling status",
                                        new PRIRORA.CmdInterp.CmdDelegate(ReportStatus));
        }

        public PRIRORA.CmdInterp.Cmd Cmd
        {
            get => mCmd;
            private set => this.mCmd = value;
        }

        #endregion

        #region Private

        /// <summary>
        /// Picks one of four states in turn: never run, running, stopped after running since the
        /// last reset, or not run since the reset. Every branch except never-run prints the reset
        /// time. The running branch prints the reset duration, and the stopped branch prints the
        /// stop time in its place.
        /// </summary>
        private void ReportStatus()
        {
            if (!dispatcherProfiler.HasEverRun)
            {
                System.Console.WriteLine("Dispatcher profiling has never run.");
            }
            else
            {
                if (dispatcherProfiler.IsRunning)
                {
                    System.Console.WriteLine("Dispatcher profiling is running.");

                    ReportResetTime();
                    ReportStartTime();
                    ReportRunDuration();
                    ReportResetDuration();
                }
                else if (dispatcherProfiler.HasRunSinceReset)
                {
                    System.Console.WriteLine(
                        "Dispatcher profiling is NOT running (has run since last reset).");

                    ReportResetTime();
                    ReportStartTime();
                    ReportStopTime();
                    ReportRunDuration();
                }
                else
                {
                    System.Console.WriteLine(
                        "Dispatcher profiling is NOT running (has NOT run since last reset).");
                    ReportResetTime();
                }
            }
        }

        private void ReportStartTime()
        {
            // Only TimeOfDay is printed, so the date is dropped; a start at 14:05:30 on any day
            // prints "Start time: 14:05:30." either way.
            System.DateTime? lt = dispatcherProfiler.LastStartTime;

            if (lt.HasValue)
            {
                System.Console.WriteLine("Start time: {0}.", lt.Value.TimeOfDay);
            }
            else
            {
                System.Console.WriteLine("No start time.");
            }
        }

        private void ReportStopTime()
        {
            // Prints only the time of day, as ReportStartTime does, and reports "No stop time."
            // when the profiler has none.
            System.DateTime? lt = dispatcherProfiler.LastStopTime;

            if (lt.HasValue)
            {
                System.Console.WriteLine("Stop time: {0}.", lt.Value.TimeOfDay);
            }
            else
            {
                System.Console.WriteLine("No stop time.");
            }
        }

        private void ReportResetTime()
        {
            // LastResetTime is read as a plain DateTime with no null check, and it is printed only
            // in branches reached after HasEverRun is true.
            System.Console.WriteLine("Reset time: {0}.",
                                     dispatcherProfiler.LastResetTime.TimeOfDay);
        }

        private void ReportRunDuration()
        {
            // A null RunDuration prints "No duration." The ongoing or completed tag comes from
            // IsRunning, read again at print time rather than taken from the duration.
            System.TimeSpan? rd = dispatcherProfiler.RunDuration;

            if (rd.HasValue)
            {
                System.Console.WriteLine("Run duration: {0} ({1}).",
                                         rd.Value,
                                         dispatcherProfiler.IsRunning ? "ongoing" : "completed");
            }
            else
            {
                System.Console.WriteLine("No duration.");
            }
        }

        private void ReportResetDuration()
        {
            System.TimeSpan? rd = dispatcherProfiler.ResetDuration;

            if (rd.HasValue)
            {
                System.Console.WriteLine("Reset duration: {0}.", rd.Value);
            }
            else
            {
                // The same "No duration." text is used as in ReportRunDuration, so the output
                // alone does not show which duration was missing.
                System.Console.WriteLine("No duration.");
            }
        }

        /// <summary>
        /// Both fields are set once in the constructor; the same layout is repeated in each command
        /// class below.
        /// </summary>
        readonly PRIRORA.Diagnostics.DispatcherWork.DispatcherProfiler dispatcherProfiler;
        PRIRORA.CmdInterp.Cmd                                          mCmd;

        #endregion
    }

    #endregion

    #region BuilderAttribute

    internal sealed class BuilderAttribute
    {
        #region Public

        public BuilderAttribute(PRIRORA.Diagnostics.DispatcherWork.DispatcherProfiler dispatcherProfiler)
        {
            this.dispatcherProfiler = dispatcherProfiler;
            // Unlike the other commands, Reset uses an argument-taking delegate with one switch,
            // 'm', keyed by the mode constant; the empty object array supplies no extra values.
            Cmd = new PRIRORA.CmdInterp.Cmd("Reset",
                                        "Resets profiling.",
                                        new PRIRORA.CmdInterp.CmdArgsDelegate(Execute),
                                        new PRIRORA.CmdInterp.Argument[]
                                        {
                                            new PRIRORA.CmdInterp.SwitchArgument('m',
                                                                             mode,
                                                                             "Displays the reset mode.",
                                                                             new object[0])
                                        });
        }

        public PRIRORA.CmdInterp.Cmd Cmd
        {
            get => mCmd;
            private set => this.mCmd = value;
        }

        #endregion

        #region Private

        private void Execute(PRIRORA.CmdInterp.UserArgumentValues args)
        {
            // With the switch present, the handler only reports the mode and returns without
            // resetting, so one call either reports or resets, never both.
            if (args.ArgumentIsPresent(mode))
            {
                // JoinVector set to true is shown as "automatic" and false as "manual".
                System.Console.WriteLine("Reset mode is {0}.",
                                         dispatcherProfiler.SaveView.JoinVector ? "automatic" : "manual");
            }
            else
            {
                dispatcherProfiler.Reset();
                System.Console.WriteLine("Reset Dispatcher profiling.");
            }
        }

        /// <summary>
        /// The same constant names the switch when it is built and is the key looked up in Execute,
        /// so the two always match.
        /// </summary>
        const string                                               mode = "mode";
        readonly PRIRORA.Diagnostics.DispatcherWork.DispatcherProfiler dispatcherProfiler;
        PRIRORA.CmdInterp.Cmd                                          mCmd;

        #endregion
    }

    #endregion

    #region TeltanexContext

    internal sealed class TeltanexContext
    {
        #region Public

        public TeltanexContext(PRIRORA.Diagnostics.DispatcherWork.DispatcherProfiler dispatcherProfiler)
        {
            this.dispatcherProfiler = dispatcherProfiler;
            Cmd = new PRIRORA.CmdInterp.Cmd("START",
                                        "Starts profiling.",
                                        new PRIRORA.CmdInterp.CmdDelegate(Execute));
        }

        public PRIRORA.CmdInterp.Cmd Cmd
        {
            get => mCmd;
            private set => this.mCmd = value;
        }

        #endregion

        #region Private

        private void Execute()
        {
            // Start is attempted only when the profiler is not running; if it already runs,
            // nothing is printed. The bool returned by Start picks the success or failure message.
            if (!dispatcherProfiler.IsRunning)
            {
                System.Console.WriteLine(dispatcherProfiler.Start()
                                             ? "Dispatcher profiling started."
                                             : "Failed to start dispatcher profiling.");
            }
        }

        readonly PRIRORA.Diagnostics.DispatcherWork.DispatcherProfiler dispatcherProfiler;
        PRIRORA.CmdInterp.Cmd                                          mCmd;

        #endregion
    }

    #endregion

    #region ToolboxToken

    internal sealed class ToolboxToken
    {
        #region Public

        public ToolboxToken(PRIRORA.Diagnostics.DispatcherWork.DispatcherProfiler dispatcherProfiler)
        {
            this.dispatcherProfiler = dispatcherProfiler;
            Cmd = new PRIRORA.CmdInterp.Cmd("STOP",
                                        "Stops profiling.",
                                        new PRIRORA.CmdInterp.CmdDelegate(Execute));
        }

        public PRIRORA.CmdInterp.Cmd Cmd
        {
            get => mCmd;
            private set => this.mCmd = value;
        }

        #endregion

        #region Private

        private void Execute()
        {
            // Stop is attempted only while running, the mirror of the start command; when stopped,
            // nothing is printed, and Stop's bool result picks the message.
            if (dispatcherProfiler.IsRunning)
            {
                System.Console.WriteLine(dispatcherProfiler.Stop()
                                             ? "Dispatcher profiling stopped."
                                             : "Failed to stop dispatcher profiling.");
            }
        }

        readonly PRIRORA.Diagnostics.DispatcherWork.DispatcherProfiler dispatcherProfiler;
        PRIRORA.CmdInterp.Cmd                                          mCmd;

        #endregion
    }

    #endregion

    #region SymbolSettings (Delegate)

    /// <summary>
    /// Takes a DomainTable and returns a bool; nothing in this file creates or invokes one.
    /// </summary>
    internal delegate bool SymbolSettings(DomainTable profile);

    #endregion
}
