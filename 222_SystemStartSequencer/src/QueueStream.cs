using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;

namespace SystemStartSequencer
{
    using FormQueue;
    using PRIRORA.Severity;

    using Utils;

    /// <summary>
    /// Hold information for a phoenix start manager managed and controlled executable.
    /// </summary>
    public class QueueStream : ToolboxEditor, IDisposable
    {
        #region Class Fields
        /// <summary>
        /// The time in milliseconds to wait for a started process to appear.
        /// </summary>
        const int StartWaitTimeoutMs = 5000;

        /// <summary>
        /// The time in milliseconds to wait for a process to exit before it is killed.
        /// </summary>
        const int StopWaitTimeoutMs = 5000;

        /// <summary>
        /// The trace source for this class.
        /// </summary>
        static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RunnableProcess", SourceLevels.Information);

        /// <summary>
        /// The command line argument to indicate restart.
        /// </summary>
        const string RestartArgument = " -R";
        #endregion

        #region Instance Fields
        /// <summary>
        /// Indicates that this instance has started the process.
        /// </summary>
        bool started;

        /// <summary>
        /// The managed process, either started by this instance or attached to. Access is guarded
        /// by lock(this).
        /// </summary>
        Process process;

        /// <summary>
        /// The process producing a stack dump.
        /// </summary>
        Process stackDumpProcess;

        /// <summary>
        /// The name of the process the stack dump is taken from.
        /// </summary>
        string stackDumpProcessName;

        /// <summary>
        /// The lines received from the stack dump process.
        /// </summary>
        List<string> stackDumpLines;

        /// <summary>
        /// The process producing a GC dump.
        /// </summary>
        Process gcDumpProcess;

        /// <summary>
        /// The name of the process the GC dump is taken from.
        /// </summary>
        string gcDumpProcessName;

        /// <summary>
        /// Redirect support for this runnable process
        /// </summary>
        readonly bool redirectOutput;

        /// <summary>
        /// The description of the managed process, holding its ID, restart state and bitness.
        /// </summary>
        readonly AssemblyScope processInfo;

        /// <summary>
        /// The working directory of the exe we will execute.
        /// </summary>
        string workingDirectory;

        /// <summary>
        /// The Name of the executable we will create a process for.
        /// </summary>
        string fileName;

        /// <summary>
        /// The args to supply to the exe we will execute e.g. " -xyz"
        /// </summary>
        string arguments;

        /// <summary>
        /// Event for process exit.
        /// </summary>
        public event EventHandler optionsToken;

        /// <summary>
        /// The name of the process in task manager
        /// </summary>
        string processName;
        #endregion

        #region Constructors
        public QueueStream(string currentCategory, string generatorHeader, bool filterInitialized, AssemblyScope firstUserData)
        {
            FileName = currentCategory;
            Arguments = generatorHeader;
            // GetProcessesByName takes the name without extension, e.g. "C:\x\app.exe" gives
            // "app".
            ProcessName = Path.GetFileNameWithoutExtension(currentCategory);
            redirectOutput = filterInitialized;
            processInfo = firstUserData;
            started = false;
        }
        #endregion

        #region Class Properties
        /// <summary>
        /// Gets or sets the working directory.
        /// </summary>
        /// <value>
        /// The working directory.
        /// </value>
        public string WorkingDirectory
        {
            get => workingDirectory;

            set => workingDirectory = value;
        }

        /// <summary>
        /// Gets the name of the executable to start, e.g. d:\current\pha\phx.exe
        /// </summary>
        /// <value>
        /// The full pathname of the file.
        /// </value>
        public string FileName
        {
            get => fileName;

            private set => fileName = value;
        }

        /// <summary>
        /// Gets the args, as a single string.
        /// </summary>
        /// <value>The arguments.</value>
        string Arguments
        {
            get => arguments;

            set => arguments = value;
        }

        /// <summary>
        /// Gets the process name.
        /// </summary>
        /// <value>The name of the process.</value>
        string ProcessName
        {
            get => processName;

            set => processName = value;
        }

        /// <summary>
        /// Gets a value indicating whether the process for this instance is running.
        /// Uses both the started flag and a direct check on the process state.
        /// </summary>
        public bool JoinGroup
        {
            get
            {
                lock (this)
                {
                    if (process == null)
                    {
                        return false;
                    }

                    // A process set without started was attached, not started here. It is reported
                    // as running until HasExited shows it has ended.
                    if (!started)
                    {
                        return !process.HasExited;
                    }

                    return !process.HasExited;
                }
            }
        }
        #endregion

