/*
 * Manages one external child program: it builds the command line, finds a running copy by
 * executable name and exact argument match, then either attaches to that copy or starts a new one,
 * and stops the child by waiting and then killing it. AllocateTemplate is the usual entry point.
 * It first checks running copies for the restart flag so that Arguments already carries it, then
 * calls NavigateEmulator, then calls either Attach or Start. The live Process, the started flag
 * and Arguments are shared state, guarded by lock(this) in the start, stop, attach and wait paths.
 * Stack, full memory and GC heap dumps each run a separate tool through a start method and a
 * matching wait method, which waits, kills the tool if it is still running, and disposes it.
 * Stopping raises idEnabled through FindNetwork whether or not a child was running.
 */
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;


namespace SystemStartSequencer
{
    public class ControlInfo : DialogContext, IDisposable
    {
        /// <summary>
        /// Upper bound on the polling in Start that waits for the new child to appear in
        /// NavigateEmulator's results; 5 * 1000 ms is 5 s.
        /// </summary>
        private const int StartWaitTimeoutMs = 5 * 1000;
        /// <summary>
        /// Passed to WaitForExit by DisconnectFunction, so the child gets 5 s to exit by itself
        /// before it is killed.
        /// </summary>
        private const int StopWaitTimeoutMs = 5 * 1000;
        /// <summary>
        /// Starts with a space so it can be appended to Arguments directly as a separate argument;
        /// CheckExistingProcessesForRestartFlag also compares running command lines against it as a
        /// suffix.
        /// </summary>
        private const string RestartArg = " -R";

        /// <summary>
        /// Set after the first successful start or attach and not reset anywhere in this class, so
        /// AllocateTemplate uses it to choose a restart over a first start.
        /// </summary>
        private bool started;
        /// <summary>
        /// The managed child, either one this class started or one found running and attached; null
        /// when there is none.
        /// </summary>
        private Process process;
        /// <summary>
        /// Stack dump tool state: InsertForm fills these fields and TestOptions clears them;
        /// stackDumpLines is appended from output event threads and locked on each access.
        /// </summary>
        private Process stackDumpProcess;
        private string stackDumpProcessName;
        private List<string> stackDumpLines;
        /// <summary>
        /// Set by DisconnectPage and cleared by UncheckStream.
        /// </summary>
        private Process memoryDumpProcess;
        private string memoryDumpProcessName;
        /// <summary>
        /// Set by InsertPath and cleared by AttachConfig.
        /// </summary>
        private Process gcDumpProcess;
        private string gcDumpProcessName;

        /// <summary>
        /// When true, the child's stdout and stderr are redirected and echoed to this console;
        /// Attach sets up no redirection, so an attached copy's output is never captured.
        /// </summary>
        private readonly bool redirectOutput;
        private readonly IconCollection metrics;

        private string workingDirectory;
        private string fileName;
        private string arguments;
        /// <summary>
        /// The executable name without its extension, as passed to Process.GetProcessesByName to
        /// find running copies.
        /// </summary>
        private string processName;

        /// <summary>
        /// Static, so all instances write to the same trace source.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("RunnableProcess", SourceLevels.Information);

        /// <summary>
        /// Raised through FindNetwork at the end of each DisconnectFunction call.
        /// </summary>
        public event EventHandler idEnabled;

        public string WorkingDirectory
        {
            get { return workingDirectory; }
            set { workingDirectory = value; }
        }

        public string FileName
        {
            get { return fileName; }
            private set { fileName = value; }
        }

        private string Arguments
        {
            get { return arguments; }
            set { arguments = value; }
        }

        private string ProcessName
        {
            get { return processName; }
            set { processName = value; }
        }

        /// <summary>
        /// False with no Process. True while started is still false, which can only happen during
        /// the first Start, because the Process field is assigned before Process.Start. Otherwise
        /// the result is whether the child has not exited; DisconnectFunction clears the field, so
        /// a stopped child reads false.
        /// </summary>
        public bool SelectServer
        {
            get
            {
                lock (this)
                {
                    if (process == null)
                        return false;
                    if (!started)
                        return true;
                    return !process.HasExited;
                }
            }
        }

        /// <summary>
        /// Arguments starts as commandLineArgs exactly as given; NavigateEmulator compares it by
        /// exact equality with text parsed from running command lines, so its spacing matters.
        /// </summary>
        public ControlInfo(string path, string commandLineArgs, bool redirect, IconCollection processMetrics)
        {
            FileName = path;
            Arguments = commandLineArgs;
            ProcessName = Path.GetFileNameWithoutExtension(path);

            redirectOutput = redirect;
            metrics = processMetrics;

            started = false;
        }

