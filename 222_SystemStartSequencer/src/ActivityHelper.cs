/*
 * Manages one external executable. It can launch it with an argument string it builds up, find an
 * already running copy by matching the process name and its WMI command line, attach to that copy,
 * or wait for it to exit and then kill it. SaveOutline is the main entry. It first checks running
 * copies for a trailing restart flag, then attaches to a matching instance, and otherwise starts a
 * new process, fresh or with the restart flag. StartProcess, Check, Attach, WaitForProcessExit and
 * FreeActivity lock on the instance around the held Process. Separate helpers launch stack and
 * heap dump tools against the running process, and matching methods wait for those tools
 * afterwards.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Collections.Generic;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    /// <summary>
    /// Owns at most one Process at a time in the process field. Disposing it runs Check, which
    /// waits for the held process to exit, then kills it if needed, and raises
    /// containerInitialized.
    /// </summary>
    public class ActivityHelper : BookmarkResolver, IDisposable
    {
        /// <summary>
        /// Milliseconds that Check waits for the held process to exit on its own before killing it.
        /// </summary>
        private const int ExitTimeout                             = 5000;
        /// <summary>
        /// Upper bound in milliseconds on how long StartProcess polls for the new process to appear
        /// with matching arguments.
        /// </summary>
        private const int StartTimeout                            = 5000; //ms
        /// <summary>
        /// Appended to Arguments, leading space included, when a restart happens.
        /// CheckExistingProcessesForRestartFlag recognises it only as the final suffix of a running
        /// process's arguments.
        /// </summary>
        private const string RestartFlag                = " -R";
        /// <summary>
        /// The instance number follows this text directly and runs up to the next '-' or the end of
        /// the command line, for example "-appInstanceNum:2 -x" gives 2.
        /// </summary>
        private const string InstanceNumberFlag         = "-appInstanceNum:";

        /// <summary>
        /// Static, so every instance writes to the same trace source.
        /// </summary>
        private static readonly SeverityTraceSource Log                          = new SeverityTraceSource("RunnableProcess", SourceLevels.Information);
        /// <summary>
        /// Raised by FormatDockingPane at the end of every Check call, even when no process was
        /// held.
        /// </summary>
        public event EventHandler containerInitialized;
        /// <summary>
        /// Writes the launch settings and current state to the console, each line prefixed by
        /// nameInstance. It then passes the prefix, indented by two spaces, to
        /// processLayout.CleanCommand for the metrics section.
        /// </summary>
        public void CloseAssistant(string nameInstance)
        {
            Console.WriteLine("{0}Working Directory {1}", nameInstance, WorkingDirectory);
            Console.WriteLine("{0}File Name {1}", nameInstance, FileName);
            Console.WriteLine("{0}Arguments \"{1}\"", nameInstance, Arguments);
            Console.WriteLine("{0}Process Name {1}", nameInstance, ProcessName);
            Console.WriteLine("{0}Redirect Output {1}", nameInstance, redirectOutput);
            Console.WriteLine("{0}Started {1}", nameInstance, started);
            Console.WriteLine("{0}Is Running {1}", nameInstance, FreeActivity);
            Console.WriteLine("{0}Metrics:", nameInstance);

            processLayout.CleanCommand("  " + nameInstance);
        }

        public string WorkingDirectory                                  { get; set; }

        public string FileName                                                 { get; private set; }

        private string Arguments                       { get; set; }

        private string ProcessName                                  { get; set; }

        /// <summary>
        /// True when a Process is held and either it has not been started or it has not exited.
        /// Testing started first keeps HasExited from being read on a Process object that was never
        /// started, where it would throw.
        /// </summary>
        public bool FreeActivity
        {
            get
            {
                lock (this)
                {
                    return process != null && (!started || !process.HasExited);
                }
            }
        }

        /// <summary>
        /// nameInstance is the executable path and handlerHandle the initial argument string.
        /// ProcessName strips directory and extension, so "C:\Apps\Foo.exe" gives "Foo", the name
        /// that GetProcessesByName searches for.
        /// </summary>
        public ActivityHelper(string nameInstance, string handlerHandle, bool childOutput, ProcessLayout queryMap)
        {
            FileName           = nameInstance;
            Arguments       = handlerHandle;
            ProcessName                = Path.GetFileNameWithoutExtension(nameInstance);
            redirectOutput   = childOutput;
            processLayout = queryMap;
            // Starting false means the first launch from SaveOutline goes through SortPage without
            // the restart flag.
            started                  = false;
        }

        /// <summary>
        /// Example: with Arguments "-a -b", adding "-b" checks whether "-a -b " contains " -b " and
        /// leaves the string as it is, while adding "-c" gives "-a -b -c".
        /// </summary>
        public void SearchView(string nameInstance)
        {
            nameInstance = " " + nameInstance;
            // The leading space separates it from existing arguments. If the whole argument is already
            // present, Arguments is left unchanged.
            if (!(Arguments + " ").Contains(nameInstance + " ")) Arguments += nameInstance;
            Log.TraceEvent(TraceEventType.Information, 0, "SetCommandLineArg: Added command line arg" + nameInstance + " to start up command line arguments, they are now " + Arguments);
        }

        /// <summary>
        /// Example: with Arguments "-a -bc -b", removing "-b" turns "-a -bc -b " into "-a -bc " and
        /// then trims the appended space to "-a -bc". If only " -bc" matched the first test,
        /// Replace changes nothing and the trim just takes off the added space again.
        /// </summary>
        public void UncheckAspect(string nameInstance)
        {
            nameInstance = " " + nameInstance;
            // Only whole arguments are removed; a longer argument sharing the prefix is kept.
            if (Arguments.Contains(nameInstance))
            {
                Arguments = (Arguments + " ").Replace(nameInstance + " ", " ");
                Arguments = Arguments.Substring(0, Arguments.Length - 1);
            }
            Log.TraceEvent(TraceEventType.Information, 0, "RemoveCommandLineArg: Removed command line arg" + nameInstance + " from start up command line arguments, they are now " + Arguments);
        }

        /// <summary>
        /// A plain start. StartProcess(false) never appends the restart flag.
        /// </summary>
        public void SortPage()
        {
            StartProcess(false);
        }

        /// <summary>
        /// A restart. The flag is appended only if the shared layout is not already marked
        /// Restarted.
        /// </summary>
        public void FindMenuItem()
        {
            StartProcess(true);
        }

        /// <summary>
        /// Any previously held process is torn down first. The new process is then launched with
        /// the current Arguments, and the method polls until a running process with those exact
        /// arguments can be found.
        /// </summary>
        private void StartProcess(bool restart)
        {
            lock (this)
            {
                try
                {
                    if (process != null)
                    {
                        // Check waits for the old process and may kill it; it also raises
                        // containerInitialized before the new launch.
                        Check();
                    }

                    // Restarted lives on the shared processLayout, so " -R" is added at most once
                    // while that flag stays set. Arguments keeps the suffix, so later ExitView
                    // comparisons expect it on the running process.
                    if (!processLayout.Restarted && restart)
                    {
                        processLayout.Restarted = true;
                        Arguments         += RestartFlag;
                    }

                    process = new Process();

                    var processStartInfo = new ProcessStartInfo
                    {
                        CreateNoWindow         = true, UseShellExecute = false, FileName = FileName,
                        WindowStyle            = ProcessWindowStyle.Hidden, Arguments = Arguments,
                        RedirectStandardOutput = redirectOutput, RedirectStandardError = redirectOutput,
                        RedirectStandardInput  = false
                    };

                    // When no directory is set, the ProcessStartInfo default is used and the child
                    // inherits this process's current directory.
                    if (!String.IsNullOrWhiteSpace(WorkingDirectory))
                        processStartInfo.WorkingDirectory = WorkingDirectory;

                    Log.TraceEvent(TraceEventType.Information, 0, "Start: {0} process with name \"{1}\" in working directory \"{2}\"",
                                            restart
                                                ? "restarting"
                                                : "starting", FileName,
                                            WorkingDirectory);
                    process.StartInfo = processStartInfo;

                    // These handlers receive lines only when redirection is on and the
                    // Begin*ReadLine calls below have run.
                    process.OutputDataReceived += OnOutputDataReceived;
                    process.ErrorDataReceived  += OnErrorDataReceived;
                    try
                    {
                        process.Start();
                    }
                    catch
                    {
                        // A launch that fails leaves no process held.
                        process.Dispose();
                        process = null;
                        // The rethrow only reaches the outer catch below, which logs it. Callers
                        // of StartProcess therefore never see the failure.
                        throw;
                    }
                    // BeginErrorReadLine and BeginOutputReadLine throw on streams that were not
                    // redirected, so they are called only when redirection is on.
                    if (redirectOutput)
                    {
                        process.BeginErrorReadLine();
                        process.BeginOutputReadLine();
                    }

                    // Set only after Start succeeds. From here FreeActivity reads HasExited, and
                    // SaveOutline takes the restart path on later calls.
                    started = true;

                    // Polls ExitView every 500 ms until a matching instance shows up or
                    // StartTimeout passes. For example, a match on the third check ends the wait
                    // after about 1000 ms. The result of ExitView is not checked, and the loop
                    // just runs out of time when nothing matches.
                    var startTime          = Environment.TickCount;
                    Process[] processInstances;
                    ExitView(out processInstances);
                    while (processInstances.Length == 0 && Environment.TickCount < startTime + StartTimeout)
                    {
                        Thread.Sleep(500);
                        ExitView(out processInstances);
                    }

                    // The time is logged whether or not a match was found, so a logged 5000ms or
                    // more means the poll timed out.
                    var finishTime = Environment.TickCount;
                    Log.TraceEvent(TraceEventType.Information, 0, "Start: waited {0}ms for \"{1}\" to {2}",
                                            finishTime                 - startTime, FileName, restart
                                                                                                      ? "restart"
                                                                                                      : "start");
                }
                catch (Exception ex)
                {
                    // Launch and lookup errors end here and are only logged. The method returns
                    // normally, and any process field left set by a partial run stays held.
                    Log.TraceEvent(TraceEventType.Error, 0, "Start: cannot {0} \"{1}\" in working directory \"{2}\" because \"{3}\"",
                                            restart ? "restart" : "start", FileName, WorkingDirectory, ex.Message);
                }
            }
        }

        /// <summary>
        /// Does not ask the process to close. It waits up to ExitTimeout for it to exit on its own,
        /// kills it if it is still running, and then releases the handle.
        /// </summary>
        public void Check()
        {
            lock (this)
            {
                if (process != null)
                {
                    if (!process.HasExited)
                    {
                        Log.TraceEvent(TraceEventType.Information, 0, "Stop: wait for process ID {0}, name {1} to exit", process.Id, process.ProcessName);

                        // Re-enters the same lock from inside this one, which Monitor allows on
                        // the same thread.
                        WaitForProcessExit(ExitTimeout);
                        if (!process.HasExited)
                        {
                            Log.TraceEvent(TraceEventType.Information, 0, "Stop: killing process ID {0}, name {1}", process.Id, process.ProcessName);
                            process.Kill();
                        }
                    }

                    // Dispose releases only the handle. By this point the process has exited or
                    // been killed.
                    process.Dispose();
                    process = null;
                }
            }

            // Runs outside the lock, so subscribers are not called while the instance is locked.
            FormatDockingPane();
        }

        protected virtual void FormatDockingPane()
        {
            // Copying the delegate to a local keeps an unsubscribe between the null test and the
            // call from causing a null reference.
            var onReset = containerInitialized;
            onReset?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Takes over an already running process instead of starting one. If the held process has
        /// the same Id it is simply replaced without a teardown; a different held process is
        /// checked first.
        /// </summary>
        private void Attach(Process existingProcess)
        {
            Log.TraceEvent(TraceEventType.Information, 0, "Attach: attach to process ID {0} name \"{1}\"", existingProcess.Id, existingProcess.ProcessName);

            lock (this)
            {
                if (process != null && process.Id != existingProcess.Id)
                    Check();

                process                   = existingProcess;
                // Marks it started so FreeActivity reads its exit state and later SaveOutline
                // calls use the restart path.
                started = true;
            }

            DiskLoader.RemoveView.FreeActivity(processLayout.Id);
        }

        /// <summary>
        /// Queries WMI Win32_Process for the CommandLine of one process id. The list usually holds
        /// zero or one entry, and an entry can be null when the property is null. On any exception
        /// the list is kept as filled so far and false is returned.
        /// </summary>
        static private bool GetCommandLines(int processId, out List<string> commandLines)
        {
            var success = true;

            commandLines = new List<string>();
            try
            {
                using (var query = new ManagementObjectSearcher(string.Format("select CommandLine from Win32_Process where ProcessId='{0}'", processId)))
                {
                    using (var matches = query.Get())
                    {
                        commandLines.AddRange(matches.OfType<ManagementObject>().Select(match => (string)match["CommandLine"]));
                    }
                }
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "GetCommandLine: failed with \"{0}\"", exception.Message);
                success = false;
            }

            return success;
        }

        private bool GetCommandLineArguments(int processId, out string arguments, bool verbose = false)
        {
            // Stays null whenever the command line is missing, blank, or has no quoted ".exe"
            // path.
            arguments = null;
            try
            {
                var      messageType = TraceEventType.Verbose;
                if (verbose) messageType = TraceEventType.Information;

                List<string> commandLines;
                // A failed lookup still runs the parsing below on an empty list, so arguments
                // stays null and false comes back.
                var          success      = GetCommandLines(processId, out commandLines);
                var          commandLine = commandLines.FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(commandLine))
                {
                    Log.TraceEvent(messageType, 0, "GetCommandLineArguments got \"{0}\"", commandLine);
                    // Arguments are taken from one character past the closing quote of a quoted
                    // .exe path, e.g. "C:\Apps\Foo.exe" -a -b gives "-a -b". An unquoted path
                    // leaves arguments null. A command line ending right at the quote gives empty
                    // arguments.
                    var index = commandLine.IndexOf(".exe\"", StringComparison.Ordinal);
                    // The ordinal search is case sensitive, so a path ending in .EXE" is not found
                    // and arguments stays null.
                    if (index > 0)
                    {
                        var start = index + ".exe\"".Length + 1;
                        arguments = start <= commandLine.Length ? commandLine.Substring(start) : string.Empty;
                    }
                }

                return success;
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "GetCommandLineArguments: Failed with {0}", exception.Message);
                return false;
            }
        }

        /// <summary>
        /// Collects running processes named ProcessName whose arguments match Arguments. The array
        /// always holds whatever was collected, and the return value is false if a command line
        /// lookup or the enumeration failed. A failed lookup stops the scan early, so later
        /// processes are not checked.
        /// </summary>
        public bool ExitView(out Process[] nameInstance, bool handlerHandle=false)
        {
            var sucess    = true;
            var instances = new List<Process>();
            try
            {
                var messageType = TraceEventType.Verbose;
                if (handlerHandle) messageType = TraceEventType.Information;
                Log.TraceEvent(messageType, 0, "GetProcess: for process with name \"{0}\"", ProcessName);
                foreach (var runningProcess in Process.GetProcessesByName(ProcessName))
                {
                    if (!runningProcess.HasExited)
                    {
                        string commandLineArguments;
                        sucess = GetCommandLineArguments(runningProcess.Id, out commandLineArguments, handlerHandle);
                        if (!sucess) break;
                        Log.TraceEvent(messageType, 0, "GetProcess: for process with name \"{0}\" found one with args \"{1}\"", ProcessName, commandLineArguments);
                        // && binds tighter than ||, so a process matches when both argument
                        // strings are null, empty or blank, for example null and "", or when the
                        // two are exactly equal.
                        if (String.IsNullOrWhiteSpace(commandLineArguments) && String.IsNullOrWhiteSpace(Arguments) || commandLineArguments == Arguments)
                        {
                            Log.TraceEvent(messageType, 0, "GetProcess: for process with name \"{0}\" args match with \"{1}\" so add to list.", ProcessName, Arguments);
                            instances.Add(runningProcess);
                        }
                        else if (commandLineArguments != null && !ProcessUtil.Check && !ProcessUtil.TestServer && commandLineArguments.Contains("-ssss") && Arguments.Contains("-ssss") && InstanceNumbersMatch(commandLineArguments, Arguments))
                        {
                            // Found a process with similar arguments so assume its the same one!
                            Log.TraceEvent(messageType, 0, "GetProcess: for process with name \"" +
                                                                     ProcessName +
                                                                     "\" the \"-ssss\" arg was found in the monitor command line args and the detected running process args, so replacing all monitor args with detected running process args and adding process to list.");
                            // From here on, Arguments is the running process's string. Later exact
                            // comparisons, restart suffix checks and new launches all use it.
                            Arguments = commandLineArguments;
                            instances.Add(runningProcess);
                        }
                        else
                        {
                            Log.TraceEvent(messageType, 0, "GetProcess: for process with name \"{0}\" args DON'T match with \"{1}\".", ProcessName, Arguments);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "GetProcess: Failed with {0}", exception.Message);
                sucess = false;
            }

            // Filled even after an exception, so callers may see a partial list along with false.
            nameInstance = instances.ToArray();
            return sucess;
        }

        /// <summary>
        /// Returns true when neither command line has the flag and false when only one has it,
        /// since TryGetInstanceNum then fails for the other. When both have it, the parsed numbers
        /// must be equal: "-appInstanceNum:2 -x" against "-appInstanceNum:2" matches.
        /// </summary>
        private bool InstanceNumbersMatch(string commandLine, string commandLine2)
        {
            // Do they match in those command line flag? if nor return true as we do not care
            if (!commandLine.Contains(InstanceNumberFlag) && !commandLine2.Contains(InstanceNumberFlag)) return true;

            int appInstance1, appInstance2;
            // The flag is on both command line so we need to make sure the instance numbers match or dont exist..
            if (TryGetInstanceNum(commandLine, out appInstance1) && TryGetInstanceNum(commandLine2, out appInstance2))
            {
                return appInstance1 == appInstance2;
            }

            return false;
        }

        /// <summary>
        /// Reads only the first occurrence of the flag. Example: "-a -appInstanceNum:3 -b" leaves
        /// "3 " after cutting at the next '-', which TrimEnd and TryParse turn into 3.
        /// "-appInstanceNum:-3" cuts at its own minus sign, leaving an empty string that fails to
        /// parse.
        /// </summary>
        private bool TryGetInstanceNum(string commandLine, out int appInstance)
        {
            // Check each command line...
            if (!commandLine.Contains(InstanceNumberFlag))
            {
                appInstance = -1;
                return false;
            }

            var instanceText = commandLine.Substring(commandLine.IndexOf(InstanceNumberFlag, StringComparison.Ordinal) + InstanceNumberFlag.Length);
            var nextFlagIndex = instanceText.IndexOf("-", StringComparison.Ordinal);
            if (nextFlagIndex >= 0) instanceText = instanceText.Substring(0, nextFlagIndex);
            if (!Int32.TryParse(instanceText.TrimEnd(), out appInstance))
            {
                Log.TraceEvent(TraceEventType.Error, 0, "TryGetInstanceNum: The instance number flag was detected on process " + ProcessName + " but unable to read the number into an int");
                appInstance = -1;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks for a running copy whose arguments are this object's Arguments followed by the
        /// restart suffix. Example: with Arguments "-a" and a running "-a -R", the prefix "-a"
        /// matches, the layout is marked Restarted and Arguments becomes "-a -R", so ExitView's
        /// exact comparison then finds that process.
        /// </summary>
        private bool CheckExistingProcessesForRestartFlag()
        {
            Log.TraceEvent(TraceEventType.Information, 0, "CheckExistingProcessesForRestartFlag: check existing \"{0}\" processes for \"{1}\" argument", ProcessName, RestartFlag);
            var success = true;
            try
            {
                foreach (var runningProcess in Process.GetProcessesByName(ProcessName))
                {
                    if (!runningProcess.HasExited)
                    {
                        string commandLineArguments;
                        // success is overwritten for each process, so the return value reflects
                        // only the last lookup and any exception.
                        success = GetCommandLineArguments(runningProcess.Id, out commandLineArguments);
                        if (!string.IsNullOrWhiteSpace(commandLineArguments) && commandLineArguments.Length >= RestartFlag.Length)
                        {
                            var suffixArguments = commandLineArguments.Substring(commandLineArguments.Length - RestartFlag.Length);
                            if (suffixArguments == RestartFlag)
                            {
                                Log.TraceEvent(TraceEventType.Information, 0, "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" containing \"{2}\"", ProcessName, commandLineArguments, suffixArguments);
                                if (commandLineArguments.Substring(0, commandLineArguments.Length - RestartFlag.Length) == Arguments)
                                {
                                    Log.TraceEvent(TraceEventType.Information, 0, "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" which matches our Arguments. Marking as restarted.", ProcessName, commandLineArguments);
                                    processLayout.Restarted = true;
                                    Arguments += RestartFlag;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "CheckExistingProcessesForRestartFlag: Failed with {0}", exception.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// The order matters. The restart check may first append " -R" to Arguments, so the
        /// ExitView lookup that follows compares against the string the running copy was actually
        /// launched with.
        /// </summary>
        public void SaveOutline()
        {
            var success = true;
            if (!processLayout.Restarted)
            {
                success = CheckExistingProcessesForRestartFlag();
            }

            // Nothing is started when either lookup fails, so a WMI failure leaves the process
            // neither attached nor launched.
            if (!success)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "AttachOrStart: Failed to check existing process for restart flag.");
                return;
            }

            Process[] instances;
            success = ExitView(out instances, true);
            if (!success)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "AttachOrStart: Failed to get processes");
                return;
            }

            if (instances.Length > 0)
            {
                Log.TraceEvent(TraceEventType.Information, 0, "AttachOrStart: Found existing process for {0}", processLayout.Id);
                // Only the first match is attached; any other matching processes are left alone.
                Attach(instances[0]);
                return;
            }

            // started is never reset to false, so after any earlier start or attach, even one that
            // was later checked, this launch takes the restart path.
            if (started )
            {
                FindMenuItem();
            }
            else
            {
                SortPage();
            }
        }

        private void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // e.Data is null when the stream closes, and Console.WriteLine then writes an empty
            // line.
            Console.WriteLine(e.Data);
        }

        private void OnOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            Console.WriteLine(e.Data);
        }

        /// <summary>
        /// stopped starts true, so a process that had already exited is logged as a success with
        /// the elapsed ticks. Nothing happens when no process is held.
        /// </summary>
        private void WaitForProcessExit(int timeout)
        {
            var stopped = true;
            lock (this)
            {
                if (process != null)
                {
                    var beforeExit = Environment.TickCount;
                    if (!process.HasExited)
                    {
                        stopped = process.WaitForExit(timeout);
                    }

                    var afterExit = Environment.TickCount;
                    Log.TraceEvent(TraceEventType.Information, 0, "Wait for exit for \"{0}\" took {1} success {2}", process.ProcessName, afterExit - beforeExit, stopped);
                }
            }

        }

        public void Dispose()
        {
            // Disposing therefore may wait up to ExitTimeout, may kill the process, and raises
            // containerInitialized. The dump tool processes are not touched here.
            Check();
        }



        private void DumpDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                // Reads the field once into a local because ResolvePage sets it to null. Locking
                // the list covers the output and error callbacks, which can arrive on different
                // threads.
                var lines = stackDumpLines;
                if (lines != null)
                {
                    lock (lines)
                    {
                        lines.Add(e.Data);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "DumpDataReceived: failed with exception: {0}", exception);
            }
        }

        /// <summary>
        /// Launches an external stack dump tool against the held process, passing its id, and
        /// collects all of its output lines into stackDumpLines. It does nothing unless a running
        /// process is held and ProcessBitness is not the default value. It does not wait;
        /// ResolvePage must be called afterwards to collect the output and release the tool
        /// process.
        /// </summary>
        internal void CopyDomain()
        {
            if (process != null && !process.HasExited)
            {
                if (processLayout.ProcessBitness != default(Window))
                {
                    Log.TraceEvent(TraceEventType.Information, 0, "StartStackDump: attempt to attach to process ID {0} name \"{1}\" to get a stack trace", process.Id, process.ProcessName);
                    var startTime = Environment.TickCount;
                    stackDumpProcessName = process.ProcessName;
                    stackDumpLines = new List<string>();
                    stackDumpProcess = new Process();
                    var processStartInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = processLayout.ProcessBitness ==
                                    Window.handlerHandle
                            ? "StackDumpx86.exe"
                            : "StackDumpx64.exe",
                        Arguments = process.Id.ToString(CultureInfo.InvariantCulture),
                        RedirectStandardOutput = true,
                        RedirectStandardInput = false,
                        RedirectStandardError = true
                    };
                    stackDumpProcess.StartInfo = processStartInfo;
                    stackDumpProcess.OutputDataReceived +=
                        DumpDataReceived;
                    stackDumpProcess.ErrorDataReceived +=
                        DumpDataReceived;
                    stackDumpProcess.Start();
                    stackDumpProcess.BeginErrorReadLine();
                    stackDumpProcess.BeginOutputReadLine();
                    var finishTime = Environment.TickCount;
                    Log.TraceEvent(TraceEventType.Information, 0, "StartStackDump: start stack trace took {0}ms", finishTime - startTime);
                }
            }
        }

        /// <summary>
        /// Waits up to 2000 ms for the dump tool, kills it if it is still running, and then prints
        /// every collected line between the start and end trace markers.
        /// </summary>
        internal void ResolvePage()
        {
            if (stackDumpProcess != null)
            {
                var startTime = Environment.TickCount;
                var waitSucceeded = stackDumpProcess.WaitForExit(2000);
                var finishTime = Environment.TickCount;
                Log.TraceEvent(TraceEventType.Information, 0, "WaitForStackDumpAndShow: waited {0}ms for stack trace process for \"{1}\" to {2}.", finishTime - startTime, stackDumpProcessName, waitSucceeded ? "complete" : "fail to exit");
                if (!stackDumpProcess.HasExited)
                {
                    stackDumpProcess.Kill();
                }
                stackDumpProcess.Dispose();
                stackDumpProcess = null;
                var stack = stackDumpLines;
                // The field is cleared before printing, so late callbacks find null and drop their
                // lines instead of changing the list being enumerated.
                stackDumpLines = null;
                Log.TraceEvent(TraceEventType.Information, 0, "#### Stack trace for \"{0}\" starts... ####", stackDumpProcessName);
                foreach (var line in stack)
                {
                    Console.WriteLine(line);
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
        /// Starts a heap snapshot of the held process by name with an external utility and returns
        /// true only when that utility was launched. A missing utility or no running process gives
        /// false.
        /// </summary>
        internal bool CleanProject()
        {
            var result = false;

             if (process != null && !process.HasExited)
             {
                Log.TraceEvent(TraceEventType.Information, 0, "StartGcDump: attempt to GC dump process ID {0} name \"{1}\"", process.Id, process.ProcessName);
                if (File.Exists("C:\\PRIRORA\\Utils\\PerfView.exe"))
                {
                    var startTime = Environment.TickCount;
                    // The old log file is deleted first so the log only holds output from this
                    // run.
                    if (File.Exists("C:\\PRIRORA\\PerfView.log"))
                    {
                        File.Delete("C:\\PRIRORA\\PerfView.log");
                    }
                    // Produces a name like "Foo_yyyy_MM_dd_HH_mm_ss.gcdump" under C:\PRIRORA.
                    var dumpFile = string.Format("{0}_{1}.gcdump", process.ProcessName, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));
                    dumpFile = Path.Combine("C:\\PRIRORA", dumpFile);
                    gcDumpProcessName = process.ProcessName;
                    gcDumpProcess = new Process();
                    // The arguments are a log file switch, the HeapSnapshot command, the process
                    // name and the output path, each quoted where it may contain spaces.
                    var processStartInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true, UseShellExecute = false, FileName = "C:\\PRIRORA\\Utils\\PerfView.exe",
                        Arguments =
                        $"/logFile={"C:\\PRIRORA\\PerfView.log"} HeapSnapshot \"{process.ProcessName}\" \"{dumpFile}\"", RedirectStandardOutput = false,
                        RedirectStandardInput = false, RedirectStandardError = false
                    };
                    gcDumpProcess.StartInfo = processStartInfo;
                    gcDumpProcess.Start();
                    result = true;
                    var finishTime = Environment.TickCount;
                    Log.TraceEvent(TraceEventType.Information, 0, "StartGcDump: start GC dump took {0}ms", finishTime - startTime);
                }
                else
                {
                    Log.TraceEvent(TraceEventType.Information, 0, "StartGcDump: dump utility {0} not found, not doing dump", "C:\\PRIRORA\\Utils\\PerfView.exe");
                }
             }
            return result;
        }

        /// <summary>
        /// Waits up to 300000 ms, five minutes, for the snapshot utility started by CleanProject,
        /// kills it if it is still running, and clears both related fields.
        /// </summary>
        internal void DetachCommand()
        {
            if (gcDumpProcess != null)
            {
                var startTime = Environment.TickCount;
                var waitSucceeded = gcDumpProcess.WaitForExit(300000);
                var finishTime = Environment.TickCount;
                Log.TraceEvent(TraceEventType.Information, 0, "WaitForGcDump: waited {0}ms for GC dump process for \"{1}\" to {2}.", finishTime - startTime, gcDumpProcessName, waitSucceeded ? "complete" : "fail to exit");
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
                Log.TraceEvent(TraceEventType.Information, 0, "WaitForGcDump: cannot wait for dump process as it is null.");
            }
        }


        /// <summary>
        /// Prints memory and CPU figures for the held process. Any exception, such as reading these
        /// properties after the process exited, is logged instead of thrown.
        /// </summary>
        public void UpdateMenuItem()
        {
            try
            {
                if (process == null)
                {
                    Console.WriteLine( "Can't get memory stats for \"{0}\" as it is not running or we are not attached.", ProcessName );
                    return;

                }
                // Refresh discards cached process information so the figures below are current.
                process.Refresh();
                Console.WriteLine("Memory stats for \"{0}\"", process);
                Console.WriteLine("  Peak physical memory usage: {0}",             process.PeakWorkingSet64.ReplaceCondition());
                Console.WriteLine("  Physical memory usage: {0}",                  process.WorkingSet64.ReplaceCondition());
                Console.WriteLine("  Base priority: {0}",                          process.BasePriority);
                Console.WriteLine("  Priority class: {0}",                         process.PriorityClass);
                Console.WriteLine("  User processor time: {0}",                    process.UserProcessorTime);
                Console.WriteLine("  Privileged processor time: {0}",              process.PrivilegedProcessorTime);
                Console.WriteLine("  Total processor time: {0}",                   process.TotalProcessorTime);
                Console.WriteLine("  PagedSystemMemorySize64: {0}",                process.PagedSystemMemorySize64.ReplaceCondition());
                Console.WriteLine("  PagedMemorySize64: {0}",                      process.PagedMemorySize64.ReplaceCondition());
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "ShowMemoryStats: Failed to show memory stats for \"{0}\" got exception: {1}", ProcessName, exception);
            }
        }

        /// <summary>
        /// Only the constructor sets this false; StartProcess and Attach set it true.
        /// </summary>
        private bool started;
        private Process process;
        private Process stackDumpProcess;
        private string stackDumpProcessName;
        /// <summary>
        /// Non-null only between CopyDomain and ResolvePage. DumpDataReceived adds lines to it
        /// while it is set.
        /// </summary>
        private List<string> stackDumpLines;
        private Process gcDumpProcess;
        private string gcDumpProcessName;
        /// <summary>
        /// Fixed at construction and applied to every launch by StartProcess.
        /// </summary>
        private readonly bool redirectOutput;
        /// <summary>
        /// Shared with the caller; its Restarted flag limits the restart suffix to one addition
        /// while it stays set.
        /// </summary>
        private readonly ProcessLayout processLayout;
    }
}
