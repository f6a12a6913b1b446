using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Forms;
using PRIRORA.Severity;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.TempestUtils;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.TalbeVik.Platform;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Diagnostics;
using PRIRORA.Diagnostics.Platform;
using PRIRORA.CmdInterp;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Timer = System.Windows.Forms.Timer;

namespace SystemStartSequencer
{
    class DirectoryLayout
    {
        private readonly List<ConfigQueue> uriCache = new List<ConfigQueue>();
        /// <summary>
        /// Five minutes after start, the splash timer closes the splash screens whatever progress
        /// has been reported.
        /// </summary>
        private readonly TimeSpan lockID = new TimeSpan(0,5,0);
        private int previousKeywords;
        private bool lockInstance;
        private bool versionToken;
        private bool optionsSet;
        private DateTime dataToken;

        private Mutex nextOutput;
        private static readonly InitTimer urlCollection = new InitTimer();
        private static readonly SeverityTraceSource keywordsEnabled = new SeverityTraceSource("SystemStartSequencer.App", SourceLevels.All);

        /// <summary>
        /// A random hex value (in string form) to identify this particular process invocation. Used to detect
        /// to which invocation particular command line requests should be sent.
        /// </summary>
        private static readonly string activeData = $"0x{new Random().Next():x8}";

        /// <summary>
        /// 10Mb => max ~50Mb of logs across 5 chunks.
        /// </summary>
        private const long nameCount = 10 * 1048576;

        /// <summary>
        /// Once the app has loaded, we start a 60s timeout to move splash screen progress forward.
        /// </summary>
        private const int sessionCache = 60000;

        static DirectoryLayout()
        {
            ListThreads.Init();
        }