        #region Instance Methods
        /// <summary>
        /// Adds the given command line argument to the list of command line arguments for the process when it will next
        /// be started.
        /// </summary>
        public void ViewTemplate(string currentCategory)
        {
            // The leading space lets arguments be concatenated directly, e.g. "x" added to " -a"
            // gives " -a x". A trailing space is added to both sides so only a whole argument counts as present.
            currentCategory = " " + currentCategory;

            if (!(Arguments + " ").Contains(currentCategory + " "))
            {
                Arguments += currentCategory;
            }

            traceSource.TraceEvent(
                TraceEventType.Information,
                0,
                "{0}: Added command line arg{1} to start up command line arguments, they are now {2}",
                "SetCommandLineArg",
                currentCategory,
                Arguments);
        }

        /// <summary>
        /// Removes the given command line argument from our list of command line arguments for when the process is next
        /// started.
        /// </summary>
        public void CloneDialog(string currentCategory)
        {
            currentCategory = " " + currentCategory;

            if (Arguments.Contains(currentCategory))
            {
                // Every whole occurrence of the spaced argument is removed, not just the first.
                Arguments = RemoveWholeArgument(Arguments, currentCategory);
            }

            traceSource.TraceEvent(
                TraceEventType.Information,
                0,
                "{0}: Removed command line arg{1} from start up command line arguments, they are now {2}",
                "RemoveCommandLineArg",
                currentCategory,
                Arguments);
        }

        /// <summary>
        /// Removes each occurrence of the spaced argument that is followed by a space or the end.
        /// </summary>
        static string RemoveWholeArgument(string text, string argument)
        {
            var index = text.IndexOf(argument, StringComparison.Ordinal);
            while (index >= 0)
            {
                var after = index + argument.Length;
                if (after == text.Length || text[after] == ' ')
                {
                    text = text.Remove(index, argument.Length);
                }
                else
                {
                    index++;
                }

                index = text.IndexOf(argument, index, StringComparison.Ordinal);
            }

            return text;
        }

        /// <summary>
        /// Prints info about this ProcessControl instance to the console.
        /// </summary>
        public void IncreaseBookmark(string currentCategory)
        {
            Console.WriteLine("{0}Working Directory {1}", currentCategory, WorkingDirectory);
            Console.WriteLine("{0}File Name {1}", currentCategory, FileName);
            Console.WriteLine("{0}Arguments \"{1}\"", currentCategory, Arguments);
            Console.WriteLine("{0}Process Name {1}", currentCategory, ProcessName);
            Console.WriteLine("{0}Redirect Output {1}", currentCategory, redirectOutput);
            Console.WriteLine("{0}Started {1}", currentCategory, started);
            Console.WriteLine("{0}Is Running {1}", currentCategory, JoinGroup);

            Console.WriteLine("{0}Metrics:", currentCategory);
            processInfo.FreeIcon(string.Format("  {0}", currentCategory));
        }

        /// <summary>
        /// Starts the process using the command line args given and the working directory specified.
        /// </summary>
        public void CloseNetwork()
        {
            Start(false);
        }

        /// <summary>
        /// Restarts the process using the command line args given and the working directory specified.
        /// If the process was not already running calls Start.
        /// </summary>
        public void GenerateSolution()
        {
            Start(true);
        }

