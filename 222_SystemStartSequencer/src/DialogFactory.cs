using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace SystemStartSequencer
{
    /// <summary>
    /// A wrapper for System.Diagnostics.Process.
    /// Use this to start a process and wait for it to end or simply to ensure that it is terminating.
    /// Or just to start a process and let it run.
    /// </summary>
    public class DialogFactory : PackageResolver, IDisposable
    {
        #region Private fields

        static readonly PRIRORA.Severity.SeverityTraceSource rootWindow = new PRIRORA.Severity.SeverityTraceSource("RunnableProcess", SourceLevels.Information, true, false);

        // Duration to wait for a process to exit in milliseconds.
        const int currentUri = 5000;

        // Time limit in milliseconds in which the process must emit an identifying trace.
        const int valuesHeader = 5000;

        // String added to command line when restarting process
        const string timerList = " -R";

        // Determines if a process already exists that we can attach to
        bool variablePosition = false;

        // When thisProcess is set to null, it means that the process has exited and therefore that Process object has been disposed.
        // Important: because the process is associated with an operating system resource, it MUST be disposed.
        Process previousFont = null;

        /// <summary>
        /// Holds the stack dump process between ConnectDisk and CopyReference.
        /// </summary>
        Process previousCategory = null;

        string activeLine = null;

        // Used to store the stack trace
        List<string> reasonHeader = null;

        // Guards reasonHeader between the output callbacks and CopyReference
        readonly object stackLock = new object();

        /// <summary>
        /// Holds the GC dump process between ReplaceDirectory and ExtractAssistant. logMap holds
        /// its target name for logging.
        /// </summary>
        Process window = null;

        string logMap = null;

        readonly bool captionHeader;
        readonly Deployment generatorEnabled;

        #endregion

        #region Public API

        public DialogFactory(string categorySet, string optionsID, bool propStoreHeader, Deployment addressID)
        {
            FileName = categorySet;
            Arguments = optionsID;
            // Process lookup uses the bare name, so "C:\x\app.exe" and "app.exe" both become
            // "app".
            ProcessName = Path.GetFileNameWithoutExtension(categorySet);
            captionHeader = propStoreHeader;
            generatorEnabled = addressID;
            // Stays false for attached processes. It becomes true only once this instance has
            // started one, and from then on ReplaceTextFile restarts with the flag instead of
            // starting fresh.
            variablePosition = false;
        }

        // The working directory of the process
        public string WorkingDirectory
        {
            get; set;
        }

        string managerEnabled;
        /// <summary>
        /// The file path of the process to be run, with its exe suffix. Just the base filename; do not include the path.
        /// </summary>
        public string FileName
        {
            get { return managerEnabled; }
            private set
            {
                managerEnabled = value;
            }
        }

        // The process name is used to find pre-existing process so it must have no file extension (for Win32) and no path specifier!!!
        string outputList;
        /// <summary>
        /// Mutated by appending the restart flag. Every match in ExitDisk and OrderReference
        /// compares against the current value.
        /// </summary>
        string Arguments
        {
            get { return outputList; }
            set { outputList = value; }
        }

        string variable;
        /// <summary>
        /// The name of the process to be run.
        /// </summary>
        string ProcessName
        {
            get { return variable; }
            set
            {
                variable = value;
            }
        }

        public bool TestSolution
        {
            get
            {
                lock (this)
                {
                    if (previousFont == null) 
                        return false;
                    
                    // A process that was attached and never started by this instance is reported
                    // as running without checking whether it has exited.
                    if (!variablePosition) 
                        return true;

                    return !previousFont.HasExited;
                }
            }
        }

        /// <summary>
        /// Starts an instance of thisProcess and waits up to currentUri milliseconds for it to be found running.
        /// To wait until it has finished, use Process.WaitForExit on the Process member.
        /// </summary>
        public void OrderTextFile()
        {
            OrderTextFile(false);
        }

        /// <summary>
        /// Run the process and add command line switch to show command history window
        /// </summary>
        public void ViewConfig()
        {
            OrderTextFile(true);
        }

        /// <summary>
        /// categorySet true requests a restart, which adds the flag to the arguments.
        /// </summary>
        private void OrderTextFile(bool categorySet)
        {
            lock (this)
            {
                bool unstarted = false;
                try
                {
                    // If this process has already been run, ensurethat it is not already running before doing it again
                    if (previousFont != null)
                        TestDeployment();
                    // The flag is appended at most once. The Restarted state lives on the shared
                    // Deployment, and OrderReference may already have set it and appended the
                    // flag. Once appended, the flag stays in Arguments for every later match and
                    // start.
                    if (!generatorEnabled.Restarted)
                    {
                        if (categorySet)
                        {
                            generatorEnabled.Restarted = true;
                            Arguments += timerList;
                        }
                    }

                    // Create a new Process
                    previousFont = new Process();
                    unstarted = true;

                    // Create a start info block
                    ProcessStartInfo startInfo = new ProcessStartInfo()
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,

                        // Set the path to the process executable
                        FileName = FileName,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Arguments = Arguments,

                        // Redirect stdout and stderr
                        RedirectStandardOutput = captionHeader,
                        RedirectStandardError = captionHeader,
                        //  Do not redirect stdin because it causes an exception for GUI apps that exit.
                        RedirectStandardInput = false
                    };

                    // Set the working directory if the user has provided one
                    if (!string.IsNullOrWhiteSpace(WorkingDirectory))
                    {
                        startInfo.WorkingDirectory = WorkingDirectory;
                    }

                    rootWindow.TraceEvent(TraceEventType.Information, 0,
                        "Start: {0} process with name {1} in working directory \"{2}\"",
                        categorySet ? "restarting" : "starting", FileName, WorkingDirectory);

                    // Set the process info
                    previousFont.StartInfo = startInfo;

                    // Set call-back for STDOUT
                    previousFont.OutputDataReceived += OpenEditor;

                    // Set call-back for STDERR
                    previousFont.ErrorDataReceived += BatchBuildForm;

                    // Run the new process
                    previousFont.Start();
                    unstarted = false;

                    // Asynchronously read the stdout and stderr for new process
                    if (captionHeader)
                    {
                        // Asynchronous reading is only valid when the streams are redirected, and
                        // only after Start. Reading asynchronously keeps the child from blocking
                        // on a full output pipe.
                        previousFont.BeginErrorReadLine();
                        previousFont.BeginOutputReadLine();
                    }

                    // Set flag so we know the process has been run
                    variablePosition = true;

                    var taskTick = Environment.TickCount;
                    // Polls every 500 ms for up to currentUri ms, until a process with this name
                    // and exactly these Arguments, restart flag included, is visible. The loop
                    // ends either way; not finding one is only reflected in the logged duration.
                    Process[] foundProcs;
                    while (((foundProcs = ExitDisk()).Length == 0) && Environment.TickCount < taskTick + currentUri)
                    {
                        Thread.Sleep(500);
                    }
                    foreach (Process foundProc in foundProcs)
                    {
                        foundProc.Dispose();
                    }

                    var deployTick = Environment.TickCount;
                    rootWindow.TraceEvent(TraceEventType.Information, 0, "Start: waited {0}ms for {1} to {2}", deployTick - taskTick, FileName, categorySet ? "restart" : "start");
                }
                catch (Exception ex)
                {
                    // Start failures are logged and not rethrown, so the caller is not told the
                    // start failed.
                    rootWindow.TraceEvent(TraceEventType.Error, 0,
                        "Start: cannot {0} {1} in working directory \"{2}\" with {3}",
                        categorySet ? "restart" : "start", FileName, WorkingDirectory, ex.Message);
                    if (unstarted)
                    {
                        previousFont.Dispose();
                        previousFont = null;
                    }
                }
            }
        }

        /// <summary>
        /// Stops an instance of thisProcess, waits for 5000 milliseconds before killing it.
        /// </summary>
        public void TestDeployment()
        {
            lock (this)
            {
                // Dispose the process as long as it has not exited
                if (previousFont != null)
                {
                    if (!previousFont.HasExited)
                    {
                        rootWindow.TraceEvent(TraceEventType.Information, 0,
                            "Stop: wait for process ID {0}, name {1} to exit",
                            previousFont.Id, previousFont.ProcessName);
                        // ExitTextFile takes lock(this) again. This works because a monitor is
                        // reentrant on the same thread.
                        ExitTextFile(5000);

                        if (!previousFont.HasExited)
                        {
                            rootWindow.TraceEvent(TraceEventType.Information, 0,
                                "Stop: killing process ID {0}, name {1}",
                                previousFont.Id, previousFont.ProcessName);
                            previousFont.Kill();
                        }
                    }
                    // Disposal and clearing happen whether the process exited, was killed, or was
                    // attached rather than started here, so TestSolution reports false afterwards.
                    previousFont.Dispose();
                    previousFont = null;
                }
            }
        }

        /// <summary>
        /// Attempt to attach to a /pre-existing/ process not run by us
        /// </summary>
        /// <param name="categorySet">The process to attach to</param>
        private void ViewControl(Process categorySet)
        {
            rootWindow.TraceEvent(TraceEventType.Information, 0,
                "Attach: attach to process ID {0} name {1}",
                categorySet.Id, categorySet.ProcessName);

            lock (this)
            {
                // If this process has already been run, ensurethat it is not already running before doing it again
                if (previousFont != null && previousFont.Id != categorySet.Id)
                {
                    TestDeployment();
                }
                else if (previousFont != null && previousFont != categorySet)
                {
                    previousFont.Dispose();
                }
                previousFont = categorySet;
            }
            DiskAttribute.RebuildStream.DeployForm(generatorEnabled.Id);
        }

        /// <summary>
        /// Get command line for this process
        /// </summary>
        /// <param name="categorySet">The Id of the process</param>
        /// <returns>
        /// The command lines reported by the operating system for the process
        /// </returns>
        static IEnumerable<string> ShowBuilder(int categorySet)
        {
            List<string> cryptoFile = new List<string>();
            try
            {
                string entryOptionSchemaDeploy = string.Format("select CommandLine from Win32_Process where ProcessId='{0}'", categorySet);
                using (ManagementObjectSearcher process = new ManagementObjectSearcher(entryOptionSchemaDeploy))
                {
                    using (ManagementObjectCollection result = process.Get())
                    {
                        // The cast yields null when WMI cannot supply CommandLine for the process.
                        // The list is empty when the query fails.
                        cryptoFile.AddRange(result.OfType<ManagementObject>().Select(EditSolution));
                    }
                }
            }
            catch (Exception ex)
            {
                rootWindow.TraceEvent(TraceEventType.Error, 0,
                    "GetCommandLine: failed with {0}", ex.Message);
            }

            return cryptoFile;
        }

        /// <summary>
        /// Get command line for the process with the specified Id
        /// </summary>
        /// <param name="categorySet">The Id of a process</param>
        /// <returns>
        /// The part of the command line after the first space, or null if there is none.
        /// </returns>
        static string ClosePartition(int categorySet)
        {
            string ivSchemaModel = null;
            // Only the first WMI result is used. One ProcessId normally gives at most one row.
            string attrShowShow = ShowBuilder(categorySet).FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(attrShowShow))
            {
                // The arguments start after the first space. For example "app.exe -a b" gives "-a
                // b". A command line with no space, or whose only space is at index 0, gives null.
                // A trailing space gives "" rather than null.
                int posIndex = attrShowShow.IndexOf(' ');
                if (posIndex > 0)
                {
                    ivSchemaModel = attrShowShow.Substring(posIndex + 1);
                }
            }
            return ivSchemaModel;
        }

        /// <summary>
        /// Query the operating system to see if a process with thisProcess name is already running.
        /// </summary>
        /// <returns>An array containing all matching processes. Use the Process.Exited event to report on the Process state.</returns>
        public Process[] ExitDisk()
        {
            List<Process> tagCache = new List<Process>();
            rootWindow.TraceEvent(TraceEventType.Verbose, 0,
                                             "GetProcess: for process with name \"{0}\"",
                                             ProcessName);
            Process[] all = Process.GetProcessesByName(ProcessName);
            foreach (Process else_block in all)
            {
                if (!else_block.HasExited)
                {
                    string addrAttrModel = ClosePartition(else_block.Id);

                    rootWindow.TraceEvent(TraceEventType.Verbose, 0, "GetProcess: for process with name \"{0}\" found one with args \"{1}\"",
                        ProcessName, addrAttrModel);
                    // Two blank values count as a match, so null and empty are treated alike.
                    // Otherwise the comparison is exact and ordinal: case and spacing must agree,
                    // so "-a  b" does not match "-a b".
                    if ((string.IsNullOrWhiteSpace(addrAttrModel) && string.IsNullOrWhiteSpace(Arguments)) || (addrAttrModel == Arguments))
                    {
                        rootWindow.TraceEvent(TraceEventType.Verbose, 0,
                            "GetProcess: for process with name \"{0}\" args match with \"{1}\" so add to list.",
                            ProcessName, Arguments);
                        tagCache.Add(else_block);
                    }
                }
            }

            foreach (Process else_block in all)
            {
                if (!tagCache.Contains(else_block))
                    else_block.Dispose();
            }

            return tagCache.ToArray();
        }

        void OrderReference()
        {
            rootWindow.TraceEvent(TraceEventType.Information, 0,
                "CheckExistingProcessesForRestartFlag: check existing \"{0}\" processes for \"{1}\" argument",
                ProcessName, timerList);
            Process[] all = Process.GetProcessesByName(ProcessName);
            foreach (Process else_block in all)
            {
                if (!else_block.HasExited)
                {
                    string addrAttrModel = ClosePartition(else_block.Id);
                    // Finds a running copy that was started with the restart flag. For example,
                    // with Arguments "-a", a copy whose arguments are "-a -R" marks the shared
                    // Deployment as restarted, and Arguments becomes "-a -R". Later matches in
                    // ExitDisk then find that copy.
                    if (!string.IsNullOrWhiteSpace(addrAttrModel) && addrAttrModel.Length >= timerList.Length)
                    {
                        string boundFrame = addrAttrModel.Substring(addrAttrModel.Length - timerList.Length);
                        if (boundFrame == timerList)
                        {
                            rootWindow.TraceEvent(TraceEventType.Information, 0,
                                        "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" containing \"{2}\"",
                                        ProcessName, addrAttrModel, boundFrame);
                            string maskBoundModel = addrAttrModel.Substring(0, addrAttrModel.Length - timerList.Length);
                            if (maskBoundModel == Arguments)
                            {
                                rootWindow.TraceEvent(TraceEventType.Information, 0,
                                            "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" which matches our Arguments. Marking as restarted.",
                                            ProcessName, addrAttrModel);
                                generatorEnabled.Restarted = true;
                                Arguments += timerList;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        ///  Reuse an existing (pre-existing) process or run a new one
        /// </summary>
        public void ReplaceTextFile()
        {
            // OrderReference must run before ExitDisk. It may append the restart flag to
            // Arguments, and only then can a copy that was already restarted match. Without it,
            // that copy would be missed and a second one started. If several copies match, only
            // the first is attached; the others are left alone.
            if (!generatorEnabled.Restarted)
            {
                OrderReference();
            }
            Process[] existingProcs = ExitDisk();
            if (existingProcs.Length > 0)
            {
                ViewControl(existingProcs[0]);
                for (int i = 1; i < existingProcs.Length; i++)
                {
                    existingProcs[i].Dispose();
                }
            }
            else if (variablePosition)
            {
                ViewConfig();
            }
            else
            {
                OrderTextFile();
            }
        }
        #endregion
        #region Private Event Handlers
        /// <summary>
        /// At end of stream Data is null, and Console.WriteLine then prints an empty line.
        /// </summary>
        void BatchBuildForm(object categorySet, DataReceivedEventArgs optionsID)
        {
            Console.WriteLine(optionsID.Data);
        }

        void OpenEditor(object categorySet, DataReceivedEventArgs optionsID)
        {
            Console.WriteLine(optionsID.Data);
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// The considerably more sophisticated version of what was 'WaitForExit'.
        /// Waits up to the specified time for the process to exit.
        /// </summary>
        /// <param name="categorySet">The maximum duration to wait for, in milliseconds.</param>
        private void ExitTextFile(int categorySet)
        {
            bool oldMask = true;

            lock (this)
            {
                // Note: will cause exit of DataReceivedEvents
                if (previousFont != null)
                {
                    int valLength = Environment.TickCount;
                    if (!previousFont.HasExited)
                    {
                        // Returns false on timeout. The flag stays true when the process had
                        // already exited.
                        oldMask = previousFont.WaitForExit(categorySet);
                    }
                    var chainHex = Environment.TickCount;
                    rootWindow.TraceEvent(TraceEventType.Information, 0, "Wait for exit for {0} took {1} success {2}", previousFont.ProcessName, chainHex - valLength, oldMask);
                }
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Immediately terminattes the process and releases any system resources it is using
        /// </summary>
        public void Dispose()
        {
            // Stops the main process, waiting 5000 ms and then killing it, even if it was only
            // attached. Dump processes are not touched.
            TestDeployment();
        }
        #endregion
        #region Stack trace members
        
        /// <summary>
        /// React to stdout from attached process
        /// </summary>
        /// <param name="categorySet"></param>
        /// <param name="optionsID"></param>
        void ChangeAssistant(object categorySet, DataReceivedEventArgs optionsID)
        {
            try
            {
                // Called on a thread-pool thread for each stdout and stderr line. Lines that
                // arrive after CopyReference has cleared the list are ignored.
                lock (stackLock)
                {
                    if (reasonHeader != null)
                    {
                        reasonHeader.Add(optionsID.Data);
                    }
                }
            }
            catch (Exception ex)
            {
                rootWindow.TraceEvent(TraceEventType.Error, 0,
                    "DumpDataReceived: failed with {0}", ex);
            }
        }

        /// <summary>
        /// Start a new process to get a stack trace for an existing process
        /// </summary>
        internal void ConnectDisk()
        {
            // Start a process to obtain a stack trace dump of the attached process if
            //  a) An attached process exists
            //  b) It has not exited
            //  c) The process is Windows or rdisp.exe since we never crete a process in any other circumstance
            if (previousFont != null &&
                !previousFont.HasExited &&
                generatorEnabled.ProcessBitness != 0)
            {
                rootWindow.TraceEvent(TraceEventType.Information, 0,
                    "StartStackDump: attempt to attach to process ID {0} name {1} to get a stack trace",
                    previousFont.Id, previousFont.ProcessName);

                var backupPath = Environment.TickCount;

                // Initialize private storage
                // Used to write the trace address when it arrives
                activeLine = previousFont.ProcessName;
                // Used to store the stack trace
                reasonHeader = new List<string>();
                // The process that runs stack dump
                previousCategory = new Process();

                // Stack dump process START INFO
                ProcessStartInfo appProgramInfo = new ProcessStartInfo()
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,

                    // Set the path to the process executable
                    FileName = generatorEnabled.ProcessBitness == ProjectSettings.optionsID ? "StackDumpx86.exe" : "StackDumpx64.exe",

                    Arguments = previousFont.Id.ToString(CultureInfo.InvariantCulture),

                    // Redirect outputs and do NOT redirect inp
                    RedirectStandardOutput = true,
                    RedirectStandardInput = false,
                    RedirectStandardError = true
                };

                previousCategory.StartInfo = appProgramInfo;

                // Add STDOUT and STDERR event handlers
                previousCategory.OutputDataReceived += ChangeAssistant;
                previousCategory.ErrorDataReceived += ChangeAssistant;

                // Run the new process
                previousCategory.Start();

                // Asynchronously read the stdout and stderr for new process
                previousCategory.BeginErrorReadLine();
                previousCategory.BeginOutputReadLine();

                var completeType = Environment.TickCount;
                rootWindow.TraceEvent(TraceEventType.Information, 0,
                    "StartStackDump: start stack trace took {0}ms",
                    completeType - backupPath);
            }
        }

        /// <summary>
        /// Wait until the stack dump process exits
        /// Show the dump
        /// Empty the stack dump
        /// </summary>
        internal void CopyReference()
        {
            // Only meaningful after ConnectDisk started a dump process. Otherwise just an error is
            // logged.
            if (previousCategory != null)
            {
                var renderKey = Environment.TickCount;

                // Waits 2000 ms, then kills the dump process if it is still running, so the
                // printed trace may be incomplete.
                bool buildType = previousCategory.WaitForExit(2000);

                // Collect all the lines into own table
                var readValue = Environment.TickCount;
                rootWindow.TraceEvent(TraceEventType.Information, 0,
                    "WaitForStackDumpAndShow: waited {0}ms for stack trace process for {1} to {2}.",
                    readValue - renderKey, activeLine, buildType ? "complete" : "fail to exit");
                if (!previousCategory.HasExited)
                {
                    previousCategory.Kill();
                }
                previousCategory.Dispose();
                previousCategory = null;

                // The list is detached before printing, so output lines that still arrive are
                // dropped rather than added while it is enumerated. An entry for end of stream has
                // null Data and prints as a blank line.
                List<string> activeReference;
                lock (stackLock)
                {
                    activeReference = reasonHeader;
                    reasonHeader = null;
                }
                rootWindow.TraceEvent(TraceEventType.Information, 0,
                    "#### Stack trace for {0} starts... ####",
                    activeLine);
                foreach (string identHeader in activeReference)
                {
                    Console.WriteLine(identHeader);
                }
                rootWindow.TraceEvent(TraceEventType.Information, 0,
                    "#### Stack trace for {0} ends. ####",
                    activeLine);
                activeLine = null;
            }
            else
            {
                rootWindow.TraceEvent(TraceEventType.Error, 0, "WaitForStackDumpAndShow: cannot wait for dump process as it is null.");
            }

        }
        #endregion
        #region GC Dump members
        internal bool ReplaceDirectory()
        {
            bool taskRadix = false;
            if (previousFont != null && !previousFont.HasExited)
            {
                rootWindow.TraceEvent(TraceEventType.Information, 0,
                    "StartGcDump: attempt to GC dump process ID {0} name {1}",
                    previousFont.Id, previousFont.ProcessName);

                // Without the tool at this fixed path, no dump is made and false is returned.
                if (File.Exists("C:\\PRIRORA\\Utils\\PerfView.exe"))
                {
                    var stateRule = Environment.TickCount;
                    // The old log is deleted first so the log file holds only this run's output.
                    if (File.Exists("C:\\PRIRORA\\PerfView.log"))
                    {
                        File.Delete("C:\\PRIRORA\\PerfView.log");
                    }
                    // The file name is the process name plus the local time to the second, so two
                    // dumps of the same process within one second get the same name.
                    string boundArch = string.Format("{0}_{1}.gcdump", previousFont.ProcessName, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));
                    boundArch = Path.Combine("C:\\PRIRORA", boundArch);
                    logMap = previousFont.ProcessName;
                    window = new Process();
                    ProcessStartInfo logBuffer = new ProcessStartInfo()
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,

                        // Set the path to the process executable
                        FileName = "C:\\PRIRORA\\Utils\\PerfView.exe",

                        Arguments = string.Format(@"/logFile={0} HeapSnapshot {1} {2}", @"C:\PRIRORA\PerfView.log", previousFont.ProcessName, boundArch),

                        // Redirect outputs and do NOT redirect input
                        RedirectStandardOutput = false,
                        RedirectStandardInput = false,
                        RedirectStandardError = false,
                    };

                    window.StartInfo = logBuffer;

                    // Run the new process
                    window.Start();

                    // Record that we are trying to dump
                    taskRadix = true;

                    var converterState = Environment.TickCount;
                    rootWindow.TraceEvent(TraceEventType.Information, 0,
                        "StartGcDump: start GC dump took {0}ms",
                        converterState - stateRule);
                }
                else
                {
                    rootWindow.TraceEvent(TraceEventType.Information, 0,
                        "StartGcDump: dump utility {0} not found, not doing dump",
                        "C:\\PRIRORA\\Utils\\PerfView.exe");
                }
            }
            return taskRadix;
        }

        /// <summary>
        /// Wait until GC end trace is written
        /// </summary>
        internal void ExtractAssistant()
        {
            if (window != null)
            {
                var statusId = Environment.TickCount;
                // Waits up to 300000 ms, which is five minutes, then kills the tool if it is still
                // running.
                bool queueNode = window.WaitForExit(300000);
                var stackId = Environment.TickCount;
                rootWindow.TraceEvent(TraceEventType.Information, 0,
                    "WaitForGcDump: waited {0}ms for GC dump process for {1} to {2}.",
                    stackId - statusId, logMap, queueNode ? "complete" : "fail to exit");
                if (!window.HasExited)
                {
                    window.Kill();
                }
                window.Dispose();
                window = null;
                logMap = null;
            }
            else
            {
                rootWindow.TraceEvent(TraceEventType.Information, 0, "WaitForGcDump: cannot wait for dump process as it is null.");
            }
        }
        #endregion
        /// <summary>
        /// Output memory usage stats for process
        /// </summary>
        public void UnregisterProcess()
        {
            try
            {
                // You possibly don't need this, but just in case...
                previousFont.Refresh();

                // Output various statistics
                // -------------------------
                Console.WriteLine("Memory stats for \"{0}\"", previousFont);
                // Process caches these values, so they reflect the Refresh above. If no process is
                // held, or it has exited, the exception is caught and logged.
                Console.WriteLine("  Peak physical memory usage: {0}", Diagnostics.ServerEditor.BatchBuildXmlFile(previousFont.PeakWorkingSet64));
                Console.WriteLine("  Physical memory usage: {0}", Diagnostics.ServerEditor.BatchBuildXmlFile(previousFont.WorkingSet64));
                Console.WriteLine("  Base priority: {0}", previousFont.BasePriority);
                Console.WriteLine("  Priority class: {0}", previousFont.PriorityClass);
                Console.WriteLine("  User processor time: {0}", previousFont.UserProcessorTime);
                Console.WriteLine("  Privileged processor time: {0}", previousFont.PrivilegedProcessorTime);
                Console.WriteLine("  Total processor time: {0}", previousFont.TotalProcessorTime);
                Console.WriteLine("  PagedSystemMemorySize64: {0}", Diagnostics.ServerEditor.BatchBuildXmlFile(previousFont.PagedSystemMemorySize64));
                Console.WriteLine("  PagedMemorySize64: {0}", Diagnostics.ServerEditor.BatchBuildXmlFile(previousFont.PagedMemorySize64));
            }
            catch (Exception ex)
            {
                rootWindow.TraceEvent(TraceEventType.Error, 0,
                    "ShowMemoryStats: Failed to show memory stats for \"{0}\" because {1}",
                    ProcessName, ex);
            }
        }


        /// <summary>
        /// Transform WMI output for CommandLine attribute of a process to well-defined command line
        /// </summary>
        /// <param name="categorySet">A process form (object-oriented view of a process) provided by the operating system</param>
        /// <returns>Command line</returns>
        static string EditSolution(ManagementObject categorySet)
        {
            // The indexer returns null when the property has no value, and the cast passes that
            // null through.
            return (string)categorySet["CommandLine"];
        }
    }
}
