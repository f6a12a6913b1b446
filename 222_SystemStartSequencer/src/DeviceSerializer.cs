/*
 * Starts the application by running a fixed, ordered list of named start-up steps through one
 * shared InitTimer. Those steps register the handlers that the rest of the class depends on.
 * Splash windows, one per eligible screen, are kept in a locked list. Progress reports, screen
 * add, remove and change events, and a one-minute timer open, move, raise and close these windows.
 * Every exit path (connection-manager request, terminal command, OnExit) is sent to the dispatcher
 * thread and ends in RequestExit, which confirms, notifies, waits for trace output, shuts down and
 * can power off. Memory-ceiling events and log-size events lead to a shutdown or restart, or to
 * trimming old log chunks on a pool thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Threading;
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
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Timer = System.Windows.Forms.Timer;
using TempestProcessUtil = PRIRORA.TempestUtils.ProcessUtil;
using PlatformProcessUtil = PRIRORA.UtilsLib.Platform.ProcessUtil;
using PlatformLifetimeManagement = PRIRORA.UtilsLib.Platform.LifetimeManagement;

namespace SystemStartSequencer
{
  /// <summary>
  /// Manages progress and side effects during start up.
  /// </summary>
  internal class DeviceSerializer
  {
    /// <summary>
    /// Shared by every start-up step. Restart hands each named step to Init, and the SHOWinit
    /// command later calls Show on this same instance, so it is static and lives for the whole
    /// process.
    /// </summary>
    private static readonly InitTimer ThreadInALifeProgressAnimations = new InitTimer();

    private static readonly SeverityTraceSource Dbg = new SeverityTraceSource("SystemStartSequencer.App", SourceLevels.All);

    /// <summary>
    /// Random per-process tag written as 0x plus eight lowercase hex digits (for example 42 becomes
    /// 0x0000002a). It appears in both the starting and exiting event-log entries so the two can be
    /// paired.
    /// </summary>
    private static readonly string OurProcessId = String.Format("0x{0:x8}", new Random().Next());

    /// <summary>
    /// Open splash windows. Every read and write takes a lock on this list because progress
    /// reports, screen events and the timeout timer all touch it.
    /// </summary>
    private readonly List<SplashScreenWindow> _splashScreens = new List<SplashScreenWindow>();
    /// <summary>
    /// Held for the life of the process so a second instance fails IsOnlyInstance.
    /// RestartForMemoryUse releases it before starting the replacement process.
    /// </summary>
    private Mutex _syncObject;
    /// <summary>
    /// Last percent passed to StartProgress. Newly added splash windows are brought up to it, and
    /// ShouldWeShowSplashPopup tests it against 100.
    /// </summary>
    private int _progressPercent;
    /// <summary>
    /// Set by every progress report and cleared at the end of each timeout-timer tick, so a whole
    /// tick interval without a report closes the splash windows.
    /// </summary>
    private bool _progressReportedSinceLastCheck;

    /// <summary>
    /// Once set, the connection-manager notification and the OnScreenChanged unsubscription in
    /// RequestExit are not repeated.
    /// </summary>
    private bool _exiting;
    /// <summary>
    /// Blocks re-entry into RequestExit while an exit is under way. It is reset when the user
    /// declines the confirmation.
    /// </summary>
    private bool _exitStarted;

    private DateTime _startTime;
    /// <summary>
    /// Five minutes, measured from _startTime by HasSplashScreenTimedOut.
    /// </summary>
    private readonly TimeSpan _forceSplashScreenRemovalAfter = new TimeSpan(0, 5, 0);

    static DeviceSerializer()
    {
      // Runs once, before the first instance is created or any static member is used.
      ListThreads.Init();
    }

    public void Restart(StartupEventArgs e)
    {
      // Chooses where a start-up failure is reported: the console before the Dbg.Begin step has
      // run, and the Dbg trace source afterwards.
      bool severityStarted = false;

      try
      {
        RecordStartTime();

        // IsOnlyInstance has already requested shutdown in this case, so no start-up step runs.
        if(!IsOnlyInstance())
        {
          return;
        }

        if(TempestProcessUtil.IsOnAConsole)
        {
          // On a console there is a one-second pause before checking whether the Windows session
          // is ending. If it is, the application shuts down instead of starting.
          Thread.Sleep(1000);

          if(PlatformLifetimeManagement.SessionIsEnding)
          {
            Application.Current.Shutdown();
            return;
          }
        }

        ThreadInALifeProgressAnimations.ShowProgress(Dbg);

        // Steps run in the order listed. Any exception that reaches this method skips every
        // remaining step and falls to the catch below, which shuts the application down.
        ThreadInALifeProgressAnimations.Init("Check For Hidden Flag", () => CheckHiddenFlag(e.Args));
        ThreadInALifeProgressAnimations.Init("Add Terminal Commands", AddTerminalCommands);
        // Only the culture of the thread running the steps is changed. Threads started elsewhere
        // keep their own culture.
        ThreadInALifeProgressAnimations.Init("Set Culture", () => Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB"));
        ThreadInALifeProgressAnimations.Init("Register For Unhandled Exceptions", RegisterForUnhandledExceptions);
        // Must come before "Set Up Splash Screens", which reads ArgumentXElements from this
        // configuration.
        ThreadInALifeProgressAnimations.Init("Read XML configuration", () => Singleton<StartSequencerConfiguration>.Instance.ReadXmlConfiguration());
        ThreadInALifeProgressAnimations.Init("Init From Product Platform", () => ProductPlatform.Init());
        ThreadInALifeProgressAnimations.Init("Loading screen configuration if provided ", () => ScreenConfigurationLoader.LoadIfProvided());
        ThreadInALifeProgressAnimations.Init("Telnet & Severity", () => TelnetAndSeverityInit.InitTelnetAndSeverity(
          "SystemStartSequencer", ProcessUtil.IsInDevelopmentMode, 2330, false, null));

        ThreadInALifeProgressAnimations.Init("Start Severity", () => Dbg.Begin(TempestProcessUtil.GetSystemInformationString()));

        // Reached only after the Dbg.Begin step, so from here on any failure is traced rather than
        // written to the console.
        severityStarted = true;

        ThreadInALifeProgressAnimations.Init("Log Windows Event", () => WriteToEventLog("SSS with ID " + OurProcessId + " starting"));

        // These traces are called directly rather than through Init, so they are not timed as
        // steps.
        Dbg.TraceEvent(TraceEventType.Information, 0, "Running as admin: {0}", PlatformProcessUtil.IsAdministrator() ? "True" : "False");

        if(PlatformProcessUtil.IsRunningOnWindowsEmbedded)
        {
          Dbg.TraceEvent(TraceEventType.Information, 0, "Windows Embedded version: {0}", TempestProcessUtil.WindowsEmbeddedVersion(Dbg));
        }

        ThreadInALifeProgressAnimations.Init("Test Windows Timer Consistency", () => new WinTimerTest(0.2).RunTestAsync());

        ThreadInALifeProgressAnimations.Init("Detect Adapters", () => Singleton<NetworkAdapters>.Instance.DetectAdapters(DetectionScope.ExcludingLinkLocallyAssigned, false, false));
        ThreadInALifeProgressAnimations.Init("Start Network Database Discovery", () => NetworkDatabase.Instance.StartDiscovering());

        Dbg.TraceEvent(TraceEventType.Information, 0, "System Start Sequencer starting with command line {0}", Environment.CommandLine);

        // The archive limit is 10 GiB (10,737,418,240 bytes) on a console and 128 MiB
        // (134,217,728) otherwise. The L suffix keeps the multiplication in long; in int,
        // 10*1024*1024*1024 would overflow.
        ThreadInALifeProgressAnimations.Init("Archive Logs", () => LogFileArchiver.ArchiveLogs(TempestProcessUtil.IsOnAConsole ? 10L*1024*1024*1024 : 128L*1024*1024, null));
        ThreadInALifeProgressAnimations.Init("File Size Monitor", MonitorFileSizes);

        ThreadInALifeProgressAnimations.Init("Start Cmd Interp", StartCmdInterp);

        ThreadInALifeProgressAnimations.Init("Add Main Thread To ThreadManager", MarkAsMainThread);

        ThreadInALifeProgressAnimations.Init("Add Thread Commands", ListThreads.AddCommands);

        ThreadInALifeProgressAnimations.Init("Thread Test", () => new ThreadTest(0, true));

        // Must run before the splash steps. Splash windows take MainWindow as Owner, and progress,
        // exit and memory handlers all do nothing while MainWindow is null.
        ThreadInALifeProgressAnimations.Init("Create Main Window", CreateMainWindow);

        ThreadInALifeProgressAnimations.Init("Force GC2", () => GarbageTest.ForceGc2("Init", true));

        ThreadInALifeProgressAnimations.Init("Garbage Test", StartGarbageTest);

        // MakeDiscoverable subscribes to NowDiscoverable before asking to become discoverable, so
        // the announcement handler is already attached.
        ThreadInALifeProgressAnimations.Init("Make Discoverable", MakeDiscoverable);

        ThreadInALifeProgressAnimations.Init("Add ShowInit Command", AddInitCommand);
        ThreadInALifeProgressAnimations.Init("Set Up Splash Screens", InitSplashScreens);
        ThreadInALifeProgressAnimations.Init("Move Mouse To Bottom Left", MoveMouseToBottomLeft);
        // Placed after the splash screens exist, so the first progress reports from
        // StartApplications have windows to update.
        ThreadInALifeProgressAnimations.Init("Init Start Sequencer", InitStartSequencer);
        ThreadInALifeProgressAnimations.Init("Register for Screen Changes", RegisterScreenChanges);

        Dbg.StatupComplete(_startTime);
      }
      catch(Exception ex)
      {
        if(severityStarted)
        {
          Dbg.TraceEvent(TraceEventType.Critical, 0, "Failed to start with exception: {0}", ex);
        }
        else
        {
          Console.WriteLine("Failed to start with exception: {0}", ex);
        }

        Application.Current.Shutdown();
      }
    }

    /// <summary>
    /// Stays subscribed until RequestExit removes it, unlike ScreenChanged, which only serves the
    /// splash windows. Only an Added screen makes the connection manager recheck which applications
    /// to start, reusing the same progress callback. Every operation then re-checks the screen
    /// layout, and that call is outside the try.
    /// </summary>
    private void OnScreenChanged(ScreenSettings screen, ScreenOperation changeType)
    {
      // only respond to new screens in this method
      if(changeType == ScreenOperation.Added)
      {
        try
        {
          Dbg.TraceEvent(TraceEventType.Information, 0, $"Screen Changed: Rechecking if applications should be started");
          SSSServiceConnectionManager.Instance.RecheckApplicationsToStart(new StartupProgressPublisher(StartProgress));
        }
        catch(Exception ex)
        {
          Dbg.TraceEvent(TraceEventType.Error, 0, $"Screen Changed: exception: {ex}");
        }
      }

      // doesn't have to be the same screen for either operation
      ScreenConfiguration.Instance.EnsureScreenLayoutIsCorrect();
    }

    private void CheckHiddenFlag(string[] args)
    {
      // Matches only the exact argument "-h". The App's own SplashScreen is hidden, not the
      // windows in _splashScreens. Nothing happens if Application.Current is not an App.
      if(args.Any(a => a.Equals("-h")))
      {
        if(Application.Current is App app)
        {
          app.SplashScreen.Visible = false;
        }
      }
    }

    private void MoveMouseToBottomLeft()
    {
      // Only on a console. The cursor goes to the primary screen's Left and Bottom edge values;
      // for a 1920x1080 primary screen at the origin that is (0, 1080).
      if(TempestProcessUtil.IsOnAConsole)
      {
        Dbg.TraceEvent(TraceEventType.Information, 0,
          "Moving mouse cursor to bottom left of screen: " +
          String.Format("System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left: {0} ", Screen.PrimaryScreen.Bounds.Left) +
          String.Format("System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom: {0} ", Screen.PrimaryScreen.Bounds.Bottom));
        Win32API.SetCursorPos(Screen.PrimaryScreen.Bounds.Left, Screen.PrimaryScreen.Bounds.Bottom);
      }
    }

    private void InitSplashScreens()
    {
      bool noSplashScreensWanted;

      if(Singleton<StartSequencerConfiguration>.Instance.ArgumentXElements != null)
      {
        // Splash windows are skipped if any attribute named SplashScreen on any argument element
        // has exactly the value "false". The comparison is case-sensitive, so "False" still shows
        // them.
        noSplashScreensWanted =
          Singleton<StartSequencerConfiguration>.Instance.ArgumentXElements.SelectMany(e => e.Attributes(), (e, a) => new { e, a }).Where(p => p.a.Name == "SplashScreen").Select(p => p.a).Any(a => a.Value == "false");
      }
      else
      {
        Dbg.TraceEvent(TraceEventType.Error, 0, "ArgumentXElements is null - maybe no <args> in the SSS config? Defaulting to showing splash screens.");
        noSplashScreensWanted = false;
      }

      if(!noSplashScreensWanted)
      {
        // Subscribed only when splash windows are wanted. UpdateSplashScreens at 100% and
        // CheckSplashScreenTimeout both remove it again.
        var screenChangedDelegate = new ScreenChangedDelegate(ScreenChanged);
        ScreenConfiguration.Instance.OnScreenChanged += screenChangedDelegate;

        var allScreens = ScreenConfiguration.Instance.GetScreens();

        foreach(var screen in allScreens)
        {
          if(ShouldWeShowSplashPopup(screen))
          {
            var splash = CreateSplashScreenPopup(screen);

            splash.Show();

            lock(_splashScreens)
            {
              _splashScreens.Add(splash);
            }
          }
        }
      }

      // Created even when no splash windows were opened. A WinForms Timer raises Tick on the
      // thread that started it, every 60 s, until CheckSplashScreenTimeout stops it.
      var splashTimeoutTimer = new Timer { Interval = 60_000 };
      splashTimeoutTimer.Tick += (o, e) => CheckSplashScreenTimeout(splashTimeoutTimer);
      splashTimeoutTimer.Start();
    }

    private bool ShouldWeShowSplashPopup(ScreenSettings screen)
    {
      // Below 100% every screen gets a splash window. At 100% or more, only the primary screen
      // does, unless running on Windows Embedded, where every screen still does.
      return _progressPercent < 100 || PlatformProcessUtil.IsRunningOnWindowsEmbedded || screen.Primary;
    }

    private static System.Drawing.Rectangle MakeSplashScreenLocation(ScreenSettings screen)
    {
      // On Windows Embedded the splash window covers the whole screen it belongs to.
      if(PlatformProcessUtil.IsRunningOnWindowsEmbedded)
      {
        return screen.Bounds;
      }

      // Otherwise the size and position come from the primary work area, whichever screen is
      // passed. With a 1920x1040 work area the window is 800x433 at left 560, top 303, because
      // 1040/2.4 truncates to 433 and (1040-433)/2 truncates to 303.
      int screenWidth = (int)SystemParameters.WorkArea.Width;
      int screenHeight = (int)SystemParameters.WorkArea.Height;

      int windowWidth = (int)(screenWidth / 2.4);
      int windowHeight = (int)(screenHeight / 2.4);

      int top = ((screenHeight - windowHeight) / 2);

      return new System.Drawing.Rectangle((screenWidth - windowWidth) / 2, top, windowWidth, windowHeight);
    }

    private void ScreenChanged(ScreenSettings screen, ScreenOperation changeType)
    {
      // Screen events can arrive off the UI thread. The call is queued asynchronously to the
      // dispatcher and handled there, where the windows were created.
      if(!System.Windows.Application.Current.Dispatcher.CheckAccess())
      {
        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => ScreenChanged(screen, changeType)));
        return;
      }

      Dbg.TraceEvent(TraceEventType.Information, 0, $"Screen configuration changed. {changeType}");

      lock(_splashScreens)
      {
        try
        {
          // Splash windows are matched to the screen by DeviceId. The ToArray snapshot lets the
          // Removed case remove items from _splashScreens while looping over the copy.
          var splashList = _splashScreens.Where(s => s.ScreenDeviceId == screen.DeviceId).ToArray();

          switch(changeType)
          {
          case ScreenOperation.Added:
            if(ShouldWeShowSplashPopup(screen))
            {
              var newSplash = CreateSplashScreenPopup(screen);
              newSplash.Show();
              // A window for a newly added screen starts at the current overall progress instead
              // of zero.
              newSplash.BringProgressUpTo(_progressPercent);
              _splashScreens.Add(newSplash);
            }

            break;

          case ScreenOperation.Removed:
            foreach(var splash in splashList)
            {
              splash.Close();
              _splashScreens.Remove(splash);
            }

            break;

          case ScreenOperation.Changed:
            foreach(var splash in splashList)
            {
              var newBox = MakeSplashScreenLocation(screen);
              splash.SetProperties(newBox);
            }

            break;

          default:
            Dbg.TraceEvent(TraceEventType.Warning, 0, $"Unknown screen operation {changeType}");
            break;
          }
        }
        catch(Exception ex)
        {
          Dbg.TraceEvent(TraceEventType.Error, 0, $"Exception during screen configuration change: {ex}");
        }
      }
    }

    private SplashScreenWindow CreateSplashScreenPopup(ScreenSettings screen)
    {
      var newBox = MakeSplashScreenLocation(screen);
      // The manual start-up location makes WPF use the window's own position rather than centring
      // it. The owner is the hidden main window made by CreateMainWindow.
      var splash = new SplashScreenWindow(screen, newBox)
      {
        WindowStartupLocation = WindowStartupLocation.Manual,
        ShowInTaskbar = false,
        Owner = Application.Current.MainWindow
      };
      return splash;
    }

    private void OnMaximumMemoryUseExceeded(object sender, EventArgs e)
    {
      if(PlatformProcessUtil.IsRunningOnWindowsEmbedded)
      {
        // Invoke is synchronous at Send priority, so the thread raising the memory event waits
        // until the shutdown or restart request has run on the UI thread.
        System.Windows.Application.Current.Dispatcher.Invoke(new Action(ShutdownForMemoryUse), DispatcherPriority.Send);
      }
      else
      {
        System.Windows.Application.Current.Dispatcher.Invoke(new Action(RestartForMemoryUse), DispatcherPriority.Send);
      }
    }

    private static void MakeAnnouncement(object sender, NowDiscoverableEventArgs e)
    {
      SSSServiceConnectionManager.Instance.PublishServer(e.LocalInformationEndpoint);
    }

    private static bool LogFileChunkSelector(FileInfo file)
    {
      // Extension matching is case-sensitive, so "SyslogMessages_1.zip" is selected but
      // "x_Cont.ZIP" is not. Any .zip whose name contains "_Cont" or starts with "SyslogMessages"
      // counts as a log chunk.
      if(!file.Extension.Equals(".zip"))
      {
        return false;
      }

      bool isContFile = file.Name.Contains("_Cont");
      bool isLogFile = file.Name.StartsWith("SyslogMessages");
      return isContFile || isLogFile;
    }

    private void MonitorFileSizes()
    {
      // Passes the same selector used by TrimOldLogFiles and a 10 MiB (10,485,760-byte) figure,
      // with StartTrimOldLogFiles as the callback.
      Singleton<FileSizeMonitor>.Instance.StartMonitoringDirectory(SystemFilePaths.CurrentLogFileDir, LogFileChunkSelector, 10L*1024*1024, StartTrimOldLogFiles);
    }

    private static void StartTrimOldLogFiles(object sender, EventArgs e)
    {
      // Start a task to deal with this so as not to slow down FileSizeMonitor's thread.
      Task.Run(TrimOldLogFiles);
    }

    /// <summary>
    /// Make sure that the combined total size of all log file chunks on disk doesn't exceed 10 MiB,
    /// deleting the oldest chunks first.
    /// </summary>
    private static void TrimOldLogFiles()
    {
      try
      {
        // Names the pool thread for diagnostics. The finally block clears the name because pool
        // threads are reused for other work.
        ThreadManager.AddAndSetDebugName("TrimOldLogFiles");

        var dirWithLogFilesInIt = new DirectoryInfo(SystemFilePaths.CurrentLogFileDir);

        if(dirWithLogFilesInIt.Exists)
        {
          List<FileInfo> logFileChunkList = dirWithLogFilesInIt.EnumerateFiles().Where(LogFileChunkSelector).ToList();

          if(logFileChunkList.Count > 0)
          {
            // Sizes are turned into disk sizes, so the total counts disk allocation rather than
            // raw file lengths.
            long totalLogFileChunkSize = logFileChunkList.Sum(f => FileSizeUtils.FileLengthToDiskSize(f.Length));

            Dbg.TraceInformation("Total log file chunk size is now {0} B. Deleting oldest chunks.", totalLogFileChunkSize);

            // Oldest creation time first, so the loop below deletes from the oldest chunk forward.
            logFileChunkList.Sort((x, y) =>
            {
              if(x.CreationTime < y.CreationTime)
              {
                return -1;
              }

              if(x.CreationTime > y.CreationTime)
              {
                return 1;
              }

              return 0;
            });

            int deletedCount = 0;

            // Deletes until the total is at most 10 MiB or every chunk has been tried. For
            // example, three 4 MiB chunks total 12 MiB; deleting the oldest leaves 8 MiB and the
            // loop stops with deletedCount 1.
            while(totalLogFileChunkSize > 10 * 1024 * 1024 && deletedCount < logFileChunkList.Count)
            {
              long thisFileChunkDiskSize = FileSizeUtils.FileLengthToDiskSize(logFileChunkList[deletedCount].Length);

              try
              {
                Dbg.TraceInformation("Deleting log file chunk {0}", logFileChunkList[deletedCount].Name);
                logFileChunkList[deletedCount].Delete();
              }
              catch(Exception ex)
              {
                Dbg.TraceEvent(TraceEventType.Error, 0, "TrimOldLogFiles: Cannot delete file {0} with: {1}.", logFileChunkList[deletedCount].Name, ex);
              }

              // Subtracted whether or not Delete succeeded, so deletedCount and the reported size
              // count attempts, not confirmed deletions.
              totalLogFileChunkSize -= thisFileChunkDiskSize;
              deletedCount++;
            }

            if(deletedCount > 0)
            {
              Dbg.TraceInformation("Deleted {0} log file chunk(s). Size is now {1} B.", deletedCount, totalLogFileChunkSize);
            }
            else
            {
              // Also taken when the starting total was already within the limit, since the loop
              // then never runs.
              Dbg.TraceEvent(TraceEventType.Warning, 0, "Unable to delete any log file chunks. Size is {0} B.", totalLogFileChunkSize);
            }
          }
        }
      }
      catch(Exception e)
      {
        Dbg.TraceEvent(TraceEventType.Error, 0, "TrimOldLogFiles failed with: {0}", e);
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    private static void AddInitCommand()
    {
      // The SHOWinit command prints the start-up step timings recorded by the shared InitTimer.
      Singleton<Interp>.Instance.AddCmd(new Cmd("SHOWinit", "Show how long init took", ShowInit));
    }

    private static void ShowInit()
    {
      ThreadInALifeProgressAnimations.Show();
    }

    private static void RegisterForUnhandledExceptions()
    {
      // Registered as a start-up step, so exceptions raised by earlier steps are not seen by these
      // handlers.
      AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionhandler;
      TaskScheduler.UnobservedTaskException += UnobservedExceptionHandler;
    }

    private static void StartCmdInterp()
    {
      // A background thread, so it does not keep the process alive after the application shuts
      // down. It is registered with ThreadManager before it starts.
      var thread = new Thread(CmdInterpLoop)
      {
        Name = "Command Interpreter",
        IsBackground = true
      };

      ThreadManager.Add(thread);
      thread.Start();
    }

    private static void MarkAsMainThread()
    {
      // The cast selects the string overload. This registers the thread running the start-up steps
      // without a debug name and names it "Main".
      ThreadManager.Add((string)null);
      Thread.CurrentThread.Name = "Main";
    }

    private static void UnhandledExceptionhandler(object sender, UnhandledExceptionEventArgs e)
    {
      try
      {
        // ExceptionObject is not always an Exception, in which case null is traced.
        var ex = e.ExceptionObject as Exception;
        Dbg.TraceEvent(TraceEventType.Critical, 0, "Unhandled Exception: {0}", ex);
      }
      catch(Exception)
      {
        // If tracing itself fails, the failure is rethrown only when unhandled exceptions are
        // meant to end the process anyway.
        if(ProcessUtil.UnhandledExceptionsTerminateProcess)
        {
          throw;
        }
      }

      if(!ProcessUtil.UnhandledExceptionsTerminateProcess)
      {
        // When the flag is false, the process ends at once with exit code 1. When it is true, the
        // handler returns and the runtime ends the process as usual.
        Environment.Exit(1);
      }
    }

    private static void UnobservedExceptionHandler(object sender, UnobservedTaskExceptionEventArgs e)
    {
      try
      {
        Dbg.TraceEvent(TraceEventType.Critical, 0, "Unobserved task exception: {0}", e.Exception);
      }
      catch(Exception)
      {
        if(ProcessUtil.UnhandledExceptionsTerminateProcess)
        {
          throw;
        }
      }

      if(!ProcessUtil.UnhandledExceptionsTerminateProcess)
      {
        // When the flag is false, the exception is marked observed, so the runtime does not
        // escalate it.
        e.SetObserved();
      }
    }

    private static void CmdInterpLoop()
    {
      // Runs on the "Command Interpreter" thread, registering that thread before entering the
      // interpreter loop.
      ThreadManager.Add((string)null);
      Singleton<Interp>.Instance.CmdInterpLoop(null, null);
    }

    private void CreateMainWindow()
    {
      // A zero-sized, screen-less splash window serves as MainWindow. Show followed by Hide
      // creates its native handle, which ConfirmExit needs, while keeping it invisible.
      var fakeSplashScreen = new System.Drawing.Rectangle(0, 0, 0, 0);
      Application.Current.MainWindow = new SplashScreenWindow(null, fakeSplashScreen);
      Application.Current.MainWindow.Show();
      Application.Current.MainWindow.Hide();
    }

    private void StartGarbageTest()
    {
      const long absoluteCeilingBytes = 400L * 1024 * 1024;
      const long maxMemoryUseBytes = 350L * 1024 * 1024;
      // The ceiling is 400 MiB (419,430,400 bytes) and the maximum use is 350 MiB (367,001,600).
      // The gen-2 threshold is 85% of the maximum: 311,951,360 bytes.
      long gen2Threshold = (long)(maxMemoryUseBytes * 0.85);

      new GarbageTest(absoluteCeilingBytes, maxMemoryUseBytes, gen2Threshold, 25L * 1024 * 1024, 100L * 1024 * 1024);
      // The subscription is to a static event, so the handler does not depend on keeping the
      // GarbageTest instance.
      GarbageTest.MaximumMemoryUseExceeded += OnMaximumMemoryUseExceeded;
    }

    private bool HasSplashScreenTimedOut()
    {
      // Uses the local clock, measured from _startTime set at the top of Restart.
      return DateTime.Now - _startTime > _forceSplashScreenRemovalAfter;
    }

    private void FinishStartProgress()
    {
      lock(_splashScreens)
      {
        // Closes a snapshot of the list so windows can be removed from it while looping.
        foreach(var splash in _splashScreens.ToArray())
        {
          splash.Close();
          _splashScreens.Remove(splash);
        }

        if(_splashScreens.Any())
        {
          Dbg.TraceEvent(TraceEventType.Warning, 0, "Not all splash screens were closed.");
        }
      }
    }

    private void StartProgress(int percent)
    {
      // Both fields are set before the UI update, so the timeout timer sees activity even if the
      // dispatcher call fails.
      _progressReportedSinceLastCheck = true;
      _progressPercent = percent;

      // Called from whatever thread the publisher uses. The caller blocks until the UI thread has
      // applied the update.
      Application.Current.Dispatcher.Invoke(new Action(() => UpdateSplashScreens(percent)), DispatcherPriority.Send);
    }

    private void UpdateSplashScreens(int percent)
    {
      if(Application.Current.MainWindow != null)
      {
        try
        {
          if(percent >= 100)
          {
            // From 100% on, screens that appear later get no splash windows.
            ScreenConfiguration.Instance.OnScreenChanged -= ScreenChanged;

            bool anySplashScreens;

            lock(_splashScreens)
            {
              anySplashScreens = _splashScreens.Any();
            }

            if(anySplashScreens)
            {
              // Elapsed time is shown as minutes, seconds and tenths, for example 01:23.4.
              Dbg.TraceEvent(TraceEventType.Information, 0, "Closing splash screens as progress has reached {0}% after {1:mm\\:ss\\.f}", percent, DateTime.Now - _startTime);
              FinishStartProgress();
            }
            else
            {
              Dbg.TraceEvent(TraceEventType.Information, 0, "Overall progress has reached {0}% after {1:mm\\:ss\\.f} but splash screens have already closed.", percent, DateTime.Now - _startTime);
            }
          }
          else
          {
            lock(_splashScreens)
            {
              foreach(var splash in _splashScreens)
              {
                // Runs with the list locked, so no other thread can add or close a window during
                // the loop.
                splash.BringProgressUpTo(percent);
              }
            }
          }
        }
        catch(Exception ex)
        {
          Dbg.TraceEvent(TraceEventType.Information, 0, $"StartProgress: Unexpected error encountered: {ex}");
        }
      }
      else
      {
        Dbg.TraceEvent(TraceEventType.Error, 0, "StartProgress: Failed as App.MainWindow was found to be null");
      }
    }

    private void InitStartSequencer()
    {
      try
      {
        // If StartApplications throws, ExitRequested is never subscribed, and connection-manager
        // exit requests are not handled.
        SSSServiceConnectionManager.Instance.StartApplications(new StartupProgressPublisher(StartProgress));
        SSSServiceConnectionManager.Instance.ExitRequested += OnExitRequested;
      }
      catch(Exception ex)
      {
        Dbg.TraceEvent(TraceEventType.Error, 0, $"InitStartSequencer: exception: {ex}");
      }
    }

    private void RegisterScreenChanges()
    {
      ScreenConfiguration.Instance.OnScreenChanged += OnScreenChanged;
    }

    private void OnExitRequested(object sender, SSSServiceConnectionManager.ExitRequestedEventArgs args)
    {
      ExitOnDispatcherThread(args.ShutdownAfterExit, args.RemoteShutdown);
    }

    private void ExitOnDispatcherThread(bool shutdownAfterExit, bool isRemoteShutdown)
    {
      try
      {
        // Send priority runs the exit ahead of other queued dispatcher work. A call made from the
        // UI thread itself runs the exit directly.
        Application.Current.Dispatcher.Invoke(new Action(() => ExitIfMainWindowExists(shutdownAfterExit, isRemoteShutdown)), DispatcherPriority.Send);
      }
      catch(Exception ex)
      {
        Dbg.TraceEvent(TraceEventType.Error, 0, "ExitOnDispatcherThread: Got exception invoking: {0}", ex);
      }
    }

    private void ExitIfMainWindowExists(bool shutdownAfterExit, bool isRemoteShutdown)
    {
      if(Application.Current.MainWindow != null)
      {
        try
        {
          // Runs only when MainWindow exists, because ConfirmExit needs its handle for the dialog
          // owner.
          RequestExit(shutdownAfterExit, isRemoteShutdown);
        }
        catch(Exception ex)
        {
          Dbg.TraceEvent(TraceEventType.Error, 0, "ExitOnDispatcherThread: Failed with exception: {0}", ex);
        }
      }
      else
      {
        Dbg.TraceEvent(TraceEventType.Error, 0, "ExitOnDispatcherThread: Failed as App.MainWindow was found to be null");
      }
    }

    public void OnExit(object sender, EventArgs e)
    {
      // Treated as a local exit without power-off, so the user may still be asked to confirm.
      ExitOnDispatcherThread(false, false);
    }

    private static void ShutdownForMemoryUse()
    {
      if(Application.Current.MainWindow != null)
      {
        Dbg.TraceEvent(TraceEventType.Error, 0, "Maximum memory use exceeded - requesting a restart.");

        // On Windows Embedded a memory breach only shuts this process down; no new process is
        // started here.
        Application.Current.Shutdown();
      }
      else
      {
        Dbg.TraceEvent(TraceEventType.Error, 0, "OnMaximumMemoryUseExceeded: Failed to shutdown SSS as App.MainWindow == null");
      }
    }

    private void CheckSplashScreenTimeout(Timer splashTimeoutTimer)
    {
      // Ticks every 60 s. If progress was reported at 0:30, the 1:00 tick sees it and clears the
      // flag. With no report before 2:00, that tick closes the windows. After five minutes they
      // close even while progress continues.
      if(!_progressReportedSinceLastCheck || HasSplashScreenTimedOut())
      {
        // The timer stops only here, so after splash windows close at 100% it keeps ticking until
        // a tick finds no fresh progress.
        splashTimeoutTimer.Stop();
        ScreenConfiguration.Instance.OnScreenChanged -= ScreenChanged;

        bool anySplashScreens;

        lock(_splashScreens)
        {
          anySplashScreens = _splashScreens.Any();
        }

        if(anySplashScreens)
        {
          Dbg.TraceEvent(TraceEventType.Warning, 0, "Closing splash screens due to {0}", HasSplashScreenTimedOut() ? "timeout" : "progress inactivity.");
          FinishStartProgress();
        }
      }

      _progressReportedSinceLastCheck = false;
    }

    private void MakeDiscoverable()
    {
      // Once discoverable, the local endpoint is published through the connection manager.
      NetworkDatabase.Instance.NowDiscoverable += MakeAnnouncement;
      NetworkDatabase.Instance.MakeDiscoverable();
    }

    private void RequestExit(bool shutdownAfterExit, bool isRemoteShutdown)
    {
      Dbg.TraceEvent(TraceEventType.Information, 0, "Exit: called with shutdownAfterExit {0}, isRemoteShutdown {1}", shutdownAfterExit, isRemoteShutdown);

      // A second request while one is in progress is ignored, though it is still traced above.
      if(_exitStarted)
      {
        return;
      }

      _exitStarted = true;

      // A remote shutdown skips the confirmation dialog.
      bool wantToExit = isRemoteShutdown || ConfirmExit();

      if(!wantToExit)
      {
        Dbg.TraceEvent(TraceEventType.Information, 0, "Exit: Not exiting after all.");
        _exitStarted = false;
        return;
      }

      Dbg.TraceEvent(TraceEventType.Critical, 0, "Exit: is exiting with shutDownAfterExit {0}, isRemoteShutdown {1}", shutdownAfterExit, isRemoteShutdown);
      if(!_exiting)
      {
        _exiting = true;
        ScreenConfiguration.Instance.OnScreenChanged -= OnScreenChanged;
        // The notification is sent at most once per process, because _exiting is never reset.
        SSSServiceConnectionManager.Instance.InformThatAppIsExiting(false, !isRemoteShutdown, shutdownAfterExit);
      }

      // The TickCount difference is the wait in milliseconds; the int subtraction stays correct
      // even if TickCount wraps.
      int enterCount = Environment.TickCount;
      // Waits at most 30 s for pending trace output before the process starts to close.
      TelnetAndSeverityInit.WaitForOutputToComplete(30_000);
      int exitCount = Environment.TickCount;
      Dbg.TraceEvent(TraceEventType.Information, 0, "Exit: waited {0} for output to be output", exitCount - enterCount);

      try
      {
        FileSystemFuncs.DiskMgr.Dispose();

        // The code after Shutdown still runs in this call, so the event-log entry, the optional
        // power-off and Dbg.End follow it.
        Application.Current.Shutdown();
      }
      catch(Exception ex)
      {
        Dbg.TraceEvent(TraceEventType.Error, 0, "Exit: error calling Close(): {0}", ex);
      }

      WriteToEventLog("SSS with ID " + OurProcessId + " exiting");

      if(shutdownAfterExit)
      {
        // These sleeps block the dispatcher thread: 1 s for a remote shutdown and 6 s in all for a
        // local one, before power-off is requested.
        Thread.Sleep(1_000);

        if(!isRemoteShutdown)
        {
          Thread.Sleep(5_000); // for local shutdown, also sleep after closing SSS window before shutting things down
        }

        Dbg.TraceEvent(TraceEventType.Critical, 0, "REQUESTING SYSTEM POWER OFF!");
        PowerManagement.PowerOff();
      }

      // Ends the trace session last, after the exit event-log entry and any power-off request have
      // been traced.
      Dbg.End();
    }

    private static bool ConfirmExit()
    {
      // The dialog appears only off-console, when no application shutdown is already under way,
      // and with a main window. Otherwise the exit goes ahead without asking.
      if(!TempestProcessUtil.IsOnAConsole && !LifetimeManagement.ApplicationIsShuttingDown && Application.Current.MainWindow != null)
      {
        var win32Window = new NativeWindow();
        // Wraps the WPF window's native handle so the WinForms dialog can use it as owner. The
        // handle is released straight after the dialog.
        win32Window.AssignHandle(new WindowInteropHelper(Application.Current.MainWindow).Handle);

        var answer = DarkMessageBox.Show(win32Window, "Are you sure you want to exit the application?", "PrivoLin");
        win32Window.ReleaseHandle();
        // Any answer other than Yes cancels the exit.
        if(answer != System.Windows.Forms.DialogResult.Yes)
        {
          Dbg.TraceEvent(TraceEventType.Information, 0, "ConfirmExit: User chose not to shut down.");
          return false;
        }
      }

      return true;
    }

    private void RestartForMemoryUse()
    {
      if(Application.Current.MainWindow != null)
      {
        // The single-instance mutex is released and disposed first, so the restarted process
        // succeeds in IsOnlyInstance.
        _syncObject.ReleaseMutex();
        _syncObject.Dispose();

        System.Windows.Forms.Application.Restart();

        Application.Current.Shutdown();
      }
      else
      {
        Dbg.TraceEvent(TraceEventType.Error, 0, "OnMaximumMemoryUseExceeded: Failed to shutdown SSS as App.MainWindow == null");
      }
    }

    private static void WriteToEventLog(string message)
    {
      try
      {
        // Writes to the Application log with "Application" as the event source and event id 1000.
        // A failure is traced and does not stop the method.
        using(var elog = new EventLog("Application")
        {
          Source = "Application"
        })
        {
          elog.WriteEntry(message, EventLogEntryType.Information, 1000);
        }
      }
      catch(Exception ex)
      {
        Dbg.TraceEvent(TraceEventType.Error, "Unable to write to Windows Event log with {0}", ex);
      }

      // The message is always traced as well, whether or not the event-log write succeeded.
      Dbg.TraceInformation(message);
    }

    private void AddTerminalCommands()
    {
      // Registers SafeShutDown with two optional true/false arguments, handled by ShutdownCmd.
      Singleton<Interp>.Instance.AddCmd(new Cmd("SafeShutDown", "[poweroff t/f] [remote t/f] Safely shut the console down.", ShutdownCmd,
        new OptionalArgument("poweroff", "Should we power off after shutting down t/f?"),
        new OptionalArgument("remote", "Should we treat this as a remote shut down t/f?")));
    }

    private void ShutdownCmd(UserArgumentValues args)
    {
      // With no arguments, the command means power off after a local exit, e.g. "SafeShutDown"
      // alone gives powerOff true and remote false.
      bool powerOff = true;
      if(args.ArgumentIsPresent("poweroff"))
      {
        args.GetBoolValueForArgument("poweroff", out powerOff);
        Console.WriteLine($"Shutdown from terminal: User specified poweroff: {powerOff}");
      }

      bool isRemoteShutdown = false;
      if(args.ArgumentIsPresent("remote"))
      {
        args.GetBoolValueForArgument("remote", out isRemoteShutdown);
        Console.WriteLine($"Shutdown from terminal: User specified remote: {isRemoteShutdown}");
      }

      Console.WriteLine($"Shut down from terminal command with powerOff: {powerOff} remote: {isRemoteShutdown}");

      // Uses the same path as a connection-manager request, so a local shutdown may still ask the
      // user to confirm.
      ExitOnDispatcherThread(powerOff, isRemoteShutdown);
    }

    private void RecordStartTime()
    {
      _startTime = DateTime.Now;
    }

    private bool IsOnlyInstance()
    {
      // The Global\ prefix makes the mutex visible across all Windows sessions. The first process
      // creates and owns it; later ones get createdNew false and do not own it.
      _syncObject = new Mutex(true, @"Global\PrivoLin_SystemStartSequencer", out var createdNew);

      if(!createdNew)
      {
        Console.WriteLine(@"Another instance of related software is running.");
        MessageBox.Show(@"Another instance of related software is running.", @"PrivoLin");
        // The duplicate asks to shut down here, and Restart returns as soon as this method reports
        // false.
        Application.Current.Shutdown();
        return false;
      }

      return true;
    }
  }
}
