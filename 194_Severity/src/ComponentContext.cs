/*
 * Keeps one process-wide registry of TraceSource objects, sends their output first to an in-memory
 * buffer and later to a shared console listener, and lets an operator change levels and listeners
 * through the TRACE console subcommands. Sources join through FormatReference, which records them
 * by name in captionCache and attaches whichever listeners exist at that moment. The startup order
 * the code relies on is AllocatePackage (settings path, saved flag, log directory), then
 * IncreaseAspect, which moves every known source from the buffer to the console listener, then
 * TestTemplate, which replays the buffered text into that listener. The firstCancel lock guards
 * the registry, the listener fields and the early-buffering flag, while the one saved setting is
 * locked on its own object. ConnectDatabase moves finished logs into per-run directories under a
 * cross-process mutex and hands each directory to a background task that zips it and deletes the
 * oldest archives beyond a size cap.
 */
namespace PRIRORA.Severity
{
    using ICSharpCode.SharpZipLib.Zip;
    using Microsoft.Win32.SafeHandles;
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

    /// <summary>
    /// All state lives on the one instance except urlMap, which is static and set by
    /// AllocatePackage; every command handler works on captionCache under firstCancel.
    /// </summary>
    public class ComponentContext : Singleton<ComponentContext>
    {
        // maximum total size of archived zip files (0x40000000L = 1GiB)
        const long handlerList = 0x40000000L;
        const string handlerCache = "SeveritySettings";       // file in which SeveritySetter settings are stored
        /// <summary>
        /// Win32 last-error value that NavigateStream compares against to report a file as in use;
        /// any other failure code is not counted as in use.
        /// </summary>
        const int colorCount = 32;
        /// <summary>
        /// Static and settable; its value when DeleteView is first read becomes the first part of
        /// the log file name, so a change only takes effect if made before that first read.
        /// </summary>
        public static string TestNetwork { get; set; } = ProcessUtil.AddProcess;

