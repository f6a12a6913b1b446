/*
 * Manages the process's diagnostic tracing and log files. It keeps a registry of TraceSource
 * objects, attaches a console listener or an in-memory early listener to them, and registers a
 * TRACE command group whose handlers read their arguments from the PageLoader singleton to change
 * levels and listeners. JoinStore opens the first log file and must run before BeginNewLogFile,
 * which moves logging to a continuation file and hands the old file to a background task that zips
 * it. ReduceBuilder holds a named system mutex while it moves earlier logs, zips and dumps into a
 * per-run directory, zips that directory and trims the oldest zips. Levels set for names that are
 * not registered yet are remembered and applied when a matching source registers.
 */
#define TRACE

namespace PRIRORA.Severity
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.IO.Compression;
	using System.Linq;
	using System.Text;
	using System.Threading;
	using System.Threading.Tasks;
	using ICSharpCode.SharpZipLib.Zip;
	using PRIRORA.CmdInterp;
	using TermMan;
	using Utils;
	using PRIRORA.UtilsLib;

	/// <summary>
	///     Singleton class for various controls which are to be applied to each ProcessScope.
	/// </summary>
	public class ProcessScope : PRIRORA.UtilsLib.Singleton<ProcessScope>
	{
		/// <summary>
		/// This class's own source for reporting its failures; AddOwnTrace registers it during
		/// JoinStore, so it gets the same listeners and stored levels as any other source.
		/// </summary>
		private readonly PRIRORA.Severity.SeverityTraceSource TraceSource = PRIRORA.Severity.SeverityTraceSource.ChangeCondition();

		/// <summary>
		/// Guards m_TraceSources, ConsoleListener, AutoAddConsole and the early-trace fields;
		/// several methods take it again while already holding it, which Monitor allows on the same
		/// thread.
		/// </summary>
		private readonly object InstanceLock = new object();
		/// <summary>
		/// Guards m_LogWriter so that JoinStore and a rollover from the size watcher or the
		/// BEGinnew command cannot swap writers at the same time.
		/// </summary>
		private readonly object m_LogLock = new object();
		/// <summary>
		/// Exact trace names, lowercased by ReadTraceArguments, mapped to the level last requested
		/// by SET for a source that was not registered yet.
		/// </summary>
		private readonly Dictionary<string, SourceLevels> m_NameLastLevel = new Dictionary<string, SourceLevels>();

		/// <summary>
		/// Substrings, lowercased, mapped to the level last requested by SETName; ApplyLastLevels
		/// uses both dictionaries whenever a source registers.
		/// </summary>
		private readonly Dictionary<string, SourceLevels> m_PartialNameLastLevel =
			new Dictionary<string, SourceLevels>();

		private readonly Dictionary<string, TraceSource> m_TraceSources;
		/// <summary>
		/// Stays true until AttachConsoleListener runs; while it is true, newly registered sources
		/// also get the early listener.
		/// </summary>
		private bool AutoAddConsole = true;
		private BitmapSet m_LogWriter;
		private StubService m_ShutdownWatcher;
		/// <summary>
		/// The stream collects output from sources registered before the console listener exists;
		/// ClearControl prints it and sets both fields to null.
		/// </summary>
		private MemoryStream m_EarlyTraceStream;
		private BitmapOptions m_EarlyTraceListener;

		public ProcessScope()
		{
			// Both early-trace fields are created before any command is registered, so a source
			// added through SearchDevice at any point after construction can be given the early
			// listener.
			m_EarlyTraceListener = new BitmapOptions(m_EarlyTraceStream = new MemoryStream());
			m_TraceSources = new Dictionary<string, TraceSource>();
			// Each DeploymentSerializer pairs a command name and help text with the handler below
			// that carries it out; SHow also declares two named arguments, which ShowTraces reads
			// back by the same names.
			ConnectionStream traceCommands = new ConnectionStream("TRACE", "Control tracing from various subsystems.");
			traceCommands.BatchBuildNetwork(new DeploymentSerializer("SHow",
				"[name] [t/f] Show level of traces [containing name] [and list listeners - defaults to false].",
				ShowTraces, new DomainSerializer("ShowFilter", "Only traces containing the provided name will be displayed."),
				new DomainSerializer("ListListeners", "Whether to list the listeners also.")));
			traceCommands.BatchBuildNetwork(new DeploymentSerializer("SHowLevels", "Show the available trace levels.",
				ShowLevels));
			traceCommands.BatchBuildNetwork(new DeploymentSerializer("SET",
				"<trace> <level> [t/f] Set <trace> to <level> [and add console trace listener - defaults to true].", SetTrace));
			traceCommands.BatchBuildNetwork(new DeploymentSerializer("SETName",
				"<name> <level> [t/f] Set all traces which contain <name> to <level> [and add console trace listener - defaults to true].",
				SetTracesByName));
			traceCommands.BatchBuildNetwork(new DeploymentSerializer("SETAll",
				"<level> [t/f] Set all traces to <level> [and add console trace listener - defaults to true].", SetAllTraces));
			traceCommands.BatchBuildNetwork(new DeploymentSerializer("SETCon", "<level> Set the console trace listener itself to <level>.",
				SetConsoleLevel));
			traceCommands.BatchBuildNetwork(new DeploymentSerializer("SHowCon", "Show level of the console trace listener itself.",
				ShowConsoleLevel));
			traceCommands.BatchBuildNetwork(new DeploymentSerializer("Listen", "<trace> Add console trace listener to <trace>.",
				AddConsoleListener));
			traceCommands.BatchBuildNetwork(new DeploymentSerializer("UNListen",
				"[trace] Remove console trace listener [from specified trace only].", RemoveConsoleListener));
			traceCommands.BatchBuildNetwork(new DeploymentSerializer("BEGinnew", "Close the current log file and begin a new one.",
				BeginNewLogFile));
			PRIRORA.UtilsLib.Singleton<PageLoader>.Instance.SplitQueue(traceCommands);
		}

		/// <summary>
		///     Name given to log file.
		/// </summary>
		private static string parentNode = PRIRORA.UtilsLib.ProcessUtil.NavigateForm;

		/// <summary>
		/// Prefix of every log file name. It is static because the static CreateLogWriter reads it,
		/// and PrintOutline sets it from NavigateForm plus a suffix.
		/// </summary>
		public static string LogName
		{
			get
			{
				return parentNode;
			}

			set
			{
				parentNode = value;
			}
		}

		private ConsoleTraceListener ConsoleListener { get; set; }

		/// <summary>
		/// Builds the path LogName_timestamp_SplitWindow.log, or the same name ending in _Cont.log
		/// for a rollover, inside the CheckMemory directory. The timestamp is local time to the
		/// second. The new file is handed to the MenuItemAttribute singleton with the limit
		/// 0x400000 (4,194,304) and OnLogFileTooLarge as its callback.
		/// </summary>
		private static BitmapSet CreateLogWriter(bool continuation)
		{
			// Create unique log file name
			string logFilePath = Path.Combine(BookmarkDictionary.CheckMemory,
				string.Format("{0}_{1}_{2}{3}.log", LogName, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"),
					PRIRORA.UtilsLib.ProcessUtil.SplitWindow, continuation ? "_Cont" : ""));

			// Open log file
			BitmapSet logWriter = new BitmapSet(logFilePath);

			// Watch file and begin a new one if it becomes too large
			Singleton<MenuItemAttribute>.Instance.ViewForm(logFilePath, 0x400000L, OnLogFileTooLarge);
			return logWriter;
		}

		/// <summary>
		/// A null writer is ignored. Otherwise the path is read and passed to CloneAspect before
		/// the writer is flushed and closed, because the path is read from the writer itself.
		/// </summary>
		private static void CloseLogWriter(BitmapSet logWriter)
		{
			if (logWriter == null)
			{
				return;
			}

			string logFile = logWriter.FilePath;
			Singleton<MenuItemAttribute>.Instance.CloneAspect(logFile);
			logWriter.Flush();
			logWriter.Close();
		}

		/// <summary>
		/// Static so it can be handed to the watcher as a callback; it forwards to the singleton
		/// instance, so rollovers always act on that instance's m_LogWriter.
		/// </summary>
		private static void OnLogFileTooLarge(object sender, EventArgs e)
		{
			// Start a new log file
			Singleton<ProcessScope>.Instance.BeginNewLogFile();
		}

		/// <summary>
		///     Creates a new log file and updates the log listener.
		/// </summary>
		private void BeginNewLogFile()
		{
			try
			{
				// The transfer object carries the old writer and this instance into the background
				// archiver, which needs both after this method has returned.
				LogTransfer transfer = new LogTransfer();
				transfer.Owner = this;
				// The old writer is read, the new file is opened and m_LogWriter is replaced under
				// one lock, so two rollovers cannot both take the same old writer.
				lock (m_LogLock)
				{
					transfer.OldLogWriter = m_LogWriter;
					if (transfer.OldLogWriter == null)
					{
						TraceSource.TraceEvent(TraceEventType.Error, 0, "BeginNewLogFile called before logging was initialised.");
						return;
					}

					BitmapSet newLogWriter = CreateLogWriter(true);
					// This dereferences the old writer, so it requires that JoinStore has already
					// set m_LogWriter. Otherwise the check above returns before a new file opens.
					newLogWriter.WriteLine("Transferred logging from file '" + transfer.OldLogWriter.FilePath + "'");
					// The shutdown watcher gets the old and new underlying writers before
					// m_LogWriter is replaced, while m_LogLock is still held.
					m_ShutdownWatcher.SortForm(transfer.OldLogWriter.Writer, newLogWriter.Writer);
					// The last line of the old file points to its successor. The old file is still
					// open at this point, because closing it is left to the archiver.
					transfer.OldLogWriter.WriteLine("Transferring logging to file '" + newLogWriter.FilePath + "'");
					m_LogWriter = newLogWriter;
				}

				if (transfer.OldLogWriter != null)
				{
					LogArchiver archiver = new LogArchiver();
					archiver.Transfer = transfer;
					// The archiver takes its own copy of the path, so the file to zip stays fixed
					// even though OldLogWriter is closed during Run.
					archiver.FilePath = string.Copy(archiver.Transfer.OldLogWriter.FilePath);
					// Closing and zipping run on a pool thread outside m_LogLock, so the caller
					// (often the size watcher's callback) does not wait for the zip.
					Task.Run(archiver.Run);
				}
			}
			catch (Exception ex)
			{
				// If CreateLogWriter throws, m_LogWriter has not been replaced yet, so logging
				// goes on in the old file.
				TraceSource.TraceEvent(TraceEventType.Error, 0, "BeginNewLogFile failed with: {0}", ex);
			}
		}

		/// <summary>
		///     Cleanup old log files, moving them into zips.
		/// </summary>
		public void ReduceBuilder()
		{
			try
			{
				// Singleton controlling access to the log directory
				using (Mutex archiveLogsMutex = new Mutex(false, "Acme Archive Logs"))
				{
					bool hasMutex = false;
					try
					{
						try
						{
							// A timeout of zero does not block: if another holder has the mutex,
							// this call skips archiving entirely instead of waiting.
							hasMutex = archiveLogsMutex.WaitOne(0);
						}
						catch (AbandonedMutexException)
						{
							// The mutex was abandoned but is now owned by us, so it's safe to continue
							hasMutex = true;
						}

						if (hasMutex)
						{
							ArchiveLogFiles();
						}
					}
					finally
					{
						// ReleaseMutex throws when the calling thread does not own the mutex, so
						// the release happens only when the mutex was acquired.
						if (hasMutex)
						{
							archiveLogsMutex.ReleaseMutex();
						}
					}
				}
			}
			catch (Exception ex)
			{
				TraceSource.TraceEvent(TraceEventType.Error, 0, "ArchiveLogs failed with: {0}", ex);
			}
		}

		private void ArchiveLogFiles()
		{
			DirectoryInfo logDirInfo = new DirectoryInfo(BookmarkDictionary.CheckMemory);
			// Each stub from CleanStub is handled on its own: its .log, _Cont.log, .zip and
			// _Cont.zip files are gathered, moved into a run directory and zipped there.
			foreach (string logNameStub in PRIRORA.UtilsLib.ProcessUtil.CleanStub)
			{
				// Get log files
				List<FileInfo> files = logDirInfo.EnumerateFiles("*" + logNameStub + ".log").ToList();
				files.AddRange(logDirInfo.EnumerateFiles("*" + logNameStub + "_Cont.log"));
				files.AddRange(logDirInfo.EnumerateFiles("*" + logNameStub + ".zip"));
				files.AddRange(logDirInfo.EnumerateFiles("*" + logNameStub + "_Cont.zip"));

				// Add remaining files if any log were found
				if (files.Any())
				{
					// Syslog files go only with a stub that has files of its own. Once moved they
					// are no longer in the directory, so in practice the first such stub takes
					// them.
					files.AddRange(logDirInfo.EnumerateFiles("SyslogMessages_*.log"));
					files.AddRange(logDirInfo.EnumerateFiles("SyslogMessages_*.zip"));
				}

				// Add any crash log files
				files.AddRange(logDirInfo.EnumerateFiles("*.dmp"));

				if (files.Any())
				{
					DirectoryArchiver archiver = new DirectoryArchiver();
					archiver.Owner = this;
					// Sort by time
					files.Sort((first, second) =>
					{
						if (DateTime.Compare(first.CreationTime, second.CreationTime) < 0)
						{
							return -1;
						}

						if (DateTime.Compare(first.CreationTime, second.CreationTime) > 0)
						{
							return 1;
						}

						return 0;
					});

					// The oldest file not in use names the run directory, so a file left in place
					// does not give a later run the same directory name.
					FileInfo firstFree = files.FirstOrDefault(file => !PluginAttribute.ChangeCondition(file.FullName)) ?? files[0];
					DateTime firstLogWriteTime = firstFree.CreationTime;
					// The run directory is created under SortTemplate, not under the live log
					// directory. CreateDirectory returns the existing directory if that name is
					// already there.
					archiver.RunDirectory =
						Directory.CreateDirectory(Path.Combine(BookmarkDictionary.SortTemplate,
							string.Format("Run_{0}_{1}", firstLogWriteTime.ToString("yyyy_MM_dd_HH_mm_ss"), logNameStub)));

					bool oneMovedSuccessfully = false;
					// Move relevant log files to new directory
					foreach (FileInfo logFile in files)
					{
						// Each move has its own try, so one locked or failing file does not stop
						// the others from being archived.
						try
						{
							// Files for which ChangeCondition returns true are left in place with
							// the in-use warning; the file that the current writer holds open is
							// expected to be among them.
							if (!PluginAttribute.ChangeCondition(logFile.FullName))
							{
								logFile.MoveTo(Path.Combine(archiver.RunDirectory.FullName, logFile.Name));
								oneMovedSuccessfully = true;
							}
							else
							{
								TraceSource.TraceEvent(TraceEventType.Warning, 0, "Not archiving log file {0}. File is in use.",
									logFile.FullName);
							}
						}
						catch (Exception ex)
						{
							TraceSource.TraceEvent(TraceEventType.Error, 0, "Cannot archive log file {0} with: {1}", logFile.FullName,
								ex);
						}
					}

					// Zip into interim directory
					if (oneMovedSuccessfully)
					{
						// The continuation has no options, so TrimZips runs whether or not the zip
						// task failed. ArchiveDirectory also catches and logs its own exceptions.
						Task.Run(archiver.Run)
							.ContinueWith(TrimZips);
					}
					else
					{
						try
						{
							// A non-recursive Delete succeeds only on an empty directory; if the
							// name matched an existing directory with contents, it throws and the
							// error is logged.
							archiver.RunDirectory.Delete();
						}
						catch (Exception ex)
						{
							TraceSource.TraceEvent(TraceEventType.Error, 0, "Cannot delete empty directory with: {0}", ex);
						}
					}
				}
			}
		}

		/// <summary>
		/// Zips a single file into a sibling archive with the same base name, for example dir/X.log
		/// into dir/X.zip, and then deletes the source file. A null or empty path does nothing.
		/// </summary>
		private void ArchiveFile(string filePath)
		{
			if (string.IsNullOrEmpty(filePath))
			{
				return;
			}

			// Create zip
			string sourceDir = Path.GetDirectoryName(filePath);
			string zipPath = Path.ChangeExtension(filePath, "zip");
			string fileFilter = Path.GetFileName(filePath);
			FastZip zip = new FastZip();
			// Recursion is off and the file name is the filter, so only the one file from its own
			// directory is meant to go into the archive.
			zip.CreateZip(zipPath, sourceDir, false, fileFilter);
			File.Delete(filePath);
		}

		/// <summary>
		/// Zips the whole run directory, recursively, into a .zip next to it with the same base
		/// name, and then deletes the directory and its contents.
		/// </summary>
		private void ArchiveDirectory(DirectoryInfo directory)
		{
			try
			{
				// The same CloseDirectory and ViewAction pairing appears in TrimZips and
				// LogArchiver.Run; the finally makes sure ViewAction runs even when zipping fails.
				TextFileContext.CloseDirectory("ArchiveDirectory");
				string netlistFilename = directory.FullName;
				string zipFilename = Path.ChangeExtension(directory.FullName, "zip");
				FastZip zip = new FastZip();
				zip.CreateZip(zipFilename, netlistFilename, true, null);
				directory.Delete(true);
			}
			catch (Exception ex)
			{
				TraceSource.TraceEvent(TraceEventType.Error, 0, "ArchiveDirectory failed with: {0}", ex);
			}
			finally
			{
				TextFileContext.ViewAction();
			}
		}

		/// <summary>
		///     Find oldest zip files that will take our total size above the specified maximum and delete them.
		/// </summary>
		private void TrimZips(Task task)
		{
			try
			{
				TextFileContext.CloseDirectory("TrimZips");
				DirectoryInfo logDirInfo = new DirectoryInfo(BookmarkDictionary.SortTemplate);
				// Order zips by oldest first
				List<FileInfo> zipFiles = logDirInfo.EnumerateFiles("*.zip", SearchOption.AllDirectories)
					.ToList();
				zipFiles.Sort((first, second) =>
				{
					if (DateTime.Compare(first.CreationTime, second.CreationTime) < 0)
					{
						return -1;
					}

					if (DateTime.Compare(first.CreationTime, second.CreationTime) > 0)
					{
						return 1;
					}

					return 0;
				});

				// The limit is 0x40000000 (1,073,741,824) when ProcessUtil.Check is true and
				// 0x8000000 (134,217,728) otherwise, in the same units that ReplaceCondition
				// returns.
				long allowedLogDirSize = PRIRORA.UtilsLib.ProcessUtil.Check ? 0x40000000L : 0x8000000L;
				long logDirSize = Utils.ToolboxLoader.ReplaceCondition(zipFiles.Sum(file => file.Length));

				if (logDirSize > allowedLogDirSize)
				{
					TraceSource.TraceEvent(TraceEventType.Warning, 0,
						"Zip files have exceeded maximum size ({0} B vs {1} B). Trimming zips.", logDirSize,
						allowedLogDirSize);
				}

				// filesDeleted counts delete attempts and serves as the index into zipFiles;
				// filesRemoved counts only the deletes that succeeded.
				int filesDeleted = 0;
				int filesRemoved = 0;
				// The second condition ends the loop once every zip has been tried, even if the
				// total is still over the limit because some deletes failed.
				while (logDirSize > allowedLogDirSize && filesDeleted < zipFiles.Count)
				{
					long thisFileSize = Utils.ToolboxLoader.ReplaceCondition(zipFiles[filesDeleted].Length);
					try
					{
						zipFiles[filesDeleted].Delete();
						// The size is reduced only when the delete succeeds, so a locked file
						// leaves the total as it is and the loop moves on to the next file.
						logDirSize -= thisFileSize;
						filesRemoved++;
					}
					catch (Exception ex)
					{
						TraceSource.TraceEvent(TraceEventType.Error, 0, "Cannot delete file {0} with: {1}.",
							zipFiles[filesDeleted].FullName, ex);
					}

					filesDeleted++;
				}

				if (filesRemoved > 0)
				{
					TraceSource.TraceEvent(TraceEventType.Information, 0, "Deleted {0} zip files. Size is now {1} B.", filesRemoved,
						logDirSize);
				}

				// This runs even when nothing was deleted, so run directories left empty by
				// ArchiveDirectory are also cleared.
				DeleteEmptyDirectories(logDirInfo);
			}
			catch (Exception ex)
			{
				TraceSource.TraceEvent(TraceEventType.Error, 0, "TrimZips failed with: {0}.", ex);
			}
			finally
			{
				TextFileContext.ViewAction();
			}
		}


		/// <summary>
		/// Walks depth first, so a subdirectory emptied by the recursive call is deleted in the
		/// same pass. The starting directory is never deleted, and CheckMemory is kept even when it
		/// is empty.
		/// </summary>
		private void DeleteEmptyDirectories(DirectoryInfo directory)
		{
			foreach (DirectoryInfo subDir in directory.EnumerateDirectories())
			{
				try
				{
					DeleteEmptyDirectories(subDir);

					// Delete directory if it's empty
					if (!subDir.EnumerateFileSystemInfos().Any() && subDir.FullName != BookmarkDictionary.CheckMemory)
					{
						TraceSource.TraceEvent(TraceEventType.Information, 0, "Deleting empty directory {0}", subDir.FullName);
						subDir.Delete();
						// Exists is cached by DirectoryInfo, so Refresh is needed; the loop waits
						// at most five times 10 ms for the directory to disappear before moving
						// on.
						int attempts = 5;
						while (subDir.Exists && attempts-- > 0)
						{
							subDir.Refresh();
							Thread.Sleep(10);
						}
					}
				}
				catch (Exception ex)
				{
					TraceSource.TraceEvent(TraceEventType.Error, 0, "Could not trim directory {0} with: {1}", subDir.FullName, ex);
				}
			}
		}

		/// <summary>
		///     Initialise the log directory and log filename.
		/// </summary>
		/// <param name="suffix"></param>
		public void PrintOutline(string suffix = null)
		{
			// A null suffix adds nothing to the string. This must run before JoinStore for the new
			// name to appear in the first log file.
			LogName = PRIRORA.UtilsLib.ProcessUtil.NavigateForm + suffix;
			// Make sure the log directory exists
			if (!Directory.Exists(BookmarkDictionary.CheckMemory))
			{
				try
				{
					Directory.CreateDirectory(BookmarkDictionary.CheckMemory);
				}
				catch (Exception ex)
				{
					// The error goes to the console directly, because this runs before JoinStore
					// has set up any listener.
					Console.WriteLine("SeveritySetter() could not create log directory with: {0}", ex);
				}
			}
		}

		/// <summary>
		///     Initialise logging.
		/// </summary>
		/// <param name="shutdownWatcher"></param>
		public void JoinStore(StubService shutdownWatcher)
		{
			// The order matters: the log file opens and is passed to FormatFile first, then the
			// console listener replaces the early listener, and only then is this class's own
			// source registered.
			m_ShutdownWatcher = shutdownWatcher;
			lock (m_LogLock)
			{
				// Calling JoinStore a second time replaces m_LogWriter without closing the earlier
				// writer, and registering the own source again fails on the duplicate name and is
				// logged.
				m_LogWriter = CreateLogWriter(false);
				m_ShutdownWatcher.FormatFile(m_LogWriter.Writer);
			}

			lock (InstanceLock)
			{
				AttachConsoleListener();
				AddOwnTrace();
			}
		}

		/// <summary>
		///     Add TraceSource to list.
		/// </summary>
		/// <param name="source">Source to add</param>
		/// <returns>True if successful</returns>
		public bool SearchDevice(TraceSource source)
		{
			NetworkInvoker.ExitContext(source != null);

			// When AddReference is true, no source is registered and the call returns false.
			if (PRIRORA.UtilsLib.ProcessUtil.AddReference)
			{
				return false;
			}

			bool retCode = false;
			try
			{
				lock (InstanceLock)
				{
					// Dictionary.Add throws on a name that is already registered; the catch logs
					// it and false is returned, before any listener has been added.
					m_TraceSources.Add(source.Name, source);
					if (ConsoleListener != null)
					{
						source.Listeners.Add(ConsoleListener);
					}

					// The early listener is added only before AttachConsoleListener runs and
					// before ClearControl has dropped the listener.
					if (AutoAddConsole && m_EarlyTraceListener != null)
					{
						source.Listeners.Add(m_EarlyTraceListener);
					}

					retCode = true;
					// Stored levels are applied last, so a level requested before the source
					// existed overrides whatever level the source came with.
					ApplyLastLevels(source);
				}
			}
			catch (Exception ex)
			{
				TraceSource.TraceEvent(TraceEventType.Error, 0, "Could not add trace {0} with exception {1}", source.Name,
					ex);
			}

			return retCode;
		}


		/// <summary>
		///     Remove TraceSource from list.
		/// </summary>
		/// <param name="source">Source to remove</param>
		/// <returns>True if successful</returns>
		public bool InsertQueue(TraceSource source)
		{
			NetworkInvoker.ExitContext(source != null);
			bool retCode = false;

			try
			{
				lock (InstanceLock)
				{
					// The result reports whether the name was registered, but the source's
					// listeners are cleared in either case, including any that the caller added
					// itself.
					retCode = m_TraceSources.Remove(source.Name);
					source.Listeners.Clear();
				}
			}
			catch (Exception ex)
			{
				TraceSource.TraceEvent(TraceEventType.Error, 0, "Could not remove trace {0} with exception {1}", source.Name,
					ex);
			}

			return retCode;
		}

		/// <summary>
		///     Adds this class's own trace source to the list.
		/// </summary>
		private void AddOwnTrace()
		{
			SearchDevice(TraceSource);
		}

		/// <summary>
		///     Attach the console listener to all traces.
		/// </summary>
		private void AttachConsoleListener()
		{
			lock (InstanceLock)
			{
				AutoAddConsole = false;
				// The property type is ConsoleTraceListener, so PluginSite derives from it. The
				// name "Severity" is what SHow lists for this listener.
				ConsoleListener = new PluginSite();
				ConsoleListener.Name = "Severity";

				foreach (TraceSource traceSource in m_TraceSources.Values)
				{
					traceSource.Listeners.Add(ConsoleListener);
					if (m_EarlyTraceListener != null)
					{
						// Sources already registered stop writing to the early buffer, but what
						// they wrote stays in it until ClearControl prints it.
						traceSource.Listeners.Remove(m_EarlyTraceListener);
					}
				}
			}
		}

		/// <summary>
		/// Prints everything captured before the console listener existed, once; later calls find
		/// the stream null and print nothing. It writes through ConsoleListener, so JoinStore is
		/// expected to have run first.
		/// </summary>
		public void ClearControl()
		{
			try
			{
				// Reset flag - disable early tracing if for some reason we end up back here.
				string dumpEarlyTrace = null;
				lock (InstanceLock)
				{
					if (m_EarlyTraceStream != null)
					{
						// The buffer is decoded as UTF-8 under the lock and printed after the lock
						// is released, so console output does not hold up registration.
						dumpEarlyTrace = Encoding.UTF8.GetString(m_EarlyTraceStream.ToArray());
					}

					m_EarlyTraceListener = null;
					m_EarlyTraceStream = null;
				}

				if (dumpEarlyTrace != null)
				{
					ConsoleListener.Write(dumpEarlyTrace);
				}
			}
			catch (Exception ex)
			{
				TraceSource.TraceEvent(TraceEventType.Error, 0, "Error dumping early trace info was {0}", ex);
			}
		}

		/// <summary>
		/// Only the first three characters count, so callers pass upper-case text: "VERBOSE", "VER"
		/// and "VERY" all give Verbose, while "VE" is too short and fails. On failure it prints the
		/// valid levels and leaves level as Off.
		/// </summary>
		private static bool TryParseLevel(string levelName, out SourceLevels level)
		{
			if (levelName.Length > 3)
			{
				levelName = levelName.Substring(0, 3);
			}

			bool succeeded = true;
			level = SourceLevels.Off;
			switch (levelName)
			{
				case "ACT":
					level = SourceLevels.ActivityTracing;
					break;
				case "ALL":
					level = SourceLevels.All;
					break;
				case "CRI":
					level = SourceLevels.Critical;
					break;
				case "ERR":
					level = SourceLevels.Error;
					break;
				case "INF":
					level = SourceLevels.Information;
					break;
				case "OFF":
					level = SourceLevels.Off;
					break;
				case "VER":
					level = SourceLevels.Verbose;
					break;
				case "WAR":
					level = SourceLevels.Warning;
					break;
				default:
					Console.WriteLine("Unrecognised trace level.");
					ShowLevels();
					succeeded = false;
					break;
			}

			return succeeded;
		}

		/// <summary>
		/// Lists sources in name order, padded to the longest name, and marks those that write to
		/// the console. An empty or missing ShowFilter lists every source, and the filter compares
		/// lowercased text, so "net" matches "Network".
		/// </summary>
		private void ShowTraces(ProjectConverter args)
		{
			lock (InstanceLock)
			{
				ShowFilter filter = new ShowFilter();
				List<string> traceKeys = m_TraceSources.Keys.ToList();
				// Was a case-insensitive partial trace name supplied?
				if (args.CloseDirectory("ShowFilter", out filter.Filter) && !string.IsNullOrEmpty(filter.Filter))
				{
					traceKeys = traceKeys.Where(filter.Matches)
						.ToList();
				}

				if (traceKeys.Any())
				{
					// Whether to list the listeners also
					args.ViewFunction("ListListeners", out bool listListeners);

					int maxNameLength = traceKeys.Select(key => key.Length)
						.Max();
					foreach (string traceName in traceKeys.OrderBy(key => key))
					{
						TraceSource trace = m_TraceSources[traceName];
						Console.WriteLine("{0} Level {1} {2}", traceName.PadRight(maxNameLength), trace.Switch.Level,
							trace.Listeners.Contains(ConsoleListener) ? "-> To console" : "");
						if (listListeners)
						{
							foreach (TraceListener listener in trace.Listeners)
							{
								Console.WriteLine(" {0} {1}", listener, listener.Name);
							}

							Console.WriteLine();
						}
					}
				}
				else
				{
					Console.WriteLine("No traces found.");
				}
			}
		}

		private static void ShowLevels()
		{
			Console.WriteLine("Valid levels are (in order of least to greatest verbosity):");
			Console.WriteLine("    OFF             - Does not allow any events through.");
			Console.WriteLine("    CRItical        - Allows only Critical events through.");
			Console.WriteLine("    ERRor           - Allows Critical and Error events through.");
			Console.WriteLine("    WARning         - Allows Critical, Error, and Warning events through.");
			Console.WriteLine("    INFormation     - Allows Critical, Error, Warning, and Information events through.");
			Console.WriteLine("    VERbose         - Allows Critical, Error, Warning, Information, and Verbose events through.");
			Console.WriteLine("    ALL             - Allows all events through.");
			Console.WriteLine("The following is a special level, for tracing the state of an operation:");
			Console.WriteLine("    ACTivityTracing - Allows the Stop, Start, Suspend, Transfer, and Resume events through.");
		}

		/// <summary>
		/// Reads two tokens from PageLoader: the name is lowercased for the matchers and the level
		/// is uppercased for TryParseLevel. When RemoveDirectory returns true, childOutput stays
		/// true, which fits the "defaults to true" in the help text; otherwise SortTemplate
		/// supplies it. The name and flag are set even when the level fails to parse.
		/// </summary>
		private bool ReadTraceArguments(out string name, out SourceLevels level, out bool childOutput)
		{
			// Read entire line, the default is not to require <name> parameter: get the whole lot to start with.
			name = Singleton<PageLoader>.Instance.DisposeActivity()
				.ToLower();
			string nameLevel = Singleton<PageLoader>.Instance.DisposeActivity()
				.ToUpper();

			// Are we outputting to the console?
			childOutput = true;
			if (!Singleton<PageLoader>.Instance.RemoveDirectory())
			{
				childOutput = Singleton<PageLoader>.Instance.SortTemplate();
			}

			// Set level and apply
			if (TryParseLevel(nameLevel, out level))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Changes one source whose name matches exactly, ignoring case. If none matches, the level
		/// is stored and applied when that name registers; a stored level is not cleared if the
		/// source is later set by hand.
		/// </summary>
		private void SetTrace()
		{
			SetTraceMatcher matcher = new SetTraceMatcher();
			if (ReadTraceArguments(out matcher.Name, out SourceLevels level, out bool childOutput))
			{
				lock (InstanceLock)
				{
					KeyValuePair<string, TraceSource> result =
						m_TraceSources.FirstOrDefault(matcher.Matches);
					// FirstOrDefault on a KeyValuePair returns the default pair, whose Key is
					// null, so a null Key means that no source matched.
					if (result.Key != null)
					{
						TraceSource lv_TraceSource = result.Value;
						if (childOutput && !lv_TraceSource.Listeners.Contains(ConsoleListener))
						{
							lv_TraceSource.Listeners.Add(ConsoleListener);
						}

						lv_TraceSource.Switch.Level = level;
						Console.WriteLine(string.Format("Set {0} to {1}{2}", lv_TraceSource.Name, level,
							childOutput ? " and added console listener" : ""));
					}
					else
					{
						Console.WriteLine(string.Format("Trace not found in the list of {0} traces. Level will be applied if trace is added later.",
							m_TraceSources.Count));
						// The lock order here is InstanceLock and then m_NameLastLevel, the same
						// order SearchDevice uses through ApplyLastLevels, so the two cannot
						// deadlock.
						lock (m_NameLastLevel)
						{
							m_NameLastLevel[matcher.Name] = level;
						}
					}
				}
			}
		}

		/// <summary>
		/// Unlike SET, this always stores the substring and its level, so sources registered later
		/// that contain the name also get the level, whether or not any existing source matched.
		/// </summary>
		private void SetTracesByName()
		{
			PartialNameMatcher matcher = new PartialNameMatcher();
			if (ReadTraceArguments(out matcher.Name, out SourceLevels level, out bool childOutput))
			{
				lock (m_PartialNameLastLevel)
				{
					m_PartialNameLastLevel[matcher.Name] = level;
				}

				lock (InstanceLock)
				{
					bool bFound = false;
					// The predicate is built on first use and cached on the matcher; it keeps
					// sources whose lowercased name contains the lowercased argument.
					foreach (KeyValuePair<string, TraceSource> res in m_TraceSources
						.Where(matcher
							.Predicate ??
						(matcher.Predicate =
							pair => pair.Key.ToLower()
								.Contains(matcher.Name))))
					{
						TraceSource lv_TraceSource = res.Value;
						if (childOutput && !lv_TraceSource.Listeners.Contains(ConsoleListener))
						{
							lv_TraceSource.Listeners.Add(ConsoleListener);
						}

						lv_TraceSource.Switch.Level = level;
						bFound = true;
						Console.WriteLine(string.Format("Set {0} to {1}{2}", lv_TraceSource.Name, level,
							childOutput ? " and added console listener" : ""));
					}

					if (!bFound)
					{
						Console.WriteLine(string.Format("No matching traces found in the list of {0} traces. Level will be applied if traces are added later.",
							m_TraceSources.Count));
					}
				}
			}
		}

		/// <summary>
		/// Partial entries are applied first and exact entries second, so an exact entry wins.
		/// Example: partial "net" set to Error and exact "network" set to Verbose leave a source
		/// named Network at Verbose. Among several matching partial entries, the last one in
		/// dictionary order wins.
		/// </summary>
		private void ApplyLastLevels(TraceSource source)
		{
			// This version checks every entry in the 'last levels' dictionary for a possible match.
			lock (m_PartialNameLastLevel)
			{
				foreach (KeyValuePair<string, SourceLevels> partialNameLastLevel in m_PartialNameLastLevel)
				{
					if (source.Name.ToLower()
						.Contains(partialNameLastLevel.Key))
					{
						source.Switch.Level = partialNameLastLevel.Value;
					}
				}
			}

			lock (m_NameLastLevel)
			{
				foreach (KeyValuePair<string, SourceLevels> nameLastLevel in m_NameLastLevel)
				{
					if (source.Name.ToLower()
						.Equals(nameLastLevel.Key))
					{
						source.Switch.Level = nameLastLevel.Value;
					}
				}
			}
		}

		/// <summary>
		/// Only sources that are already registered change; nothing is stored for later ones. An
		/// unparsable level returns after TryParseLevel has printed the valid levels.
		/// </summary>
		private void SetAllTraces()
		{
			string nameLevel = Singleton<PageLoader>.Instance.DisposeActivity()
				.ToUpper();

			// Are we outputting to the console?
			bool childOutput = true;
			if (!Singleton<PageLoader>.Instance.RemoveDirectory())
			{
				childOutput = Singleton<PageLoader>.Instance.SortTemplate();
			}

			// Set level and apply
			if (!TryParseLevel(nameLevel, out SourceLevels level))
			{
				return;
			}

			lock (InstanceLock)
			{
				foreach (TraceSource traceSource in m_TraceSources.Values)
				{
					if (childOutput && !traceSource.Listeners.Contains(ConsoleListener))
					{
						traceSource.Listeners.Add(ConsoleListener);
					}

					traceSource.Switch.Level = level;
				}
			}

			Console.WriteLine("Set all traces to {0}{1}", level, childOutput ? " and added console listener" : "");
		}

		private void SetConsoleLevel()
		{
			if (!TryParseLevel(Singleton<PageLoader>.Instance.DisposeActivity()
				.ToUpper(), out SourceLevels level))
			{
				return;
			}

			// The filter acts on the listener itself, so an event reaches the console only if both
			// the source switch and this filter let it through.
			ConsoleListener.Filter = new EventTypeFilter(level);
			Console.WriteLine("Set console trace listener to {0}", level);
		}

		private void ShowConsoleLevel()
		{
			// A listener whose filter is missing or of another type is also reported as not found.
			if (ConsoleListener?.Filter is EventTypeFilter filter)
			{
				Console.WriteLine("Console trace listener Level {0}", filter.EventType);
			}
			else
			{
				Console.WriteLine("Console trace listener not found");
			}
		}

		private void AddConsoleListener()
		{
			// The match is exact, ignoring case; a source that already has the console listener is
			// not given a second copy.
			ListenMatcher name = new ListenMatcher();
			name.Name = Singleton<PageLoader>.Instance.DisposeActivity()
				.ToLower();
			lock (InstanceLock)
			{
				KeyValuePair<string, TraceSource> res =
					m_TraceSources.FirstOrDefault(name.Matches);
				if (res.Key != null)
				{
					TraceSource lv_TraceSource = res.Value;
					if (!lv_TraceSource.Listeners.Contains(ConsoleListener))
					{
						lv_TraceSource.Listeners.Add(ConsoleListener);
					}

					Console.WriteLine("Added console trace listener to {0}", lv_TraceSource.Name);
				}
				else
				{
					Console.WriteLine("Trace not found");
				}
			}
		}

		private void RemoveConsoleListener()
		{
			lock (InstanceLock)
			{
				// When RemoveDirectory returns true, the listener is removed from every source
				// that has it; otherwise the next argument names the one source to change.
				if (Singleton<PageLoader>.Instance.RemoveDirectory())
				{
					// Remove console listener from all traces
					foreach (string traceName in m_TraceSources.Keys.Where(HasConsoleListener))
					{
						m_TraceSources[traceName].Listeners.Remove(ConsoleListener);
					}

					Console.WriteLine("Removed console trace listener from all traces");
				}
				else
				{
					UnlistenMatcher matcher = new UnlistenMatcher();
					matcher.Name = Singleton<PageLoader>.Instance.DisposeActivity()
						.ToLower();
					KeyValuePair<string, TraceSource> res =
						m_TraceSources.FirstOrDefault(matcher.Matches);
					if (res.Key != null)
					{
						TraceSource lv_TraceSource = res.Value;
						if (lv_TraceSource.Listeners.Contains(ConsoleListener))
						{
							lv_TraceSource.Listeners.Remove(ConsoleListener);
						}

						Console.WriteLine("Removed console trace listener from " + lv_TraceSource.Name);
					}
					else
					{
						Console.WriteLine("Trace not found");
					}
				}
			}
		}

		private bool HasConsoleListener(string traceName)
		{
			return m_TraceSources[traceName].Listeners.Contains(ConsoleListener);
		}

		/// <summary>
		/// Links the writer being retired to its owner, so the background archiver can close it and
		/// report through the owner's trace source.
		/// </summary>
		private sealed class LogTransfer
		{
			public BitmapSet OldLogWriter;

			public ProcessScope Owner;
		}

		private sealed class LogArchiver
		{
			public string FilePath;

			public LogTransfer Transfer;

			/// <summary>
			/// Closes the old writer before checking the file, because the file cannot be zipped
			/// while this process still holds it open. SaveStore with 5000 decides whether to zip;
			/// false leads to the in-use warning.
			/// </summary>
			internal void Run()
			{
				try
				{
					TextFileContext.CloseDirectory("ArchiveFile");
					CloseLogWriter(Transfer.OldLogWriter);
					if (PluginAttribute.SaveStore(FilePath, 5000))
					{
						Transfer.Owner.ArchiveFile(FilePath);
					}
					else
					{
						Transfer.Owner.TraceSource.TraceEvent(TraceEventType.Warning, 0,
							"Could not archive file '" + FilePath + "' as the file is still in use.");
					}
				}
				catch (Exception ex)
				{
					Transfer.Owner.TraceSource.TraceEvent(TraceEventType.Error, 0,
						"Could not archive file with: {0}", ex);
				}
				finally
				{
					TextFileContext.ViewAction();
				}
			}
		}

		/// <summary>
		/// Holds the run directory for the Task.Run delegate in ArchiveLogFiles; the zip happens on
		/// the pool thread.
		/// </summary>
		private sealed class DirectoryArchiver
		{
			public DirectoryInfo RunDirectory;

			public ProcessScope Owner;

			internal void Run()
			{
				Owner.ArchiveDirectory(RunDirectory);
			}
		}

		private sealed class ShowFilter
		{
			public string Filter;

			/// <summary>
			/// Both sides are lowercased, so this is a case-insensitive substring test.
			/// </summary>
			internal bool Matches(string traceName)
			{
				return traceName.ToLower()
					.Contains(Filter.ToLower());
			}
		}

		private sealed class SetTraceMatcher
		{
			public string Name;

			/// <summary>
			/// Only the key is lowercased here, so Name must already be lowercase;
			/// ReadTraceArguments ensures that. ListenMatcher and UnlistenMatcher compare in the
			/// same way.
			/// </summary>
			internal bool Matches(KeyValuePair<string, TraceSource> pair)
			{
				return pair.Key.ToLower()
					.Equals(Name);
			}
		}

		private sealed class PartialNameMatcher
		{
			public string Name;

			/// <summary>
			/// Set by SetTracesByName on first use and reused for the rest of that call.
			/// </summary>
			public Func<KeyValuePair<string, TraceSource>, bool> Predicate;
		}

		private sealed class ListenMatcher
		{
			public string Name;

			internal bool Matches(KeyValuePair<string, TraceSource> pair)
			{
				return pair.Key.ToLower()
					.Equals(Name);
			}
		}

		private sealed class UnlistenMatcher
		{
			public string Name;

			internal bool Matches(KeyValuePair<string, TraceSource> pair)
			{
				return pair.Key.ToLower()
					.Equals(Name);
			}
		}
	}
}
