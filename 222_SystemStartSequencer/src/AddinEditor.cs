/*
 * Starts the application and shuts it down again. ExtractLine is the entry point: it claims a
 * named mutex so only one copy runs, then passes each start-up step to m_InitTimer.Init with a
 * label, in a fixed order. Steps that use something built earlier must come after it: the
 * configuration is read before the splash screens read its argument elements, and the main window
 * is created before the splash screens use it as their owner. The last step hands StartProgress to
 * the sequencer so progress reports close the splash screens. Exit requests from the sequencer,
 * the SafeShutDown terminal command and the memory monitor all run on the dispatcher thread, and
 * flags stop a second exit from running while one is under way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.TalbeVik.WinTimersLib;
using PRIRORA.UtilsLib;

using Rectangle = System.Drawing.Rectangle;
using Application = System.Windows.Application;
using System.Security.Permissions;


namespace SystemStartSequencer
{
    /// <summary>
    /// Holds the start-up and shutdown state for one run of the process. The splash screen list,
    /// the exit flags and the load timestamp are instance fields shared by the timer tick,
    /// StartProgress and Exit. The trace source, the InitTimer and the process id are static.
    /// </summary>
    class AddinEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddinEditor"/> class.
        /// </summary>
        public AddinEditor()
        {
        }

        /// <summary>
        /// Runs start-up on the calling thread. Any exception that escapes a step writes to the
        /// console and shuts the application down, so the steps after it are skipped. A second copy
        /// stops before any step runs: it shows a message box and shuts down.
        /// </summary>
        public void ExtractLine(StartupEventArgs e)
        {
            try
            {
                // This timestamp is the baseline for TimerExpired, for the elapsed times in the
                // progress log messages, and for the value passed to CloneServer at the end.
                m_LoadTimestamp = DateTime.Now;

                // Ensure only one instance of this software is running.
                bool createdNew;
                // The first argument asks to own the mutex at once, and createdNew comes back
                // false when another process already holds a mutex with this name. The mutex is
                // kept in a field for the life of the process and is only released in
                // RestartApplication.
                m_asyncLock = new Mutex(true, @"Northwind Audio Software", out createdNew);
                if (!createdNew)
                {
                    const string message = "Another instance of related software is running.";
                    Console.WriteLine(message);
                    System.Windows.MessageBox.Show(message, @"Northwind Audio");
                    Application.Current.Shutdown();
                    return;
                }

                // When ProcessUtil.ViewDialog is set, the code waits one second and then checks
                // Utils.DeploymentProvider.GenerateActivator. If that is true, it shuts down
                // without running any of the later steps.
                if (ProcessUtil.ViewDialog)
                {
                    Thread.Sleep(1000);

                    if (Utils.DeploymentProvider.GenerateActivator)
                    {
                        // There's already one instance of SSS running.
                        Application.Current.Shutdown();
                        return;
                    }
                }

                // Called before the first Init so that it already has the trace source when the
                // steps are passed in.
                m_InitTimer.ShowProgress(m_AppTraceSource);

                m_InitTimer.Init("Check For Hidden Flag", () => CheckForHiddenFlag(e.Args));

                m_InitTimer.Init("Add Terminal Commands", SetupTerminalCommands);
                
                // Only the culture of the current thread is set to en-GB. Threads started
                // elsewhere keep their own culture.
                m_InitTimer.Init("Set Culture", () =>
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
                });
                
                // The handlers are hooked before the configuration and network steps, so failures
                // on other threads during the rest of start-up are logged too.
                m_InitTimer.Init("Register For Unhandled Exceptions", () =>
                {
                    AppDomain.CurrentDomain.UnhandledException += App_UnhandledException;
                    TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
                });

                m_InitTimer.Init("Read XML configuration", () => Singleton<FunctionSet>.Instance.InsertImage());

                m_InitTimer.Init("Determine Product Platform", () => MethodService.ProcessToolbar());

                // Once the config has been read, the screen configuration may have changed (if the user has used the
                // -display command-line parameter), so load the screen configuration, or throw if it's invalid.
                m_InitTimer.Init("Loading screen configuration if provided ", () => RegistryContext.RemovePlugin());

                // Runs after the configuration and platform steps and before "Telnet & Severity"
                // and "File Size Monitor". The file size monitor reads
                // RegistryResolver.RegisterPartition as set up around this call.
                m_InitTimer.Init("Determine File Structure", () => SetupFileStructure(e.Args));
               
                m_InitTimer.Init("Telnet & Severity",
                    () =>
                        TelnetAndSeverityInit.InitTelnetAndSeverity("SystemStartSequencer",
                            ProcessUtil.BuildAssistant, 2330, false, null));

                m_InitTimer.Init("Start Severity",
                    () => { m_AppTraceSource.PublishServer(); });

                // SssProcessId is the random hex string built once per process. The exit message
                // in Exit uses the same value, so the start and exit entries in the Windows
                // Application log can be paired.
                m_InitTimer.Init("Log Windows Event", () => LogWindowsEvent($"SSS with ID {SssProcessId} starting"));
                
                m_AppTraceSource.TraceEvent(TraceEventType.Information, 0, "Running as admin {0}",
                    ProcessUtil.CloseEmulator() ? "True" : "False");

                if (ProcessUtil.FreeAssembly)
                {
                    m_AppTraceSource.TraceEvent(TraceEventType.Information, 0, "Windows Embedded version: {0}",
                        ProcessUtil.ReplaceReference(m_AppTraceSource));
                }

                m_InitTimer.Init("Test Windows Timer Consistency", () => new WinTimerTest(0.2).RunTestAsync());
                
                m_InitTimer.Init("Detect Adapters", () => Singleton<NetworkAdapters>.Instance.DetectAdapters(
                    DetectionScope.All,
                    Singleton<ApplicationRuntimeConfig>.Instance.ProductHardwarePlatform, null));

                m_InitTimer.Init("Start Network Database Discovery",
                    () =>
                        NetworkDatabase.Instance.StartDiscovering(NetworkComponentType.SystemStart |
                                                                  NetworkComponentType.MultipleStart));

                m_AppTraceSource.TraceEvent(TraceEventType.Information, 0,
                    "System Start Sequencer starting with command line {0}", Environment.CommandLine);

                m_InitTimer.Init("Archive Logs", () => Singleton<PRIRORA.Severity.OptionsDesigner>.Instance.InsertToolbar());

                // Watches the log folder, using IsTrimmableLogFile to pick the files and
                // MaxDiskSize (10 MB) as the limit. When the limit is passed it raises
                // OnLogSizeExceeded, which trims the oldest chunks.
                m_InitTimer.Init("File Size Monitor", () => Singleton<ReferenceSet>.Instance.BatchBuildPage(
                    RegistryResolver.RegisterPartition, IsTrimmableLogFile, MaxDiskSize, OnLogSizeExceeded));

                // The interpreter thread is a background thread, so it does not keep the process
                // alive after shutdown. It is passed to DirectoryConverter.ProcessToolbar before
                // Start is called.
                m_InitTimer.Init("Start Cmd Interp", () =>
                {
                    var commandThread = new Thread(RunCommandInterpreter)
                    {
                        Name = "Command Interpreter",
                        IsBackground = true
                    };
                    DirectoryConverter.ProcessToolbar(commandThread);
                    commandThread.Start();
                });

                m_InitTimer.Init("Add Main Thread To ThreadManager",
                    () =>
                    {
                        DirectoryConverter.ProcessToolbar();
                        Thread.CurrentThread.Name = "Main";
                    });

                m_InitTimer.Init("Add Thread Commands", () => Diagnostics.DeploymentTable.OpenProject());

                m_InitTimer.Init("Thread Test", () => { new Diagnostics.CommandSet(0); });

                m_InitTimer.Init("Create Main Window",
                    () =>
                    {
                        // The main window is created before the splash screens, because they use
                        // it as their Owner. StartProgress and Exit only act when MainWindow is
                        // not null.
                        Application.Current.MainWindow = new MenuManager(m_AppTraceSource, null, 0d, 0d);
                        // Showing and then hiding the window gives it a native handle while it
                        // stays hidden. ConfirmExit later reads that handle through
                        // WindowInteropHelper to own its dialog.
                        Application.Current.MainWindow.Show();
                        Application.Current.MainWindow.Hide();
                    });

                m_InitTimer.Init("Force GC2", () => Diagnostics.ReferenceAttribute.ToggleToolbar("Init", true));
                m_InitTimer.Init("Garbage Test", () =>
                {
                    const long oneMB = 1024*1024;
                    const long maxMemBytes = oneMB*400;
                    const long medMemBytes = oneMB*350;
                    // 350 MB is 367,001,600 bytes, so 85% of it is 311,951,360 bytes (297.5 MB).
                    // The fraction is cast back to a whole byte count.
                    long highMemBytes = (long) (medMemBytes*0.85);
                    {
                        // Construct the object but don't store it.
                        new Diagnostics.ReferenceAttribute(maxMemBytes, medMemBytes, highMemBytes, 25*oneMB, 100*oneMB);
                        // The handler is attached to a static event, so it stays attached even
                        // though the constructed instance is not kept.
                        Diagnostics.ReferenceAttribute.firstId += OnMaximumMemoryUseExceeded;
                    }
                });

                m_InitTimer.Init("Make Discoverable", 
                    () =>
                    {
                        // The handler is attached before MakeDiscoverable, so an early
                        // NowDiscoverable event is not missed.
                        NetworkDatabase.Instance.NowDiscoverable += OnNowDiscoverable;
                        NetworkDatabase.Instance.MakeDiscoverable();
                    });

                m_InitTimer.Init("Add ShowInit Command", () =>
                {
                    // Registers a terminal command named SHOWinit that calls ShowInitTimes.
                    Singleton<AddinEventArgs>.Instance.ClearDockingPane(new PartitionTree("SHOWinit", "Show how long init took", new ActionTree(ShowInitTimes)));
                });

                m_InitTimer.Init("Set Up Splash Screens", OpenSplashScreens);
                m_InitTimer.Init("Move Mouse To Bottom Left", MoveMouseToBottomLeft);
                // Runs last, so StartProgress only starts receiving progress reports once the
                // splash screens and their list are in place.
                m_InitTimer.Init("Init Start Sequencer", InitStartSequencer);
				
                m_AppTraceSource.CloneServer(m_LoadTimestamp);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to start with exception: {ex}");
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Looks only for an argument that is exactly "-h". The change only happens when the
        /// current application is a ReferenceScope; otherwise the argument is ignored.
        /// </summary>
        private void CheckForHiddenFlag(string[] args)
        {
            if (args.Any(s => s == "-h"))
            {
                var asApp = Application.Current as ReferenceScope;
                if (asApp != null)
                {
                    asApp.ViewTeltanex.Visible = false;
                }
            }
        }

        /// <summary>
        /// Each argument starting with "-filestruct:" is passed to PrintReference with that prefix
        /// removed, in argument order. For example, "-filestruct:Bench" passes "Bench".
        /// </summary>
        private void SetupFileStructure(string[] args)
        {
            try
            {
                bool specified = false;

                foreach (string arg in args)
                {
                    // Check to see if the user explicitly set the partition.
                    if (arg.StartsWith(@"-filestruct:"))
                    {
                        RegistryResolver.PrintReference(arg.Substring(@"-filestruct:".Length));
                        specified = true;
                    }
                }

                // With no explicit argument, ProcessUtil.BuildAssistant decides: it selects
                // "TempestLive", and otherwise ProcessUtil.RebuildDialog is used.
                if (!specified)
                {
                    if (ProcessUtil.BuildAssistant)
                    {
                        RegistryResolver.PrintReference("TempestLive");
                    }
                    else
                    {
                        RegistryResolver.PrintReference(ProcessUtil.RebuildDialog);
                    }
                }
            }
            catch (Exception ex)
            {
                m_AppTraceSource.TraceEvent(TraceEventType.Error, 0, 
                    @"Failed to determine file structure, defaulting to TempestLive. Got exception: {0}", ex);

                // Any exception while reading the arguments or applying a name falls back to
                // "TempestLive", so this step never fails start-up.
                RegistryResolver.PrintReference("TempestLive");
            }
        }

        /// <summary>
        /// Move the mouse to the very bottom left of the screen.
        /// </summary>
        private void MoveMouseToBottomLeft()
        {
            // The cursor only moves when ProcessUtil.ViewDialog is set. The position is the left
            // and bottom edge of the primary screen's bounds, taken from Windows Forms.
            if (ProcessUtil.ViewDialog)
            {
                m_AppTraceSource.TraceEvent(TraceEventType.Information, 0, "Moving mouse cursor to bottom left of screen: " +
                                                                string.Format("System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left: {0} ", Screen.PrimaryScreen.Bounds.Left) +
                                                                string.Format("System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom: {0} ", Screen.PrimaryScreen.Bounds.Bottom));

                Win32API.SetCursorPos(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left,
                    System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom);
            }
        }

        /// <summary>
        /// Shows the splash windows and starts a timer that closes them if progress stalls or too
        /// much time passes. StartProgress also closes them, once progress reaches 100%.
        /// </summary>
        private void OpenSplashScreens()
        {
            bool hideSplashScreens;
            if (Singleton<FunctionSet>.Instance.ArgumentXElements != null)
            {
                // Splash screens are hidden if any attribute on any argument element is named
                // SplashScreen with the exact value "false". Other values, such as "False", leave
                // them shown.
                hideSplashScreens =
                    Singleton<FunctionSet>.Instance.ArgumentXElements.SelectMany(x => x.Attributes())
                        .Select(attribute => new {Attribute = attribute, Element = attribute.Parent})
                        .Where(
                            tuple =>
                                tuple.Attribute.Name == "SplashScreen" &&
                                tuple.Attribute.Value == "false")
                        .Select(tuple => tuple.Attribute)
                        .Any();
            }
            else
            {
                m_AppTraceSource.TraceEvent(TraceEventType.Error, 0,
                    "ArgumentXElements is null - maybe no <args> in the SSS config? Defaulting to showing splash screens.");
                hideSplashScreens = false;
            }

            foreach (ScreenSettings screen in ScreenConfiguration.Instance.GetScreens())
            {
                // With ProcessUtil.FreeAssembly, every screen gets a window filling its bounds.
                // Without it, only the primary screen gets one.
                if (ProcessUtil.FreeAssembly || screen.Primary)
                {
                    if (!hideSplashScreens)
                    {
                        MenuManager window;
                        if (ProcessUtil.FreeAssembly)
                        {
                            window = new MenuManager(m_AppTraceSource, screen, screen.Bounds.Width, screen.Bounds.Height)
                            {
                                WindowStartupLocation = WindowStartupLocation.Manual,
                                ShowInTaskbar = false,
                                Left = screen.Bounds.Left,
                                Top = screen.Bounds.Top,
                                Owner = Application.Current.MainWindow
                            };
                            window.Show();

                            // The list is locked because the timer tick, StartProgress and
                            // CloseSplashScreens also read and change it.
                            lock (m_SplashScreens)
                            {
                                m_SplashScreens.Add(window);
                            }
                        }
                        else
                        {
                            double width = SystemParameters.WorkArea.Width;
                            double height = SystemParameters.WorkArea.Height;
                            // The window is sized to a fraction of the work area. For example, a
                            // 1920×1040 work area gives an 800×433.3 window, centred on the
                            // screen.
                            window = new MenuManager(m_AppTraceSource, screen, width/2.4, height/2.4)
                            {
                                ShowInTaskbar = false,
                                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
                                Owner = Application.Current.MainWindow
                            };
                            window.Show();

                            lock (m_SplashScreens)
                            {
                                m_SplashScreens.Add(window);
                            }
                        }
                    }
                }
            }

            // Start a timer to monitor the progress of the splash screens.
            var progressTimer = new System.Windows.Forms.Timer { Interval = TimerInterval };
            // This is a Windows Forms timer, so the tick runs on the UI thread. Every 60 seconds
            // it checks whether StartProgress has set m_ProgressUpdated since the last tick, then
            // clears the flag.
            progressTimer.Tick += (sender, args) =>
            {
                // The timer stops for good if a whole minute passed with no progress, or if five
                // minutes have passed since start-up began. After it stops, the splash screens
                // stay closed.
                if (!m_ProgressUpdated || TimerExpired())
                {
                    progressTimer.Stop();

                    bool anySplashScreens;
                    lock (m_SplashScreens)
                    {
                        anySplashScreens = m_SplashScreens.Any();
                    }

                    if (anySplashScreens)
                    {
                        m_AppTraceSource.TraceEvent(TraceEventType.Warning, 0, "Closing splash screens due to {0}",
                            TimerExpired() ? "timeout" : "progress inactivity.");

                        CloseSplashScreens();
                    }
                }

                m_ProgressUpdated = false;
            };
            progressTimer.Start();
        }

        /// <summary>
        /// Raised by the memory monitor set up in the "Garbage Test" step. With
        /// ProcessUtil.FreeAssembly the process shuts down; otherwise it restarts. Both actions run
        /// synchronously on the dispatcher at Send priority.
        /// </summary>
        private void OnMaximumMemoryUseExceeded(object sender, EventArgs e)
        {
            if (ProcessUtil.FreeAssembly)
            {
                // Shut down.
                Action shutdownAction =
                    () =>
                    {
                        // The shutdown only happens once the main window exists. Before that, the
                        // request is logged and ignored.
                        if (Application.Current.MainWindow != null)
                        {
                            m_AppTraceSource.TraceEvent(TraceEventType.Error, 0,
                                "Maximum memory use exceeded - requesting a restart.");

                            Application.Current.Shutdown();
                        }
                        else
                        {
                            m_AppTraceSource.TraceEvent(TraceEventType.Error, 0,
                                "OnMaximumMemoryUseExceeded: Failed to shutdown SSS as App.MainWindow == null");
                        }
                    };

                Application.Current.Dispatcher.Invoke(shutdownAction, DispatcherPriority.Send);
            }
            else
            {
                // Restart.
                Application.Current.Dispatcher.Invoke(new Action(RestartApplication), DispatcherPriority.Send);
            }
        }

        private static void OnNowDiscoverable(object sender, NowDiscoverableEventArgs e)
        {
            // Passes the local endpoint, reported when the network database becomes discoverable,
            // to FormConverter.ExtractLine.CloseEmulator.
            FormConverter.ExtractLine.CloseEmulator(e.LocalInformationEndpoint);
        }

        #region Test Monitoring
        /// <summary>
        /// Chooses which files the size monitor and TrimOldLogFiles may delete. For example,
        /// "SyslogMessages_1.zip" and "Trace_Cont3.zip" qualify, while "SyslogMessages_1.txt" does
        /// not, because only .zip files pass the first check. The extension match is
        /// case-sensitive.
        /// </summary>
        private static bool IsTrimmableLogFile(FileInfo fi)
        {
            // Only interested in .zip files.
            if (!fi.Extension.Equals(".zip"))
            {
                return false;
            }

            // Also only interested in the message logs that accumulate from the successively
            // named chunks. Better not to clear away the rest.
            bool rightExtension = fi.Name.Contains("_Cont");
            bool rightStart = fi.Name.StartsWith("SyslogMessages");

            return rightExtension || rightStart;
        }

        /// <summary>
        /// The trimming is moved onto a thread-pool task, so the event source is not blocked while
        /// files are listed and deleted.
        /// </summary>
        private static void OnLogSizeExceeded(object sender, EventArgs ignoredEventArgs)
        {
            Task.Run(() => TrimOldLogFiles());
        }

        /// <summary>
        /// Deletes the oldest trimmable chunks until their total is no more than MaxDiskSize. The
        /// BuildQueue call is paired with ChangeToolbox in the finally block, so the queueing is
        /// always ended, even after a failure.
        /// </summary>
        private static void TrimOldLogFiles()
        {
            try
            {
                // Queue this to prevent losing items that are logged while this is
                // running.
                DirectoryConverter.BuildQueue("TrimOldLogFiles");

                // Check that the log directory exists.
                var directoryInfo = new DirectoryInfo(RegistryResolver.RegisterPartition);
                if (directoryInfo.Exists)
                {
                    // Refine the list to those chunks we're interested in.
                    var fileInfos = directoryInfo.EnumerateFiles().Where(IsTrimmableLogFile).ToList();

                    // An empty list skips trimming and logs nothing.
                    if (fileInfos.Count > 0 )
                    {
                        // Work out total size before deleting individual files.
                        var totalSize =
                            NodeEditor.ClearLine(
                                fileInfos.Sum(fileInfo => fileInfo.Length));

                        m_AppTraceSource.TraceInformation(
                            "Total log file chunk size is now {0} B. Deleting oldest chunks.", totalSize);

                        // Sort by time created.
                        fileInfos.Sort(
                            (first, second) =>
                            {
                                if (first.CreationTime < second.CreationTime)
                                {
                                    return -1;
                                }
                                if (first.CreationTime > second.CreationTime)
                                {
                                    return 1;
                                }
                                return 0;
                            });

                        // Start at the front of the list. Delete chunks while the total of the
                        // log files is bigger than the threshold.
                        int index = 0;
                        // Oldest files are removed first. For example, if the total comes to 12 MB
                        // across three 4 MB chunks, deleting the first brings it to 8 MB, which is
                        // at most 10 MB, so the loop stops with index 1.
                        while (totalSize > MaxDiskSize && index < fileInfos.Count)
                        {
                            long removeSize = NodeEditor.ClearLine(fileInfos[index].Length);
                            try
                            {
                                m_AppTraceSource.TraceInformation("Deleting log file chunk {0}",
                                    fileInfos[index].Name);
                                fileInfos[index].Delete();
                            }
                            catch (Exception ex)
                            {
                                m_AppTraceSource.TraceEvent(TraceEventType.Error, 0,
                                    "TrimOldLogFiles: Cannot delete file {0} with: {1}.",
                                    fileInfos[index].Name, ex);
                            }
                            // The size is subtracted even when the delete failed, so the loop
                            // always moves forward and ends at the end of the list.
                            totalSize -= removeSize;
                            index++;
                        }
                        // Index counts the files attempted, not only the ones actually deleted.
                        if (index > 0)
                        {
                            m_AppTraceSource.TraceInformation("Deleted {0} log file chunk(s). Size is now {1} B.",
                                index, totalSize);
                        }
                        else
                        {
                            m_AppTraceSource.TraceEvent(TraceEventType.Warning, 0,
                                "Unable to delete any log file chunks. Size is {0} B.", totalSize);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_AppTraceSource.TraceEvent(TraceEventType.Error, 0, 
                    "TrimOldLogFiles failed with: {0}", ex);
            }
            finally
            {
                DirectoryConverter.ChangeToolbox();
            }
        }
        #endregion // Test Monitoring

        #region Action Commands
        /// <summary>
        /// Called from the SHOWinit terminal command registered during start-up.
        /// </summary>
        private static void ShowInitTimes()
        {
            m_InitTimer.Show();
        }
        #endregion // Action Commands

        #region Exception Handling
        /// <summary>
        /// Runs on the background "Command Interpreter" thread started during start-up.
        /// </summary>
        private static void RunCommandInterpreter()
        {
            DirectoryConverter.ProcessToolbar();
            Singleton<AddinEventArgs>.Instance.RegisterPartition(null, null);
        }

        /// <summary>
        /// If logging fails, the exception is rethrown only when ProcessUtil.HideEmulator is set.
        /// Otherwise the process exits with code 1 after a successful or failed log.
        /// </summary>
        private static void App_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Attempt to log the exception. 
            try
            {
                var exception = e.ExceptionObject as Exception;
                
                m_AppTraceSource.TraceEvent(TraceEventType.Critical, 0, 
                    "Unhandled Exception: {0}", exception);
            }
            catch (Exception)
            {
                // If logging was disabled, simply rethrow the original exception.
                if (ProcessUtil.HideEmulator)
                {
                    // A bare throw rethrows the logging exception from inside this handler, not
                    // the unhandled exception that was reported.
                    throw;
                }    
            }

            // We'll normally exit with a non-zero return value.
            if (!ProcessUtil.HideEmulator)
            {
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// When ProcessUtil.HideEmulator is not set, the exception is marked observed, so the
        /// runtime's unobserved-exception policy is not applied to it.
        /// </summary>
        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Attempt to log the exception. 
            try
            {
                m_AppTraceSource.TraceEvent(TraceEventType.Critical, 0,
                    "Unobserved task exception: {0}", e.Exception);
            }
            catch (Exception)
            {
                // If logging was disabled, let this masively bad exception occur!
                if (ProcessUtil.HideEmulator)
                {
                    throw;
                }
            }

            if (!ProcessUtil.HideEmulator)
            {
                e.SetObserved();
            }
        }
        #endregion

        #region Private Members

        /// <summary>
        /// True once more than MinimumSplashLife (five minutes) has passed since m_LoadTimestamp.
        /// </summary>
        bool TimerExpired()
        {
            return (DateTime.Now - m_LoadTimestamp) > MinimumSplashLife;
        }

        /// <summary>
        /// Close all splash screens.
        /// </summary>
        void CloseSplashScreens()
        {
            // Closing and clearing happen under one lock, so a tick or progress update can't see a
            // half-emptied list. A later call finds the list empty and does nothing.
            lock (m_SplashScreens)
            {
                foreach (MenuManager window in m_SplashScreens)
                {
                    window.Close();
                }

                m_SplashScreens.Clear();
            }
        }

        /// <summary>
        /// Progress callback handed to the sequencer. It sets m_ProgressUpdated at once, on the
        /// calling thread, which keeps the splash timer from closing the windows. The window work
        /// then runs synchronously on the dispatcher at Send priority.
        /// </summary>
        void StartProgress(int percentageComplete)
        {
            m_ProgressUpdated = true;

            Action progressAction =
                () =>
                {
                    // Update the progress window.
                    if (Application.Current.MainWindow != null)
                    {
                        try
                        {
                            // Any value of 100 or more closes the splash screens instead of
                            // updating them. If the timer already closed them, only a message is
                            // logged.
                            if (percentageComplete >= 100)
                            {
                                // Single thread the operation in a synchronized block.
                                bool anyThreadsLeft;
                                lock (m_SplashScreens)
                                {
                                    anyThreadsLeft = m_SplashScreens.Any();
                                }

                                if (anyThreadsLeft)
                                {
                                    m_AppTraceSource.TraceEvent(TraceEventType.Information, 0,
                                        @"Closing splash screens as progress has reached {0}% after {1:mm\:ss\.f}", percentageComplete,
                                        DateTime.Now - m_LoadTimestamp);

                                    CloseSplashScreens();
                                }
                                else
                                {
                                    m_AppTraceSource.TraceEvent(TraceEventType.Information, 0,
                                        @"Overall progress has reached {0}% after {1:mm\:ss\.f} but splash screens have already closed.",
                                        percentageComplete,
                                        DateTime.Now - m_LoadTimestamp);
                                }
                            }
                            else
                            {
                                // Update the progress on each splash screen in a synchronized block.
                                lock (m_SplashScreens)
                                {
                                    foreach (MenuManager window in m_SplashScreens)
                                    {
                                        window.RebuildDialog(percentageComplete);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            m_AppTraceSource.TraceEvent(TraceEventType.Information, 0,
                                String.Format("StartProgress: Unexpected error encountered: {0}", ex));
                        }
                    }
                    else
                    {
                        m_AppTraceSource.TraceEvent(TraceEventType.Error, 0, "StartProgress: Failed as App.MainWindow was found to be null");
                    }
                };

            Application.Current.Dispatcher.Invoke(progressAction, DispatcherPriority.Send);
        }

        void InitStartSequencer()
        {
            try
            {
                // Wraps StartProgress in an OutlineProvider and hands it to the sequencer. Its
                // exit event is routed to OnExitRequested.
                FormConverter.ExtractLine.ToggleToolbar(new OutlineProvider(StartProgress));
                FormConverter.ExtractLine.nextLock += OnExitRequested;
            }
            catch (Exception ex)
            {
                m_AppTraceSource.TraceEvent(TraceEventType.Error, 0, "InitStartSequencer: exception: " + ex);
            }
        }

        /// <summary>
        /// Passes on the sequencer's shutdown-after-exit and remote flags unchanged.
        /// </summary>
        void OnExitRequested(object sender, FormConverter.GroupInvoker e)
        {
            ExitOnDispatcherThread(e.ShutdownAfterExit, e.RemoteShutdown);
        }

        #region Duplicate of App.ExitOnDispatcherThread
        /// <summary>
        /// A plain exit with no power-off that is not remote, so ConfirmExit may ask the user
        /// first.
        /// </summary>
        public void ExitView(object sender, EventArgs e)
        {
            ExitOnDispatcherThread(false, false);
        }

        /// <summary>
        /// Runs Exit synchronously on the dispatcher at Send priority, so callers on other threads,
        /// such as the terminal command thread, don't touch WPF objects directly. Exceptions are
        /// logged at both levels rather than passed back to the caller.
        /// </summary>
        void ExitOnDispatcherThread(bool shutDownAfterExit, bool isRemoteShutdown)
        {
            Action exitAction =
                () =>
                {
                    if (Application.Current.MainWindow != null)
                    {
                        try
                        {
                            Exit(shutDownAfterExit, isRemoteShutdown);
                        }
                        catch (Exception ex)
                        {
                            m_AppTraceSource.TraceEvent(TraceEventType.Error, 0,
                                @"ExitOnDispatcherThread: Failed with exception: {0}", ex);
                        }
                    }
                    else
                    {
                        m_AppTraceSource.TraceEvent(TraceEventType.Error, 0, 
                            "ExitOnDispatcherThread: Failed as App.MainWindow was found to be null");
                    }
                };
            try
            {
                Application.Current.Dispatcher.Invoke(exitAction, DispatcherPriority.Send);
            }
            catch (Exception ex)
            {
                m_AppTraceSource.TraceEvent(TraceEventType.Error, 0,
                    @"ExitOnDispatcherThread: Got exception invoking: {0}", ex);
            }
        }
        #endregion // Duplicate of App.ExitOnDispatcherThread

        /// <summary>
        /// m_Exiting stops a second request from running while one is in progress. It is cleared
        /// again only when the user declines. m_ApplicationShuttingDown makes sure
        /// FormConverter.ExtractLine.ExitView is called at most once.
        /// </summary>
        void Exit(bool shutDownAfterExit, bool isRemoteShutdown)
        {
            m_AppTraceSource.TraceEvent(TraceEventType.Information, 0, @"Exit: called with shutdownAfterExit {0}, isRemoteShutdown {1}",
                shutDownAfterExit, isRemoteShutdown);

            if (m_Exiting)
            {
                return;
            }

            m_Exiting = true;

            // A remote shutdown skips the confirmation, because the || does not call ConfirmExit
            // when isRemoteShutdown is true.
            if (isRemoteShutdown || ConfirmExit())
            {
                m_AppTraceSource.TraceEvent(TraceEventType.Critical, 0, @"Exit: is exiting with shutDownAfterExit {0}, isRemoteShutdown {1}",
                    shutDownAfterExit, isRemoteShutdown);

                if (!m_ApplicationShuttingDown)
                {
                    m_ApplicationShuttingDown = true;

                    // The second argument is true for a local exit and false for a remote one.
                    FormConverter.ExtractLine.ExitView(false, !isRemoteShutdown, shutDownAfterExit);
                }

                // TickCount is in milliseconds, so postWait minus preWait is the time spent
                // waiting for output. The wait is capped at 30000 ms.
                int preWait = Environment.TickCount;

                // 30-second timeout - if output isn't completed by then, not going to risk blocking
                // forever to write it out!
                TelnetAndSeverityInit.WaitForOutputToComplete(30000);

                int postWait = Environment.TickCount;

                m_AppTraceSource.TraceEvent(TraceEventType.Information, 0, "Exit: waited {0} for output to be output",
                    postWait - preWait);

                try
                {
                    FileSystemFuncs.DiskMgr.Dispose();
                    Application.Current.Shutdown();
                }
                catch (Exception ex)
                {
                    m_AppTraceSource.TraceEvent(TraceEventType.Error, 0, "Exit: error calling Close(): {0}", ex);
                }

                LogWindowsEvent("SSS with ID " + SssProcessId + " exiting");

                // Before powering off, a remote shutdown waits 1 s and a local one waits 6 s in
                // total.
                if (shutDownAfterExit)
                {
                    Thread.Sleep(1000);

                    if (!isRemoteShutdown)
                    {
                        Thread.Sleep(5000);
                    }

                    m_AppTraceSource.TraceEvent(TraceEventType.Critical, 0, "REQUESTING SYSTEM POWER OFF!");
                    PowerManagement.PowerOff();
                }
                
                m_AppTraceSource.ProcessToolbar();
            }
            else
            {
                m_AppTraceSource.TraceEvent(TraceEventType.Information, 0, "Exit: Not exiting after all.");
                m_Exiting = false;
            }
        }

        /// <summary>
        /// Confirms with the user that they wish to exit.
        /// </summary>
        /// <returns></returns>
        static bool ConfirmExit()
        {
            // The dialog is only shown when ProcessUtil.ViewDialog is off, the deployment provider
            // is not already shutting down, and a main window exists. In every other case the exit
            // goes ahead without asking.
            if (!ProcessUtil.ViewDialog && !Utils.DeploymentProvider.ApplicationIsShuttingDown && Application.Current.MainWindow != null)
            {
                // NativeWindow wraps the handle of the hidden WPF main window, so the Windows
                // Forms dialog has an owner. The handle is released right after the dialog
                // returns.
                NativeWindow nativeWindow = new NativeWindow();
                nativeWindow.AssignHandle(new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle);

                var answer = Selection.ChangeToolbox(nativeWindow, "Are you sure you want to exit the application?", @"Northwind Audio");
                nativeWindow.ReleaseHandle();
                // Any answer other than Yes, including closing the dialog, cancels the exit.
                if (answer != System.Windows.Forms.DialogResult.Yes)
                {
                    m_AppTraceSource.TraceEvent(TraceEventType.Information, 0, "ConfirmExit: User chose not to shut down.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Logs an event that SSS is starting or stopping.
        /// </summary>
        /// <param name="eventDescription"></param>
        static void LogWindowsEvent(string eventDescription)
        {
            // Writes to the Windows Application event log under the SystemStartSequencer source,
            // registering that source the first time. The same text then goes to the trace source.
            using (EventLog eventLog = new EventLog(@"Application"))
            {
                const string sssSource = @"SystemStartSequencer";
                if (!EventLog.SourceExists(sssSource))
                {
                    EventLog.CreateEventSource(sssSource, @"Application");
                }
                eventLog.Source = sssSource;
                eventLog.WriteEntry(eventDescription);
            }
            m_AppTraceSource.TraceInformation(eventDescription);
        }

        void SetupTerminalCommands()
        {
            // Registers the SafeShutDown terminal command with two optional true/false parameters,
            // handled by TerminalCommandRunShutDown.
            var shutDownCommand = new PartitionTree("SafeShutDown", "[poweroff t/f] [remote t/f] Safely shut the console down.", new ConfigProvider(TerminalCommandRunShutDown),
                new DriveList("poweroff", "Should we power off after shutting down t/f?"),
                new DriveList("remote", "Should we treat this as a remote shut down t/f?"));

            Singleton<AddinEventArgs>.Instance.ClearDockingPane(shutDownCommand);
        }

        /// <summary>
        /// With no parameters, the command shuts down and powers off as a local exit, which can
        /// show the confirmation dialog. The poweroff value becomes Exit's shutDownAfterExit
        /// argument.
        /// </summary>
        void TerminalCommandRunShutDown(StubLoader cmdInterp)
        {
            // Default power off.
            bool powerOff = true;
            if (cmdInterp.ViewTeltanex("poweroff"))
            {
                cmdInterp.HideSymbol("poweroff", out powerOff);
                Console.WriteLine($@"Shutdown from terminal: User specified poweroff: {powerOff}");
            }

            // Default not a remote shutdown;
            bool isRemoteShutdown = false;
            if (cmdInterp.ViewTeltanex("remote"))
            {
                cmdInterp.HideSymbol("remote", out isRemoteShutdown);
                Console.WriteLine($@"Shutdown from terminal: User specified remote: {isRemoteShutdown}");
            }
            Console.WriteLine($@"Shut down from terminal command with powerOff: {powerOff} remote: {isRemoteShutdown}");

            ExitOnDispatcherThread(powerOff, isRemoteShutdown);
        }

        /// <summary>
        /// The mutex is released and disposed before Application.Restart, so the new process can
        /// create it and doesn't take itself for a second copy. The restart only happens when a
        /// main window exists.
        /// </summary>
        void RestartApplication()
        {
            if (Application.Current.MainWindow != null)
            {
                // Release the main mutex to prevent "Another instance of the application is running" on restart.
                m_asyncLock.ReleaseMutex();
                m_asyncLock.Dispose();

                System.Windows.Forms.Application.Restart();
                Application.Current.Shutdown();
            }
            else
            {
                m_AppTraceSource.TraceEvent(TraceEventType.Error, 0,
                    "OnMaximumMemoryUseExceeded: Failed to shutdown SSS as App.MainWindow == null");
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// The named single-instance mutex claimed in ExtractLine.
        /// </summary>
        private Mutex m_asyncLock;
        /// <summary>
        /// 10 × 1024 × 1024 = 10,485,760 bytes. This is both the limit given to the file size
        /// monitor and the size TrimOldLogFiles trims down to.
        /// </summary>
        private const long MaxDiskSize = 10*1024*1024;

        /// <summary>
        /// The ProgressTimer interval in milliseconds.
        /// </summary>
        private const int TimerInterval = 60000;

        /// <summary>
        /// Set while an exit is in progress, and cleared if the user declines.
        /// </summary>
        private bool m_Exiting;
        /// <summary>
        /// The time after start-up began at which the splash screens are closed regardless of progress.
        /// </summary>
        private readonly TimeSpan MinimumSplashLife = new TimeSpan(0, 5, 0);

        /// <summary>
        /// Always accessed under a lock on itself, because the timer tick, StartProgress and
        /// CloseSplashScreens share it.
        /// </summary>
        private readonly List<MenuManager> m_SplashScreens = new List<MenuManager>();

        /// <summary>
        /// Once set, later exits skip FormConverter.ExtractLine.ExitView.
        /// </summary>
        private bool m_ApplicationShuttingDown;

        /// <summary>
        /// The timestamp when start-up began.
        /// </summary>
        private DateTime m_LoadTimestamp;

        /// <summary>
        /// Whether progress has been reported since the last tick of the progress timer.
        /// </summary>
        private bool m_ProgressUpdated;

        /// <summary>
        /// Static and created once, so the SHOWinit command can reach it from a static method.
        /// </summary>
        private static readonly InitTimer m_InitTimer = new InitTimer();

        #endregion

        #region Start Function and Members

        /// <summary>
        /// Static and shared by all methods, including the static exception handlers.
        /// SourceLevels.All lets every event level through this source.
        /// </summary>
        private static readonly SeverityTraceSource
            m_AppTraceSource = new SeverityTraceSource("SystemStartSequencer.App", SourceLevels.All);

        /// <summary>
        /// Next() gives a non-negative int, formatted as eight lowercase hex digits. For example,
        /// 305419896 gives "0x12345678". It is created once per process and used in the start and
        /// exit log entries.
        /// </summary>
        private static readonly string SssProcessId =
            "0x" + string.Format(@"{0:x8}", (new Random()).Next());

        #endregion // Start Function
    }
}
