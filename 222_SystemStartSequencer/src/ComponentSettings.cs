namespace SystemStartSequencer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Threading;

    using Activator = global::Diagnostics.Activator;
    using SeverityTraceSource = PRIRORA.Severity.SeverityTraceSource;

    /// <summary>
    /// The RunnableProcess class provides a "helper" wrapper around the System.Diagnostics.Process 
    /// class.
    /// </summary>
    public class ComponentSettings : ComponentConverter, IDisposable
    {
        /// <summary>
        /// How long we wait for a process to be created when we check for it.
        /// </summary>
        private const int lineDisposed = 5 * 1000;

        /// <summary>
        /// How long we wait for a process to exit when we check for it.
        /// </summary>
        private const int keywordsDisposed = 5 * 1000;

        /// <summary>
        /// The argument flag that marks a process as restarted.
        /// </summary>
        private const string parentData = " -R";

        /// <summary>
        /// A value indicating whether we have started the process ourselves.
        /// </summary>
        private bool currentValues = false;

        /// <summary>
        /// The Process for the currently running task.
        /// </summary>
        private Process firstLock = null;

        /// <summary>
        /// The Process for the currently running stack dump.
        /// </summary>
        private Process namesInstance;

        /// <summary>
        /// The name of the process being stack dumped.
        /// </summary>
        private string colorToken;

        /// <summary>
        /// The massaged data we've received from the stack dump process.
        /// </summary>
        private List<string> previousUri;

        /// <summary>
        /// The Process for the currently running GC dump.
        /// </summary>
        private Process valuesCount;

        /// <summary>
        /// The name of the process being GC dumped.
        /// </summary>
        private string propStoreAvailable;

        /// <summary>
        /// A value indicating whether we should redirect the process output to our output.
        /// </summary>
        private readonly bool generatorDisposed;

        /// <summary>
        /// The SortQueue that this RunnableProcess belongs to.
        /// </summary>
        private readonly AssistantScope previousFilter;

        /// <summary>
        /// The working directory to run in, or null if it is to be the PRIRORA directory.
        /// </summary>
        private string addressEnabled;

        /// <summary>
        /// The name of the file to run.
        /// </summary>
        private string parentPropStore;

        /// <summary>
        /// The arguments we are using to start the process.
        /// </summary>
        private string valuesInitialized;

        /// <summary>
        /// The expected process name.
        /// </summary>
        private string keywordsList;

        /// <summary>
        ///  A Trace Source for the RunnableProcess.
        /// </summary>
        private static readonly SeverityTraceSource queryAvailable = new SeverityTraceSource("RunnableProcess", SourceLevels.Information, true, false);

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentSettings"/> class.
        /// </summary>
        /// <param name="previousCaption">
        /// The name of the file to run.
        /// </param>
        /// <param name="url">
        /// The arguments to use when running.
        /// </param>
        /// <param name="wrapperMap">
        /// Whether to create a window for the command (i.e. is it likely to output stuff).
        /// </param>
        /// <param name="firstOutput">
        /// The SortQueue this process is being run on.
        /// </param>
        public ComponentSettings(string previousCaption, string url, bool wrapperMap, AssistantScope firstOutput)
        {
            this.FileName = previousCaption;
            this.Arguments = url;
            this.ProcessName = Path.GetFileNameWithoutExtension(previousCaption);
            this.generatorDisposed = wrapperMap;
            this.previousFilter = firstOutput;
            this.currentValues = false;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the working directory to run in, or null if it is to be the PRIRORA directory.
        /// </summary>
        public string WorkingDirectory
        {
            get
            {
                return this.addressEnabled;
            }

            set
            {
                this.addressEnabled = value;
            }
        }

        /// <summary>
        /// Gets the name of the file that this task will run.
        /// </summary>
        public string FileName
        {
            get
            {
                return this.parentPropStore;
            }
            private set
            {
                this.parentPropStore = value;
            }
        }

        /// <summary>
        /// Gets or sets the arguments we are using to start the process.
        /// </summary>
        private string Arguments
        {
            get
            {
                return this.valuesInitialized;
            }
            set
            {
                this.valuesInitialized = value;
            }
        }

        /// <summary>
        /// Gets the name that this process will be detected as.
        /// </summary>
        private string ProcessName
        {
            get
            {
                return this.keywordsList;
            }

            set
            {
                this.keywordsList = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the process is running.
        /// </summary>
        public bool IncreaseDisk
        {
            get
            {
                // The same monitor is used by the start, stop, attach and wait paths, so this
                // never sees a half-replaced firstLock.
                lock (this)
                {
                    // A process counts as running only until it has exited, whether we started it
                    // or attached to it.
                    return this.firstLock != null && !this.firstLock.HasExited;
                }
            }
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Runs the command.
        /// </summary>
        public void ShowMethod()
        {
            this.ShowMethod(false);
        }

        /// <summary>
        /// Stops the process.
        /// </summary>
        public void QuoteEditor()
        {
            this.ShowMethod(true);
        }

        /// <summary>
        /// Stops the process if it is running, and starts it again.
        /// </summary>
        /// <param name="previousCaption">
        /// If we should restart the process.
        /// </param>
        private void ShowMethod(bool previousCaption)
        {
            lock (this)
            {
                var unstarted = false;
                try
                {
                    // Any current process is stopped first, which may block for up to
                    // keywordsDisposed plus a kill.
                    if (this.firstLock != null)
                    {
                        this.QuoteDockingPane();
                    }

                    // The flag goes on only the first time this AssistantScope restarts; later
                    // restarts reuse Arguments, which already end in " -R".
                    if (!this.previousFilter.Restarted)
                    {
                        if (previousCaption)
                        {
                            this.previousFilter.Restarted = true;
                            // This changes Arguments for good, so later CheckGroup matching
                            // expects the flagged command line.
                            this.Arguments += ComponentSettings.parentData;
                        }
                    }

                    this.firstLock = new Process();
                    unstarted = true;

                    var i = new ProcessStartInfo();
                    i.CreateNoWindow = true;
                    i.UseShellExecute = false;
                    i.FileName = this.FileName;
                    i.WindowStyle = ProcessWindowStyle.Hidden;
                    i.Arguments = this.Arguments;
                    i.RedirectStandardOutput = this.generatorDisposed;
                    i.RedirectStandardError = this.generatorDisposed;
                    i.RedirectStandardInput = false;
                    var startInfo = i;
                    if (!string.IsNullOrWhiteSpace(this.WorkingDirectory))
                    {
                        startInfo.WorkingDirectory = this.WorkingDirectory;
                    }

                    queryAvailable.TraceEvent(TraceEventType.Information, 0, "Start: {0} process with name \"{1}\" in working directory \"{2}\"", previousCaption ? "restarting" : "starting", this.FileName, this.WorkingDirectory);

                    this.firstLock.StartInfo = startInfo;
                    this.firstLock.OutputDataReceived += this.CheckTeltanex;
                    this.firstLock.ErrorDataReceived += this.GenerateOutline;
                    this.firstLock.Start();
                    unstarted = false;
                    // Asynchronous reads may only begin when the streams are redirected; calling
                    // them otherwise throws.
                    if (this.generatorDisposed)
                    {
                        this.firstLock.BeginErrorReadLine();
                        this.firstLock.BeginOutputReadLine();
                    }

                    // Set straight after Start so that IncreaseDisk and DisableFunction treat this
                    // process as one we own, even if it later exits.
                    this.currentValues = true;

                    // TickCount wraps after about 24.9 days of uptime, and the deadline sum can
                    // then overflow and end the wait early or never.
                    var s = Environment.TickCount;
                    Process[] instances;
                    this.CheckGroup(out instances);

                    // Unfortunately some processes take time to spawn, also if the executable is a stub for the real 
                    // thing, then this process would have quit, so we need the real one:
                    while (instances.Length == 0 && Environment.TickCount < s + ComponentSettings.lineDisposed)
                    {
                        Thread.Sleep(500);
                        this.CheckGroup(out instances);
                    }

                    var w = Environment.TickCount;

                    queryAvailable.TraceEvent(TraceEventType.Information, 0, "Start: waited {0}ms for \"{1}\" to {2}", w - s, this.FileName, previousCaption ? "restart" : "start");
                }
                catch (Exception e)
                {
                    queryAvailable.TraceEvent(TraceEventType.Error, 0, "Start: cannot {0} \"{1}\" in working directory \"{2}\" because \"{3}\"", previousCaption ? "restart" : "start", this.FileName, this.WorkingDirectory, e.Message);
                    if (unstarted)
                    {
                        this.firstLock.Dispose();
                        this.firstLock = null;
                    }
                }
            }
        }

        /// <summary>
        /// Stops the process if it is running.
        /// </summary>
        public void QuoteDockingPane()
        {
            lock (this)
            {
                if (this.firstLock != null)
                {
                    if (!this.firstLock.HasExited)
                    {
                        queryAvailable.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "Stop: wait for process ID {0}, name {1} to exit",
                            this.firstLock.Id,
                            this.firstLock.ProcessName);
                        // Gives the process up to keywordsDisposed (5000 ms) to exit on its own
                        // before it is killed; nothing here asks it to close.
                        this.BuildDatabase(ComponentSettings.keywordsDisposed);

                        if (!this.firstLock.HasExited)
                        {
                            queryAvailable.TraceEvent(
                                TraceEventType.Information, 
                                0, 
                                "Stop: killing process ID {0}, name {1}", 
                                this.firstLock.Id, 
                                this.firstLock.ProcessName);
                            this.firstLock.Kill();
                        }
                    }

                    // The Process is disposed whether we started it or attached to it; after this
                    // firstLock is null and IncreaseDisk reports false.
                    this.firstLock.Dispose();
                    this.firstLock = null;
                }
            }
        }

        /// <summary>
        /// Attaches to a process, stopping and disposing of any previously running process.
        /// </summary>
        /// <param name="previousCaption">
        /// The process to attach to.
        /// </param>
        private void DisposePage(Process previousCaption)
        {
            // Reads Id and ProcessName before taking the lock; these throw if the process has
            // already exited.
            queryAvailable.TraceEvent(TraceEventType.Information, 0, "Attach: attach to process ID {0} name \"{1}\"", previousCaption.Id, previousCaption.ProcessName);
            lock (this)
            {
                // Re-attaching to the same process ID keeps the process running without stopping
                // it, and the old Process object is disposed before being replaced.
                if (this.firstLock != null && this.firstLock.Id != previousCaption.Id)
                {
                    this.QuoteDockingPane();
                }
                else if (this.firstLock != null && this.firstLock != previousCaption)
                {
                    this.firstLock.Dispose();
                }

                // currentValues is left as it was, so an attached process is not treated as one we
                // started.
                this.firstLock = previousCaption;
            }

            ConditionScope.FreeSelection.ToggleQueue(this.previousFilter.Id);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the command line for the process with the specified process ID.
        /// </summary>
        /// <param name="previousCaption">
        /// The ProcessID to get the command line for.
        /// </param>
        /// <param name="url">
        /// Where to store the command line we get.
        /// </param>
        /// <returns>
        /// True if it was read OK.
        /// </returns>
        private static bool ShowDrive(int previousCaption, out List<string> url)
        {
            var code = true;
            url = new List<string>();

            try
            {
                // The process ID is an int, so the formatted WQL query cannot hold any other text.
                var query = string.Format("select CommandLine from Win32_Process where ProcessId='{0}'", previousCaption);
                using (var searcher = new ManagementObjectSearcher(query))
                {
                    using (var processes = searcher.Get())
                    {
                        // The query matches at most one process; the list is empty if it has
                        // exited, and an entry is null if the command line cannot be read.
                        url.AddRange(processes.OfType<ManagementObject>().Select(ComponentSettings.ReduceActivity));
                    }
                }
            }
            catch (Exception e)
            {
                // On failure url is still a usable empty list, so callers can call FirstOrDefault
                // without a null check.
                queryAvailable.TraceEvent(TraceEventType.Error, 0, "GetCommandLine: failed with \"{0}\"", e.Message);
                code = false;
            }

            return code;
        }

        /// <summary>
        /// Gets the command line arguments for the process with the specified process ID.
        /// </summary>
        /// <param name="previousCaption">
        /// The ProcessID to get the command line arguments for.
        /// </param>
        /// <param name="url">
        /// Where to store the command line arguments we get.
        /// </param>
        /// <param name="wrapperMap">
        /// Whether we are trying to log the command line or just finding its arguments
        ///  (for tracing purposes).
        /// </param>
        /// <returns>
        /// True if it was read OK.
        /// </returns>
        private bool GenerateNode(int previousCaption, out string url, bool wrapperMap = false)
        {
            url = null;
            var code = true;

            try
            {
                var dataLevel = TraceEventType.Verbose;
                if (wrapperMap)
                {
                    dataLevel = TraceEventType.Information;
                }

                List<string> commandLine;
                code = ComponentSettings.ShowDrive(previousCaption, out commandLine);

                var item = commandLine.FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(item))
                {
                    queryAvailable.TraceEvent(dataLevel, 0, "GetCommandLineArguments got \"{0}\"", item);

                    var index = item.IndexOf(".exe\"", StringComparison.Ordinal);
                    // The slice starts one character past the closing quote after ".exe", skipping
                    // the separating space. For "\"C:\\a\\b.exe\" -x", index is 8 and the result
                    // is "-x". A bare unquoted path never matches, so url stays null and only a
                    // run with empty Arguments can match it.
                    if (index > 0 && index + ".exe\"".Length + 1 <= item.Length)
                    {
                        url = item.Substring(index + ".exe\"".Length + 1);
                    }
                }
            }
            catch (Exception e)
            {
                queryAvailable.TraceEvent(TraceEventType.Error, 0, "GetCommandLineArguments: Failed with {0}", e.Message);
                code = false;
            }

            return code;
        }

        /// <summary>
        /// Finds any process matching our process name and arguments.
        /// </summary>
        /// <param name="previousCaption">
        /// The List of Process objects to put any found processes into.
        /// </param>
        /// <param name="url">
        /// True if we want to display extra detailed tracing about the process.
        /// </param>
        /// <returns>
        /// True if it worked, false if I didn't.
        /// </returns>
        public bool CheckGroup(out Process[] previousCaption, bool url = false)
        {
            var code = true;
            var list = new List<Process>();
            try
            {
                var dataLevel = TraceEventType.Verbose;
                if (url)
                {
                    dataLevel = TraceEventType.Information;
                }

                queryAvailable.TraceEvent(dataLevel, 0, "GetProcess: for process with name \"{0}\"", this.ProcessName);

                // Matching is by executable name without extension, as stored in ProcessName at
                // construction.
                var processes = Process.GetProcessesByName(this.ProcessName);
                foreach (var p in processes)
                {
                    if (!p.HasExited)
                    {
                        string commandLineArgs;
                        code = this.GenerateNode(p.Id, out commandLineArgs, url);
                        // One failed command-line lookup stops the scan, so processes after it are
                        // not checked, and false is returned with only the matches found so far.
                        if (!code)
                        {
                            break;
                        }

                        queryAvailable.TraceEvent(
                            dataLevel, 
                            0, 
                            "GetProcess: for process with name \"{0}\" found one with args \"{1}\"", 
                            this.ProcessName, 
                            commandLineArgs);
                        // Null and whitespace count as equal here, so a process started with no
                        // arguments matches an empty Arguments setting; otherwise the comparison
                        // is exact and ordinal, and an extra space makes the process not match.
                        if ((string.IsNullOrWhiteSpace(commandLineArgs) && string.IsNullOrWhiteSpace(this.Arguments))
                            || commandLineArgs == this.Arguments)
                        {
                            queryAvailable.TraceEvent(
                                dataLevel, 
                                0, 
                                "GetProcess: for process with name \"{0}\" args match with \"{1}\" so add to list.", 
                                this.ProcessName, 
                                this.Arguments);
                            list.Add(p);
                        }
                        else
                        {
                            queryAvailable.TraceEvent(
                                dataLevel, 
                                0, 
                                "GetProcess: for process with name \"{0}\" args DON'T match with \"{1}\".", 
                                this.ProcessName, 
                                this.Arguments);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                queryAvailable.TraceEvent(TraceEventType.Error, 0, "GetProcess: Failed with {0}", e.Message);
                code = false;
            }

            previousCaption = list.ToArray();
            return code;
        }

        /// <summary>
        /// Determines if an existing process has the PRIRORA restarted flag passed in it or not.
        /// </summary>
        /// <returns>
        /// True if it worked, false if we failed to enumerate the processes.
        /// </returns>
        private bool DisposeQueue()
        {
            queryAvailable.TraceEvent(
                TraceEventType.Information, 
                0, 
                "CheckExistingProcessesForRestartFlag: check existing \"{0}\" processes for \"{1}\" argument", 
                this.ProcessName, 
                ComponentSettings.parentData);

            var code = true;
            try
            {
                var processes = Process.GetProcessesByName(this.ProcessName);
                foreach (var p in processes)
                {
                    if (!p.HasExited)
                    {
                        string commandLineArgs;
                        // The result is overwritten on every iteration, so only the last process's
                        // lookup decides the return value; an earlier failure is hidden by a later
                        // success.
                        code = this.GenerateNode(p.Id, out commandLineArgs);
                        // Only a trailing " -R" counts as the restart flag; the same text in the
                        // middle of the arguments is ignored.
                        if (!string.IsNullOrWhiteSpace(commandLineArgs)
                            && commandLineArgs.Length >= ComponentSettings.parentData.Length)
                        {
                            var flag = commandLineArgs.Substring(commandLineArgs.Length - ComponentSettings.parentData.Length);
                            if (flag == ComponentSettings.parentData)
                            {
                                queryAvailable.TraceEvent(
                                    TraceEventType.Information,
                                    0,
                                    "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" containing \"{2}\"",
                                    this.ProcessName,
                                    commandLineArgs,
                                    flag);

                                var after = commandLineArgs.Substring(0, commandLineArgs.Length - ComponentSettings.parentData.Length);
                                // The flag is only taken over when the rest of the arguments
                                // equals ours exactly, so a restarted copy of a different instance
                                // of the same program is not claimed.
                                if (after == this.Arguments)
                                {
                                    queryAvailable.TraceEvent(
                                        TraceEventType.Information,
                                        0,
                                        "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" which matches our Arguments. Marking as restarted.",
                                        this.ProcessName,
                                        commandLineArgs);

                                    this.previousFilter.Restarted = true;
                                    // Appending the flag makes Arguments match the running copy's
                                    // command line, so the CheckGroup call that follows in
                                    // DisableFunction finds and attaches to it. Restarted is set
                                    // as well, so the flag is appended at most once per
                                    // AssistantScope.
                                    this.Arguments += ComponentSettings.parentData;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                queryAvailable.TraceEvent(
                    TraceEventType.Error, 
                    0, 
                    "CheckExistingProcessesForRestartFlag: Failed with {0}", 
                    e.Message);
                code = false;
            }

            return code;
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Either runs the command given (stopping any previously running process if needed),  or if it detects 
        /// that the name and command given exists already, attaches to it.
        /// </summary>
        public void DisableFunction()
        {
            var worked = true;

            // Once the AssistantScope is marked restarted, Arguments already carry " -R" and the
            // scan would add it again, so it is skipped.
            if (!this.previousFilter.Restarted)
            {
                worked = this.DisposeQueue();
            }

            if (!worked)
            {
                queryAvailable.TraceEvent(TraceEventType.Error, 0, "AttachOrStart: Failed to check existing process for restart flag.");
                return;
            }

            Process[] before;
            worked = this.CheckGroup(out before, true);

            if (!worked)
            {
                queryAvailable.TraceEvent(TraceEventType.Error, 0, "AttachOrStart: Failed to get processes");
                return;
            }

            // Attaching to the first match wins over starting a new copy; any further matching
            // processes are left as they are.
            if (before.Length > 0)
            {
                queryAvailable.TraceEvent(TraceEventType.Information, 0, "AttachOrStart: Found existing process for {0}", this.previousFilter.Id);
                this.DisposePage(before[0]);
            }
            else
            {
                // A copy we started ourselves that is no longer found is started again with the
                // restart flag; one we never started is started plainly.
                if (this.currentValues)
                {
                    this.QuoteEditor();
                }
                else
                {
                    this.ShowMethod();
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Prints the output to the console.
        /// </summary>
        /// <param name="previousCaption">
        /// The sender of the event.
        /// </param>
        /// <param name="url">
        /// The event args.
        /// </param>
        private void GenerateOutline(object previousCaption, DataReceivedEventArgs url)
        {
            Console.WriteLine(url.Data);
        }

        /// <summary>
        /// Prints the output to the console.
        /// </summary>
        /// <param name="previousCaption">
        /// The sender of the event.
        /// </param>
        /// <param name="url">
        /// The event args.
        /// </param>
        private void CheckTeltanex(object previousCaption, DataReceivedEventArgs url)
        {
            Console.WriteLine(url.Data);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Waits for Process to exit.
        /// </summary>
        /// <param name="previousCaption">
        /// The maximum amount of time, in milliseconds, to wait for the process to exit.
        /// </param>
        private void BuildDatabase(int previousCaption)
        {
            var worked = true;
            lock (this)
            {
                if (this.firstLock != null)
                {
                    var tickCount = Environment.TickCount;
                    if (!this.firstLock.HasExited)
                    {
                        // WaitForExit returns false on timeout; the caller decides whether to
                        // kill.
                        worked = this.firstLock.WaitForExit(previousCaption);
                    }

                    var tickCount2 = Environment.TickCount;
                    queryAvailable.TraceEvent(TraceEventType.Information, 0, "Wait for exit for \"{0}\" took {1} success {2}", this.firstLock.ProcessName, tickCount2 - tickCount, worked);
                }
            }
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Stops any running process.
        /// </summary>
        public void Dispose()
        {
            // Dispose stops the process even if it was attached rather than started by us.
            this.QuoteDockingPane();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Stores the output from the stack dump process line by line.
        /// </summary>
        /// <param name="previousCaption">
        /// The sender of the event.
        /// </param>
        /// <param name="url">
        /// The event args.
        /// </param>
        private void UncheckMenuItem(object previousCaption, DataReceivedEventArgs url)
        {
            try
            {
                // Output events can still arrive after CloseVector has set the list to null, so
                // late lines are dropped.
                var list = this.previousUri;
                if (list != null)
                {
                    lock (list)
                    {
                        list.Add(url.Data);
                    }
                }
            }
            catch (Exception e)
            {
                queryAvailable.TraceEvent(TraceEventType.Error, 0, "DumpDataReceived: failed with exception: {0}", e);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Starts the stack dump process.
        /// </summary>
        internal void TestLine()
        {
            // A stack dump is only attempted when the AssistantScope's bitness is known; it picks
            // the x86 or x64 dump tool to suit the target.
            if (this.firstLock != null && !this.firstLock.HasExited && this.previousFilter.ProcessBitness != default(GroupInvoker))
            {
                queryAvailable.TraceEvent(TraceEventType.Information, 0, "StartStackDump: attempt to attach to process ID {0} name \"{1}\" to get a stack trace", this.firstLock.Id, this.firstLock.ProcessName);

                var s = Environment.TickCount;

                this.colorToken = this.firstLock.ProcessName;
                // A fresh list each time; output lines are added to it from the reader threads
                // until CloseVector clears it.
                this.previousUri = new List<string>();

                this.namesInstance = new Process();

                var i = new ProcessStartInfo();
                i.CreateNoWindow = true;
                i.UseShellExecute = false;
                i.FileName = this.previousFilter.ProcessBitness == GroupInvoker.url ? "StackDumpx86.exe" : "StackDumpx64.exe";
                i.Arguments = this.firstLock.Id.ToString(CultureInfo.InvariantCulture);
                i.RedirectStandardOutput = true;
                i.RedirectStandardInput = false;
                i.RedirectStandardError = true;
                var s1 = i;
                this.namesInstance.StartInfo = s1;

                this.namesInstance.OutputDataReceived += this.UncheckMenuItem;
                this.namesInstance.ErrorDataReceived += this.UncheckMenuItem;
                this.namesInstance.Start();
                this.namesInstance.BeginErrorReadLine();
                this.namesInstance.BeginOutputReadLine();

                var w = Environment.TickCount;

                queryAvailable.TraceEvent(TraceEventType.Information, 0, "StartStackDump: start stack trace took {0}ms", w - s);
            }
        }

        /// <summary>
        /// Finishes the stack dump processing.
        /// </summary>
        internal void CloseVector()
        {
            if (this.namesInstance != null)
            {
                var s = Environment.TickCount;
                // The dump gets at most 2 s; anything still running after that is killed and its
                // partial output is printed.
                var success = this.namesInstance.WaitForExit(2 * 1000);
                var w = Environment.TickCount;
                queryAvailable.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "WaitForStackDumpAndShow: waited {0}ms for stack trace process for \"{1}\" to {2}.",
                    w - s,
                    this.colorToken,
                    success ? "complete" : "fail to exit");

                if (!this.namesInstance.HasExited)
                {
                    this.namesInstance.Kill();
                }

                this.namesInstance.Dispose();
                this.namesInstance = null;
                // The list is taken and the field cleared before printing, so late output events
                // find null and do not change the collection during the foreach.
                var data = this.previousUri;
                this.previousUri = null;

                queryAvailable.TraceEvent(TraceEventType.Information, 0, "#### Stack trace for \"{0}\" starts... ####", this.colorToken);
                lock (data)
                {
                    foreach (var line in data)
                    {
                        Console.WriteLine(line);
                    }
                }

                queryAvailable.TraceEvent(TraceEventType.Information, 0, "#### Stack trace for \"{0}\" ends. ####", this.colorToken);
                this.colorToken = null;
            }
            else
            {
                queryAvailable.TraceEvent(TraceEventType.Error, 0, "WaitForStackDumpAndShow: cannot wait for dump process as it is null.");
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Starts the GC dump process.
        /// </summary>
        /// <returns>
        /// True if the dump is started (and needs to be waited for).
        /// </returns>
        internal bool EnableResource()
        {
            var actionQueued = false;
            if (this.firstLock != null && !this.firstLock.HasExited)
            {
                queryAvailable.TraceEvent(TraceEventType.Information, 0, "StartGcDump: attempt to GC dump process ID {0} name \"{1}\"", this.firstLock.Id, this.firstLock.ProcessName);
                // The GC dump relies on the fixed path C:\PRIRORA\Utils\PerfView.exe; without it
                // nothing is started and false is returned.
                if (File.Exists("C:\\PRIRORA\\Utils\\PerfView.exe"))
                {
                    var s = Environment.TickCount;
                    var perfViewLog = "C:\\PRIRORA\\PerfView.log";
                    // The log file is deleted first so it only holds the output of this snapshot.
                    if (File.Exists(perfViewLog))
                    {
                        File.Delete(perfViewLog);
                    }

                    // A per-second time stamp keeps file names distinct; two dumps of the same
                    // process within one second would share a name.
                    var dumpFile = string.Format(
                        "{0}_{1}.gcdump",
                        this.firstLock.ProcessName,
                        DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));
                    dumpFile = Path.Combine("C:\\PRIRORA", dumpFile);

                    this.propStoreAvailable = this.firstLock.ProcessName;

                    this.valuesCount = new Process();

                    var i = new ProcessStartInfo();
                    i.CreateNoWindow = true;
                    i.UseShellExecute = false;
                    i.FileName = "C:\\PRIRORA\\Utils\\PerfView.exe";
                    // The target is given by name, so with several processes of that name the
                    // snapshot may not be of the one attached here.
                    i.Arguments = string.Format("/logFile={0} HeapSnapshot {1} {2}", perfViewLog, this.firstLock.ProcessName, dumpFile);
                    i.RedirectStandardOutput = false;
                    i.RedirectStandardInput = false;
                    i.RedirectStandardError = false;
                    var s1 = i;

                    this.valuesCount.StartInfo = s1;
                    this.valuesCount.Start();
                    actionQueued = true;
                    var w = Environment.TickCount;

                    queryAvailable.TraceEvent(TraceEventType.Information, 0, "StartGcDump: start GC dump took {0}ms", w - s);
                }
                else
                {
                    queryAvailable.TraceEvent(TraceEventType.Information, 0, "StartGcDump: dump utility {0} not found, not doing dump", "C:\\PRIRORA\\Utils\\PerfView.exe");
                }
            }

            return actionQueued;
        }

        /// <summary>
        /// Finishes GC dump processing.
        /// </summary>
        internal void QuoteForm()
        {
            if (this.valuesCount != null)
            {
                var s = Environment.TickCount;
                // Heap snapshots are slow, so the wait is up to 300 s (five minutes) before the
                // dump tool is killed.
                var success = this.valuesCount.WaitForExit(300 * 1000);
                var w = Environment.TickCount;
                queryAvailable.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "WaitForGcDump: waited {0}ms for GC dump process for \"{1}\" to {2}.",
                    w - s,
                    this.propStoreAvailable,
                    success ? "complete" : "fail to exit");

                if (!this.valuesCount.HasExited)
                {
                    this.valuesCount.Kill();
                }

                this.valuesCount.Dispose();
                this.valuesCount = null;
                this.propStoreAvailable = null;
            }
            else
            {
                queryAvailable.TraceEvent(TraceEventType.Information, 0, "WaitForGcDump: cannot wait for dump process as it is null.");
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the CPU performance data from the running process.
        /// </summary>
        public void DisableProcess()
        {
            try
            {
                if (this.firstLock == null)
                {
                    Console.WriteLine("Can't get memory stats for \"{0}\" as it is not running or we are not attached.", this.ProcessName);
                }
                else
                {
                    // Refresh drops cached values so the figures below are current; it throws for
                    // a process that has exited, which the catch below traces.
                    this.firstLock.Refresh();
                    Console.WriteLine("Memory stats for \"{0}\"", this.firstLock);
                    Console.WriteLine("  Peak physical memory usage: {0}", Activator.EditView(this.firstLock.PeakWorkingSet64));
                    Console.WriteLine("  Physical memory usage: {0}", Activator.EditView(this.firstLock.WorkingSet64));
                    Console.WriteLine("  Base priority: {0}", this.firstLock.BasePriority);
                    Console.WriteLine("  Priority class: {0}", this.firstLock.PriorityClass);
                    Console.WriteLine("  User processor time: {0}", this.firstLock.UserProcessorTime);
                    Console.WriteLine("  Privileged processor time: {0}", this.firstLock.PrivilegedProcessorTime);
                    Console.WriteLine("  Total processor time: {0}", this.firstLock.TotalProcessorTime);
                    Console.WriteLine("  PagedSystemMemorySize64: {0}", Activator.EditView(this.firstLock.PagedSystemMemorySize64));
                    Console.WriteLine("  PagedMemorySize64: {0}", Activator.EditView(this.firstLock.PagedMemorySize64));
                }
            }
            catch (Exception e)
            {
                queryAvailable.TraceEvent(
                    TraceEventType.Error, 
                    0, 
                    "ShowMemoryStats: Failed to show memory stats for \"{0}\" got exception: {1}", 
                    this.ProcessName, 
                    e);
            }
        }

        /// <summary>
        /// Helper method for Linq select.
        /// </summary>
        /// <param name="previousCaption">
        /// The process to reduce.
        /// </param>
        /// <returns>
        /// The command line of the process.
        /// </returns>
        private static string ReduceActivity(ManagementObject previousCaption)
        {
            return (string)previousCaption["CommandLine"];
        }
        #endregion
    }
}
