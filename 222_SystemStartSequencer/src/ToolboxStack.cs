/*
 * Starts a single-instance System Start Sequencer process and hosts a service through which
 * applications report their startup and shutdown. PublishAssembly sets a fixed culture and hooks
 * crash logging. It quits if another process of the same name is running or the session is ending;
 * otherwise it starts a background command-interpreter thread and then blocks running the main
 * form. ActivatorConverter keeps, per application ID, a ComponentContext and the latest callback
 * channel, each behind a lock, and turns start and close reports into aggregate progress events.
 * SymbolSerializer hosts that object over a named pipe with UDP discovery and runs exit requests
 * on background tasks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using PRIRORA.Severity;

using PRIRORATelnetAndSeverityInit = PRIRORA.TalbeVik.Initialisation.TelnetAndSeverityInit;
using PRIRORAServiceModel = PRIRORA.SystemStartSequencerService;

using PRIRORA.UtilsLib;
using PRIRORA.SystemStartSequencerService;

namespace SystemStartSequencer
{
  internal static class ToolboxStack
  {
    /// <summary>
    /// Assigned in PublishAssembly only after ReplaceControl and AllocateEmulator are hooked, and
    /// both handlers wrap their use of it in try/catch.
    /// </summary>
    static SeverityTraceSource PublishAssembly_TS;

    /// <summary>
    /// Holds the current process so that its predicate can be passed to Any as a method group;
    /// currentProcess must be set before that predicate runs.
    /// </summary>
    private sealed class PathQueue
    {
      public Process currentProcess;

      internal bool PublishAssembly_ListOfProcesses(Process arg)
      {
        // True for any process that shares the name but not the ID: with the current ID 100 and
        // matches 100 and 204, process 204 makes this true.
        return arg.Id != currentProcess.Id;
      }
    }

    /// <summary>
    /// Windows Forms needs a single-threaded-apartment UI thread, and Application.Run at the end of
    /// this method runs on this thread.
    /// </summary>
    [STAThread]
    static void PublishAssembly(string[] args)
    {
      PathQueue instanceCheck = new PathQueue();

      // We want machine independent formatters
      System.Threading.Thread.CurrentThread.CurrentCulture =
        new System.Globalization.CultureInfo("en-GB");

      Singleton<PRIRORA.EmbeddedUtils.EditorResolver>.Instance.FreeAspect();

      // Both handlers are attached before further startup work, so later failures, including ones
      // on the interpreter thread, are logged.
      AppDomain.CurrentDomain.UnhandledException +=
        ReplaceControl;

      System.Threading.Tasks.TaskScheduler.UnobservedTaskException +=
        AllocateEmulator;

      instanceCheck.currentProcess = Process.GetCurrentProcess();

      // The result includes this process itself, which is why the predicate compares IDs rather
      // than checking the count.
      Process[] SystemStartSequencers =
        Process.GetProcessesByName(
          instanceCheck.currentProcess.ProcessName);

      if (SystemStartSequencers.Any(instanceCheck.PublishAssembly_ListOfProcesses))
      {
        // Another instance of the SystemStartSequencer is already running
        // so don't start a new one.
        return;
      }

      // Tracing is not initialised yet, so this return and the one above both exit without
      // logging.
      if (ProcessUtil.SessionEnding)
        return;

      PRIRORATelnetAndSeverityInit.InitTelnetAndSeverity(
        "SystemStartSequencer",
        ProcessUtil.CheckContext || ProcessUtil.TestSolution, 2330, false);

      PublishAssembly_TS =
        new SeverityTraceSource("SystemStartSequencer.App", SourceLevels.All, true, false);

      PublishAssembly_TS.PublishAssembly(true);

      String commandLine = Environment.CommandLine;

      PublishAssembly_TS.TraceEvent(TraceEventType.Information,
        0, "System Start Sequencer starting with command line {0}",
        commandLine);

      // IsBackground lets the process end when the main form closes even though the interpreter
      // thread is still running; the name identifies it in a debugger.
      System.Threading.Thread SequencerThread =
        new System.Threading.Thread(
          DeploymentFactory_SequencerThread)
      { Name = "Command Interpreter", IsBackground = true };

      SequencerThread.Start();

      ConfigService.UncheckDomain(SequencerThread);

      ConfigService.UncheckDomain();

      System.Threading.Thread.CurrentThread.Name = "Main";

      Diagnostics.AssistantEventArgs.AllocateEmulator();

      // The sizes passed are 104857600, 52428800 and 41943040 bytes, i.e. 100, 50 and 40 MiB; the
      // instance is not kept in a variable.
      new Diagnostics.ServerEditor(
        100 * 1024 * 1024,
        50 * 1024 * 1024,
        40 * 1024 * 1024);

      new Diagnostics.IconSerializer(0);

      PublishAssembly_TS.TraceEvent(TraceEventType.Information,
        0, "Creating main form.");

      bool multipleInstancesRetentionOption =
        args.Any(IsDashHArgument);

      TreeNodeSettings PublishAssembly_TreeNodeSettings =
        new TreeNodeSettings(multipleInstancesRetentionOption);

      PublishAssembly_TS.TraceEvent(TraceEventType.Information,
        0, "Running main form.");

      // Blocks this thread until the main form closes; only then does PublishAssembly return.
      System.Windows.Forms.Application.Run(
        PublishAssembly_TreeNodeSettings);
    }

    /// <summary>
    /// Body of the interpreter thread started in PublishAssembly. It makes the same
    /// ConfigService.UncheckDomain call as the main thread before handing control to the
    /// DeploymentFactory singleton.
    /// </summary>
    static void DeploymentFactory_SequencerThread()
    {
      ConfigService.UncheckDomain();

      Singleton<PRIRORA.CmdInterp.DeploymentFactory>.Instance.UncheckTreeNode(null);
    }

    /// <summary>
    /// Logs the crash at Critical level and, outside test deployments, ends the process with exit
    /// code 1. If tracing itself throws, that exception is rethrown only under TestDeployment;
    /// otherwise it is dropped so that Exit still runs.
    /// </summary>
    static void ReplaceControl(object sender, UnhandledExceptionEventArgs e)
    {
      try
      {
        // ExceptionObject need not be an Exception; in that case the cast gives null and null is
        // what gets logged.
        Exception unhandledException = e.ExceptionObject as Exception;
        PublishAssembly_TS.TraceEvent(TraceEventType.Critical,
          0, "Unhandled Exception: {0}", unhandledException);
      }
      catch (Exception)
      {
        // Swallowing Exceptions is a Bad Thing
        if (ProcessUtil.TestDeployment)
        {
          throw;
        }
      }

      if (!ProcessUtil.TestDeployment)
        Environment.Exit(1);
    }

    /// <summary>
    /// Logs a faulted task whose exception was never read. Outside test deployments it calls
    /// SetObserved, so the runtime treats the exception as handled. Under TestDeployment the
    /// exception stays unobserved and a tracing failure is rethrown.
    /// </summary>
    static void AllocateEmulator(object sender,
      System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
    {
      try
      {
        PublishAssembly_TS.TraceEvent(TraceEventType.Critical,
          0, "Unobserved task exception: {0}",
          e.Exception);
      }
      catch (Exception)
      {
        // Swallowing Exceptions is a Bad Thing
        if (ProcessUtil.TestDeployment)
        {
          throw;
        }
      }

      if (!ProcessUtil.TestDeployment)
        e.SetObserved();
    }

    /// <summary>
    /// Exact, case-sensitive comparison at any position in args: "-h" matches, but "-H" or "--h" do
    /// not.
    /// </summary>
    static bool IsDashHArgument(string arg)
    {
      return arg == "-h";
    }
  }

  /// <summary>
  /// A ServiceHost constructed with an instance, as SymbolSerializer does, needs
  /// InstanceContextMode.Single, and ConcurrencyMode.Single admits one WCF call at a time. The
  /// dictionaries are still locked because members such as AllocateFile and FormatOptions can also
  /// be reached outside WCF dispatch.
  /// </summary>
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
  public class ActivatorConverter : PRIRORAServiceModel::ISystemStartSequencer
  {
    private static readonly SeverityTraceSource PRIRORASeverityZone =
      new SeverityTraceSource("SystemStartSequencer", SourceLevels.Information, true, false);

    public delegate void DeploymentHelper(int closePercent);

    /// <summary>
    /// Raised by AllocateFile with the average start percent of the apps included in progress.
    /// </summary>
    public event PackageSerializer addressID;

    /// <summary>
    /// Raised by CloseProgress with the lowest close percent across all known apps.
    /// </summary>
    public event DeploymentHelper previousSession;

    protected ActivatorConverter()
    {
    }

    /// <summary>
    /// One context per app ID, created on first contact by CancelIgnoreForm; no shown method
    /// removes an entry.
    /// </summary>
    readonly Dictionary<string, ComponentContext> ActivatorConverter_apps =
      new Dictionary<string, ComponentContext>();

    /// <summary>
    /// The latest callback channel per app ID, replaced whenever that app calls in again; used for
    /// stack-dump and close notifications.
    /// </summary>
    readonly Dictionary<string, PRIRORAServiceModel::ISystemStartSequencerCallback> ActivatorConverter_callbacks =
      new Dictionary<string, PRIRORAServiceModel::ISystemStartSequencerCallback>();

    /// <summary>
    /// Works on a snapshot, so contexts are cleaned without holding the apps lock; a blank console
    /// line follows each one.
    /// </summary>
    public void ViewOptions()
    {
      List<ComponentContext> ActivatorConverter_currentApps = AllocateHelper();

      foreach (ComponentContext context in ActivatorConverter_currentApps)
      {
        context.CleanProject();
        Console.WriteLine();
      }
    }

    /// <summary>
    /// The lookup happens under the lock, but the remote call is made after releasing it, so a slow
    /// client does not hold up registration by other apps. An unknown ID is only logged.
    /// </summary>
    public void UncheckActivity(string appId)
    {
      PRIRORAServiceModel::ISystemStartSequencerCallback togglefMethod;
      lock (ActivatorConverter_callbacks)
      {
        ActivatorConverter_callbacks.TryGetValue(appId, out togglefMethod);
      }
      if (togglefMethod != null)
        togglefMethod.PrintStacktraceToLogfile();
      else
        PRIRORASeverityZone.TraceEvent(TraceEventType.Error,
          0,
          "AskAppToDumpStack: failed to find app with App ID {0}",
          appId);
    }

    /// <summary>
    /// Get-or-create, done entirely under the lock so that two callers with the same new ID cannot
    /// both reach Add, which would throw on the second.
    /// </summary>
    private ComponentContext CancelIgnoreForm(string appId)
    {
      lock (ActivatorConverter_apps)
      {
        ComponentContext ActivatorConverter_app;
        if (!ActivatorConverter_apps.TryGetValue(appId, out ActivatorConverter_app))
        {
          ActivatorConverter_app = new ComponentContext(appId);
          ActivatorConverter_apps.Add(appId, ActivatorConverter_app);
        }

        return ActivatorConverter_app;
      }
    }

    /// <summary>
    /// Lookup only: returns null for an unknown ID without creating one, which lets RequestGcDump
    /// and RequestRestart report unknown apps.
    /// </summary>
    private ComponentContext InitializeDevice(string appId)
    {
      ComponentContext ActivatorConverter_app;

      lock (ActivatorConverter_apps)
      {
        ActivatorConverter_apps.TryGetValue(appId, out ActivatorConverter_app);
      }

      return ActivatorConverter_app;
    }

    /// <summary>
    /// Records the callback channel of the WCF call in progress under appId, overwriting any
    /// earlier one. Outside an operation context, such as a direct in-process call, nothing is
    /// recorded.
    /// </summary>
    private void CleanProject(string appId)
    {
      lock (ActivatorConverter_callbacks)
      {
        if (OperationContext.Current != null)
        {
          var ActivatorConverter_currentCallback =
            OperationContext.Current.GetCallbackChannel
              <PRIRORAServiceModel::ISystemStartSequencerCallback>();
          if (ActivatorConverter_currentCallback != null)
          {
            if (ActivatorConverter_callbacks.ContainsKey(appId))
              ActivatorConverter_callbacks[appId] = ActivatorConverter_currentCallback;
            else
              ActivatorConverter_callbacks.Add(appId, ActivatorConverter_currentCallback);
          }
        }
      }
    }

    /// <summary>
    /// true maps to propStoreHeader and false to optionsID; categorySet is never produced here.
    /// </summary>
    public void Ping(string appId, bool is64BitProcess)
    {
      CleanProject(appId);

      ComponentContext currentApp = CancelIgnoreForm(appId);

      currentApp.ProcessBitness =
        is64BitProcess ? ProjectSettings.propStoreHeader : ProjectSettings.optionsID;

      currentApp.AllocateFile();
    }

    public void PingGui(string appId)
    {
      CleanProject(appId);

      CancelIgnoreForm(appId).FormatOptions();
    }

    /// <summary>
    /// Uses the same bitness mapping as Ping, then AllocateFile stores the percent and recomputes
    /// the aggregate.
    /// </summary>
    public void StartProgress(string appId, bool is64BitProcess,
      int percent)
    {
      CancelIgnoreForm(appId);

      CleanProject(appId);
      AllocateFile(appId,
        is64BitProcess ? ProjectSettings.propStoreHeader : ProjectSettings.optionsID, percent);
    }

    /// <summary>
    /// The context is created if needed, so a failure from an app never seen before is still
    /// recorded as Faulted.
    /// </summary>
    public void FlagError(string appId, string ex)
    {
      CancelIgnoreForm(appId).Faulted = true;
      CleanProject(appId);

      PRIRORASeverityZone.TraceEvent(TraceEventType.Error,
        0,
        "Critical Error in application {0}: {1}", appId, ex);
    }

    /// <summary>
    /// Only categorySet leaves the stored bitness unchanged. Progress is the integer mean over
    /// contexts with IncludeInProgress: 50 and 75 give 125 / 2 = 62. With none included the event
    /// is skipped, which also avoids a division by zero.
    /// </summary>
    internal void AllocateFile(string appId,
      ProjectSettings processBitness, int percent)
    {
      PRIRORASeverityZone.TraceEvent(TraceEventType.Information,
        0,
        "Application {0} reports {1}% started", appId, percent);

      ComponentContext app = CancelIgnoreForm(appId);

      app.PercentStarted = percent;

      if (processBitness != ProjectSettings.categorySet)
        app.ProcessBitness = processBitness;

      List<ComponentContext> apps = AllocateHelper().Where(CopyMethod).ToList();
      if (apps.Count == 0)
        return;
      int progress = apps.Sum(file => file.PercentStarted) /
        apps.Count;

      if (addressID != null)
        addressID(progress);
    }

    /// <summary>
    /// Unlike start progress, this takes the minimum over all contexts, included or not: 30 and 80
    /// give 30, so closing reaches 100 only when the slowest app does. Min never sees an empty list
    /// because the caller's context was just created.
    /// </summary>
    public void CloseProgress(string appId, bool is64BitProcess, int percent)
    {
      PRIRORASeverityZone.TraceEvent(TraceEventType.Information,
        0,
        "Application {0} reports {1}% closed", appId, percent);

      CleanProject(appId);

      ComponentContext app = CancelIgnoreForm(appId);

      app.PercentClosed = percent;

      List<ComponentContext> apps = AllocateHelper();
      int progress = apps.Min(freeCondition => freeCondition.PercentClosed);

      // Copying the delegate first means an unsubscribe between the null check and the call cannot
      // leave a null to invoke.
      var del = previousSession;
      if (del != null)
        del(progress);
    }

    /// <summary>
    /// Acts only when CheckContext or BatchBuildXmlFile is set; RequestRestart has no such gate.
    /// For an existing context it sets the flag, then publishes the app ID through
    /// DiskAttribute.RebuildStream.
    /// </summary>
    public virtual void RequestGcDump(string appId)
    {
      if (!ProcessUtil.CheckContext && !ProcessUtil.BatchBuildXmlFile)
      {
        PRIRORASeverityZone.TraceEvent(TraceEventType.Information,
          0,
          "RequestGcDump: GC dump request for app with ID \"{0}\" ignored as not on a console.",
          appId);

        return;
      }

      ComponentContext app = InitializeDevice(appId);

      if (app != null)
      {
        PRIRORASeverityZone.TraceEvent(TraceEventType.Information,
          0,
          "RequestGcDump: GC dump request for app with ID \"{0}\" received.",
          appId);

        app.GcDumpRequested = true;
        DiskAttribute.RebuildStream.PublishAction(appId);
      }
      else
      {
        PRIRORASeverityZone.TraceEvent(TraceEventType.Error,
          0,
          "RequestGcDump: no application with ID \"{0}\" was found.",
          appId);
      }
    }

    /// <summary>
    /// Does nothing here; SymbolSerializer overrides this and RequestExitAndShutdown to run exit
    /// work on a task.
    /// </summary>
    public virtual void RequestExit()
    {
    }

    public virtual void RequestExitAndShutdown()
    {
    }

    /// <summary>
    /// The reason is only logged, not stored; unknown IDs are reported rather than created.
    /// </summary>
    public void RequestRestart(string appId, string reason)
    {
      ComponentContext pValue = InitializeDevice(appId);

      if (pValue != null)
      {
        PRIRORASeverityZone.TraceEvent(TraceEventType.Information,
          0,
          "RequestRestart: restart request for app with ID \"{0}\" Reason \"{1}\" received.",
          appId, reason);

        pValue.RestartRequested = true;
        DiskAttribute.RebuildStream.PublishAction(appId);
      }
      else
      {
        PRIRORASeverityZone.TraceEvent(TraceEventType.Error,
          0,
          "RequestRestart: no application with ID \"{0}\" was found.",
          appId);
      }
    }

    /// <summary>
    /// Creates the context if it is missing, so callers get a Deployment for any ID.
    /// </summary>
    public Deployment FormatOptions(string appId)
    {
      return CancelIgnoreForm(appId);
    }

    /// <summary>
    /// Copies the values under the lock so that callers can iterate and call into contexts without
    /// holding it and without the dictionary changing under them.
    /// </summary>
    private List<ComponentContext> AllocateHelper()
    {
      List<ComponentContext> apps = new List<ComponentContext>();

      lock (ActivatorConverter_apps)
      {
        apps.AddRange(ActivatorConverter_apps.Values);
      }

      return apps;
    }

    /// <summary>
    /// Calls ConnectFunction on every known context via a snapshot; UncheckDrive below does the
    /// same with FindMemory.
    /// </summary>
    public void FindMemory()
    {
      foreach (ComponentContext app in AllocateHelper())
      {
        app.ConnectFunction();
      }
    }

    public void UncheckDrive()
    {
      foreach (ComponentContext app in AllocateHelper())
      {
        app.FindMemory();
      }
    }

    /// <summary>
    /// Same lookup pattern as UncheckActivity: the channel is fetched under the lock and Close is
    /// called outside it.
    /// </summary>
    public void SelectComponent(string appId)
    {
      PRIRORAServiceModel::ISystemStartSequencerCallback pureVariableFix;

      lock (ActivatorConverter_callbacks)
      {
        ActivatorConverter_callbacks.TryGetValue(appId, out pureVariableFix);
      }

      if (pureVariableFix != null)
        pureVariableFix.Close();
      else
        PRIRORASeverityZone.TraceEvent(TraceEventType.Error,
          0,
          "NotifyClose: failed to find app with App ID {0}",
          appId);
    }

    /// <summary>
    /// As SelectComponent, but calls BeginClose.
    /// </summary>
    public void EnableTextFile(string appId)
    {
      PRIRORAServiceModel::ISystemStartSequencerCallback archiveCert;

      lock (ActivatorConverter_callbacks)
      {
        ActivatorConverter_callbacks.TryGetValue(appId, out archiveCert);
      }

      if (archiveCert != null)
        archiveCert.BeginClose();
      else
        PRIRORASeverityZone.TraceEvent(TraceEventType.Error,
          0,
          "NotifyBeginClose: failed to find app with App ID {0}",
          appId);
    }

    /// <summary>
    /// Filter for AllocateFile's average, so apps with IncludeInProgress false do not affect start
    /// progress.
    /// </summary>
    static bool CopyMethod(ComponentContext arg)
    {
      return arg.IncludeInProgress;
    }
  }

  /// <summary>
  /// Adds hosting to the service: ExitPane builds and opens it, UnregisterTeltanex closes it, and
  /// exit requests end by raising previousFont.
  /// </summary>
  public class SymbolSerializer : ActivatorConverter, IDisposable
  {
    private static readonly SeverityTraceSource SstsSsTs =
      new SeverityTraceSource("SystemStartSequencerServiceHost", SourceLevels.Information, true, false);

    protected SymbolSerializer()
      : base()
    {
    }

    /// <summary>
    /// Null until ExitPane opens it, and null again after UnregisterTeltanex.
    /// </summary>
    System.ServiceModel.ServiceHost SymbolSerializer_serviceHost;

    public delegate void SymbolLayout(bool shutdownAfterExit);
    /// <summary>
    /// The argument is false after RequestExit and true after RequestExitAndShutdown.
    /// </summary>
    public event SymbolLayout previousFont;

    public static SymbolSerializer ExitPane(
      PackageSerializer onProgressChange)
    {
      SstsSsTs.TraceEvent(TraceEventType.Information, 0, "StartService.");

      var svc = new SymbolSerializer();
      svc.addressID += onProgressChange;

      var baseAddress = new Uri("net.pipe://localhost/SSS");
      var behavior = new EndpointDiscoveryBehavior();

      behavior.Scopes.Add(new Uri("net.pipe://" +
        System.Net.Dns.GetHostName()));

      svc.SymbolSerializer_serviceHost =
        new ServiceHost(svc, baseAddress);

      System.ServiceModel.NetNamedPipeBinding newdebug = new System.ServiceModel.NetNamedPipeBinding();
      newdebug.Name = "SSSPipe";
      var binding = newdebug;

      var se = svc.SymbolSerializer_serviceHost.AddServiceEndpoint(
           typeof(ISystemStartSequencer),
          binding, "pipe");

      se.Behaviors.Add(behavior);

      var udpEndpt = new UdpDiscoveryEndpoint();
      svc.SymbolSerializer_serviceHost.AddServiceEndpoint(udpEndpt);

      ServiceDiscoveryBehavior sdb = new ServiceDiscoveryBehavior();
      svc.SymbolSerializer_serviceHost.Description.Behaviors.Add(sdb);

      try
      {
        // Open (Start) the service.
        svc.SymbolSerializer_serviceHost.Open();

        // The service can now be accessed.
        SstsSsTs.TraceEvent(TraceEventType.Information, 0,
          "The service is ready!");
      }
      catch (CommunicationException communicationException)
      {
        SstsSsTs.TraceEvent(TraceEventType.Error,
          0,
          "Server Exeption: " + communicationException.Message);

        svc.SymbolSerializer_serviceHost.Abort();
        throw;
      }

      return svc;
    }

    /// <summary>
    /// Close may throw CommunicationException or TimeoutException, and both are logged. The finally
    /// block aborts any host that is not Closed and clears the field, so a second call only writes
    /// the trace line.
    /// </summary>
    public void UnregisterTeltanex()
    {
      SstsSsTs.TraceEvent(TraceEventType.Information, 0, "StopService.");

      if (SymbolSerializer_serviceHost != null)
      {
        try
        {
          SymbolSerializer_serviceHost.Close();
        }
        catch (CommunicationException communicationException)
        {
          SstsSsTs.TraceEvent(TraceEventType.Error,
            0,
            "StopService: exception: {0}", communicationException);
        }
        catch (TimeoutException timeoutException)
        {
          SstsSsTs.TraceEvent(TraceEventType.Error,
            0,
            "StopService: exception: {0}", timeoutException);
        }
        finally
        {
          if (SymbolSerializer_serviceHost.State !=
            CommunicationState.Closed)
          {
            SstsSsTs.TraceEvent(
              TraceEventType.Error, 0,
              "StopService: service was not closed, aborting the service...");

            SymbolSerializer_serviceHost.Abort();
          }

          SymbolSerializer_serviceHost = null;
        }
      }
    }

    /// <summary>
    /// Returns to the caller at once; the exit work and previousFont run on a task.
    /// </summary>
    public override void RequestExit()
    {
      System.Threading.Tasks.Task.Factory.StartNew(
        SymbolSerializer_previousRequestExit);
    }

    public override void RequestExitAndShutdown()
    {
      System.Threading.Tasks.Task.Factory.StartNew(
        SymbolSerializer_previousRequestExitAndShutdown);
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Calls the base no-op; calling RequestExit here would reach this class's override and start
    /// another task.
    /// </summary>
    private void DeployForm()
    {
      base.RequestExit();
    }

    /// <summary>
    /// Marks the exit with ConfigService.RebuildStream, runs base handling, then raises
    /// previousFont(false). Exceptions are logged rather than left on the task, and
    /// ConfigService.ViewOptions runs whether or not a step failed.
    /// </summary>
    void SymbolSerializer_previousRequestExit()
    {
      try
      {
        ConfigService.RebuildStream("RequestExit");

        DeployForm();

        var del = previousFont;
        if (del != null)
        {
          del(false);
        }
      }
      catch (Exception genericException)
      {
        SstsSsTs.TraceEvent(TraceEventType.Error,
          0,
          "RequestExit: exception: {0}", genericException);
      }
      finally
      {
        ConfigService.ViewOptions();
      }
    }

    /// <summary>
    /// Calls the base no-op for the same reason as DeployForm.
    /// </summary>
    private void DeployClient()
    {
      base.RequestExitAndShutdown();
    }

    /// <summary>
    /// Same sequence as the RequestExit path, but the handlers receive true.
    /// </summary>
    void SymbolSerializer_previousRequestExitAndShutdown()
    {
      try
      {
        ConfigService.RebuildStream("RequestExitAndShutdown");

        DeployClient();

        var previousFont = this.previousFont;
        if (previousFont != null)
          previousFont(true);
      }
      catch (Exception genericException)
      {
        SstsSsTs.TraceEvent(TraceEventType.Error,
          0,
          "RequestExitAndShutdown: exception: {0}", genericException);
      }
      finally
      {
        ConfigService.ViewOptions();
      }
    }
  }
}
