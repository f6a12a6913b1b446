namespace SystemStartSequencer
{
    using System;
    using PRIRORA.Severity;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Threading;

    public class XmlFileTable : AssemblyConverter, IDisposable
    {
        private readonly bool redirectOutput;
        private readonly RegistryLoader registryLoader;
        private const int startWaitTimeout = 5000;
        private const int stopWaitTimeout = 5000;
        private bool started;
        private Process process;

        // Used for stack dumps
        private Process stackDump;

        private string stackDumpProcessName;
        private List<string> stackTrace;

        // Used for perf dumps
        private Process gcDump;

        private string gcDumpProcessName;

        // Used for restart flag detection
        private const string RestartFlag = " -R";

        /// <summary>
        /// Working directory for process
        /// </summary>
        public string WorkingDirectory { get; set; }
        /// <summary>
        /// File name for process
        /// </summary>
        public string FileName
        {
            get;
            private set;
        }
        /// <summary>
        /// Command line arguments
        /// </summary>
        private string Arguments { get; set; }
        private string ProcessName { get; set; }
        public bool DisposeOutline
        {
            get
            {
                lock (this)
                {
                    if (process == null)
                    {
                        return false;
                    }

                    // Reports true between creating the process and setting started, and while an
                    // attached or started process is alive. Once started, it reflects HasExited.
                    return !started || !process.HasExited;
                }
            }
        }

        public event EventHandler rootLock;

        /// <summary>
        /// Constructor
        /// </summary>
        public XmlFileTable(string currentData, string lockEnabled, bool lastOptions, RegistryLoader lastWrapper)
        {
            this.FileName = currentData;
            this.Arguments = lockEnabled;
            this.ProcessName = Path.GetFileNameWithoutExtension(currentData);
            this.redirectOutput = lastOptions;
            this.registryLoader = lastWrapper;
            this.started = false;
        }

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("RunnableProcess", SourceLevels.Information);
		
        public void OpenStore(string currentData)
        {
            currentData = " " + currentData;
            // A trailing space is added to both sides so only a whole argument counts as present,
            // here and in PrintReference.
            if (!(Arguments + " ").Contains(currentData + " "))
            {
                Arguments = Arguments + currentData;
            }

            Log.TraceEvent(TraceEventType.Information, 0, "SetCommandLineArg: Added command line arg" + currentData + " to start up command line arguments, they are now " + Arguments);
        }

        public void PrintReference(string currentData)
        {
            currentData = " " + currentData;
            if (Arguments.Contains(currentData))
            {
                Arguments = (Arguments + " ").Replace(currentData + " ", " ");
                Arguments = Arguments.Substring(0, Arguments.Length - 1);
            }

            Log.TraceEvent(TraceEventType.Information, 0, "RemoveCommandLineArg: Removed command line arg" + currentData + " from start up command line arguments, they are now " + Arguments);
        }

        public void ExitView(string currentData)
        {
            Console.WriteLine("{0}Working Directory {1}", currentData, WorkingDirectory);
            Console.WriteLine("{0}File Name {1}", currentData, FileName);
            Console.WriteLine("{0}Arguments \"{1}\"", currentData, Arguments);
            Console.WriteLine("{0}Process Name {1}", currentData, ProcessName);
            Console.WriteLine("{0}Redirect Output {1}", currentData, redirectOutput);
            Console.WriteLine("{0}Started {1}", currentData, started);
            Console.WriteLine("{0}Is Running {1}", currentData, DisposeOutline);
            Console.WriteLine("{0}Metrics:", currentData);
            registryLoader.TestAddin("  " + currentData);
        }
        /// <summary>
        /// Start process
        /// </summary>
        public void ExtractComponent()
        {
            ExtractComponent(false);
        }

        /// <summary>
        /// Restart process
        /// </summary>
        public void AllocatePlugin()
        {
            ExtractComponent(true);
        }

        private void ExtractComponent(bool restart)
        {
            lock (this)
            {
                bool unstarted = false;
                try
                {
                    // Ensure any existing process is stopped
                    if (process != null)
                    {
                        // ViewDialog takes the same lock again, which Monitor allows for the same
                        // thread. It also raises rootLock before the new process starts.
                        ViewDialog();
                    }
            
                    // Add -R to the command line args when we're about to start and we haven't restarted before
                    if (!registryLoader.Restarted & restart)
                    {
                        registryLoader.Restarted = true;
                        // RestartFlag is appended to the end. CheckExistingProcessesForRestartFlag
                        // only detects it as a trailing suffix, so anything appended after it
                        // later would hide it.
                        Arguments = Arguments + RestartFlag;
                    }
            
                    // Create new process
                    process = new Process();
                    unstarted = true;
                    
                    ProcessStartInfo info = new ProcessStartInfo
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
                        info.WorkingDirectory = WorkingDirectory;
                    }
            
                    Log.TraceEvent(TraceEventType.Information, 0, "Start: {0} process with name \"{1}\" in working directory \"{2}\"", restart ? "restarting" : "starting", FileName, WorkingDirectory);
            
                    process.StartInfo = info;
                    process.OutputDataReceived += OnOutputDataReceived;
                    process.ErrorDataReceived += OnErrorDataReceived;
                    process.Start();
                    unstarted = false;
            
                    // Start to flush out command window here
                    if (redirectOutput)
                    {
                        process.BeginErrorReadLine();
                        process.BeginOutputReadLine();
                    }

                    // Note we have started
                    started = true;
            
                    // Short wait for the process to appear
                    int startTime = Environment.TickCount;

                    Process[] instance;
                    ReplaceActivator(out instance);
                    // The poll ends after startWaitTimeout, 5000 ms, at 500 ms steps, so it makes
                    // at most about 11 lookups. Finding nothing is logged and not treated as a
                    // failure. TickCount wraps after about 24.9 days, and near the wrap startTime
                    // + startWaitTimeout can overflow, which can end the wait at once.
                    while (instance.Length == 0 && Environment.TickCount < startTime + startWaitTimeout)
                    {
                        Thread.Sleep(500);
                        ReplaceActivator(out instance);
                    }
            
                    int endTime = Environment.TickCount;
                    Log.TraceEvent(TraceEventType.Information, 0, "Start: waited {0}ms for \"{1}\" to {2}", endTime - startTime, FileName, restart ? "restart" : "start");
                    return;
            
                }
                catch (Exception e)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Start: cannot {0} \"{1}\" in working directory \"{2}\" because \"{3}\"", restart ? "restart" : "start", FileName, WorkingDirectory, e.Message);
                    if (unstarted)
                    {
                        process.Dispose();
                        process = null;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Stop process
        /// </summary>
        public void ViewDialog()
        {
            lock (this)
            {
                if (process != null)
                {
                    if (!process.HasExited)
                    {
                        Log.TraceEvent(TraceEventType.Information, 0, "Stop: wait for process ID {0}, name {1} to exit", process.Id, process.ProcessName);
                        WaitForExit(stopWaitTimeout);
                
                        // Now kill it if it is still running
                        if (!process.HasExited)
                        {
                            Log.TraceEvent(TraceEventType.Information, 0, "Stop: killing process ID {0}, name {1}", process.Id, process.ProcessName);
                            process.Kill();
                        }
                    }

                    // process is set to null even when Kill was not reached, so every later call
                    // sees no process until Start or Attach runs.
                    process.Dispose();
                    process = null;
                }
            }
            
            // Raised outside the lock and on every call, even when there was no process to stop,
            // so handlers can call back in without holding the lock.
            DeployConnection();
        }

        /// <summary>
        /// Raises the event signalling that the process has been stopped
        /// </summary>
        protected virtual void DeployConnection()
        {
            rootLock?.Invoke(this, EventArgs.Empty);
        }

        private void AttachToProcess(Process existingProcess)
        {
            Log.TraceEvent(TraceEventType.Information, 0, "Attach: attach to process ID {0} name \"{1}\"", existingProcess.Id, existingProcess.ProcessName);
			
            lock (this)
            {
                // If this is a different process from what we know about then stop any existing one.
                if (process != null && process.Id != existingProcess.Id)
                {
                    ViewDialog();
                }
                else if (process != null && process != existingProcess)
                {
                    existingProcess.Dispose();
                    existingProcess = process;
                }

                process = existingProcess;
                started = true;
            }

            // Called outside the lock with the registryLoader Id once attachment is recorded.
            FormConverter.ExtractLine.DisposeOutline(registryLoader.Id);
        }

        private static bool GetCommandLine(int processId, out List<string> commandLines)
        {
            bool success = true;
            commandLines = new List<string>();

            try
            {
                // The processId is an int, so the formatted WQL query holds only digits.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(string.Format("select CommandLine from Win32_Process where ProcessId='{0}'", processId)))
                {
                    using (ManagementObjectCollection moc = searcher.Get())
                    {
                        commandLines.AddRange(moc.OfType<ManagementObject>().Select(managementObject => (string)managementObject["CommandLine"]));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "GetCommandLine: failed with \"{0}\"", ex.Message);
                success = false;
            }

            return success;
        }

        private bool GetCommandLineArguments(int processId, out string arguments, bool forceTrace = false)
        {
            arguments = null;
            bool success;
            try
            {
                // normally we want to trace these attempts, but if we need an object we want to force the tracing
                TraceEventType traceType = TraceEventType.Verbose;
                if (forceTrace)
                {
                    traceType = TraceEventType.Information;
                }

                List<string> commandLines;
                success = GetCommandLine(processId, out commandLines);

                // The list is empty when the process has exited before the query ran.
                // FirstOrDefault then gives null and arguments stays null.
                string commandLine = commandLines.FirstOrDefault();
                // could be null if process closed
                if (!string.IsNullOrWhiteSpace(commandLine))
                {
                    // There will be double quotes around the exe path, so use the expected ".exe\"" and take what follows it as the arguments.
                    Log.TraceEvent(traceType, 0, "GetCommandLineArguments got \"{0}\"", commandLine);
                    int index = commandLine.IndexOf(".exe\"", StringComparison.Ordinal);
                    // Only a positive index is accepted, so a command line that is exactly
                    // ".exe\"" at position 0, or one without quotes, leaves arguments null.
                    if (index > 0)
                    {
                        // Skips past the closing ".exe\"" and one more character, the separator
                        // space. For "\"C:\\a\\b.exe\" -x 1" the index of ".exe\"" is 6, so the
                        // substring starts at 6 + 5 + 1 = 12 and yields "-x 1". A path with no
                        // ".exe\"" leaves arguments null, and a match at index 0 is ignored.
                        arguments = commandLine.Substring(Math.Min(index + ".exe\"".Length + 1, commandLine.Length));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "GetCommandLineArguments: Failed with {0}", ex.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Returns true if successful.
        /// </summary>
        /// <returns></returns>
        public bool ReplaceActivator(out Process[] currentData, bool lockEnabled = false)
        {
            bool success = true;
            List<Process> matches = new List<Process>();

            try
            {
                TraceEventType traceType = TraceEventType.Verbose;
                if (lockEnabled)
                {
                    traceType = TraceEventType.Information;
                }

                Log.TraceEvent(traceType, 0, "GetProcess: for process with name \"{0}\"", ProcessName);

                // there will be at most 1 exact match because our check includes the argument list
                foreach (Process candidate in Process.GetProcessesByName(ProcessName))
                {
                    // We need this check because in rare circumstances a process object we get from this call may be in exited state
                    if (!candidate.HasExited)
                    {
                        string candidateArguments;
                        success = GetCommandLineArguments(candidate.Id, out candidateArguments, lockEnabled);
                        if (!success)
                        {
                            // A WMI failure stops the whole scan and returns false. Candidates
                            // matched before the failure are still returned in currentData.
                            break;
                        }

                        Log.TraceEvent(traceType, 0, "GetProcess: for process with name \"{0}\" found one with args \"{1}\"", ProcessName, candidateArguments);

                        // The && binds tighter than ||, so this matches when both argument lists
                        // are empty or whitespace, or when they are exactly equal. Null and ""
                        // count as equal only through the whitespace test.
                        if (string.IsNullOrWhiteSpace(candidateArguments) && string.IsNullOrWhiteSpace(Arguments) || candidateArguments == Arguments)
                        {  
                            // In this case we either have no arguments, in which case it is flaky to have us guess at what
                            // any running process with matching exe name might have for its Arguments or the desired args match
                            // the running process so having it is correct.
                            Log.TraceEvent(traceType, 0, "GetProcess: for process with name \"{0}\" args match with \"{1}\" so add to list.", ProcessName, Arguments);
                            matches.Add(candidate);
                        }
                        else if (candidateArguments != null && !PRIRORA.UtilsLib.ProcessUtil.ViewDialog && !PRIRORA.UtilsLib.ProcessUtil.SearchMethod && candidateArguments.Contains("-ssss") && Arguments.Contains("-ssss") && InstanceNumbersMatch(candidateArguments, Arguments))
                        {
                            // Special case for migration - we want to attach to the running process which has -ssss in the args to avoid having to
                            // change the monitor args and restart when migration is used, otherwise args won't match for this running process because
                            // it has been reconfigured (service has migrated to the other system) and we would fail to attach to it so we would
                            // take the path to start it and this leads to a startup failure if it is already running for this service.
                            //We now need to replace monitor args with the ones from the detected process to get the argument list to be what process actually has now
                            //and be the new norm - otherwise monitor prints out a bad args error.
                            Log.TraceEvent(traceType, 0, "GetProcess: for process with name \"" + ProcessName + "\" the \"-ssss\" arg was found in the monitor command line args and the detected running process args, so replacing all monitor args with detected running process args and adding process to list.");
                            // From here on, this object's Arguments are the running process's
                            // arguments, so later starts and restarts use them. Keeping the
                            // monitor's own arguments would make a restart launch with a command
                            // line that no longer matches the running copy.
                            Arguments = candidateArguments;
                            matches.Add(candidate);
                        }
                        else
                        {
                            Log.TraceEvent(traceType, 0, "GetProcess: for process with name \"{0}\" args DON'T match with \"{1}\".", ProcessName, Arguments);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "GetProcess: Failed with {0}", ex.Message);
                success = false;
            }

            currentData = matches.ToArray();

            return success;
        }

        private bool InstanceNumbersMatch(string runningArguments, string monitorArguments)
        {
            //if there are no instance flags then we will consider it a match
            if (!runningArguments.Contains("-appInstanceNum:") && !monitorArguments.Contains("-appInstanceNum:"))
            {
                return true;
            }

            //get the two instance numbers from the args, and check they are equal
            if (TryGetInstanceNum(runningArguments, out int runningInstance) && TryGetInstanceNum(monitorArguments, out int monitorInstance) && runningInstance == monitorInstance)
            {
                return true;
            }

            //failed to read the number or there was no match
            return false;
        }

        private bool TryGetInstanceNum(string arguments, out int instanceNum)
        {
            if (!arguments.Contains("-appInstanceNum:"))
            {
                instanceNum = -1;
                return false;
            }

            // The number runs up to the next '-' or to the end of the string, with trailing spaces
            // trimmed. For "-appInstanceNum:3 -x" the remainder is "3 -x", which gives "3 " and
            // then 3. Leading spaces are allowed by int.TryParse, and a negative value cannot be
            // read because its '-' ends the number.
            string remainder = arguments.Substring(arguments.IndexOf("-appInstanceNum:", StringComparison.Ordinal) + "-appInstanceNum:".Length);
            int nextFlag = remainder.IndexOf("-", StringComparison.Ordinal);
            if (!int.TryParse((nextFlag >= 0 ? remainder.Substring(0, nextFlag) : remainder).TrimEnd(), out int number))
            {
                Log.TraceEvent(TraceEventType.Error, 0, "TryGetInstanceNum: The instance number flag was detected on process " + ProcessName + " but unable to read the number into an int");
                instanceNum = -1;
                return false;
            }

            instanceNum = number;
            return true;
        }

        /// <summary>
        /// This is to check the existing process to see if it was restarted previously.
        /// </summary>
        private bool CheckExistingProcessesForRestartFlag()
        {
            Log.TraceEvent(TraceEventType.Information, 0, "CheckExistingProcessesForRestartFlag: check existing \"{0}\" processes for \"{1}\" argument", ProcessName, RestartFlag);

            bool success = true;

            try
            {
                // note we have to get it by the process name only, because the Arguments are being modified by this operation
                foreach (Process candidate in Process.GetProcessesByName(ProcessName))
                {
                    if (!candidate.HasExited)
                    {
                        string candidateArguments;
                        // Each call overwrites success, so only the last candidate's WMI result is
                        // returned.
                        success = GetCommandLineArguments(candidate.Id, out candidateArguments);
                        // Guards the Substring below from a negative start when the arguments are
                        // shorter than " -R".
                        if (!string.IsNullOrWhiteSpace(candidateArguments) && candidateArguments.Length >= RestartFlag.Length)
                        {
                            string suffix = candidateArguments.Substring(candidateArguments.Length - RestartFlag.Length);
                            if (suffix == RestartFlag)
                            {
                                Log.TraceEvent(TraceEventType.Information, 0, "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" containing \"{2}\"", ProcessName, candidateArguments, suffix);
                                // A process counts as a restart of this one only if it has our
                                // exact Arguments followed by " -R". Adopting the flag then lets
                                // the ReplaceActivator call that follows match it exactly.
                                if (candidateArguments.Substring(0, candidateArguments.Length - RestartFlag.Length) == Arguments)
                                {
                                    Log.TraceEvent(TraceEventType.Information, 0, "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" which matches our Arguments. Marking as restarted.", ProcessName, candidateArguments);
                                    registryLoader.Restarted = true;
                                    Arguments = Arguments + RestartFlag;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "CheckExistingProcessesForRestartFlag: Failed with {0}", ex.Message);
                success = false;
            }

            return success;
        }

        public void SearchEmulator()
        {
            bool success = true;

            // Check existing process has R flag (but only if we have not previously been restarted by us)
            if (!registryLoader.Restarted)
            {
                success = CheckExistingProcessesForRestartFlag();
            }
            
            if (!success)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "AttachOrStart: Failed to check existing process for restart flag.");
                return;
            }

            success = ReplaceActivator(out Process[] existing, true);
            if (!success)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "AttachOrStart: Failed to get processes");
                return;
            }

            // Found a process that matches the process name and args to start
            if (existing.Length != 0)
            {
                Log.TraceEvent(TraceEventType.Information, 0, "AttachOrStart: Found existing process for {0}", registryLoader.Id);
                AttachToProcess(existing[0]);
            }
            else
            {
                // Once this instance has started a process, a missing match is treated as a
                // restart, so " -R" is added on the first restart.
                if (started)
                {
                    AllocatePlugin();
                }
                else
                {
                    ExtractComponent();
                }
            }
        }

        /// <summary>
        /// Sends the process error output to the main console
        /// </summary>
        private void OnErrorDataReceived(object sender, DataReceivedEventArgs args)
        {
            // Send process output to console
            Console.WriteLine(args.Data);
        }

        /// <summary>
        /// Sends the process standard output to the main console
        /// </summary>
        private void OnOutputDataReceived(object sender, DataReceivedEventArgs args)
        {
            // Send process output to console
            Console.WriteLine(args.Data);
        }

        private void WaitForExit(int timeout)
        {
            bool success = true;

            lock (this)
            {
                if (process != null)
                {
                    int startTime = Environment.TickCount;

                    if (!process.HasExited)
                    {
                        // Process.WaitForExit returns false on timeout. ViewDialog then checks
                        // HasExited again and kills the process.
                        success = process.WaitForExit(timeout);
                    }

                    int endTime = Environment.TickCount;
                    Log.TraceEvent(TraceEventType.Information, 0, "Wait for exit for \"{0}\" took {1} success {2}", process.ProcessName, endTime - startTime, success);
                }
            }
        }

        /// <summary>
        /// Stop process
        /// </summary>
        public void Dispose()
        {
            ViewDialog();
        }

        /// <summary>
        /// Add outputdata to exiting stack trace, here we don't dump it to the main console
        /// </summary>
        private void DumpDataReceived(object sender, DataReceivedEventArgs args)
        {
            try
            {
                // stackTrace is set to null by LoadPane before it prints the lines. Output
                // arriving after that is dropped, not added to a list that is already printed.
                List<string> trace = stackTrace;
                if (trace != null)
                {
                    // Add to ouput unless the trace has gone null (trace has been written out)
                    lock (trace)
                    {
                        trace.Add(args.Data);
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "DumpDataReceived: failed with exception: {0}", e);
            }
        }

        /// <summary>
        /// Start stack dump on the process
        /// </summary>
        internal void FormatTeltanex()
        {
            // No dump is taken when the bitness is unknown, because the helper exe is chosen by
            // x86 or x64.
            if (process != null && !process.HasExited && registryLoader.ProcessBitness != ConnectionSite.Unknown)
            {
                Log.TraceEvent(TraceEventType.Information, 0, "StartStackDump: attempt to attach to process ID {0} name \"{1}\" to get a stack trace", process.Id, process.ProcessName);

                int startTime = Environment.TickCount;
                
                stackDumpProcessName = process.ProcessName;
                stackTrace = new List<string>();
                stackDump = new Process();
                ProcessStartInfo info = new ProcessStartInfo
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    FileName = registryLoader.ProcessBitness == ConnectionSite.x86 ? "StackDumpx86.exe" : "StackDumpx64.exe",
                    Arguments = process.Id.ToString(CultureInfo.InvariantCulture),
                    RedirectStandardOutput = true,
                    RedirectStandardInput = false,
                    RedirectStandardError = true
                };
               
                stackDump.StartInfo = info;
                stackDump.OutputDataReceived += DumpDataReceived;
                stackDump.ErrorDataReceived += DumpDataReceived;
                stackDump.Start();
                
                // Start to flush out command window here
                stackDump.BeginErrorReadLine();
                stackDump.BeginOutputReadLine();
                
                int endTime = Environment.TickCount;
                Log.TraceEvent(TraceEventType.Information, 0, "StartStackDump: start stack trace took {0}ms", endTime - startTime);
            }
        }

        /// <summary>
        /// Wait for the stackdump to be complete
        /// </summary>
        internal void LoadPane()
        {
            if (stackDump != null)
            {
                int startTime = Environment.TickCount;

                // Wait for the dump process to exit
                bool success = stackDump.WaitForExit(2000);
                
                int endTime = Environment.TickCount;
                Log.TraceEvent(TraceEventType.Information, 0, "WaitForStackDumpAndShow: waited {0}ms for stack trace process for \"{1}\" to {2}.", endTime - startTime, stackDumpProcessName, success ? "complete" : "fail to exit");

                if (!stackDump.HasExited)
                {
                    stackDump.Kill();
                }
                stackDump.Dispose();
                stackDump = null;

                // The field is cleared before printing, so late output callbacks stop adding lines
                // to the list being read.
                List<string> lines = stackTrace;
                stackTrace = null;

                Log.TraceEvent(TraceEventType.Information, 0, "#### Stack trace for \"{0}\" starts... ####", stackDumpProcessName);
                lock (lines)
                {
                    foreach (string str in lines)
                    {
                        Console.WriteLine(str);
                    }
                }
                Log.TraceEvent(TraceEventType.Information, 0, "#### Stack trace for \"{0}\" ends. ####", stackDumpProcessName);
                stackDumpProcessName = null;
            }
            else
            {
                Log.TraceEvent(TraceEventType.Error, 0, "WaitForStackDumpAndShow: cannot wait for dump process as it is null.");
            }
        }

        /// <summary>
        /// Get a GC dump of the managed code heap.
        /// </summary>
        internal bool FormatImage()
        {
            bool success = false;
            // Start GC dump on the process
            if (process != null && !process.HasExited)
            {
                Log.TraceEvent(TraceEventType.Information, 0, "StartGcDump: attempt to GC dump process ID {0} name \"{1}\"", process.Id, process.ProcessName);

                // Check perfview utility is present
                string path = @"C:\PRIRORA\Utils\PerfView.exe";
                if (File.Exists(path))
                {
                    int startTime = Environment.TickCount;

                    // Remove any existing log file, calling process will need to read this to get a filename after waiting for the dump process to exit
                    string logFile = @"C:\PRIRORA\" + "PerfView.log";
                    // Deleted first so the log present after the dump belongs to this run. The
                    // caller reads it to learn the dump file name.
                    if (File.Exists(logFile))
                    {
                        File.Delete(logFile);
                    }

                    // The name uses local time to the second, so two dumps of the same process in
                    // one second share a name.
                    string fileName = string.Format("{0}_{1}.gcdump", process.ProcessName, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));
                    // Send it to main logging diagnostic directory
                    fileName = Path.Combine(@"C:\PRIRORA", fileName);

                    // Note current dump process
                    gcDumpProcessName = process.ProcessName;
                    gcDump = new Process();
                    ProcessStartInfo info = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = path,
                        Arguments = $"/logFile={logFile} HeapSnapshot {process.ProcessName} {fileName}",
                        RedirectStandardOutput = false,
                        RedirectStandardInput = false,
                        RedirectStandardError = false
                    };

                    gcDump.StartInfo = info;
                    gcDump.Start();
                    success = true;

                    int endTime = Environment.TickCount;
                    Log.TraceEvent(TraceEventType.Information, 0, "StartGcDump: start GC dump took {0}ms", endTime - startTime);
                }
                else
                {
                    // PerfView.exe not present, don't fail, just skip gc trace
                    Log.TraceEvent(TraceEventType.Information, 0, "StartGcDump: dump utility {0} not found, not doing dump", path);
                }
            }

            return success;
        }

        /// <summary>
        /// Waits for the GC dump to be done and then releases the dump process.
        /// </summary>
        internal void CopyDrive()
        {
            if (gcDump != null)
            {
                int startTime = Environment.TickCount;

                // A heap snapshot may take a long time, so the wait is up to 300000 ms, 5 minutes,
                // before the helper is killed.
                bool success = gcDump.WaitForExit(300000);

                int endTime = Environment.TickCount;
                Log.TraceEvent(TraceEventType.Information, 0, "WaitForGcDump: waited {0}ms for GC dump process for \"{1}\" to {2}.", endTime - startTime, gcDumpProcessName, success ? "complete" : "fail to exit");
                if (!gcDump.HasExited)
                {
                    gcDump.Kill();
                }
                gcDump.Dispose();
                gcDump = null;
                gcDumpProcessName = null;
            }
            else
            {
                Log.TraceEvent(TraceEventType.Information, 0, "WaitForGcDump: cannot wait for dump process as it is null.");
            }
        }

        /// <summary>
        /// Show memory stats for this process.
        /// </summary>
        public void RegisterPage()
        {
            try
            {
                if (process == null)
                {
                    Console.WriteLine("Can't get memory stats for \"{0}\" as it is not running or we are not attached.", ProcessName);
                }
                else
                {
                    // Refresh discards cached values so the figures are current. If the process
                    // has exited, the reads throw and are logged below.
                    process.Refresh();
                    Console.WriteLine("Memory stats for \"{0}\"", process);
                    Console.WriteLine("  Peak physical memory usage: {0}", Utils.TreeNode.ClearLine(process.PeakWorkingSet64));
                    Console.WriteLine("  Physical memory usage: {0}", Utils.TreeNode.ClearLine(process.WorkingSet64));
                    Console.WriteLine("  Base priority: {0}", process.BasePriority);
                    Console.WriteLine("  Priority class: {0}", process.PriorityClass);
                    Console.WriteLine("  User processor time: {0}", process.UserProcessorTime);
                    Console.WriteLine("  Privileged processor time: {0}", process.PrivilegedProcessorTime);
                    Console.WriteLine("  Total processor time: {0}", process.TotalProcessorTime);
                    Console.WriteLine("  PagedSystemMemorySize64: {0}", Utils.TreeNode.ClearLine(process.PagedSystemMemorySize64));
                    Console.WriteLine("  PagedMemorySize64: {0}", Utils.TreeNode.ClearLine(process.PagedMemorySize64));
                }
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "ShowMemoryStats: Failed to show memory stats for \"{0}\" got exception: {1}", ProcessName, e);
            }
        }
    }
}
