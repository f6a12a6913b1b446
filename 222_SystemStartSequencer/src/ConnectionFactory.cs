/*
 * Supervises one external process from a polling loop and exposes its settings as console
 * commands. The constructor appends " -ssss" to the command line and keeps the shared process
 * item, whose request flags, fault and suspension state and health timestamps the loop reads on
 * each pass. UncheckQueue calls ResolveVector to begin monitoring, and AllocatePane is the loop
 * that runs while Monitoring is true. On each pass it checks for and kills duplicate instances,
 * then takes at most one action: starting, restarting, dumping or asking for garbage collection.
 * ListEditor ends monitoring and closes the process through RequestStackDumpsAndCloseIfRunning,
 * which also serves the loop's restart branches.
 */
namespace SystemStartSequencer
{
	using System.Diagnostics;
	using System;
	using System.Threading;
	using PRIRORA.UtilsLib.Platform;
	using PRIRORA.UtilsLib;
	using PRIRORA.SystemStartSequencerService;
	using PRIRORA.SystemStartSequencerLib.Properties;
	using PRIRORA.CmdInterp;
    using System.IO;

    public class ConnectionFactory: RegistryConverter
    {
        private static readonly PRIRORA.Severity.SeverityTraceSource log = new PRIRORA.Severity.SeverityTraceSource("SequencerProcessMonitor", SourceLevels.Information);

        /// <summary>Interval of the monitor loop in milliseconds.</summary>
        private const int MonitorIntervalMs = 3000;

        /// <summary>Interval between checks for multiple instances in milliseconds.</summary>
        private const int CheckInstancesIntervalMs = 15000;

        /// <summary>How long to wait for a clean shutdown in milliseconds.</summary>
        private const int CloseTimeoutMs = 30000;

        /// <summary>How long to wait for a killed process to exit in milliseconds.</summary>
        private const int KillWaitMs = 2000;

        /// <summary>
        ///     Constructs a new ProcessMonitor.
        /// </summary>
        /// <param name="file">Path to Executable.</param>
        /// <param name="options">Command line options.</param>
        /// <param name="id">ID of the application.</param>
        /// <param name="bitness">Bitness of the application.</param>
        /// <param name="processItem">Item holding the state of the process.</param>
        /// <param name="processStatusEvents">NET pipe service for passing events back for UI to handle.</param>
        /// <param name="allowAttachAndGetStackDump">Allow processes to be closed by attach and get stack dump feature.</param>
        public ConnectionFactory(string file, string options, string id, bool bitness, ControlService processItem, WindowService processStatusEvents, bool allowAttachAndGetStackDump)
            :
                base(file, options + " -ssss", id, bitness, processItem)
        {
            // The base receives options with " -ssss" appended, so empty options give " -ssss"; by
            // C# string concatenation a null options string gives the same result.
            this.processItem = processItem;
            // Only the file name part of the path is kept, for example a path ending in \app.exe
            // gives app.exe; it only appears in the duplicate-instance log messages.
            processName = Path.GetFileName(file);
            this.processStatusEvents = processStatusEvents;
            AllowAttchAndGetStackDump = allowAttachAndGetStackDump;
        }

        /// <summary>
        /// Read on every monitor pass; when true, a Faulted item is closed without a clean-shutdown
        /// attempt and then restarted.
        /// </summary>
        public bool RestartOnCritical
        {
            get { return restartOnCritical; }
            set { restartOnCritical = value; }
        }

        /// <summary>
        /// Read on every monitor pass; when true, either health timestamp passing
        /// Settings.Default.PingTimeoutMS triggers a restart.
        /// </summary>
        public bool RestartOnUnresponsive
        {
            get { return restartOnUnresponsive; }
            set { restartOnUnresponsive = value; }
        }

        /// <summary>
        /// Defaults to true; in this class the value is only stored and printed by
        /// DisconnectFunction.
        /// </summary>
        public bool AutoStart
        {
            get { return autoStart; }
            set { autoStart = value; }
        }

