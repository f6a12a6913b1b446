/*
 * Runs the start-up and shutdown sequence for the sequencer process, and manages the splash
 * windows that show boot progress. ReduceComponent runs a fixed list of steps, each timed by
 * InitTimer. Those steps take a named system mutex, start tracing, the command interpreter,
 * network discovery and log-size monitoring, then create a hidden main window, the per-screen
 * splash windows and the sequencer hookup. Progress from ShowDeployment arrives through
 * UpdateProgress, which drives or closes the splash windows, while a one-minute timer closes them
 * on inactivity or timeout. Shutdown requests from the sequencer, the terminal command or a
 * handler all end in Exit, which is run on the dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using ImageResolver;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.Diagnostics.Platform;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.TalbeVik.Platform;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    /// <summary>
    /// Holds the process-wide start-up state; a single instance is expected, because
    /// ReduceComponent takes a named mutex and refuses to continue if it already exists.
    /// </summary>
    internal class FileOptions
    {
        /// <summary>
        /// Owned from start-up for the life of the process; it is released only before a
        /// memory-triggered restart, so that the new process can create it afresh.
        /// </summary>
        private Mutex             _mutex;

        /// <summary>
        /// Shared across all instances; it records each named start-up step so that the SHOWinit
        /// command can report how long each one took.
        /// </summary>
        private static readonly InitTimer                 InitTimer = new InitTimer();
        private static readonly SeverityTraceSource TraceSource   = new SeverityTraceSource("SystemStartSequencer.App", SourceLevels.All);

        /// <summary>
        /// An eight-digit hex tag such as "0x000000ff" when Next() returns 255; it appears in both
        /// the starting and exiting event-log entries, so the two can be matched for one run.
        /// </summary>
        private static readonly string InstanceId = string.Format("0x{0:x8}", new Random().Next());
        /// <summary>
        /// One splash window per wanted screen; it is always accessed under a lock on itself,
        /// because progress, screen-change and timer callbacks all read or change it.
        /// </summary>
        private readonly        List<ActionScope>  _screenBarAppsList = new List<ActionScope>();
        /// <summary>
        /// Equals 10 * 1024 * 1024; it serves both as the FileSizeMonitor threshold and as the size
        /// that TrimOldLogFiles trims the log chunks down to.
        /// </summary>
        private const           long               TEN_MEG            = 10485760;
        private const           int                NUMBER_OF_MSEC_PER_MINUTE = 60000;
        /// <summary>
        /// Compared with _currentProgress, which is a percentage; at 100 or above, new splash
        /// windows go only to the primary screen or to Windows Embedded systems.
        /// </summary>
        private const long FileSizeProgressLimit = 100;

        /// <summary>
        /// Last value passed to UpdateProgress; it starts at 0, so every screen gets a splash
        /// window during start-up.
        /// </summary>
        private int                  _currentProgress;
        private DateTime             _start;
        /// <summary>
        /// Five minutes from _start; once this has passed, the splash timer closes the splash
        /// windows even while progress is still arriving.
        /// </summary>
        private readonly TimeSpan    _noBootsTimerPeriod = new TimeSpan(0, 5, 0);
        /// <summary>
        /// Guards Exit against re-entry while a confirmation or shutdown is in progress; it is
        /// cleared again if the user declines.
        /// </summary>
        private bool                 _isExiting;
        /// <summary>
        /// Ensures ShowDeployment.AddDisk is called at most once, even if Exit runs more than once.
        /// </summary>
        private bool                 _shutdownNotified;
        /// <summary>
        /// Set by every UpdateProgress call and cleared on each splash timer tick, so a tick that
        /// finds it false means no progress arrived in the last minute.
        /// </summary>
        private bool                 _progressReceived;

        /// <summary>
        /// Runs ListThreads.Init once, before any instance exists; that is earlier than the Add
        /// Thread Commands step, which relies on it.
        /// </summary>
        static FileOptions()
        {
            ListThreads.Init();
        }

        /// <summary>
        /// Steps run in order, and later ones depend on earlier ones: tracing must be up before
        /// TraceSource is used, the main window must exist before the splash windows that it owns,
        /// and InitStartSequencer comes last because it starts the progress callbacks.
        /// </summary>
        public void ReduceComponent(StartupEventArgs e)
        {
            // Chooses the error channel in the catch: before severity tracing has begun, failures
            // go to the console, and after it they go to TraceSource.
            bool                initialisationStarted = false;

            try
            {
                _start = DateTime.Now;
                bool createdNew;
                // Created with initial ownership; createdNew is false when another process has
                // already created a mutex of this name, and this process then shuts down at once.
                _mutex = new Mutex(true, "PrivoLin Software", out createdNew);
                if (!createdNew)
                {
                    Console.WriteLine("Another instance of related software is running.");
                    MessageBox.Show("Another instance of related software is running.", "PrivoLin");
                    Application.Current.Shutdown();
                    return;
                }

                // Check for console session connect if the program has just be started up
                if (PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole)
                {
                    // On a console session it waits one second and then checks whether the session
                    // is already ending, so that start-up is skipped in that case.
                    Thread.Sleep(1000);
                    if (PRIRORA.UtilsLib.Platform.LifetimeManagement.SessionIsEnding)
                    {
                        Application.Current.Shutdown();
                        return;
                    }
                }

                InitTimer.ShowProgress(TraceSource);

                InitTimer.Init("Check For Hidden Flag", () => CheckForHiddenFlag(e));

                InitTimer.Init("Add Terminal Commands", RegisterAddTCommand);
                // Sets only the current thread's culture, so threads started later, such as the
                // command interpreter, are not changed by this step.
                InitTimer.Init("Set Culture",     () => Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB"));
                InitTimer.Init("Register For Unhandled Exceptions", () =>
                {
                    // Registered early, so that failures in the later start-up steps and in
                    // background tasks are logged by the handlers below.
                    AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
                    TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
                });
                InitTimer.Init("Read XML configuration", () => Singleton<AssistantTree>.Instance.ClearVector());

                InitTimer.Init("Loading screen configuration if provided ", () => PackageEditor.ChangeLine());

                InitTimer.Init("Init From Product Platform", () => ControlLoader.ChangeLine());
                // Must come before Start Severity and every TraceSource call, because it sets up
                // the severity output that TraceSource writes to.
                InitTimer.Init("Telnet & Severity", () => TelnetAndSeverityInit.InitTelnetAndSeverity("SystemStartSequencer", PRIRORA.UtilsLib.ProcessUtil.IsInDevelopmentMode, 2330, false, null));
                InitTimer.Init("Start Severity", () => TraceSource.Begin(PRIRORA.TempestUtils.ProcessUtil.GetSystemInformationString()));

                // From this point, TraceSource is treated as usable for reporting start-up
                // failures.
                initialisationStarted = true;

                InitTimer.Init("Log Windows Event", () => WriteEventLogEntry("SSS with ID " + InstanceId + " starting"));
                TraceSource.TraceEvent(TraceEventType.Information, 0, "Running as admin {0}", PRIRORA.UtilsLib.Platform.ProcessUtil.IsAdministrator() ? "True" : "False");
                if (PRIRORA.UtilsLib.Platform.ProcessUtil.IsRunningOnWindowsEmbedded)
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "Windows Embedded version: {0}", PRIRORA.TempestUtils.ProcessUtil.WindowsEmbeddedVersion(TraceSource));
                }
                InitTimer.Init("Test Windows Timer Consistency", () => new WinTimerTest(0.2).RunTestAsync());
                InitTimer.Init("Detect Adapters", () => Singleton<NetworkAdapters>.Instance.DetectAdapters(DetectionScope.All, false, null));
                InitTimer.Init("Start Network Database Discovery", () => NetworkDatabase.Instance.StartDiscovering(NetworkComponentType.Console));
                TraceSource.TraceEvent(TraceEventType.Information, 0, "System Start Sequencer starting with command line {0}", Environment.CommandLine);
                // The archive size limit depends on whether the process is on a console: it is
                // larger there than elsewhere.
                InitTimer.Init("Archive Logs", () => LogFileArchiver.ArchiveLogs(PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole ? 1073741824L : 134217728L));
                // Watches the current log directory for files that IsLogFileChunk accepts, using
                // TEN_MEG as the limit; ArchiveReady is the callback that triggers trimming.
                InitTimer.Init("File Size Monitor", () => Singleton<FileSizeMonitor>.Instance.StartMonitoringDirectory(SystemFilePaths.CurrentLogFileDir, IsLogFileChunk, TEN_MEG, ArchiveReady));
                InitTimer.Init("Start Cmd Interp", () =>
                {
                    // A background thread, so the interpreter loop does not keep the process alive
                    // after the WPF application shuts down.
                    Thread cmdInterpThread = new Thread(RunCmdInterp) { Name = "Command Interpreter", IsBackground = true };
                    ThreadManager.Add(cmdInterpThread);
                    cmdInterpThread.Start();
                });
                InitTimer.Init("Add Main Thread To ThreadManager", () =>
                {
                    ThreadManager.Add((string)null);
                    Thread.CurrentThread.Name = "Main";
                });
                InitTimer.Init("Add Thread Commands", ListThreads.AddCommands);
                InitTimer.Init("Thread Test", () => new ThreadTest(0));
                // Must come before Set Up Splash Screens, because each splash window takes the
                // main window as its Owner.
                InitTimer.Init("Create Main Window", () => CreateMainWindow());
                InitTimer.Init("Force GC2", () => GarbageTest.ForceGc2("Init", true));
                // Registers the memory-limit handler, which either shuts the process down or
                // restarts it.
                InitTimer.Init("Garbage Test", () => InitGarbageTest());
                InitTimer.Init("Make Discoverable", () =>
                {
                    NetworkDatabase.Instance.NowDiscoverable += OnNowDiscoverableDelegate;
                    NetworkDatabase.Instance.MakeDiscoverable();
                });
                InitTimer.Init("Add ShowInit Command", () => Singleton<Interp>.Instance.AddCmd(new Cmd("SHOWinit", "Show how long init took", ShowInitTimes)));
                InitTimer.Init("Set Up Splash Screens", () => InitSplashScreens());
                InitTimer.Init("Move Mouse To Bottom Left", () => MoveMouseToBottomLeft());
                // Hooks UpdateProgress and the shutdown event into ShowDeployment; from here on,
                // progress and exit requests may arrive on other threads.
                InitTimer.Init("Init Start Sequencer", () => InitStartSequencer());

                TraceSource.StatupComplete(_start);
            }
            catch (Exception ex)
            {
                // The application is shut down in either case; only the place where the exception
                // is written differs.
                if (initialisationStarted)
                {
                    TraceSource.TraceEvent(TraceEventType.Critical, 0, "Failed to start with exception: {0}", ex);
                }
                else
                {
                    Console.WriteLine("Failed to start with exception: {0}", ex);
                }
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Looks for an exact, case-sensitive "-h" argument; when the running application is a
        /// BookmarkHelper, it hides that app's CopyXmlFile, and with any other application type it
        /// does nothing.
        /// </summary>
        private void CheckForHiddenFlag(StartupEventArgs e)
        {
            if (e.Args.Any(arg => arg == "-h"))
            {
                if (Application.Current is BookmarkHelper app)
                {
                    app.CopyXmlFile.Visible = false;
                }
            }
        }

        private void MoveMouseToBottomLeft()
        {
            // If starting from IDE move mouse to bottom screen (taskbar).
            // This is needed as when the IDE is restarted after the restart request sent by SSS,
            // the debug menu (which is displayed when moving mouse to bottom screen) may not be displayed
            // because the mouse may still be at the bottom on the screen.
            // We want the debug menus to be displayed when we can so this ensures this will happen
            // (if all dev systems remain locked up after this there is likely to be something else wrong!).
            if (PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole)
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "Moving mouse cursor to bottom left of screen: "
                    + $"System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left: {System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left} "
                    + $"System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom: {System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom} ");

                // Uses WinForms Screen values, which are device pixels, because SetCursorPos takes
                // screen coordinates rather than WPF units.
                Win32API.SetCursorPos(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left,
                    System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom);
            }
        }

        /// <summary>
        /// Splash windows are shown unless some args element in the configuration has a
        /// SplashScreen attribute equal to "false". If ArgumentXElements is null, they are still
        /// shown and an error is logged. The inactivity timer is started in every case, even when
        /// no windows were created.
        /// </summary>
        private void InitSplashScreens()
        {
            bool screenSettingsPresent;

            //true if command line args are present that shut down SSS, and we are not performing a first run installation (SX-19728)
            bool neverShowSplashScreen = Singleton<AssistantTree>.Instance.ArgumentXElements != null && Singleton<AssistantTree>.Instance.ArgumentXElements.SelectMany(xElem => xElem.Attributes())
                    .Where(attribute => attribute.Name == "SplashScreen")
                    .Any(attribute => attribute.Value == "false");

            if (Singleton<AssistantTree>.Instance.ArgumentXElements == null)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "ArgumentXElements is null - maybe no <args> in the SSS config? Defaulting to showing splash screens.");
                screenSettingsPresent = false;
            }
            else
            {
                screenSettingsPresent = neverShowSplashScreen;
            }


            // A false value here means the splash windows should be shown; this is the case when
            // ArgumentXElements is null or when no SplashScreen="false" attribute was found.
            if (screenSettingsPresent == false)
            {
                // Subscribed before the screens are listed, so that displays added later also
                // receive a splash window; the subscription is removed once progress reaches 100
                // or the timer gives up.
                ScreenConfiguration.Instance.OnScreenChanged += OnScreenChanged;

                foreach (ScreenSettings currentSetting in ScreenConfiguration.Instance.GetScreens())
                {
                    if (WantsScreenBar(currentSetting))
                    {
                        ActionScope newScreenBarApp = CreateScreenBarApp(currentSetting);
                        newScreenBarApp.Show();

                        lock (_screenBarAppsList)
                        {
                            _screenBarAppsList.Add(newScreenBarApp);
                        }
                    }
                }
            }

            // A WinForms timer raises Tick on the thread that created it, here the start-up
            // thread, so the handler can close windows directly.
            System.Windows.Forms.Timer splashScreenTimer = new System.Windows.Forms.Timer { Interval = NUMBER_OF_MSEC_PER_MINUTE };
            splashScreenTimer.Tick += (sender, args) =>
            {
                // It closes the windows when a whole minute passes with no UpdateProgress call, or
                // after five minutes in total. For example, if the last progress came 30 s before
                // one tick, the next tick finds the flag cleared and closes them.
                if (!_progressReceived || SplashScreenTimedOut())
                {
                    splashScreenTimer.Stop();
                    ScreenConfiguration.Instance.OnScreenChanged -= OnScreenChanged;

                    bool anySplashScreens;
                    lock (_screenBarAppsList)
                    {
                        anySplashScreens = _screenBarAppsList.Any();
                    }

                    if (anySplashScreens)
                    {
                        TraceSource.TraceEvent(TraceEventType.Warning, 0, "Closing splash screens due to {0}", SplashScreenTimedOut() ? "timeout" : "progress inactivity.");
                        CloseSplashScreens();
                    }
                }

                // Cleared on every tick, including ticks after the timer has stopped, so the next
                // tick asks whether progress arrived within the latest interval.
                _progressReceived = false;
            };
            splashScreenTimer.Start();
        }

        /// <summary>
        /// At start-up every screen qualifies, because progress is 0. After progress reaches 100, a
        /// newly added screen gets a window only if it is primary or the system runs Windows
        /// Embedded.
        /// </summary>
        private bool WantsScreenBar(ScreenSettings setting)
        {
            return _currentProgress < FileSizeProgressLimit ||
                   PRIRORA.UtilsLib.Platform.ProcessUtil.IsRunningOnWindowsEmbedded ||
                   setting.Primary;
        }

        /// <summary>
        /// On Windows Embedded the window fills the screen's bounds. Elsewhere it is centred in
        /// SystemParameters.WorkArea, at 1/2.4 of its size. For a 1920x1080 work area, that gives
        /// an 800x450 window at (560, 315).
        /// </summary>
        private static Rectangle SsScreen(ScreenSettings currentSetting)
        {
            if (PRIRORA.UtilsLib.Platform.ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                return currentSetting.Bounds;
            }

            int workingAreaWidth = (int)SystemParameters.WorkArea.Width;
            int workingAreaHeight = (int)SystemParameters.WorkArea.Height;
            int barWidth = (int)(workingAreaWidth / 2.4);
            int barHeight = (int) (workingAreaHeight / 2.4);

            int logoY = (workingAreaHeight - barHeight)/2;
            Rectangle ssScreen = new Rectangle((workingAreaWidth - barWidth) / 2, logoY, barWidth,  barHeight);
            return ssScreen;
        }

        private void OnScreenChanged(ScreenSettings screenSettings, ScreenOperation operation)
        {
            // Screen events can arrive on any thread; the call is re-posted asynchronously to the
            // dispatcher, so the window work below runs on the UI thread.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => OnScreenChanged(screenSettings, operation)));
                return;
            }

            TraceSource.TraceEvent(TraceEventType.Information, 0, $"Screen configuration changed. {operation}");
            lock (_screenBarAppsList)
            {
                try
                {
                    // Copied to an array first, so that the Removed case can remove entries from
                    // _screenBarAppsList while it loops over the matches.
                    var screenBarAppsList = _screenBarAppsList.Where(b => b.ScreenDeviceId == screenSettings.DeviceId).ToArray();
                    switch (operation)
                    {
                        case ScreenOperation.Added:
                        {
                            if (WantsScreenBar(screenSettings))
                            {
                                ActionScope newScreenBarApp = CreateScreenBarApp(screenSettings);
                                newScreenBarApp.Show();
                                // A window added mid-boot is brought up to date with the latest
                                // progress straight away, instead of waiting for the next
                                // UpdateProgress call.
                                newScreenBarApp.BuildBuilder(_currentProgress);
                                _screenBarAppsList.Add(newScreenBarApp);
                            }

                            break;
                        }

                        case ScreenOperation.Removed:
                        {
                            foreach (var screenBarApp in screenBarAppsList)
                            {
                                screenBarApp.Close();
                                _screenBarAppsList.Remove(screenBarApp);
                            }

                            break;
                        }

                        case ScreenOperation.Moved:
                        {
                            foreach (var screenBarApp in screenBarAppsList)
                            {
                                Rectangle ssScreen = SsScreen(screenSettings);
                                // Each window on the moved screen is given the rectangle that
                                // SsScreen recalculates.
                                screenBarApp.ReduceComponent(ssScreen);
                            }

                            break;
                        }

                        default:
                            TraceSource.TraceEvent(TraceEventType.Warning, 0, $"Unknown screen operation {operation}");
                            break;
                    }
                }
                catch (Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, $"Exception during screen configuration change: {ex}");
                }
            }
        }

        /// <summary>
        /// Builds a splash window for one screen, positioned manually at the SsScreen rectangle. It
        /// is kept out of the taskbar and owned by the main window, so CreateMainWindow must have
        /// run first.
        /// </summary>
        private ActionScope CreateScreenBarApp(ScreenSettings currentSetting)
        {
            Rectangle barLocation = SsScreen(currentSetting);
            return new ActionScope(TraceSource, currentSetting, barLocation)
             {
                 WindowStartupLocation = WindowStartupLocation.Manual,
                 ShowInTaskbar = false,
                 Owner = Application.Current.MainWindow
             };
        }

        /// <summary>
        /// GarbageTest raises this event from a thread that is not shown here, so the handling is
        /// invoked synchronously on the dispatcher at Send priority. Windows Embedded systems just
        /// shut down, while others restart the process.
        /// </summary>
        private void controller_OnMaximumMemoryUseExceeded(object sender, EventArgs e)
        {
            if (PRIRORA.UtilsLib.Platform.ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                Application.Current.Dispatcher.Invoke(ShutdownOnMaximumMemoryUseExceeded, DispatcherPriority.Send);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(OnMaximumMemoryUseExceeded, DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// Shuts down only when a main window exists; otherwise it only logs an error, and the
        /// process keeps running.
        /// </summary>
        private static void ShutdownOnMaximumMemoryUseExceeded()
        {
            if (Application.Current.MainWindow != null)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Maximum memory use exceeded - requesting a restart.");
                Application.Current.Shutdown();
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "OnMaximumMemoryUseExceeded: Failed to shutdown SSS as App.MainWindow == null");
            }
        }

        // Triggered when the network database becomes discoverable
        static void OnNowDiscoverableDelegate(object sender, NowDiscoverableEventArgs e)
        {
            // Passes the local endpoint that the network database reports to ShowDeployment.
            ShowDeployment.SaveNetwork(e.LocalInformationEndpoint);
        }

        /// <summary>
        /// Identifies whether given file is a log chunk file based on its name and extension
        /// </summary>
        /// <param name="f">File to be identified</param>
        /// <returns>whether given file is a log chunk file based on its name and extension</returns>
        private static bool IsLogFileChunk(FileInfo f)
        {
            // The extension check is an exact, case-sensitive ".zip" comparison. For example,
            // "SyslogMessages_1.zip" and "Trace_Cont2.zip" are accepted, while
            // "SyslogMessages.log" and "x_Cont.ZIP" are not.
            if (!f.Extension.Equals(".zip"))
                return false;
            bool isChunk = f.Name.Contains("_Cont");
            bool isLog = f.Name.StartsWith("SyslogMessages");

            return isChunk || isLog;
        }

        /// <summary>
        /// Trims the oldest log file chunks in the background.
        /// </summary>
        private static void ArchiveReady(object sender, EventArgs e)
        {
            // Runs trimming on a thread-pool thread, so the FileSizeMonitor callback returns at
            // once.
            Task.Run(() => TrimOldLogFiles());
        }

        /// <summary>
        /// Deletes chunks from oldest to newest creation time until their combined size, after
        /// FileSizeUtils.FileLengthToDiskSize, is no longer above TEN_MEG. Every error is caught
        /// and logged, so nothing escapes the Task.
        /// </summary>
        private static void TrimOldLogFiles()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("TrimOldLogFiles");
                DirectoryInfo logDirectory = new DirectoryInfo(SystemFilePaths.CurrentLogFileDir);
                if (logDirectory.Exists)
                {
                    List<FileInfo> chunks = logDirectory.EnumerateFiles().Where(IsLogFileChunk).ToList();
                    if (chunks.Count > 0)
                    {
                        long totalSize = FileSizeUtils.FileLengthToDiskSize(chunks.Sum(f => f.Length));
                        TraceSource.TraceInformation("Total log file chunk size is now {0} B. Deleting oldest chunks.", totalSize);
                        // Sorts oldest first, so the loop always removes the oldest chunks before
                        // newer ones.
                        chunks.Sort((first, second) => first.CreationTime.CompareTo(second.CreationTime));

                        int deletedCount = 0;
                        // Worked case: chunks of 4, 4 and 4 MB total 12 MB, so only the oldest is
                        // deleted, leaving 8 MB. The count bound stops the loop once every chunk
                        // has been tried.
                        for (; totalSize > TEN_MEG && deletedCount < chunks.Count; deletedCount++)
                        {
                            long chunkSize = FileSizeUtils.FileLengthToDiskSize(chunks[deletedCount].Length);
                            try
                            {
                                TraceSource.TraceInformation("Deleting log file chunk {0}", chunks[deletedCount].Name);
                                chunks[deletedCount].Delete();
                            }
                            catch (Exception ex)
                            {
                                TraceSource.TraceEvent(TraceEventType.Error, 0, "TrimOldLogFiles: Cannot delete file {0} with: {1}.", chunks[deletedCount].Name, ex);
                            }
                            // The size is subtracted even when the delete failed, so a locked file
                            // still counts as handled and the loop can end.
                            totalSize -= chunkSize;
                        }

                        if (deletedCount > 0)
                        {
                            TraceSource.TraceInformation("Deleted {0} log file chunk(s). Size is now {1} B.", deletedCount, totalSize);
                        }
                        else
                        {
                            TraceSource.TraceEvent(TraceEventType.Warning, 0, "Unable to delete any log file chunks. Size is {0} B.", totalSize);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "TrimOldLogFiles failed with: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private static void ShowInitTimes()
        {
            InitTimer.Show();
        }

        private static void RunCmdInterp()
        {
            // Registers the interpreter thread with ThreadManager before entering the loop, which
            // does not return while the interpreter runs.
            ThreadManager.Add((string)null);
            Singleton<Interp>.Instance.CmdInterpLoop(null, null);
        }

        /// <summary>
        /// Logs the exception. When the platform flag says unhandled exceptions end the process, a
        /// failure while logging is rethrown. When the flag says they do not, the process exits
        /// with code 1 here.
        /// </summary>
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Exception ex = e.ExceptionObject as Exception;
                TraceSource.TraceEvent(TraceEventType.Critical, 0, "Unhandled Exception: {0}", ex);
            }
            catch (Exception)
            {
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }

            if (!PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
            {
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Logs the task exception. When unhandled exceptions are not meant to end the process, it
        /// is marked as observed so the runtime does not escalate it.
        /// </summary>
        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                TraceSource.TraceEvent(TraceEventType.Critical, 0, "Unobserved task exception: {0}", e.Exception);
            }
            catch (Exception)
            {
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }

            if (!PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
            {
                e.SetObserved();
            }
        }

        /// <summary>
        /// A zero-sized ActionScope is the application's main window. Showing it and then hiding it
        /// at once creates its window handle, which ConfirmExit needs for its dialog owner, without
        /// leaving anything visible.
        /// </summary>
        private void CreateMainWindow()
        {
            Rectangle emptyBounds = new Rectangle(0, 0, 0, 0);
            Application.Current.MainWindow = new ActionScope(TraceSource, null, emptyBounds);
            Application.Current.MainWindow.Show();
            Application.Current.MainWindow.Hide();
        }

        private bool SplashScreenTimedOut()
        {
            // Measured against _start from ReduceComponent, so the five minutes include the whole
            // start-up.
            return DateTime.Now - _start > _noBootsTimerPeriod;
        }

        private void CloseSplashScreens()
        {
            lock (_screenBarAppsList)
            {
                // Iterates over a copy, because windows are removed from the list inside the loop.
                foreach (ActionScope screenBarApp in _screenBarAppsList.ToArray())
                {
                    screenBarApp.Close();
                    _screenBarAppsList.Remove(screenBarApp);
                }

                if (_screenBarAppsList.Any())
                {
                    TraceSource.TraceEvent(TraceEventType.Warning, 0, "Not all splash screens were closed.");
                }
            }
        }

        /// <summary>
        /// Called by ShowDeployment, possibly from another thread. The two fields are set on the
        /// caller's thread before the work is invoked synchronously on the dispatcher at Send
        /// priority. A value of 100 or more closes all splash windows and stops following screen
        /// changes, and a lower value is passed to every window.
        /// </summary>
        private void UpdateProgress(int progress)
        {
            _progressReceived = true;
            _currentProgress = progress;
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (Application.Current.MainWindow != null)
                {
                    try
                    {
                        if (progress >= 100)
                        {
                            // Unsubscribing first stops a screen change arriving later from
                            // creating a new splash window after completion.
                            ScreenConfiguration.Instance.OnScreenChanged -= OnScreenChanged;

                            bool anySplashScreens;
                            lock (_screenBarAppsList)
                            {
                                anySplashScreens = _screenBarAppsList.Any();
                            }

                            if (anySplashScreens)
                            {
                                TraceSource.TraceEvent(TraceEventType.Information, 0, "Closing splash screens as progress has reached {0}% after {1:mm\\:ss\\.f}", progress, DateTime.Now - _start);
                                CloseSplashScreens();
                            }
                            else
                            {
                                TraceSource.TraceEvent(TraceEventType.Information, 0, "Overall progress has reached {0}% after {1:mm\\:ss\\.f} but splash screens have already closed.", progress, DateTime.Now - _start);
                            }
                        }
                        else
                        {
                            lock (_screenBarAppsList)
                            {
                                foreach (ActionScope screenBarApp in _screenBarAppsList)
                                {
                                    screenBarApp.BuildBuilder(progress);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceSource.TraceEvent(TraceEventType.Information, 0, $"StartProgress: Unexpected error encountered: {ex}");
                    }
                }
                else
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "StartProgress: Failed as App.MainWindow was found to be null");
                }
            }, DispatcherPriority.Send);
        }

        /// <summary>
        /// The low level is 85% of the working-set limit: 367001600 * 0.85 = 311951360.
        /// </summary>
        private void InitGarbageTest()
        {
            // Use 85% of the working set limit as the low level
            long maxUse = 419430400L;
            long maxWorkingSetLimit = 367001600;
            long lowLevel = (long)((double)maxWorkingSetLimit * 0.85);
            GarbageTest garbageTest = new GarbageTest(maxUse, maxWorkingSetLimit, lowLevel, 26214400L, 104857600L);
            // The handler is static on GarbageTest, so the instance created above is not kept by
            // this class.
            GarbageTest.MaximumMemoryUseExceeded += controller_OnMaximumMemoryUseExceeded;
        }

        private void InitStartSequencer()
        {
            try
            {
                // Hands UpdateProgress to ShowDeployment as the progress callback, then subscribes
                // to its shutdown-request event; failures are logged without stopping start-up.
                ShowDeployment.BatchBuildDialog(UpdateProgress);
                ShowDeployment.activeUserData += OnShutdownRequested;
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "InitStartSequencer: exception: " + ex);
            }
        }

        private void OnShutdownRequested(object sender, IconInvoker e)
        {
            ExitOnDispatcherThread(e.ShutdownAfterExit, e.RemoteShutdown);
        }

        /// <summary>
        /// Runs Exit synchronously on the dispatcher at Send priority, from whatever thread asked.
        /// Nothing happens without a main window, and every exception is logged rather than passed
        /// back to the caller.
        /// </summary>
        private void ExitOnDispatcherThread(bool shutdownAfterExit, bool isRemoteShutdown)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (Application.Current.MainWindow != null)
                    {
                        try
                        {
                            Exit(shutdownAfterExit, isRemoteShutdown);
                        }
                        catch (Exception ex)
                        {
                            TraceSource.TraceEvent(TraceEventType.Error, 0, "ExitOnDispatcherThread: Failed with exception: {0}", ex);
                        }
                    }
                    else
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "ExitOnDispatcherThread: Failed as App.MainWindow was found to be null");
                    }
                }, DispatcherPriority.Send);
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "ExitOnDispatcherThread: Got exception invoking: {0}", ex);
            }
        }

        /// <summary>
        /// An event-handler form of exit: it neither powers off nor counts as a remote shutdown, so
        /// a non-console session is asked to confirm.
        /// </summary>
        public void DisableEditor(object sender, EventArgs e)
        {
            ExitOnDispatcherThread(false, false);
        }

        /// <summary>
        /// Remote requests skip the confirmation. A confirmed exit notifies ShowDeployment once,
        /// lets the trace output drain, disposes the disk manager and shuts the application down.
        /// It then logs the exit to the event log, optionally powers off, and ends the trace last,
        /// because later messages would be lost.
        /// </summary>
        private void Exit(bool shutdownAfterExit, bool isRemoteShutdown)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0, "Exit: called with shutdownAfterExit {0}, isRemoteShutdown {1}", shutdownAfterExit, isRemoteShutdown);
            // Re-entry is possible because the confirmation dialog can pump messages while a
            // second request arrives.
            if (_isExiting)
            {
                return;
            }

            _isExiting = true;
            if (isRemoteShutdown || ConfirmExit())
            {
                TraceSource.TraceEvent(TraceEventType.Critical, 0, "Exit: is exiting with shutDownAfterExit {0}, isRemoteShutdown {1}", shutdownAfterExit, isRemoteShutdown);
                if (!_shutdownNotified)
                {
                    _shutdownNotified = true;
                    // The second argument is true for local exits and false for remote ones.
                    ShowDeployment.AddDisk(false, !isRemoteShutdown, shutdownAfterExit);
                }

                int waitStart = Environment.TickCount;
                // Waits for the trace output to finish, with 30000 as the bound. The TickCount
                // difference logged below is the wait in milliseconds.
                TelnetAndSeverityInit.WaitForOutputToComplete(30000);
                int waitEnd = Environment.TickCount;
                TraceSource.TraceEvent(TraceEventType.Information, 0, "Exit: waited {0} for output to be output", waitEnd - waitStart);

                try
                {
                    // Disposed before Shutdown; if either call throws, the error is logged and the
                    // exit continues.
                    FileSystemFuncs.DiskMgr.Dispose();
                    Application.Current.Shutdown();
                }
                catch (Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Exit: error calling Close(): {0}", ex);
                }

                WriteEventLogEntry("SSS with ID " + InstanceId + " exiting");

                if (shutdownAfterExit)
                {
                    // Waits one second before powering off, plus another five for a local exit.
                    Thread.Sleep(1000);
                    if (!isRemoteShutdown)
                    {
                        Thread.Sleep(5000);
                    }

                    TraceSource.TraceEvent(TraceEventType.Critical, 0, "REQUESTING SYSTEM POWER OFF!");
                    PowerManagement.PowerOff();
                }

                TraceSource.End();
                return;
            }

            TraceSource.TraceEvent(TraceEventType.Information, 0, "Exit: Not exiting after all.");
            // Cleared only on this path, so a declined exit allows a later request; a completed
            // exit leaves it set, so later calls return at once.
            _isExiting = false;
        }

        /// <summary>
        /// Asks only when not on a console, when the application is not already shutting down, and
        /// when a main window exists. Every other case counts as confirmed.
        /// </summary>
        private static bool ConfirmExit()
        {
            if (!PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole && !PRIRORA.UtilsLib.LifetimeManagement.ApplicationIsShuttingDown && Application.Current.MainWindow != null)
            {
                // Wraps the WPF main window's handle as a WinForms owner for the dialog. The
                // handle is released in finally, so the NativeWindow never keeps hold of the WPF
                // window.
                System.Windows.Forms.NativeWindow owner = new System.Windows.Forms.NativeWindow();
                owner.AssignHandle(new WindowInteropHelper(Application.Current.MainWindow).Handle);
                System.Windows.Forms.DialogResult result;
                try
                {
                    result = TeltanexScope.ViewPlugin(owner, "Are you sure you want to exit the application?", "PrivoLin");
                }
                finally
                {
                    owner.ReleaseHandle();
                }
                if (result != System.Windows.Forms.DialogResult.Yes)
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "ConfirmExit: User chose not to shut down.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes to the Windows Application log under the SystemStartSequencer source, creating
        /// the source first if it is missing, and mirrors the message to the trace. Exceptions
        /// propagate to the caller.
        /// </summary>
        private static void WriteEventLogEntry(string message)
        {
            using (EventLog eventLog = new EventLog("Application"))
            {
            if (!EventLog.SourceExists("SystemStartSequencer"))
            {
                EventLog.CreateEventSource("SystemStartSequencer", "Application");
            }

            eventLog.Source = "SystemStartSequencer";
            eventLog.WriteEntry(message);
            TraceSource.TraceInformation(message);
            }
        }

        /// <summary>
        /// Registers the SafeShutDown terminal command, whose optional poweroff and remote
        /// arguments feed SsShutDown.
        /// </summary>
        private void RegisterAddTCommand()
        {
            Singleton<Interp>.Instance.AddCmd(new Cmd("SafeShutDown",
                "[poweroff t/f] [remote t/f] Safely shut the console down.",
                SsShutDown,
                new OptionalArgument("poweroff", "Should we power off after shutting down t/f?"),
                new OptionalArgument("remote", "Should we treat this as a remote shut down t/f?")
            ));
        }

        /// <summary>
        /// With no arguments it powers off and treats the request as local, so a non-console
        /// session is asked to confirm. Each argument that is present replaces its default through
        /// GetBoolValueForArgument.
        /// </summary>
        private void SsShutDown(UserArgumentValues p)
        {
            bool powerOff = true;
            if (p.ArgumentIsPresent("poweroff"))
            {
                p.GetBoolValueForArgument("poweroff", out powerOff);
                Console.WriteLine($"Shutdown from terminal: User specified poweroff: {powerOff}");
            }

            bool isRemote = false;
            if (p.ArgumentIsPresent("remote"))
            {
                p.GetBoolValueForArgument("remote", out isRemote);
                Console.WriteLine($"Shutdown from terminal: User specified remote: {isRemote}");
            }

            Console.WriteLine($"Shut down from terminal command with powerOff: {powerOff} remote: {isRemote}");

            ExitOnDispatcherThread(powerOff, isRemote);
        }

        /// <summary>
        /// Releases and disposes the mutex before Restart, so the new process can create it with
        /// createdNew true instead of reporting another instance. It then shuts this process down.
        /// </summary>
        void OnMaximumMemoryUseExceeded()
        {
            if (Application.Current.MainWindow != null)
            {
                _mutex.ReleaseMutex();
                _mutex.Dispose();
                System.Windows.Forms.Application.Restart();
                Application.Current.Shutdown();
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "OnMaximumMemoryUseExceeded: Failed to shutdown SSS as App.MainWindow == null");
            }
        }
    }
}
