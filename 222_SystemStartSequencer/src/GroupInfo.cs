/*
 * Manages one external program for the start sequencer. It can find a running copy whose name and
 * command-line arguments match, attach to it, or launch a new copy, and later stop it, report on
 * it or dump it. AllocateNode is the entry path: it first looks for running copies that carry the
 * restart flag, then compares each running process's command line, read through WMI, with the
 * configured arguments, and either attaches to the first match or calls Start. The held Process in
 * the process field is shared state guarded by lock(this); JoinBookmark and Dispose wait for it,
 * kill it after a timeout and release it. The diagnostic helpers come in pairs that must be called
 * in order: BuildImage then TestFile for a stack dump, and ConnectAddin then UncheckCondition for
 * a GC heap dump.
 */
namespace SystemStartSequencer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Management;

    using PRIRORA.CmdInterp;

    using DiskHelper;

    using PRIRORA.Severity;

    using Utils;

    /// <summary>
    /// The runnable process.
    /// </summary>
    public class GroupInfo : PackageCollection, IDisposable
    {
        #region Fields

        /// <summary>
        /// The time in milliseconds to wait for a started process to appear.
        /// </summary>
        private const int startTimeout = 5000;

        /// <summary>
        /// The time in milliseconds to wait for a process to exit before killing it.
        /// </summary>
        private const int stopTimeout = 5000;

        /// <summary>
        /// The restart flag appended to the arguments.
        /// </summary>
        private const string restartFlag = " -R";

        /// <summary>
        /// Whether the process was started by this instance.
        /// </summary>
        private bool started;

        /// <summary>
        /// The process.
        /// </summary>
        private Process process;

        /// <summary>
        /// The stack dump process.
        /// </summary>
        private Process stackDumpProcess;

        /// <summary>
        /// The name of the process being stack dumped.
        /// </summary>
        private string stackDumpProcessName;

        /// <summary>
        /// The collected stack dump lines.
        /// </summary>
        private List<string> stackDumpLines;

        /// <summary>
        /// The GC dump process.
        /// </summary>
        private Process gcDumpProcess;

        /// <summary>
        /// The name of the process being GC dumped.
        /// </summary>
        private string gcDumpProcessName;

        /// <summary>
        /// Whether the output is redirected.
        /// </summary>
        private readonly bool redirectOutput;

        /// <summary>
        /// The process entry.
        /// </summary>
        private readonly LineStack processEntry;

        /// <summary>
        /// The working directory.
        /// </summary>
        private string workingDirectory;

        /// <summary>
        /// The file name.
        /// </summary>
        private string fileName;

        /// <summary>
        /// The arguments.
        /// </summary>
        private string arguments;

        /// <summary>
        /// The process name.
        /// </summary>
        private string processName;

        /// <summary>
        /// The trace source instance.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RunnableProcess", SourceLevels.Information, true, false);

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupInfo"/> class.
        /// </summary>
        /// <param name="sessionPosition">
        /// The program name.
        /// </param>
        /// <param name="rootUri">
        /// The arguments.
        /// </param>
        /// <param name="syncObjectCache">
        /// The redirect output.
        /// </param>
        /// <param name="optionsInitialized">
        /// The process entry.
        /// </param>
        public GroupInfo(string sessionPosition, string rootUri, bool syncObjectCache, LineStack optionsInitialized)
        {
            // The first argument is the executable path and the second is the argument string
            // compared against running copies. The third turns output redirection on, and the
            // fourth is the entry that holds the Restarted flag and Id.
            FileName = sessionPosition;
            Arguments = rootUri;
            // The lookup name is the path's file name without extension, for example
            // C:\Apps\Foo.exe gives Foo, which is the form Process.GetProcessesByName expects.
            ProcessName = Path.GetFileNameWithoutExtension(sessionPosition);
            redirectOutput = syncObjectCache;
            processEntry = optionsInitialized;
            // started stays false until Start has launched a process, so the first AllocateNode
            // that finds no match calls EditFile and later ones call DisposePath.
            started = false;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// This is optional: Start applies it only when it is not null or whitespace, and otherwise
        /// the child is launched without a working directory of its own.
        /// </summary>
        public string WorkingDirectory
        {
            get
            {
                return workingDirectory;
            }
            set
            {
                workingDirectory = value;
            }
        }

        /// <summary>
        /// It is set only by the constructor; Start launches this path, and the trace and error
        /// messages report it.
        /// </summary>
        public string FileName
        {
            get
            {
                return fileName;
            }
            private set
            {
                fileName = value;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the arguments.
        /// </summary>
        private string Arguments
        {
            // The value can grow: CheckExistingProcessesForRestartFlag and Start append
            // restartFlag. After that, RebuildSolution only matches running copies whose command
            // line also ends with the flag.
            get
            {
                return arguments;
            }
            set
            {
                arguments = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the process is running.
        /// </summary>
        public bool GenerateDockingPane
        {
            // This takes the same lock as Start, Attach and JoinBookmark, so a caller waits while
            // a stop or a start is in progress, including Start's wait of up to five seconds for
            // the process to appear.
            get
            {
                lock (this)
                {
                    // A held process counts as running until it has exited, whether it was
                    // attached or started by this instance.
                    return process != null && !process.HasExited;
                }
            }
        }

        /// <summary>
        /// Gets or sets the process name.
        /// </summary>
        private string ProcessName
        {
            get
            {
                return processName;
            }
            set
            {
                processName = value;
            }
        }

        #endregion

        #region Public Methods and Operators

        public void ExitDisk(string sessionPosition)
        {
            // Each setting is written as one console line, prefixed by the given string.
            Console.WriteLine("{0}Working Directory {1}", sessionPosition, WorkingDirectory);
            Console.WriteLine("{0}File Name {1}", sessionPosition, FileName);
            Console.WriteLine("{0}Arguments {1}", sessionPosition, Arguments);
            Console.WriteLine("{0}Process Name {1}", sessionPosition, ProcessName);
            Console.WriteLine("{0}Redirect Output {1}", sessionPosition, redirectOutput);
            Console.WriteLine("{0}Started {1}", sessionPosition, started);
            Console.WriteLine("{0}Is Running {1}", sessionPosition, GenerateDockingPane);
            Console.WriteLine("{0}Metrics:", sessionPosition);
            // The prefix gains two spaces so the entry's metrics print nested under the Metrics
            // heading.
            processEntry.ShowIcon("  " + sessionPosition);
        }

        /// <summary>
        /// The start.
        /// </summary>
        public void EditFile()
        {
            // Start(false) leaves Arguments unchanged; only a restart can append the restart flag.
            Start(false);
        }

        /// <summary>
        /// The restart.
        /// </summary>
        public void DisposePath()
        {
            // Start(true) appends restartFlag to Arguments if the entry is not yet marked
            // Restarted, so that the relaunched copy can be recognised as a restart when it is
            // looked for later.
            Start(true);
        }

        /// <summary>
        /// The stop.
        /// </summary>
        public void JoinBookmark()
        {
            // The instance lock is held for the whole stop. The lock is re-entrant, which lets
            // Start and Attach call this method while they already hold it.
            lock (this)
            {
                if (process != null)
                {
                    if (!process.HasExited)
                    {
                        traceSource.TraceEvent(TraceEventType.Verbose, 0, "Stop: wait for process ID {0}, name {1} to exit", process.Id, process.ProcessName);
                        // Nothing here asks the process to close; it only waits up to stopTimeout,
                        // 5000 ms, for the process to end on its own before the kill below.
                        WaitForExit(stopTimeout);

                        // If the process did not exit gracefully then kill it.
                        if (!process.HasExited)
                        {
                            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Stop: killing process ID {0}, name {1}", process.Id, process.ProcessName);
                            process.Kill();
                        }
                    }

                    // The Process is released and the field cleared even when the program had
                    // already exited, so afterwards GenerateDockingPane is false and Reduce
                    // reports that nothing is attached. Attached processes are stopped the same
                    // way as started ones.
                    process.Dispose();
                    process = null;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The attach.
        /// </summary>
        /// <param name="existingProcess">
        /// The process.
        /// </param>
        private void Attach(Process existingProcess)
        {
            // This takes ownership of the given Process: it becomes the held process and
            // JoinBookmark disposes it later, so the caller must not dispose it.
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Attach: attach to process ID {0} name \"{1}\"", existingProcess.Id, existingProcess.ProcessName);
            lock (this)
            {
                // A different held process is stopped first, which waits up to five seconds and
                // then kills it. Attaching again to the same process ID just swaps in the new
                // Process object.
                if (process != null && process.Id != existingProcess.Id)
                {
                    JoinBookmark();
                }

                process = existingProcess;
            }

            // Update the state after we release the lock so we don't get blocked
            ToggleDevice.UncheckDatabase(processEntry.Id);
        }

        /// <summary>
        /// The get command line arguments.
        /// </summary>
        /// <param name="processId">
        /// The process id.
        /// </param>
        /// <param name="commandLines">
        /// The arguments.
        /// </param>
        /// <returns>
        /// True if successful.
        /// </returns>
        private static bool GetCommandLine(int processId, out List<string> commandLines)
        {
            // This queries WMI's Win32_Process class for the CommandLine of one process ID. The
            // list gets one entry per returned WMI object, so it is empty when that process has
            // gone.
            var success = true;
            commandLines = new List<string>();

            //  https://stackoverflow.com/questions/35939654/getting-the-command-line-of-another-process-about-25-times-faster
            try
            {
                // Both the searcher and the result collection are disposed when the query ends.
                using (var searcher = new ManagementObjectSearcher(string.Format("select CommandLine from Win32_Process where ProcessId='{0}'", processId)))
                using (var collection = searcher.Get())
                {
                    commandLines.AddRange(from ManagementObject obj in collection select GetCommandLineValue(obj));
                }
            }
            catch (Exception e)
            {
                // Any WMI failure is logged and becomes a false result instead of an exception;
                // the list may be empty or partly filled then.
                traceSource.TraceEvent(TraceEventType.Error, 0, "GetCommandLine: failed with \"{0}\"", e.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// The get command line arguments.
        /// </summary>
        /// <param name="processId">
        /// The process id.
        /// </param>
        /// <param name="commandLineArguments">
        /// The arguments.
        /// </param>
        /// <param name="logAtInformation">
        /// The arguments from commandline need to be logged in Info mode since they are not always set.
        /// </param>
        /// <returns>
        /// True if successful.
        /// </returns>
        private bool GetCommandLineArguments(int processId, out string commandLineArguments, bool logAtInformation = false)
        {
            // The output stays null unless the command line contains a quoted path ending in .exe
            // followed by a quote, so an unquoted executable path yields null rather than an
            // argument string.
            commandLineArguments = null;
            try
            {
                // logAtInformation raises the log lines below from Verbose to Information;
                // RebuildSolution passes it through when AllocateNode asks for that.
                var eventType = TraceEventType.Verbose;
                if (logAtInformation)
                {
                    eventType = TraceEventType.Information;
                }

                List<string> commandLines;
                var success = GetCommandLine(processId, out commandLines);
                // Only the first WMI result is used; a null or blank command line leaves the
                // arguments null.
                var commandLine = commandLines.FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(commandLine))
                {
                    traceSource.TraceEvent(eventType, 0, "GetCommandLineArguments got \"{0}\"", commandLine);

                    // This is an ordinal search for the first .exe followed by a closing quote; a
                    // match at index 0 is rejected by the test below.
                    var index = commandLine.IndexOf(".exe\"", StringComparison.Ordinal);
                    if (index > 0)
                    {
                        // This skips the five characters of .exe plus the quote, and one more
                        // separator character. For "C:\A\Foo.exe" -a 1 the match is at 9, so the
                        // arguments start at 15 and the result is -a 1. For "C:\A\Foo.exe" alone
                        // the start is one past the end, so the result is an empty string instead
                        // of an exception.
                        var argumentsStart = index + ".exe\"".Length + 1;
                        commandLineArguments = argumentsStart <= commandLine.Length ? commandLine.Substring(argumentsStart) : string.Empty;
                    }
                }

                // The result only tells whether the WMI query threw. A missing or unparsed command
                // line still returns true, with null arguments.
                return success;
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "GetCommandLineArguments: Failed with {0}", e.Message);
                return false;
            }
        }

        /// <summary>
        /// The get process.
        /// </summary>
        /// <param name="sessionPosition">
        /// The process.
        /// </param>
        /// <returns>
        /// The get process.
        /// </returns>
        public bool RebuildSolution(out Process[] sessionPosition, bool rootUri = false)
        {
            // This returns the live processes named ProcessName whose arguments match Arguments.
            // The caller owns the returned Process objects and must dispose them, as AllocateNode
            // and Start do.
            var success = true;
            var processes = new List<Process>();
            try
            {
                var eventType = TraceEventType.Verbose;
                if (rootUri)
                {
                    // In this case we want to log our Arguments as this is the important place we need them.
                    eventType = TraceEventType.Information;
                }

                traceSource.TraceEvent(eventType, 0, "GetProcess: for process with name \"{0}\"", ProcessName);

                // Every call yields fresh Process objects, and each one not returned is disposed
                // below.
                var processesByName = Process.GetProcessesByName(ProcessName);

                foreach (var ntProcess in processesByName)
                {
                    if (!ntProcess.HasExited)
                    {
                        string args;
                        // A failed command-line query stops the scan and makes the result false;
                        // processes matched before it are still returned.
                        success = GetCommandLineArguments(ntProcess.Id, out args, rootUri);
                        if (!success)
                        {
                            break;
                        }

                        traceSource.TraceEvent(eventType, 0, "GetProcess: for process with name \"{0}\" found one with args \"{1}\"", ProcessName, args);

                        // Match rule: both sides blank (null, empty and whitespace count alike),
                        // or exact string equality. Example: with Arguments -x, a copy started
                        // with -x matches but one started with -x -R does not. After a restart has
                        // appended the flag, only -x -R matches.
                        if (string.IsNullOrWhiteSpace(args) && string.IsNullOrWhiteSpace(Arguments)
                            || (args == Arguments))
                        {
                            traceSource.TraceEvent(eventType, 0, "GetProcess: for process with name \"{0}\" args match with \"{1}\" so add to list.", ProcessName, Arguments);
                            processes.Add(ntProcess);
                        }
                        else
                        {
                            traceSource.TraceEvent(eventType, 0, "GetProcess: for process with name \"{0}\" args DON'T match with \"{1}\".", ProcessName, Arguments);
                        }
                    }
                }

                // Except compares these objects by reference, so every Process from
                // GetProcessesByName that is not returned is disposed here, including any left
                // unchecked after a break.
                DisposeAll(processesByName.Except(processes));
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "GetProcess: Failed with {0}", e.Message);
                success = false;
            }

            // After an exception, the array still holds whatever matched before the failure.
            sessionPosition = processes.ToArray();
            return success;
        }

        /// <summary>
        /// The check existing processes for restart flag.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool CheckExistingProcessesForRestartFlag()
        {
            // This looks for a running copy whose arguments are Arguments followed by restartFlag.
            // Finding one marks the entry Restarted and appends the flag to Arguments, so that
            // RebuildSolution can then match that copy.
            traceSource.TraceEvent(
                TraceEventType.Verbose,
                0,
                "CheckExistingProcessesForRestartFlag: check existing \"{0}\" processes for \"{1}\" argument",
                ProcessName,
                restartFlag);

            var success = true;
            try
            {
                var processesByName = Process.GetProcessesByName(ProcessName);

                foreach (var ntProcess in processesByName)
                {
                    if (!ntProcess.HasExited)
                    {
                        string args;
                        success = GetCommandLineArguments(ntProcess.Id, out args);

                        // Blank arguments, or arguments shorter than the three-character flag,
                        // cannot end with it.
                        if (string.IsNullOrWhiteSpace(args) || args.Length < restartFlag.Length)
                        {
                            continue;
                        }

                        // Example: for the arguments -x -R the last three characters are the flag.
                        // The remainder, -x, must then equal Arguments exactly.
                        var mod = args.Substring(args.Length - restartFlag.Length);

                        if (mod != restartFlag)
                        {
                            continue;
                        }

                        traceSource.TraceEvent(TraceEventType.Verbose, 0, "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" containing \"{2}\"", ProcessName, args, mod);

                        var value = args.Substring(0, args.Length - restartFlag.Length);
                        if (value != Arguments)
                        {
                            continue;
                        }

                        traceSource.TraceEvent(TraceEventType.Verbose, 0, "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" which matches our Arguments. Marking as restarted.", ProcessName, args);
                        processEntry.Restarted = true;
                        Arguments += restartFlag;
                    }
                }

                // Every Process object found is disposed; this check only changes state and keeps
                // no process.
                DisposeAll(processesByName);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "CheckExistingProcessesForRestartFlag: Failed with {0}", e.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// The attach or start.
        /// </summary>
        public void AllocateNode()
        {
            var success = true;
            // Once the entry is marked Restarted, the flag check is skipped because Arguments
            // already carries the flag.
            if (!processEntry.Restarted)
            {
                success = CheckExistingProcessesForRestartFlag();
            }

            if (!success)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "AttachOrStart: Failed to check existing process for restart flag.");
                // A failed check returns without attaching or starting anything, and so does a
                // failed process query below.
                return;
            }

            Process[] processes;
            // Passing true logs the argument comparison at Information level.
            success = RebuildSolution(out processes, true);
            if (!success)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "AttachOrStart: Failed to get processes");
                return;
            }

            if (processes.Length > 0)
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "AttachOrStart: Found existing process for {0}", processEntry.Id);
                // The first match becomes the held process. Any other matches are only released,
                // not stopped, so those copies keep running.
                Attach(processes[0]);
                DisposeAll(processes.Skip(1));
                return;
            }

            // With no running match, a program that this instance launched before is relaunched as
            // a restart, which can append the restart flag; otherwise it is started plainly.
            if (started)
            {
                this.DisposePath();
            }
            else
            {
                this.EditFile();
            }
        }

        /// <summary>
        /// Handles the error data received event of the process object.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="args">Event arguments.</param>
        private void ProcessErrorDataReceived(object sender, DataReceivedEventArgs args)
        {
            // This is reached only when redirectOutput is set; a null Data at the end of the
            // stream prints an empty line.
            Console.WriteLine(args.Data);
        }

        /// <summary>
        /// Handles the output data received event of the process object.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="args">Event arguments.</param>
        private void ProcessOutputDataReceived(object sender, DataReceivedEventArgs args)
        {
            // As with the error stream, each output line of the child is echoed to this console
            // only when redirection is on.
            Console.WriteLine(args.Data);
        }

        /// <summary>
        /// The wait for exit.
        /// </summary>
        /// <param name="timeout">
        /// The timeout in milliseconds.
        /// </param>
        private void WaitForExit(int timeout)
        {
            var success = true;
            // This waits under the instance lock, so other callers block for up to the timeout.
            // Only the outcome and the elapsed TickCount milliseconds are logged; callers check
            // HasExited themselves.
            lock (this)
            {
                if (process != null)
                {
                    // wait for the process to exit.
                    var start = Environment.TickCount;
                    if (!process.HasExited)
                    {
                        success = process.WaitForExit(timeout);
                    }

                    var finish = Environment.TickCount;

                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "Wait for exit for \"{0}\" took {1} success {2}", process.ProcessName, finish - start, success);
                }
            }
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose()
        {
            // Disposing stops the held program, whether attached or started, through the same
            // wait-then-kill path.
            this.JoinBookmark();
        }

        /// <summary>
        /// The process dump data received handler.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="args">
        /// The event args.
        /// </param>
        private void DumpDataReceived(object sender, DataReceivedEventArgs args)
        {
            try
            {
                // The field is read once into a local, so TestFile clearing it between the null
                // test and the Add cannot cause a null reference. Lines that arrive after it is
                // cleared are dropped.
                var lines = stackDumpLines;
                if (lines != null)
                {
                    // Output and error events can fire on different threads, so the list itself is
                    // used as the lock.
                    lock (lines)
                    {
                        lines.Add(args.Data);
                    }
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "DumpDataReceived: failed with exception: {0}", e);
            }
        }
        #endregion

        internal void BuildImage()
        {
            // This starts an external stack-dump helper against the held process and does not wait
            // for it; TestFile must follow to collect and print the result. Nothing happens when
            // no live process is held or when the entry's bitness is ConnectionScope.WindowSet.
            if (process != null && (!process.HasExited) && processEntry.ProcessBitness != ConnectionScope.WindowSet)
            {
                traceSource.TraceEvent(
                    TraceEventType.Verbose, 
                    0, 
                    "StartStackDump: attempt to attach to process ID {0} name \"{1}\" to get a stack trace", 
                    process.Id, 
                    process.ProcessName);

                var start = Environment.TickCount;
                stackDumpProcessName = process.ProcessName;
                // A fresh list is created before the helper starts, so DumpDataReceived collects
                // from the first line.
                stackDumpLines = new List<string>();
                stackDumpProcess = new Process();
                // ConnectionScope.rootUri selects StackDumpx86.exe and any other bitness selects
                // StackDumpx64.exe; the target is passed as its process ID, formatted with the
                // invariant culture.
                var startInfo = new ProcessStartInfo
                {
                    CreateNoWindow = true, 
                    UseShellExecute = false, 
                    FileName = processEntry.ProcessBitness == ConnectionScope.rootUri ? "StackDumpx86.exe" : "StackDumpx64.exe", 
                    Arguments = process.Id.ToString(CultureInfo.InvariantCulture), 
                    RedirectStandardOutput = true, 
                    RedirectStandardInput = false, 
                    RedirectStandardError = true
                };

                stackDumpProcess.StartInfo = startInfo;

                stackDumpProcess.OutputDataReceived += this.DumpDataReceived;
                stackDumpProcess.ErrorDataReceived += this.DumpDataReceived;

                stackDumpProcess.Start();
                // Both streams are read asynchronously into the same list through
                // DumpDataReceived.
                stackDumpProcess.BeginErrorReadLine();
                stackDumpProcess.BeginOutputReadLine();

                var finish = Environment.TickCount;

                traceSource.TraceEvent(TraceEventType.Verbose, 0, "StartStackDump: start stack trace took {0}ms", finish - start);
            }
        }

        internal void TestFile()
        {
            // This waits at most 2000 ms for the helper and kills it if it is still running. It
            // then prints every collected line to the console between two trace markers.
            if (stackDumpProcess != null)
            {
                var start = Environment.TickCount;

                var exited = stackDumpProcess.WaitForExit(2000);

                var finish = Environment.TickCount;

                traceSource.TraceEvent(
                    TraceEventType.Verbose, 
                    0, 
                    "WaitForStackDumpAndShow: waited {0}ms for stack trace process for \"{1}\" to {2}.", 
                    finish - start, 
                    stackDumpProcessName, 
                    exited ? "complete" : "fail to exit");

                if (!stackDumpProcess.HasExited)
                {
                    stackDumpProcess.Kill();
                }

                // Ensure the streams are released.
                stackDumpProcess.Dispose();
                stackDumpProcess = null;

                // Take the collected lines and stop collecting.
                var lines = stackDumpLines;
                stackDumpLines = null;

                traceSource.TraceEvent(TraceEventType.Verbose, 0, "#### Stack trace for \"{0}\" starts... ####", stackDumpProcessName);
                // End-of-stream events add null entries, which print as empty lines.
                foreach (var line in lines)
                {
                    Console.WriteLine(line);
                }

                traceSource.TraceEvent(TraceEventType.Verbose, 0, "#### Stack trace for \"{0}\" ends. ####", stackDumpProcessName);

                // Clearing the name leaves the instance ready for another BuildImage and TestFile
                // pair.
                stackDumpProcessName = null;
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "WaitForStackDumpAndShow: cannot wait for dump process as it is null.");
            }
        }

        internal bool ConnectAddin()
        {
            var result = false;
            // This starts PerfView's HeapSnapshot against the held process and returns true only
            // when the tool was launched; UncheckCondition must be called afterwards to wait for
            // it. The result is false when no live process is held or the tool file is absent.
            if (process != null && (!process.HasExited))
            {
                traceSource.TraceEvent(
                    TraceEventType.Verbose, 
                    0, 
                    "StartGcDump: attempt to GC dump process ID {0} name \"{1}\"", 
                    process.Id, 
                    process.ProcessName);

                const string dumpTool = @"C:\PRIRORA\Utils\PerfView.exe";

                if (File.Exists(dumpTool))
                {
                    var start = Environment.TickCount;

                    var perfViewLog = Path.Combine(@"C:\PRIRORA", "PerfView.log");
                    // Any earlier log is deleted first, so afterwards the log file holds only this
                    // run's output.
                    if (File.Exists(perfViewLog))
                    {
                        File.Delete(perfViewLog);
                    }

                    // The dump is named "<process name>_yyyy_MM_dd_HH_mm_ss.gcdump" in local time
                    // under C:\PRIRORA. Dumps taken within the same second share a name.
                    var heapDump = string.Format("{0}_{1}.gcdump", process.ProcessName, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));
                    heapDump = Path.Combine(@"C:\PRIRORA", heapDump);
                    gcDumpProcessName = process.ProcessName;

                    gcDumpProcess = new Process();
                    // The target is identified to the tool by process name, not by ID. None of its
                    // streams are redirected, so nothing is collected here.
                    var startInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true, 
                        UseShellExecute = false, 
                        FileName = dumpTool, 
                        Arguments = string.Format("/logFile={0} HeapSnapshot {1} {2}", perfViewLog, process.ProcessName, heapDump), 
                        RedirectStandardOutput = false, 
                        RedirectStandardInput = false, 
                        RedirectStandardError = false
                    };
                    gcDumpProcess.StartInfo = startInfo;

                    gcDumpProcess.Start();

                    result = true;

                    var finish = Environment.TickCount;

                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "StartGcDump: start GC dump took {0}ms", finish - start);
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "StartGcDump: dump utility {0} not found, not doing dump", dumpTool);
                }
            }

            return result;
        }

        internal void UncheckCondition()
        {
            if (gcDumpProcess != null)
            {
                var start = Environment.TickCount;

                // 5 * 60 * 1000 is 300000 ms, a five-minute limit, after which the tool is killed.
                var exited = gcDumpProcess.WaitForExit(5 * 60 * 1000);

                var finish = Environment.TickCount;

                traceSource.TraceEvent(
                    TraceEventType.Verbose, 
                    0, 
                    "WaitForGcDump: waited {0}ms for GC dump process for \"{1}\" to {2}.", 
                    finish - start, 
                    gcDumpProcessName, 
                    exited ? "complete" : "fail to exit");

                if (!gcDumpProcess.HasExited)
                {
                    gcDumpProcess.Kill();
                }

                // Ensure the streams are released.
                gcDumpProcess.Dispose();
                gcDumpProcess = null;
                gcDumpProcessName = null;
            }
            else
            {
                // This branch is reached when ConnectAddin did not launch the tool, for example
                // because the tool was missing or no process was held.
                traceSource.TraceEvent(TraceEventType.Information, 0, "WaitForGcDump: cannot wait for dump process as it is null.");
            }
        }

        /// <summary>
        /// The show memory stats.
        /// </summary>
        public void Reduce()
        {
            try
            {
                // Only a held process, attached or started, is reported; otherwise the console
                // says that it is not available.
                if (process == null)
                {
                    Console.WriteLine("Can't get memory stats for \"{0}\" as it is not running or we are not attached.", ProcessName);
                    return;
                }

                // Refresh discards the Process object's cached values, so the figures below are
                // current.
                process.Refresh();

                // The heading uses the Process object's ToString text, and the byte counts below
                // are formatted by StreamTable.DisposeMenu.
                Console.WriteLine("Memory stats for \"{0}\"", process);
                Console.WriteLine("  Peak physical memory usage: {0}", StreamTable.DisposeMenu(process.PeakWorkingSet64));
                Console.WriteLine("  Physical memory usage: {0}", StreamTable.DisposeMenu(process.WorkingSet64));
                Console.WriteLine("  Base priority: {0}", process.BasePriority);
                Console.WriteLine("  Priority class: {0}", process.PriorityClass);
                Console.WriteLine("  User processor time: {0}", process.UserProcessorTime);
                Console.WriteLine("  Privileged processor time: {0}", process.PrivilegedProcessorTime);
                Console.WriteLine("  Total processor time: {0}", process.TotalProcessorTime);

                Console.WriteLine("  PagedSystemMemorySize64: {0}", StreamTable.DisposeMenu(process.PagedSystemMemorySize64));
                Console.WriteLine("  PagedMemorySize64: {0}", StreamTable.DisposeMenu(process.PagedMemorySize64));
            }
            catch (Exception e)
            {
                // Any failure, for example the process exiting between the null test and the
                // reads, is logged instead of thrown.
                traceSource.TraceEvent(TraceEventType.Error, 0, "ShowMemoryStats: Failed to show memory stats for \"{0}\" got exception: {1}",  ProcessName,  e);
            }
        }

        private static string GetCommandLineValue(ManagementObject managementObject)
        {
            // This reads the WMI CommandLine property as a string; a missing value casts to null.
            return (string)managementObject["CommandLine"];
        }

        private static void DisposeAll(IEnumerable<Process> processes)
        {
            // Only the handles are released; the processes themselves keep running.
            foreach (var item in processes)
            {
                item.Dispose();
            }
        }

        /// <summary>
        /// The start.
        /// </summary>
        /// <param name="isRestart">
        /// The is restart.
        /// </param>
        private void Start(bool isRestart)
        {
            // The whole start, including the wait for the process to appear, runs under the
            // instance lock.
            lock (this)
            {
                var unstarted = false;
                try
                {
                    if (process != null)
                    {
                        // An existing held process is stopped first, with up to five seconds of
                        // waiting before it is killed.
                        this.JoinBookmark();
                    }

                    // If the process doesn't have the restarted flag set and this start is a restart then append a restart flag to the arguments for this process. If the process crashes
                    // for some reason and restarts then this process should subsequently be seen to have the restart flag set and be marked as restarted.
                    if (!processEntry.Restarted)
                    {
                        if (isRestart)
                        {
                            processEntry.Restarted = true;
                            Arguments += restartFlag;
                        }
                    }

                    process = new Process();
                    // unstarted covers the window between creating the Process and a successful
                    // Start. An exception in that window disposes the object and clears the field,
                    // while one after Start leaves the running process held.
                    unstarted = true;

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

                    if (!string.IsNullOrWhiteSpace(WorkingDirectory))
                    {
                        startInfo.WorkingDirectory = WorkingDirectory;
                    }

                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "Start: {0} process with name \"{1}\" in working directory \"{2}\"", isRestart ? "restarting" : "starting", FileName, WorkingDirectory);

                    process.StartInfo = startInfo;

                    // The handlers are attached every time, but they only fire when redirectOutput
                    // has turned redirection on and reading has begun below.
                    process.OutputDataReceived += this.ProcessOutputDataReceived;
                    process.ErrorDataReceived += this.ProcessErrorDataReceived;

                    // Start the process
                    process.Start();
                    unstarted = false;
                    if (redirectOutput)
                    {
                        // Start reading the output asynchrously
                        process.BeginErrorReadLine();
                        process.BeginOutputReadLine();
                    }

                    // This is set only after a successful Start, so a later AllocateNode that
                    // finds no match relaunches through DisposePath.
                    started = true;

                    // Wait for it to start
                    var begin = Environment.TickCount;
                    Process[] processes;
                    RebuildSolution(out processes);
                    // This polls every 500 ms until RebuildSolution finds a copy with a matching
                    // name and arguments, or until startTimeout, 5000 ms, has passed. A timeout is
                    // only logged and is not treated as a failure.
                    while (processes.Length == 0 && Environment.TickCount < begin + startTimeout)
                    {
                        System.Threading.Thread.Sleep(500);
                        RebuildSolution(out processes);
                    }

                    // The Process objects found here only confirm the start and are released; the
                    // field keeps the object created above.
                    DisposeAll(processes);

                    var end = Environment.TickCount;
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "Start: waited {0}ms for \"{1}\" to {2}", end - begin, FileName, isRestart ? "restart" : "start");
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Start: cannot {0} \"{1}\" in working directory \"{2}\" because \"{3}\"", isRestart ? "restart" : "start", FileName, WorkingDirectory, e.Message);
                    if (unstarted)
                    {
                        process.Dispose();
                        process = null;
                    }
                }
            }
        }
    }
}
