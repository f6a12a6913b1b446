using System;
using System.Collections.Generic;
using PRIRORA.Severity;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib.Strings;

namespace SystemStartSequencer {
    /// <summary>
    ///     Attempt to restart processes in a new shell that is hidden
    ///     See http://stackoverflow.com/questions/2628620/how-to-start-a-linked-c-sharp-dll?answertab=votes#tab-top
    /// </summary>
    public class ConnectionLoader : ContextAttribute, IDisposable {
        /// <summary>
        /// Milliseconds ConnectEditor waits for a graceful exit before killing.
        /// </summary>
        private const int userDataID = 5000;
        /// <summary>
        /// Milliseconds DisableDeployment waits for the started process to appear in the process
        /// list.
        /// </summary>
        private const int previousQuery = 5000;

        /// <summary>
        ///     Flag added to the process.
        /// </summary>
        private const string firstName = " -R";

        private static readonly SeverityTraceSource idCount = new SeverityTraceSource("RunnableProcess",
            SourceLevels.Information);

        private bool messageCache;
        private Process lineMap;
        private string names;

        private List<string> managerHeader;

        // background process to dump stack.
        private Process lastLog;

        private string lastFont;
        private Process rootUrl;
        private string activeVersion;

        private readonly bool nextWindow;
        private readonly DirectoryStream variableInstance;

        private string childValues;
        private string dataID;
        private string urlInstance;

        /// <summary>
        ///     Constructor.
        /// </summary>
        public ConnectionLoader( string driverFullPath, string driverCommandLine, bool redirectOutput,
            DirectoryStream server )
        {
            FileName = driverFullPath;
            Arguments = driverCommandLine;

            // GetProcessesByName expects the name without extension or directory, so this is
            // derived from the full path.
            ProcessName = Path.GetFileNameWithoutExtension( driverFullPath );
            nextWindow = redirectOutput;
            variableInstance = server;
            messageCache = false;
        }

        /// <summary>
        ///     Notified when process exits.
        /// </summary>
        public event EventHandler firstId;

        /// <summary>
        ///     Process working directory.
        /// </summary>
        public string WorkingDirectory {
            get => urlInstance;
            set => urlInstance = value;
        }

        /// <summary>
        ///     The windows file name to run.
        /// </summary>
        public string FileName {
            get => dataID;
            private set => dataID = value;
        }

        /// <summary>
        ///     The command line args.
        /// </summary>
        private string Arguments {
            get => childValues;

            set => childValues = value;
        }

        /// <summary>
        ///     Name in process table.
        /// </summary>
        private string ProcessName {
            get => lastFont;

            set => lastFont = value;
        }

        /// <summary>
        ///     Test if the process is running.
        /// </summary>
        public bool HideStream {
            // Reads both fields under the same lock that start, stop and attach take, so they are
            // seen together.
            get {
                lock ( this ) {
                    if ( lineMap == null ) {
                        return false;
                    }

                    // it could be running or not, depending on whether anyone else created it.
                    if ( !messageCache ) {
                        return true;
                    }

                    // we must have started it or did a restart.
                    return !lineMap.HasExited;
                }
            }
        }

        public void RemoveDockingPane( string dataPiece ) {
            // The leading space keeps the argument separate from the previous one. Only a whole
            // argument already present makes adding it a no-op.
            dataPiece = " " + dataPiece;

            if ( !( Arguments + " " ).Contains( dataPiece + " " ) ) {
                Arguments += dataPiece;
            }

            idCount.TraceEvent( TraceEventType.Information, 0,
                "SetCommandLineArg: Added command line arg" + dataPiece +
                " to start up command line arguments, they are now " + Arguments );
        }

        public void DetachStore( string dataPiece ) {
            // Only whole arguments are removed; a longer argument sharing the prefix is kept.
            dataPiece = " " + dataPiece;

            if ( Arguments.Contains( dataPiece ) ) {
                Arguments = ( Arguments + " " ).Replace( dataPiece + " ", " " );
                Arguments = Arguments.Substring( 0, Arguments.Length - 1 );
            }

            idCount.TraceEvent( TraceEventType.Information, 0,
                "RemoveCommandLineArg: Removed command line arg" + dataPiece +
                " from start up command line arguments, they are now " + Arguments );
        }

