/*
 * Launches an external executable with a tracked argument string, or attaches to an already
 * running copy whose command line matches, and stops it by waiting, killing it if needed, and
 * raising firstVersion. Matching runs through PublishServer, which lists processes by the name
 * derived from FileName and compares each one's command line, read over WMI, with Arguments; so
 * Arguments is shared state that ToggleTeltanex, CheckRegistry, the restart option and the -ssss
 * rule all rewrite. DisposeConnection is the usual entry: it first checks for a restarted copy,
 * then attaches to the first match or starts a new process. Start, stop, attach, wait and
 * BuildForm lock the instance around the main process field; the dump methods do not. Three
 * start/wait pairs run helper tools against the main process for a stack trace, a full memory dump
 * and a heap snapshot, and each wait half must follow its start half because it disposes the
 * helper that half created.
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
    using System.Threading;

    using SystemStartSequencerService;

    using PRIRORA.Severity;
    using PRIRORA.TalbeVik;
    using PRIRORA.TempestUtils;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Runs, attaches to and monitors a single external process.
    /// </summary>
    public class IconStream : PluginTree, IDisposable
    {
        /// <summary>
        /// One trace source serves all instances; PublishServer and ExtractCommandLineArgs log at
        /// Verbose unless their isInfo flag asks for Information.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("RunnableProcess", SourceLevels.Information);
        
        /// <summary>
        /// Occurs when our main process has exited. 
        /// </summary>
        public event EventHandler firstVersion;

        /// <summary>
        /// Used twice: as the longest wait for a started process to show up in PublishServer, and
        /// as the time ShowDockingPane gives a running process to exit before killing it.
        /// </summary>
        private const int StopTimeoutMs = 5000;
        
        private const int CommandLineCharacterLimit = 5000;

        /// <summary>
        /// The leading space keeps the option a separate argument when appended to Arguments, and
        /// lets CheckExistingProcessesForRestartFlag test for it as an exact suffix of a running
        /// command line.
        /// </summary>
        private const string aRestartOption = " -R";

        /// <summary>
        /// Working directory for the process to be run
        /// </summary>
        public string WorkingDirectory
        {
            get
            {
                return theWorkingDirectory;
            }

            set
            {
                // Only applied to the start info when it is not null or whitespace; otherwise the
                // ProcessStartInfo default is left in place.
                theWorkingDirectory = value;
            }
        }

        /// <summary>
        /// .exe path to the process (full path)
        /// </summary>
        public string FileName
        {
            get
            {
                return theFileName;
            }

            private set
            {
                // Set only by the constructor, so the executable cannot change after ProcessName
                // has been derived from it.
                theFileName = value;
            }
        }

        /// <summary>
        /// Command line arguments to the process.
        /// </summary>
        private string Arguments
        {
            get
            {
                return theArguments;
            }

            set
            {
                // Every later start and every process match uses the current value, whichever
                // method last rewrote it.
                theArguments = value;
            }
        }

        /// <summary>
        /// Gets the process name.
        /// </summary>
        /// <value>The name of the process.</value>
        private string ProcessName
        {
            get
            {
                return theProcessName;
            }

            set
            {
                // Holds the file name without directory or extension, the form
                // Process.GetProcessesByName expects; for App.exe it is App.
                theProcessName = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether is started.
        /// </summary>
        public bool BuildForm
        {
            get
            {
                // Reports false when no main process is held, true when one is held but hasStarted
                // is still false, and otherwise whether the held process is still alive; the lock
                // keeps the answer consistent with start, stop and attach replacing the field.
                lock (this)
                {
                    if (theMainProcess == null)
                    {
                        return false;
                    }
                    if (!hasStarted)
                    {
                        return true;
                    }
                    return !theMainProcess.HasExited;
                }
            }
        }

        /// <summary>
        /// Set true by a successful start or by an attach and never cleared afterwards, so after a
        /// stop DisposeConnection chooses a restart rather than a first start.
        /// </summary>
        private bool hasStarted;

        /// <summary>
        /// The started or attached process; assigned under the lock and disposed and cleared only
        /// by ShowDockingPane or a failed Start.
        /// </summary>
        private Process theMainProcess;

        /// <summary>
        /// Stack trace helper state: the helper process, the name of the process it inspects and
        /// the lines it writes; SplitBuilder sets all three and ConnectView clears them.
        /// </summary>
        private Process theDumpProcess;
        private string theStackDumpOf;
        private List<string> theStackDumpOutput;

        /// <summary>
        /// Full memory dump helper launched by RegisterSolution and waited for, killed if needed
        /// and disposed by AttachServer; theMemoryDumpOf holds the target name for its log lines.
        /// </summary>
        private Process theMemoryDumpProcess;

        private string theWorkingDirectory;

        private string theMemoryDumpOf;

        /// <summary>
        /// Heap snapshot helper launched by DisableEditor and released by ReplaceActivity, with the
        /// target name kept for logging.
        /// </summary>
        private Process theGcDumpProcess;
        private string gcDumpProcessName;

        private string theFileName;

        private string theArguments;

        private string theProcessName;

        /// <summary>
        /// When true, the main process's standard output and error are redirected and echoed line
        /// by line to this console.
        /// </summary>
        private readonly bool theOutputDebugInfoFlag;
        /// <summary>
        /// Supplies the Restarted flag, Id, ProcessBitness and ClearActivity used here; Restarted
        /// is both read and written by this class.
        /// </summary>
        private readonly AspectDesigner myTestComponentModel;

        /// <param name="theString">
        /// The file name.
        /// </param>
        /// <param name="theArguments">
        /// The arguments.
        /// </param>
        /// <param name="theOutputDebugInfoFlag">
        /// Whether the output of the process is redirected to the console.
        /// </param>
        /// <param name="theEntity">
        /// The monitored entity.
        /// </param>
        public IconStream(string theString, string theArguments, bool theOutputDebugInfoFlag, AspectDesigner theEntity)
        {
            FileName = theString;
            Arguments = theArguments;
            ProcessName = Path.GetFileNameWithoutExtension(theString);
            this.theOutputDebugInfoFlag = theOutputDebugInfoFlag;
            this.myTestComponentModel = theEntity;

            // No process is held yet, so BuildForm reports false until a start or attach succeeds.
            hasStarted = false;
        }

        /// <summary>
        /// Adds a command line arg to the command line arguments used to start the process .
        /// </summary>
        /// <param name="theStartupArg">
        /// The command line arg to add.
        /// </param>
        public void ToggleTeltanex(string theStartupArg)
        {
            // The leading space, together with the trailing spaces in the test, makes only whole
            // arguments count: with Arguments " -a -bc", adding "-b" checks whether " -a -bc "
            // contains " -b ", which it does not, so Arguments becomes " -a -bc -b"; adding "-a"
            // afterwards changes nothing.
            theStartupArg = " " + theStartupArg;
            // A trailing space is added to both sides so only a whole argument counts as present.
            if (!(Arguments + " ").Contains(theStartupArg + " "))
            {
                // add to end of arguments
                Arguments = Arguments + theStartupArg;
            }

            // Logged on every call, whether or not the argument was appended.
            TraceSource.TraceEvent(
                TraceEventType.Information, 
                0, 
                "SetCommandLineArg: Added command line arg" + theStartupArg + " to start up command line arguments, they are now " + Arguments);
        }

        /// <summary>
        /// Remove a command line arg to the command line arguments used to start the process.
        /// Must be contained in the command line arguments.
        /// </summary>
        /// <param name="theStartupArg">
        /// The command line arg to remove.
        /// </param>
        public void CheckRegistry(string theStartupArg)
        {
            // Arguments must be non-null here because Contains is called on it. With " -a -b -bc",
            // removing "-b" turns " -a -b -bc " into " -a -bc " by replacing " -b " with one
            // space, and cutting the trailing space added for the match leaves " -a -bc".
            theStartupArg = " " + theStartupArg;
            // Only whole arguments are removed; a longer argument sharing the prefix is kept. An
            // argument that is not present leaves Arguments unchanged.
            if (Arguments.Contains(theStartupArg))
            {
                // Replace works on non-overlapping matches, so of two adjacent copies only the
                // first is removed: " -b -b " becomes " -b ", which leaves " -b".
                Arguments = (Arguments + " ").Replace(theStartupArg + " ", " ");
                Arguments = Arguments.Substring(0, Arguments.Length - 1);
            }

            // Logged on every call, whether or not anything was removed.
            TraceSource.TraceEvent(
                TraceEventType.Information, 
                0, 
                "RemoveCommandLineArg: Removed command line arg" + theStartupArg + " from start up command line arguments, they are now " + Arguments);
        }

        /// <summary>
        /// Dumps the to console.
        /// </summary>
        /// <param name="thePrefix">
        /// Normally white space or tabs.
        /// </param>
        public void DisableView(string thePrefix)
        {
            // Writes the current settings and state, including BuildForm which takes the lock,
            // then hands the prefix indented by two more spaces to the component's ClearActivity.
            Console.WriteLine("{0}Working Directory {1}", thePrefix, WorkingDirectory);
            Console.WriteLine("{0}File Name {1}", thePrefix, FileName);
            Console.WriteLine("{0}Arguments \"{1}\"", thePrefix, Arguments);
            Console.WriteLine("{0}Process Name {1}", thePrefix, ProcessName);
            Console.WriteLine("{0}Redirect Output {1}", thePrefix, theOutputDebugInfoFlag);
            Console.WriteLine("{0}Started {1}", thePrefix, hasStarted);
            Console.WriteLine("{0}Is Running {1}", thePrefix, BuildForm);
            Console.WriteLine("{0}Metrics:", thePrefix);
            myTestComponentModel.ClearActivity("  " + thePrefix);
        }

        /// <summary>
        /// Start the process.
        /// </summary>
        public void SelectTeltanex()
        {
            // A first start never appends the restart option itself, though an option already
            // added by CheckExistingProcessesForRestartFlag stays in Arguments.
            StartForRestart(false);
        }
        public void FormatReference()
        {
            // A restart appends the restart option on the first restart of a component not yet
            // marked Restarted, so a later CheckExistingProcessesForRestartFlag can recognise the
            // new process as a restarted copy.
            StartForRestart(true);
        }

        /// <summary>
        /// Runs wholly under the instance lock; every exception, including a failed Start, is
        /// logged and swallowed, so callers learn the outcome only through BuildForm or
        /// PublishServer.
        /// </summary>
        private void StartForRestart(bool isStartForRestart)
        {
            lock (this)
            {
                try
                {
                    if (theMainProcess != null)
                    {
                        // Any held process is stopped first, which waits up to StopTimeoutMs, may
                        // kill it, and raises firstVersion while this lock is still held; the
                        // nested lock is allowed because C# locks are reentrant for the same
                        // thread.
                        ShowDockingPane();
                    }

                    // Setting Restarted here makes the option go on at most once: later restarts
                    // see the flag and leave Arguments alone.
                    if (!myTestComponentModel.Restarted && isStartForRestart)
                    {
                        myTestComponentModel.Restarted = true;
                        Arguments += aRestartOption;
                    }

                    // theMainProcess is assigned before Start. If Start throws, the Process is
                    // disposed and the field is cleared again.
                    theMainProcess = new Process();
                    // UseShellExecute must be false for stream redirection to be allowed; no
                    // console window is created and the window style is hidden.
                    var myProcessStartInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = FileName,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Arguments = Arguments,
                        RedirectStandardOutput = theOutputDebugInfoFlag,
                        RedirectStandardError = theOutputDebugInfoFlag,
                        RedirectStandardInput = false
                    };
                    if (!string.IsNullOrWhiteSpace(WorkingDirectory))
                    {
                        myProcessStartInfo.WorkingDirectory = WorkingDirectory;
                    }

                    TraceSource.TraceEvent(
                        TraceEventType.Information, 
                        0, 
                        "Start: {0} process with name \"{1}\" in working directory \"{2}\"", 
                        isStartForRestart ? "restarting" : "starting", 
                        FileName, 
                        WorkingDirectory);
                    theMainProcess.StartInfo = myProcessStartInfo;
                    // The handlers are attached in every case but only fire after
                    // BeginOutputReadLine and BeginErrorReadLine, which run only when output is
                    // redirected.
                    theMainProcess.OutputDataReceived += ConsoleOutputDataHandler;
                    theMainProcess.ErrorDataReceived += ConsoleErrorDataHandler;
                    try
                    {
                        theMainProcess.Start();
                    }
                    catch
                    {
                        theMainProcess.Dispose();
                        theMainProcess = null;
                        // The rethrown exception is caught by the outer handler below, which logs
                        // it and returns.
                        throw;
                    }
                    if (theOutputDebugInfoFlag)
                    {
                        // Asynchronous reading must begin after Start, since the streams exist
                        // only once the process is running.
                        theMainProcess.BeginErrorReadLine();
                        theMainProcess.BeginOutputReadLine();
                    }

                    // Set only after Start succeeds, so a failed first start leaves hasStarted
                    // false and DisposeConnection keeps choosing a first start.
                    hasStarted = true;

                    // wait for up to StopTimeoutMs for the process to actually be running.
                    var myStartTime = Environment.TickCount;
                    Process[] myProcesses;
                    // PublishServer is polled every 500 ms until it finds a process whose command
                    // line matches Arguments or StopTimeoutMs has passed, so about ten retries at
                    // most. Finding nothing is not treated as an error, and a poll may itself
                    // replace Arguments through the -ssss rule.
                    PublishServer(out myProcesses, false);
                    while (myProcesses.Length == 0 && Environment.TickCount < myStartTime + StopTimeoutMs)
                    {
                        System.Threading.Thread.Sleep(500);
                        PublishServer(out myProcesses, false);
                    }

                    var myEndTime = Environment.TickCount;
                    // The logged time is the whole polling wait, up to about 5000 ms plus the time
                    // of the last poll.
                    TraceSource.TraceEvent(
                        TraceEventType.Information, 
                        0, 
                        "Start: waited {0}ms for \"{1}\" to {2}", 
                        myEndTime - myStartTime, 
                        FileName, 
                        isStartForRestart ? "restart" : "start");
                }
                catch (Exception e)
                {
                    TraceSource.TraceEvent(
                        TraceEventType.Error, 
                        0, 
                        "Start: cannot {0} \"{1}\" in working directory \"{2}\" because \"{3}\"", 
                        isStartForRestart ? "restart" : "start", 
                        FileName, 
                        WorkingDirectory, 
                        e.Message);
                    // The method returns normally after logging; theMainProcess is null if Start
                    // threw, but keeps the new process if a later step threw, with hasStarted then
                    // still at its earlier value.
                    return;
                }
            }
        }

        /// <summary>
        /// Stop the process.
        /// </summary>
        public void ShowDockingPane()
        {
            // Waits up to StopTimeoutMs for the held process to exit, kills it if it is still
            // running, and in either case disposes it and clears the field.
            lock (this)
            {
                if (theMainProcess != null)
                {
                    if (!theMainProcess.HasExited)
                    {
                        TraceSource.TraceEvent(
                            TraceEventType.Information, 
                            0, 
                            "Stop: wait for process ID {0}, name {1} to exit", 
                            theMainProcess.Id, 
                            theMainProcess.ProcessName);
                        // The private WaitForExit takes the same lock again, which the reentrant
                        // lock permits.
                        WaitForExit(StopTimeoutMs);
                        if (!theMainProcess.HasExited)
                        {
                            TraceSource.TraceEvent(
                                TraceEventType.Information, 
                                0, 
                                "Stop: killing process ID {0}, name {1}", 
                                theMainProcess.Id, 
                                theMainProcess.ProcessName);
                            theMainProcess.Kill();
                        }
                    }

                    theMainProcess.Dispose();
                    theMainProcess = null;
                }
            }

            // firstVersion is raised on every call, even when no process was held, and so also
            // from Dispose, from a start that replaces a held process and from an attach to a
            // different process ID.
            BatchBuildFile();
        }

        protected virtual void BatchBuildFile()
        {
            // The null-conditional call skips raising the event when nothing has subscribed;
            // subclasses can override this hook.
            firstVersion?.Invoke(this, EventArgs.Empty);
        }

        private void Attach(Process theProcess)
        {
            TraceSource.TraceEvent(
                TraceEventType.Information, 
                0, 
                "Attach: attach to process ID {0} name \"{1}\"", 
                theProcess.Id, 
                theProcess.ProcessName);
            lock (this)
            {
                // Three cases: a different process ID is held, so that process is stopped first
                // and firstVersion raised; the same ID is held through another Process object, so
                // the new object is disposed and the existing one kept; or nothing or the same
                // object is held, so it is simply stored.
                if (theMainProcess != null && theMainProcess.Id != theProcess.Id)
                {
                    ShowDockingPane();
                }
                else if (theMainProcess != null && theMainProcess != theProcess)
                {
                    theProcess.Dispose();
                    theProcess = theMainProcess;
                }

                theMainProcess = theProcess;
                // Attaching counts as started, so BuildForm then tracks the attached process and a
                // later DisposeConnection with no match restarts rather than starts.
                hasStarted = true;
            }

            // Runs outside the lock on every attach, whichever branch was taken, passing the
            // component's Id.
            ClientScope.UnregisterClient.ShowDockingPane(myTestComponentModel.Id);
        }

        /// <summary>
        /// Queries WMI's Win32_Process class for one process ID and collects the CommandLine
        /// property of each result; the list normally holds one entry, may hold null, and is empty
        /// when the process has gone. Any exception is logged and gives false.
        /// </summary>
        private static bool GetCommandLine(int theProcessID, out List<string> theArgs)
        {
            var mySuccess = true;
            theArgs = new List<string>();
            try
            {
                using (var myManagementSearcher = new ManagementObjectSearcher(
                    string.Format("select CommandLine from Win32_Process where ProcessId='{0}'", theProcessID)))
                using (var myManager = myManagementSearcher.Get())
                {
                    // The cast keeps a missing command line as null rather than throwing, and
                    // ExtractCommandLineArgs later treats null as blank.
                    theArgs.AddRange(myManager.OfType<ManagementObject>().Select(o => (string)o["CommandLine"]));
                }
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "GetCommandLine: failed with \"{0}\"", exception.Message);

                mySuccess = false;
            }

            return mySuccess;
        }

        /// <summary>
        /// Takes the first command line returned and keeps what follows the closing quote of a
        /// quoted .exe path plus one more character, normally the separating space: for "app.exe"
        /// -x -y the result is -x -y. theArgs stays null when the line is blank, the path is not
        /// quoted or nothing follows it. The return value is GetCommandLine's success, not whether
        /// arguments were found; only an exception here gives false.
        /// </summary>
        private bool ExtractCommandLineArgs(int theProcessID, out string theArgs, bool isInfo = false)
        {
            theArgs = null;
            try
            {
                var myEventType = TraceEventType.Verbose;
                if (isInfo)
                {
                    myEventType = TraceEventType.Information;
                }

                List<string> myTestList;
                var mySuccess = GetCommandLine(theProcessID, out myTestList);
                var myFirstMatch = myTestList.FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(myFirstMatch))
                {
                    TraceSource.TraceEvent(myEventType, 0, "GetCommandLineArguments got \"{0}\"", myFirstMatch);
                    const string aMatch = ".exe\"";
                    var myExeLocation = myFirstMatch.IndexOf(aMatch, StringComparison.Ordinal);
                    // The index must be above zero because the opening quote comes first, and the
                    // end test keeps Substring within the string; a single trailing space after
                    // the quote yields an empty string.
                    if (myExeLocation > 0 && myExeLocation + aMatch.Length < myFirstMatch.Length)
                    {
                        theArgs = myFirstMatch.Substring(myExeLocation + aMatch.Length + 1);
                    }
                }

                return mySuccess;
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "GetCommandLineArguments: Failed with {0}", exception.Message);
            }

            return false;
        }

        /// <summary>
        /// Gets an array of all the current instances of our process.
        /// </summary>
        public bool PublishServer(out Process[] theProcesses, bool isInfo=false)
        {
            // Lists processes by ProcessName, skips those already exited, and keeps each whose
            // extracted arguments match Arguments: both blank, exactly equal, or the -ssss rule
            // below. A failure to read one command line stops the scan, and any exception ends it
            // too; either way false is returned with the matches collected before it.
            var mySuccess = true;
            var myList = new List<Process>();

            try
            {
                var myEventType = TraceEventType.Verbose;
                if (isInfo)
                {
                    myEventType = TraceEventType.Information;
                }

                TraceSource.TraceEvent(myEventType, 0, "GetProcess: for process with name \"{0}\"", ProcessName);
                var myProcesses = Process.GetProcessesByName(ProcessName);
                foreach (var myProcess in myProcesses)
                {
                    // An exception from any single process here, as from anywhere in the loop,
                    // ends the whole scan through the catch below.
                    if (!myProcess.HasExited)
                    {
                        string myArgs;
                        mySuccess = ExtractCommandLineArgs(myProcess.Id, out myArgs, isInfo);
                        if (!mySuccess)
                        {
                            // No point continuing.
                            // Just pass out false.
                            break;
                        }

                        TraceSource.TraceEvent(myEventType, 0, "GetProcess: for process with name \"{0}\" found one with args \"{1}\"", ProcessName, myArgs);

                        // Null and whitespace-only arguments count as equal, so a process with
                        // nothing after its quoted path matches an empty Arguments even though
                        // ExtractCommandLineArgs returns null for it.
                        if ((string.IsNullOrWhiteSpace(myArgs) && string.IsNullOrWhiteSpace(Arguments))
                            || myArgs == Arguments)
                        {
                            TraceSource.TraceEvent(
                                myEventType,
                                0,
                                "GetProcess: for process with name \"{0}\" args match with \"{1}\" so add to list.",
                                ProcessName,
                                Arguments);
                            myList.Add(myProcess);
                        }
                        else if (myArgs != null && 
                                !ProcessUtil.IsOnAConsole &&
                                !ProcessUtil.PretendOnAConsole &&
                                myArgs.Contains("-ssss") &&
                                Arguments.Contains("-ssss") &&
                                MatchForInstanceNumberArg(myArgs, Arguments))
                        {
                            // the running process has the flag -ssss. This means that the process name parameter is too big
                            // for SendMessageTimeout and the process name vanishes into nomansland. To fix this, the InstanceNum
                            // of the process has to be used. However remember the profile may have also launched this process
                            // so rather than overwrite the monitor arguments with the new arguments. We select the monitors and
                            // detected process arguments.
                            TraceSource.TraceEvent(
                                myEventType,
                                0,
                                "GetProcess: for process with name \"" + ProcessName +
                                "\" the \"-ssss\" arg was found in the monitor command line args and the detected running process args, so replacing all monitor args with detected running process args and adding process to list.");
                            // From here on every start and match uses the detected arguments,
                            // including any restart option they carry, and further processes in
                            // this same loop are compared against them.
                            Arguments = myArgs;
                            myList.Add(myProcess);
                        }
                        else
                        {
                            TraceSource.TraceEvent(
                                myEventType,
                                0,
                                "GetProcess: for process with name \"{0}\" args DON'T match with \"{1}\".",
                                ProcessName,
                                Arguments);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "GetProcess: Failed with {0}", e.Message);

                mySuccess = false;
            }

            // Built after the catch, so the array is returned on both success and failure.
            theProcesses = myList.ToArray();
            return mySuccess;
        }

        /// <summary>
        /// Matches instance number argument. The instance number argument is added to the start up arguments by the monitoring platform
        /// to resolve clashing process names when the process name length is too long. The process details gets dumped by message timeout and
        ///  the windows API truncates the process name data when the name gets longer than 31 characters. Therefore passing the instance
        /// number into the truncated process name, overwrites the required tail end of the process name. For CMS and CSS this results in their main
        /// windows not being restored and put in to the background when off screen.
        /// </summary>
        /// <param name="theProcessArgs">
        /// The monitored process arguments.
        /// </param>
        /// <param name="theTestArgs">
        /// The test arguments.
        /// </param>
        /// <returns>
        /// <c>true</c> if [match for instance number argument] [the specified args]; otherwise, <c>false</c>.
        /// </returns>
        private bool MatchForInstanceNumberArg(string theProcessArgs, string theTestArgs)
        {
            // When neither string has the flag the instance numbers cannot disagree, so they
            // match; when only one has it, either number fails to parse, or the numbers differ,
            // they do not. For example -appInstanceNum:3 on both sides matches, while 3 against 4
            // does not.
            if (!theProcessArgs.Contains("-appInstanceNum:") && !theTestArgs.Contains("-appInstanceNum:"))
            {
                return true;
            }

            if (TryGetInstanceNum(theProcessArgs, out int myProcessInstanceNum)
                && TryGetInstanceNum(theTestArgs, out int myTestInstanceNum))
            {
                if (myProcessInstanceNum == myTestInstanceNum)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads from just after the first -appInstanceNum: up to the next hyphen, trimmed, and
        /// gives -1 with false on any failure.
        /// </summary>
        private bool TryGetInstanceNum(string theString, out int theOutput)
        {
            if (!theString.Contains("-appInstanceNum:"))
            {
                theOutput = -1;
                return false;
            }

            // In "-ssss -appInstanceNum:3 -x" the text after the flag is "3 -x", the next hyphen
            // sits at index 2, and the trimmed "3" parses to 3; a value beginning with a hyphen
            // leaves an empty string, which fails to parse.
            var myTrimmedString = theString.Substring(theString.IndexOf("-appInstanceNum:", StringComparison.Ordinal) + "-appInstanceNum:".Length);
            var myNextArgIndex = myTrimmedString.IndexOf("-", StringComparison.Ordinal);
            var myInstanceNumberString = (myNextArgIndex < 0 ? myTrimmedString : myTrimmedString.Substring(0, myNextArgIndex)).Trim();
            if (!int.TryParse(myInstanceNumberString, out int myInstanceNumber))
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "TryGetInstanceNum: The instance number flag was detected on process " + ProcessName + " but unable to read the number into an int");
                theOutput = -1;
                return false;
            }
            else
            {
                theOutput = myInstanceNumber;
                return true;
            }
        }

        /// <summary>
        /// Used to find out if any instances of the main process are running already and checks for a restart flag (written
        /// by a restart) and so can set the "Restarted" flag on our "Component".
        /// </summary>
        /// <returns>
        /// True if no problems
        /// </returns>
        private bool CheckExistingProcessesForRestartFlag()
        {
            // Looks for a running copy whose arguments are exactly Arguments followed by the
            // restart option; if one is found, the component is marked Restarted and the option
            // appended, so the following PublishServer call can match that copy. Once appended,
            // the comparison fails for further copies, so the option goes on at most once. The
            // result is that of the last command line read, unless an exception makes it false.
            TraceSource.TraceEvent(
                TraceEventType.Information,
                0,
                "CheckExistingProcessesForRestartFlag: check existing \"{0}\" processes for \"{1}\" argument",
                ProcessName,
                aRestartOption
            );

            var mySuccess = true;

            try
            {
                var myProcesses = Process.GetProcessesByName(ProcessName);
                foreach (var myProcess in myProcesses)
                {
                    if (!myProcess.HasExited)
                    {
                        string myArgs;
                        mySuccess = ExtractCommandLineArgs(myProcess.Id, out myArgs);

                        if (!string.IsNullOrWhiteSpace(myArgs) && myArgs.Length >= aRestartOption.Length)
                        {
                            // The length test keeps Substring in range; for args "-x -R" the last
                            // three characters are " -R" and the remaining "-x" is what gets
                            // compared with Arguments.
                            var myPossibleRestartOption = myArgs.Substring(myArgs.Length - aRestartOption.Length);

                            if (myPossibleRestartOption == aRestartOption)
                            {
                                TraceSource.TraceEvent(
                                    TraceEventType.Information,
                                    0,
                                    "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" containing \"{2}\"",
                                    ProcessName,
                                    myArgs,
                                    myPossibleRestartOption);

                                if (myArgs.Substring(0, myArgs.Length - aRestartOption.Length) == Arguments)
                                {
                                    TraceSource.TraceEvent(
                                        TraceEventType.Information, 
                                        0, 
                                        "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" which matches our Arguments. Marking as restarted.",
                                        ProcessName,
                                        myArgs);

                                    myTestComponentModel.Restarted = true;
                                    Arguments += aRestartOption;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "CheckExistingProcessesForRestartFlag: Failed with {0}", exception.Message);

                mySuccess = false;
            }

            return mySuccess;
        }

        /// <summary>
        /// Convenience method. Start or attach depending on whether our process is already (or still) running.
        /// </summary>
        public void DisposeConnection()
        {
            // Order matters: the restart check runs first, and only while the component is not yet
            // Restarted, because it may append the restart option that PublishServer must then see
            // in Arguments to match a restarted copy. Either check failing logs and returns
            // without starting or attaching anything.
            var mySuccess = true;
            if (!myTestComponentModel.Restarted)
            {
                mySuccess = CheckExistingProcessesForRestartFlag();
            }

            if (!mySuccess)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "AttachOrStart: Failed to check existing process for restart flag.");
                return;
            }

            mySuccess = PublishServer(out var myProcesses, true);
            if (!mySuccess)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "AttachOrStart: Failed to get processes");
                return;
            }

            if (myProcesses.Length != 0)
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "AttachOrStart: Found existing process for {0}", myTestComponentModel.Id);
                // Only the first match is attached; any other matching processes are left running
                // and are not tracked.
                Attach(myProcesses[0]);
            }
            else if (hasStarted)
            {
                // hasStarted distinguishes a process this instance once ran or attached, which is
                // brought back as a restart, from one never run, which gets a first start.
                FormatReference();
            }
            else
            {
                SelectTeltanex();
            }
        }

        /// <summary>
        /// Data is null when the stream closes, which prints an empty line; this runs on a separate
        /// thread, so lines can interleave with other console output.
        /// </summary>
        private void ConsoleErrorDataHandler(object sendingProcess, DataReceivedEventArgs outputLine)
        {
            Console.WriteLine(outputLine.Data);
        }

        /// <summary>
        /// Standard output is echoed the same way as standard error, with no marker to tell the two
        /// apart.
        /// </summary>
        private void ConsoleOutputDataHandler(object sendingProcess, DataReceivedEventArgs outputLine)
        {
            Console.WriteLine(outputLine.Data);
        }

        /// <summary>
        /// Waits at most theTimeToWait milliseconds and logs the elapsed time and whether the
        /// process exited; a process that had already exited counts as success without waiting. The
        /// result is only logged, so ShowDockingPane checks HasExited again itself.
        /// </summary>
        private void WaitForExit(int theTimeToWait)
        {
            var myWaitSuccess = true;
            lock (this)
            {
                if (theMainProcess != null)
                {
                    var myStartTime = Environment.TickCount;
                    if (!theMainProcess.HasExited)
                    {
                        myWaitSuccess = theMainProcess.WaitForExit(theTimeToWait);
                    }

                    var myEndTime = Environment.TickCount;
                    TraceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "Wait for exit for \"{0}\" took {1} success {2}",
                        theMainProcess.ProcessName,
                        myEndTime - myStartTime,
                        myWaitSuccess);
                }
            }
        }

        public void Dispose()
        {
            // Disposing stops any held process exactly as ShowDockingPane does, firstVersion
            // included.
            ShowDockingPane();
        }

        private void DataReceivedHandler(object theSendingProcess, DataReceivedEventArgs theOutput)
        {
            // Collects helper output from both streams into the current list; once ConnectView has
            // nulled the list, late lines are dropped, and any exception is logged so none escapes
            // into the stream reading thread.
            try
            {
                if (theStackDumpOutput != null)
                {
                    theStackDumpOutput.Add(theOutput.Data);
                }
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "DumpDataReceived: failed with exception: {0}", e);
            }
        }

        internal void SplitBuilder()
        {
            // Does nothing unless a live main process is held and the bitness is known;
            // TeltanexSite.nameEnabled selects the x86 helper and any other known value the x64
            // one. The helper gets the target's process ID as its only argument, Start exceptions
            // are not caught here, and ConnectView must follow to collect and release the output.
            if (theMainProcess != null && !theMainProcess.HasExited
                && myTestComponentModel.ProcessBitness != TeltanexSite.Unknown)
            {
                TraceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "StartStackDump: attempt to attach to process ID {0} name \"{1}\" to get a stack trace",
                    theMainProcess.Id,
                    theMainProcess.ProcessName);
                var myStartTimeMs = Environment.TickCount;

                theStackDumpOf = theMainProcess.ProcessName;
                // A fresh list is made before the helper starts, so no output line can arrive
                // while the list is still null.
                theStackDumpOutput = new List<string>();
                theDumpProcess = new Process();
                var myProcessStartInfo = new ProcessStartInfo
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    FileName = myTestComponentModel.ProcessBitness == TeltanexSite.nameEnabled ? "StackDumpx86.exe" : "StackDumpx64.exe",
                    Arguments = theMainProcess.Id.ToString(CultureInfo.InvariantCulture),
                    RedirectStandardOutput = true,
                    RedirectStandardInput = false,
                    RedirectStandardError = true
                };
                theDumpProcess.StartInfo = myProcessStartInfo;
                theDumpProcess.OutputDataReceived += DataReceivedHandler;
                theDumpProcess.ErrorDataReceived += DataReceivedHandler;
                theDumpProcess.Start();
                theDumpProcess.BeginErrorReadLine();
                theDumpProcess.BeginOutputReadLine();

                var myEndTime = Environment.TickCount;
                TraceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "StartStackDump: start stack trace took {0}ms",
                    myEndTime - myStartTimeMs);
            }
        }

        internal void ConnectView()
        {
            // Allows the helper two seconds, kills it if still running, then swaps the collected
            // list out to null before printing, so lines arriving late are dropped rather than
            // added to the list during the loop.
            if (theDumpProcess != null)
            {
                var myStartTimeMs = Environment.TickCount;
                var myWaitSuccess = theDumpProcess.WaitForExit(2000);
                var myEndTime = Environment.TickCount;
                TraceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "WaitForStackDumpAndShow: waited {0}ms for stack trace process for \"{1}\" to {2}.",
                    myEndTime - myStartTimeMs,
                    theStackDumpOf,
                    myWaitSuccess ? "complete" : "fail to exit");

                if (!theDumpProcess.HasExited)
                {
                    theDumpProcess.Kill();
                }

                theDumpProcess.Dispose();
                theDumpProcess = null;

                var mySavedStackDumpOutput = theStackDumpOutput;
                theStackDumpOutput = null;

                TraceSource.TraceEvent(TraceEventType.Information, 0, "#### Stack trace for \"{0}\" starts... ####", theStackDumpOf);

                // The lines go straight to the console while only the start and end markers go to
                // the trace source.
                foreach (var myOutputLine in mySavedStackDumpOutput)
                {
                    Console.WriteLine(myOutputLine);
                }

                TraceSource.TraceEvent(TraceEventType.Information, 0, "#### Stack trace for \"{0}\" ends. ####", theStackDumpOf);

                theStackDumpOf = null;
            }
            else
            {
                TraceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "WaitForStackDumpAndShow: cannot wait for dump process as it is null.");
            }
        }

        internal bool RegisterSolution()
        {
            // Starts a full dump of the live main process with the -ma switch, writing into the
            // current log directory a file named after the process and the local time in
            // year_month_day_hour_minute_second form, ending in _requested.dmp. Returns true only
            // when the helper was launched; no process, a dead process or a missing utility give
            // false.
            string myOutdir = SystemFilePaths.CurrentLogFileDir;
            bool myDumpStarted = false;

            if (theMainProcess != null && !theMainProcess.HasExited)
            {
                TraceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "FullMemoryDump: attempt to dump memory of process ID {0} name \"{1}\"",
                    theMainProcess.Id,
                    theMainProcess.ProcessName);

                if (File.Exists("C:\\PRIRORA\\Utils\\procdump64.exe"))
                {
                    var myStartTimeMs = Environment.TickCount;
                    var myOutFilePath = $"{theMainProcess.ProcessName}_{DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss")}_requested.dmp";
                    myOutFilePath = Path.Combine(myOutdir, myOutFilePath);
                    theMemoryDumpOf = theMainProcess.ProcessName;

                    theMemoryDumpProcess = new Process();
                    var myProcessStartInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = "C:\\PRIRORA\\Utils\\procdump64.exe",
                        Arguments = $" {"-ma"} {theMainProcess.Id.ToString(CultureInfo.InvariantCulture)} \"{myOutFilePath}\"",
                        RedirectStandardOutput = false,
                        RedirectStandardError = false,
                        RedirectStandardInput = false,
                    };
                    theMemoryDumpProcess.StartInfo = myProcessStartInfo;
                    // Start exceptions are not caught here and reach the caller; AttachServer must
                    // follow to wait for and release the helper.
                    theMemoryDumpProcess.Start();

                    myDumpStarted = true;

                    var myEndTime = Environment.TickCount;
                    TraceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "FullMemoryDump: start full memory dump took {0}ms",
                        myEndTime - myStartTimeMs);
                }
                else
                {
                    TraceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "FullMemoryDump: dump utility {0} not found, not doing dump",
                        "C:\\PRIRORA\\Utils\\procdump64.exe");
                }
            }

            return myDumpStarted;
        }

        internal void AttachServer()
        {
            if (theMemoryDumpProcess != null)
            {
                var myStartTimeMs = Environment.TickCount;
                // Blocks the caller for up to 300000 ms, five minutes; a helper still running then
                // is killed, and in every case it is disposed and both fields cleared. With no
                // helper started it only logs.
                var myWaitSuccess = theMemoryDumpProcess.WaitForExit(300000); // wait for 5 mins
                var myEndTime = Environment.TickCount;
                TraceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "WaitForFullMemoryDump: waited {0}ms for memory dump process for \"{1}\" to {2}.",
                    myEndTime - myStartTimeMs,
                    theMemoryDumpOf,
                    myWaitSuccess ? "complete" : "fail to exit");

                if (!theMemoryDumpProcess.HasExited)
                {
                    theMemoryDumpProcess.Kill();
                }

                theMemoryDumpProcess.Dispose();
                theMemoryDumpProcess = null;

                theMemoryDumpOf = null;
            }
            else
            {
                TraceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "WaitForFullMemoryDump: cannot wait for dump process as it is null.");
            }
        }

        internal bool DisableEditor()
        {
            var mySuccess = false;

            // Requires a live main process and the snapshot utility; the previous log file is
            // deleted first so the log holds only this run. The utility is given the process name
            // rather than the ID, and the output file is named after the process and the local
            // time. Returns true only when launched; ReplaceActivity must follow.
            if (theMainProcess != null && !theMainProcess.HasExited)
            {
                TraceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "StartGcDump: attempt to GC dump process ID {0} name \"{1}\"",
                    theMainProcess.Id,
                    theMainProcess.ProcessName);

                if (File.Exists("C:\\PRIRORA\\Utils\\PerfView.exe"))
                {
                    var myStartTimeMs = Environment.TickCount;
                    if (File.Exists("C:\\PRIRORA\\PerfView.log"))
                    {
                        File.Delete("C:\\PRIRORA\\PerfView.log");
                    }

                    var myOutFilePath = $"{theMainProcess.ProcessName}_{DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss")}.gcdump";
                    // Heap snapshots go to C:\PRIRORA, not to the log directory that memory dumps use.
                    myOutFilePath = Path.Combine("C:\\PRIRORA", myOutFilePath);
                    gcDumpProcessName = theMainProcess.ProcessName;

                    theGcDumpProcess = new Process();
                    var myProcessStartInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = "C:\\PRIRORA\\Utils\\PerfView.exe",
                        Arguments = $"/logFile={"C:\\PRIRORA\\PerfView.log"} HeapSnapshot \"{theMainProcess.ProcessName}\" \"{myOutFilePath}\"",
                        RedirectStandardOutput = false,
                        RedirectStandardError = false,
                        RedirectStandardInput = false,
                    };
                    theGcDumpProcess.StartInfo = myProcessStartInfo;
                    // As with the memory dump, a Start exception is not caught and reaches the
                    // caller.
                    theGcDumpProcess.Start();

                    mySuccess = true;

                    var myEndTime = Environment.TickCount;
                    TraceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "StartGcDump: start GC dump took {0}ms",
                        myEndTime - myStartTimeMs);
                }
                else
                {
                    TraceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "StartGcDump: dump utility {0} not found, not doing dump",
                        "C:\\PRIRORA\\Utils\\PerfView.exe");
                }
            }
            return mySuccess;
        }

        internal void ReplaceActivity()
        {
            // Same wait, kill and release sequence as AttachServer, for the heap snapshot helper,
            // with the same five-minute limit.
            if (theGcDumpProcess != null)
            {
                var myStartTimeMs = Environment.TickCount;
                var myWaitSuccess = theGcDumpProcess.WaitForExit(300000); // wait for 5 mins
                var myEndTime = Environment.TickCount;
                TraceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "WaitForGcDump: waited {0}ms for GC dump process for \"{1}\" to {2}.",
                    myEndTime - myStartTimeMs,
                    gcDumpProcessName,
                    myWaitSuccess ? "complete" : "fail to exit");

                if (!theGcDumpProcess.HasExited)
                {
                    theGcDumpProcess.Kill();
                }

                theGcDumpProcess.Dispose();
                theGcDumpProcess = null;

                gcDumpProcessName = null;
            }
            else
            {
                TraceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "WaitForGcDump: cannot wait for dump process as it is null.");
            }
        }

        /// <summary>
        /// Shows the memory stats used by this.
        /// </summary>
        public void AddTeltanex()
        {
            // Without a held process it prints a notice and returns; this method takes no lock,
            // and any exception while reading the figures is logged rather than thrown.
            try
            {
                if (theMainProcess == null)
                {
                    Console.WriteLine("Can't get memory stats for \"{0}\" as it is not running or we are not attached.", ProcessName);
                    return;
                }

                // Refresh discards the Process object's cached values, so the figures printed
                // below are current rather than those first read.
                theMainProcess.Refresh();
                Console.WriteLine("Memory stats for \"{0}\"", theMainProcess);
                Console.WriteLine("  Peak physical memory usage: {0}", theMainProcess.PeakWorkingSet64.ToPrefixedBytes("0.###"));
                Console.WriteLine("  Physical memory usage: {0}", theMainProcess.WorkingSet64.ToPrefixedBytes("0.###"));
                Console.WriteLine("  Base priority: {0}", theMainProcess.BasePriority);
                Console.WriteLine("  Priority class: {0}", theMainProcess.PriorityClass);
                Console.WriteLine("  User processor time: {0}", theMainProcess.UserProcessorTime);
                Console.WriteLine("  Privileged processor time: {0}", theMainProcess.PrivilegedProcessorTime);
                Console.WriteLine("  Total processor time: {0}", theMainProcess.TotalProcessorTime);
                Console.WriteLine("  PagedSystemMemorySize64: {0}", theMainProcess.PagedSystemMemorySize64.ToPrefixedBytes("0.###"));
                Console.WriteLine("  PagedMemorySize64: {0}", theMainProcess.PagedMemorySize64.ToPrefixedBytes("0.###"));
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "ShowMemoryStats: Failed to show memory stats for \"{0}\" got exception: {1}",
                    ProcessName,
                    e);
            }
        }
    }
}