        /// <summary>
        /// The log line is written whether or not the argument was appended. Example: with
        /// Arguments " -a" and arg "-a", " -a " already contains " -a ", so nothing is appended.
        /// </summary>
        public void PublishActivity(string arg)
        {
            // A leading space is prepended so that whole arguments are matched and removed.
            // A trailing space is added to both sides so only a whole argument counts as present.
            arg = " " + arg;
            if (!(Arguments + " ").Contains(arg + " "))
            {
                Arguments = Arguments + arg;
            }
            Log.TraceEvent(TraceEventType.Information, 0,
                "SetCommandLineArg: Added command line arg" + arg + " to start up command line arguments, they are now " +
                Arguments);
        }

        /// <summary>
        /// Example: Arguments " -a -ab" with arg "-a" is padded to " -a -ab ", Replace turns " -a "
        /// into " " giving " -ab ", and the Substring leaves " -ab".
        /// </summary>
        public void ExitControl(string arg)
        {
            arg = " " + arg;
            if (Arguments.Contains(arg))
            {
                // Only whole arguments are removed; a longer argument sharing the prefix is kept.
                Arguments = (Arguments + " ").Replace(arg + " ", " ");
                // Drops the trailing space that was padded on before Replace.
                Arguments = Arguments.Substring(0, Arguments.Length - 1);
            }
            Log.TraceEvent(TraceEventType.Information, 0,
                "RemoveCommandLineArg: Removed command line arg" + arg +
                " from start up command line arguments, they are now " + Arguments);
        }

        /// <summary>
        /// Writes the current settings and state to the console with each line prefixed by indent,
        /// then passes the metrics object an indent two spaces deeper.
        /// </summary>
        public void RebuildTextFile(string indent)
        {
            Console.WriteLine("{0}Working Directory {1}", indent, WorkingDirectory);
            Console.WriteLine("{0}File Name {1}", indent, FileName);
            Console.WriteLine("{0}Arguments \"{1}\"", indent, Arguments);
            Console.WriteLine("{0}Process Name {1}", indent, ProcessName);
            Console.WriteLine("{0}Redirect Output {1}", indent, redirectOutput);
            Console.WriteLine("{0}Started {1}", indent, started);
            Console.WriteLine("{0}Is Running {1}", indent, SelectServer);
            Console.WriteLine("{0}Metrics:", indent);
            metrics.FreeStream("  " + indent);
        }

        /// <summary>
        /// First start: Start(false) never appends RestartArg.
        /// </summary>
        public void PrintCommand()
        {
            Start(false);
        }

        /// <summary>
        /// Restart: Start(true) appends RestartArg the first time it runs while metrics.Restarted
        /// is false.
        /// </summary>
        public void FreeClient()
        {
            Start(true);
        }

        /// <summary>
        /// Runs under lock(this) so start, stop and attach cannot interleave. Any existing child is
        /// stopped first, which raises idEnabled. pendingStart marks the window between creating
        /// the Process and starting it; a failure inside that window makes the catch block dispose
        /// and clear the unstarted object. Errors are logged and not rethrown.
        /// </summary>
        private void Start(bool restart)
        {
            lock (this)
            {
                bool pendingStart = false;
                try
                {
                    if (process != null)
                    {
                        DisconnectFunction();
                    }

                    // Only do this for file services, it makes the 
                    // file services auto restart after being killed by a crash
                    if (!metrics.Restarted && restart)
                    {
                        // Restarted is set here so later restarts do not append RestartArg again;
                        // from then on Arguments keeps the flag, and exact argument matching can
                        // still find the copies started this way.
                        metrics.Restarted = true;
                        Arguments = Arguments + RestartArg;
                    }

                    process = new Process();
                    pendingStart = true;
                    ProcessStartInfo startInfo = new ProcessStartInfo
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

                    // A blank WorkingDirectory leaves the ProcessStartInfo default in place.
                    if (!string.IsNullOrWhiteSpace(WorkingDirectory))
                    {
                        startInfo.WorkingDirectory = WorkingDirectory;
                    }

                    Log.TraceEvent(TraceEventType.Information, 0, "Start: {0} process with name \"{1}\" in working directory \"{2}\"",
                        restart ? "restarting" : "starting", FileName, WorkingDirectory);

                    process.StartInfo = startInfo;
                    // Handlers are attached even without redirection, but lines only arrive after
                    // BeginErrorReadLine and BeginOutputReadLine, which are called only when
                    // redirectOutput is true.
                    process.OutputDataReceived += OnOutputDataReceived;
                    process.ErrorDataReceived += OnErrorDataReceived;
                    process.Start();
                    pendingStart = false;

                    if (redirectOutput)
                    {
                        process.BeginErrorReadLine();
                        process.BeginOutputReadLine();
                    }

                    started = true;

                    // Wait for the process to start
                    int startTicks = Environment.TickCount;
                    // Polls every 500 ms, for up to StartWaitTimeoutMs, until NavigateEmulator
                    // finds a running copy with matching arguments. A copy that never matches ends
                    // the wait after about 5 s and only logs. NavigateEmulator can also rewrite
                    // Arguments here in its "-ssss" case.
                    Process[] processes;
                    NavigateEmulator(out processes);
                    while (processes.Length == 0 &&
                           Environment.TickCount < startTicks + ControlInfo.StartWaitTimeoutMs)
                    {
                        System.Threading.Thread.Sleep(500);
                        NavigateEmulator(out processes);
                    }

                    // The logged time covers only the wait loop, because startTicks is taken after
                    // Process.Start.
                    int endTicks = Environment.TickCount;
                    Log.TraceEvent(TraceEventType.Information, 0, "Start: waited {0}ms for \"{1}\" to {2}",
                        endTicks - startTicks, FileName, restart ? "restart" : "start");
                }
                catch (Exception error)
                {
                    Log.TraceEvent(TraceEventType.Error, 0,
                        "Start: cannot {0} \"{1}\" in working directory \"{2}\" because \"{3}\"",
                        restart ? "restart" : "start", FileName, WorkingDirectory, error.Message);
                    // Only a Process that was created but never started is dropped; if the failure
                    // comes after Process.Start, the running child stays in the field.
                    if (pendingStart && process != null)
                    {
                        process.Dispose();
                        process = null;
                    }
                }
            }
        }

