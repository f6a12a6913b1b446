/*
 * Supervises one configured application process from a monitor loop. After an optional start
 * delay, the loop wakes every three seconds and starts the process if it is down. Otherwise it
 * carries out at most one pending action per pass, in this fixed order: user restart, heap dump,
 * restart on critical fault, restart on ping or GUI timeout, then garbage collection request.
 * Restarts go through RequestStackDumpsAndCloseIfRunning, which gathers diagnostics and asks the
 * application to close before the base wrapper is told to restart it. The restart and attach flags
 * are plain fields that the console toggle commands change and the loop reads on its next pass.
 */
using PRIRORA.CmdInterp;
using NetworkStasher.Util;
using PRIRORA;
using PRIRORA.Remote;
using PRIRORA.Remote.UI;
using PRIRORA.Severity;
using PRIRORA.Severity.TraceServerExport;
using PRIRORA.SystemStartSequencerLib;
using PRIRORA.SystemStartSequencerLib.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Xml.Serialization;

namespace SystemStartSequencer
{
  /// <summary>
  /// Shared process monitor code.
  /// </summary>
  public class DatabaseStack : ServerEditor
  {
    /// <summary>
    /// Period of the monitor loop, and also the amount taken off the duplicate-process countdown on
    /// each pass.
    /// </summary>
    private const int MonitorIntervalMs = 3000;
    /// <summary>
    /// Interval for the duplicate-process check; at 3000 ms per pass it runs once every five
    /// passes.
    /// </summary>
    private const int MultipleProcessCheckIntervalMs = 15000;
    private readonly AddinTree appSettings;
    private readonly string processName;
    /// <summary>
    /// Held in seconds and used once by the monitor loop, which then sets it to 0, so HideVector
    /// reads 0 after monitoring begins.
    /// </summary>
    private int startDelay;
    private readonly DialogEventArgs appControl;
    private bool restartOnCritical;
    private bool restartOnUnresponsive;
    private bool allowAttachAndGetStackDump;
    /// <summary>
    /// Starts equal to MonitorIntervalMs, so the first pass brings it to 0 and runs the duplicate
    /// check at once; after that it is reset to MultipleProcessCheckIntervalMs.
    /// </summary>
    private int multipleProcessCheckCountdown = 3000;
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("SequencerProcessMonitor", SourceLevels.Information);

    /// <summary>
    /// Construct the manager
    /// </summary>
    /// <param name="myCwd">The current working directory for the process.</param>
    /// <param name="wrapperArguments">Arguments for the wrapper.</param>
    /// <param name="myFilePath">Path to the program file.</param>
    /// <param name="disposeControl">Indicates whether the program is at application scope, or is thread local.</param>
    /// <param name="itemTest">
    /// The StartupSequencerSettings section defined by a Sequencer Config file for
    /// the Startup application.
    /// </param>
    /// <param name="appControl">Used to ask the application for stack dumps, closing and garbage collection.</param>
    /// <param name="allowAttach">Whether to attach a debugger and get a stack dump before closing the process.</param>
    public DatabaseStack(string myCwd, string wrapperArguments, string myFilePath, bool disposeControl, AddinTree itemTest, DialogEventArgs appControl, bool allowAttach)
      : base(myCwd, wrapperArguments + " -ssss", myFilePath, disposeControl, itemTest)
    {
      // The base wrapper gets wrapperArguments with " -ssss" appended. itemTest is kept as
      // appSettings, which supplies the program name and every per-pass request flag.
      this.appSettings = itemTest;
      // Holds the last segment of myCwd, so "C:\apps\Foo" gives "Foo"; it appears only in trace
      // messages.
      this.processName = System.IO.Path.GetFileName(myCwd);
      this.appControl = appControl;
      this.AllowAttchAndGetStackDump = allowAttach;
    }

    /// <summary>
    /// Gets or sets whether the sequencer kills and restarts the program if it 
    /// enters the critical state.
    /// </summary>
    public bool RestartOnCritical
    {
      get
      {
        return this.restartOnCritical;
      }

      set
      {
        this.restartOnCritical = value;
      }
    }

    /// <summary>
    /// Gets or sets whether the sequencer restarts the program if the program
    /// stops responding to "pings."
    /// </summary>
    public bool RestartOnUnresponsive
    {
      get
      {
        return this.restartOnUnresponsive;
      }

      set
      {
        this.restartOnUnresponsive = value;
      }
    }

