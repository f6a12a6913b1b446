/*
 * Drives the whole application startup as a chain of named, timed steps on the UI thread, then
 * owns the splash screens, log trimming, crash handling and shutdown. HideRegistry first claims a
 * named Mutex so that only one process runs, then passes each step to the shared initTimer, which
 * can later print the timings through the SHOWinit command. Progress arrives through StartProgress
 * and updates the splash windows until it reaches 100%. Two checks close the splash windows early:
 * a one-minute timer and a five-minute limit counted from startTime. Shutdown requests from the
 * sequencer event, the SafeShutDown terminal command and SaveIcon all go through
 * ExitOnDispatcherThread, which runs Exit once on the dispatcher thread.
 */
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows.Interop;
using System.Xml.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.TalbeVik.WinTimersLib;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.NetworkDatabaseLib;

namespace SystemStartSequencer
{
    /// <summary>
    /// Actions at program level.
    /// </summary>
    /// <remarks>
    /// These actions are executed at program level (even if no window is active).
    /// </remarks>
    internal class PathEditor
    {
        /// <summary>
        /// 10485760 is 10 × 1024 × 1024. It is both the size limit handed to the file size monitor
        /// and the target that TrimOldLogFiles deletes down to, so one trim is triggered and then
        /// satisfied by the same figure.
        /// </summary>
        private const long MaxTotalLogChunkSize = 10485760L;
        /// <summary>
        /// 60000 ms is one minute between splash screen checks. The check needs at least one
        /// progress report per minute to keep the splash windows open.
        /// </summary>
        private const int SplashScreenCheckIntervalMs = 60000;

        /// <summary>
        /// Static so that the ShowInit command handler, which is static, can print the same step
        /// timings that HideRegistry recorded.
        /// </summary>
        private static readonly InitTimer initTimer = new InitTimer();
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SystemStartSequencer.App", SourceLevels.All);
        /// <summary>
        /// Random.Next() gives a value from 0 to int.MaxValue - 1, formatted as eight lowercase hex
        /// digits. For example, 305419896 becomes "0x12345678". The same ID tags the starting and
        /// exiting event log entries, so the two can be matched up.
        /// </summary>
        private static readonly string instanceId = string.Format("0x{0:x8}", new Random().Next());

        /// <summary>
        /// Held from startup until RestartApplication releases it. It must be released on the
        /// thread that created it.
        /// </summary>
        private Mutex singleInstanceMutex;
        /// <summary>
        /// Set when Exit starts, so repeated or overlapping requests do nothing. It is cleared only
        /// if the user declines the confirmation.
        /// </summary>
        private bool exitInProgress;
        /// <summary>
        /// Makes sure the sequencers are told to stop at most once.
        /// </summary>
        private bool sequencersStopped;
        /// <summary>
        /// Set by every StartProgress call and cleared on each splash timer tick, so each tick sees
        /// only the progress made during the last interval.
        /// </summary>
        private bool progressReceived;
        /// <summary>
        /// Recorded at the very start of HideRegistry. Both the five-minute splash limit and the
        /// elapsed times in the progress logs are measured from here, not from when the splash
        /// windows appeared.
        /// </summary>
        private DateTime startTime;
        /// <summary>
        /// Read and changed by AddSplashScreens, the timer tick, StartProgress and
        /// CloseSplashScreens, always under a lock on the list itself.
        /// </summary>
        private readonly List<NodeHelper> splashScreens = new List<NodeHelper>();
        private readonly TimeSpan maxSplashScreenTime = new TimeSpan(0, 5, 0);