        /// <summary>
        /// Stops the child under lock(this): waits up to StopWaitTimeoutMs for it to exit by
        /// itself, kills it if it is still running, then disposes it and clears the field.
        /// FindNetwork runs after this method's lock is released, although callers such as Start
        /// and Attach still hold the same reentrant lock at that point. With no child, only
        /// FindNetwork runs.
        /// </summary>
        public void DisconnectFunction()
        {
            lock (this)
            {
                // We really have no idea what state the 
                // process is in so to stop it we need to do the 
                // sequence from https://social.msdn.microsoft.com/Forums/vstudio/en-US/aab3058d-e403-4cc5-81eb-5870d95a4beb/process-doesnt-exit-on-kill
                if (process != null)
                {
                    // First wait to see if it as exited on its own
                    if (!process.HasExited)
                    {
                        Log.TraceEvent(TraceEventType.Information, 0,
                            "Stop: wait for process ID {0}, name {1} to exit",
                            process.Id, process.ProcessName);
                        // WaitForExit takes the same lock again, which a Monitor allows on the
                        // thread that already holds it.
                        WaitForExit(StopWaitTimeoutMs);

                        // Otherwise kill it
                        if (!process.HasExited)
                        {
                            Log.TraceEvent(TraceEventType.Information, 0,
                                "Stop: killing process ID {0}, name {1}",
                                process.Id, process.ProcessName);
                            process.Kill();
                        }
                    }

                    // then dispose of it.
                    process.Dispose();
                    // From here SelectServer reads false, and Start or Attach can install a new
                    // Process.
                    process = null;
                }
            }
            FindNetwork();
        }

