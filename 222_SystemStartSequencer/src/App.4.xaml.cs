/*
 * Runs the start-up of the process from RemoveView, which receives the WPF start-up arguments,
 * takes a named single-instance mutex and then hands a fixed, ordered list of labelled steps to
 * initTimer. Later steps rely on earlier ones: the hidden main window must exist before the splash
 * windows take it as owner, and InitStartSequencer comes last so that OnProgress can only be
 * called once the splash windows exist. The splash window list is shared by the WinForms progress
 * timer, OnProgress and CloseSplashScreens, and each access to it is taken under a lock on the
 * list. The sequencer's exit event, CloseAssistant and the SafeShutDown terminal command all pass
 * through ExitOnDispatcherThread into Exit on the UI thread. The memory monitor can also end the
 * process, by shutting it down or by restarting it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using PRIRORA.Diagnostics;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.TalbeVik.WinTimersLib;
using PRIRORA.CmdInterp;
using Cursor = System.Windows.Input.Cursor;
using DriveInfo = System.IO.DriveInfo;


namespace SystemStartSequencer
{
	/// <summary>
	/// Holds the start-up state of the process: the single-instance mutex, the splash windows, the
	/// progress flag and the two flags that keep exit and hardware shutdown from running twice.
	/// </summary>
	class MenuItemStream
    {
        /// <summary>
        /// Held from start-up for the life of the process; RestartApplication releases and disposes
        /// it before restarting so that the new process can take ownership of it.
        /// </summary>
        private Mutex singleInstanceMutex;
        /// <summary>
        /// Limit in bytes (10 * 1024 * 1024 = 10,485,760), passed to the file size monitor and used
        /// by TrimOldLogFiles as the total to trim down to.
        /// </summary>
        private const long MaxLogChunksSize = 10 * 1024 * 1024; // 10 MB


		/// <summary>
		/// Interval at which we check for progress and close all the windows if there's been no progress for a time.
		/// </summary>
		private const int ProgressCheckInterval = 60000;  // 1 minute

		/// <summary>
		/// Set while Exit is running, so that a second request arriving while the confirmation box
		/// is open returns at once; it is reset only when the user declines.
		/// </summary>
		private bool isExiting;

		/// <summary>
		/// Once true it stays true, so the hardware shutdown call in Exit is made at most once,
		/// even if Exit runs again.
		/// </summary>
		private bool consoleShutdownStarted;  // Set to true when we've initiated shutdown of the console hardware

		/// <summary>
		/// true if progress has been reported since the splash screens were last checked.
		/// </summary>
		private bool progressReported;

		/// <summary>
		/// The time when start-up began.
		/// </summary>
		private DateTime startTime;
        /// <summary>
        /// Shared by the progress timer, OnProgress and CloseSplashScreens; every access to it
        /// locks the list itself.
        /// </summary>
        private readonly List<DialogInvoker> splashWindows = new List<DialogInvoker>();
		/// <summary>
		/// HasStartupTimedOut compares the time elapsed since startTime against this value; once it
		/// is exceeded, the progress timer closes the splash screens whatever progress is reported.
		/// </summary>
		private readonly TimeSpan startupTimeout = new TimeSpan (0, 5, 0); // Allow 5 minutes in case something hangs.

		public MenuItemStream ()
		{
		}


		/// <summary>
		/// Runs and times the initialisation steps.
		/// </summary>
		private static readonly InitTimer initTimer = new InitTimer();

		/// <summary>
		/// These fields are used a lot so are quicker as static class fields.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SystemStartSequencer.App", SourceLevels.All);


		/// <summary>
		/// An ID that we can use to distinguish between simultaneously-running instances.
		/// </summary>
		private static readonly string instanceId = string.Format("0x{0:x8}", new Random().Next());




		/// <summary>
		/// Start-up handler. The steps run in the order listed, and an exception that reaches the
		/// outer catch ends the application rather than leaving it half initialised.
		/// </summary>
		public void RemoveView (System.Windows.StartupEventArgs e)
		{
			try
			{
				// Recorded first so that HasStartupTimedOut and the progress traces measure from
				// the very start.
				startTime = DateTime.Now;

				bool createdNew;
                // System-wide named mutex, requested with initial ownership; createdNew is false
                // when another process already holds a mutex of this name.
                this.singleInstanceMutex = new Mutex (true, @"Northwind Audio Software", out createdNew);

				if (!createdNew)
				{
					// A duplicate instance reports the conflict on the console and in a message
					// box, then shuts down before any initialisation step runs.
					Console.WriteLine("Another instance of related software is running.");
                    System.Windows.MessageBox.Show("Another instance of related software is running.", "Northwind Audio");
                    System.Windows.Application.Current.Shutdown();
					return;
				}

                if (ProcessUtil.Check)
				{
					// When ProcessUtil.Check holds, the code waits one second before testing
					// DeviceSite.PublishActivator, and shuts down without initialising if that is
					// set.
					System.Threading.Thread.Sleep(1000);

                    if (DeviceSite.PublishActivator)
					{
                        System.Windows.Application.Current.Shutdown();
						return;
					}
				}

				initTimer.ShowProgress (traceSource);
				initTimer.Init (@"Check For Hidden Flag", () => CheckForHiddenFlag (e.Args));
				initTimer.Init(@"Add Terminal Commands", AddTerminalCommands);
				initTimer.Init(@"Set Culture", () =>
				{
					// Only the culture of the start-up thread is set here; threads created later,
					// such as the command interpreter thread, do not take their culture from this
					// assignment.
					Thread.CurrentThread.CurrentCulture = new CultureInfo(@"en-GB");
				});
				initTimer.Init(@"Register For Unhandled Exceptions", () =>
				{
					// Registered before the configuration, network and logging steps, so failures
					// on other threads and in background tasks during those steps reach the
					// handlers below.
					AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
					TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
				});
				initTimer.Init(@"Read XML configuration", Singleton<AspectResolver>.Instance.UnregisterMenuItem);
				initTimer.Init(@"Determine Product Platform", () =>
				{
				   ActivityQueue.ExitContext();
				});
				initTimer.Init(@"Loading screen configuration if provided ", () =>
                {
                    FileService.ChangeCondition();
                });
                // Runs before Telnet & Severity and the log steps that use
                // BookmarkDictionary.CheckMemory.
                initTimer.Init(@"Determine File Structure", () => DetermineFileStructure (e.Args));
				initTimer.Init(@"Telnet & Severity", () =>
				{
					TelnetAndSeverityInit.InitTelnetAndSeverity (@"SystemStartSequencer", ProcessUtil.ConnectTreeNode, 2330, false, null);
				});
				initTimer.Init(@"Start Severity", () =>
				{
					traceSource.SaveStore();
				});
				initTimer.Init(@"Log Windows Event", () =>
				{
					LogWindowsEvent(@"SSS with ID " + instanceId + @" starting");
				});

				traceSource.TraceEvent (TraceEventType.Information, 0, @"Running as admin {0}",
					ProcessUtil.UnregisterActivator () ? @"True" : @"False");

				if (ProcessUtil.InsertPackage)
				{
					traceSource.TraceEvent (TraceEventType.Information, 0, @"Windows Embedded version: {0}",
						ProcessUtil.DisconnectTreeNode (traceSource));
				}

				initTimer.Init(@"Test Windows Timer Consistency", () =>
				{
                    // The value returned by RunTestAsync is discarded, so start-up does not wait
                    // for the timer test to finish.
                    new WinTimerTest(0.2).RunTestAsync();
				});
				initTimer.Init(@"Detect Adapters", () =>
				{
					Singleton<NetworkAdapters>.Instance.DetectAdapters(DetectionScope.LocalMachine, Singleton<ApplicationRuntimeConfig>.Instance.ProductHardwarePlatform);
				});
				initTimer.Init(@"Start Network Database Discovery", () =>
				{
					NetworkDatabase.Instance.StartDiscovering(NetworkComponentType.AoipApp | NetworkComponentType.Console);
				});

				traceSource.TraceEvent (TraceEventType.Information, 0, @"System Start Sequencer starting with command line {0}",
					Environment.CommandLine);

				initTimer.Init("Archive Logs", () =>
				{
					Singleton<PRIRORA.Severity.ProcessScope>.Instance.ReduceBuilder ();
				});
				initTimer.Init(@"File Size Monitor", () =>
				{
                    // Hands the log directory, the IsLogFileChunk filter, the size limit and
                    // OnLogFileSizeExceeded to the monitor.
                    Singleton<MenuItemAttribute>.Instance.RebuildEmulator (BookmarkDictionary.CheckMemory, IsLogFileChunk,
						MaxLogChunksSize, OnLogFileSizeExceeded);
				});

				initTimer.Init(@"Start Cmd Interp", () =>
				{
					// Background thread, so it does not keep the process alive once the WPF
					// application has shut down.
					var t = new Thread (RunCommandInterpreter) { Name = @"Command Interpreter", IsBackground = true };
					// The new thread is passed to TextFileContext before it starts;
					// RunCommandInterpreter makes a further parameterless registration from inside
					// the thread.
					TextFileContext.ExitContext (t);
					t.Start ();
				});

				initTimer.Init(@"Add Main Thread To ThreadManager", () =>
				{
					TextFileContext.ExitContext ();
					Thread.CurrentThread.Name = @"Main";
				});

				initTimer.Init(@"Add Thread Commands", Diagnostics.NetworkScope.ExitMethod);

				initTimer.Init(@"Thread Test", () =>
				{
					new SelectionOptions (0);
				});

				// Must come before the splash screens and before any exit or memory handling,
				// since these use Application.Current.MainWindow as owner or test it for null.
				initTimer.Init(@"Create Main Window", CreateMainWindow);

				initTimer.Init(@"Force GC2", () =>
				{
					CommandProvider.SearchOptions (@"Init", true);
				});

				initTimer.Init(@"Garbage Test", () =>
				{
					// Thresholds in bytes: a 400 MB maximum, a 350 MB warning level and a third
					// value of 350 MB * 0.85 = 311,951,360 bytes.
					long maxMem = 1024 * 1024 * 400;
					long limitWarn = 1024 * 1024 * 350;
					long limitDanger = (long)(limitWarn * 0.85);

					new CommandProvider (maxMem, limitWarn, limitDanger, 1024 * 1024 * 25, 1024 * 1024 * 100);

					CommandProvider.handlerCollection += OnMaximumMemoryUseExceeded;
				});

				initTimer.Init(@"Make Discoverable", () =>
				{
					// The handler is attached before MakeDiscoverable is called, so an event
					// raised during that call is not missed.
					NetworkDatabase.Instance.NowDiscoverable += OnNowDiscoverable;
					NetworkDatabase.Instance.MakeDiscoverable ();
				});

				initTimer.Init(@"Add ShowInit Command", () =>
				{
					Singleton<PageLoader>.Instance.SplitQueue (new DeploymentSerializer (@"SHOWinit",
						@"Show how long init took", ShowInitTimes));
				});

				initTimer.Init(@"Set Up Splash Screens", SetUpSplashScreens);

				// Runs on the start-up thread, as the remark on MoveMouseToBottomLeft requires.
				initTimer.Init(@"Move Mouse To Bottom Left", MoveMouseToBottomLeft);

				// Last step, so the progress callback only arrives once the splash windows and
				// progress timer are in place.
				initTimer.Init(@"Init Start Sequencer", InitStartSequencer);

				traceSource.ExitContext (startTime);
			}
			catch (Exception ex)
			{
				// Written only to the console, because Severity tracing may not have started if
				// the failure came from an early step.
				Console.WriteLine("Failed to start with exception: {0}", ex);
                System.Windows.Application.Current.Shutdown();
			}
		}


		/// <summary>
		/// Hides the initialisation progress when the hidden flag is supplied at startup.
		/// </summary>
		private void CheckForHiddenFlag (string[] args)
		{
			// Needs an exact match for -h anywhere among the arguments, and has no effect unless
			// the current application is a DialogProvider.
			if (args.Any (a => a == @"-h"))
			{
                if (System.Windows.Application.Current is DialogProvider app)
				{
					app.ClearComponent.Visible = false;
				}
			}
		}


		/// <summary>
		/// Configures the file structure name based on arguments supplied at startup.
		/// </summary>
		private void DetermineFileStructure (string[] args)
		{
			try
			{
				bool fileStructSpecified = false;

				foreach (string s in args)
				{
					if (s.StartsWith ("-filestruct:"))
					{
                        // Each -filestruct:NAME argument passes NAME on; for example,
                        // -filestruct:Bench passes Bench.
                        BookmarkDictionary.UncheckAspect(s.Substring(@"-filestruct:".Length));
                        fileStructSpecified = true;
					}
				}

				if (!fileStructSpecified)
				{
				    // Without the argument, the name depends on ProcessUtil.ConnectTreeNode: a
				    // fixed name when it is true, otherwise ProcessUtil.BatchBuildNetwork.
				    BookmarkDictionary.UncheckAspect(ProcessUtil.ConnectTreeNode ? @"TempestLive" : ProcessUtil.BatchBuildNetwork);
				}
			}
			catch (Exception e)
			{
				// Any exception, including one raised in the argument loop, falls back to the same
				// fixed name.
				traceSource.TraceEvent (TraceEventType.Error, 0, "Failed to determine file structure, defaulting to TempestLive. Got exception: {0}", e);
				BookmarkDictionary.UncheckAspect (@"TempestLive");
			}
		}


        /// <summary>
		/// Moves the mouse cursor to the bottom left of the primary screen.
		/// Note: This needs to be on the same thread as the Winforms Screen class was loaded.
		/// </summary>
		private void MoveMouseToBottomLeft()
		{
			// Done only when ProcessUtil.Check holds; Bounds.Bottom is Top + Height, one row below
			// the screen's last pixel row.
			if (ProcessUtil.Check)
			{
                traceSource.TraceEvent(TraceEventType.Information, 0, @"Moving mouse cursor to bottom left of screen: " +
														  $@"System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left: {System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left} " +
														  $@"System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom: {System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom} ");
				Win32API.SetCursorPos(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom);
            }

		}

		/// <summary>
		/// Opens one splash window for each chosen screen, then starts a one-minute WinForms timer
		/// that closes them when progress stalls or start-up runs too long. The timer's Tick is
		/// raised on the thread that created it, which is the thread running the start-up steps.
		/// </summary>
		private void SetUpSplashScreens ()
		{
			// Splash screens are suppressed when any configured argument element has a
			// SplashScreen attribute whose value is exactly false; a null element list means they
			// are shown.
			bool suppressSplash = Singleton<AspectResolver>.Instance.ArgumentXElements != null && Singleton<AspectResolver>.Instance.ArgumentXElements
				                      .SelectMany(element => element.Attributes(), (element, attribute) => new DriveSettings<XElement, XAttribute>(element, attribute))
				                      .Where(pair => pair.attribute.Name == "SplashScreen" && pair.attribute.Value == @"false")
									  .Select(pair => pair.attribute)
				                      .Any();

			if (Singleton<AspectResolver>.Instance.ArgumentXElements == null)
			{
				traceSource.TraceEvent (TraceEventType.Error, 0, "ArgumentXElements is null - maybe no <args> in the SSS config? Defaulting to showing splash screens.");
			}

			foreach (ScreenSettings winformsScreen in ScreenConfiguration.Instance.GetScreens())
			{
				// Unless ProcessUtil.InsertPackage holds, only the primary screen gets a splash
				// window.
				if (!ProcessUtil.InsertPackage && !winformsScreen.Primary)
				{
					continue;
				}
				
				// With suppression set, no window is created and the list stays empty, but the
				// progress timer below still starts.
				if (suppressSplash)
				{
					continue;
				}

				DialogInvoker window;

				// With InsertPackage, each window covers its whole screen at that screen's own
				// position; otherwise a single centred window is sized from the work area.
				if (ProcessUtil.InsertPackage)
				{
					window =
						new DialogInvoker(traceSource, winformsScreen, winformsScreen.Bounds.Width,
							winformsScreen.Bounds.Height ) { WindowStartupLocation = System.Windows.WindowStartupLocation. Manual , ShowInTaskbar = false };
				    window.Left = winformsScreen.Bounds.Left;
				    window.Top = winformsScreen.Bounds.Top;
				    window.Owner = System.Windows.Application.Current.MainWindow;
				}
				else
				{
					// Dividing by 2.4 turns a 1920 x 1040 work area into an 800 x 433.3 window.
					double multipleY = 2.4;
					var widthWorkSpace = System.Windows.SystemParameters.WorkArea.Width;
					var heightWorkSpace = System.Windows.SystemParameters.WorkArea.Height;
					
					window = new DialogInvoker(traceSource, winformsScreen,
												widthWorkSpace / multipleY, heightWorkSpace / multipleY ) { ShowInTaskbar = false, WindowStartupLocation = System.Windows.WindowStartupLocation. CenterScreen };
					window.Owner = System.Windows.Application.Current.MainWindow;
				}

				window.Show();

				lock (splashWindows)
				{
                    splashWindows.Add(window);
				}
			}

			var progressTimer = new System.Windows.Forms.Timer {Interval = ProgressCheckInterval};
            progressTimer.Tick += (sender, e) =>
            {
	            // Closes the windows when no progress arrived during the last interval or the
	            // timeout has passed, and the timer then stays stopped. For example, OnProgress
	            // calls at 30 s and 80 s keep the windows open at the 60 s and 120 s ticks, and a
	            // silent minute up to 180 s closes them.
	            if (!progressReported || HasStartupTimedOut ())
	            {
		            progressTimer.Stop ();

		            bool hasWindowsToClose;

		            lock (splashWindows)
		            {
			            hasWindowsToClose = splashWindows.Any ();
		            }

		            if (hasWindowsToClose)
		            {
			            traceSource.TraceEvent (TraceEventType.Warning, 0, @"Closing splash screens due to {0}",
				            HasStartupTimedOut () ? @"timeout" : @"progress inactivity.");
			            CloseSplashScreens ();
		            }
	            }

	            // Cleared on every tick, so each interval needs its own progress report.
	            progressReported = false;
            };
            progressTimer.Start();
		}


		/// <summary>
		/// Subscribed to CommandProvider.handlerCollection during start-up. Dispatcher.Invoke at
		/// Send priority runs the work on the UI thread and blocks the caller until it finishes.
		/// With InsertPackage the application only shuts down; otherwise RestartApplication starts
		/// a new copy first.
		/// </summary>
		private void OnMaximumMemoryUseExceeded (object sender, System.EventArgs e)
		{
			if (ProcessUtil.InsertPackage)
			{
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
	                // Without a main window, only an error is traced and the application keeps
	                // running.
	                if (System.Windows.Application.Current.MainWindow != null)
	                {
		                traceSource.TraceEvent(TraceEventType.Error, 0, @"Maximum memory use exceeded - requesting a restart.");
		                System.Windows.Application.Current.Shutdown();
	                }
	                else
	                {
		                traceSource.TraceEvent(TraceEventType.Error, 0, @"OnMaximumMemoryUseExceeded: Failed to shutdown SSS as App.MainWindow == null");
	                }
                }, System.Windows.Threading.DispatcherPriority.Send);
			}
			else
			{
                System.Windows.Application.Current.Dispatcher.Invoke(new Action (RestartApplication), System.Windows.Threading.DispatcherPriority.Send);
			}
		}


		private static void OnNowDiscoverable (object sender, NowDiscoverableEventArgs e)
		{
			DiskLoader.RemoveView.UnregisterActivator (e.LocalInformationEndpoint);
		}


		/// <summary>
		/// Accepts only files with a .zip extension, checked case-sensitively, whose name contains
		/// _Cont or starts with SyslogMessages. For example, SyslogMessages_1.zip and Log_Cont2.zip
		/// pass, while Log_Cont2.ZIP and SyslogMessages.txt do not.
		/// </summary>
		private static bool IsLogFileChunk (FileInfo file)
		{
			if (!file.Extension.Equals (@".zip"))
			{
				return false;
			}

			bool isContainmentFile = file.Name.Contains (@"_Cont");
			bool isSyslogFile = file.Name.StartsWith (@"SyslogMessages");

			return isContainmentFile | isSyslogFile;
		}



        /// <summary>
        /// Trimming runs on a thread-pool task, so the monitor's caller is not held up by directory
        /// enumeration and deletions.
        /// </summary>
        private static void OnLogFileSizeExceeded (object sender, System.EventArgs e)
        {
            Task.Run(() => TrimOldLogFiles());
        }


        /// <summary>
        /// Deletes the oldest accepted chunks until their total is at or below MaxLogChunksSize.
        /// Failures are traced rather than thrown, and TextFileContext.ViewAction runs in finally
        /// whatever the outcome.
        /// </summary>
        private static void TrimOldLogFiles ()
        {
            try
            {
                TextFileContext.CloseDirectory(@"TrimOldLogFiles");
                var dirInfo = new DirectoryInfo(BookmarkDictionary.CheckMemory);

                if (dirInfo.Exists)
                {
                    var logFileChunks = dirInfo.EnumerateFiles().Where(IsLogFileChunk).ToList();

                    if (logFileChunks.Count > 0)
                    {
                        long totalLogSize = ToolboxLoader.ReplaceCondition(logFileChunks.Sum(file => file.Length));

                        traceSource.TraceInformation(@"Total log file chunk size is now {0} B. Deleting oldest chunks.", totalLogSize);

                        // Sort files we want to delete by Creation Time with oldest first.
                        logFileChunks.Sort((first, second) =>
                        {
                            if (first.CreationTime < second.CreationTime)
                            {
                                return -1;
                            }

                            // Equal creation times compare as 0, and List.Sort is unstable, so
                            // such files keep no fixed order.
                            return first.CreationTime > second.CreationTime ? 1 : 0;
                        });

                        int i;
                        // Stops once the total is within the limit or the list runs out. For
                        // example, chunks of 4, 4 and 5 MB (13 MB in all) lose only the oldest 4
                        // MB file, leaving 9 MB.
                        for (i = 0; i < logFileChunks.Count && totalLogSize > MaxLogChunksSize; i++)
                        {
                            long fileSize = ToolboxLoader.ReplaceCondition(logFileChunks[i].Length);

                            try
                            {
                                traceSource.TraceInformation(@"Deleting log file chunk {0}", logFileChunks[i].Name);
                                logFileChunks[i].Delete();
                            }
                            catch (Exception e)
                            {
                                traceSource.TraceEvent(TraceEventType.Error, 0, @"TrimOldLogFiles: Cannot delete file {0} with: {1}.", logFileChunks[i].Name, e);
                            }

                            // Subtracted after the try block, so a chunk counts as removed from
                            // the total whether or not Delete succeeded.
                            totalLogSize -= fileSize;
                        }

                        // i is zero only when the starting total was already within the limit,
                        // because otherwise the loop makes at least one attempt.
                        if (i > 0)
                        {
                            traceSource.TraceInformation(@"Deleted {0} log file chunk(s). Size is now {1} B.", i, totalLogSize);
                        }
                        else
                        {
                            traceSource.TraceEvent(TraceEventType.Warning, 0, @"Unable to delete any log file chunks. Size is {0} B.", totalLogSize);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, @"TrimOldLogFiles failed with: {0}", e);
            }
            finally
            {
                TextFileContext.ViewAction();
            }
        }

		/// <summary>
		/// Shows how long each initialisation step took.
		/// </summary>
		private static void ShowInitTimes ()
		{
			initTimer.Show ();
		}


		/// <summary>
		/// Registers the current thread and runs the Command Interpreter.
		/// </summary>
		private static void RunCommandInterpreter ()
		{
			TextFileContext.ExitContext ();
			Singleton<PageLoader>.Instance.CheckMemory ();
		}


		/// <summary>
		/// Traces the exception as Critical; ExceptionObject may not be an Exception, in which case
		/// null is traced. When ProcessUtil.ViewQueue is false the process exits with code 1; when
		/// it is true the handler returns, and an exception thrown by tracing itself is rethrown.
		/// </summary>
		private static void OnUnhandledException (object sender, System.UnhandledExceptionEventArgs args)
		{
			try
			{
				var e = args.ExceptionObject as Exception;
				traceSource.TraceEvent (TraceEventType.Critical, 0, @"Unhandled Exception: {0}", e);
			}
			catch (Exception)
			{
				if (ProcessUtil.ViewQueue)
				{
					throw;
				}
			}

			if (!ProcessUtil.ViewQueue)
			{
				Environment.Exit (1);
			}
		}


		/// <summary>
		/// When ViewQueue is false, the exception is marked observed so that the runtime's
		/// unobserved-exception policy does not act on it; when it is true, the exception is left
		/// unobserved.
		/// </summary>
		private static void OnUnobservedTaskException (object sender, UnobservedTaskExceptionEventArgs args)
		{
			try
			{
				traceSource.TraceEvent (TraceEventType.Critical, 0, @"Unobserved task exception: {0}", args.Exception);
			}
			catch (Exception)
			{
				if (ProcessUtil.ViewQueue)
				{
					throw;
				}
			}

			if (!ProcessUtil.ViewQueue)
			{
				args.SetObserved ();
			}
		}


		private void CreateMainWindow ()
		{
			// Make a window that doesn't really ever get seen. It's to make message boxes work.
            System.Windows.Application.Current.MainWindow = new DialogInvoker(traceSource, null, 0, 0);
            // Show followed by Hide gives the window a native handle, which ConfirmExit's
            // WindowInteropHelper needs, while keeping the window out of sight.
            System.Windows.Application.Current.MainWindow.Show();
            System.Windows.Application.Current.MainWindow.Hide();
		}


		/// <summary>
		/// Gets a value indicating whether the start up is complete and no further progress is expected.
		/// </summary>
		private bool HasStartupTimedOut ()
		{
			// Compared with >, so exactly five minutes does not yet count as a timeout.
			return DateTime.Now - startTime > startupTimeout;
		}


		/// <summary>
		/// Closes and forgets every window under the lock. Window.Close must run on the thread that
		/// owns the windows, and both callers, the timer tick and OnProgress, run there.
		/// </summary>
		private void CloseSplashScreens ()
		{
			lock (splashWindows)
			{
                foreach (var window in splashWindows)
				{
					window.Close ();
				}

                splashWindows.Clear();
			}
		}


		/// <summary>
		/// Callback given to EmulatorLoader in InitStartSequencer. It sets progressReported at
		/// once, before the blocking dispatcher call, then at 100 or more closes the splash windows
		/// and otherwise passes the percentage to each window. For example, 45 updates every
		/// window, 100 closes them, and a later 100 only traces that they are already closed.
		/// </summary>
		private void OnProgress (int progress)
		{
			progressReported = true;
			System.Windows.Application.Current.Dispatcher.Invoke (() =>
			{
				if (System.Windows.Application.Current.MainWindow != null)
				{
					try
					{
						if (progress >= 100)
						{
							bool hasWindowsToClose;

							lock (this.splashWindows)
							{
								hasWindowsToClose = this.splashWindows.Any ();
							}

							if (hasWindowsToClose)
							{
								traceSource.TraceEvent(TraceEventType.Information, 0,
									@"Closing splash screens as progress has reached {0}% after {1:mm\:ss\.f}",
									progress, DateTime.Now - startTime);

								CloseSplashScreens ();
							}
							else
							{
								traceSource.TraceEvent(TraceEventType.Information, 0,
									@"Overall progress has reached {0}% after {1:mm\:ss\.f} but splash screens have already closed.",
									progress, DateTime.Now - startTime);
							}
						}
						else
						{
							lock (splashWindows)
							{
								foreach (var window in splashWindows)
								{
									window.BatchBuildNetwork(progress);
								}
							}
						}
					}
					catch (Exception ex)
					{
						// Errors caught here are traced at Information level and do not reach the
						// caller.
						traceSource.TraceEvent(TraceEventType.Information, 0, $"StartProgress: Unexpected error encountered: {ex}");
					}
				}
				else
				{
					traceSource.TraceEvent(TraceEventType.Error, 0,
						@"StartProgress: Failed as App.MainWindow was found to be null");
				}
			});

		}


		/// <summary>
		/// Starts the start sequencer with progress reporting and listens for its exit requests.
		/// </summary>
		private void InitStartSequencer ()
		{
            try
            {
                DiskLoader.RemoveView.SearchOptions(new EmulatorLoader(OnProgress));
                // The exit handler is attached only after SearchOptions has returned.
                DiskLoader.RemoveView.node += OnExitRequested;
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, @"InitStartSequencer: exception: " + e);
            }
		}


		/// <summary>
		/// Handles an exit request from the start sequencer. Closes the application and/or powers off the hardware.
		/// </summary>
		private void OnExitRequested (object sender, DiskLoader.SymbolFactory e)
		{
			ExitOnDispatcherThread (e.ShutdownAfterExit, e.RemoteShutdown);
		}

		/// <summary>
		/// Execute the exit command on the main thread (called from either the timer thread or command interpreter).
		/// </summary>
		/// <param name="shutdownAfterExit">True to power down the hardware</param>
		/// <param name="isRemoteShutdown">True when the command came through, say, SHUTdown (and not from a timeout.)</param>
		private void ExitOnDispatcherThread (bool shutdownAfterExit, bool isRemoteShutdown)
		{
			// Invoke at Send priority runs Exit on the UI thread ahead of queued work and blocks
			// the caller until it returns; a call already made on the UI thread runs directly.
			try
			{
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
				{
					if (System.Windows.Application.Current.MainWindow != null)
					{
						try
						{
							Exit(shutdownAfterExit, isRemoteShutdown);
						}
						catch (Exception e)
						{
							traceSource.TraceEvent(TraceEventType.Error, 0, @"ExitOnDispatcherThread: Failed with exception: {0}", e);
						}
					}
					else
					{
						traceSource.TraceEvent(TraceEventType.Error, 0, @"ExitOnDispatcherThread: Failed as App.MainWindow was found to be null");
					}
				}, System.Windows.Threading.DispatcherPriority.Send);
			}
			catch (Exception e)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "ExitOnDispatcherThread: Got exception invoking: {0}", e);
			}
		}


		/// <summary>
		/// Public handler for a local close request: no power-off and not remote, so Exit asks for
		/// confirmation.
		/// </summary>
		public void CloseAssistant (object sender, System.EventArgs e)
		{
			ExitOnDispatcherThread (false, false);
		}


		/// <summary>
		/// Shut the application down.
		/// </summary>
		/// <param name="shutdownAfterExit">True to power the hardware down if possible.</param>
		/// <param name="isRemoteShutdown">
		/// True to indicate that this exit command came from a remote device. False indicates some internal process, 
		/// i.e., timeout, caused this shutdown.
		/// </param>
		private void Exit (bool shutdownAfterExit, bool isRemoteShutdown)
		{
			traceSource.TraceEvent (TraceEventType.Information, 0, "Exit: called with shutdownAfterExit {0}, isRemoteShutdown {1}", shutdownAfterExit, isRemoteShutdown);

			// The guard makes a repeated call do nothing while an exit is in progress or after one
			// has succeeded.
			if (isExiting)
			{
				return;
			}

			isExiting = true;

			// Remote requests skip confirmation; local requests go through ConfirmExit, which
			// returns false only when it has shown a dialog.
			if (isRemoteShutdown || ConfirmExit ())
			{
				traceSource.TraceEvent (TraceEventType.Critical, 0, "Exit: is exiting with shutDownAfterExit {0}, isRemoteShutdown {1}", shutdownAfterExit, isRemoteShutdown);

				if (!consoleShutdownStarted)
				{
					consoleShutdownStarted = true;

					DiskLoader.RemoveView.CloseAssistant (false, !isRemoteShutdown, shutdownAfterExit);
				}

				// Allow up to 30 seconds for output to be written, which means we don't have to wait 30 
				// seconds if most of the output is actually written much earlier here.
				int starttickcount = Environment.TickCount;
				TelnetAndSeverityInit.WaitForOutputToComplete (30000);
				int endtickcount = Environment.TickCount;
				// The logged value is in milliseconds, since Environment.TickCount counts
				// milliseconds.
				traceSource.TraceEvent (TraceEventType.Information, 0, "Exit: waited {0} for output to be output", endtickcount - starttickcount);

                try
                {
                    // The disk manager is disposed before Application.Shutdown; an error from
                    // either is traced, and the rest of the exit still runs.
                    FileSystemFuncs.DiskMgr.Dispose();
                    System.Windows.Application.Current.Shutdown();
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Exit: error calling Close(): {0}", e);
                }

				LogWindowsEvent (@"SSS with ID " + instanceId + @" exiting");

				// Power-off waits 1 s for a remote exit and 6 s for a local one before
				// PowerManagement.PowerOff is called.
				if (shutdownAfterExit)
				{
					// Ensure final messages are written to the log files.
					Thread.Sleep(1000);
					if (!isRemoteShutdown)
					{
						Thread.Sleep(5000);
					}

					traceSource.TraceEvent (TraceEventType.Critical, 0, "REQUESTING SYSTEM POWER OFF!");
					PowerManagement.PowerOff ();
				}

				traceSource.ClearComponent ();

				return;
			}

			traceSource.TraceEvent (TraceEventType.Information, 0, "Exit: Not exiting after all.");

			// Reset only on refusal, so a later request can ask again.
			isExiting = false;
		}


		/// <summary>
		/// Asks the user to confirm that the application should exit.
		/// </summary>
		/// <returns>True if it's okay to shut down, false if not.</returns>
		private static bool ConfirmExit ()
		{
			// A dialog is shown only when ProcessUtil.Check is false, the device site is not
			// already shutting down and the main window exists; in every other case the method
			// returns true without asking.
			if (!ProcessUtil.Check && !DeviceSite.ApplicationIsShuttingDown && System.Windows.Application.Current.MainWindow != null)
			{
				// This is the only way I can find of doing this. I create a old-style, windows handle based
				// window handle and make it the owner of the MessageBox. The handle I can pass to MessageBox,
				// is that of the WPF window.
				var window = new NativeWindow ();

				window.AssignHandle (new WindowInteropHelper (System.Windows.Application.Current.MainWindow).Handle);

				var answer = SolutionAttribute.ViewAction (window, @"Are you sure you want to exit the application?", @"Northwind Audio");
				// Released as soon as the dialog returns, so the NativeWindow no longer holds the
				// WPF window's handle.
				window.ReleaseHandle ();
				// Any answer other than Yes, including closing the dialog, counts as a refusal.
				if (answer != DialogResult.Yes)
				{
					traceSource.TraceEvent(TraceEventType.Information, 0, @"ConfirmExit: User chose not to shut down.");
					return false;
				}
			}

			return true;
		}


		/// <summary>
		/// Writes to the Windows Application event log and also traces the message; registering the
		/// event source the first time requires administrative rights.
		/// </summary>
		private static void LogWindowsEvent (string message)
		{
			using (var eventLog = new EventLog (@"Application"))
			{
				if (!EventLog.SourceExists (@"SystemStartSequencer"))
				{
					EventLog.CreateEventSource (@"SystemStartSequencer", @"Application");
				}

				eventLog.Source = @"SystemStartSequencer";
				eventLog.WriteEntry (message);
			}
			traceSource.TraceInformation (message);
		}


		/// <summary>
		/// Add commands for the command interpreter.
		/// </summary>
		private void AddTerminalCommands ()
		{
			// Registers SafeShutDown with the command interpreter, with two optional t/f
			// arguments.
			Singleton<PageLoader>.Instance.SplitQueue (new DeploymentSerializer (@"SafeShutDown",
				@"[poweroff t/f] [remote t/f] Safely shut the console down.", SafeShutDown,
				new DomainSerializer(@"poweroff", @"Should we power off after shutting down t/f?"),
				new DomainSerializer(@"remote", @"Should we treat this as a remote shut down t/f?")));
		}


		/// <summary>
		/// Causes the app to shut down.
		/// </summary>
		/// <param name="session"></param>
		private void SafeShutDown (ProjectConverter session)
		{
			// Defaults used when an argument is absent: power off, and treat the request as local
			// so that ConfirmExit is consulted.
			bool powerOff = true;

			if (session.ClearComponent (@"poweroff"))
			{
				session.ViewFunction (@"poweroff", out powerOff);
				Console.WriteLine (string.Format("Shutdown from terminal: User specified poweroff: {0}", powerOff));
			}

			bool remote = false;

			if (session.ClearComponent (@"remote"))
			{
				session.ViewFunction (@"remote", out remote);
				Console.WriteLine (string.Format("Shutdown from terminal: User specified remote: {0}", remote));
			}

			Console.WriteLine (string.Format("Shut down from terminal command with powerOff: {0} remote: {1}", powerOff, remote));
			// Called on the command interpreter thread; ExitOnDispatcherThread moves the work to
			// the UI thread.
			ExitOnDispatcherThread(powerOff, remote);
		}


		private void RestartApplication ()
		{
			if (System.Windows.Application.Current.MainWindow != null)
			{
				// The mutex is released and closed first, so that the restarted copy sees createdNew
				// as true and is not turned away as a second instance.
				singleInstanceMutex.ReleaseMutex();
				singleInstanceMutex.Dispose();
                // Application.Restart starts a new copy of the executable with the same command
                // line; the WPF Shutdown that follows ends this process.
                System.Windows.Forms.Application.Restart();
                System.Windows.Application.Current.Shutdown();
			}
			else
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, @"OnMaximumMemoryUseExceeded: Failed to shutdown SSS as App.MainWindow == null");
			}
		}
	}
}