        /// <summary>
        /// Runs the startup sequence.
        /// </summary>
        /// <param name="args"></param>
        public void HideRegistry(StartupEventArgs args)
        {
            // Ensure we only run a single instance of this - use a Mutex
            try
            {
                // The time is captured before the mutex check, so the splash limit also counts the
                // time spent on the earlier startup steps.
                startTime = DateTime.Now;
                bool createdNew;
                // With initiallyOwned true, this thread owns the mutex if the name was new.
                // createdNew comes back false when another process already holds the name, and
                // this instance then exits.
                singleInstanceMutex = new Mutex(true, "Northwind Software", out createdNew);
                if (!createdNew)
                {
                    Console.WriteLine(@"Another instance of related software is running.");
                    MessageBox.Show("Another instance of related software is running.", "Northwind");

                    Application.Current.Shutdown();
                    return;
                }

                // When ProcessUtil.SaveIcon is true, the code waits 1000 ms and then checks
                // Utils.PathScope.ReduceGroup once. If that is true, it shuts down before any step
                // runs.
                if (ProcessUtil.SaveIcon)
                {
                    Thread.Sleep(1000);

                    if (Utils.PathScope.ReduceGroup)
                    {
                        Application.Current.Shutdown();
                        return;
                    }
                }

                // Has to run before the first Init call so that every step reports through trace.
                initTimer.ShowProgress(trace);

                // Each Init call runs the step right away, in this order, under its label. Later
                // steps depend on earlier ones: the file structure is set before logging starts,
                // and the main window is created before the splash screens take it as Owner.
                initTimer.Init("Check For Hidden Flag", delegate() { CheckForHiddenFlag(args.Args); });
                initTimer.Init("Add Terminal Commands", AddTerminalCommands);
                // Fixes formatting for this thread as en-GB, whatever the machine's regional
                // settings are.
                initTimer.Init("Set Culture", delegate() { Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB"); });
                // Registered early so that failures in later steps are also logged. See
                // OnUnhandledExceptionThrown for how NavigateGroup decides between exiting and
                // rethrowing.
                initTimer.Init("Register For Unhandled Exceptions",
                    delegate()
                    {
                        AppDomain.CurrentDomain.UnhandledException += OnUnhandledExceptionThrown;

                        TaskScheduler.UnobservedTaskException += OnUnobservedExceptionThrown;
                    });
                initTimer.Init("Read XML configuration", Singleton<AssemblyEventArgs>.Instance.DetachCondition);
                initTimer.Init("Determine Product Platform", ConfigSite.EnableToolbar);
                initTimer.Init("Loading screen configuration if provided ", SelectionStack.RemoveToolbox);
                initTimer.Init("Determine File Structure", delegate() { DetermineFileStructure(args.Args); });
                initTimer.Init("Telnet & Severity",
                    delegate() { TelnetAndSeverityInit.InitTelnetAndSeverity("SystemStartSequencer", ProcessUtil.RegisterQueue, 2330, false, null); });
                initTimer.Init("Start Severity", delegate() { trace.UncheckSymbol(); });
                initTimer.Init("Log Windows Event", delegate() { WriteToEventLog(string.Format("SSS with ID {0} starting", instanceId)); });
                // These trace calls run directly between steps, so they are not timed and have no
                // label in initTimer.
                trace.TraceEvent(TraceEventType.Information, 0, "Running as admin {0}", ProcessUtil.BuildDirectory() ? "True" : "False");
                if (ProcessUtil.ShowOutline)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "Windows Embedded version: {0}", ProcessUtil.CheckBuilder(trace));
                }
                initTimer.Init("Test Windows Timer Consistency", delegate() { new WinTimerTest(0.2).RunTestAsync(); });
                initTimer.Init("Detect Adapters", delegate() { Singleton<NetworkAdapters>.Instance.DetectAdapters(DetectionScope.CurrentNetworkSettings, Singleton<ApplicationRuntimeConfig>.Instance.ProductHardwarePlatform, null); });
                initTimer.Init("Start Network Database Discovery", delegate() { NetworkDatabase.Instance.StartDiscovering(NetworkComponentType.NetworkIsolationDevice | NetworkComponentType.SourceDevice | NetworkComponentType.SurfaceCombo); });
                trace.TraceEvent(TraceEventType.Information, 0, @"System Start Sequencer starting with command line {0}", Environment.CommandLine);
                initTimer.Init("Archive Logs", Singleton<PRIRORA.Severity.DirectoryList>.Instance.FreeCommand);
                // The monitor gets the log directory, the chunk filter, the 10 MiB limit and the
                // callback that trims the oldest chunks once the limit is passed.
                initTimer.Init("File Size Monitor", delegate() { Singleton<Utils.MemoryStream>.Instance.CheckToolbox(Utils.ImageQueue.SplitProject, IsLogFileChunk, MaxTotalLogChunkSize, OnLogFileSizeExceeded); });
                initTimer.Init("Start Cmd Interp",
                    delegate()
                    {
                        // A background thread, so the blocking command reader does not keep the
                        // process alive after the UI shuts down. It is passed to
                        // Utils.LineContext.EnableToolbar before Start.
                        var commandThread = new Thread(RunCommandInterpreter) { Name = "Command Interpreter", IsBackground = true };
                        Utils.LineContext.EnableToolbar(commandThread);
                        commandThread.Start();
                    });
                initTimer.Init("Add Main Thread To ThreadManager",
                    delegate()
                    {
                        Utils.LineContext.EnableToolbar();
                        Thread.CurrentThread.Name = "Main";
                    });
                initTimer.Init("Add Thread Commands", Diagnostics.Aspect.ReduceBuilder);
                initTimer.Init("Thread Test", delegate() { new Diagnostics.ProcessAttribute(0); });
                initTimer.Init("Create Main Window", delegate() { CreateMainWindow(); });
                initTimer.Init("Force GC2", delegate() { Diagnostics.MenuItemService.ProcessEditor("Init", true); });
                initTimer.Init("Garbage Test",
                    delegate()
                    {
                        // The new MenuItemService gets 419430400 and 367001600 as its first two
                        // limits. The third is 85% of the second: 367001600 × 0.85 = 311951360.
                        // When the service raises uriInstance, OnMaximumMemoryUseExceeded either
                        // shuts the application down or restarts it.
                        long upperLimit = 419430400L;
                        long lowerLimit = 367001600L;
                        long warningLimit = (long)(lowerLimit * 0.85);
                        new Diagnostics.MenuItemService(upperLimit, lowerLimit, warningLimit, 26214400L, 104857600L);
                        Diagnostics.MenuItemService.uriInstance += OnMaximumMemoryUseExceeded;
                    });
                initTimer.Init("Make Discoverable",
                    delegate()
                    {
                        // Subscribes before calling MakeDiscoverable, so a NowDiscoverable event
                        // raised during that call is not missed.
                        NetworkDatabase.Instance.NowDiscoverable += OnNetworkDatabaseDiscoverable;
                        NetworkDatabase.Instance.MakeDiscoverable();
                    });
                initTimer.Init("Add ShowInit Command", delegate() { Singleton<CommandStream>.Instance.RebuildDialog(new AspectResolver("SHOWinit", "Show how long init took", new AddinInfo(ShowInit))); });
                initTimer.Init("Set Up Splash Screens", AddSplashScreens);
                initTimer.Init("Move Mouse To Bottom Left", MoveMouseToBottomLeftForRealTimeMode);
                // Runs last, once the splash windows exist, so the first progress report has
                // windows to update.
                initTimer.Init("Init Start Sequencer", InitStartSequencer);
                trace.EnableToolbar(startTime);
            }
            catch (Exception e)
            {
                // Any exception that reaches this point stops the rest of the startup sequence and
                // shuts the application down.
                Console.WriteLine(@"Failed to start with exception: {0}", e);
                Application.Current.Shutdown();
            }
        }