        /// <summary>
        ///     Print the details of the Runnable process.
        /// </summary>
        public void ClosePath( string indent ) {
            Console.WriteLine( "{0}Working Directory {1}", indent, WorkingDirectory );
            Console.WriteLine( "{0}File Name {1}", indent, FileName );
            Console.WriteLine( "{0}Arguments \"{1}\"", indent, Arguments );
            Console.WriteLine( "{0}Process Name {1}", indent, ProcessName );
            Console.WriteLine( "{0}Redirect Output {1}", indent, nextWindow );
            Console.WriteLine( "{0}Started {1}", indent, messageCache );
            Console.WriteLine( "{0}Is Running {1}", indent, HideStream );

            Console.WriteLine( "{0}Metrics:", indent );
            variableInstance.GenerateEditor( "  " + indent );
        }


        /// <summary>
        ///     Start (or restart) the Runnable process.
        /// </summary>
        public void DisableDeployment() {
            // Starts without adding the restart flag.
            DisableDeployment( false );
        }

        /// <summary>
        ///     Restart an already running process.
        /// </summary>
        public void ReplaceBuilder() {
            // Adds " -R" to the arguments the first time it is used.
            DisableDeployment( true );
        }

        /// <summary>
        ///     Start (or restart) the Runnable process.
        /// </summary>
        /// <param name="doRestart">
        ///     If process is already running before we start it then restart the process (after killing the
        ///     existing process).
        /// </param>
        private void DisableDeployment( bool doRestart ) {
            // process will be set and run in this thread.
            lock ( this ) {
                bool unstarted = false;
                try {
                    // Any process still held is stopped first, waiting up to 5000 ms before
                    // killing it. Stopping also raises firstId, and here that happens while this
                    // lock is held.
                    if ( lineMap != null ) {
                        ConnectEditor();
                    }

                    // Restarted is checked first so " -R" is appended at most once, however many
                    // restarts follow.
                    if ( !variableInstance.Restarted && doRestart ) {
                        variableInstance.Restarted = true;
                        Arguments += firstName;
                    }


                    lineMap = new Process();
                    unstarted = true;
                    var triangleContainer = new ProcessStartInfo {
                        CreateNoWindow = true, UseShellExecute = false, FileName = FileName,
                        WindowStyle = ProcessWindowStyle.Hidden, Arguments = Arguments,
                        RedirectStandardOutput = nextWindow, RedirectStandardError = nextWindow,
                        RedirectStandardInput = false
                    };

                    if ( !string.IsNullOrWhiteSpace( WorkingDirectory ) ) {
                        triangleContainer.WorkingDirectory = WorkingDirectory;
                    }

                    idCount.TraceEvent( TraceEventType.Information, 0,
                        @"Start: {0} process with name ""{1}"" in working directory ""{2}""",
                        doRestart ? "restarting" : "starting", FileName, WorkingDirectory );
                    lineMap.StartInfo = triangleContainer;

                    lineMap.OutputDataReceived += CleanRegistry;
                    lineMap.ErrorDataReceived += SplitAction;

                    lineMap.Start();
                    unstarted = false;
                    // The asynchronous reads may only begin when the streams are redirected,
                    // otherwise Process throws. The handlers are attached either way but fire only
                    // when reading.
                    if ( nextWindow ) {
                        lineMap.BeginErrorReadLine();
                        lineMap.BeginOutputReadLine();
                    }

                    // Set only after Start succeeds. If Start throws, the unstarted Process object
                    // is released.
                    messageCache = true;

                    // Wait for process to appear (or time out)
                    int start = Environment.TickCount;

                    // we've started a new process, so we need to find it in our list by name
                    Process[] commands;
                    FreeToolbox( out commands );

                    // Polls every 500 ms for up to previousQuery (5000 ms) until a copy with
                    // matching name and arguments shows up. The result is used only for the wait
                    // and the timing trace.
                    while ( commands.Length == 0 && Environment.TickCount < start + previousQuery ) {
                        Thread.Sleep( 500 );
                        // probably no one else started it so we are the only one running it.
                        FreeToolbox( out commands );
                    }

                    int finish = Environment.TickCount;
                    idCount.TraceEvent( TraceEventType.Information, 0,
                        @"Start: waited {0}ms for ""{1}"" to {2}", finish - start, FileName,
                        doRestart ? "restart" : "start" );
                } catch ( Exception ex ) {
                    // typically an exception thrown when file does not exist
                    if ( unstarted ) {
                        lineMap.Dispose();
                        lineMap = null;
                    }
                    idCount.TraceEvent(
                        TraceEventType.Error, 0, @"Start: cannot {0} ""{1}"" in working directory ""{2}"" because ""{3}""",
                        doRestart ? "restart" : "start", FileName, WorkingDirectory, ex.Message );
                }
            }
        }

