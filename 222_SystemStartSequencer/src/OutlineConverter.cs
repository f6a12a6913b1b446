using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib.Strings;
using SystemStartSequencerService;

namespace SystemStartSequencer
{
    /// <summary>
    /// Supervises one configured program. Start, stop and attach all serialize on this instance's
    /// lock.
    /// </summary>
    public class OutlineConverter : LineFactory, IDisposable
    {
        #region SeverityTraceSource Setup.

        /// <summary>The severity source.</summary>
	        private static readonly SeverityTraceSource Severity = new SeverityTraceSource("RunnableProcess", SourceLevels.Information);

        #endregion SeverityTraceSource Setup.

        #region Constructors and Destructors

        public OutlineConverter(string fileName, string startArguments, bool redirect, SelectionInfo info)
        {
            FileName = fileName;
            Arguments = startArguments;
            // GetProcessesByName takes the name without path or extension: "C:\x\app.exe" gives
            // "app".
            ProcessName = Path.GetFileNameWithoutExtension(fileName);
            redirectOutput = redirect;
            runnableInfo = info;
            started = false;
        }

        #endregion

        #region Constants

        /// <summary>5s in milliseconds.</summary>
        private const int StartWaitTimeout = 5000;

        /// <summary>5s in milliseconds.</summary>
        private const int StopWaitTimeout = 5000;

		/// <summary>
		/// Optional command line argument added to a process to indicate it has already been
		/// restarted.
		/// </summary>
		private const string RestartFlag = " -R";

        #endregion

        #region Fields

        /// <summary>Flag set when we have started.</summary>
        private bool started;

        /// <summary>Configured runnable process object.</summary>
        private Process process;

        /// <summary>Configured dump runnable process object.</summary>
        private Process dumpProcess;

        /// <summary>Name of the stack dump process.</summary>
        private string dumpProcessName;

        /// <summary>The stack dump result.</summary>
		private List<string> dumpResult;

		/// <summary>Guards access to the stack dump result.</summary>
		private readonly object dumpResultLock = new object();

		/// <summary>Configured GC dump runnable process object.</summary>
        private Process gcDumpProcess;

        /// <summary>Name of the gc dump process.</summary>
        private string gcDumpProcessName;

        /// <summary>Flag to redirect output and errors.</summary>
        private readonly bool redirectOutput;

        /// <summary>The runnable information.</summary>
        private readonly SelectionInfo runnableInfo;

        /// <summary>
        /// The working directory.
        /// </summary>
        private string workingDirectory;

        /// <summary>
        /// The file name to start.
        /// </summary>
        private string fileName;

        /// <summary>
        /// The start up command line arguments.
        /// </summary>
        private string arguments;

        /// <summary>
        /// The name of the process.
        /// </summary>
        private string processName;

        #endregion

        #region Public Events

        /// <summary>Event to notify when something happens in the start.</summary>
        public event EventHandler lineLength;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the working directory.
        /// </summary>
        public string WorkingDirectory
        {
            get
            {
                return workingDirectory;
            }

            set
            {
                workingDirectory = value;
            }
        }

        /// <summary>Gets or sets the file name to start.</summary>
        public string FileName
        {
            get
            {
                return fileName;
            }

            // Fixed at construction, so ProcessName always stays derived from it.
            private set
            {
                fileName = value;
            }
        }