        /// <summary>
        /// Backs startDelay, counted in seconds. AllocatePane sleeps for it once and then sets it
        /// to zero, so after the loop starts this property reads 0.
        /// </summary>
        public int DisposeGroup
        {
            get { return startDelay; }
            set { startDelay = value; }
        }

        /// <summary>
        /// Used as the key in every message sent to processStatusEvents, in log text and, with dots
        /// removed, as the command sub-level name.
        /// </summary>
        public string HideBitmap
        {
            get
            {
                // Always use process item ID.
                return processItem.Id;
            }
        }

        /// <summary>Allow the process to be closed by the attach and get stack dump feature.</summary>
        public bool AllowAttchAndGetStackDump
        {
            get { return allowAttachAndGetStackDump; }
            set { allowAttachAndGetStackDump = value; }
        }

        /// <summary>Set user preference values</summary>
        public void ReplaceTeltanex(string category, CommandLineArgAction commandLineArgAction)
        {
            // Only the two listed actions reach SelectContext. Any other value is logged and
            // ignored, so a new CommandLineArgAction member needs its own case here.
            switch (commandLineArgAction)
            {
                case CommandLineArgAction.TreatAppsAsSequencedProcesses:
                    SelectContext.AllocateOutline(category);
                    break;

                case CommandLineArgAction.TreatAppsAsServices:
                    SelectContext.DeleteDatabase(category);
                    break;

                default:
                    log.TraceEvent(TraceEventType.Error, 0, "ModifyAppCommandLineArg: the CommandLineArgAction action commandLineArgAction doesn't have a corresponding case in this switch statement.");
                    break;
            }
        }

		/// <summary>Initializes the new ProcessMonitor and starts the background thread.</summary>
		public override void ResolveVector()
		{
			// ClearResource runs before the base call only when ExitActivity already reads true.
			if (ExitActivity)
			{
				ClearResource();
			}
			base.ResolveVector();
		}

        /// <summary>Starts the background thread.</summary>
        public void UncheckQueue()
        {
            // A second start while Monitoring is true is logged and ignored, and IncludeInProgress
            // is left as it is.
            if (Monitoring)
            {
                log.TraceEvent(TraceEventType.Error, 0, "Start: Asked to start but this process monitor is already running.");
                return;
            }

            ResolveVector();
          
            // Set only after ResolveVector returns, so if ResolveVector throws, the item stays out
            // of progress calculations.
            processItem.IncludeInProgress = true;
        }

        /// <summary>Stops the background thread and trigger process shutdown.</summary>
        public void ListEditor()
        {
            // Not being monitored is only logged. The shutdown steps below still run in either
            // case.
            if (!Monitoring)
            {
               log.TraceEvent(TraceEventType.Error, 0, "Stop: Asked to stop but this process is not being monitored.");
            }

            // Stop monitoring regardless.
            ProcessProject();

            // Shut down if process was running.
            RequestStackDumpsAndCloseIfRunning(true);
            // Runs only after the close sequence, which on the clean path can block for about 31
            // seconds.
            ClearResource();

            // Reverses the flag set by UncheckQueue, taking the item out of progress calculations.
            processItem.IncludeInProgress = false;
        }

