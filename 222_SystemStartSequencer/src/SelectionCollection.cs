using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Management;
using System.Threading;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    ///<summary>
    ///Spawns a process and redirects its output to the trace output.
    ///</summary>
    public class SelectionCollection : DockingPaneStack, IDisposable
    {
        /// <summary>
        /// An event that gets raised when the process exits or when we detect we have 
        /// lost control of the process.
        /// </summary>
        public event EventHandler lockAvailable;

        /// <summary>
        /// Neither constant is referenced in the code shown.
        /// </summary>
        private const int lastId = 5000;

        private const int lastColor = 5000;

        /// <summary>
        /// Trace Token
        /// </summary>
        private static readonly SeverityTraceSource selectionToken =
            new SeverityTraceSource("RunnableProcess", SourceLevels.Information);

        /// <summary>
        /// Working Directory
        /// </summary>
        public string WorkingDirectory { get; set; }


        /// <summary>
        /// The executable which is used to start the program.
        ///</summary>
        public string FileName { get; private set; }

        /// <summary>
        /// The command line arguments which will be used to start the program.
        /// </summary>
        private string Arguments { get; set; }

        /// <summary>
        /// Contains our description of the executable.
        /// </summary>
        private string ProcessName { get; set; }

        /// <summary>
        /// Fixed value appended to the arguments to indicate that we have restarted this executable
        /// </summary>
        private const string lockID = " -R";

        /// <summary>
        /// Flag to indicate if we have started or attached to a process.
        /// </summary>
        private bool parentLine;

        /// <summary>
        /// Process reference
        /// </summary>
        private Process keywordsEnabled;

        /// <summary>
        /// True if we should redirect the output of the process
        /// </summary>
        private readonly bool timerInitialized;

        /// <summary>
        /// Stack trace dump process reference
        /// </summary>
        private Process namesList;

        /// <summary>
        /// For the Stack trace dump process, contains the name of the process we are asking to dump.
        /// </summary>
        private string windowList;

        /// <summary>
        /// For the Stack trace dump, place to hold the stream lines
        /// </summary>
        private List<string> lockHandle;

        /// <summary>
        /// The uri identity with additional information about the process we are managing.
        /// </summary>
        private readonly ConnectionScope uriInstance;

        /// <summary>
        /// GC dump process reference
        /// </summary>
        private Process addressSet;

        /// <summary>
        /// For the gcdump process, contains the name of the process we are asking to dump.
        /// </summary>
        private string cancelMap;

        /// <summary>
        /// Construct a RunnableProcess object.
        /// </summary>
        /// <param name="fileName">Executable path</param>
        /// <param name="arguments">Desired command line arguments</param>
        /// <param name="redirectOutput">True to redirect output to trace output</param>
        /// <param name="uri">The uri identity.</param>
        public SelectionCollection(string fileName, string arguments, bool redirectOutput, ConnectionScope uri)
        {
            FileName = fileName;
            Arguments = arguments;
            ProcessName = Path.GetFileNameWithoutExtension(fileName);
            timerInitialized = redirectOutput;
            uriInstance = uri;
            parentLine = false;
        }

        /// <summary>
        /// Append command line arguments
        /// </summary>
        /// <param name="arg">Argument(s) to add</param>
        public void BuildDirectory(string arg)
        {
            // A leading space keeps the match to whole appended arguments, in the same " x" form
            // that this method adds. A duplicate is not added again.
            arg = " " + arg;
            if (!(Arguments + " ").Contains(arg + " "))
            {
                Arguments += arg;
            }

            selectionToken.TraceEvent(TraceEventType.Information, 0,
                $"{"SetCommandLineArg"}: Added command line arg{arg} to start up command line arguments, they are now {this.Arguments}");
        }

        /// <summary>
        /// Remove command line arguments
        /// </summary>
        /// <param name="arg">Argument(s) to remove</param>
        public void LoadIcon(string arg)
        {
            arg = " " + arg;
            if (Arguments.Contains(arg))
            {
                // Only whole arguments are removed; a longer argument sharing the prefix is kept.
                Arguments = (Arguments + " ").Replace(arg + " ", " ");
                Arguments = Arguments.Substring(0, Arguments.Length - 1);
            }

            selectionToken.TraceEvent(TraceEventType.Information, 0,
                $"{"RemoveCommandLineArg"}: Removed command line arg{arg} from start up command line arguments, they are now {this.Arguments}");
        }

        /// <summary>
        /// Dump everything we know to the console.
        /// </summary>
        /// <param name="indent">Amount to indent output</param>
        public void SaveIcon(string indent)
        {
            Console.WriteLine($"{indent}Working Directory {WorkingDirectory}");
            Console.WriteLine($"{indent}File Name {FileName}");
            Console.WriteLine($"{indent}Arguments \"{Arguments}\"");
            Console.WriteLine($"{indent}Process Name {ProcessName}");
            Console.WriteLine($"{indent}Redirect Output {timerInitialized}");
            Console.WriteLine($"{indent}Started {parentLine}");
            Console.WriteLine($"{indent}Is Running {AddDeployment}");
            Console.WriteLine($"{indent}Metrics:");

            // Delegate the selection source printing to the source.
            uriInstance.FreeNetwork("  " + indent);
        }

        /// <summary>
        /// Return true if we have an executable process reference, even if it is not running.
        /// </summary>
        public bool AddDeployment
        {
            get
            {
                lock (this)
                {
                    if (keywordsEnabled == null)
                        return false;

                    // A process that was set but not started or attached counts as present.
                    // HasExited is only queried once we own a started process, because asking an
                    // unstarted Process throws.
                    if (!parentLine)
                        return true;

                    return !keywordsEnabled.HasExited;
                }
            }
        }

        /// <summary>
        /// Start the process we are managing.
        /// </summary>
        public void ToggleEmulator()
        {
            ToggleEmulator(false);
        }

        /// <summary>
        /// Restart the process we are managing.
        /// </summary>
        public void FormatDomain()
        {
            ToggleEmulator(true);
        }

        /// <summary>
        /// Start or Restart the process we are managing.
        /// 
        /// If we are restarting then we include a marker argument.
        /// </summary>
        /// <param name="restart">True if we restarting it.</param>
        private void ToggleEmulator(bool restart)
        {
            lock (this)
            {
                bool unstarted = false;
                try
                {
                    // Any previous process is stopped first. RegisterQueue waits up to 5 s, kills
                    // it if needed, disposes it and raises lockAvailable. It re-enters the lock
                    // already held by this thread, which Monitor allows.
                    if (keywordsEnabled != null)
                    {
                        RegisterQueue();
                    }

                    // The restart marker is appended at most once per uri identity, because
                    // Restarted is set in the same step. Later restarts reuse the already marked
                    // Arguments, so " -R" never accumulates. Non-short-circuit & evaluates both
                    // operands, but both are plain bools here so the result is the same as &&.
                    if (!uriInstance.Restarted & restart)
                    {
                        uriInstance.Restarted = true;
                        Arguments += lockID;
                    }

                    keywordsEnabled = new Process();
                    unstarted = true;
                    var startInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = FileName,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Arguments = Arguments,
                        RedirectStandardOutput = timerInitialized,
                        RedirectStandardError = timerInitialized,
                        RedirectStandardInput = false
                    };
                    if (!string.IsNullOrWhiteSpace(WorkingDirectory))
                    {
                        startInfo.WorkingDirectory = WorkingDirectory;
                    }
                    selectionToken.TraceEvent(TraceEventType.Information, 0,
                        "Start: {0} process with name \"{1}\" in working directory \"{2}\"", restart ? "restarting" : "starting",
                        FileName, WorkingDirectory);

                    keywordsEnabled.StartInfo = startInfo;
                    keywordsEnabled.OutputDataReceived += EmailAlert;
                    keywordsEnabled.ErrorDataReceived += SaveStyleSheet;

                    keywordsEnabled.Start();
                    unstarted = false;

                    // Asynchronous reads may only begin after Start and only when the streams were
                    // redirected. Otherwise BeginOutputReadLine and BeginErrorReadLine throw
                    // InvalidOperationException.
                    if (timerInitialized)
                    {
                        keywordsEnabled.BeginErrorReadLine();
                        keywordsEnabled.BeginOutputReadLine();
                    }

                    // This is set before the wait so that AddDeployment reports HasExited from now
                    // on, and so that CloneMenu chooses a restart next time.
                    parentLine = true;
                    const int waitTimeMs = 5000;
                    // Environment.TickCount is a signed int that wraps about every 24.9 days. Near
                    // the wrap, tickStart + waitTimeMs can overflow negative and end the wait at
                    // once.
                    int tickStart = Environment.TickCount;
                    Process[] p;
                    TestAssistant(out p);
                    // This polls every 500 ms for up to 5000 ms until a process with our name and
                    // matching arguments is visible. Because Arguments may already carry " -R",
                    // the match is against the marked arguments. The loop ends early as soon as
                    // one is found, and the wait is only logged; the method never fails when
                    // nothing appears.
                    while (p.Length == 0 && Environment.TickCount < tickStart + waitTimeMs)
                    {
                        Thread.Sleep(500);
                        TestAssistant(out p);
                    }

                    var tickNow = Environment.TickCount;
                    selectionToken.TraceEvent(TraceEventType.Information, 0,
                        "Start: waited {0}ms for \"{1}\" to {2}", tickNow - tickStart, FileName, restart ? "restart" : "start");
                }
                catch (Exception e)
                {
                    selectionToken.TraceEvent(TraceEventType.Error, 0,
                        "Start: cannot {0} \"{1}\" in working directory \"{2}\" because \"{3}\"", restart ? "restart" : "start", FileName,
                        WorkingDirectory, e.Message);
                    if (unstarted)
                    {
                        keywordsEnabled.Dispose();
                        keywordsEnabled = null;
                    }
                }
            }
        }

        /// <summary>
        /// Stop the process, if we have one.
        /// 
        /// Waits for it to exit before killing it.
        /// </summary>
        public void RegisterQueue()
        {
            lock (this)
            {
                if (keywordsEnabled != null)
                {
                    if (!keywordsEnabled.HasExited)
                    {
                        selectionToken.TraceEvent(TraceEventType.Information, 0,
                            "Stop: wait for process ID {0}, name {1} to exit", keywordsEnabled.Id, keywordsEnabled.ProcessName);

                        const int maxTime = 5000;
                        // ToggleSymbol takes the same lock, which is re-entrant on this thread.
                        // After the 5000 ms grace period the process is killed if it is still
                        // running.
                        ToggleSymbol(maxTime);

                        if (!keywordsEnabled.HasExited)
                        {
                            selectionToken.TraceEvent(TraceEventType.Information, 0, "Stop: killing process ID {0}, name {1}",
                                keywordsEnabled.Id, keywordsEnabled.ProcessName);
                            keywordsEnabled.Kill();
                        }
                    }

                    // The reference is disposed and cleared, so a later AddDeployment returns
                    // false and the next start creates a fresh Process.
                    keywordsEnabled.Dispose();
                    keywordsEnabled = null;
                }
            }
            // The stopped event is raised outside the lock and even when there was no process.
            // Dispose and every start therefore notify listeners, and handlers can call back in
            // without holding this lock.
            NavigateGroup();
        }

        /// <summary>
        /// Raise the event that tells listeners the process has stopped.
        /// </summary>
        protected virtual void NavigateGroup()
        {
            lockAvailable?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Attach to a running process.
        /// 
        /// Sets the process and starts raising the events.
        /// </summary>
        /// <param name="p">Process to attach to</param>
        private void CheckPane(Process p)
        {
            selectionToken.TraceEvent(TraceEventType.Information, 0, "Attach: attach to process ID {0} name \"{1}\"", p.Id,
                p.ProcessName);

            lock (this)
            {
                // An existing process with a different ID is stopped before adopting p. If the IDs
                // match, the same process is kept and simply re-marked as started.
                if ((keywordsEnabled != null) && (keywordsEnabled.Id != p.Id))
                {
                    // We must stop our process as now we have something else that we are to manage
                    RegisterQueue();
                }
                else if ((keywordsEnabled != null) && (keywordsEnabled != p))
                {
                    p.Dispose();
                    p = keywordsEnabled;
                }

                    // An attached process has no redirected output and no exit handlers. Its
                    // output is not echoed, and exit is only seen through HasExited.
                    keywordsEnabled = p;
                    parentLine = true;
            }

            // Inform monitor application of the restart
            ReferenceSet.HideRegistry.AddDeployment(uriInstance.Id);
        }

        /// <summary>
        /// Get the command lines of a process using WMI.
        /// </summary>
        /// <param name="procId">The process' ID.</param>
        /// <param name="commandLines">A list for the command line.</param>
        /// <returns>Boolean success.</returns>
        private static bool ProcessAssistant(int procId, out List<string> commandLines)
        {
            var isSuccess = true;
            commandLines = new List<string>();

            try
            {
                // WMI returns the full command line, including the executable path, which Process
                // does not expose. At most one row is expected for a given ProcessId. CommandLine
                // can be null for processes we cannot inspect.
                using (var searcher = new ManagementObjectSearcher($"select CommandLine from Win32_Process where ProcessId='{procId}'"))
                using (var resultCollection = searcher.Get())
                {
                    commandLines.AddRange(
                        resultCollection.OfType<ManagementObject>()
                                        .Select(procQuery => (string)procQuery["CommandLine"]));
                }
            }
            catch (Exception e)
            {
                selectionToken.TraceEvent(TraceEventType.Error, 0,
                    "GetCommandLine: failed with \"{0}\"", e.Message);
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Get the command line arguments of a process, that is the text following the quoted executable path.
        /// </summary>
        /// <param name="procId">The process' ID.</param>
        /// <param name="commandLine">The process' command line arguments.</param>
        /// <param name="gottrace">True to raise the trace level from Verbose to Information.</param>
        /// <returns>Boolean success.</returns>
        private bool EnableConfig(int procId, out string commandLine, bool gottrace = false)
        {
            commandLine = null;

            bool isSuccess;
            try
            {
                var traceLevel = TraceEventType.Verbose;
                if (gottrace)
                {
                    traceLevel = TraceEventType.Information;
                }

                List<string> commandLines;
                isSuccess = ProcessAssistant(procId, out commandLines);

                var cmdLine = commandLines.FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(cmdLine))
                {
                    selectionToken.TraceEvent(traceLevel, 0,
                        "GetCommandLineArguments got \"{0}\"", cmdLine);
                    // Only the text after the first occurrence of .exe" is kept, skipping the
                    // quote and the single space after it. For "C:\a\b.exe" -x -y this gives "-x
                    // -y". If the executable path is not quoted, or .exe" starts the line
                    // (position 0), commandLine stays null even though success is returned.
                    var execPostion = cmdLine.IndexOf(".exe\"", StringComparison.Ordinal);
                    // The +1 assumes exactly one separator character after the closing quote. A
                    // command line that ends right at .exe" gives empty arguments.
                    if (execPostion > 0) commandLine = cmdLine.Substring(Math.Min(execPostion + (".exe\"").Length + 1, cmdLine.Length));
                }
            }
            catch (Exception e)
            {
                selectionToken.TraceEvent(TraceEventType.Error, 0,
                    "GetCommandLineArguments: Failed with {0}", e.Message);
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Get one or more processes with a given name.
        /// 
        /// Filters out processes that have exited and that have the wrong command line arguments
        /// </summary>
        /// <param name="processes">List of processes that match criteria</param>
        /// <param name="gottrace">True to raise the trace level from Verbose to Information.</param>
        /// <returns>Boolean success.</returns>
        public bool TestAssistant(out Process[] processes, bool gottrace = false)
        {
            bool isSuccess = true;
            var processList = new List<Process>();

            try
            {
                var traceLevel = TraceEventType.Verbose;
                if (gottrace)
                {
                    traceLevel = TraceEventType.Information;
                }

                selectionToken.TraceEvent(traceLevel, 0,
                    "GetProcess: for process with name \"{0}\"", ProcessName);
                var allProcesses = Process.GetProcessesByName(ProcessName);

                foreach (var p in allProcesses)
                {
                    if (p.HasExited)
                        continue;

                    string commandLine;
                    isSuccess = EnableConfig(p.Id, out commandLine, gottrace);
                    // One WMI failure stops the scan. Processes already matched are still
                    // returned, but the result is false, and CloneMenu then neither attaches nor
                    // starts.
                    if (!isSuccess)
                        break;

                    selectionToken.TraceEvent(traceLevel, 0,
                        "GetProcess: for process with name \"{0}\" found one with args \"{1}\"", ProcessName,
                        commandLine);

                    // The process' arguments must also match ours
                    if ((string.IsNullOrWhiteSpace(commandLine) && string.IsNullOrWhiteSpace(Arguments)) ||
                        commandLine == Arguments)
                    {
                        selectionToken.TraceEvent(traceLevel, 0,
                            "GetProcess: for process with name \"{0}\" args match with \"{1}\" so add to list.", ProcessName,
                            Arguments);
                        processList.Add(p);
                    }
                    else if ((commandLine != null) && !ProcessUtil.SaveIcon && !ProcessUtil.AddDeployment &&
                             commandLine.Contains("-ssss") && Arguments.Contains("-ssss") &&
                             GenerateClient(commandLine, Arguments))
                    {
                        // Both the running process and our arguments carry the -ssss flag with matching instance
                        // numbers, so adopt the running process' arguments and treat it as ours.
                        selectionToken.TraceEvent(traceLevel, 0,
                            $"GetProcess: for process with name \"{ProcessName}\" " +
                            $"the \"{"-ssss"}\" arg was found " +
                            $"in the monitor command line args and the detected running process args, " +
                            $"so replacing all monitor args with detected running process args and adding process to list.");

                        // Our arguments are replaced by the running process's arguments. Later
                        // starts and restart checks compare against these adopted arguments.
                        Arguments = commandLine;
                        processList.Add(p);
                    }
                    else
                    {
                        selectionToken.TraceEvent(traceLevel, 0,
                            "GetProcess: for process with name \"{0}\" args DON'T match with \"{1}\".", ProcessName,
                            Arguments);
                    }
                }
            }
            catch (Exception e)
            {
                selectionToken.TraceEvent(TraceEventType.Error, 0,
                    "GetProcess: Failed with {0}", e.Message);
                isSuccess = false;
            }

            processes = processList.ToArray();
            return isSuccess;
        }

        /// <summary>
        /// Check the two process command lines to see if they contain the instance numbers. If they do compare their values and return
        /// whether they match.
        /// </summary>
        /// <param name="commandLineA">A process command line argument.</param>
        /// <param name="commandLineB">A process command line argument.</param>
        private bool GenerateClient(string commandLineA, string commandLineB)
        {
            // When neither side has an instance number the lines are treated as matching. When
            // only one side has it, parsing fails for the other and the result is false.
            if (!commandLineA.Contains("-appInstanceNum:") &&
                !commandLineB.Contains("-appInstanceNum:"))
            {
                return true;
            }

            int foundInstanceNumFromArgs;
            int foundInstanceNumFromSSS;

            if (PublishDomain(commandLineA, out foundInstanceNumFromSSS) &&
                PublishDomain(commandLineB, out foundInstanceNumFromArgs))
            {
                if (foundInstanceNumFromSSS == foundInstanceNumFromArgs)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Review the incoming process command line, and return its instance number. If it doesn't 
        /// find the instance number flag it will return false and a negative value.
        /// </summary>
        /// <param name="commandLine">A process command line argument.</param>
        /// <param name="foundInstanceNumber">The instance number found.</param>
        /// <returns>Whether the instance number flag was found and read.</returns>
        private bool PublishDomain(string commandLine, out int foundInstanceNumber)
        {
            if (!commandLine.Contains("-appInstanceNum:"))
            {
                foundInstanceNumber = -1;
                return false;
            }

            int instanceNum;
            // The text after the flag is read up to the next '-', and trailing spaces are trimmed.
            // For "-appInstanceNum:3 -x" this gives "3 " and then 3. A leading space or a negative
            // number makes TryParse fail or stop early.
            var instanceText = commandLine
                .Substring(commandLine.IndexOf("-appInstanceNum:", StringComparison.Ordinal) + "-appInstanceNum:".Length);
            var nextFlag = instanceText.IndexOf("-", StringComparison.Ordinal);
            if (nextFlag >= 0)
                instanceText = instanceText.Substring(0, nextFlag);
            if (!int.TryParse(instanceText.TrimEnd(), out instanceNum))
            {
                selectionToken.TraceEvent(TraceEventType.Error, 0, "TryGetInstanceNum: The instance number flag was detected on " +
                                                                   $"process {ProcessName} but unable to read the number into an int");
                foundInstanceNumber = -1;
                return false;
            }

            foundInstanceNumber = instanceNum;
            return true;
        }

        /// <summary>
        /// See if any existing process is marked as being restarted.
        /// </summary>
        private bool QuotePane()
        {
            selectionToken.TraceEvent(TraceEventType.Information, 0,
                "CheckExistingProcessesForRestartFlag: check existing \"{0}\" processes for \"{1}\" argument", ProcessName,
                lockID);

            var isSuccess = true;
            try
            {
                var allProcesses = Process.GetProcessesByName(ProcessName);
                foreach (var p in allProcesses)
                {
                    if (p.HasExited)
                        continue;


                    string commandLine;
                    // Unlike TestAssistant, a failure here does not stop the loop. Only the result
                    // from the last process examined decides the return value.
                    isSuccess = EnableConfig(p.Id, out commandLine);

                    // A process counts as restarted only if its arguments end with " -R" and the
                    // rest equals our Arguments exactly. For example, "-a -R" matches our "-a".
                    if (!string.IsNullOrWhiteSpace(commandLine) && commandLine.Length >= lockID.Length)
                    {
                        var sub = commandLine.Substring(commandLine.Length - lockID.Length);
                        if (sub == lockID)
                        {
                            selectionToken.TraceEvent(TraceEventType.Information, 0,
                                "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" containing \"{2}\"",
                                ProcessName, commandLine, sub);

                            if (commandLine.Substring(0, commandLine.Length - lockID.Length) == Arguments)
                            {
                                selectionToken.TraceEvent(TraceEventType.Information, 0,
                                                          "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" " +
                                                          "which matches our Arguments. Marking as restarted.",
                                                          ProcessName, commandLine);

                                uriInstance.Restarted = true;
                                // If several matching processes are found, " -R" could be appended
                                // more than once. Restarted is already true after the first match.
                                Arguments += lockID;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                selectionToken.TraceEvent(TraceEventType.Error, 0,
                    "CheckExistingProcessesForRestartFlag: Failed with {0}", e.Message);
                isSuccess = false;
            }

            return isSuccess;
        }

        /// <summary>
        /// Attach to our process, if it is running, or launch it.
        /// </summary>
        public void CloneMenu()
        {
            var isSuccess = true;

            // Check for existing process which has been restarted, so that the current instance
            // is treated as restarted too
            if (!uriInstance.Restarted)
            {
                isSuccess = QuotePane();
            }

            if (!isSuccess)
            {
                selectionToken.TraceEvent(TraceEventType.Error, 0, "AttachOrStart: Failed to check existing process for restart flag.");
                return;
            }

            Process [] p;
            isSuccess = TestAssistant(out p, true);
            if (!isSuccess)
            {
                selectionToken.TraceEvent(TraceEventType.Error, 0, "AttachOrStart: Failed to get processes");
                return;
            }

            if (p.Length != 0)
            {
                // Attach to process
                selectionToken.TraceEvent(TraceEventType.Information, 0,
                    "AttachOrStart: Found existing process for {0}", uriInstance.Id);
                // Only the first matching process is adopted, even when several match.
                CheckPane(p[0]);
                return;
            }

            // Need to start the process
            if (parentLine)
            {
                // restart process
                FormatDomain();
            }
            else
            {
                // fresh new start
                ToggleEmulator();
            }
        }

        /// <summary>
        /// Event handler which is triggered when that process has output and is redirecting
        /// its output.  We just echo it to the console.
        /// </summary>
        /// <param name="sendingProcess"></param>
        /// <param name="outLine"></param>
        private void EmailAlert(object sendingProcess, DataReceivedEventArgs outLine)
        {
            // Data is null once the stream closes, which writes an empty line.
            Console.WriteLine(outLine.Data);
        }

        /// <summary>
        /// Event handler which is triggered when that process has error and is redirecting
        /// its output.  We just echo it to the console.
        /// </summary>
        /// <param name="sendingProcess"></param>
        /// <param name="outLine"></param>
        private void SaveStyleSheet(object sendingProcess, DataReceivedEventArgs outLine)
        {
            Console.WriteLine(outLine.Data);
        }

        /// <summary>
        /// Wait for our process to exit.
        /// </summary>
        /// <param name="waitTimeMs">Time to wait in milliseconds, such as 500.</param>
        private void ToggleSymbol(int waitTimeMs)
        {
            var isExited = true;
            lock (this)
            {
                if (keywordsEnabled != null)
                {
                    int tickNow = Environment.TickCount;
                    if (!keywordsEnabled.HasExited)
                    {
                        isExited = keywordsEnabled.WaitForExit(waitTimeMs);
                    }
                    var tickThen = Environment.TickCount;
                    selectionToken.TraceEvent(TraceEventType.Information, 0,
                        "Wait for exit for \"{0}\" took {1} success {2}", keywordsEnabled.ProcessName, tickThen - tickNow, isExited);
                }
            }
        }

        /// <summary>
        /// Implement IDisposable interface.
        /// </summary>
        public void Dispose()
        {
            RegisterQueue();
        }

        /// <summary>
        /// Handles data from the output of the dump generating process.
        /// </summary>
        /// <param name="sendingProcess">Process sending the data</param>
        /// <param name="outLine">Collected output stream</param>
        private void ClearPackage(object sendingProcess, DataReceivedEventArgs outLine)
        {
            try
            {
                // lockHandle is cleared when the dump is shown. Lines that arrive afterwards are
                // dropped instead of throwing.
                var lines = lockHandle;
                if (lines != null)
                {
                    lock (lines)
                    {
                        lines.Add(outLine.Data);
                    }
                }
            }
            catch (Exception e)
            {
                selectionToken.TraceEvent(TraceEventType.Error, 0, "DumpDataReceived: failed with exception: {0}", e);
            }
        }

        /// <summary>
        /// Start the process that causes the stack trace to show.
        /// </summary>
        internal void ChangeDomain()
        {
            // A stack dump is only attempted for a live process of known bitness. The helper must
            // match the target, x86 or x64, and is passed the process ID.
            if ((keywordsEnabled != null) && !keywordsEnabled.HasExited && uriInstance.ProcessBitness != FileSettings.NotSet)
            {
                selectionToken.TraceEvent(TraceEventType.Information, 0,
                    "StartStackDump: attempt to attach to process ID {0} name \"{1}\" to get a stack trace", keywordsEnabled.Id,
                    keywordsEnabled.ProcessName);
                var tickStart = Environment.TickCount;
                windowList = keywordsEnabled.ProcessName;
                // The buffer is created before the async reads start, so that the first lines are
                // captured.
                lockHandle = new List<string>();
                namesList = new Process();
                var startInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = (uriInstance.ProcessBitness == FileSettings.X86) ? "StackDumpx86.exe" : "StackDumpx64.exe",
                        Arguments = keywordsEnabled.Id.ToString(CultureInfo.InvariantCulture),
                        RedirectStandardOutput = true,
                        RedirectStandardInput = false,
                        RedirectStandardError = true
                    };

                namesList.StartInfo = startInfo;
                namesList.OutputDataReceived += ClearPackage;
                namesList.ErrorDataReceived += ClearPackage;
                namesList.Start();
                namesList.BeginErrorReadLine();
                namesList.BeginOutputReadLine();
                var tickNow = Environment.TickCount;
                selectionToken.TraceEvent(TraceEventType.Information, 0, "StartStackDump: start stack trace took {0}ms",
                    tickNow - tickStart);
            }
        }

        /// <summary>
        /// Wait for the process that causes the stack trace to show to finish.
        /// </summary>
        internal void InsertRegistry()
        {
            if (namesList != null)
            {
                const int waitTimeMs = 2000;
                var tickStart = Environment.TickCount;
                bool isExited = namesList.WaitForExit(waitTimeMs);
                var tickNow = Environment.TickCount;
                selectionToken.TraceEvent(TraceEventType.Information, 0,
                    "WaitForStackDumpAndShow: waited {0}ms for stack trace process for \"{1}\" to {2}.", tickNow - tickStart,
                    windowList, isExited ? "complete" : "fail to exit");

                // After 2000 ms the helper is killed. Any output gathered so far is still printed.
                if (!namesList.HasExited)
                    namesList.Kill();

                namesList.Dispose();
                namesList = null;
                var res = lockHandle;
                lockHandle = null;
                selectionToken.TraceEvent(TraceEventType.Information, 0,
                    "#### Stack trace for \"{0}\" starts... ####", windowList);
                // res is null if ChangeDomain did not run after a previous show. namesList is
                // non-null only after ChangeDomain, so it is set in practice.
                lock (res)
                {
                    foreach (var l in res)
                    {
                        Console.WriteLine(l);
                    }
                }
                selectionToken.TraceEvent(TraceEventType.Information, 0,
                    "#### Stack trace for \"{0}\" ends. ####", windowList);

                windowList = null;
            }
            else
            {
                selectionToken.TraceEvent(TraceEventType.Error, 0,
                    "WaitForStackDumpAndShow: cannot wait for dump process as it is null.");
            }
        }

        /// <summary>
        /// Start the process that takes a GC heap snapshot.
        /// </summary>
        internal bool FindSymbol()
        {
            var isSuccess = false;
            if ((keywordsEnabled != null) && !keywordsEnabled.HasExited)
            {
                selectionToken.TraceEvent(TraceEventType.Information, 0,
                    "StartGcDump: attempt to GC dump process ID {0} name \"{1}\"", keywordsEnabled.Id,
                    keywordsEnabled.ProcessName);
                if (File.Exists(@"C:\PRIRORA\Utils\PerfView.exe"))
                {
                    var tickStart = Environment.TickCount;
                    // The previous log is removed so that the log belongs only to this snapshot.
                    if (File.Exists(@"C:\PRIRORA\PerfView.log"))
                    {
                        File.Delete(@"C:\PRIRORA\PerfView.log");
                    }
                    // The timestamp to the second keeps the names of successive snapshots
                    // distinct, for example name_2020_01_31_13_05_09.gcdump under the fixed
                    // folder.
                    var filename = $"{keywordsEnabled.ProcessName}_{DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss")}.gcdump";
                    filename = Path.Combine(@"C:\PRIRORA", filename);
                    cancelMap = keywordsEnabled.ProcessName;
                    addressSet = new Process();
                    var startInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = @"C:\PRIRORA\Utils\PerfView.exe",
                        Arguments = $"/logFile={@"C:\PRIRORA\PerfView.log"} HeapSnapshot {keywordsEnabled.ProcessName} {filename}",
                        RedirectStandardOutput = false,
                        RedirectStandardInput = false,
                        RedirectStandardError = false
                    };
                    addressSet.StartInfo = startInfo;
                    addressSet.Start();
                    isSuccess = true;

                    var tickNow = Environment.TickCount;
                    selectionToken.TraceEvent(TraceEventType.Information, 0, "StartGcDump: start GC dump took {0}ms",
                        tickNow - tickStart);
                }
                else
                {
                    selectionToken.TraceEvent(TraceEventType.Information, 0,
                        "StartGcDump: dump utility {0} not found, not doing dump", "C:\\PRIRORA\\Utils\\PerfView.exe");
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Wait for the process that causes the GC dump to finish.
        /// </summary>
        internal void ExitStream()
        {
            if (addressSet != null)
            {
                // The wait is up to five minutes, because a heap snapshot of a large process can
                // take long. After that the helper is killed.
                const int waitTimeMs = 300000;

                var tickStart = Environment.TickCount;
                bool isExited = addressSet.WaitForExit(waitTimeMs);
                var tickNow = Environment.TickCount;

                selectionToken.TraceEvent(TraceEventType.Information, 0,
                    "WaitForGcDump: waited {0}ms for GC dump process for \"{1}\" to {2}.", tickNow - tickStart, cancelMap,
                    isExited ? "complete" : "fail to exit");

                if (!addressSet.HasExited)
                    addressSet.Kill();

                addressSet.Dispose();
                addressSet = null;
                cancelMap = null;
            }
            else
            {
                selectionToken.TraceEvent(TraceEventType.Information, 0,
                    "WaitForGcDump: cannot wait for dump process as it is null.");
            }
        }

        /// <summary>
        /// Dump the memory stats for our process
        /// </summary>
        public void RegisterDialog()
        {
            try
            {
                if (keywordsEnabled == null)
                {
                    Console.WriteLine("Can\'t get memory stats for \"{0}\" as it is not running or we are not attached.", ProcessName);
                    return;
                }

                // Refresh discards the cached values, so that the figures below are current. It
                // throws if the process is gone, which the catch reports.
                keywordsEnabled.Refresh();
                Console.WriteLine("Memory stats for \"{0}\"", keywordsEnabled);
                Console.WriteLine("  Peak physical memory usage: {0}", StubStream.UnregisterMemory(keywordsEnabled.PeakWorkingSet64));
                Console.WriteLine("  Physical memory usage: {0}", StubStream.UnregisterMemory(keywordsEnabled.WorkingSet64));
                Console.WriteLine("  Base priority: {0}", keywordsEnabled.BasePriority);
                Console.WriteLine("  Priority class: {0}", keywordsEnabled.PriorityClass);
                Console.WriteLine("  User processor time: {0}", keywordsEnabled.UserProcessorTime);
                Console.WriteLine("  Privileged processor time: {0}", keywordsEnabled.PrivilegedProcessorTime);
                Console.WriteLine("  Total processor time: {0}", keywordsEnabled.TotalProcessorTime);
                Console.WriteLine("  PagedSystemMemorySize64: {0}", StubStream.UnregisterMemory(keywordsEnabled.PagedSystemMemorySize64));
                Console.WriteLine("  PagedMemorySize64: {0}", StubStream.UnregisterMemory(keywordsEnabled.PagedMemorySize64));
            }
            catch (Exception e)
            {
                selectionToken.TraceEvent(TraceEventType.Error, 0,
                    "ShowMemoryStats: Failed to show memory stats for \"{0}\" got exception: {1}", ProcessName, e);
            }
        }
    }
}