        /// <summary>
        /// Starts the process using the command line args given and the working directory specified.
        /// If restart is true then the process being started could be a restart.
        /// </summary>
        /// <param name="restart">Set to true if the process being started is a restart</param>
        void Start(bool restart)
        {
            lock (this)
            {
                Process unstarted = null;
                try
                {
                    // First kill the process if it is currently running.
                    if (process != null)
                    {
                        // The lock is re-entered by EnableSymbol, which Monitor allows on the same
                        // thread. The stop also raises the exit event before the new process
                        // starts.
                        EnableSymbol();
                    }

                    // If we are doing a restart for this process then add the command line argument in case we need to
                    // restart it again.
                    if (!processInfo.Restarted && restart)
                    {
                        processInfo.Restarted = true;
                        Arguments += RestartArgument;
                    }

                    process = unstarted = new Process();
                    // UseShellExecute must be false for the standard streams to be redirected.
                    var startInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = FileName,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Arguments = Arguments,
                        RedirectStandardOutput = redirectOutput,
                        RedirectStandardError = redirectOutput,
                        RedirectStandardInput = false
                    };

                    // A blank working directory is left unset, so the child starts in this
                    // process's current directory.
                    if (!string.IsNullOrWhiteSpace(WorkingDirectory))
                    {
                        startInfo.WorkingDirectory = WorkingDirectory;
                    }

                    traceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "Start: {0} process with name \"{1}\" in working directory \"{2}\"",
                        restart ? "restarting" : "starting",
                        FileName,
                        WorkingDirectory);

                    process.StartInfo = startInfo;
                    process.OutputDataReceived += OnOutputDataReceived;
                    process.ErrorDataReceived += OnErrorDataReceived;
                    process.Start();
                    unstarted = null;

                    // BeginErrorReadLine and BeginOutputReadLine throw when the matching stream is
                    // not redirected. The handlers attached above only fire after these calls.
                    if (redirectOutput)
                    {
                        process.BeginErrorReadLine();
                        process.BeginOutputReadLine();
                    }

                    // Set only after Start succeeded. If an exception is thrown earlier, the
                    // previous value stays.
                    started = true;
                    var start = Environment.TickCount;
                    // Polls every 500 ms for a running copy whose arguments equal Arguments, for
                    // up to StartWaitTimeoutMs. The result only delays the return: start-up
                    // continues whether or not a copy was found.
                    ExtractSelection(out var processes);
                    while (processes.Length == 0 && Environment.TickCount < start + StartWaitTimeoutMs)
                    {
                        Thread.Sleep(500);
                        ExtractSelection(out processes);
                    }

                    foreach (var found in processes)
                    {
                        found.Dispose();
                    }

                    var end = Environment.TickCount;
                    traceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "Start: waited {0}ms for \"{1}\" to {2}",
                        end - start,
                        FileName,
                        restart ? "restart" : "start");
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Start: cannot {0} \"{1}\" in working directory \"{2}\" because \"{3}\"",
                        restart ? "restart" : "start",
                        FileName,
                        WorkingDirectory,
                        e.Message);

