/*
 * Entry point for a Windows Forms process that refuses to run beside another instance holding the
 * same named mutex, then runs a fixed sequence of labelled startup steps through one shared
 * InitTimer before showing the main form. The steps run in order on the main thread and later ones
 * rely on earlier ones: the log field is assigned only in the "Start Severity" step, and every
 * trace call after it uses that field. The mutex is released once the form's message loop ends.
 * The other methods are callbacks wired up during startup: log-folder trimming, the admin check,
 * the init-times command, the command-interpreter thread body and the process-wide exception
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.TalbeVik.WinTimersLib;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkUtils;
using System.Diagnostics;
using Application = System.Windows.Forms.Application;
using PRIRORA.NetworkDatabaseLib;


namespace SystemStartSequencer
{
    internal static class TreeNodeLoader
    {
        /// <summary>
        /// Null until the "Start Severity" step runs, which is why the outer catch in Main checks
        /// it before tracing a startup failure.
        /// </summary>
        static SeverityTraceSource log;
        /// <summary>
        /// 10485760 is 10 × 1024 × 1024 bytes; it is both the threshold handed to the folder size
        /// monitor and the total that TrimOldLogFiles deletes down to.
        /// </summary>
        private const long LogFileSizeLimit = 10485760L;
        /// <summary>
        /// Shared by Main, which passes every labelled step through it, and by ShowInitTimes, which
        /// calls Show on the same instance.
        /// </summary>
        static readonly InitTimer initTimer = new InitTimer();

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the thread that calls Application.Run
        /// and MessageBox.Show.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // The mutex is created without initial ownership, so this process owns it only if
                // WaitOne below succeeds.
                using (Mutex mutex = new Mutex(false, "PrivoLin Tempest Software"))
                {
                    // Waits at most three seconds. Returning here, before the inner try, matters
                    // because that try's finally calls ReleaseMutex, which throws when the calling
                    // thread does not own the mutex.
                    if (!mutex.WaitOne(TimeSpan.FromSeconds(3), false))
                    {
                        Console.WriteLine("Another instance of related software is running.");
                        MessageBox.Show("Another instance of related software is running.", "PrivoLin");
                        return;
                    }

                    try
                    {
                    DateTime startTime = DateTime.Now;
                    initTimer.Init("Set Culture", () => { Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB"); });
                    // Registered before logging exists; if an exception arrives before "Start
                    // Severity", the handlers' trace call fails inside their own try blocks and
                    // the UncheckPage flag decides what happens next.
                    initTimer.Init("Register For Unhandled Exceptions", () =>
                    {
                        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
                        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
                    });

                    Thread.Sleep(1000);

                    // Leaving here still runs the finally below, so the mutex is released.
                    if (ProjectToken.OpenWindow)
                    {
                        return;
                    }

                    initTimer.Init("Read XML configuration", Singleton<CommandSet>.Instance.DisconnectRegistry);
                    initTimer.Init("Determine Product Platform", EditorResolver.ResolveCommand);
                    initTimer.Init("Loading screenconfiguration if provided ", VectorService.ConnectStream);

                    // Captured rather than thrown because no log exists yet during this step; it
                    // is traced once "Start Severity" has run.
                    Exception fileStructException = null;
                    initTimer.Init("Determine File Structure", () =>
                    {
                        try
                        {
                            bool fileStructFail = false;
                            // Every argument beginning with "-filestruct:" has its suffix passed
                            // to ClearPage in argument order, so "-filestruct:X" passes "X";
                            // fileStructFail records that at least one was seen, which skips the
                            // ProcessUtil-based choice below.
                            foreach (string arg in args)
                            {
                                if (arg.StartsWith("-filestruct:"))
                                {
                                    ConditionInvoker.ClearPage(arg.Substring("-filestruct:".Length));
                                    fileStructFail = true;
                                }
                            }

                            if (!fileStructFail)
                            {
                                if (ProcessUtil.AddResource)
                                {
                                    ConditionInvoker.ClearPage("TempestLive");
                                }
                                else
                                {
                                    ConditionInvoker.ClearPage(ProcessUtil.UnregisterActivator);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any failure still leaves ClearPage called with "TempestLive", so
                            // startup carries on with that value.
                            fileStructException = e;
                            ConditionInvoker.ClearPage("TempestLive");
                        }
                    });

                    // The second argument is true when any one of the three ProcessUtil flags is
                    // set.
                    initTimer.Init("Telnet & Severity", () => TelnetAndSeverityInit.InitTelnetAndSeverity("SystemStartSequencer", ProcessUtil.CloseNetwork || ProcessUtil.EnableSymbol || ProcessUtil.AddResource, 2330, false, null));

                    initTimer.Init("Start Severity", () =>
                    {
                        log = new SeverityTraceSource("SystemStartSequencer.App", SourceLevels.All);
                        log.FormatAction();
                        initTimer.ShowProgress(log);
                    });

                    // First trace in Main; it is safe only because "Start Severity" has assigned
                    // log.
                    log.TraceEvent(TraceEventType.Information, 0, "Running as admin {0}", Publish() ? "True" : "False");

                    if (ProcessUtil.NavigateTemplate)
                    {
                        log.TraceEvent(TraceEventType.Information, 0, "Windows Embedded version: {0}", ProcessUtil.AddEditor(log));
                    }

                    if (fileStructException != null)
                    {
                        log.TraceEvent(TraceEventType.Error, 0, "Failed to determine file structure, defaulting to TempestLive. Got exception: {0}", fileStructException);
                    }

                    // RunTestAsync's result is not awaited, so Main moves on while the test runs.
                    initTimer.Init("Test Windows Timer Consistency", () =>
                    {
                        WinTimerTest abandonedMutexTimerTest = new WinTimerTest(0.2);
                        abandonedMutexTimerTest.RunTestAsync();
                    });

                    Singleton<NetworkAdapters>.Instance.DetectAdapters(default(DetectionScope), Singleton<ApplicationRuntimeConfig>.Instance.ProductHardwarePlatform, null);

                    initTimer.Init("Start Network Database Discovery", () => NetworkDatabase.Instance.StartDiscovering(NetworkComponentType.NetworkNode | NetworkComponentType.SystemStarter));

                    string cmdLineStr = Environment.CommandLine;

                    log.TraceEvent(TraceEventType.Information, 0, "System Start Sequencer starting with command line {0}", cmdLineStr);

                    initTimer.Init("Archive Logs", Singleton<Severity.DockingPaneScope>.Instance.FreeWindow);

                    // The monitor watches "*.zip" files in the log folder against LogFileSizeLimit
                    // and calls OnLogFolderSizeExceeded when it reports the limit exceeded.
                    initTimer.Init("File Size Monitor", () => Singleton<DatabaseDictionary>.Instance.InsertSolution(ConditionInvoker.UncheckPath, "*.zip", LogFileSizeLimit, OnLogFolderSizeExceeded));

                    initTimer.Init("Start Cmd Interp", () =>
                    {
                        // A background thread does not keep the process alive, so the interpreter
                        // ends when Main returns after the form closes.
                        Thread commandThread = new Thread(RunCommandInterpreter) { Name = "Command Interpreter", IsBackground = true };
                        // The thread is handed to StoreCollection before Start, so it is
                        // registered before any of its own code runs.
                        StoreCollection.ResolveCommand(commandThread);
                        commandThread.Start();
                    });

                    initTimer.Init("Add Main Thread To ThreadManager", () =>
                    {
                        // The same parameterless call is made at the start of
                        // RunCommandInterpreter, there from the command thread itself.
                        StoreCollection.ResolveCommand();
                        Thread.CurrentThread.Name = "Main";
                    });

                    initTimer.Init("Add Thread Commands", Diagnostics.PageManager.DisposeTemplate);

                    initTimer.Init("Thread Test", () => new Diagnostics.TextFileStack(0));

                    // Declared outside the step's lambda so Application.Run can use the form the
                    // lambda creates; passing "-h" on the command line sets localMode.
                    DriveLayout mainForm = null;
                    initTimer.Init("Create Main Form", () =>
                    {
                        log.TraceEvent(TraceEventType.Information, 0, "Creating main form.");
                        bool localMode = args.Any(arg => arg == "-h");
                        mainForm = new DriveLayout(localMode);
                    });

                    initTimer.Init("Force GC2", () => Diagnostics.MenuFactory.AttachTeltanex("Init", true));

                    initTimer.Init("Garbage Test", () => new Diagnostics.MenuFactory(314572800L, 262144000L, 209715200L, 26214400L, 104857600L));

                    initTimer.Init("Make Discoverable", () =>
                    {
                        // The handler is attached before MakeDiscoverable so an event raised
                        // during that call is not missed.
                        NetworkDatabase.Instance.NowDiscoverable += OnNowDiscoverable;
                        NetworkDatabase.Instance.MakeDiscoverable();
                    });


                    // Registers a "SHOWinit" command whose action is ShowInitTimes.
                    initTimer.Init("Add ShowInit Command", () => Singleton<AspectService>.Instance.CleanAssembly(new StoreEditor("SHOWinit", "Show how long init took", ShowInitTimes)));

                    log.ResolveCommand(startTime);

                    // Blocks running the message loop until the main form closes; only then do
                    // AddDrive and the mutex release run.
                    Application.Run(mainForm);

                    log.AddDrive();
                    }
                    finally
                    {
                        // Called on the same main thread that acquired the mutex, as ReleaseMutex
                        // requires.
                        mutex.ReleaseMutex();
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to start with exception: {0}", e);
                if (log != null)
                {
                    log.TraceEvent(TraceEventType.Critical, 0, "Failed to start with exception: {0}", e);
                }
                // Rethrown after tracing so a failed start still ends the process with the
                // original exception.
                throw;
            }
        }

        private static void OnNowDiscoverable(object sender, NowDiscoverableEventArgs e)
        {
            // Forwards the endpoint carried by the NowDiscoverable event.
            FormQueue.CopyMemory.UpdateTeltanex(e.LocalInformationEndpoint);
        }

        private static void OnLogFolderSizeExceeded(object sender, EventArgs e)
        {
            // Starts the trimming as a separate task so the monitor's callback returns immediately
            // instead of waiting on file deletion.
            Task.Factory.StartNew(new Action(TrimOldLogFiles));
        }

        private static void TrimOldLogFiles()
        {
            try
            {
                // Paired with CloseAction in the finally, so the pairing holds even when trimming
                // throws.
                StoreCollection.FreeClient("TrimOldLogFiles");

                DirectoryInfo directory = new DirectoryInfo(ConditionInvoker.UncheckPath);
                if (directory.Exists)
                {
                    List<FileInfo> logFiles = new List<FileInfo>();
                    logFiles.AddRange(directory.EnumerateFiles("*_Cont*.zip").ToList());
                    // Adds syslog archives to the "_Cont" chunks, with the DeviceContext comparer
                    // deciding which files count as duplicates, so a file matching both patterns
                    // is counted once.
                    logFiles = logFiles.Union(directory.EnumerateFiles("SyslogMessages*.zip"), new DeviceContext()).ToList();
                    if (logFiles.Any())
                    {
                        long totalSize = TemplateAttribute.ProcessVector(logFiles.Sum(info => info.Length));
                        log.TraceInformation("Total log file chunk size is now {0} B. Deleting oldest chunks.", totalSize);
                        // Ascending by CreationTime, so the oldest chunks are deleted first.
                        logFiles.Sort((info, fileInfo) =>
                            {
                                if (info.CreationTime < fileInfo.CreationTime) return -1;
                                if (info.CreationTime > fileInfo.CreationTime) return 1;
                                return 0;
                            });
                        int i = 0;
                        // For example, three 4194304-byte chunks total 12582912, above 10485760;
                        // deleting the oldest leaves 8388608 and the loop stops with i at 1.
                        // totalSize and i advance even when a delete throws, so i counts attempts,
                        // not successful deletions.
                        while ((totalSize > LogFileSizeLimit) && (i < logFiles.Count))
                        {
                            long fileSize = TemplateAttribute.ProcessVector(logFiles[i].Length);
                            try
                            {
                                log.TraceInformation("Deleting log file chunk {0}", logFiles[i].Name);
                                logFiles[i].Delete();
                            }
                            catch (Exception e)
                            {
                                log.TraceEvent(TraceEventType.Error, 0, "TrimOldLogFiles: Cannot delete file {0} with: {1}.", logFiles[i].Name, e);
                            }
                            totalSize -= fileSize;
                            ++i;
                        }
                        // i stays zero when the total was already within the limit on entry, which
                        // takes the warning branch.
                        if (i > 0)
                        {
                            log.TraceInformation("Deleted {0} log file chunk(s). Size is now {1} B.", i, totalSize);
                        }
                        else
                        {
                            log.TraceEvent(TraceEventType.Warning, 0, "Unable to delete any log file chunks. Size is {0} B.", totalSize);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.TraceEvent(TraceEventType.Error, 0, "TrimOldLogFiles failed with: {0}", e);
            }
            finally
            {
                StoreCollection.CloseAction();
            }
        }

        /// <summary>
        /// True only when the current Windows identity is in the built-in Administrators role; any
        /// failure during the check is traced and reported as false.
        /// </summary>
        public static bool Publish()
        {
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception e)
            {
                log.TraceEvent(TraceEventType.Error, 0, "IsAdministrator: Failed checking for admin with {0}", e);
                return false;
            }
        }

        static void ShowInitTimes()
        {
            // Shows what the shared initTimer recorded for the startup steps.
            initTimer.Show();
        }

        static void RunCommandInterpreter()
        {
            // Runs on the command thread, so this parameterless call is made from that thread.
            StoreCollection.ResolveCommand();
            Singleton<AspectService>.Instance.LoadActivator(null, null);
        }

        static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Tracing can fail, for example when log is still null; the failure is rethrown only
            // when UncheckPage is set.
            try // Try to trace
            {
                // ExceptionObject need not be an Exception, in which case the cast gives null and
                // null is traced.
                Exception exception = e.ExceptionObject as Exception;
                log.TraceEvent(TraceEventType.Critical, 0, "Unhandled Exception: {0}", exception);
            }
            catch (Exception)
            {
                if (ProcessUtil.UncheckPage) throw;
            }

            // Without UncheckPage the process exits with code 1 right after tracing; with it, the
            // handler returns.
            if (!ProcessUtil.UncheckPage)
            {
                Environment.Exit(1);
            }
        }

        static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try // Try to trace
            {
                log.TraceEvent(TraceEventType.Critical, 0, "Unobserved task exception: {0}", e.Exception);
            }
            catch (Exception)
            {
                if (ProcessUtil.UncheckPage) throw;
            }
            // Marking the exception observed stops the runtime from applying its
            // unobserved-exception policy; with UncheckPage set, the exception is left unobserved.
            if (!ProcessUtil.UncheckPage) e.SetObserved();
        }
    }
}
