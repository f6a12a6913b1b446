/*
 * Drives startup and shutdown of a single-instance WPF application. SelectMenu takes a
 * machine-wide mutex and then hands a fixed sequence of labelled steps to urlList.Init:
 * configuration, logging, exception hooks, network discovery, the command interpreter thread, a
 * hidden main window, per-screen splash windows and the start sequencer. Progress reports from
 * EditorResolver.UnregisterFunction arrive in FreePackage, which updates the splash windows held
 * in the locked pathDisposed list until 100%, while a 60 s timer closes them after inactivity or
 * five minutes. Exit requests from the SafeShutDown command, the start-sequencer exit event and
 * PrintCommand all go through SelectServer to DisconnectFunction on the dispatcher thread, and a
 * file monitor trims old log zips beyond 10 MiB on a pool thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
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
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.TalbeVik.Platform;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;
using Application = System.Windows.Application;
using Timer = System.Windows.Forms.Timer;

namespace SystemStartSequencer
{
    /// <summary>
    /// Startup logic for the application.
    /// </summary>
    [SuppressMessage("Style", "SA1649:File name should match first type name", Justification = "This is the startup class and should be the first class in the file")]
    internal class BitmapStream
    {
        /// <summary>
        /// Ensures only one instance of this application is runnning.
        /// </summary>
        private Mutex? activeKeywords;
        /// <summary>
        /// Static so that RebuildAssembly, itself static and run as the SHOWinit terminal command,
        /// reaches the same instance that SelectMenu fed its startup steps to.
        /// </summary>
        private static readonly InitTimer urlList = new InitTimer();
        /// <summary>
        /// Splash windows currently shown, at most one per eligible screen. The list doubles as the
        /// lock object, and every read or write in this class takes that lock because the timer,
        /// the dispatcher callbacks and the screen-change handler all touch it.
        /// </summary>
        private readonly List<OptionsScope> pathDisposed = new List<OptionsScope>();

        /// <summary>
        /// Shared static trace source, used by instance methods and static handlers alike,
        /// including the unhandled-exception hooks and the thread-pool log trimmer.
        /// </summary>
        private static readonly SeverityTraceSource logSet = new SeverityTraceSource("SystemStartSequencer.App", SourceLevels.All);

        /// <summary>
        /// Random per-process tag written into the start and exit event-log entries so the two can
        /// be paired. Next() is non-negative, so for example 255 gives "0x000000ff", and the value
        /// never exceeds 0x7ffffffe.
        /// </summary>
        private static readonly string lastPropStore = $"0x{new Random().Next():x8}";
        /// <summary>
        /// Log chunk budget in bytes: 10 × 1024 × 1024 = 10,485,760. OrderComponent deletes the
        /// oldest zips until the total is at or below this.
        /// </summary>
        private const long userDataMap = 10 * 1024 * 1024;
        /// <summary>
        /// Once more than five minutes have passed since nodeList, ResolvePlugin turns true and the
        /// splash timer closes the splash windows even if progress is still arriving.
        /// </summary>
        private readonly TimeSpan optionsEnabled = new TimeSpan(0, 5, 0);
        /// <summary>
        /// Interval of the splash inactivity timer in LoadBuilder, in milliseconds.
        /// </summary>
        private const int lastManager = 60000; // 60 seconds
        /// <summary>
        /// Last progress percentage reported to FreePackage. DisposeAction reads it to decide
        /// whether new screens still get a splash window, and windows added in DeleteBuilder start
        /// at this value.
        /// </summary>
        private int parentGenerator;
        /// <summary>
        /// Set while DisconnectFunction runs or once it has committed to exit, so a second exit
        /// request returns early. It is reset only when the user declines the confirmation.
        /// </summary>
        private bool sessionMap;
        /// <summary>
        /// Set once EditorResolver.UnregisterFunction.SelectServer has been asked to stop, so that
        /// call is not repeated.
        /// </summary>
        private bool cancelMap;
        /// <summary>
        /// Set by FreePackage on each progress report and cleared at the end of every timer tick. A
        /// tick that finds it false therefore means no progress arrived during the last 60 seconds.
        /// </summary>
        private bool currentUserData;
        /// <summary>
        /// Start time captured at the top of SelectMenu. It is used for the startup-complete log,
        /// the five-minute splash timeout and the elapsed times in progress messages.
        /// </summary>
        private DateTime nodeList;

        /// <summary>
        /// Runs once, before any member of the class is first used.
        /// </summary>
        static BitmapStream() => ListThreads.Init();

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapStream"/> class.
        /// </summary>
        public BitmapStream()
        {
        }

        /// <summary>
        /// Called when the application is about to start.
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        [SuppressMessage("Usage", "VSSpell001:Spell Check", Justification = "Required for event viewer")]
        public void SelectMenu(System.Windows.StartupEventArgs args)
        {
            // Until the event-log step is reached, failures are written to the console instead of
            // logSet; the catch block picks the target from this flag.
            bool logToEventLog = false;
            try
            {
                // Taken before the mutex check, so the recorded startup time covers the whole
                // sequence.
                nodeList = DateTime.Now;
                // Allow this to run once only.
                this.activeKeywords = new Mutex(true, @"Global\PrivoLin_SystemStartSequencer", out bool ok);
                // ok is false when another process already owns the machine-wide Global mutex. In
                // that case this instance tells the user and shuts down before any startup step
                // runs.
                if (!ok)
                {
                    Console.WriteLine("Another instance of related software is running.");
                    System.Windows.MessageBox.Show("Another instance of related software is running.", "PrivoLin");
                    Application.Current.Shutdown();
                    return;
                }

                // On a console the process waits a second and then stops if the Windows session is
                // already ending, so no startup work begins during logoff or shutdown.
                if (PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole)
                {
                    // Give the consoles some time to settle. Windows seems to run processes on start error or not...
                    Thread.Sleep(1000);
                    if (PRIRORA.UtilsLib.LifetimeManagement.SessionIsEnding)
                    {
                        Application.Current.Shutdown();
                        return;
                    }
                }

                urlList.ShowProgress(logSet!);

                // Check if command line args include -h
                urlList.Init("Check For Hidden Flag", () => this.ExtractControl(args.Args));

                // Registers the SafeShutDown terminal command early; the interpreter loop that
                // serves it is started later, in the "Start Cmd Interp" step.
                urlList.Init("Add Terminal Commands", this.UpdateOutline);
                // Only the startup thread's culture is set here. Threads created afterwards, such
                // as the command interpreter, do not inherit this assignment.
                urlList.Init("Set Culture", () => Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB"));
                // Depending on ProcessUtil.UnhandledExceptionsTerminateProcess, both handlers
                // either log and end or suppress the failure, or log and leave the runtime's own
                // handling in place; see FindContext and RebuildPage.
                urlList.Init("Register For Unhandled Exceptions", () =>
                {
                    AppDomain.CurrentDomain.UnhandledException += FindContext;
                    TaskScheduler.UnobservedTaskException += RebuildPage;
                });

                // The XML configuration is read before splash setup because LoadBuilder reads
                // Singleton<DriveStream>.Instance.ArgumentXElements for the SplashScreen
                // attribute.
                urlList.Init("Read XML configuration", Singleton<DriveStream>.Instance.ConnectLine);
                urlList.Init("Init From Product Platform", TextFileToken.DetachMemory);
                urlList.Init("Loading screen configuration if provided ", PathHelper.DetachMemory);
                urlList.Init("Telnet & Severity", () =>
                {
                    TelnetAndSeverityInit.InitTelnetAndSeverity("SystemStartSequencer", ProcessUtil.IsInDevelopmentMode, 2330, false, null);
                });

                urlList.Init("Start Severity", () =>
                {
                    // Started after the telnet and severity initialisation step, with the system
                    // information string as its opening entry.
                    logSet!.Begin(PRIRORA.UtilsLib.ProcessUtil.GetSystemInformationString());
                });

                // From here on, a startup failure is reported through logSet instead of the
                // console.
                logToEventLog = true;
                urlList.Init("Log Windows Event", () => FindNetwork("SSS with ID " + lastPropStore + " starting"));
                logSet.TraceEvent(TraceEventType.Information, 0, "Running as admin: {0}", PRIRORA.UtilsLib.ProcessUtil.IsAdministrator() ? "True" : "False");
                if (PRIRORA.UtilsLib.ProcessUtil.IsRunningOnWindowsEmbedded)
                {
                    logSet.TraceEvent(TraceEventType.Information, 0, "Windows Embedded version: {0}", PRIRORA.UtilsLib.ProcessUtil.WindowsEmbeddedVersion(logSet));
                }

                urlList.Init("Test Windows Timer Consistency", () => new WinTimerTest(0.2).RunTestAsync());
                urlList.Init("Detect Adapters", () => Singleton<NetworkAdapters>.Instance.DetectAdapters(DetectionScope.LanOnly, false, false));
                urlList.Init("Display System Information", () =>
                {
                    logSet.TraceInformation("OS Description: {0}", System.Runtime.InteropServices.RuntimeInformation.OSDescription);
                    logSet.TraceInformation("Framework Description: {0}", System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription);
                    logSet.TraceInformation("OS Version: {0}", Environment.OSVersion);
                    logSet.TraceInformation("Runtime Version {0}", Environment.Version);
                    logSet.TraceInformation("Operating System {0}", ProcessUtil.OSVersion);
                });

                urlList.Init("Start Network Database Discovery", () =>
                {
                    NetworkDatabase.Instance.StartDiscovering(NetworkComponentType.SystemStartSequencer);
                });

                logSet.TraceEvent(TraceEventType.Information, 0, "System Start Sequencer starting with command line {0}", Environment.CommandLine);

                urlList.Init("Archive Logs", () => Singleton<SeveritySetter>.Instance.ArchiveLogs());
                // Hands the log directory, the ExitQueue filter, the 10 MiB budget and the
                // SplitRegistry handler to the file size monitor. SplitRegistry in turn starts
                // OrderComponent, which does the trimming.
                urlList.Init("File Size Monitor", () => Singleton<MenuItemAttribute>.Instance.RebuildEmulator(SystemFilePaths.CurrentLogFileDir, ExitQueue, userDataMap, SplitRegistry));
                urlList.Init("Start Cmd Interp", () =>
                {
                    // A background thread, so the blocking interpreter loop in CheckDirectory does
                    // not keep the process alive once the application shuts down.
                    Thread t = new Thread(CheckDirectory) { Name = "Command Interpreter", IsBackground = true };
                    ThreadManager.Add(t);
                    t.Start();
                });

                urlList.Init("Add Main Thread To ThreadManager", () =>
                {
                    // The null cast selects the string overload and registers the calling thread;
                    // the name is set right after, so the thread shows as Main.
                    ThreadManager.Add((string)null);
                    Thread.CurrentThread.Name = "Main";
                });

                urlList.Init("Add Thread Commands", ListThreads.AddCommands);
                urlList.Init("Thread Test", () => new ThreadTest(0, true));
                // Must come before "Set Up Splash Screens". DeleteResource makes each splash
                // window owned by Application.Current.MainWindow, and FreePackage and SelectServer
                // do nothing while MainWindow is null.
                urlList.Init("Create Main Window", this.CopyActivity);
                urlList.Init("Force GC2", () => GarbageTest.ForceGc2("Init", true));
                urlList.Init("Garbage Test", () =>
                {
                    const long oneMb = 1024 * 1024;
                    const long oneHundredMb = 100 * oneMb;
                    const long sevenHundredMb = 7 * oneHundredMb;
                    const long eightHundredMb = 8 * oneHundredMb;
                    long garbageLimit = (long)(sevenHundredMb * 0.85); // 595 Mb
                    _ = new GarbageTest(eightHundredMb, sevenHundredMb, garbageLimit, 25 * oneMb, 100 * oneMb);
                    // The handler is hooked to a static event, so the subscription outlives the
                    // discarded GarbageTest instance and keeps this object reachable.
                    GarbageTest.MaximumMemoryUseExceeded += this.ConnectPath;
                });

                urlList.Init("Make Discoverable", () =>
                {
                    // The handler is attached before MakeDiscoverable, so a notification raised
                    // during that call is not missed.
                    NetworkDatabase.Instance.NowDiscoverable += CheckTemplate;
                    NetworkDatabase.Instance.MakeDiscoverable();
                });

                urlList.Init("Add ShowInit Command", () =>
                {
                    Singleton<PRIRORA.CmdInterp.Interp>.Instance.AddCmd(new Cmd("SHOWinit", "Show how long init took", RebuildAssembly));
                });

                urlList.Init("Set Up Splash Screens", LoadBuilder);
                urlList.Init("Move Mouse To Bottom Left", ShowDomain);
                // Runs after the splash windows are set up, so the first progress callbacks into
                // FreePackage find windows to update.
                urlList.Init("Init Start Sequencer", ConnectLine);
                // Subscribed last; DisconnectFunction removes this handler before it stops the
                // start sequencer.
                urlList.Init("Register for Screen Changes", () => ScreenConfiguration.Instance.OnScreenChanged += this.UnregisterFunction);
                logSet.StatupComplete(nodeList);
            }
            catch (Exception e)
            {
                // An exception from any step skips all remaining steps and shuts the application
                // down.
                if (logToEventLog)
                {
                    logSet!.TraceEvent(TraceEventType.Critical, 0, "Failed to start with exception: {0}", e);
                }
                else
                {
                    Console.WriteLine("Failed to start with exception: {0}", e);
                }

                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Called when the screen configuration changes.
        /// </summary>
        /// <param name="screen">The screen.</param>
        /// <param name="operation">The operation.</param>
        private void UnregisterFunction(ScreenSettings screen, ScreenOperation operation)
        {
            // Only screen additions re-run the application check, passing FreePackage as the
            // progress callback again. Every operation, including removals and changes, still
            // reaches the layout check at the bottom, even if the recheck threw.
            if (operation is ScreenOperation.Add)
            {
                try
                {
                    logSet!.TraceEvent(TraceEventType.Information, 0, "Screen Changed: Rechecking if applications should be started");
                    EditorResolver.UnregisterFunction.FindContext(new TeltanexList(FreePackage));
                }
                catch (Exception e)
                {
                    logSet!.TraceEvent(TraceEventType.Error, 0, "Screen Changed: exception: " + e.ToString());
                }
            }

            ScreenConfiguration.Instance.EnsureScreenLayoutIsCorrect();
        }

        /// <summary>
        /// Extracts the command line arguments to check for ones we're interested in.
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        private void ExtractControl(string[] args)
        {
            // don't show the splash screen if "-h" is provided
            if (args.Any(static x => x == "-h"))
            {
                // The flag must match "-h" exactly and case-sensitively. The hide only happens
                // when the running Application is a PartitionEventArgs; otherwise the argument is
                // ignored.
                if (Application.Current is PartitionEventArgs ssa && ssa != null)
                {
                    ssa.SelectDirectory.Visible = false;
                }
            }
        }

        /// <summary>
        /// Show the mouse cursor in the bottom left of the primary screen.
        /// This is used to lose the cursor when booting and is called in normal boots.
        /// </summary>
        private void ShowDomain()
        {
            // Only on a console. The cursor goes to the primary screen's left edge and bottom
            // coordinate, for example 0 and 1080 on a 1920×1080 primary screen.
            if (PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole)
            {
                logSet!.TraceEvent(TraceEventType.Information, 0, "Moving mouse cursor to bottom left of screen: " +
                                                                  $"System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left: {System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left} " +
                                                                  $"System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom: {System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom} ");
                Win32API.SetCursorPos(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom);
            }
        }

        /// <summary>
        /// Loads the builder.
        /// </summary>
        private void LoadBuilder()
        {
            // True when any <args> element in the configuration carries SplashScreen="false"; the
            // name and value comparisons are exact and case-sensitive.
            bool gosPresent;
            if (Singleton<DriveStream>.Instance.ArgumentXElements != null)
            {
#pragma warning disable RCS1077 // Optimise LINQ usage
                gosPresent = Singleton<DriveStream>.Instance.ArgumentXElements
                    .SelectMany(static item => item.Attributes(), (item, attribute) => new SelectionManager<XElement, XAttribute>(item, attribute))
                    .Where(static item => item.attribute.Name == "SplashScreen" && item.attribute.Value == "false")
                    .Select(static item => item.attribute)
                    .Any();
#pragma warning restore RCS1077 // Optimise LINQ usage
            }
            else
            {
                // Without <args> in the configuration, the default is to show splash screens.
                logSet!.TraceEvent(TraceEventType.Error, 0, "ArgumentXElements is null - maybe no <args> in the SSS config? Defaulting to showing splash screens.");
                gosPresent = false;
            }

            if (!gosPresent)
            {
                // Subscribed before the windows are created, so screens that appear meanwhile are
                // handled by DeleteBuilder. The timer tick and FreePackage at 100% unsubscribe it.
                ScreenConfiguration.Instance.OnScreenChanged += this.DeleteBuilder;
                foreach (ScreenSettings screen in ScreenConfiguration.Instance.GetScreens())
                {
                    // At this point parentGenerator is still 0, because FreePackage is only
                    // registered later in ConnectLine, so DisposeAction is true and every screen
                    // gets a window.
                    if (this.DisposeAction(screen))
                    {
                        OptionsScope window = this.DeleteResource(screen);
                        window.Show();
                        lock (this.pathDisposed)
                        {
                            this.pathDisposed.Add(window);
                        }
                    }
                }
            }

            // A Windows Forms timer raises Tick on the creating UI thread's message loop, so the
            // handler can close windows directly.
            Timer timer = new Timer { Interval = lastManager };
            timer.Tick += (sender, e) =>
            {
                // The windows close when no progress came in during the last interval or after
                // five minutes overall. For example, progress at 30 s keeps the windows through
                // the 60 s tick, and if nothing more arrives the 120 s tick closes them. The timer
                // stops once this branch runs, even if FreePackage had already closed every
                // window.
                if (!this.currentUserData || this.ResolvePlugin())
                {
                    timer.Stop();
                    ScreenConfiguration.Instance.OnScreenChanged -= this.DeleteBuilder;

                    bool hasSplashScreens;
                    lock (this.pathDisposed)
                    {
                        hasSplashScreens = this.pathDisposed.Any();
                    }

                    if (hasSplashScreens)
                    {
                        logSet!.TraceEvent(TraceEventType.Warning, 0, "Closing splash screens due to {0}", this.ResolvePlugin() ? "timeout" : "progress inactivity.");
                        this.Reduce();
                    }
                }

                // Cleared after every tick, so the next tick only sees progress reported during
                // the following 60 seconds.
                this.currentUserData = false;
            };

            timer.Start();
        }

        /// <summary>
        /// Checks whether to dispose action.
        /// </summary>
        /// <param name="screen">The screen.</param>
        /// <returns>True if disposal action is to be taken.</returns>
        private bool DisposeAction(ScreenSettings screen)
        {
            // While progress is below 100, every screen qualifies. From 100 on, only the primary
            // screen qualifies, or every screen on Windows Embedded. For example, a monitor
            // plugged in at 100% on a desktop gets no splash unless it is primary.
            return this.parentGenerator < 100 ||
                PRIRORA.UtilsLib.ProcessUtil.IsRunningOnWindowsEmbedded ||
                screen.Primary;
        }

        /// <summary>
        /// Returns a splash window's rectangle. On Windows Embedded it is the whole screen;
        /// otherwise it is a window 1/2.4 the size of the primary WPF work area, centred in it,
        /// whichever screen was passed. For a 1920×1080 work area this gives 800×450 at left 560,
        /// top 315.
        /// </summary>
        private static System.Drawing.Rectangle FreeStream(ScreenSettings screen)
        {
            if (PRIRORA.UtilsLib.ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                return screen.Bounds;
            }
            else
            {
                // Use logical units on normal machines
                int width = (int)System.Windows.SystemParameters.WorkArea.Width;
                int height = (int)System.Windows.SystemParameters.WorkArea.Height;
                int newWidth = (int)(width / 2.4);
                int newHeight = (int)(height / 2.4);
                int newTop = (height - newHeight) / 2;
                return new System.Drawing.Rectangle((width - newWidth) / 2, newTop, newWidth, newHeight);
            }
        }

        /// <summary>
        /// Deletes the builder.
        /// </summary>
        /// <param name="screen">The screen.</param>
        /// <param name="operation">The operation.</param>
        private void DeleteBuilder(ScreenSettings screen, ScreenOperation operation)
        {
            // Screen events may arrive on another thread. The call is re-posted to the dispatcher
            // without waiting and then returns, so the body only ever runs on the UI thread.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
#pragma warning disable VSTHRD101 // Avoid unsupported async delegates BeginInvoke has no timeout requirements as it is non-blocking
                Application.Current.Dispatcher.BeginInvoke(new Action(() => this.DeleteBuilder(screen, operation)));
#pragma warning restore VSTHRD101 // Avoid unsupported async delegates
                return;
            }

            logSet!.TraceEvent(TraceEventType.Information, 0, string.Format("Screen configuration changed. {0}", operation));
            lock (this.pathDisposed)
            {
                try
                {
                    // Windows on the affected device are captured before the switch, so Remove can
                    // change the live list while iterating this copy.
                    OptionsScope[] windows = this.pathDisposed.Where(w => w.ScreenDeviceId == screen.DeviceId).ToArray();
                    switch (operation)
                    {
                        case ScreenOperation.Add:
                            if (this.DisposeAction(screen))
                            {
                                OptionsScope newWin = this.DeleteResource(screen);
                                newWin.Show();
                                // A window added mid-startup starts at the last known percentage
                                // instead of zero.
                                newWin.BatchBuildPackage(this.parentGenerator);
                                this.pathDisposed.Add(newWin);
                            }

                            break;

                        case ScreenOperation.Remove:
                            foreach (OptionsScope win in windows)
                            {
                                win.Close();
                                this.pathDisposed.Remove(win);
                            }

                            break;

                        case ScreenOperation.Change:
                            foreach (OptionsScope win in windows)
                            {
                                // Bounds are recomputed for each window on the device. On
                                // non-embedded machines this yields the same centred rectangle for
                                // every screen.
                                System.Drawing.Rectangle bounds = FreeStream(screen);
                                win.SelectMenu(bounds);
                            }

                            break;

                        default:
                            logSet!.TraceEvent(TraceEventType.Warning, 0, string.Format("Unknown screen operation {0}", operation));
                            break;
                    }
                }
                catch (Exception e)
                {
                    logSet!.TraceEvent(TraceEventType.Error, 0, string.Format("Exception during screen configuration change: {0}", e));
                }
            }
        }

        /// <summary>
        /// Deletes the resource.
        /// </summary>
        /// <param name="screen">The screen.</param>
        /// <returns>An OptionsScope.</returns>
        private OptionsScope DeleteResource(ScreenSettings screen)
        {
            System.Drawing.Rectangle bounds = FreeStream(screen);
            // Manual startup location so the supplied bounds are honoured. The window is kept out
            // of the taskbar and owned by the hidden main window created in CopyActivity.
            OptionsScope window = new OptionsScope(screen, bounds)
            {
                WindowStartupLocation = System.Windows.WindowStartupLocation.Manual,
                ShowInTaskbar = false,
                Owner = Application.Current.MainWindow,
            };

            return window;
        }

        /// <summary>
        /// Called when the maximum memory use is exceeded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ConnectPath(object? sender, EventArgs e)
        {
            // Runs synchronously on the UI thread at Send priority. On Windows Embedded the
            // application only shuts down; elsewhere IncreaseFunction restarts it. Both paths need
            // MainWindow and only log when it is null.
            if (PRIRORA.UtilsLib.ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                Application.Current.Dispatcher.Invoke(
                    () =>
                    {
                        if (Application.Current.MainWindow != null)
                        {
                            logSet!.TraceEvent(TraceEventType.Error, 0, "Maximum memory use exceeded - requesting a restart.");
                            Application.Current.Shutdown();
                        }
                        else
                        {
                            logSet!.TraceEvent(TraceEventType.Error, 0, "OnMaximumMemoryUseExceeded: Failed to shutdown SSS as App.MainWindow == null");
                        }
                    },
                    DispatcherPriority.Send);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(this.IncreaseFunction, DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// Called when network detected component with specific LocalInformationEndPoint is discoverable.
        /// </summary>
        /// <param name="sender">The Sender.</param>
        /// <param name="e">Event args including LocalInformationEndPoint.</param>
        private static void CheckTemplate(object? sender, NowDiscoverableEventArgs e)
        {
            // Passes the endpoint from NetworkDatabase's NowDiscoverable event on to the start
            // sequencer.
            EditorResolver.UnregisterFunction.InsertControl(e.LocalInformationEndpoint);
        }

        /// <summary>
        /// A filter for file info instances. Returns true if it's a zip file that either contains _Cont or starts with SyslogMessages.
        /// </summary>
        /// <param name="file">The file info instance.</param>
        /// <returns>True if the file is one we should include.</returns>
        private static bool ExitQueue(FileInfo file)
        {
            // The extension check is exact and case-sensitive, so "a_Cont.ZIP" is rejected.
            // "Log_Cont1.zip" and "SyslogMessages_2.zip" pass; "Syslog.zip" does not.
            if (!file.Extension.Equals(".zip"))
            {
                return false;
            }

            bool isLogZip = file.Name.Contains("_Cont");
            bool isSyslogMessagesZip = file.Name.StartsWith("SyslogMessages");

            return isLogZip || isSyslogMessagesZip;
        }

        /// <summary>
        /// Called when one or more files matching the <see cref="ExitQueue"/> filter were found. Ensures it's not more than 10M.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The even args.</param>
        private static void SplitRegistry(object? sender, EventArgs e)
        {
#pragma warning disable VSTHRD110 // Observe result of async calls It's essentially a fire and forget task that doesn't need oversight
            // Trimming runs as a thread-pool task so the monitor's caller is not held up by file
            // enumeration and deletes. The task is not awaited, and OrderComponent logs its own
            // failures.
            Task.Run(OrderComponent);
#pragma warning restore VSTHRD110
        }

        /// <summary>
        /// Orders the component.
        /// </summary>
        [SuppressMessage("Usage", "VSSpell001:Spell Check", Justification = "API")]
        private static void OrderComponent()
        {
            try
            {
                // Names the pool thread for diagnostics. The finally block clears the name because
                // the thread returns to the pool.
                ThreadManager.AddAndSetDebugName("TrimOldLogFiles");

                DirectoryInfo logs = new DirectoryInfo(PRIRORA.UtilsLib.SystemFilePaths.CurrentLogFileDir);
                if (logs.Exists)
                {
                    // Only zips accepted by ExitQueue count toward the budget; other files in the
                    // directory are never deleted here.
                    List<FileInfo> zips = logs.EnumerateFiles().Where(ExitQueue).ToList();
                    if (zips.Count > 0)
                    {
                        long size = TemplateAttribute.ProcessVector(zips.Sum(f => f.Length));
                        logSet!.TraceInformation("Total log file chunk size is now {0} B. Deleting oldest chunks.", size);
                        // Sorted ascending by creation time, so index 0 is the oldest chunk and is
                        // deleted first.
                        zips.Sort((x, y) =>
                        {
                            if (x.CreationTime < y.CreationTime)
                            {
                                return -1;
                            }

                            if (x.CreationTime > y.CreationTime)
                            {
                                return 1;
                            }

                            return 0;
                        });

                        int deleted = 0;
                        // Deletes the oldest chunks while the total exceeds 10 MiB. For example,
                        // four 4 MiB chunks total 16 MiB; deleting two leaves 8 MiB and the loop
                        // stops with deleted = 2. When the total is already within budget, the
                        // loop never runs and the warning branch below reports it.
                        for (; size > userDataMap && deleted < zips.Count; deleted++)
                        {
                            long fileSize = TemplateAttribute.ProcessVector(zips[deleted].Length);
                            try
                            {
                                logSet!.TraceInformation("Deleting log file chunk {0}", zips[deleted].Name);
                                zips[deleted].Delete();
                            }
#pragma warning disable CC0004 // Catch block cannot be empty
                            catch (Exception e)
#pragma warning restore CC0004 // Catch block cannot be empty
                            {
                                logSet!.TraceEvent(TraceEventType.Error, 0, "TrimOldLogFiles: Cannot delete file {0} with: {1}.", zips[deleted].Name, e);
                            }

                            // Subtracted whether or not Delete threw, so a chunk that could not be
                            // removed still counts toward the reduction and toward deleted.
                            size -= fileSize;
                        }

                        if (deleted > 0)
                        {
                            logSet!.TraceInformation("Deleted {0} log file chunk(s). Size is now {1} B.", deleted, size);
                        }
                        else
                        {
                            logSet!.TraceEvent(TraceEventType.Warning, 0, "Unable to delete any log file chunks. Size is {0} B.", size);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logSet!.TraceEvent(TraceEventType.Error, 0, "TrimOldLogFiles failed with: {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// A simple command to show the time taken to load splash screens after init.
        /// </summary>
        private static void RebuildAssembly()
        {
            // Runs on the command interpreter thread when SHOWinit is entered.
            urlList.Show();
        }

        /// <summary>
        /// Runs the command line processing in a thread.
        /// </summary>
        private static void CheckDirectory()
        {
            // Registers the interpreter thread with ThreadManager before entering the loop, which
            // blocks this thread for as long as the loop runs.
            ThreadManager.Add((string)null);

#pragma warning disable VSTHRD002 // Avoid problematic synchronous waits there is no UI thread to interrupt
            Singleton<PRIRORA.CmdInterp.Interp>.Instance.CmdInterpLoop(null, null);
#pragma warning restore VSTHRD002
        }

        /// <summary>
        /// Final chance exception handling. Logs the exception.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event.</param>
        private static void FindContext(object sender, UnhandledExceptionEventArgs e)
        {
#pragma warning disable CC0004 // Fake if
#pragma warning disable CC0001 // Fake if
            // With UnhandledExceptionsTerminateProcess false, the finally block ends the process
            // with exit code 1, even if logging failed. With it true, nothing more is done here,
            // and a logging failure is rethrown.
            try
            {
                // ExceptionObject may be a non-Exception object; the as-cast then yields null, and
                // null is what gets logged.
                Exception? exception = e.ExceptionObject as Exception;
                logSet!.TraceEvent(TraceEventType.Critical, 0, "Unhandled Exception: {0}", exception);
            }
            catch (Exception)
            {
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                if (!ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    Environment.Exit(1);
                }
            }
#pragma warning restore CC0001 // Fake if
#pragma warning restore CC0004 // Fake if
        }

        /// <summary>
        /// Final chance exception handling for tasks. Logs the exception and sets it as seen.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event.</param>
        private static void RebuildPage(object? sender, UnobservedTaskExceptionEventArgs e)
        {
#pragma warning disable CC0004 // Fake if
#pragma warning disable CC0001 // Fake if
            // With UnhandledExceptionsTerminateProcess false, the exception is marked observed, so
            // the task scheduler does not escalate it. With it true, the exception is left
            // unobserved and a logging failure is rethrown.
            try
            {
                logSet!.TraceEvent(TraceEventType.Critical, 0, "Unobserved task exception: {0}", e.Exception);
            }
            catch (Exception)
            {
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                if (!ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    e.SetObserved();
                }
            }
#pragma warning restore CC0001 // Fake if
#pragma warning restore CC0004 // Fake if
        }

        /// <summary>
        /// Creates the main window.
        /// </summary>
        private void CopyActivity()
        {
            System.Drawing.Rectangle bounds = new System.Drawing.Rectangle(0, 0, 0, 0);    // just so App doesn't go bananas.
            // A hidden main window with no screen. Show followed by Hide forces its native window
            // handle to be created, which RebuildControl needs for WindowInteropHelper and the
            // splash windows need as their owner.
            Application.Current.MainWindow = new OptionsScope(null, bounds);
            Application.Current.MainWindow.Show();
            Application.Current.MainWindow.Hide();
        }

        /// <summary>
        /// Resolves the plugin.
        /// </summary>
        /// <returns>True if resolved or false.</returns>
        private bool ResolvePlugin()
        {
            // Strictly more than five minutes since startup; at exactly five minutes this still
            // returns false.
            return (DateTime.Now - this.nodeList) > this.optionsEnabled;
        }

        /// <summary>
        /// Reduces this instance.
        /// </summary>
        private void Reduce()
        {
            lock (this.pathDisposed)
            {
                // Iterates a snapshot so the live list can shrink inside the loop. The warning
                // below fires only if a window is still in the list afterwards.
                foreach (OptionsScope win in this.pathDisposed.ToArray())
                {
                    win.Close();
                    this.pathDisposed.Remove(win);
                }

                if (this.pathDisposed.Any())
                {
                    logSet!.TraceEvent(TraceEventType.Warning, 0, "Not all splash screens were closed.");
                }
            }
        }

        /// <summary>
        /// Updates the progress bar.
        /// </summary>
        /// <param name="currentPercentage">The new progress value.</param>
        private void FreePackage(int currentPercentage)
        {
            // The flags are set on the caller's thread before dispatching, so the splash timer
            // sees progress even if the UI update fails.
            this.currentUserData = true;
            this.parentGenerator = currentPercentage;
            // Invoke blocks the reporting thread until the UI update finishes at Send priority.
            Application.Current.Dispatcher.Invoke(
                () =>
                {
                    if (Application.Current.MainWindow != null)
                    {
                        try
                        {
                            // At 100% or more, the screen-change subscription is dropped and all
                            // splash windows close; below 100, each window gets the new
                            // percentage. For example, 40 updates every window to 40, while 100
                            // closes them and makes DisposeAction reject non-primary screens.
                            if (currentPercentage >= 100)
                            {
                                ScreenConfiguration.Instance.OnScreenChanged -= this.DeleteBuilder;

                                bool hasSplashScreens;
                                lock (this.pathDisposed)
                                {
                                    hasSplashScreens = this.pathDisposed.Any();
                                }

                                if (hasSplashScreens)
                                {
                                    logSet!.TraceEvent(TraceEventType.Information, 0, "Closing splash screens as progress has reached {0}% after {1:mm\\:ss\\.f}", currentPercentage, DateTime.Now - this.nodeList);
                                    this.Reduce();
                                }
                                else
                                {
                                    logSet!.TraceEvent(TraceEventType.Information, 0, "Overall progress has reached {0}% after {1:mm\\:ss\\.f} but splash screens have already closed.", currentPercentage, DateTime.Now - this.nodeList);
                                }
                            }
                            else
                            {
                                lock (this.pathDisposed)
                                {
                                    foreach (OptionsScope win in this.pathDisposed)
                                    {
                                        win.BatchBuildPackage(currentPercentage);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            logSet!.TraceEvent(TraceEventType.Information, 0, string.Format("StartProgress: Unexpected error encountered: {0}", e));
                        }
                    }
                    else
                    {
                        logSet!.TraceEvent(TraceEventType.Error, 0, "StartProgress: Failed as App.MainWindow was found to be null");
                    }
                },
                DispatcherPriority.Send);
        }

        /// <summary>
        /// Initialise start sequencer.
        /// </summary>
        private void ConnectLine()
        {
            try
            {
                // Registers FreePackage as the progress callback and RebuildTextFile for the exit
                // event. A failure is logged and startup continues without progress or exit
                // handling from the start sequencer.
                EditorResolver.UnregisterFunction.CheckDirectory(new TeltanexList(this.FreePackage));
                EditorResolver.UnregisterFunction.parentGenerator += this.RebuildTextFile;
            }
            catch (Exception exception)
            {
                logSet!.TraceEvent(TraceEventType.Error, 0, "InitStartSequencer: exception: " + exception.ToString());
            }
        }

        /// <summary>
        /// Handle exit original from start sequencer.
        /// </summary>
        /// <param name="sender">UNUSED.</param>
        /// <param name="e">The exit details.</param>
        private void RebuildTextFile(object? sender, EditorResolver.EmulatorEditor e)
        {
            // Forwards both flags from the event to the dispatcher-thread exit path.
            this.SelectServer(e.ShutdownAfterExit, e.RemoteShutdown);
        }

        /// <summary>
        /// Exits on the dispatcher thread.
        /// </summary>
        /// <param name="shutdownAfterExit">Value to be sent to exit function.</param>
        /// <param name="isRemoteShutdown">Value to be sent to exit function.</param>
        private void SelectServer(bool shutdownAfterExit, bool isRemoteShutdown)
        {
            try
            {
                // Invoke is synchronous at Send priority, so the caller waits until
                // DisconnectFunction has finished, including its confirmation dialog and waits.
                // The caller may be the terminal thread, the start-sequencer event or
                // PrintCommand. Exceptions from the exit itself and from invoking are logged
                // separately and never rethrown.
                Application.Current.Dispatcher.Invoke(
                    () =>
                    {
                        if (Application.Current.MainWindow != null)
                        {
                            try
                            {
                                this.DisconnectFunction(shutdownAfterExit, isRemoteShutdown);
                            }
                            catch (Exception e)
                            {
                                logSet!.TraceEvent(TraceEventType.Error, 0, "ExitOnDispatcherThread: Failed with exception: {0}", e);
                            }
                        }
                        else
                        {
                            logSet!.TraceEvent(TraceEventType.Error, 0, "ExitOnDispatcherThread: Failed as App.MainWindow was found to be null");
                        }
                    },
                    DispatcherPriority.Send);
            }
            catch (Exception exception)
            {
                logSet!.TraceEvent(TraceEventType.Error, 0, "ExitOnDispatcherThread: Got exception invoking: {0}", exception);
            }
        }

        /// <summary>
        /// Handles the ShutDown event of the CallSequencer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        public void PrintCommand(object sender, EventArgs e)
        {
            // Treated as a local exit without power off.
            this.SelectServer(false, false);
        }

        /// <summary>
        /// Called to exit the WPF application and for system shutdown if requested.
        /// </summary>
        /// <param name="shutDownAfterExit">Should the system power off.</param>
        /// <param name="isRemoteShutdown">Is this a remote shut down.</param>
        private void DisconnectFunction(bool shutDownAfterExit, bool isRemoteShutdown)
        {
            logSet!.TraceEvent(TraceEventType.Information, 0, "Exit: called with shutdownAfterExit {0}, isRemoteShutdown {1}", shutDownAfterExit, isRemoteShutdown);
            // Only reached on the UI thread through SelectServer, so this check-then-set needs no
            // lock.
            if (this.sessionMap)
            {
                return; // Don't allow this to run twice.
            }

            this.sessionMap = true;
            // A remote shutdown skips the confirmation dialog. A local one goes through
            // RebuildControl, which may ask the user.
            if (isRemoteShutdown || RebuildControl())
            {
                logSet!.TraceEvent(TraceEventType.Critical, 0, "Exit: is exiting with shutDownAfterExit {0}, isRemoteShutdown {1}", shutDownAfterExit, isRemoteShutdown);
                if (!this.cancelMap)
                {
                    this.cancelMap = true;
                    ScreenConfiguration.Instance.OnScreenChanged -= this.UnregisterFunction;   // Stop listening for Screen changes before powering off as this causes issues.
                    // The second argument is true for local exits and false for remote ones.
                    EditorResolver.UnregisterFunction.SelectServer(false, !isRemoteShutdown, shutDownAfterExit);
                }

                // Waits at most 30 s for pending log output; the time actually taken is logged.
                TimeSpan waitTime = TimeSpan.FromSeconds(30);
                int tickStart = Environment.TickCount;
                TelnetAndSeverityInit.WaitForOutputToComplete((int)waitTime.TotalMilliseconds);
                int tickEnd = Environment.TickCount;
                logSet!.TraceEvent(TraceEventType.Information, 0, "Exit: waited {0} for output to be output", tickEnd - tickStart);
                try
                {
                    FileSystemFuncs.DiskMgr.Dispose();
                    // Shutdown returns, and the remaining steps still run in this call: the
                    // event-log entry, the optional power off and closing the trace.
                    Application.Current.Shutdown();
                }
                catch (Exception e)
                {
                    logSet.TraceEvent(TraceEventType.Error, 0, "Exit: error calling Close(): {0}", e);
                }

                FindNetwork("SSS with ID " + lastPropStore + " exiting");

                // Power off follows a 1 s pause, plus 5 s more for a local exit. For example, that
                // is 6 s in total when SafeShutDown is entered without arguments.
                if (shutDownAfterExit)
                {
                    Thread.Sleep(1000);

                    // if we're not remotely powered down, wait a while longer - don't need a long wait for remote
                    if (!isRemoteShutdown)
                    {
                        Thread.Sleep(5000);
                    }
                    logSet.TraceEvent(TraceEventType.Critical, 0, "REQUESTING SYSTEM POWER OFF!");
                    PRIRORA.TalbeVik.Platform.PowerManagement.PowerOff();
                }

                // The trace source is ended last, after the power-off request, so the messages
                // before it are still recorded.
                logSet.End();  // Should Be Called Right At The Ending.
            }
            else
            {
                logSet!.TraceEvent(TraceEventType.Information, 0, "Exit: Not exiting after all.");
                // Clearing the guard lets a later exit request try again.
                this.sessionMap = false;
            }
        }

        /// <summary>
        /// Called to confirm whether to exit application and continue to exit the WPF application.
        /// </summary>
        /// <returns>Choice of exit.</returns>
        private static bool RebuildControl()
        {
            // Confirm Exit If Not Ran From A Console
            if (!PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole && !LifetimeManagement.ApplicationIsShuttingDown && Application.Current.MainWindow != null)
            {
                // The user is asked only off-console, when the application is not already shutting
                // down and a main window exists; otherwise exit is confirmed automatically. The
                // WPF window's handle is wrapped in a NativeWindow to serve as the dialog owner,
                // and ReleaseHandle detaches it without destroying the window.
                NativeWindow win = new NativeWindow();
                win.AssignHandle(new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle);
                try
                {
                    // Any answer other than Yes cancels the exit.
                    if (DiskFactory.EditPath(win, "Are you sure you want to exit the application?", "PrivoLin") != DialogResult.Yes)
                    {
                        logSet!.TraceEvent(TraceEventType.Information, 0, "ConfirmExit: User chose not to shut down.");
                        return false;
                    }
                }
                finally
                {
                    win.ReleaseHandle();
                }
            }

            return true;
        }

        /// <summary>
        /// Writes a log message to Windows event log and severity.
        /// </summary>
        /// <param name="logMessage">The message to log.</param>
        private static void FindNetwork(string logMessage)
        {
            try
            {
                // If the Windows event log is unhappy logging the message
                // to Windows Event then an exception is thrown, so log the
                // exception but continue.
                #pragma warning disable CA1303 // There's no need to localise this log
                using EventLog eventLog = new EventLog("Application")
                {
                    Source = "Application",
                };
                // A write failure is caught and logged, and the message is still traced below.
                eventLog.WriteEntry(logMessage, EventLogEntryType.Information, 1000);
                #pragma warning restore CA1303 // Do not pass literals as localized parameters
            }
            catch (Exception e)
            {
                logSet!.TraceEvent(TraceEventType.Error, "Unable to write to Windows Event log with {0}", e);
            }

            // Traced whether or not the event-log write succeeded.
            logSet.TraceInformation(logMessage);
        }

        /// <summary>
        /// Initialize the commands in the command processor.
        /// </summary>
        private void UpdateOutline()
        {
            // Both arguments are optional; DeletePlugin supplies the defaults when they are
            // absent.
            Singleton<PRIRORA.CmdInterp.Interp>.Instance.AddCmd(new Cmd("SafeShutDown", "[poweroff t/f] [remote t/f] Safely shut the console down.", this.DeletePlugin, new OptionalArgument("poweroff", "Should we power off after shutting down t/f?"), new OptionalArgument("remote", "Should we treat this as a remote shut down t/f?")));
        }

        /// <summary>
        /// Called when the SafeShutDown terminal command is issued.
        /// </summary>
        /// <param name="vals">The values to the command.</param>
        private void DeletePlugin(UserArgumentValues vals)
        {
            // The defaults are to power off after exit and to treat the exit as local. With no
            // arguments, the command therefore goes through the local confirmation and powers the
            // machine off after the 6 s wait.
            bool powerOff = true;
            if (vals.ArgumentIsPresent("poweroff"))
            {
                vals.GetBoolValueForArgument("poweroff", out powerOff);
                System.Console.WriteLine($"Shutdown from terminal: User specified poweroff: {powerOff}");
            }

            bool remote = false;
            if (vals.ArgumentIsPresent("remote"))
            {
                vals.GetBoolValueForArgument("remote", out remote);
                System.Console.WriteLine($"Shutdown from terminal: User specified remote: {remote}");
            }

            System.Console.WriteLine($"Shut down from terminal command with powerOff: {powerOff} remote: {remote}");
            // Runs on the command interpreter thread, so SelectServer marshals the exit onto the
            // dispatcher.
            this.SelectServer(powerOff, remote);
        }

        /// <summary>
        /// Called when the maximum memory use is reached, this tries to restart the application.
        /// </summary>
        private void IncreaseFunction()
        {
            // Reached on the UI thread through ConnectPath. A Mutex can only be released by the
            // thread that owns it, so the release works only if this is the thread that created it
            // in SelectMenu.
            if (Application.Current.MainWindow != null)
            {
                // The mutex is released and closed before Restart, so the new instance can acquire
                // the single-instance mutex.
                this.activeKeywords?.ReleaseMutex();
                this.activeKeywords?.Dispose();
                // Application.Restart starts a new instance of the executable; the WPF Shutdown
                // that follows then ends this one.
                System.Windows.Forms.Application.Restart();
                Application.Current.Shutdown();
            }
            else
            {
                logSet!.TraceEvent(TraceEventType.Error, 0, "OnMaximumMemoryUseExceeded: Failed to shutdown SSS as App.MainWindow == null");
            }
        }
    }
}
