using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using PRIRORA;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib.Strings;

namespace SystemStartSequencer
{
    /// <summary>
    /// Represents a Process that can be started, stopped, attached to etc.
    /// </summary>
    public class NodeList : ProjectDictionary, IDisposable
    {
        #region members


        /// <summary>
        /// Time in ms to wait for a process to start or to exit.
        /// </summary>
        private const int uriCache = 5000;

        private const int previousKeywords = 5000;

        /// <summary>
        /// When this ID is appended to the command line of a process then
        /// SystemStartSequencer assumes the process was not properly shutdown
        /// and is being restarted.
        /// </summary>
        private const string lockID = " -R";

        /// <summary>
        /// Flags whether the Instance of this Process has been started as it is possible
        /// to start and stop process instances and have one instance of this object
        /// representing multiple instances.
        /// </summary>
        private bool lockInstance;

        /// <summary>
        /// The actual process.
        /// </summary>
        private Process versionToken;

        /// <summary>
        /// The threaded process running to dump the stack trace of our process.
        /// </summary>
        private Process optionsSet;

        /// <summary>
        /// The name of the process we are dumping.
        /// </summary>
        private string dataToken;

        /// <summary>
        /// The stack trace lines received from the dump process.
        /// </summary>
        private List<string> cancelInitialized;

        /// <summary>
        /// The threaded process running to dump the GC heap details of our process.
        /// </summary>
        private Process lastColor;

        /// <summary>
        /// The name of the process we are dumping.
        /// </summary>
        private string dataEnabled;

        /// <summary>
        /// Flags whether the Process class should capture data from
        /// StandardOut/StandardError and print it too the console.
        /// </summary>
        private readonly bool timerAvailable;

        /// <summary>
        /// Reference to the log.
        /// </summary>
        private readonly DomainList activeLog;

        /// <summary>
        /// The WorkingDirectory.
        /// </summary>
        private string fontCount;

        /// <summary>
        /// The ExecutableName.
        /// </summary>
        private string filter;

        /// <summary>
        /// The Arguments.
        /// </summary>
        private string urlSet;

        /// <summary>
        /// The ProcessName.
        /// </summary>
        private string messageHandle;

        #endregion


        /// <summary>
        /// The one and only trace source for RunnableProcess.
        /// </summary>
        private static readonly SeverityTraceSource nameCount = new SeverityTraceSource("RunnableProcess", SourceLevels.Information);
        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="nextOutput">The ExecutableName.</param>
        /// <param name="urlCollection">The CommandLineArguments.</param>
        /// <param name="keywordsEnabled">If true then redirect output to/from the process.</param>
        /// <param name="activeData">The controller</param>
        public NodeList(string nextOutput, string urlCollection, bool keywordsEnabled, DomainList activeData)
        {
            FileName = nextOutput;
            Arguments = urlCollection;
            ProcessName = Path.GetFileNameWithoutExtension(nextOutput);
            timerAvailable = keywordsEnabled;
            activeLog = activeData;
            lockInstance = false;
        }
        /// <summary>
        /// Raised after the process has been stopped or released.
        /// </summary>
        public event EventHandler managerHandle;

        /// <summary>
        /// Gets and sets the WorkingDirectory
        /// </summary>
        public string WorkingDirectory
        {
            get
            {
                return fontCount;
            }

            set
            {
                fontCount = value;
            }
        }

        /// <summary>
        /// Gets the FileName .
        /// </summary>
        public string FileName
        {
            get
            {
                return filter;
            }
            private set
            {
                filter = value;
            }
        }

        /// <summary>
        /// Gets and sets Arguments.
        /// </summary>
        private string Arguments
        {
            get
            {
                return urlSet;
            }
            set
            {
                urlSet = value;
            }
        }

        /// <summary>
        /// Gets and sets ProcessName.
        /// </summary>
        private string ProcessName
        {
            get
            {
                return messageHandle;
            }
            set
            {
                messageHandle = value;
            }
        }

        /// <summary>
        /// Gets whether the process is running.
        /// </summary>
        public bool HidePath
        {
            get
            {
                lock (this)
                {
                    // if there is no process then it cant be running
                    Process process = versionToken;
                    if (process == null)
                    {
                        return false;
                    }
                    // if we hadn't started a process then it cant be running
                    if (!lockInstance)
                    {
                        return true;
                    }
                    // if the process has exited then its not running
                    return !process.HasExited;
                }
            }
        }



