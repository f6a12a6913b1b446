/// <summary>
/// Part of the SSLLIB to run processes
/// </summary>
namespace SystemStartSequencer
{
    using PRIRORA.Severity;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Management;
    using System.Threading;

    /// <summary>
    /// Running process
    /// </summary>
    public class DirectoryCollection : MemoryDictionary, IDisposable
    {
        /// <summary>
        /// The instance timer on normal win32 console applications
        /// </summary>
        private const int timerInstance = 5000;

        /// <summary>
        /// The timeout to assume we have already read the last data
        /// </summary>
        private const int lastData = 5000;

        /// <summary>
        /// The name of the restart option
        /// </summary>
        private const string keywordsList = " -R";

        /// <summary>
        /// Tracing source
        /// </summary>
        private static readonly SeverityTraceSource currentUserData = new SeverityTraceSource("RunnableProcess", SourceLevels.Information, true, false);

        /// <summary>
        /// Indicates whether the current process should be restarted
        /// </summary>
        private bool parentLock;

        /// <summary>
        /// The active timer process
        /// </summary>
        private Process activeTimer;

        /// <summary>
        /// The activeOutput process 
        /// </summary>
        private Process activeOutput;

        /// <summary>
        /// The name of the process being dumped
        /// </summary>
        private string currentOptions;

        /// <summary>
        /// The data from the DUMP process to log
        /// </summary>
        private List<string> containerCount;

        /// <summary>
        /// The DUMP process
        /// </summary>
        private Process windowToken;

        /// <summary>
        /// The identifier of the GCDUMP being saved
        /// </summary>
        private string previousSyncObject;

        /// <summary>
        /// Indicates whether stderr/stdout should be displayed or not
        /// </summary>
        private readonly bool currentUrl;

        /// <summary>
        /// The object defining this process
        /// </summary>
        private readonly ToolbarSettings categoryInstance;

        /// <summary>
        /// The working directory
        /// </summary>
        private string categoryAvailable;

        /// <summary>
        /// Constructor with parameters
        /// </summary>
        /// <param name="lastLine">
        /// The running command.
        /// </param>
        /// <param name="userDataID">
        /// The running arguments.
        /// </param>
        /// <param name="fontID">
        /// Indication whether to redirect stderr/stdout.
        /// </param>
        /// <param name="rootHandler">
        /// The object defining this process
        /// </param>
        public DirectoryCollection(string lastLine, string userDataID, bool fontID, ToolbarSettings rootHandler)
        {
            this.FileName = lastLine;
            this.Arguments = userDataID;
            // GetProcessesByName expects the name without path or extension, so "C:\Apps\Tool.exe"
            // becomes "Tool". This is the key used to look for running copies.
            this.ProcessName = Path.GetFileNameWithoutExtension(lastLine);
            this.currentUrl = fontID;
            this.categoryInstance = rootHandler;
            // Stays false until this object starts a process itself. ShowSymbol uses it to choose
            // between a restart and a first start.
            this.parentLock = false;
        }

        /// <summary>
        /// Gets or sets the working directory
        /// </summary>
        public string WorkingDirectory
        {
            get
            {
                return this.categoryAvailable;
            }

            set
            {
                this.categoryAvailable = value;
            }
        }

        /// <summary>
        /// Gets the command being run
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Gets the arguments being run
        /// </summary>
        private string Arguments { get; set; }

        /// <summary>
        /// Gets the name of the process to display
        /// </summary>
        private string ProcessName { get; set; }

        /// <summary>
        /// Gets a value indicating whether the underlying process is not null and is running
        /// </summary>
        public bool FindBuilder
        {
            get
            {
                lock (this)
                {
                    // An attached process (parentLock still false) counts as running for as long
                    // as it is held, even if it has exited. A process started here counts only
                    // while it has not exited.
                    return this.activeTimer != null && (this.parentLock == false || !this.activeTimer.HasExited);
                }
            }
        }

        /// <summary>
        /// Start the process
        /// </summary>
        public void ChangeWindow()
        {
            this.ChangeWindow(false);
        }