        /// <summary>
        ///     Stop the Runnable process.
        /// </summary>
        public void ConnectEditor() {
            // Waits up to userDataID (5000 ms) for the process to exit by itself before killing
            // it. It disposes and clears lineMap in both cases.
            lock ( this ) {
                if ( lineMap != null ) {
                    if ( !lineMap.HasExited ) {
                        idCount.TraceEvent( TraceEventType.Information, 0,
                            @"Stop: wait for process ID {0}, name {1} to exit", lineMap.Id, lineMap.ProcessName );
                        ViewSolution( userDataID );

                        if ( !lineMap.HasExited ) {
                            idCount.TraceEvent( TraceEventType.Information, 0,
                                @"Stop: killing process ID {0}, name {1}", lineMap.Id, lineMap.ProcessName );
                            lineMap.Kill();
                        }
                    }

                    lineMap.Dispose();
                    lineMap = null;
                }
            }

            // Raised outside this method's own lock, and even when nothing was running, so Dispose
            // also notifies subscribers.
            SortMethod();
        }


        protected virtual void SortMethod() {
            firstId?.Invoke( this, EventArgs.Empty );
        }

        /// <summary>
        ///     Make this object get events from another process object.
        /// </summary>
        /// <param name="existing">
        ///     The other process object which exists and which we will take over at this time with a
        ///     Restarter.
        /// </param>
        private void ShowCommand( Process existing ) {
            // existing.ProcessName throws if that process has already exited, before any state is
            // changed.
            idCount.TraceEvent( TraceEventType.Information, 0,
                @"Attach: attach to process ID {0} name ""{1}""", existing.Id, existing.ProcessName );
            lock ( this ) {
                // Re-attaching to the same process id does not stop it. Any other held process is
                // stopped first.
                if ( lineMap != null && lineMap.Id != existing.Id ) {
                    ConnectEditor();
                }

                lineMap = existing;
                messageCache = true;
            }

            DiskResolver.NavigatePane.HideStream( variableInstance.Id );
        }

        /// <summary>
        ///     Get the command line for the process.
        /// </summary>
        /// <param name="pid">Process id</param>
        /// <param name="args">Command line args</param>
        /// <returns>True if success, false otherwise</returns>
        private static bool ToggleContext( int pid, out List<string> args ) {
            // The query can succeed with no rows, for example when the process has already exited.
            // Then args is empty and the result is still true. CommandLine can be null for
            // processes whose command line cannot be read.
            bool ret = true;
            args = new List<string>();

            try {
                using ( var searcher = new ManagementObjectSearcher(
                    string.Format( "select CommandLine from Win32_Process where ProcessId='{0}'", pid ) ) ) {
                    using ( var objects = searcher.Get() ) {
                        args.AddRange( objects.OfType<ManagementObject>().Select( x => (string) x["CommandLine"] ) );
                    }
                }
            } catch ( Exception ex ) {
                idCount.TraceEvent( TraceEventType.Error, 0,
                    @"GetCommandLine: failed with ""{0}""", ex.Message );
                ret = false;
            }

            return ret;
        }