        /// <summary>
        /// Set the Arguments so that this command line argument is supplied.
        /// </summary>
        /// <param name="nextOutput">The command line argument that must be send to this process on startup.</param>
        public void SelectAssistant(string nextOutput)
        {
            // The argument is matched with a leading and a trailing space, so only a whole argument
            // matches. Adding the same argument twice has no effect.
            nextOutput = " " + nextOutput;
            if (!(Arguments + " ").Contains(nextOutput + " "))
            {
                Arguments += nextOutput;
            }
            nameCount.TraceEvent(TraceEventType.Information, 0, "SetCommandLineArg: Added command line arg" + nextOutput + " to start up command line arguments, they are now " + Arguments);
        }

        /// <summary>
        /// Remove this argument from the Arguments.
        /// </summary>
        /// <param name="nextOutput">The command line argument that must be removed from this objects Arguments.</param>
        public void ReplaceContext(string nextOutput)
        {
            nextOutput = " " + nextOutput;
            if (Arguments.Contains(nextOutput))
            {
                // Only whole arguments are removed; a longer argument sharing the prefix is kept.
                Arguments = (Arguments + " ").Replace(nextOutput + " ", " ");
                Arguments = Arguments.Substring(0, Arguments.Length - 1);
            }
            nameCount.TraceEvent(TraceEventType.Information, 0, "RemoveCommandLineArg: Removed command line arg" + nextOutput + " from start up command line arguments, they are now " + Arguments);
        }

        /// <summary>
        /// Display details on this object.
        /// </summary>
        /// <param name="nextOutput">Optional prefix for output.</param>
        public void ChangeAspect(string nextOutput)
        {
            Console.WriteLine("{0}Working Directory {1}", nextOutput, WorkingDirectory);
            Console.WriteLine("{0}File Name {1}", nextOutput, FileName);
            Console.WriteLine("{0}Arguments \"{1}\"", nextOutput, Arguments);
            Console.WriteLine("{0}Process Name {1}", nextOutput, ProcessName);
            Console.WriteLine("{0}Redirect Output {1}", nextOutput, timerAvailable);
            Console.WriteLine("{0}Started {1}", nextOutput, lockInstance);
            Console.WriteLine("{0}Is Running {1}", nextOutput, HidePath);
            Console.WriteLine("{0}Metrics:", nextOutput);
            activeLog.LoadRegistry("  " + nextOutput);
        }

        /// <summary>
        /// Start the process if it is not already running
        /// </summary>
        public void TestMemory()
        {
            TestMemory(false);
        }

        /// <summary>
        /// Restart this process if it is running.
        /// </summary>
        public void ExtractForm()
        {
            TestMemory(true);
        }