        /// <summary>
        /// Restart the process
        /// </summary>
        public void CloseDrive()
        {
            this.ChangeWindow(true);
        }

        /// <summary>
        /// Start the processes in our processList
        /// </summary>
        /// <param name="isRestart">
        /// indicating whether this is a restart so we can work out what to log
        /// </param>
        private void ChangeWindow(bool isRestart)
        {
            lock (this)
            {
                bool unstarted = false;
                try
                {
                    // Make sure the current process is stopped.
                    if (this.activeTimer != null)
                    {
                        // Stops and disposes any current process first, so only one process is
                        // ever held. The lock is re-entrant, so the nested lock in AddPlugin does
                        // not block.
                        this.AddPlugin();
                    }

                    // Add PRIRORA Restart option
                    if (this.categoryInstance.Restarted == false)
                    {
                        // The restart option is added once per settings object. Because Restarted
                        // lives on the shared settings, later restarts skip this block and keep
                        // the " -R" already in Arguments.
                        if (isRestart)
                        {
                            this.categoryInstance.Restarted = true;
                            // This changes Arguments for good. From here on, PublishBookmark only
                            // matches running copies whose arguments end in " -R".
                            this.Arguments += keywordsList;
                        }
                    }

                    // Create a process
                    this.activeTimer = new Process();
                    unstarted = true;
                    // With UseShellExecute false the file is started directly, so the redirection
                    // and hidden-window settings below apply.
                    ProcessStartInfo processStartInfo = new ProcessStartInfo()
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = this.FileName,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Arguments = this.Arguments,
                        RedirectStandardOutput = this.currentUrl,
                        RedirectStandardError = this.currentUrl,
                        RedirectStandardInput = false,
                    };

                    // Set the working directory if there is one
                    if (!string.IsNullOrWhiteSpace(this.WorkingDirectory))
                    {
                        processStartInfo.WorkingDirectory = this.WorkingDirectory;
                    }

                    currentUserData.TraceEvent(
                        TraceEventType.Information, 0, "Start: {0} process with name {1} in working directory \"{2}\"", isRestart ? "restarting" : "starting", this.FileName, this.WorkingDirectory);

                    // Hook into definition object
                    this.activeTimer.StartInfo = processStartInfo;

                    // Wire up stdout/stderr
                    this.activeTimer.OutputDataReceived += this.TestPackage;
                    // The handlers are attached on every start, but they fire only when output is
                    // redirected and reading has begun.
                    this.activeTimer.ErrorDataReceived += this.OrderTeltanex;

                    // Start the process
                    this.activeTimer.Start();
                    unstarted = false;

                    // BeginErrorReadLine and BeginOutputReadLine are valid only when the streams
                    // are redirected, so reading is skipped when currentUrl is false.
                    if (this.currentUrl)
                    {
                        // Start reading stdout / stderr pipes
                        this.activeTimer.BeginErrorReadLine();
                        this.activeTimer.BeginOutputReadLine();
                    }

                    // From now on, ShowSymbol will restart rather than start when no matching copy
                    // is found.
                    this.parentLock = true;

                    // The loop polls every 500ms for up to timerInstance ms. For example, a start
                    // at tick 1000 polls until tick 6000 at most. A launcher may hand off to a
                    // differently started copy, so the wait is for any matching process, not for
                    // this Process object.
                    int tickCount = Environment.TickCount;

                    // Wait until our process appears
                    while (this.PublishBookmark().Length == 0 && Environment.TickCount < tickCount + timerInstance)
                    {
                        Thread.Sleep(500);
                    }

                    int tickCount2 = Environment.TickCount;
                    currentUserData.TraceEvent(
                        TraceEventType.Information, 0, "Start: waited {0}ms for {1} to {2}", tickCount2 - tickCount, this.FileName, isRestart ? "restart" : "start");
                }
                catch (Exception exception)
                {
                    // Failures are only logged. A Process object that failed to start is released.
                    currentUserData.TraceEvent(
                        TraceEventType.Error, 0, "Start: cannot {0} {1} in working directory \"{2}\" with {3}", isRestart ? "restart" : "start", this.FileName, this.WorkingDirectory, exception.Message);
                    if (unstarted)
                    {
                        this.activeTimer.Dispose();
                        this.activeTimer = null;
                    }
                }
            }
        }

