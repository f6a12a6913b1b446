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
    using PRIRORA.Severity;
    using PRIRORA.TempestUtils;
    using PRIRORA.UtilsLib.Strings;
    using Console = System.Console;

    /// <summary>
    /// The existing process that is running or the process to run.
    /// </summary>
    public class LineAttribute : XmlFileScope, IDisposable
    {
        #region fields

        /// <summary>
        /// The time headers are displayed after a pause in output ms.
        /// </summary>
        private const int optionsHeader = 5000;

        /// <summary>
        /// Max number of ms to wait for values to recommence.
        /// </summary>
        private const int valuesToken = 5000;

        /// <summary>
        /// The string to pass as an argument to a restarted process (to tell it's a restart)
        /// </summary>
        private const string propStoreDisposed = " -R";

        /// <summary>
        /// Have we started the process.
        /// </summary>
        private bool timerMap;

        /// <summary>
        /// The underlying process being run (or attached to)
        /// </summary>
        private Process nameMap;

        /// <summary>
        /// The process to collect stat dumps
        /// </summary>
        private Process filterList;

        /// <summary>
        /// The process name from which a stack dump was captured.
        /// </summary>
        private string parentCancel;

        /// <summary>
        /// The lines of the stack dump being captured.
        /// </summary>
        private List<string> queryDisposed;

        /// <summary>
        /// The process to collect gc dumps
        /// </summary>
        private Process rootHandler;

        /// <summary>
        /// The process name from which a gc dump was captured.
        /// </summary>
        private string pathInitialized;

        /// <summary>
        /// Flag to set console output, true to redirect to output and error.
        /// </summary>
        private readonly bool captionSet;

        /// <summary>
        /// Class tracking the registry configuration 
        /// </summary>
        private readonly ConfigSerializer windowDisposed;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="LineAttribute"/> class.
        /// </summary>
        /// <param name="fileName">The file to run.</param>
        /// <param name="arguments">The arguments to run the file with.</param>
        /// <param name="redirectOutput">True to redirect the process output and error to the console.</param>
        /// <param name="config">The configuration of the process.</param>
        public LineAttribute(string fileName, string arguments, bool redirectOutput, ConfigSerializer config)
        {
            FileName = fileName;
            Arguments = arguments;
            // GetProcessesByName matches on the name without path or extension. For example,
            // "C:\bin\App.exe" gives "App".
            ProcessName = Path.GetFileNameWithoutExtension(fileName);
            captionSet = redirectOutput;
            windowDisposed = config;
            timerMap = false;
        }

        #region properties

        /// <summary>
        /// The trace source for logging.
        /// </summary>
        private static readonly SeverityTraceSource firstTimer = new SeverityTraceSource("RunnableProcess", SourceLevels.Information);

        /// <summary>
        /// Occurs when the process has been stopped.
        /// </summary>
        public event EventHandler currentWrapper;

        /// <summary>
        /// Gets or sets the working directory.
        /// </summary>
        /// <value>
        /// The working directory.
        /// </value>
        public string WorkingDirectory
        {
            get { return currentVariable; }

            set { currentVariable = value; }
        }

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public string FileName
        {
            get { return handlerLength; }
            private set { handlerLength = value; }
        }

        /// <summary>
        /// Gets or sets the argument to the process.
        /// </summary>
        private string Arguments
        {
            get { return fontID; }
            set { fontID = value; }
        }

        /// <summary>
        /// Gets or sets the name of the process wanted to start or attach to.
        /// </summary>
        private string ProcessName
        {
            get { return colorCount; }
            set { colorCount = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the process is running.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is running; otherwise, <c>false</c>.
        /// </value>
        public bool PrintGroup
        {
            get
            {
                lock (this)
                {
                    if (nameMap == null)
                    {
                        return false;
                    }

                    // A process object without a recorded start is reported as running without
                    // reading HasExited. HasExited throws on a Process that was never started.
                    if (!timerMap)
                    {
                        return true;
                    }

                    return !nameMap.HasExited;
                }
            }
        }

        #endregion

        #region public api

        /// <summary>
        /// The working directory.
        /// </summary>
        private string currentVariable;

        /// <summary>
        /// The command line filename.
        /// </summary>
        private string handlerLength;

        /// <summary>
        /// The arguments to the process.
        /// </summary>
        private string fontID;

        /// <summary>
        /// The name of the process.
        /// </summary>
        private string colorCount;

        /// <summary>
        /// Sets the command line are to start the process with.
        /// </summary>
        /// <param name="arg">The argument to set in the command line sent to this;</param>
        public void GenerateBookmark(string arg)
        {
            // The leading space separates the new argument from the existing ones. For Arguments
            // "-x" and arg "y", the result is "-x y". A trailing space is added to both sides so only
            // a whole argument counts as present.
            arg = " " + arg;
            if (!(Arguments + " ").Contains(arg + " "))
            {
                Arguments += arg;
            }

            firstTimer.TraceEvent(TraceEventType.Information, 0, "SetCommandLineArg: Added command line arg" + arg + " to start up command line arguments, they are now " + Arguments);
        }

        /// <summary>
        /// Remove the specified command line argument from our collection of arguments to start the process with.
        /// </summary>
        /// <param name="arg">The argument to remove in the command line sent to this;</param>
        public void ProcessDrive(string arg)
        {
            arg = " " + arg;
            if (Arguments.Contains(arg))
            {
                // Only whole arguments are removed; a longer argument sharing the prefix is kept.
                Arguments = (Arguments + " ").Replace(arg + " ", " ");
                Arguments = Arguments.Substring(0, Arguments.Length - 1);
            }

            firstTimer.TraceEvent(TraceEventType.Information, 0, "RemoveCommandLineArg: Removed command line arg" + arg + " from start up command line arguments, they are now " + Arguments);
        }

        /// <summary>
        /// Print members of this class using paramter as a prepend to the output.
        /// </summary>
        /// <param name="lineString">The string to prepend before the members values.</param>
        public void RegisterNetwork(string lineString)
        {
            Console.WriteLine("{0}Working Directory {1}", lineString, WorkingDirectory);
            Console.WriteLine("{0}File Name {1}", lineString, FileName);
            Console.WriteLine("{0}Arguments \"{1}\"", lineString, Arguments);
            Console.WriteLine("{0}Process Name {1}", lineString, ProcessName);
            Console.WriteLine("{0}Redirect Output {1}", lineString, captionSet);
            Console.WriteLine("{0}Started {1}", lineString, timerMap);
            Console.WriteLine("{0}Is Running {1}", lineString, PrintGroup);
            Console.WriteLine("{0}Metrics:", lineString); // So it can be sucked by the ini/json parser
            windowDisposed.FormatPath("  " + lineString);
        }

        /// <summary>
        /// Start the process.
        /// </summary>
        public void AttachGroup()
        {
            AttachGroup(false);
        }

        /// <summary>
        /// Restart the process.
        /// </summary>
        public void JoinToolbox()
        {
            AttachGroup(true);
        }

        private void AttachGroup(bool restart)
        {
            lock (this)
            {
                var unstarted = false;
                try
                {
                    if (nameMap != null)
                    {
                        // Stops the previous process, waiting up to 5000 ms and then killing it,
                        // and raises currentWrapper before the new one is launched. The nested
                        // lock on this is re-entrant.
                        SaveDeployment();
                    }

                    // The Restarted flag lives in the configuration, so " -R" is appended at most
                    // once. For example, "-a" becomes "-a -R", and further restarts leave it
                    // unchanged.
                    if (!windowDisposed.Restarted && restart)
                    {
                        windowDisposed.Restarted = true;
                        Arguments = Arguments + propStoreDisposed;
                    }

                    nameMap = new Process();
                    unstarted = true;
                    var startinfo = new ProcessStartInfo()
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = FileName,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Arguments = Arguments,
                        RedirectStandardOutput = captionSet,
                        RedirectStandardError = captionSet,
                        RedirectStandardInput = false
                    };
                    // A blank working directory leaves the child in this process's current
                    // directory.
                    if (!string.IsNullOrWhiteSpace(WorkingDirectory))
                    {
                        startinfo.WorkingDirectory = WorkingDirectory;
                    }

                    firstTimer.TraceEvent(TraceEventType.Information, 0, "Start: {0} process with name \"{1}\" in working directory \"{2}\"", restart ? "restarting" : "starting", FileName, WorkingDirectory);
                    nameMap.StartInfo = startinfo;
                    // Handlers are attached before Start so no early output line is missed.
                    nameMap.OutputDataReceived += IssueDetach;
                    nameMap.ErrorDataReceived += TransformState;
                    nameMap.Start();
                    unstarted = false;
                    // Asynchronous reads may only begin when the streams are redirected. Otherwise
                    // BeginOutputReadLine throws.
                    if (captionSet)
                    {
                        nameMap.BeginErrorReadLine();
                        nameMap.BeginOutputReadLine();
                    }

                    timerMap = true;
                    var tickCount = Environment.TickCount;

                    Process[] processes;
                    // Polls every 500 ms for up to about 5000 ms until a running instance with our
                    // name and arguments is found. The loop only affects the logged wait time;
                    // finding none is not treated as a failure. These calls can also rewrite
                    // Arguments.
                    UncheckConfig(out processes, false);
                    while (processes.Length == 0 && Environment.TickCount < tickCount + 5000)
                    {
                        Thread.Sleep(500);
                        UncheckConfig(out processes, false);
                    }

                    var tickCount2 = Environment.TickCount;
                    firstTimer.TraceEvent(TraceEventType.Information, 0, "Start: waited {0}ms for \"{1}\" to {2}", tickCount2 - tickCount, FileName, restart ? "restart" : "start");
                }
                catch (Exception ex)
                {
                    // Every start failure is logged and swallowed, so callers see no exception.
                    // A Process that was never started is released and nameMap cleared.
                    firstTimer.TraceEvent(TraceEventType.Error, 0, "Start: cannot {0} \"{1}\" in working directory \"{2}\" because \"{3}\"", restart ? "restart" : "start", FileName, WorkingDirectory, ex.Message);
                    if (unstarted && nameMap != null)
                    {
                        nameMap.Dispose();
                        nameMap = null;
                    }
                }
            }
        }

        /// <summary>
        /// Stop the process, killing it if it does not exit in time.
        /// </summary>
        public void SaveDeployment()
        {
            lock (this)
            {
                if (nameMap != null)
                {
                    if (!nameMap.HasExited)
                    {
                        firstTimer.TraceEvent(TraceEventType.Information, 0, "Stop: wait for process ID {0}, name {1} to exit", nameMap.Id, nameMap.ProcessName);
                        // Waits up to 5000 ms for a voluntary exit before killing.
                        LayerResourceViaModulo(5000);
                        if (!nameMap.HasExited)
                        {
                            firstTimer.TraceEvent(TraceEventType.Information, 0, "Stop: killing process ID {0}, name {1}", nameMap.Id, nameMap.ProcessName);
                            nameMap.Kill();
                        }
                    }

                    // Clearing the field makes PrintGroup report false and allows a later start.
                    nameMap.Dispose();
                    nameMap = null;
                }
            }

            // Raised even when nothing was running. It runs outside this method's lock, but
            // callers that already hold the lock (AttachGroup, DetachSelection) still hold it
            // while handlers run.
            ResolveStore();
        }

        protected virtual void ResolveStore()
        {
            // Handlers run on the thread that stopped the process.
            currentWrapper?.Invoke(this, EventArgs.Empty);
        }

        private void DetachSelection(Process process)
        {
            firstTimer.TraceEvent(
                TraceEventType.Information,
                0,
                "Attach: attach to process ID {0} name \"{1}\"",
                process.Id,
                process.ProcessName);
            lock (this)
            {
                // if a process already running/attached detach first, else we don't tidy up the attach against this process.
                if (nameMap != null && nameMap.Id != process.Id)
                {
                    SaveDeployment();
                }

                nameMap = process;
                timerMap = true;
            }

            // Called after the lock is released.
            RegistryCollection.ChangeReference.PrintGroup(windowDisposed.Id);
        }

        private static bool BatchBuildDialog(int id, out List<string> lines)
        {
            var result = true;
            lines = new List<string>();
            try
            {
                using (var searcher = new ManagementObjectSearcher(string.Format(CultureInfo.CurrentCulture, "select CommandLine from Win32_Process where ProcessId='{0}'", id)))
                {
                    using (var objects = searcher.Get())
                    {
                        // WMI returns at most one row per process ID, and none if the process has
                        // already exited. CommandLine can be null when it cannot be read, and such
                        // entries stay null.
                        lines.AddRange(objects.OfType<ManagementObject>().Select(l => (string)l["CommandLine"]));
                    }
                }
            }
            catch (Exception ex)
            {
                firstTimer.TraceEvent(TraceEventType.Error, 0, "GetCommandLine: failed with \"{0}\"", ex.Message);
                result = false;
            }

            return result;
        }

        private bool CloneNetwork(int id, out string cmdLineArg, bool showAsInformation = false)
        {
            cmdLineArg = null;
            bool returnValue;
            try
            {
                // Candidate command lines are logged at Verbose unless Information is requested.
                var eventLevel = showAsInformation ? TraceEventType.Information : TraceEventType.Verbose;
                List<string> lines;
                returnValue = BatchBuildDialog(id, out lines);
                // An empty result or a null command line leaves cmdLineArg null while still
                // returning the query's success.
                var theLine = lines.FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(theLine))
                {
                    firstTimer.TraceEvent(eventLevel, 0, "GetCommandLineArguments got \"{0}\"", theLine);
                    // Only an executable path ending in a quoted ".exe" is recognised. Otherwise
                    // cmdLineArg stays null and the method still reports success.
                    var index = theLine.IndexOf(".exe\"", StringComparison.Ordinal);
                    if (index > 0)
                    {
                        // Skips the closing quote and one more character, taken to be the
                        // separating space. For `"C:\bin\App.exe" -a 1`, the ".exe\"" match starts
                        // at 10, and the start index is 10 + 5 + 1 = 16, giving "-a 1".
                        cmdLineArg = theLine.Substring(Math.Min(index + ".exe\"".Length + 1, theLine.Length));
                    }
                }
            }
            catch (Exception ex)
            {
                firstTimer.TraceEvent(TraceEventType.Error, 0, "GetCommandLineArguments: Failed with {0}", ex.Message);
                returnValue = false;
            }

            return returnValue;
        }

        public bool UncheckConfig(out Process[] processes, bool showAsInformation = false)
        {
            var returnValue = true;
            var returnList = new List<Process>();
            try
            {
                var eventLevel = showAsInformation ? TraceEventType.Information : TraceEventType.Verbose;
                firstTimer.TraceEvent(eventLevel, 0, "GetProcess: for process with name \"{0}\"", ProcessName);
                // Processes that have already exited are skipped before their command lines are
                // queried.
                foreach (var process in Process.GetProcessesByName(ProcessName))
                {
                    if (!process.HasExited)
                    {
                        string cmdLineArg;
                        returnValue = CloneNetwork(process.Id, out cmdLineArg, showAsInformation);
                        if (!returnValue)
                        {
                            // A failed command-line query ends the scan. The method then returns
                            // false, along with whatever matches were collected before the
                            // failure.
                            break;
                        }

                        firstTimer.TraceEvent(eventLevel, 0, "GetProcess: for process with name \"{0}\" found one with args \"{1}\"", ProcessName, cmdLineArg);
                        // A running instance matches if both argument strings are blank (a null
                        // cmdLineArg counts as blank) or if they are exactly equal, including case
                        // and spacing.
                        if ((string.IsNullOrWhiteSpace(cmdLineArg) && string.IsNullOrWhiteSpace(Arguments)) || cmdLineArg == Arguments)
                        {
                            firstTimer.TraceEvent(eventLevel, 0, "GetProcess: for process with name \"{0}\" args match with \"{1}\" so add to list.", ProcessName, Arguments);
                            returnList.Add(process);
                        }
                        else if (cmdLineArg != null && !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole &&
                            cmdLineArg.Contains("-ssss") && Arguments.Contains("-ssss") && DisableBookmark(cmdLineArg, Arguments))
                        {
                            // Reached only off a console, with both command lines carrying "-ssss"
                            // and DisableBookmark agreeing on the instance number. The running
                            // process's arguments then replace ours, so any later start or restart
                            // reuses its exact command line.
                            firstTimer.TraceEvent(eventLevel, 0, "GetProcess: for process with name \"" + ProcessName + "\" the \"-ssss\" arg was found in the monitor command line args and the detected running process args, so replacing all monitor args with detected running process args and adding process to list.");
                            Arguments = cmdLineArg;
                            returnList.Add(process);
                        }
                        else
                        {
                            firstTimer.TraceEvent(eventLevel, 0, "GetProcess: for process with name \"{0}\" args DON'T match with \"{1}\".", ProcessName, Arguments);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                firstTimer.TraceEvent(TraceEventType.Error, 0, "GetProcess: Failed with {0}", ex.Message);
                returnValue = false;
            }

            processes = returnList.ToArray();
            return returnValue;
        }

        private bool DisableBookmark(string cmdLineArg, string arguments)
        {
            // If no instance id arg in either command line return true straight away
            if (!cmdLineArg.Contains("-appInstanceNum:") && !arguments.Contains("-appInstanceNum:"))
            {
                return true;
            }

            int cmdLineInstanceNum, argumentsInstanceNum;
            if (CopySymbol(cmdLineArg, out cmdLineInstanceNum) && CopySymbol(arguments, out argumentsInstanceNum) &&
                (cmdLineInstanceNum == argumentsInstanceNum))
            {
                return true;
            }

            return false;
        }

        private bool CopySymbol(string arg, out int num)
        {
            if (!arg.Contains("-appInstanceNum:"))
            {
                num = -1;
                return false;
            }

            // The number runs from after the flag up to the next '-' and is trimmed. For "-x
            // -appInstanceNum: 3 -y" the text is " 3 ", which gives 3. Because '-' ends the value,
            // a negative number cannot be read.
            var theRest = arg.Substring(arg.IndexOf("-appInstanceNum:", StringComparison.Ordinal) + "-appInstanceNum:".Length);
            var nextArgIndex = theRest.IndexOf("-", StringComparison.Ordinal);
            var numberText = nextArgIndex >= 0 ? theRest.Substring(0, nextArgIndex) : theRest;
            int instanceNum;
            // Parsed with the current culture. Text that is not an integer yields false and -1.
            if (!int.TryParse(numberText.Trim(), out instanceNum))
            {
                firstTimer.TraceEvent(TraceEventType.Error, 0, "TryGetInstanceNum: The instance number flag was detected on process " + ProcessName + " but unable to read the number into an int");
                num = -1;
                return false;
            }

            num = instanceNum;
            return true;
        }

        private bool QuoteView()
        {
            firstTimer.TraceEvent(
                TraceEventType.Information,
                0,
                "CheckExistingProcessesForRestartFlag: check existing \"{0}\" processes for \"{1}\" argument",
                ProcessName,
                propStoreDisposed);

            var returnValue = true;
            try
            {
                foreach (var process in Process.GetProcessesByName(ProcessName))
                {
                    if (!process.HasExited)
                    {
                        string cmdLineArg;
                        returnValue = CloneNetwork(process.Id, out cmdLineArg);
                        // The length check keeps the Substring below from starting at a negative
                        // index on arguments shorter than " -R".
                        if (!string.IsNullOrWhiteSpace(cmdLineArg) && cmdLineArg.Length >= propStoreDisposed.Length)
                        {
                            var endOfCmdLine = cmdLineArg.Substring(cmdLineArg.Length - propStoreDisposed.Length);
                            if (endOfCmdLine == propStoreDisposed)
                            {
                                firstTimer.TraceEvent(
                                    TraceEventType.Information,
                                    0,
                                    "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" containing \"{2}\"",
                                    ProcessName,
                                    cmdLineArg,
                                    endOfCmdLine);

                                // The running instance is ours only if its arguments, with the
                                // trailing " -R" removed, equal ours exactly. For ours "-a" and
                                // running "-a -R", the prefix "-a" matches, so Arguments becomes
                                // "-a -R" and UncheckConfig will then match that instance.
                                if (cmdLineArg.Substring(0, cmdLineArg.Length - propStoreDisposed.Length) == Arguments)
                                {
                                    firstTimer.TraceEvent(
                                        TraceEventType.Information,
                                        0,
                                        "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" which matches our Arguments. Marking as restarted.",
                                        ProcessName,
                                        cmdLineArg);

                                    windowDisposed.Restarted = true;
                                    Arguments = Arguments + propStoreDisposed;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                firstTimer.TraceEvent(TraceEventType.Error, 0, "CheckExistingProcessesForRestartFlag: Failed with {0}", ex.Message);
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Start or attach to our process.
        /// </summary>
        public void IncreaseForm()
        {
            var result = true;

            // This check is skipped once Restarted is set, so " -R" is never appended here a
            // second time.
            if (!windowDisposed.Restarted)
            {
                result = QuoteView();
            }

            if (!result)
            {
                firstTimer.TraceEvent(TraceEventType.Error, 0, "AttachOrStart: Failed to check existing process for restart flag.");
                return;
            }

            Process[] processes;
            // Logging at Information level here traces each candidate's command line during
            // start-up.
            result = UncheckConfig(out processes, true);
            if (!result)
            {
                firstTimer.TraceEvent(TraceEventType.Error, 0, "AttachOrStart: Failed to get processes");
                return;
            }

            // Precedence: attach to the first matching instance, otherwise restart if this object
            // has ever started or attached, otherwise start fresh. timerMap is never reset, so
            // after any stop the next launch is a restart carrying " -R".
            if (processes.Length != 0)
            {
                firstTimer.TraceEvent(TraceEventType.Information, 0, "AttachOrStart: Found existing process for {0}", windowDisposed.Id);
                // Any further matching instances are ignored.
                DetachSelection(processes[0]);
            }
            else if (timerMap)
            {
                JoinToolbox();
            }
            else
            {
                AttachGroup();
            }
        }

        /// <summary>
        /// Send process received error data to Console.OutWriteLine().
        /// </summary>
        /// <param name="sendingProcessState">The process data received from.</param>
        /// <param name="outLine">The process error data to handle.</param>
        private void TransformState(object sendingProcessState, DataReceivedEventArgs outLine)
        {
            Console.WriteLine(outLine.Data);
        }

        /// <summary>
        /// Send process received data to Console.OutWriteLine().
        /// </summary>
        /// <param name="sendingProcess">The process data received from.</param>
        /// <param name="inLine">The process data to handle.</param>
        private void IssueDetach(object sendingProcess, DataReceivedEventArgs inLine)
        {
            Console.WriteLine(inLine.Data);
        }

        /// <summary>
        /// Wait for process to exit for a defined amount of time.
        /// </summary>
        /// <param name="timeout">The amount of time in milliseconds to wait for process to exit.</param>
        private void LayerResourceViaModulo(int timeout)
        {
            var returnValue = true;
            lock (this)
            {
                if (nameMap != null)
                {
                    var startTicks = Environment.TickCount;
                    if (!nameMap.HasExited)
                    {
                        // WaitForExit returns false on timeout. An already exited process is
                        // logged as a success with the elapsed time.
                        returnValue = nameMap.WaitForExit(timeout);
                    }

                    var endTicks = Environment.TickCount;
                    firstTimer.TraceEvent(
                        TraceEventType.Information, 0, "Wait for exit for \"{0}\" took {1} success {2}", nameMap.ProcessName, endTicks - startTicks, returnValue);
                }
            }
        }

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void Dispose()
        {
            // Disposing stops the process, killing it after 5000 ms, whether it was started here
            // or only attached to.
            SaveDeployment();
        }

        /// <summary>
        /// Add data received from the process to the stack dump lines list.
        /// </summary>
        /// <param name="childtProcess">The process sending the data.</param>
        /// <param name="dataLine">The data being sent from the process.</param>
        private void AddDialog(object childtProcess, DataReceivedEventArgs dataLine)
        {
            try
            {
                // Lines that arrive after SearchForm has taken the list (set to null) are dropped.
                var lines = queryDisposed;
                if (lines != null)
                {
                    lock (lines)
                    {
                        lines.Add(dataLine.Data);
                    }
                }
            }
            catch (Exception ex)
            {
                firstTimer.TraceEvent(TraceEventType.Error, 0, "DumpDataReceived: failed with exception: {0}", ex);
            }
        }

        /// <summary>
        /// Kicks off a detailed stack dump.
        /// </summary>
        internal void RemoveVector()
        {
            // A dump is attempted only for a live process of known bitness. The bitness chooses
            // the 32-bit or 64-bit helper, which is passed the process ID as invariant digits.
            if ((nameMap != null) && !nameMap.HasExited && (windowDisposed.ProcessBitness != ConfigBitness.Invalid))
            {
                firstTimer.TraceEvent(TraceEventType.Information, 0, "StartStackDump: attempt to attach to process ID {0} name \"{1}\" to get a stack trace", nameMap.Id, nameMap.ProcessName);
                var startTicks = Environment.TickCount;
                parentCancel = nameMap.ProcessName;
                // The list must exist before Start so the asynchronous handlers have somewhere to
                // add lines.
                queryDisposed = new List<string>();
                filterList = new Process();
                var startinfo = new ProcessStartInfo()
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    FileName = windowDisposed.ProcessBitness == ConfigBitness.Bits32 ? "StackDumpx86.exe" : "StackDumpx64.exe",
                    Arguments = nameMap.Id.ToString(NumberFormatInfo.InvariantInfo),
                    RedirectStandardOutput = true,
                    RedirectStandardInput = false,
                    RedirectStandardError = true
                };
                filterList.StartInfo = startinfo;
                filterList.OutputDataReceived += AddDialog;
                filterList.ErrorDataReceived += AddDialog;
                filterList.Start();
                filterList.BeginErrorReadLine();
                filterList.BeginOutputReadLine();
                var endTicks = Environment.TickCount;
                firstTimer.TraceEvent(TraceEventType.Information, 0, "StartStackDump: start stack trace took {0}ms", endTicks - startTicks);
            }
        }

        /// <summary>
        /// Pauses the current thread to allow a detailed stack dump to take place.
        /// </summary>
        internal void SearchForm()
        {
            if (filterList != null)
            {
                var startTicks = Environment.TickCount;
                int waitMs = 2000;
                var result = filterList.WaitForExit(waitMs);
                var endTicks = Environment.TickCount;
                firstTimer.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "WaitForStackDumpAndShow: waited {0}ms for stack trace process for \"{1}\" to {2}.",
                    endTicks - startTicks,
                    parentCancel,
                    result ? "complete" : "fail to exit");

                // A helper still running after 2000 ms is killed. Whatever it wrote up to then is
                // still printed.
                if (!filterList.HasExited)
                {
                    filterList.Kill();
                }

                filterList.Dispose();
                filterList = null;
                // The list is detached before printing, so callbacks still arriving after the
                // timed wait are discarded rather than added during the enumeration.
                var stackDump = queryDisposed;
                queryDisposed = null;

                firstTimer.TraceEvent(TraceEventType.Information, 0, "#### Stack trace for \"{0}\" starts... ####", parentCancel);
                lock (stackDump)
                {
                    foreach (var line in stackDump)
                    {
                        Console.WriteLine(line);
                    }
                }

                firstTimer.TraceEvent(TraceEventType.Information, 0, "#### Stack trace for \"{0}\" ends. ####", parentCancel);
                parentCancel = null;
            }
            else
            {
                firstTimer.TraceEvent(TraceEventType.Error, 0, "WaitForStackDumpAndShow: cannot wait for dump process as it is null.");
            }
        }

        /// <summary>
        /// Kicks off a detailed gc dump.
        /// </summary>
        internal bool FreeDrive()
        {
            var returnValue = false;
            if ((nameMap != null) && !nameMap.HasExited)
            {
                firstTimer.TraceEvent(TraceEventType.Information, 0, "StartGcDump: attempt to GC dump process ID {0} name \"{1}\"", nameMap.Id, nameMap.ProcessName);
                if (File.Exists(@"C:\PRIRORA\Utils\PerfView.exe"))
                {
                    var startTicks = Environment.TickCount;
                    // The previous log is removed so the log reflects only this dump.
                    if (File.Exists(@"C:\PRIRORA\PerfView.log"))
                    {
                        File.Delete(@"C:\PRIRORA\PerfView.log");
                    }

                    // The name uses local time to the second, as
                    // "<ProcessName>_yyyy_MM_dd_HH_mm_ss.gcdump". Two dumps of the same process
                    // within one second get the same name.
                    string dumpPath = string.Format("{0}_{1}.gcdump", (object)nameMap.ProcessName, (object)DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));
                    dumpPath = Path.Combine(@"C:\PRIRORA", dumpPath);

                    pathInitialized = nameMap.ProcessName;
                    rootHandler = new Process();
                    var startinfo = new ProcessStartInfo()
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = @"C:\PRIRORA\Utils\PerfView.exe",
                        Arguments = string.Format("/logFile={0} HeapSnapshot {1} {2}", (object)@"C:\PRIRORA\PerfView.log", (object)nameMap.ProcessName, (object)dumpPath),
                        RedirectStandardOutput = false,
                        RedirectStandardInput = false,
                        RedirectStandardError = false
                    };
                    rootHandler.StartInfo = startinfo;
                    rootHandler.Start();
                    returnValue = true;
                    var endTicks = Environment.TickCount;
                    firstTimer.TraceEvent(TraceEventType.Information, 0, "StartGcDump: start GC dump took {0}ms", endTicks - startTicks);
                }
                else
                {
                    firstTimer.TraceEvent(TraceEventType.Information, 0, "StartGcDump: dump utility {0} not found, not doing dump", @"C:\PRIRORA\Utils\PerfView.exe");
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Pauses the current thread to allow a detailed gc dump to take place.
        /// </summary>
        internal void HideToolbox()
        {
            if (rootHandler != null)
            {
                var startTicks = Environment.TickCount;
                // Blocks the caller for up to 300000 ms. A dump still running after that is
                // killed.
                int waitMs = 300000; // 5mins
                var result = rootHandler.WaitForExit(waitMs);
                var endTicks = Environment.TickCount;
                firstTimer.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "WaitForGcDump: waited {0}ms for GC dump process for \"{1}\" to {2}.",
                    endTicks - startTicks,
                    pathInitialized,
                    result ? "complete" : "fail to exit");

                if (!rootHandler.HasExited)
                {
                    rootHandler.Kill();
                }

                rootHandler.Dispose();
                rootHandler = null;
                pathInitialized = null;
            }
            else
            {
                firstTimer.TraceEvent(TraceEventType.Information, 0, "WaitForGcDump: cannot wait for dump process as it is null.");
            }
        }

        /// <summary>
        /// Write memory stats for this process to console.
        /// </summary>
        public void ClonePane()
        {
            try
            {
                if (nameMap == null)
                {
                    Console.WriteLine("Can't get memory stats for \"{0}\" as it is not running or we are not attached.", ProcessName);
                    return;
                }

                // Process caches its counters, and Refresh makes the figures below current. Any
                // failure, such as an exited process, is logged instead of thrown.
                nameMap.Refresh();
                Console.WriteLine("Memory stats for \"{0}\"", nameMap);
                Console.WriteLine("  Peak physical memory usage: {0}", MemoryStrings.GetSizeReadable(nameMap.PeakWorkingSet64));
                Console.WriteLine("  Physical memory usage: {0}", MemoryStrings.GetSizeReadable(nameMap.WorkingSet64));
                Console.WriteLine("  Base priority: {0}", nameMap.BasePriority);
                Console.WriteLine("  Priority class: {0}", nameMap.PriorityClass);
                Console.WriteLine("  User processor time: {0}", nameMap.UserProcessorTime);
                Console.WriteLine("  Privileged processor time: {0}", nameMap.PrivilegedProcessorTime);
                Console.WriteLine("  Total processor time: {0}", nameMap.TotalProcessorTime);
                Console.WriteLine("  PagedSystemMemorySize64: {0}", MemoryStrings.GetSizeReadable(nameMap.PagedSystemMemorySize64));
                Console.WriteLine("  PagedMemorySize64: {0}", MemoryStrings.GetSizeReadable(nameMap.PagedMemorySize64));
            }
            catch (Exception ex)
            {
                firstTimer.TraceEvent(TraceEventType.Error, 0, "ShowMemoryStats: Failed to show memory stats for \"{0}\" got exception: {1}", ProcessName, ex);
            }
        }
        #endregion
    }
}
