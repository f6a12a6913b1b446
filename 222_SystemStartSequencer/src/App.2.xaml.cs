/*
 * Drives application start-up: InsertProject claims a named mutex so that a second instance stops
 * at once, then runs a fixed series of named steps through the shared initTimer, covering tracing,
 * networking, log housekeeping, a command interpreter thread, a hidden main window, splash screens
 * and finally the start sequencer hookup. Progress passed to SetProgress updates the splash
 * screens or closes them. A one-minute timer also closes them when progress stalls or five minutes
 * have passed since start. Log chunk files are trimmed on a worker task when the monitored log
 * directory grows past maxChunkSize. Shutdown requests from the terminal command, the sequencer
 * event and EnableFile all go through ExitOnDispatcherThread into Exit, which blocks re-entry, may
 * ask for confirmation and may power the machine off.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.Diagnostics.Platform;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.TalbeVik.Platform;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;
using ProcessUtil = PRIRORA.UtilsLib.Platform.ProcessUtil;
using UtilsProcessUtil = PRIRORA.UtilsLib.ProcessUtil;
using TempestUtils = PRIRORA.TempestUtils;
using ScreenConfigurationLib = PRIRORA.ScreenConfigurationLib;
using Size = System.Windows.Size;
using PRIRORA.NetworkUtils.Platform;

namespace SystemStartSequencer
{
    /// <summary>
    /// Holds the start-up and shutdown logic. Instance state is shared between the dispatcher
    /// thread, the splash timer, screen-change callbacks and whatever thread reports progress.
    /// </summary>
    class FileSet
    {
        /// <summary>
        /// Static, so the timings recorded by each Init step during start-up can still be printed
        /// later by the static ShowInit command.
        /// </summary>
        static readonly InitTimer initTimer = new InitTimer();
        static readonly SeverityTraceSource trace = new SeverityTraceSource("SystemStartSequencer.App", SourceLevels.All);
        /// <summary>
        /// Random.Next is never negative, so this is "0x" followed by eight hex digits. The same
        /// value is written in the starting and exiting event log entries, so the two can be
        /// paired.
        /// </summary>
        static readonly string instanceId = string.Format("0x{0:x8}", new Random().Next());
        /// <summary>
        /// 10485760 bytes. It is both the limit passed to the file size monitor and the target that
        /// TrimOldLogFiles deletes down to.
        /// </summary>
        const long maxChunkSize = 10485760L;
        /// <summary>
        /// The splash timer ticks once a minute, so a stall is noticed between one and two minutes
        /// after the last progress report.
        /// </summary>
        const int splashTimerIntervalMs = 60000;
        /// <summary>
        /// Every access is made under lock(splashScreens), because it is touched by the splash
        /// timer, by screen-change callbacks and by SetProgress.
        /// </summary>
        readonly List<StreamAttribute> splashScreens = new List<StreamAttribute>();
        /// <summary>
        /// Five minutes, measured from _startTime by HasTimedOut.
        /// </summary>
        readonly TimeSpan splashScreenTimeout = new TimeSpan(0, 5, 0);
        /// <summary>
        /// Created already owned in InsertProject and held for the life of the process. Restart
        /// releases it so the relaunched process can acquire it.
        /// </summary>
        Mutex appMutex;
        DateTime _startTime;
        /// <summary>
        /// Last percentage passed to SetProgress. It starts at 0, which makes HandleScreen accept
        /// every screen until 100 is reached.
        /// </summary>
        int _progress;
        /// <summary>
        /// Set by SetProgress and cleared on each splash timer tick, so a tick that finds it false
        /// knows that no progress arrived during the past interval.
        /// </summary>
        bool _progressUpdated;
        /// <summary>
        /// Re-entry guard for Exit. It is reset only when the user cancels the exit.
        /// </summary>
        bool _exiting;
        /// <summary>
        /// Makes sure ClosePath is called at most once, even if Exit runs again after a cancelled
        /// attempt.
        /// </summary>
        bool _exited;

        /// <summary>
        /// Static field initializers run before this body, so initTimer and trace already exist
        /// when ListThreads.Init runs.
        /// </summary>
        static FileSet()
        {
            ListThreads.Init();
        }

        /// <summary>
        /// Startup handler. Each initTimer.Init call runs its named step in order, so later steps
        /// may rely on earlier ones; for example, the main window must exist before the
        /// memory-limit handler, the splash screen owners and the exit checks look at it.
        /// </summary>
        public void InsertProject(StartupEventArgs ex)
        {
            _startTime = DateTime.Now;
            // Decides in the catch block whether a failure can be written to the trace or must go
            // to the console.
            var loggingEnabled = false;

            try
            {
                // The mutex is requested already owned. doIt is false when another process holds a
                // mutex with this name, which means an instance is already running.
                appMutex = new Mutex(true, "Contoso Software", out bool doIt);

                if (!doIt)
                {
                    Console.WriteLine("Another instance of related software is running.");
                    MessageBox.Show("Another instance of related software is running.", "Contoso");
                    Application.Current.Shutdown();
                    return;
                }

                if (TempestUtils.ProcessUtil.IsOnAConsole)
                {
                    //Bug in Windows 10 where reattaching a parent console doesn't release the pipes from a previous
                    //application run. May be fixed in later versions of Windows 10.
                    Thread.Sleep(1000);

                    // After the pause, start-up is abandoned quietly if the Windows session is
                    // already ending.
                    if (PRIRORA.UtilsLib.Platform.LifetimeManagement.SessionIsEnding)
                    {
                        Application.Current.Shutdown();
                        return;
                    }
                }

                // Start splash screen
                initTimer.ShowProgress(trace);

                // Runs first so that the "-h" argument can take effect before anything else is set
                // up.
                initTimer.Init("Check For Hidden Flag", () => CheckForHiddenFlag(ex.Args));

                initTimer.Init(
                    "Add Terminal Commands",
                    AddTerminalCommands);

                initTimer.Init("Set Culture", () =>
                {
                    // Only the startup thread's culture is changed; the other threads created here
                    // keep their own.
                    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
                });

                // Registered early so that exceptions from the later steps, and from threads they
                // start, reach the trace handlers.
                initTimer.Init("Register For Unhandled Exceptions", () =>
                {
                    AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
                    System.Threading.Tasks.TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
                });

                initTimer.Init("Read XML configuration", () => { Singleton<DialogService>.Instance.OrderDisk(); });
                initTimer.Init("Loading screen configuration if provided ", () => { DomainAttribute.ExitDatabase(); });
                initTimer.Init("Init From Product Platform", () => { ContextService.ExitDatabase(); });
                initTimer.Init("Telnet & Severity", () => { TelnetAndSeverityInit.InitTelnetAndSeverity("SystemStartSequencer", UtilsProcessUtil.IsInDevelopmentMode, 2330, false); });

                initTimer.Init("Start Severity", () => trace.Begin(TempestUtils.ProcessUtil.GetSystemInformationString()));
                // Set only after the Start Severity step returns. A failure before this point is
                // written to the console instead of the trace.
                loggingEnabled = true;
                initTimer.Init("Log Windows Event", () => LogWindowsEvent("SSS with ID " + instanceId + " starting"));
                // Logged outside initTimer, so these lines are not timed as steps.
                trace.TraceEvent(TraceEventType.Information, 0, "Running as admin {0}", ProcessUtil.IsAdministrator() ? "True" : "False");
                if (ProcessUtil.IsRunningOnWindowsEmbedded)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "Windows Embedded version: {0}", TempestUtils.ProcessUtil.WindowsEmbeddedVersion(trace));
                }

                // The test task is started but not awaited, so start-up carries on while it runs.
                initTimer.Init("Test Windows Timer Consistency", () => { new WinTimerTest(0.2).RunTestAsync(); });

                initTimer.Init("Detect Adapters", () =>
                {
                    Singleton<NetworkAdapters>.Instance.DetectAdapters();
                });

                initTimer.Init("Start Network Database Discovery",
                                () =>
                                {
                                    // Discovery looks for components of both types at once,
                                    // combined as a flag set.
                                    NetworkDatabase.Instance.StartDiscovering(NetworkComponentType.Scp |
                                                                              NetworkComponentType.Rensavia70);
                                });

                trace.TraceEvent(TraceEventType.Information, 0, "System Start Sequencer starting with command line {0}", Environment.CommandLine);

                // The console case passes 1073741824 to the archiver and the desktop case passes
                // 134217728.
                initTimer.Init("Archive Logs", () => { LogFileArchiver.ArchiveLogs((TempestUtils.ProcessUtil.IsOnAConsole) ? 1073741824L : 134217728L); });
                // IsLogChunkFile decides which files count towards the limit. When their total
                // passes maxChunkSize, OnLogDirectorySizeExceeded is called.
                initTimer.Init("File Size Monitor", () => { Singleton<FileSizeMonitor>.Instance.StartMonitoringDirectory(SystemFilePaths.CurrentLogFileDir, IsLogChunkFile, maxChunkSize, OnLogDirectorySizeExceeded); });
                initTimer.Init("Start Cmd Interp", () =>
                {
                    // A background thread, so the interpreter loop does not keep the process alive
                    // after the application shuts down.
                    var thread = new Thread(RunCommandInterpreter) { Name = "Command Interpreter", IsBackground = true };
                    ThreadManager.Add(thread);
                    thread.Start();
                });

                initTimer.Init("Add Main Thread To ThreadManager", () =>
                {
                    // Called on the startup thread, so this registers and names the dispatcher
                    // thread as "Main".
                    ThreadManager.Add();
                    Thread.CurrentThread.Name = "Main";
                });

                initTimer.Init("Add Thread Commands", ListThreads.AddCommands);

                initTimer.Init("Thread Test", () => { new ThreadTest(0); });

                // Has to run before Garbage Test, splash screens and exit handling, because all of
                // them use Application.Current.MainWindow.
                initTimer.Init("Create Main Window", CreateMainWindow);

                initTimer.Init("Force GC2", () => GarbageTest.ForceGc2("Init", true));

                initTimer.Init("Garbage Test", () =>
                {
                    // Worked values: memoryLimit is 419430400, memoryThreshold is 367001600, and
                    // memoryWarning is 367001600 × 0.85 = 311951360.
                    long memoryLimit = 419430400L;
                    long memoryThreshold = 367001600L;
                    long memoryWarning = (long)(memoryThreshold * 0.85);
                    new GarbageTest(memoryLimit, memoryThreshold, memoryWarning, 26214400L, 104857600L);
                    // Subscribed after the GarbageTest instance is created, and the event is
                    // static, so the handler does not depend on keeping that instance.
                    GarbageTest.MaximumMemoryUseExceeded += OnMaximumMemoryUseExceeded;
                });

                initTimer.Init("Make Discoverable", () =>
                {
                    // The handler is attached before MakeDiscoverable is called, so the event is
                    // not missed if it fires during that call.
                    NetworkDatabase.Instance.NowDiscoverable += OnNowDiscoverable;
                    NetworkDatabase.Instance.MakeDiscoverable();
                });

                initTimer.Init("Add ShowInit Command", AddShowInitCommand);
                // Runs before InitStartSequencer, so splash windows already exist when the first
                // progress reports arrive.
                initTimer.Init("Set Up Splash Screens", SetUpSplashScreens);
                initTimer.Init("Move Mouse To Bottom Left", MoveMouseToBottomLeft);
                // Last step: it hands SetProgress to the sequencer and subscribes to its shutdown
                // event.
                initTimer.Init("Init Start Sequencer", InitStartSequencer);

                trace.StatupComplete(_startTime);
            }
            catch (Exception e)
            {
                // Before logging was enabled the trace may not be ready, so the console is the
                // fallback.
                if (loggingEnabled)
                {
                    trace.TraceEvent(TraceEventType.Critical, 0, "Failed to start with exception: {0}", e);
                }
                else
                {
                    Console.WriteLine("Failed to start with exception: {0}", e);
                }

                // Any failing step ends start-up, and the remaining steps do not run.
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Only an exact "-h" argument matches. The hide takes effect only when the running
        /// Application is a WindowSerializer; otherwise nothing happens.
        /// </summary>
        void CheckForHiddenFlag(string[] args)
        {
            if (args.Any(arg => arg == "-h"))
            {
                if (Application.Current is WindowSerializer p)
                {
                    p.ExitXmlFile.Visible = false;
                }
            }
        }

        /// <summary>
        /// Move the mouse cursor over to the bottom left of the primary screen so that it is hidden in the
        /// screen corner while the splash screens are shown.
        /// </summary>
        void MoveMouseToBottomLeft()
        {
            // Only done when running on a console; on a desktop the cursor is left where it is.
            if (TempestUtils.ProcessUtil.IsOnAConsole)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Moving mouse cursor to bottom left of screen: " +
                                       $"System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left: {System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left} " +
                                       $"System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom: {System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom} ");

                PRIRORA.ScreenConfigurationLib.Win32API.SetCursorPos(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom);
            }
        }

        /// <summary>
        /// Reads the config arguments to decide whether splash screens are shown, opens one on each
        /// accepted screen, and always starts the watchdog timer, even when no splash screens were
        /// opened.
        /// </summary>
        void SetUpSplashScreens()
        {
            bool splashScreensDisabled;

            if (Singleton<DialogService>.Instance.ArgumentXElements != null)
            {
                // True if any argument element has an attribute named SplashScreen whose value is
                // exactly "false". For example, <arg SplashScreen="false"/> disables them, while
                // "False" does not, because the comparison is case-sensitive.
                splashScreensDisabled = Singleton<DialogService>.Instance.ArgumentXElements

                    // Pair each "arg" element with each of its attributes.
                    .SelectMany(x => x.Attributes(), (node, attr) => new TreeNodeLayout<XElement, XAttribute>(node, attr))

                    // Filter by those that switch splash screens off ("SplashScreen" set to "false").
                    .Where(x => x.attribute.Name == "SplashScreen" && x.attribute.Value == "false")

                    .Select(x => x.attribute)
                    .Any();
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ArgumentXElements is null - maybe no <args> in the SSS config? Defaulting to showing splash screens.");
                splashScreensDisabled = false;
            }

            if (splashScreensDisabled == false)
            {
                //Listen for screen configuration changes
                ScreenConfiguration.Instance.OnScreenChanged += ScreenConfigurationOnScreenChanged;

                //Open a splash screen on each handled screen
                foreach (ScreenSettings screen in ScreenConfiguration.Instance.GetScreens())
                {
                    // _progress is still 0 at this point in start-up, so HandleScreen accepts
                    // every screen.
                    if (HandleScreen(screen))
                    {
                        var splashScreen = CreateSplashScreen(screen);
                        splashScreen.Show();

                        // The lock is still needed while the list is only being filled, because a
                        // screen-change callback may already be modifying it.
                        lock (splashScreens)
                        {
                            splashScreens.Add(splashScreen);
                        }
                    }
                }
            }

            //Check the progress periodically
            var timer = new System.Windows.Forms.Timer { Interval = splashTimerIntervalMs };

            // A Windows Forms timer raises Tick on the thread that started it, here the dispatcher
            // thread during start-up, so the handler can close windows directly.
            timer.Tick += (sender, args) =>
            {
                //Close the splash screens if progress hasn't been updated since the last tick or we've timed out.
                if (!_progressUpdated || HasTimedOut())
                {
                    // The timer is stopped once it decides to close, so the splash screens are
                    // closed at most once from here.
                    timer.Stop();

                    // No longer needed. Avoid outputting <OnScreenChanged/> later on.
                    ScreenConfiguration.Instance.OnScreenChanged -= ScreenConfigurationOnScreenChanged;

                    bool anySplashScreens;

                    lock (splashScreens)
                    {
                        anySplashScreens = splashScreens.Any();
                    }

                    if (anySplashScreens)
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0, "Closing splash screens due to {0}",
                            HasTimedOut() ? "timeout" : "progress inactivity.");

                        CloseSplashScreens();
                    }
                }

                // Cleared on every tick, so the next tick judges only the progress that arrives
                // during the next 60 seconds.
                _progressUpdated = false;
            };

            // The lambda captures the local timer, which lets the handler stop it.
            timer.Start();
        }

        /// <summary>
        /// Should we show a splash screen on the specified screen?
        /// </summary>
        /// <param name="screen">The screen to check.</param>
        /// <returns>True if we want to create a splash screen, false if not.</returns>
        bool HandleScreen(ScreenSettings screen)
        {
            //Handle every screen until progress has completed or when running on Windows Embedded, otherwise
            //only the primary screen.
            return _progress < 100 || ProcessUtil.IsRunningOnWindowsEmbedded || screen.Primary;
        }

        /// <summary>
        /// Get the bounds for a splash screen on a given screen.
        /// </summary>
        /// <param name="screen">The screen to get size for.</param>
        /// <returns>Optimal bounds for the splash screen.</returns>
        static Rectangle GetSplashScreenBounds(ScreenSettings screen)
        {
            // On Windows Embedded the splash covers the whole screen, using that screen's own
            // bounds.
            if (ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                //Fullscreen on Windows Embedded
                return screen.Bounds;
            }

            //On desktop: open in the middle of the work area
            int splashWidth = (int)(SystemParameters.WorkArea.Width);
            // On desktop the screen argument is not consulted, so every splash window gets the
            // same rectangle derived from the primary work area.
            int splashHeight = (int)(SystemParameters.WorkArea.Height);

            // Example with a 1920×1040 work area: width 1920/2.4 = 800 and height 1040/2.4 = 433
            // after truncation.
            int width = (int)(splashWidth / 2.4);
            int height = (int)(splashHeight / 2.4);
            int top = (splashHeight - height) / 2;

            // Continuing the example, left is (1920−800)/2 = 560 and top is (1040−433)/2 = 303,
            // which centres the window.
            return new Rectangle((splashWidth - width) / 2, top, width, height);
        }

        /// <summary>
        /// Keeps the splash windows in step with monitors being added, removed or moved, matching
        /// them through ScreenDeviceId.
        /// </summary>
        void ScreenConfigurationOnScreenChanged(ScreenSettings screen, ScreenOperation operation)
        {
            // Screen events can arrive on another thread. The call is re-posted asynchronously to
            // the dispatcher, because windows must be created and closed there.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => ScreenConfigurationOnScreenChanged(screen, operation)));
                return;
            }

            trace.TraceEvent(TraceEventType.Information, 0, $"Screen configuration changed. {operation}");

            lock (splashScreens)
            {
                try
                {
                    // Copied to an array before the switch, because the Remove case changes
                    // splashScreens while walking the matches.
                    StreamAttribute[] foundInstances = splashScreens.Where(s => s.ScreenDeviceId == screen.DeviceId).ToArray();

                    switch (operation)
                    {
                        case ScreenOperation.Add:
                            if (HandleScreen(screen))
                            {
                                var splashScreen = CreateSplashScreen(screen);
                                splashScreen.Show();
                                // A newly added screen catches up with the current percentage
                                // instead of starting blank.
                                splashScreen.InsertProject(_progress); // If we're on the first progress step by now, we need to update the status.
                                splashScreens.Add(splashScreen);
                            }

                            break;
                        case ScreenOperation.Remove:
                            foreach (StreamAttribute instance in foundInstances)
                            {
                                instance.Close();
                                splashScreens.Remove(instance);
                            }

                            break;
                        case ScreenOperation.Move:
                            foreach (StreamAttribute instance in foundInstances)
                            {
                                // Bounds are recomputed for each matching window. On desktop the
                                // result does not depend on the screen.
                                Rectangle bounds = GetSplashScreenBounds(screen);
                                instance.TestProject(bounds);
                            }

                            break;
                        default:
                            trace.TraceEvent(TraceEventType.Warning, 0, $"Unknown screen operation {operation}");
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Failures are logged and not rethrown, so one bad screen event does not break
                    // the dispatcher.
                    trace.TraceEvent(TraceEventType.Error, 0, $"Exception during screen configuration change: {e}");
                }
            }
        }

        /// <summary>
        /// Create a splash screen for the specified screen. Note that the screen is not shown, so the caller
        /// will need to perform a Show() after this method. This is because the splash screen might need to
        /// be updated after its creation with the progress - see use of _progress in
        /// ScreenConfigurationOnScreenChanged().
        /// </summary>
        /// <param name="screen">The screen to create a splash screen for (not null).</param>
        /// <returns>The new splash screen instance (never null).</returns>
        StreamAttribute CreateSplashScreen(ScreenSettings screen)
        {
            // Bounds are computed once, at creation. Later moves go through TestProject in the
            // screen-change handler.
            Rectangle bounds = GetSplashScreenBounds(screen);

            return new StreamAttribute(trace, screen, bounds)
            {
                WindowStartupLocation = WindowStartupLocation.Manual,
                ShowInTaskbar = false,
                Owner = Application.Current.MainWindow
            };
        }

        /// <summary>
        /// On Windows Embedded this only shuts the application down. On other systems it restarts
        /// the process. Both run synchronously on the dispatcher at Send priority.
        /// </summary>
        void OnMaximumMemoryUseExceeded(object sender, EventArgs e)
        {
            if (ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // A null main window means start-up never got as far as CreateMainWindow, so
                    // nothing is shut down and only an error is logged.
                    if (Application.Current.MainWindow != null)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Maximum memory use exceeded - requesting a restart.");
                        Application.Current.Shutdown();
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "OnMaximumMemoryUseExceeded: Failed to shutdown SSS as App.MainWindow == null");
                    }
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(Restart), System.Windows.Threading.DispatcherPriority.Send);
            }
        }

        static void OnNowDiscoverable(object sender, NowDiscoverableEventArgs e)
        {
            // Forwards the local endpoint reported by the network database once the process has
            // become discoverable.
            DiskResolver.NavigatePane.ToggleContext(e.LocalInformationEndpoint);
        }

        /// <summary>
        /// A file counts as a log chunk only if its extension is exactly ".zip" (case-sensitive)
        /// and its name contains "_Cont" or starts with "SyslogMessages". For example,
        /// "Session_Cont2.zip" counts, while "SyslogMessages.ZIP" does not.
        /// </summary>
        static bool IsLogChunkFile(FileInfo file)
        {
            if (!file.Extension.Equals(".zip"))
            {
                return false;
            }

            var chunksOfSessionLog = file.Name.Contains(@"_Cont");
            var sysLogArchive = file.Name.StartsWith("SyslogMessages");

            return chunksOfSessionLog || sysLogArchive;
        }

        static void OnLogDirectorySizeExceeded(object sender, EventArgs e)
        {
            // The trim runs on the thread pool so the monitor's callback returns at once.
            // TrimOldLogFiles catches every exception, so the task never faults.
            Task.Run(() => TrimOldLogFiles());
        }

        /// <summary>
        /// Deletes matching chunk files, oldest first by creation time, until their combined disk
        /// size is no more than maxChunkSize.
        /// </summary>
        static void TrimOldLogFiles()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("TrimOldLogFiles");

                var logDirectory = new DirectoryInfo(SystemFilePaths.CurrentLogFileDir);

                if (logDirectory.Exists)
                {
                    var files = logDirectory.EnumerateFiles()
                                             .Where(IsLogChunkFile)
                                             .ToList();

                    if (files.Count > 0)
                    {
                        // Sizes are converted with FileLengthToDiskSize, both for the total and
                        // for each file, so the subtraction below stays consistent with this
                        // starting figure.
                        var totalSize = FileSizeUtils.FileLengthToDiskSize(files.Sum(f => f.Length));

                        trace.TraceInformation("Total log file chunk size is now {0} B. Deleting oldest chunks.",
                            totalSize);

                        // Sorted ascending by CreationTime, so the oldest chunk is deleted first;
                        // files with equal times compare as equal.
                        files.Sort((first, second) =>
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

                        int i;
                        // Example: four chunks with a disk size of 4 MiB each give 16 MiB.
                        // Deleting the oldest leaves 12 MiB, the next leaves 8 MiB, and the loop
                        // stops with i = 2.
                        for (i = 0; totalSize > maxChunkSize && i < files.Count; i++)
                        {
                            var fileSize = FileSizeUtils.FileLengthToDiskSize(files[i].Length);

                            try
                            {
                                trace.TraceInformation("Deleting log file chunk {0}", files[i].Name);

                                files[i].Delete();
                            }
                            catch (Exception e)
                            {
                                trace.TraceEvent(TraceEventType.Error, 0,
                                    "TrimOldLogFiles: Cannot delete file {0} with: {1}.", files[i].Name, e);
                            }

                            // Subtracted whether or not the delete succeeded, so i counts attempts
                            // and the loop still ends when the files run out.
                            totalSize -= fileSize;
                        }

                        // i is 0 only when the first check already failed, which means the total
                        // did not exceed maxChunkSize when the trim started.
                        if (i > 0)
                        {
                            trace.TraceInformation("Deleted {0} log file chunk(s). Size is now {1} B.", i,
                                totalSize);
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Warning, 0,
                                "Unable to delete any log file chunks. Size is {0} B.", totalSize);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "TrimOldLogFiles failed with: {0}", ex);
            }
            finally
            {
                // Runs in finally, so the debug name is cleared on every path out.
                ThreadManager.ClearDebugName();
            }
        }

        static void ShowInit()
        {
            initTimer.Show();
        }

        static void RunCommandInterpreter()
        {
            ThreadManager.Add();
            // Blocks for as long as the interpreter loop runs, which keeps this background thread
            // occupied.
            Singleton<Interp>.Instance.CmdInterpLoop(null, null);
        }

        /// <summary>
        /// Logs the exception. When UnhandledExceptionsTerminateProcess is false, the process ends
        /// at once with exit code 1.
        /// </summary>
        static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                var exception = e.ExceptionObject as Exception;
                trace.TraceEvent(TraceEventType.Critical, 0,"Unhandled Exception: {0}", exception);
                
            }
            catch(Exception)
            {
                // If logging itself fails and the runtime is meant to terminate the process
                // anyway, the logging error is rethrown instead of being swallowed.
                if (UtilsProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }

            if (!UtilsProcessUtil.UnhandledExceptionsTerminateProcess)
            {
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Logs the task exception. When UnhandledExceptionsTerminateProcess is false, the
        /// exception is marked observed so the runtime does not escalate it.
        /// </summary>
        static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Critical, 0, "Unobserved task exception: {0}", e.Exception);                
            }
            catch (Exception)
            {
                if (UtilsProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }

            if (!UtilsProcessUtil.UnhandledExceptionsTerminateProcess)
            {
                // Do not exit.
                e.SetObserved();
            }
        }

        /// <summary>
        /// Creates a zero-sized window with no screen as the application's main window.
        /// </summary>
        void CreateMainWindow()
        {
            var rect = new Rectangle(0, 0, 0, 0);
            Application.Current.MainWindow = new StreamAttribute(trace, null, rect);

            // Show followed by Hide leaves a created but hidden window. ConfirmExit wraps its
            // native handle, and splash windows use it as their owner.
            Application.Current.MainWindow.Show();
            Application.Current.MainWindow.Hide();
        }

        bool HasTimedOut()
        {
            // True once more than five minutes have passed since InsertProject set _startTime.
            return DateTime.Now - _startTime > splashScreenTimeout;
        }

        /// <summary>
        /// Closes all open splash screens.
        /// </summary>
        void CloseSplashScreens()
        {
            lock (splashScreens)
            {
                // Iterates a copy, because removing from the list while enumerating it directly
                // would throw.
                foreach (var splashScreen in splashScreens.ToArray())
                {
                    splashScreen.Close();
                    splashScreens.Remove(splashScreen);
                }

                // Only reachable if a Remove did not take the item out of the list.
                if (splashScreens.Any())
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "Not all splash screens were closed.");
                }
            }
        }

        /// <summary>
        /// Records the overall start up progress and updates the splash screens on the dispatcher thread.
        /// Once 100% is reached the splash screens are closed.
        /// </summary>
        /// <param name="progress">A percentage value between 0 and 100.</param>
        void SetProgress(int progress)
        {
            // Set before the dispatcher call, so the splash timer counts the report even if the UI
            // update fails.
            _progressUpdated = true;
            _progress = progress;

            // Invoke blocks the reporting thread until the splash windows are updated. Send is the
            // highest dispatcher priority.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (Application.Current.MainWindow != null)
                {
                    try
                    {
                        // Example: a report of 100 or more closes the splash screens and stops
                        // following screen changes, while 40 only updates the percentage on each
                        // open window.
                        if (progress >= 100)
                        {
                            //Once we've reached 100% we don't need to update the splash screens any more.
                            ScreenConfiguration.Instance.OnScreenChanged -= ScreenConfigurationOnScreenChanged;

                            bool anySplashScreens;

                            lock (splashScreens)
                            {
                                anySplashScreens = splashScreens.Any();
                            }

                            if (anySplashScreens)
                            {
                                trace.TraceEvent(TraceEventType.Information, 0, "Closing splash screens as progress has reached {0}% after {1:mm\\:ss\\.f}",
                                    progress, DateTime.Now - _startTime);

                                CloseSplashScreens();
                            }
                            else
                            {
                                trace.TraceEvent(TraceEventType.Information, 0,  "Overall progress has reached {0}% after {1:mm\\:ss\\.f} but splash screens have already closed.",
                                    progress, DateTime.Now - _startTime);
                            }
                        }
                        else
                        {
                            //Update progress in progress indicator windows
                            lock (splashScreens)
                            {
                                foreach (var splashScreen in splashScreens)
                                {
                                    splashScreen.InsertProject(progress);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors are swallowed so that a failed splash update does not propagate
                        // back into the sequencer that reported the progress.
                        trace.TraceEvent(TraceEventType.Information, 0, $"StartProgress: Unexpected error encountered: {e}");
                    }
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "StartProgress: Failed as App.MainWindow was found to be null");
                }
            }, System.Windows.Threading.DispatcherPriority.Send);
        }

        /// <summary>
        /// Connects the sequencer to this class: its progress reports reach SetProgress, and its
        /// shutdown event reaches OnShutdownRequested.
        /// </summary>
        void InitStartSequencer()
        {
            try
            {
                DiskResolver.NavigatePane.DetachActivity(new SolutionStack(SetProgress));
                DiskResolver.NavigatePane.userDataID += OnShutdownRequested;
            }
            catch (Exception e)
            {
                // A failure is only logged. Start-up continues, but no progress or shutdown events
                // will arrive.
                trace.TraceEvent(TraceEventType.Error, 0, "InitStartSequencer: exception: " + e);
            }
        }

        void OnShutdownRequested(object sender, DiskResolver.RegistryCollection e)
        {
            // Passes both flags straight through. Remote requests skip the confirmation dialog in
            // Exit.
            ExitOnDispatcherThread(e.ShutdownAfterExit, e.RemoteShutdown);
        }

        /// <summary>
        /// Exits on the dispatcher thread.
        /// </summary>
        /// <param name="shutdownAfterExit">Whether to power off after exiting.</param>
        /// <param name="remoteShutdown">Whether this is a remote shut down.</param>
        void ExitOnDispatcherThread(bool shutdownAfterExit, bool remoteShutdown)
        {
            try
            {
                // Marshals the exit onto the dispatcher synchronously. A null main window means
                // start-up did not finish, so nothing is done.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (Application.Current.MainWindow != null)
                    {
                        try
                        {
                            Exit(shutdownAfterExit, remoteShutdown);
                        }
                        catch (Exception e)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "ExitOnDispatcherThread: Failed with exception: {0}", e);
                        }
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "ExitOnDispatcherThread: Failed as App.MainWindow was found to be null");
                    }
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            catch (Exception e)
            {
                // Catches failures of Invoke itself, for example if the dispatcher can no longer
                // accept work.
                trace.TraceEvent(TraceEventType.Error, 0, "ExitOnDispatcherThread: Got exception invoking: {0}", e);
            }
        }

        /// <summary>
        /// Exits without powering off.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void EnableFile(object sender, EventArgs e)
        {
            // Not treated as remote, so Exit may ask the user for confirmation.
            ExitOnDispatcherThread(false, false);
        }

        /// <summary>
        /// Runs on the dispatcher. It closes the sequencer, waits for output to flush, shuts the
        /// application down, records the exit and, if asked, powers the machine off.
        /// </summary>
        void Exit(bool shutdownAfterExit, bool isRemoteShutdown)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Exit: called with shutdownAfterExit {0}, isRemoteShutdown {1}", shutdownAfterExit, isRemoteShutdown);

            // Protect against re-entry
            if (_exiting)
            {
                // We're in the process of exiting already so do nothing
                return;
            }

            // Set before the confirmation dialog, so a second request that arrives while the
            // dialog is open returns at once.
            _exiting = true;

            // The loop body runs exactly once. The else branch clears _exiting so that a later
            // request can try again.
            do //Allow the user to cancel shutdown
            {
                if (isRemoteShutdown || ConfirmExit())
                {
                    trace.TraceEvent(TraceEventType.Critical, 0, "Exit: is exiting with shutDownAfterExit {0}, isRemoteShutdown {1}", shutdownAfterExit, isRemoteShutdown);

                    if (!_exited)
                    {
                        _exited = true;
                        // The sequencer is told to close. The second argument is true only for
                        // local exits, and the third says whether power-off follows.
                        DiskResolver.NavigatePane.ClosePath(false, !isRemoteShutdown, shutdownAfterExit);
                    }

                    //Give a chance for readouts to flush
                    int before = Environment.TickCount;

                    // TickCount is read before and after so the actual wait is traced.
                    TelnetAndSeverityInit.WaitForOutputToComplete(30000);

                    int after = Environment.TickCount;

                    trace.TraceEvent(TraceEventType.Information, 0, "Exit: waited {0} for output to be output", after - before);

                    try
                    {
                        FileSystemFuncs.DiskMgr.Dispose();
                        // Shutdown returns and this method carries on, so the event log entry,
                        // power-off and trace end below still run.
                        Application.Current.Shutdown();
                    }
                    catch (Exception e)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Exit: error calling Close(): {0}", e);
                    }

                    // Not inside the try, so an event log failure here propagates to the catch in
                    // ExitOnDispatcherThread and skips power-off.
                    LogWindowsEvent("SSS with ID " + instanceId + " exiting");

                    if (shutdownAfterExit)
                    {
                        // A local exit waits six seconds in total before power-off; a remote one
                        // waits one second.
                        Thread.Sleep(1000);

                        if (!isRemoteShutdown)
                        {
                            //Allow time for a response to be sent before we hit the power.
                            Thread.Sleep(5000);
                        }

                        trace.TraceEvent(TraceEventType.Critical, 0, "REQUESTING SYSTEM POWER OFF!");
                        PowerManagement.PowerOff();
                    }

                    // Runs last, after the power-off request, so the power-off message is still
                    // traced.
                    trace.End();
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "Exit: Not exiting after all.");
                    _exiting = false;
                }
            } while (false);
        }

        /// <summary>
        /// Returns true without asking when running on a console, when the application is already
        /// shutting down, or when there is no main window. Otherwise the user must answer Yes.
        /// </summary>
        static bool ConfirmExit()
        {
            if (!TempestUtils.ProcessUtil.IsOnAConsole && !LifetimeManagement.ApplicationIsShuttingDown)
            {
                if (Application.Current.MainWindow != null)
                {
                    var mainWindow = new System.Windows.Forms.NativeWindow();
                    // Wraps the hidden main window's handle so the dialog has an owner.
                    mainWindow.AssignHandle(new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle);

                    try
                    {
                        if (LineInvoker.DisconnectEditor(mainWindow, "Are you sure you want to exit the application?", "Contoso") != System.Windows.Forms.DialogResult.Yes)
                        {
                            trace.TraceEvent(TraceEventType.Information, 0, "ConfirmExit: User chose not to shut down.");
                            return false;
                        }
                    }
                    finally
                    {
                        // Released in finally so the wrapper never keeps the handle, whichever way
                        // the dialog returns.
                        mainWindow.ReleaseHandle();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the text to the Windows Application event log under this source, and to the
        /// trace.
        /// </summary>
        static void LogWindowsEvent(string text)
        {
            using (var log = new System.Diagnostics.EventLog("Application"))
            {
                // The source is registered on first use. Checking and creating event sources can
                // throw without enough rights, and any such exception reaches the caller.
                if (!System.Diagnostics.EventLog.SourceExists("SystemStartSequencer"))
                {
                    System.Diagnostics.EventLog.CreateEventSource("SystemStartSequencer", "Application");
                }

                //Adds the message to the Windows event log as well as the trace output.
                log.Source = "SystemStartSequencer";
                log.WriteEntry(text);
                trace.TraceInformation(text);
            }
        }

        void AddTerminalCommands()
        {
            // Both arguments are optional. SafeShutDownCommand supplies defaults when they are
            // left out.
            Singleton<Interp>.Instance.AddCmd(new Cmd("SafeShutDown", "[poweroff t/f] [remote t/f] Safely shut the console down.", SafeShutDownCommand,
                new Argument[]
                {
                    new OptionalArgument("poweroff", "Should we power off after shutting down t/f?"),
                    new OptionalArgument("remote", "Should we treat this as a remote shut down t/f?"),
                }));
        }

        static void AddShowInitCommand()
        {
            Singleton<Interp>.Instance.AddCmd(new Cmd("SHOWinit", "Show how long init took", new CmdDelegate(ShowInit)));
        }

        /// <summary>
        /// Command to shutdown the console either from SSS itself or remotely.
        /// </summary>
        void SafeShutDownCommand(UserArgumentValues args)
        {
            // Defaults to powering off. A bare "SafeShutDown" therefore means power off, not
            // remote, and goes through the confirmation check.
            var powerOff = true;

            if (args.ArgumentIsPresent("poweroff"))
            {
                // The parsed value is written into powerOff through the out parameter, replacing
                // the default.
                args.GetBoolValueForArgument("poweroff", out powerOff);
                Console.WriteLine(string.Format("Shutdown from terminal: User specified poweroff: {0}", powerOff));
            }

            var remote = false;

            if (args.ArgumentIsPresent("remote"))
            {
                args.GetBoolValueForArgument("remote", out remote);
                Console.WriteLine(string.Format("Shutdown from terminal: User specified remote: {0}", remote));
            }

            Console.WriteLine(string.Format("Shut down from terminal command with powerOff: {0} remote: {1}", powerOff, remote));

            // Terminal requests use the same dispatcher route as the other exit paths, including
            // the re-entry guard.
            ExitOnDispatcherThread(powerOff, remote);
        }

        /// <summary>
        /// Reached from OnMaximumMemoryUseExceeded on systems other than Windows Embedded.
        /// </summary>
        void Restart()
        {
            if (Application.Current.MainWindow != null)
            {
                // The new process starts before this one has gone. Without this release it would
                // find the mutex held, report another instance and shut down.
                appMutex.ReleaseMutex();
                appMutex.Dispose();

                // Following per http://stackoverflow.com/questions/3132484/programmatically-restart-a-wpf-application
                System.Windows.Forms.Application.Restart();
                // Ends this instance after the replacement has been launched.
                Application.Current.Shutdown();
            }
            else
            {
                // Same gate as the other dispatcher actions: without a main window nothing is
                // restarted.
                trace.TraceEvent(TraceEventType.Error, 0, "OnMaximumMemoryUseExceeded: Failed to shutdown SSS as App.MainWindow == null");
            }
        }
    }
}
