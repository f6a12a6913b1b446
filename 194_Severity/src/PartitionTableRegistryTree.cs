/*
 * Manages a registry of TraceSource objects keyed by name, which decides which of them write to a
 * shared console listener and at what level, and saves one setting to disk. It also keeps a
 * per-run log file and archives old log files. Until the console listener exists, each registered
 * source writes into an in-memory early listener; RebuildMethodAndTestStream then swaps in the
 * console listener, and PublishMenuAndTestStream replays the buffered text to it. The constructor
 * registers the TRACE command scope, whose handlers change listeners and switch levels under
 * syncRoot. FindViewAndTestStream must run before settings are saved, because it sets
 * settingsPath. Archiving moves logs into per-run directories, zips each directory on a background
 * task and prunes the oldest zips once they exceed a size limit.
 */
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;

namespace PRIRORA.Severity
{
    public class PartitionTableRegistryTree : Singleton<PartitionTableRegistryTree>
    {
        /// <summary>
        /// Holds defaults until FindViewAndTestStream replaces it with what LoadSettings returns;
        /// it is also the lock object for reading and writing the flag.
        /// </summary>
        private SeveritySetterSettings settings = new SeveritySetterSettings();
        /// <summary>
        /// 0x40000000 bytes is 1 GiB, the limit on the total size of the zip files in the archive
        /// directory, checked after each new zip.
        /// </summary>
        private const long MaxArchiveSize = 0x40000000;

        // Dictionary to keep track of all our TraceSources, for bulk operations.
        private readonly Dictionary<string, TraceSource> traceSources =
            new Dictionary<string, TraceSource>();

        /// <summary>
        /// Stays null until CreateConsoleListener runs; every command handler and
        /// RemoveDatabaseAndTestStream read it through ConsoleListener.
        /// </summary>
        private ConsoleTraceListener consoleListener;
        private const string SettingsName = "SeveritySettings";
        /// <summary>
        /// Prefix of the log file name; a change only affects the next file, since the name is
        /// fixed when the log is first created.
        /// </summary>
        public static string ResolvePageAndTestStream { get; set; } = ProcessUtil.ExecutableName;
        /// <summary>
        /// This class's own source; AddOwnTrace registers it like any other.
        /// </summary>
        private readonly SeverityTraceSource trace = new SeverityTraceSource("SeveritySetter", false);

        private ConsoleTraceListener ConsoleListener
        {
            get { return consoleListener; }
        }


