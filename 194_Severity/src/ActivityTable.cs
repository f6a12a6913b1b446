/*
 * Keeps a registry of named TraceSources for the process, a single console listener that is
 * attached to them on request, and a per-run log file listener. It also registers a TRACE command
 * group whose handlers change source levels and console listeners. The constructor loads a saved
 * flag from a settings file, ensures the log directory exists and registers the commands.
 * CloseActivator then creates the console listener and registers this class's own trace; until it
 * runs, ConsoleListener is null. Registration and every command that touches the registry run
 * under syncRoot, while the settings object is its own lock around the flag and the file write.
 * UncheckView moves finished log files into a Run_ folder and hands it to a background task that
 * zips the folder and trims older archives to 1 GiB in total.
 */
namespace PRIRORA.Severity
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;
    using System.Security.AccessControl;
    using System.Threading;
    using System.Threading.Tasks;
    using PRIRORA.CmdInterp;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using ICSharpCode.SharpZipLib.Zip;
    using Microsoft.Win32.SafeHandles;
    using Utils;

    public class ActivityTable : Singleton<ActivityTable>
    {
        /// <summary>
        /// This is 1 GiB (1024 × 1024 × 1024 bytes). ZipLogs deletes the oldest .zip archives until
        /// their combined size is at or below this value.
        /// </summary>
        private const long MaxArchiveSize = 1073741824L;
        private const string SettingsName = "SeveritySettings";
        /// <summary>
        /// This is the Win32 ERROR_SHARING_VIOLATION code, the only last-error value IsFileLocked
        /// treats as "in use" after a failed CreateFile.
        /// </summary>
        private const int ErrorSharingViolation = 32;
        /// <summary>
        /// Sources are keyed by TraceSource.Name and guarded by syncRoot. Registering a name a
        /// second time makes PublishToolbar's Add throw.
        /// </summary>
        private readonly Dictionary<string, TraceSource> traceSources;
        /// <summary>
        /// This stays null until CreateConsoleListener runs. One instance is shared by every source
        /// it is attached to, so a filter that CONSET sets on it applies to all of them at once.
        /// </summary>
        private ConsoleTraceListener consoleListener;
        /// <summary>
        /// Holds the current run's log file listener. The first ChangeDatabase read creates it and
        /// DeleteFunction releases it.
        /// </summary>
        private ConnectionDesigner logListener;
        /// <summary>
        /// This class's own source. RegisterOwnTrace registers it, and it reports errors from
        /// loading settings, saving settings and archiving logs.
        /// </summary>
        private readonly SeverityTraceSource trace = new SeverityTraceSource("SeveritySetter", false);
        /// <summary>
        /// Guards traceSources, the creation of consoleListener and the one-time creation of
        /// logListener.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// The constructor replaces this with the loaded copy. The instance also serves as the lock
        /// around reading the flag and writing the settings file.
        /// </summary>
        private readonly SeveritySetterSettings settings = new SeveritySetterSettings();
        public ActivityTable()
        {
            // settingsPath is static but is assigned here, and it must be set before LoadSettings
            // reads it on the next line.
            ActivityTable.settingsPath = Path.Combine(XmlFileLayout.PublishBookmark, ProcessUtil.FindConfig + "SeveritySettings.cfg");
            this.settings = this.LoadSettings();
            // A failure to create the log directory is only printed, and construction continues.
            if (!Directory.Exists(XmlFileLayout.ShowSymbol))
            {
                try
                {
                    Directory.CreateDirectory(XmlFileLayout.ShowSymbol);
                }
                catch (Exception exception)
                {
                    Console.WriteLine("SeveritySetter() could not create log directory with: {0}", exception);
                }
            }
            // The registry is created after LoadSettings, which uses trace but not traceSources.
            this.traceSources = new Dictionary<string, TraceSource>();
            // Each command below is bound to a private handler through BuilderResolver, and the
            // whole TRACE group is handed to ProjectTree.ToggleTemplate at the end.
            DeploymentList list = new DeploymentList("TRACE", "Control tracing from various subsystems");
            list.EditImage(new CommandService("SHOW", "[t/f] Show level of TraceSources [and list listeners].", new BuilderResolver(this.ShowCommand)));
            list.EditImage(new CommandService("SET", "<trace> <level> [t/f] Set level of specified trace [and add console trace listener - defaults to true].", new BuilderResolver(this.SetCommand)));
            list.EditImage(new CommandService("SETName", "<name> <level> Set level of all traces which contain <name>", new BuilderResolver(this.SetNameCommand)));
            list.EditImage(new CommandService("SETALL", "<level> Set level for all the traces (and add console trace listener).", new BuilderResolver(this.SetAllCommand)));
            list.EditImage(new CommandService("CONSET", "<level> Set the level of the console trace listener itself.", new BuilderResolver(this.ConsoleLevelCommand)));
            list.EditImage(new CommandService("LISTEN", "<trace> Add console trace listener to specified trace.", new BuilderResolver(this.ListenCommand)));
            list.EditImage(new CommandService("UNLISTEN", "[trace] Remove console trace listener [from specified trace only].", new BuilderResolver(this.UnlistenCommand)));
            list.EditImage(new CommandService("STOP", "Stop all traces which are marked as not for console on development systems", new BuilderResolver(this.StopCommand)));
            list.EditImage(new CommandService("START", "Start all traces which are marked as not for console on development systems", new BuilderResolver(this.StartCommand)));
            Singleton<ProjectTree>.Instance.ToggleTemplate(list);
        }
        /// <summary>
        /// Prefix for new log file names. It defaults to ProcessUtil.FindConfig, the same value the
        /// settings file name begins with.
        /// </summary>
        private static string logFilePrefix = ProcessUtil.FindConfig;
        /// <summary>
        /// A change here affects only log files created afterwards, because ChangeDatabase opens
        /// its file once and then reuses it.
        /// </summary>
        public static string EditMethod { 
          get { return logFilePrefix; }
          set { logFilePrefix = value; }
        }
        private ConsoleTraceListener ConsoleListener
        {
            get
            {
                return this.consoleListener;
            }
        }
        public ConnectionDesigner ChangeDatabase
        {
            get
            {
                ConnectionDesigner disposeProcessor = this.logListener;
                if (disposeProcessor == null)
                {
                    // Lazily creates one log file per process run, named
                    // prefix_timestamp_suffix.log, e.g. "App_2020_01_02_03_04_05_X.log"; later
                    // calls reuse it until DeleteFunction clears it. It is created under syncRoot
                    // and checked again there, so two first callers open only one file.
                    lock (this.syncRoot)
                    {
                        disposeProcessor = this.logListener;
                        if (disposeProcessor == null)
                        {
                            disposeProcessor = this.logListener = new ConnectionDesigner(Path.Combine(XmlFileLayout.ShowSymbol, string.Format("{0}_{1}_{2}.log", ActivityTable.EditMethod, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"), ProcessUtil.ClearPackage)));
                        }
                    }
                }
                return disposeProcessor;
            }
        }
        public void DeleteFunction()
        {
            try
            {
                // The field is cleared before Close, so a later ChangeDatabase read opens a new
                // timestamped file instead of returning the closed listener. Errors from Close or
                // Dispose are printed, not thrown.
                ConnectionDesigner disposeProcessor = this.logListener;
                if (disposeProcessor != null)
                {
                    this.logListener = null;
                    disposeProcessor.Close();
                    disposeProcessor.Dispose();
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("SeveritySetter.ResetLog(): Exception {0}", exception);
            }
        }
        private SeveritySetterSettings LoadSettings()
        {
            // Starts from defaults (flag false), so a missing file, or any failure to read or
            // deserialize, returns defaults. A failure is also traced as an error.
            SeveritySetterSettings loaded = new SeveritySetterSettings();
            try
            {
                if (File.Exists(ActivityTable.settingsPath))
                {
                    using (Stream stream = File.Open(ActivityTable.settingsPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        DataContractSerializer serializer = new DataContractSerializer(typeof(SeveritySetterSettings));
                        loaded = (SeveritySetterSettings) serializer.ReadObject(stream);
                    }
                }
            }
            catch (Exception exception)
            {
                this.trace.TraceEvent(TraceEventType.Error, 0, "Failed loading settings because {0}", new object[] { exception });
            }
            return loaded;
        }
        private void SaveSettings()
        {
            try
            {
                // UncheckTemplate is called on PublishBookmark, the folder that settingsPath is
                // built from, before the file is opened.
                XmlFileLayout.UncheckTemplate(XmlFileLayout.PublishBookmark, null, null, null);
                bool lockTaken = false;
                try
                {
                    // Lock order is syncRoot before settings, because SetDevSystemTraces calls
                    // this method while holding syncRoot. PublishToolbar releases the settings
                    // lock before taking syncRoot, so it never holds both at once.
                    Monitor.Enter(this.settings, ref lockTaken);
                    // FileMode.Create truncates an existing file, and FileShare.None keeps other
                    // opens out during the write. Any failure is traced and swallowed, which
                    // leaves the changed flag in memory only.
                    using (Stream stream = File.Open(ActivityTable.settingsPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        DataContractSerializer serializer = new DataContractSerializer(typeof(SeveritySetterSettings));
                        serializer.WriteObject(stream, this.settings);
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this.settings);
                    }
                }
            }
            catch (Exception exception)
            {
                this.trace.TraceEvent(TraceEventType.Error, 0, "Failed saving settings because {0}", new object[] { exception });
            }
        }
        private static bool IsFileLocked(string path)
        {
            bool inUse = false;
            // Requests modify access while letting others only write. The file counts as locked
            // only when this open fails with a sharing violation, so a missing file or denied
            // access reads as not locked.
            SafeFileHandle handle = ActivityTable.CreateFile(path, FileSystemRights.Modify, FileShare.Write, IntPtr.Zero, FileMode.Open, FileOptions.None, IntPtr.Zero);
            if (handle.IsInvalid && (Marshal.GetLastWin32Error() == ActivityTable.ErrorSharingViolation))
            {
                inUse = true;
            }
            handle.Close();
            return inUse;
        }
        public void UncheckView()
        {
            try
            {
                DirectoryInfo info = new DirectoryInfo(XmlFileLayout.ShowSymbol);
                // Matches only files ending in ProcessUtil.ClearPackage followed by .log, which is
                // the suffix ChangeDatabase gives its files.
                List<FileInfo> logFiles = info.EnumerateFiles(string.Format("*{0}.log", ProcessUtil.ClearPackage)).ToList<FileInfo>();
                if (logFiles.Any<FileInfo>())
                {
                    // Oldest first; the oldest file not in use supplies the folder timestamp, so a
                    // locked file left in place does not give a later call the same folder name.
                    logFiles.Sort(ActivityTable.CompareLogFiles);
                    // If every file is locked, the oldest file still supplies the timestamp.
                    FileInfo firstFree = logFiles.FirstOrDefault(f => !ActivityTable.IsFileLocked(f.FullName)) ?? logFiles[0];
                    DateTime creationUnused = firstFree.CreationTime;
                    // CreateDirectory returns the existing folder when the name is already taken,
                    // so moved files can join an earlier folder with the same name.
                    DirectoryInfo archiveDir = Directory.CreateDirectory(Path.Combine(XmlFileLayout.ExtractDevice, string.Format("Run_{0}_{1}", creationUnused.ToString("yyyy_MM_dd_HH_mm_ss"), ProcessUtil.ClearPackage)));
                    bool moveToDir = false;
                    foreach (FileInfo file in logFiles)
                    {
                        try
                        {
                            // Each file is checked again here. A locked file stays in the log
                            // folder for a later call, and a failed move is traced and skipped.
                            bool clearTable = ActivityTable.IsFileLocked(file.FullName);
                            if (!clearTable)
                            {
                                file.MoveTo(Path.Combine(archiveDir.FullName, file.Name));
                                moveToDir = true;
                            }
                            else
                            {
                                this.trace.TraceEvent(TraceEventType.Information, 0, "ArchiveLogs: File {0} in use.", new object[] { file.FullName });
                            }
                        }
                        catch
                        {
                            this.trace.TraceEvent(TraceEventType.Information, 0, "Cannot archive log file: {0}.", new object[] { file.FullName });
                        }
                    }
                    // The zip task starts only when at least one file was moved.
                    if (moveToDir)
                    {
                        // UncheckView returns without waiting for the task, and ZipLogs catches
                        // its own exceptions.
                        Task task = new Task(new Action<object>(this.ZipLogs), archiveDir);
                        task.Start();
                    }
                }
            }
            catch (Exception exception)
            {
                this.trace.TraceEvent(TraceEventType.Error, 0, "Error caught in ArchiveLogs(): {0}.", new object[] { exception.Message });
            }
        }
        /// <summary>
        /// Runs on a task: zips the Run_ folder to a sibling .zip, deletes the folder, then trims
        /// old archives. Each step catches its own errors; the folder is deleted only when the zip
        /// succeeded, and the trim runs either way.
        /// </summary>
        private void ZipLogs(object state)
        {
            try
            {
                // Paired with ProjectStack.EditClient in the finally block, so the closing call
                // runs even when archiving throws.
                ProjectStack.ViewTextFile("ZipLogs");
                DirectoryInfo logArchive = (DirectoryInfo) state;
                string zipTargetUnused = logArchive.FullName;
                // The zip path is the folder path with a .zip extension, so the archive sits
                // beside the folder in ExtractDevice.
                string zipFilenameUnused = Path.ChangeExtension(zipTargetUnused, "zip");
                bool zipped = false;
                try
                {
                    FastZip zipperUnused = new FastZip();
                    // The true argument makes FastZip recurse into subfolders, and the null filter
                    // includes every file.
                    zipperUnused.CreateZip(zipFilenameUnused, zipTargetUnused, true, null);
                    zipped = true;
                }
                catch (Exception exception)
                {
                    this.trace.TraceEvent(TraceEventType.Error, 0, "Cannot zip log files from {0}: {1}.", new object[] { zipTargetUnused, exception.Message });
                }
                DirectoryInfo parentDir = logArchive.Parent;
                try
                {
                    if (zipped)
                    {
                        logArchive.Delete(true);
                    }
                }
                catch (Exception exception2)
                {
                    this.trace.TraceEvent(TraceEventType.Error, 0, "Cannot delete directory {0}: {1}.", new object[] { zipTargetUnused, exception2.Message });
                }
                if (parentDir != null)
                {
                    // Every .zip in the parent folder counts toward the limit, including the one
                    // just written. Sorting oldest first by creation time means the oldest
                    // archives are deleted first.
                    List<FileInfo> archives = parentDir.EnumerateFiles("*.zip").ToList<FileInfo>();
                    archives.Sort(ActivityTable.CompareArchives);
                    long sumSizeUnused = archives.Sum<FileInfo>(new Func<FileInfo, long>(ActivityTable.GetFileLength));
                    int fileIndex = 0;
                    // Example: archives of 600, 500 and 300 MiB, oldest first, total 1400 MiB.
                    // Deleting the 600 MiB archive leaves 800 MiB, which is within 1024 MiB, so
                    // the loop stops.
                    while ((sumSizeUnused > MaxArchiveSize) && (fileIndex < archives.Count))
                    {
                        try
                        {
                            long fileSizeUnused = archives[fileIndex].Length;
                            archives[fileIndex].Delete();
                            fileIndex++;
                            sumSizeUnused -= fileSizeUnused;
                        }
                        catch (Exception exception3)
                        {
                            // A failed delete leaves the total as it is and moves on to the next
                            // archive, so fileIndex always advances and no file is retried forever.
                            this.trace.TraceEvent(TraceEventType.Error, 0, "Cannot delete file {0}: {1}.", new object[] { archives[fileIndex].FullName, exception3 });
                            fileIndex++;
                        }
                    }
                }
            }
            catch (Exception exception4)
            {
                this.trace.TraceEvent(TraceEventType.Error, 0, "Exception caught while archiving logs: {0}.", new object[] { exception4.Message });
            }
            finally
            {
                ProjectStack.EditClient();
            }
        }
        public void CloseActivator()
        {
            // The console listener is created before the own trace is registered, so
            // PublishToolbar finds it and can attach it.
            this.CreateConsoleListener();
            this.RegisterOwnTrace();
            OptionsCollection.CopyAddin();
        }
        public bool PublishToolbar(TraceSource source)
        {
            // When ProcessUtil.ChangeWindow is true, the source is not registered at all and the
            // method returns false.
            if (ProcessUtil.ChangeWindow)
            {
                return false;
            }
            bool startTracesMarkedAsNotForConsoleOnDevsSystemsUnused;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.settings, ref lockTaken);
                // The flag is copied under the settings lock and used after that lock is released.
                startTracesMarkedAsNotForConsoleOnDevsSystemsUnused = this.settings.StartTracesMarkedAsNotForConsoleOnDevsSystems;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.settings);
                }
            }
            bool lockTaken2 = false;
            try
            {
                Monitor.Enter(this.syncRoot, ref lockTaken2);
                // Dictionary.Add throws on a name that is already registered, and the finally
                // block still releases syncRoot.
                this.traceSources.Add(source.Name, source);
                if (this.ConsoleListener != null)
                {
                    SeverityTraceSource sourceUnused = source as SeverityTraceSource;
                    // The console listener is attached in every case except one: the source is a
                    // SeverityTraceSource marked NotToConsoleOnDevsSystems,
                    // ProcessUtil.FindBuilder is true, and the saved start flag is false.
                    if (((sourceUnused == null) || !sourceUnused.NotToConsoleOnDevsSystems) || (!ProcessUtil.FindBuilder || startTracesMarkedAsNotForConsoleOnDevsSystemsUnused))
                    {
                        source.Listeners.Add(this.ConsoleListener);
                    }
                }
            }
            finally
            {
                if (lockTaken2)
                {
                    Monitor.Exit(this.syncRoot);
                }
            }
            return true;
        }
        private void RegisterOwnTrace()
        {
            this.PublishToolbar(this.trace);
        }
        private void CreateConsoleListener()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.syncRoot, ref lockTaken);
                // A new listener is created and added to every source already registered, so
                // sources that were registered earlier also get console output.
                this.consoleListener = new TeltanexLayout { Name = "Severity" };
                foreach (KeyValuePair<string, TraceSource> instanceUnused in this.traceSources)
                {
                    instanceUnused.Value.Listeners.Add(this.consoleListener);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.syncRoot);
                }
            }
        }
        /// <summary>
        /// Adds or removes the console listener on every source marked not for console on
        /// development systems and saves the flag once, whether or not such a source exists.
        /// </summary>
        private void SetDevSystemTraces(bool start)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.syncRoot, ref lockTaken);
                this.settings.StartTracesMarkedAsNotForConsoleOnDevsSystems = start;
                foreach (KeyValuePair<string, TraceSource> pair in this.traceSources)
                {
                    SeverityTraceSource instanceUnused = pair.Value as SeverityTraceSource;
                    if (instanceUnused != null && instanceUnused.NotToConsoleOnDevsSystems)
                    {
                        if (start)
                        {
                            this.settings.StartTracesMarkedAsNotForConsoleOnDevsSystems = true;
                            // The Contains check keeps repeated START commands from attaching the
                            // listener twice.
                            if (!instanceUnused.Listeners.Contains(this.ConsoleListener))
                            {
                                instanceUnused.Listeners.Add(this.ConsoleListener);
                            }
                        }
                        else
                        {
                            this.settings.StartTracesMarkedAsNotForConsoleOnDevsSystems = false;
                            instanceUnused.Listeners.Remove(this.ConsoleListener);
                        }
                    }
                }
                this.SaveSettings();
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.syncRoot);
                }
            }
        }
        private void StopCommand()
        {
            this.SetDevSystemTraces(false);
        }
        private void StartCommand()
        {
            this.SetDevSystemTraces(true);
        }
        /// <summary>
        /// Calls Win32 CreateFile through P/Invoke. SetLastError lets IsFileLocked read the failure
        /// code with Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint="CreateFile", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern SafeFileHandle CreateFile(string fileName, FileSystemRights desiredAccess, FileShare shareMode, IntPtr securityAttributes, FileMode creationDisposition, FileOptions flagsAndAttributes, IntPtr templateFile);
        private void ListenCommand()
        {
            // The ConnectDatabase result is the trace name, matched exactly and case-sensitively
            // against registered names.
            string idUnused = Singleton<ProjectTree>.Instance.ConnectDatabase();
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.syncRoot, ref lockTaken);
                if (this.traceSources.ContainsKey(idUnused))
                {
                    TraceSource instanceUnused = this.traceSources[idUnused];
                    // The Contains check keeps a repeated LISTEN from attaching the listener
                    // twice.
                    if (!instanceUnused.Listeners.Contains(this.ConsoleListener))
                    {
                        instanceUnused.Listeners.Add(this.ConsoleListener);
                    }
                }
                else
                {
                    Console.WriteLine("Trace \"{0}\" not found", idUnused);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.syncRoot);
                }
            }
        }
        private void UnlistenCommand()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.syncRoot, ref lockTaken);
                // When ListDisk returns true, the listener is removed from every source that has
                // it. Otherwise it is removed only from the source named by ConnectDatabase.
                if (Singleton<ProjectTree>.Instance.ListDisk())
                {
                    foreach (string name in this.traceSources.Keys.Where<string>(this.IsListeningToConsole))
                    {
                        this.traceSources[name].Listeners.Remove(this.ConsoleListener);
                    }
                }
                else
                {
                    string idUnused = Singleton<ProjectTree>.Instance.ConnectDatabase();
                    if (this.traceSources.ContainsKey(idUnused))
                    {
                        TraceSource instanceUnused = this.traceSources[idUnused];
                        if (instanceUnused.Listeners.Contains(this.ConsoleListener))
                        {
                            instanceUnused.Listeners.Remove(this.ConsoleListener);
                        }
                    }
                    else
                    {
                        Console.WriteLine("Trace \"{0}\" not found", idUnused);
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.syncRoot);
                }
            }
        }
        /// <summary>
        /// Only the first three characters are matched, case-sensitively, so callers upper-case the
        /// text first. For example, "VERBOSE" becomes "VER" and gives Verbose, and so does "VERX".
        /// Anything else, including text shorter than three characters, prints the valid list,
        /// leaves level as Off and returns false.
        /// </summary>
        private static bool TryParseLevel(string text, out SourceLevels level)
        {
            if (text.Length > 3)
            {
                text = text.Substring(0, 3);
            }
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
        private void SetCommand()
        {
            // The first ConnectDatabase result is the trace name and the second, upper-cased, is
            // the level. The add-listener flag stays true unless ListDisk returns false, in which
            // case ClearConfig supplies it.
            string idUnused = Singleton<ProjectTree>.Instance.ConnectDatabase();
            string levelUnused = Singleton<ProjectTree>.Instance.ConnectDatabase().ToUpper();
            bool addOutputUnused = true;
            if (!Singleton<ProjectTree>.Instance.ListDisk())
            {
                addOutputUnused = Singleton<ProjectTree>.Instance.ClearConfig();
            }
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.syncRoot, ref lockTaken);
                if (this.traceSources.ContainsKey(idUnused))
                {
                    TraceSource instanceUnused = this.traceSources[idUnused];
                    // The listener is added before the level is parsed, so an invalid level still
                    // attaches it but leaves the level unchanged. An unknown trace name prints
                    // "not found", and its level text is never checked.
                    if (addOutputUnused && !instanceUnused.Listeners.Contains(this.ConsoleListener))
                    {
                        instanceUnused.Listeners.Add(this.ConsoleListener);
                    }
                    SourceLevels levelUnused2;
                    if (TryParseLevel(levelUnused, out levelUnused2))
                    {
                        instanceUnused.Switch.Level = levelUnused2;
                    }
                }
                else
                {
                    Console.WriteLine("Trace \"{0}\" not found", idUnused);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.syncRoot);
                }
            }
        }
        private void SetNameCommand()
        {
            string idUnused = Singleton<ProjectTree>.Instance.ConnectDatabase();
            string levelUnused = Singleton<ProjectTree>.Instance.ConnectDatabase().ToUpper();
            SourceLevels levelUnused2;
            if (TryParseLevel(levelUnused, out levelUnused2))
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(this.syncRoot, ref lockTaken);
                    foreach (KeyValuePair<string, TraceSource> pair in this.traceSources)
                    {
                        // This is an ordinal, case-sensitive substring test: "Net" selects both
                        // "NetClient" and "SubNet". The name is not upper-cased, and if no name
                        // matches, nothing is printed.
                        if (pair.Key.Contains(idUnused))
                        {
                            Console.WriteLine("Set level for \"{0}\" to \"{1}\"", pair.Key, levelUnused);
                            if (!pair.Value.Listeners.Contains(this.ConsoleListener))
                            {
                                pair.Value.Listeners.Add(this.ConsoleListener);
                            }
                            pair.Value.Switch.Level = levelUnused2;
                        }
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this.syncRoot);
                    }
                }
            }
        }
        /// <summary>
        /// The level is parsed once before the lock, so an invalid level prints the valid list once
        /// and changes nothing.
        /// </summary>
        private void SetAllCommand()
        {
            string levelUnused = Singleton<ProjectTree>.Instance.ConnectDatabase().ToUpper();
            SourceLevels levelUnused2;
            if (!TryParseLevel(levelUnused, out levelUnused2))
            {
                return;
            }
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.syncRoot, ref lockTaken);
                foreach (TraceSource instanceUnused in this.traceSources.Values)
                {
                    if (!instanceUnused.Listeners.Contains(this.ConsoleListener))
                    {
                        instanceUnused.Listeners.Add(this.ConsoleListener);
                    }
                    instanceUnused.Switch.Level = levelUnused2;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.syncRoot);
                }
            }
        }
        private void ConsoleLevelCommand()
        {
            string levelUnused = Singleton<ProjectTree>.Instance.ConnectDatabase().ToUpper();
            SourceLevels levelUnused2;
            if (TryParseLevel(levelUnused, out levelUnused2))
            {
                // Replaces the filter on the shared console listener, so it limits console output
                // from every attached source, whatever each source's own level is.
                this.ConsoleListener.Filter = new EventTypeFilter(levelUnused2);
            }
        }
        private void ShowCommand()
        {
            bool showListenersUnused = false;
            // ClearConfig is consulted only when ListDisk returns false, and listeners are printed
            // only when ClearConfig returns true.
            if (!Singleton<ProjectTree>.Instance.ListDisk())
            {
                showListenersUnused = Singleton<ProjectTree>.Instance.ClearConfig();
            }
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.syncRoot, ref lockTaken);
                Dictionary<string, TraceSource>.KeyCollection keyCollectionUnused = this.traceSources.Keys;
                // With no registered sources the width defaults to 0 and nothing is listed.
                int widestTraceLengthUnused = keyCollectionUnused.Select<string, int>(ActivityTable.GetLength).DefaultIfEmpty(0).Max();
                // Names are sorted with the default string comparer and padded to the widest name.
                // For example, the names "A" and "Long" give a width of 4, so "A" prints as "A
                // ".
                foreach (string nameUnused in keyCollectionUnused.OrderBy<string, string>(ActivityTable.GetKey))
                {
                    TraceSource source = this.traceSources[nameUnused];
                    Console.WriteLine("{0} Level {1} {2}", nameUnused.PadRight(widestTraceLengthUnused), source.Switch.Level, source.Listeners.Contains(this.ConsoleListener) ? "-> To console" : "");
                    if (showListenersUnused)
                    {
                        foreach (TraceListener listener in source.Listeners)
                        {
                            Console.WriteLine(" {0} {1}", listener, listener.Name);
                        }
                        Console.WriteLine();
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.syncRoot);
                }
            }
        }
        /// <summary>
        /// Sorts ascending by creation time, oldest first. Equal times compare as 0, and List.Sort
        /// is unstable, so their relative order is not fixed.
        /// </summary>
        private static int CompareLogFiles(FileInfo first, FileInfo second)
        {
            if (first.CreationTime < second.CreationTime)
            {
                return -1;
            }
            if (first.CreationTime > second.CreationTime)
            {
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Uses the same oldest-first order, which decides which archives ZipLogs deletes first.
        /// </summary>
        private static int CompareArchives(FileInfo first, FileInfo second)
        {
            if (first.CreationTime < second.CreationTime)
            {
                return -1;
            }
            if (first.CreationTime > second.CreationTime)
            {
                return 1;
            }
            return 0;
        }
        private static long GetFileLength(FileInfo file)
        {
            return file.Length;
        }
        /// <summary>
        /// Used as the Where predicate in UNLISTEN. The caller holds syncRoot and passes only
        /// registered names.
        /// </summary>
        private bool IsListeningToConsole(string name)
        {
            return this.traceSources[name].Listeners.Contains(this.ConsoleListener);
        }
        /// <summary>
        /// GetLength and GetKey serve as the Select and OrderBy delegates in ShowCommand.
        /// </summary>
        private static int GetLength(string name)
        {
            return name.Length;
        }
        private static string GetKey(string name)
        {
            return name;
        }
        /// <summary>
        /// The constructor sets this from PublishBookmark and FindConfig, and both LoadSettings and
        /// SaveSettings read it.
        /// </summary>
        private static string settingsPath;
        /// <summary>
        /// Persisted with DataContractSerializer. The flag defaults to false whenever no file is
        /// read.
        /// </summary>
        [DataContract]
        private class SeveritySetterSettings
        {
            private bool startTraces;
            /// <summary>
            /// The only persisted value, serialized under this property's name.
            /// </summary>
            [DataMember]
            public bool StartTracesMarkedAsNotForConsoleOnDevsSystems
            {
                get
                {
                    return this.startTraces;
                }
                set
                {
                    this.startTraces = value;
                }
            }
        }
    }
}
