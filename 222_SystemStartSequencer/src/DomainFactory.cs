namespace SystemStartSequencer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Diagnostics.Tracing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Threading;

    using PRIRORA.Severity;
    using PRIRORA.TalbeVik;
    using SystemStartSequencer.MenuItemTree;
    using Utils;

    /// <summary>
    /// Class that represents a process that may be started and stopped by the system start sequencer.
    /// </summary>
    public class DomainFactory : LineList, IDisposable
    {
        /// <summary>
        /// The number of milliseconds to wait for the process to exit before it is killed.
        /// </summary>
        private const int StopWaitMilliseconds = 5000;

        /// <summary>
        /// The number of milliseconds to wait for a started process to appear.
        /// </summary>
        private const int StartWaitMilliseconds = 5000;

        /// <summary>
        /// The command line argument we add to running processes to mark that we have queried them to start, so even if they
        /// are running, we never attempt to start them more than once.
        /// </summary>
        private const string RestartArgument = " -R";

        /// <summary>
        /// The severity trace source to receive trace logs.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("RunnableProcess", SourceLevels.Information, true, false);

        /// <summary>
        /// A value indicating whether this instance has started the process itself.
        /// </summary>
        private bool started;

        /// <summary>
        /// The process object for this process.
        /// </summary>
        private Process process;

        /// <summary>
        /// The process that is doing our stack dump.
        /// </summary>
        private Process stackDumpProcess;

        /// <summary>
        /// The name of the process being stack dumped, used for logging.
        /// </summary>
        private string stackDumpProcessName;

        /// <summary>
        /// The stack trace string we got from the stack dump utility, which we print in our output pane when
        /// we are asked to dump a stack trace.
        /// </summary>
        private List<string> stackDumpOutput;

        /// <summary>
        /// The process that is doing our ".net mem dump".
        /// </summary>
        private Process gcDumpProcess;

        /// <summary>
        /// The name of the process being GC dumped, used for logging.
        /// </summary>
        private string gcDumpProcessName;

        /// <summary>
        /// A value indicating whether the output of this process is to be saved in a log.
        /// </summary>
        private readonly bool redirectOutput;

        /// <summary>
        /// The xml element that has the configuration for this process.
        /// </summary>
        private readonly NodeLayout runnable;

        /// <summary>
        /// The working directory of the process.
        /// </summary>
        private string workingDirectory;

        /// <summary>
        /// The file name of the process.
        /// </summary>
        private string fileName;

        /// <summary>
        /// The arguments to be given to the process.
        /// </summary>
        private string arguments;

        /// <summary>
        /// The name of the process without the file extension or any path information.
        /// </summary>
        private string processName;

        /// <summary>
        /// The cached delegate that reads the command line from a management object.
        /// </summary>
        private static Func<ManagementObject, string> commandLineSelector;

        /// <summary>
        /// Initializes a new instance of the <see cref="DomainFactory"/> class.
        /// </summary>
        /// <param name="fileName">
        /// The file name of the process to run.
        /// </param>
        /// <param name="arguments">
        /// The arguments for the process.
        /// </param>
        /// <param name="redirectOutput">
        /// A value indicating whether the output of this process is to be saved in a log.
        /// </param>
        /// <param name="runnable">
        /// The XML element for this process.
        /// </param>
        public DomainFactory(string fileName, string arguments, bool redirectOutput, NodeLayout runnable)
        {
            this.FileName = fileName;
            this.Arguments = arguments;
            // Process names are looked up without path or extension, so "C:\Apps\Foo.exe" is
            // searched for as "Foo".
            this.ProcessName = Path.GetFileNameWithoutExtension(fileName);
            this.redirectOutput = redirectOutput;
            this.runnable = runnable;
            // Stays false until StartProcess succeeds, so processes that were only attached count
            // as running without an exit check.
            this.started = false;
        }

        /// <summary>
        /// Gets the working directory of the process.
        /// </summary>
        public string WorkingDirectory
        {
            get
            {
                return this.workingDirectory;
            }

            set
            {
                this.workingDirectory = value;
            }
        }

        /// <summary>
        /// Gets the file name of the process.
        /// </summary>
        public string FileName
        {
            get
            {
                return this.fileName;
            }

            private set
            {
                this.fileName = value;
            }
        }

        /// <summary>
        /// Gets the arguments to be given to the process.
        /// </summary>
        private string Arguments
        {
            get
            {
                return this.arguments;
            }

            set
            {
                this.arguments = value;
            }
        }

        /// <summary>
        /// Gets the name of the process without the file extension or any path information.
        /// </summary>
        private string ProcessName
        {
            get
            {
                return this.processName;
            }

            set
            {
                this.processName = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this process is running or not.
        /// </summary>
        public bool ChangeTreeNode
        {
            get
            {
                lock (this)
                {
                    // A process we only attached to counts as running without checking HasExited
                    // until this instance has started one itself.
                    return this.process != null && (!this.started || !this.process.HasExited);
                }
            }
        }

        /// <summary>
        /// Writes the process information to the console (for debug).
        /// </summary>
        /// <param name="indent">
        /// The indent on each line.
        /// </param>
        public void RemoveAspect(string indent)
        {
            Console.WriteLine("{0}Working Directory {1}", indent, this.WorkingDirectory);
            Console.WriteLine("{0}File Name {1}", indent, this.FileName);
            Console.WriteLine("{0}Arguments {1}", indent, this.Arguments);
            Console.WriteLine("{0}Process Name {1}", indent, this.ProcessName);
            Console.WriteLine("{0}Redirect Output {1}", indent, this.redirectOutput);
            Console.WriteLine("{0}Started {1}", indent, this.started);
            Console.WriteLine("{0}Is Running {1}", indent, this.ChangeTreeNode);
            Console.WriteLine("{0}Metrics:", indent);
            this.runnable.IncreaseCondition("  " + indent);
        }

        /// <summary>
        /// Starts a new instance of the process.
        /// </summary>
        public void TestDomain()
        {
            this.StartProcess(false);
        }

        /// <summary>
        /// Restarts the process, marking it as restarted on its command line.
        /// </summary>
        public void DisposeAssistant()
        {
            // The restart path appends " -R" and sets Restarted. The plain start above never does.
            this.StartProcess(true);
        }

        /// <summary>
        /// Stops the process, waiting for it to exit and killing it if it does not.
        /// </summary>
        public void GenerateSymbol()
        {
            lock (this)
            {
                if (this.process != null)
                {
                    if (!this.process.HasExited)
                    {
                        Tracer.TraceEvent(TraceEventType.Verbose, 0, "Stop: wait for process ID {0}, name {1} to exit", this.process.Id, this.process.ProcessName);

                        // Nothing here asks the process to close. It gets up to 5000 ms to exit by
                        // itself before it is killed, and this applies to attached processes as
                        // well as ones we started.
                        this.WaitForExit(StopWaitMilliseconds);

                        if (!this.process.HasExited)
                        {
                            Tracer.TraceEvent(TraceEventType.Verbose, 0, "Stop: killing process ID {0}, name {1}", this.process.Id, this.process.ProcessName);

                            this.process.Kill();
                        }
                    }

                    // The process is disposed and cleared whether it exited, was killed or had
                    // already gone, so the next start or attach begins from null.
                    this.process.Dispose();
                    this.process = null;
                }
            }
        }

        /// <summary>
        /// Wraps the passed in process and assumes responsibility for disposing of the underlying process when we are
        /// done with it.
        /// </summary>
        /// <param name="processHandle">The process to wrap.</param>
        private void Attach(Process processHandle)
        {
            Tracer.TraceEvent(TraceEventType.Verbose, 0, "Attach: attach to process ID {0} name \"{1}\"", processHandle.Id, processHandle.ProcessName);

            lock (this)
            {
                // Re-attaching to the same process ID only swaps the reference. A different ID
                // first stops the old process, which can mean a wait of up to 5000 ms and a kill.
                if (this.process != null && this.process.Id != processHandle.Id)
                {
                    // Lock re-entry on the same thread is allowed, so GenerateSymbol can take the
                    // lock again here.
                    this.GenerateSymbol();
                }

                this.process = processHandle;
            }

            // This runs after the lock is released, for attach only and not for a fresh start.
            CloneDirectory.EnableDatabase(this.runnable.Id);
        }

        /// <summary>
        /// Gets the command line given to a process.
        /// </summary>
        /// <param name="processId">
        /// The process Id.
        /// </param>
        /// <param name="commandLines">
        /// The command lines.
        /// </param>
        /// <returns>
        /// True if got it okay.
        /// </returns>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Do not want to throw from here.")]
        private static bool GetCommandLine(int processId, out List<string> commandLines)
        {
            bool success = true;
            commandLines = new List<string>();

            try
            {
                // The ID is an int, so the formatted query cannot carry quotes or other WQL text.
                string query = string.Format("select CommandLine from Win32_Process where ProcessId='{0}'", processId);
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                {
                    using (ManagementObjectCollection results = searcher.Get())
                    {
                        // The selector delegate is created on first use and reused for later
                        // queries.
                        commandLines.AddRange(results.OfType<ManagementObject>().Select(commandLineSelector ?? (commandLineSelector = GetCommandLineValue)));
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "GetCommandLine: failed with \"{0}\"", ex.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Gets the arguments given on the command line to a process.
        /// </summary>
        /// <param name="processId">
        /// The process Id.
        /// </param>
        /// <param name="commandLineArguments">
        /// Where to return the arguments.
        /// </param>
        /// <param name="logAsInformation">
        /// True to log at information level rather than verbose.
        /// </param>
        /// <returns>
        /// True if the arguments were got okay.
        /// </returns>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Do not want to throw from here.")]
        private bool GetCommandLineArguments(int processId, out string commandLineArguments, bool logAsInformation = false)
        {
            commandLineArguments = null;
            bool success = false;

            try
            {
                // log message level selection
                TraceEventType level = TraceEventType.Verbose;

                if (logAsInformation)
                {
                    level = TraceEventType.Information;
                }

                // get the command line
                List<string> commandLines;
                // Success with no result rows leaves the arguments null.
                success = GetCommandLine(processId, out commandLines);

                // find the first command line
                string commandLine = commandLines.FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(commandLine))
                {
                    // log results
                    Tracer.TraceEvent(level, 0, "GetCommandLineArguments got \"{0}\"", commandLine);

                    // get only the argument, none of the file part of the command line
                    int exeIndex = commandLine.IndexOf(".exe\"", StringComparison.Ordinal);
                    // Only a quoted path ending in .exe is split. An unquoted path or another
                    // extension leaves the arguments null while the method still reports success.
                    if (exeIndex > 0)
                    {
                        // Skips the closing quote and one separator. For "C:\A.exe" -x the match
                        // is at 5 and the arguments start at 5 + 5 + 1 = 11, giving "-x". A bare
                        // quoted path of length 10 gives 11 > 10 and so an empty string rather
                        // than an out-of-range Substring.
                        int argumentsStart = exeIndex + ".exe\"".Length + 1;
                        commandLineArguments = argumentsStart <= commandLine.Length ? commandLine.Substring(argumentsStart) : string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "GetCommandLineArguments: Failed with {0}", ex.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Gets the processes that we want to attach to or restart.
        /// </summary>
        /// <param name="processes">
        /// The running processes whose arguments match ours.
        /// </param>
        /// <param name="logAsInformation">
        /// True to log at information level rather than verbose.
        /// </param>
        /// <returns>
        /// True if the processes were got okay.
        /// </returns>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Do not want to throw from here.")]
        public bool CheckComponent(out Process[] processes, bool logAsInformation = false)
        {
            bool success = true;
            List<Process> matchingProcesses = new List<Process>();
            try
            {
                TraceEventType level = TraceEventType.Verbose;
                if (logAsInformation)
                {
                    level = TraceEventType.Information;
                }

                Tracer.TraceEvent(level, 0, "GetProcess: for process with name \"{0}\"", this.ProcessName);

                // Find out if any other processes of our name are running without the "-R" option.
                Process[] runningProcesses = Process.GetProcessesByName(this.ProcessName);
                foreach (Process runningProcess in runningProcesses)
                {
                    if (!runningProcess.HasExited)
                    {
                        // get the command line (without the process path)
                        string runningArguments;
                        success = this.GetCommandLineArguments(runningProcess.Id, out runningArguments, logAsInformation);
                        // One unreadable command line ends the scan. The method returns false with
                        // whatever matches were found before it.
                        if (!success)
                        {
                            // if we can't get the command line, we have to break out and restart anyway.
                            break;
                        }

                        Tracer.TraceEvent(level, 0, "GetProcess: for process with name \"{0}\" found one with args \"{1}\"", this.ProcessName, runningArguments);

                        // If the command line is the ours, then we add this process to our list of attachable processes.
                        if ((string.IsNullOrWhiteSpace(runningArguments) && string.IsNullOrWhiteSpace(this.Arguments)) || runningArguments == this.Arguments)
                        {
                            Tracer.TraceEvent(level, 0, "GetProcess: for process with name \"{0}\" args match with \"{1}\" so add to list.", this.ProcessName, this.Arguments);
                            matchingProcesses.Add(runningProcess);
                        }
                        else
                        {
                            Tracer.TraceEvent(level, 0, "GetProcess: for process with name \"{0}\" args DON'T match with \"{1}\".", this.ProcessName, this.Arguments);
                        }
                    }
                }

                foreach (Process runningProcess in runningProcesses.Except(matchingProcesses))
                {
                    runningProcess.Dispose();
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "GetProcess: Failed with {0}", ex.Message);
                success = false;
            }

            // Always a non-null array, even when the scan failed part way.
            processes = matchingProcesses.ToArray();
            return success;
        }

        /// <summary>
        /// Checks to see if the node has the restarted flag set so we don't try to restart
        /// it a second time, creating multiple instances.
        /// </summary>
        /// <returns>
        /// True if the check completed okay.
        /// </returns>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Do not want to throw from here.")]
        private bool CheckExistingProcessesForRestartFlag()
        {
            Tracer.TraceEvent(TraceEventType.Verbose, 0, "CheckExistingProcessesForRestartFlag: check existing \"{0}\" processes for \"{1}\" argument", this.ProcessName, RestartArgument);
            bool success = true;
            try
            {
                // Check for existing running processes of the same name
                Process[] runningProcesses = Process.GetProcessesByName(this.ProcessName);

                foreach (Process runningProcess in runningProcesses)
                {
                    if (!runningProcess.HasExited)
                    {
                        // Get the command line without the process path
                        string runningArguments;
                        // Each process overwrites this result, so the value returned reflects the
                        // last process checked.
                        success = this.GetCommandLineArguments(runningProcess.Id, out runningArguments);
                        // The length check keeps the Substring below from getting a negative
                        // start. For "-a -R" the tail is " -R" and the original arguments are
                        // "-a".
                        if (!string.IsNullOrWhiteSpace(runningArguments) && runningArguments.Length >= RestartArgument.Length)
                        {
                            // Check if the argument we are checking is at the end of the command line.
                            string argumentEnd = runningArguments.Substring(runningArguments.Length - RestartArgument.Length);
                            if (argumentEnd == RestartArgument)
                            {
                                Tracer.TraceEvent(TraceEventType.Verbose, 0, "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" containing \"{2}\"", this.ProcessName, runningArguments, argumentEnd);

                                string originalArguments = runningArguments.Substring(0, runningArguments.Length - RestartArgument.Length);
                                if (originalArguments == this.Arguments)
                                {
                                    Tracer.TraceEvent(TraceEventType.Verbose, 0, "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" which matches our Arguments. Marking as restarted.", this.ProcessName, runningArguments);
                                    this.runnable.Restarted = true;
                                    // Appending the flag makes the later CheckComponent pass match
                                    // the already restarted instance, so it is attached to rather
                                    // than started again. Setting Restarted keeps StartProcess
                                    // from appending the flag a second time.
                                    this.Arguments += RestartArgument;
                                }
                            }
                        }
                    }

                    runningProcess.Dispose();
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "CheckExistingProcessesForRestartFlag: Failed with {0}", ex.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Attempts to attach to any existing instance of this process, or if that fails we
        /// start the process regardless, and record whether we started the process or not.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Cannot throw in here as we're in a callback.")]
        public void BatchBuildResource()
        {
            bool success = true;

            // check for restarted
            if (!this.runnable.Restarted)
            {
                // This must run before CheckComponent, because it may extend our arguments with
                // the restart flag, and matching depends on that.
                success = this.CheckExistingProcessesForRestartFlag();
            }

            // check for error
            if (!success)
            {
                // On a failed check nothing is attached or started.
                Tracer.TraceEvent(TraceEventType.Error, 0, "AttachOrStart: Failed to check existing process for restart flag.");
                return;
            }

            // do the check
            success = this.CheckComponent(out Process[] existingProcesses, true);

            // check for error
            if (!success)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "AttachOrStart: Failed to get processes");
                return;
            }

            // did we get a process?
            if (existingProcesses.Length > 0)
            {
                Tracer.TraceEvent(TraceEventType.Verbose, 0, "AttachOrStart: Found existing process for {0}", this.runnable.Id);
                // Only the first match is attached. Any other matching instances are left running
                // and are not tracked.
                this.Attach(existingProcesses[0]);
                return;
            }

            // did we start the process before?
            if (this.started)
            {
                // A process we started earlier that is no longer found is restarted with the
                // restart flag, not started plainly.
                this.DisposeAssistant();
                return;
            }

            // we need a new process
            this.TestDomain();
        }

        /// <summary>
        /// Callback function for error output from process.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Cannot throw here as we're being called from a callback")]
        private void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            Console.WriteLine(e.Data);
        }

        /// <summary>
        /// Callback function for output from process.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Cannot throw here as we're being called from a callback")]
        private void OnOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            Console.WriteLine(e.Data);
        }

        /// <summary>
        /// Wait for the process to exit for a specified amount of time.
        /// </summary>
        /// <param name="milliseconds">
        /// The number of milliseconds to wait for the process to close. -1 means forever.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Do not want to throw out.")]
        private void WaitForExit(int milliseconds)
        {
            bool exited = true;
            lock (this)
            {
                if (this.process != null)
                {
                    // The elapsed time is only logged. Int subtraction still gives the right
                    // difference when TickCount wraps.
                    int startTime = Environment.TickCount;
                    if (!this.process.HasExited)
                    {
                        // False on timeout. The process is left running, and the caller decides
                        // whether to kill it.
                        exited = this.process.WaitForExit(milliseconds);
                    }

                    int endTime = Environment.TickCount;
                    Tracer.TraceEvent(TraceEventType.Verbose, 0, "Wait for exit for \"{0}\" took {1} success {2}", this.process.ProcessName, endTime - startTime, exited);
                }
            }
        }

        /// <summary>
        /// Stops the process when this object is disposed.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "This implementation does satisfy the basic Dispose pattern.")]
        public void Dispose()
        {
            // Disposing stops the managed process, attached or started, with the same
            // wait-then-kill as GenerateSymbol.
            this.GenerateSymbol();
        }

        /// <summary>
        /// Callback method for the stack dump process.
        /// </summary>
        /// <param name="sender">The sender object (process that had the callback).</param>
        /// <param name="e">The event arguments of the callback (output data from the dump utility).</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Can't throw, as we're in a callback.")]
        private void DumpDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                // The receive callbacks run on other threads and may still fire after ViewControl
                // has taken the output. A null list means the lines are discarded.
                List<string> output = this.stackDumpOutput;
                if (output != null)
                {
                    // The end of each redirected stream arrives as null data, so the list holds
                    // null entries that print as blank lines.
                    lock (output)
                    {
                        output.Add(e.Data);
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "DumpDataReceived: failed with exception: {0}", ex);
            }
        }

        /// <summary>
        /// Starts the stack dump and starts collecting the output.
        /// </summary>
        internal void ProcessAction()
        {
            if (this.process != null && !this.process.HasExited)
            {
                // A dump is started only when the configured bitness differs from
                // ComponentAttribute.GetActiveComponent. Otherwise nothing starts, and ViewControl
                // later logs a null dump process.
                if (this.runnable.ProcessBitness != ComponentAttribute.GetActiveComponent)
                {
                    FutureLog();
                }
            }

            void FutureLog()
            {
                Tracer.TraceEvent(TraceEventType.Verbose, 0, "StartStackDump: attempt to attach to process ID {0} name \"{1}\" to get a stack trace", this.process.Id, this.process.ProcessName);

                // get a start time stamp for logging
                int startTime = Environment.TickCount;

                // to print the output at the end in a nice block
                this.stackDumpProcessName = this.process.ProcessName;
                // A fresh list per dump, so output from an earlier dump is never mixed in.
                this.stackDumpOutput = new List<string>();

                // start the process to do the dump
                this.stackDumpProcess = new Process();

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                // handlerMap selects the x86 tool, and every other value selects the x64 tool.
                startInfo.FileName = this.runnable.ProcessBitness == ComponentAttribute.handlerMap ? "StackDumpx86.exe" : "StackDumpx64.exe";
                startInfo.Arguments = this.process.Id.ToString(CultureInfo.InvariantCulture);
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardInput = false;
                startInfo.RedirectStandardError = true;

                ProcessStartInfo processStartInfo = startInfo;
                this.stackDumpProcess.StartInfo = processStartInfo;

                // Standard output and standard error go into the same list in the order they
                // arrive.
                this.stackDumpProcess.OutputDataReceived += this.DumpDataReceived;
                this.stackDumpProcess.ErrorDataReceived += this.DumpDataReceived;

                this.stackDumpProcess.Start();
                this.stackDumpProcess.BeginErrorReadLine();
                this.stackDumpProcess.BeginOutputReadLine();

                // log finish time
                int endTime = Environment.TickCount;
                Tracer.TraceEvent(TraceEventType.Verbose, 0, "StartStackDump: start stack trace took {0}ms", endTime - startTime);
            }
        }

        /// <summary>
        /// Wait for the stack dump to complete and show it.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We don't want to throw from an exit path.")]
        internal void ViewControl()
        {
            if (this.stackDumpProcess != null)
            {
                // get a start time stamp for logging
                int startTime = Environment.TickCount;

                // wait for the process to exit
                bool complete = this.stackDumpProcess.WaitForExit(2000);

                // get a stop time stamp for logging
                int endTime = Environment.TickCount;
                Tracer.TraceEvent(TraceEventType.Verbose, 0, "WaitForStackDumpAndShow: waited {0}ms for stack trace process for \"{1}\" to {2}.", endTime - startTime, this.stackDumpProcessName, complete ? "complete" : "fail to exit");

                // if we fail to exit in time, because some process we're trying to dump stops responding for example, then kill
                // the process to ensure we cannot hang on exit.
                if (!this.stackDumpProcess.HasExited)
                {
                    // A dump tool still running after the wait is killed rather than left
                    // orphaned.
                    this.stackDumpProcess.Kill();
                }

                // clear our state
                this.stackDumpProcess.Dispose();
                this.stackDumpProcess = null;
                // The list is detached before printing, so stack dump lines that arrive later find
                // a null list and are dropped instead of being added while it is enumerated.
                List<string> output = this.stackDumpOutput;
                this.stackDumpOutput = null;

                // dump the result to the log
                Tracer.TraceEvent(TraceEventType.Verbose, 0, "#### Stack trace for \"{0}\" starts... ####", this.stackDumpProcessName);

                lock (output)
                {
                    foreach (string line in output)
                    {
                        Console.WriteLine(line);
                    }
                }

                Tracer.TraceEvent(TraceEventType.Verbose, 0, "#### Stack trace for \"{0}\" ends. ####", this.stackDumpProcessName);
                this.stackDumpProcessName = null;
            }
            else
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "WaitForStackDumpAndShow: cannot wait for dump process as it is null.");
            }
        }

        /// <summary>
        /// Starts a GC dump and eventually collects the output. The result will be a memory dump
        /// entirely about the managed memory of the process. Any failures will be communicated
        /// via the trace log.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We don't want to throw from an startup time.")]
        internal bool DeployDisk()
        {
            bool initialized = false;
            if (this.process != null && !this.process.HasExited)
            {
                Tracer.TraceEvent(TraceEventType.Verbose, 0, "StartGcDump: attempt to GC dump process ID {0} name \"{1}\"", this.process.Id, this.process.ProcessName);

                // check if the tool is there
                if (File.Exists("C:\\PRIRORA\\Utils\\PerfView.exe"))
                {
                    // get a start time stamp for logging
                    int startTime = Environment.TickCount;

                    // check to see if the log file is there and delete it if it is, its in use by another process otherwise.
                    if (File.Exists("C:\\PRIRORA\\PerfView.log"))
                    {
                        // PerfView writes this fixed log path. A log left from an earlier run is
                        // deleted before a new dump starts.
                        File.Delete("C:\\PRIRORA\\PerfView.log");
                    }

                    // Named "<process>_yyyy_MM_dd_HH_mm_ss.gcdump" in local time, so two dumps of
                    // one process in the same second get the same name.
                    string dumpFile = string.Format("{0}_{1}.gcdump", this.process.ProcessName, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));
                    dumpFile = Path.Combine("C:\\PRIRORA", dumpFile);

                    // to print the output at the end in a nice block
                    this.gcDumpProcessName = this.process.ProcessName;

                    // start the process to do the dump
                    this.gcDumpProcess = new Process();

                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.CreateNoWindow = true;
                    startInfo.UseShellExecute = false;
                    startInfo.FileName = "C:\\PRIRORA\\Utils\\PerfView.exe";
                    // Quotes are stripped from the name and the path so they cannot end the quoted
                    // arguments early. The snapshot target is given by process name, not by ID.
                    startInfo.Arguments = string.Format("/logFile={0} HeapSnapshot \"{1}\" \"{2}\"", "C:\\PRIRORA\\PerfView.log", this.process.ProcessName.Replace("\"", string.Empty), dumpFile.Replace("\"", string.Empty));
                    startInfo.RedirectStandardOutput = false;
                    startInfo.RedirectStandardInput = false;
                    startInfo.RedirectStandardError = false;

                    ProcessStartInfo processStartInfo = startInfo;
                    this.gcDumpProcess.StartInfo = processStartInfo;

                    this.gcDumpProcess.Start();
                    // True only once the tool has started. It stays false when the process is not
                    // running or the tool is missing.
                    initialized = true;

                    // log finish time
                    int endTime = Environment.TickCount;
                    Tracer.TraceEvent(TraceEventType.Verbose, 0, "StartGcDump: start GC dump took {0}ms", endTime - startTime);
                }
                else
                {
                    Tracer.TraceEvent(TraceEventType.Verbose, 0, "StartGcDump: dump utility {0} not found, not doing dump", "C:\\PRIRORA\\Utils\\PerfView.exe");
                }
            }

            return initialized;
        }

        /// <summary>
        /// Wait for the GC dump to complete and show it.
        /// Any failures will be communicated via the trace log.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We don't want to throw from an exit path.")]
        internal void ClearRegistry()
        {
            if (this.gcDumpProcess != null)
            {
                // get a start time stamp for logging
                int startTime = Environment.TickCount;

                // wait for the process to exit
                bool complete = this.gcDumpProcess.WaitForExit(300000);

                // get a stop time stamp for logging
                int endTime = Environment.TickCount;
                Tracer.TraceEvent(TraceEventType.Verbose, 0, "WaitForGcDump: waited {0}ms for GC dump process for \"{1}\" to {2}.", endTime - startTime, this.gcDumpProcessName, complete ? "complete" : "fail to exit");

                // if we fail to exit in time, because some process we're trying to dump stops responding for example, then kill
                // the process to ensure we cannot hang on exit.
                if (!this.gcDumpProcess.HasExited)
                {
                    // A dump still running after the wait is killed, so shutdown cannot hang on
                    // it.
                    this.gcDumpProcess.Kill();
                }

                // clear our state
                this.gcDumpProcess.Dispose();
                this.gcDumpProcess = null;
                this.gcDumpProcessName = null;
            }
            else
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "WaitForGcDump: cannot wait for dump process as it is null.");
            }
        }

        /// <summary>
        /// Shows the memory stats of the process.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We would like to continue running the program under all circumstances.")]
        public void IncreaseMenu()
        {
            try
            {
                if (this.process != null)
                {
                    // refresh the process
                    this.process.Refresh();

                    // write the header
                    Console.WriteLine("Memory stats for \"{0}\"", this.process);

                    Console.WriteLine("  Peak physical memory usage: {0}", AddinCollection.BatchBuildMenu(this.process.PeakWorkingSet64));
                    Console.WriteLine("  Physical memory usage: {0}", AddinCollection.BatchBuildMenu(this.process.WorkingSet64));
                    Console.WriteLine("  Base priority: {0}", this.process.BasePriority);
                    Console.WriteLine("  Priority class: {0}", this.process.PriorityClass);
                    Console.WriteLine("  User processor time: {0}", this.process.UserProcessorTime);
                    Console.WriteLine("  Privileged processor time: {0}", this.process.PrivilegedProcessorTime);
                    Console.WriteLine("  Total processor time: {0}", this.process.TotalProcessorTime);
                    Console.WriteLine("  PagedSystemMemorySize64: {0}", AddinCollection.BatchBuildMenu(this.process.PagedSystemMemorySize64));
                    Console.WriteLine("  PagedMemorySize64: {0}", AddinCollection.BatchBuildMenu(this.process.PagedMemorySize64));
                }
                else
                {
                    Console.WriteLine("Can't get memory stats for \"{0}\" as it is not running or we are not attached.", this.ProcessName);
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "ShowMemoryStats: Failed to show memory stats for \"{0}\" got exception: {1}", this.ProcessName, ex);
            }
        }

        /// <summary>
        /// Starts the process, and always starts a new one even if the process already exists.
        /// </summary>
        /// <param name="restart">
        /// True if the process is being restarted.
        /// </param>
        private void StartProcess(bool restart)
        {
            try
            {
                // lock to prevent race condition on stop/start between threads
                lock (this)
                {
                    // if we are attached, detach
                    if (this.process != null)
                    {
                        // Any attached or started process is stopped first, so this method always
                        // launches a new instance.
                        this.GenerateSymbol();
                    }

                    // The restart flag is appended only while Restarted is false, so the arguments
                    // carry " -R" at most once per instance.
                    if (!this.runnable.Restarted)
                    {
                        if (restart)
                        {
                            // Mark as restarted
                            this.runnable.Restarted = true;

                            // Add a command line arg that marks that we are restarting this service.
                            this.Arguments += RestartArgument;
                        }
                    }

                    this.process = new Process();
                    ProcessStartInfo processStartInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = this.FileName,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Arguments = this.Arguments,
                        RedirectStandardOutput = this.redirectOutput,
                        RedirectStandardError = this.redirectOutput,
                        RedirectStandardInput = false
                    };

                    this.process.StartInfo = processStartInfo;
                    // A blank working directory is left unset, so the child starts in the
                    // sequencer's current directory.
                    if (!string.IsNullOrWhiteSpace(this.WorkingDirectory))
                    {
                        this.process.StartInfo.WorkingDirectory = this.WorkingDirectory;
                    }

                    Tracer.TraceEvent(TraceEventType.Verbose, 0, "Start: {0} process with name \"{1}\" in working directory \"{2}\"", restart ? "restarting" : "starting", this.FileName, this.WorkingDirectory);
                    this.process.OutputDataReceived += this.OnOutputDataReceived;
                    this.process.ErrorDataReceived += this.OnErrorDataReceived;

                    try
                    {
                        this.process.Start();
                    }
                    catch
                    {
                        this.process.Dispose();
                        this.process = null;
                        throw;
                    }

                    // redirect our output if requested.
                    if (this.redirectOutput)
                    {
                        this.process.BeginErrorReadLine();
                        this.process.BeginOutputReadLine();
                    }

                    // Set only after Start returns. A throwing Start leaves the previous value.
                    this.started = true;

                    // wait for the launched process to appear.
                    int startTime = Environment.TickCount;
                    this.CheckComponent(out Process[] launchedProcesses);
                    // Polls every 500 ms for about 5000 ms until an instance with our arguments is
                    // visible. Timing out is only logged and is not treated as a failure.
                    while (launchedProcesses.Length == 0 && Environment.TickCount < startTime + StartWaitMilliseconds)
                    {
                        Thread.Sleep(500);
                        this.CheckComponent(out launchedProcesses);
                    }

                    int endTime = Environment.TickCount;
                    Tracer.TraceEvent(TraceEventType.Verbose, 0, "Start: waited {0}ms for \"{1}\" to {2}", endTime - startTime, this.FileName, restart ? "restart" : "start");
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Critical, 0, "Start: cannot {0} \"{1}\" in working directory \"{2}\" because \"{3}\"", restart ? "restart" : "start", this.FileName, this.WorkingDirectory, ex.Message);
            }
        }

        /// <summary>
        /// Built in callback to get a value from the managed object and box it in a string.
        /// </summary>
        /// <param name="managementObject">
        /// The management Object.
        /// </param>
        /// <returns>
        /// The property value.
        /// </returns>
        private static string GetCommandLineValue(ManagementObject managementObject)
        {
            return (string)managementObject["CommandLine"];
        }
    }
}
