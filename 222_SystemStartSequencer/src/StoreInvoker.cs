/*
 * Starts, attaches to, stops and inspects one external executable for the add-in state object
 * passed to the constructor. AllocateSelection is the entry point. It looks for running processes
 * of the same name whose command-line arguments match, and attaches to the first one it finds. If
 * there is none, it starts the executable, or restarts it with a restart flag appended to the
 * arguments when this object has started it before. The owned Process handle is shared by most
 * methods and guarded by lock(this), which nested calls re-enter. Stack dumps and heap dumps run
 * as separate helper processes, each begun by one call and collected by a later one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace SystemStartSequencer
{
    /// <summary>
    /// Holds the launch settings of one executable plus the current Process handle; Dispose stops
    /// that handle but does not touch the stack or heap dump helpers.
    /// </summary>
    public class StoreInvoker : SymbolSet, IDisposable
    {
        /// <summary>
        /// ProcessName is the file name without directory or extension, e.g. "C:\app\svc.exe" gives
        /// "svc", the form Process.GetProcessesByName needs when searching for running copies.
        /// </summary>
        public StoreInvoker(string fileName, string arguments, bool redirectOutput, AddinTree addSetting)
        {
            FileName = fileName;
            Arguments = arguments;
            ProcessName = Path.GetFileNameWithoutExtension(fileName);
            redirectStandardOutput = redirectOutput;
            addinTree = addSetting;
            started = false;
        }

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
        /// Read under the same lock as start, stop and attach, so it never sees a handle in the
        /// middle of being replaced or cleared.
        /// </summary>
        public bool SortActivator
        {
            get
            {
                lock (this)
                {
                    if (process == null) return false;

                    // A process that was attached and never started here is checked through
                    // HasExited as well. With no process at all the result is false.
                    if (!started) return !process.HasExited;

                    return !process.HasExited;
                }
            }
        }

        /// <summary>
        /// Prints this object's settings and live state, then the add-in state dump indented two
        /// spaces further.
        /// </summary>
        public void AllocateNode(string firstPadding)
        {
            Console.WriteLine("{0}Working Directory {1}", firstPadding, WorkingDirectory);
            Console.WriteLine("{0}File Name {1}", firstPadding, FileName);
            Console.WriteLine("{0}Arguments {1}", firstPadding, Arguments);
            Console.WriteLine("{0}Process Name {1}", firstPadding, ProcessName);
            Console.WriteLine("{0}Redirect Output {1}", firstPadding, redirectStandardOutput);
            Console.WriteLine("{0}Started {1}", firstPadding, started);
            Console.WriteLine("{0}Is Running {1}", firstPadding, SortActivator);
            Console.WriteLine("{0}Metrics:", firstPadding);

            addinTree.AddForm("  " + firstPadding);
        }

        /// <summary>
        /// Plain start: the restart flag is never appended on this path.
        /// </summary>
        public void PrintComponent()
        {
            StartOrRestartProcess(false);
        }

        public void RegisterPartition()
        {
            // Restart path: the restart flag may be appended, see StartOrRestartProcess.
            StartOrRestartProcess(true);
        }

        /// <summary>
        /// The whole start runs under lock(this), so no other caller can read or replace the handle
        /// while it is being stopped, recreated and launched.
        /// </summary>
        private void StartOrRestartProcess(bool restart)
        {
            lock (this)
            {
                bool pendingStart = false;
                try
                {
                    // An earlier started or attached handle is stopped first (wait, then kill), so
                    // at most one owned process exists; ReplaceResource re-enters the lock already
                    // held here.
                    if (process != null)
                    {
                        ReplaceResource();
                    }
                    // The flag is appended at most once because the shared Restarted flag is set
                    // together with it; e.g. Arguments "-port 5" becomes "-port 5 -R" and stays so
                    // on later restarts.
                    if (!addinTree.Restarted && restart)
                    {
                        addinTree.Restarted = true;
                        Arguments += RestartArgument;
                    }

                    process = new Process();
                    // pendingStart is true only between creating the Process and a successful
                    // Start, so the catch block disposes the handle only when nothing was
                    // launched; a failure later, during the wait, keeps the running process.
                    pendingStart = true;
                    ProcessStartInfo processStartInfo = new ProcessStartInfo()
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = FileName,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Arguments = Arguments,
                        RedirectStandardOutput = redirectStandardOutput,
                        RedirectStandardError = redirectStandardOutput,
                        RedirectStandardInput = false
                    };

                    // With a blank working directory the child starts in this process's current
                    // directory.
                    if (!string.IsNullOrWhiteSpace(WorkingDirectory))
                    {
                        processStartInfo.WorkingDirectory = WorkingDirectory;
                    }

                    logHandle.CopyComponent(TraceEventType.Information,
                                   0, 
                                   "Start: {0} process with name \"{1}\" in working directory \"{2}\"", 
                                   restart ? "restarting" : "starting",
                                   FileName,
                                   WorkingDirectory); 
                    process.StartInfo = processStartInfo;
                    // Handlers are attached before Start but only receive lines when redirection
                    // is on and the asynchronous reads below have begun.
                    process.OutputDataReceived += OnOutputDataReceived;
                    process.ErrorDataReceived += OnErrorDataReceived;
                    process.Start();
                    pendingStart = false;

                    // Output and error redirection share one flag from the constructor;
                    // BeginOutputReadLine and BeginErrorReadLine are only valid after Start.
                    if (redirectStandardOutput)
                    {
                        process.BeginErrorReadLine();
                        process.BeginOutputReadLine();
                    }

                    // started stays false if Start throws, so the next AllocateSelection with no
                    // match tries a plain start again instead of a restart.
                    started = true;
                    // Polls every 500 ms, for at most StartWaitTimeout (5000 ms), until a running
                    // process with this name and exactly these arguments is visible; the found
                    // handles only prove it is there and are disposed at once.
                    int startTicks = Environment.TickCount;
                    Process[] processes0;
                    BatchBuildReference(out processes0);
                    while (processes0.Length == 0 && Environment.TickCount < startTicks + StartWaitTimeout)
                    {
                        Thread.Sleep(500);
                        BatchBuildReference(out processes0);
                    }
                    foreach (Process found in processes0)
                    {
                        found.Dispose();
                    }
                    // The logged wait is the TickCount difference; e.g. a hit on the fourth check,
                    // after three 500 ms sleeps, logs about 1500 ms.
                    int finishTicks = Environment.TickCount;

                    logHandle.CopyComponent(TraceEventType.Information,
                                   0, 
                                   "Start: waited {0}ms for \"{1}\" to {2}", 
                                   finishTicks - startTicks, 
                                   FileName, 
                                   restart ? "restart" : "start");
                }
                catch (Exception exception)
                {
                    logHandle.CopyComponent(TraceEventType.Error, 
                                   0, 
                                   "Start: cannot {0} \"{1}\" in working directory \"{2}\" because \"{3}\"", 
                                   restart ? "restart" : "start",
                                   FileName,
                                   WorkingDirectory,
                                   exception.Message);
                    if (pendingStart && process != null)
                    {
                        process.Dispose();
                        process = null;
                    }
                }

            }
        }

        /// <summary>
        /// Stops the owned process by waiting up to StopWaitTimeout (5000 ms) for it to exit on its
        /// own, killing it if it is still running, then disposing and clearing the handle. With no
        /// handle it does nothing, so repeated calls, e.g. from Dispose, are harmless.
        /// </summary>
        public void ReplaceResource()
        {
            lock (this)
                if (process != null)
                {
                    if (!process.HasExited)
                    {
                        logHandle.CopyComponent(TraceEventType.Information,
                                       0, 
                                       "Stop: wait for process ID {0}, name {1} to exit", 
                                       process.Id,
                                       process.ProcessName);
                        WaitForExitWithTimeout(StopWaitTimeout);
                        if (!process.HasExited)
                        {
                            logHandle.CopyComponent(TraceEventType.Information,
                                           0, 
                                           "Stop: killing process ID {0}, name {1}", 
                                           process.Id,
                                           process.ProcessName);
                            process.Kill();
                        }
                    }

                    process.Dispose();
                    process = null;
                }
        }

        /// <summary>
        /// Takes ownership of a handle returned by BatchBuildReference, so the caller must not
        /// dispose it. A handle for a different process id is stopped first. started is left
        /// unchanged, so attaching does not by itself make later starts take the restart path.
        /// </summary>
        private void AttachProcessToThis(Process newProcess)
        {
            logHandle.CopyComponent(TraceEventType.Information,
                           0, 
                           "Attach: attach to process ID {0} name \"{1}\"", 
                           newProcess.Id,
                           newProcess.ProcessName);

            lock (this)
            {
                if (process != null && process.Id != newProcess.Id)
                {
                    ReplaceResource();
                }
                process = newProcess;
            }

            // Runs after the lock is released, with the add-in's Id.
            DatabaseSet.CleanContext.PrintComponent(addinTree.Id);
        }

        /// <summary>
        /// Queries WMI Win32_Process for the full command line of one process id; the list is
        /// normally empty or holds one entry, and an entry can be null, which the caller treats as
        /// no arguments. Returns false only when the query throws.
        /// </summary>
        private static bool TryGetCommandLine(int processId, out List<string> commandLineList)
        {
            bool success = true;
            commandLineList = new List<string>();
            try
            {
                using (var searcher = new ManagementObjectSearcher(String.Format("select CommandLine from Win32_Process where ProcessId='{0}'", processId))) 
                using (var objects = searcher.Get())
                    commandLineList.AddRange(objects.OfType<ManagementObject>().Select(@object => (string)@object["CommandLine"]));

            }
            catch (Exception e)
            {
                logHandle.CopyComponent(TraceEventType.Error, 
                               0, 
                               "GetCommandLine: failed with \"{0}\"",
                               e.Message);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Returns the text after the quoted executable path in args. args stays null when there is
        /// no command line or the path is not quoted, and the result follows TryGetCommandLine
        /// unless parsing throws.
        /// </summary>
        private bool TryGetCommandLineArguments(int processId, out string args, bool shouldShowOutput=false)
        {
            args = null;
            bool success;
            try
            {
                TraceEventType trace = TraceEventType.Verbose;
                if (shouldShowOutput)
                {
                    trace = TraceEventType.Information;
                }

                List<string> commandLineList;
                success = TryGetCommandLine(processId, out commandLineList);
                // See if we have anything at all
                string commandLine = commandLineList.FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(commandLine))
                {
                    logHandle.CopyComponent(trace,
                                   0, 
                                   "GetCommandLineArguments got \"{0}\"",
                                   commandLine);
                    // For "\"C:\app\svc.exe\" -port 5" the match is at index 11, so argsStart = 11
                    // + 5 + 1 = 17, skipping the closing quote and the space, and args is "-port
                    // 5"; with nothing after the quote argsStart exceeds the length and args is
                    // empty.
                    int indexOf = commandLine.IndexOf(".exe\"", StringComparison.Ordinal);
                    if (indexOf > 0)
                    {
                        int argsStart = indexOf + ".exe\"".Length + 1;
                        args = argsStart <= commandLine.Length ? commandLine.Substring(argsStart) : string.Empty;
                    }
                }
            }
            catch (Exception e)
            {
                logHandle.CopyComponent(TraceEventType.Error, 
                               0, 
                               "GetCommandLineArguments: Failed with {0}",
                               e.Message);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Finds running processes named ProcessName whose arguments equal Arguments exactly, or
        /// where both are blank. The caller owns the returned handles; every other handle obtained
        /// here is disposed. A failed command-line lookup stops the scan, so the array then holds
        /// only the matches found so far, together with a false result.
        /// </summary>
        public bool BatchBuildReference(out Process[] processes, bool shouldShowOutput = false)
        {
            bool success = true;
            List<Process> processList = new List<Process>();
            Process[] allProcesses = new Process[0];
            try
            {
                // shouldShowOutput raises logging for this search and its command-line lookups
                // from Verbose to Information.
                TraceEventType trace = TraceEventType.Verbose;
                if (shouldShowOutput)
                {
                    trace = TraceEventType.Information;
                }

                logHandle.CopyComponent(trace,
                               0, 
                               "GetProcess: for process with name \"{0}\"",
                               processName);

                allProcesses = Process.GetProcessesByName(processName);
                foreach (Process proc in allProcesses)
                {
                    if (!proc.HasExited)
                    {
                        string args;
                        success = TryGetCommandLineArguments(proc.Id, out args, shouldShowOutput);
                        if (!success)
                        {
                            break;
                        }
                        logHandle.CopyComponent(trace,
                                       0, 
                                       "GetProcess: for process with name \"{0}\" found one with args \"{1}\"",
                                       processName,
                                       args);

                        // Exact comparison, so "-port 5" does not match "-port 5 -R"; this is why
                        // Arguments carries the restart flag whenever a restarted copy is
                        // expected.
                        if ((string.IsNullOrWhiteSpace(args) && string.IsNullOrWhiteSpace(Arguments)) || args == Arguments)
                        {
                            logHandle.CopyComponent(trace,
                                           0, 
                                           "GetProcess: for process with name \"{0}\" args match with \"{1}\" so add to list.",
                                           processName,
                                           Arguments);
                            processList.Add(proc);
                        }
                        else
                        {
                            logHandle.CopyComponent(trace,
                                           0, 
                                           "GetProcess: for process with name \"{0}\" args DON'T match with \"{1}\".",
                                           processName,
                                           Arguments);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logHandle.CopyComponent(TraceEventType.Error, 
                               0, 
                               "GetProcess: Failed with {0}",
                               e.Message);
                success = false;
            }

            // Except compares Process objects by reference, so only handles not returned are
            // disposed; it runs after the catch so they are released on failure too.
            foreach (Process proc in allProcesses.Except(processList))
            {
                proc.Dispose();
            }

            processes = processList.ToArray();

            return success;
        }

        /// <summary>
        /// Looks for a running copy from an earlier restart: its arguments end in " -R" and the
        /// rest equals Arguments. On a match it sets Restarted and appends " -R", so the next
        /// BatchBuildReference matches that copy exactly. Example: Arguments "-port 5" and running
        /// args "-port 5 -R" give tail " -R" and prefix "-port 5", a match, and Arguments becomes
        /// "-port 5 -R". A second such copy then fails the prefix test, so the flag is appended
        /// once. Every handle found is disposed.
        /// </summary>
        private bool CheckExistingProcessesForRestartFlag()
        {
            logHandle.CopyComponent(TraceEventType.Information,
                           0, 
                           "CheckExistingProcessesForRestartFlag: check existing \"{0}\" processes for \"{1}\" argument",
                           ProcessName,
                           RestartArgument);

            bool success = true;
            Process[] existing = new Process[0];
            try
            {
                existing = Process.GetProcessesByName(ProcessName);
                foreach (Process proc in existing)
                {
                    if (!proc.HasExited)
                    {
                        string args;
                        success = TryGetCommandLineArguments(proc.Id, out args);
                        // The length test keeps the Substring start from going negative for
                        // arguments shorter than " -R".
                        if (!string.IsNullOrWhiteSpace(args) && args.Length >= RestartArgument.Length)
                        {
                            string tail = args.Substring(args.Length - RestartArgument.Length);
                            if (tail == RestartArgument)
                            {
                                logHandle.CopyComponent(TraceEventType.Information,
                                               0, 
                                               "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" containing \"{2}\"",
                                               ProcessName,
                                               args,
                                               tail);
                                if (args.Substring(0, args.Length - RestartArgument.Length) == Arguments)
                                {
                                    logHandle.CopyComponent(TraceEventType.Information,
                                                   0, 
                                                   "CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" which matches our Arguments. Marking as restarted.",
                                                   ProcessName,
                                                   args);

                                    // This means we matched an existing process, so we dont need to do a real restart i.e. just attach and mark as restarted
                                    addinTree.Restarted = true;

                                    Arguments += RestartArgument;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logHandle.CopyComponent(TraceEventType.Error, 
                               0, 
                               "CheckExistingProcessesForRestartFlag: Failed with {0}",
                               e.Message);
                success = false;
            }

            foreach (Process proc in existing)
            {
                proc.Dispose();
            }

            return success;
        }

        /// <summary>
        /// Attach-or-start. It runs the restart-flag search, then the argument-matched search, and
        /// attaches to the first match. With no match it starts the executable, or restarts it if a
        /// start succeeded here before. A failed search logs and returns without starting anything.
        /// </summary>
        public void AllocateSelection()
        {
            bool success = true;

            // Skipped once Restarted is set, since Arguments already ends with the flag then.
            if (!addinTree.Restarted)
            {
                // We might have a previously restarted process running so check for that before
                success = CheckExistingProcessesForRestartFlag();
            }

            if (!success)
            {
                logHandle.CopyComponent(TraceEventType.Error, 
                               0, 
                               "AttachOrStart: Failed to check existing process for restart flag.");
                return;
            }

            Process[] processes0;
            success = BatchBuildReference(out processes0, true);
            if (!success)
            {
                logHandle.CopyComponent(TraceEventType.Error, 
                               0, 
                               "AttachOrStart: Failed to get processes"); 
                return;
            }

            if (processes0.Length != 0)
            {
                logHandle.CopyComponent(TraceEventType.Information,
                               0, 
                               "AttachOrStart: Found existing process for {0}",
                               addinTree.Id); 
                // Only the first match is attached; the returned handles belong to this method, so
                // the others are disposed here.
                foreach (Process extra in processes0.Skip(1))
                {
                    extra.Dispose();
                }
                AttachProcessToThis(processes0[0]);
                return;
            }

            // started is set only by a successful start in StartOrRestartProcess, so the first
            // launch from this object has no restart flag and later ones take the restart path.
            if (started)
            {
                RegisterPartition();
            }
            else
            {
                PrintComponent();
            }
        }

        /// <summary>
        /// Each redirected line is echoed to the console; when a stream closes, e.Data is null and
        /// an empty line is written.
        /// </summary>
        private void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            Console.WriteLine(e.Data);
        }

        private void OnOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            Console.WriteLine(e.Data);
        }

        /// <summary>
        /// Waits at most timeout ms; success stays true when the process had already exited, so the
        /// log then reports true with a near-zero time. The lock is re-entered from
        /// ReplaceResource.
        /// </summary>
        private void WaitForExitWithTimeout(int timeout)
        {
            bool success = true;
            lock (this)
                if (process != null)
                {
                    int startTicks = Environment.TickCount;
                    if (!process.HasExited)
                    {
                        success = process.WaitForExit(timeout);
                    }
                    int finishTicks = Environment.TickCount;

                    logHandle.CopyComponent(TraceEventType.Information,
                                   0, 
                                   "Wait for exit for \"{0}\" took {1} success {2}", 
                                   process.ProcessName, 
                                   finishTicks - startTicks,
                                   success);
                }
        }

        /// <summary>
        /// Stops only the owned process; dump helpers need DisposeDrive or UncheckActivity.
        /// </summary>
        public void Dispose()
        {
            ReplaceResource();
        }

        /// <summary>
        /// Collects output and error lines of the stack dump helper. The field is copied to a local
        /// so that DisposeDrive clearing it cannot cause a null reference between the check and
        /// Add. The list is locked because both streams can raise events concurrently, and
        /// DisposeDrive locks the same list while printing.
        /// </summary>
        private void DumpDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                List<string> lines = stackDumpLines;
                if (lines != null)
                {
                    lock (lines) lines.Add(e.Data);
                }
            }
            catch (Exception exception)
            {
                logHandle.CopyComponent(TraceEventType.Error, 
                               0,
                               "DumpDataReceived: failed with exception: {0}",
                               exception);
            }
        }

        /// <summary>
        /// Starts the stack dump helper for the owned process when it is running and its bitness is
        /// known. The x86 or x64 helper is picked from ProcessBitness and given the process id,
        /// formatted with the invariant culture, as its only argument. Lines collect in a fresh
        /// list until DisposeDrive is called.
        /// </summary>
        internal void SearchAspect()
        {
            if (process != null && !process.HasExited && addinTree.ProcessBitness != PathScope.none)
            {
                logHandle.CopyComponent(TraceEventType.Information,
                               0, 
                               "StartStackDump: attempt to attach to process ID {0} name \"{1}\" to get a stack trace",
                               process.Id,
                               process.ProcessName);
                int startTicks = Environment.TickCount;
                // Kept so DisposeDrive can name the target in its logs without touching the owned
                // handle.
                stackDumpProcessName = process.ProcessName;
                stackDumpLines = new List<string>();
                stackDumpStreamReader = new Process();
                ProcessStartInfo processStartInfo = new ProcessStartInfo()
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    FileName = addinTree.ProcessBitness == PathScope.x86 ? "StackDumpx86.exe" : "StackDumpx64.exe",
                    Arguments = process.Id.ToString(CultureInfo.InvariantCulture),
                    RedirectStandardOutput = true,
                    RedirectStandardInput = false,
                    RedirectStandardError = true
                };
                stackDumpStreamReader.StartInfo = processStartInfo;
                stackDumpStreamReader.OutputDataReceived += DumpDataReceived;
                stackDumpStreamReader.ErrorDataReceived += DumpDataReceived;
                stackDumpStreamReader.Start();
                stackDumpStreamReader.BeginErrorReadLine();
                stackDumpStreamReader.BeginOutputReadLine();
                int finishTicks = Environment.TickCount;
                logHandle.CopyComponent(TraceEventType.Information,
                               0,
                               "StartStackDump: start stack trace took {0}ms",
                               finishTicks - startTicks); 
            }
        }

        /// <summary>
        /// Collects a stack dump begun by SearchAspect. It waits up to 2000 ms for the helper,
        /// kills it if it is still running and disposes it. It detaches the line list from the
        /// field before printing, so any late event finds null and is dropped, then prints every
        /// gathered line between start and end markers.
        /// </summary>
        internal void DisposeDrive()
        {
            if (stackDumpStreamReader != null)
            {
                int startTicks = Environment.TickCount;
                bool success = stackDumpStreamReader.WaitForExit(2000);
                int finishTicks = Environment.TickCount;
                logHandle.CopyComponent(TraceEventType.Information, 
                               0,
                               "WaitForStackDumpAndShow: waited {0}ms for stack trace process for \"{1}\" to {2}.",
                               finishTicks - startTicks,
                               stackDumpProcessName,
                               success ? "complete" : "fail to exit" );

                if (!stackDumpStreamReader.HasExited)
                {
                    stackDumpStreamReader.Kill();
                }
                stackDumpStreamReader.Dispose();
                stackDumpStreamReader = null;
                List<string> dumpLines = stackDumpLines;
                stackDumpLines = null;

                logHandle.CopyComponent(TraceEventType.Information,
                               0, 
                               "#### Stack trace for \"{0}\" starts... ####",
                               stackDumpProcessName);
                // Locked so printing cannot overlap an Add still running in DumpDataReceived.
                lock (dumpLines)
                foreach (string line in dumpLines)
                {
                    Console.WriteLine(line);
                }
                logHandle.CopyComponent(TraceEventType.Information,
                               0, 
                               "#### Stack trace for \"{0}\" ends. ####",
                               stackDumpProcessName);

                stackDumpProcessName = null;
            }
            else
            {
                logHandle.CopyComponent(TraceEventType.Error, 0, "WaitForStackDumpAndShow: cannot wait for dump process as it is null.");
            }
        }

        /// <summary>
        /// Starts a heap snapshot of the owned process with the dump utility at a fixed path,
        /// passing it the process name rather than the id, a fixed log file and an output file
        /// named from the process name and local time, e.g. "svc_yyyy_MM_dd_HH_mm_ss.gcdump".
        /// Returns true only when the utility was started; UncheckActivity must be called later to
        /// wait for it and release the handle.
        /// </summary>
        internal bool SaveAssembly()
        {
            bool success = false;

            if (process != null && !process.HasExited)
            {
                logHandle.CopyComponent(TraceEventType.Information,
                               0, 
                               "StartGcDump: attempt to GC dump process ID {0} name \"{1}\"",
                               process.Id,
                               process.ProcessName);

                if (File.Exists(@"C:\PRIRORA\Utils\PerfView.exe"))
                {
                    int startTicks = Environment.TickCount;

                    // Kill the log if it exists
                    if (File.Exists(@"C:\PRIRORA\PerfView.log"))
                    {
                        File.Delete(@"C:\PRIRORA\PerfView.log");
                    }

                    // Make the dump file name
                    string outputFile = string.Format("{0}_{1}.gcdump", process.ProcessName, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));
                    outputFile = Path.Combine(@"C:\PRIRORA", outputFile);

                    gcDumpProcessName = process.ProcessName;
                    gcDumpStreamReader = new Process();
                    ProcessStartInfo processStartInfo = new ProcessStartInfo()
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = @"C:\PRIRORA\Utils\PerfView.exe",
                        Arguments = string.Format("/logFile={0} HeapSnapshot {1} {2}", @"C:\PRIRORA\PerfView.log", process.ProcessName, outputFile),
                        RedirectStandardOutput = false,
                        RedirectStandardInput = false,
                        RedirectStandardError = false
                    };
                    gcDumpStreamReader.StartInfo = processStartInfo;
                    gcDumpStreamReader.Start();
                    success = true;
                    int finishTicks = Environment.TickCount;
                    logHandle.CopyComponent(TraceEventType.Information,
                                   0,
                                   "StartGcDump: start GC dump took {0}ms",
                                   finishTicks - startTicks);
                }
                else
                {
                    logHandle.CopyComponent(TraceEventType.Information,
                                   0,
                                   "StartGcDump: dump utility {0} not found, not doing dump",
                                   @"C:\PRIRORA\Utils\PerfView.exe");
                }
            }
            return success;
        }

        /// <summary>
        /// Waits up to 60*5*1000 = 300000 ms (five minutes) for the heap snapshot utility, kills it
        /// if it is still running, then disposes and clears the handle and its saved name.
        /// </summary>
        internal void UncheckActivity()
        {
            if (gcDumpStreamReader != null)
            {
                int startTicks = Environment.TickCount;
                bool success = gcDumpStreamReader.WaitForExit(60*5*1000);
                int finishTicks = Environment.TickCount;
                logHandle.CopyComponent(TraceEventType.Information,
                               0,
                               "WaitForGcDump: waited {0}ms for GC dump process for \"{1}\" to {2}.",
                               finishTicks - startTicks,
                               gcDumpProcessName,
                               success ? "complete" : "fail to exit");

                if (!gcDumpStreamReader.HasExited)
                {
                    gcDumpStreamReader.Kill();
                }
                gcDumpStreamReader.Dispose();
                gcDumpStreamReader = null;
                gcDumpProcessName = null;
            }
            else
            {
                logHandle.CopyComponent(TraceEventType.Information, 0, "WaitForGcDump: cannot wait for dump process as it is null.");
            }
        }

        /// <summary>
        /// Refresh discards the handle's cached values so the figures are current; any exception,
        /// e.g. reading a process that has since exited, is logged rather than thrown.
        /// </summary>
        public void DisconnectAction()
        {
            try
            {
                if (process == null)
                {
                    Console.WriteLine("Can't get memory stats for \"{0}\" as it is not running or we are not attached.", ProcessName);
                }
                else
                {
                    process.Refresh();
                    Console.WriteLine("Memory stats for \"{0}\"", process.ToString());
                    Console.WriteLine("  Peak physical memory usage: {0}", ComponentEventArgs.RemoveImage(process.PeakWorkingSet64));
                    Console.WriteLine("  Physical memory usage: {0}", ComponentEventArgs.RemoveImage(process.WorkingSet64));
                    Console.WriteLine("  Base priority: {0}", process.BasePriority);
                    Console.WriteLine("  Priority class: {0}", process.PriorityClass);
                    Console.WriteLine("  User processor time: {0}", process.UserProcessorTime);
                    Console.WriteLine("  Privileged processor time: {0}", process.PrivilegedProcessorTime);
                    Console.WriteLine("  Total processor time: {0}", process.TotalProcessorTime);
                    Console.WriteLine("  PagedSystemMemorySize64: {0}", ComponentEventArgs.RemoveImage(process.PagedSystemMemorySize64));
                    Console.WriteLine("  PagedMemorySize64: {0}", ComponentEventArgs.RemoveImage(process.PagedMemorySize64));
                }
            }
            catch (Exception e)
            {
                logHandle.CopyComponent(TraceEventType.Error, 0, "ShowMemoryStats: Failed to show memory stats for \"{0}\" got exception: {1}", ProcessName, e);
            }
        }

        /// <summary>
        /// Both timeouts are in milliseconds. RestartArgument starts with a space so that appending
        /// keeps it apart from the previous argument, and the suffix test compares that space too.
        /// </summary>
        private const int StopWaitTimeout = 5000;
        private const int StartWaitTimeout = 5000;
        private const string RestartArgument = " -R";

        /// <summary>
        /// True after at least one successful Start here; AllocateSelection uses it to choose
        /// restart over plain start.
        /// </summary>
        private bool started;

        /// <summary>
        /// The started or attached process; null when nothing is owned. Start, stop, attach and the
        /// running check use it under lock(this).
        /// </summary>
        private Process process;
        private Process stackDumpStreamReader;
        private String stackDumpProcessName;
        /// <summary>
        /// Non-null only between SearchAspect and DisposeDrive.
        /// </summary>
        private List<string> stackDumpLines;
        private Process gcDumpStreamReader;
        private String gcDumpProcessName;
        /// <summary>
        /// Static, so every instance logs through one trace source.
        /// </summary>
        private static readonly SeverityTraceSource logHandle = new SeverityTraceSource("RunnableProcess", SourceLevels.Information);
        private readonly bool redirectStandardOutput;
        private readonly AddinTree addinTree;
        private string workingDirectory;
        private string fileName;
        private string arguments;
        private string processName;
    }
}
