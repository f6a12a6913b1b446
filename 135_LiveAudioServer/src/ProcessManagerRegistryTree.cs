/*
 * Starts the audio server process, or the preview server when "-P" is given, by running a long,
 * fixed sequence of labelled startup steps through the shared StartupTimer and then blocking the
 * main thread on shutdownEvent until OnShutdown sets it. The static PreviewServerMode flag, set
 * while parsing arguments, is read throughout startup and by the suspend, resume and shutdown
 * handlers to skip server-only subsystems. Suspend, resume, begin-shutdown and shutdown handlers
 * are attached to events early in startup. BeginClose and Close are handed to the system start
 * sequencer as callbacks. Command-line commands are served on a separate background thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.RalneRen;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
  class ProcessManagerRegistryTree
  {
    #region Fields

    /// <summary>
    /// Set once from the "-P" argument before any other step runs; every later mode-dependent
    /// choice reads it, so it must not change after argument parsing.
    /// </summary>
    private static bool PreviewServerMode = false;
    private static bool RestartSystem = false;
    /// <summary>
    /// Shared by every startup step; the SHOWinit command shows its contents later through
    /// ShowInitTimes.
    /// </summary>
    private static readonly InitTimer StartupTimer = new InitTimer();
    private static SeverityTraceSource traceSource;
    /// <summary>
    /// Starts unsignalled, so Main blocks at the end of startup until OnShutdown signals it; being
    /// auto-reset, one Set releases exactly one wait.
    /// </summary>
    private static readonly AutoResetEvent shutdownEvent = new AutoResetEvent(false);
    /// <summary>
    /// Created in the "Assigner" step and used afterwards in both modes (OpenService), and for
    /// connectivity and master connectivity only outside preview mode.
    /// </summary>
    private static EmulatorResolverRegistryTree connectivity;

    #endregion

    #region Private Methods

    /// <summary>
    /// Win32 timeBeginPeriod from winmm.dll requests a minimum system timer resolution in
    /// milliseconds, for the whole process until the process exits.
    /// </summary>
    [DllImport("winmm.dll", EntryPoint = "timeBeginPeriod")]
    private static extern UInt32 TimeBeginPeriod(UInt32 mSec);

    private static void InitTelnetAndSeverity()
    {
      // The name and the port both follow the mode: 2325 with "PreviewServer", 2324 with
      // "AudioServer". The second argument is true when any of the three console or development
      // flags is set.
      TelnetAndSeverityInit.InitTelnetAndSeverity(
        PreviewServerMode ? "PreviewServer" : "AudioServer",
        ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole || ProcessUtil.IsInDevelopmentMode,
        PreviewServerMode ? 2325 : 2324,
        true);
    }

    private static void SetTimerResolution()
    {
      // A 1 ms request is the finest resolution timeBeginPeriod accepts; Main calls this only on a
      // console or when pretending to be one.
      TimeBeginPeriod(1);
    }

    private static void ShowInitTimes()
    {
      StartupTimer.Show();
    }

    private static void Main(string[] args)
    {
      // Becomes true only after the telnet and severity step has run, so the catch block can
      // choose between the trace source and the console for reporting.
      bool severityStarted = false;
      try
      {
        DateTime startTime = DateTime.Now;
        // Fixes culture-sensitive formatting and the ToUpper call below to en-GB for the main
        // thread.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

        StartupTimer.Init("Examine Args", () =>
        {
          foreach (string arg in args)
          {
            // Matching is case-insensitive, so "-p" and "-P" both select preview mode; unknown
            // arguments are ignored, and repeated ones only set the same flag again.
            switch (arg.ToUpper())
            {
              case "-P":
                PreviewServerMode = true;
                PRIRORA.Severity.PartitionTableRegistryTree.ResolvePageAndTestStream = "PreviewServer";
                break;
              case "-R":
                RestartSystem = true;
                break;
            }
          }
        });

        StartupTimer.Init("Start Initialisation", () =>
        {
          Utils.NodeDictionaryStubLoader.CheckMenuItem();
          Utils.NodeDictionaryStubLoader.urlList += OnSuspending;
          Utils.NodeDictionaryStubLoader.cancelInitialized += OnResuming;
          Utils.NodeDictionaryStubLoader.categoryID += OnBeginShutdown;
          Utils.NodeDictionaryStubLoader.keywordsCount += OnShutdown;
        });

        // The singleton instance is fetched and the method group bound when this line runs, not
        // inside the timer, so the instance is created here.
        StartupTimer.Init("Embedded Config", Singleton<PRIRORA.EmbeddedUtils.MenuAttributeRegistryTree>.Instance.InsertConfigAndTestStream);

        // Archiving logs is skipped when restarting with "-R" or when CloneDevice is true; the
        // same archiving call is made again by OnResuming on a console.
        if (!RestartSystem && !SystemStartSequencerClient.MenuSerializerStubLoader.CloneDevice)
        {
          StartupTimer.Init("Archive Logs", Singleton<PRIRORA.Severity.PartitionTableRegistryTree>.Instance.CheckTemplateAndTestStream);
        }

        StartupTimer.Init("Telnet & Interpreter", InitTelnetAndSeverity);
        severityStarted = true;

        StartupTimer.Init("Start Severity", () =>
        {
          traceSource = new SeverityTraceSource("LiveAudioServerProgram", SourceLevels.Information, true, false);
          traceSource.JoinAspect();
          StartupTimer.ShowProgress(traceSource);
        });

        // The version lookup takes traceSource, so it relies on the "Start Severity" step having
        // assigned it.
        if (ProcessUtil.IsRunningOnWindowsEmbedded || ProcessUtil.PretendOnAConsole)
        {
          traceSource.TraceEvent(TraceEventType.Information, 0, "Windows Embedded version: {0}", ProcessUtil.UnregisterEditor(traceSource));
        }

        if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
        {
          SetTimerResolution();
        }

        SystemStartSequencerClient.MenuSerializerStubLoader.FindMenu(false);

        StartupTimer.Init("Detect Network Adapters", () =>
          Singleton<NetworkAdapters>.Instance.DetectAdapters(
            DetectionScope.All,
            Singleton<ApplicationRuntimeConfig>.Instance.ProductHardwarePlatform,
            new[] { NetAdapterId.Control, NetAdapterId.DantePrimary, NetAdapterId.DanteSecondary }));

        StartupTimer.Init("Start Discovering", () =>
          PRIRORA.NetworkDatabaseLib.NetworkDatabase.Instance.StartDiscovering(
            PreviewServerMode ? PRIRORA.NetworkDatabaseLib.NetworkComponentType.PreviewServer : PRIRORA.NetworkDatabaseLib.NetworkComponentType.AudioServer));

        if (SystemStartSequencerClient.MenuSerializerStubLoader.CloneDevice)
        {
          StartupTimer.Init("System Start Sequencer", () =>
            SystemStartSequencerClient.MenuSerializerStubLoader.FormatQueue.OrderLine(
              PreviewServerMode ? "CLive.PreviewServer" : "CLive.LiveAudioServer", false, Close, BeginClose));
        }

        // The start sequencer gets increasing values (10, 20, 40, 70, 80 and finally 100) at fixed
        // points of startup, the last only after every step has been issued.
        SystemStartSequencerClient.MenuSerializerStubLoader.ExtractQueue(10);

        // As a background thread the command interpreter does not keep the process alive once Main
        // returns after shutdown.
        Thread commandThread = new Thread(RunCommandInterpreter);
        commandThread.Name = "Command Interpreter";
        commandThread.IsBackground = true;
        commandThread.Start();
        Utils.StoreEventArgsStubLoader.QuoteOptions(commandThread);
        Utils.StoreEventArgsStubLoader.QuoteOptions();

        Thread.CurrentThread.Name = "Main";
        Diagnostics.StubCollection.InsertPane();
        Diagnostics.PathEventArgs.ConnectWindow();

        // Example: preview mode prints "Hello and welcome to the Preview Server".
        Console.WriteLine("Hello and welcome to the " + (PreviewServerMode ? "Preview" : "Audio") + " Server");

        if (!PreviewServerMode)
        {
          Singleton<HostNetworkInfo>.Instance.SetHostName();
        }

        StartupTimer.Init("Early Static Construction", AudioServer.NetworkSite.QuoteSymbol);
        StartupTimer.Init("RemoteDevicesUtil.RegisterAssignerEventArgsForDanteTypes", RemoteDevicesUtil.RegisterAssignerEventArgsForDanteTypes);
        StartupTimer.Init("SolraLorNetworkTypesUtil.RegisterKnownTypes", ConsoleIONetworkTypesUtil.RegisterAssignerEventArgsForSolraLorTypes);

        SystemStartSequencerClient.MenuSerializerStubLoader.ExtractQueue(20);

        StartupTimer.Init("Assigner", () =>
        {
          connectivity = new EmulatorResolverRegistryTree(PreviewServerMode ? ComponentType.PreviewServer : ComponentType.AudioServer);
        });

        StartupTimer.Init("Project Server", Singleton<Project.NodeRegistryTree>.Instance.SaveMemoryAndTestStream);

        if (!PreviewServerMode)
        {
          // Binding connectivity.DisposeDatabase as a delegate dereferences connectivity at this
          // line, so the "Assigner" step above must already have assigned it or a
          // NullReferenceException is thrown.
          StartupTimer.Init("Connectivity", connectivity.DisposeDatabase);
        }

        if (!PreviewServerMode)
        {
          StartupTimer.Init("Sync Card Manager", () => { _ = Singleton<SyncCard.RegistryTreeStubLoader>.Instance; });
          StartupTimer.Init("Sync Card Discovery", () => SyncCard.MemoryLoaderRegistryTree.LoadWindow.RebuildImage());
        }

        StartupTimer.Init("Timecode", AudioServer.FileList.ConnectWindow);

        // Five hardware variants have boot images; Default and Variant1 share the HardwareVariant1
        // image, and any other variant has no entry in this dictionary.
        Dictionary<ConsoleHardwareConfiguration.DspHardwareVariant, string> dspBootCode = new Dictionary<ConsoleHardwareConfiguration.DspHardwareVariant, string>();
        dspBootCode.Add(ConsoleHardwareConfiguration.DspHardwareVariant.Default, "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb");
        dspBootCode.Add(ConsoleHardwareConfiguration.DspHardwareVariant.Variant1, "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb");
        dspBootCode.Add(ConsoleHardwareConfiguration.DspHardwareVariant.Variant2, "DspBootCode\\HardwareVariant2\\DspEngineBoot_HwVar2.rtb");
        dspBootCode.Add(ConsoleHardwareConfiguration.DspHardwareVariant.Variant3, "DspBootCode\\HardwareVariant3\\DspEngineBoot_HwVar3.rtb");
        dspBootCode.Add(ConsoleHardwareConfiguration.DspHardwareVariant.Variant7, "DspBootCode\\HardwareVariant7\\DspEngineBoot_HwVar7.rtb");

        AudioServer.DriveStack.TestStream(
          !PreviewServerMode,
          Singleton<AudioServer.Assistant>.Instance.CloseComponentAndTestStream,
          Singleton<AudioServer.OptionsAttribute>.Instance,
          "DspBootCode\\Monitor.rtb",
          dspBootCode,
          "198.51.100.1", "", "", "");

        ModalDialog.Network.PageLayoutRegistryTree.TestStream();
        ModalDialog.Network.AddinProviderRegistryTree.ConnectWindow(ComponentType.AudioServer, (ModalDialog.AddinInvokerRegistryTree)null);
        // Hooks DriveStack.JoinAspect to the project server event so it runs each time that event
        // is raised.
        Singleton<Project.NodeRegistryTree>.Instance.Server.DisposeDirectory.containerCollection += AudioServer.DriveStack.JoinAspect;

        StartupTimer.Init("Local Project Client", () =>
        {
          Project.SelectionEditorRegistryTree projectServerSite = new Project.SelectionEditorRegistryTree(PreviewServerMode);
          Singleton<Project.NodeRegistryTree>.Instance.ClearAndTestStream(projectServerSite);
          // OnCommandModeChanged is subscribed only after the project client is created in this
          // step, so mode changes before this point are not seen.
          Singleton<Project.NodeRegistryTree>.Instance.Client.CommandModeChanged += OnCommandModeChanged;
        });

        StartupTimer.Init("Generic Storage Project Items", () =>
        {
          new GenericFunction.AssemblyStreamRegistryTree(Singleton<Project.NodeRegistryTree>.Instance.Client);
        });

        SystemStartSequencerClient.MenuSerializerStubLoader.ExtractQueue(40);

        StartupTimer.Init("Audio Server", () => AudioServer.NetworkSite.RebuildImage(StartupTimer));

        StartupTimer.Init("Solo GPI Link", () =>
        {
          NodeOptionsRegistryTree soloGpiLink = new NodeOptionsRegistryTree(((GenericFunction.TemplateStackRegistryTree)AudioServer.ConditionSerializer.DeleteToolbox.AllocateNode).NavigateLine.BoolValue);
          AudioServer.ConditionSerializer.DeleteToolbox.AllocateNode.keywordsPosition += soloGpiLink.TestStream;
        });

        StartupTimer.Init("Test Controls", () => { new AudioServer.MenuSettings(); });
        StartupTimer.Init("Automation", () => { _ = Singleton<AudioServer.ClientHelper>.Instance; });
        StartupTimer.Init("Presets", Singleton<AudioServer.XmlFileStack>.Instance.InsertConfigAndTestStream);
        StartupTimer.Init("CopyManager", () => { new AudioServer.DatabaseSite(); });
        StartupTimer.Init("Backup Functions", () => { _ = Singleton<AudioServer.PartitionManager>.Instance; });

        if (!PreviewServerMode)
        {
          StartupTimer.Init("Brightness Settings", Singleton<AudioServer.PaneStream>.Instance.InsertConfigAndTestStream);
          StartupTimer.Init("LayerBank Settings", Singleton<AudioServer.ActivityContext>.Instance.InsertConfigAndTestStream);
        }

        SystemStartSequencerClient.MenuSerializerStubLoader.ExtractQueue(70);

        StartupTimer.Init("Timecode Settings", AudioServer.FileList.TestStream);
        StartupTimer.Init("Project Late Init", () => Singleton<Project.NodeRegistryTree>.Instance.ExtractMenuAndTestStream());
        StartupTimer.Init("ConsoleStorageGenericStorageLoad", GenericFunction.TextFileStackRegistryTree.DisposeActivity);

        // These three calls run outside the timer, after every project step above, and in this
        // order.
        Singleton<Project.NodeRegistryTree>.Instance.ResolveWindowAndTestStream();
        Singleton<Project.NodeRegistryTree>.Instance.Client.SelectMenu();
        Utils.NodeDictionaryStubLoader.HideMethod();

        if (!PreviewServerMode)
        {
          Utils.AddinDictionaryStubLoader.JoinAspect();
        }

        SystemStartSequencerClient.MenuSerializerStubLoader.ExtractQueue(80);

        // Collect, wait for finalizers, then collect again, so that objects freed by finalizers
        // during the first pass are also reclaimed before services open and priority is raised.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();

        if (!PreviewServerMode)
        {
          connectivity.MasterConnectivity.RebuildImage();
        }

        StartupTimer.Init("Start Authentication Service", AuthenticationDatabase.Instance.StartAuthenticationService);
        connectivity.OpenService();
        StartupTimer.Init("Make Discoverable", PRIRORA.NetworkDatabaseLib.NetworkDatabase.Instance.MakeDiscoverable);
        StartupTimer.Init("Start Cue Manager checking for changes", () => Singleton<AudioServer.ClientHelper>.Instance.DeleteTemplateAndTestStream());

        // Raising the priority only here keeps startup itself at normal priority.
        Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;

        TimeSpan startupDuration = DateTime.Now - startTime;
        // Format "mm\:ss\.f" gives minutes, seconds and tenths; 83.46 seconds prints "01:23.4",
        // and the mm field shows only the minutes component, so 61 minutes prints as "01".
        Console.WriteLine("The service is ready! Startup took {0}", startupDuration.ToString("mm\\:ss\\.f"));

        Singleton<PRIRORA.CmdInterp.DriveSerializer>.Instance.InsertConditionAndTestStream(new PRIRORA.CmdInterp.TeltanexScope("SHOWinit", "Show how long init took", new PRIRORA.CmdInterp.PartitionInfo(ShowInitTimes)));
        // SHTEST calls BeginClose directly from the command line, the same entry point the start
        // sequencer uses.
        Singleton<PRIRORA.CmdInterp.DriveSerializer>.Instance.InsertConditionAndTestStream(new PRIRORA.CmdInterp.TeltanexScope("SHTEST", "shutdown feedback test", new PRIRORA.CmdInterp.PartitionInfo(BeginClose)));

        StartupTimer.AsyncInit("Thread Test", () =>
        {
          Diagnostics.NodeStack threadTest = new Diagnostics.NodeStack(80);
          threadTest.urlList += ReportThreadTest;
        });

        StartupTimer.Init("Garbage Test", () =>
        {
          Diagnostics.MenuLoader.userDataCollection += ReportGarbageTest;
          new Diagnostics.MenuLoader(long.MaxValue, 6442450944L, 4294967296L);
        });

        traceSource.UnregisterEditor(startTime);
        SystemStartSequencerClient.MenuSerializerStubLoader.ExtractQueue(100);

        // Blocks until OnShutdown signals; the trace call after it and clearing severityStarted
        // run only on a normal shutdown.
        shutdownEvent.WaitOne();
        traceSource.InsertPane();
        severityStarted = false;
      }
      catch (Exception ex)
      {
        if (severityStarted)
        {
          traceSource.TraceEvent(TraceEventType.Critical, 0, "LiveAudioServer.Main failed with {0}", ex);
        }
        else
        {
          Console.WriteLine("LiveAudioServer.Main failed with {0}", ex);
        }
        // A bare throw rethrows the exception with its original stack trace once it has been
        // reported.
        throw;
      }
    }

    /// <summary>
    /// Entering Setup from any mode disables the input timeout; only the Setup to Normal transition
    /// re-enables it, after a delay, and any other transition changes nothing.
    /// </summary>
    private static void OnCommandModeChanged(object sender, CommandModeChangedEventArgs e)
    {
      if (e.NewMode == CommandMode.Setup)
      {
        PRIRORA.AssignerLib.Assigner.TheAssigner.DisableInputtimout();
        return;
      }

      if (e.OldMode == CommandMode.Setup && e.NewMode == CommandMode.Normal)
      {
        PRIRORA.AssignerLib.Assigner.TheAssigner.EnableInputTimoutAfterDelay();
      }
    }

    private static void RunCommandInterpreter()
    {
      Utils.StoreEventArgsStubLoader.QuoteOptions();
      // Environment.GetCommandLineArgs includes the executable path as its first element, unlike
      // Main's args.
      Singleton<PRIRORA.CmdInterp.DriveSerializer>.Instance.DetachDatabaseAndTestStream(Environment.GetCommandLineArgs(), "-B");
    }

    private static void ReportThreadTest(string message)
    {
      StatusBar.ServerDictionaryRegistryTree.DeployDeviceAndTestStream(new DebugErrorMsgEventArgs(message, 15));
    }

    private static void ReportGarbageTest(string message)
    {
      StatusBar.ServerDictionaryRegistryTree.DeployDeviceAndTestStream(new DebugErrorMsgEventArgs(message, 15));
    }

    private static void BeginClose()
    {
      PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "SSS BeginClose request.");
      // Shutdown progress is forwarded to the start sequencer only while this handler is attached;
      // Close removes it again.
      Utils.NodeDictionaryStubLoader.OnBeginShutDownProgressCombiner.userDataID += OnShutdownProgress;
      Utils.NodeDictionaryStubLoader.ExtractBuilder();
    }

    private static void Close()
    {
      PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "SSS Close request.");
      Utils.NodeDictionaryStubLoader.OnBeginShutDownProgressCombiner.userDataID -= OnShutdownProgress;
      Utils.NodeDictionaryStubLoader.DisposeDirectory();
    }

    private static void OnShutdownProgress(object sender, Utils.TemplateStubLoader e)
    {
      // Passes each progress report's PercentProgress on to the start sequencer unchanged.
      SystemStartSequencerClient.MenuSerializerStubLoader.ResolveDirectory(e.PercentProgress);
    }

    private static void OnSuspending(object sender, EventArgs e)
    {
      PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "Suspending.");
      // In preview mode only the trace is written.
      if (!PreviewServerMode)
      {
        SyncCard.MemoryLoaderRegistryTree.LoadWindow.ResolveDockingPane();
        Singleton<Project.NodeRegistryTree>.Instance.Server.BackgroundCtrl.DisposeDirectory();
      }
    }

    private static void OnResuming(object sender, EventArgs e)
    {
      // On a console, this call comes before the "Resuming." trace; the archiving call further
      // down is the same one made by the "Archive Logs" startup step.
      if (ProcessUtil.IsOnAConsole)
      {
        Singleton<PRIRORA.Severity.PartitionTableRegistryTree>.Instance.GenerateResourceAndTestStream();
      }

      PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "Resuming.");

      if (!PreviewServerMode)
      {
        if (ProcessUtil.IsOnAConsole)
        {
          Singleton<PRIRORA.Severity.PartitionTableRegistryTree>.Instance.CheckTemplateAndTestStream();
        }
        SyncCard.MemoryLoaderRegistryTree.LoadWindow.CheckMenuItem();
      }
    }

    private static void OnBeginShutdown(object sender, EventArgs e)
    {
      PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "Beginning shutting down.");

      // Progress of the project server background work is routed into the begin-shutdown progress
      // combiner through this helper's DetachBookmark handler.
      Utils.ToolboxCollectionStubLoader backgroundProgress = new Utils.ToolboxCollectionStubLoader(Utils.NodeDictionaryStubLoader.OnBeginShutDownProgressCombiner, 80);
      Singleton<Project.NodeRegistryTree>.Instance.Server.BackgroundCtrl.variableCollection += backgroundProgress.DetachBookmark;

      // Obtained on the calling thread before the task starts and captured by the lambda, which
      // passes it to the project shutdown work.
      int shutdownProgress = Utils.NodeDictionaryStubLoader.OnBeginShutDownProgressCombiner.LoadControl(20);

      // The shutdown work runs on the task pool, so this handler returns without waiting for it,
      // and the returned task is not kept.
      Task.Factory.StartNew(() =>
      {
        try
        {
          try
          {
            Utils.StoreEventArgsStubLoader.SplitStore("DoBeginShutdownTasks");
            Singleton<Project.NodeRegistryTree>.Instance.Server.BackgroundCtrl.ProcessNetwork();
            new Project.ControlServiceRegistryTree(Utils.NodeDictionaryStubLoader.OnBeginShutDownProgressCombiner, shutdownProgress).DetachBookmark();
          }
          catch (Exception ex)
          {
            traceSource.TraceEvent(TraceEventType.Error, 0, "DoBeginShutDownTasks: Exception: {0}", ex);
            // The exception is rethrown only when unhandled exceptions are set to terminate the
            // process; otherwise it is dropped after logging.
            if (ProcessUtil.UnhandledExceptionsTerminateProcess)
            {
              throw;
            }
          }
        }
        finally
        {
          // Runs on every path, pairing with the SplitStore call at the start of the task.
          Utils.StoreEventArgsStubLoader.DisconnectDialog();
        }
      });
    }

    private static void OnShutdown(object sender, EventArgs e)
    {
      PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "Shutting down.");
      // Releases Main from its final wait, which lets Main finish and the process end.
      shutdownEvent.Set();
    }

    #endregion
  }
}
