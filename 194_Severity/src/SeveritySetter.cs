using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

using PRIRORA.CmdInterp;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32.SafeHandles;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Severity {
	public class ServerTableServerLayout : Singleton<ServerTableServerLayout> {

		/// <summary>
		/// Delete archived log files over 1 GByte
		/// </summary>
		private const long MaxArchiveSize = 1073741824;
	
		/// <summary>
		/// The name of the .cfg file in which the "automatically also send
		/// tracesources which are marked as not for console on development
		/// systems to the attached console.
		/// </summary>
		private const string SettingsName = "SeveritySettings";

		/// <summary>
		/// Win32 error code for a sharing violation
		/// </summary>
		private const int ErrorSharingViolation = 32;
	
		/// <summary>
		/// The trace source for debugging our severity setter
		/// </summary>
		private readonly SeverityTraceSource trace = new SeverityTraceSource("SeveritySetter", false);

		/// <summary>
		/// Take this lock when you modify tracesources (except RemoteListener.signalTracing)
		/// or use the trace listeners or early trace.
		/// </summary>
		private readonly object syncObject = new object();

		/// <summary>
		/// All trace sources which we initialise.
		/// </summary>
		private readonly Dictionary<string, TraceSource> traceSources;

		/// <summary>
		/// true if early tracing active
		/// </summary>
		private bool earlyTracing = true;

	
		/// <summary>
		/// Our output to console
		/// </summary>
		private ConsoleTraceListener consoleListener;

		/// <summary>
		/// The log if active.
		/// </summary>
		private BitmapEventArgsServerLayout log;

		/// <summary>
		/// Buffer holding the early trace output
		/// </summary>
		private MemoryStream earlyTraceStream;

		/// <summary>
		/// Temporarily held onto this trace listener until the console listener is set up.
		/// </summary>
		private FunctionConverterServerLayout earlyTraceListener;

		/// <summary>
		/// The name of the settings file for this run
		/// </summary>
		private static string settingsFileName;

		/// <summary>
		/// Internal settings
		/// </summary>
		private SeveritySetterSettings settings = new SeveritySetterSettings();

		[DllImport("kernel32.dll", EntryPoint = "CreateFile", SetLastError = true, CharSet = CharSet.Auto)]
		private static extern SafeFileHandle CreateFile(

			// file name
			string fileName,
	
			// access mode
			FileSystemRights desiredAccess,
			
			// share mode
			FileShare shareMode,
			
			// Security Descriptor
			IntPtr securityAttributes,
			
			// how to create
			FileMode creationDisposition,
			
			// file attributes
			FileOptions flagsAndAttributes,
			
			// handle to template file
			IntPtr templateFile
		);
	
		public ServerTableServerLayout() {

			// set early trace listener
			earlyTraceListener = new FunctionConverterServerLayout(
				earlyTraceStream = new MemoryStream()
			);

			// initialise existing traces dictionary
			traceSources = new Dictionary<string, TraceSource>();

			// create CmdInterp "trace" command
			var traceInterp = new PartitionSerializer(
				"TRACE",
				"Control tracing from various subsystems");

			// add commands and handlers
			traceInterp.CheckMenuItem(new TreeNodeSerializer("SHOW",
				"[t/f] Show level of TraceSources [and list listeners].",
				ShowTraces)
			);

			traceInterp.CheckMenuItem(new TreeNodeSerializer("SET",
				"<trace> <level> [t/f] Set level of specified trace [and add console trace listener - defaults to true].",
				SetTrace));

			traceInterp.CheckMenuItem(new TreeNodeSerializer("SETName",
				"<name> <level> Set level of all traces which contain <name>",
				SetTracesByName));

			traceInterp.CheckMenuItem(new TreeNodeSerializer("SETALL",
				"<level> Set level for all the traces (and add console trace listener).",
				SetAllTraces));

			traceInterp.CheckMenuItem(new TreeNodeSerializer("CONSET",
				"<level> Set the level of the console trace listener itself.",
				SetConsoleLevel));

			traceInterp.CheckMenuItem(new TreeNodeSerializer("LISTEN",
				"<trace> Add console trace listener to specified trace.",
				ListenTrace));

			traceInterp.CheckMenuItem(new TreeNodeSerializer("UNLISTEN",
				"[trace] Remove console trace listener [from specified trace only].",
				UnlistenTrace));

			traceInterp.CheckMenuItem(new TreeNodeSerializer("STOP",
				"Stop all traces which are marked as not for console on development systems",
				StopTraces));

			traceInterp.CheckMenuItem(new TreeNodeSerializer("START",
				"Start all traces which are marked as not for console on development systems",
				StartTraces));

			// add "trace" command to interpreter
			Singleton<PathConverter>.Instance.AddAddin(traceInterp);
		}


/// <summary>
/// Application name.
/// </summary>
private static string processBookmark = ProcessUtil.ExecutableName;

/// <summary>
/// Bookmark property.
/// </summary>
public static string ProcessBookmark {
	set {
		processBookmark = value;
	}
	get {
		return processBookmark;
	}
}

/// <summary>
/// Console trace listener property.
/// </summary>
private ConsoleTraceListener ConsoleListener {
	get { return consoleListener; }
}

/// <summary>
/// Log file property.
/// </summary>
public BitmapEventArgsServerLayout IncreaseStub {
get {

	// if there is no log yet, create it
	BitmapEventArgsServerLayout logFile = log;
	// The log is created under the lock and checked again there, so two threads racing
	// create only one log.
	if (logFile == null) {
		lock (syncObject) {
			logFile = log;
			if (logFile == null) {
				logFile = log = new BitmapEventArgsServerLayout(Path.Combine(Utils.PathDictionaryServerLayout.SaveAssembly,
					String.Format("{0}_{1}_{2}.log",
						ProcessBookmark,
						DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"),
						ProcessUtil.BuildType)));
			}
		}
	}

	// return the log
	return logFile;
}
}

/// <summary>
/// Closes the current log file.
	/// </summary>
	public void DeleteActivity() {
		try {
			var oldLog = log;
			if (oldLog != null) {
				// Clears the field before closing so that the IncreaseStub getter creates a new
				// log rather than handing out the closed one.
				log = null; // point at null so that other threads stop using it
	
				oldLog.Close();
				oldLog.Dispose();
			}
		} catch (Exception ex) {
			Console.WriteLine("SeveritySetter.ResetLog(): Exception {0}", ex);
		}
	}

	/// <summary>
	/// Load in SeveritySetter's configuration settings (if they exist)
	/// </summary>
	/// <returns>SeveritySetterSettings</returns>
	private SeveritySetterSettings LoadSettings() {

		// temporary set of settings
		SeveritySetterSettings loaded = new SeveritySetterSettings();

		try {
			// A missing or unreadable file leaves the defaults in place; errors are traced and
			// never thrown.
			if (File.Exists(settingsFileName)) {
				using (var stream = File.Open(settingsFileName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
					DataContractSerializer serializer = new DataContractSerializer(typeof(SeveritySetterSettings));
	
					loaded = (SeveritySetterSettings)serializer.ReadObject(stream);
				}
			}
		} catch (Exception ex) {
			trace.TraceEvent(TraceEventType.Error, 0, "Failed loading settings because {0}", ex);
		}
	
		return loaded;
	}

	/// <summary>
	/// Save the settings of SeverySetter to a configuration file.
	/// </summary>
	private void SaveSettings() {
		try {

			// Called with the settings folder before the file is created, presumably so that the
			// folder exists before writing.
			Utils.PathDictionaryServerLayout.SearchToolbar(Utils.PathDictionaryServerLayout.FreeNode);

			// Locks the settings object, as UnregisterClient does, so a reader never sees a write
			// in progress.
			lock (settings) {
				using (var stream = File.Open(settingsFileName, FileMode.Create, FileAccess.Write, FileShare.None)) {
					DataContractSerializer serializer = new DataContractSerializer(typeof(SeveritySetterSettings));
					serializer.WriteObject(stream, settings);
				}
			}
		} catch (Exception ex) {
			trace.TraceEvent(TraceEventType.Error, 0, "Failed saving settings because {0}", ex);
		}
	}

	/// <summary>
/// Check if the file is in use using a Win32 API
/// </summary>
/// <param name="fileName">File name to check</param>
/// <returns>True iff the file is in use</returns>
private static bool IsFileInUse(string fileName) {

	// for return
	bool inUse = false;

	// call Win32 API
	SafeFileHandle handle = CreateFile(fileName,
		FileSystemRights.Modify, FileShare.Write, IntPtr.Zero,
		FileMode.Open, FileOptions.None, IntPtr.Zero);

	// CreateFile reports failure through an invalid handle, not an exception. Only a sharing
	// violation counts as in use; any other failure, such as a missing file or denied access,
	// returns false and lets the move be tried and its exception be caught.
	if (handle.IsInvalid && Marshal.GetLastWin32Error() == ErrorSharingViolation) {
		inUse = true;
	}

	// cleanup
	handle.Close();

	// return
	return inUse;
}

/// <summary>
/// Archive current log files.
/// </summary>
/// <remarks>
/// Looks in the log directory for log files for each defined build type (e.g., dev, 
/// research, release). Closes and archives all current log files.
/// 
/// The entire call body is locked with mutex (i.e., defined multi-process critical section).
/// </remarks>
public void HideToolbox() {
	try {

		// A named mutex is shared by every process on the machine, so two instances never archive
		// the same log directory at once. Disposing it does not release ownership, hence the
		// explicit ReleaseMutex in the finally block.
		using (Mutex mutex = new Mutex(false, "PrivoLin Archive Logs")) {

			bool hasLock = false;
			try {

				// get a lock if possible
				try {
					// Waits at most five seconds. On timeout the exception goes to the outer
					// catch, which only traces it, so archiving is skipped for this run.
					hasLock = mutex.WaitOne(5000, false);
					if (!hasLock) {
						throw new TimeoutException("Timeout waiting for exclusive access");
					}
				} catch (AbandonedMutexException) {
					trace.TraceEvent(TraceEventType.Warning, 0, "ArchiveLogs: Mutex was abandoned.");
					// An abandoned mutex is still owned by this thread once WaitOne throws, so it
					// must be treated as acquired and released later.
					hasLock = true;
				}

				// get directory
				DirectoryInfo logDirectory = new DirectoryInfo(Utils.PathDictionaryServerLayout.SaveAssembly);

				foreach (string buildType in ProcessUtil.BuildTypes) {

					// get files
					List<FileInfo> logFiles = logDirectory.EnumerateFiles(String.Format("*{0}.log", buildType)).ToList();
					if (logFiles.Any()) {

						// sort by.. file creation time
						logFiles.Sort(CompareByCreationTime);

						// The run directory is named after the oldest log of this build type that
						// is not in use, so all of that build type's logs from one run end up in
						// one folder.
						FileInfo firstFree = logFiles.FirstOrDefault(f => !IsFileInUse(f.FullName)) ?? logFiles[0];
						DateTime firstCreated = firstFree.CreationTime;
						DirectoryInfo runDirectory = Directory.CreateDirectory(Path.Combine(Utils.PathDictionaryServerLayout.BuildDomain,
							String.Format("Run_{0}_{1}",
								firstCreated.ToString("yyyy_MM_dd_HH_mm_ss"),
								buildType)));

						// move log files into a new sub directory
						bool moved = false;
						foreach (var logFile in logFiles) {
							try {
								// A log still held open by a running process stays in place and is
								// picked up by a later archive pass.
								bool inUse = IsFileInUse(logFile.FullName);
								if (!inUse) {
									logFile.MoveTo(Path.Combine(runDirectory.FullName, logFile.Name));
									moved = true;
								}
								else {
									trace.TraceEvent(TraceEventType.Warning, 0, "ArchiveLogs: File {0} in use.", logFile.FullName);
								}
							}
							catch {
								trace.TraceEvent(TraceEventType.Warning, 0, "Cannot archive log file: {0}.", logFile.FullName);
							}
						}

						// zip the new sub directory in the background... delete old zip files if they get too large
						if (moved) {
							// Zipping runs on a pool thread so that the caller is not held up, and
							// it runs after the mutex is released, so zips from two runs may
							// overlap.
							Task zipTask = new Task(ZipLogs, runDirectory);
							zipTask.Start();
						}
					}
				}
			} finally {
				if (hasLock)
					mutex.ReleaseMutex();
			}
		}
	} catch (Exception ex) {
		trace.TraceEvent(TraceEventType.Error, 0, "Error caught in ArchiveLogs(): {0}.", ex.Message);
	}
}

/// <summary>
/// Zip directory passed.
/// </summary>
/// <param name="state">DirectoryInfo for directory to zip.</param>
/// <seealso cref="Task"/>
private void ZipLogs(object state) {
	try {
		try {
			Utils.ToolbarEventArgsServerLayout.DisableWindow("ZipLogs");

			// get directory information, extract directory path
			DirectoryInfo directory = (DirectoryInfo)state;
			string directoryPath = directory.FullName;

			// get new path
			string zipPath = Path.ChangeExtension(directoryPath, "zip");

			// zip
			bool zipped = false;
			try {
				FastZip fastZip = new FastZip();
				fastZip.CreateZip(zipPath, directoryPath, true, null);
				zipped = true;
			} catch (Exception ex) {
				trace.TraceEvent(TraceEventType.Error, 0, "Cannot zip log files from {0}: {1}.", directoryPath, ex.Message);
			}

			// get parent directory
			DirectoryInfo parent = directory.Parent;

			// delete zipped directory
			try {
				// The folder is kept if zipping failed, so the logs in it are not lost in that
				// case.
				if (zipped) {
					directory.Delete(true);
				}
			} catch (Exception ex) {
				trace.TraceEvent(TraceEventType.Error, 0, "Cannot delete directory {0}: {1}.", directoryPath, ex.Message);
			}

			// Logic to determine if sufficient trace disk space
			if (parent != null) {

				// get a list of zip directories sorted by creation time (age)
				List<FileInfo> zipFiles = parent.EnumerateFiles("*.zip").ToList();
				// Oldest first, so the oldest archives are deleted first.
				zipFiles.Sort(CompareZipsByCreationTime);

				// calculate directory size
				long totalSize = zipFiles.Sum(GetFileLength);

				// keep track of which item we have erased
				int index = 0;

				// do the zip files exceed the maximum size?
				while (totalSize > MaxArchiveSize && index < zipFiles.Count) {
					FileInfo zipFile = zipFiles[index++];
					try {

						// update directory information
						long size = zipFile.Length;
						zipFile.Delete();
						totalSize -= size;
					} catch (Exception ex) {
						// keep the total and go on with the next zip
						trace.TraceEvent(TraceEventType.Error, 0, "Cannot delete file {0}: {1}.", zipFile.FullName, ex);
					}
				}
			}
		} catch (Exception ex) {
			trace.TraceEvent(TraceEventType.Error, 0, "Exception caught while archiving logs: {0}.", ex.Message);
		} 
	} finally {
		// Always pairs with the DisableWindow call above, even when zipping throws.
		Utils.ToolbarEventArgsServerLayout.ExitActivator();
	}

}

/// <summary>
/// Set up logging paths and read in save settings
/// </summary>
public void ClearMenuItem() {

	// save the path name of the settings file
	settingsFileName = Path.Combine(Utils.PathDictionaryServerLayout.FreeNode, ProcessUtil.ExecutableName + "SeveritySettings.cfg");
	settings = LoadSettings();

	// make sure log directory exists

	if (Directory.Exists(Utils.PathDictionaryServerLayout.SaveAssembly) == false) {
		try {
			Directory.CreateDirectory(Utils.PathDictionaryServerLayout.SaveAssembly);
		}
		catch (Exception ex) {
			Console.WriteLine("SeveritySetter() could not create log directory with: {0}", ex);
		}
	}
}

/// <summary>
/// Initialise severity trace levels.
/// </summary>
/// <remarks> This function should be called after all domain tracesources have been initialised.
/// </remarks>
public void JoinPlugin() {

	// take lock - so that nobody can add/remove tracesources or
	// listeners while we are playing with them
	lock(syncObject) {

		// initialise all outstanding traces to use console listener
		InitialiseTraceSources();

		// we are no longer in early tracing
		ConcludeEarlyTracing();
	}

	TemplateCollectionServerLayout.PrintStub();
}

/// <summary>
/// Register a tracesource with the severity setter.
/// </summary>
/// <param name="traceSource">The tracesource to register</param>
/// <returns>True iff the tracesource has been registered</returns>
public bool UnregisterClient(TraceSource traceSource) {
	if (ProcessUtil.IsInDesignMode) {
		return false;
	}

	bool startNotForConsole = false;
	// LoadSettings can return null if the file holds a null object, hence the check.
	if (settings != null) {
		lock(settings) {
			// start certain traces on the console?
			startNotForConsole = settings.StartTracesMarkedAsNotForConsoleOnDevsSystems;
		}
	}

	bool registered = false;

	try {

		// take lock because existing code may iterate over
		// the traces we are about to modify
		lock (syncObject) {

			// add new trace to dictionary
			traceSources.Add(traceSource.Name, traceSource);

			// add console listener unless this should be supressed
			if (ConsoleListener != null) {
				// The console listener is added unless the source is a SeverityTraceSource marked
				// not-for-console while running in development mode and the saved setting does not
				// override it.
				if (!(traceSource is SeverityTraceSource) 
						|| !(traceSource as SeverityTraceSource).NotToConsoleOnDevsSystems 
						|| !ProcessUtil.IsInDevelopmentMode
						|| startNotForConsole) {
					traceSource.Listeners.Add(ConsoleListener);
				}
			}

			// add early stuff
			if (earlyTracing && earlyTraceListener != null) {
				traceSource.Listeners.Add(earlyTraceListener);
			}
			registered = true;
		}
	} catch (Exception ex) {
		trace.TraceEvent(TraceEventType.Error, 0, "Could not add trace {0} with exception {1}", traceSource.Name, ex);
	}

	return registered;
}

/// <summary>
/// Conclude early tracing 
/// </summary>
/// <remarks> Registers our own trace source.
/// </remarks>
private void ConcludeEarlyTracing() {
	// The setter's own trace is registered only after early tracing ends, so it gets the console
	// listener directly.
	UnregisterClient(trace);
}

/// <summary>
/// Initialise all tracesources
/// </summary>
/// <remarks> Call which calls existing code which iterates over our dictionary must lock it out
/// while it is modified.
/// </remarks>
private void InitialiseTraceSources() {

	// stop early tracing
	lock (syncObject) {
		// Runs inside JoinPlugin's lock; the lock is re-entrant, so taking it again here is
		// harmless.
		earlyTracing = false;

		// start listening trace to console
		this.consoleListener = new PaneAttributeServerLayout() { Name = "Severity" };

		// replace early... with console trace listeners
		foreach(var entry in traceSources) {
			entry.Value.Listeners.Add(this.consoleListener);
			if (earlyTraceListener != null)
				entry.Value.Listeners.Remove(earlyTraceListener);
		}
	}
}

/// <summary>
/// Clear up all early trace.
/// </summary>
/// <remarks>This function deletes all information allocated to early tracing
/// to free memory.
/// </remarks>
public void ClearAction() {
	try {

		// create a string containing early tracing information
		string earlyTrace = null;
		lock (syncObject) {

			// dump to string... (not a good idea if log files large)
			if (earlyTraceStream != null) {
				// Reads the whole buffer as UTF-8 under the lock; the console write happens
				// outside the lock so that tracing is not held up.
				earlyTrace = System.Text.Encoding.UTF8.GetString(earlyTraceStream.ToArray());
			}
			// get rid of memory structure
			earlyTraceListener = null;
			earlyTraceStream = null;
		}

		// write early trace info out to console
		if (earlyTrace != null) {
			// Throws if JoinPlugin has not yet created the console listener; the catch only traces
			// this.
			ConsoleListener.Write(earlyTrace);
		}
	} catch(Exception ex) {
		trace.TraceEvent(TraceEventType.Error, 0, "Error dumping early trace info was {0}", ex);
	}
}

/// <summary>
/// Sets all traces marked as "not-for-console-on-dev-systems" to not..
/// </summary>
/// <param name="start">Bool</param>
/// <remarks>Lets users easily turn this feature on and off</remarks>
private void SetNotForConsoleTraces(bool start) {
	lock (syncObject) {
		// The property is set and saved once, whether or not a marked trace is registered.
		settings.StartTracesMarkedAsNotForConsoleOnDevsSystems = start;
		foreach (var entry in traceSources) {
			// Identify if trace is one that has this property.
			SeverityTraceSource severityTrace = entry.Value as SeverityTraceSource;
			if (severityTrace != null && severityTrace.NotToConsoleOnDevsSystems) {
				// Change property accordingly
				if (start == true) {
					settings.StartTracesMarkedAsNotForConsoleOnDevsSystems = true;
					if (!severityTrace.Listeners.Contains(ConsoleListener)) {
						severityTrace.Listeners.Add(ConsoleListener);
					}
				}
				else {
					settings.StartTracesMarkedAsNotForConsoleOnDevsSystems = false;
					severityTrace.Listeners.Remove(ConsoleListener);
				}
			}
		}
		// Save to configuration file
		SaveSettings();
	}
}

/// <summary>
/// Stops traces being written to console, sets property to false.
/// </summary>
private void StopTraces() {
	SetNotForConsoleTraces(false);
}

/// <summary>
/// Enables traces being written to console, sets property to true
	/// </summary>
	private void StartTraces() {
		SetNotForConsoleTraces(true);
	}

	private void ListenTrace() {
		string name = Singleton<PathConverter>.Instance.NavigateFile();
		lock (syncObject) {
			if (traceSources.ContainsKey(name)) {
				var traceSource = traceSources[name];
				if (!traceSource.Listeners.Contains(ConsoleListener)) {
					traceSource.Listeners.Add(ConsoleListener);
				}
			} else {
				Console.WriteLine("Trace \"{0}\" not found", name);
			}
		}
	}

/// <summary>
/// Remove ConsoleTraceListener from one or all tracesources
/// </summary>
private void UnlistenTrace() {
	lock (syncObject) {
		if (Singleton<PathConverter>.Instance.BatchBuildMemory()) {
			// unlisten all
			var names = traceSources.Keys;
			// Where does not copy the keys, but only listener lists change, never the dictionary,
			// so the enumeration stays valid.
			foreach (var name in names.Where(IsListeningToConsole)) {
				traceSources[name].Listeners.Remove(ConsoleListener);
			}
		}
		else {
			// unlisten specific one
			string name = Singleton<PathConverter>.Instance.NavigateFile();
			if (traceSources.ContainsKey(name)) {
				var traceSource = traceSources[name];
				if (traceSource.Listeners.Contains(ConsoleListener)) {
					traceSource.Listeners.Remove(ConsoleListener);
				}
			} else {
				Console.WriteLine("Trace \"{0}\" not found", name);
			}
		}
	}
}

/// <summary>
/// Get TraceSourceLevels corresponding to input
/// </summary>
/// <remarks>Lets the users condense the input, i.e. inf, info, or information which all map
/// to the same TraceSource.
/// </remarks>
private static bool TryParseLevel(string text, out SourceLevels level) {
    // Only the first three letters matter, so "INF", "INFO" and "INFORMATION" all map to
    // Information; callers upper-case the text first. Shorter text such as "IN" never matches.
    if (text.Length > 3) {
        text = text.Substring(0, 3);
    }
	bool valid = true;
	level = SourceLevels.Off;
	switch (text) {
		case "ACT": level = SourceLevels.ActivityTracing; break;
		case "ALL": level = SourceLevels.All; break;
		case "CRI": level = SourceLevels.Critical; break;
		case "ERR": level = SourceLevels.Error; break;
		case "INF": level = SourceLevels.Information; break;
		case "OFF": level = SourceLevels.Off; break;
		case "VER": level = SourceLevels.Verbose; break;
		case "WAR": level = SourceLevels.Warning; break;
		default:
			Console.WriteLine("Unrecognised trace level. Valid levels are:");
			Console.WriteLine("ACTivityTracing");
			Console.WriteLine("ALL");
			Console.WriteLine("CRItical");
			Console.WriteLine("ERRor");
			Console.WriteLine("INFormation");
			Console.WriteLine("OFF");
			Console.WriteLine("VERbose");
			Console.WriteLine("WARning");
			valid = false;
			break;
	}
	return valid;
}

/// <summary>
/// Open a trace by function.
/// </summary>
private void SetTrace() {

	// read command line parameters
	string name = Singleton<PathConverter>.Instance.NavigateFile();
	// The level is read before the listener flag because the command takes its arguments in that
	// order.
	string levelText = Singleton<PathConverter>.Instance.NavigateFile().ToUpper();

	// add listener? defaults to true unless ommited or mis-spelled
	bool addListener = true;
	// With no third argument the listener is added by default.
	if (!Singleton<PathConverter>.Instance.BatchBuildMemory()) {
		addListener = Singleton<PathConverter>.Instance.UnregisterAssembly();
	}

	// take lock whilst setting levels and/or listeners
	lock (syncObject) {
		if (traceSources.ContainsKey(name)) {
			var traceSource = traceSources[name];
			if (addListener && !traceSource.Listeners.Contains(ConsoleListener)) {
				traceSource.Listeners.Add(ConsoleListener);
			}

			// get new severity
			SourceLevels level;
			if (TryParseLevel(levelText, out level)) {
				traceSource.Switch.Level = level;
			}
		} else {
			Console.WriteLine("Trace \"{0}\" not found", name);
		}
	}
}

/// <summary>
/// Set severity of traces which contain this substring.
/// </summary>
private void SetTracesByName() {

	// read command line parameters
	string name = Singleton<PathConverter>.Instance.NavigateFile();
	string levelText = Singleton<PathConverter>.Instance.NavigateFile().ToUpper();

	// get new severity
	SourceLevels level;
	// An invalid level aborts before any source is touched, unlike SETALL.
	if (!TryParseLevel(levelText, out level)) {
		return;
	}

	// take lock whilst setting levels and/or listeners
	lock (syncObject) {
		foreach(var entry in traceSources) {
			// if matched substring
			if (entry.Key.Contains(name)) {
				Console.WriteLine("Set level for \"{0}\" to \"{1}\"", entry.Key, levelText);

				// start listening to this trace on the console
				if (!entry.Value.Listeners.Contains(ConsoleListener)) {
					entry.Value.Listeners.Add(ConsoleListener);
				}

				// set it's level
				entry.Value.Switch.Level = level;
			}
		}
	}
}

/// <summary>
/// Open all traces.
/// </summary>
private void SetAllTraces() {
	// get new severity
	string levelText = Singleton<PathConverter>.Instance.NavigateFile().ToUpper();
	SourceLevels level;

	// The level is parsed once before any trace is touched, so a bad level prints the help
	// once and adds no listener.
	if (!TryParseLevel(levelText, out level)) {
		return;
	}

	// take lock whilst setting levels and/or listeners
	lock (syncObject) {
		foreach (var traceSource in traceSources.Values) {
			// start listening to this trace on the console
			if (!traceSource.Listeners.Contains(ConsoleListener)) {
				traceSource.Listeners.Add(ConsoleListener);
			}

			traceSource.Switch.Level = level;
		}
	}
}

/// <summary>
/// Change the level of the "console trace listener".
/// </summary>
private void SetConsoleLevel() {
	// get new severity
	string levelText = Singleton<PathConverter>.Instance.NavigateFile().ToUpper();
	SourceLevels level;
	if (TryParseLevel(levelText, out level)) {
		// Replaces any filter, so this sets the cut-off for every source that writes to the
		// console at once.
		ConsoleListener.Filter = new EventTypeFilter(level);
	}
}

/// <summary>
/// Show the currently specified trace levels.
/// </summary>
/// <remarks>Shows an extended response if detailed option flag used.
/// </remarks>
private void ShowTraces() {

	bool detailed = false;

	// modifies behaviour due to boolean detailed input flag
	if (!Singleton<PathConverter>.Instance.BatchBuildMemory()) {
		detailed = Singleton<PathConverter>.Instance.UnregisterAssembly();
	}

	lock (syncObject) {

		// get collection of names
		var nextKeys = traceSources.Keys;

		// calculate length of longest name (0 when no trace is registered)
		int maxLength = nextKeys.Select(GetNameLength).DefaultIfEmpty(0).Max();

		// iterate through keys returning them in order of name
		foreach (var name in nextKeys.OrderBy(GetName)) {
			// print names and individual levels
			var traceSource = traceSources[name];
			Console.WriteLine("{0} Level {1} {2}",
				name.PadRight(maxLength),
				traceSource.Switch.Level,
				traceSource.Listeners.Contains(ConsoleListener) ? "-> To console" : "");

			// list the listeners if requested
			if (detailed) {
				// iterate through listeners and display information
				foreach(TraceListener listener in traceSource.Listeners) {
					Console.WriteLine(" {0} {1}", listener, listener.Name);
				}
				Console.WriteLine();
			}
		}
	}
}

/// <summary>
/// Compares file creation times in ascending order.
/// </summary>
/// <param name="first">File info object</param>
/// <param name="second">File info object to compare against</param>
/// <returns></returns>
private static int CompareByCreationTime(FileInfo first, FileInfo second) {
	
	if (first.CreationTime < second.CreationTime) {
		return -1;
	}
	
	if (first.CreationTime > second.CreationTime) {
		return +1;
	}
	
	return 0;
}

/// <summary>
/// Compares file creation times in ascending order
/// </summary>
/// <param name="first">File info object</param>
/// <param name="second">File info object to compare against</param>
/// <returns></returns>
private static int CompareZipsByCreationTime(FileInfo first, FileInfo second) {
	
	if (first.CreationTime < second.CreationTime) {
		return -1;
	}
	
	if (first.CreationTime > second.CreationTime) {
		return +1;
	}

	return 0;
}

/// <summary>
/// Returns the length of the specified file.
/// </summary>
/// <param name="file">File info object</param>
/// <returns></returns>
private static long GetFileLength(FileInfo file) {
	return file.Length;
}

/// <summary>
/// Fire for each (key) trace source - find only those tracesources that
/// have a trace listener associated.
/// </summary>
/// <param name="name">Name of trace source</param>
/// <returns></returns>
private bool IsListeningToConsole(string name) {
	return traceSources[name].Listeners.Contains(ConsoleListener);
}

/// <summary>
/// Returns the length of the specified trace source name.
/// </summary>
/// <param name="name">Name of trace source</param>
/// <returns></returns>
private static int GetNameLength(string name) {
	return name.Length;
}

/// <summary>
/// Returns the name itself, used to order names.
/// </summary>
/// <param name="name">String</param>
/// <returns></returns>
private static string GetName(string name) {
	return name;
}

/// <summary>
/// Defines settings for TracePrintSetler
/// </summary>
[DataContract]
private class SeveritySetterSettings {

	/// <summary>
	/// Start tracesources which are marked as not for console on development systems
	/// </summary>
	private bool startTraces;
	
	[DataMember]
	public bool StartTracesMarkedAsNotForConsoleOnDevsSystems {
		get { return startTraces; }
		set { startTraces = value; }
	}
}

}
}