        private void CheckForHiddenFlag(IEnumerable<string> args)
        {
            // Only an argument that is exactly "-h" counts. Anything else leaves CloneLine
            // visible. The Visible change also needs the current application to be an
            // ActivatorDesigner.
            if (args.Any(delegate(string arg) { return arg == "-h"; }))
            {
                var activatorDesigner = Application.Current as ActivatorDesigner;
                if (activatorDesigner != null)
                {
                    activatorDesigner.CloneLine.Visible = false;
                }
            }
        }

        /// <summary>
        /// Work out what file structure to use for log files etc
        /// </summary>
        private void DetermineFileStructure(string[] args)
        {
            try
            {
                bool fileStructureGiven = false;
                // Each "-filestruct:" argument is passed on, so if there are several, the last one
                // is applied after the others. For example, "-filestruct:Abc" passes "Abc".
                foreach (string arg in args)
                {
                    if (arg.StartsWith("-filestruct:"))
                    {
                        Utils.ImageQueue.BuildDirectory(arg.Substring("-filestruct:".Length));
                        fileStructureGiven = true;
                    }
                }

                // Without the argument, the choice depends on ProcessUtil.RegisterQueue: true uses
                // the fixed name below, false uses ProcessUtil.CopyStore.
                if (!fileStructureGiven)
                {
                    if (ProcessUtil.RegisterQueue)
                    {
                        Utils.ImageQueue.BuildDirectory("TempestLive");
                    }
                    else
                    {
                        Utils.ImageQueue.BuildDirectory(ProcessUtil.CopyStore);
                    }
                }
            }
            catch (Exception e)
            {
                // The catch falls back to the same fixed name as the RegisterQueue case, so there
                // is always a file structure before the logging steps that follow.
                trace.TraceEvent(TraceEventType.Error, 0, @"Failed to determine file structure, defaulting to TempestLive. Got exception: {0}", e);
                Utils.ImageQueue.BuildDirectory("TempestLive");
            }
        }