        public FunctionTreeRegistryTree CloneBitmapAndTestStream
        {
            get
            {
                // The log file is created lazily on first access, and its name uses the time of
                // that access. After GenerateResourceAndTestStream clears it, the next access
                // starts a new file with a new timestamp. The null check is locked, so two
                // first callers at the same moment share one file.
                lock (this.logLock)
                {
                    // The name is the prefix, the local time to the second and the build type,
                    // joined by underscores, then ".log"; ending in "{BuildType}.log" is what lets
                    // CheckTemplateAndTestStream pick it up with its "*{buildType}.log" pattern.
                    return log ??
                           (log =
                               new FunctionTreeRegistryTree(Path.Combine(PaneTokenStubLoader.InsertMenuItem,
                                   $@"{ResolvePageAndTestStream}_{DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss")}_{ProcessUtil.BuildType}.log")));
                }
            }
        }
        private FunctionTreeRegistryTree log = null;
        private readonly object logLock = new object();

        /// <summary>
        /// Closes the current log file, if any, so that the next access to CloneBitmapAndTestStream
        /// starts a new, newly stamped file; any failure is only written to the console.
        /// </summary>
        public void GenerateResourceAndTestStream()
        {
            try
            {
                // A local copy is taken so the null check, Close and Dispose all act on the same
                // instance, and the field is cleared before Close so a reader does not get the
                // closing instance.
                FunctionTreeRegistryTree currentLog = log;
                if (currentLog != null)
                {
                    this.log = null;
                    currentLog.Close();
                    currentLog.Dispose();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SeveritySetter.ResetLog(): Exception {0}", ex);
            }
        }

        /// <summary>
        /// Guards traceSources and every listener change made to the registered sources.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Returns a default instance when settingsPath names no file or the file cannot be read or
        /// parsed; the failure is only traced, so a corrupt file reverts the flag to false.
        /// </summary>
        private PartitionTableRegistryTree.SeveritySetterSettings LoadSettings()
        {
            SeveritySetterSettings loaded = new SeveritySetterSettings();
            try
            {
                if (File.Exists(settingsPath))
                {
                    using (Stream stream = File.Open(settingsPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        DataContractSerializer serializer = new DataContractSerializer(typeof(SeveritySetterSettings));
                        loaded = (SeveritySetterSettings)serializer.ReadObject(stream);
                    }
                }
            }
            catch (Exception exception)
            {
                this.trace.TraceEvent(TraceEventType.Error, 0, "Failed loading settings because {0}", exception);
            }
            return loaded;
        }

        /// <summary>
        /// Writes the settings with FileMode.Create, which truncates any old file; errors are
        /// traced and not rethrown. The write is done while holding the settings lock, so a
        /// concurrent read of the flag in RemoveDatabaseAndTestStream waits for it.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                PaneTokenStubLoader.ToggleConfig(PaneTokenStubLoader.SelectActivity, null, null, null);
                lock (this.settings)
                {
                    using (FileStream fileStream = File.Open(settingsPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(SeveritySetterSettings));
                        dataContractSerializer.WriteObject(fileStream, this.settings);
                    }
                }
            }
            catch (Exception exception)
            {
                this.trace.TraceEvent(TraceEventType.Error, 0, "Failed saving settings because {0}", exception);
            }
        }


        /// <summary>
        /// Reports true only when opening the file fails with a sharing violation, meaning another
        /// handle holds it without sharing; a missing file, denied access or a successful open all
        /// return false.
        /// </summary>
        private static bool IsFileInUse(string fileName)
        {
            bool inUse = false;
            Microsoft.Win32.SafeHandles.SafeFileHandle handle = CreateFile(fileName, FileSystemRights.Modify, FileShare.Write, IntPtr.Zero,
                FileMode.Open, FileOptions.None, IntPtr.Zero);
            if (handle.IsInvalid && Marshal.GetLastWin32Error() == ErrorSharingViolation)
            {
                inUse = true;
            }

            // The handle is closed whether or not it is valid; a successful open is dropped at
            // once, since the open was only a probe.
            handle.Close();

            return inUse;
        }

        /// <summary>
        /// Moves finished log files into per-run directories and starts a zip task for each
        /// directory that received a file. A named system mutex serialises this across processes
        /// using the same name; after a 5 second wait a TimeoutException is thrown, caught by the
        /// outer handler and traced, and nothing is archived.
        /// </summary>
        public void CheckTemplateAndTestStream()
        {
            try
            {
                using (Mutex mutex = new Mutex(false, "Northwind Archive Logs"))
                {
                    bool acquired = false;
                    try
                    {
                        try
                        {
                            acquired = mutex.WaitOne(5000, false);
                            if (!acquired)
                                throw new TimeoutException("Timeout waiting for exclusive access");
                        }
                        catch (AbandonedMutexException)
                        {
                            // An abandoned mutex is still owned by this thread once WaitOne
                            // throws, so it is treated as acquired and released in the finally
                            // block.
                            this.trace.TraceEvent(TraceEventType.Warning, 0, "ArchiveLogs: Mutex was abandoned.");
                            acquired = true;
                        }


                        DirectoryInfo logDirectory = new DirectoryInfo(PaneTokenStubLoader.InsertMenuItem);
                        foreach (string buildType in ProcessUtil.BuildTypes)
                        {
                            // For a build type B the pattern "*B.log" matches the file names built
                            // by CloneBitmapAndTestStream for that build.
                            List<FileInfo> logFiles = (from x in logDirectory.EnumerateFiles(string.Format("*{0}.log", buildType)) select x).ToList<FileInfo>();
                            if (logFiles.Any<FileInfo>())
                            {
                                // Files are sorted by creation time so the run directory is named
                                // after the oldest log of this build type that is not in use; a
                                // log left in place then does not give a later run the same name.
                                logFiles.Sort((x, y) => x.CreationTime.CompareTo(y.CreationTime));
                                // If every log of this build type is in use, the oldest is still
                                // used for the directory name, although none of the files will be
                                // moved.
                                FileInfo firstFree = logFiles.FirstOrDefault(x => !IsFileInUse(x.FullName)) ?? logFiles[0];
                                DateTime firstCreated = firstFree.CreationTime;
                                // Directory.CreateDirectory returns the existing directory when
                                // the name already exists, so two archives that get the same
                                // oldest creation time share one directory.
                                DirectoryInfo runDirectory = Directory.CreateDirectory(Path.Combine(PaneTokenStubLoader.OrderLine,
                                    $"Run_{firstCreated.ToString("yyyy_MM_dd_HH_mm_ss")}_{buildType}"));
                                bool moved = false;
                                foreach (FileInfo file in logFiles)
                                {
                                    try
                                    {
                                        bool inUse = IsFileInUse(file.FullName);
                                        if (!inUse)
                                        {
                                            // MoveTo throws if a file with that name already
                                            // exists in the run directory; the catch below traces
                                            // it and the loop goes on.
                                            file.MoveTo(Path.Combine(runDirectory.FullName, file.Name));
                                            moved = true;
                                        }
                                        else
                                        {
                                            this.trace.TraceEvent(TraceEventType.Warning, 0,
                                                "ArchiveLogs: File {0} in use.", file.FullName);
                                        }
                                    }
                                    catch
                                    {
                                        this.trace.TraceEvent(TraceEventType.Warning, 0,
                                            "Cannot archive log file: {0}.", file.FullName);
                                    }
                                }

                                // A zip is started only when at least one file was moved, so a
                                // directory holding only in-use logs is left unzipped.
                                if (moved)
                                {
                                    // The task runs on the thread pool and is not awaited, so the
                                    // mutex is released before zipping ends and two zip tasks can
                                    // run at once.
                                    Task zipTask = new Task(ZipLogs, runDirectory);
                                    zipTask.Start();
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (acquired)
                        {
                            mutex.ReleaseMutex();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.trace.TraceEvent(TraceEventType.Error, 0, "Error caught in ArchiveLogs(): {0}.",
                    ex.Message);
            }
        }


        /// <summary>
        /// Zips one run directory into a sibling .zip file, deletes the directory and then prunes
        /// old zips in the parent directory. Each stage catches its own errors, so a failed zip
        /// still lets pruning run. StoreEventArgsStubLoader.SplitStore and DisconnectDialog bracket
        /// the whole work, and the second is called in finally on every path.
        /// </summary>
        private void ZipLogs(object state)
        {
            try
            {
                StoreEventArgsStubLoader.SplitStore("ZipLogs");
                DirectoryInfo directory = (DirectoryInfo)state;
                string directoryPath = directory.FullName;
                // ChangeExtension turns ".../Run_T_B" into ".../Run_T_B.zip", so the zip sits next
                // to its directory in the parent that is pruned below.
                string zipPath = Path.ChangeExtension(directoryPath, "zip");
                bool zipped = false;
                try
                {
                    FastZip fastZip = new FastZip();
                    // FastZip.CreateZip with recurse true and a null file filter adds every file
                    // under the directory.
                    fastZip.CreateZip(zipPath, directoryPath, true, null);
                    zipped = true;
                }
                catch (Exception ex)
                {
                    this.trace.TraceEvent(TraceEventType.Error, 0, "Cannot zip log files from {0}: {1}.", directoryPath, ex.Message);
                }

                DirectoryInfo parent = directory.Parent;
                try
                {
                    // The directory is deleted only if zipping succeeded. A failed zip therefore
                    // keeps the moved log files.
                    if (zipped)
                        directory.Delete(true);
                }
                catch (Exception exception)
                {
                    this.trace.TraceEvent(TraceEventType.Error, 0, "Cannot delete directory {0}: {1}.", directoryPath, exception.Message);
                }

                // Deletes the oldest zips first until the total is at most MaxArchiveSize. For
                // example, zips of 600 MB, 500 MB and 100 MB (oldest first) total 1.2 GB, above
                // the 1,073,741,824 byte limit; deleting the 600 MB zip leaves 600 MB and the loop
                // stops.
                if (parent != null)
                {
                    List<FileInfo> zips = (from x in parent.EnumerateFiles("*.zip") select x).ToList<FileInfo>();
                    zips.Sort((x, y) => x.CreationTime.CompareTo(y.CreationTime));
                    long totalSize = (from x in zips select x).Sum((FileInfo zip) => zip.Length);
                    int index = 0;
                    // The index bound ends the loop once every zip has been tried, even if failed
                    // deletes keep the total over the limit.
                    while (totalSize > MaxArchiveSize && index < zips.Count)
                    {
                        try
                        {
                            long length = zips[index].Length;
                            zips[index++].Delete();
                            totalSize -= length;
                        }
                        catch (Exception exception2)
                        {
                            // A failed delete leaves the total as it is, and pruning goes on with
                            // the next zip. index was already incremented, so index - 1 names the
                            // file that failed.
                            this.trace.TraceEvent(TraceEventType.Error, 0, "Cannot delete file {0}: {1}.", zips[index - 1].FullName,
                                exception2);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.trace.TraceEvent(TraceEventType.Error, 0, "Exception caught while archiving logs: {0}.", ex.Message);
            }
            finally
            {
                StoreEventArgsStubLoader.DisconnectDialog();
            }
        }


        /// <summary>
        /// Sets the static settingsPath to the SelectActivity directory plus
        /// "{ExecutableName}SeveritySettings.cfg", so "App" gives "AppSeveritySettings.cfg", loads
        /// the settings from it and creates the log directory if it is missing. A failure to create
        /// the directory is only printed, and the log file will then fail later when it is opened.
        /// </summary>
        public void FindViewAndTestStream()
        {
            settingsPath = Path.Combine(PaneTokenStubLoader.SelectActivity,
                ProcessUtil.ExecutableName + PartitionTableRegistryTree.SettingsName + ".cfg");
            settings = LoadSettings();

            if (!Directory.Exists(PaneTokenStubLoader.InsertMenuItem))
            {
                try
                {
                    Directory.CreateDirectory(PaneTokenStubLoader.InsertMenuItem);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("SeveritySetter() could not create log directory with: {0}", ex);
                }
            }
        }

        // Control which TraceSources output ends up where.
        public void RebuildMethodAndTestStream()
        {
            // CreateConsoleListener runs before AddOwnTrace, so the class's own source is
            // registered after earlyTracing is false and gets the console listener, not the early
            // listener.
            lock (this.syncRoot)
            {
                this.CreateConsoleListener();
                this.AddOwnTrace();
            }
            OutlineConverterRegistryTree.UnregisterEditor();
        }


        /// <summary>
        /// Registers a source under its Name and returns true only if it was added. The console
        /// listener is attached unless the source is a SeverityTraceSource marked
        /// NotToConsoleOnDevsSystems while the process is in development mode and the saved start
        /// flag is false. In design mode nothing is registered.
        /// </summary>
        public bool RemoveDatabaseAndTestStream(TraceSource traceSource)
        {
            if (ProcessUtil.IsInDesignMode)
                return false;

            bool startNotForConsole = false;
            if (this.settings != null)
            {
                // The flag is read under the settings lock and that lock is released before
                // syncRoot is taken, so the two locks are never held together here.
                lock (this.settings)
                {
                    startNotForConsole = this.settings.StartTracesMarkedAsNotForConsoleOnDevsSystems;
                }
            }

            bool added = false;
            try
            {
                lock (this.syncRoot)
                {
                    // Dictionary.Add throws on a name already registered; the catch traces it and
                    // returns false, and the second source gets no listeners.
                    this.traceSources.Add(traceSource.Name, traceSource);
                    if (this.ConsoleListener != null)
                        if (!(traceSource is SeverityTraceSource) || !((SeverityTraceSource)traceSource).NotToConsoleOnDevsSystems ||
                            !ProcessUtil.IsInDevelopmentMode || startNotForConsole)
                            traceSource.Listeners.Add(this.ConsoleListener);
                    // Before CreateConsoleListener has run, consoleListener is null and
                    // earlyTracing is true, so a new source gets only the early listener.
                    if (this.earlyTracing && this.earlyListener != null)
                        traceSource.Listeners.Add(this.earlyListener);
                    added = true;
                }
            }
            catch (Exception exception)
            {
                this.trace.TraceEvent(TraceEventType.Error, 0, "Could not add trace {0} with exception {1}",
                    traceSource.Name, exception);
            }

            return added;
        }


        private void AddOwnTrace()
        {
            this.RemoveDatabaseAndTestStream(this.trace);
        }


        /// <summary>
        /// Switches every registered source from the early listener to a new console listener named
        /// "Severity", whatever its NotToConsoleOnDevsSystems flag. Clearing earlyTracing first
        /// means sources registered later get only the console listener.
        /// </summary>
        private void CreateConsoleListener()
        {
            lock (this.syncRoot)
            {
                this.earlyTracing = false;
                this.consoleListener = new PartitionQueueRegistryTree()
                {
                    Name = "Severity"
                };
                foreach (KeyValuePair<string, TraceSource> entry in this.traceSources)
                {
                    entry.Value.Listeners.Add(this.consoleListener);
                    if (this.earlyListener != null)
                        entry.Value.Listeners.Remove(this.earlyListener);
                }
            }
        }

        /// <summary>
        /// Data contract for the settings file, which holds one flag that defaults to false.
        /// </summary>
        [DataContract]
        private class SeveritySetterSettings
        {
            /// <summary>
            /// When true, sources marked not for the console on development systems still get the
            /// console listener at registration.
            /// </summary>
            [DataMember]
            public bool StartTracesMarkedAsNotForConsoleOnDevsSystems
            {
                get { return this.startTracesMarkedAsNotForConsoleOnDevsSystems; }
                set { this.startTracesMarkedAsNotForConsoleOnDevsSystems = value; }
            }

            private bool startTracesMarkedAsNotForConsoleOnDevsSystems = false;
        }

        /// <summary>
        /// Set by the constructor and cleared by PublishMenuAndTestStream; while set, it buffers
        /// output from sources registered before the console listener exists.
        /// </summary>
        private TreeNodeSettingsRegistryTree earlyListener;
        private MemoryStream earlyTraceStream;

        /// <summary>
        /// Creates the early listener over a new memory stream, then builds the "TRACE" scope from
        /// nine commands, each a name, help text and handler passed to scope.HideMethod, and gives
        /// the scope to the DriveSerializer instance.
        /// </summary>
        public PartitionTableRegistryTree()
        {
            this.earlyListener =
                new TreeNodeSettingsRegistryTree(this.earlyTraceStream = new MemoryStream());
            PRIRORA.CmdInterp.SymbolScope scope = new PRIRORA.CmdInterp.SymbolScope("TRACE", "Control tracing from various subsystems");
            scope.HideMethod(new TeltanexScope("SHOW",
                "[t/f] Show level of TraceSources [and list listeners].",
                this.ShowCommand));
            scope.HideMethod(new TeltanexScope("SET",
                "<trace> <level> [t/f] Set level of specified trace [and add console trace listener - defaults to true].",
                this.SetCommand));
            scope.HideMethod(new TeltanexScope("SETName",
                "<name> <level> Set level of all traces which contain <name>",
                this.SetNameCommand));
            scope.HideMethod(new TeltanexScope("SETALL",
                "<level> Set level for all the traces (and add console trace listener).",
                this.SetAllCommand));
            scope.HideMethod(new TeltanexScope("CONSET",
                "<level> Set the level of the console trace listener itself.",
                this.ConsoleSetCommand));
            scope.HideMethod(new TeltanexScope("LISTEN", "<trace> Add console trace listener to specified trace.",
                this.ListenCommand));
            scope.HideMethod(new TeltanexScope("UNLISTEN",
                "[trace] Remove console trace listener [from specified trace only].", this.UnlistenCommand));
            scope.HideMethod(new TeltanexScope("STOP",
                "Stop all traces which are marked as not for console on development systems",
                this.StopCommand));
            scope.HideMethod(new TeltanexScope("START",
                "Start all traces which are marked as not for console on development systems",
                this.StartCommand));
            Singleton<DriveSerializer>.Instance.InsertConditionAndTestStream(scope);
        }

        /// <summary>
        /// Dump the contents of the early boot trace listener.
        /// </summary>
        public void PublishMenuAndTestStream()
        {
            try
            {
                // Must run after RebuildMethodAndTestStream, because it writes to ConsoleListener;
                // the fields are cleared before the write, so if that write fails the buffered
                // text is gone and only the error is traced.
                string earlyText = null;
                lock (this.syncRoot)
                {
                    // The buffer is decoded as UTF-8, and both fields are cleared under syncRoot
                    // so later registrations no longer attach the early listener.
                    if (this.earlyTraceStream != null)
                        earlyText = Encoding.UTF8.GetString(this.earlyTraceStream.ToArray());
                    this.earlyListener = null;
                    this.earlyTraceStream = null;
                }

                // The write happens outside the lock, so a slow console does not block
                // registration.
                if (earlyText != null)
                    this.ConsoleListener.Write(earlyText);
            }
            catch (Exception exception)
            {
                this.trace.TraceEvent(TraceEventType.Error, 0, "Error dumping early trace info was {0}", exception);
            }
        }

        /// <summary>
        /// With start true, every source marked NotToConsoleOnDevsSystems gets the console listener
        /// if it lacks it; with false, the listener is removed from each of them. The flag is saved
        /// so the choice also applies at the next start.
        /// </summary>
        private void SetNotForConsoleTraces(bool start)
        {
            lock (this.syncRoot)
            {
                // The flag is set and the file saved once, whether or not a flagged source
                // exists, all under syncRoot.
                this.settings.StartTracesMarkedAsNotForConsoleOnDevsSystems = start;
                foreach (KeyValuePair<string, TraceSource> entry in this.traceSources)
                {
                    SeverityTraceSource source = entry.Value as SeverityTraceSource;
                    if (source != null && source.NotToConsoleOnDevsSystems)
                    {
                        if (start)
                        {
                            this.settings.StartTracesMarkedAsNotForConsoleOnDevsSystems = true;
                            if (!source.Listeners.Contains(this.ConsoleListener))
                                source.Listeners.Add(this.ConsoleListener);
                        }
                        else
                        {
                            this.settings.StartTracesMarkedAsNotForConsoleOnDevsSystems = false;
                            source.Listeners.Remove(this.ConsoleListener);
                        }
                    }
                }
                // SaveSettings takes the settings lock while syncRoot is held.
                this.SaveSettings();
            }
        }

        private void StopCommand()
        {
            this.SetNotForConsoleTraces(false);
        }

        private void StartCommand()
        {
            this.SetNotForConsoleTraces(true);
        }
        

        /// <summary>
        /// Reads one trace name and attaches the console listener to it; names are matched exactly,
        /// with the dictionary's case-sensitive default comparer.
        /// </summary>
        private void ListenCommand()
        {
            string name = Singleton<DriveSerializer>.Instance.RegisterPathAndTestStream();
            lock (this.syncRoot)
            {
                if (this.traceSources.ContainsKey(name))
                {
                    TraceSource source = this.traceSources[name];
                    if (!source.Listeners.Contains(this.ConsoleListener))
                        source.Listeners.Add(this.ConsoleListener);
                }
                else
                {
                    Console.WriteLine("Trace \"{0}\" not found", name);
                }
            }
        }

        private void UnlistenCommand()
        {
            lock (this.syncRoot)
            {
                // The true branch is the form without [trace] in the help text, and removes the
                // console listener from every source that has it.
                if (Singleton<DriveSerializer>.Instance.InsertIconAndTestStream())
                {
                    Dictionary<string, TraceSource>.KeyCollection names = this.traceSources.Keys;
                    // Only the listener collections change, not the dictionary, so iterating its
                    // keys while removing is allowed.
                    foreach (string listening in from name in names where this.IsListeningToConsole(name) select name)
                    {
                        this.traceSources[listening].Listeners.Remove(this.ConsoleListener);
                    }
                }
                else
                {
                    string name = Singleton<DriveSerializer>.Instance.RegisterPathAndTestStream();
                    if (this.traceSources.ContainsKey(name))
                    {
                        TraceSource source = this.traceSources[name];
                        if (source.Listeners.Contains(this.ConsoleListener))
                            source.Listeners.Remove(this.ConsoleListener);
                    }
                    else
                    {
                        Console.WriteLine("Trace \"{0}\" not found", name);
                    }
                }
            }
        }


        /// <summary>
        /// Matches only the first three characters, and callers upper-case the text first, so
        /// "verbose", "VERB" and "ver" all give Verbose. Text that is shorter, such as "WA",
        /// matches no case and prints the valid levels. A false result leaves level at Off, which
        /// callers ignore.
        /// </summary>
        private static bool TryParseLevel(string text, out SourceLevels level)
        {
            if (text.Length > 3)
                text = text.Substring(0, 3);
            bool valid = true;
            level = SourceLevels.Off;
            switch (text)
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
        /// Reads a name, a level and an optional true/false that defaults to true. The console
        /// listener is added before the level is parsed, so an invalid level still attaches the
        /// listener and prints the valid levels, but keeps the old switch level.
        /// </summary>
        private void SetCommand()
        {
            string name = Singleton<DriveSerializer>.Instance.RegisterPathAndTestStream();
            string levelText = Singleton<DriveSerializer>.Instance.RegisterPathAndTestStream().ToUpper();
            bool addConsole = true;
            if (!Singleton<DriveSerializer>.Instance.InsertIconAndTestStream())
            {
                addConsole = Singleton<DriveSerializer>.Instance.DeployNetworkAndTestStream();
            }

            lock (this.syncRoot)
            {
                if (this.traceSources.ContainsKey(name))
                {
                    TraceSource source = this.traceSources[name];
                    if (addConsole && !source.Listeners.Contains(this.ConsoleListener))
                        source.Listeners.Add(this.ConsoleListener);

                    if (PartitionTableRegistryTree.TryParseLevel(levelText, out SourceLevels level))
                        source.Switch.Level = level;
                }
                else
                {
                    Console.WriteLine("Trace \"{0}\" not found", name);
                }
            }
        }


        /// <summary>
        /// Applies the level to every source whose name contains the given text, case-sensitively;
        /// an empty text matches all of them. The message echoes the upper-cased input, such as
        /// "VERBOSE", not the parsed level.
        /// </summary>
        private void SetNameCommand()
        {
            string namePart = Singleton<DriveSerializer>.Instance.RegisterPathAndTestStream();
            string levelText = Singleton<DriveSerializer>.Instance.RegisterPathAndTestStream().ToUpper();
            SourceLevels level;
            if (!PartitionTableRegistryTree.TryParseLevel(levelText, out level))
                return;
            lock (this.syncRoot)
            {
                foreach (KeyValuePair<string, TraceSource> entry in this.traceSources)
                {
                    if (entry.Key.Contains(namePart))
                    {
                        Console.WriteLine("Set level for \"{0}\" to \"{1}\"", entry.Key, levelText);
                        if (!entry.Value.Listeners.Contains(this.ConsoleListener))
                            entry.Value.Listeners.Add(this.ConsoleListener);
                        entry.Value.Switch.Level = level;
                    }
                }
            }
        }


        private void SetAllCommand()
        {
            string levelText = Singleton<DriveSerializer>.Instance.RegisterPathAndTestStream().ToUpper();
            SourceLevels level;
            // The level is parsed once before any source is touched, so an invalid level prints
            // the help list once and adds no listener.
            if (!PartitionTableRegistryTree.TryParseLevel(levelText, out level))
                return;
            lock (this.syncRoot)
            {
                // Every registered source gets the console listener, including those marked not
                // for the console.
                foreach (TraceSource source in this.traceSources.Values)
                {
                    if (!source.Listeners.Contains(this.ConsoleListener))
                        source.Listeners.Add(this.ConsoleListener);
                    source.Switch.Level = level;
                }
            }
        }


        /// <summary>
        /// An EventTypeFilter on the listener works on top of each source's switch: an event
        /// reaches the console only if both the source switch and this filter let it through.
        /// </summary>
        private void ConsoleSetCommand()
        {
            string levelText = Singleton<DriveSerializer>.Instance.RegisterPathAndTestStream().ToUpper();
            if (PartitionTableRegistryTree.TryParseLevel(levelText, out SourceLevels level))
                this.ConsoleListener.Filter = new EventTypeFilter(level);
        }


        /// <summary>
        /// Lists each source's level and whether it writes to the console, sorted with the default
        /// string comparer. The optional true/false also lists every listener of each source.
        /// </summary>
        private void ShowCommand()
        {
            bool listListeners = false;
            if (!Singleton<DriveSerializer>.Instance.InsertIconAndTestStream())
            {
                listListeners = Singleton<DriveSerializer>.Instance.DeployNetworkAndTestStream();
            }

            lock (this.syncRoot)
            {
                Dictionary<string, TraceSource>.KeyCollection names = this.traceSources.Keys;
                // With no registered sources the width defaults to 0 and nothing is listed.
                int width = (from x in names select x.Length).DefaultIfEmpty(0).Max();
                foreach (string name in from name in names
                                     orderby name
                                     select name)
                {
                    TraceSource source = this.traceSources[name];
                    Console.WriteLine("{0} Level {1} {2}", name.PadRight(width),
                        source.Switch.Level,
                        source.Listeners.Contains(this.ConsoleListener) ? "-> To console" : "");
                    if (listListeners)
                    {
                        foreach (TraceListener listener in source.Listeners)
                        {
                            Console.WriteLine(" {0} {1}", listener, listener.Name);
                        }

                        Console.WriteLine();
                    }
                }
            }
        }

        /// <summary>
        /// Static and set by FindViewAndTestStream; while it is null, LoadSettings finds no file
        /// and returns defaults.
        /// </summary>
        private static string settingsPath;
        /// <summary>
        /// Starts true, so sources registered before CreateConsoleListener get the early listener.
        /// </summary>
        private bool earlyTracing = true;


        /// <summary>
        /// Indexes the dictionary directly and throws for an unknown name; its only caller passes
        /// names taken from the keys.
        /// </summary>
        private bool IsListeningToConsole(string name)
        {
            return traceSources[name].Listeners.Contains(this.ConsoleListener);
        }

        /// <summary>
        /// SetLastError is set so that Marshal.GetLastWin32Error in IsFileInUse returns this call's
        /// error code; the managed enums are passed as the raw Win32 access, share and creation
        /// values.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateFile", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern Microsoft.Win32.SafeHandles.SafeFileHandle CreateFile(string fileName,
            FileSystemRights access, FileShare share, IntPtr securityAttributes, FileMode creationDisposition,
            FileOptions flags, IntPtr template);

        /// <summary>
        /// Win32 ERROR_SHARING_VIOLATION, the error CreateFile sets when another handle's sharing
        /// mode blocks the open.
        /// </summary>
        private const int ErrorSharingViolation = 32;
    }
}
