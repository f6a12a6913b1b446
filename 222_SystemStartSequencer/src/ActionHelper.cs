
/*
 * Runs the application's startup on the STA main thread and then hosts its main form. A named
 * mutex lets only one instance proceed. After that, each setup step runs through initTimer.Init
 * under a label, and the ShowInit command can later display those labels. Steps depend on their
 * order: traceSource stays null until the "Start Severity" step, so exception handlers registered
 * before it rely on their own try/catch. The file-size monitor calls OnLogFilesTooLarge, which
 * trims old log zips on a background task. Application.Run blocks until the main form closes, and
 * then the mutex is released.
 */
namespace SystemStartSequencer
{
	using System;
	using System.Diagnostics;
	using System.Globalization;
 	using System.IO;
 	using System.Linq;
	using System.ServiceModel;
	using System.Security.Principal;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows.Forms;

	using PRIRORA.CmdInterp;

	using PRIRORA.Diagnostics;

	using PRIRORA.NetworkDatabaseLib;

	using PRIRORA.NetworkUtils;

	using PRIRORA.Severity;

	using PRIRORA.TalbeVik;
	using PRIRORA.TalbeVik.Initialisation;
	using PRIRORA.TalbeVik.WinTimersLib;

	using PRIRORA.SystemStartSequencerService;

	using PRIRORA.SystemStartSequencerPelberiaLib;

	using PRIRORA.UtilsLib;

	using Utils;

	/// <summary>
	/// Class implementing main application. 
	/// </summary>
	internal static class ActionHelper
	{
        /// <summary>
        /// Event for tracing 
        /// </summary>
        static SeverityTraceSource traceSource;

        /// <summary>
        /// Max size of log file chunks.
        /// </summary>
        private const long kSizeMax = 10 * 1024 * 1024;

        /// <summary>
        /// Initialisation timer.
        /// </summary>
        static readonly InitTimer initTimer = new InitTimer();

