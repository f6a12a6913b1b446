using PRIRORA.Diagnostics;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.ServiceProxy;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SystemStartSequencer
{
    /// <summary>
    /// The entry point
    /// </summary>
    internal static class StartSequencerEntry
    {
        /// <summary>
        /// The tracesource for the StartSequencerEntry
        /// </summary>
        private static SeverityTraceSource s_traceSource;

        /// <summary>
        /// The maximum number of '.zip' log file bytes allowed before the oldest log chunks are deleted
        /// </summary>
        private const long c_maxLogChunkBytes = 10485760L;

        /// <summary>
        /// Start initialisation timing 
        /// </summary>
        private static readonly InitTimer s_initTimer = new InitTimer();

        /// <summary>
        /// Main entry into application.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // Wraps the raw arguments so that DetermineFileStructure and CreateMainForm, which run
            // later as parameterless stages, can read them through the DeterminePlatformFlags
            // instance.
            var arguments = new CommandLineArguments
            {
                Values = args
            };

            try
            {
                // A named mutex is shared across processes, so every copy started with this name
                // sees the same one. Changing the name would let two copies run at once. The
                // handle is released when the using block ends.
                using (
                    var instanceMutex =
                        new Mutex(
                            false,
                            "PrivoLin System Start Sequencer"))
                {
                    var info = new DeterminePlatformFlags
                    {
                        Arguments = arguments
                    };

                    // Waits up to 3 seconds so that a copy which is just exiting has time to
                    // release the mutex. On timeout the process returns before any handler or
                    // logging is set up.
                    if (!instanceMutex.WaitOne(TimeSpan.FromSeconds(3), false))
                    {
                        Console.WriteLine("Another instance of the System Start Sequencer is running.");
                        MessageBox.Show("The software is already running.");
                        return;
                    }

                    try
                    {
                    // Taken before the first stage so that DeployAddin reports the whole start-up
                    // time, including the one-second wait below.
                    var startTime = DateTime.Now;

                    // initialization timing stage: set culture
                    s_initTimer.Init(
                        "Set Culture", 
                        () =>
                            {
                                // Only the main thread gets en-GB. Threads started later keep the
                                // default culture, and CurrentUICulture is left unchanged.
                                CultureInfo culture = new CultureInfo("en-GB");
                                Thread.CurrentThread.CurrentCulture = culture;
                            });

                    // initialization timing stage: register for unhandled exceptions
                    s_initTimer.Init(
                        "Register For Unhandled Exceptions", 
                        () =>
                            {
                                // Registered before the later stages so that failures raised
                                // during them reach these handlers.
                                AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
                                TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
                            });

                    // Give the System Service some time to handle the connection (and hence determine what product platform this is)
                    Thread.Sleep(1000);

                    // Checked only after the wait, so the system service has had time to set it.
                    // Returning here skips every later stage and releases the mutex.
                    if (ConnectionLayout.DisableDevice)
                    {
                        return; // bail if we're disabled by system service
                    }

                    // initialization timing stage: read XML configuration
                    s_initTimer.Init("Read XML configuration", Singleton<ProcessType>.Instance.ResolveToolbox);

                    // initialization timing stage: determine the current product platform, so we know what file structure to use
                    s_initTimer.Init("Determine Product Platform", PluginStream.CheckPartition);

                    // initialization timing stage: determine the current product platform, so we know what file structure to use
                    info.FileStructureException = null;
                    // The field is cleared just before this call, so a value logged below can only
                    // come from it. DetermineFileStructure stores its exception instead of
                    // throwing, so start-up carries on with the fallback structure.
                    s_initTimer.Init("Determine File Structure", info.DetermineFileStructure);

                    // initialization timing stage: init telnet and Severity
                    s_initTimer.Init(
                        "Telnet & Severity",
                        () =>
                        TelnetAndSeverityInit.InitTelnetAndSeverity(
                            "SystemStartSequencer",
                            ProcessUtil.ReplaceResource || ProcessUtil.UnregisterImage || ProcessUtil.AddLine,
                            // WE build uses SymLoader, which serves files over telnet. We require slightly bigger log archives if we're requesting all those file in the log
                            // archives, so we increase the default size in that case.
                            // PTX7 build uses file symlinks that cause HUGE logs, therefore increase default chunk size as well
                            // Windows 10 siblings use file symlinks which can cause HUGE logs, therefore increase default chunk size as well
                            2330,
                            false,
                            null));

                    // initialization timing stage: start severity
                    s_initTimer.Init(
                        "Start Severity",
                        () =>
                            {
                                // Start the tracesource for this executable
                                s_traceSource = new SeverityTraceSource("SystemStartSequencer.App", SourceLevels.All);
                                // Tell Telnet & Severity to use that tracesource for potential debug output (via Telnet QW command)
                                s_traceSource.CheckPartition();

                                // Needs the trace source created just above, so these lines must
                                // stay in this order.
                                s_initTimer.ShowProgress(s_traceSource);
                            });

                    // First use of s_traceSource outside a stage. It is null until the Start
                    // Severity stage has run, so logging must not move above it.
                    s_traceSource.CopyComponent(
                        TraceEventType.Information, 
                        0, 
                        "Running as admin {0}", 
                        IsAdministrator() ? "True" : "False");
                    if (ProcessUtil.UnregisterToolbox)
                    {
                        s_traceSource.CopyComponent(
                            TraceEventType.Information, 
                            0, 
                            "Windows Embedded version: {0}", 
                            ProcessUtil.ShowMethod(s_traceSource));
                    }

                    // DetermineFileStructure ran before the trace source existed, so its failure
                    // can only be reported from here.
                    if (info.FileStructureException != null)
                    {
                        s_traceSource.CopyComponent(
                            TraceEventType.Error, 
                            0, 
                            "Failed to determine file structure, defaulting to TempestLive. Got exception: {0}", 
                            info.FileStructureException);
                    }

                    // detect network adapters
                    Singleton<NetworkAdapters>.Instance.DetectAdapters(DetectionScope.Maximum, Singleton<ApplicationRuntimeConfig>.Instance.ProductHardwarePlatform, null);

                    // start up the network database discovery thread
                    s_initTimer.Init(
                        "Start Network Database Discovery", 
                        () => NetworkDatabase.Instance.StartDiscovering(NetworkComponentType.ResolveLibrary));

                    // spit out a debug statement explicitly printing the command line (avoid escaping issues that may occur if we format multiple args in same string)
                    var commandLine = Environment.CommandLine;
                    s_traceSource.CopyComponent(
                        TraceEventType.Information,
                        0,
                        "System Start Sequencer starting with command line {0}",
                        commandLine);

                    // initialization timing stage: archive old logs
                    s_initTimer.Init("Archive Logs", Singleton<PRIRORA.Severity.FileOptions>.Instance.AllocateBuilder);

                    // initialization timing stage: monitor the size of the log archives
                    s_initTimer.Init(
                        "File Size Monitor", 
                        () =>
                        Singleton<Utils.StoreManager>.Instance.IncreaseBitmap(
                            Utils.NetworkTable.SelectSymbol,
                            "*.zip", 
                            c_maxLogChunkBytes, 
                            StartSequencerEntry.OnLogSizeExceeded));

                    // initialization timing stage: start up the command interpreter thread
                    s_initTimer.Init(
                        "Start Cmd Interp",
                        () =>
                            {
                                // As a background thread it does not keep the process alive once
                                // Main returns.
                                var commandInterpreterThread = new Thread(RunCommandInterpreter)
                                {
                                    Name = "Command Interpreter",
                                    IsBackground = true
                                };
                                Utils.ProjectStream.CheckPartition(commandInterpreterThread);
                                commandInterpreterThread.Start();
                            });
                    
                    // initialization timing stage: init thread manager and make this thread known
                    s_initTimer.Init(
                        "Add Main Thread To ThreadManager", 
                        () =>
                            {
                                // Parameterless call made from the main thread, like the one
                                // RunCommandInterpreter makes from its own thread.
                                Utils.ProjectStream.CheckPartition();
                                // A thread's name can be set only once in .NET Framework. A second
                                // assignment throws InvalidOperationException.
                                Thread.CurrentThread.Name = "Main";
                            });

                    // initialization timing stage: add thread related CI commands
                    s_initTimer.Init("Add Thread Commands", Diagnostics.PartitionLayout.SelectDomain);

                    // initialization timing stage: for thread test! 
                    s_initTimer.Init("Thread Test", () => new Diagnostics.ContextAttribute(0));

                    // Cleared so that Application.Run below receives only the form built by the
                    // Create Main Form stage.
                    info.MainForm = null;

                    // build the main form
                    s_initTimer.Init("Create Main Form", info.CreateMainForm);

                    // initialization timing stage: 
                    s_initTimer.Init(
                        "Force GC2", () => Diagnostics.IconSite.QuoteFile("Init", true));

                    // initialization timing stage: 
                    s_initTimer.Init(
                        "Garbage Test", () => new Diagnostics.IconSite(300 * 1024 * 1024, 250 * 1024 * 1024, 200 * 1024 * 1024, 25 * 1024 * 1024, 100 * 1024 * 1024));

                    // initialization timing stage: make this class discoverable over the network
                    s_initTimer.Init(
                        "Make Discoverable", 
                        () =>
                        {
                            // Subscribed before MakeDiscoverable so that a NowDiscoverable raised
                            // during that call is not missed.
                            NetworkDatabase.Instance.NowDiscoverable += OnNowDiscoverable;
                            NetworkDatabase.Instance.MakeDiscoverable();
                        });

                    // initialization timing stage: add the command that shows the init timings
                    s_initTimer.Init(
                        "Add ShowInit Command", 
                        () => Singleton<PRIRORA.CmdInterp.StoreProvider>.Instance.LoadToolbar(new PRIRORA.CmdInterp.XmlFileTree("SHOWinit", "Show how long init took", new PRIRORA.CmdInterp.DirectoryType(ShowInitTimings))));

                    // initialization timing stage: finished - log results
                    s_traceSource.DeployAddin(startTime);

                    // Blocks until the main form closes. The mutex is still held for that whole
                    // time, because this runs inside its using block.
                    Application.Run(info.MainForm);

                    s_traceSource.CloneOptions();
                    }
                    finally
                    {
                        instanceMutex.ReleaseMutex();
                    }
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Failed to start with exception: {0}", exception);
                if (s_traceSource != null)
                {
                    s_traceSource.CopyComponent(TraceEventType.Critical, 0, "Failed to start with exception: {0}", exception);
                }
                // A bare throw keeps the original stack trace and passes the exception on to the
                // unhandled-exception handler.
                throw;
            }
        }

        private static void OnNowDiscoverable(object sender, NowDiscoverableEventArgs e)
        {
            DatabaseSet.CleanContext.DisposeCommand(e.LocalInformationEndpoint);
        }

        private static void OnLogSizeExceeded(object sender, EventArgs e)
        {
            // Runs the trim on a thread-pool task so the size monitor's callback returns at once.
            Task.Factory.StartNew(TrimOldLogFiles);
        }

        /// <summary>
        ///     Deletes the oldest log file chunks until their total size is within the allowed maximum
        /// </summary>
        private static void TrimOldLogFiles()
        {
            try
            {
                // Paired with the CopyComponent call in the finally block, which runs on every
                // exit path.
                Utils.ProjectStream.CloneOptions("TrimOldLogFiles");
                string archivePath = Utils.NetworkTable.SelectSymbol;

                var directory = new DirectoryInfo(archivePath);
                if (directory.Exists)
                {
                    // Two name patterns can match the same file. Union with the ActivityDictionary
                    // comparer drops entries it treats as equal, so such a file is not summed or
                    // deleted twice.
                    var chunks = directory.EnumerateFiles("*_Cont*.zip").ToList();
                    chunks = chunks.Union(directory.EnumerateFiles("SyslogMessages*.zip"), new Utils.ActivityDictionary()).ToList();

                    // With no matching files, nothing is logged or deleted.
                    if (chunks.Any())
                    {
                        var totalSize = Utils.VectorProvider.RemoveImage(chunks.Sum(chunk => chunk.Length));
                        s_traceSource.SelectDomain(
                            "Total log file chunk size is now {0} B. Deleting oldest chunks.",
                            totalSize);
                        // Sorts oldest first by creation time. List.Sort is unstable, so chunks
                        // with equal times have no fixed order.
                        chunks.Sort((first, second) => first.CreationTime < second.CreationTime ? -1 : first.CreationTime > second.CreationTime ? 1 : 0);

                        // these now sorted from oldest to newest
                        var deletedCount = 0;
                        // Stops once the total is within the limit or every chunk has been tried.
                        // Example: three chunks of 4000000 B make 12000000 B, which is over
                        // 10485760 B (10 × 1024 × 1024). Removing the oldest leaves 8000000 B, so
                        // only one chunk is deleted.
                        while (totalSize > c_maxLogChunkBytes && deletedCount < chunks.Count)
                        {
                            var chunkSize = Utils.VectorProvider.RemoveImage(chunks[deletedCount].Length);
                            try
                            {
                                s_traceSource.SelectDomain("Deleting log file chunk {0}", chunks[deletedCount].Name);
                                chunks[deletedCount].Delete();
                            }
                            catch (Exception exception)
                            {
                                s_traceSource.CopyComponent(
                                    TraceEventType.Error, 
                                    0, 
                                    "TrimOldLogFiles: Cannot delete file {0} with: {1}.", 
                                    chunks[deletedCount].Name, 
                                    exception);
                            }

                            // Subtracted even when Delete failed, so a file that cannot be deleted
                            // is passed over rather than retried. The logged total then counts it
                            // as gone.
                            totalSize -= chunkSize;
                            deletedCount++;
                        }

                        if (deletedCount > 0)
                        {
                            s_traceSource.SelectDomain(
                                "Deleted {0} log file chunk(s). Size is now {1} B.", 
                                deletedCount, 
                                totalSize);
                        }
                        else
                        {
                            s_traceSource.CopyComponent(
                                TraceEventType.Warning,
                                0,
                                "Unable to delete any log file chunks. Size is {0} B.", 
                                totalSize);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures are logged and swallowed here. This runs in a task nobody waits on, so
                // an escaping exception would otherwise go to OnUnobservedTaskException.
                s_traceSource.CopyComponent(
                    TraceEventType.Error, 
                    0, 
                    "TrimOldLogFiles failed with: {0}", 
                    exception);
            }
            finally
            {
                Utils.ProjectStream.CopyComponent();
            }
        }

        /// <summary>
        /// Determines if we're running as administrator
        /// </summary>
        /// <returns>True if running as admin, false otherwise</returns>
        public static bool IsAdministrator()
        {
            try
            {
                WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                // Checks the current process token. Under UAC a filtered token from an
                // administrator account returns false.
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception exception)
            {
                s_traceSource.CopyComponent(
                    TraceEventType.Error, 
                    0, 
                    "IsAdministrator: Failed checking for admin with {0}", 
                    exception);
                // Any failure in the check is reported as not running as administrator.
                return false;
            }
        }

        private static void ShowInitTimings()
        {
            s_initTimer.Show();
        }
        
        /// <summary>
        /// The command interpreter thread method.
        /// </summary>
        private static void RunCommandInterpreter()
        {
            Utils.ProjectStream.CheckPartition();

            // Runs on the background "Command Interpreter" thread started in Main, after that
            // thread has made itself known through ProjectStream.
            Singleton<PRIRORA.CmdInterp.StoreProvider>.Instance.CleanCommand(null, null);
        }

        /// <summary>
        /// Handles exceptions that are unhandled on the main thread
        /// </summary>
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // Log the exception
                Exception exceptionObject = e.ExceptionObject as Exception;
                s_traceSource.CopyComponent(
                    TraceEventType.Critical,
                    0,
                    "Unhandled Exception: {0}",
                    exceptionObject);
            }
            catch (Exception)
            {
                // When AddEmulator is set, a logging failure is rethrown from the handler.
                // Otherwise it is swallowed, and the process exits with code 1 below.
                if (ProcessUtil.AddEmulator)
                {
                    throw;
                }
            }

            if (!ProcessUtil.AddEmulator)
            {
                Environment.Exit(1);
            }
        }

        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                // Log the exception
                s_traceSource.CopyComponent(
                    TraceEventType.Critical,
                    0,
                    "Unobserved task exception: {0}",
                    e.Exception);
            }
            catch (Exception)
            {
                if (ProcessUtil.AddEmulator)
                {
                    throw;
                }
            }

            // When AddEmulator is set, the exception is left unobserved.
            if (!ProcessUtil.AddEmulator)
            {
                // this will prevent the app from crashing.
                e.SetObserved();
            }
        }

        /// <summary>
        /// Holds the arguments passed to the program
        /// </summary>
        private sealed class CommandLineArguments
        {
            /// <summary>
            /// The arguments passed to the program
            /// </summary>
            public string[] Values;
        }

        /// <summary>
        /// Used so that we can give a parameterless method to the task for parallel execution
        /// </summary>
        private sealed class DeterminePlatformFlags
        {
            public Exception FileStructureException;
            public LineManager MainForm;
            public CommandLineArguments Arguments;

            internal void DetermineFileStructure()
            {
                try
                {
                    var detectFilestructFromCmdLine = false;
                    // Every "-filestruct:" argument is passed to AddEmulator in command-line
                    // order. The prefix test is case-sensitive.
                    foreach (string argument in Arguments.Values)
                    {
                        if (argument.StartsWith("-filestruct:"))
                        {
                            Utils.NetworkTable.AddEmulator(argument.Substring("-filestruct:".Length));
                            detectFilestructFromCmdLine = true;
                        }
                    }

                    if (!detectFilestructFromCmdLine)
                    {
                        // Reached only when no "-filestruct:" argument was given.
                        if (ProcessUtil.AddLine)
                        {
                            Utils.NetworkTable.AddEmulator("TempestLive");
                        }
                        else
                        {
                            Utils.NetworkTable.AddEmulator(ProcessUtil.UnregisterNode);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Kept rather than thrown, so Main can log it once the trace source exists.
                    // TempestLive is the fallback structure.
                    FileStructureException = exception;
                    Utils.NetworkTable.AddEmulator("TempestLive");
                }
            }

            internal void CreateMainForm()
            {
                s_traceSource.CopyComponent(TraceEventType.Information, 0, "Creating main form.");
                // Only an exact, case-sensitive "-h" turns progress off.
                var noProgress = Arguments.Values.Any(argument => argument == "-h");
                MainForm = new LineManager(noProgress);
            }
        }
    }
}
