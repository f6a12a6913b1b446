/*
 * Keeps a registry of named TraceSource objects and controls how they reach the console, a per-run
 * log file and a log archive. The constructor loads one saved flag from a .cfg file, creates the
 * log directory and registers a TRACE command whose sub-commands change the levels and console
 * listeners of registered sources. The console listener exists only after FreeAspect has run, and
 * InsertGroup attaches it only to sources registered after that point. OpenDialog lazily opens the
 * timestamped log file and BuildView closes it. ChangePackage moves finished logs into a run
 * folder and zips that folder on a background task, which then trims old zips to a 1 GiB total.
 */
#region SETTINGS
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System.Threading.Tasks;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using PRIRORA.CmdInterp;
using EmbeddedUtils;

using ICSharpCode.SharpZipLib.Zip;
#endregion

namespace PRIRORA.Severity {
    public class ConfigType:Singleton<ConfigType> {
        /// <summary>
        /// Byte limit on the total size of the zip archives kept beside each other: 1024 * 1024 *
        /// 1024 = 1,073,741,824 bytes.
        /// </summary>
        private const long logCache = 1024 * 1024 * 1024;
        /// <summary>
        /// Middle part of the settings file name. The constructor builds the name as
        /// ProcessUtil.DeployAddin + this + ".cfg".
        /// </summary>
        private const string queryMap = "SeveritySettings";
        /// <summary>
        /// Prefix of the log file name that OpenDialog creates. It starts as
        /// ProcessUtil.DeployAddin and can be changed through ReducePage. The settings file name
        /// does not use it.
        /// </summary>
        private static string cancelCollection = ProcessUtil.DeployAddin;
        
        /// <summary>
        /// Win32 error code that SortToolbox compares with the last error after a failed open, to
        /// decide that a file is in use.
        /// </summary>
        private const int rootUserData = 32;