		/// <summary>Gets or sets the start up command line arguments.</summary>
		private string Arguments
		{
			get
			{
				return arguments;
			}

			set
			{
				arguments = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the process.
		/// </summary>
		private string ProcessName
		{
            get
            {
                return processName;
            }

            set
            {
                processName = value;
            }
        }

		/// <summary>
		/// Gets a value indicating whether the process is running.
		/// </summary>
		/// <value>
		/// True if running.
		/// </value>
		/// <exception cref="SystemException">Impossible to get runner state.</exception>
		public bool OpenDirectory
        {
	        get
	        {
		        lock (this)
		        {
                    if (process == null)
                    {
                        return false;
                    }

			        // Before Start has run, the Process has no OS process, and HasExited would
			        // throw. Not yet started counts as running, so HasExited is read only after a
			        // start or attach.
			        return !started || !process.HasExited;
		        }
	        }
        }

        #endregion

        #region Public Methods

        /// <summary>Method to add a command line argument to a runnable process.</summary>
        /// <param name="arg">   Command line argument to add.</param>
        public void DisableCondition(string arg)
        {
	        // The leading space keeps one space before each added token. Adding an argument that
	        // is already present leaves Arguments unchanged.
	        arg = " " + arg;
			if (!(Arguments + " ").Contains(arg + " "))
			{
				Arguments += arg;
			}

			Severity.TraceEvent(
				TraceEventType.Information,
				0,
				"SetCommandLineArg: Added command line arg" +
				arg +
				" to start up command line arguments, they are now " +
				Arguments);
        }

        /// <summary>Method to remove a command line argument from a runnable process.</summary>
        /// <param name="arg">   Command line argument to remove.</param>
        public void SearchSymbol(string arg)
        {
            arg = " " + arg;

			string padded = Arguments + " ";
			if (padded.Contains(arg + " "))
            {
	            // Replace removes every occurrence of the token, not just the first.
	            while (padded.Contains(arg + " "))
	            {
		            padded = padded.Replace(arg + " ", " ");
	            }

	            Arguments = padded.Substring(0, padded.Length - 1);
            }

			Severity.TraceEvent(
				TraceEventType.Information,
				0,
				"RemoveCommandLineArg: Removed command line arg" +
				arg +
				" from start up command line arguments, they are now " +
				Arguments);
		}

        /// <summary>Method to show the runnable process properties.</summary>
        /// <param name="prefix">   Prefix for all output.</param>
        public void OpenResource(string prefix)
        {
	        Console.WriteLine("{0}Working Directory {1}", prefix, WorkingDirectory);
	        Console.WriteLine("{0}File Name {1}", prefix, FileName);
	        Console.WriteLine("{0}Arguments \"{1}\"", prefix, Arguments);
	        Console.WriteLine("{0}Process Name {1}", prefix, ProcessName);
            Console.WriteLine("{0}Redirect Output {1}", prefix, redirectOutput);
            Console.WriteLine("{0}Started {1}", prefix, started);
            Console.WriteLine("{0}Is Running {1}", prefix, OpenDirectory);
			Console.WriteLine("{0}Metrics:", prefix);
			// Metrics are indented one level deeper than the fields above.
			runnableInfo.RegisterForm("  " + prefix);
        }

		/// <summary>Method to start a runnable process.</summary>
		public void TestCommand()
		{
			StartOrRestart(false);
		}

		/// <summary>Method to restart a runnable process.</summary>
		public void ReplaceDatabase()
		{
			StartOrRestart(true);
		}

		/// <summary>Method to start or restart a runnable process.</summary>
		/// <param name="restart">   Flag to indicate if this is a restart.</param>
		/// <exception cref="SystemException">File not found.</exception>
		private void StartOrRestart(bool restart)
        {
	        // Lock all start, stop and attach requests.
	        lock (this)
	        {
		        try
		        {
			        if (process != null)
			        {
				        // Any previous process is stopped first, so this instance never tracks
				        // two. That can block for up to StopWaitTimeout before a kill.
				        DisconnectPane();
			        }

					// Restarted is never cleared here, so RestartFlag is appended once at most,
					// however many restarts follow.
					if (!runnableInfo.Restarted && restart)
					{
						runnableInfo.Restarted = true;
						Arguments += RestartFlag;
					}

					process = new Process();

					ProcessStartInfo startInfo = new ProcessStartInfo
					{
						CreateNoWindow = true,
						UseShellExecute = false,
						FileName = FileName,
						WindowStyle = ProcessWindowStyle.Hidden,
						Arguments = Arguments,
						RedirectStandardOutput = redirectOutput,
						RedirectStandardError = redirectOutput,
						RedirectStandardInput = false
					};

			        if (!string.IsNullOrWhiteSpace(WorkingDirectory))
			        {
				        startInfo.WorkingDirectory = WorkingDirectory;
			        }

					Severity.TraceEvent(
						TraceEventType.Information,
						0,
						"Start: {0} process with name \"{1}\" in working directory \"{2}\"",
						restart ? "restarting" : "starting",
						FileName,
						WorkingDirectory);

					process.StartInfo = startInfo;
					process.OutputDataReceived += ErrorDataReceived;
					process.ErrorDataReceived += OutputDataReceived;
					try
					{
						process.Start();
					}
					catch
					{
						// A launch that fails leaves nothing to track.
						process.Dispose();
						process = null;
						throw;
					}

					// BeginErrorReadLine and BeginOutputReadLine throw InvalidOperationException
					// unless the stream was redirected, so they run only with redirectOutput.
					if (redirectOutput)
					{
						// Start redirecting the standard output and error first so that the processes do not block.
						process.BeginErrorReadLine();
						process.BeginOutputReadLine();
					}

					// Set right after Start so that OpenDirectory begins consulting HasExited.
					started = true;

					int startTime = Environment.TickCount;

					// Wait for process to actually start.
					Process[] procsExisting;
					// Polls the same argument match every 500 ms for up to StartWaitTimeout. If
					// nothing matches in time the start is still logged as done, and no error is
					// raised.
					CleanConfig(out procsExisting, false);

					while (procsExisting.Length == 0 && Environment.TickCount < startTime + StartWaitTimeout)
					{
						Thread.Sleep(500);
						CleanConfig(out procsExisting, false);
					}

					int endTime = Environment.TickCount;
					Severity.TraceEvent(
						TraceEventType.Information,
						0,
						"Start: waited {0}ms for \"{1}\" to {2}",
						endTime - startTime,
						FileName,
						restart ? "restart" : "start");
				}
				catch (Exception e)
				{
					Severity.TraceEvent(
						TraceEventType.Error,
						0,
						"Start: cannot {0} \"{1}\" in working directory \"{2}\" because \"{3}\"",
						restart ? "restart" : "start",
						FileName,
						WorkingDirectory,
						e.Message);
				}
			}
		}

		/// <summary>Method to stop a started runnable process.</summary>
		public void DisconnectPane()
		{
			lock (this)
			{
				// Stop a started runnable process.
				if (process != null)
				{
					// Stop the process.
					if (!process.HasExited)
					{
						Severity.TraceEvent(
							TraceEventType.Information,
							0,
							"Stop: wait for process ID {0}, name {1} to exit",
							process.Id,
							process.ProcessName);

						// Gives the process StopWaitTimeout ms to exit by itself before it is
						// killed.
						WaitForExit(StopWaitTimeout);
						if (!process.HasExited)
						{
							Severity.TraceEvent(
								TraceEventType.Information,
								0,
								"Stop: killing process ID {0}, name {1}",
								process.Id,
								process.ProcessName);

							process.Kill();
						}
					}

					// Dispose of it.
					process.Dispose();
					// Cleared so OpenDirectory reports false and the next start has nothing to
					// stop.
					process = null;
				}
			}

			// Raised outside the lock, and raised even when there was no process to stop.
			RemoveSelection();
		}
		#endregion

		#region Methods

		/// <summary>Method to fire a process changed event.</summary>
		protected virtual void RemoveSelection()
		{
			// The local copy keeps a handler removed between the null test and the call from
			// causing a NullReferenceException.
			var changeWindow = lineLength;
			// ReSharper disable once PossiblyImpureMethodCallOnReadonlyVariable
			changeWindow?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Method to attach to an existing process that the runnable wants to run.
		/// </summary>
		/// <param name="existing">   Process to attach to.</param>
		private void Attach(Process existing)
		{
			Severity.TraceEvent(
				TraceEventType.Information,
				0,
				"Attach: attach to process ID {0} name \"{1}\"",
				existing.Id,
				existing.ProcessName);

			// Lock all start, stop and attach requests.
			lock (this)
			{
				// Stop a started runnable process, unless it is the same process.
				if (process != null && process.Id != existing.Id)
				{
					DisconnectPane();
				}
				else if (process != null && process != existing && !process.HasExited)
				{
					// Already tracking this process, so keep the current object and its output.
					existing.Dispose();
					existing = process;
				}

				// Set to inspect an existing process.
				process = existing;
				started = true;
			}

			// Invoke process already running delegate
			ImageResolver.ShowDeployment.OpenResource(runnableInfo.Id);
		}

		/// <summary>Get the command lines of any matching process.</summary>
		/// <param name="processId">   Process ID of matching process.</param>
		/// <param name="commandLines">  [out] Command line of matching process.</param>
		/// <returns>True if it all worked, false if not.</returns>
		private static bool GetCommandLine(int processId, out List<string> commandLines)
		{
			bool allOk = true;

			commandLines = new List<string>();
			try
			{
				// A process that has already exited yields no rows. Callers then see an empty
				// list, not a failure.
				using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select CommandLine from Win32_Process where ProcessId='" + processId + "'"))
				{
					using (ManagementObjectCollection reportEntry = searcher.Get())
					{
						commandLines.AddRange(reportEntry.OfType<ManagementObject>().Select(c => (string)c["CommandLine"]));
					}
				}
			}
			catch (Exception ex)
			{
				Severity.TraceEvent(
					TraceEventType.Error,
					0,
					"GetCommandLine: failed with \"{0}\"",
					ex.Message);
				allOk = false;
			}

			return allOk;
		}

		/// <summary>Get the command line arguments of the specified process.</summary>
		/// <param name="processId">   Process ID of matching process.</param>
		/// <param name="commandLineArgs">  [out] Command line of matching process.</param>
		/// <param name="verbose">  Flag to indicate further logging is required.</param>
		/// <returns>True if it all worked, false if not.</returns>
		private bool GetCommandLineArguments(int processId, out string commandLineArgs, bool verbose = false)
		{
			commandLineArgs = null;
			bool allOk;

			try
			{
				TraceEventType eventType = TraceEventType.Verbose;
				if (verbose)
				{
					eventType = TraceEventType.Information;
				}

				// Try the command line sniffing.
				List<string> processes;
				allOk = GetCommandLine(processId, out processes);

				// Null when WMI returned no row for the Id.
				string commandLine = processes.FirstOrDefault();

				// Get the actual process command line.
				if (!string.IsNullOrWhiteSpace(commandLine))
				{
					// Let's find .exe
					Severity.TraceEvent(
						eventType,
						0,
						"GetCommandLineArguments got \"{0}\"",
						commandLine);

					int index = commandLine.IndexOf(".exe\"", StringComparison.Ordinal);
					// Requires at least one character before ".exe"". An unquoted executable path
					// leaves commandLineArgs null.
					if (index > 0)
					{
						// Skips the closing quote and one separating space. For "C:\app.exe" -a
						// the match is at 7, so argsStart is 7 + 5 + 1 = 13, which yields "-a".
						int argsStart = index + ".exe\"".Length + 1;
						// A command line that ends at the quote, or at the quote and one space,
						// gives an empty string rather than an out-of-range Substring.
						commandLineArgs = argsStart < commandLine.Length ? commandLine.Substring(argsStart) : string.Empty;
					}
				}
			}
			catch (Exception ex)
			{
				Severity.TraceEvent(
					TraceEventType.Error,
					0,
					"GetCommandLineArguments: Failed with {0}",
					ex.Message);
				allOk = false;
			}

			return allOk;
		}

		/// <summary>
		/// Gets the process ID on a successful start or while already running.
		/// </summary>
		/// <param name="matchingProcesses">  [out] Process Object for the process we have just started or which is already running.</param>
		/// <param name="verbose">  Flag to indicate further logging is required.</param>
		/// <returns>True if it all worked, false if not.</returns>
		/// <exception cref="SystemException">An Ignore Exceptions failure has occurred.</exception>
		public bool CleanConfig(out Process[] matchingProcesses, bool verbose = false)
		{
			bool allOk = true;

			// Get list of candidate processes.
			List<Process> processes = new List<Process>();
			Process[] candidates = null;

			try
			{
				TraceEventType eventType = TraceEventType.Verbose;
				if (verbose)
				{
					eventType = TraceEventType.Information;
				}

				Severity.TraceEvent(
					eventType,
					0,
					"GetProcess: for process with name \"{0}\"",
					ProcessName);

				// See what processes we can find with the name and see if their arguments match.
				candidates = Process.GetProcessesByName(ProcessName);
				foreach (Process candidate in candidates)
				{
					if (!candidate.HasExited)
					{
						string commandLine;
						// A failed WMI lookup for any candidate stops the scan. The result is
						// false, and the matches found so far are still returned.
						allOk = GetCommandLineArguments(candidate.Id, out commandLine, verbose);
						if (!allOk)
						{
							break;
						}

						Severity.TraceEvent(
							eventType,
							0,
							"GetProcess: for process with name \"{0}\" found one with args \"{1}\"",
							ProcessName,
							commandLine);

						// A candidate counts as ours only if its arguments equal Arguments
						// exactly, character for character, or both are blank. A null from
						// GetCommandLineArguments (no quoted ".exe" found) matches only when
						// Arguments is blank too.
						if ((string.IsNullOrWhiteSpace(commandLine) && string.IsNullOrWhiteSpace(Arguments)) || commandLine == Arguments)
						{
							Severity.TraceEvent(
								eventType,
								0,
								"GetProcess: for process with name \"{0}\" args match with \"{1}\" so add to list.",
								ProcessName,
								Arguments);

							processes.Add(candidate);
						}
						else if (commandLine != null
							&& !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole
							&& commandLine.Contains("-ssss")
							&& Arguments.Contains("-ssss")
							&& InstanceNumbersMatch(commandLine, Arguments))
						{
							Severity.TraceEvent(
								eventType,
								0,
								"GetProcess: for process with name \"" + ProcessName + "\" the \"-ssss\" arg"
								+ " was found in the monitor command line args and the detected running process"
								+ " args, so replacing all monitor args with detected running process args and"
								+ " adding process to list.");

							// Adopting the running process's arguments makes later matches and
							// restarts use them instead of the configured ones.
							Arguments = commandLine;

							processes.Add(candidate);
						}
						else
						{
							Severity.TraceEvent(
								eventType,
								0,
								"GetProcess: for process with name \"{0}\" args DON'T match with \"{1}\".",
								ProcessName,
								Arguments);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Severity.TraceEvent(
					TraceEventType.Error,
					0,
					"GetProcess: Failed with {0}",
					ex.Message);
				allOk = false;
			}

			// Candidates that are not returned are released here.
			if (candidates != null)
			{
				foreach (Process candidate in candidates.Where(c => !processes.Contains(c)))
				{
					candidate.Dispose();
				}
			}

			// Return the result.
			matchingProcesses = processes.ToArray();

			return allOk;
		}

		/// <summary>
		/// Determines whether the monitor command line args instance number matches that of the
		/// detected command line args instance number.
		/// </summary>
		/// <param name="detected">   Detected command line.</param>
		/// <param name="monitor">  Monitor command line.</param>
		/// <returns>
		/// <c>true</c>
		/// if the detected command line args instance number matches that monitor command line
		/// args instance number else <c>false</c> .
		/// </returns>
		private bool InstanceNumbersMatch(string detected, string monitor)
		{
			// Early exit if neither command line has the instance number flag set.
			if (!detected.Contains("-appInstanceNum:") && !monitor.Contains("-appInstanceNum:"))
			{
				return true;
			}

			int iDetected;
			// Get the DetectedInstanceNum integer.
			if (TryGetInstanceNum(detected, out iDetected))
			{
				int iMonitor;
				// Get the MonitorInstanceNum integer.
				if (TryGetInstanceNum(monitor, out iMonitor))
				{
					if (iDetected == iMonitor)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>Try and extract an instance number out of a command line.</summary>
		/// <param name="commandLine">   Command line to intepret.</param>
		/// <param name="instanceNum">  [out] Integer instance number if it worked.</param>
		/// <returns>True if found it, false if not.</returns>
		/// <exception cref="SystemException">An Ignore Exceptions failure has occurred.</exception>
		private bool TryGetInstanceNum(string commandLine, out int instanceNum)
		{
			if (!commandLine.Contains("-appInstanceNum:"))
			{
				instanceNum = -1;
				return false;
			}

			// The value runs from after the flag up to the next '-'. For "-appInstanceNum: 3 -x"
			// that is " 3 ", trimmed to 3.
			string inst = commandLine.Substring(commandLine.IndexOf("-appInstanceNum:", StringComparison.Ordinal) + "-appInstanceNum:".Length);
			int end = inst.IndexOf("-", StringComparison.Ordinal);
			if (!int.TryParse((end >= 0 ? inst.Substring(0, end) : inst).Trim(), out int i))
			{
				Severity.TraceEvent(
					TraceEventType.Error,
					0,
					"TryGetInstanceNum: The instance number flag was detected on process " + ProcessName + " but unable to read the number into an int");
				instanceNum = -1;
				return false;
			}

			instanceNum = i;
			return true;
		}

		/// <summary>
		/// Discover if there is already an existing process running the <see cref="RestartFlag"/>
		/// argument. If there is then switch our argument in case we restart our process.
		/// </summary>
		/// <returns>True if if worked and we found existing processes.</returns>
		private bool CheckExistingProcessesForRestartFlag()
		{
			Severity.TraceEvent(
				TraceEventType.Information,
				0,
				"CheckExistingProcessesForRestartFlag: check existing \"{0}\" processes for \"{1}\" argument",
				ProcessName,
				RestartFlag);

			bool allOk = true;

			try
			{
				// See what processes we can find.
				foreach (Process candidate in Process.GetProcessesByName(ProcessName))
				{
					if (!candidate.HasExited)
					{
						string commandLine;
						allOk = GetCommandLineArguments(candidate.Id, out commandLine);

						if (!string.IsNullOrWhiteSpace(commandLine) && commandLine.Length >= RestartFlag.Length)
						{
							// Only a command line that ends exactly with RestartFlag counts. For
							// running args "-a -R" the suffix is " -R" and the rest is "-a".
							string subAgent = commandLine.Substring(commandLine.Length - RestartFlag.Length);
							if (subAgent == RestartFlag)
							{
								Severity.TraceEvent(
									TraceEventType.Information,
									0,
									"CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" containing \"{2}\"",
									ProcessName,
									commandLine,
									subAgent);
								// The part before the flag must equal our Arguments exactly. Then
								// Arguments gets the same suffix, so the later CleanConfig sees an
								// exact match and attaches instead of starting a second copy.
								if (commandLine.Substring(0, commandLine.Length - RestartFlag.Length) == Arguments)
								{
									Severity.TraceEvent(
										TraceEventType.Information,
										0,
										"CheckExistingProcessesForRestartFlag: found \"{0}\" with args \"{1}\" which"
										+ " matches our Arguments. Marking as restarted.",
										ProcessName,
										commandLine);

									runnableInfo.Restarted = true;
									Arguments += RestartFlag;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Severity.TraceEvent(
					TraceEventType.Error,
					0,
					"CheckExistingProcessesForRestartFlag: Failed with {0}",
					ex.Message);
				allOk = false;
			}

			return allOk;
		}

		/// <summary>
		/// Test if the process is already running. if so attach to it if not start it.
		/// </summary>
		/// <exception cref="SystemException">Exception to indicate failure.</exception>
		/// <exception cref="InvalidOperationException">
		/// Raised when GetProcesses fails on the
		/// system, or when
		/// no process is associated with this Process components
		/// MainWindowHandle.
		/// </exception>
		public void RemoveControl()
		{
			// Not a restart so see if there is already one running that has the restart argument, if so we
			// do need to restart our application.
			bool allOk = true;
			// Skipped once Restarted is set, because RestartFlag is then already part of
			// Arguments.
			if (!runnableInfo.Restarted)
			{
				allOk = CheckExistingProcessesForRestartFlag();
			}

			// On a failed check nothing is started or attached. A start here could duplicate a
			// running copy that went unseen.
			if (!allOk)
			{
				Severity.TraceEvent(
					TraceEventType.Error,
					0,
					"AttachOrStart: Failed to check existing process for restart flag.");
				return;
			}

			// See what processes we can find.
			Process[] processes;
			allOk = CleanConfig(out processes, true);
			if (!allOk)
			{
				Severity.TraceEvent(
					TraceEventType.Error,
					0,
					"AttachOrStart: Failed to get processes");
				return;
			}

			if (processes.Length != 0)
			{
				Severity.TraceEvent(
					TraceEventType.Information,
					0,
					"AttachOrStart: Found existing process for {0}",
					runnableInfo.Id);

				// Only the first match is attached. Any other matching processes are left as they
				// are.
				Attach(processes[0]);
			}
			else if (started)
			{
				// If it has just been configured to stop and restart then Restart.
				ReplaceDatabase();
			}
			else
			{
				TestCommand();
			}
		}

		/// <summary>Handler for output and error data being received from the runnable process.</summary>
		/// <param name="sender">   Event sender.</param>
		/// <param name="e">  Event arguments.</param>
		private void ErrorDataReceived(object sender, DataReceivedEventArgs e)
		{
			// Data is null when the stream closes, which prints an empty line.
			Console.WriteLine(e.Data);
		}

		/// <summary>Handler for output and error data being received from the runnable process.</summary>
		/// <param name="sender">   Event sender.</param>
		/// <param name="e">  Event arguments.</param>
		private void OutputDataReceived(object sender, DataReceivedEventArgs e)
		{
			Console.WriteLine(e.Data);
		}

		/// <summary>Wait for the runnable process to exit.</summary>
		/// <param name="timeout">   How long to wait for in milliseconds.</param>
		private void WaitForExit(int timeout)
		{
			bool exited = true;

			lock (this)
			{
				if (process != null)
				{
					// The duration is logged whether or not the process had already exited.
					int waitStart = Environment.TickCount;
					if (!process.HasExited)
					{
						// Note WaitForExit times out after 49.7? days, also this will wait for ever
						// if no timeout value is given, so makes sure we do have a timeout.
						exited = process.WaitForExit(timeout);
					}

					int waitEnd = Environment.TickCount;
					Severity.TraceEvent(
						TraceEventType.Information,
						0,
						"Wait for exit for \"{0}\" took {1} success {2}",
						process.ProcessName,
						waitEnd - waitStart,
						exited);
				}
			}
		}

		/// <summary>
		/// Stops the runnable process.
		/// </summary>
		/// <exception cref="InvalidOperationException">
		/// Wait for exit returned before the specified condition was
		/// satisfied.
		/// </exception>
		/// <exception cref="System.ComponentModel.Win32Exception">
		/// An Ignore Exceptions failure has occurred.
		/// </exception>
		public void Dispose()
		{
			// Disposing stops the program. It can wait up to StopWaitTimeout and then kill, and it
			// raises the change event.
			DisconnectPane();
		}

		/// <summary>Handler for output data being received from stack dump process.</summary>
		/// <param name="sender">   Sender.</param>
		/// <param name="e">  Output data received event arguments.</param>
		private void DumpDataReceived(object sender, DataReceivedEventArgs e)
		{
			try
			{
				// After ReplaceSymbol clears dumpResult, late output is dropped here. The null
				// Data that ends each stream is stored as an entry and printed as an empty line.
				lock (dumpResultLock)
				{
					dumpResult?.Add(e.Data);
				}
			}
			catch (Exception ex)
			{
				Severity.TraceEvent(
					TraceEventType.Error,
					0,
					"DumpDataReceived: failed with exception: {0}",
					ex);
			}
		}

		/// <summary>Starts a stack dump process and makes preparations to record its output.</summary>
		/// <exception cref="System.ComponentModel.Win32Exception">
		/// An Ignore Exceptions failure has occurred.
		/// </exception>
		internal void PrintWindow()
		{
			// No stack dump is taken when ProcessBitness is 0 or there is no live process.
			// ReplaceSymbol then only logs that dumpProcess is null.
			if (process != null && !process.HasExited && runnableInfo.ProcessBitness != 0)
			{
				Severity.TraceEvent(
					TraceEventType.Information,
					0,
					"StartStackDump: attempt to attach to process ID {0} name \"{1}\" to get a stack trace",
					process.Id,
					process.ProcessName);

				int cleanStart = Environment.TickCount;

				dumpProcessName = process.ProcessName;
				dumpResult = new List<string>();

				dumpProcess = new Process();

				ProcessStartInfo startInfo = new ProcessStartInfo
				{
					CreateNoWindow = true,
					UseShellExecute = false,
					FileName = runnableInfo.ProcessBitness == AddinResolver.firstAddress ? "StackDumpx86.exe" : "StackDumpx64.exe",
					Arguments = process.Id.ToString(CultureInfo.InvariantCulture),
					RedirectStandardOutput = true,
					RedirectStandardInput = false,
					RedirectStandardError = true
				};

				dumpProcess.StartInfo = startInfo;
				dumpProcess.OutputDataReceived += DumpDataReceived;
				dumpProcess.ErrorDataReceived += DumpDataReceived;
				dumpProcess.Start();

				// Start redirecting the standard output and error first so that the processes do not block.
				dumpProcess.BeginErrorReadLine();
				dumpProcess.BeginOutputReadLine();
				int finishTime = Environment.TickCount;

				Severity.TraceEvent(
					TraceEventType.Information,
					0,
					"StartStackDump: start stack trace took {0}ms",
					finishTime - cleanStart);
			}
		}

		/// <summary>Waits for the asynchronous stack dump process to complete output.</summary>
		/// <exception cref="InvalidOperationException">
		/// Wait for exit returned before the specified condition was
		/// satisfied.
		/// </exception>
		/// <exception cref="System.ComponentModel.Win32Exception">
		/// An Ignore Exceptions failure has occurred.
		/// </exception>
		internal void ReplaceSymbol()
		{
			if (dumpProcess != null)
			{
				int cleanStart = Environment.TickCount;

				// Set asynchronous wait for exit.
				bool exited = dumpProcess.WaitForExit(2000);
				int cleanEnd = Environment.TickCount;
				Severity.TraceEvent(
					TraceEventType.Information,
					0,
					"WaitForStackDumpAndShow: waited {0}ms for stack trace process for \"{1}\" to {2}.",
					cleanEnd - cleanStart,
					dumpProcessName,
					exited ? "complete" : "fail to exit");

				// Kill the process if it has not exited.
				if (!dumpProcess.HasExited)
				{
					dumpProcess.Kill();
				}

				// Dispose of it in any case and reset.
				dumpProcess.Dispose();
				dumpProcess = null;

				// Write the dump results.
				List<string> result;
				lock (dumpResultLock)
				{
					result = dumpResult;
					dumpResult = null;
				}

				Severity.TraceEvent(
					TraceEventType.Information,
					0,
					"#### Stack trace for \"{0}\" starts... ####",
					dumpProcessName);

				if (result != null)
				{
					foreach (string entry in result)
					{
						Console.WriteLine(entry);
					}
				}

				Severity.TraceEvent(
					TraceEventType.Information,
					0,
					"#### Stack trace for \"{0}\" ends. ####",
					dumpProcessName);

				dumpProcessName = null;
			}
			else
			{
				Severity.TraceEvent(
					TraceEventType.Error,
					0,
					"WaitForStackDumpAndShow: cannot wait for dump process as it is null.");
			}
		}

		/// <summary>Starts a GC dump process and makes preparations to record its output.</summary>
		/// <exception cref="System.ComponentModel.Win32Exception">
		/// An Ignore Exceptions failure has occurred.
		/// </exception>
		internal bool SplitPartition()
		{
			bool gcDumpStarted = false;
			// Unlike the stack dump, this needs no ProcessBitness check.
			if (process != null && !process.HasExited)
			{
				Severity.TraceEvent(
					TraceEventType.Information,
					0,
					"StartGcDump: attempt to GC dump process ID {0} name \"{1}\"",
					process.Id,
					process.ProcessName);

				// Without the tool, nothing is started, false is returned, and gcDumpProcess stays
				// as it was.
				if (File.Exists("C:\\PRIRORA\\Utils\\PerfView.exe"))
				{
					int cleanStart = Environment.TickCount;

					// Removing the old log leaves only this run's PerfView output in it.
					if (File.Exists("C:\\PRIRORA\\PerfView.log"))
					{
						File.Delete("C:\\PRIRORA\\PerfView.log");
					}

					// The name uses local time to the second, giving one file per process per
					// second. A second dump within the same second reuses the name.
					string time = process.ProcessName + "_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".gcdump";
					time = Path.Combine("C:\\PRIRORA", time);

					gcDumpProcessName = process.ProcessName;

					gcDumpProcess = new Process();

					ProcessStartInfo startInfo = new ProcessStartInfo
					{
						CreateNoWindow = true,
						UseShellExecute = false,
						FileName = "C:\\PRIRORA\\Utils\\PerfView.exe",
						Arguments = string.Format("/logFile={0} HeapSnapshot {1} {2}", "C:\\PRIRORA\\PerfView.log", process.ProcessName, time),
						RedirectStandardOutput = false,
						RedirectStandardInput = false,
						RedirectStandardError = false
					};

					gcDumpProcess.StartInfo = startInfo;
					gcDumpProcess.Start();

					gcDumpStarted = true;

					int finishTime = Environment.TickCount;

					Severity.TraceEvent(
						TraceEventType.Information,
						0,
						"StartGcDump: start GC dump took {0}ms",
						finishTime - cleanStart);
				}
				else
				{
					Severity.TraceEvent(
						TraceEventType.Information,
						0,
						"StartGcDump: dump utility {0} not found, not doing dump",
						"C:\\PRIRORA\\Utils\\PerfView.exe");
				}
			}

			return gcDumpStarted;
		}

		/// <summary>Waits for the asynchronous GC process to complete output.</summary>
		/// <exception cref="InvalidOperationException">
		/// Wait for exit returned before the specified condition was
		/// satisfied.
		/// </exception>
		/// <exception cref="System.ComponentModel.Win32Exception">
		/// An Ignore Exceptions failure has occurred.
		/// </exception>
		internal void UnregisterDrive()
		{
			if (gcDumpProcess != null)
			{
				int cleanStart = Environment.TickCount;

				// Set asynchronous wait for exit.
				bool exited = gcDumpProcess.WaitForExit(300000);
				int cleanEnd = Environment.TickCount;
				Severity.TraceEvent(
					TraceEventType.Information,
					0,
					"WaitForGcDump: waited {0}ms for GC dump process for \"{1}\" to {2}.",
					cleanEnd - cleanStart,
					gcDumpProcessName,
					exited ? "complete" : "fail to exit");

				// Kill the process if it has not exited.
				if (!gcDumpProcess.HasExited)
				{
					gcDumpProcess.Kill();
				}

				// Dispose of it in any case and reset.
				gcDumpProcess.Dispose();
				gcDumpProcess = null;
				gcDumpProcessName = null;
			}
			else
			{
				Severity.TraceEvent(
					TraceEventType.Information,
					0,
					"WaitForGcDump: cannot wait for dump process as it is null.");
			}
		}

		public void OrderTeltanex()
		{
			try
			{
				if (process == null)
				{
					Console.WriteLine("Can't get memory stats for \"{0}\" as it is not running or we are not attached.", ProcessName);
					return;
				}
				// Process caches its figures after the first read. Refresh makes each call report
				// current values.
				process.Refresh();

				// Process.ToString gives the type name followed by the process name in brackets.
				Console.WriteLine("Memory stats for \"{0}\"", process);
				Console.WriteLine("  Peak physical memory usage: {0}", process.PeakWorkingSet64.GetSizeReadable());
				Console.WriteLine("  Physical memory usage: {0}", process.WorkingSet64.GetSizeReadable());
				Console.WriteLine("  Base priority: {0}", process.BasePriority);
				Console.WriteLine("  Priority class: {0}", process.PriorityClass);
				Console.WriteLine("  User processor time: {0}", process.UserProcessorTime);
				Console.WriteLine("  Privileged processor time: {0}", process.PrivilegedProcessorTime);
				Console.WriteLine("  Total processor time: {0}", process.TotalProcessorTime);
				Console.WriteLine("  PagedSystemMemorySize64: {0}", process.PagedSystemMemorySize64.GetSizeReadable());
				Console.WriteLine("  PagedMemorySize64: {0}", process.PagedMemorySize64.GetSizeReadable());
			}
			catch (Exception ex)
			{
				Severity.TraceEvent(
					TraceEventType.Error,
					0,
					"ShowMemoryStats: Failed to show memory stats for \"{0}\" got exception: {1}",
					ProcessName,
					ex);
			}
		}
        #endregion
    }
}