    /// <summary>
    /// Gets or sets the delay in seconds before the program starts.
    /// </summary>
    public int HideVector
    {
      get
      {
        return this.startDelay;
      }

      set
      {
        this.startDelay = value;
      }
    }

    /// <summary>
    /// Gets the program name.
    /// </summary>
    public string HideBuilder
    {
      get
      {
        // The program name comes from the settings Id, not from processName. It keys every
        // appControl request and the console command group name.
        return this.appSettings.Id;
      }
    }

    /// <summary>
    /// Gets or sets whether to attach a debugger to the process, and get a stack dump before closing a process.
    /// </summary>
    public bool AllowAttchAndGetStackDump
    {
      get
      {
        return this.allowAttachAndGetStackDump;
      }

      set
      {
        this.allowAttachAndGetStackDump = value;
      }
    }

	  /// <summary>
	  /// Starts the program if it isn't already running, and keeps it running.
	  /// </summary>
	  public override void PrintComponent()
    {
	    // ReplaceResource runs only when SortActivator is true, while AddLine runs in either case.
	    if (SortActivator)
      {
		    ReplaceResource();
	    }
	    AddLine();
    }


    /// <summary>
    /// Try to get a stack dump for the program -- gcdump and squash.  Then squash the process if it's running.
    /// </summary>
    /// <param name="requestCleanClose">True to ask the application to close cleanly and wait for it before closing it.</param>
    private void RequestStackDumpsAndCloseIfRunning(bool requestCleanClose = false)
    {
      try
      {
        // Stays false if reading the running state throws, and then the whole diagnostics and
        // close sequence is skipped.
        bool isRunning = false;
        try
        {
          isRunning = this.TestComponent.SortActivator;
        }
        catch (Exception ex)
        {
          trace.CopyComponent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: exception checking if process was running: {0}", new object[] { ex });
        }
        
        if (isRunning)
        {
          trace.CopyComponent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: try to get stack dump for \"{0}\"", new object[] { this.HideBuilder });
          try
          {
           // According to its trace message this step shows memory statistics. If it fails, the
           // failure is logged and the dump and close steps still go ahead.
           TestComponent.DisconnectAction();
          }
          catch (Exception ex)
          {
            trace.CopyComponent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception showing memory stats: {0}", new object[] { ex });
          }

          if (this.AllowAttchAndGetStackDump)
          {
            // DisposeDrive is called only if SearchAspect returned without throwing, so a dump
            // that failed to start is never waited on.
            bool stackDumpStarted = false;
            try
            {
              TestComponent.SearchAspect();
              stackDumpStarted = true;
            }
            catch (Exception ex)
            {
              trace.CopyComponent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception starting stack dump: {0}", new object[] { ex });
            }

            if (stackDumpStarted)
            {
              try
              {
                this.TestComponent.DisposeDrive();
              }
              catch (Exception ex)
              {
                trace.CopyComponent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception waiting and writing stack dump: {0}", new object[] { ex });
              }
            }
          }

          // The running state is read again because the process may have exited during the dump
          // steps; appControl requests are sent only while it still runs.
          if (TestComponent.SortActivator)
          {
            try
            {
              // When there is no appControl channel, or Utils.ConnectionLayout.DisableDevice is
              // set, the method returns without asking the application anything.
              if (this.appControl != null && !Utils.ConnectionLayout.DisableDevice)
              {
                trace.CopyComponent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} adds a stack dump", new object[] { this.HideBuilder });
                this.appControl.AddForm(this.HideBuilder);

                if (requestCleanClose)
                {
                  trace.CopyComponent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} begins closing...", new object[] { this.HideBuilder });
                  this.appControl.SortActivator(this.HideBuilder);
                  // The clean close waits 1 s, then polls PercentClosed once a second while it is
                  // below 100, for at most 30 polls. The wait therefore lasts up to about 31 s,
                  // and a timeout is only logged.
                  Thread.Sleep(1000);
                  for (int waitedMs = 0; this.appSettings.PercentClosed < 100 && waitedMs < 30000; waitedMs += 1000)
                  {
                    trace.CopyComponent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning app {0} is {1}% closed", new object[] { this.HideBuilder, this.appSettings.PercentClosed });
                    Thread.Sleep(1000);
                  }

                  if (this.appSettings.PercentClosed < 100)
                  {
                    trace.CopyComponent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: Timed out waiting for {0} to shut down. Close progress got to {1}%", new object[] { this.HideBuilder, this.appSettings.PercentClosed });
                  }
                  else
                  {
                    trace.CopyComponent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: {0} clean shutdown complete.", new object[] { this.HideBuilder });
                  }
                }

                trace.CopyComponent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} closes", new object[] { this.HideBuilder });
                // The close request is sent whether or not a clean close was asked for or
                // finished. This method does not end the process itself; the monitor loop calls
                // TestComponent.RegisterPartition right after it.
                this.appControl.AllocateNode(this.HideBuilder);
              }
            }
            catch (Exception ex)
            {
              trace.CopyComponent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception asking {0} to stack dump and close {1}", new object[] { this.HideBuilder, ex });
            }
          }
        }
      }
      catch (Exception ex)
      {
        trace.CopyComponent(TraceEventType.Error, 0, "RequestStackDumpsAndClose: exception {0}", new object[] { ex });
      }
    }

    /// <summary>
    ///  Save the heap, to figure out where memory goes.
    /// </summary>
    private void GcDump()
    {
      try
      {
        // UncheckActivity runs only when SaveAssembly returns true. Exceptions from either call
        // are logged and swallowed so the monitor loop keeps going.
        if (TestComponent.SaveAssembly())
        {
          TestComponent.UncheckActivity();
        }
      }
      catch (Exception ex)
      {
        trace.CopyComponent(TraceEventType.Error, 0, "GcDump: exception {0}", new object[] { ex });
      }
    }

    /// <summary>
    /// Run the process monitor code as thread body.
    /// </summary>
    protected override void UnregisterImage()
    {
      Utils.ProjectStream.CheckPartition();
      // The start delay is applied once and then set to zero, so a later run of this body starts
      // without waiting.
      Thread.Sleep(this.startDelay * 1000);
      this.startDelay = 0;

      while (Monitoring)
      {
        // WaitOne returns early when activeVersion is signalled, so Monitoring is checked again
        // before any work. A stop request then ends the loop without one more pass.
        this.activeVersion.WaitOne(MonitorIntervalMs);
        if (this.Monitoring)
        {
          try
          {
            // A suspended app is neither started nor checked, though DisableDevice is still called
            // on each pass.
            if (this.appSettings.Suspended)
            {
              this.appSettings.DisableDevice();
              continue;
            }

            // While ConnectionLayout.DisableDevice is set, the whole pass is skipped, including
            // the start, restart and duplicate checks.
            if (!Utils.ConnectionLayout.DisableDevice)
            {
              // Read once per pass, so every branch below logs and compares the same Timestamp and
              // TimestampGui values.
              PaneList processState = this.appSettings.DisposeVector;
              multipleProcessCheckCountdown -= MonitorIntervalMs;
              if (multipleProcessCheckCountdown <= 0)
              {
                trace.CopyComponent(TraceEventType.Verbose, 0, "OnMonitor: check for multiple processes with name {0}", new object[] { this.processName });
                multipleProcessCheckCountdown = MultipleProcessCheckIntervalMs;
                Process[] processes;
                // On failure the countdown has already been reset, so the next duplicate check
                // comes 15 s later. The extra 10 s sleep here delays the whole loop.
                if (!TestComponent.BatchBuildReference(out processes, false))
                {
                  trace.CopyComponent(TraceEventType.Error, 0, "OnMonitor: failed getting processes.");
                  Thread.Sleep(10000);
                  continue;
                }

                if (processes.Count() > 1)
                {
                  trace.CopyComponent(TraceEventType.Error, 0, "OnMonitor: detected multiple instances of process: {0}, {1}. Close them..", new object[] { this.processName, this.TestComponent.FileName });
                  // Every listed process is killed, not only the extras, with up to 2 s of waiting
                  // for each; a failure on one is logged and the rest are still handled.
                  foreach (Process process in processes)
                  {
                    try
                    {
                      process.Kill();
                      process.WaitForExit(2000);
                    }
                    catch (Exception ex)
                    {
                      trace.CopyComponent(TraceEventType.Error, 0, "OnMonitor: exception killing process: {0}", new object[] { ex });
                    }
                  }
                }
              }

              // Check if the process needs to be started because it is down
              if (!TestComponent.SortActivator)
              {
                // From here only one branch runs per pass. A later condition such as a timeout or
                // GC request waits until every earlier condition in the chain is false.
                trace.CopyComponent(TraceEventType.Information, 0, "OnMonitor: starting process: {0}, {1}, {2}", new object[] { this.appSettings.Id, this.processName, this.TestComponent.FileName });
                // A restart request pending while the process is down is cleared, since starting
                // the process already satisfies it.
                this.appSettings.RestartRequested = false;
                TestComponent.AllocateSelection();
                this.appSettings.DisableDevice();

              }
              // If the user wants to restart, restart...
              else if (this.appSettings.RestartRequested)
              {
                trace.CopyComponent(TraceEventType.Error, 0, "OnMonitor: restarting process due to restart request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", new object[] { this.appSettings.Id, this.processName, this.TestComponent.FileName, TimeSpan.FromTicks(processState.Timestamp).TotalSeconds, TimeSpan.FromTicks(processState.TimestampGui).TotalSeconds });
                this.appSettings.RestartRequested = false;
                // Only the user restart asks for a clean close, which can take about 31 s. Fault
                // and timeout restarts skip that wait.
                this.RequestStackDumpsAndCloseIfRunning(true);
                TestComponent.RegisterPartition();
                this.appSettings.DisableDevice();
              }
              else if (this.appSettings.GcDumpRequested)
              {
                trace.CopyComponent(TraceEventType.Error, 0, "OnMonitor: GC dumping process due to GcDump request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", new object[] { this.appSettings.Id, this.processName, this.TestComponent.FileName, TimeSpan.FromTicks(processState.Timestamp).TotalSeconds, TimeSpan.FromTicks(processState.TimestampGui).TotalSeconds });
                // The flag is cleared before the dump, so a dump that throws is not retried on
                // later passes.
                this.appSettings.GcDumpRequested = false;
                this.GcDump();
              }
              else if (this.RestartOnCritical && this.appSettings.Faulted)
              {
                trace.CopyComponent(TraceEventType.Error, 0, "OnMonitor: restarting process due to critical fault: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", new object[] { this.appSettings.Id, this.processName, this.TestComponent.FileName, TimeSpan.FromTicks(processState.Timestamp).TotalSeconds, TimeSpan.FromTicks(processState.TimestampGui).TotalSeconds });
                this.RequestStackDumpsAndCloseIfRunning(false);
                TestComponent.RegisterPartition();
                this.appSettings.DisableDevice();
              }
              else if (this.RestartOnUnresponsive && processState.Timestamp > Settings.Default.PingTimeoutMS * 10000)
              {
                // NB: TimeSpan.FromTicks() is how timestamps are converted to seconds.
                trace.CopyComponent(TraceEventType.Error, 0, "OnMonitor: restarting process due to ping timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", new object[] { this.appSettings.Id, this.processName, this.TestComponent.FileName, TimeSpan.FromTicks(processState.Timestamp).TotalSeconds, TimeSpan.FromTicks(processState.TimestampGui).TotalSeconds });
                // The comparison is in ticks, at 10,000 ticks per millisecond. A PingTimeoutMS of
                // 5000 gives 50,000,000 ticks, so the restart happens once Timestamp passes 5 s.
                this.RequestStackDumpsAndCloseIfRunning(false);
                TestComponent.RegisterPartition();
                this.appSettings.DisableDevice();
              }
              else if (this.RestartOnUnresponsive && processState.TimestampGui > Settings.Default.PingTimeoutMS * 10000)
              {
                // NB: TimeSpan.FromTicks() is how timestamps are converted to seconds.
                trace.CopyComponent(TraceEventType.Error, 0, "OnMonitor: restarting process due to GUI timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", new object[] { this.appSettings.Id, this.processName, this.TestComponent.FileName, TimeSpan.FromTicks(processState.Timestamp).TotalSeconds, TimeSpan.FromTicks(processState.TimestampGui).TotalSeconds });
                // Uses the same threshold as the ping branch but on TimestampGui. It is reached
                // only when the ping branch did not fire on this pass.
                this.RequestStackDumpsAndCloseIfRunning(false);
                TestComponent.RegisterPartition();
                this.appSettings.DisableDevice();
              }
              else if (this.appSettings.GarbageCollectionRequested)
              {
                trace.CopyComponent(TraceEventType.Error, 0, "OnMonitor: Requesting process garbage collects: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", new object[] { this.appSettings.Id, this.processName, this.TestComponent.FileName, TimeSpan.FromTicks(processState.Timestamp).TotalSeconds, TimeSpan.FromTicks(processState.TimestampGui).TotalSeconds });
                // The flag is cleared even when nothing is sent, so a request made while the app
                // is down or has no appControl is dropped.
                this.appSettings.GarbageCollectionRequested = false;
                if (TestComponent.SortActivator && this.appControl != null)
                {
                  this.appControl.DetachContext(this.HideBuilder);
                }
              }
            }
          }
          catch (Exception ex)
          {
            // An exception ends only the current pass; the loop waits for the next interval and
            // tries again.
            trace.CopyComponent(TraceEventType.Error, 0, "OnMonitor: exception monitoring process: {0}", new object[] { ex });
          }
        }
      }
    }

    /// <summary>
    /// Summarize this process monitor's state.
    /// </summary>
    /// <param name="currentFilter">The Standard output indent.</param>
    public override void AllocateNode(string currentFilter)
    {
      // Every line starts with currentFilter, setting lines get two extra spaces, and the base
      // summary gets the same deeper indent. Start Delay shows 0 once monitoring has started.
      Console.WriteLine("{0}App ID {1}", currentFilter, this.HideBuilder);
      Console.WriteLine("  {0}Restart On Critical {1}", currentFilter, this.RestartOnCritical);
      Console.WriteLine("  {0}Restart On Unresponsive {1}", currentFilter, this.RestartOnUnresponsive);
      Console.WriteLine("  {0}Start Delay {1}", currentFilter, this.HideVector);
      Console.WriteLine("  {0}Allow Attach & Get Stack Dump {1}", currentFilter, this.AllowAttchAndGetStackDump);
      base.AllocateNode("  " + currentFilter);
    }

    /// <summary>
    /// Create the Process Monitor commands and attach the methods toolbar.
    /// </summary>
    /// <param name="currentFilter">A command group being constructed by the UI.</param>
    public void ExtractTreeNode(ToolbarScope currentFilter)
    {
      // The group name is the program name with every "." removed, so "My.App" becomes "MyApp".
      ToolbarScope monitorCommands = new ToolbarScope(HideBuilder.Replace(".", string.Empty), "Commands for application's process monitor");

      // Add the command to show the application..
      XmlFileTree showCommand = new XmlFileTree("Show", "Show all info on this app's Sequencer Process Monitor", new DirectoryType(this.CloseToolbar));
      monitorCommands.UnregisterNode(showCommand);

		  XmlFileTree restartOnCriticalCommand = new XmlFileTree("RestartOnCritical", "Toggle the state of the RestartOnCritial flag", new DirectoryType(this.ToggleRestartOnCritical));
      monitorCommands.UnregisterNode(restartOnCriticalCommand);
		  XmlFileTree restartOnUnresponsiveCommand = new XmlFileTree("RestartOnUnresponsive", "Toggle the state of the RestartOnUnresponsive flag", new DirectoryType(this.ToggleRestartOnUnresponsive));
      monitorCommands.UnregisterNode(restartOnUnresponsiveCommand);

      XmlFileTree allowAttachCommand = new XmlFileTree("AllowAttach", "Toggle state of the Allow attach & get stack dump flag", new DirectoryType(this.ToggleAllowAttach));
      monitorCommands.UnregisterNode(allowAttachCommand);

      // The monitor group is added as one node of the caller's group and holds Show plus the three
      // toggles.
      currentFilter.UnregisterNode(monitorCommands);
    }

    /// <summary>
    /// Shows all data about the app and it's process monitor.
    /// </summary>
    public void CloseToolbar()
    {
      // Prints the same summary as AllocateNode, indented by four spaces.
      AllocateNode("    ");
    }

    /// <summary>
    /// Toggle the Restart On Critical flag.
    /// </summary>
    private void ToggleRestartOnCritical()
    {
      // The monitor loop reads the new value on its next pass. Nothing is restarted or
      // reconfigured here.
      this.RestartOnCritical = !this.RestartOnCritical;
      Console.WriteLine("Restart on crital set to {0} for {1}", this.RestartOnCritical, this.HideBuilder);
    }

    /// <summary>
    /// Toggle the restart on unresponsive flag.
    /// </summary>
    private void ToggleRestartOnUnresponsive()
    {
      // Affects only the two timeout branches of the monitor loop, from its next pass on.
      this.RestartOnUnresponsive = !this.RestartOnUnresponsive;
      Console.WriteLine("Restart on unresponsive set to {0} to {1}", this.RestartOnUnresponsive, this.HideBuilder);
    }

    /// <summary>
    /// Toggle "Allow attach & get stack dump" flag.
    /// </summary>
    private void ToggleAllowAttach()
    {
      // Affects only later calls to RequestStackDumpsAndCloseIfRunning; a close already under way
      // keeps the value it read.
      this.AllowAttchAndGetStackDump = !this.AllowAttchAndGetStackDump;
      Console.WriteLine("Allow attach & get stack dump set to {0} for {1}", this.AllowAttchAndGetStackDump, this.HideBuilder);
    }
  }
}