        /// <summary>
        ///     Extract the command line arguments for a given running process.
        /// </summary>
        /// <param name="pid">Process id of the process</param>
        /// <param name="cmdArgs">The windows command line args that started the windows process.</param>
        /// <param name="showItAllLogging">
        ///     If true log stuff even if it is verbose: might be required as
        ///     adding extra logging might mask something
        /// </param>
        /// <returns>True if success, false otherwise</returns>
        private bool ExtractSymbol( int pid, out string cmdArgs, bool showItAllLogging = false ) {
            cmdArgs = null;
            bool ret;

            try {
                TraceEventType logLevel = TraceEventType.Verbose;
                if ( showItAllLogging ) {
                    // add extra logging as requested.
                    logLevel = TraceEventType.Information;
                }

                List<string> args;
                ret = ToggleContext( pid, out args );
                string val = args.FirstOrDefault();
                if ( !string.IsNullOrWhiteSpace( val ) ) {
                    idCount.TraceEvent( logLevel, 0, @"GetCommandLineArguments got ""{0}""", val );
                    // Ordinal search. Only a quoted path ending in .exe is recognised, and index
                    // must be above 0 because the opening quote sits at 0.
                    int index = val.IndexOf( ".exe\"", StringComparison.Ordinal );
                    if ( index > 0 ) {
                        // Skips the closing quote and the single space after it, so only the
                        // arguments remain. For example, "C:\x\a.exe" -ssss -R gives "-ssss -R". A
                        // command line whose executable is not quoted has no `.exe"`, so cmdArgs
                        // stays null. One that ends right at the quote makes Substring throw,
                        // which the catch turns into a false return.
                        cmdArgs = val.Substring( index + ".exe\"".Length + 1 );
                    }
                }
            } catch ( Exception ex ) {
                idCount.TraceEvent( TraceEventType.Error, 0, "GetCommandLineArguments: Failed with {0}", ex.Message );
                ret = false;
            }

            return ret;
        }

