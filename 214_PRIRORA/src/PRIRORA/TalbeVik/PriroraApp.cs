/*
 * Base for an application whose start-up runs as a tree of named, timed steps under one top-level
 * section. PerformInit records the start time, lets the subclass fill InitParameters and build the
 * order, then either prints the order and parameters or runs the tree with those parameters. The
 * default order adds a "PriroraApp.Begin" section of five steps: exception handlers, main-thread
 * registration, culture, lifetime events, and telnet with severity. Each step built by
 * CreateInitElement shares the class trace source and the InitTimer, and subclasses extend
 * start-up and shutdown by overriding the virtual methods.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
  public abstract class PriroraApp
  {
    /// <summary>
    /// Shared with every element from CreateInitElement, so ShowInitTimes reports the steps built
    /// that way.
    /// </summary>
    readonly InitTimer initTimer;
    readonly InitSection topLevelInitSection;
    readonly InitParameters initParameters;
    DateTime initStartTime;


    protected static readonly SeverityTraceSource s_trace =
      new SeverityTraceSource("PriroraApp.Initialisation", SourceLevels.Information);

    protected InitTimer InitTimer => initTimer;
    protected InitSection TopLevelInitSection => topLevelInitSection;

    protected InitParameters InitParameters => initParameters;

    protected DateTime InitStartTime
    {
      get => initStartTime;
      private set => initStartTime = value;
    }

    protected PriroraApp()
    {
      initTimer = new InitTimer();
      topLevelInitSection = new InitSection("TopLevelInitSection", false);
      initParameters = new InitParameters();
    }


    public void PerformInit()
    {
      // Kept for CompleteTrace, which reports startup against this time.
      InitStartTime = DateTime.Now;

      ConfigureInitParameters();
      // Parameters are filled before the order is built, and both happen before the show-only
      // check, which reads a parameter and prints both.
      ConfigureInitOrder();

      // Init runs normally unless the parameter both exists and is true.
      if (InitParameters.TryGetParameter("PerformInit.ShowOnly", out bool showOnly) && showOnly)
      {
        // Initialisation is suppposed to print its info but not really initialise
        ShowInitOrder();
        ShowInitParams();
        // Waits 60 seconds, then returns without running any step.
        Thread.Sleep(60000);
        return;
      }

      TopLevelInitSection.PerformInit(InitParameters);
    }

    protected virtual void ConfigureInitParameters()
    {
      // init parameters should be configured here in subclass
    }

    /// <summary>
    /// An override that skips the base call leaves out the default Begin section.
    /// </summary>
    protected virtual void ConfigureInitOrder()
    {
      DefaultPriroraAppInit();
    }

    protected InitSection GetPriroraAppBeginInitSection()
    {
      // The section named here is the one DefaultPriroraAppInit adds, so it is present only after
      // the base ConfigureInitOrder has run.
      return TopLevelInitSection.GetInitSection("PriroraApp.Begin");
    }

    private void DefaultPriroraAppInit()
    {
      InitSection initSection = new InitSection("PriroraApp.Begin", false);
      // The exception handlers are added first, so they are in place for every later step.
      initSection.AddLast(
        CreateInitElement("RegisterForUnhandledExceptions", RegisterForUnhandledExceptions));
      initSection.AddLast(
        CreateInitElement("AddMainThreadToThreadManager", AddMainThreadToThreadManager));
      initSection.AddLast(CreateInitElement("SetThreadCulture", SetThreadCulture));
      initSection.AddLast(CreateInitElement("InformLifetimeManagement", InformLifetimeManagement));
      initSection.AddLast(
        CreateInitElement("InitTelnetAndSeverity", InitTelnetAndSeverity));
      TopLevelInitSection.AddLast(initSection);
    }

    protected InitElement CreateInitElement(string name, InitElementImpl impl)
    {
      return new InitElement(s_trace, InitTimer, name, impl);
    }


    protected static void CreateInitEventSignalAndWaitPair(string eventName, out InitEventSignal initEventSignal,
      out InitEventWait initEventWait)
    {
      InitEventSignalWait.CreateSignalAndWaitPair(s_trace, eventName, out initEventSignal, out initEventWait);
    }

    protected virtual void RegisterForUnhandledExceptions(InitParameters parameters)
    {
      AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
      TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
    }

    protected static void AddMainThreadToThreadManager(InitParameters parameters)
    {
      if (!parameters.TryGetParameter("AddMainThreadToThreadManager.ThreadName", out string mainThreadName))
      {
        mainThreadName = "Main";
      }

      // Registers the current thread with ThreadManager, then names it from the parameter, or
      // "Main" when the parameter is absent.
      ThreadManager.Add((string) null);
      Thread.CurrentThread.Name = mainThreadName;
    }

    private static void SetThreadCulture(InitParameters Params)
    {
      // Set the culture used for our worker thread. Mostly this is to make sure we use
      // GB date format, which SQL expects.
      CultureInfo ci = CultureInfo.CreateSpecificCulture("en-GB");
      // This new version does NOT work on Windows 7!
      CultureInfo.DefaultThreadCurrentCulture = ci;
      // This old version works fine on Windows 7!
      Thread.CurrentThread.CurrentCulture = ci;
    }

    /// <summary>
    /// The handlers are attached before InformBeginInit, and because they are virtual, subclass
    /// overrides are the ones invoked.
    /// </summary>
    protected virtual void InformLifetimeManagement(InitParameters parameters)
    {
      // inform lifetime management that we are beginning init
      LifetimeManagement.OnEndInit += DoEndInitTasks;
      LifetimeManagement.OnAboutToBeginShuttingDown += DoAboutToBeginShutdownTasks;
      LifetimeManagement.OnBeginShutDown += DoBeginShutDownTasks;
      LifetimeManagement.OnShutDown += DoShutDownTasks;
      LifetimeManagement.InformBeginInit();
    }

    protected virtual void DoEndInitTasks(object sender, EventArgs eventArgs)
    {
      s_trace.TraceEvent(TraceEventType.Information, 0, "PriroraApp.DoEndInitTasks");
    }


    protected virtual void DoAboutToBeginShutdownTasks(object sender, EventArgs eventArgs)
    {
      // When the arguments are not InformShuttingDownEventArgs the cast gives null and the trace
      // reports the source as Unknown; the two shutdown handlers below do the same.
      LifetimeManagement.InformShuttingDownEventArgs informShuttingDownArgs =
        eventArgs as LifetimeManagement.InformShuttingDownEventArgs;

      s_trace.TraceEvent(TraceEventType.Information, 0,
        "PriroraApp.DoAboutToBeginShutdownTasks: Shutdown source " +
        (informShuttingDownArgs != null ? informShuttingDownArgs.ShutDownSource.ToString() : "Unknown"));
    }

    protected virtual void DoBeginShutDownTasks(object sender, EventArgs eventArgs)
    {
      LifetimeManagement.InformShuttingDownEventArgs informShuttingDownArgs =
        eventArgs as LifetimeManagement.InformShuttingDownEventArgs;

      s_trace.TraceEvent(TraceEventType.Information, 0,
        "PriroraApp.DoBeginShutDownTasks: Shutdown source " +
        (informShuttingDownArgs != null ? informShuttingDownArgs.ShutDownSource.ToString() : "Unknown"));
    }

    protected virtual void DoShutDownTasks(object sender, EventArgs eventArgs)
    {
      LifetimeManagement.InformShuttingDownEventArgs informShuttingDownArgs =
        eventArgs as LifetimeManagement.InformShuttingDownEventArgs;

      s_trace.TraceEvent(TraceEventType.Information, 0,
        "PriroraApp.DoShutDownTasks: Shutdown source " +
        (informShuttingDownArgs != null ? informShuttingDownArgs.ShutDownSource.ToString() : "Unknown"));
    }

    /// <summary>
    /// Not part of the default order; its signature fits CreateInitElement, so it can be added as a
    /// step.
    /// </summary>
    protected void CompleteTrace(InitParameters parameters)
    {
      s_trace.StatupComplete(InitStartTime);
    }

    protected static void InitTelnetAndSeverity(InitParameters parameters)
    {
      // The prompt falls back to "PRIRORA", but there is no default port, so a missing port stops
      // init with an exception.
      if (!parameters.TryGetParameter("InitTelnetAndSeverity.Prompt", out string prompt))
      {
        prompt = "PRIRORA";
      }

      if (!parameters.TryGetParameter("InitTelnetAndSeverity.TelnetPort", out int telnetPort))
      {
        throw new InvalidOperationException("InitTelnetAndSeverity.TelnetPort must be specified.");
      }

      // ReadFromConsole and ExtraLogIdentifier are optional, and the result of each lookup is
      // ignored.
      parameters.TryGetParameter("InitTelnetAndSeverity.ReadFromConsole", out bool readFromConsole);
      parameters.TryGetParameter("InitTelnetAndSeverity.ExtraLogIdentifier", out string extraLogIdentifier);

      TelnetAndSeverityInit.InitTelnetAndSeverity(prompt, ProcessUtil.IsInDevelopmentMode, telnetPort, readFromConsole,
        extraLogIdentifier);
      // Added only after the call returns, so later steps can see that severity is set up; a
      // throwing call leaves it unset.
      parameters.AddParameter("InitTelnetAndSeverity.SeverityInitialised", true);
    }

    protected void AddInitialisationCommands()
    {
      // Not called by PerformInit; when called, it exposes ShowInitOrder, ShowInitParams and
      // ShowInitTimes as commands under an Initialisation level of the singleton Interp.
      CmdLevel initialisationCmdLevel = new CmdLevel("Initialisation", "Init Diagnostics");
      initialisationCmdLevel.AddCmd(new Cmd(
        "ShowInitOrder",
        "Prints out the initialisation order.",
        ShowInitOrder));
      initialisationCmdLevel.AddCmd(new Cmd(
        "ShowInitParams",
        "Prints out the initialisation parameters.",
        ShowInitParams));
      initialisationCmdLevel.AddCmd(new Cmd(
        "ShowInitTimes",
        "Show how long init took.",
        ShowInitTimes));

      Singleton<Interp>.Instance.AddCmd(initialisationCmdLevel);
    }

    private void ShowInitOrder()
    {
      StringBuilder textBuilder = new StringBuilder();
      textBuilder.AppendLine("Init Order:");
      TopLevelInitSection.Print(textBuilder, "");
      Console.Write(textBuilder.ToString());
    }

    private void ShowInitParams()
    {
      StringBuilder textBuilder = new StringBuilder();
      textBuilder.AppendLine("Init Params:");
      InitParameters.Print(textBuilder);
      Console.Write(textBuilder.ToString());
    }

    private void ShowInitTimes()
    {
      InitTimer.Show();
    }

    private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
    {
      s_trace.TraceEvent(TraceEventType.Critical, 0, "Unhandled exception: {0}",
        args.ExceptionObject);
      // Exits with code 1 only when the runtime is already terminating and ProcessUtil says
      // unhandled exceptions should not terminate the process.
      if (args.IsTerminating && !ProcessUtil.UnhandledExceptionsTerminateProcess)
      {
        Environment.Exit(1);
      }
    }

    private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
    {
      s_trace.TraceEvent(TraceEventType.Critical, 0,
        "Unobserved Task exception: {0}", e.Exception);
      if (!ProcessUtil.UnhandledExceptionsTerminateProcess)
      {
        // Marking the exception observed keeps the runtime from escalating it; when ProcessUtil
        // says unhandled exceptions terminate the process, it is left unobserved.
        e.SetObserved();
      }
    }
  }
}