        /// <summary>
        /// A worker function to start or restart the process depending on whether it is running or not.
        /// </summary>
        /// <param name="nextOutput">If true then we want to restart otherwise if false we want to start.</param>
        private void TestMemory(bool nextOutput)
        {
            lock (this)
            {
                bool unstarted = false;
                try
                {
                    // Any process we still hold is stopped first. Otherwise the old process would
                    // be leaked or would run next to the new one.
                    if (versionToken != null)
                    {
                        ConnectDockingPane();
                    }
                    // Only the first restart adds the " -R" marker, because Restarted is shared
                    // through the log object. This stops the marker being added twice.
                    if (!activeLog.Restarted & nextOutput)
                    {
                        // flag the restart and start the process with the restart argument
                        activeLog.Restarted = true;
                        // Arguments keeps the marker afterwards. ReplaceAspect then matches only
                        // processes that were started with it.
                        Arguments += lockID;
                    }
                    versionToken = new Process();
                    unstarted = true;
                    ProcessStartInfo h = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = FileName,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Arguments = Arguments,
                        RedirectStandardOutput = timerAvailable,
                        RedirectStandardError = timerAvailable,
                        RedirectStandardInput = false
                    };
                    if (!string.IsNullOrWhiteSpace(WorkingDirectory))
                    {
                        h.WorkingDirectory = WorkingDirectory;
                    }
                    nameCount.TraceEvent(TraceEventType.Information, 0, "Start: {0} process with name \"{1}\" in working directory \"{2}\"", nextOutput ? "restarting" : "starting", FileName, WorkingDirectory);
                    versionToken.StartInfo = h;
                    versionToken.OutputDataReceived += PrintProject;
                    versionToken.ErrorDataReceived += AddForm;
                    versionToken.Start();
                    unstarted = false;
                    // Asynchronous reading must only begin after Start. It is only allowed when
                    // the streams are redirected, otherwise BeginOutputReadLine throws.
                    if (timerAvailable)
                    {
                        versionToken.BeginErrorReadLine();
                        versionToken.BeginOutputReadLine();
                    }
                    // From here on HidePath reports whether the process has exited, instead of
                    // always reporting true.
                    lockInstance = true;
                    // Environment.TickCount wraps after about 24.9 days of uptime. Near the wrap,
                    // i + uriCache can overflow, and the wait can end early.
                    int i = Environment.TickCount;
                    Process[] j;
                    ReplaceAspect(out j, false);
                    // Poll every 500 ms until a process with matching arguments appears, for at
                    // most 5000 ms. A timeout is only logged; it is not treated as a failure.
                    while (j.Length == 0 && Environment.TickCount < i + uriCache)
                    {
                        Thread.Sleep(500);
                        ReplaceAspect(out j, false);
                    }
                    int k = Environment.TickCount;
                    nameCount.TraceEvent(TraceEventType.Information, 0, "Start: waited {0}ms for \"{1}\" to {2}", k - i, FileName, nextOutput ? "restart" : "start");
                    return;
                }
                catch (Exception l)
                {
                    nameCount.TraceEvent(TraceEventType.Error, 0, "Start: cannot {0} \"{1}\" in working directory \"{2}\" because \"{3}\"", nextOutput ? "restart" : "start", FileName, WorkingDirectory, l.Message);
                    if (unstarted)
                    {
                        versionToken.Dispose();
                        versionToken = null;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Stop the process, waiting for it to exit before killing it.
        /// </summary>
        public void ConnectDockingPane()
        {
            lock (this)
            {
                if (versionToken != null)
                {
                    if (!versionToken.HasExited)
                    {
                        nameCount.TraceEvent(TraceEventType.Information, 0, "Stop: wait for process ID {0}, name {1} to exit", versionToken.Id, versionToken.ProcessName);
                        // Give the process up to 5000 ms to exit on its own before it is killed.
                        UnregisterMenu(uriCache);
                        if (!versionToken.HasExited)
                        {
                            nameCount.TraceEvent(TraceEventType.Information, 0, "Stop: killing process ID {0}, name {1}", versionToken.Id, versionToken.ProcessName);
                            versionToken.Kill();
                        }
                    }
                    versionToken.Dispose();
                    versionToken = null;
                }
            }
            // The stopped event is raised outside the lock, and it is raised even when there was
            // no process to stop.
            GenerateDockingPane();
        }
        protected virtual void GenerateDockingPane()
        {
            managerHandle?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Attach to this process.
        /// </summary>
        /// <param name="nextOutput">The process to attach to.</param>
        private void RemoveOutline(Process nextOutput)
        {
            nameCount.TraceEvent(TraceEventType.Information, 0, "Attach: attach to process ID {0} name \"{1}\"", nextOutput.Id, nextOutput.ProcessName);
            lock (this)
            {
                // Attaching to the same process ID we already hold does not stop it. Any other
                // process we hold is stopped before the new one replaces it.
                if (versionToken != null && versionToken.Id != nextOutput.Id)
                {
                    ConnectDockingPane();
                }
                else if (versionToken != null && versionToken != nextOutput)
                {
                    versionToken.Dispose();
                }
                versionToken = nextOutput;
                lockInstance = true;
            }

            // Raised after the lock is released.
            MethodProvider.BuildTextFile.GenerateDockingPane(activeLog.Id);
        }

        /// <summary>
        /// Try to get the command line used to start a process by its PID.
        /// </summary>
        /// <param name="nextOutput">The process ID to attach to.</param>
        /// <param name="urlCollection">This will be the command line on return if the call returns success.</param>
        /// <returns>True on success.</returns>
        private static bool ViewAspect(int nextOutput, out List<string> urlCollection)
        {
            bool e = true;
            urlCollection = new List<string>();
            // get the command line used to start it
            try
            {
                // The process ID is formatted into the WQL query as an invariant-culture number.
                using (var selectorForm = new ManagementObjectSearcher(string.Format(CultureInfo.InvariantCulture, "select CommandLine from Win32_Process where ProcessId='{0}'", nextOutput)))
                {
                    using (var formCount = selectorForm.Get())
                    {
                        // Each CommandLine value can be null.
                        urlCollection.AddRange(formCount.OfType<ManagementObject>().Select(managementObject => (string)managementObject["CommandLine"]));
                    }
                }
            }
            catch (Exception i)
            {
                nameCount.TraceEvent(TraceEventType.Error, 0, "GetCommandLine: failed with \"{0}\"", i.Message);
                e = false;
            }
            return e;
        }

        /// <summary>
        /// Get the command line used to start this process.
        /// </summary>
        /// <param name="nextOutput">The process ID.</param>
        /// <param name="urlCollection">Returns the CommandLine used to start the process if it succeeds</param>
        /// <param name="keywordsEnabled">When true the results are always printed, when false the results are only printed if they were not previously found.</param>
        /// <returns></returns>
        private bool DisposeEmulator(int nextOutput, out string urlCollection, bool keywordsEnabled = false)
        {
            urlCollection = null;
            // get the command line used to start it
            try
            {
                TraceEventType j = TraceEventType.Verbose;
                if (keywordsEnabled)
                {
                    j = TraceEventType.Information;
                }
                bool e = ViewAspect(nextOutput, out List<string> g);
                // Only the first WMI row is used. No row, or a null CommandLine (for example when
                // access to the process is denied), leaves the result null while the method can
                // still return true.
                string h = g.FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(h))
                {
                    nameCount.TraceEvent(j, 0, "GetCommandLineArguments got \"{0}\"", h);
                    // strip out the ExecutableName that is always included, e.g. 
                    // ""C:\PRIRORA\System\NUnitService\NUnitService.exe" -execpath:NUnitService\execpath -execinc:C-DLL-Connector-stubs;NUnitService -execincregex:^Test"
                    int k = h.IndexOf(".exe\"", StringComparison.Ordinal);
                    // If no quoted ".exe" path is found, the result stays null. An unquoted
                    // executable path therefore never matches non-empty Arguments.
                    if (k > 0)
                    {
                        // Skip the closing quote of ".exe\"" and the one space after it, so the
                        // command line is matched without the executable path. E.g.
                        // "\"C:\\a\\b.exe\" -x" gives k = 7, start = 13 and returns "-x". A
                        // command line that ends right after the quote gives an empty string, not
                        // null.
                        int start = k + (".exe\"").Length + 1;
                        urlCollection = start < h.Length ? h.Substring(start) : string.Empty;
                    }
                }
                return e;
            }
            catch (Exception i)
            {
                nameCount.TraceEvent(TraceEventType.Error, 0, "GetCommandLineArguments: Failed with {0}", i.Message);
            }
            return false;
        }
        /// <summary>
        /// Get all running processes that match our requirements such as our executable name and 
        /// working directory and supplies us with a list of them.
        /// </summary>
        /// <param name="nextOutput">List of matching processes on success.</param>
        /// <param name="urlCollection">If true logs that are normally trace are printed to console.</param>
        /// <returns>False on error.</returns>
        public bool ReplaceAspect(out Process[] nextOutput, bool urlCollection = false)
        {
            bool e = true;
            List<Process> g = new List<Process>();
            try
            {
                TraceEventType h = TraceEventType.Verbose;
                if (urlCollection)
                {
                    h = TraceEventType.Information;
                }
                nameCount.TraceEvent(h, 0, "GetProcess: for process with name \"{0}\"", ProcessName);
                // for each process we find that is running with the same name
                foreach (Process k in Process.GetProcessesByName(ProcessName))
                {
                    if (!k.HasExited)
                    {
                        // check the CommandLineArguments
                        string l;
                        // A failure to read any one command line stops the scan, and the method
                        // returns false with only the matches found so far.
                        e = DisposeEmulator(k.Id, out l, urlCollection);
                        if (!e)
                        {
                            break;
                        }
                        nameCount.TraceEvent(h, 0, "GetProcess: for process with name \"{0}\" found one with args \"{1}\"", ProcessName, l);
                        // if the process was started without command line arguments
                        // and our settings has no command line arguments we have a match
                        // OR if the command line arguments match then we have match
                        if ((string.IsNullOrWhiteSpace(l) && string.IsNullOrWhiteSpace(Arguments)) ||
                            l == Arguments)
                        {
                            nameCount.TraceEvent(h, 0, "GetProcess: for process with name \"{0}\" args match with \"{1}\" so add to list.", ProcessName, Arguments);
                            g.Add(k);
                        }
                        else if (l != null && !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole &&
                                 l.Contains("-ssss") && Arguments.Contains("-ssss") && QuoteDevice(l, Arguments))
                        {
                            nameCount.TraceEvent(h, 0, "GetProcess: for process with name \"" + ProcessName +
                                                       "\" the \"-ssss\" arg was found in the monitor command line args and the detected running process args, so replacing all monitor args with detected running process args and adding process to list.");
                            // This permanently changes Arguments for this object. It affects every
                            // later match, restart and restart-flag check.
                            Arguments = l;
                            g.Add(k);
                        }
                        else
                        {
                            nameCount.TraceEvent(h, 0, "GetProcess: for process with name \"{0}\" args DON'T match with \"{1}\".", ProcessName, Arguments);
                        }
                    }
                }
            }
            catch (Exception m)
            {
                nameCount.TraceEvent(TraceEventType.Error, 0, "GetProcess: Failed with {0}", m.Message);
                e = false;
            }
            nextOutput = g.ToArray();
            return e;
        }

        private bool QuoteDevice(string nextOutput, string urlCollection)
        {
            // When neither side has an instance number, the instances are treated as the same.
            // When only one side has it, parsing the other side fails, so there is no match.
            if (!nextOutput.Contains("-appInstanceNum:") && !urlCollection.Contains("-appInstanceNum:"))
                return true;
            if (DeleteProject(nextOutput, out int e) && DeleteProject(urlCollection, out int g) && e == g)
                return true;
            return false;
        }

        private bool DeleteProject(string nextOutput, out int urlCollection)
        {
            if (!nextOutput.Contains("-appInstanceNum:"))
            {
                urlCollection = -1;
                return false;
            }

            // The number runs from just after "-appInstanceNum:" up to the next '-' or the end of
            // the string. For example "-appInstanceNum: 3 -x" yields " 3 ", which trims to 3. A
            // negative number cannot be read, because its '-' ends the text.
            var instanceNumPart = nextOutput.Substring(nextOutput.IndexOf("-appInstanceNum:", StringComparison.Ordinal) + "-appInstanceNum:".Length);
            // A '-' inside a following argument value also ends the number.
            int instanceNumEnd = instanceNumPart.IndexOf("-", StringComparison.Ordinal);
            if (instanceNumEnd < 0)
                instanceNumEnd = instanceNumPart.Length;
            if (!int.TryParse(instanceNumPart.Substring(0, instanceNumEnd).Trim(), out int instanceNum))
            {
                nameCount.TraceEvent(TraceEventType.Error, 0, "TryGetInstanceNum: The instance number flag was detected on process " + ProcessName + " but unable to read the number into an int");
                urlCollection = -1;
                return false;
            }

            urlCollection = instanceNum;
            return true;
        }

        /// <summary>
        /// Search for existing processes with the same name as us and if they have the \"-R\"
        /// parameter which denotes that the process is being restarted then we lookup
        /// the process arguments to see if they match ours, if they do then we assume that
        /// this process was shut down uncleanly and flag that we are being restarted which
        /// tells us to start a process rather than attach to one as we no longer trust the
        /// existing process.
        /// </summary>
        /// <returns>False on error.</returns>
        private bool DetachFunction()
        {
            nameCount.TraceEvent(TraceEventType.Information, 0, "CheckExistingProcessesForRestartFlag: check existing \"{0}\" processes for \"{1}\" argument", ProcessName, lockID);
            bool e = true;
            try
            {
                foreach (Process i in Process.GetProcessesByName(ProcessName))
                {
                    if (!i.HasExited)
                    {
                        // check the CommandLineArguments
                        string j;
                        // The success flag is overwritten for each process, so only the result for
                        // the last process checked reaches the caller.
                        e = DisposeEmulator(i.Id, out j);
                        if (string.IsNullOrWhiteSpace(j) || j.Length < lockID.Length)
                        {
                            continue;
                        }
                        // The restart marker is only recognised as the last characters of the
                        // command line, because it is always appended at the end. A " -R" anywhere
                        // else does not count.
                        string k = j.Substring(j.Length - lockID.Length);
                        if (k != lockID)
                        {
                            continue;
                        }
                        nameCount.TraceEvent(TraceEventType.Information, 0, "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" containing \"{2}\"", ProcessName, j, k);
                        // The rest of the command line must equal Arguments exactly. Any extra or
                        // reordered argument means the process is not treated as ours.
                        if (j.Substring(0, j.Length - lockID.Length) != Arguments)
                        {
                            continue;
                        }
                        nameCount.TraceEvent(TraceEventType.Information, 0, "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" which matches our Arguments. Marking as restarted.", ProcessName, j);
                        activeLog.Restarted = true;
                        // Appending the marker here makes a later start carry the restart flag. It
                        // also means the process with the marker can now match in ReplaceAspect
                        // and be attached to. If more than one process matches, the marker is
                        // appended once per match.
                        Arguments += lockID;
                    }
                }
            }
            catch (Exception l)
            {
                nameCount.TraceEvent(TraceEventType.Error, 0, "CheckExistingProcessesForRestartFlag: Failed with {0}", l.Message);
                e = false;
            }
            return e;
        }

        /// <summary>
        /// Try to attach to a running process, if that fails then start a process. This
        /// carries out the attempted attach behavior for processes whose attach/start flag
        /// is set at script level.
        /// </summary>
        public void Navigate()
        {
            // only check for the restart flag if it has not already been set
            bool e = true;
            // The check is skipped once a restart has been flagged, so the marker is not appended
            // again.
            if (!activeLog.Restarted)
            {
                e = DetachFunction();
            }

            if (!e)
            {
                nameCount.TraceEvent(TraceEventType.Error, 0, "AttachOrStart: Failed to check existing process for restart flag.");
                return;
            }
            Process[] g;
            e = ReplaceAspect(out g, true);
            if (!e)
            {
                nameCount.TraceEvent(TraceEventType.Error, 0, "AttachOrStart: Failed to get processes");
                return;
            }
            // attach if possible
            if (g.Length > 0)
            {
                nameCount.TraceEvent(TraceEventType.Information, 0, "AttachOrStart: Found existing process for {0}", activeLog.Id);
                RemoveOutline(g[0]);
                return;
            }
            // restart if it was started
            if (lockInstance)
            {
                // a process that was started by us just crashed
                ExtractForm();
                return;
            }
            TestMemory();
        }

        /// <summary>
        /// Print data received from the process to the console.
        /// </summary>
        /// <param name="nextOutput">unused</param>
        /// <param name="urlCollection">data received.</param>
        private void AddForm(object nextOutput, DataReceivedEventArgs urlCollection)
        {
            Console.WriteLine(urlCollection.Data);
        }

        /// <summary>
        /// Print data received from the process to the console.
        /// </summary>
        /// <param name="nextOutput">unused</param>
        /// <param name="urlCollection">data received.</param>
        private void PrintProject(object nextOutput, DataReceivedEventArgs urlCollection)
        {
            Console.WriteLine(urlCollection.Data);
        }

        /// <summary>
        /// Wait for a set period for the process to exit if it isnt already.
        /// </summary>
        /// <param name="nextOutput">Time in ms to wait.</param>
        private void UnregisterMenu(int nextOutput)
        {
            bool e = true;
            lock (this)
            {
                if (versionToken != null)
                {
                    int i = Environment.TickCount;
                    if (!versionToken.HasExited)
                    {
                        e = versionToken.WaitForExit(nextOutput);
                    }
                    int j = Environment.TickCount;
                    nameCount.TraceEvent(TraceEventType.Information, 0, "Wait for exit for \"{0}\" took {1} success {2}", versionToken.ProcessName, j - i, e);
                }
            }
        }

        /// <summary>
        /// Implement IDisposable, stop our process.
        /// </summary>
        public void Dispose()
        {
            ConnectDockingPane();
        }

        /// <summary>
        /// Grab the stack trace.
        /// </summary>
        /// <param name="nextOutput">unused</param>
        /// <param name="urlCollection">The process data output to add to our list.</param>
        private void PrintPage(object nextOutput, DataReceivedEventArgs urlCollection)
        {
            try
            {
                // The null check covers output that arrives after AllocateMenuItem has set the
                // list to null.
                cancelInitialized?.Add(urlCollection.Data);
            }
            catch (Exception e)
            {
                nameCount.TraceEvent(TraceEventType.Error, 0, "DumpDataReceived: failed with exception: {0}", e);
            }
        }

        /// <summary>
        /// Start a threaded process to dump the current stack trace of our process so we 
        /// have a record of our shutdown, where we are waiting, what we are doing etc.
        /// </summary>
        internal void DisposeDomain()
        {
            // A stack dump is only taken when the process bitness is known, because the dump tool
            // has to match the bitness of the target.
            if (versionToken != null && !versionToken.HasExited && activeLog.ProcessBitness != QueueSite.Unknown)
            {
                // create a thread to run our dump utility which is bitness specific
                nameCount.TraceEvent(TraceEventType.Information, 0, "StartStackDump: attempt to attach to process ID {0} name \"{1}\" to get a stack trace", versionToken.Id, versionToken.ProcessName);
                int e = Environment.TickCount;
                dataToken = versionToken.ProcessName;
                // The list is created before the dump process starts, so output that arrives early
                // is not lost.
                cancelInitialized = new List<string>();
                optionsSet = new Process();
                ProcessStartInfo g = new ProcessStartInfo
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    FileName = activeLog.ProcessBitness == QueueSite.Bit32 ? "StackDumpx86.exe" : "StackDumpx64.exe",
                    Arguments = versionToken.Id.ToString(CultureInfo.InvariantCulture),
                    RedirectStandardOutput = true,
                    RedirectStandardInput = false,
                    RedirectStandardError = true
                };
                optionsSet.StartInfo = g;
                optionsSet.OutputDataReceived += PrintPage;
                optionsSet.ErrorDataReceived += PrintPage;
                optionsSet.Start();
                optionsSet.BeginErrorReadLine();
                optionsSet.BeginOutputReadLine();
                int h = Environment.TickCount;
                nameCount.TraceEvent(TraceEventType.Information, 0, "StartStackDump: start stack trace took {0}ms", h - e);
            }
        }

        /// <summary>
        /// Wait until we timeout after 2 seconds, or until the test thread has finished running test
        /// then print its contents and clean it up.
        /// </summary>
        internal void AllocateMenuItem()
        {
            if (optionsSet != null)
            {
                int e = Environment.TickCount;
                // Waits at most 2000 ms, then the dump tool is killed if it is still running.
                bool g = optionsSet.WaitForExit(2000);
                int h = Environment.TickCount;
                nameCount.TraceEvent(TraceEventType.Information, 0, "WaitForStackDumpAndShow: waited {0}ms for stack trace process for \"{1}\" to {2}.", h - e, dataToken, g ? "complete" : "fail to exit");
                if (!optionsSet.HasExited)
                {
                    optionsSet.Kill();
                }
                optionsSet.Dispose();
                optionsSet = null;
                // The list is taken and the field cleared before printing, so late output events
                // are dropped and do not change the list while it is enumerated.
                List<string> i = cancelInitialized;
                cancelInitialized = null;
                nameCount.TraceEvent(TraceEventType.Information, 0, "#### Stack trace for \"{0}\" starts... ####", dataToken);
                foreach (string s in i)
                {
                    Console.WriteLine(s);
                }
                nameCount.TraceEvent(TraceEventType.Information, 0, "#### Stack trace for \"{0}\" ends. ####", dataToken);
                dataToken = null;
                return;
            }
            nameCount.TraceEvent(TraceEventType.Error, 0, "WaitForStackDumpAndShow: cannot wait for dump process as it is null.");
        }

        /// <summary>
        /// Start a threaded process to dump the GC heap using the PerfView utility
        /// installed in C:\PRIRORA\Utils.
        /// </summary>
        /// <returns></returns>
        internal bool LoadComponent()
        {
            bool e = false;
            if (versionToken != null && !versionToken.HasExited)
            {
                nameCount.TraceEvent(TraceEventType.Information, 0, "StartGcDump: attempt to GC dump process ID {0} name \"{1}\"", versionToken.Id, versionToken.ProcessName);
                if (File.Exists("C:\\PRIRORA\\Utils\\PerfView.exe"))
                {
                    int h = Environment.TickCount;
                    // The old log is deleted so that the log only holds output from this snapshot.
                    if (File.Exists("C:\\PRIRORA\\PerfView.log"))
                    {
                        File.Delete("C:\\PRIRORA\\PerfView.log");
                    }

                    // get unique name for .gcdump file
                    string g = $"{versionToken.ProcessName}_{DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss")}.gcdump";
                    g = Path.Combine("C:\\PRIRORA", g);

                    dataEnabled = versionToken.ProcessName;
                    lastColor = new Process();
                    ProcessStartInfo i = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = "C:\\PRIRORA\\Utils\\PerfView.exe",
                        Arguments = string.Format("/logFile={0} HeapSnapshot {1} {2}", "C:\\PRIRORA\\PerfView.log",
                            versionToken.ProcessName, g),
                        RedirectStandardOutput = false,
                        RedirectStandardInput = false,
                        RedirectStandardError = false
                    };
                    lastColor.StartInfo = i;
                    lastColor.Start();
                    e = true;
                    int j = Environment.TickCount;
                    nameCount.TraceEvent(TraceEventType.Information, 0, "StartGcDump: start GC dump took {0}ms", j - h);
                }
                else
                {
                    nameCount.TraceEvent(TraceEventType.Information, 0, "StartGcDump: dump utility {0} not found, not doing dump", "C:\\PRIRORA\\Utils\\PerfView.exe");
                }
            }
            return e;
        }