        /// <summary>
        /// Moves the mouse cursor to the bottom left of the primary screen.
        /// </summary>
        private void MoveMouseToBottomLeftForRealTimeMode()
        {
            // Does nothing unless ProcessUtil.SaveIcon is true. The position comes from the
            // primary screen's Left and Bottom bounds.
            if (ProcessUtil.SaveIcon)
            {
                trace.TraceEvent(TraceEventType.Information, 0, @"Moving mouse cursor to bottom left of screen: " +
                    @"System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left: " + string.Format("{0} ", System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left) +
                    @"System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom: " + string.Format("{0} ", System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom));

                PRIRORA.ScreenConfigurationLib.Win32API.SetCursorPos(
                    System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left,
                    System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom);
            }
        }

        /// <summary>
        /// Need to invoke the following on a UI thread
        /// </summary>
        private void AddSplashScreens()
        {
            // By default, splash screens are displayed (they're helpful as status indicator) however
            // if argument is provided, this can be overridden.
            var hideSplash = Singleton<AssemblyEventArgs>.Instance.ArgumentXElements == null ? false :
                             Singleton<AssemblyEventArgs>.Instance.ArgumentXElements
                             .SelectMany(s => s.Attributes())
                                 .Where(s => s.Name == "SplashScreen" && s.Value == "false")
                                 .Select(s => s)
                                 .Any();

            // Logged separately because the expression above quietly treats null as "show splash
            // screens".
            if (Singleton<AssemblyEventArgs>.Instance.ArgumentXElements == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, @"ArgumentXElements is null - maybe no <args> in the SSS config? Defaulting to showing splash screens.");
            }

            // With ProcessUtil.ShowOutline set, every screen gets a splash window. Otherwise only
            // the primary screen does. hideSplash, which is true only if some argument element has
            // SplashScreen="false" exactly, turns them all off.
            var screens = Singleton<ScreenConfiguration>.Instance.GetScreens();
            foreach(var screen in screens)
            {
                if (ProcessUtil.ShowOutline || screen.Primary)
                {
                    if (!hideSplash)
                    {
                        NodeHelper splashScreen;
                        if (ProcessUtil.ShowOutline)
                        {
                            // In this mode the splash fills the whole screen, placed by hand at
                            // that screen's own bounds. continue skips the centred setup below.
                            splashScreen = new NodeHelper(trace, screen, screen.Bounds.Width, screen.Bounds.Height)
                            {
                                WindowStartupLocation = WindowStartupLocation.Manual,
                                ShowInTaskbar = false,
                                Left = screen.Bounds.Left,
                                Top = screen.Bounds.Top,
                                Owner = Application.Current.MainWindow
                            };

                            splashScreen.Show();
                            lock (splashScreens)
                            {
                                splashScreens.Add(splashScreen);
                            }
                            continue;
                        }

                        // Need to calc the size of the window based on screen resolution as these used to be v wide
                        double width = SystemParameters.WorkArea.Width;
                        // The work area is the primary screen's usable area. Dividing by 2.4 turns
                        // 1920 × 1040 into 800 × 433.3, centred on the screen.
                        double height = SystemParameters.WorkArea.Height;

                        splashScreen = new NodeHelper(trace, screen, width / 2.4, height / 2.4)
                        {
                            ShowInTaskbar = false,
                            WindowStartupLocation = WindowStartupLocation.CenterScreen,
                            Owner = Application.Current.MainWindow
                        };

                        splashScreen.Show();
                        lock (splashScreens)
                        {
                            splashScreens.Add(splashScreen);
                        }
                    }
                }
            }

            // A Windows Forms timer ticks on the thread that created it, here the UI thread. The
            // tick handler can therefore close windows directly.
            var splashTimer = new System.Windows.Forms.Timer
            {
                Interval = SplashScreenCheckIntervalMs
            };

            splashTimer.Tick += delegate(object sender, EventArgs e)
            {
                // Closes the splash windows when a whole minute passes with no StartProgress call,
                // or when five minutes have passed since startTime. For example, with progress at
                // 30 s and none after, the 60 s tick resets the flag and the 120 s tick closes
                // them. After the first stop the timer does not restart.
                if (!progressReceived || HasExceededMaxTime())
                {
                    splashTimer.Stop();
                    bool haveSplashScreens;
                    lock (splashScreens)
                    {
                        haveSplashScreens = splashScreens.Any();
                    }

                    if (haveSplashScreens)
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0, "Closing splash screens due to {0}", HasExceededMaxTime() ? "timeout" : "progress inactivity.");
                        CloseSplashScreens();
                    }
                }