        /// <summary>
        /// Virtual so a subclass can react to a stop; the default raises idEnabled, and the
        /// null-conditional call skips it when there are no subscribers.
        /// </summary>
        protected virtual void FindNetwork()
        {
            idEnabled?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Adopts a running copy found by NavigateEmulator. A current child with a different ID is
        /// stopped first. A current child with the same ID but a different Process object is kept,
        /// and the new object is disposed, so only one Process object remains for that ID. The
        /// closing call with metrics.Id runs outside the lock.
        /// </summary>
        private void Attach(Process existing)
        {
            Log.TraceEvent(TraceEventType.Information, 0,
                "Attach: attach to process ID {0} name \"{1}\"", existing.Id, existing.ProcessName);
            lock (this)
            {
                if (process != null && (process.Id != existing.Id))
                {
                    DisconnectFunction();
                }
                else if (process != null && process != existing)
                {
                    existing.Dispose();
                    existing = process;
                }
                process = existing;
                started = true;
            }
            EditorResolver.UnregisterFunction.PrintCommand(metrics.Id);
        }

        /// <summary>
        /// Queries the WMI Win32_Process class for the CommandLine of one process ID and returns
        /// each value the query yields. Failures are logged and reported as false with an empty
        /// list, never thrown. Values are cast directly from the property, so an entry may be null;
        /// callers treat null or blank as no arguments.
        /// </summary>
        private static bool GetCommandLine(int processId, out List<string> commandLines)
        {
            bool success = true;
            commandLines = new List<string>();

            // This is based on https://stackoverflow.com/a/24022818/1373823
            // and https://msdn.microsoft.com/en-us/library/windows/desktop/aa394372(v=vs.85).aspx#properties
            try
            {
                // Create the query
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                    string.Format("select CommandLine from Win32_Process where ProcessId='{0}'", processId)))
                {
                    // Get the result(s)
                    using (ManagementObjectCollection results = searcher.Get())
                    {
                        // The queried processes are returned in an IEnumerable
                        commandLines.AddRange(results.OfType<ManagementObject>().Select(result => (string)result["CommandLine"]));
                    }
                }
            }
            catch (Exception error)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "GetCommandLine: failed with \"{0}\"", error.Message);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Splits the arguments off the command line by finding the first .exe followed by a quote,
        /// then skipping that text plus one more character, the space before the arguments.
        /// Example: for "C:\app\x.exe" -a -b with the path in quotes, the result is -a -b. A line
        /// that ends at the quoted path yields an empty string, because Math.Min clamps the start
        /// index. Without a quoted .exe path, args stays null. The return value is the WMI result,
        /// or false on an exception.
        /// </summary>
        private bool GetCommandLineArguments(int processId, out string args, bool logAtInformation = false)
        {
            args = null;
            bool success;
            try
            {
                TraceEventType level = TraceEventType.Verbose;
                if (logAtInformation)
                {
                    level = TraceEventType.Information;
                }
                List<string> commandLines;
                success = GetCommandLine(processId, out commandLines);
                string commandLine = commandLines.FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(commandLine))
                {
                    Log.TraceEvent(level, 0, "GetCommandLineArguments got \"{0}\"", commandLine);

                    // The search is ordinal and so case-sensitive: a path ending in .EXE before
                    // the quote is not found, and args stays null.
                    int exeEnd = commandLine.IndexOf(".exe\"", StringComparison.Ordinal);
                    if (exeEnd > 0)
                    {
                        args = commandLine.Substring(Math.Min(exeEnd + ".exe\"".Length + 1, commandLine.Length));
                    }
                }
            }
            catch (Exception error)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "GetCommandLineArguments: Failed with {0}", error.Message);
                success = false;
            }

            return success;
        }

        // If the logAtInformation parameter is true, then log everything at information level
        // Otherwise log diagnostics at verbose level
        public bool NavigateEmulator(out Process[] processes, bool logAtInformation = false)
        {
            bool success = true;
            List<Process> found = new List<Process>();
            try
            {
                TraceEventType level = TraceEventType.Verbose;
                if (logAtInformation)
                {
                    level = TraceEventType.Information;
                }

                Log.TraceEvent(level, 0, "GetProcess: for process with name \"{0}\"", ProcessName);
                foreach (Process candidate in Process.GetProcessesByName(ProcessName))
                {
                    if (candidate.HasExited)
                    {
                        continue;
                    }

                    // On Windows, we have to use WMI to get the process arguments
                    // see http://msdn.microsoft.com/en-us/library/system.diagnostics.process.startinfo.aspx
                    string args;
                    success = GetCommandLineArguments(candidate.Id, out args, logAtInformation);
                    if (!success)
                    {
                        break;
                    }

                    Log.TraceEvent(level, 0, "GetProcess: for process with name \"{0}\" found one with args \"{1}\"",
                        ProcessName, args);


                    // Blank on both sides counts as a match, so a null args from an unparsable
                    // command line matches an empty Arguments; otherwise the two strings must be
                    // exactly equal, spacing included.
                    if ((string.IsNullOrWhiteSpace(args) && string.IsNullOrWhiteSpace(Arguments)) || (args == Arguments))
                    {
                        Log.TraceEvent(level, 0,
                            "GetProcess: for process with name \"{0}\" args match with \"{1}\" so add to list.", ProcessName,
                            Arguments);
                        found.Add(candidate);
                    }
                    else if (args != null && !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole && args.Contains("-ssss") &&
                             Arguments.Contains("-ssss") && InstanceNumsMatch(args, Arguments))
                    {
                        // This looser match applies only when the code is not on a console and is
                        // not pretending to be, both strings contain "-ssss", and
                        // InstanceNumsMatch agrees. Arguments is then overwritten with the running
                        // copy's arguments, so later exact matches and restarts use them.
                        Log.TraceEvent(level, 0, "GetProcess: for process with name \"" + ProcessName +
                                                     "\" the \"-ssss\" arg was found in the monitor command line args and the detected running process args, so replacing all monitor args with detected running process args and adding process to list.");
                        Arguments = args;
                        found.Add(candidate);
                    }
                    else
                    {
                        Log.TraceEvent(level, 0,
                            "GetProcess: for process with name \"{0}\" args DON'T match with \"{1}\".",
                            ProcessName, Arguments);
                    }
                }
            }
            catch (Exception error)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "GetProcess: Failed with {0}", error.Message);
                success = false;
            }
            processes = found.ToArray();
            return success;
        }

        /// <summary>
        /// Returns true when neither string has the instance flag, or when both have it and their
        /// numbers parse and are equal. A flag on one side only, or a number that fails to parse,
        /// gives false. Example: "-ssss -appInstanceNum:2" against "-ssss -appInstanceNum: 2 -v"
        /// reads 2 and 2, so the result is true.
        /// </summary>
        private bool InstanceNumsMatch(string runningArgs, string monitorArgs)
        {
            if (!runningArgs.Contains("-appInstanceNum:") && !monitorArgs.Contains("-appInstanceNum:"))
            {
                return true; // Both have no instance numbers - we have done as much as we can.
            }
            int runningNum;
            int monitorNum;
            if (TryGetInstanceNum(runningArgs, out runningNum) && TryGetInstanceNum(monitorArgs, out monitorNum) && runningNum == monitorNum)
            {
                return true; // Both instance numbers match - we have done as much as we can.
            }
            else
            {
                return false; // Instance numbers don't match or were malformatted.
            }
        }

        /// <summary>
        /// Reads the number after the first "-appInstanceNum:", up to the next '-' or the end, then
        /// trims it. Example: "-appInstanceNum:3 -v" leaves "3 -v", which is cut at the '-' to "3 "
        /// and parses as 3. A value that starts with '-' is cut to an empty string and fails, as
        /// does any non-integer text; on failure instanceNum is -1.
        /// </summary>
        private bool TryGetInstanceNum(string args, out int instanceNum)
        {
            if (!args.Contains("-appInstanceNum:"))
            {
                instanceNum = -1;
                return false;
            }
            string rest = args.Substring(args.IndexOf("-appInstanceNum:", StringComparison.Ordinal) +
                                                 "-appInstanceNum:".Length);
            int nextArg = rest.IndexOf("-", StringComparison.Ordinal);
            string numberText = nextArg >= 0 ? rest.Substring(0, nextArg) : rest;
            int parsed;
            if (!int.TryParse(numberText.Trim(), out parsed))
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "TryGetInstanceNum: The instance number flag was detected on process " + ProcessName +
                    " but unable to read the number into an int");
                instanceNum = -1;
                return false;
            }

            instanceNum = parsed;
            return true;
        }

        /// <summary>
        /// Looks for a running copy whose arguments end in RestartArg and, with that suffix
        /// removed, equal Arguments. On a hit it sets metrics.Restarted and appends RestartArg, so
        /// the next exact match in NavigateEmulator can find that copy. The returned flag is the
        /// result of the last candidate's query, or false after an exception.
        /// </summary>
        private bool CheckExistingProcessesForRestartFlag()
        {
            Log.TraceEvent(TraceEventType.Information, 0,
                "CheckExistingProcessesForRestartFlag: check existing \"{0}\" processes for \"{1}\" argument",
                ProcessName, RestartArg);
            bool success = true;
            try
            {
                foreach (Process candidate in Process.GetProcessesByName(ProcessName))
                {
                    if (candidate.HasExited)
                    {
                        continue;
                    }


                    // On Windows, we have to use WMI to get the process arguments
                    // see http://msdn.microsoft.com/en-us/library/system.diagnostics.process.startinfo.aspx
                    string args;
                    success = GetCommandLineArguments(candidate.Id, out args);

                    // The length check keeps the Substring start from going negative. Example:
                    // args "-x -R" has the suffix " -R" and the prefix "-x", and that prefix must
                    // equal Arguments.
                    if (!string.IsNullOrWhiteSpace(args) && args.Length >= RestartArg.Length)
                    {
                        string suffix = args.Substring(args.Length - RestartArg.Length);
                        if (suffix == RestartArg)
                        {
                            Log.TraceEvent(TraceEventType.Information, 0,
                                "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" containing \"{2}\"",
                                ProcessName, args, suffix);

                            if (args.Substring(0, args.Length - RestartArg.Length) == Arguments)
                            {
                                Log.TraceEvent(TraceEventType.Information, 0,
                                    "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" which matches our Arguments. Marking as restarted.",
                                    ProcessName, args);
                                metrics.Restarted = true;
                                Arguments += RestartArg;
                            }
                        }
                    }
                }
            }
            catch (Exception error)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "CheckExistingProcessesForRestartFlag: Failed with {0}", error.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Attaches to the child or starts it. The restart-flag check runs first, and only while
        /// metrics.Restarted is false, so Arguments already ends in RestartArg when a copy started
        /// as a restart is still running. NavigateEmulator then searches with information-level
        /// logging. If either step fails, the method logs and returns without starting anything.
        /// </summary>
        public void AllocateTemplate()
        {
            bool success = true;

            if (!metrics.Restarted)
            {
                success = CheckExistingProcessesForRestartFlag();
            }

            if (!success)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "AttachOrStart: Failed to check existing process for restart flag.");
                return;
            }

            Process[] processes;
            success = NavigateEmulator(out processes, true);
            if (!success)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "AttachOrStart: Failed to get processes");
                return;
            }

            if (processes.Length != 0)
            {
                Log.TraceEvent(TraceEventType.Information, 0, "AttachOrStart: Found existing process for {0}", metrics.Id);
                // Only the first match is attached; any further matching copies are left running.
                Attach(processes[0]);
                return;
            }

            // A child that was started or attached before goes through FreeClient, the restart
            // path; a first run goes through PrintCommand.
            if (started)
            {
                FreeClient();
                return;
            }

            PrintCommand();
        }

        /// <summary>
        /// Runs on an event thread; e.Data is null when the stream closes, which makes
        /// Console.WriteLine write an empty line.
        /// </summary>
        private void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            Console.WriteLine(e.Data);
        }

        /// <summary>
        /// Same as the stderr handler, for stdout.
        /// </summary>
        private void OnOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            Console.WriteLine(e.Data);
        }

        /// <summary>
        /// Waits up to timeoutMs under lock(this), and only if the child has not already exited,
        /// then logs the time taken and whether it exited. The result is not returned, so
        /// DisconnectFunction checks HasExited again.
        /// </summary>
        private void WaitForExit(int timeoutMs)
        {
            bool exited = true;

            lock (this)
            {
                if (process != null)
                {
                    int startTicks = Environment.TickCount;
                    if (!process.HasExited)
                    {
                        exited = process.WaitForExit(timeoutMs);
                    }
                    int endTicks = Environment.TickCount;
                    Log.TraceEvent(TraceEventType.Information, 0, "Wait for exit for \"{0}\" took {1} success {2}",
                        process.ProcessName, endTicks - startTicks, exited);
                }
            }
        }

        /// <summary>
        /// Stops the child through DisconnectFunction, so idEnabled is raised here too; the dump
        /// tool processes are not touched.
        /// </summary>
        public void Dispose()
        {
            DisconnectFunction();
        }

        /// <summary>
        /// Handles both stdout and stderr of the stack dump tool, on its output threads.
        /// </summary>
        private void DumpDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                // Still processing? If so output this line
                List<string> lines = stackDumpLines;
                if (lines != null)
                {
                    lock (lines)
                    {
                        lines.Add(e.Data);
                    }
                }
            }
            catch (Exception error)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "DumpDataReceived: failed with exception: {0}", error);
            }
        }

        /// <summary>
        /// Starts the stack dump tool against the current child and returns without waiting;
        /// TestOptions is the matching call that waits, prints and cleans up. stackDumpLines is
        /// created before the tool starts, so its output events find a list. This method does not
        /// take lock(this).
        /// </summary>
        internal void InsertForm()
        {
            // Stack dumps are skipped for bitness Unknown. x86 selects the x86 tool and
            // anything else selects the x64 tool. The target is passed by process ID.
            if ((process != null) && !process.HasExited && metrics.ProcessBitness != PluginAttribute.Unknown)
            {
                Log.TraceEvent(TraceEventType.Information, 0,
                    "StartStackDump: attempt to attach to process ID {0} name \"{1}\" to get a stack trace",
                    process.Id, process.ProcessName);

                int startTicks = Environment.TickCount;

                stackDumpProcessName = process.ProcessName;
                stackDumpLines = new List<string>();

                stackDumpProcess = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    FileName = (metrics.ProcessBitness == PluginAttribute.x86) ? "StackDumpx86.exe" : "StackDumpx64.exe",
                    Arguments = process.Id.ToString(CultureInfo.InvariantCulture),
                    RedirectStandardOutput = true,
                    RedirectStandardInput = false,
                    RedirectStandardError = true
                };

                stackDumpProcess.StartInfo = startInfo;
                stackDumpProcess.OutputDataReceived += DumpDataReceived;
                stackDumpProcess.ErrorDataReceived += DumpDataReceived;
                stackDumpProcess.Start();

                stackDumpProcess.BeginErrorReadLine();
                stackDumpProcess.BeginOutputReadLine();

                int endTicks = Environment.TickCount;
                Log.TraceEvent(TraceEventType.Information, 0,
                    "StartStackDump: start stack trace took {0}ms",
                    endTicks - startTicks);
            }
        }

        /// <summary>
        /// Waits up to 2 s for the stack dump tool, kills it if it is still running and disposes
        /// it, then prints the collected lines between two log markers. The list field is cleared
        /// before printing, so later events find null and drop their line. With no dump started, it
        /// only logs an error.
        /// </summary>
        internal void TestOptions()
        {
            if (stackDumpProcess != null)
            {
                int startTicks = Environment.TickCount;
                bool exited = stackDumpProcess.WaitForExit(2000);
                int endTicks = Environment.TickCount;
                Log.TraceEvent(TraceEventType.Information, 0,
                    "WaitForStackDumpAndShow: waited {0}ms for stack trace process for \"{1}\" to {2}.",
                    endTicks - startTicks, stackDumpProcessName, exited ? "complete" : "fail to exit");

                // Make sure the dump process has exited
                if (!stackDumpProcess.HasExited)
                {
                    stackDumpProcess.Kill();
                }
                stackDumpProcess.Dispose();
                stackDumpProcess = null;

                List<string> lines = stackDumpLines;
                stackDumpLines = null;

                Log.TraceEvent(TraceEventType.Information, 0, "#### Stack trace for \"{0}\" starts... ####", stackDumpProcessName);
                // Events may still be appending to this list, so it is locked while printing.
                lock (lines)
                {
                    foreach (string line in lines)
                    {
                        Console.WriteLine(line);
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
        /// If the procdump tool exists at its fixed path, starts a full memory dump of the child;
        /// the -ma switch requests a full dump. The file goes to the current log directory and is
        /// named from the process name, the local time in the pattern yyyy_MM_dd_HH_mm_ss, and
        /// "_requested.dmp". Returns true only when the tool was started, and does not wait;
        /// UncheckStream is the matching wait.
        /// </summary>
        internal bool DisconnectPage()
        {
            string logDir = SystemFilePaths.CurrentLogFileDir;
            bool dumpStarted = false;
            if ((process != null) && !process.HasExited)
            {
                Log.TraceEvent(TraceEventType.Information, 0,
                    "FullMemoryDump: attempt to dump memory of process ID {0} name \"{1}\"",
                    process.Id, process.ProcessName);

                if (File.Exists(@"C:\PRIRORA\Utils\procdump64.exe"))
                {
                    int startTicks = Environment.TickCount;

                    string dumpFile = string.Format("{0}_{1}_requested.dmp", process.ProcessName, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));

                    dumpFile = Path.Combine(logDir, dumpFile);

                    memoryDumpProcessName = process.ProcessName;
                    memoryDumpProcess = new Process();
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = @"C:\PRIRORA\Utils\procdump64.exe",
                        Arguments = string.Format(" {0} {1} \"{2}\"", "-ma", process.Id.ToString(CultureInfo.InvariantCulture),
                            dumpFile),

                        RedirectStandardOutput = false,
                        RedirectStandardInput = false,
                        RedirectStandardError = false
                    };

                    memoryDumpProcess.StartInfo = startInfo;
                    memoryDumpProcess.Start();
                    dumpStarted = true;

                    int endTicks = Environment.TickCount;

                    Log.TraceEvent(TraceEventType.Information, 0,
                        "FullMemoryDump: start full memory dump took {0}ms", endTicks - startTicks);
                }
                else
                {
                    Log.TraceEvent(TraceEventType.Information, 0,
                        "FullMemoryDump: dump utility {0} not found, not doing dump", @"C:\PRIRORA\Utils\procdump64.exe");
                }
            }

            return dumpStarted;
        }

        /// <summary>
        /// Waits up to 300000 ms, which is 5 minutes, for the memory dump tool, kills it if it is
        /// still running and disposes it; with none started, it only logs.
        /// </summary>
        internal void UncheckStream()
        {
            if (memoryDumpProcess != null)
            {
                int startTicks = Environment.TickCount;
                bool exited = memoryDumpProcess.WaitForExit(300000);
                int endTicks = Environment.TickCount;
                Log.TraceEvent(TraceEventType.Information, 0,
                    "WaitForFullMemoryDump: waited {0}ms for memory dump process for \"{1}\" to {2}.",
                    endTicks - startTicks, memoryDumpProcessName, exited ? "complete" : "fail to exit");

                // Make sure the dump process has exited
                if (!memoryDumpProcess.HasExited)
                {
                    memoryDumpProcess.Kill();
                }
                memoryDumpProcess.Dispose();
                memoryDumpProcess = null;
                memoryDumpProcessName = null;
            }
            else
            {
                Log.TraceEvent(TraceEventType.Information, 0,
                    "WaitForFullMemoryDump: cannot wait for dump process as it is null.");
            }
        }

        /// <summary>
        /// If PerfView exists at its fixed path, starts a GC heap snapshot of the child. The method
        /// returns true only when the tool was started, and does not wait; AttachConfig is the
        /// matching wait. The fixed log file is deleted first and then passed as /logFile. The
        /// target is given by process name rather than by ID, and the .gcdump file goes to the
        /// fixed C:\PRIRORA folder.
        /// </summary>
        internal bool InsertPath()
        {
            bool dumpStarted = false;
            if ((process != null) && !process.HasExited)
            {
                Log.TraceEvent(TraceEventType.Information, 0,
                    "StartGcDump: attempt to GC dump process ID {0} name \"{1}\"",
                    process.Id, process.ProcessName);

                if (File.Exists(@"C:\PRIRORA\Utils\PerfView.exe"))
                {
                    int startTicks = Environment.TickCount;
                    if (File.Exists(@"C:\PRIRORA\PerfView.log"))
                    {
                        File.Delete(@"C:\PRIRORA\PerfView.log");
                    }

                    string dumpFile = string.Format("{0}_{1}.gcdump", process.ProcessName, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));

                    dumpFile = Path.Combine(@"C:\PRIRORA", dumpFile);

                    gcDumpProcessName = process.ProcessName;
                    gcDumpProcess = new Process();
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = @"C:\PRIRORA\Utils\PerfView.exe",
                        Arguments = string.Format("/logFile={0} HeapSnapshot \"{1}\" \"{2}\"", @"C:\PRIRORA\PerfView.log",
                            process.ProcessName, dumpFile),

                        RedirectStandardOutput = false,
                        RedirectStandardInput = false,
                        RedirectStandardError = false
                    };

                    gcDumpProcess.StartInfo = startInfo;
                    gcDumpProcess.Start();
                    dumpStarted = true;

                    int endTicks = Environment.TickCount;

                    Log.TraceEvent(TraceEventType.Information, 0,
                        "StartGcDump: start GC dump took {0}ms", endTicks - startTicks);
                }
                else
                {
                    Log.TraceEvent(TraceEventType.Information, 0,
                        "StartGcDump: dump utility {0} not found, not doing dump", @"C:\PRIRORA\Utils\PerfView.exe");
                }
            }

            return dumpStarted;
        }

        /// <summary>
        /// Follows the same wait, kill and dispose pattern as UncheckStream, with up to 5 minutes
        /// for the GC dump tool.
        /// </summary>
        internal void AttachConfig()
        {
            if (gcDumpProcess != null)
            {
                int startTicks = Environment.TickCount;
                bool exited = gcDumpProcess.WaitForExit(300000);
                int endTicks = Environment.TickCount;
                Log.TraceEvent(TraceEventType.Information, 0,
                    "WaitForGcDump: waited {0}ms for GC dump process for \"{1}\" to {2}.",
                    endTicks - startTicks, gcDumpProcessName, exited ? "complete" : "fail to exit");

                // Make sure the dump process has exited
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
                Log.TraceEvent(TraceEventType.Information, 0,
                    "WaitForGcDump: cannot wait for dump process as it is null.");
            }
        }

        /// <summary>
        /// Prints memory and CPU figures for the current child to the console. Refresh discards the
        /// values Process caches, so each call reads current numbers. Byte counts are formatted by
        /// MetricUnitsHelper with the "0.###" pattern. Any exception while reading is caught and
        /// logged.
        /// </summary>
        public void AttachServer()
        {
            try
            {
                if (process == null)
                {
                    Console.WriteLine("Can't get memory stats for \"{0}\" as it is not running or we are not attached.",
                        ProcessName);
                    return;
                }
                process.Refresh();
                // Process.ToString includes the process name in its text.
                Console.WriteLine("Memory stats for \"{0}\"", process);
                Console.WriteLine("  Peak physical memory usage: {0}", MetricUnitsHelper.ToPrefixedBytes(process.PeakWorkingSet64, "0.###"));
                Console.WriteLine("  Physical memory usage: {0}",
                    MetricUnitsHelper.ToPrefixedBytes(process.WorkingSet64, "0.###"));
                Console.WriteLine("  Base priority: {0}", process.BasePriority);
                Console.WriteLine("  Priority class: {0}", process.PriorityClass);
                Console.WriteLine("  User processor time: {0}", process.UserProcessorTime);
                Console.WriteLine("  Privileged processor time: {0}", process.PrivilegedProcessorTime);
                Console.WriteLine("  Total processor time: {0}", process.TotalProcessorTime);
                Console.WriteLine("  PagedSystemMemorySize64: {0}",
                    MetricUnitsHelper.ToPrefixedBytes(process.PagedSystemMemorySize64, "0.###"));
                Console.WriteLine("  PagedMemorySize64: {0}", MetricUnitsHelper.ToPrefixedBytes(process.PagedMemorySize64, "0.###"));
            }
            catch (Exception error)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "ShowMemoryStats: Failed to show memory stats for \"{0}\" got exception: {1}", ProcessName, error);
            }
        }
    }
}