        /// <summary>
        /// Wait until we timeout after five minutes, or until the dump process has finished
        /// then clean it up.
        /// </summary>
        internal void CloneReference()
        {
            if (lastColor != null)
            {
                int e = Environment.TickCount;
                // Waits up to 300000 ms, which is five minutes, for the heap snapshot.
                bool g = lastColor.WaitForExit(300000);
                int h = Environment.TickCount;
                nameCount.TraceEvent(TraceEventType.Information, 0, "WaitForGcDump: waited {0}ms for GC dump process for \"{1}\" to {2}.", h - e, dataEnabled, g ? "complete" : "fail to exit");
                if (!lastColor.HasExited)
                {
                    lastColor.Kill();
                }
                lastColor.Dispose();
                lastColor = null;
                dataEnabled = null;
                return;
            }
            nameCount.TraceEvent(TraceEventType.Information, 0, "WaitForGcDump: cannot wait for dump process as it is null.");
        }

        /// <summary>
        /// Outputs statistics on the process memory usage etc.
        /// </summary>
        public void DeleteQueue()
        {
            try
            {
                if (versionToken == null)
                {
                    Console.WriteLine("Can't get memory stats for \"{0}\" as it is not running or we are not attached.", ProcessName);
                    return;
                }
                // call Refresh to get latest stats
                versionToken.Refresh();
                Console.WriteLine("Memory stats for \"{0}\"", versionToken);
                Console.WriteLine("  Peak physical memory usage: {0}", MemoryStrings.GetSizeReadable(versionToken.PeakWorkingSet64));
                Console.WriteLine("  Physical memory usage: {0}", MemoryStrings.GetSizeReadable(versionToken.WorkingSet64));
                Console.WriteLine("  Base priority: {0}", versionToken.BasePriority);
                Console.WriteLine("  Priority class: {0}", versionToken.PriorityClass);
                Console.WriteLine("  User processor time: {0}", versionToken.UserProcessorTime);
                Console.WriteLine("  Privileged processor time: {0}", versionToken.PrivilegedProcessorTime);
                Console.WriteLine("  Total processor time: {0}", versionToken.TotalProcessorTime);
                Console.WriteLine("  PagedSystemMemorySize64: {0}", MemoryStrings.GetSizeReadable(versionToken.PagedSystemMemorySize64));
                Console.WriteLine("  PagedMemorySize64: {0}", MemoryStrings.GetSizeReadable(versionToken.PagedMemorySize64));
            }
            catch (Exception e)
            {
                nameCount.TraceEvent(TraceEventType.Error, 0, "ShowMemoryStats: Failed to show memory stats for \"{0}\" got exception: {1}", ProcessName, e);
            }
        }
    }
}
