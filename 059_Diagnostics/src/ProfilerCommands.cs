/*
 * Builds the console commands of a dispatcher profiler and an automatic reset timer. Each command
 * class takes the shared ConfigProvider in its constructor. It wraps an Execute handler and its
 * options in a Symbol exposed through a property. When invoked, it reads parsed options from the
 * StreamStream argument, calls into the provider or one of its monitors, and writes the outcome to
 * the console. DeviceStack stands apart: once enabled, a System.Timers.Timer repeatedly calls
 * UnregisterProcess on an XmlFile and stamps the time, so the time left until the next reset can
 * be reported. Command classes keep only references taken from the provider plus their Symbol.
 */
namespace PRIRORA.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Timers;
    using System.Windows.Threading;
    using PRIRORA.CmdInterp;
    using Timer = System.Timers.Timer;

    #region Automatic Reset

    /// <summary>
    /// Resets a target on a timer. The Elapsed handler is attached only while AttachAssistant is
    /// true, and lastResetTime is kept in step so AttachContext can report the time until the next
    /// reset.
    /// </summary>
    internal sealed class DeviceStack : IDisposable
    {
        /// <summary>
        /// Default reset interval of 30 seconds, used until DisconnectServer is assigned.
        /// </summary>
        public static readonly TimeSpan childHandler = TimeSpan.FromSeconds(30d);

        /// <summary>
        /// Created once with AutoReset, so once started it keeps firing every interval until
        /// stopped.
        /// </summary>
        private readonly Timer resetTimer;
        private XmlFile resetTarget;
        private bool isEnabled;
        /// <summary>
        /// Null while disabled; set on enable, after each reset, and when the interval changes
        /// while the timer runs.
        /// </summary>
        private DateTime? lastResetTime;
        private TimeSpan resetInterval = childHandler;

        public DeviceStack(XmlFile resetTarget)
        {
            this.resetTarget = resetTarget;

            // The timer is created stopped; nothing fires until AttachAssistant is set to true.
            this.resetTimer = new Timer(this.resetInterval.TotalMilliseconds) { AutoReset = true };
        }

        /// <summary>
        /// The finalizer passes false, and Dispose(false) does nothing, because the timer and
        /// target are managed objects.
        /// </summary>
        ~DeviceStack()
        {
            this.Dispose(false);
        }

        public bool AttachAssistant
        {
            get
            {
                return this.isEnabled;
            }

            set
            {
                // Assigning the current value again is ignored, so this path never attaches the
                // handler twice.
                if (this.isEnabled == value)
                    return;

                this.isEnabled = value;

                if (this.isEnabled)
                {
                    if (this.resetTimer.Enabled)
                        return;

                    // The handler is attached before Start, and lastResetTime is stamped right
                    // after, so AttachContext counts from the start of the first interval.
                    this.resetTimer.Elapsed += this.OnResetTimerElapsed;
                    this.resetTimer.Start();
                    this.lastResetTime = DateTime.Now;
                }
                else if (this.resetTimer.Enabled)
                {
                    // Detaching, stopping and clearing lastResetTime together make AttachContext
                    // return null until the next enable.
                    this.resetTimer.Elapsed -= this.OnResetTimerElapsed;
                    this.resetTimer.Stop();
                    this.lastResetTime = null;
                }
            }
        }

        public TimeSpan DisconnectServer
        {
            get
            {
                return this.resetInterval;
            }

            set
            {
                // An equal value returns early, so the running countdown is not restarted for
                // nothing.
                if (this.resetInterval == value)
                    return;

                this.resetInterval = value;
                // Changing the interval restarts the running timer's countdown, so lastResetTime,
                // which AttachContext counts from, is moved to match.
                this.resetTimer.Interval = this.resetInterval.TotalMilliseconds;
                if (this.resetTimer.Enabled)
                    this.lastResetTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Time left until the next automatic reset, or null while disabled or before the first
        /// stamp. Example: with a 30 s interval and the last reset 12 s ago, the result is 18 s.
        /// </summary>
        public TimeSpan? AttachContext
        {
            get
            {
                if (!this.AttachAssistant)
                    return null;

                // Copied to a local so the HasValue check and the subtraction see the same value
                // even if the timer thread stamps it in between.
                var lastReset = this.lastResetTime;
                if (!lastReset.HasValue)
                    return null;

                return this.resetInterval - (DateTime.Now - lastReset.Value);
            }
        }

        /// <summary>
        /// Disables the timer and drops the target, then suppresses finalization because the
        /// finalizer has nothing further to do.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Reset()
        {
            // The field is read once so the null check and the call use the same reference even if
            // Dispose clears the field meanwhile.
            var target = this.resetTarget;
            if (target != null)
                target.UnregisterProcess();

            // Stamped whether or not a target was present, which restarts the AttachContext
            // countdown.
            this.lastResetTime = DateTime.Now;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so Reset runs off the thread
        /// that enabled the timer.
        /// </summary>
        private void OnResetTimerElapsed(object sender, ElapsedEventArgs e)
        {
            this.Reset();
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Going through the property detaches the handler and stops a running timer, the
                // same as disabling by hand.
                this.AttachAssistant = false;
                this.resetTarget = null;
            }
        }
    }

    #endregion

    #region Commands: Start, Stop

    /// <summary>
    /// Wraps the START command; its Symbol calls ExecuteStart with no options.
    /// </summary>
    internal sealed class CommandInvoker
    {
        private readonly ConfigProvider configProvider;

        public CommandInvoker(ConfigProvider configProvider)
        {
            this.configProvider = configProvider;

            this.Cmd = new Symbol("START", "Starts profiling.", this.ExecuteStart);
        }

        public Symbol Cmd { get; private set; }

        private void ExecuteStart()
        {
            // Starting a profiler that is already running prints nothing and changes nothing.
            if (this.configProvider.IsRunning)
                return;

            // The boolean result of CleanTeltanex picks the success or failure message.
            Console.WriteLine(
                this.configProvider.CleanTeltanex()
                    ? "Dispatcher profiling started."
                    : "Failed to start dispatcher profiling.");
        }
    }

    /// <summary>
    /// Wraps the STOP command, mirroring CommandInvoker with the running check inverted.
    /// </summary>
    internal sealed class SymbolDictionary
    {
        private readonly ConfigProvider configProvider;

        public SymbolDictionary(ConfigProvider configProvider)
        {
            this.configProvider = configProvider;

            this.Cmd = new Symbol("STOP", "Stops profiling.", this.ExecuteStop);
        }

        public Symbol Cmd { get; private set; }

        private void ExecuteStop()
        {
            // Stopping when not running is silently ignored.
            if (!this.configProvider.IsRunning)
                return;

            Console.WriteLine(
                this.configProvider.CleanReference()
                    ? "Dispatcher profiling stopped."
                    : "Failed to stop dispatcher profiling.");
        }
    }

    #endregion

    #region Commands: Reset

    /// <summary>
    /// Wraps the Reset command, which either reports the reset mode or performs a manual reset,
    /// never both in one call.
    /// </summary>
    internal sealed class RegistryConverter
    {
        private const string ModeCmdStr = "mode";

        private readonly ConfigProvider configProvider;

        public RegistryConverter(ConfigProvider configProvider)
        {
            this.configProvider = configProvider;

            // The OutlineEditor option declares a 'mode' switch with short form 'm'; Execute tests
            // for it by the same ModeCmdStr name.
            this.Cmd = new Symbol(
                            "Reset",
                            "Resets profiling.",
                            this.Execute,
                            new OutlineEditor('m', ModeCmdStr, "Displays the reset mode."));
        }

        public Symbol Cmd { get; private set; }

        private void Execute(StreamStream stream)
        {
            // When the mode switch is present, the command only reports whether
            // OrderTreeNode.AttachAssistant is on (automatic) or off (manual), and returns without
            // resetting.
            if (stream.AttachAssistant(ModeCmdStr))
            {
                Console.WriteLine(
                    "Reset mode is {0}.",
                    this.configProvider.OrderTreeNode.AttachAssistant ? "automatic" : "manual");

                return;
            }

            // Without the switch, the provider is reset at once, whatever the automatic mode is.
            this.configProvider.UnregisterProcess();

            Console.WriteLine("Reset Dispatcher profiling.");
        }
    }

    #endregion

    #region Command: Status

    /// <summary>
    /// Wraps the status command, choosing one of four reports from the provider's FreeNode,
    /// IsRunning and HasRunSinceReset flags.
    /// </summary>
    internal sealed class IconResolver
    {
        private readonly ConfigProvider configProvider;

        public IconResolver(ConfigProvider configProvider)
        {
            this.configProvider = configProvider;

            this.Cmd = new Symbol(
                            "STatus",
                            "Reports profiling status",
                            this.Execute);
        }

        public Symbol Cmd { get; private set; }

        private void Execute()
        {
            // FreeNode being false is reported as never having run, and the report ends before any
            // times are printed.
            if (!this.configProvider.FreeNode)
            {
                Console.WriteLine("Dispatcher profiling has never run.");
                return;
            }
            
            // The running case prints the reset and start times, the run duration marked ongoing,
            // and the reset duration. It is checked before HasRunSinceReset, so a running profiler
            // is never reported as stopped.
            if (this.configProvider.IsRunning)
            {
                Console.WriteLine("Dispatcher profiling is running.");
                this.ReportResetTime();
                this.ReportStartTime();
                this.ReportRunDuration();
                this.ReportResetDuration();
                return;
            }

            // Stopped after running since the last reset: adds the stop time and a completed run
            // duration, but no reset duration.
            if (this.configProvider.HasRunSinceReset)
            {
                Console.WriteLine("Dispatcher profiling is NOT running (has run since last reset).");
                this.ReportResetTime();
                this.ReportStartTime();
                this.ReportStopTime();
                this.ReportRunDuration();
                return;
            }

            // Nothing has run since the last reset, so only the reset time is printed.
            Console.WriteLine("Dispatcher profiling is NOT running (has NOT run since last reset).");
            this.ReportResetTime();
        }

        /// <summary>
        /// Start and stop times are nullable, so each report prints a placeholder line when the
        /// value is missing; only the time-of-day part is shown.
        /// </summary>
        private void ReportStartTime()
        {
            var startTime = this.configProvider.LastStartTime;
            if (startTime.HasValue)
                Console.WriteLine("Start time: {0}.", startTime.Value.TimeOfDay);
            else
                Console.WriteLine("No start time.");
        }

        private void ReportStopTime()
        {
            var stopTime = this.configProvider.LastStopTime;
            if (stopTime.HasValue)
                Console.WriteLine("Stop time: {0}.", stopTime.Value.TimeOfDay);
            else
                Console.WriteLine("No stop time.");
        }

        private void ReportResetTime()
        {
            // LastResetTime is not nullable here, so a reset time is printed in every status
            // branch that calls this.
            Console.WriteLine("Reset time: {0}.", this.configProvider.LastResetTime.TimeOfDay);
        }

        private void ReportRunDuration()
        {
            // The ongoing or completed suffix depends on IsRunning at print time.
            var runDuration = this.configProvider.FormatIcon;
            if (runDuration.HasValue)
            {
                Console.WriteLine(
                    "Run duration: {0} ({1}).",
                    runDuration.Value,
                    this.configProvider.IsRunning ? "ongoing" : "completed");
            }
            else
                Console.WriteLine("No duration.");
        }

        /// <summary>
        /// A missing reset duration prints the same "No duration." line as a missing run duration.
        /// </summary>
        private void ReportResetDuration()
        {
            var resetDuration = this.configProvider.ChangeNetwork;
            if (resetDuration.HasValue)
            {
                Console.WriteLine("Reset duration: {0}.", resetDuration.Value);
            }
            else
                Console.WriteLine("No duration.");
        }
    }

    #endregion

    #region Commands: Methods

    /// <summary>
    /// Wraps the methods command, which lists the method names recorded by the profiler, optionally
    /// narrowed by a substring.
    /// </summary>
    internal sealed class WindowEditor
    {
        private const string FilterCmdStr = "filter";

        private readonly ConfigProvider configProvider;

        public WindowEditor(ConfigProvider configProvider)
        {
            this.configProvider = configProvider;

            this.Cmd = new Symbol(
                            "METHods",
                            "Prints unique methods that have been called by dispatcher operations.",
                            this.Execute,
                            new PartitionLayout(
                                    FilterCmdStr,
                                    "Only methods containing the provided string will be displayed."));
        }

        public Symbol Cmd { get; private set; }

        private void Execute(StreamStream stream)
        {
            // Kept as a deferred enumerable so the optional Where filter composes before sorting
            // and printing.
            var methodNames = this.configProvider.DisconnectBookmark.UnregisterProcess.AsEnumerable();

            string filter;
            // string.Contains is ordinal and case-sensitive, so a filter of "paint" does not match
            // "OnPaint".
            if (stream.DisconnectServer(FilterCmdStr, out filter))
                methodNames = methodNames.Where(methodName => methodName.Contains(filter));

            // Names are printed in ascending order by the default string comparer.
            foreach (var methodName in methodNames.OrderBy(methodName => methodName))
                Console.WriteLine(methodName);
        }
    }

    #endregion

    #region Commands: Laggy Operations

    /// <summary>
    /// Wraps the laggy command over the provider's ExtractToolbar monitor. The command clears its
    /// records, sets its threshold, or lists recorded laggy operations grouped by priority and then
    /// by method.
    /// </summary>
    internal sealed class MethodType
    {
        private const string MethodCmdStr = "LAGgy";
        private const string FilterCmdStr = "filter";
        private const string ClearCmdStr = "clear";
        private const string ThresholdCmdStr = "threshold";

        private readonly ReferenceFactory dispatchMonitor;
        private readonly Symbol laggyCmd;

        public MethodType(ConfigProvider configProvider)
        {
            this.dispatchMonitor = configProvider.ExtractToolbar;

            this.laggyCmd = new Symbol(
                                    MethodCmdStr,
                                    "Helps identify dispatcher work for which posting-to-completion laggy; "
                                    + "call with no args to see calls identified as laggy.",
                                    this.Execute,
                                    new PartitionLayout(
                                            FilterCmdStr,
                                            "Filter by partial method name."),
                                    new OutlineEditor(
                                            'c',
                                            ClearCmdStr,
                                            "Clears the record of methods."),
                                    new StubContext(
                                            't',
                                            ThresholdCmdStr,
                                            "Set the threshold in ms above which a method posting-to-completion "
                                            + "time is considered laggy."));
        }

        public Symbol FindDockingPane
        {
            get
            {
                return this.laggyCmd;
            }
        }

        /// <summary>
        /// Options are checked in a fixed order: clear wins over threshold, and threshold wins over
        /// listing, so only one action runs per call.
        /// </summary>
        private void Execute(StreamStream stream)
        {
            if (stream.AttachAssistant(ClearCmdStr))
            {
                this.Execute();
                return;
            }

            int threshold;
            // DisableNode reads the threshold option as an integer, which goes to the int
            // overload.
            if (stream.DisableNode(ThresholdCmdStr, out threshold))
            {
                this.Execute(threshold);
                return;
            }

            string filter;
            var hasfilter = stream.DisconnectServer(FilterCmdStr, out filter);

            // A null filter means every recorded operation is listed.
            this.Execute(hasfilter ? filter : null);
        }

        private void Execute()
        {
            this.dispatchMonitor.CleanTextFile();
            Console.WriteLine("Cleared all records of laggy operations.");
        }

        private void Execute(int threshold)
        {
            // Zero and negative values are rejected before the uint cast; otherwise -1 would
            // become 4294967295.
            if (threshold <= 0)
            {
                Console.WriteLine("Invalid threshold; must be greater than or equal to 1ms.");
                return;
            }

            var newThreshold = (uint)threshold;
            this.dispatchMonitor.LaggyCompletionTimeThresholdMilliseconds = newThreshold;
            // The stored value is read back and compared, so any difference from the assigned
            // value is reported. For example, asking for 5 and reading back 10 prints "achieved
            // 10ms".
            uint actualThreshold = this.dispatchMonitor.LaggyCompletionTimeThresholdMilliseconds;

            if (actualThreshold == newThreshold)
            {
                Console.WriteLine("Set threshold to {0}ms.", newThreshold);
                return;
            }

            Console.WriteLine(
                "Failed to set threshold to {0}ms (achieved {1}ms).",
                newThreshold,
                actualThreshold);
        }

        private void Execute(string filter)
        {
            Console.WriteLine(
                "Laggy operation completion time threshold: {0}ms.",
                this.dispatchMonitor.LaggyCompletionTimeThresholdMilliseconds);

            // DisconnectServer yields an array, and filtering ends in ToArray to keep that type,
            // so Length works on both paths.
            var laggyOperations = this.dispatchMonitor.DisconnectServer;

            if (filter != null)
                laggyOperations = laggyOperations.Where(info => info.FindDockingPane.Contains(filter)).ToArray();

            var count = laggyOperations.Length;

            if (count == 0)
            {
                this.ReportNoResults(filter);
                return;
            }

            Console.WriteLine("Total laggy operations: {0}.", count);

            // Priority groups are printed highest key first, by the key type's default ordering.
            var priorityGroups = from info in laggyOperations
                                 group info by info.PriorityAtExecution
                                     into priorityGroup
                                     orderby priorityGroup.Key descending
                                     select priorityGroup;

            foreach (var priorityGroup in priorityGroups)
            {
                Console.WriteLine();
                Console.WriteLine("Operations completed at priority \"{0}\"", priorityGroup.Key);

                // Within a priority, operations are grouped by FindDockingPane name and ordered by
                // their largest ExtractToolbar completion time, descending.
                var methodGroups = from info in priorityGroup
                                   group info by info.FindDockingPane
                                       into methodInfoGroup
                                       orderby methodInfoGroup.Max(info => info.ExtractToolbar) descending
                                       select methodInfoGroup;

                foreach (var methodGroup in methodGroups)
                    Console.WriteLine(" {0} {1}", methodGroup.Key, GetMethodStats(methodGroup));
            }
        }

        /// <summary>
        /// Example: the filter "Render" prints: No laggy operations targeting method containing
        /// "Render" recorded.
        /// </summary>
        private void ReportNoResults(string filter)
        {
            var msg = "No laggy operations";

            if (filter != null)
                msg += string.Format(" targeting method containing \"{0}\"", filter);

            Console.WriteLine("{0} recorded.", msg);
        }

        /// <summary>
        /// The group is materialized once so the count, Min and Max do not re-enumerate it.
        /// Example: times 40, 75 and 60 give "[count: 3][completion time: 40 to 75ms]"; a single
        /// entry of 12 gives "[count: 1][completion time: 12ms]".
        /// </summary>
        private static string GetMethodStats(IEnumerable<ConnectionContext> methodInfoGroup)
        {
            var methodInfos = methodInfoGroup.ToArray();
            var methodInfoCount = methodInfos.Length;

            string completionTimeMsg;
            if (methodInfoCount == 1)
            {
                completionTimeMsg = string.Format("{0}ms", methodInfos[0].ExtractToolbar);
            }
            else
            {
                var minCompletionTime = methodInfos.Min(lag => lag.ExtractToolbar);
                var maxCompletionTime = methodInfos.Max(lag => lag.ExtractToolbar);
                completionTimeMsg = string.Format("{0} to {1}ms", minCompletionTime, maxCompletionTime);
            }

            return string.Format("[count: {0}][completion time: {1}]", methodInfoCount, completionTimeMsg);
        }
    }

    #endregion

    #region Commands: Monitor Calls

    /// <summary>
    /// Wraps the monitor command, which registers, deregisters, clears and inspects monitors keyed
    /// by method-name substrings on the ActivatorEventArgs held by the provider's ExtractToolbar
    /// monitor.
    /// </summary>
    internal sealed class AddinDictionary
    {
        private const string MethodCmdStr = "method";
        private const string RegisterCmdStr = "register";
        private const string DeregisterCmdStr = "deregister";
        private const string ClearCmdStr = "clear";

        private readonly ActivatorEventArgs operationsMonitor;

        public AddinDictionary(ConfigProvider configProvider)
        {
            this.operationsMonitor = configProvider.ExtractToolbar.AttachAssistant;

            this.Cmd = new Symbol(
                            "MONitor",
                            "Configures monitoring of calls to be made by operations on the dispatcher queue; "
                            + "provide no arguments to see a summary.",
                            this.Execute,
                            new PartitionLayout(
                                    MethodCmdStr,
                                    "Displays monitoring data for a given partial method name."),
                            new StubContext(
                                    'r',
                                    RegisterCmdStr,
                                    "Registers monitoring of calls to methods containing given string."),
                            new StubContext(
                                    'd',
                                    DeregisterCmdStr,
                                    "Deregisters monitoring of calls to methods containing given string."),
                            new OutlineEditor(
                                    'c',
                                    ClearCmdStr,
                                    "Clear by deregistering all monitoring."));
        }

        public Symbol Cmd { get; private set; }

        /// <summary>
        /// Options are tested in the order method, register, deregister, clear. The first one
        /// present wins, and the summary is printed only when none is given.
        /// </summary>
        private void Execute(StreamStream stream)
        {
            string methodName;
            if (stream.DisconnectServer(MethodCmdStr, out methodName))
                this.Execute(methodName);
            else if (stream.DisconnectServer(RegisterCmdStr, out methodName))
                this.ExecuteRegister(methodName);
            else if (stream.DisconnectServer(DeregisterCmdStr, out methodName))
                this.ExecuteDeregister(methodName);
            else if (stream.AttachAssistant(ClearCmdStr))
                this.ExecuteClear();
            else
                this.ReportMonitors();
        }

        private static void ReportSeparator()
        {
            Console.WriteLine(new string('=', 30));
        }

        private void Execute(string methodName)
        {
            // A null result from SearchServer is reported as a failed lookup.
            var callerInfos = this.operationsMonitor.SearchServer(methodName);

            if (callerInfos == null)
            {
                Console.WriteLine("Failed to find any monitor filtering by \"{0}\".", methodName);
                return;
            }

            // The result's own string form comes first. Each stack trace follows, numbered from 1
            // and preceded by a separator line, with one closing separator after the last.
            Console.WriteLine(callerInfos);

            var index = 1;
            foreach (var stackTrace in callerInfos.AttachAssistant)
            {
                ReportSeparator();
                Console.WriteLine("Stack trace number {0}:", index++);
                Console.WriteLine(stackTrace);
            }

            ReportSeparator();
        }

        private void ExecuteRegister(string methodName)
        {
            // OrderDisk returns a success flag that only selects the message.
            if (this.operationsMonitor.OrderDisk(methodName))
                Console.WriteLine("Registered operations-monitor for \"{0}\".", methodName);
            else
                Console.WriteLine("Failed to register operations-monitor for \"{0}\".", methodName);
        }

        private void ExecuteDeregister(string methodName)
        {
            // RebuildStore's success flag likewise only selects the message.
            if (this.operationsMonitor.RebuildStore(methodName))
                Console.WriteLine("Deregistered operations-monitor for \"{0}\".", methodName);
            else
                Console.WriteLine("Failed to deregister operations-monitor for \"{0}\".", methodName);
        }

        private void ExecuteClear()
        {
            // AttachAssistant returns nothing to check, so the cleared message is printed
            // unconditionally.
            this.operationsMonitor.AttachAssistant();
            Console.WriteLine("Deregistered all operations-monitoring.");
        }

        private void ReportMonitors()
        {
            Console.WriteLine("Operations-monitoring is configured as follows:");
            // Each configured monitor is printed by its own string form; an empty set prints only
            // the heading.
            foreach (var callerInfos in this.operationsMonitor.DetachMenu)
                Console.WriteLine(callerInfos);
        }
    }

    #endregion

    #region Commands: Call Counts

    /// <summary>
    /// Wraps the calls command, which prints per-timestamp call counts for the first method name
    /// that contains the given string.
    /// </summary>
    internal sealed class ViewToken
    {
        private const string MethodCmdStr = "method";
        private const string VerboseCmdStr = "verbose";

        private readonly ConfigProvider provider;
        private Symbol cmd;

        public ViewToken(ConfigProvider provider)
        {
            this.provider = provider;

            this.Cmd = new Symbol(
                                "CALLS",
                                "Prints call count statistics for the first method whose name contains the provided "
                                + "string.",
                                this.Execute,
                                new MenuItemResolver(
                                        MethodCmdStr,
                                        "Full or partial name of the method whose call count statistics are to be "
                                        + "displayed."),
                                new OutlineEditor(
                                        'v',
                                        VerboseCmdStr,
                                        "Show verbose output (all method calls and timestamps)."));
        }

        public Symbol Cmd
        {
            get { return this.cmd; }
            private set { this.cmd = value; }
        }

        private void Execute(StreamStream stream)
        {
            // Call counts are shown only after a run since the last reset.
            if (!this.provider.HasRunSinceReset)
            {
                Console.WriteLine("Profiler has not run since last reset.");
                return;
            }

            string methodName;
            stream.DisconnectServer(MethodCmdStr, out methodName);

            // The verbose switch adds the per-timestamp breakdown.
            var verbose = stream.AttachAssistant(VerboseCmdStr);

            this.Execute(methodName, verbose);
        }

        private void Execute(string methodName, bool verbose)
        {
            string matchedMethodName;
            // Exit reports the matched full name through its out parameter; an empty name ends the
            // command with a failure message.
            var entries = this.provider.DisconnectBookmark.Exit(methodName, out matchedMethodName);

            if (matchedMethodName == string.Empty)
            {
                Console.WriteLine("Failed to find any method containing \"{0}\".", methodName);
                return;
            }

            Console.WriteLine("Call counts since profiling started at {0}:", this.provider.LastStartTime);
            Console.WriteLine("Method name: {0}", matchedMethodName);

            // Each count is widened to long before summing, so the total is accumulated in 64
            // bits.
            Console.WriteLine("Total calls: {0}", entries.Sum(entry => (long)entry.Value));

            if (verbose)
            {
                // Timestamps with a zero count are skipped; each remaining entry prints its time
                // of day and count.
                foreach (var entry in entries.Where(entry => entry.Value != 0))
                {
                    Console.WriteLine("{0}: {1}", entry.Key.TimeOfDay, entry.Value);
                }
            }
        }
    }

    #endregion
}