        /// <summary>
        /// P/Invoke to the Win32 CreateFile function. SetLastError is set so that SortToolbox can
        /// read the failure code through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateFile", CharSet = CharSet.Auto,
                  SetLastError = true)]
        private static extern Microsoft.Win32.SafeHandles.SafeFileHandle
                AddTeltanex(
                    string  categorySet,
                    FileSystemRights   optionsID, 
                    FileShare propStoreHeader, 
                    IntPtr    addressID, 
                    FileMode  previousSession, 
                    FileOptions currentUri,
                    IntPtr    valuesHeader);

        /// <summary>
        /// Changing this only affects log files that OpenDialog creates afterwards. A file that is
        /// already open keeps its name.
        /// </summary>
        public static string ReducePage {
            get {
                return cancelCollection;
            }

            set {
                cancelCollection = value;
            }
        }

        /// <summary>
        /// This class's own trace source. FreeAspect registers it through InsertTeltanex, so it
        /// shows in the TRACE commands like any other source.
        /// </summary>
        private readonly  SeverityTraceSource log = new SeverityTraceSource("SeveritySetter", false);

        /// <summary>
        /// Registry of sources keyed by TraceSource.Name. Dictionary.Add is used, so registering a
        /// second source with the same name throws. The default string comparer makes every lookup
        /// by the TRACE commands case-sensitive.
        /// </summary>
        private readonly  Dictionary<string, TraceSource> pathHeader;

        /// <summary>
        /// Console listener shared by all sources. It stays null until CleanCommand runs, and
        /// InsertGroup skips attaching it while it is null.
        /// </summary>
        private ConsoleTraceListener versionMap;
        private ConsoleTraceListener SplitPath { get { return versionMap; } }

        /// <summary>
        /// Log file listener created lazily by OpenDialog and cleared by BuildView.
        /// </summary>
        private AssistantInvoker cancelHandle;
        
        /// <summary>
        /// Full path of the settings file. It is static but assigned by the constructor, which must
        /// happen before DeployTeltanex reads it and before EnableCommand writes to it.
        /// </summary>
        private static string reasonList;

        #region Lockable members
        // These are private because nobody else should access them - a TraceSource should "know" what
        // is good for it!

        private readonly object            messageAvailable       = new object();
        /// <summary>
        /// Holds the single persisted flag. InsertGroup and EnableCommand lock on this object,
        /// while ConnectNode changes it under messageAvailable.
        /// </summary>
        private readonly SeveritySetterSettings lineSet = new SeveritySetterSettings();
        #endregion

        #region SETTINGS
        
        /// <summary>
        /// Serialized with DataContractSerializer. Only members marked DataMember are read or
        /// written, so a new setting needs that attribute to persist.
        /// </summary>
        [DataContract]
        class SeveritySetterSettings {
            private Boolean categorySet;

            [DataMember]
            public Boolean StartTracesMarkedAsNotForConsoleOnDevsSystems {
                get { return categorySet; }
                set { categorySet = value; }
            }
        }

        /// <summary>
        /// Reads the settings file when it exists and returns what it holds. A missing file, or any
        /// read or parse error (which is logged), yields a fresh object whose flag is false.
        /// </summary>
        private SeveritySetterSettings DeployTeltanex() {
            SeveritySetterSettings newSettings = new SeveritySetterSettings();
            try {
                if (File.Exists(reasonList)) {
                    using (Stream readStream =
                                  File.Open(reasonList,
                                        FileMode.Open,
                                        FileAccess.Read,
                                        FileShare.Read)) {
                        DataContractSerializer ser =
                            new DataContractSerializer(typeof(SeveritySetterSettings));

                        newSettings =
                            (SeveritySetterSettings)ser.ReadObject(readStream);
                    }
                }
            } catch (Exception ex) {
                log.TraceEvent(TraceEventType.Error, 0, "Failed loading settings because {0}", ex);
            }

            return newSettings;
        }
        
        /// <summary>
        /// Overwrites the settings file with the current lineSet, because FileMode.Create truncates
        /// an existing file. Errors are logged and not rethrown, so a failed save leaves only the
        /// in-memory value changed.
        /// </summary>
        private void EnableCommand() {
            try {
                TextFileSettings.CopyReference(TextFileSettings.ExitDisk, null, null, null);
                lock (lineSet) {
                    using (Stream saveStream =
                              File.Open(reasonList,
                                      FileMode.Create,
                                      FileAccess.Write,
                                      FileShare.None)) {
                        DataContractSerializer ser =
                            new DataContractSerializer(typeof(SeveritySetterSettings));

                        ser.WriteObject(saveStream, lineSet);
                    }
                }
            } catch (Exception ex) {
                log.TraceEvent(TraceEventType.Error, 0, "Failed saving settings because {0}", ex);
            }
        }

        #endregion
        /// <summary>
        /// The settings path is set first because DeployTeltanex reads the static reasonList.
        /// </summary>
        public ConfigType() {
            reasonList = Path.Combine(
                            TextFileSettings.ExitDisk,
                            ProcessUtil.DeployAddin + queryMap + ".cfg");
            lineSet = DeployTeltanex();

            // A failure to create the log directory is only printed to the console, and
            // construction continues.
            if (!Directory.Exists(TextFileSettings.ReplaceTextFile)) {
                try {
                    Directory.CreateDirectory(TextFileSettings.ReplaceTextFile);
                } catch (Exception ex) {
                    Console.WriteLine("SeveritySetter() could not create log directory with: {0}", ex);
                }
            }

            pathHeader = new Dictionary<string, TraceSource>();

            // Each OptionsSet below links a sub-command word and its help text to a handler
            // method. Handlers read their arguments through successive calls on the
            // DeploymentFactory singleton.
            LineAttribute severityVerbCheck =
                new LineAttribute("TRACE", "Control tracing from various subsystems");
            
            severityVerbCheck.ConnectFunction(
                new OptionsSet(
                    "SHOW", 
                    "[t/f] Show level of TraceSources [and list listeners].", 
                    ReduceMenu));

            severityVerbCheck.ConnectFunction(
                new OptionsSet(
                    "SET",
                    "<trace> <level> [t/f] Set level of specified trace [and add console trace listener - defaults to true].",
                    ListIcon));
            
            severityVerbCheck.ConnectFunction(
                new OptionsSet(
                    "SETName",
                    "<name> <level> Set level of all traces which contain <name>",
                    ShowAssembly));

            severityVerbCheck.ConnectFunction(
                new OptionsSet(
                    "SETALL", 
                    "<level> Set level for all the traces (and add console trace listener).",
                    SplitDirectory));

            severityVerbCheck.ConnectFunction(
                new OptionsSet(
                    "CONSET", 
                    "<level> Set the level of the console trace listener itself.",
                    ResolveView));

            severityVerbCheck.ConnectFunction(
                new OptionsSet(
                    "LISTEN",
                    "<trace> Add console trace listener to specified trace.",
                    SelectBookmark));

            severityVerbCheck.ConnectFunction(
                new OptionsSet(
                    "UNLISTEN",
                    "[trace] Remove console trace listener [from specified trace only].",
                    CloseTreeNode));
            
            severityVerbCheck.ConnectFunction(
                new OptionsSet(
                    "STOP",
                    "Stop all traces which are marked as not for console on development systems",
                    SearchFunction));

            severityVerbCheck.ConnectFunction(
                new OptionsSet(
                    "START",
                    "Start all traces which are marked as not for console on development systems",
                    GenerateClient));

            // The finished TRACE verb, with all nine sub-commands, is handed to the
            // DeploymentFactory singleton.
            Singleton<DeploymentFactory>.Instance.DeleteStream(severityVerbCheck);
        }

        /// <summary>
        /// File name example: prefix "App" gives App_ followed by the creation time as
        /// yyyy_MM_dd_HH_mm_ss, then _ and ProcessUtil.AllocateFile, then .log. ChangePackage later
        /// matches files that end in AllocateFile + ".log".
        /// </summary>
        public AssistantInvoker OpenDialog {
            get {
                // A local copy is read so the null check and the return use one value even if
                // BuildView clears the field meanwhile. Creation is locked and checked again
                // there, so two callers racing here open only one file.
                AssistantInvoker newTraceListener = cancelHandle;

                if (newTraceListener == null) {
                    lock (messageAvailable) {
                        newTraceListener = cancelHandle;
                        if (newTraceListener == null) {
                            newTraceListener =
                                  cancelHandle = new AssistantInvoker(Path.Combine(
                                      TextFileSettings.ReplaceTextFile,
                                      string.Format("{0}_{1}_{2}.log",
                                          ReducePage,
                                          DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"),
                                          ProcessUtil.AllocateFile)));
                        }
                    }
                }

                return newTraceListener;
            }
        }
        
        /// <summary>
        /// Not locked. The field is cleared before Close and Dispose, so a later OpenDialog read
        /// creates a new, newly timestamped file instead of returning the closed listener.
        /// </summary>
        public void BuildView() {
            // Close current log file if it exists
            try {
                AssistantInvoker oldTraceListener = cancelHandle;

                if (oldTraceListener != null) {
                    cancelHandle = null;
                    oldTraceListener.Close();
                    oldTraceListener.Dispose();
                }
            } catch (Exception e) {
                Console.WriteLine("SeveritySetter.ResetLog(): Exception {0}", e);
            }
        }

        /// <summary>
        /// Returns false without registering when ProcessUtil.OrderTextFile is true, and returns
        /// true otherwise. The console listener is attached unless all of these hold: the source is
        /// a SeverityTraceSource marked NotToConsoleOnDevsSystems, ProcessUtil.TestSolution is
        /// true, and the saved flag is false.
        /// </summary>
        public bool InsertGroup(TraceSource categorySet) {
            if (ProcessUtil.OrderTextFile) {
                return false;
            }

            bool starttracesmarkedasnotforconsoleondevssystems;

            // The flag is copied under its own lock before messageAvailable is taken, so both
            // locks are never held together here.
            lock (lineSet) {
                starttracesmarkedasnotforconsoleondevssystems = lineSet.StartTracesMarkedAsNotForConsoleOnDevsSystems;
            }

            lock (messageAvailable) {
                pathHeader.Add(categorySet.Name, categorySet);
                if (SplitPath != null) {
                    if (!(categorySet is SeverityTraceSource) ||
                        !((SeverityTraceSource)categorySet).NotToConsoleOnDevsSystems ||
                        !ProcessUtil.TestSolution || starttracesmarkedasnotforconsoleondevssystems) {
                        categorySet.Listeners.Add(SplitPath);
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Registers this class's own log source like any other.
        /// </summary>
        private void InsertTeltanex() {
            InsertGroup(log);
        }

        /// <summary>
        /// Creates a new console listener and adds it to every source already registered. Sources
        /// registered later get it from InsertGroup. A repeated call replaces the field but leaves
        /// earlier listeners attached to the sources.
        /// </summary>
        private void CleanCommand() {
            lock (messageAvailable) {
                versionMap             = new MemoryAttribute { Name = "Severity" };
                        
                foreach (KeyValuePair<String, TraceSource> item in pathHeader) {
                    item.Value.Listeners.Add(versionMap);
                }
            }
        }

        /// <summary>
        /// Handler core for STOP (false) and START (true). It records the choice in the saved flag
        /// and adds or removes the console listener only on SeverityTraceSource entries marked
        /// NotToConsoleOnDevsSystems. Unmarked sources keep their listeners as they are.
        /// </summary>
        private void ConnectNode(bool categorySet) {
            lock (messageAvailable) {
                lineSet.StartTracesMarkedAsNotForConsoleOnDevsSystems = categorySet;
                foreach (var item in pathHeader) {
                    SeverityTraceSource thisSeveritySetter = item.Value as SeverityTraceSource;

                    if (thisSeveritySetter != null) {
                        // The setting is saved once after the loop, whether or not any marked
                        // source is registered.
                        if (thisSeveritySetter.NotToConsoleOnDevsSystems) {
                            if (categorySet == true) {
                                lineSet.StartTracesMarkedAsNotForConsoleOnDevsSystems = true;
                                if (!thisSeveritySetter.Listeners.Contains(SplitPath)) {
                                    thisSeveritySetter.Listeners.Add(SplitPath);
                                }
                            } else {
                                lineSet.StartTracesMarkedAsNotForConsoleOnDevsSystems = false;
                                thisSeveritySetter.Listeners.Remove(SplitPath);
                            }
                        }
                    }
                }
                // Saves while messageAvailable is still held. EnableCommand then takes the lineSet
                // lock as well.
                EnableCommand();
            }
        }

        private void SearchFunction() {
            ConnectNode(false);
        }
        
        private void GenerateClient() {
            ConnectNode(true);
        }

        /// <summary>
        /// LISTEN: takes one trace name, which must match a registered name exactly. The name is
        /// not upper-cased. Adding is skipped when the listener is already present.
        /// </summary>
        private void SelectBookmark() {
            string p1 = Singleton<DeploymentFactory>.Instance.CloneTextFile();
            lock (messageAvailable) {
                if (pathHeader.ContainsKey(p1)) {
                    TraceSource thisTraceSource = pathHeader[p1];

                    if (!thisTraceSource.Listeners.Contains(SplitPath)) {
                        thisTraceSource.Listeners.Add(SplitPath);
                    }
                } else {
                    Console.WriteLine("Trace \"{0}\" not found", p1);
                }
            }
        }

        /// <summary>
        /// UNLISTEN: when ViewXmlFile returns true, removes the console listener from every source
        /// that has it. Otherwise it reads one trace name and removes it from that source only.
        /// </summary>
        private void CloseTreeNode() {
            lock (messageAvailable) {
                if (Singleton<DeploymentFactory>.Instance.ViewXmlFile()) {
                    Dictionary<string, TraceSource>.KeyCollection keys = pathHeader.Keys;
                    // Only listeners are removed inside the loop and the dictionary itself is not
                    // changed, so enumerating its keys stays valid.
                    foreach (string key in keys.Where(ProcessEmulator)) {
                            pathHeader[key].Listeners.Remove(SplitPath);
                    }
                } else {
                    string p1 = Singleton<DeploymentFactory>.Instance.CloneTextFile();

                    if (pathHeader.ContainsKey(p1)) {
                        TraceSource thisTraceSource = pathHeader[p1];

                        if (thisTraceSource.Listeners.Contains(SplitPath)) {
                            thisTraceSource.Listeners.Remove(SplitPath);
                        }
                    } else {
                        Console.WriteLine("Trace \"{0}\" not found", p1);
                    }
                }
            }
        }

        /// <summary>
        /// Only the first three characters decide the level, so "VERBOSE", "VER" and "VERX" all
        /// give Verbose. Callers upper-case the text first. Input shorter than three characters,
        /// such as "AL", matches no case: it prints the help list, returns false and leaves
        /// optionsID at Off.
        /// </summary>
        private static bool ToggleNetwork(string categorySet, out SourceLevels optionsID) {
            if (categorySet.Length > 3) {
                categorySet = categorySet.Substring(0, 3);
            }

            bool retVal = true;

            optionsID = SourceLevels.Off;
            switch (categorySet) {
                case "ACT":
                    optionsID = SourceLevels.ActivityTracing;
                    break;
                case "ALL":
                    optionsID = SourceLevels.All;
                    break;
                case "CRI":
                    optionsID = SourceLevels.Critical;
                    break;
                case "ERR":
                    optionsID = SourceLevels.Error;
                    break;
                case "INF":
                    optionsID = SourceLevels.Information;
                    break;
                case "OFF":
                    optionsID = SourceLevels.Off;
                    break;
                case "VER":
                    optionsID = SourceLevels.Verbose;
                    break;
                case "WAR":
                    optionsID = SourceLevels.Warning;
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
                    retVal = false;
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// SET: reads the name, then the level, then an optional true/false that defaults to true.
        /// The listener is added before the level is checked, so an invalid level still attaches
        /// the console listener but leaves Switch.Level unchanged.
        /// </summary>
        private void ListIcon() {
            string p1      = Singleton<DeploymentFactory>.Instance.CloneTextFile();
            string newLevel = Singleton<DeploymentFactory>.Instance.CloneTextFile().ToUpper();
            bool bAddConsole = true;
                    
            if (!Singleton<DeploymentFactory>.Instance.ViewXmlFile()) {
                bAddConsole = Singleton<DeploymentFactory>.Instance.DisableTextFile();
            }

            lock (messageAvailable) {
                if (pathHeader.ContainsKey(p1)) {
                    TraceSource thisTraceSource = pathHeader[p1];
                    SourceLevels clintLevel;

                    if (bAddConsole && !thisTraceSource.Listeners.Contains(SplitPath)) {
                        thisTraceSource.Listeners.Add(SplitPath);
                    }

                    if (ToggleNetwork(newLevel, out clintLevel)) {
                        thisTraceSource.Switch.Level = clintLevel;
                    }
                } else {
                    Console.WriteLine("Trace \"{0}\" not found", p1);
                }
            }
        }

        /// <summary>
        /// SETName: applies the level to every registered source whose name contains the given
        /// text, using a case-sensitive substring match. A bad level returns before any source is
        /// touched. Each match is printed, gets the console listener and then the new level.
        /// </summary>
        private void ShowAssembly() {
            string p1 = Singleton<DeploymentFactory>.Instance.CloneTextFile();
            string newLevel = Singleton<DeploymentFactory>.Instance.CloneTextFile().ToUpper();
            SourceLevels clintLevel;

            if (!ToggleNetwork(newLevel, out clintLevel)) {
                return;
            }
             
            lock (messageAvailable) {
                foreach (KeyValuePair<String, TraceSource> item in pathHeader) {
                    if (item.Key.Contains(p1)) {
                        Console.WriteLine("Set level for \"{0}\" to \"{1}\"", item.Key, newLevel);

                        TraceSource thisTraceSource = item.Value;

                        if (!thisTraceSource.Listeners.Contains(SplitPath)) {
                            thisTraceSource.Listeners.Add(SplitPath);
                        }
                        thisTraceSource.Switch.Level = clintLevel;
                    }
                }
            }
        }
                
        /// <summary>
        /// SETALL: sets one level on every registered source and ensures each has the console
        /// listener.
        /// </summary>
        private void SplitDirectory() {
            string mark = Singleton<DeploymentFactory>.Instance.CloneTextFile().ToUpper();
            SourceLevels clintLevel;

            // The level is parsed once before any source is touched, so a bad level prints the
            // help once and changes neither levels nor listeners.
            if (!ToggleNetwork(mark, out clintLevel)) {
                return;
            }
                    
            lock (messageAvailable) {
                foreach (TraceSource thisTraceSource in pathHeader.Values) {
                    if (!thisTraceSource.Listeners.Contains(SplitPath)) {
                        thisTraceSource.Listeners.Add(SplitPath);
                    }

                    thisTraceSource.Switch.Level = clintLevel;
                }
            }
        }

        /// <summary>
        /// CONSET: changes only the filter on the shared console listener. The sources' own levels
        /// are untouched, so an event must pass both the source switch and this filter to appear.
        /// </summary>
        private void ResolveView() {
            string setLevel = Singleton<DeploymentFactory>.Instance.CloneTextFile().ToUpper();
            SourceLevels clintLevel;

            if (ToggleNetwork(setLevel, out clintLevel)) {
                SplitPath.Filter = new EventTypeFilter(clintLevel);
            } 
        }

        /// <summary>
        /// SHOW: lists every source in ordinal name order with its level, and marks those feeding
        /// the console. An optional true argument also lists each source's listeners, followed by a
        /// blank line.
        /// </summary>
        private void ReduceMenu() {
            bool immediate = false;
        
            if (!Singleton<DeploymentFactory>.Instance.ViewXmlFile()) {
                immediate = Singleton<DeploymentFactory>.Instance.DisableTextFile();
            }
        
            lock (messageAvailable) {
                Dictionary<String, TraceSource>.KeyCollection sourceKeys = pathHeader.Keys;

                // With no registered sources the width defaults to 0 and nothing is listed.
                int maxKeyLength = sourceKeys.Select(key => key.Length).DefaultIfEmpty(0).Max();

                foreach (var key in sourceKeys.OrderBy(key => key)) {
                    TraceSource thisTraceSource = pathHeader[key];

                    Console.WriteLine("{0} Level {1} {2}",
                        key.PadRight(maxKeyLength),
                        thisTraceSource.Switch.Level,
                        thisTraceSource.Listeners.Contains(SplitPath) ? "-> To console" : "");
                    if (immediate) {
                        foreach (TraceListener item in thisTraceSource.Listeners) {
                            Console.WriteLine(" {0} {1}", item, item.Name);
                        }
                        Console.WriteLine();
                    }
                }
            }
        }
        
#region ArchiveLogs

        /// <summary>
        /// Orders files by creation time, oldest first. ChangePackage uses it to pick the oldest
        /// free log.
        /// </summary>
        private static int OrderControl(FileInfo categorySet, FileInfo optionsID) {
            if (categorySet.CreationTime < optionsID.CreationTime) {
                return -1;
            }
            if (categorySet.CreationTime > optionsID.CreationTime) {
                return 1;
            }
            return 0;
        }
        
        /// <summary>
        /// Same ordering as OrderControl, oldest first. It drives which zip archives are deleted
        /// first when trimming.
        /// </summary>
        private static int DisconnectFile(FileInfo categorySet, FileInfo optionsID) {
            if (categorySet.CreationTime < optionsID.CreationTime) {
                return -1;
            }
            if (categorySet.CreationTime > optionsID.CreationTime) {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Selector used to total the zip sizes.
        /// </summary>
        private static long PrintProcess(FileInfo categorySet) {
            return categorySet.Length;
        }

        /// <summary>
        /// Tries to open an existing file with Modify rights while sharing only write access. It
        /// returns true only when the open fails with the code held in rootUserData. Success, or
        /// failure with any other code, returns false. The handle is closed in either case.
        /// </summary>
        private static bool SortToolbox(string categorySet) {
            bool returnVar = false;

            Microsoft.Win32.SafeHandles.SafeFileHandle result = AddTeltanex(categorySet,
                      FileSystemRights.Modify,
                      FileShare.Write,
                      IntPtr.Zero,
                      FileMode.Open,
                      FileOptions.None,
                      IntPtr.Zero);

            if (result.IsInvalid && Marshal.GetLastWin32Error() == rootUserData) {
                returnVar = true;
            }
            result.Close();

            return returnVar;
        }

        /// <summary>
        /// Archives the current process's logs. Matching files are sorted oldest first, and those
        /// not in use are moved into a new Run_ folder under TextFileSettings.OrderReference. If at
        /// least one file moved, a task zips that folder. In-use files stay and are logged. If none
        /// moved, the folder stays empty and no task starts.
        /// </summary>
        public void ChangePackage() {
            try {
                DirectoryInfo di = new DirectoryInfo(TextFileSettings.ReplaceTextFile);

                List<FileInfo> logFiles =
                    di.EnumerateFiles(string.Format("*{0}.log", ProcessUtil.AllocateFile)).ToList();
                        
                if (logFiles.Any()) {
                    logFiles.Sort(OrderControl);

                    // The run folder is named after the oldest matching log that is not in use,
                    // so a log left in place does not give a later call the same folder name.
                    FileInfo oldestFree = logFiles.FirstOrDefault(f => !SortToolbox(f.FullName)) ?? logFiles[0];
                    DateTime oldestDateInFileSet = oldestFree.CreationTime;

                    DirectoryInfo archiveDirInfo =
                        Directory.CreateDirectory(
                            Path.Combine(
                                TextFileSettings.OrderReference,
                                string.Format(
                                    "Run_{0}_{1}",
                                    oldestDateInFileSet.ToString("yyyy_MM_dd_HH_mm_ss"),
                                    ProcessUtil.AllocateFile)));

                    bool newLogsArchived = false;

                    foreach (FileInfo fi in logFiles) {
                        try {
                            // Each file is checked again at move time, since its state may have
                            // changed after the folder name was chosen.
                            bool inUse = SortToolbox(fi.FullName);

                            if (!inUse) {
                                fi.MoveTo(Path.Combine(archiveDirInfo.FullName, fi.Name));
                                newLogsArchived = true;
                            } else {
                                log.TraceEvent(TraceEventType.Warning, 0, "ArchiveLogs: File {0} in use.", fi.FullName);
                            }
                        } catch {
                            log.TraceEvent(TraceEventType.Warning, 0, "Cannot archive log file: {0}.", fi.FullName);
                        }
                    }

                    if (newLogsArchived) {
                        // Compress archiveDirInfo asynchronously
                        Task zipTask = new Task(
                            SplitTeltanex, archiveDirInfo);
                        zipTask.Start();
                    }
                }
            } catch (Exception ex) {
                log.TraceEvent(TraceEventType.Error, 0, "Error caught in ArchiveLogs(): {0}.", ex.Message);
            }
        }

        /// <summary>
        /// Runs on the background task between ConfigService.RebuildStream("ZipLogs") and
        /// ConfigService.ViewOptions. The finally block makes the second call happen even after an
        /// error. It zips the run folder beside itself, deletes the folder, then trims the zips in
        /// that parent folder.
        /// </summary>
        private void SplitTeltanex(object categorySet) {
            try {
                try {
                    ConfigService.RebuildStream("ZipLogs");

                    DirectoryInfo di = (DirectoryInfo)categorySet;
                    string dirName = di.FullName;

                    // Compress the directory to a zip file with the same name as the
                    // directory, but with the .zip extension.
                    string zipFileName = Path.ChangeExtension(dirName, "zip");

                    bool zipped = false;

                    try {
                        FastZip fz = new FastZip();
                        // The true argument makes FastZip include subfolders, and the null filter
                        // adds every file.
                        fz.CreateZip(zipFileName, dirName, true, null);
                        zipped = true;
                    } catch (Exception ex) {
                        log.TraceEvent(TraceEventType.Error, 0, "Cannot zip log files from {0}: {1}.", dirName, ex.Message);
                    }

                    DirectoryInfo parentDirInfo = di.Parent;

                    try {
                        // The directory is deleted only when zipping succeeded, so otherwise the
                        // moved logs are kept unzipped.
                        if (zipped) {
                            di.Delete(true);
                        }
                    } catch (Exception ex) {
                        log.TraceEvent(TraceEventType.Error, 0, "Cannot delete directory {0}: {1}.", dirName, ex.Message);
                    }

                    // All zips in the parent folder count toward the limit, including ones from
                    // earlier runs. Example: three 500 MiB zips total 1,572,864,000 bytes, which
                    // is over 1,073,741,824. The oldest is deleted, leaving 1,048,576,000 bytes,
                    // and the loop stops.
                    if (parentDirInfo != null) {
                        // See if the total size of the zipped logfiles now
                        // exceeds the cache limit specified by the constant
                        // called logCache
                        List<FileInfo> logFilesList = parentDirInfo.EnumerateFiles("*.zip").ToList();

                        logFilesList.Sort(DisconnectFile);

                        long cacheSize = logFilesList.Sum(PrintProcess);
                        int logFilesListIter = 0;

                        // The index bound ends the loop even if deletes keep failing while the
                        // total stays over the limit.
                        while (cacheSize > logCache && logFilesListIter < logFilesList.Count) {
                            // Delete files until the cache doesn't exceed the log cache limit
                            try {
                                long currFileSize = logFilesList[logFilesListIter].Length;
                                logFilesList[logFilesListIter++].Delete();
                                cacheSize -= currFileSize;
                            } catch (Exception ex) {
                                // A failed delete leaves the running total as it is, and the loop
                                // goes on with the next file.
                                // The index was already advanced by the failed statement, so the
                                // file that failed is at index minus one.
                                log.TraceEvent(TraceEventType.Error, 0, "Cannot delete file {0}: {1}.", logFilesList[logFilesListIter - 1].FullName, ex);
                            }
                        }
                    }
                } catch (Exception ex) {
                    log.TraceEvent(TraceEventType.Error, 0, "Exception caught while archiving logs: {0}.", ex.Message);
                }
            } finally {
                ConfigService.ViewOptions();
            }
        }

#endregion

        /// <summary>
        /// Order matters. The console listener is created before the class's own source is
        /// registered, so InsertGroup can attach it to that source.
        /// </summary>
        public void FreeAspect() {
            CleanCommand();
            InsertTeltanex();
            FunctionSite.NavigateWindow();
        }

        /// <summary>
        /// Filter for UNLISTEN that keeps only the names whose source currently has the console
        /// listener.
        /// </summary>
        private bool ProcessEmulator(string categorySet) {
            return pathHeader[categorySet].Listeners.Contains(SplitPath);
        }
    }

    /// <summary>
    /// Console listener that writes each event on one line as local time | type | source | [id |]
    /// message. The id column appears only when the id is non-zero. It flushes after every event.
    /// </summary>
    class MemoryAttribute : ConsoleTraceListener {
        public MemoryAttribute() {
        }

        public override void TraceEvent(
            TraceEventCache eventCache,
            string source,
            TraceEventType eventType,
            int id,
            string message) {
            if (id == 0) {
                WriteLine(string.Format("{0} | {1} | {2} | {3}",
                    DiskFactory.HideFunction(eventCache.DateTime.ToLocalTime()),
                    eventType, source, message));
            } else {
                WriteLine(string.Format("{0} | {1} | {2} | {3} | {4}",
                    DiskFactory.HideFunction(eventCache.DateTime.ToLocalTime()),
                    eventType, source, id, message));
            }
            Flush();
        }

        /// <summary>
        /// Formats the arguments into the message when args is non-null. Otherwise the format text
        /// is passed through unchanged as the message.
        /// </summary>
        public override void TraceEvent(
            TraceEventCache eventCache,
            string source,
            TraceEventType eventType,
            int id,
            string format,
            params object[] args) {
            if (args != null) {
                TraceEvent(eventCache, 
                    source, 
                    eventType,
                    id, 
                    string.Format(format, args));
            } else {
                TraceEvent(eventCache, 
                    source, 
                    eventType,
                    id, 
                    format);
            }
        }
    }

    /// <summary>
    /// Text-writer listener over the stream that ProcessContext.JoinNode returns, given append
    /// mode, write access and read sharing.
    /// </summary>
    public class AssistantInvoker : TextWriterTraceListener {
        public AssistantInvoker(string categorySet) : base(ProcessContext.JoinNode(categorySet, FileMode.Append, FileAccess.Write, FileShare.Read)) {}
    }

    public static class DiskFactory {
        /// <summary>
        /// The colons are escaped so they print as literal colons instead of the culture's time
        /// separator. Example output: 2-digit month, day, hour, minute and second after a 4-digit
        /// year, as yyyy-MM-dd HH:mm:ss.
        /// </summary>
        public static string HideFunction(DateTime categorySet) {
            return categorySet.ToString("yyyy-MM-dd HH\\:mm\\:ss");
        }
    }

} //  namespace Severity