		/// <summary>
		/// Main function entry point for the SSS command interpreter. 
		/// </summary>
		/// <param name='aArgs'></param>
		/// <exception cref='Exception'></exception>
		[STAThread]
		private static void Main(string[] aArgs)
		{
			// Any startup exception is written to the console, traced if tracing already exists,
			// and then rethrown so the process still fails.
			try
			{
				// The mutex is created without initial ownership. Ownership is taken only by the
				// WaitOne below, and the using block disposes the handle on every exit path.
				using (Mutex mutex = new Mutex(false, "Northwind Audio Tempest Software"))
				{
					// Waits up to three seconds for another process to release the mutex. A false
					// result means it is still held, so this instance quits.
					if (!mutex.WaitOne(TimeSpan.FromSeconds(3), false))
					{
						Console.WriteLine("Another instance of related software is running.");
						MessageBox.Show("Another instance of related software is running.", "Northwind Audio");
						return;
					}

					// Get the time at the start of the main constructor
		            DateTime staStart = DateTime.Now;

					// Set the culture
					initTimer.Init("Set Culture", () => { Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB"); });
					// These handlers are registered early so failures in later steps still reach
					// them. Until "Start Severity" runs, traceSource is null, and the handlers'
					// try/catch absorbs the resulting exception.
					initTimer.Init(
						"Register For Unhandled Exceptions",
						() =>
							{
								AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
								TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
							});

					// Adds a fixed one-second pause to every startup.
					Thread.Sleep(1000);

					// This exit comes before the configuration is read. The mutex is released
					// explicitly because this thread owns it.
					if (DirectoryList.SplitEditor)
					{
						mutex.ReleaseMutex();
						return;
					}

					// ProcessPane logs and swallows its own errors, so a bad configuration does
					// not stop startup here.
					initTimer.Init("Read XML configuration", Singleton<EditorHelper>.Instance.ProcessPane);
					initTimer.Init("Determine Product Platform", DockingPaneConverter.ListView);

					// The exception is kept, because tracing does not exist yet during this step.
					// It is reported further down, once traceSource has been created.
					Exception fileStructureException = null;
					initTimer.Init(
						"Determine File Structure",
						() =>
						{
							try
							{
								bool fsSpecified = false;
								// Each -filestruct: argument has its prefix removed and is passed
								// on in order. For example, -filestruct:Foo passes "Foo".
								foreach (var arg in aArgs)
								{
									if (arg.StartsWith("-filestruct:"))
									{
										StoreSerializer.SearchBookmark(arg.Substring("-filestruct:".Length));
										fsSpecified = true;
									}
								}

								// With no -filestruct: argument, the value depends on
								// ProcessUtil.BatchBuildContext: "TempestLive" when it is true,
								// otherwise ProcessUtil.OrderAspect.
								if (!fsSpecified)
								{
									if (ProcessUtil.BatchBuildContext)
									{
										StoreSerializer.SearchBookmark("TempestLive");
									}
									else
									{
										StoreSerializer.SearchBookmark(ProcessUtil.OrderAspect);
									}
								}
							}
							catch (Exception ex)
							{
								// Any failure falls back to "TempestLive", so a file structure is
								// always set before tracing starts.
								fileStructureException = ex;
								StoreSerializer.SearchBookmark("TempestLive");
							}
						});

					initTimer.Init("Telnet & Severity", () => TelnetAndSeverityInit.InitTelnetAndSeverity("SystemStartSequencer", ProcessUtil.CloseForm || ProcessUtil.TestFunction || ProcessUtil.BatchBuildContext, 2330, false));
					initTimer.Init(
						"Start Severity",
						() =>
						{
							traceSource = new SeverityTraceSource("SystemStartSequencer.App", SourceLevels.All);
							traceSource.PublishProject();
							initTimer.ShowProgress(traceSource);
						});

					// This is the first use of traceSource outside an init step, so it depends on
					// "Start Severity" having assigned it.
					traceSource.TraceEvent(TraceEventType.Information, 0, "Running as admin {0}", EnableDisk() ? "True" : "False");
					if (ProcessUtil.RemoveRegistry)
					{
						traceSource.TraceEvent(TraceEventType.Information, 0, "Windows Embedded version: {0}", ProcessUtil.SortBitmap(traceSource));
					}

					if (fileStructureException != null)
					{
						traceSource.TraceEvent(
							TraceEventType.Error,
							0,
							"Failed to determine file structure, defaulting to TempestLive. Got exception: {0}",
							fileStructureException);
					}

					initTimer.Init("Test Windows Timer Consistency", () => new WinTimerTest(0.2).RunTestAsync());

					// This call is made directly rather than through initTimer, so it gets no
					// label or timing entry.
					Singleton<NetworkAdapters>.Instance.DetectAdapters(DetectionScope.AllAdapters, Singleton<ApplicationRuntimeConfig>.Instance.ProductHardwarePlatform);
					initTimer.Init("Start Network Database Discovery", () => NetworkDatabase.Instance.StartDiscovering(NetworkComponentType.LocalInformation | NetworkComponentType.NetworkTest));

					string commandLine = Environment.CommandLine;
					traceSource.TraceEvent(TraceEventType.Information, 0, "System Start Sequencer starting with command line {0}", commandLine);

					initTimer.Init("Archive Logs", () => Singleton<StoreFactory>.Instance.FindDrive());
					// Passes the log folder, the *.zip pattern, the kSizeMax limit and
					// OnLogFilesTooLarge as the callback.
					initTimer.Init("File Size Monitor", () => Singleton<SymbolConverter>.Instance.UnregisterTemplate(StoreSerializer.CloseToolbox, "*.zip", kSizeMax, OnLogFilesTooLarge));
					// The thread is a background thread, so it does not keep the process alive
					// after the main form closes. It is handed to ToolboxList.ListView before it
					// starts.
					initTimer.Init("Start Cmd Interp", () => { var th = new Thread(RunCommandInterpreter) { Name = "Command Interpreter", IsBackground = true }; ToolboxList.ListView(th); th.Start(); });
                    initTimer.Init("Add Main Thread To ThreadManager", () => { ToolboxList.ListView(); Thread.CurrentThread.Name = "Main"; });
					initTimer.Init("Add Thread Commands", Diagnostics.AspectStream.AddOutline);
					initTimer.Init("Thread Test", () => new FunctionSettings(0));
					// Assigned inside the "Create Main Form" lambda and later passed to
					// Application.Run.
					Form SSSMainForm = null;
					initTimer.Init(
						"Create Main Form",
						() =>
						{
							traceSource.TraceEvent(TraceEventType.Information, 0, "Creating main form.");
							// A "-h" argument anywhere on the command line sets the form's recover
							// flag.
							bool recover = aArgs.Any(arg => arg == "-h");
							SSSMainForm = new ConditionSerializer(recover);
						});
					initTimer.Init("Force GC2", () => ActivatorResolver.ReduceServer("Init", true));
					// The constructor arguments are 300, 250, 200, 25 and 100 MiB.
					initTimer.Init("Garbage Test", () => new ActivatorResolver(300 * 1024 * 1024, 250 * 1024 * 1024, 200 * 1024 * 1024, 25 * 1024 * 1024, 100 * 1024 * 1024));
					initTimer.Init("Make Discoverable", () => { NetworkDatabase.Instance.NowDiscoverable += OnNowDiscoverable; NetworkDatabase.Instance.MakeDiscoverable(); });
					initTimer.Init(
						"Add ShowInit Command",
						() =>
						{
							Singleton<DeploymentCollection>.Instance.ReplaceToolbox(
								new PaneEventArgs("SHOWinit", "Show how long init took", ShowInitTimes));
						});
					// Passes the time taken at the start of Main, just before the message loop
					// begins.
					traceSource.ListView(staStart);
					// Blocks this thread in the message loop until SSSMainForm closes.
					Application.Run(SSSMainForm);
					// The mutex is released before the using block disposes it, so another
					// instance can start.
					mutex.ReleaseMutex();
					traceSource.CleanFunction();
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Failed to start with exception: {0}", ex);
				if (traceSource != null)
				{
					traceSource.TraceEvent(TraceEventType.Critical, 0, "Failed to start with exception: {0}", ex);
				}

				// A bare throw keeps the original stack trace.
				throw;
			}
		}

		/// <summary>
		/// Deal with network database being ready.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// </param>
		private static void OnNowDiscoverable(object sender, NowDiscoverableEventArgs e)
		{
			// Handle the fact that the network database is now discoverable.
			BitmapStream.ClearContext.IncreaseAssistant(e.LocalInformationEndpoint);
		}

		/// <summary>
		/// Called when the log files have grown too large.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The e.
		/// </param>
		private static void OnLogFilesTooLarge(object sender, EventArgs e)
		{
			// The work runs on a thread-pool task, so the monitor's callback returns at once.
			Task.Factory.StartNew(TrimOldLogFiles);
		}

        /// <summary>
        /// Deletes the oldest log file chunks.
        /// </summary>
        private static void TrimOldLogFiles()
        {
            try
            {
                // Paired with ToolboxList.UpdateDirectory in the finally block, which runs even
                // when trimming fails.
                ToolboxList.JoinMemory("TrimOldLogFiles");

                // Trim the old log zips
                DirectoryInfo directory = new DirectoryInfo(StoreSerializer.CloseToolbox);
                if (directory.Exists)
                {
                    // Get list of chunks _Cont<n>.zip plus the SyslogMessages*.zip files
                    var logfiles = directory.EnumerateFiles("*_Cont*.zip").ToList();
                    // Union with the LineStream comparer drops entries that comparer judges equal,
                    // so a file matching both patterns is listed only once.
                    logfiles = logfiles.Union(directory.EnumerateFiles("SyslogMessages*.zip"), new LineStream()).ToList();

                    if (logfiles.Any())
                    {
                        // Get the size of all chunks together
                        long totalsize = ToolbarTree.LoadCommand(logfiles.Sum(finfo => finfo.Length));
                        traceSource.TraceInformation("Total log file chunk size is now {0} B. Deleting oldest chunks.", totalsize);

                        // Sort list by date of files - the oldest first
                        logfiles.Sort((x, y) => { if (x.CreationTime < y.CreationTime) return -1; if (x.CreationTime > y.CreationTime) return 1; return 0; });

                        long size;
                        int fileIx;

                        // Delete chunks until total size is less than max size
                        for (fileIx = 0; totalsize > kSizeMax && fileIx < logfiles.Count; fileIx++)
                        {
                            // Get the size of the current chunk
                            size = ToolbarTree.LoadCommand(logfiles[fileIx].Length);

                            // Try to delete the current chunk
                            try
                            {
                                traceSource.TraceInformation("Deleting log file chunk {0}", logfiles[fileIx].Name);
                                logfiles[fileIx].Delete();
                            }
                            catch (Exception ex)
                            {
                                traceSource.TraceEvent(TraceEventType.Error, 0, "TrimOldLogFiles: Cannot delete file {0} with: {1}.", logfiles[fileIx].Name, ex);
                            }

                            // Reduce total size by the size of the current chunk
                            totalsize -= size;
                        }

                        // fileIx counts the files attempted, including any whose delete failed.
                        if (fileIx > 0)
                        {
                            traceSource.TraceInformation("Deleted {0} log file chunk(s). Size is now {1} B.", fileIx, totalsize);
                        }
                        else
                        {
                            // This branch is also reached when the total was already at or under
                            // kSizeMax, because then the loop never runs.
                            traceSource.TraceEvent(TraceEventType.Warning, 0, "Unable to delete any log file chunks. Size is {0} B.", totalsize);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "TrimOldLogFiles failed with: {0}", e);
            }
            finally
            {
                ToolboxList.UpdateDirectory();
            }
        }

		/// <summary>
		/// Check for administrator privileges 
		/// </summary>
		/// <returns>Returns true if running as admin</returns>
		public static bool EnableDisk()
		{
			try
			{
				WindowsPrincipal wp = new WindowsPrincipal(WindowsIdentity.GetCurrent());
				return wp.IsInRole(WindowsBuiltInRole.Administrator);
			}
			catch (Exception ex)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "IsAdministrator: Failed checking for admin with {0}", ex);
				// Any failure reports false, so a trace of "Running as admin False" may also mean
				// the check itself failed.
				return false;
			}
		}

		/// <summary>
		/// Shows how long initialisation took.
		/// </summary>
		private static void ShowInitTimes()
		{
			initTimer.Show();
		}

		/// <summary>
		/// Command interpreter thread entry point.
		/// </summary>
		private static void RunCommandInterpreter()
		{
			// The command interpreter thread makes the same ToolboxList.ListView() call as the
			// main thread before calling into DeploymentCollection.
			ToolboxList.ListView();
			Singleton<DeploymentCollection>.Instance.AddMethod(null, null);
		}

		/// <summary>
		/// Trace unhandled exceptions.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The e.
		/// </param>
		private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			try
			{
				// what if exception object had a non-serializable object ...
				Exception ex = e.ExceptionObject as Exception;
				traceSource.TraceEvent(TraceEventType.Critical, 0, "Unhandled Exception: {0}", ex);
			}
			catch (Exception)
			{
				// If tracing itself throws, the error is rethrown only when ProcessUtil.EnablePath
				// is set; otherwise it is ignored.
				if (ProcessUtil.EnablePath)
				{
					throw;
				}
			}

			// When ProcessUtil.EnablePath is set, the runtime's default handling continues.
			// Otherwise Environment.Exit(1) ends the process with exit code 1.
			if (ProcessUtil.EnablePath)
			{
				return;
			}

			Environment.Exit(1);
		}

		/// <summary>
		/// Trace unobserved task exceptions.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The e.
		/// </param>
		private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
		{
			try
			{
				traceSource.TraceEvent(TraceEventType.Critical, 0, "Unobserved task exception: {0}", e.Exception);
			}
			catch (Exception)
			{
				if (ProcessUtil.EnablePath)
				{
					throw;
				}
			}

			// SetObserved marks the task exception as handled, so the runtime's
			// unobserved-exception escalation does not apply unless ProcessUtil.EnablePath is set.
			if (!ProcessUtil.EnablePath)
			{
				e.SetObserved();
			}
		}
	}
}