        /// <summary>
        ///     Look for a process based on name.
        /// </summary>
        /// <param name="commands">All processes found with matching command line arguments to this object.</param>
        /// <param name="showItAllLogging">
        ///     If true log stuff even if it is verbose: might be required as
        ///     adding extra logging might mask something
        /// </param>
        /// <returns></returns>
        public bool FreeToolbox( out Process[] commands, bool showItAllLogging = false ) {
            bool ret = true;

            var response = new List<Process>();

            try {
                TraceEventType logLevel = TraceEventType.Verbose;
                if ( showItAllLogging ) {
                    // add extra logging as requested.
                    logLevel = TraceEventType.Information;
                }

                idCount.TraceEvent( logLevel, 0, @"GetProcess: for process with name ""{0}""",
                    ProcessName );
                Process[] processes = Process.GetProcessesByName( ProcessName );
                foreach ( Process p in processes ) {
                    if ( !p.HasExited ) {
                        string processArgs;
                        ret = ExtractSymbol( p.Id, out processArgs, showItAllLogging );

                        // One unreadable command line aborts the scan and makes the method return
                        // false, so callers will not start a process they cannot check for.
                        if ( !ret ) {
                            // abort this part of the process if we fail to get the command line args for any process.
                            break;
                        }

                        idCount.TraceEvent( logLevel, 0,
                            @"GetProcess: for process with name ""{0}"" found one with args ""{1}""",
                            ProcessName, processArgs );

                        // Find a process that matches our process name and command args=
                        if ( ( string.IsNullOrWhiteSpace( processArgs ) &&
                               string.IsNullOrWhiteSpace( Arguments ) ) ||
                             processArgs == Arguments ) {
                            idCount.TraceEvent( logLevel, 0,
                                @"GetProcess: for process with name ""{0}"" args match with ""{1}"" so add to list.",
                                ProcessName, Arguments );
                            response.Add( p );
                        } else if ( processArgs != null
                             && !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole //On master server 
                             //-ssss is used exclusively in the Start Sequence Monitor to differentiate a developer start sequence monitor from the
                             //actual production sequence monitor, however they should still share the same instances of Solution Manager and Edit and Continue
                             //So threat any running process that doesn't match because of a -ssss flag as an existing process
                             && processArgs.Contains( "-ssss" ) && Arguments.Contains( "-ssss" ) &&
                             //Primary addins contain a flag -appInstanceNum: so that when we have multiple installations of the same version of the addin, namely the primary and secondary addins 
                             //we can tell them apart but this causes them to count as not having the "matching command line arguments"
                             //this if statement aims to remove -appInstanceNum: and everything after it from the comparison, while keeping the number after the -appInstanceNum:
                             //and comparing that number to make sure that addins of the same number are found to be "existing", while addins of different numbers are not
                             IncreaseDatabase( processArgs, Arguments ) ) {
                            idCount.TraceEvent( logLevel, 0,
                                @"GetProcess: for process with name """ + ProcessName +
                                @""" the ""-ssss"" arg was found in the monitor command line args and the detected running process args, so replacing all monitor args with detected running process args and adding process to list." );
                            // The running copy's arguments are adopted, so later restarts and
                            // searches use them instead of this object's own.
                            Arguments = processArgs;
                            response.Add( p );
                        } else {
                            idCount.TraceEvent( logLevel, 0,
                                @"GetProcess: for process with name ""{0}"" args DON'T match with ""{1}"".",
                                ProcessName, Arguments );
                        }
                    }
                }
            } catch ( Exception ex ) {
                idCount.TraceEvent( TraceEventType.Error, 0, "GetProcess: Failed with {0}", ex.Message );
                ret = false;
            }

            commands = response.ToArray();
            return ret;
        }

        /// <summary>
        /// Returns true when neither string has -appInstanceNum:, or when both have it with the
        /// same number. It returns false when only one side has it or either number cannot be
        /// parsed.
        /// </summary>
        private bool IncreaseDatabase( string addin1, string shadowSettings ) {
            //If neither argument has the -appInstanceNum: argument they match
            if ( !addin1.Contains( "-appInstanceNum:" ) && !shadowSettings.Contains( "-appInstanceNum:" ) )
                return true;

            //check that we can read the instance numbers of both arguments
            int addinInstanceNum;
            int addin2InstanceNum;
            if ( ToggleAddin( addin1, out addinInstanceNum ) &&
                 ToggleAddin( shadowSettings, out addin2InstanceNum ) ) {
                //if both arguments are their instance number,
                //compare them.
                //if they're equal, then they're from the same set
                if ( addinInstanceNum == addin2InstanceNum ) {
                    return true;
                }
            }

            //else either the instance numbers didn't match or could not be read
            return false;
        }

        private bool ToggleAddin( string addin, out int result ) {
            //check that the argument has a -appInstanceNum:{number} flag in it
            if ( !addin.Contains( "-appInstanceNum:" ) ) {
                result = -1;
                return false;
            }

            // Only the first occurrence of the flag is read.
            string numberSubstring = addin.Substring( addin.IndexOf( "-appInstanceNum:", StringComparison.Ordinal ) + "-appInstanceNum:".Length );

            // The number runs to the next '-' or to the end, and is trimmed. For example,
            // "-appInstanceNum: 3 -ssss" yields 3. A value that itself starts with '-' leaves an
            // empty string, so parsing fails.
            int nextFlagIndex = numberSubstring.IndexOf( "-", StringComparison.Ordinal );
            if ( !int.TryParse( ( nextFlagIndex < 0 ? numberSubstring : numberSubstring.Substring(
                             0, nextFlagIndex ) ).Trim(), out int idInt ) ) {
                idCount.TraceEvent( TraceEventType.Error, 0,
                    "TryGetInstanceNum: The instance number flag was detected on process " + ProcessName +
                    " but unable to read the number into an int" );
                result = -1;
                return false;
            }

            result = idInt;

            return true;
        }

        /// <summary>
        ///     A file name can be marked as having already having run by having a "restarted" flag added to the file name.
        ///     So this function checks to see if we have already run the exe and a running process can be found which has a
        ///     restart flag in its command line args (extracted from the file name).
        /// </summary>
        private bool SaveLine() {
            idCount.TraceEvent( TraceEventType.Information, 0,
                @"CheckExistingProcessesForRestartFlag: check existing ""{0}"" processes for ""{1}"" argument",
                ProcessName, firstName );

            bool ret = true;

            try {
                foreach ( Process p in Process.GetProcessesByName( ProcessName ) ) {
                    if ( !p.HasExited ) {
                        string processArgs;
                        // ret is overwritten for each process, so the value returned reflects the
                        // last process examined unless an exception occurs.
                        ret = ExtractSymbol( p.Id, out processArgs );

                        // The flag is matched only as a suffix, including its leading space. For
                        // example, "-a -R" ends with " -R", and the remaining "-a" must equal
                        // Arguments for the process to count as ours.
                        if ( !string.IsNullOrWhiteSpace( processArgs ) && processArgs.Length >= firstName.Length ) {
                            // See if we find a restarted flags in any existing matching processes.
                            string end = processArgs.Substring( processArgs.Length - firstName.Length );
                            if ( end == firstName ) {
                                idCount.TraceEvent( TraceEventType.Information, 0,
                                    @"CheckExistingProcessesForRestartFlag: found ""{0}"" with args ""{1}"" containing ""{2}""",
                                    ProcessName, processArgs, end );

                                // look for a proper match to see if this is really one of ours.
                                if ( processArgs.Substring( 0, processArgs.Length - firstName.Length ) == Arguments ) {
                                    idCount.TraceEvent( TraceEventType.Information, 0,
                                        @"CheckExistingProcessesForRestartFlag: found ""{0}"" with args ""{1}"" which matches our Arguments. Marking as restarted.",
                                        ProcessName, processArgs );

                                    variableInstance.Restarted = true;
                                    // Appending the flag makes Arguments equal the running
                                    // process's full arguments, so FreeToolbox can then find and
                                    // attach to it.
                                    Arguments += firstName;
                                }
                            }
                        }
                    }
                }
            } catch ( Exception ex ) {
                idCount.TraceEvent( TraceEventType.Error, 0,
                    "CheckExistingProcessesForRestartFlag: Failed with {0}", ex.Message );
                ret = false;
            }