        /// <summary>
        /// Stop the process if it is running
        /// </summary>
        public void AddPlugin()
        {
            lock (this)
            {
                if (this.activeTimer != null)
                {
                    if (!this.activeTimer.HasExited)
                    {
                        // Hang on for it to exit on its own
                        currentUserData.TraceEvent(TraceEventType.Information, 0, "Stop: wait for process ID {0}, name {1} to exit", this.activeTimer.Id, this.activeTimer.ProcessName);
                        
                        // The process gets up to timerInstance (5000ms) to exit on its own before
                        // it is killed.
                        this.CheckPlugin(timerInstance);

                        // If it still hasn't exited kill it
                        if (!this.activeTimer.HasExited)
                        {
                            // Hmmm, still running so kill it
                            currentUserData.TraceEvent(TraceEventType.Information, 0, "Stop: killing process ID {0}, name {1}", this.activeTimer.Id, this.activeTimer.ProcessName);
                            this.activeTimer.Kill();
                        }
                    }

                    // activeTimer is always disposed and cleared here, whether the process exited,
                    // was killed or had already gone.
                    this.activeTimer.Dispose();
                    this.activeTimer = null;
                }
            }
        }
        
        /// <summary>
        /// Attach to a running process
        /// </summary>
        /// <param name="process">
        /// The process to attach to
        /// </param>
        private void IncreaseClient(Process process)
        {
            currentUserData.TraceEvent(TraceEventType.Information, 0, "Attach: attach to process ID {0} name {1}", process.Id, process.ProcessName);

            bool lockTaken = false;
            try
            {
                // Monitor.Enter with lockTaken is used so Exit runs only if the lock was really
                // taken.
                Monitor.Enter(this, ref lockTaken);

                // Attaching again to the same process ID keeps the current object. A different ID
                // first stops and disposes the old one.
                if (this.activeTimer != null && this.activeTimer.Id != process.Id)
                {
                    this.AddPlugin();
                }
                else if (this.activeTimer != null && this.activeTimer != process)
                {
                    process.Dispose();
                    process = this.activeTimer;
                }

                // The attached process is held without setting parentLock, so FindBuilder still
                // reports it while it is held.
                this.activeTimer = process;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }

            // This is called outside the lock, after activeTimer is set.
            SelectionResolver.ViewTextFile.RegisterTemplate(this.categoryInstance.Id);
        }

