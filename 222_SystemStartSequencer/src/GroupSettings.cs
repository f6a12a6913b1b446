/*
 * Runs the start-up sequence of a WPF desktop application, then manages its splash screens,
 * log-chunk trimming, memory-limit restart and exit. CopyBitmap performs the start-up steps in a
 * fixed order, each wrapped in _initTimer.Init under a name that the SHOWinit command can list
 * later, and a named mutex stops a second instance after the first step. Progress arrives through
 * StartProgress, which updates the splash screens held in _splashScreens under a lock and closes
 * them at 100%. A WinForms timer also closes them after a minute without progress or five minutes
 * after start. The SafeShutDown terminal command, InsertStream and the optionsHeader event all
 * reach Exit through ExitOnDispatcherThread, which runs it on the dispatcher thread.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Xml.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.TalbeVik.Platform;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;
using File = System.IO.File;
using PRIRORA.NetworkUtils.Platform;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using FileInfo = System.IO.FileInfo;
using Interp = PRIRORA.CmdInterp.Interp;
using ProcessUtil = PRIRORA.TempestUtils.ProcessUtil;

namespace SystemStartSequencer
{
    /// <summary>
    /// Provides shutdown and system start-up functionality for standard and
    /// embedded Windows applications, whilst also providing diagnostics about
    /// the shutdown process.
    /// </summary>
    internal class GroupSettings
    {
        public GroupSettings()
        {
        }

        /// <summary>
        /// Sets up the sequencer.
        /// </summary>
        /// <param name="args"></param>
        public void CopyBitmap(StartupEventArgs args)
        {
            // Stays false until the "Start Severity" step has run, so the catch block knows
            // whether _trace can record the failure or whether it must fall back to Console.
            var started = false;

            try
            {
                // Recorded first because SplashScreenTimedOut, StartProgress's log lines and
                // StatupComplete all measure their elapsed time from this value.
                _startTime = DateTime.Now;

                /* Only allow one instance of sequencer to run at a time. */
                _instanceLock = new Mutex(true, "Northwind Audio Apps", out var instanceFlag);

                // The Mutex constructor sets instanceFlag to true only when this call created the
                // named mutex. A false value means another process already holds that name, so
                // this instance shuts down before any other start-up step runs.
                if (!instanceFlag)
                {
                    Console.WriteLine("Another instance of related software is running.");
                    MessageBox.Show("Another instance of related software is running.", "Northwind Audio");
                    Application.Current.Shutdown();
                    return;
                }

                // On a console the start-up waits one second and then checks SessionIsEnding, so
                // that nothing further starts when the session is already closing.
                if (ProcessUtil.IsOnAConsole)
                {
                    Thread.Sleep(1000);

                    if (PRIRORA.UtilsLib.Platform.LifetimeManagement.SessionIsEnding)
                    {
                        Application.Current.Shutdown();
                        return;
                    }
                }

                // Each later Init call is timed and named through this shared InitTimer, and
                // ShowInitTimes reads the same instance.
                _initTimer.ShowProgress(_trace);

                // Runs before the main window exists; ApplyHiddenFlag acts on Application.Current,
                // not on Application.Current.MainWindow.
                _initTimer.Init("Check For Hidden Flag", () => { ApplyHiddenFlag(args.Args); });

                _initTimer.Init("Add Terminal Commands", AddTerminalCommands);

                // Only the start-up thread's culture is set here; threads started later keep their
                // own culture.
                _initTimer.Init("Set Culture", () => { Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB"); });

                // Both handlers are static and are registered early, before the configuration and
                // network steps below run.
                _initTimer.Init("Register For Unhandled Exceptions", () =>
                                                                          {
                                                                              AppDomain.CurrentDomain.UnhandledException +=
                                                                                  HandleUnhandledException;
                                                                              TaskScheduler.UnobservedTaskException +=
                                                                                  HandleUnobservedTaskException;
                                                                          });

                _initTimer.Init("Read XML configuration", Singleton<DeviceDesigner>.Instance.CopyPlugin);

                _initTimer.Init("Loading screen configuration if provided ", AddinInvoker.ChangeCondition);

                _initTimer.Init("Init From Product Platform", SelectionContext.ChangeCondition);

                _initTimer.Init("Telnet & Severity", () =>
                                                            {
                                                                TelnetAndSeverityInit.InitTelnetAndSeverity(
                                                                    "SystemStartSequencer",
                                                                    PRIRORA.UtilsLib.ProcessUtil.IsInDevelopmentMode
                                                                    , 2330);
                                                            });

                // Severity tracing starts here. Every earlier step can only report a failure
                // through Console, which is why started becomes true only after this call.
                _initTimer.Init("Start Severity", () => { _trace.Begin(ProcessUtil.GetSystemInformationString()); });

                /* Now Sev can start. */
                started = true;

                // _instanceId is included in both the "starting" event and the "exiting" event
                // written in Exit, so the two entries for one run can be paired in the Application
                // log.
                _initTimer.Init("Log Windows Event", () => { LogWindowsEvent("SSS with ID " + _instanceId + " starting"); });

                _trace.TraceEvent(TraceEventType.Information, 0, @"Running as admin {0}", PRIRORA.UtilsLib.Platform.ProcessUtil.IsAdministrator() ? @"True" : @"False");

                if (PRIRORA.UtilsLib.Platform.ProcessUtil.IsRunningOnWindowsEmbedded)
                {
                    _trace.TraceEvent(TraceEventType.Information, 0, @"Windows Embedded version: {0}",
                                               ProcessUtil.WindowsEmbeddedVersion(_trace));
                }

                // RunTestAsync is started here and its result is not awaited, so start-up
                // continues while the timer test runs.
                _initTimer.Init("Test Windows Timer Consistency", () => { new WinTimerTest(0.2).RunTestAsync(); });

                /* This needs to be started early as other services may start in parallel and require detecting adapters, etc. */
                _initTimer.Init(@"Detect Adapters", () => { Singleton<NetworkAdapters>.Instance.DetectAdapters(
                                                                        DetectionScope.Physical); });

                /* This needs to be started early as other services may start in parallel and require the network database
                * being built. */
                _initTimer.Init("Start Network Database Discovery", () => { NetworkDatabase.Instance.StartDiscovering(
                                                                                        NetworkComponentType.Consoles |
                                                                                        NetworkComponentType.ConsolePanels
                                                                                        ); });

                _trace.TraceEvent(TraceEventType.Information, 0,
                                           @"System Start Sequencer starting with command line {0}",
                                           Environment.CommandLine);

                // The size argument passed to ArchiveLogs is 1 GiB (1,073,741,824 bytes) on a
                // console and 128 MiB (134,217,728 bytes) otherwise.
                _initTimer.Init("Archive Logs", () => { LogFileArchiver.ArchiveLogs(ProcessUtil.IsOnAConsole
                                                                                  ? 1024L * 1024L * 1024L /* 1 GB */
                                                                                  : 128L * 1024L * 1024L /* 128 MB */); });

                // The monitor watches the current log directory for files that IsLogChunk accepts,
                // using MaxLogChunkSize as its limit. Its callback hands TrimOldLogFiles to the
                // thread pool through Task.Run, so the trimming does not run on the thread that
                // raises the callback.
                _initTimer.Init("File Size Monitor", () => { Singleton<FileSizeMonitor>.Instance.StartMonitoringDirectory(
                                                                           SystemFilePaths.CurrentLogFileDir,
                                                                           IsLogChunk,
                                                                           MaxLogChunkSize,
                                                                           (sender, o) => Task.Run(() => { TrimOldLogFiles(); })); });

                // The interpreter loop runs on a background thread so that it cannot keep the
                // process alive once the application shuts down. The thread is added to
                // ThreadManager before Start.
                _initTimer.Init("Start Cmd Interp", () =>
                                                               {
                                                                   var t = new Thread(RunCommandInterpreter) { Name = "Command Interpreter", IsBackground = true };
                                                                   ThreadManager.Add(t);
                                                                   t.Start();
                                                               });

                // Registers the start-up thread with ThreadManager and names it "Main", so thread
                // listings from the ListThreads commands below can show it.
                _initTimer.Init("Add Main Thread To ThreadManager",
                                           () =>
                                           {
                                               ThreadManager.Add();
                                               Thread.CurrentThread.Name = @"Main";
                                           });

                _initTimer.Init("Add Thread Commands", ListThreads.AddCommands);

                _initTimer.Init("Thread Test", () => { new ThreadTest(0); });

                // Must run before "Set Up Splash Screens", because CreateSplashScreen sets each
                // window's Owner to Application.Current.MainWindow. It must also precede any
                // StartProgress or Exit call, since both do nothing when MainWindow is null.
                _initTimer.Init("Create Main Window", CreateMainWindow);

                _initTimer.Init("Force GC2", () => { GarbageTest.ForceGc2(@"Init"); });

                _initTimer.Init("Garbage Test",
                                           () =>
                                               {
                                                   // The values are 400 MiB (419,430,400 bytes), 350
                                                   // MiB (367,001,600), 85% of 350 MiB (311,951,360,
                                                   // about 297.5 MiB), a 25 MiB step (26,214,400) and
                                                   // 100 MiB (104,857,600). They are passed unchanged
                                                   // to the GarbageTest constructor.
                                                   const long memoryStart = 400L*1024*1024;
                                                   const long memoryComplain = 350L*1024*1024;
                                                   const long memoryComplainSoon = (long)(memoryComplain * 0.85);
                                                   const long memoryStep = 25*1024*1024;
                                                   const long memoryRestart = 100*1024*1024;

                                                   new GarbageTest(memoryStart, memoryComplain, memoryComplainSoon, memoryStep, memoryRestart);

                                                   // Subscribed to a static event, so the handler is
                                                   // attached once per start-up.
                                                   GarbageTest.MaximumMemoryUseExceeded += HandleMaximumMemoryUseExceeded;
                                               });

                _initTimer.Init("Make Discoverable",
                                           () =>
                                           {
                                               // The handler is attached before MakeDiscoverable is
                                               // called, so a NowDiscoverable event raised during
                                               // that call is not missed.
                                               NetworkDatabase.Instance.NowDiscoverable += HandleNowDiscoverable;
                                               NetworkDatabase.Instance.MakeDiscoverable();
                                           });

                _initTimer.Init("Add ShowInit Command",
                                           () =>
                                               {
                                                   Singleton<Interp>.Instance.AddCmd(
                                                       new Cmd(
                                                           @"SHOWinit", @"Show how long init took",
                                                           ShowInitTimes));
                                               });

                // Runs after the main window exists and before InitStartSequencer connects
                // StartProgress, so the splash windows are already in _splashScreens when progress
                // reports start arriving.
                _initTimer.Init("Set Up Splash Screens", SetUpSplashScreens);

                _initTimer.Init("Move Mouse To Bottom Left", MoveMouseToBottomLeft);

                // The last step. From here on, progress reports and shut-down requests from
                // RegistryCollection.ChangeReference reach this instance.
                _initTimer.Init(@"Init Start Sequencer", InitStartSequencer);

                // Reached only when every step above completed without an exception reaching this
                // method.
                _trace.StatupComplete(_startTime);
            }
            catch (Exception ex)
            {
                // Whatever the cause, the application is shut down after the failure is reported.
                if (started)
                {
                    _trace.TraceEvent(TraceEventType.Critical, 0, "Failed to start with exception: {0}",
                                                     ex);
                }
                else
                {
                    // Traces have not yet been set up, so this error will be lost. Use Console instead so at least 
                    // it shows up if running in Visual Studio.
                    Console.WriteLine("Failed to start with exception: {0}", ex);
                }

                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Hides the main window's view if the -h flag is present.
        /// </summary>
        private void ApplyHiddenFlag(string[] args)
        {
            // The match is exact and case-sensitive: "-h" hides the view, but "-H" or "/h" do not.
            // Nothing happens when Application.Current is not a DirectoryList.
            if (args.Any(x => x == "-h"))
            {
                var app = Application.Current as DirectoryList;

                if (app != null)
                    app.PublishView.Visible = false;
            }
        }

        /// <summary>
        /// Moves the mouse cursor to the bottom left of the primary screen when running on a console.
        /// </summary>
        private void MoveMouseToBottomLeft()
        {
            // Only done on a console. For example, a 1920×1080 primary screen at the origin gives
            // SetCursorPos(0, 1080).
            if (ProcessUtil.IsOnAConsole)
            {
                _trace.TraceEvent(TraceEventType.Information, 0,
                                           @"Moving mouse cursor to bottom left of screen: " +
                                           String.Format(@"System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left: {0} ",
                                                         Screen.PrimaryScreen.Bounds.Left) +
                                           String.Format(@"System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom: {0} ",
                                                         Screen.PrimaryScreen.Bounds.Bottom));
                // The left and bottom edges of the primary screen's bounds are used directly as
                // the cursor coordinates.
                Win32API.SetCursorPos(Screen.PrimaryScreen.Bounds.Left,
                                      Screen.PrimaryScreen.Bounds.Bottom);
            }
        }

        /// <summary>
        /// Shows the splash screens unless they are disabled in the configuration,
        /// and starts the timer that hides them again.
        /// </summary>
        private void SetUpSplashScreens()
        {
            var splashScreensDisabled = false;
            
            // When no argument elements were read from the configuration, the splash screens are
            // shown by default and the missing section is logged as an error.
            if (Singleton<DeviceDesigner>.Instance.ArgumentXElements != null)
            {
                // The splash screens are disabled when any attribute named SplashScreen, on any
                // argument element, has the exact value "false". The comparison is case-sensitive,
                // so "False" leaves them enabled.
                splashScreensDisabled = Singleton<DeviceDesigner>.Instance.ArgumentXElements
                          .SelectMany(x => x.Attributes(), (el, at) => new {el, at})
                          .Where(x => x.at.Name == "SplashScreen" && x.at.Value == "false")
                          .Select(x => x.at).Any();
            }
            else
            {
                _trace.TraceEvent(TraceEventType.Error, 0, $"ArgumentXElements is null - maybe no <args> in the SSS config? Defaulting to showing splash screens.");
            }

            /* Don't show splash screens when set to false in XML. */
            if (!splashScreensDisabled)
            {
                // Subscribed only when splash screens are enabled, so screens added or changed
                // later get their own splash window. HideStalledSplashScreens and StartProgress
                // unsubscribe again.
                ScreenConfiguration.Instance.OnScreenChanged += HandleScreenChanged;

                foreach (var screen in ScreenConfiguration.Instance.GetScreens())
                {
                    if (ShouldShowSplashScreen(screen))
                    {
                        var window = CreateSplashScreen(screen);

                        window.Show();
                        // The list is locked because HandleScreenChanged, StartProgress and
                        // CloseSplashScreens change it as well.
                        lock (_splashScreens)
                        {
                            _splashScreens.Add(window);
                        }
                    }
                }
            }

            // The timer is started even when the splash screens are disabled. Its first tick then
            // finds no windows, stops the timer and logs nothing.
            _splashScreenShouldHideTimer = new System.Windows.Forms.Timer { Interval = SplashScreenCheckInterval };
            _splashScreenShouldHideTimer.Tick += HideStalledSplashScreens;
            _splashScreenShouldHideTimer.Start();
        }

        /// <summary>
        /// Closes the splash screens if progress has stopped changing or the overall timeout has passed.
        /// </summary>
        private void HideStalledSplashScreens(object sender, EventArgs e)
        {
            // Evaluated once a minute. The screens close when StartProgress has not been called
            // since the previous tick, or when five minutes have passed since _startTime. For
            // example, if no progress is reported in the first minute, the first tick at about 60
            // s closes them.
            if (!_progressChanged || SplashScreenTimedOut())
            {
                // Stopping the timer and removing the screen-change handler first means no new
                // splash window can be added once the decision to close has been made.
                _splashScreenShouldHideTimer.Stop();
                ScreenConfiguration.Instance.OnScreenChanged -= HandleScreenChanged;

                // Only the check for windows is done under the lock; CloseSplashScreens takes the
                // lock again on its own.
                bool anyShowing;
                lock (_splashScreens)
                {
                    anyShowing = _splashScreens.Any();
                }

                if (anyShowing)
                {
                    _trace.TraceEvent(TraceEventType.Warning, 0, @"Closing splash screens due to {0}",
                                      SplashScreenTimedOut() ? @"timeout" : @"progress inactivity.");
                    CloseSplashScreens();
                }
            }

            // Cleared on every tick, so only a StartProgress call made before the next tick keeps
            // the splash screens open.
            _progressChanged = false;
        }

        /// <summary>
        /// Returns true while progress is below 100, on Windows Embedded, or for the primary
        /// screen. For example, a secondary screen on a desktop system gets no window once progress
        /// has reached 100.
        /// </summary>
        private bool ShouldShowSplashScreen(ScreenSettings screen)
        {
            return _progress < 100 || PRIRORA.UtilsLib.Platform.ProcessUtil.IsRunningOnWindowsEmbedded || screen.Primary;
        }

        /// <summary>
        /// The screen argument is used only on Windows Embedded, where the window fills that
        /// screen's bounds. Otherwise the rectangle is derived from SystemParameters.WorkArea.
        /// </summary>
        private static System.Drawing.Rectangle GetSplashScreenBounds(ScreenSettings screen)
        {
            if (PRIRORA.UtilsLib.Platform.ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                /* Don't centre the window. Always use the full screen. */
                return screen.Bounds;
            }

            var screenWidth = (int) SystemParameters.WorkArea.Width;
            var screenHeight = (int) SystemParameters.WorkArea.Height;

            // For example, a 1920×1080 work area gives a window of (int)(1920/2.4) = 800 by
            // (int)(1080/2.4) = 450.
            var windowWidth = (int) (screenWidth/2.4);
            var windowHeight = (int) (screenHeight/2.4);

            // The window is centred: continuing the example, left = (1920 − 800)/2 = 560 and top =
            // (1080 − 450)/2 = 315.
            var topOffset = (screenHeight - windowHeight)/2;

            return new System.Drawing.Rectangle((screenWidth - windowWidth)/2, topOffset, windowWidth, windowHeight);
        }

        private void HandleScreenChanged(ScreenSettings settings, ScreenOperation operation)
        {
            // Screen-change events can arrive on any thread. The handler re-queues itself on the
            // dispatcher with BeginInvoke and returns, so the windows are only created or closed
            // on the UI thread.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke((Action) (() => { HandleScreenChanged(settings, operation); }));
                return;
            }

            _trace.TraceEvent(TraceEventType.Information, 0,
                                       String.Format(@"Screen configuration changed. {0}", operation));

            lock (_splashScreens)
            {
                try
                {
                    // The windows for the changed device are collected into an array before the
                    // switch, so the Remove case can take them out of _splashScreens while looping
                    // over the copy.
                    var windows = _splashScreens.Where(o => o.ScreenDeviceId == settings.DeviceId).ToArray();

                    switch (operation)
                    {
                        case ScreenOperation.Add:
                            if (ShouldShowSplashScreen(settings))
                            {
                                var window = CreateSplashScreen(settings);

                                window.Show();
                                // A window added part-way through start-up is given the current
                                // _progress straight away, instead of waiting for the next
                                // StartProgress call.
                                window.CopyBitmap(_progress);

                                _splashScreens.Add(window);
                            }
                            break;

                        // Closes and forgets every splash window whose ScreenDeviceId matches the
                        // removed screen.
                        case ScreenOperation.Remove:
                            foreach (var window in windows)
                            {
                                window.Close();
                                _splashScreens.Remove(window);
                            }
                            break;

                        // Existing windows for the device are handed new bounds from
                        // GetSplashScreenBounds.
                        case ScreenOperation.Update:
                            foreach (var window in windows)
                            {
                                window.SplitDevice(GetSplashScreenBounds(settings));
                            }
                            break;

                        default:
                            _trace.TraceEvent(TraceEventType.Warning, 0,
                                                       String.Format(@"Unknown screen operation {0}", operation));
                            break;
                    }
                }
                catch (Exception e)
                {
                    _trace.TraceEvent(TraceEventType.Error, 0,
                                               String.Format(@"Exception during screen configuration change: {0}", e));
                }
            }
        }

        /// <summary>
        /// Every splash window is owned by the main window, is kept out of the taskbar and is
        /// placed at the bounds calculated for its screen.
        /// </summary>
        private AspectEditor CreateSplashScreen(ScreenSettings screen)
        {
            var position = GetSplashScreenBounds(screen);
            var window = new AspectEditor(_trace, screen, position)
                         {
                             WindowStartupLocation = WindowStartupLocation.Manual,
                             ShowInTaskbar = false,
                             Owner = Application.Current.MainWindow,
                         };

            return window;
        }

        /// <summary>
        /// Dispatch the shut down or restart to the window thread when maximum memory use is exceeded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleMaximumMemoryUseExceeded(object sender, EventArgs e)
        {
            // Invoke with DispatcherPriority.Send runs the handler synchronously on the UI thread.
            // Windows Embedded only shuts down, while other systems restart the application.
            if (PRIRORA.UtilsLib.Platform.ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                Application.Current.Dispatcher.Invoke(ShutdownForMemoryUse, DispatcherPriority.Send);
                return;
            }

            Application.Current.Dispatcher.Invoke(RestartApplication, DispatcherPriority.Send);
        }

        /// <summary>
        /// Shuts the application down after maximum memory use was exceeded.
        /// </summary>
        private static void ShutdownForMemoryUse()
        {
            // Nothing is done when the main window does not exist, apart from logging the failure.
            if (Application.Current.MainWindow == null)
            {
                _trace.TraceEvent(TraceEventType.Error, 0,
                                  @"OnMaximumMemoryUseExceeded: Failed to shutdown SSS as App.MainWindow == null");
                return;
            }

            _trace.TraceEvent(TraceEventType.Error, 0, @"Maximum memory use exceeded - requesting a restart.");
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Passes the local information endpoint on once the network database is discoverable.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        static void HandleNowDiscoverable(object sender, NowDiscoverableEventArgs args)
        {
            // Subscribed in the "Make Discoverable" start-up step.
            RegistryCollection.ChangeReference.BatchBuildDialog(args.LocalInformationEndpoint);
        }

        /// <summary>
        /// Whether a file is an archived log file chunk.
        /// </summary>
        private static bool IsLogChunk(FileInfo file)
        {
            // The extension comparison is ordinal and case-sensitive, so "a_Cont.ZIP" is not
            // treated as a chunk.
            if (!file.Extension.Equals(@".zip"))
            {
                return false;
            }

            // For example, "Log_Cont3.zip" and "SyslogMessages1.zip" are chunks, while "Log.zip"
            // is not.
            return file.Name.Contains("_Cont") | file.Name.StartsWith("SyslogMessages");
        }

        /// <summary>
        /// Called by a timer to delete old log files if the log file directory gets too large
        /// </summary>
        private static void TrimOldLogFiles()
        {
            try
            {
                // Runs on a thread-pool thread started by the file size monitor's callback. The
                // debug name is cleared in the finally block.
                ThreadManager.AddAndSetDebugName("TrimOldLogFiles");

                var logDirectory = new DirectoryInfo(SystemFilePaths.CurrentLogFileDir);

                if (!logDirectory.Exists)
                    return;

                // Files are enumerated once into a list, so the sizes and creation times used
                // below come from this single snapshot.
                var chunks = logDirectory.EnumerateFiles().Where(IsLogChunk).ToList();

                if (chunks.Count == 0)
                    return;

                // The sizes are converted with FileSizeUtils.FileLengthToDiskSize both for the
                // total and, below, for each deleted chunk, so the two stay comparable.
                var totalSize = FileSizeUtils.FileLengthToDiskSize(chunks.Sum(f => f.Length));
                _trace.TraceInformation(@"Total log file chunk size is now {0} B. Deleting oldest chunks.", totalSize);

                // Sorted oldest first by creation time, so the oldest chunks are deleted first.
                chunks.Sort((x, y) => x.CreationTime.CompareTo(y.CreationTime));

                var index = 0;
                // Deletes chunks until the total is no longer above the 10 MiB limit or the list
                // is exhausted. For example, four 4 MiB chunks (16 MiB) lose the oldest, leaving
                // 12 MiB, and then the next one, leaving 8 MiB; the loop stops with index 2.
                for (; totalSize > MaxLogChunkSize && index < chunks.Count; index++)
                {
                    var chunkSize = FileSizeUtils.FileLengthToDiskSize(chunks[index].Length);

                    try
                    {
                        _trace.TraceInformation(@"Deleting log file chunk {0}", chunks[index].Name);
                        chunks[index].Delete();
                    }
                    catch (Exception ex)
                    {
                        _trace.TraceEvent(TraceEventType.Error, 0, @"TrimOldLogFiles: Cannot delete file {0} with: {1}.", chunks[index].Name, ex);
                    }

                    // The chunk's size is subtracted whether or not Delete succeeded, so every
                    // file is visited at most once and the loop always ends.
                    totalSize -= chunkSize;
                }

                // The index counts the chunks attempted, including any whose deletion failed.
                if (index > 0)
                {
                    _trace.TraceInformation(@"Deleted {0} log file chunk(s). Size is now {1} B.", index, totalSize);
                }
                else
                {
                    _trace.TraceEvent(TraceEventType.Warning, 0, @"Unable to delete any log file chunks. Size is {0} B.", totalSize);
                }
            }
            catch (Exception ex)
            {
                _trace.TraceEvent(TraceEventType.Error, 0, @"TrimOldLogFiles failed with: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Shared by every static and instance member of this class.
        /// </summary>
        private static readonly SeverityTraceSource _trace = new SeverityTraceSource("SystemStartSequencer.App", SourceLevels.All);
        /// <summary>
        /// A random non-negative int formatted as eight lower-case hex digits. For example,
        /// 305419896 becomes "0x12345678".
        /// </summary>
        private static readonly string _instanceId = $"0x{new Random().Next():x8}";
        /// <summary>
        /// 1024 × 10 × 1024 = 10,485,760 bytes. The same value is the file size monitor's limit and
        /// the target that TrimOldLogFiles deletes down to.
        /// </summary>
        private const long MaxLogChunkSize = 1024L*10*1024; // 10MB
        private System.Windows.Forms.Timer _splashScreenShouldHideTimer;
        private const int SplashScreenCheckInterval = 60000; //1 minute between checks whether to hide splash screens.
        /// <summary>
        /// Also used as the lock object for every read or change of the splash screen list.
        /// </summary>
        private readonly List<AspectEditor> _splashScreens = new List<AspectEditor>();
        /// <summary>
        /// Compared against the time since _startTime, not since the splash screens were shown.
        /// </summary>
        private readonly TimeSpan _splashScreenShouldHideTimeout = new TimeSpan(0, 5, 0);       //5 minutes to give up showing splash screen
        /// <summary>
        /// Holds the last percentage given to StartProgress. It is used when a splash window is
        /// added later and when deciding whether a new screen gets one.
        /// </summary>
        private int _progress;
        private DateTime _startTime;
        /// <summary>
        /// _exiting blocks re-entry while an exit is in progress and is reset when the user
        /// declines. _completedExit stays set, so RegisterNetwork is called at most once.
        /// </summary>
        private bool _exiting;
        private bool _completedExit;
        /// <summary>
        /// Set by StartProgress and cleared on each tick of the splash-screen timer.
        /// </summary>
        private bool _progressChanged;
        /// <summary>
        /// Held for the life of the process. It is released only in RestartApplication.
        /// </summary>
        private Mutex _instanceLock;

        private static readonly InitTimer _initTimer = new InitTimer();

        /// <summary>
        /// The type initializer runs before the first use of GroupSettings, so ListThreads is
        /// initialised before the "Add Thread Commands" step adds its commands.
        /// </summary>
        static GroupSettings()
        {
            ListThreads.Init();
        }

        /// <summary>
        /// Shows how long initialisation took.
        /// </summary>
        private static void ShowInitTimes()
        {
            _initTimer.Show();
        }

        /// <summary>
        /// Runs the command interpreter loop.
        /// </summary>
        private static void RunCommandInterpreter()
        {
            // The interpreter thread registers itself with ThreadManager before entering the loop.
            ThreadManager.Add();
            Singleton<Interp>.Instance.CmdInterpLoop();
        }

        /// <summary>
        /// Log unhandled exceptions with logs and terminate the process
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void HandleUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // The exception object can be something other than an Exception, in which case
                // null is logged.
                var ex = e.ExceptionObject as Exception;

                _trace.TraceEvent(TraceEventType.Critical, 0, "Unhandled Exception: {0}", ex);
            }
            catch (Exception)
            {
                // When logging fails, the exception is rethrown only if unhandled exceptions are
                // set to end the process anyway.
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }

            // When the runtime is not set to end the process, the handler does so itself with exit
            // code 1. Otherwise it returns and leaves termination to the runtime.
            if (!PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                Environment.Exit(1);
        }

        /// <summary>
        /// Log unobserved task exceptions within logs
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void HandleUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                _trace.TraceEvent(TraceEventType.Critical, 0,
                                               @"Unobserved task exception: {0}", e.Exception);
            }
            catch (Exception)
            {
                // As in HandleUnhandledException, a failure to log is rethrown only when unhandled
                // exceptions end the process.
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }

            /* Mark as observed to avoid crash */
            if (!PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                e.SetObserved();
        }

        /// <summary>
        /// Creates the hidden main window.
        /// </summary>
        private void CreateMainWindow()
        {
            // A zero-sized rectangle with no screen. The main window only serves as owner and
            // dispatcher anchor and is never meant to be seen.
            var location = new System.Drawing.Rectangle(0, 0, 0, 0);
            Application.Current.MainWindow = new AspectEditor(_trace, null, location);
            // Showing and then hiding gives the window a native handle. ConfirmExit reads that
            // handle through WindowInteropHelper, and it stays zero until the window has first
            // been shown.
            Application.Current.MainWindow.Show();
            Application.Current.MainWindow.Hide();
        }

        /// <summary>
        /// Whether the total time for showing the splash screens has passed.
        /// </summary>
        private bool SplashScreenTimedOut()
        {
            // For example, a tick 5 minutes 30 seconds after _startTime returns true.
            return (DateTime.Now - _startTime) > _splashScreenShouldHideTimeout;
        }

        /// <summary>
        /// Close any other windows, showing the main desktop
        /// </summary>
        private void CloseSplashScreens()
        {
            lock (_splashScreens)
            {
                // The loop runs over a copy, because each window is removed from the live list
                // inside it.
                foreach (var w in _splashScreens.ToArray())
                {
                    w.Close();
                    _splashScreens.Remove(w);
                }

                // Warns if anything is still in the list after the loop.
                if (_splashScreens.Any())
                {
                    _trace.TraceEvent(TraceEventType.Warning, 0, @"Not all splash screens were closed.");
                }
            }
        }

        /// <summary>
        /// Set the splash screens progress bar
        /// </summary>
        /// <param name="percentage"></param>
        private void StartProgress(int percentage)
        {
            // The flag and the value are written before dispatching, so the splash timer sees the
            // activity even if the UI thread is busy.
            _progressChanged = true;

            _progress = percentage;

            // Invoke at Send priority blocks the caller until the splash windows have been updated
            // or closed on the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
                                                         {
                                                             if (Application.Current.MainWindow != null)
                                                             {
                                                                 try
                                                                 {
                                                                     // Any report of 100 or more closes all splash
                                                                     // windows and stops new ones being added for screen
                                                                     // changes. A lower value only forwards the
                                                                     // percentage to each open window.
                                                                     if (percentage >= 100)
                                                                     {
                                                                         /* 100% progress. Stop splash screens showing ASAP*/
                                                                         ScreenConfiguration.Instance.OnScreenChanged -= HandleScreenChanged;

                                                                         lock (this._splashScreens)
                                                                         {
                                                                             if (this._splashScreens.Any())
                                                                             {
                                                                                 _trace.TraceEvent(TraceEventType.Information, 0, @"Closing splash screens as progress has reached {0}% after {1:mm\:ss\.f}", percentage, (DateTime.Now - _startTime));
                                                                                 this.CloseSplashScreens();
                                                                             }
                                                                             else
                                                                             {
                                                                                 /* The splash screen timer already closed all the splash screens */
                                                                                 _trace.TraceEvent(TraceEventType.Information, 0, @"Overall progress has reached {0}% after {1:mm\:ss\.f} but splash screens have already closed." , percentage, (DateTime.Now - _startTime));
                                                                             }
                                                                         }
                                                                     }
                                                                     else
                                                                     {
                                                                         /* Just update progress on any existing splash screens */
                                                                         lock (this._splashScreens)
                                                                         {
                                                                             foreach (var window in this._splashScreens)
                                                                             {
                                                                                 window.CopyBitmap(percentage);
                                                                             }
                                                                         }
                                                                     }
                                                                 }
                                                                 catch (Exception e)
                                                                 {
                                                                     _trace.TraceEvent(TraceEventType.Information, 0,
                                                                                                string.Format(@"StartProgress: Unexpected error encountered: {0}", e));
                                                                 }
                                                             }
                                                             else
                                                             {
                                                                 _trace.TraceEvent(TraceEventType.Error,
                                                                                            0,
                                                                                            @"StartProgress: Failed as App.MainWindow was found to be null");
                                                             }
                                                         }, DispatcherPriority.Send);
        }

        /// <summary>
        /// Hands progress reporting to the system model and subscribes to its shut-down requests.
        /// </summary>
        private void InitStartSequencer()
        {
            try
            {
                // StartProgress is wrapped in a ContextAttribute and passed to ShowResource. This
                // is how the splash screens receive progress.
                RegistryCollection.ChangeReference.ShowResource(new ContextAttribute(StartProgress));

                // From here on, shut-down requests raised by RegistryCollection.ChangeReference go
                // to Exit on the dispatcher thread.
                RegistryCollection.ChangeReference.optionsHeader += this.HandleShutdownAfterExitRequest;
            }
            catch (Exception ex)
            {
                _trace.TraceEvent(TraceEventType.Error, 0, @"InitStartSequencer: exception: " + ex);
            }
        }

        /// <summary>
        /// Subscribe to ShutdownAfterExitRequest events raised by system model implementation,
        /// indicating that it has determined whether we should shut down based on network communications
        /// with our peers.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleShutdownAfterExitRequest(object sender, RegistryCollection.MethodStack e)
        {
            // The event's ShutdownAfterExit and RemoteShutdown values are passed through
            // unchanged.
            this.ExitOnDispatcherThread(e.ShutdownAfterExit, e.RemoteShutdown);
        }

        /// <summary>
        /// Ensure the exit methods run on the windows thread
        /// </summary>
        /// <param name="shutdownAfterExit"></param>
        /// <param name="isRemoteShutdown"></param>
        private void ExitOnDispatcherThread(bool shutdownAfterExit, bool isRemoteShutdown)
        {
            try
            {
                // Invoke is synchronous, so the caller waits until Exit returns. Called from the
                // UI thread, it runs inline.
                Application.Current.Dispatcher.Invoke(
                    () =>
                    {
                        // Exit is skipped, and the problem logged, when no main window exists.
                        if (Application.Current.MainWindow != null)
                        {
                            try
                            {
                                Exit(shutdownAfterExit, isRemoteShutdown);
                            }
                            catch (Exception ex)
                            {
                                _trace.TraceEvent(TraceEventType.Error, 0,
                                                  @"ExitOnDispatcherThread: Failed with exception: {0}", ex);
                            }
                        }
                        else
                        {
                            _trace.TraceEvent(TraceEventType.Error,
                                                             0,
                                                             @"ExitOnDispatcherThread: Failed as App.MainWindow was found to be null");
                        }
                    },
                    DispatcherPriority.Send);
            }
            catch (Exception e)
            {
                _trace.TraceEvent(TraceEventType.Error, 0,
                                                 @"ExitOnDispatcherThread: Got exception invoking: {0}", e);
            }
        }

        /// <summary>
        /// Called by MainWindow when the process is exiting naturally with MainWindow.Close()
        /// </summary>
        public void InsertStream(object sender, EventArgs args)
        {
            // A normal local exit: it asks the user for confirmation where ConfirmExit applies,
            // and never powers off.
            ExitOnDispatcherThread(false, false);
        }

        /// <summary>
        /// Tidy up exit on the main thread
        /// </summary>
        private void Exit(bool shutdownAfterExit, bool isRemoteShutdown)
        {
            // Logged before the re-entry guard, so repeated requests still show up in the trace.
            _trace.TraceEvent(TraceEventType.Information, 0, @"Exit: called with shutdownAfterExit {0}, isRemoteShutdown {1}", shutdownAfterExit, isRemoteShutdown);

            /* Prevent double exits */
            if (_exiting)
                return;

            // Exit runs only on the dispatcher thread, so this flag needs no lock.
            _exiting = true;

            /* Check that all applications are closed before quitting */
            if (isRemoteShutdown || ConfirmExit())
            {
                _trace.TraceEvent(TraceEventType.Critical, 0, @"Exit: is exiting with shutDownAfterExit {0}, isRemoteShutdown {1}", shutdownAfterExit, isRemoteShutdown);

                // For a remote shutdown the second argument is false, so local components are not
                // told to terminate.
                if (!_completedExit)
                {
                    /* Prevent double exits */
                    _completedExit = true;

                    // Instruct other components
                    RegistryCollection.ChangeReference.RegisterNetwork(false /* Inform components environment is shutting down rather than just sequencer */, !isRemoteShutdown /* Request local components to terminate */, shutdownAfterExit /* May components terminate */);
                }

                /* Wait for output */
                var waitStart = Environment.TickCount;
                // Waits for pending trace output with an argument of 30000 before the shut-down
                // steps below.
                TelnetAndSeverityInit.WaitForOutputToComplete(30000);
                // Environment.TickCount is in milliseconds, so the logged difference is the wait
                // time in milliseconds.
                var waitFinished = Environment.TickCount;
                _trace.TraceEvent(TraceEventType.Information, 0,
                                                @"Exit: waited {0} for output to be output", waitFinished - waitStart);

                /* Cleanup */
                try
                {
                    // The disk manager is disposed before the application shuts down; a failure in
                    // either is logged and the exit carries on.
                    FileSystemFuncs.DiskMgr.Dispose();
                    Application.Current.Shutdown();
                }
                catch (Exception ex)
                {
                    _trace.TraceEvent(TraceEventType.Error, 0, @"Exit: error calling Close(): {0}", ex);
                }

                // The "exiting" entry carries the same _instanceId as the "starting" entry.
                LogWindowsEvent("SSS with ID " + _instanceId + " exiting");

                // The sleeps below run on the dispatcher thread and block it. In total they wait 6
                // seconds for a local shutdown and 1 second for a remote one before
                // PowerManagement.PowerOff.
                if (shutdownAfterExit)
                {
                    /* A short delay before powering off to let the last log messages go out. */
                    Thread.Sleep(1000);

                    if (!isRemoteShutdown)
                    {
                        /* Wait a further 5 seconds when shutting down locally. */
                        Thread.Sleep(5000);
                    }

                    _trace.TraceEvent(TraceEventType.Critical, 0,
                                                     @"REQUESTING SYSTEM POWER OFF!");
                    PowerManagement.PowerOff();
                }

                // Tracing is ended last, after any power-off request, so that request is still
                // logged.
                _trace.End();
            }
            else
            {
                _trace.TraceEvent(TraceEventType.Information, 0, @"Exit: Not exiting after all.");

                // Reset so that a later exit request is handled again after the user has declined
                // this one.
                _exiting = false;
            }
        }

        /// <summary>
        /// Show a confirmation dialog asking the user whether to really exit
        /// </summary>
        /// <returns></returns>
        private static bool ConfirmExit()
        {
            /* Check that all applications are closed before quitting */
            if (!ProcessUtil.IsOnAConsole && !PRIRORA.UtilsLib.LifetimeManagement.ApplicationIsShuttingDown && Application.Current.MainWindow != null)
            {
                // Wraps the hidden main window's native handle in a NativeWindow so it can be
                // passed as the dialog's owner. The handle is released right after the answer is
                // returned.
                var window = new System.Windows.Forms.NativeWindow();
                window.AssignHandle(new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle);

                var answer = DriveLayout.ViewReference(window, "Are you sure you want to exit the application?", "Northwind Audio");
                window.ReleaseHandle();
                // Any answer other than DialogResult.Yes cancels the exit. The dialog is skipped,
                // and the exit confirmed, on a console, during application shutdown, or when no
                // main window exists.
                if (answer != DialogResult.Yes)
                {
                    _trace.TraceEvent(TraceEventType.Information, 0, @"ConfirmExit: User chose not to shut down.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Log to the Event Log a generic string message
        /// </summary>
        /// <param name="message"></param>
        private static void LogWindowsEvent(string message)
        {
            // Each call opens the Application log and creates the "SystemStartSequencer" source on
            // first use, before writing the message. The same text is then copied to _trace.
            using (var log = new EventLog("Application"))
            {
                if (!EventLog.SourceExists("SystemStartSequencer"))
                {
                    EventLog.CreateEventSource("SystemStartSequencer", "Application");
                }
                log.Source = "SystemStartSequencer";
                log.WriteEntry(message);
            }

            _trace.TraceInformation(message);
        }


        /// <summary>
        /// CmdInterp command to shutdown, allowing an optional paramter to say whether to power off after shutdown
        /// </summary>
        private void AddTerminalCommands()
        {
            // Registers the "SafeShutDown" terminal command with two optional true/false
            // arguments, poweroff and remote.
            Singleton<Interp>.Instance.AddCmd(new Cmd("SafeShutDown", "[poweroff t/f] [remote t/f] Safely shut the console down.",
                                                      SafeShutDown, new OptionalArgument("poweroff", "Should we power off after shutting down t/f?"), new OptionalArgument("remote", "Should we treat this as a remote shut down t/f?")));
        }


        private void SafeShutDown(UserArgumentValues args)
        {
            // Default values for the command: power off, treated as a local shutdown.
            var powerOff = true;

            if (args.ArgumentIsPresent("poweroff"))
            {
                // Each default is replaced by the value parsed for an argument that was given.
                args.GetBoolValueForArgument("poweroff", out powerOff);

                Console.WriteLine(@"Shutdown from terminal: User specified poweroff: {0}", powerOff);
            }

            var isRemote = false;

            if (args.ArgumentIsPresent("remote"))
            {
                args.GetBoolValueForArgument("remote", out isRemote);

                Console.WriteLine(@"Shutdown from terminal: User specified remote: {0}", isRemote);
            }

            Console.WriteLine(@"Shut down from terminal command with powerOff: {0} remote: {1}", powerOff, isRemote);

            // For example, "SafeShutDown f t" leads to ExitOnDispatcherThread(false, true). That
            // is a remote-style exit without power-off, and it skips ConfirmExit.
            ExitOnDispatcherThread(powerOff, isRemote);
        }



        private void RestartApplication()
        {
            if (Application.Current.MainWindow == null)
            {
                _trace.TraceEvent(TraceEventType.Error, 0,
                                                 @"OnMaximumMemoryUseExceeded: Failed to shutdown SSS as App.MainWindow == null");
                return;
            }

            // The named mutex is released and disposed before Restart, so the new process's Mutex
            // constructor creates it afresh instead of hitting the already-running branch.
            _instanceLock.ReleaseMutex();
            _instanceLock.Dispose();

            // The WinForms restart starts the new process, and the WPF application is then shut
            // down.
            System.Windows.Forms.Application.Restart();
            Application.Current.Shutdown();
        }
    }
}
