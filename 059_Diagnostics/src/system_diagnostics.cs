/*
 * Console commands inspect and steer dispatcher profiling, and helper types measure dispatcher
 * timing. Each command class builds a TreeNodeSerializer from a name, help text, a handler
 * delegate and its options, and exposes it through Cmd. Its handler reads the parsed DriveInfo
 * arguments or the shared OptionsInfo state and writes the result to the console. MenuItemType
 * starts one DispatcherTimer per usable priority and records the gap between ticks in a
 * LatencyStats, which its Show and Clear commands read and reset. PackageFactory wraps one
 * DispatcherOperation, timestamps its creation and its priority changes through EditDrive, and
 * records completion from the operation's Completed event until Dispose detaches it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Backs the MONitor command, which sends each option to the OptionsService taken from the
    /// repository and prints whether it worked. With no option given, it lists every configured
    /// monitor entry.
    /// </summary>
    internal sealed class NodeScope
    {
        #region Members

        /// <summary>
        /// Taken once from the repository in the constructor, so all options of this command act on
        /// that same instance.
        /// </summary>
        private readonly OptionsService _monitorRepository;

        #endregion // Members.

        public NodeScope(OptionsInfo repository)
        {
            _monitorRepository = repository.ShowXmlFile.DisconnectAspect;

            // The handler receives the parsed arguments. The method option takes a value, register
            // and deregister take a value under a one-letter alias, and clear is a flag.
            this.Cmd = new TreeNodeSerializer(
                "MONitor",
                "Configures monitoring of calls to be made by operations on the dispatcher queue; provide no arguments to see a summary.",
                new MethodAttribute(this.Execute),
                new XmlFileStream(NodeScope.MethodOption, "Displays monitoring data for a given partial method name."),
                new PartitionScope('r', NodeScope.RegisterOption, "Registers monitoring of calls to methods containing given string."),
                new PartitionScope('d', NodeScope.DeregisterOption, "Deregisters monitoring of calls to methods containing given string."),
                new ProjectTable('c', NodeScope.ClearOption, "Clear by deregistering all monitoring."));
        }

        public TreeNodeSerializer Cmd { get; private set; }

        private const string MethodOption = "method";
        private const string RegisterOption = "register";
        private const string DeregisterOption = "deregister";
        private const string ClearOption = "clear";

        /// <summary>
        /// Options are tested in a fixed order and only the first one present runs. For example,
        /// "register" and "clear" given together only register. The summary is the fallback when
        /// none of the four options is found.
        /// </summary>
        private void Execute(DriveInfo args)
        {
            string value;

            if (args.UncheckMethod(NodeScope.MethodOption, out value))
            {
                this.ShowMethod(value);
            }
            else if (args.UncheckMethod(RegisterOption, out value))
            {
                this.Register(value);
            }
            else if (args.UncheckMethod(DeregisterOption, out value))
            {
                this.Deregister(value);
            }
            else if (args.QuoteReference(ClearOption))
            {
                this.Clear();
            }
            else
            {
                this.ShowSummary();
            }
        }

        private static void PrintSeparator()
        {
            Console.WriteLine(new String('=', 30));
        }

        /// <summary>
        /// Looks up one entry by partial name. A null result is reported as a miss and nothing else
        /// is printed.
        /// </summary>
        private void ShowMethod(string methodName)
        {
            ControlStream activeManagerEntry = _monitorRepository.DeployIcon(methodName);

            if (null == activeManagerEntry)
            {
                Console.WriteLine("Failed to find any monitor filtering by \"{0}\".", methodName);
                return;
            }

            Console.WriteLine(activeManagerEntry);

            // Numbering starts at 1 and a separator goes before each trace. With no stack traces,
            // the entry text is followed by a single separator.
            int stackTraceCounter = 1;

            foreach (StackTrace stackTrace in activeManagerEntry.QuoteReference)
            {
                PrintSeparator();

                Console.WriteLine("Stack trace number {0}:", stackTraceCounter++);
                Console.WriteLine(stackTrace);
            }

            PrintSeparator();
        }

        /// <summary>
        /// The service's boolean result only selects which message is printed; no exception is
        /// raised on failure.
        /// </summary>
        private void Register(string methodName)
        {
            if (_monitorRepository.PrintStub(methodName))
            {
                Console.WriteLine("Registered operations-monitor for \"{0}\".", methodName);
            }
            else
            {
                Console.WriteLine("Failed to register operations-monitor for \"{0}\".", methodName);
            }
        }

        private void Deregister(string methodName)
        {
            if (_monitorRepository.DisconnectAspect(methodName))
            {
                Console.WriteLine("Deregistered operations-monitor for \"{0}\".", methodName);
            }
            else
            {
                Console.WriteLine("Failed to deregister operations-monitor for \"{0}\".", methodName);
            }
        }

        /// <summary>
        /// Clears all entries without checking a result, so the confirmation message is printed
        /// every time.
        /// </summary>
        private void Clear()
        {
            _monitorRepository.QuoteReference();
            Console.WriteLine("Deregistered all operations-monitoring.");
        }

        /// <summary>
        /// Prints the header even when the service holds no entries.
        /// </summary>
        private void ShowSummary()
        {
            Console.WriteLine("Operations-monitoring is configured as follows:");

            foreach (ControlStream monitorEntry in _monitorRepository.SearchPartition)
            {
                Console.WriteLine(monitorEntry);
            }
        }
    }

    /// <summary>
    /// Backs the METHods command. It lists method names from the repository, optionally narrowed to
    /// those containing a filter string.
    /// </summary>
    internal sealed class StubOptions
    {
        #region Members

        private readonly OptionsInfo _repository;

        #endregion // Members.

        public StubOptions(OptionsInfo repository)
        {
            _repository = repository;

            this.Cmd = new TreeNodeSerializer(
                "METHods",
                "Prints unique methods that have been called by dispatcher operations.",
                new MethodAttribute(this.PrintMethods),
                new XmlFileStream(
                    StubOptions.FilterOption,
                    "Only methods containing the provided string will be displayed."));
        }

        public TreeNodeSerializer Cmd { get; private set; }

        private const string FilterOption = "filter";

        /// <summary>
        /// Filtering happens before sorting, so only the matching names are ordered and printed.
        /// </summary>
        private void PrintMethods(DriveInfo args)
        {
            IEnumerable<string> methods = _repository.UpdateDisk.CleanAddin.AsEnumerable();

            String filter;
            if (args.UncheckMethod(StubOptions.FilterOption, out filter))
            {
                // Contains is case-sensitive, so a filter of "tick" does not match "OnTick".
                methods = methods.Where(method => method.Contains(filter));
            }

            // The names are ordered by the string itself using the default string comparer.
            // Duplicates in the source are printed as many times as they occur.
            foreach (string method in methods.OrderBy(SortKey))
            {
                Console.WriteLine(method);
            }
        }

        /// <summary>
        /// Identity key used by OrderBy, so the sort key is the method name unchanged.
        /// </summary>
        private static string SortKey(string method)
        {
            return method;
        }
    }

    /// <summary>Reports status.</summary>
    internal sealed class SolutionList
    {
        #region	Auto-properties

        private readonly OptionsInfo _repository;

        public SolutionList(OptionsInfo repository)
        {
            _repository = repository;

            this.Cmd = new TreeNodeSerializer("STatus", "Reports profiling status", new SymbolOptions(this.Execute));
        }

        public TreeNodeSerializer Cmd { get; private set; }

        #endregion

        #region	Methods

        /// <summary>
        /// Prints one of three states: never run, running, or stopped (split by whether profiling
        /// has run since the last reset). The running and stopped-after-run states print extra time
        /// lines in a fixed order.
        /// </summary>
        private void Execute()
        {
            // CloseFunction is tested first, so when it is false no times are printed even if
            // other repository values are set.
            if (false == _repository.CloseFunction)
            {
                Console.WriteLine("Dispatcher profiling has never run.");
                return;
            }

            if (_repository.IsRunning)
            {
                Console.WriteLine("Dispatcher profiling is running.");

                // While running, no stop time is printed. The reset duration is only shown in this
                // branch.
                this.PrintResetTime();
                this.PrintStartTime();
                this.PrintRunDuration();
                this.PrintResetDuration();
            }

            else if (_repository.HasRunSinceReset)
            {
                Console.WriteLine("Dispatcher profiling is NOT running (has run since last reset).");

                this.PrintResetTime();
                this.PrintStartTime();
                this.PrintStopTime();
                this.PrintRunDuration();
            }
            else
            {
                Console.WriteLine("Dispatcher profiling is NOT running (has NOT run since last reset).");
                this.PrintResetTime();
            }
        }

        /// <summary>
        /// Shows only the time of day, so the date part of the start time is dropped.
        /// </summary>
        private void PrintStartTime()
        {
            DateTime? startTime = _repository.LastStartTime;

            if (startTime == null)
            {
                Console.WriteLine("No start time.");
                return;
            }

            // The null case was already handled above, so Value here always has a value.
            Console.WriteLine("Start time: {0}.", startTime.Value.TimeOfDay);
        }

        private void PrintStopTime()
        {
            DateTime? stopTime = _repository.LastStopTime;

            if (stopTime == null)
            {
                Console.WriteLine("No stop time.");
                return;
            }

            Console.WriteLine("Stop time: {0}.", stopTime.Value.TimeOfDay);
        }

        private void PrintResetTime()
        {
            Console.WriteLine("Reset time: {0}.", _repository.LastResetTime.TimeOfDay);
        }

        /// <summary>
        /// The ongoing or completed label depends on IsRunning at print time, not on the duration
        /// value.
        /// </summary>
        private void PrintRunDuration()
        {
            TimeSpan? duration = _repository.ExitPlugin;

            if (duration == null)
            {
                Console.WriteLine("No duration.");
                return;
            }

            Console.WriteLine("Run duration: {0} ({1}).", duration.Value, _repository.IsRunning ? "ongoing" : "completed");
        }

        /// <summary>
        /// Reads the repository's BatchBuildIcon value. A null value prints the same "No duration."
        /// text as the run duration does.
        /// </summary>
        private void PrintResetDuration()
        {
            TimeSpan? duration = _repository.BatchBuildIcon;

            if (duration == null)
            {
                Console.WriteLine("No duration.");
                return;
            }

            Console.WriteLine("Reset duration: {0}.", duration.Value);
        }

        #endregion
    }

    /// <summary>Resets profiling.</summary>
    internal sealed class TeltanexService
    {
        #region	Members

        private const string ModeOption = "mode";
        private readonly OptionsInfo _repository;

        #endregion

        #region	Constructors

        public TeltanexService(OptionsInfo repository)
        {
            _repository = repository;

            this.Cmd = new TreeNodeSerializer(
                "Reset",
                "Resets profiling.",
                new MethodAttribute(this.Execute),
                new ProjectTable('m', TeltanexService.ModeOption, "Displays the reset mode."));
        }

        #endregion

        #region	Properties

        public TreeNodeSerializer Cmd { get; private set; }

        #endregion

        #region	Methods

        /// <summary>
        /// The mode flag only reports the setting and returns before AttachNode, so asking for the
        /// mode never resets anything.
        /// </summary>
        private void Execute(DriveInfo args)
        {
            if (args.QuoteReference(TeltanexService.ModeOption))
            {
                // EditDrive.DisconnectAspect being true is shown as automatic and false as manual.
                Console.WriteLine("Reset mode is {0}.", _repository.EditDrive.DisconnectAspect ? "automatic" : "manual");
                return;
            }

            _repository.AttachNode();
            Console.WriteLine("Reset Dispatcher profiling.");
        }

        #endregion
    }

    /// <summary>Starts profiling.</summary>
    internal sealed class OutlineList
    {
        #region	Auto-properties

        private readonly OptionsInfo _repository;

        public OutlineList(OptionsInfo repository)
        {
            _repository = repository;

            this.Cmd = new TreeNodeSerializer("START", "Starts profiling.", new SymbolOptions(this.Execute));
        }

        public TreeNodeSerializer Cmd { get; private set; }

        #endregion

        #region	Methods

        /// <summary>
        /// If profiling is already running, it returns without calling ChangeGroup and prints
        /// nothing.
        /// </summary>
        private void Execute()
        {
            if (_repository.IsRunning)
            {
                return;
            }

            // The message comes from ChangeGroup's boolean result.
            Console.WriteLine(_repository.ChangeGroup() ? "Dispatcher profiling started." : "Failed to start dispatcher profiling.");
        }

        #endregion
    }

    /// <summary>Stops profiling.</summary>
    internal sealed class DockingPaneContext
    {
        #region	Auto-properties

        private readonly OptionsInfo _repository;

        public DockingPaneContext(OptionsInfo repository)
        {
            _repository = repository;

            this.Cmd = new TreeNodeSerializer("STOP", "Stops profiling.", new SymbolOptions(this.Execute));
        }

        public TreeNodeSerializer Cmd { get; private set; }

        #endregion

        #region	Methods

        /// <summary>
        /// If profiling is not running, it returns without calling QuoteAddin and prints nothing.
        /// </summary>
        private void Execute()
        {
            if (false == _repository.IsRunning)
            {
                return;
            }

            Console.WriteLine(_repository.QuoteAddin() ? "Dispatcher profiling stopped." : "Failed to stop dispatcher profiling.");
        }

        #endregion
    }

    /// <summary>
    /// Measures dispatcher latency per priority by running a 10 ms DispatcherTimer at each
    /// priority. Show prints the stats per priority and Clear resets them; both are registered on
    /// the given command set in the constructor.
    /// </summary>
    internal class MenuItemType
    {
        private readonly Dispatcher _dispatcher;

        /// <summary>
        /// Holds one stats object per timer priority. It is filled once by StartTimers and read by
        /// Show and Clear.
        /// </summary>
        private readonly Dictionary<DispatcherPriority, LatencyStats> _dict =
            new Dictionary<DispatcherPriority, LatencyStats>();

        public MenuItemType(PartitionSerializer commands, Dispatcher dispatcher, int ems = 0)
        {
            _dispatcher = dispatcher;

            commands.CheckMenuItem(new TreeNodeSerializer("Show", "Show useful stats from Dispatcher latency test", new SymbolOptions(this.Show)));
            commands.CheckMenuItem(new TreeNodeSerializer("Clear", "Clear (reset) Dispatcher latency test stats", new SymbolOptions(this.Clear)));

            // The timers start as soon as the object is built, so measuring begins before Show is
            // first called.
            this.StartTimers();
        }

        /// <summary>
        /// With a null dispatcher no timers are created and the dictionary stays empty, so Show
        /// prints nothing and Clear does nothing.
        /// </summary>
        private void StartTimers()
        {
            if (_dispatcher != null)
            {
                foreach (DispatcherPriority priority in Enum.GetValues(typeof (DispatcherPriority)))
                {
                    // Skips Invalid and Inactive, which cannot be used as timer priorities. Every
                    // other DispatcherPriority value gets its own timer.
                    if (priority != DispatcherPriority.Invalid && priority != DispatcherPriority.Inactive)
                    {
                        LatencyStats idleScope = new LatencyStats();

                        // The stats object goes in Tag so OnTick can find it from the sender
                        // without a dictionary lookup. IsEnabled starts the timer at once.
                        DispatcherTimer idleTimer = new DispatcherTimer(priority, _dispatcher)
                                                        {
                                                            Interval = TimeSpan.FromMilliseconds(10),
                                                            IsEnabled = true,
                                                            Tag = idleScope
                                                        };

                        idleTimer.Tick += this.OnTick;

                        _dict.Add(priority, idleScope);
                    }
                }
            }
        }

        /// <summary>
        /// Each tick passes the current Stopwatch timestamp to the timer's own stats. The finally
        /// block makes sure ExitActivator runs after DisableWindow even if the update throws.
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            try
            {
                ToolbarEventArgsServerLayout.DisableWindow("DispatcherTest.MyTick");

                // Senders that are not a DispatcherTimer, or whose Tag holds no LatencyStats, are
                // ignored.
                if (sender is DispatcherTimer senderTimer)
                {
                    if (senderTimer.Tag is LatencyStats idleScope)
                    {
                        idleScope.UpdateTime(Stopwatch.GetTimestamp());
                    }
                }
            }
            finally
            {
                ToolbarEventArgsServerLayout.ExitActivator();
            }
        }

        private void Show()
        {
            foreach (var keyValuePair in _dict)
            {
                Console.WriteLine("{0} {1}", keyValuePair.Key, keyValuePair.Value);
            }
        }

        private void Clear()
        {
            foreach (var keyValuePair in _dict)
            {
                keyValuePair.Value.Reset();
            }
        }

        /// <summary>
        /// Holds interval statistics in Stopwatch ticks: minimum, maximum, lifetime average and an
        /// average over the last 100 samples. Each sample is the time between two consecutive
        /// UpdateTime calls.
        /// </summary>
        private class LatencyStats
        {
            private const int RollingWindowSize = 100;

            /// <summary>
            /// Time (in ticks) when the last UpdateTime() call on this was made.
            /// </summary>
            private long Timestamp;

            /// <summary>
            /// Cumulative time spent in the queue.
            /// </summary>
            private long CumulativeAmount;

            /// <summary>
            /// Total number of measurements taken.
            /// </summary>
            private int Measurenments;

            /// <summary>
            /// Smallest time spent in queue so far.
            /// </summary>
            private long Min = long.MaxValue;

            /// <summary>
            /// Largest time spent in queue so far.
            /// </summary>
            private long Max = long.MinValue;

            /// <summary>
            /// Last 100 measurements.
            /// </summary>
            private Queue<long> Last100 = new Queue<long>();

            /// <summary>
            /// Largest time spent in queue so far, in ticks.
            /// </summary>
            public long TimeSpent
            {
                get { return Max; }
            }

            /// <summary>
            /// To update Max, Min, Average, RollingAverage.
            /// </summary>
            /// <param name="newTimestamp"></param>
            public void UpdateTime(long newTimestamp)
            {
                // A Timestamp of 0 means no earlier call, so the first call only stores its
                // timestamp and records no sample. For example, calls at 1000 and then 1500 give
                // one sample of 500, which becomes both Min and Max.
                if (Timestamp != 0)
                {
                    long idleTicks = newTimestamp - Timestamp;

                    // Update Min
                    if (idleTicks < Min)
                    {
                        Min = idleTicks;
                    }

                    // Update Max
                    if (idleTicks > Max)
                    {
                        Max = idleTicks;
                    }

                    CumulativeAmount += idleTicks;
                    Measurenments++;

                    // Keeps at most RollingWindowSize samples: adding the 101st sample drops the
                    // oldest one.
                    Last100.Enqueue(idleTicks);
                    if (Last100.Count > RollingWindowSize)
                    {
                        Last100.Dequeue();
                    }
                }

                // Stored on every call, including the first, so each sample measures from the call
                // just before it.
                Timestamp = newTimestamp;
            }

            /// <summary>
            /// Restores Min, Max and the lifetime totals to their starting values. Timestamp and
            /// the rolling window are left as they are, so the next tick still gives an interval
            /// and the rolling average keeps its earlier samples.
            /// </summary>
            public void Reset()
            {
                Min = long.MaxValue;
                Max = long.MinValue;
                CumulativeAmount = 0;
                Measurenments = 0;
            }

            /// <summary>
            /// Before any sample, Min and Max still hold long.MaxValue and long.MinValue and are
            /// printed that way. The averages use integer division and fall back to 0 when there
            /// are no samples. For example, totals of 1001 over 2 samples give 500.
            /// </summary>
            public override string ToString()
            {
                return string.Concat(

                    "Min:", AspectHelperServerLayout.EnablePane(Min),

                    "  Max:", AspectHelperServerLayout.EnablePane(Max),

                    "  Lifetime average:", AspectHelperServerLayout.EnablePane(Measurenments == 0 ? 0 : CumulativeAmount/Measurenments),

                    "  Rolling average:", AspectHelperServerLayout.EnablePane(Last100.Count == 0 ? 0 : Last100.Sum()/Last100.Count));
            }
        }
    }

    /// <summary>
    /// Tracks one DispatcherOperation. It keeps the creation timestamp, the time the operation
    /// first became pending for processing, and the completion time, and from these it derives
    /// elapsed and processing times. It reads the operation's non-public name and callback by
    /// reflection.
    /// </summary>
    internal sealed class PackageFactory : IDisposable
    {
        /// <summary>
        /// Sentinel returned by UpdateDisk and ShowXmlFile when a processing time cannot be
        /// computed yet.
        /// </summary>
        public const int nextPropStore = -1;

        /// <summary>
        /// Volatile so ThrowIfDisposed, which reads it without the lock, sees the value set inside
        /// Dispose.
        /// </summary>
        private volatile bool _disposed; // To detect redundant calls

        private DispatcherOperation _operation;
        private string _name;
        private Delegate _method;

        /// <summary>
        /// Creation time in Stopwatch ticks. It is fixed for the object's lifetime and
        /// NavigateDialog measures from it.
        /// </summary>
        public readonly long lastUri;

        /// <summary>
        /// Needs to be nullable because it is possible for a pending operation to go straight to executing.
        /// This is because the op is execute by dispatcher from another thread. The op will follow the
        /// expected: pending => executing => completed. BUT in certain circumstances the op can go from pending to completed, missing
        /// out for ever the ‘executing’ step.
        /// </summary>
        private long? _processingPendingTimestamp;

        /// <summary>
        /// Set once by MarkCompleted. A second completion makes MarkCompleted throw.
        /// </summary>
        private long? _completeTimestamp;

        /// <summary>
        /// Priority seen at the last update.
        /// </summary>
        private DispatcherPriority _lastPriority = DispatcherPriority.Invalid;

        /// <summary>
        /// Copied from the last priority seen when the Completed event fires, and stays Invalid if
        /// the operation never completes.
        /// </summary>
        private DispatcherPriority _priorityAtExecution;

        public PackageFactory(DispatcherOperation dispatcherOperation)
        {
            this.lastUri = Stopwatch.GetTimestamp();
            this.PriorityAtExecution = DispatcherPriority.Invalid;
            this._operation = dispatcherOperation;

            // Records the starting priority before subscribing to events, so the first priority
            // change is compared against a real value rather than the initial Invalid.
            this.EditDrive();

            this._operation.Completed += this.OnCompleted;
            this._operation.Aborted += this.OnAborted;
        }

        /// <summary>
        /// The property is read through reflection, so no index arguments are needed.
        /// </summary>
        private static readonly object[] NoArguments = new object[0];

        /// <summary>
        /// Both reflection lookups run once per type and are shared by all instances. They read
        /// non-public members of DispatcherOperation.
        /// </summary>
        private static readonly PropertyInfo NameProperty =
            typeof (DispatcherOperation).GetProperty(
                "Name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty);

        private static readonly FieldInfo MethodField =
            typeof (DispatcherOperation).GetField("_method", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty);

        public long? ProcessingPendingTimestamp
        {
            get { return this._processingPendingTimestamp; }
            private set { this._processingPendingTimestamp = value; }
        }

        /// <summary>
        /// Reads the name by reflection on first use and caches it. A null result is not cached, so
        /// it would be read again on the next call.
        /// </summary>
        public string SortReference
        {
            get
            {
                this.ThrowIfDisposed();

                // Cannot provide a Name setter for a private property (.net 3.0).
                return this._name ??
                       (this._name = (string) NameProperty.GetValue(this._operation, NoArguments));
            }
        }

        /// <summary>
        /// Caches the operation's callback delegate after the first reflective read, so later reads
        /// do not use reflection.
        /// </summary>
        public Delegate CleanAddin
        {
            get
            {
                this.ThrowIfDisposed();
                return this._method ?? (this._method = (Delegate) MethodField.GetValue(this._operation));
            }
        }

        /// <summary>
        /// Returns the callback's target instance, which is null when the callback is a static
        /// method.
        /// </summary>
        public object AttachNode
        {
            get
            {
                this.ThrowIfDisposed();
                return this.CleanAddin.Target;
            }
        }

        public DispatcherOperationStatus InsertSymbol
        {
            get
            {
                this.ThrowIfDisposed();
                return this._operation.Status;
            }
        }

        public DispatcherPriority PriorityAtExecution
        {
            get { return this._priorityAtExecution; }
            private set { this._priorityAtExecution = value; }
        }

        private void MarkCompleted()
        {
            if (this._completeTimestamp.HasValue)
            {
                throw new InvalidOperationException("Operation already completed");
            }

            this._completeTimestamp = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Raw Stopwatch ticks since construction, computed fresh on each read.
        /// </summary>
        public long NavigateDialog
        {
            get
            {
                this.ThrowIfDisposed();
                return Stopwatch.GetTimestamp() - this.lastUri;
            }
        }

        /// <summary>Elapsed time since the operation was created.</summary>
        public long CopyEmulator
        {
            // ToString prints this value with an "ms" suffix for pending operations.
            get { return AspectStream.SearchPartition(this.NavigateDialog); }
        }

        /// <summary>Elapsed ticks between callback finished and processing begun.</summary>
        /// <returns>-1 if operation has not started yet.</returns>
        public long UpdateDisk
        {
            get
            {
                this.ThrowIfDisposed();
                // Both timestamps must exist, otherwise -1 is returned. For example, pending at
                // 2000 and completed at 5000 give 3000 ticks; an operation that was aborted or
                // never became pending yields -1.
                return this._completeTimestamp.HasValue && this.ProcessingPendingTimestamp.HasValue
                           ? this._completeTimestamp.Value - this.ProcessingPendingTimestamp.Value
                           : PackageFactory.nextPropStore;
            }
        }

        /// <summary>Elapsed ticks between callback finished and processing begun.</summary>
        /// <returns>-1 if operation has not completed yet.</returns>
        public long ShowXmlFile
        {
            get
            {
                // Passes the -1 sentinel through unchanged so it is never converted as if it were
                // a real tick count.
                long processing = this.UpdateDisk;
                return processing == PackageFactory.nextPropStore
                           ? PackageFactory.nextPropStore
                           : AspectStream.SearchPartition(processing);
            }
        }

        /// <summary>
        /// Public entry point for priority tracking. Callers must invoke it whenever the
        /// operation's priority may have changed, because the pending timestamp is only updated
        /// here.
        /// </summary>
        public void EditDrive()
        {
            this.ThrowIfDisposed();
            this.UpdatePriority();
        }

        /// <summary>
        /// Compares DeployIcon for the previous and current priority. Going from true to false
        /// clears the pending timestamp while the operation is pending or executing. Going from
        /// false to true stamps the current time. Every other combination only stores the new
        /// priority.
        /// </summary>
        private void UpdatePriority()
        {
            DispatcherPriority currentPriority = this._operation.Priority;

            bool hasCurrentPriority = AspectStream.DeployIcon(currentPriority);
            DispatcherPriority pastPriority = this._lastPriority;

            if (AspectStream.DeployIcon(pastPriority))
            {
                if ( !hasCurrentPriority)
                {
                    // Aborted and Completed keep the timestamp, so UpdateDisk can still compute a
                    // processing time for a completed operation. Any status outside the four known
                    // ones throws.
                    switch (this.InsertSymbol)
                    {
                    case DispatcherOperationStatus.Aborted:
                        break;
                    case DispatcherOperationStatus.Completed:
                        // When completed it means it never went via executing (missed out the ‘excuting’ step).
                        break;
                    case DispatcherOperationStatus.Executing:
                    case DispatcherOperationStatus.Pending:
                        this.ProcessingPendingTimestamp = null;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                    }
                }
            }
            else
            {
                if (hasCurrentPriority)
                {
                    //Has not ever entered queue pending (since being created).

                    // When operations flow straight through this occurs.
                    this.ProcessingPendingTimestamp = Stopwatch.GetTimestamp();
                }
            }

            this._lastPriority = currentPriority;
        }

        private void Unsubscribe()
        {
            this._operation.Completed -= this.OnCompleted;
            this._operation.Aborted -= this.OnAborted;
        }

        /// <summary>
        /// Unsubscribes before MarkCompleted, so even if MarkCompleted throws on a repeated
        /// completion the handlers are already detached.
        /// </summary>
        private void OnCompleted(object sender, EventArgs e)
        {
            this.PriorityAtExecution = this._lastPriority;
            this.Unsubscribe();
            this.MarkCompleted();
        }

        /// <summary>
        /// An aborted operation never gets a completion timestamp, so its processing time stays at
        /// the -1 sentinel.
        /// </summary>
        private void OnAborted(object sender, EventArgs e)
        {
            this.Unsubscribe();
        }

        /// <summary>
        /// Builds "[name][priority][target]" followed by a status-specific suffix. Timer callbacks
        /// are prefixed with DispatcherTimer and may get a second line from AspectStream.LoadPage.
        /// Any other status throws ArgumentOutOfRangeException.
        /// </summary>
        public override string ToString()
        {
            this.ThrowIfDisposed();

            string description = string.Format("[{0}][{1}][{2}]", this.SortReference, this._operation.Priority, this.AttachNode);

            switch (this.InsertSymbol)
            {
            case DispatcherOperationStatus.Pending:
                description += string.Format("[posted {0}ms ago]", this.CopyEmulator);
                break;

            case DispatcherOperationStatus.Executing:
                description += string.Format("[executing]");
                break;

            case DispatcherOperationStatus.Completed:
                // For a completed operation that has no pending timestamp, this prints "-1ms to
                // complete".
                description += string.Format("[{0}ms to complete]", this.ShowXmlFile);
                break;

            case DispatcherOperationStatus.Aborted:
                description += string.Format("[aborted]");
                break;

            default:
                throw new ArgumentOutOfRangeException();
            }

            // ReSharper disable once InvertIf
            if (this.AttachNode is DispatcherTimer timer)
            {
                string r1 = "DispatcherTimer " + description;
                string r2 = AspectStream.LoadPage(timer);

                // The timer detail goes on a new line only when LoadPage returns non-empty text.
                return r2 != string.Empty ? string.Format("{0}\n{1}", r1, r2) : r1;
            }

            // No separator is inserted, so the result reads like
            // "DispatcherOperation[name][priority][target][aborted]".
            return "DispatcherOperation" + description;
        }

        #region Implementation of IDisposable

        /// <summary>
        /// Releases the resources used by this instance of the <see cref="T:System.Object"/> class.
        /// </summary>
        ~PackageFactory()
        {
            // Called with false, the dispose method does no work, since all its cleanup sits in
            // the disposing branch.
            this.Dispose(false);
        }

        /// <summary>
        /// Releases the resources used by this instance of the <see cref="T:System.Object"/> class.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// After disposal, members that call ThrowIfDisposed throw ObjectDisposedException.
        /// ProcessingPendingTimestamp and PriorityAtExecution do not check and still return their
        /// last values.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // The lock makes the disposed check and update one step, so a second call returns early.
            if (disposing)
            {
                lock (this)
                {
                    if (this._disposed)
                        return;

                    this._disposed = true;

                    // dispose-only, i.e. non-finalizable logic

                    this.Unsubscribe();
                    // Dropping these references releases the operation, name and callback for
                    // collection. Members that would use them are guarded by ThrowIfDisposed.
                    this._operation = null;
                    this._name = null;
                    this._method = null;
                }
            }
        }

        #endregion

        #region Threading Preconditions

        /// <summary>
        /// The debugger steps over this guard instead of into it.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(typeof (PackageFactory).ToString());
            }
        }

        #endregion
    }
}
