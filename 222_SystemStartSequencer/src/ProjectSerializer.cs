using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    /// <summary>
    /// Base class for monitoring a process or service.
    /// </summary>
    public abstract class ProjectSerializer : CommandList, IDisposable
    {
        #region Constructor
        //
        // Constructor
        //

        protected ProjectSerializer(string fullPathToExecutable, string arguments, string workingDirectory, bool redirectStdouts, TeltanexEditor serviceInfo)
        {
            _fullPathToExecutable = fullPathToExecutable;
            _runnableProcess = new VectorSet(fullPathToExecutable, arguments, redirectStdouts, serviceInfo);
            if (!string.IsNullOrWhiteSpace(workingDirectory))
            {
                _runnableProcess.WorkingDirectory = workingDirectory;
            }
        }
        #endregion

        #region Public Members
        //
        // Public Members
        //

        /// <summary>
        /// Returns true if the monitor thread is running.
        /// </summary>
        public bool Monitoring { get; private set; }

        /// <summary>
        /// Process/Service to be monitored.
        /// </summary>
        public VectorSet SearchBookmark => _runnableProcess;

        #endregion

        #region Protected Members
        //
        // Protected Instances.
        //

        protected readonly AutoResetEvent MonitorEvent = new AutoResetEvent(false);

        /// <summary>
        /// Log a message to the console.
        /// </summary>
        /// <param name="prefix">Preceding spaces to show indent.</param>
        public virtual void UncheckEmulator(string prefix)
        {
            Console.WriteLine(prefix + "Monitoring " + Monitoring);
            Console.WriteLine(prefix + "Path \"" + _fullPathToExecutable + "\"");
            Console.WriteLine(prefix + "Runnable Process:");
            _runnableProcess.UncheckEmulator("  " + prefix);
        }

        /// <summary>
        /// Returns true if our process is running, false if not.
        /// </summary>
        public bool ResolveServer
        {
            get
            {
                bool retVal = false;

                try
                {
                    // Any exception from the check is logged and treated as not running.
                    retVal = SearchBookmark.ResolveServer;
                }
                catch (Exception exception)
                {
                    TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                        "IsRunning: exception checking if process was running: {0}", exception);
                }

                return retVal;
            }
        }

        public virtual void CloseForm()
        {
            EnablePath();
        }

        public virtual void TestFunction()
        {
            // Monitoring stops before the process is stopped, so the loop does not restart a
            // process that is being shut down.
            if (Monitoring)
            {
                JoinFunction();
            }
            _runnableProcess.TestFunction();
        }
        #endregion

        #region IDisposable
        //
        // IDisposable
        //

        /// <summary>
        /// Dispose of any resources being used and stop monitoring the process.
        /// </summary>
        public void Dispose()
        {
            TestFunction();
        }
        #endregion

        #region Protected Methods
        //
        // Protected Methods
        //

        protected void EnablePath()
        {
            // Any earlier monitor thread is stopped first, so only one DeployResource loop runs
            // per instance.
            JoinFunction();

            // A background thread does not keep the host alive on shutdown. The name carries the
            // executable name for diagnostics.
            _monitorThread = new Thread(DeployResource)
            {
                IsBackground = true,
                Name = "Process Monitor For \"" + Path.GetFileName(_fullPathToExecutable) + "\""
            };
            ToolboxList.ListView(_monitorThread);

            // The event is reset before Monitoring is set, so an earlier stop signal does not wake
            // the new loop at once.
            MonitorEvent.Reset();

            Monitoring = true;

            _monitorThread.Start();

            // Spin until the thread has started, so callers see it running as soon as this returns.
            while ((_monitorThread.ThreadState & System.Threading.ThreadState.Unstarted) != 0)
            {
                Thread.Sleep(1);
            }
        }

        public void JoinFunction()
        {
            if ((_monitorThread != null) && _monitorThread.IsAlive)
            {
                // Monitoring is cleared before the event is set, so a woken loop sees that it
                // should end.
                Monitoring = false;
                MonitorEvent.Set();
                // The join is bounded to 1000ms. The reference is cleared even if the thread has
                // not finished.
                _monitorThread.Join(1000);
                _monitorThread = null;
            }
        }

        public void ResolveVector()
        {
            // Wakes the monitor loop without stopping it.
            MonitorEvent.Set();
        }

        protected abstract void DeployResource();
        #endregion

        #region Private Instances
        //
        // Private Instances
        //

        /// <summary>
        /// Trace source for this class.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource TraceSource =
            new PRIRORA.Severity.SeverityTraceSource("ProcessMonitor");

        private readonly string _fullPathToExecutable;
        private readonly VectorSet _runnableProcess;
        private Thread _monitorThread;
        #endregion
    }

    /// <summary>
    /// Contains members for running a process as a separate process.
    /// </summary>
    public class VectorSet : CommandList, IDisposable
    {
        #region Constructor
        //
        // Constructor
        //

        public VectorSet(string fileName, string arguments, bool redirectStdouts, TeltanexEditor serviceInfo)
        {
            FileName = fileName;
            Arguments = arguments;
            ProcessName = Path.GetFileNameWithoutExtension(fileName);
            _redirectStdouts = redirectStdouts;
            _serviceInfo = serviceInfo;
            _processStarted = false;
        }
        #endregion

        #region Public Events
        // Public Events
        public event EventHandler keywordsEnabled;
        #endregion
        #region Public Members
        /// <summary>
        /// Default current working directory to use for the process.
        /// </summary>
        public string WorkingDirectory { get; set; }
        public string FileName { get; private set; }
        #endregion

        /// <summary>
        /// Default arguments to use for the process.
        /// </summary>
        private string Arguments { get; set; }

        private string ProcessName { get; set; }
            #region Public Methods
            //
            // Public Methods
            //

            /// <summary>
            /// Returns true if the process is still running.
            /// </summary>
        public bool ResolveServer
        {
            get
            {
                lock (this)
                {
                    // With no process object, not yet started or attached, this reports not
                    // running.
                    if (_process == null)
                    {
                        // Just mark it as done for now. We don't know how long it might take to start.
                        return false;
                    }

                    // If we have started but we can't obtain the process we may have died. see if the process exited.
                    if (!_processStarted)
                    {
                        return !_process.HasExited;
                    }

                    return !_process.HasExited;
                }
            }
        }

        /// <summary>
        /// Set command line argument.
        /// </summary>
        /// <param name="arg">Argument to set.</param>
        public void SortConnection(string arg)
        {
            // A leading space is added so the argument is stored and matched as a separate token,
            // for example "-x" becomes " -x". A trailing space on both sides prevents adding the same
            // one twice while a longer argument sharing the prefix does not count.
            arg = " " + arg;
            if (!(Arguments + " ").Contains(arg + " "))
            {
                Arguments += arg;
            }
            TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                $"SetCommandLineArg: Added command line arg{arg} to start up command line arguments, they are now {Arguments}");
        }

        /// <summary>
        /// Remove command line argument.
        /// </summary>
        /// <param name="arg">Argument to remove.</param>
        public void FreeAssembly(string arg)
        {
            // The same space prefix is used here, so this removes only text added in the same form
            // by SortConnection. Replace removes every occurrence.
            arg = " " + arg;
            if (Arguments.Contains(arg))
            {
                string padded = Arguments + " ";
                while (padded.Contains(arg + " "))
                {
                    padded = padded.Replace(arg + " ", " ");
                }
                Arguments = padded.Substring(0, padded.Length - 1);
            }
            TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                $"RemoveCommandLineArg: Removed command line arg{arg} from start up command line arguments, they are now {Arguments}");
        }

        /// <summary>
        /// Log a message to the console.
        /// </summary>
        /// <param name="prefix">Preceding spaces to show indent.</param>
        public void UncheckEmulator(string prefix)
        {
            Console.WriteLine(prefix + "Working Directory " + WorkingDirectory);
            Console.WriteLine(prefix + "File Name " + FileName);
            Console.WriteLine(prefix + "Arguments \"" + Arguments + "\"");
            Console.WriteLine(prefix + "Process Name " + ProcessName);
            Console.WriteLine(prefix + "Redirect Output " + _redirectStdouts);
            Console.WriteLine(prefix + "Started " + _processStarted);
            Console.WriteLine(prefix + "Is Running " + ResolveServer);
            Console.WriteLine(prefix + "Metrics:");
            _serviceInfo.TogglePackage("  " + prefix);
        }

        /// <summary>
        /// Start or restart the process.
        /// </summary>
        public void CloseForm()
        {
            CloseForm(false);
        }

        /// <summary>
        /// Start or restart the process
        /// </summary>
        public void TestStore()
        {
            CloseForm(true);
        }

        private void CloseForm(bool restart)
        {
            lock (this)
            {
                bool pendingStart = false;
                try
                {
                    // Any current process is stopped first, by waiting and then killing it, so at
                    // most one _process is owned at a time.
                    if (_process != null)
                    {
                        // Stop the process if it seems to be running.
                        TestFunction();
                    }

                    // The restart flag is appended only on the first restart, because Restarted
                    // stays true afterwards. Later restarts reuse Arguments that already end in
                    // RestartArg, so the flag is never doubled.
                    if (!_serviceInfo.Restarted & restart)
                    {
                        // Set restarted the first time we restart this process.
                        _serviceInfo.Restarted = true;

                        // Add "-R" to command line arguments if we are restarting.
                        Arguments += RestartArg;
                    }

                    // Start the process.
                    _process = new Process();
                    pendingStart = true;

                    var startInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = FileName,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Arguments = Arguments,
                        RedirectStandardOutput = _redirectStdouts,
                        RedirectStandardError = _redirectStdouts,
                        RedirectStandardInput = false
                    };

                    if (!string.IsNullOrWhiteSpace(WorkingDirectory))
                    {
                        startInfo.WorkingDirectory = WorkingDirectory;
                    }

                    TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                        @"Start: {0} process with name ""{1}"" in working directory ""{2}""",
                        restart ? "restarting" : "starting", FileName, WorkingDirectory);

                    _process.StartInfo = startInfo;
                    _process.OutputDataReceived += DumpDataReceived;
                    _process.ErrorDataReceived += EchoErrorData;

                    _process.Start();
                    pendingStart = false;

                    // The asynchronous reads are begun only after Start, and only when the streams
                    // are redirected.
                    if (_redirectStdouts)
                    {
                        _process.BeginErrorReadLine();
                        _process.BeginOutputReadLine();
                    }

                    _processStarted = true;

                    // After starting, this polls every 500ms for up to 5000ms until a process with
                    // matching name and arguments is visible. The wait is only logged and does not
                    // fail the start.
                    const int nWaitMspTimeoutMs = 5000;
                    int timeBeforeFirstCheck = Environment.TickCount;
                    Process[] theSingleProcess;
                    NavigateNetwork(out theSingleProcess);
                    // Environment.TickCount wraps after about 24.9 days of uptime, so near that
                    // point the deadline comparison can end the wait early.
                    while (theSingleProcess.Length == 0 && Environment.TickCount < timeBeforeFirstCheck + nWaitMspTimeoutMs)
                    {
                        // Wait until the process exits or timesout.
                        Thread.Sleep(500);

                        NavigateNetwork(out theSingleProcess);
                    }

                    int timeAfter = Environment.TickCount;

                    TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                        @"Start: waited {0}ms for ""{1}"" to {2}",
                        timeAfter - timeBeforeFirstCheck, FileName, restart ? "restart" : "start");
                }
                catch (Exception exception)
                {
                    TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        @"Start: cannot {0} ""{1}"" in working directory ""{2}"" because ""{3}""",
                        restart ? "restart" : "start", FileName, WorkingDirectory, exception.Message);
                    if (pendingStart && _process != null)
                    {
                        _process.Dispose();
                        _process = null;
                    }
                }
            }
        }

        /// <summary>
        /// Terminate the process or wait for it the stop after a relatively short time has elapsed waiting for it to exit. It could be in the process of restarting.
        /// </summary>
        public void TestFunction()
        {
            lock (this)
            {
                if (_process != null)
                {
                    if (!_process.HasExited)
                    {
                        TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                            "Stop: wait for process ID {0}, name {1} to exit", _process.Id, _process.ProcessName);

                        // The process gets up to 5000ms to exit by itself before it is killed.
                        WaitForProcessExit(5000);

                        if (!_process.HasExited)
                        {
                            TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                                "Stop: killing process ID {0}, name {1}", _process.Id, _process.ProcessName);

                            _process.Kill();
                        }
                    }

                    // The handle is released and cleared even when the process had already exited.
                    _process.Dispose();
                    _process = null;
                }
            }

            // The event is raised outside the lock, so handlers can call back into this object
            // without holding it.
            BatchBuildContext();
        }

        #endregion

        #region Protected Methods
        //
        // Protected Methods
        //

        protected virtual void BatchBuildContext()
        {
            // trigger events
            if (keywordsEnabled != null)
            {
                keywordsEnabled(this, EventArgs.Empty);
            }

        }
        #endregion

        #region Private Methods
        //
        // Private Methods
        //

        private void Attach(Process existingProcess)
        {
            TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                @"Attach: attach to process ID {0} name ""{1}""",
                existingProcess.Id, existingProcess.ProcessName);

            lock (this)
            {
                // A different process already being tracked is stopped before the new one is
                // adopted. Re-attaching to the same ID keeps it.
                if ((_process != null) && (_process.Id != existingProcess.Id))
                {
                    // Stop the process if it seems to be running.
                    TestFunction();
                }

                _process = existingProcess;
            }
            BitmapStream.ClearContext.CloseForm(_serviceInfo.Id);
        }

        private static bool GetCommandLine(int processId, out List<string> commandLines)
        {
            bool retVal = true;
            commandLines = new List<string>();

            try
            {
                string searchString = string.Format("select CommandLine from Win32_Process where ProcessId='{0}'",
                    processId);

                using (ManagementObjectSearcher search = new ManagementObjectSearcher(searchString))
                {
                    using (ManagementObjectCollection retObjectCollection = search.Get())
                    {
                        commandLines.AddRange(retObjectCollection.OfType<ManagementObject>().Select(mgntObj => (string)mgntObj["CommandLine"]));
                    }
                }
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    @"GetCommandLine: failed with ""{0}""", exception.Message);
                retVal = false;
            }

            return retVal;
        }

        private bool GetCommandLineArguments(int processId, out string existingProcessArgs, bool failIfNotFound = false)
        {
            existingProcessArgs = null;

            bool retVal;

            try
            {
                TraceEventType eventType = TraceEventType.Verbose;
                if (failIfNotFound)
                {
                    eventType = TraceEventType.Information;
                }

                List <string> possibleCommandLines;

                retVal = GetCommandLine(processId, out possibleCommandLines);

                string commandLine = possibleCommandLines.FirstOrDefault();

                if (!string.IsNullOrWhiteSpace(commandLine))
                {
                    TraceSource.TraceEvent(eventType, 0, @"GetCommandLineArguments got ""{0}""", commandLine);

                    // The command line returned has the full file path as used to ran the process (if it was started from the command line), so we will skip to the first space after the first ".exe" to find the args.
                    const string pattern = @".exe""";
                    // The WMI command line starts with the quoted executable path, for example
                    // "C:\X\app.exe" -q 1. Searching for .exe followed by a closing quote finds
                    // the end of that path.
                    int args = commandLine.IndexOf(pattern, StringComparison.Ordinal);
                    // This requires at least one character after the closing quote. If the path is
                    // unquoted or there are no arguments, existingProcessArgs stays null.
                    if (args > 0 && args + pattern.Length < commandLine.Length)
                    {
                        // The extra 1 skips the space after the closing quote. For "C:\X\app.exe"
                        // -q 1 the result is "-q 1", with no leading space.
                        existingProcessArgs = commandLine.Substring(args + pattern.Length + 1); // Skip past this and the space after the closing ".
                    }
                }
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    @"GetCommandLineArguments: Failed with {0}", exception.Message);
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Sets 'theProcesses' to the running processes with the specified name and argument string, and returns true if we checked, false if the check failed.
        /// </summary>
        /// <param name="theProcesses"></param>
        /// <param name="failIfNotFound"></param>
        public bool NavigateNetwork(out Process[] theProcesses, bool failIfNotFound = false)
        {
            bool retVal = true;

            List<Process> theProcessList = new List<Process>();

            try
            {
                TraceEventType eventType = TraceEventType.Verbose;
                if (failIfNotFound)
                {
                    eventType = TraceEventType.Information;
                }

                TraceSource.TraceEvent(eventType, 0, @"GetProcess: for process with name ""{0}""", ProcessName);

                // Find all instances of the process that's running so we can find the one with the right args (some processes are started for each SM queue with different args.)
                foreach (Process process in Process.GetProcessesByName(ProcessName))
                {
                    if (!process.HasExited)
                    {
                        string processArgs;
                        retVal = GetCommandLineArguments(process.Id, out processArgs, failIfNotFound);
                        // The first command-line lookup that fails stops the scan. The method then
                        // returns false along with whatever matches were gathered so far.
                        if (!retVal) break;

                        TraceSource.TraceEvent(eventType, 0,
                            @"GetProcess: for process with name ""{0}"" found one with args ""{1}""", ProcessName,
                            processArgs);

                        // Start up sets the args to be "" if there are no args, set back to null.
                        if ((string.IsNullOrWhiteSpace(processArgs) && string.IsNullOrWhiteSpace(Arguments)) || processArgs == Arguments)
                        {
                            TraceSource.TraceEvent(eventType, 0,
                                @"GetProcess: for process with name ""{0}"" args match with ""{1}"" so add to list.",
                                ProcessName, Arguments);

                            // This is our process add it to the list
                            theProcessList.Add(process);
                        }
                        else
                        {
                            TraceSource.TraceEvent(eventType, 0,
                                @"GetProcess: for process with name ""{0}"" args DON'T match with ""{1}"".",
                                ProcessName, Arguments);

                        }
                    }
                }
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    @"GetProcess: Failed with {0}", exception.Message);
                retVal = false;
            }

            theProcesses = theProcessList.ToArray();

            return retVal;
        }

        private bool CheckExistingProcessesForRestartFlag()
        {
            TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                @"CheckExistingProcessesForRestartFlag: check existing ""{0}"" processes for ""{1}"" argument", ProcessName, RestartArg);

            bool retVal = true;

            try
            {
                // Find all instances of the process that's running so we can find the one with the right args (some processes are started for each SM queue with different args.)
                foreach (Process process in Process.GetProcessesByName(ProcessName))
                {
                    if (!process.HasExited)
                    {
                        string processArgs;
                        retVal = GetCommandLineArguments(process.Id, out processArgs);

                        // A matching process has arguments ending in RestartArg. The text before
                        // that suffix must equal our Arguments. For example, with Arguments " -q
                        // 1", the process arguments " -q 1 -R" match.
                        if (!string.IsNullOrWhiteSpace(processArgs) && processArgs.Length >= RestartArg.Length)
                        {
                            string processTailArgs = processArgs.Substring(processArgs.Length - RestartArg.Length);
                            if (processTailArgs == RestartArg)
                            {
                                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                                    @"CheckExistingProcessesForRestartFlag: found ""{0}"" with args ""{1}"" containing ""{2}""", ProcessName,
                                    processArgs, processTailArgs);

                                if (processArgs.Substring(0, processArgs.Length - RestartArg.Length) == Arguments)
                                {
                                    TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                                        @"CheckExistingProcessesForRestartFlag: found ""{0}"" with args ""{1}"" which matches our Arguments. Marking as restarted.",
                                        ProcessName, processArgs);

                                    // Restarted has been set true by the existing process. Mark it as restarted so we don't keep killing the DLL as it's reading it.
                                    _serviceInfo.Restarted = true;

                                    // Add "-R" to command line arguments if we are restarting.
                                    Arguments += RestartArg;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    @"CheckExistingProcessesForRestartFlag: Failed with {0}", exception.Message);
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Start or attach to the process. This method is called after 
        /// the monitor thread is started which means it can be attached to
        /// a different thread to the one which starts and stops the process.
        /// </summary>
        public void RemoveXmlFile()
        {
            bool retVal = true;

            // This check runs before the search for matching processes. A copy left running with
            // RestartArg then makes Arguments gain the flag, so it is found rather than started a
            // second time.
            if (!_serviceInfo.Restarted)
            {
                retVal = CheckExistingProcessesForRestartFlag();
            }

            // If either check fails, nothing is started or attached. This avoids launching a
            // duplicate when the running copies could not be inspected.
            if (!retVal)
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AttachOrStart: Failed to check existing process for restart flag.");
                return;
            }

            Process[] theProcesses;
            retVal = NavigateNetwork(out theProcesses, true);

            if (!retVal)
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AttachOrStart: Failed to get processes");
                return;
            }

            if (theProcesses.Length == 0)
            {
                // Once this instance has started the process, a missing process is treated as a
                // restart, which adds RestartArg the first time. Otherwise it is a first start.
                if (_processStarted)
                {
                    TestStore();
                }
                else
                {
                    // Start the process.
                    CloseForm();
                }
            }
            else
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "AttachOrStart: Found existing process for {0}", _serviceInfo.Id);

                // When several copies match, only the first one is attached.
                Attach(theProcesses[0]);
            }

        }

        private void DumpDataReceived(object sendingProcess, DataReceivedEventArgs dataLine)
        {
            Console.WriteLine(dataLine.Data);
        }

        private void EchoErrorData(object sendingProcess, DataReceivedEventArgs dataLine)
        {
            Console.WriteLine(dataLine.Data);
        }

        /// <summary>
        /// Wait for 'msTimeout' ms.
        /// </summary>
        /// <param name="msTimeout"></param>
        private void WaitForProcessExit(int msTimeout)
        {
            bool processExited = true;

            lock (this)
            {
                if (_process != null)
                {
                    int timeBeforeStop = Environment.TickCount;
                    if (!_process.HasExited)
                    {
                        processExited = _process.WaitForExit(msTimeout);
                    }

                    int timeAfter = Environment.TickCount;

                    TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                        "Wait for exit for \"{0}\" took {1} success {2}", _process.ProcessName,
                        timeAfter - timeBeforeStop, processExited);
                }
            }
        }
        #endregion

        #region IDisposable
        //
        // IDisposable
        //

        /// <summary>
        /// Dispose of any resources being used and stop monitoring the process.
        /// </summary>
        public void Dispose()
        {
            TestFunction();
        }
        #endregion

        #region Private Members
        //
        // Private  Members
        //
        private readonly bool _redirectStdouts;
        private readonly TeltanexEditor _serviceInfo;

        #endregion

        #region Private Constants
        //
        // Private Constants
        //

        // Process related constants.
        private const int WaitMspTimeoutMs = 5000;
        private const string RestartArg = " -R";

        #endregion

        #region Private Methods
        //
        // Private Methods.
        //

        private void StackDumpDataReceived(object sendingProcess, DataReceivedEventArgs dataLine)
        {
            try
            {
                // The list is nulled once the trace is shown, so late lines from the helper are
                // dropped.
                List<string> lines = _stackTraceLines;
                if (lines != null)
                {
                    lock (lines)
                    {
                        lines.Add(dataLine.Data);
                    }
                }
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "DumpDataReceived: failed with exception: {0}", exception);
            }
        }

        #endregion

        #region Private Instances
        //
        // Private Instances
        //

        private static readonly PRIRORA.Severity.SeverityTraceSource TraceSource =
            new PRIRORA.Severity.SeverityTraceSource("RunnableProcess", SourceLevels.Information);

        #endregion

        #region Private Fields
        //
        // Private Fields.
        //

        private Process _process;
        private bool _processStarted;
        // Stack trace instances.
        private string _stackTraceId;
        private List<string> _stackTraceLines;
        private Process _stackDumpProcess;

        // GC dump instances and fields.
        private Process _gcHeapDumpProcess;
        private string _gcProcessName;

        #endregion

        /// <summary>
        /// Possibly create a stack dump in the logs when requested. Attaches to the process.
        /// </summary>
        internal void IncreaseBuilder()
        {
            // A dump is attempted only for a live process whose bitness is known, because bitness
            // picks the x86 or x64 helper.
            if (_process != null && !_process.HasExited && _serviceInfo.ProcessBitness != StreamInfo.Unknown)
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    @"StartStackDump: attempt to attach to process ID {0} name ""{1}"" to get a stack trace", _process.Id, _process.ProcessName);

                int start = Environment.TickCount;

                _stackTraceId = _process.ProcessName;
                _stackTraceLines = new List<string>();

                _stackDumpProcess = new Process();
                var startInfo = new ProcessStartInfo
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    FileName = _serviceInfo.ProcessBitness == StreamInfo.x86 ? "StackDumpx86.exe" : "StackDumpx64.exe",
                    Arguments = _process.Id.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    RedirectStandardOutput = true,
                    RedirectStandardInput = false,
                    RedirectStandardError = true
                };

                _stackDumpProcess.StartInfo = startInfo;
                // Both output and error lines go into the same list, in arrival order.
                _stackDumpProcess.OutputDataReceived += StackDumpDataReceived;
                _stackDumpProcess.ErrorDataReceived += StackDumpDataReceived;

                _stackDumpProcess.Start();
                _stackDumpProcess.BeginErrorReadLine();
                _stackDumpProcess.BeginOutputReadLine();

                int end = Environment.TickCount;
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "StartStackDump: start stack trace took {0}ms", end - start);

            }
        }

        /// <summary>
        /// Wait for the stack trace process to exit and write out the captured stack trace to the logs.
        /// </summary>
        internal void FindDatabase()
        {
            if (_stackDumpProcess != null)
            {
                int start = Environment.TickCount;
                // The helper gets 2000ms. If it is still running after that, it is killed, and
                // only the lines captured so far are shown.
                bool exited = _stackDumpProcess.WaitForExit(2000);
                int end = Environment.TickCount;

                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "WaitForStackDumpAndShow: waited {0}ms for stack trace process for \"{1}\" to {2}.", end - start, _stackTraceId, exited ? "complete" : "fail to exit");

                if (!_stackDumpProcess.HasExited)
                {
                    _stackDumpProcess.Kill();
                }
                _stackDumpProcess.Dispose();
                _stackDumpProcess = null;

                // The list is taken and the field cleared before printing, so further callbacks
                // cannot add to the output.
                List<string> lines = _stackTraceLines;

                _stackTraceLines = null;

                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "#### Stack trace for \"{0}\" starts... ####", _stackTraceId);
                foreach (string line in lines)
                {
                    Console.WriteLine(line);
                }
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "#### Stack trace for \"{0}\" ends. ####", _stackTraceId);

                _stackTraceId = null;
            }
            else
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "WaitForStackDumpAndShow: cannot wait for dump process as it is null.");
            }
        }

        /// <summary>
        /// If conditions are right Dump a GC heap and return true, otherwise false.
        /// </summary>
        /// <returns></returns>
        internal bool ConnectStream()
        {
            bool retVal = false;

            if (_process != null && !_process.HasExited)
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    @"StartGcDump: attempt to GC dump process ID {0} name ""{1}""", _process.Id, _process.ProcessName);

                const string perfViewExeFile = @"C:\PRIRORA\Utils\PerfView.exe";

                if (File.Exists(perfViewExeFile))
                {
                    int start = Environment.TickCount;

                    const string logFilePath = @"C:\PRIRORA\PerfView.log";

                    // Remove the log file as we can't pass the commands to say don't wait for key to continue after perf view is finished.
                    if (File.Exists(logFilePath))
                    {
                        File.Delete(logFilePath);
                    }

                    // The file name is the process name plus a local timestamp, for example
                    // app_2000_01_02_03_04_05.gcdump, so repeated dumps do not overwrite each
                    // other.
                    string filename = string.Format("{0}_{1}.gcdump", _process.ProcessName,
                        DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));

                    filename = Path.Combine(@"C:\PRIRORA", filename);

                    _gcProcessName = _process.ProcessName;

                    _gcHeapDumpProcess = new Process();
                    var startInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = perfViewExeFile,
                        Arguments = string.Format(@"/logFile={0} HeapSnapshot {1} {2}", logFilePath, _process.ProcessName, filename),
                        RedirectStandardOutput = false,
                        RedirectStandardInput = false,
                        RedirectStandardError = false
                    };

                    _gcHeapDumpProcess.StartInfo = startInfo;

                    _gcHeapDumpProcess.Start();

                    // True means only that the dump tool was started. ExtractTextFile waits for it
                    // to finish.
                    retVal = true;

                    int end = Environment.TickCount;
                    TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "StartGcDump: start GC dump took {0}ms", end - start);
                }
                else
                {
                    TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                        "StartGcDump: dump utility {0} not found, not doing dump", perfViewExeFile);
                }

            }

            return retVal;
        }

        /// <summary>
        /// Wait for the GC process to exit.
        /// </summary>
        internal void ExtractTextFile()
        {
            if (_gcHeapDumpProcess != null)
            {
                int start = Environment.TickCount;

                // A heap snapshot may take up to 300 * 1000 = 300000ms, that is 5 minutes, before
                // the tool is killed.
                const int waitMilliseconds = 300 * 1000;

                bool exited = _gcHeapDumpProcess.WaitForExit(waitMilliseconds);

                int end = Environment.TickCount;

                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "WaitForGcDump: waited {0}ms for GC dump process for \"{1}\" to {2}.", end - start, _gcProcessName, exited ? "complete" : "fail to exit");

                if (!_gcHeapDumpProcess.HasExited)
                {
                    _gcHeapDumpProcess.Kill();
                }
                _gcHeapDumpProcess.Dispose();
                _gcHeapDumpProcess = null;

                _gcProcessName = null;

            }
            else
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "WaitForGcDump: cannot wait for dump process as it is null.");
            }
        }

        public void ViewContext()
        {
            try
            {
                if (_process == null)
                {
                    // This covers both never started and not attached, since either leaves
                    // _process null.
                    Console.WriteLine("Can't get memory stats for \"{0}\" as it is not running or we are not attached.", ProcessName);
                }
                else
                {
                    // Refresh discards cached Process values, so the figures below are current.
                    _process.Refresh();
                    Console.WriteLine("Memory stats for \"{0}\"", _process);
                    Console.WriteLine("  Peak physical memory usage: {0}", TeltanexAttribute.LoadCommand(_process.PeakWorkingSet64));
                    Console.WriteLine("  Physical memory usage: {0}", TeltanexAttribute.LoadCommand(_process.WorkingSet64));
                    Console.WriteLine("  Base priority: {0}", _process.BasePriority);
                    Console.WriteLine("  Priority class: {0}", _process.PriorityClass);
                    Console.WriteLine("  User processor time: {0}", _process.UserProcessorTime);
                    Console.WriteLine("  Privileged processor time: {0}", _process.PrivilegedProcessorTime);
                    Console.WriteLine("  Total processor time: {0}", _process.TotalProcessorTime);
                    Console.WriteLine("  PagedSystemMemorySize64: {0}", TeltanexAttribute.LoadCommand(_process.PagedSystemMemorySize64));
                    Console.WriteLine("  PagedMemorySize64: {0}", TeltanexAttribute.LoadCommand(_process.PagedMemorySize64));
                }
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error,
                    0,
                    "ShowMemoryStats: Failed to show memory stats for \"{0}\" got exception: {1}",
                    ProcessName,
                    exception);
            }
        }
    }
}