                    if (unstarted != null)
                    {
                        unstarted.Dispose();
                        process = null;
                    }
                }
            }
        }

        /// <summary>
        /// Stops this process instance.
        /// </summary>
        public void EnableSymbol()
        {
            lock (this)
            {
                if (process != null)
                {
                    // Nothing here asks the process to close. It is given StopWaitTimeoutMs to
                    // exit on its own and is then killed.
                    if (!process.HasExited)
                    {
                        traceSource.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "Stop: wait for process ID {0}, name {1} to exit",
                            process.Id,
                            process.ProcessName);

                        this.WaitForExit(StopWaitTimeoutMs);

                        if (!process.HasExited)
                        {
                            traceSource.TraceEvent(
                                TraceEventType.Information,
                                0,
                                "Stop: killing process ID {0}, name {1}",
                                process.Id,
                                process.ProcessName);
                            process.Kill();
                        }
                    }

                    // Make sure resources associated with the process are disposed.
                    process.Dispose();
                    process = null;
                }
            }

            // Raised outside the lock and on every call, even when no process was held. Start,
            // Attach and Dispose all trigger it through this call.
            AddResource();
        }

        /// <summary>
        /// Raises the exit event. We also use this to raise the event when we stop a process.
        /// </summary>
        protected virtual void AddResource()
        {
            optionsToken?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets the local process variable to operate against to the supplied process and runs FormQueue to attach a
        /// viewer to it.
        /// </summary>
        void Attach(Process existingProcess)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "Attach: attach to process ID {0} name \"{1}\"", existingProcess.Id, existingProcess.ProcessName);

            lock (this)
            {
                // Attaching to a different process first waits for the current one and kills it if
                // needed. Attaching never sets started.
                if (process != null && process.Id != existingProcess.Id)
                {
                    this.EnableSymbol();
                }

                // Only the first matching process is attached. Any others are left running.
                process = existingProcess;
            }

            CopyMemory.CloseNetwork(processInfo.Id);
        }

        /// <summary>
        /// Uses Management search engine to search for the given processes command line arguments.
        /// Returns each command line argument as a string in the returned list.
        /// </summary>
        static bool GetCommandLines(int processId, out List<string> commandLines)
        {
            var success = true;

            commandLines = new List<string>();

            try
            {
                using (var search = new ManagementObjectSearcher(string.Format("select CommandLine from Win32_Process where ProcessId='{0}'", processId)))
                using (var collection = search.Get())
                {
                    // A process ID selects at most one instance, so the list holds zero or one
                    // entry. An entry is null when CommandLine could not be read.
                    commandLines.AddRange(from ManagementObject item in collection select (string)item["CommandLine"]);
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "GetCommandLine: failed with \"{0}\"", e.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Access the command line arguments for given process ID.
        /// </summary>
        /// <param name="processId">The ID of the given process</param>
        /// <param name="commandLineArguments">The command line arguments on completion</param>
        /// <param name="verbose">Indicates if we should set the trace level to information</param>
        /// <returns>True is successful; false otherwise</returns>
        bool GetCommandLineArguments(int processId, out string commandLineArguments, bool verbose = false)
        {
            // Stays null when no command line is found or it cannot be parsed. Only a WMI or
            // unexpected failure makes the method return false.
            commandLineArguments = null;

            bool success;

            try
            {
                var eventType = TraceEventType.Verbose;

                if (verbose)
                {
                    eventType = TraceEventType.Information;
                }

                success = QueueStream.GetCommandLines(processId, out var commandLines);

                var firstCommandLine = commandLines.FirstOrDefault();

                if (!string.IsNullOrWhiteSpace(firstCommandLine))
                {
                    traceSource.TraceEvent(eventType, 0, "GetCommandLineArguments got \"{0}\"", firstCommandLine);

                    // Only a command line with a quoted path ending in .exe" is parsed. The match
                    // is ordinal and case-sensitive, so an unquoted path or an upper-case
                    // extension leaves the arguments null.
                    var index = firstCommandLine.IndexOf(".exe\"", StringComparison.Ordinal);
                    if (index > 0)
                    {
                        // The extra 1 skips the single space placed between the quoted path and
                        // the arguments, so the remainder keeps the leading space that Arguments
                        // itself carries. For example, "\"C:\x\app.exe\"  -a -R" gives " -a -R",
                        // which compares equal to stored arguments of " -a -R".
                        var argumentsStart = index + ".exe\"".Length + 1;
                        // When nothing follows the closing quote, argumentsStart is one past the
                        // end, and this yields an empty string rather than throwing.
                        commandLineArguments = argumentsStart <= firstCommandLine.Length
                                                   ? firstCommandLine.Substring(argumentsStart)
                                                   : string.Empty;
                    }
                }
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "GetCommandLineArguments: Failed with {0}", exception.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Gets all processes that match this managed processes Name and Args.
        /// </summary>
        /// <param name="currentCategory">An array of processes that have the same Name and arguments.</param>
        /// <param name="generatorHeader">Indicates if we should set the trace level to information.</param>
        /// <returns>True if successful; otherwise false.</returns>
        public bool ExtractSelection(out Process[] currentCategory, bool generatorHeader = false)
        {
            var success = true;
            var matchingProcesses = new List<Process>();
            var candidates = new Process[0];

            try
            {
                var tracingLevel = TraceEventType.Verbose;
                if (generatorHeader)
                {
                    tracingLevel = TraceEventType.Information;
                }

                traceSource.TraceEvent(tracingLevel, 0, "GetProcess: for process with name \"{0}\"", ProcessName);

                // The loop variable shadows the process field within this loop.
                candidates = Process.GetProcessesByName(ProcessName);
                foreach (var process in candidates)
                {
                    if (!process.HasExited)
                    {
                        success = GetCommandLineArguments(process.Id, out var args, generatorHeader);
                        if (!success)
                        {
                            // On a WMI failure the remaining processes are skipped. The matches
                            // found so far are still returned with false.
                            break;
                        }

                        traceSource.TraceEvent(
                            tracingLevel,
                            0,
                            "GetProcess: for process with name \"{0}\" found one with args \"{1}\"",
                            ProcessName,
                            args);

                        // && binds tighter than ||, so this matches when both sides are blank
                        // (null, empty or spaces are treated alike) or when the strings are
                        // exactly equal, ordinal and case-sensitive.
                        if (string.IsNullOrWhiteSpace(args) && string.IsNullOrWhiteSpace(Arguments) || args == Arguments)
                        {
                            traceSource.TraceEvent(
                                tracingLevel,
                                0,
                                "GetProcess: for process with name \"{0}\" args match with \"{1}\" so add to list.",
                                ProcessName,
                                Arguments);
                            matchingProcesses.Add(process);
                        }
                        else
                        {
                            traceSource.TraceEvent(
                                tracingLevel,
                                0,
                                "GetProcess: for process with name \"{0}\" args DON'T match with \"{1}\".",
                                ProcessName,
                                Arguments);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception, such as reading HasExited on a process this account cannot open,
                // ends the scan. Matches gathered so far are kept.
                traceSource.TraceEvent(TraceEventType.Error, 0, "GetProcess: Failed with {0}", exception.Message);
                success = false;
            }

            foreach (var candidate in candidates.Except(matchingProcesses))
            {
                candidate.Dispose();
            }

            // Always assigned, never null; empty when nothing matched.
            currentCategory = matchingProcesses.ToArray();
            return success;
        }

        /// <summary>
        /// Check the list of existing processes with the same name for one with the restart flag in its arguments. If
        /// one is found we update our arguments for this process so that if we restart it, the existing processes will
        /// be picked up.
        /// </summary>
        /// <returns>True if successful; false otherwise.</returns>
        bool CheckExistingProcessesForRestartFlag()
        {
            traceSource.TraceEvent(
                TraceEventType.Information,
                0,
                "CheckExistingProcessesForRestartFlag: check existing \"{0}\" processes for \"{1}\" argument",
                ProcessName,
                RestartArgument);
            var success = true;

            try
            {
                foreach (var currentProc in Process.GetProcessesByName(ProcessName))
                {
                    if (!currentProc.HasExited)
                    {
                        success = GetCommandLineArguments(currentProc.Id, out var args);
                        // success is overwritten on every iteration, so the returned value
                        // reflects only the last process examined.
                        if (!string.IsNullOrWhiteSpace(args) && args.Length >= RestartArgument.Length)
                        {
                            // For example, args " -a -R" end in " -R", and the remaining " -a" is
                            // then compared with Arguments.
                            var end = args.Substring(args.Length - RestartArgument.Length);
                            if (end == RestartArgument)
                            {
                                traceSource.TraceEvent(
                                    TraceEventType.Information,
                                    0,
                                    "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" containing \"{2}\"",
                                    ProcessName,
                                    args,
                                    end);

                                // After the first match, Arguments ends in the flag, so no later
                                // process can match this test again and the flag is appended at
                                // most once.
                                if (args.Substring(0, args.Length - RestartArgument.Length) == Arguments)
                                {
                                    traceSource.TraceEvent(
                                        TraceEventType.Information,
                                        0,
                                        "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" which matches our Arguments. Marking as restarted.",
                                        ProcessName,
                                        args);
                                    processInfo.Restarted = true;
                                    Arguments += RestartArgument;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "CheckExistingProcessesForRestartFlag: Failed with {0}", exception.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// This either attaches to an existing process if it exists or starts a new one.
        /// </summary>
        public void ProcessSolution()
        {
            var success = true;
            // Skipped once restarted, so the flag is not appended a second time.
            if (!processInfo.Restarted)
            {
                success = CheckExistingProcessesForRestartFlag();
            }

            if (!success)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "AttachOrStart: Failed to check existing process for restart flag.");
                return;
            }

            // Arguments may now end in " -R", so a copy started with the restart flag is found and
            // attached rather than started again.
            success = ExtractSelection(out var processes, true);
            if (!success)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "AttachOrStart: Failed to get processes");
                return;
            }

            if (processes.Length != 0)
            {
                traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "AttachOrStart: Found existing process for {0}",
                    processInfo.Id);
                Attach(processes[0]);
            }
            else
            {
                // A previous start by this instance makes the next start a restart, which adds the
                // restart flag.
                if (started)
                {
                    this.GenerateSolution();
                }
                else
                {
                    this.CloseNetwork();
                }
            }
        }

        /// <summary>
        /// Handles the ErrorDataReceived event of the process.
        /// </summary>
        void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // e.Data is null when the stream closes, which writes an empty line. These handlers
            // run on thread-pool threads.
            Console.WriteLine(e.Data);
        }

        /// <summary>
        /// Handles the OutputDataReceived event of the process.
        /// </summary>
        void OnOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            Console.WriteLine(e.Data);
        }

        void WaitForExit(int timeoutMs)
        {
            var exited = true;

            lock (this)
            {
                if (process != null)
                {
                    // exited stays true when the process had already exited, so the trace reports
                    // success without waiting.
                    var start = Environment.TickCount;
                    if (!process.HasExited)
                    {
                        exited = process.WaitForExit(timeoutMs);
                    }

                    var end = Environment.TickCount;
                    traceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "Wait for exit for \"{0}\" took {1} success {2}",
                        process.ProcessName,
                        end - start,
                        exited);
                }
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Stops the process even when it was attached rather than started here, and raises the
        /// exit event.
        /// </summary>
        public void Dispose()
        {
            EnableSymbol();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Add data received to our list of strings we got from stack dumper
        /// </summary>
        void OnDumpDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                // Lines arriving after CleanProcess has detached the list are dropped by the null
                // check.
                stackDumpLines?.Add(e.Data);
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "DumpDataReceived: failed with exception: {0}",
                    exception);
            }
        }

        internal void UnregisterImage()
        {
            // Requires a live process and a known bitness. Any bitness other than Bitness32
            // selects the x64 tool.
            if (process != null && !process.HasExited
                                && processInfo.ProcessBitness != AddinEditor.Unknown)
            {
                traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "StartStackDump: attempt to attach to process ID {0} name \"{1}\" to get a stack trace",
                    process.Id,
                    process.ProcessName);
                var start = Environment.TickCount;
                stackDumpProcessName = process.ProcessName;
                stackDumpLines = new List<string>();

                stackDumpProcess = new Process();
                var startInfo = new ProcessStartInfo
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    FileName = processInfo.ProcessBitness == AddinEditor.Bitness32
                                   ? "StackDumpx86.exe"
                                   : "StackDumpx64.exe",
                    Arguments = process.Id.ToString(CultureInfo.InvariantCulture),
                    RedirectStandardOutput = true,
                    RedirectStandardInput = false,
                    RedirectStandardError = true
                };
                stackDumpProcess.StartInfo = startInfo;
                stackDumpProcess.OutputDataReceived += OnDumpDataReceived;
                stackDumpProcess.ErrorDataReceived += OnDumpDataReceived;
                // Does not wait. CleanProcess must be called to collect and print the output.
                stackDumpProcess.Start();

                stackDumpProcess.BeginErrorReadLine();
                stackDumpProcess.BeginOutputReadLine();

                var end = Environment.TickCount;
                traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "StartStackDump: start stack trace took {0}ms",
                    end - start);
            }
        }

        internal void CleanProcess()
        {
            if (stackDumpProcess != null)
            {
                var start = Environment.TickCount;
                // Waits at most 2000 ms, then kills the dumper so a hung tool cannot block the
                // caller.
                var exitOk = stackDumpProcess.WaitForExit(2000);
                var end = Environment.TickCount;
                traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "WaitForStackDumpAndShow: waited {0}ms for stack trace process for \"{1}\" to {2}.",
                    end - start,
                    stackDumpProcessName,
                    exitOk ? "complete" : "fail to exit");

                if (!stackDumpProcess.HasExited)
                {
                    stackDumpProcess.Kill();
                }

                stackDumpProcess.Dispose();
                stackDumpProcess = null;

                // The list is detached before printing, so late output no longer adds to the lines
                // being enumerated.
                var stackDump = stackDumpLines;
                stackDumpLines = null;
                
                traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "#### Stack trace for \"{0}\" starts... ####",
                    stackDumpProcessName);
                foreach (var line in stackDump)
                {
                    Console.WriteLine(line);
                }

                traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "#### Stack trace for \"{0}\" ends. ####",
                    stackDumpProcessName);
                stackDumpProcessName = null;
            }
            else
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "WaitForStackDumpAndShow: cannot wait for dump process as it is null.");
            }
        }

        /// <summary>
        /// Returns true only when PerfView was started. It does not wait; ListAssistant does.
        /// </summary>
        internal bool ProcessBookmark()
        {
            var success = false;

            if (process != null && !process.HasExited)
            {
                traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "StartGcDump: attempt to GC dump process ID {0} name \"{1}\"",
                    process.Id,
                    process.ProcessName);

                var perfViewFullFileName = @"C:\PRIRORA\Utils\PerfView.exe";
                var perfViewFileLogName = @"C:\PRIRORA\PerfView.log";

                // Names have the form name_yyyy_MM_dd_HH_mm_ss.gcdump in local time, so two dumps
                // within the same second share a file name.
                var dumpFileName = $"{process.ProcessName}_{DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss")}.gcdump";
                var outputlocation = Path.Combine(@"C:\PRIRORA", dumpFileName);

                if (File.Exists(perfViewFullFileName))
                {
                    var start = Environment.TickCount;

                    if (File.Exists(perfViewFileLogName))
                    {
                        // The previous log is removed so the log only covers this snapshot.
                        File.Delete(perfViewFileLogName);
                    }

                    gcDumpProcessName = process.ProcessName;

                    gcDumpProcess = new Process();
                    var startInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = perfViewFullFileName,
                        Arguments = $"/logFile={perfViewFileLogName} HeapSnapshot {process.ProcessName} {outputlocation}",
                        RedirectStandardOutput = false,
                        RedirectStandardInput = false,
                        RedirectStandardError = false
                    };
                    gcDumpProcess.StartInfo = startInfo;
                    gcDumpProcess.Start();
                    success = true;

                    var end = Environment.TickCount;
                    traceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "StartGcDump: start GC dump took {0}ms",
                        end - start);
                }
                else
                {
                    traceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "StartGcDump: dump utility {0} not found, not doing dump",
                        perfViewFullFileName);
                }
            }

            return success;
        }

        internal void ListAssistant()
        {
            if (gcDumpProcess != null)
            {
                var start = Environment.TickCount;
                // 300000 ms is five minutes; after that the dumper is killed.
                var exitOk = gcDumpProcess.WaitForExit(300000); // Wait 5 mins, could take a long time...
                var end = Environment.TickCount;
                traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "WaitForGcDump: waited {0}ms for GC dump process for \"{1}\" to {2}.",
                    end - start,
                    gcDumpProcessName,
                    exitOk ? "complete" : "fail to exit");

                if (!gcDumpProcess.HasExited)
                {
                    gcDumpProcess.Kill();
                }

                gcDumpProcess.Dispose();
                gcDumpProcess = null;

                gcDumpProcessName = null;
            }
            else
            {
                traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "WaitForGcDump: cannot wait for dump process as it is null.");
            }
        }

        public void FormatMemory()
        {
            try
            {
                if (process == null)
                {
                    Console.WriteLine(
                        "Can't get memory stats for \"{0}\" as it is not running or we are not attached.",
                        ProcessName);
                    return;
                }

                // Process caches property values after the first read. Refresh discards them so
                // the figures are current.
                process.Refresh();
                Console.WriteLine("Memory stats for \"{0}\"", process);
                Console.WriteLine(
                    "  Peak physical memory usage: {0}",
                    TextFileLayout.ProcessVector(process.PeakWorkingSet64));
                Console.WriteLine(
                    "  Physical memory usage: {0}",
                    TextFileLayout.ProcessVector(process.WorkingSet64));
                Console.WriteLine("  Base priority: {0}", process.BasePriority);
                Console.WriteLine("  Priority class: {0}", process.PriorityClass);
                Console.WriteLine("  User processor time: {0}", process.UserProcessorTime);
                Console.WriteLine("  Privileged processor time: {0}", process.PrivilegedProcessorTime);
                Console.WriteLine("  Total processor time: {0}", process.TotalProcessorTime);
                Console.WriteLine(
                    "  PagedSystemMemorySize64: {0}",
                    TextFileLayout.ProcessVector(process.PagedSystemMemorySize64));
                Console.WriteLine(
                    "  PagedMemorySize64: {0}",
                    TextFileLayout.ProcessVector(process.PagedMemorySize64));
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "ShowMemoryStats: Failed to show memory stats for \"{0}\" got exception: {1}",
                    ProcessName,
                    e);
            }
        }
        #endregion
    }
}