        /// <summary>Shuts down process if running.</summary>
        private void RequestStackDumpsAndCloseIfRunning(bool attempToCleanlyShutDown = false)
        {
            // Every failure in this method is logged and swallowed, so callers such as ListEditor
            // and the monitor loop always go on to their next step.
            try
            {
                if (ExitActivity)
                {
                   log.TraceEvent(TraceEventType.Information, 0,
                                                "RequestStackDumpsAndCloseIfRunning: try to get stack dump for \"{0}\"", HideBitmap);

                    // Each step has its own try, so a failure in one still lets the later dump and
                    // close requests go ahead.
                    try
                    {
                        // Get memory usage for UI in the log file.
                        SelectContext.SearchNode();
                    }
                    catch (Exception ex)
                    {
                       log.TraceEvent(TraceEventType.Error, 0,
                                                    "RequestStackDumpsAndCloseIfRunning: exception showing memory stats: {0}",
                                                    ex);
                    }

                    if (AllowAttchAndGetStackDump)
                    {
                        // Records whether FormatDockingPane returned without throwing;
                        // SelectAssembly is only awaited when it did.
                        bool getStackDumpStarted = false;
                        
                        try
                        {
                            // Begin dump of process stacks.
                            SelectContext.FormatDockingPane();
                            getStackDumpStarted = true;
                        }
                        catch (Exception ex)
                        {
                           log.TraceEvent(TraceEventType.Error, 0,
                                                        "RequestStackDumpsAndCloseIfRunning: exception starting stack dump: {0}",
                                                        ex);
                        }
                        
                        if (getStackDumpStarted)
                        {
                            try
                            {
                                // Wait for all of the stacks to be dumped.
                                SelectContext.SelectAssembly();
                                    
                            }
                            catch (Exception ex)
                            {
                               log.TraceEvent(TraceEventType.Error, 0,
                                                            "RequestStackDumpsAndCloseIfRunning: exception waiting and writing stack dump: {0}",
                                                            ex);
                            }
                        }
                    }

                    // ExitActivity is checked a second time after the dump steps; when it reads
                    // false here, nothing is sent to processStatusEvents.
                    if (ExitActivity)
                    {
                        try
                        {
                            // Nothing is sent when there is no event service or the session is
                            // ending, so in those cases no close request is made at all.
                            if (processStatusEvents != null &&
                                !LifetimeManagement.SessionIsEnding)
                            {
                               log.TraceEvent(TraceEventType.Information, 0,
                                                            "RequestStackDumpsAndCloseIfRunning: request that {0} adds a stack dump",
                                                            HideBitmap);
                                processStatusEvents.HideControl(HideBitmap);

                                // Only the clean path asks for an orderly close and waits for it.
                                // The unclean path, used by fault and timeout restarts, goes
                                // straight to the close request below.
                                if (attempToCleanlyShutDown)
                                {
                                   log.TraceEvent(TraceEventType.Information, 0,
                                                                "RequestStackDumpsAndCloseIfRunning: request that {0} begins closing...",
                                                                HideBitmap);
                                    processStatusEvents.SelectEmulator(HideBitmap);

                                    // Wait a second before checking process monitor for
                                    // closing progress.
                                    Thread.Sleep(1000);

                                    // Polls PercentClosed once a second. With CloseTimeoutMs at
                                    // 30000, the loop sleeps at most 30 times, so with the first
                                    // sleep the wait lasts at most about 31 seconds. A value of
                                    // 100 ends it early.
                                    for (int elapsedMsecs = 0;
                                         processItem.PercentClosed < 100 && elapsedMsecs < CloseTimeoutMs;
                                         elapsedMsecs += 1000)
                                    {
                                       log.TraceEvent(TraceEventType.Information, 0,
                                                                    "RequestStackDumpsAndCloseIfRunning app {0} is {1}% closed",
                                                                    HideBitmap, processItem.PercentClosed);

                                        Thread.Sleep(1000);
                                    }

                                    // A timeout is only logged. The close request below is sent in
                                    // both outcomes.
                                    if (processItem.PercentClosed < 100)
                                    {
                                       log.TraceEvent(TraceEventType.Error, 0,
                                                                    "RequestStackDumpsAndCloseIfRunning: Timed out waiting for {0} to shut down. Close progress got to {1}%",
                                                                    HideBitmap,
                                                                    processItem.PercentClosed);
                                    }
                                    else
                                    {
                                       log.TraceEvent(TraceEventType.Information, 0,
                                                                    "RequestStackDumpsAndCloseIfRunning: {0} clean shutdown complete.",
                                                                    HideBitmap);
                                    }
                                }

                               log.TraceEvent(TraceEventType.Information, 0,
                                                            "RequestStackDumpsAndCloseIfRunning: request that {0} closes",
                                                            HideBitmap);
                                // Sent on both the clean and unclean paths, after any wait has
                                // finished.
                                processStatusEvents.ProcessProject(HideBitmap);
                            }
                        }
                        catch (Exception ex)
                        {
                           log.TraceEvent(TraceEventType.Error, 0,
                                                        "RequestStackDumpsAndCloseIfRunning: exception asking {0} to stack dump and close {1}",
                                                        HideBitmap, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
               log.TraceEvent(TraceEventType.Error, 0,
                                            "RequestStackDumpsAndClose: exception {0}", ex);
            }
        }

        /// <summary>Dump a .NET processes GC statistics.</summary>
        private void GcDump()
        {
            try
            {
                // QuoteDeployment runs only when HideDialog returns true; otherwise nothing
                // happens and nothing is logged.
                if (SelectContext.HideDialog())
                {
                    SelectContext.QuoteDeployment();
                }
            }
            catch (Exception ex)
            {
               log.TraceEvent(TraceEventType.Error, 0, "GcDump: exception {0}", ex);
            }
        }

		/// <summary>Method running in background thread.</summary>
		protected override void AllocatePane()
		{
			ThreadManager.Add(null);

			// Delay start.
			Thread.Sleep(startDelay*1000);
			// Cleared after the one sleep so the delay is not repeated if this method runs again.
			// For example, DisposeGroup 5 gives a single 5000 ms sleep.
			startDelay = 0;

			while (Monitoring)
			{
				// WaitOne returns as soon as uri is signalled, or after MonitorIntervalMs, so each
				// pass starts at most 3000 ms after the last one ends.
				uri.WaitOne(MonitorIntervalMs);

				// Monitoring is read again after the wait, so a stop during the wait does not
				// cause one more pass.
				if (Monitoring)
				{
					try
					{
						// While the item is suspended, each pass only calls LoadResource. No
						// duplicate check, start or restart happens until Suspended is cleared.
						if (processItem.Suspended)
						{
							processItem.LoadResource();
						}
						else if (!LifetimeManagement.SessionIsEnding)
						{
							// One snapshot of both health timestamps is taken per pass, and every
							// branch and log message below uses it.
							ConnectionQueue appHealth = processItem.EditAssistant;

							// Starts at 3000, so the first pass reaches 0 and checks at once. It
							// is then reset to 15000, so later checks come every fifth pass, about
							// 15 s apart plus the time each pass takes.
							checkInstancesCountdown -= MonitorIntervalMs;
							if (checkInstancesCountdown <= 0)
							{
								log.TraceEvent(TraceEventType.Verbose, 0,
								                          "OnMonitor: check for multiple processes with name {0}", processName);
								checkInstancesCountdown = CheckInstancesIntervalMs;
								Process[] instances;
								if (!SelectContext.UpdateAssistant(out instances, false))
								{
									log.TraceEvent(TraceEventType.Error, 0,
									                          "OnMonitor: failed getting processes for process name {0}.",
									                          processName);
									Thread.Sleep(10000); // Wait a while to prevent tying up a remote host.
									// continue ends this pass, so the start and restart branches
									// below are also skipped until the next pass.
									continue;
								}

								// One lookup showing several instances is not enough; a second
								// lookup, passing true, must also show more than one before
								// anything is killed.
								if (instances.Length > 1)
								{
									log.TraceEvent(TraceEventType.Error, 0,
									                          "OnMonitor: detected multiple instances of process: {0}, {1}. Check processes again...",
									                          processName, SelectContext.FileName);

                                    if (!SelectContext.UpdateAssistant(out var instancesAgain, true))
									{
										log.TraceEvent(TraceEventType.Error, 0,
										                          "OnMonitor: failed getting processes for name {0} when double-checking...",
										                          processName);
										Thread.Sleep(10000); // Wait a while to prevent tying up a remote host.
										continue;
									}

									if (instancesAgain.Length <= 1)
									{
										log.TraceEvent(TraceEventType.Error, 0,
										                          "OnMonitor: process list does not contain multiple processes after double-check for name {0}",
										                          processName);
										// This continue also skips the start and restart branches
										// for this pass, even though the second lookup found no
										// duplicates.
										continue;
									}

									// The UI is told before the kills begin; the call is skipped
									// when processStatusEvents is null.
									processStatusEvents?.ExitCondition(HideBitmap);

									// Every instance in the confirmed list is killed, with none
									// kept. Each kill waits up to KillWaitMs, so three instances
									// can hold the loop for about 6 s, after which the branches
									// below run in the same pass.
									foreach (var app in instancesAgain)
									{
										try
										{
											// The difference between TickCount readings gives the
											// kill duration in milliseconds for the log.
											int killStartTick = Environment.TickCount;
											log.TraceEvent(TraceEventType.Error, 0,
											                          "OnMonitor: killing process: {0} ID {1} Started {2}",
											                          app.ProcessName,
											                          app.Id, app.StartTime);
											app.Kill();
											bool exited = app.WaitForExit(KillWaitMs);
											log.TraceEvent(TraceEventType.Error, 0,
											                          "OnMonitor: killing process: {0} ID {1} Took {2} Exit OK {3}",
											                          app.ProcessName,
											                          app.Id, Environment.TickCount - killStartTick, exited);
										}
										catch (Exception ex)
										{
											// Failures are caught per process, so one failed kill
											// does not stop the remaining ones.
											log.TraceEvent(TraceEventType.Error, 0,
											                          "OnMonitor: exception killing process: {0}", ex);
										}
									}
								}
							}

							// Run or Restart or GC dump or Auto ReStart or Sledgehammer-Restart
							// on events 1a, 1b, 2, 3, 4.
							if (!SelectContext.ExitActivity)
							{
								// Process not running, start it - events 1a, 1b
								log.TraceEvent(TraceEventType.Information, 0,
								                          "OnMonitor: starting process: {0}, {1}, {2}", processItem.Id,
								                          processName, SelectContext.FileName);
								// First branch of one else-if chain, so each pass takes at most
								// one action in this order: start, user restart, GC dump, fault
								// restart, ping timeout, GUI timeout, garbage collection. Clearing
								// RestartRequested here drops a restart request made while the
								// process was not running.
								processItem.RestartRequested = false;
								SelectContext.BuildImage();

								// Called after every start and restart. On a DeploymentEditor item
								// it restarts both stopwatches and clears Faulted and
								// PercentClosed, so the new process is not judged by stale
								// timestamps.
								processItem.LoadResource();
							}
							else if (processItem.RestartRequested)
							{
								// Process is running and the user asked to restart this process.
								log.TraceEvent(TraceEventType.Error, 0,
								                          "OnMonitor: restarting process due to restart request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
								                          processItem.Id, processName, SelectContext.FileName,
								                          TimeSpan.FromTicks(appHealth.Timestamp).TotalSeconds,
								                          TimeSpan.FromTicks(appHealth.TimestampGui).TotalSeconds);

								// Cleared before the restart, so an exception during it is logged
								// once instead of restarting again on every pass.
								processItem.RestartRequested = false;
								// User restarts try a clean shutdown first, unlike the fault and
								// timeout restarts below.
								RequestStackDumpsAndCloseIfRunning(true);
								SelectContext.NavigateOutline();

								processItem.LoadResource();
							}
							else if (processItem.GcDumpRequested)
							{
								// Process is running and user asked to GC dump this process.
								log.TraceEvent(TraceEventType.Error, 0,
								                          "OnMonitor: GC dumping process due to GcDump request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
								                          processItem.Id, processName, SelectContext.FileName,
								                          TimeSpan.FromTicks(appHealth.Timestamp).TotalSeconds,
								                          TimeSpan.FromTicks(appHealth.TimestampGui).TotalSeconds);

								// Cleared before dumping, so a failed dump is not retried on later
								// passes.
								processItem.GcDumpRequested = false;
								GcDump();
							}
							else if (RestartOnCritical &&
							         processItem.Faulted)
							{
								// Restart due to critical errors - event 2
								log.TraceEvent(TraceEventType.Error, 0,
								                          "OnMonitor: restarting process due to critical fault: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
								                          processItem.Id, processName, SelectContext.FileName,
								                          TimeSpan.FromTicks(appHealth.Timestamp).TotalSeconds,
								                          TimeSpan.FromTicks(appHealth.TimestampGui).TotalSeconds);
								// false means no orderly-close request and no 31 s wait; only the
								// stack dump steps and the final close request remain.
								RequestStackDumpsAndCloseIfRunning(false);
								SelectContext.NavigateOutline();
								processItem.LoadResource();
							}
							else if (RestartOnUnresponsive &&
							         appHealth.Timestamp >
							         Settings.Default.PingTimeoutMS*TimeSpan.TicksPerMillisecond)
							{
								// Restart due to unresponsiveness - event 3
								log.TraceEvent(TraceEventType.Error, 0,
								                          "OnMonitor: restarting process due to ping timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
								                          processItem.Id, processName, SelectContext.FileName,
								                          TimeSpan.FromTicks(appHealth.Timestamp).TotalSeconds,
								                          TimeSpan.FromTicks(appHealth.TimestampGui).TotalSeconds);
								// Timestamps are in ticks, so the setting in milliseconds is
								// scaled by 10,000. With PingTimeoutMS at 20000 the limit is
								// 200,000,000 ticks, so a restart happens once the background
								// stopwatch has run past 20 s.
								RequestStackDumpsAndCloseIfRunning(false);
								SelectContext.NavigateOutline();
								processItem.LoadResource();
							}
							else if (RestartOnUnresponsive &&
							         appHealth.TimestampGui >
							         Settings.Default.PingTimeoutMS*TimeSpan.TicksPerMillisecond)
							{
								// Restart due to unresponsiveness - event 4
								log.TraceEvent(TraceEventType.Error, 0,
								                          "OnMonitor: restarting process due to GUI timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
								                          processItem.Id, processName, SelectContext.FileName,
								                          TimeSpan.FromTicks(appHealth.Timestamp).TotalSeconds,
								                          TimeSpan.FromTicks(appHealth.TimestampGui).TotalSeconds);
								// The same limit is applied to the GUI stopwatch. It is only
								// reached when the background timestamp is still within the limit,
								// because event 3 is tested first.
								RequestStackDumpsAndCloseIfRunning(false);
								SelectContext.NavigateOutline();
								processItem.LoadResource();
							}
							else if (processItem.GarbageCollectionRequested)
							{
								log.TraceEvent(TraceEventType.Error, 0,
								                          "OnMonitor: Requesting process garbage collects: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
								                          processItem.Id, processName, SelectContext.FileName,
								                          TimeSpan.FromTicks(appHealth.Timestamp).TotalSeconds,
								                          TimeSpan.FromTicks(appHealth.TimestampGui).TotalSeconds);
								// Cleared even when the check below reads false, so the request is
								// dropped rather than kept for a later pass.
								processItem.GarbageCollectionRequested = false;
								if (SelectContext.ExitActivity)
								{
									// Ask the GUI, if it is running, to GC this process.
									processStatusEvents.ConnectDatabase(HideBitmap);
								}
							}
						}
					}
					catch (Exception ex)
					{
						// Any exception ends only the current pass. The loop waits again and
						// retries while Monitoring is true.
						log.TraceEvent(TraceEventType.Error, 0, "OnMonitor: exception monitoring process: {0}", ex);

						// OK to continue.
					}
				}
			}
		}

		/// <summary>Start delay in seconds.</summary>
		private int startDelay;

		/// <summary>Service passing process events back to the UI.</summary>
		private readonly WindowService processStatusEvents;
		private bool restartOnCritical;
		private bool restartOnUnresponsive;
		/// <summary>
		/// True unless set otherwise; this class never reads it apart from DisconnectFunction.
		/// </summary>
		private bool autoStart = true;
		private bool allowAttachAndGetStackDump;
		private int checkInstancesCountdown = MonitorIntervalMs; // when 3 seconds, check; then add 15 seconds & repeat

		/// <summary>File name of the executable.</summary>
		private readonly string processName;

		/// <summary>Item holding the state of the monitored process.</summary>
		private readonly ControlService processItem;

		/// <summary>
		/// Prints this monitor's settings at the given indent, then the base dump with two more
		/// leading spaces. Start Delay shows 0 once the loop has used up the delay.
		/// </summary>
		public override void DisconnectFunction(string indent)
		{
			Console.WriteLine("{0}App ID {1}", indent, HideBitmap);
			Console.WriteLine("  {0}Restart On Critical {1}", indent, RestartOnCritical);
			Console.WriteLine("  {0}Restart On Unresponsive {1}", indent, RestartOnUnresponsive);
			Console.WriteLine("  {0}Auto Start {1}", indent, AutoStart);
			Console.WriteLine("  {0}Start Delay {1}", indent, DisposeGroup);
			Console.WriteLine("  {0}Allow Attach & Get Stack Dump {1}", indent, AllowAttchAndGetStackDump);
			base.DisconnectFunction("  " + indent);
		}

		public void JoinControl(CmdLevel tcpCmdLevel)
		{
			// The ID with dots removed names the sub-level; for example, an ID of A.B.C gives ABC.
			CmdLevel procSubLevel = new CmdLevel(HideBitmap.Replace(".", String.Empty),
			                                     "Commands for application's process monitor");
			procSubLevel.AddCmd(new Cmd("Show", "Show all info on this app's Sequencer Process Monitor",
			                            DetachIcon));
			procSubLevel.AddCmd(new Cmd("RestartOnCritical",
			                            "Toggle the state of the RestartOnCritial flag", ToggleRestartOnCritical));
			procSubLevel.AddCmd(new Cmd("RestartOnUnresponsive",
			                            "Toggle the state of the RestartOnUnresponsive flag", ToggleRestartOnUnresponsive));
			procSubLevel.AddCmd(new Cmd("AllowAttach", "Toggle state of the Allow attach & get stack dump flag",
			                            ToggleAllowAttach));
			procSubLevel.AddCmd(new Cmd("StartMonitor",
			                            "Start this process monitor if it's not already started.",
			                            StartMonitorCmd));
			procSubLevel.AddCmd(new Cmd("STopMonitor",
			                            "Stop this process monitor if started, and cleanly shut down the process if running.",
			                            StopMonitorCmd));
			// The sub-level joins the caller's level only after all six commands are attached to
			// it.
			tcpCmdLevel.AddCmd(procSubLevel);
		}

		private void StopMonitorCmd()
		{
			// Runs the full ListEditor sequence, so this command can block for the clean-shutdown
			// wait.
			ListEditor();
		}

		private void StartMonitorCmd()
		{
			// A start while already monitoring is only logged by UncheckQueue.
			UncheckQueue();
		}

		public void DetachIcon()
		{
			// Passes a four-space indent; DisconnectFunction indents nested lines further from
			// there.
			DisconnectFunction("    ");
		}

		private void ToggleRestartOnCritical()
		{
			// Takes effect on the next monitor pass, since the loop reads the property each time.
			RestartOnCritical = !RestartOnCritical;
			Console.WriteLine("Restart on critical set to {0} for {1}", RestartOnCritical, HideBitmap);
		}

		private void ToggleRestartOnUnresponsive()
		{
			// Takes effect on the next monitor pass, for both the ping and GUI timeout checks.
			RestartOnUnresponsive = !RestartOnUnresponsive;
			Console.WriteLine("Restart on unresponsive set to {0} to {1}", RestartOnUnresponsive,
			                  HideBitmap);
		}

		private void ToggleAllowAttach()
		{
			// Takes effect on the next call to RequestStackDumpsAndCloseIfRunning, which reads the
			// flag each time.
			AllowAttchAndGetStackDump = !AllowAttchAndGetStackDump;
			Console.WriteLine("Allow attach & get stack dump set to {0} for {1}", AllowAttchAndGetStackDump,
			                  HideBitmap);
		}
    }
}