            return ret;
        }


        /// <summary>
        ///     Start the Runnable process, if it does not already exist and kill existing if it does because we have already
        ///     started the given command line and Start = true.
        /// </summary>
        public void SelectPlugin() {
            bool ret = true;
            if ( !variableInstance.Restarted ) {
                ret = SaveLine();
            }

            // Nothing is started when the running processes cannot be inspected, so a second copy
            // is never launched blind.
            if ( !ret ) {
                idCount.TraceEvent( TraceEventType.Error, 0,
                    "AttachOrStart: Failed to check existing process for restart flag." );
                // malform restart flag, so don't start as cannot see we are already running.
                return;
            }

            // The restart flag check runs first because SaveLine may append " -R" to Arguments.
            // That lets this search match a running copy that was started with the restart flag.
            Process[] commands;
            ret = FreeToolbox( out commands, true );
            if ( !ret ) {
                idCount.TraceEvent( TraceEventType.Error, 0,
                    "AttachOrStart: Failed to get processes" );
                // don't start as cannot see whether we are already running.
                return;
            }

            // A running copy whose arguments match is adopted rather than started twice. Only the
            // first match is used.
            if ( commands.Length > 0 ) {
                idCount.TraceEvent( TraceEventType.Information, 0,
                    "AttachOrStart: Found existing process for {0}", variableInstance.Id );
                ShowCommand( commands[ 0 ] );
            } else {
                // messageCache is only set once this object has started or attached to a process.
                // After that, a missing process is restarted with the " -R" flag rather than
                // started plain.
                if ( messageCache ) {
                    ReplaceBuilder();
                } else {
                    DisableDeployment();
                }
            }
        }


        /// <summary>
        ///     Log an error.
        /// </summary>
        /// <param name="sendingProcess">The sender (this).</param>
        /// <param name="outLine">Error to log.</param>
        private void SplitAction( object sendingProcess, DataReceivedEventArgs outLine ) {
            // write it as standard output.
            Console.WriteLine( outLine.Data );
        }

        /// <summary>
        ///     Log a message.
        /// </summary>
        /// <param name="sendingProcess">The sender (this).</param>
        /// <param name="outLine">Message to log.</param>
        private void CleanRegistry( object sendingProcess, DataReceivedEventArgs outLine ) {
            // write it as standard output.
            Console.WriteLine( outLine.Data );
        }

        /// <summary>
        ///     Wait for a period to let the given process to exit.
        /// </summary>
        /// <param name="milliSeconds">The wait period</param>
        private void ViewSolution( int milliSeconds ) {
            bool res = true;
            lock ( this ) {
                if ( lineMap != null ) {
                    int start = Environment.TickCount;
                    if ( !lineMap.HasExited ) {
                        // Wait for the process to finish or specific time period to expire.
                        res = lineMap.WaitForExit( milliSeconds );
                    }

                    int finish = Environment.TickCount;
                    idCount.TraceEvent( TraceEventType.Information, 0,
                        @"Wait for exit for ""{0}"" took {1} success {2}", lineMap.ProcessName, finish - start, res );
                }
            }
        }

        /// <summary>
        /// Stops and disposes any held process, which also raises firstId.
        /// </summary>
        public void Dispose() {
            ConnectEditor();
        }


        /// <summary>
        ///     Collect the dump of the tack into a list of strings as written to std output.
        /// </summary>
        /// <param name="sendingProcess">The sender (this).</param>
        /// <param name="outLine">Message to log.</param>
        private void InsertPackage( object sendingProcess, DataReceivedEventArgs outLine ) {
            try {
                // There was a problem when sigial handling with CTRL-C here where although m_Generic is not set to null it does get deleted with CTRL-C.
                if ( managerHeader != null ) {
                    managerHeader.Add( outLine.Data );
                }
            } catch ( Exception ex ) {
                idCount.TraceEvent( TraceEventType.Error, 0,
                    "DumpDataReceived: failed with exception: {0}", ex );
            }
        }