                // Cleared after every tick, including the one that stops the timer.
                progressReceived = false;
            };
            splashTimer.Start();
        }

        private void OnMaximumMemoryUseExceeded(object sender, EventArgs e)
        {
            // With ProcessUtil.ShowOutline set, exceeding the memory limit only shuts down.
            // Otherwise RestartApplication starts a new instance. Both run synchronously at Send
            // priority, the highest dispatcher priority.
            if (ProcessUtil.ShowOutline)
            {
                Application.Current.Dispatcher.Invoke(delegate()
                    {
                        if (Application.Current.MainWindow != null)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "Maximum memory use exceeded - requesting a restart.");
                            Application.Current.Shutdown();
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, string.Format("{0}: Failed to shutdown SSS as App.MainWindow == null", "OnMaximumMemoryUseExceeded"));
                        }
                    }, System.Windows.Threading.DispatcherPriority.Send);
                return;
            }

            Application.Current.Dispatcher.Invoke(this.RestartApplication, System.Windows.Threading.DispatcherPriority.Send);
        }

        private static void OnNetworkDatabaseDiscoverable(object sender, NowDiscoverableEventArgs e)
        {
            // Passes the local endpoint from the discovery event to ReferenceSet.HideRegistry.
            ReferenceSet.HideRegistry.ProcessAssistant(e.LocalInformationEndpoint);
        }

        /// <summary>
        /// Determine whether or not to delete a log file chunk file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private static bool IsLogFileChunk(System.IO.FileInfo file)
        {
            // Only consider .zip files that are:
            // 1) Files that were automatically split due to file size getting too large (i.e. _Cont*.zip)
            // 2) Files where the .Net framework has split into multiple files after size getting too large (i.e. SyslogMessages*.zip)
            if (!file.Extension.Equals(".zip")) return false;

            // The match is case-sensitive. Only files ending in exactly ".zip" whose name contains
            // "_Cont" or starts with "SyslogMessages" are counted or deleted. Other files in the
            // log directory are never touched.
            bool container = file.Name.Contains("_Cont");
            bool syslogMessages = file.Name.StartsWith("SyslogMessages");
            return container || syslogMessages;
        }

        private static void OnLogFileSizeExceeded(object sender, EventArgs e)
        {
            // Runs on a thread-pool thread, so the monitor's callback returns right away.
            Task.Run(() => TrimOldLogFiles());
        }

        /// <summary>
        /// Trim down the log directory from our actions
        /// </summary>
        /// <remarks>
        /// The goal here is not to trim logs as a whole, but simply break the log into chunks and take out the oldest
        /// chunks first. We cap these to 10 MiB (this value is also the cap that triggers this code).
        /// </remarks>
        private static void TrimOldLogFiles()
        {
            try
            {
                // Get a list of existing log files
                Utils.LineContext.PublishTreeNode("TrimOldLogFiles");
                var di = new System.IO.DirectoryInfo(Utils.ImageQueue.SplitProject);
                if (di.Exists)
                {
                    // ToList takes one snapshot, so files written during the trim are neither
                    // counted nor deleted.
                    var logFiles = di.EnumerateFiles().Where(IsLogFileChunk).ToList();
                    if (logFiles.Count > 0)
                    {
                        // Work out current size
                        long currentTotalLogFileSize = Utils.LineDictionary.UnregisterMemory(logFiles.Sum(f => f.Length));
                        trace.TraceInformation("Total log file chunk size is now {0} B. Deleting oldest chunks.", currentTotalLogFileSize);

                        // Sort file list by creation date
                        logFiles.Sort((f, g) =>
                        {
                            if (f.CreationTime < g.CreationTime) return -1;
                            if (f.CreationTime > g.CreationTime) return 1;
                            return 0;
                        });

                        // Delete oldest chunks to bring the total size down
                        int logFileIndex = 0;
                        // Deletes until the total is at or below 10 MiB, or the files run out. For
                        // example, chunks of 4, 5 and 3 MiB total 12 MiB: deleting the oldest 4
                        // MiB leaves 8 MiB and the loop stops.
                        while (currentTotalLogFileSize > MaxTotalLogChunkSize && logFileIndex < logFiles.Count)
                        {
                            long chunkSize = Utils.LineDictionary.UnregisterMemory(logFiles[logFileIndex].Length);
                            try
                            {
                                trace.TraceInformation("Deleting log file chunk {0}", logFiles[logFileIndex].Name);
                                logFiles[logFileIndex].Delete();
                            }
                            catch (Exception e)
                            {
                                trace.TraceEvent(TraceEventType.Error, 0, "TrimOldLogFiles: Cannot delete file {0} with: {1}.", logFiles[logFileIndex].Name, e);
                            }

                            // Move onto next file
                            currentTotalLogFileSize -= chunkSize;
                            ++logFileIndex;
                        }

                        // A count of zero means the total was already within the limit when the
                        // loop started.
                        if (logFileIndex > 0)
                        {
                            trace.TraceInformation("Deleted {0} log file chunk(s). Size is now {1} B.", logFileIndex, currentTotalLogFileSize);
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Warning, 0, "Unable to delete any log file chunks. Size is {0} B.", currentTotalLogFileSize);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "TrimOldLogFiles failed with: {0}", e);
            }
            finally
            {
                Utils.LineContext.PublishDialog();
            }
        }

        // Sequencer init
        private static void ShowInit()
        {
            initTimer.Show();
        }

        /// <summary>
        /// Runs the command interpreter
        /// </summary>
        /// <remarks>
        /// Since input is blocking, we need to run it in another thread so that it does not bock everything else
        /// </remarks>
        private static void RunCommandInterpreter()
        {
            // Registers the command thread from inside itself before the blocking read starts in
            // BuildTextFile.
            Utils.LineContext.EnableToolbar();
            Singleton<CommandStream>.Instance.BuildTextFile(null, null);
        }

        private static void OnUnhandledExceptionThrown(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // The as-cast gives null for non-Exception objects, and trace logs whatever it
                // receives.
                var ex = e.ExceptionObject as Exception;
                trace.TraceEvent(TraceEventType.Critical, 0, "Unhandled Exception: {0}", ex);
            }
            catch (Exception)
            {
                // Only if the logging itself fails: with NavigateGroup set, that failure is
                // rethrown.
                if (ProcessUtil.NavigateGroup) throw;
            }
            // Without NavigateGroup, the process ends at once with exit code 1. With it, the
            // handler returns and the runtime goes on with its normal unhandled-exception
            // handling.
            if (!ProcessUtil.NavigateGroup)
            {
                Environment.Exit(1);
            }
        }

        private static void OnUnobservedExceptionThrown(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Critical, 0, "Unobserved task exception: {0}", e.Exception);
            }
            catch (Exception)
            {
                if (ProcessUtil.NavigateGroup) throw;
            }
            // Marking the exception observed stops the runtime from treating it as unobserved.
            // With NavigateGroup set it is left unobserved.
            if (!ProcessUtil.NavigateGroup)
            {
                e.SetObserved();
            }
        }

        /// <summary>
        /// This seems to be required for real-time render mode. It's unclear why.
        /// </summary>
        private void CreateMainWindow()
        {
            // Uses an empty window with no screen and zero size. The splash windows take it as
            // their Owner, and WPF accepts an Owner only once that window has been shown, hence
            // Show followed straight away by Hide.
            Application.Current.MainWindow = new NodeHelper(trace, null, 0, 0);
            Application.Current.MainWindow.Show();
            Application.Current.MainWindow.Hide();
        }

        /// <summary>
        /// Have we exceeded the max amount of time to run?
        /// </summary>
        private bool HasExceededMaxTime()
        {
            // Measured from startTime, so the five minutes include the startup steps before the
            // splash windows appeared.
            return DateTime.Now - startTime > maxSplashScreenTime;
        }

        private void CloseSplashScreens()
        {
            // Closes the windows and empties the list while holding the lock, so a later call or
            // tick finds no windows and does nothing.
            lock (splashScreens)
            {
                foreach (var splashScreen in splashScreens)
                {
                    splashScreen.Close();
                }

                splashScreens.Clear();
            }
        }

        /// <summary>
        /// Displays progress on the splash screens.
        /// </summary>
        private void StartProgress(int percentComplete)
        {
            // Set before dispatching, for any percentage, so the splash timer counts even a report
            // that only closes the windows.
            progressReceived = true;
            // Invoke blocks the reporting thread until the UI thread has handled this update at
            // Send priority.
            Application.Current.Dispatcher.Invoke(delegate()
                {
                    if (Application.Current.MainWindow != null)
                    {
                        try
                        {
                            // 100 or more closes every splash window. Anything lower is passed to
                            // each window's ResolvePackage. For example, 45 updates all of them
                            // and 100 closes them.
                            if (percentComplete >= 100)
                            {
                                bool haveSplashScreens;
                                lock (splashScreens)
                                {
                                    haveSplashScreens = splashScreens.Any();
                                }

                                if (haveSplashScreens)
                                {
                                    trace.TraceEvent(TraceEventType.Information, 0, @"Closing splash screens as progress has reached {0}% after {1:mm\:ss\.f}", percentComplete, DateTime.Now - startTime);
                                    CloseSplashScreens();
                                }
                                else
                                {
                                    trace.TraceEvent(TraceEventType.Information, 0, @"Overall progress has reached {0}% after {1:mm\:ss\.f} but splash screens have already closed.", percentComplete, DateTime.Now - startTime);
                                }
                            }
                            // Record latest percentComplete progress
                            else
                            {
                                lock (splashScreens)
                                {
                                    foreach (var screenSplashWindow in splashScreens)
                                    {
                                        screenSplashWindow.ResolvePackage(percentComplete);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            trace.TraceEvent(TraceEventType.Information, 0, string.Format(@"StartProgress: Unexpected error encountered: {0}", e));
                        }
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, @"StartProgress: Failed as App.MainWindow was found to be null");
                    }
                }, System.Windows.Threading.DispatcherPriority.Send);
        }

        private void InitStartSequencer()
        {
            try
            {
                // Registers StartProgress as the progress callback and subscribes to state
                // changes, which lead to the exit path. An exception is logged and startup goes on
                // without progress updates.
                ReferenceSet.HideRegistry.IncreaseCommand(new AssistantEventArgs(StartProgress));
                ReferenceSet.HideRegistry.lastId += OnComponentStateChanged;
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "InitStartSequencer: exception: " + e);
            }
        }

        void OnComponentStateChanged(object sender, ReferenceSet.MenuItemSite e)
        {
            // The event's flags decide whether to power off and whether to skip the user's
            // confirmation.
            ExitOnDispatcherThread(e.ShutdownAfterExit, e.RemoteShutdown);
        }

        /// <summary>
        /// Call .Exit on the app's dispatcher thread
        /// </summary>
        private void ExitOnDispatcherThread(bool shutdownAfterExit, bool isRemoteShutdown)
        {
            try
            {
                // Runs Exit on the UI thread because it may show a dialog and shut down the
                // Application. Invoke waits until Exit returns.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // With no main window, the request is logged and dropped.
                    if (Application.Current.MainWindow != null)
                    {
                        try
                        {
                            this.Exit(shutdownAfterExit, isRemoteShutdown);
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
                trace.TraceEvent(TraceEventType.Error, 0, "ExitOnDispatcherThread: Got exception invoking: {0}", e);
            }
        }

        public void SaveIcon(object sender, EventArgs e)
        {
            // Treated as a local request without power-off, so the user is asked to confirm unless
            // ConfirmExit skips the prompt.
            this.ExitOnDispatcherThread(false, false);
        }

        private void Exit(bool shutdownAfterExit, bool isRemoteShutdown)
        {
            trace.TraceEvent(TraceEventType.Information, 0, @"Exit: called with shutdownAfterExit {0}, isRemoteShutdown {1}", shutdownAfterExit, isRemoteShutdown);

            // Covers requests that arrive while an earlier one is still running, including one
            // waiting on the confirmation dialog.
            if (exitInProgress)
            {
                return;
            }

            exitInProgress = true;

            // Ask user for confirmation that they're happy to exit.
            if (isRemoteShutdown || ConfirmExit())
            {
                trace.TraceEvent(TraceEventType.Critical, 0, @"Exit: is exiting with shutDownAfterExit {0}, isRemoteShutdown {1}", shutdownAfterExit, isRemoteShutdown);

                // Tell all our end sequencers to go away and start running their closedown animations
                if (!sequencersStopped)
                {
                    sequencersStopped = true;
                    // Called with !isRemoteShutdown as its second argument, so local and remote
                    // exits are passed to the sequencers differently.
                    ReferenceSet.HideRegistry.SaveIcon(false, !isRemoteShutdown, shutdownAfterExit);
                }
                // pause to await completion
                int start = Environment.TickCount;
                // Allows queued trace output to finish, with 30000 as the limit, before shutdown.
                // The TickCount difference, in milliseconds, shows how long it actually waited.
                TelnetAndSeverityInit.WaitForOutputToComplete(30000);
                int end = Environment.TickCount;
                trace.TraceEvent(TraceEventType.Information, 0, @"Exit: waited {0} for output to be output", end - start);
                
                // Shutdown
                try
                {
                    // Dispose the DiskMgr before shutting the application down.
                    FileSystemFuncs.DiskMgr.Dispose();
                    // Shutdown is requested first. The event log entry and any power-off still
                    // follow within this call.
                    Application.Current.Shutdown();
                }
                catch (Exception e)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, @"Exit: error calling Close(): {0}", e);
                }

                WriteToEventLog(String.Format("SSS with ID {0} exiting", instanceId));

                // Waits 1000 ms before powering off, plus 5000 ms more for a local request: 6 s
                // for local, 1 s for remote.
                if (shutdownAfterExit)
                {
                    Thread.Sleep(1000);
                    if (!isRemoteShutdown)
                    {
                        Thread.Sleep(5000);
                    }
                    trace.TraceEvent(TraceEventType.Critical, 0, @"REQUESTING SYSTEM POWER OFF!");
                    PowerManagement.PowerOff();
                }

                trace.CloneLine();
            }
            else
            {
                trace.TraceEvent(TraceEventType.Information, 0, @"Exit: Not exiting after all.");
                exitInProgress = false;
            }
        }

        private static bool ConfirmExit()
        {
            // No prompt, which counts as confirming, when ProcessUtil.SaveIcon is true, the
            // application is already shutting down, or there is no main window.
            if (!ProcessUtil.SaveIcon && !Utils.PathScope.ApplicationIsShuttingDown && Application.Current.MainWindow != null)
            {
                // Wraps the WPF main window's handle so the Windows Forms dialog has it as owner.
                // The handle is released right after the dialog closes.
                var natWindow = new System.Windows.Forms.NativeWindow();
                natWindow.AssignHandle(new WindowInteropHelper(Application.Current.MainWindow).Handle);

                var res = FormDesigner.PublishDialog(natWindow, "Are you sure you want to exit the application?", "Northwind");
                natWindow.ReleaseHandle();

                // Any answer other than Yes, including closing the dialog, cancels the exit.
                if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, @"ConfirmExit: User chose not to shut down.");
                    return false;
                }
            }
            return true;
        }

        private static void WriteToEventLog(string s)
        {
            using (var log = new EventLog("Application"))
            {
                // Remember to have setup the log event source for the first time with a command line that has admin rights:
                //>eventcreate /ID 1 /L APPLICATION /SO SystemStartSequencer /T INFORMATION /D "Event log source 'SystemStartSequencer' created"
                if (!EventLog.SourceExists("SystemStartSequencer"))
                {
                    // Creating the source needs admin rights. Without them this call throws, and
                    // the trace line below is not reached.
                    EventLog.CreateEventSource("SystemStartSequencer", "Application");
                }

                log.Source = "SystemStartSequencer";
                log.WriteEntry(s);
            }

            // Also re-trace-event it, possibly the write to EventLog is failing due to permissions, we still want to see the message in the trace event log.
            trace.TraceInformation(s);
        }

        private void AddTerminalCommands()
        {
            // Registers SafeShutDown with two optional t/f arguments. The defaults used when one
            // is missing are set in SafeShutDown.
            Singleton<CommandStream>.Instance.RebuildDialog(new AspectResolver("SafeShutDown", "[poweroff t/f] [remote t/f] Safely shut the console down.",
                new QueueOptions(SafeShutDown),
                new Activity("poweroff", "Should we power off after shutting down t/f?"),
                new Activity("remote", "Should we treat this as a remote shut down t/f?")));
        }

        private void SafeShutDown(ActivityContext actionContext)
        {
            // With no arguments, the command powers off and treats the shutdown as local, so the
            // user still sees the confirmation prompt.
            bool powerOff = true;
            if (actionContext.CloneLine("poweroff"))
            {
                actionContext.OrderOutline("poweroff", out powerOff);
                Console.WriteLine(@"Shutdown from terminal: User specified poweroff: {0}", powerOff);
            }

            bool remoteShutdown = false;
            if (actionContext.CloneLine("remote"))
            {
                actionContext.OrderOutline("remote", out remoteShutdown);
                Console.WriteLine(@"Shutdown from terminal: User specified remote: {0}", remoteShutdown);
            }

            Console.WriteLine(@"Shut down from terminal command with powerOff: {0} remote: {1}", powerOff, remoteShutdown);
            // Like the other exit requests, this goes through the dispatcher, because the command
            // runs on the background interpreter thread.
            this.ExitOnDispatcherThread(powerOff, remoteShutdown);
        }

        private void RestartApplication()
        {
            if (Application.Current.MainWindow != null)
            {
                // The mutex is released and closed before the new process is launched, so that
                // process does not find the name still held and exit as a duplicate. ReleaseMutex
                // must run on the thread that owns it. This is expected to be the dispatcher thread
                // that created it in HideRegistry.
                singleInstanceMutex.ReleaseMutex();
                singleInstanceMutex.Dispose();
                // The mutex has already been released, so the new instance can claim it.
                System.Windows.Forms.Application.Restart();
                Application.Current.Shutdown();
            }
            else
            {
                // With no main window, nothing is released and no restart happens. Only the error
                // is logged.
                trace.TraceEvent(TraceEventType.Error, 0, string.Format("{0}: Failed to shutdown SSS as App.MainWindow == null", "OnMaximumMemoryUseExceeded"));
            }
        }
    }
}