        /// <summary>
        /// The get command line method.
        /// </summary>
        /// <param name="processId">
        /// The process ID.
        /// </param>
        /// <returns>
        /// The command line.
        /// </returns>
        private static IEnumerable<string> RemoveBuilder(int processId)
        {
            List<string> commandLineList = new List<string>();

            try
            {
                // The WMI query selects by a numeric ID, so at most one row is expected.
                string wmiSelect = string.Format("select CommandLine from Win32_Process where ProcessId='{0}'", processId);

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiSelect))
                {
                    using (ManagementObjectCollection processes = searcher.Get())
                    {
                        // CommandLine can be null, for example while the process is still loading
                        // or when it cannot be read. Nulls are passed on as they are.
                        commandLineList.AddRange(processes.OfType<ManagementObject>().Select(disk => (string)disk["CommandLine"]));
                    }
                }
            }
            catch (Exception exception)
            {
                // On any WMI failure the list is returned empty, so callers see no command line.
                currentUserData.TraceEvent(TraceEventType.Error, 0, "GetCommandLine: failed with {0}", exception.Message);
            }

            return commandLineList;
        }

        /// <summary>
        /// The get arguments method.
        /// </summary>
        /// <param name="processId">
        /// The process ID.
        /// </param>
        /// <returns>
        /// The arguments.
        /// </returns>
        private static string LoadMemory(int processId)
        {
            string result = null;

            // An empty or null result from the query leaves result null.
            string commandLine = RemoveBuilder(processId).FirstOrDefault();

            if (!string.IsNullOrWhiteSpace(commandLine))
            {
                // The arguments are taken as everything after the first space. "tool.exe -a b"
                // gives "-a b". The split happens at the first space even when it lies inside a
                // quoted path.
                int firstSpace = commandLine.IndexOf(' ');

                // With no space, or a space at position 0, there are no arguments and the result
                // stays null.
                if (firstSpace > 0)
                {
                    result = commandLine.Substring(firstSpace + 1);
                }
            }

            return result;
        }

        /// <summary>
        /// Try to get the actual process (it could be different to what we started due to a launcher
        /// that is part of the process).
        /// </summary>
        /// <returns>
        /// the matching processes
        /// </returns>
        public Process[] PublishBookmark()
        {
            List<Process> processCollection = new List<Process>();

            currentUserData.TraceEvent(TraceEventType.Verbose, 0, "GetProcess: for process with name \"{0}\"", this.ProcessName);
            // Each returned Process belongs to the caller. Processes that do not match are not
            // disposed here.
            Process[] processes = Process.GetProcessesByName(this.ProcessName);

            foreach (Process process in processes)
            {
                // HasExited can throw for processes this account cannot open. Such a throw is not
                // caught here.
                if (!process.HasExited)
                {
                    string commandLine = LoadMemory(process.Id);

                    currentUserData.TraceEvent(
                        TraceEventType.Verbose, 0, "GetProcess: for process with name \"{0}\" found one with args \"{1}\"", this.ProcessName, commandLine);

                    // command line can be null if we are still loading
                    if ((string.IsNullOrWhiteSpace(commandLine) && string.IsNullOrWhiteSpace(this.Arguments)) ||
                        commandLine == this.Arguments)
                    {
                        currentUserData.TraceEvent(
                            TraceEventType.Verbose, 0, "GetProcess: for process with name \"{0}\" args match with \"{1}\" so add to list.", this.ProcessName, this.Arguments);

                        processCollection.Add(process);
                    }
                }
            }

            return processCollection.ToArray();
        }

        /// <summary>
        /// Check whether we already have a process with our arguments with the restart flag 
        /// and set it into the correct state.
        /// </summary>
        private void ExtractDevice()
        {
            // Only the last keywordsList.Length characters are checked. For example, with
            // Arguments "-x", a running copy with "-x -R" is taken as one this program restarted
            // earlier.
            currentUserData.TraceEvent(
                TraceEventType.Information, 0, "CheckExistingProcessesForRestartFlag: check existing \"{0}\" processes for \"{1}\" argument", this.ProcessName, keywordsList);

            // check we haven't already started our process
            var processes = Process.GetProcessesByName(this.ProcessName);

            foreach (var process in processes)
            {
                if (!process.HasExited)
                {
                    var commandLine = LoadMemory(process.Id);

                    // The length check keeps Substring from failing on command lines shorter than
                    // " -R".
                    if (!string.IsNullOrWhiteSpace(commandLine) && commandLine.Length >= keywordsList.Length)
                    {
                        var subcommandLine = commandLine.Substring(commandLine.Length - keywordsList.Length);

                        if (subcommandLine == keywordsList)
                        {
                            currentUserData.TraceEvent(
                                TraceEventType.Information, 0, "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" containing \"{2}\"", this.ProcessName, commandLine, subcommandLine);

                            // This strips the " -R" suffix so the rest can be compared with the
                            // plain Arguments.
                            var testCommandLine = commandLine.Substring(0, commandLine.Length - keywordsList.Length);

                            if (testCommandLine == this.Arguments)
                            {
                                currentUserData.TraceEvent(
                                    TraceEventType.Information, 0, "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" which matches our Arguments. Marking as restarted.", this.ProcessName, commandLine);

                                // After this, Arguments ends in " -R", so PublishBookmark can find
                                // and attach to that copy, and ChangeWindow will not add the
                                // option again.
                                this.categoryInstance.Restarted = true;
                                this.Arguments += keywordsList;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attach to an existing process or start a new one depending on our settings
        /// </summary>
        public void ShowSymbol()
        {
            // check if we have already started a process with our arguments
            if (this.categoryInstance.Restarted == false)
            {
                // This must run before PublishBookmark. Otherwise a copy that was restarted
                // earlier, carrying " -R", would not match the plain Arguments, and a second copy
                // would be started.
                this.ExtractDevice();
            }

            Process[] processes = this.PublishBookmark();

            // attach to any existing instances first of all
            if (processes.Length > 0)
            {
                // When several copies match, only the first one returned is attached to.
                this.IncreaseClient(processes[0]);
            }
            else if (this.parentLock)
            {
                // A process was started here before and no matching copy is running now, so the
                // start is logged as a restart and adds the restart option.
                this.CloseDrive();
            }
            else
            {
                this.ChangeWindow();
            }
        }

        /// <summary>
        /// Feed data read from StdErr sent by the child process into the ours
        /// </summary>
        /// <param name="sendingProcess">
        /// sender (not used).
        /// </param>
        /// <param name="outLine">
        /// data.
        /// </param>
        private void OrderTeltanex(object sendingProcess, DataReceivedEventArgs outLine)
        {
            // share everything
            Console.WriteLine(outLine.Data);
        }

        /// <summary>
        /// Feed data read from StdOut sent by the child process into the ours
        /// </summary>
        /// <param name="sendingProcess">
        /// sender (not used).
        /// </param>
        /// <param name="outLine">
        /// data.
        /// </param>
        private void TestPackage(object sendingProcess, DataReceivedEventArgs outLine)
        {
            // share everything
            Console.WriteLine(outLine.Data);
        }

        /// <summary>
        /// Checks that the active process has exited
        /// </summary>
        /// <param name="timeout">
        /// The timeout to wait for
        /// </param>
        private void CheckPlugin(int timeout)
        {
            // Assume it did exit so we can kill it if it's not finished
            bool exited = true;

            lock (this)
            {
                if (this.activeTimer != null)
                {
                    // The elapsed time is logged even when the process had already exited and no
                    // wait happened.
                    var start = Environment.TickCount;
                    if (!this.activeTimer.HasExited)
                    {
                        // WaitForExit returns false when the timeout passes. The caller then
                        // checks HasExited itself and decides whether to kill.
                        exited = this.activeTimer.WaitForExit(timeout);
                    }

                    var finish = Environment.TickCount;
                    currentUserData.TraceEvent(TraceEventType.Information, 0, "Wait for exit for {0} took {1} success {2}", this.activeTimer.ProcessName, finish - start, exited);
                }
            }
        }

        /// <summary>
        /// Dispose the underlying resources
        /// </summary>
        public void Dispose()
        {
            // Dispose only stops the main process. The stack dump and GC dump processes are
            // cleaned up by their own wait methods.
            this.AddPlugin();
        }

        /// <summary>
        /// Collect the output of the stack dump process
        /// </summary>
        /// <param name="sendingProcess">
        /// The sending process.
        /// </param>
        /// <param name="outLine">
        /// The out Line.
        /// </param>
        private void OrderProject(object sendingProcess, DataReceivedEventArgs outLine)
        {
            try
            {
                // These events arrive on pool threads. containerCount is set to null once the
                // stack is shown, so lines that arrive later are dropped.
                var lines = this.containerCount;
                if (lines != null)
                {
                    // Stdout and stderr both go into one list, so their lines are mixed in the
                    // order they arrive.
                    lock (lines)
                    {
                        lines.Add(outLine.Data);
                    }
                }
            }
            catch (Exception exception)
            {
                currentUserData.TraceEvent(TraceEventType.Error, 0, "DumpDataReceived: failed with {0}", exception);
            }
        }

        /// <summary>
        /// Start to show the process stack trace if possible
        /// </summary>
        internal void CloneNode()
        {
            // A dump is started only when the process is alive and its bitness is known. The
            // bitness picks which helper program is run.
            if (this.activeTimer != null && !this.activeTimer.HasExited && this.categoryInstance.ProcessBitness != default(IconInfo))
            {
                // copy this process
                currentUserData.TraceEvent(TraceEventType.Information, 0, "StartStackDump: attempt to attach to process ID {0} name {1} to get a stack trace", this.activeTimer.Id, this.activeTimer.ProcessName);

                var start = Environment.TickCount;

                this.currentOptions = this.activeTimer.ProcessName;

                // The list is created before the helper starts, so no early output is lost.
                this.containerCount = new List<string>();

                this.activeOutput = new Process();

                // The only way to do this properly is to create an attached debugger
                ProcessStartInfo processStartInfo = new ProcessStartInfo()
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    FileName = this.categoryInstance.ProcessBitness == IconInfo.userDataID ? "StackDumpx86.exe" : "StackDumpx64.exe",
                    Arguments = this.activeTimer.Id.ToString(CultureInfo.InvariantCulture),
                    RedirectStandardOutput = true,
                    RedirectStandardInput = false,
                    RedirectStandardError = true,
                };

                this.activeOutput.StartInfo = processStartInfo;

                // Wire up stdout/stderr
                this.activeOutput.OutputDataReceived += this.OrderProject;
                this.activeOutput.ErrorDataReceived += this.OrderProject;

                this.activeOutput.Start();
                // Both streams are redirected above, so reading can start right away.
                this.activeOutput.BeginErrorReadLine();
                this.activeOutput.BeginOutputReadLine();

                int tickCount2 = Environment.TickCount;
                currentUserData.TraceEvent(TraceEventType.Information, 0, "StartStackDump: start stack trace took {0}ms", tickCount2 - start);
            }
        }

        /// <summary>
        /// Wait until the stack trace process is finished and display the data
        /// </summary>
        internal void UncheckTemplate()
        {
            if (this.activeOutput != null)
            {
                int mockObject = Environment.TickCount;

                // wait to stop spilling
                var result = this.activeOutput.WaitForExit(2000);

                int movie = Environment.TickCount;
                currentUserData.TraceEvent(
                    TraceEventType.Information, 0, "WaitForStackDumpAndShow: waited {0}ms for stack trace process for {1} to {2}.", movie - mockObject, this.currentOptions, result ? "complete" : "fail to exit");

                if (!this.activeOutput.HasExited)
                {
                    this.activeOutput.Kill();
                }

                this.activeOutput.Dispose();
                this.activeOutput = null;

                // The list is taken and then cleared, so handlers that run late can no longer add
                // to the list being printed.
                var resultSet = this.containerCount;
                this.containerCount = null;
                currentUserData.TraceEvent(TraceEventType.Information, 0, "#### Stack trace for {0} starts... ####", this.currentOptions);

                // resultSet is non-null only if CloneNode ran for the current activeOutput.
                lock (resultSet)
                {
                    foreach (var outline in resultSet)
                    {
                        Console.WriteLine(outline);
                    }
                }

                currentUserData.TraceEvent(TraceEventType.Information, 0, "#### Stack trace for {0} ends. ####", this.currentOptions);
                this.currentOptions = null;
            }
            else
            {
                currentUserData.TraceEvent(TraceEventType.Error, 0, "WaitForStackDumpAndShow: cannot wait for dump process as it is null.");
            }
        }

        /// <summary>
        /// Start the GC dump if possible
        /// </summary>
        /// <returns>
        /// flag back to indicate whether the GC dump was started
        /// </returns>
        internal bool FindCommand()
        {
            var gcFilePath = @"C:\PRIRORA\Utils\PerfView.exe";
            var returnValue = false;

            if (this.activeTimer != null && !this.activeTimer.HasExited)
            {
                // dump heap of process
                currentUserData.TraceEvent(
                    TraceEventType.Information, 0, "StartGcDump: attempt to GC dump process ID {0} name {1}", this.activeTimer.Id, this.activeTimer.ProcessName);

                if (File.Exists(gcFilePath))
                {
                    var start = Environment.TickCount;
                    var logFilePath = @"C:\PRIRORA\PerfView.log";
                    // The old log is removed so the log file holds only this run.
                    if (File.Exists(logFilePath))
                    {
                        File.Delete(logFilePath);
                    }
                    // The file name is the process name plus a timestamp to the second, so repeat
                    // dumps of the same process get separate files.
                    var saveFilePath = string.Format("{0}_{1}.gcdump", this.activeTimer.ProcessName, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));
                    saveFilePath = Path.Combine(@"C:\PRIRORA", saveFilePath);

                    this.previousSyncObject = this.activeTimer.ProcessName;

                    this.windowToken = new Process();
                    ProcessStartInfo processStartInfo = new ProcessStartInfo()
                                                        {
                                                            CreateNoWindow = true,
                                                            UseShellExecute = false,
                                                            FileName = @"C:\PRIRORA\Utils\PerfView.exe",
                                                            Arguments = string.Format("/logFile={0} HeapSnapshot {1} {2}", logFilePath, this.activeTimer.ProcessName, saveFilePath),
                                                            RedirectStandardOutput = false,
                                                            RedirectStandardInput = false,
                                                            RedirectStandardError = false,
                                                        };

                    this.windowToken.StartInfo = processStartInfo;
                    // Output is not redirected. Progress goes to the log file given in /logFile.
                    this.windowToken.Start();

                    // This is true only once the tool has been started. A missing tool or a
                    // missing process gives false.
                    returnValue = true;

                    int tickCount2 = Environment.TickCount;
                    currentUserData.TraceEvent(TraceEventType.Information, 0, "StartGcDump: start GC dump took {0}ms", tickCount2 - start);
                }
                else
                {
                    currentUserData.TraceEvent(TraceEventType.Information, 0, "StartGcDump: dump utility {0} not found, not doing dump", gcFilePath);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Wait until the GC dump process has finished
        /// </summary>
        internal void SaveImage()
        {
            if (this.windowToken != null)
            {
                int mockObject = Environment.TickCount;

                // wait to stop spilling
                var result = this.windowToken.WaitForExit(300000);

                int movie = Environment.TickCount;
                currentUserData.TraceEvent(TraceEventType.Information, 0, "WaitForGcDump: waited {0}ms for GC dump process for {1} to {2}.", movie - mockObject, this.previousSyncObject, result ? "complete" : "fail to exit");

                if (!this.windowToken.HasExited)
                {
                    this.windowToken.Kill();
                }

                this.windowToken.Dispose();
                this.windowToken = null;
                this.previousSyncObject = null;
            }
            else
            {
                currentUserData.TraceEvent(TraceEventType.Information, 0, "WaitForGcDump: cannot wait for dump process as it is null.");
            }
        }

        /// <summary>
        /// Show output memory stats for the process
        /// </summary>
        public void ExitClient()
        {
            try
            {
                // Process caches its counters, so Refresh is needed to report current values.
                this.activeTimer.Refresh();

                // This prints the Process object itself, which is the process name as formatted by
                // Process.ToString.
                Console.WriteLine("Memory stats for \"{0}\"", this.activeTimer);
                Console.WriteLine("  Peak physical memory usage: {0}", Diagnostics.PartitionTable.ViewTeltanex(this.activeTimer.PeakWorkingSet64)); 
                Console.WriteLine("  Physical memory usage: {0}", Diagnostics.PartitionTable.ViewTeltanex(this.activeTimer.WorkingSet64));
                Console.WriteLine("  Base priority: {0}", this.activeTimer.BasePriority);
                Console.WriteLine("  Priority class: {0}", this.activeTimer.PriorityClass);
                Console.WriteLine("  User processor time: {0}", this.activeTimer.UserProcessorTime);
                Console.WriteLine("  Privileged processor time: {0}", this.activeTimer.PrivilegedProcessorTime);
                Console.WriteLine("  Total processor time: {0}", this.activeTimer.TotalProcessorTime);
                Console.WriteLine("  PagedSystemMemorySize64: {0}", Diagnostics.PartitionTable.ViewTeltanex(this.activeTimer.PagedSystemMemorySize64));
                Console.WriteLine("  PagedMemorySize64: {0}", Diagnostics.PartitionTable.ViewTeltanex(this.activeTimer.PagedMemorySize64));
            }
            catch (Exception exception)
            {
                // Any failure is logged, including the case where activeTimer is null or the
                // process has exited.
                currentUserData.TraceEvent(TraceEventType.Error, 0, "ShowMemoryStats: Failed to show memory stats for \"{0}\" because {1}", this.ProcessName, exception);
            }
        }
    }
}