        public void CopyEmulator(StartupEventArgs nextOutput)
        {
            var severityStarted = false;
            try
            {
                dataToken = DateTime.Now;

                // If we do not enforce the use of Global\ on our global Mutex, the mutex will exist in the
                // individual user name spaces of each user on a Windows Terminal Server installation.
                this.nextOutput = new Mutex(true, "Global\\PrivoLin_SystemStartSequencer", out bool verifyDebuggerList);
                if (!verifyDebuggerList)
                {
                    // Another instance is already running
                    Console.WriteLine("Another instance of related software is running.");
                    MessageBox.Show("Another instance of related software is running.", "PrivoLin");

                    Application.Current.Shutdown();
                    return;
                }

                // On a console, the app pauses for a second so that a logoff or shutdown already
                // under way is noticed before anything starts.
                if (PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole)
                {
                    Thread.Sleep(1000);
                    if (PRIRORA.UtilsLib.Platform.LifetimeManagement.SessionIsEnding)
                    {
                        Application.Current.Shutdown();
                        return;
                    }
                }

                urlCollection.ShowProgress(keywordsEnabled);

                // Minor initialisation operations.
                urlCollection.Init("Check For Hidden Flag", () => ConnectStub(nextOutput.Args));
                urlCollection.Init("Add Terminal Commands", ExtractBookmark);
                urlCollection.Init("Set Culture", () => Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB"));
                urlCollection.Init("Register For Unhandled Exceptions", () =>
                {
                    AppDomain.CurrentDomain.UnhandledException += ListOptions;
                    TaskScheduler.UnobservedTaskException += CloseAction;
                });
                urlCollection.Init("Read XML configuration", Singleton<OptionsFactory>.Instance.HidePath);
                urlCollection.Init("Init From Product Platform", BookmarkLoader.ShowPage);
                urlCollection.Init("Loading screen configuration if provided ", ImageInfo.ShowPage);

                // Start the Command Interpreter so we can do things on the console. Do not wait for it to be
                // initialised before continuing to avoid a potential deadlock.
                urlCollection.Init("Telnet & Severity", () => TelnetAndSeverityInit.InitTelnetAndSeverity("SystemStartSequencer", PRIRORA.UtilsLib.ProcessUtil.IsInDevelopmentMode, 2330, false, null));

                // Something of an anomaly this one, but it just starts things up, so it does not hurt to do it early, even though
                // things listed below this that depend upon Severity (such as much of the network code, especially the NetworkDatabase) will also ensure
                // it's initialised, but only once they're actually used. This is less of an issue in SSSCore where Severity is started when it gets a Start request,
                // which it would get pretty quickly after it had started up.
                urlCollection.Init("Start Severity", () => keywordsEnabled.Begin(PRIRORA.TempestUtils.ProcessUtil.GetSystemInformationString()));
                // The flag is set only once Severity has started, so the catch below knows whether
                // tracing works or it must fall back to the console.
                severityStarted = true;

                urlCollection.Init("Log Windows Event", () => EditView("SSS with ID " + activeData + " starting"));
                keywordsEnabled.TraceEvent(TraceEventType.Information, 0, $"Running as admin: {(PRIRORA.UtilsLib.Platform.ProcessUtil.IsAdministrator() ? "True" : "False")}");

                if (PRIRORA.UtilsLib.Platform.ProcessUtil.IsRunningOnWindowsEmbedded)
                {
                    keywordsEnabled.TraceEvent(TraceEventType.Information, 0, $"Windows Embedded version: {PRIRORA.TempestUtils.ProcessUtil.WindowsEmbeddedVersion(keywordsEnabled)}");
                }

                urlCollection.Init("Test Windows Timer Consistency", () => new WinTimerTest(0.2).RunTestAsync());

                // Start network discovery early as the protocol needs to be up and running long before the main window
                // is loaded.
                urlCollection.Init("Detect Adapters", () => Singleton<NetworkAdapters>.Instance.DetectAdapters(DetectionScope.All, false, false, false));
                // This is quite time consuming.
                urlCollection.Init("Start Network Database Discovery", () => NetworkDatabase.Instance.StartDiscovering(NetworkComponentType.Console | NetworkComponentType.Server));

                // Note: Kept in between network init so that when we analyse log files, we can get a sense of 
                // how long things are taking.
                keywordsEnabled.TraceEvent(TraceEventType.Information, 0, $"System Start Sequencer starting with command line {Environment.CommandLine}");

                // The archive budget depends on the platform: 1024L * 1024 * 1024 (1Gb) on a
                // console and 128L * 1024 * 1024 (128Mb) elsewhere. The L suffix keeps the
                // products in long arithmetic.
                urlCollection.Init("Archive Logs", () => LogFileArchiver.ArchiveLogs(PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole ? 1024L * 1024 * 1024 : 128L * 1024 * 1024, null));
                urlCollection.Init("File Size Monitor", () => Singleton<FileSizeMonitor>.Instance.StartMonitoringDirectory(SystemFilePaths.CurrentLogFileDir, AttachActivity, nameCount, UpdateToolbox));

                // Ensure any requests from the command server will be delivered to the Command Handler
                urlCollection.Init("Start Cmd Interp", () =>
                {
                    // Start the Cmd Interp loop on its own thread so that we can listen to the Command Server port
                    var thread = new Thread(BuildDrive)
                    {
                        Name = "Command Interpreter",
                        IsBackground = true
                    };
                    ThreadManager.Add(thread);
                    thread.Start();
                });

                // Mark this as the Main thread 
                urlCollection.Init("Add Main Thread To ThreadManager", () =>
                {
                    ThreadManager.Add((string)null);
                    Thread.CurrentThread.Name = "Main";
                });
                urlCollection.Init("Add Thread Commands", ListThreads.AddCommands);
                urlCollection.Init("Thread Test", () => new ThreadTest(0, true));

                // The main window has to exist before the splash screens are built, because it
                // becomes their Owner and the progress and exit handlers check it for null.
                urlCollection.Init("Create Main Window", ShowForm);

                urlCollection.Init("Force GC2", () => GarbageTest.ForceGc2("Init", true));
                urlCollection.Init("Garbage Test", () =>
                {
                    const long value = 409600 * 1024; // 400Mb
                    const long maximumChunkCount = 367001600; // 350Mb
                    // 85% of the 350Mb ceiling, kept as a whole number: 367001600 * 0.85 =
                    // 311951360 bytes, about 297.5Mb.
                    const long maximumAfterGcChunkCount = (long)(maximumChunkCount * 0.85);
                    const long managedMemoryTarget = 1024 * 25 * 1024; // 25Mb
                    const long unmanagedHeapTarget = 1024 * 100 * 1024; // 100Mb
                    new GarbageTest(value, maximumChunkCount, maximumAfterGcChunkCount, managedMemoryTarget, unmanagedHeapTarget);
                    GarbageTest.MaximumMemoryUseExceeded += IncreaseEmulator;
                });

                urlCollection.Init("Make Discoverable", () =>
                {
                    NetworkDatabase.Instance.NowDiscoverable += RebuildToolbar;
                    NetworkDatabase.Instance.MakeDiscoverable();
                });
                urlCollection.Init("Add ShowInit Command", () => Singleton<Interp>.Instance.AddCmd(new Cmd("SHOWinit", "Show how long init took", LoadContext)));
                urlCollection.Init("Set Up Splash Screens", LoadRegistry);
                urlCollection.Init("Move Mouse To Bottom Left", PublishBuilder);

                // Last in list as it can kill the app
                urlCollection.Init("Init Start Sequencer", TestMemory);

                urlCollection.Init("Register for Screen Changes", () => ScreenConfiguration.Instance.OnScreenChanged += BuildTextFile);

                // Get Severity telling us via the event log that it has started.
                keywordsEnabled.StatupComplete(dataToken);
            }
            catch (Exception e)
            {
                if (severityStarted)
                {
                    keywordsEnabled.TraceEvent(TraceEventType.Critical, 0, $"Failed to start with exception: {e}");
                }
                else
                {
                    Console.WriteLine($"Failed to start with exception: {e}");
                }
                Application.Current.Shutdown();
            }
        }

        private void BuildTextFile(ScreenSettings nextOutput, ScreenOperation urlCollection)
        {
            if (urlCollection == ScreenOperation.Add)
            {
                try
                {
                    keywordsEnabled.TraceEvent(TraceEventType.Information, 0, "Screen Changed: Rechecking if applications should be started");
                    MethodProvider.BuildTextFile.ListOptions(HidePath);
                }
                catch (Exception e)
                {
                    keywordsEnabled.TraceEvent(TraceEventType.Error, 0, $"Screen Changed: exception: {e}");
                }
            }
        }

        /// <summary>
        /// Without -h, or if the current application is not an IconStack, nothing happens.
        /// </summary>
        private void ConnectStub(string[] nextOutput)
        {
            // Hide the splash screen if -h is found:
            if (nextOutput.Any(e => e == "-h"))
            {
                if (Application.Current is IconStack app)
                {
                    app.SplitPackage.Visible = false;
                }
            }
        }

        private void PublishBuilder()
        {
            // Move the mouse cursor to the bottom left of the task bar. This can be annoying in general, but
            // keeping the mouse still during the main part of the startup reduces the likelihood of unexpected
            // mouse movement triggering the screen saver.
            if (PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole)
            {
                keywordsEnabled.TraceEvent(TraceEventType.Information, 0, "Moving mouse cursor to bottom left of screen: " +
                    $"System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left: {System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left} " +
                    $"System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom: {System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom} ");
                Win32API.SetCursorPos(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom);
            }
        }

        private void LoadRegistry()
        {
            // show each screen splash screen
            // "forceloadsplashscreen" is in the config file, args node
            var forceLoadSplashScreen =
                Singleton<OptionsFactory>.Instance.ArgumentXElements?.SelectMany(e => e.Attributes())
                    .Select(attribute => new {attribute = attribute})
                    .Where(e => e.attribute.Name == "SplashScreen" && e.attribute.Value == "false")
                    .Select(e => e.attribute).Any();

            if (Singleton<OptionsFactory>.Instance.ArgumentXElements == null)
            {
                keywordsEnabled.TraceEvent(TraceEventType.Error, 0, "ArgumentXElements is null - maybe no <args> in the SSS config? Defaulting to showing splash screens.");
            }

            // When ArgumentXElements is null, forceLoadSplashScreen is null rather than false. The
            // != true test therefore still shows the splash screens, which matches the logged
            // default.
            if (forceLoadSplashScreen != true)
            {
                ScreenConfiguration.Instance.OnScreenChanged += LoadCondition;

                foreach (var screen in ScreenConfiguration.Instance.GetScreens())
                {
                    if (ReduceCommand(screen))
                    {
                        var lastCpuAffinity = DetachDeployment(screen);
                        lastCpuAffinity.Show();
                        lock (uriCache)
                        {
                            uriCache.Add(lastCpuAffinity);
                        }
                    }
                }
            }
            
            var firstFocusedControl = new Timer {Interval = sessionCache};
            firstFocusedControl.Tick += (nextOutput, urlCollection) =>
            {
                // The timer fires every sessionCache ms. Splash screens close if no HidePath call
                // arrived since the last tick, or once lockID has passed since start. Resetting
                // optionsSet afterwards means every tick checks only the interval just ended.
                if (!optionsSet || RemoveNetwork())
                {
                    firstFocusedControl.Stop();
                    ScreenConfiguration.Instance.OnScreenChanged -= LoadCondition;
                    bool initialFocusCalled;
                    lock (uriCache)
                    {
                        initialFocusCalled = uriCache.Any();
                    }
                    if (initialFocusCalled)
                    {
                        // This message is worked out again after closing. If the inactivity branch
                        // fired before the timeout, it reports inactivity.
                        keywordsEnabled.TraceEvent(TraceEventType.Warning, 0, $"Closing splash screens due to {(RemoveNetwork() ? "timeout" : "progress inactivity.")}");
                        ChangeAspect();
                    }                        
                }
                
                // This runs on every tick, even after the timer has been stopped.
                optionsSet = false;
            };
            firstFocusedControl.Start();
        }

        private bool ReduceCommand(ScreenSettings nextOutput)
        {
            // The first term is true until progress reaches 100. After that, screens added later
            // are shown only on the primary screen or on embedded products.
            return previousKeywords < 100 // Not showing progress (we show regardless, intentionally, on embedded products, hence next condition)
                    || PRIRORA.UtilsLib.Platform.ProcessUtil.IsRunningOnWindowsEmbedded || nextOutput.Primary;
        }

        private static Rectangle Hide(ScreenSettings nextOutput)
        {
            if (PRIRORA.UtilsLib.Platform.ProcessUtil.IsRunningOnWindowsEmbedded) // We always show the splash when running on a product platform:
            {
                // Splash screen should occupy the whole of the screen on a product platform
                return nextOutput.Bounds;
            }

            var workAreaWidth = (int) SystemParameters.WorkArea.Width;
            var workAreaHeight = (int) SystemParameters.WorkArea.Height;
            // The window is 1/2.4 of the work area on each side and centred. For a 1920x1040 work
            // area that gives 800x433 at (560, 303).
            var width = (int) (workAreaWidth/2.4);
            var height = (int) (workAreaHeight/2.4);
            var top = (workAreaHeight - height)/2;
            return new Rectangle((workAreaWidth - width)/2, top, width, height);
        }

        private void LoadCondition(ScreenSettings nextOutput, ScreenOperation urlCollection)
        {
            // Screen-change events can arrive off the UI thread. Handling is re-posted to the
            // dispatcher because the splash windows have to be created and closed there.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => LoadCondition(nextOutput, urlCollection)));
                return;
            }

            keywordsEnabled.TraceEvent(TraceEventType.Information, 0, $"Screen configuration changed. {urlCollection}");
            lock (uriCache)
            {
                try
                {
                    // The matches are copied into an array first, so the Remove branch can take
                    // items out of uriCache while looping over them.
                    var builderQueues = uriCache.Where(e => e.ScreenDeviceId == nextOutput.DeviceId).ToArray();

                    switch (urlCollection)
                    {
                        case ScreenOperation.Add:
                            if (ReduceCommand(nextOutput))
                            {
                                var keywordsEnabledWindow = DetachDeployment(nextOutput);
                                keywordsEnabledWindow.Show();
                                // A splash added late starts at the last progress value seen, not
                                // at zero.
                                keywordsEnabledWindow.CopyEmulator(previousKeywords);
                                uriCache.Add(keywordsEnabledWindow);
                            }
                            break;

                        case ScreenOperation.Remove:
                            foreach (ConfigQueue window in builderQueues)
                            {
                                window.Close();
                                uriCache.Remove(window);
                            }
                            break;

                        case ScreenOperation.Edit:
                            foreach (ConfigQueue window in builderQueues)
                            {
                                Rectangle screenBounds = Hide(nextOutput);
                                window.BuildTextFile(screenBounds);
                            }
                            break;

                        default:
                            keywordsEnabled.TraceEvent(TraceEventType.Warning, 0, $"Unknown screen operation {urlCollection}");
                            break;
                    }
                }
                catch (Exception e)
                {
                    keywordsEnabled.TraceEvent(TraceEventType.Error, 0, $"Exception during screen configuration change: {e}");
                }
            }
        }