        internal void ExtractDeployment() {
            // Requires known bitness because the 32-bit or 64-bit dump tool must match the target
            // process.
            if ( lineMap != null && !lineMap.HasExited && variableInstance.ProcessBitness != DatabaseSerializer.Unknown) {
                idCount.TraceEvent( TraceEventType.Information, 0,
                    @"StartStackDump: attempt to attach to process ID {0} name ""{1}"" to get a stack trace", lineMap.Id,
                    lineMap.ProcessName );

                int start = Environment.TickCount;
                names = lineMap.ProcessName;

                // A fresh list is created before the dump process starts, so output from its first
                // line is kept.
                managerHeader = new List<string>();
                lastLog = new Process();
                var triangleContainer = new ProcessStartInfo {
                    CreateNoWindow = true, UseShellExecute = false,
                    FileName = variableInstance.ProcessBitness == DatabaseSerializer.Bits32
                        ? "StackDumpx86.exe"
                        : "StackDumpx64.exe",
                    Arguments = lineMap.Id.ToString( CultureInfo.InvariantCulture ),
                    RedirectStandardOutput = true, RedirectStandardInput = false, RedirectStandardError = true
                };
                lastLog.StartInfo = triangleContainer;

                lastLog.OutputDataReceived += InsertPackage;
                lastLog.ErrorDataReceived += InsertPackage;
                lastLog.Start();
                lastLog.BeginErrorReadLine();
                lastLog.BeginOutputReadLine();

                int finish = Environment.TickCount;
                idCount.TraceEvent( TraceEventType.Information, 0,
                    @"StartStackDump: start stack trace took {0}ms", finish - start );
            }
        }


        internal void GenerateCommand() {
            if ( lastLog != null ) {
                int start = Environment.TickCount;
                // Waits at most 2000 ms. A dump still running is then killed, and only the lines
                // collected so far are printed.
                bool ret = lastLog.WaitForExit( 2000 );

                int finish = Environment.TickCount;
                idCount.TraceEvent( TraceEventType.Information, 0,
                    @"WaitForStackDumpAndShow: waited {0}ms for stack trace process for ""{1}"" to {2}.",
                    finish - start, names, ret ? "complete" : "fail to exit" );

                if ( !lastLog.HasExited ) {
                    lastLog.Kill();
                }

                // Waits for the asynchronous output readers to deliver their last lines.
                lastLog.WaitForExit();

                lastLog.Dispose();
                lastLog = null;

                List<string> stackDump = managerHeader;
                // The list is detached before printing, so InsertPackage stops adding to it.
                managerHeader = null;

                idCount.TraceEvent( TraceEventType.Information, 0,
                    @"#### Stack trace for ""{0}"" starts... ####", names );
                foreach ( string curLine in stackDump ) {
                    Console.WriteLine( curLine );
                }

                idCount.TraceEvent( TraceEventType.Information, 0,
                    @"#### Stack trace for ""{0}"" ends. ####", names );
                names = null;
            } else {
                idCount.TraceEvent( TraceEventType.Error, 0,
                    "WaitForStackDumpAndShow: cannot wait for dump process as it is null." );
            }
        }

