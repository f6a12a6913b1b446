/*
 * Keeps a registry of named trace sources, attaches one shared console listener to them, and
 * offers TRACE console commands that change their levels and console output at run time.
 * ReduceGroup creates the console listener; sources registered before it get the listener from
 * CreateConsoleListener, and later ones through DisposeClient only when its development-mode rule
 * allows. FormatCondition lazily opens a timestamped log file listener, and TestTextFile moves
 * idle old logs into a run folder that a background task zips and then prunes to a total size cap.
 * One saved flag, loaded at construction and written by START and STOP, decides whether sources
 * marked not for console are attached on development systems.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System.Threading.Tasks;

using PRIRORA.CmdInterp;
using EmbeddedUtils;
using ICSharpCode.SharpZipLib.Zip;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.Severity
{
    /// <summary>
    /// Its constructor loads settings, tries to create the log directory and registers the TRACE
    /// command group, so constructing it has those side effects.
    /// </summary>
    public class ViewStreamAspectToken : Singleton<ViewStreamAspectToken>
    {
        /// <summary>
        /// 1L &lt;&lt; 30 is 1,073,741,824 bytes (1 GiB), the cap on the summed size of zip
        /// archives; 32 is the Win32 sharing-violation error code that IsFileInUse checks for.
        /// </summary>
        private const long MaxArchiveSize = 1L << 30, ErrorSharingViolation = 32;
        private readonly SeverityTraceSource trace = new SeverityTraceSource("SeveritySetter", false);
        /// <summary>
        /// Keyed by TraceSource.Name with the default case-sensitive string comparer; every read
        /// and write of it happens under syncRoot.
        /// </summary>
        private readonly Dictionary<string, TraceSource> traceSources;
        /// <summary>
        /// Guards traceSources, listener changes, the lazy log listener and the flag change in
        /// SetNotForConsoleTraces; SaveSettings takes the settings lock inside it, so locks are
        /// always taken as syncRoot first, then settings.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// Replaced in the constructor by the result of LoadSettings; the object itself is the lock
        /// around reading and writing the flag.
        /// </summary>
        private readonly SeveritySetterSettings settings = new SeveritySetterSettings();

        private const string SettingsName = "SeveritySettings";

        /// <summary>
        /// settingsPath is static but assigned by each construction; logName defaults to the
        /// executable name and is the prefix of log file names.
        /// </summary>
        private static string settingsPath, logName = ProcessUtil.ExecutableName;
        /// <summary>
        /// Null until CreateConsoleListener runs; DisposeClient attaches nothing while it is null.
        /// </summary>
        private ConsoleTraceListener consoleListener = null;
        /// <summary>
        /// Set on the first FormatCondition read and cleared by ShowComponent.
        /// </summary>
        private DomainCollectionAspectToken logListener = null;

        /// <summary>
        /// A new prefix only affects a log listener created afterwards; an existing one keeps its
        /// file until ShowComponent clears it.
        /// </summary>
        public static string AllocateVector { get { return logName; } set { logName = value; } }
        private ConsoleTraceListener ConsoleListener { get { return consoleListener; } }
        public DomainCollectionAspectToken FormatCondition
        {
            get
            {
                // The unlocked read is the fast path; the second null check inside the lock makes
                // concurrent first readers share one listener.
                var value = logListener;
                // Created lazily on first read, under the lock so only one listener is made.
                // Example name:
                // "App_2024_01_31_13_05_09_Release.log".
                if (value != null)
                    return value;
                lock (syncRoot)
                {
                    // The file goes in the ResolveServer folder and is opened in append mode, so
                    // if ShowComponent and a new read fall within the same second the new listener
                    // reopens the same file and appends to it.
                    return logListener ?? (logListener = new DomainCollectionAspectToken(Path.Combine(BitmapEventArgsAspectToken.ResolveServer, string.Format("{0}_{1}_{2}.log", AllocateVector, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"), ProcessUtil.BuildType))));
                }
            }
        }
        
        public ViewStreamAspectToken()
        {
            // For an executable named App this gives AppSeveritySettings.cfg in ClearPath; it must
            // be set before LoadSettings reads it.
            settingsPath = Path.Combine(BitmapEventArgsAspectToken.ClearPath, ProcessUtil.ExecutableName + SettingsName + ".cfg");
            settings = LoadSettings();
            // A failure here is only printed and construction continues.
            if (!Directory.Exists(BitmapEventArgsAspectToken.ResolveServer))
            {
                try
                {
                    Directory.CreateDirectory(BitmapEventArgsAspectToken.ResolveServer);
                }
                catch (Exception e)
                {
                    Console.WriteLine("SeveritySetter() could not create log directory with: {0}", e);
                }
            }

            // LoadSettings runs earlier but uses only trace, which the field initializers have
            // already set.
            traceSources = new Dictionary<string, TraceSource>();

            // Each command below binds a name and help text to a handler method of this class; the
            // whole group is then passed to DatabaseScope through ConnectStore.
            var traceSetting = new DatabaseSite("TRACE", "Control tracing from various subsystems");

            traceSetting.SelectIcon(new ToolbarOptions("SHOW", "[t/f] Show level of TraceSources [and list listeners].", ShowTraces));
            traceSetting.SelectIcon(new ToolbarOptions("SET", "<trace> <level> [t/f] Set level of specified trace [and add console trace listener - defaults to true].", SetTrace));
            traceSetting.SelectIcon(new ToolbarOptions("SETName", "<name> <level> Set level of all traces which contain <name>", SetTracesByName));
            traceSetting.SelectIcon(new ToolbarOptions("SETALL", "<level> Set level for all the traces (and add console trace listener).", SetAllTraces));
            traceSetting.SelectIcon(new ToolbarOptions("CONSET", "<level> Set the level of the console trace listener itself.", SetConsoleLevel));
            traceSetting.SelectIcon(new ToolbarOptions("LISTEN", "<trace> Add console trace listener to specified trace.", Listen));
            traceSetting.SelectIcon(new ToolbarOptions("UNLISTEN", "[trace] Remove console trace listener [from specified trace only].", Unlisten));
            traceSetting.SelectIcon(new ToolbarOptions("STOP", "Stop all traces which are marked as not for console on development systems", StopTraces));
            traceSetting.SelectIcon(new ToolbarOptions("START", "Start all traces which are marked as not for console on development systems", StartTraces));

            Singleton<DatabaseScope>.Instance.ConnectStore(traceSetting);
        }

        /// <summary>
        /// Detaches and closes the current log listener so the next FormatCondition read opens a
        /// new timestamped file; with no listener it does nothing. The field is cleared before
        /// Close, the method does not take syncRoot, and any exception is printed, not thrown.
        /// </summary>
        public void ShowComponent()
        {
            try
            {
                var lastLog = logListener;
                if (lastLog != null)
                {
                    logListener = null;
                    lastLog.Close();
                    lastLog.Dispose();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("SeveritySetter.ResetLog(): Exception {0}", e);
            }
        }

        /// <summary>
        /// Serialized with DataContractSerializer; only the DataMember property is stored, and
        /// without a file the flag stays false.
        /// </summary>
        [DataContract]
        private class SeveritySetterSettings
        {
            private bool startTraces;

            [DataMember]
            public bool StartTracesMarkedAsNotForConsoleOnDevsSystems { get { return startTraces; } set { startTraces = value; } }
        }

        /// <summary>
        /// Returns defaults when the file is absent or cannot be opened or parsed; the failure is
        /// traced as an error and never thrown.
        /// </summary>
        private SeveritySetterSettings LoadSettings()
        {
            var result = new SeveritySetterSettings();
            try
            {
                if (File.Exists(settingsPath))
                {
                    using (
                        Stream stream = File.Open(settingsPath, FileMode.Open, FileAccess.Read, FileShare.Read)
                        )
                    {
                        var ser = new DataContractSerializer(typeof (SeveritySetterSettings));
                        result = (SeveritySetterSettings) ser.ReadObject(stream);
                    }
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed loading settings because {0}", e);
            }
            return result;
        }

        /// <summary>
        /// Overwrites the whole file with no sharing while holding the settings lock; any failure,
        /// ConnectPlugin's included, is traced and swallowed, so the flag in memory can then differ
        /// from the file.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                BitmapEventArgsAspectToken.ConnectPlugin(BitmapEventArgsAspectToken.ClearPath, null, null, null);
                lock (settings)
                {
                    using (
                        Stream stream = File.Open(settingsPath, FileMode.Create, FileAccess.Write, FileShare.None)
                        )
                    {
                        var ser = new DataContractSerializer(typeof (SeveritySetterSettings));
                        ser.WriteObject(stream, settings);
                    }
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed saving settings because {0}", e);
            }
        }

        /// <summary>
        /// Calling Win32 CreateFile directly yields an invalid handle plus a last-error code
        /// instead of an exception.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateFile", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern Microsoft.Win32.SafeHandles.SafeFileHandle CreateFile(string fileName, FileSystemRights desiredAccess, FileShare shareMode, IntPtr securityAttributes, FileMode creationDisposition, FileOptions flagsAndAttributes, IntPtr templateFile);

        /// <summary>
        /// True only when opening for Modify fails with a sharing violation; a missing file, denied
        /// access or any other error gives false, and a handle that did open is closed at once.
        /// </summary>
        private static bool IsFileInUse(string fileName)
        {
            bool result = false;
            var handle = CreateFile(fileName,
                FileSystemRights.Modify,
                FileShare.Write,
                IntPtr.Zero,
                FileMode.Open,
                FileOptions.None,
                IntPtr.Zero);

            if (handle.IsInvalid && Marshal.GetLastWin32Error() == ErrorSharingViolation)
                result = true;
            handle.Close();

            return result;
        }

        /// <summary>
        /// Moves every idle file in ResolveServer ending in &lt;BuildType&gt;.log, oldest first,
        /// into a Run_&lt;time&gt;_&lt;BuildType&gt; folder under DeployIcon, then zips that folder
        /// in the background. Files in use stay where they are, and all errors are traced rather
        /// than thrown.
        /// </summary>
        public void TestTextFile()
        {
            try
            {
                var sourcePath = new DirectoryInfo(BitmapEventArgsAspectToken.ResolveServer);

                // A log still held open by a listener also matches; only the in-use check below
                // keeps it in place.
                var sortedList = sourcePath.EnumerateFiles("*" + ProcessUtil.BuildType + ".log").ToList();
                if (sortedList.Any())
                {
                    sortedList.Sort(CompareLogsByCreationTime);

                    // Named after the oldest log that is not in use, so a log left in place does
                    // not give a later run the same folder name.
                    var firstFree = sortedList.FirstOrDefault(f => !IsFileInUse(f.FullName)) ?? sortedList[0];
                    DateTime first = firstFree.CreationTime;

                    // If every file is in use, the name falls back to the oldest file's time and
                    // the folder is still created but stays empty; CreateDirectory returns an
                    // existing folder of that name unchanged.
                    var newDir = Directory.CreateDirectory(
                        Path.Combine(BitmapEventArgsAspectToken.DeployIcon, string.Format("Run_{0}_{1}", first.ToString("yyyy_MM_dd_HH_mm_ss"), ProcessUtil.BuildType)));

                    bool messages = false;

                    foreach (var file in sortedList)
                    {
                        try
                        {
                            // Each file is checked again because it can become busy after the name
                            // was chosen; a failing MoveTo, such as one onto a same-named file
                            // already in the folder, is traced for that file only.
                            var fileInUse = IsFileInUse(file.FullName);

                            if (!fileInUse)
                            {
                                file.MoveTo(Path.Combine(newDir.FullName, file.Name));
                                messages = true;
                            }
                            else
                                trace.TraceEvent(
                                    TraceEventType.Warning, 0, "ArchiveLogs: File {0} in use.", file.FullName);
                        }
                        catch
                        {
                            trace.TraceEvent(TraceEventType.Warning,
                                0,
                                "Cannot archive log file: {0}.",
                                file.FullName);
                        }
                    }

                    // The zip runs on a thread-pool task only when at least one file moved;
                    // ZipLogs catches its own exceptions.
                    if (messages)
                    {
                        var asyncTask = new Task(ZipLogs, newDir);
                        asyncTask.Start();
                    }
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error caught in ArchiveLogs(): {0}.", e.Message);
            }
        }

        /// <summary>
        /// Receives the run folder as task state, zips it with its subfolders into a sibling .zip,
        /// deletes the folder if zipping worked, then deletes the oldest archives in the parent
        /// until their total is at most MaxArchiveSize. ShowDevice runs in finally after the
        /// earlier UncheckRegistry call, whatever fails in between.
        /// </summary>
        private void ZipLogs(object state)
        {
            try
            {
                CommandTableAspectToken.UncheckRegistry("ZipLogs");

                var logDir = (DirectoryInfo)state;

                string fullName = logDir.FullName;
                // ChangeExtension on a folder path appends .zip, so Run_x_Release becomes
                // Run_x_Release.zip; a dot in the folder name would have the text after it
                // replaced.
                string newName = Path.ChangeExtension(fullName, "zip");

                bool zipped = false;
                try
                {
                    var zip = new FastZip();
                    // The arguments are the zip path, the source folder, recurse into subfolders,
                    // and a null file filter.
                    zip.CreateZip(newName, fullName, true, null);
                    zipped = true;
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Cannot zip log files from {0}: {1}.", fullName, ex.Message);
                }

                // Read before the delete; it is null only for a root folder, and then nothing is
                // pruned.
                var parent = logDir.Parent;

                try
                {
                    // The folder is deleted only after zipping succeeded.
                    if (zipped)
                        logDir.Delete(true);
                }
                catch (Exception e)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Cannot delete directory {0}: {1}.", fullName, e.Message);
                }

                if (parent != null)
                {
                    // Every .zip in the parent counts, including the one just made, sorted oldest
                    // first.
                    var sortedList = parent.EnumerateFiles("*.zip").ToList();
                    sortedList.Sort(CompareArchivesByCreationTime);

                    long size = sortedList.Sum(GetFileSize);

                    int i = 0;
                    // Example: archives of 600, 500 and 200 MiB total 1300 MiB, above the 1024 MiB
                    // cap; deleting the 600 MiB one leaves 700 MiB and the loop stops. A lone
                    // archive larger than the cap is deleted too, and the loop ends when the list
                    // runs out.
                    while (size > MaxArchiveSize && i < sortedList.Count)
                    {
                        var file = sortedList[i++];
                        try
                        {
                            long fileSize = file.Length;
                            file.Delete();
                            size -= fileSize;
                        }
                        catch (Exception e)
                        {
                            // A failed delete leaves the size as it is, and the loop goes on with
                            // the next archive.
                            trace.TraceEvent(TraceEventType.Error, 0, "Cannot delete file {0}: {1}.", file.FullName, e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Exception caught while archiving logs: {0}.",  e.Message);
            }
            finally
            {
                CommandTableAspectToken.ShowDevice();
            }
        }

        /// <summary>
        /// The console listener must exist before RegisterOwnTrace so DisposeClient attaches it to
        /// this class's own trace; a second call would create another listener and make
        /// DisposeClient throw on the duplicate name.
        /// </summary>
        public void ReduceGroup()
        {
            CreateConsoleListener();
            RegisterOwnTrace();
            PartitionAttributeAspectToken.PublishClient();
        }

        /// <summary>
        /// Registers a source by its Name and, if the console listener exists, attaches it unless
        /// the source is a SeverityTraceSource marked NotToConsoleOnDevsSystems in development mode
        /// with the saved flag false. In design mode it returns false without registering; a name
        /// already registered makes Dictionary.Add throw.
        /// </summary>
        public bool /* Success*/ DisposeClient(TraceSource traceSource)      
        {
            if (ProcessUtil.IsInDesignMode)
                return false;
            
            bool StartTracesMarkedAsNotForConsoleOnDevsSystems;
            // The flag is read under the settings lock, which is released before syncRoot is
            // taken, so this method never holds both.
            lock (settings)
            {
                StartTracesMarkedAsNotForConsoleOnDevsSystems = settings.StartTracesMarkedAsNotForConsoleOnDevsSystems;
            }
            lock (syncRoot)
            {
                traceSources.Add(traceSource.Name, traceSource);
                // Example: a marked SeverityTraceSource in development mode with the flag false
                // gets no console listener; the same source outside development mode, or after
                // START has saved true, gets it.
                if (ConsoleListener != null && 
                    (!(traceSource is SeverityTraceSource) ||
                     !((SeverityTraceSource)traceSource).NotToConsoleOnDevsSystems ||
                     !ProcessUtil.IsInDevelopmentMode || StartTracesMarkedAsNotForConsoleOnDevsSystems))
                {
                    traceSource.Listeners.Add(ConsoleListener);
                }
            }
            return true;
        }

        private void RegisterOwnTrace()
        {
            DisposeClient(trace);
        }

        /// <summary>
        /// Assigns a new console listener and adds it to every source registered so far, without
        /// the development-mode check DisposeClient applies.
        /// </summary>
        private void CreateConsoleListener()
        {
            lock (syncRoot)
            {
                consoleListener = new ResourceEditorAspectToken {Name = "Severity"};

                foreach (var source in traceSources)
                {
                    source.Value.Listeners.Add(consoleListener);
                }
            }
        }

        /// <summary>
        /// Backs START and STOP; only SeverityTraceSources marked NotToConsoleOnDevsSystems are
        /// touched, getting the console listener added once or removed, regardless of development
        /// mode, and the flag is saved while syncRoot is still held.
        /// </summary>
        private void SetNotForConsoleTraces(bool start)
        {
            lock (syncRoot)
            {
                // The flag is set and saved once, whether or not a marked source is registered.
                settings.StartTracesMarkedAsNotForConsoleOnDevsSystems = start;
                foreach (var source in traceSources)
                {
                    var st = source.Value as SeverityTraceSource;
                    if (st == null || !st.NotToConsoleOnDevsSystems)
                        continue;
                    if (start)
                    {
                        {
                            settings.StartTracesMarkedAsNotForConsoleOnDevsSystems = true;
                            if (!st.Listeners.Contains(ConsoleListener))
                                st.Listeners.Add(ConsoleListener);
                        }
                    }
                    else
                    {
                        {
                            settings.StartTracesMarkedAsNotForConsoleOnDevsSystems = false;
                            st.Listeners.Remove(ConsoleListener);
                        }
                    }
                }
                SaveSettings();
            }
        }
   
        private void StopTraces()
        {
            SetNotForConsoleTraces(false);
        }

        private void StartTraces()
        {
            SetNotForConsoleTraces(true);
        }

        /// <summary>
        /// The name from FindDrive must match a registered name exactly, case included; a source
        /// already listening is left unchanged.
        /// </summary>
        private void Listen()
        {
            string source = Singleton<DatabaseScope>.Instance.FindDrive();

            lock (syncRoot)
            {
                if (traceSources.ContainsKey(source))
                {
                    var traceSource = traceSources[source];
                    if (!traceSource.Listeners.Contains(ConsoleListener))
                    {
                        traceSource.Listeners.Add(ConsoleListener);
                    }
                }
                else
                {
                    Console.WriteLine("Trace \"{0}\" not found", source);
                }
            }
        }

        /// <summary>
        /// When ExitDeployment returns true the console listener is removed from every source that
        /// has it; otherwise only from the source named by FindDrive, printing a message if that
        /// name is not registered.
        /// </summary>
        private void Unlisten()
        {
            lock (syncRoot)
            {
                if (Singleton<DatabaseScope>.Instance.ExitDeployment())
                {
                    // The query is lazy and runs during the loop, which only changes listener
                    // collections, never the dictionary keys it enumerates.
                    var activeTraces = from name in traceSources.Keys where IsListeningToConsole(name) select name;
                    foreach (string str in activeTraces)
                    {
                        traceSources[str].Listeners.Remove(ConsoleListener);
                    }
                }
                else
                {
                    string source = Singleton<DatabaseScope>.Instance.FindDrive();

                    if (traceSources.ContainsKey(source))
                    {
                        var traceSource = traceSources[source];
                        if (traceSource.Listeners.Contains(ConsoleListener))
                        {
                            traceSource.Listeners.Remove(ConsoleListener);
                        }
                    }
                    else
                    {
                        Console.WriteLine("Trace \"{0}\" not found", source);
                    }
                }
            }
        }

        /// <summary>
        /// Matches only the first three characters and is case-sensitive, so callers upper-case the
        /// text first. VERBOSE becomes VER and gives Verbose, while WA stays WA, prints the level
        /// list and returns false with level left at Off.
        /// </summary>
        private static bool TryParseLevel(string text, out SourceLevels level)
        {
            if (text.Length > 3)
            {
                text = text.Substring(0, 3);
            }

            bool success = true;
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
                    success = false;
                    break;
            }

            return success;
        }

        /// <summary>
        /// Reads the source name and then the level from FindDrive in that order, upper-casing only
        /// the level; the listener is added unless ExitDeployment and IncreaseIcon both return
        /// false.
        /// </summary>
        private void SetTrace()
        {
            string source = Singleton<DatabaseScope>.Instance.FindDrive();
            string level = Singleton<DatabaseScope>.Instance.FindDrive().ToUpper();

            var addTraceListener = true;
            if (!Singleton<DatabaseScope>.Instance.ExitDeployment())
            {
                addTraceListener = Singleton<DatabaseScope>.Instance.IncreaseIcon();
            }

            lock (syncRoot)
            {
                if (traceSources.ContainsKey(source))
                {
                    var traceSource = traceSources[source];
                    // The listener is added before the level is parsed, so a bad level still
                    // attaches the console while leaving the switch unchanged.
                    if (addTraceListener && !traceSource.Listeners.Contains(ConsoleListener))
                    {
                        traceSource.Listeners.Add(ConsoleListener);
                    }

                    SourceLevels result;
                    if (TryParseLevel(level, out result))
                    {
                        traceSource.Switch.Level = result;
                    }
                }
                else
                {
                    Console.WriteLine("Trace \"{0}\" not found", source);
                }
            }
        }

        /// <summary>
        /// Uses a case-sensitive substring test, so an empty name matches every source; each match
        /// is printed, attached to the console and given the level, and a bad level returns before
        /// any source is touched.
        /// </summary>
        private void SetTracesByName()
        {
            string name = Singleton<DatabaseScope>.Instance.FindDrive();
            string level = Singleton<DatabaseScope>.Instance.FindDrive().ToUpper();

            SourceLevels result;
            bool parseOk = TryParseLevel(level, out result);
            if (!parseOk)
                return;
            lock (syncRoot)
            {
                foreach (var source in from source in traceSources where source.Key.Contains(name) select source)
                {
                    {
                        Console.WriteLine("Set level for \"{0}\" to \"{1}\"", source.Key, level);
                        if (!source.Value.Listeners.Contains(ConsoleListener))
                        {
                            source.Value.Listeners.Add(ConsoleListener);
                        }
                        source.Value.Switch.Level = result;
                    }
                }
            }
        }

        private void SetAllTraces()
        {
            string level = Singleton<DatabaseScope>.Instance.FindDrive().ToUpper();

            SourceLevels result;
            // The level is parsed once before any source is touched. An invalid level prints the
            // help text once and adds no listener.
            if (!TryParseLevel(level, out result))
            {
                return;
            }
            lock (syncRoot)
            {
                foreach (var source in traceSources.Values)
                {
                    {
                        if (!source.Listeners.Contains(ConsoleListener))
                        {
                            source.Listeners.Add(ConsoleListener);
                        }
                        source.Switch.Level = result;
                    }
                }
            }
        }

        /// <summary>
        /// Filters what the shared console listener writes for every source it is attached to, on
        /// top of each source's own switch: sources at All with the console at ERR print only Error
        /// and Critical events.
        /// </summary>
        private void SetConsoleLevel()
        {
            string level = Singleton<DatabaseScope>.Instance.FindDrive().ToUpper();
            if (TryParseLevel(level, out SourceLevels result))
            {
                ConsoleListener.Filter = new EventTypeFilter(result);
            }
        }

        /// <summary>
        /// Lists every registered source sorted by name and padded to the longest name, with its
        /// level and a console marker; when ExitDeployment returns false, IncreaseIcon decides
        /// whether each source's listeners are listed too, followed by a blank line.
        /// </summary>
        private void ShowTraces()
        {
            bool verbose = false;
            // If no param, only show level.
            if (!Singleton<DatabaseScope>.Instance.ExitDeployment())
            {
                verbose = Singleton<DatabaseScope>.Instance.IncreaseIcon();
            }

            lock (syncRoot)
            {
                var sources = traceSources.Keys;
                // With no registered sources the width defaults to 0 and nothing is listed.
                int maxLength = sources.Select(GetNameLength).DefaultIfEmpty(0).Max();
                // OrderBy uses the default culture-sensitive string comparer, so the order can
                // differ from ordinal order.
                foreach (var name in sources.OrderBy(GetName))
                {
                    var source = traceSources[name];

                    Console.WriteLine(
                        "{0} Level {1} {2}",
                        name.PadRight(maxLength),
                        source.Switch.Level,
                        source.Listeners.Contains(ConsoleListener) ? "-> To console" : "");

                    if (verbose)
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
        /// Oldest creation time sorts first; equal times compare as 0, and List.Sort is not stable,
        /// so such files can come out in either order.
        /// </summary>
        private static int CompareLogsByCreationTime(FileInfo x, FileInfo y)
        {
            if (x.CreationTime < y.CreationTime) return -1;
            return x.CreationTime > y.CreationTime ? 1 : 0;
        }

        /// <summary>
        /// Same oldest-first ordering, used so pruning deletes the oldest archives first.
        /// </summary>
        private static int CompareArchivesByCreationTime(FileInfo x, FileInfo y)
        {
            if (x.CreationTime < y.CreationTime) return -1;
            return x.CreationTime > y.CreationTime ? 1 : 0;
        }

        /// <summary>
        /// Selector for Sum over the archive list in ZipLogs.
        /// </summary>
        private static long GetFileSize(FileInfo file)
        {
            return file.Length;
        }

        /// <summary>
        /// The name must be a registered key, as it is when called from Unlisten's query over
        /// traceSources.Keys; any other name throws KeyNotFoundException.
        /// </summary>
        private bool IsListeningToConsole(string name)
        {
            return traceSources[name].Listeners.Contains(ConsoleListener);
        }

        /// <summary>
        /// Selector used with Select in ShowTraces to find the padding width.
        /// </summary>
        private static int GetNameLength(string name)
        {
            return name.Length;
        }

        /// <summary>
        /// Identity key for OrderBy in ShowTraces.
        /// </summary>
        private static string GetName(string name)
        {
            return name;
        }

    }
}
