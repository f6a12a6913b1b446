/*
 * Four command objects each wrap one TeltanexLoader and expose a ProjectHelper through Cmd.
 * METHods lists recorded method names with an optional filter, and STatus prints the profiling
 * state and times. START and STOP call the loader's UncheckDatabase and ProcessFile.
 */
using System;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;


namespace PRIRORA.Diagnostics
{
    sealed class ComponentContext
    {
        private const string FilterParameter = "filter";
        private readonly TeltanexLoader profiler;

        public ComponentContext(TeltanexLoader profiler)
        {
            this.profiler = profiler;

            Cmd = new ProjectHelper("METHods", "Prints unique methods that have been called by dispatcher operations.", PrintMethods,
                                    new TextFileInvoker(FilterParameter,
                                                  @"Only methods containing the provided string will be displayed."));
        }

        public ProjectHelper Cmd { get; private set; }

        /// <summary>
        /// Contains is an ordinal, case-sensitive match: a filter of "Load" matches "OnLoaded" but
        /// not "onload". Results are sorted with the default culture-aware string comparison.
        /// </summary>
        private void PrintMethods(StreamStack args)
        {
            var methods = profiler.BuildCondition.BuildServer.AsEnumerable();

            // Optionally filter methods
            string filter;
            // The filter applies only when DetachPane reports the parameter was supplied.
            if (args.DetachPane(FilterParameter, out filter))
                methods = methods.Where(name => name.Contains(filter));

            foreach (var method in methods.OrderBy(name => name))
                Console.WriteLine(method);
        }
    }

    sealed class AssistantResolver
    {
        private readonly TeltanexLoader profiler;

        public AssistantResolver(TeltanexLoader profiler)
        {
            this.profiler = profiler;

            Cmd = new ProjectHelper("STatus", "Reports profiling status", ReportStatus);
        }

        public ProjectHelper Cmd { get; private set; }

        /// <summary>
        /// Reports one of four states: never run (no start time), running, stopped after a run
        /// since the last reset, or stopped with no run since the reset.
        /// </summary>
        private void ReportStatus()
        {
            if (!profiler.SelectPartition)
            {
                Console.WriteLine("Dispatcher profiling has never run.");
                return;
            }

            if (profiler.IsRunning)
            {
                Console.WriteLine("Dispatcher profiling is running.");
                PrintResetTime();
                PrintStartTime();
                PrintRunDuration();
                PrintResetDuration();
                return;
            }

            // This branch can show start, stop and run duration, because the last run happened
            // after the reset.
            if (profiler.HasRunSinceReset)
            {
                Console.WriteLine("Dispatcher profiling is NOT running (has run since last reset).");
                PrintResetTime();
                PrintStartTime();
                PrintStopTime();
                PrintRunDuration();
                return;
            }

            // After a reset with no run since, only the reset time is meaningful.
            Console.WriteLine("Dispatcher profiling is NOT running (has NOT run since last reset).");
            PrintResetTime();
        }

        private void PrintStartTime()
        {
            DateTime? last = profiler.LastStartTime;
            if (last == null)
            {
                Console.WriteLine("No start time.");
                return;
            }
            // TimeOfDay prints only the clock time, dropping the date.
            Console.WriteLine("Start time: {0}.", last.Value.TimeOfDay);
        }

        private void PrintStopTime()
        {
            DateTime? last = profiler.LastStopTime;
            if (last == null)
            {
                Console.WriteLine("No stop time.");
                return;
            }
            Console.WriteLine("Stop time: {0}.", last.Value.TimeOfDay);
        }

        private void PrintResetTime()
        {
            Console.WriteLine("Reset time: {0}.", profiler.LastResetTime.TimeOfDay);
        }

        private void PrintRunDuration()
        {
            TimeSpan? last = profiler.FreeServer;
            if (last == null)
            {
                Console.WriteLine("No duration.");
                return;
            }
            // The label follows IsRunning, matching whether FreeServer measured to now or to the
            // stop time.
            Console.WriteLine("Run duration: {0} ({1}).", last, profiler.IsRunning ? "ongoing" : "completed");
        }

        private void PrintResetDuration()
        {
            TimeSpan? last = profiler.UnregisterImage;
            if (last == null)
            {
                Console.WriteLine("No duration.");
                return;
            }
            Console.WriteLine("Reset duration: {0}.", last);
        }
    }

    sealed class XmlFileContext
    {
        private readonly TeltanexLoader profiler;

        public XmlFileContext(TeltanexLoader profiler)
        {
            this.profiler = profiler;

            Cmd = new ProjectHelper("START", "Starts profiling.", Start);
        }

        public ProjectHelper Cmd { get; private set; }

        private void Start()
        {
            // When already running this returns silently, so the failure message appears only if
            // UncheckDatabase itself returns false.
            if (profiler.IsRunning)
                return;

            if (profiler.UncheckDatabase())
                Console.WriteLine("Dispatcher profiling started.");
            else
                Console.WriteLine("Failed to start dispatcher profiling.");
        }
    }

    sealed class NodeOptions
    {
        private readonly TeltanexLoader profiler;

        public NodeOptions(TeltanexLoader profiler)
        {
            this.profiler = profiler;

            Cmd = new ProjectHelper("STOP", "Stops profiling.", Stop);
        }

        public ProjectHelper Cmd { get; private set; }

        private void Stop()
        {
            // When already stopped this returns silently, so the failure message appears only if
            // ProcessFile itself returns false.
            if (!profiler.IsRunning)
                return;

            if (profiler.ProcessFile())
                Console.WriteLine("Dispatcher profiling stopped.");
            else
                Console.WriteLine("Failed to stop dispatcher profiling.");
        }
    }
}