        /// <summary>
        /// Registered sources keyed by TraceSource.Name with the default case-sensitive comparer,
        /// so every console command must give a name with exact case, and a second source with the
        /// same name is rejected by Add in FormatReference.
        /// </summary>
        private readonly Dictionary<string, TraceSource> captionCache;
        /// <summary>
        /// Null until DeployIcon runs; FormatReference and the command handlers attach this single
        /// listener to sources, and CONSET sets its filter.
        /// </summary>
        private ConsoleTraceListener firstUri;
        /// <summary>
        /// Read-only alias for firstUri; every use of the console listener goes through it.
        /// </summary>
        private ConsoleTraceListener DisconnectStream
        {
            get
            {
                return this.firstUri;
            }
        }
        public Stream DeleteView { get
            {
                // The field is read into a local first so the common path, with the file already
                // open, takes no lock.
                Stream captionID = this.captionID;
                if (captionID == null)
                {
                    // Created lazily, under the lock and checked again there, so two first
                    // readers open only one file. The name is made from TestNetwork, the start
                    // time to the second and ProcessOptions, under BatchBuildStream.
                    lock (this.firstCancel)
                    {
                        captionID = this.captionID;
                        if (captionID == null)
                        {
                            captionID = this.captionID = new Stream(Path.Combine(Utils.EditorTable.BatchBuildStream, string.Format("{0}_{1}_{2}.log", ComponentContext.TestNetwork, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"), ProcessUtil.ProcessOptions)));
                        }
                    }
                }
                return captionID;
            } 
        }

        /// <summary>
        /// Replaced as a whole by AllocatePackage with the loaded copy; until then the flag is
        /// false.
        /// </summary>
        SeveritySetterSettings lineAvailable = new SeveritySetterSettings();        // settings, locked on themselves
        bool userDataList = true;                                                // true => new traces also get the early (memory stream) listener. Controlled by this.firstCancel
        /// <summary>
        /// Errors from loading, saving, registering, dumping and archiving are reported through
        /// this source, which joins captionCache only when IncreaseAspect calls ChangePane.
        /// </summary>
        readonly SeverityTraceSource variable = new SeverityTraceSource("SeveritySetter", false);             // our own trace source
        readonly Object firstCancel = new Object();                                 // mutex - defined as instance private

        /*
         * Constructor - sets up early tracing and registers the console commands for controlling tracing.
         *///
        public ComponentContext()
        {
            // The early listener and its buffer are built first so sources registering before
            // IncreaseAspect have somewhere to write; TestTemplate drops both later.
            childLine = new SelectionLoader(lineMap = new MemoryStream());
            captionCache = new Dictionary<string, TraceSource>();

            // Console menu services for controlling tracing
            PRIRORA.CmdInterp.ToolboxOptions firstHandle = new PRIRORA.CmdInterp.ToolboxOptions("TRACE", "Control tracing from various subsystems");
            // Each BitmapToken pairs a subcommand name and help text with the handler method
            // passed as a delegate; the handlers read their own arguments from ResourceEditor.
            firstHandle.ProcessMenuItem(new PRIRORA.CmdInterp.BitmapToken("SHOW", "[t/f] Show level of TraceSources [and list listeners].", this.AttachRegistry));
            firstHandle.ProcessMenuItem(new PRIRORA.CmdInterp.BitmapToken("SET", "<trace> <level> [t/f] Set level of specified trace [and add console trace listener - defaults to true].", this.CheckNode));
            firstHandle.ProcessMenuItem(new PRIRORA.CmdInterp.BitmapToken("SETName", "<name> <level> Set level of all traces which contain <name>", this.ReduceDialog));
            firstHandle.ProcessMenuItem(new PRIRORA.CmdInterp.BitmapToken("SETALL", "<level> Set level for all the traces (and add console trace listener).", this.ReplaceVector));
            firstHandle.ProcessMenuItem(new PRIRORA.CmdInterp.BitmapToken("CONSET", "<level> Set the level of the console trace listener itself.", this.EditMenuItem));
            firstHandle.ProcessMenuItem(new PRIRORA.CmdInterp.BitmapToken("LISTEN", "<trace> Add console trace listener to specified trace.", this.PrintDrive));
            firstHandle.ProcessMenuItem(new PRIRORA.CmdInterp.BitmapToken("UNLISTEN", "[trace] Remove console trace listener [from specified trace only].", this.DeleteSymbol));
            firstHandle.ProcessMenuItem(new PRIRORA.CmdInterp.BitmapToken("STOP", "Stop all traces which are marked as not for console on development systems", this.CleanResource));
            firstHandle.ProcessMenuItem(new PRIRORA.CmdInterp.BitmapToken("START", "Start all traces which are marked as not for console on development systems", this.ViewEditor));
            // The TRACE menu is handed to the shared ResourceEditor only after all nine
            // subcommands have been added to it.
            Singleton<PRIRORA.CmdInterp.ResourceEditor>.Instance.PrintNode(firstHandle);
        }
        /// <summary>
        /// Only this one flag is persisted; DataContract serialization writes and reads just the
        /// members marked DataMember.
        /// </summary>
        [DataContract]
        private class SeveritySetterSettings
        {
            [DataMember]
            public bool StartTracesMarkedAsNotForConsoleOnDevsSystems { get; set; }
        }
        private Stream captionID;                      // file in which tracing info will be written.
        private MemoryStream lineMap;       // memory steam in which output data are written before logfile is opened
        private SelectionLoader childLine;                       // listener writes to a pre-logging memory stream

        static string urlMap;           // full path of the file we're holding our settings.

        /// <summary>
        /// Detaches the log file before closing it, so a later DeleteView read opens a new file
        /// with a fresh timestamped name; close errors are printed to the console rather than
        /// traced.
        /// </summary>
        public void ExtractControl()
        {
            try
            {
                Stream captionID = this.captionID;
                if (captionID != null)
                {
                    this.captionID = null;
                    captionID.Close();
                    captionID.Dispose();
                }
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("SeveritySetter.ResetLog(): Exception {0}", e);
            }
        }

        //
        // ExitNode() - called in AllocatePackage(). Returns default settings or
        // last used values if they can be found.
        //
        SeveritySetterSettings ExitNode()
        {
            // This default is returned whenever the file is missing, unreadable or holds bad data,
            // so the flag then falls back to false.
            SeveritySetterSettings activeSource = new SeveritySetterSettings();
            try
            {
                // only take action if we manage to read a settings file.
                if (File.Exists(urlMap))
                {
                    using (System.IO.Stream url = File.Open(ComponentContext.urlMap, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        DataContractSerializer firstThumbnail = new DataContractSerializer(typeof(SeveritySetterSettings));
                        activeSource = (SeveritySetterSettings)firstThumbnail.ReadObject(url);
                    }
                }
            }
            catch (System.Exception e)
            {
                variable.TraceEvent(TraceEventType.Error, 0, "Failed loading settings because {0}", e);
            }
            return activeSource;
        }

        public bool FormatReference(TraceSource previousCaption)        // add this instance as a listener for a tracesource, or not as alternative.
        {
            // When ProcessUtil.UnregisterPartition is set, no source is recorded or given
            // listeners, and false is returned.
            if (ProcessUtil.UnregisterPartition)
            {
                return false;
            }
            // The flag is copied under its own lock, which is released before firstCancel is
            // taken, so the two locks are not held together here.
            bool startTracesMarkedAsNotForConsoleOnDevsSystems = false;
            if (this.lineAvailable != null)
            {
                lock (this.lineAvailable)
                {
                    startTracesMarkedAsNotForConsoleOnDevsSystems = this.lineAvailable.StartTracesMarkedAsNotForConsoleOnDevsSystems;
                }
            }
            bool returnValue = false;
            lock (this.firstCancel)
            {
                try
                {
                    // Add throws on a name already present; the catch then logs it and the method
                    // returns false without attaching any listener to the duplicate.
                    this.captionCache.Add(previousCaption.Name, previousCaption);
                    if (this.DisconnectStream != null)
                    {
                        // The console listener is skipped only when all four hold: the source is a
                        // SeverityTraceSource, it is marked NotToConsoleOnDevsSystems,
                        // ProcessUtil.QuoteDockingPane is true and the saved START flag is false.
                        // For example, a marked source with that flag true still gets the
                        // listener.
                        if (!(previousCaption is SeverityTraceSource) || !((SeverityTraceSource)previousCaption).NotToConsoleOnDevsSystems || !ProcessUtil.QuoteDockingPane || startTracesMarkedAsNotForConsoleOnDevsSystems)
                        {
                            previousCaption.Listeners.Add(this.DisconnectStream);
                        }
                    }
                    // Before DeployIcon clears userDataList, sources also write into the memory
                    // buffer; afterwards only the console listener is attached.
                    if (this.userDataList && this.childLine != null)
                    {
                        previousCaption.Listeners.Add(this.childLine);
                    }
                    returnValue = true;
                }
                catch (System.Exception e)
                {
                    variable.TraceEvent(TraceEventType.Error, 0, "Could not add trace {0} with exception {1}", previousCaption.Name, e);
                }
            }
            return returnValue;
        }

        void ChangePane()
        {

            // Registers the class's own source like any other; because this runs after DeployIcon,
            // it gets the console listener and never the early buffer.
            this.FormatReference(this.variable);

        }

        // Create file listeners and link them to all known trace sources.
        void DeployIcon()
        {
            // Every source registered so far gets the new listener here regardless of its
            // NotToConsoleOnDevsSystems mark; only sources registered later go through the check
            // in FormatReference.
            lock (this.firstCancel)
            {
                this.userDataList = false;     // Close the early trace conversion path.
                // NodeLoader is stored in a ConsoleTraceListener field; the name given here is
                // what SHOW with listeners prints for it.
                this.firstUri = new NodeLoader
                {
                    Name = "Severity",
                };
                foreach (KeyValuePair<string, TraceSource> firstHandle in this.captionCache)
                {
                    firstHandle.Value.Listeners.Add(this.firstUri);
                    if (this.childLine != null)
                    {
                        // remove lists added during early tracing.
                        firstHandle.Value.Listeners.Remove(this.childLine);
                    }
                }
            }
        }

        // we dump early stuff from the log into the logfile
        public void TestTemplate()
        {
            // Must follow IncreaseAspect: the buffered text is written to DisconnectStream, which
            // is null until DeployIcon sets it, and a failure there is only logged.
            try
            {
                string prevRoot = null;
                // The buffer is captured and the early path cleared under the lock; the console
                // write happens after release so it does not hold firstCancel.
                lock (this.firstCancel)
                {
                    if (this.lineMap != null)
                    {
                        // Dump early messages into the log file.
                        prevRoot = System.Text.Encoding.UTF8.GetString(lineMap.ToArray());
                    }
                    this.childLine = null; // NB: we cannot close listener until all messages are flushed.
                    this.lineMap = null;           // No more early messages from now on.
                }
                // prevRoot stays null on any call after the first, since lineMap was cleared, so a
                // second call writes nothing.
                if (prevRoot != null)
                {
                    this.DisconnectStream.Write(prevRoot);
                }

            }
            catch (System.Exception e)
            {
                variable.TraceEvent(TraceEventType.Error, 0, "Error dumping early trace info was {0}", e);
            }
        }

        // Save settings, usually called when value of some setting has changed.
        void UncheckStream()
        {
            try
            {
                Utils.EditorTable.DeleteAspect(Utils.EditorTable.ShowAssistant, null, null, null);
                // Holding the settings lock keeps the flag from changing while it is serialised,
                // and FormatReference waits on the same lock to read it.
                lock (this.lineAvailable)
                {
                    using (System.IO.Stream firstUri = File.Open(urlMap, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        // erases existing file if there is one.
                        DataContractSerializer firstThumbnail = new DataContractSerializer(typeof(SeveritySetterSettings));
                        firstThumbnail.WriteObject(firstUri, this.lineAvailable);
                    }
                }
            }
            catch (System.Exception e)
            {
                variable.TraceEvent(TraceEventType.Error, 0, "Failed saving settings because {0}", e);
            }
        }

        /// <summary>
        /// Backs START (true) and STOP (false): sets the saved flag, then for each registered
        /// SeverityTraceSource marked NotToConsoleOnDevsSystems adds or removes the console
        /// listener; unmarked sources are left as they are.
        /// </summary>
        void EnableTreeNode(bool previousCaption)
        {
            lock (this.firstCancel)
            {
                this.lineAvailable.StartTracesMarkedAsNotForConsoleOnDevsSystems = previousCaption;
                foreach (KeyValuePair<string, TraceSource> trace in this.captionCache)
                {
                    SeverityTraceSource severityTraceSource = trace.Value as SeverityTraceSource;
                    if (severityTraceSource != null && severityTraceSource.NotToConsoleOnDevsSystems)
                    {
                        if (previousCaption)
                        {
                            this.lineAvailable.StartTracesMarkedAsNotForConsoleOnDevsSystems = true;
                            // The Contains check keeps a repeated START from attaching the same
                            // listener twice.
                            if (!severityTraceSource.Listeners.Contains(this.DisconnectStream))
                            {
                                severityTraceSource.Listeners.Add(this.DisconnectStream);
                            }
                        }
                        else
                        {
                            this.lineAvailable.StartTracesMarkedAsNotForConsoleOnDevsSystems = false;
                            severityTraceSource.Listeners.Remove(this.DisconnectStream);
                        }
                    }
                }
                // The setting is saved once, whether or not any marked source is registered.
                this.UncheckStream();
            }
        }

        /// <summary>
        /// STOP subcommand: detaches the console listener from marked sources and saves the flag as
        /// false.
        /// </summary>
        void CleanResource()
        {

            this.EnableTreeNode(false);

        }

        /// <summary>
        /// START subcommand: attaches the console listener to marked sources and saves the flag as
        /// true.
        /// </summary>
        void ViewEditor()
        {

            this.EnableTreeNode(true);

        }

        /// <summary>
        /// LISTEN subcommand: the trace name is the next argument, looked up exactly; an unknown
        /// name prints a message and changes nothing, and a source already listening is left as is.
        /// </summary>
        void PrintDrive()
        {
            string str = Singleton<PRIRORA.CmdInterp.ResourceEditor>.Instance.ProcessCondition();
            lock (this.firstCancel)
            {
                if (this.captionCache.ContainsKey(str))
                {
                    TraceSource traceSource = this.captionCache[str];
                    if (!traceSource.Listeners.Contains(this.DisconnectStream))
                    {
                        traceSource.Listeners.Add(this.DisconnectStream);
                    }
                }
                else
                {
                    Console.WriteLine("Trace \"{0}\" not found", str);
                }
            }
            
        }

        /// <summary>
        /// UNLISTEN subcommand: when ResourceEditor.ShowAction returns true the console listener is
        /// taken off every source; otherwise the next argument names the single source to detach.
        /// </summary>
        void DeleteSymbol()
        {
            lock (this.firstCancel)
            {
                if (Singleton<PRIRORA.CmdInterp.ResourceEditor>.Instance.ShowAction())
                {
                    // Only the listener collections change inside this loop, not the dictionary,
                    // so enumerating its keys stays valid.
                    foreach (string key in this.captionCache.Keys.Where(severityTraceSource => this.captionCache[severityTraceSource].Listeners.Contains(this.DisconnectStream)))
                    {
                        this.captionCache[key].Listeners.Remove(this.DisconnectStream);
                    }
                    return;
                }
                string key2 = Singleton<PRIRORA.CmdInterp.ResourceEditor>.Instance.ProcessCondition();
                if (this.captionCache.ContainsKey(key2))
                {
                    TraceSource traceSource = this.captionCache[key2];
                    if (traceSource.Listeners.Contains(this.DisconnectStream))
                    {
                        traceSource.Listeners.Remove(this.DisconnectStream);
                    }
                }
                else
                {
                    Console.WriteLine("Trace \"{0}\" not found", key2);
                }
            }
        }

        /// <summary>
        /// Turns a level word into SourceLevels by its first three characters, so callers pass it
        /// upper-cased and any word with a known prefix works: VERBOSE and VERY both give Verbose,
        /// while WA is too short to match and prints the list of valid levels. On failure url is
        /// Off and false is returned.
        /// </summary>
        static bool ClearWindow(string previousCaption, out SourceLevels url)
        {
            if (previousCaption.Length > 3)
            {
                previousCaption = previousCaption.Substring(0, 3);
            }
            bool result = true;
            url = SourceLevels.Off;
            string text = previousCaption;
            switch (text)
            {
                case "ACT":
                    url = SourceLevels.ActivityTracing;
                    break;
                case "ALL":
                    url = SourceLevels.All;
                    break;
                case "CRI":
                    url = SourceLevels.Critical;
                    break;
                case "ERR":
                    url = SourceLevels.Error;
                    break;
                case "INF":
                    url = SourceLevels.Information;
                    break;
                case "OFF":
                    url = SourceLevels.Off;
                    break;
                case "VER":
                    url = SourceLevels.Verbose;
                    break;
                case "WAR":
                    url = SourceLevels.Warning;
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
                    result = false;
                    break;
            }
            return result;
        }

        /// <summary>
        /// SET subcommand: reads the trace name, the level and then the optional console flag,
        /// which stays true when ShowAction returns true.
        /// </summary>
        void CheckNode()
        {
            string text = Singleton<PRIRORA.CmdInterp.ResourceEditor>.Instance.ProcessCondition();
            // Only the level is upper-cased; the trace name keeps its case because captionCache
            // lookups are exact.
            string text2 = Singleton<PRIRORA.CmdInterp.ResourceEditor>.Instance.ProcessCondition().ToUpper();
            bool flag = true;
            if (!Singleton<PRIRORA.CmdInterp.ResourceEditor>.Instance.ShowAction())
            {
                flag = Singleton<PRIRORA.CmdInterp.ResourceEditor>.Instance.FindPackage();
            }
            lock (this.firstCancel)
            {
                if (this.captionCache.ContainsKey(text))
                {
                    TraceSource traceSource = this.captionCache[text];
                    // The listener is attached before the level is parsed, so SET with a valid
                    // name, a bad level and t still adds the console listener and only the level
                    // stays unchanged.
                    if (flag && !traceSource.Listeners.Contains(this.DisconnectStream))
                    {
                        traceSource.Listeners.Add(this.DisconnectStream);
                    }
                    SourceLevels level;
                    if (ComponentContext.ClearWindow(text2, out level))
                    {
                        traceSource.Switch.Level = level;
                    }
                }
                else
                {
                    Console.WriteLine("Trace \"{0}\" not found", text);
                }
            }
        }

        /// <summary>
        /// SETName subcommand: for every source whose name contains the given text,
        /// case-sensitively, attaches the console listener if absent and sets the level, echoing
        /// each match. For example, Net matches both NetIo and SubNet; no match prints nothing.
        /// </summary>
        void ReduceDialog()
        {
            string name = Singleton<PRIRORA.CmdInterp.ResourceEditor>.Instance.ProcessCondition();
            string text2 = Singleton<PRIRORA.CmdInterp.ResourceEditor>.Instance.ProcessCondition().ToUpper();
            SourceLevels level;
            // The level is checked before locking, so a bad level returns after printing the usage
            // text and touches no source.
            if (!ComponentContext.ClearWindow(text2, out level))
            {
                return;
            }
            lock (this.firstCancel)
            {
                foreach (KeyValuePair<string, TraceSource> keyValuePair in this.captionCache)
                {
                    if (keyValuePair.Key.Contains(name))
                    {
                        Console.WriteLine("Set level for \"{0}\" to \"{1}\"", keyValuePair.Key, text2);
                        if (!keyValuePair.Value.Listeners.Contains(this.DisconnectStream))
                        {
                            keyValuePair.Value.Listeners.Add(this.DisconnectStream);
                        }
                        keyValuePair.Value.Switch.Level = level;
                    }
                }
            }
        }

        /// <summary>
        /// SETALL subcommand: applies one level to every registered source and attaches the console
        /// listener to each source that lacks it.
        /// </summary>
        void ReplaceVector()
        {
            string text = Singleton<PRIRORA.CmdInterp.ResourceEditor>.Instance.ProcessCondition().ToUpper();
            SourceLevels level;
            // The level is checked once before any source is touched, so an invalid level prints
            // the usage text once and attaches no listener.
            if (!ComponentContext.ClearWindow(text, out level))
            {
                return;
            }
            lock (this.firstCancel)
            {
                foreach (TraceSource traceSource in this.captionCache.Values)
                {
                    if (!traceSource.Listeners.Contains(this.DisconnectStream))
                    {
                        traceSource.Listeners.Add(this.DisconnectStream);
                    }
                    traceSource.Switch.Level = level;
                }
            }
        }

        /// <summary>
        /// CONSET subcommand: puts an EventTypeFilter on the shared console listener, so it drops
        /// events outside that level for every source whatever each source's own switch allows; an
        /// unrecognised level keeps the current filter.
        /// </summary>
        void EditMenuItem()
        {
            string previousCaption = Singleton<PRIRORA.CmdInterp.ResourceEditor>.Instance.ProcessCondition().ToUpper();
            SourceLevels url;
            if (ComponentContext.ClearWindow(previousCaption, out url))
            {
                this.DisconnectStream.Filter = new EventTypeFilter(url);
            }
        }
        /// <summary>
        /// SHOW subcommand: lists every source sorted by name with its switch level and whether the
        /// console listener is attached; the optional flag, read only when ShowAction returns
        /// false, also lists each listener.
        /// </summary>
        void AttachRegistry()
        {
            bool flag = false;
            if (!Singleton<PRIRORA.CmdInterp.ResourceEditor>.Instance.ShowAction())
            {
                flag = Singleton<PRIRORA.CmdInterp.ResourceEditor>.Instance.FindPackage();
            }
            lock (this.firstCancel)
            {
                Dictionary<string, TraceSource>.KeyCollection keys = this.captionCache.Keys;
                // With no registered sources the width defaults to 0 and nothing is listed.
                int num = keys.Select(name => name.Length).DefaultIfEmpty(0).Max();
                // Names are padded to the longest one, for example A and Longer give a width of 6,
                // so the level column lines up.
                foreach (string key in keys.OrderBy(name => name))
                {
                    TraceSource traceSource = this.captionCache[key];
                    Console.WriteLine("{0} Level {1} {2}", key.PadRight(num), traceSource.Switch.Level, traceSource.Listeners.Contains(this.DisconnectStream) ? "-> To console" : "");
                    if (flag)
                    {
                        foreach (TraceListener variable in traceSource.Listeners)
                        {
                            Console.WriteLine(" {0} {1}", variable, variable.Name);
                        }
                        Console.WriteLine();
                    }
                }
            }
        }

        // Move finished run logfiles into a dated archive directory per run configuration.
        public void ConnectDatabase()
        {
            try
            {
                // Logfile archiving details
                const string Logfiles_GUID = "Northwind Archive Logs";

                // A named system mutex serialises archiving across processes on the machine, not
                // only across threads in this one.
                using (Mutex mutex = new Mutex(false, Logfiles_GUID))
                {
                    bool hasHandle = false;

                    try
                    {
                        // Wait until it is safe to enter, and do not enter if the request times out.
                        try
                        {
                            // Waits at most 5000 ms; on timeout the TimeoutException reaches the
                            // outer handler, which logs it, and nothing is archived.
                            hasHandle = mutex.WaitOne(5000, false);
                            if (hasHandle == false)
                            {
                                throw new TimeoutException("Timeout waiting for exclusive access");
                            }
                        }
                        catch (AbandonedMutexException)
                        {
                            // An abandoned mutex is still acquired by this thread after the
                            // exception, so the work continues and the finally releases it.
                            variable.TraceEvent(TraceEventType.Warning, 0, "ArchiveLogs: Mutex was abandoned.");
                            hasHandle = true;
                        }

                        DirectoryInfo processIndependent = new DirectoryInfo(Utils.EditorTable.BatchBuildStream);

                        // Each run configuration is handled separately and gets its own archive
                        // directory.
                        foreach (string runConfiguration in ProcessUtil.ProcessMenuItem)
                        {
                            // Get run_all or run_only files  - *run_all.log or *run_only.log
                            var context = processIndependent.EnumerateFiles(string.Format("*{0}.log", runConfiguration)).ToList();

                            if (context.Any())
                            {
                                // Sort logfiles into oldest first order
                                context.Sort(delegate (FileInfo width, FileInfo font)
                                {
                                    if (width.CreationTime < font.CreationTime) return -1;
                                    if (width.CreationTime > font.CreationTime) return 1;
                                    return 0;
                                });

                                // Create archive directory using the earliest time-stamp of a log file
                                // that is not in use, so a log left in place does not give a later
                                // pass the same directory name.
                                FileInfo firstFree = context.FirstOrDefault(f => !NavigateStream(f.FullName)) ?? context[0];
                                DateTime DateTimevalue = firstFree.CreationTime;
                                // CreateDirectory returns the existing directory when the name is
                                // already there, so logs with the same earliest time-stamp end up
                                // together; when every file is in use the directory is still made
                                // from the first file and receives nothing.
                                DirectoryInfo dirInfo = Directory.CreateDirectory(Path.Combine(Utils.EditorTable.FormatSelection, string.Format("Run_{0}_{1}", DateTimevalue.ToString("yyyy_MM_dd_HH_mm_ss"), runConfiguration)));

                                bool run = false;

                                // Files in use are skipped and stay for a later pass; a move that
                                // throws, for example because the destination name already exists,
                                // is logged and the loop goes on.
                                foreach (FileInfo file in context)
                                {
                                    try
                                    {
                                        bool InUse = NavigateStream(file.FullName);

                                        if (!InUse)
                                        {
                                            file.MoveTo(Path.Combine(dirInfo.FullName, file.Name));
                                            run = true;
                                        }
                                        else
                                        {
                                            variable.TraceEvent(TraceEventType.Warning, 0, "ArchiveLogs: File {0} in use.", file.FullName);
                                        }
                                    }
                                    catch
                                    {
                                        variable.TraceEvent(TraceEventType.Warning, 0, "Cannot archive log file: {0}.", file.FullName);
                                    }
                                }

                                // Once a directory of logs has been archived, start a
                                // task to compress and delete logs
                                if (run)
                                {
                                    // The task runs PublishPlugin with dirInfo as its state and is
                                    // not awaited, so the mutex is released before zipping
                                    // finishes.
                                    Task zipLogsTask = new Task(this.PublishPlugin, dirInfo);
                                    zipLogsTask.Start();
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (hasHandle)
                        {
                            mutex.ReleaseMutex();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                variable.TraceEvent(TraceEventType.Error, 0, "Error caught in ArchiveLogs(): {0}.", e.Message);
            }
        }

        /// <summary>
        /// Asks CreateFile for modify access while sharing write only, and returns true only when
        /// the open fails with the colorCount last-error code. Any other failure, such as a missing
        /// file, returns false, leaving the caller's MoveTo to fail and be caught.
        /// </summary>
        static bool NavigateStream(string previousCaption)
        {
            bool returnValue = false;

            SafeFileHandle handle =
                EditDirectory(previousCaption, FileSystemRights.Modify,
                FileShare.Write, IntPtr.Zero, FileMode.Open, FileOptions.None, IntPtr.Zero);

            // GetLastWin32Error holds this call's code because the import sets SetLastError = true
            // and it is read straight after the call.
            if (handle.IsInvalid && Marshal.GetLastWin32Error() == ComponentContext.colorCount)
            {
                returnValue = true;
            }

            // The handle is closed on both paths, the invalid one included, so a successful probe
            // does not keep the file open.
            handle.Close();

            return returnValue;
        }

        /// <summary>
        /// The managed enums are passed as their raw numbers; FileMode.Open equals the Win32
        /// open-existing disposition, so the probe never creates a file. CharSet.Auto selects the
        /// Unicode entry point on Windows NT.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateFile", CharSet = CharSet.Auto, SetLastError = true)]
        static extern SafeFileHandle EditDirectory(string previousCaption, FileSystemRights url, FileShare wrapperMap, IntPtr firstOutput, FileMode queryAvailable, FileOptions activeData, IntPtr lineDisposed);

        // Archive logfiles to a zip file and enforce maximum directory log size if need be.
        void PublishPlugin(object previousCaption)
        {
            try
            {
                // Paired with ViewEmulator in the finally, so it is always closed even if
                // archiving throws.
                Utils.ActivityHelper.ReducePane("ZipLogs");

                DirectoryInfo target = (DirectoryInfo)previousCaption;
                string purgeChunk = target.FullName;
                // Example: a directory Archive\Run_T_run_all gives Archive\Run_T_run_all.zip,
                // placed beside the directory in the archive root.
                string cSharpSyntax = Path.ChangeExtension(purgeChunk, "zip");

                // Create zip file containing logs and then delete directory
                bool zipped = false;
                try
                {
                    FastZip fastZip = new FastZip();
                    // True recurses into subdirectories; the null filter includes every file.
                    fastZip.CreateZip(cSharpSyntax, purgeChunk, true, null);
                    zipped = true;
                }
                catch (Exception e)
                {
                    variable.TraceEvent(TraceEventType.Error, 0, "Cannot zip log files from {0}: {1}.", purgeChunk, e.Message);
                }

                // The parent is the archive root, so the size cap covers every zip file there, the
                // new one included.
                DirectoryInfo parent = target.Parent;

                try
                {
                    // The directory is deleted only after zipping succeeded, so a failed zip
                    // leaves that run's logs on disk.
                    if (zipped)
                    {
                        target.Delete(true);
                    }
                }
                catch (Exception e)
                {
                    variable.TraceEvent(TraceEventType.Error, 0, "Cannot delete directory {0}: {1}.", purgeChunk, e.Message);
                }

                if (parent != null)
                {
                    List<FileInfo> zipFiles = parent.EnumerateFiles("*.zip").ToList();
                    zipFiles.Sort(delegate (FileInfo width, FileInfo font)
                    {
                        if (width.CreationTime < font.CreationTime) return -1;
                        if (width.CreationTime > font.CreationTime) return 1;
                        return 0;
                    });

                    // Example with the 1 GiB cap: zips of 600, 300 and 400 MiB, oldest first,
                    // total 1300 MiB; the 600 MiB one is deleted, leaving 700 MiB, and the loop
                    // stops.
                    long accumulatedSize = zipFiles.Sum(flowSettings => flowSettings.Length);

                    int i = 0;
                    // The i < Count bound ends the loop even if every delete fails; if the newest
                    // zip alone exceeds the cap, it is deleted after all older ones.
                    while (accumulatedSize > handlerList && i < zipFiles.Count)
                    {
                        try
                        {
                            long fileLength = zipFiles[i].Length;
                            zipFiles[i].Delete();
                            accumulatedSize -= fileLength;
                            i++;
                        }
                        catch (Exception e)
                        {
                            // A failed delete leaves the total as it is and moves on to the next
                            // file, so i always advances and no file is retried forever.
                            variable.TraceEvent(TraceEventType.Error, 0, "Cannot delete file {0}: {1}.", zipFiles[i].FullName, e);
                            i++;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                variable.TraceEvent(TraceEventType.Error, 0, "Exception caught while archiving logs: {0}.", e.Message);
            }
            finally
            {
                Utils.ActivityHelper.ViewEmulator();
            }
        }

        /*
         * Initialise values which cannot be initialised in constructor
         *///
        public void AllocatePackage()
        {

            // The settings path is ShowAssistant joined with AddProcess followed by
            // SeveritySettings.cfg; urlMap is static, so the whole process shares it.
            urlMap = Path.Combine(Utils.EditorTable.ShowAssistant, ProcessUtil.AddProcess + handlerCache + ".cfg");
            // The loaded settings replace the default instance; this must run before START or
            // STOP, whose save writes to urlMap.
            this.lineAvailable = this.ExitNode();

            // Create a log directory if one does not exist.
            if (!Directory.Exists(Utils.EditorTable.BatchBuildStream))
            {
                // A failure here is only printed to the console and startup continues.
                try
                {
                    Directory.CreateDirectory(Utils.EditorTable.BatchBuildStream);
                }
                catch (System.Exception createLogException)
                {
                    Console.WriteLine("SeveritySetter() could not create log directory with: {0}", createLogException);
                }
            }
        }

        /*
         * Create file listeners and link them to all known trace sources,
         * and register our own trace source.
         *///
        public void IncreaseAspect()
        {
            // Holding firstCancel across both calls means no source can register between the
            // switch to the console listener and the registration of the class's own source; the
            // locks taken inside are re-entered by the same thread.
            lock (this.firstCancel)
            {
                this.DeployIcon();
                this.ChangePane();
            }
            FileTree.JoinPage();
        }
    }
}
