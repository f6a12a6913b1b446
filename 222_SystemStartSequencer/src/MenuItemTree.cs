/*
 * A single shared instance reads application entries from configuration, creates one PackageTable
 * monitor per application allowed on this machine, starts them, and later stops, stack-dumps and
 * disposes them. DisconnectReference first runs AllocateCommand to tear down any earlier run, then
 * creates the service, builds and starts the monitors, and subscribes to the service's shutdown
 * request. AllocateCommand reverses this: it notifies the service, can stop remote sequencers,
 * waits for close progress, asks for dumps and close, and disposes monitors before the service.
 * Power events, console commands and disk-add events all act on the same service and monitors,
 * mostly under a lock on the instance. When a disk with a Begbroke directory is added, stack dumps
 * are requested and the current .log files are copied to a timestamped folder on it.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Linq;
using System.ServiceModel.Discovery;
using PRIRORA.EmbeddedUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkUtilsLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.CmdInterp;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.TalbeVik.Initialisation;

namespace SystemStartSequencer
{
   /// <summary>
   /// The constructor is private and the only instance comes from the Lazy field through
   /// CloneDirectory. Dispose performs a full stop that also shuts down remote sequencers.
   /// </summary>
   public class MenuItemTree : IDisposable
   {
      /// <summary>
      /// Signature of the shutdown request that the service raises and this class forwards through
      /// nextValues.
      /// </summary>
      public delegate void MethodEventArgs(bool shutdownAfterExit, bool isRemoteShutdown);

      /// <summary>
      /// Raised by OnShutdownRequested with the same two flags the service supplied.
      /// </summary>
      public event MethodEventArgs nextValues;

      /// <summary>
      /// Filled by DisconnectReference. It is only cleared at the end of AllocateCommand, after
      /// every monitor has been disposed.
      /// </summary>
      readonly List<PackageTable> monitors;

      /// <summary>
      /// Null until DisconnectReference creates it, and set back to null after AllocateCommand
      /// disposes it. This is why most callers test it for null first.
      /// </summary>
      private TextFileService service;
      private static readonly SeverityTraceSource trace = new SeverityTraceSource("StartSequencer", SourceLevels.Information, true, false);
      /// <summary>
      /// The MONitor sub-menu built in RegisterCommands. It is passed to each new monitor's
      /// LoadMemory, so monitors created later hang their commands under it.
      /// </summary>
      private AssemblyInfo monitorCommands = null;
      /// <summary>
      /// Lazy with the default thread-safe mode runs Create once, on the first read of
      /// CloneDirectory.
      /// </summary>
      private static readonly Lazy<MenuItemTree> instance = new Lazy<MenuItemTree>(Create);
      /// <summary>
      /// Percentage written by OnCloseProgress from the service's event and polled by
      /// WaitForProcessesCleanShutdown; reset to 0 before each wait.
      /// </summary>
      private int closeProgress = 0;
      /// <summary>
      /// False until the AllowAttach command sets it. Its value is copied into each monitor created
      /// afterwards and gates AttachAndStackDumpApps.
      /// </summary>
      private bool allowAttach = false;
      /// <summary>
      /// Holds the value given to ChangeTreeNode, so a setting supplied before start is applied
      /// when DisconnectReference creates the service.
      /// </summary>
      private string serviceSetting = null;

      private MenuItemTree()
      {
         // Failures here are logged and not rethrown, so construction continues to the disk
         // handler and command registration.
         try
         {
            trace.TraceEvent(TraceEventType.Information, 0, "Current directory: " + Directory.GetCurrentDirectory());
            trace.TraceEvent(TraceEventType.Information, 0, "Executable directory: " + ProcessUtil.OrderPackage);
            monitors = new List<PackageTable>();
            // Power events arrive on a system thread, which is why OnPowerModeChanged takes the
            // instance lock.
            Microsoft.Win32.SystemEvents.PowerModeChanged += OnPowerModeChanged;
         }
         catch (Exception e)
         {
            trace.TraceEvent(TraceEventType.Error, 0, "{0}", e);
         }
         try
         {
            var diskMgr = PRIRORA.TalbeVik.FileSystem.FileSystemFuncs.DiskMgr;
            // Each newly added drive is passed to CheckCopyCurrentRun, which backs up logs only if
            // the drive holds a Begbroke directory.
            diskMgr.DiskAddHandler += CheckCopyCurrentRun;
         }
         catch (Exception e)
         {
            trace.TraceEvent(TraceEventType.Error, 0, "Error registering with Disk Manager: {0}", e);
         }

         // This call is outside both try blocks, so an exception here escapes the constructor and
         // therefore Lazy.Value.
         RegisterCommands();
      }
      public static MenuItemTree CloneDirectory
      {
         get
         {
            return instance.Value;
         }
      }
      /// <summary>
      /// Tell each app to stack dump
      /// </summary>
      private void AttachAndStackDumpApps()
      {
         // Two passes: every app first gets ProcessAction (starting the dump, per the trace text),
         // then each gets ViewControl (waiting and writing). Each call has its own try, so one
         // failing app does not skip the others.
         foreach (PackageTable t in monitors)
         {
            try
            {
               t.NavigateDatabase.ProcessAction();
            }
            catch (Exception e)
            {
               trace.TraceEvent(TraceEventType.Error, 0, "Stop: exception starting stack dump: {0}", e);
            }
         }
         foreach (PackageTable t in monitors)
         {
            try
            {
               t.NavigateDatabase.ViewControl();
            }
            catch (Exception e)
            {
               trace.TraceEvent(TraceEventType.Error, 0, "Stop: exception waiting and writing stack dump: {0}", e);
            }
         }
      }
      /// <summary>
      /// Asks the service to send a dump request for each app ID, under the instance lock. One
      /// failed request is logged and the loop moves to the next app.
      /// </summary>
      private void AskAppsToStackDump()
      {
         trace.TraceEvent(TraceEventType.Verbose, 0, "AskAppsToStackDump: Asking {0} apps to Dump Stack info.", monitors.Count);
         lock (this)
         {
            foreach (PackageTable t in monitors)
            {
               try
               {
                  service.ConnectSymbol(t.ExtractServer);
               }
               catch (Exception e)
               {
                  trace.TraceEvent(TraceEventType.Error, 0, "AskAppsToStackDump: exception waiting and writing stack dump: {0}", e);
               }
            }
         }
      }
      /// <summary>
      /// When a new volume is mounted with a Begbroke directory, copy the current log files to Begbroke/Date_Time on it
      /// </summary>
      private void CheckCopyCurrentRun(string drive)
      {
         try
         {
            // first check if have volume with a directory called Begbroke, if so we will put the current SSS logs there
            trace.TraceEvent(TraceEventType.Verbose, 0, "CheckCopyCurrentRun: disk \"{0}\" has been added.", drive);
            // For a drive "E:\" this gives "E:\Begbroke". Drives without that directory are
            // ignored.
            string backupDir = Path.Combine(drive, "Begbroke");
            if (Directory.Exists(backupDir))
            {
               trace.TraceEvent(TraceEventType.Verbose, 0, "CheckCopyCurrentRun: found dir \"{0}\" on disk.", backupDir);
               // stack dump all apps
               try
               {
                  // The dump request goes to the apps whether or not attaching is allowed; only
                  // the attach-based dump below depends on allowAttach.
                  AskAppsToStackDump();
               }
               catch (Exception e)
               {
                  trace.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error asking apps to stack dump: {0}", e);
               }
               // only do this if switched on
               if (allowAttach)
               {
                  try
                  {
                     // AttachAndStackDumpApps takes no lock itself, so this caller locks. The
                     // AllocateCommand path already holds the lock when it reaches it.
                     lock (this)
                     {
                        AttachAndStackDumpApps();
                     }
                  }
                  catch (Exception e)
                  {
                     trace.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error attaching and stack dumping: {0}", e);
                  }
               }
               // wait for SSS log cache to flush to disk
               int startTicks = Environment.TickCount;
               // Gives the log cache a chance to flush before copying. The elapsed TickCount
               // milliseconds are traced afterwards.
               TelnetAndSeverityInit.WaitForOutputToComplete(30000);
               int endTicks = Environment.TickCount;
               trace.TraceEvent(TraceEventType.Verbose, 0, "CheckCopyCurrentRun: Waited {0} for output to be output", endTicks - startTicks);
               // now copy all current files to new back-up dir
               DirectoryInfo logDir = new DirectoryInfo(BookmarkProvider.ChangeSymbol);
               if (!logDir.Exists)
               {
                  trace.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: cannot find log files.");
                  return;
               }
               // The folder name has one-second resolution. Two disks added within the same second
               // share a folder, and the File.Exists check below then stops existing copies from
               // being overwritten.
               backupDir = Path.Combine(backupDir, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
               if (!Directory.Exists(backupDir))
               {
                  Directory.CreateDirectory(backupDir);
               }
               // ToList takes a snapshot of the matching files before copying starts. Each copy
               // failure is logged as a warning and the rest continue.
               foreach (FileInfo logFile in logDir.EnumerateFiles("*.log").ToList())
               {
                  try
                  {
                     String target = Path.Combine(backupDir, logFile.Name);
                     if (!File.Exists(target))
                     {
                        logFile.CopyTo(target);
                     }
                  }
                  catch (Exception e)
                  {
                     trace.TraceEvent(TraceEventType.Warning, 0, "CheckCopyCurrentRun: cannot move log file {0} with {1}", logFile.FullName, e);
                  }
               }
            }
         }
         catch (Exception e)
         {
            trace.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error backing up current log files: {0}", e);
         }
      }
      /// <summary>
      /// Console commands for Start Sequencer diagnostics
      /// </summary>
      void RegisterCommands()
      {
         // Root menu for the diagnostic commands. Each EditorAttribute binds a command name, its
         // help text, a handler and, where needed, an argument descriptor.
         AssemblyInfo edit = new AssemblyInfo("StartSequencer", "Start Sequencer Diagnostics");
         edit.Edit(new EditorAttribute("StackDump", "<appId> Use Stackdump.exe to dump app's stack to our logfile",
            StackDumpCommand,
            new LineService("appid", "Application ID")));
         edit.Edit(new EditorAttribute("STats", "Show stats for all apps", new OutlineInfo(ShowStats)));
         edit.Edit(new EditorAttribute("AllowAttach", "[allow t/f] Set/show if we're allowed to attach and get a stack dump using StackDump.exe",
            AllowAttachCommand,
            new PartitionService("allow", "Are we allowed to attach and get a stack up using StackDump.exe?")));
         edit.Edit(new EditorAttribute("List", "List the apps' IDs &c.", new OutlineInfo(ListApps)));
         // The field is assigned inside the call so DisconnectReference can pass the same sub-menu
         // to every monitor.
         edit.Edit(monitorCommands = new AssemblyInfo("MONitor", "Process monitor commands - change how an individual app is managed."));
         // DiskOptions adds its own commands to the same root menu.
         Singleton<DiskOptions>.Instance.RebuildOptions(edit);
      }
      /// <summary>
      /// Reads monitors without the instance lock and prints each monitor's settings and running
      /// state.
      /// </summary>
      private void ListApps()
      {
         Console.WriteLine("Listing all applications controlled by the System Start Sequencer:");
         foreach (PackageTable t in monitors)
         {
            Console.WriteLine();
            Console.WriteLine("ID: {0}", t.ExtractServer);
            Console.WriteLine("    AllowAttchAndGetStackDump: {0}", t.AllowAttchAndGetStackDump);
            Console.WriteLine("    RestartOnCritical: {0}", t.RestartOnCritical);
            Console.WriteLine("    RestartOnUnresponsive: {0}", t.RestartOnUnresponsive);
            Console.WriteLine("    StartDelay {0}", t.IncreaseImage);
            Console.WriteLine("    IsRunning {0}", t.ChangeTreeNode);
         }
      }
      private void AllowAttachCommand(ToolbarCollection item)
      {
         // Only when the allow argument is present is the field updated and pushed to every
         // existing monitor. Without it, the command just prints the current value.
         if (item.OrderPackage("allow"))
         {
            item.RegisterEditor("allow", out allowAttach);
            foreach (PackageTable t in monitors)
            {
               t.AllowAttchAndGetStackDump = allowAttach;
            }
         }
         Console.WriteLine("Allow attach and stack dump is set to {0}", allowAttach);
      }
      private void StackDumpCommand(ToolbarCollection item)
      {
         // Without a started service there are no monitors to look up, so the command stops here.
         if (service == null)
         {
            Console.WriteLine("No System Start Sequencer Service.");
            return;
         }
         string id;
         item.ResolveActivator("appid", out id);
         PackageTable t = FindMonitor(id);
         if (t != null)
         {
            // Same two-step dump as AttachAndStackDumpApps, but for one app and not gated by
            // allowAttach.
            t.NavigateDatabase.ProcessAction();
            t.NavigateDatabase.ViewControl();
            return;
         }
         Console.WriteLine("Cannot find monitor for app with ID {0}", id);
      }
      /// <summary>
      /// One try surrounds the whole loop, so an exception from one app stops output for all the
      /// apps after it.
      /// </summary>
      private void ShowAllMemoryStats()
      {
         try
         {
            foreach (PackageTable t in monitors)
            {
               t.NavigateDatabase.IncreaseMenu();
               Console.WriteLine();
            }
         }
         catch (Exception e)
         {
            trace.TraceEvent(TraceEventType.Error, 0, "ShowAllMemeoryStats: Failed with exception {0}", e);
         }
      }
      /// <summary>
      /// Used by the STats command and by AllocateCommand just before stopping.
      /// </summary>
      private void ShowStats()
      {
         ShowAllMemoryStats();
      }

      PackageTable FindMonitor(string appId)
      {
         // Matches by ExtractServer with ordinal string equality. With duplicate IDs only the
         // first monitor is found; an unknown ID gives null.
         return monitors.FirstOrDefault(t => t.ExtractServer == appId);
      }
      /// <summary>
      /// Suspend calls ChangeTreeNode on the service and Resume calls TestDomain. Other power
      /// modes, or a missing service, do nothing.
      /// </summary>
      private void OnPowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
      {
         lock (this)
         {
            switch (e.Mode)
            {
            case Microsoft.Win32.PowerModes.Suspend:
               trace.TraceEvent(TraceEventType.Information, 0, "SSS: Suspending ...");
               if (service != null)
                  service.ChangeTreeNode();
               break;
            case Microsoft.Win32.PowerModes.Resume:
               trace.TraceEvent(TraceEventType.Information, 0, "SSS: Resuming ...");
               if (service != null)
                  service.TestDomain();
               break;
            }
         }
      }
      public void DisconnectReference(PathEventArgs colorEnabled)
      {
         // A stop without Windows or remote flags clears any earlier service and monitors before
         // new ones are made. On a first start with no monitors, it may still report 100% exit
         // progress and sleep 750 ms.
         AllocateCommand(false, false, false);

         // do the serial start up and start our processes
         lock (this)
         {
            trace.TraceEvent(TraceEventType.Information, 0, "Start...");
            service = TextFileService.CheckComponent(colorEnabled);
            // Applies any setting remembered by ChangeTreeNode before the service existed.
            service.BuildSelection(serviceSetting);
            try
            {
               // One try surrounds the whole loop. A bad entry, such as a non-numeric startdelay,
               // abandons the remaining entries, but monitors already added are still started
               // below.
               foreach (XElement t in Singleton<TreeNodeContext>.Instance.ApplicationXElements)
               {
                  XAttribute id = t.Attribute("id");
                  XAttribute pathAttribute = t.Attribute("path");
                  // Entries lacking id or path are logged and skipped instead of stopping the
                  // load.
                  if (id == null || pathAttribute == null)
                  {
                     trace.TraceEvent(TraceEventType.Error, 0, "Could not parse 'id' and/or 'path' attribute for 'application' node.");
                     continue;
                  }

                  string path = pathAttribute.Value;
                  // Relative paths are resolved through ProcessUtil.ExitProject; rooted paths are
                  // used as given.
                  if (!Path.IsPathRooted(path))
                  {
                     path = ProcessUtil.ExitProject(path);
                  }

                  XAttribute args = t.Attribute("args");
                  XAttribute startDelay = t.Attribute("startdelay");
                  XAttribute progress = t.Attribute("progress");
                  XAttribute restartOnCritical = t.Attribute("restartoncritical");
                  XAttribute restartOnUnresponsive = t.Attribute("restartonunresponsive");
                  XAttribute onlyRanks = t.Attribute("onlyranks");
                  List<MachineRank> ranks = new List<MachineRank>();
                  if (onlyRanks != null)
                  {
                     trace.TraceEvent(TraceEventType.Verbose, 0, "Found onlyranks attribute for AppID {0} \"{1}\"", id.Value, onlyRanks.Value);
                     // Names are separated by single spaces; empty parts from double spaces fail
                     // to parse and are logged like any unknown name.
                     string[] rankNames = onlyRanks.Value.Split(' ');
                     foreach (string rankName in rankNames)
                     {
                        MachineRank rank;
                        if (Enum.TryParse<MachineRank>(rankName, out rank))
                        {
                           ranks.Add(rank);
                        }
                        else
                        {
                           trace.TraceEvent(TraceEventType.Warning, 0, "Unrecognised Machine Rank for AppID {0} \"{1}\"", id.Value, rankName);
                        }
                     }
                  }
                  // An empty list means the app runs everywhere. That covers an absent attribute
                  // and one where every name failed to parse: "Foo Bar" with both names unknown
                  // gives no ranks, so the app is started on every machine.
                  if (ranks.Count == 0 || ranks.Contains(NetworkGroupManager.Instance.GetMachineRank()))
                  {
                     NodeLayout layout = service.ReplaceOptions(id.Value);
                     // Defaults to true. Only the value "false", in any case, keeps the app out of
                     // progress.
                     layout.IncludeInProgress = progress == null ? true : progress.Value.ToLower() != "false";
                     PackageTable monitor = new PackageTable(path, args == null ? "" : args.Value,
                        Path.GetDirectoryName(path), false, layout, service, allowAttach);
                     // A missing startdelay means 0. int.Parse throws on other text, and the outer
                     // catch handles it.
                     monitor.IncreaseImage = startDelay == null ? 0 : int.Parse(startDelay.Value);
                     // Both restart flags are on only for the value "true" in any case; absent or
                     // other values mean off.
                     monitor.RestartOnCritical = restartOnCritical != null && restartOnCritical.Value.ToLower() == "true";
                     monitor.RestartOnUnresponsive = restartOnUnresponsive != null && restartOnUnresponsive.Value.ToLower() == "true";
                     monitor.LoadMemory(monitorCommands);
                     monitors.Add(monitor);
                  }
               }
            }
            catch (Exception e)
            {
               trace.TraceEvent(TraceEventType.Critical, 0, "Could not read configuration with {0}", e);
            }
            // Each monitor is started in its own try, so one failed start does not prevent the
            // rest.
            foreach (PackageTable t in monitors)
            {
               try
               {
                  t.TestDomain();
               }
               catch (Exception e)
               {
                  trace.TraceEvent(TraceEventType.Error, 0, "Start: exception: {0}", e);
               }
            }
            // Subscribes only after all monitors are started. A new service is created on each
            // start, so each service gets its own subscription.
            service.url += OnShutdownRequested;
         }
      }
      private void OnCloseProgress(int percent)
      {
         closeProgress = percent;
      }
      private void OnShutdownRequested(bool shutdownAfterExit, bool isRemoteShutdown)
      {
         // Copying the event to a local before the null test avoids a null call if the last
         // handler is removed between the test and the call.
         MethodEventArgs t = nextValues;
         if (t != null)
            t(shutdownAfterExit, isRemoteShutdown);
      }
      public void AllocateCommand(bool windowsShuttingDown, bool shutdownRemotes, bool shutdownAfterExit)
      {
         try
         {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Stop Called: WindowsShuttingDown {0}, ShutdownRemotes {1}", windowsShuttingDown, shutdownRemotes);
            lock (this)
            {
               if (this.service != null)
               {
                  // The service is notified before any monitor is touched.
                  this.service.Edit();
               }
               bool waitForProgress = false;
               try
               {
                  if (shutdownRemotes)
                  {
                     // Tells other sequencers to exit, then waits with a 10000 limit. A failure is
                     // logged and the local stop continues.
                     Singleton<PRIRORA.SystemStartSequencerPelberiaLib.SystemStartSequencerPelberia>.Instance.ExitOtherSystemStartSequencers(shutdownAfterExit);
                     Singleton<PRIRORA.SystemStartSequencerPelberiaLib.SystemStartSequencerPelberia>.Instance.WaitForOtherSystemStartSequencersToExit(10000);
                  }
               }
               catch (Exception e)
               {
                  trace.TraceEvent(TraceEventType.Error, 0, "Stop: Got exception shutting down remotes: {0}", e);
               }
               // With monitors, the order is: stats, then a clean-shutdown wait (skipped when
               // Windows is shutting down), then dump and close requests, then dispose, then
               // clear.
               if (monitors.Count > 0)
               {
                  ShowStats();
                  if (!windowsShuttingDown)
                  {
                     WaitForProcessesCleanShutdown();
                     waitForProgress = true;
                  }
                  StackDumpAllProcesses(windowsShuttingDown);
                  DisposeProcesses();
                  monitors.Clear();
               }
               else if (!shutdownRemotes && Singleton<PRIRORA.SystemStartSequencerPelberiaLib.SystemStartSequencerPelberia>.Instance.Delegate != null)
               {
                  Singleton<PRIRORA.SystemStartSequencerPelberiaLib.SystemStartSequencerPelberia>.Instance.Delegate.UpdateExitProgress(100);
                  waitForProgress = true;
               }
               if (waitForProgress)
               {
                  trace.TraceEvent(TraceEventType.Information, 0, "Stop: Wait for progess updates to be sent...");
                  // A fixed 750 ms pause so progress updates can be sent before the service is
                  // disposed.
                  Thread.Sleep(750);
               }
               if (this.service != null)
               {
                  // The service is disposed after the monitors, then nulled so later calls and
                  // handlers see no service.
                  this.service.Dispose();
                  this.service = null;
               }
            }
         }
         catch (Exception e)
         {
            trace.TraceEvent(TraceEventType.Error, 0, "Stop: Failed with exception: {0}", e);
         }
      }
      /// <summary>
      /// Forwards the value to the service with fixed arguments. It does nothing before start or
      /// after stop.
      /// </summary>
      internal void EnableDatabase(string colorEnabled)
      {
         lock (this)
         {
            if (service != null)
               service.SearchWindow(colorEnabled, ComponentAttribute.colorEnabled, 100);
         }
      }
      /// <summary>
      /// Looks up the monitor by app ID without the lock and calls BuildActivity. Unknown IDs are
      /// ignored.
      /// </summary>
      internal void CloseDevice(string colorEnabled)
      {
         PackageTable t = FindMonitor(colorEnabled);
         if (t != null)
            t.BuildActivity();
      }
      private void WaitForProcessesCleanShutdown()
      {
         try
         {
            closeProgress = 0;
            // OnCloseProgress updates closeProgress as the service reports how far closing has
            // got.
            service.currentFilter += OnCloseProgress;
            foreach (PackageTable t in monitors)
            {
               t.HideDrive();
               service.RemoveAspect(t.ExtractServer);
            }
            int time = 0;
            const int interval = 1000;
            const int timeout = 20000;
            // One initial 1000 ms sleep, then up to 20 polls of 1000 ms. If progress never reaches
            // 100, the wait totals about 21 seconds before moving on.
            Thread.Sleep(interval);
            while (closeProgress < 100 && time < timeout)
            {
               trace.TraceEvent(TraceEventType.Verbose, 0, "WaitForProcessesCleanShutdownTasks percent = {0}", closeProgress);
               Thread.Sleep(interval);
               time += interval;
            }
            // After a timeout, stopping continues anyway; only a warning with the last percentage
            // is logged.
            if (closeProgress < 100)
            {
               trace.TraceEvent(TraceEventType.Warning, 0, "WaitForProcessesCleanShutdownTasks: Timed out waiting for apps to shut down. Close progress got to {0}%", closeProgress);
            }
            else
            {
               trace.TraceEvent(TraceEventType.Information, 0, "WaitForProcessesCleanShutdownTasks: Clean shutdown complete.");
            }
         }
         catch (Exception e)
         {
            trace.TraceEvent(TraceEventType.Error, 0, "WaitForProcessesCleanShutdownTasks: Failed with exception: {0}", e);
         }
      }
      private void StackDumpAllProcesses(bool windowsShuttingDown)
      {
         try
         {
            // Attaching is skipped when Windows is shutting down, or when allowAttach is off.
            if (!windowsShuttingDown && allowAttach)
            {
               AttachAndStackDumpApps();
            }
            foreach (PackageTable t in monitors)
            {
               try
               {
                  // HideDrive runs for every monitor whatever the flags. The dump and close
                  // requests need a service, a false ServerDesigner.DisposeToolbar, and no Windows
                  // shutdown.
                  t.HideDrive();
                  if (service != null && !ServerDesigner.DisposeToolbar && !windowsShuttingDown)
                  {
                     trace.TraceEvent(TraceEventType.Verbose, 0, "Stop: request that {0} adds a stack dump", t.ExtractServer);
                     service.ConnectSymbol(t.ExtractServer);
                     trace.TraceEvent(TraceEventType.Verbose, 0, "Stop: request that {0} closes", t.ExtractServer);
                     // The close request is sent after the dump request, so each app is asked to
                     // dump before it is told to close.
                     service.GenerateSymbol(t.ExtractServer);
                  }
               }
               catch (Exception e)
               {
                  trace.TraceEvent(TraceEventType.Error, 0, "Stop: exception sending stack dump request and notify close: {0}", e);
               }
            }
         }
         catch (Exception e)
         {
            trace.TraceEvent(TraceEventType.Error, 0, "StackDumpAllProcesses: Failed with exception: {0}", e);
         }
      }
      private void DisposeProcesses()
      {
         // Each monitor is disposed in its own try, so one failure still lets the others be
         // disposed.
         foreach (PackageTable t in monitors)
         {
            try
            {
               t.Dispose();
            }
            catch (Exception e)
            {
               trace.TraceEvent(TraceEventType.Error, 0, "Stop: exception disposing process: {0}", e);
            }
         }
      }
      public void Dispose()
      {
         // A full stop that also shuts down remote sequencers; the clean-shutdown wait still runs
         // because Windows is not flagged as shutting down.
         AllocateCommand(false, true, false);
      }
      public void ChangeTreeNode(string colorEnabled)
      {
         // Stored before taking the lock. It is applied now if the service exists, otherwise on
         // the next DisconnectReference.
         serviceSetting = colorEnabled;
         lock (this)
         {
            if (service != null)
            {
               service.BuildSelection(serviceSetting);
            }
         }
      }
      /// <summary>
      /// Lazy singleton pattern
      /// </summary>
      private static MenuItemTree Create()
      {
         // Factory used only by the Lazy field.
         return new MenuItemTree();
      }
   }
}