        private ConfigQueue DetachDeployment(ScreenSettings nextOutput)
        {
            Rectangle screenBounds = Hide(nextOutput);
            return new ConfigQueue(keywordsEnabled, nextOutput, screenBounds)
            {
                WindowStartupLocation = WindowStartupLocation.Manual,
                ShowInTaskbar = false,
                Owner = Application.Current.MainWindow
            };
        }

        /// <summary>
        /// On embedded products the app only shuts down. Elsewhere it releases the single-instance
        /// mutex and restarts itself.
        /// </summary>
        private void IncreaseEmulator(object nextOutput, EventArgs urlCollection)
        {
            if (PRIRORA.UtilsLib.Platform.ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                // No need to close the application, that has already triggered. Closing will actually cause issues restarting the system.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (Application.Current.MainWindow != null)
                    {
                        keywordsEnabled.TraceEvent(TraceEventType.Error, 0, "Maximum memory use exceeded - requesting a restart.");
                        Application.Current.Shutdown();
                    }
                    else
                    {
                        keywordsEnabled.TraceEvent(TraceEventType.Error, 0, "OnMaximumMemoryUseExceeded: Failed to shutdown SSS as App.MainWindow == null");
                    }
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(ReplaceContext, System.Windows.Threading.DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// Appease compiler - unhandled event on update of network database.
        /// </summary>
        private static void RebuildToolbar(object nextOutput, NowDiscoverableEventArgs urlCollection)
        {
            MethodProvider.BuildTextFile.DeleteProject(urlCollection.LocalInformationEndpoint);
        }

        /// <summary>
        /// Don't delete the log chunk that is currently being written (which may or may not actually exist).
        /// And ignore anything that isn't a log chunk or a zip file.
        /// </summary>
        private static bool AttachActivity(FileInfo nextOutput)
        {
            // The extension check is case-sensitive, so a file ending ".ZIP" is never counted or
            // deleted. Only zip files whose names contain "_Cont" or start with "SyslogMessages"
            // take part.
            if (!nextOutput.Extension.Equals(".zip")) return false;

            var isLogFile = nextOutput.Name.Contains("_Cont");
            var isSysLogMessages = nextOutput.Name.StartsWith("SyslogMessages");

            return isLogFile || isSysLogMessages;
        }

        /// <summary>
        /// Invoke log file cleanup.
        /// </summary>
        private static void UpdateToolbox(object nextOutput, EventArgs urlCollection)
        {
            Task.Run(new Action(HideAction));
        }

        /// <summary>
        /// Delete old log chunk files so that we will never exceed <see cref="nameCount"/> across not more than 5 chunks.
        /// The chunk that is currently being written does not count toward the size.
        /// </summary>
        private static void HideAction()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("TrimOldLogFiles");

                // Delete old log chunk files so that we will never exceed 10Mb across 5 chunks.
                var currentLogFileInfo = new DirectoryInfo(SystemFilePaths.CurrentLogFileDir);
                if (currentLogFileInfo.Exists)
                {
                    var fileList = currentLogFileInfo.EnumerateFiles().Where(AttachActivity).ToList();
                    if(fileList.Count > 0)
                    {
                        // Size is in bytes => 1Mb = 1048576.
                        // Note: It is expected that the length computed from zip entries will be smaller than the actual file size. What the OS reports is the actual
                        // size on the media, which is always larger (sometimes a fair bit).
                        var size = FileSizeUtils.FileLengthToDiskSize(fileList.Sum(e => e.Length));
                        keywordsEnabled.TraceInformation("Total log file chunk size is now {0} B. Deleting oldest chunks.", size);

                        // Oldest first
                        fileList.Sort((e1, urlCollection) =>
                        {
                            if (e1.CreationTime < urlCollection.CreationTime) return -1;
                            if (e1.CreationTime > urlCollection.CreationTime) return 1;
                            return 0;
                        });

                        // As long as we need to, delete a chunk.
                        int i = 0;
                        // Files are deleted oldest first until the running total is no more than
                        // nameCount. A failed delete still subtracts its size, so the loop always
                        // ends after at most fileList.Count passes. The size reported afterwards
                        // may therefore be lower than what is actually left on disk.
                        for (; size > nameCount && i < fileList.Count; ++i)
                        {
                            var fi = fileList[i];
                            var fileSize = FileSizeUtils.FileLengthToDiskSize(fi.Length);
                            try
                            {
                                keywordsEnabled.TraceInformation("Deleting log file chunk {0}", fi.Name);
                                fi.Delete();
                            }
                            catch (Exception e)
                            {
                                keywordsEnabled.TraceEvent(TraceEventType.Error, 0, "TrimOldLogFiles: Cannot delete file {0} with: {1}.", fi.Name, e);
                            }

                            // The size subtracted is the disk size of that one file, so rounding
                            // up to whole disk blocks can differ slightly from the rounding
                            // applied to the total.
                            size -= fileSize;
                        }

                        if (i > 0)
                        {
                            keywordsEnabled.TraceInformation("Deleted {0} log file chunk(s). Size is now {1} B.", i, size);
                        }
                        else
                        {
                            keywordsEnabled.TraceEvent(TraceEventType.Warning, 0, "Unable to delete any log file chunks. Size is {0} B.", size);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                keywordsEnabled.TraceEvent(TraceEventType.Error, 0, "TrimOldLogFiles failed with: {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private static void LoadContext()
        {
            urlCollection.Show();
        }

        private static void BuildDrive()
        {
            ThreadManager.Add((string)null);
            Singleton<Interp>.Instance.CmdInterpLoop(null, null);
        }

        private static void ListOptions(object nextOutput, UnhandledExceptionEventArgs urlCollection)
        {
            try
            {
                var e = urlCollection.ExceptionObject as Exception;
                keywordsEnabled.TraceEvent(TraceEventType.Critical, 0, "Unhandled Exception: {0}", e);
            }
            catch (Exception)
            {
                // If logging itself throws, that exception is rethrown only when unhandled
                // exceptions already terminate the process. Otherwise the process exits with code
                // 1.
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

        private static void CloseAction(object nextOutput, UnobservedTaskExceptionEventArgs urlCollection)
        {
            try
            {
                keywordsEnabled.TraceEvent(TraceEventType.Critical, 0, "Unobserved task exception: {0}", urlCollection.Exception);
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
                // Marking the exception observed keeps it from escalating, but only in the mode
                // where unhandled exceptions do not end the process.
                urlCollection.SetObserved();
            }
        }

        // Create a main window so that WPF is happy, and hide it immediately
        private void ShowForm()
        {
            // A zero-sized window with no screen acts only as the required WPF main window. It is
            // shown once and then hidden.
            var screenBounds = new Rectangle(0, 0, 0, 0);
            Application.Current.MainWindow = new ConfigQueue(keywordsEnabled, null, screenBounds);
            Application.Current.MainWindow.Show();
            Application.Current.MainWindow.Hide();
        }

        private bool RemoveNetwork()
        {
            // Elapsed time is measured with DateTime.Now, so a wall-clock change can shift the
            // timeout.
            return DateTime.Now - dataToken > lockID;
        }

        private void ChangeAspect()
        {
            // Then stop the splash screen
            lock (uriCache)
            {
                // The loop runs over a copy, so removing items during it is allowed. Close may
                // raise an event that changes uriCache; the lock is re-entrant on the same thread.
                foreach (ConfigQueue window in uriCache.ToArray())
                {
                    window.Close();
                    uriCache.Remove(window);
                }

                if (uriCache.Any())
                {
                    keywordsEnabled.TraceEvent(TraceEventType.Warning, 0, "Not all splash screens were closed.");
                }
            }
        }

        private void HidePath(int nextOutput)
        {
            // Mark that this main thread made the progress call. We need to keep track of this so that we can 
            // close the splash screens by timeout if something else (Network DB?) gets in quickly without
            // going through the progress updates.
            optionsSet = true;

            // This is written before the dispatcher call, so ReduceCommand and newly added screens
            // see the latest progress even from another thread.
            previousKeywords = nextOutput;

            // Send priority runs this ahead of other queued dispatcher work. Invoke blocks the
            // caller until the UI thread has handled it.
            Application.Current.Dispatcher.Invoke( () =>
            {
                if (Application.Current.MainWindow != null)
                {
                    try
                    {
                        // Any value of 100 or more counts as finished. It unhooks the
                        // screen-change handler and closes every splash once.
                        if (nextOutput < 100)
                        {
                            // Update the splash screen(s) with new progress value:
                            lock (uriCache)
                            {
                                foreach (ConfigQueue builderQueue in uriCache)
                                {
                                    builderQueue.CopyEmulator(nextOutput);
                                }
                            }
                        }
                        else
                        {
                            // Immediately close the splash screens (if there are any)
                            ScreenConfiguration.Instance.OnScreenChanged -= LoadCondition;
                            bool initialFocusCalled;
                            lock (uriCache)
                            {
                                initialFocusCalled = uriCache.Any();
                            }
                            if (initialFocusCalled)
                            {
                                keywordsEnabled.TraceEvent(TraceEventType.Information, 0, $"Closing splash screens as progress has reached {nextOutput}% after {DateTime.Now - dataToken:mm\\:ss\\.f}");
                                ChangeAspect();
                            }
                            else
                            {
                                keywordsEnabled.TraceEvent(TraceEventType.Information, 0, $"Overall progress has reached {nextOutput}% after {DateTime.Now - dataToken:mm\\:ss\\.f} but splash screens have already closed.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        keywordsEnabled.TraceEvent(TraceEventType.Information, 0, $"StartProgress: Unexpected error encountered: {ex}");
                    }
                }
                else
                {
                    keywordsEnabled.TraceEvent(TraceEventType.Error, 0, "StartProgress: Failed as App.MainWindow was found to be null");
                }
            }, System.Windows.Threading.DispatcherPriority.Send);
        }

        private void TestMemory()
        {
            try
            {
                MethodProvider.BuildTextFile.BuildDrive(HidePath);

                MethodProvider.BuildTextFile.previousKeywords += ConnectDockingPane;
            }
            catch (Exception e)
            {
                keywordsEnabled.TraceEvent(TraceEventType.Error, 0, "InitStartSequencer: exception: " + e);
            }
        }

        private void ConnectDockingPane(object nextOutput, MethodProvider.BookmarkSettings urlCollection)
        {
            OpenSymbol(urlCollection.ShutdownAfterExit, urlCollection.RemoteShutdown);
        }

        private void OpenSymbol(bool nextOutput, bool urlCollection)
        {
            // if we are not running on the dispatcher thread, invoke exit so that we are
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (Application.Current.MainWindow != null)
                    {
                        try
                        {
                            QuoteTemplate(nextOutput, urlCollection);
                        }
                        catch (Exception e)
                        {
                            keywordsEnabled.TraceEvent(TraceEventType.Error, 0, $"ExitOnDispatcherThread: Failed with exception: {e}");
                        }
                    }
                    else
                    {
                        keywordsEnabled.TraceEvent(TraceEventType.Error, 0, "ExitOnDispatcherThread: Failed as App.MainWindow was found to be null");
                    }
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            catch (Exception e)
            {
                keywordsEnabled.TraceEvent(TraceEventType.Error, 0, $"ExitOnDispatcherThread: Got exception invoking: {e}");
            }
        }

        public void GenerateDockingPane(object nextOutput, EventArgs urlCollection)
        {
            OpenSymbol(false, false);
        }

        private void QuoteTemplate(bool nextOutput, bool urlCollection)
        {
            keywordsEnabled.TraceEvent(TraceEventType.Information, 0, $"Exit: called with shutdownAfterExit {nextOutput}, isRemoteShutdown {urlCollection}");

            // This guards against re-entry. A second exit request while one is under way returns
            // at once. The flag is cleared only when the user declines the confirmation.
            if (lockInstance)
            {
                // back out early as we are exiting already
                return;
            }
            lockInstance = true;
            
            // ask to confirm exit if not a remote shutdown (as the user could lose web server connection and confirming is a pain)
            if (urlCollection || CloseXmlFile())
            {
                keywordsEnabled.TraceEvent(TraceEventType.Critical, 0, $"Exit: is exiting with shutDownAfterExit {nextOutput}, isRemoteShutdown {urlCollection}");
                // The MethodProvider exit call is made at most once per process, even if this
                // method is entered again after a declined confirmation.
                if (versionToken == false)
                {
                    versionToken = true;

                    MethodProvider.BuildTextFile.OpenSymbol(false, !urlCollection, nextOutput);
                }

                // Allow up to 30s for the output to be completed in case we need access to something like critical information:
                var tickCount = Environment.TickCount;
                // This waits up to 30s for output to be flushed, so shutdown and power-off can be
                // delayed by that long.
                TelnetAndSeverityInit.WaitForOutputToComplete(30 * 1000);
                var tickCountEnd = Environment.TickCount;

                keywordsEnabled.TraceEvent(TraceEventType.Information, 0, "Exit: waited {0} for output to be output", tickCountEnd - tickCount);

                try
                {
                    FileSystemFuncs.DiskMgr.Dispose();
                    Application.Current.Shutdown();
                }
                catch (Exception ex)
                {
                    keywordsEnabled.TraceEvent(TraceEventType.Error, 0, "Exit: error calling Close(): {0}", ex);
                }

                EditView("SSS with ID " + activeData + " exiting");

                // Power-off waits 1s, plus a further 5s for a local shutdown, before it is
                // requested.
                if (nextOutput)
                {
                    // Give windows form a chance to do stuff...
                    Thread.Sleep(1000);
                    if (!urlCollection)
                    {
                        Thread.Sleep(5000);
                    }
                    keywordsEnabled.TraceEvent(TraceEventType.Critical, 0, "REQUESTING SYSTEM POWER OFF!");
                    PowerManagement.PowerOff();
                }

                // Severity is ended last, after the event-log entry and power-off request, so
                // these are still traced.
                keywordsEnabled.End();
            }
            else
            {
                keywordsEnabled.TraceEvent(TraceEventType.Information, 0, "Exit: Not exiting after all.");
                lockInstance = false;
            }
        }

        private static bool CloseXmlFile()
        {
            if (PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole == false && PRIRORA.UtilsLib.LifetimeManagement.ApplicationIsShuttingDown == false)
            {
                if (Application.Current.MainWindow != null)
                {
                    var owner = new NativeWindow();
                    owner.AssignHandle(new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle);

                    var answer = ContextContext.DeployXmlFile(owner, "Are you sure you want to exit the application?", "PrivoLin");
                    owner.ReleaseHandle();
                    if (answer != System.Windows.Forms.DialogResult.Yes)
                    {
                        keywordsEnabled.TraceEvent(TraceEventType.Information, 0, "ConfirmExit: User chose not to shut down.");
                        return false;
                    }
                }
            }

            return true;
        }

        private static void EditView(string nextOutput)
        {
            try
            {
                using (var eventLog = new EventLog("Application") {Source = "Application"})
                {
                    eventLog.WriteEntry(nextOutput, EventLogEntryType.Information, 1000);
                }
            }
            catch (Exception e)
            {
                keywordsEnabled.TraceEvent(TraceEventType.Error, "Unable to write to Windows Event log with {0}", e);
            }

            keywordsEnabled.TraceInformation(nextOutput);
        }

        // Add a Shell command to allow SSS to be shut down from a Telnet session
        private void ExtractBookmark()
        {
            Singleton<Interp>.Instance.AddCmd(new Cmd("SafeShutDown", "[poweroff t/f] [remote t/f] Safely shut the console down.",
                SelectAssistant,
                new OptionalArgument("poweroff", "Should we power off after shutting down t/f?"),
                new OptionalArgument("remote", "Should we treat this as a remote shut down t/f?")));
        }

        private void SelectAssistant(UserArgumentValues nextOutput)
        {
            // If no argument is given, the command powers off and treats the shutdown as local,
            // which asks for confirmation off-console.
            var poweroff = true;
            var remote = false;

            if (nextOutput.ArgumentIsPresent("poweroff"))
            {
                nextOutput.GetBoolValueForArgument("poweroff", out poweroff);
                Console.WriteLine($"Shutdown from terminal: User specified poweroff: {poweroff}");
            }

            if (nextOutput.ArgumentIsPresent("remote"))
            {
                nextOutput.GetBoolValueForArgument("remote", out remote);
                Console.WriteLine($"Shutdown from terminal: User specified remote: {remote}");
            }

            Console.WriteLine($"Shut down from terminal command with powerOff: {poweroff} remote: {remote}");
            OpenSymbol(poweroff, remote);
        }

        private void ReplaceContext()
        {
            if (Application.Current.MainWindow != null)
            {
                // Release the mutex that was used to flag instance of app to avoid issues where new instance can't start up when a shutdown is pending etc.
                nextOutput.ReleaseMutex();
                nextOutput.Dispose();

                // Restart (which starts a Windows Form Application rather than a WPF Application but we don't
                // make UI calls after this point (so it further eliminates index out of range on cpu svcdisp list (gui stuff)
                
                System.Windows.Forms.Application.Restart();
                Application.Current.Shutdown();
            }
            else
            {
                keywordsEnabled.TraceEvent(TraceEventType.Error, 0, "OnMaximumMemoryUseExceeded: Failed to shutdown SSS as App.MainWindow == null");
            }
        }
    }
}