        internal bool InsertMenuItem() {
            bool ret = false;
            if ( lineMap != null && !lineMap.HasExited ) {
                idCount.TraceEvent( TraceEventType.Information, 0,
                    @"StartGcDump: attempt to GC dump process ID {0} name ""{1}""", lineMap.Id,
                    lineMap.ProcessName );

                // Note C:\PRIRORA\Utils\PerfView.exe is also in the PerfView.wxs file in the PRIRORARelease.
                // Make sure any changes to the path here are also reflected in the wix script.	
                if ( File.Exists( @"C:\PRIRORA\Utils\PerfView.exe" ) ) {
                    int start = Environment.TickCount;

                    // The old log is deleted so the log file holds only this run's output.
                    if ( File.Exists( @"C:\PRIRORA\PerfView.log" ) ) {
                        File.Delete( @"C:\PRIRORA\PerfView.log" );
                    }

                    // The timestamp is precise to the second, so a second dump of the same process
                    // within one second reuses the name.
                    string time = string.Format( "{0}_{1}.gcdump", lineMap.ProcessName,
                        DateTime.Now.ToString( "yyyy_MM_dd_HH_mm_ss" ) );
                    time = Path.Combine( "C:\\PRIRORA", time );

                    activeVersion = lineMap.ProcessName;
                    rootUrl = new Process();

                    var triangleContainer = new ProcessStartInfo {
                        CreateNoWindow = true, UseShellExecute = false, FileName = "C:\\PRIRORA\\Utils\\PerfView.exe",
                        Arguments = string.Format( "/logFile={0} HeapSnapshot {1} {2}", "C:\\PRIRORA\\PerfView.log",
                            lineMap.ProcessName, time ),
                        RedirectStandardOutput = false, RedirectStandardInput = false, RedirectStandardError = false
                    };
                    rootUrl.StartInfo = triangleContainer;

                    rootUrl.Start();
                    // True only when PerfView was started. OpenView must then be called to wait
                    // for it and release it.
                    ret = true;
                    // will wait in WaitForGcDump

                    int finish = Environment.TickCount;
                    idCount.TraceEvent( TraceEventType.Information, 0,
                        @"StartGcDump: start GC dump took {0}ms", finish - start );
                } else {
                    idCount.TraceEvent( TraceEventType.Information, 0,
                        @"StartGcDump: dump utility {0} not found, not doing dump", @"C:\PRIRORA\Utils\PerfView.exe" );
                }
            }

            return ret;
        }

        internal void OpenView() {
            if ( rootUrl != null ) {
                int start = Environment.TickCount;

                // wait maximum of 5 minutes until the snapshot is complete.
                bool ret = rootUrl.WaitForExit( 300000 );

                int finish = Environment.TickCount;
                idCount.TraceEvent( TraceEventType.Information, 0,
                    @"WaitForGcDump: waited {0}ms for GC dump process for ""{1}"" to {2}.",
                    finish - start, activeVersion, ret ? "complete" : "fail to exit" );

                if ( !rootUrl.HasExited ) {
                    rootUrl.Kill();
                }

                rootUrl.Dispose();
                rootUrl = null;
                activeVersion = null;
            } else {
                idCount.TraceEvent( TraceEventType.Information, 0,
                    "WaitForGcDump: cannot wait for dump process as it is null." );
            }
        }

        public void ShowTeltanex() {
            try {
                if ( lineMap == null ) {
                    Console.WriteLine( @"Can't get memory stats for ""{0}"" as it is not running or we are not attached.",
                        ProcessName );
                    return;
                }

                // Refresh is needed because Process caches its counters at first read. If the
                // process has exited, the property reads throw and are traced by the catch.
                lineMap.Refresh();

                // This prints the Process object's ToString, not ProcessName.
                Console.WriteLine( @"Memory stats for ""{0}""", lineMap );
                Console.WriteLine( @"  Peak physical memory usage: {0}",
                    MemoryStrings.GetSizeReadable( lineMap.PeakWorkingSet64 ) );
                Console.WriteLine( @"  Physical memory usage: {0}", MemoryStrings.GetSizeReadable( lineMap.WorkingSet64 ) );
                Console.WriteLine( @"  Base priority: {0}", lineMap.BasePriority );
                Console.WriteLine( @"  Priority class: {0}", lineMap.PriorityClass );
                Console.WriteLine( @"  User processor time: {0}", lineMap.UserProcessorTime );
                Console.WriteLine( @"  Privileged processor time: {0}", lineMap.PrivilegedProcessorTime );
                Console.WriteLine( @"  Total processor time: {0}", lineMap.TotalProcessorTime );
                Console.WriteLine( @"  PagedSystemMemorySize64: {0}",
                    MemoryStrings.GetSizeReadable( lineMap.PagedSystemMemorySize64 ) );
                Console.WriteLine( @"  PagedMemorySize64: {0}",
                    MemoryStrings.GetSizeReadable( lineMap.PagedMemorySize64 ) );
            } catch ( Exception ex ) {
                idCount.TraceEvent( TraceEventType.Error, 0,
                    @"ShowMemoryStats: Failed to show memory stats for ""{0}"" got exception: {1}", ProcessName,
                    ex );
            }
        }
    }
}
