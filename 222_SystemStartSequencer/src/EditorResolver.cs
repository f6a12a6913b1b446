/*
 * Keeps one shared coordinator for the applications that the sequencer starts, watches,
 * stack-dumps and stops, driven by an XML list of application elements. CheckDirectory first runs
 * the stop path, then builds lastManager through StreamFactory.RemoveActivator, loads the
 * configuration into urlList keyed by application id (RebuildAssembly), and starts the entries
 * marked autostart. SelectServer is the stop path: it logs stats, stack-dumps running apps, asks
 * them to close and waits, stops remote sequencers, disposes each entry, clears urlList and
 * disposes lastManager. urlList is guarded by logSet, while start, stop, power, disk and
 * stack-dump handling serialise on lock(this). Console commands, Pelberia exit and stack-dump
 * requests, power events and disk arrival all feed into these same paths.
 */
namespace SystemStartSequencer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using Microsoft.Win32;
    using PRIRORA.NetworkDatabaseLib;
    using PRIRORA.NetworkTypes;
    using Platform=PRIRORA.UtilsLib;
    using Process=System.Diagnostics.Process;
    using PRIRORA.Severity;
    using PRIRORA.ScreenConfigurationLib;
    using PRIRORA.UtilsLib;
    using PRIRORA.CmdInterp;
    using PRIRORA.TalbeVik;
    using PRIRORA.TalbeVik.Initialisation;
    using PRIRORA.TalbeVik.Platform.FileSystem;
    using PRIRORA.SystemStartSequencerService;
    using PRIRORA.SystemStartSequencerPelberiaLib;
    using System.Xml.Linq;
    using static PRIRORA.Diagnostics.ListThreads;
    using static System.Threading.Thread;

    /// <summary>
    /// The only instance comes from UnregisterFunction. Dispose runs the same stop path as
    /// SelectServer, with remote sequencers included.
    /// </summary>
    public class EditorResolver : IDisposable
    {
        /// <summary>
        /// Shared by every method here, including the nested AssistantEditor, which logs through it
        /// in ProcessFile.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("StartSequencer", SourceLevels.Information);

        private const bool ActiveKeywords = false;
        /// <summary>
        /// The default Lazy mode is ExecutionAndPublication, so the private constructor runs once
        /// even when several threads read UnregisterFunction first at the same time.
        /// </summary>
        private static readonly Lazy<EditorResolver> sessionMap = new Lazy<EditorResolver>(() => new EditorResolver());

        /// <summary>
        /// Set only on a Backup rank, or on a Member rank that is neither on nor pretending to be
        /// on a console; it stays null elsewhere, which is why every use goes through ?. .
        /// </summary>
        private readonly SystemStartSequencerPelberiaServiceManager lastPropStore;
        /// <summary>
        /// Set only on a Main rank, or on a Member rank on (or pretending to be on) a console;
        /// SelectServer checks it for null before stopping other sequencers.
        /// </summary>
        private readonly SystemStartSequencerPelberia userDataMap;

        /// <summary>
        /// Maps each application's id attribute to its ActionDictionary. It is read and written
        /// only under logSet, and most readers take a copy through SelectMenu so they loop without
        /// holding the lock.
        /// </summary>
        private readonly Dictionary<string, ActionDictionary> urlList = new Dictionary<string, ActionDictionary>();

        /// <summary>
        /// Created by CheckDirectory and disposed and set to null at the end of SelectServer.
        /// RebuildAssembly, ReplaceXmlFile and ShowDomain use it without a null check, so they rely
        /// on a start having happened first.
        /// </summary>
        private StreamFactory lastManager;

        /// <summary>
        /// Guards urlList only; lifecycle steps lock on this instead, so holding one does not imply
        /// holding the other.
        /// </summary>
        private object logSet = new object();
        /// <summary>
        /// The MONitor command level created in DisposeAction. Every new ActionDictionary receives
        /// it through ReplaceClient, and the constructor sets it before any configuration can be
        /// loaded.
        /// </summary>
        private CmdLevel optionsEnabled;
        /// <summary>
        /// Close progress in percent, reset to 0 and then polled by ReplaceXmlFile, and written by
        /// ResolvePlugin each time lastManager reports progress.
        /// </summary>
        private int cancelMap;
        /// <summary>
        /// Allow-attach flag, false until the AllowAttach command sets it. It is copied into each
        /// new ActionDictionary and decides whether ExtractControl runs in LoadBuilder and
        /// FreeClient.
        /// </summary>
        private bool currentUserData;
        /// <summary>
        /// Value from InsertControl. It is passed to StreamFactory.RemoveActivator on the next
        /// CheckDirectory and forwarded to a live lastManager right away.
        /// </summary>
        private string nodeList;

        #region Constructor

        /// <summary>
        /// Private so that the only instance comes from the Lazy in sessionMap. Each setup stage
        /// has its own try block, so a failure in Pelberia, power events or the disk manager does
        /// not stop the stages after it. The command registration at the end runs outside any try
        /// block.
        /// </summary>
        private EditorResolver()
        {
            // Because && binds tighter than ||, the first test reads Backup, or Member not on and
            // not pretending to be on a console, and the second reads Main, or Member on or
            // pretending to be on a console. So a Member gets exactly one of the two objects, and
            // any rank other than Backup, Main and Member gets neither.
            try
            {
                // If this is a logger server then construct a remote server
                // If we are a console or debug server, we may also be a 
                // client as we want to control the console and debug servers.
                if (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Backup || NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Member && !PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole && !PRIRORA.UtilsLib.ProcessUtil.PretendOnAConsole)
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "Constructor: Start Pelberia Service So We Can Be Controlled.");

                    // Lets other sequencers control this one; their exit and stack-dump requests
                    // arrive at ConnectLine and RebuildTextFile.
                    lastPropStore = new SystemStartSequencerPelberiaServiceManager();

                    lastPropStore.Service.ExitRequested += ConnectLine;
                     lastPropStore.Service.StackDumpRequested += RebuildTextFile;
                }

                // If we are on a client machine or we are on a console or debug server then construct
                // a remote client so we can control the logger server and the SSS services on the
                // other debug and console servers.
                if (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Main || NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Member && (PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole || PRIRORA.UtilsLib.ProcessUtil.PretendOnAConsole))
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "Constructor: Start Pelberia So We Can Control.");

                    // Used by SelectServer to ask the other sequencers to exit and to wait for
                    // them.
                    userDataMap = new SystemStartSequencerPelberia();
                }
            }
            catch (Exception ex)
            {
                // An exception here leaves any field not yet assigned as null, and later code
                // treats null as "not available on this machine".
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Constructor: Got exception setting up Pelberia: {0}", ex);
            }

            try
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "Constructor: Current directory: " + Directory.GetCurrentDirectory());
                TraceSource.TraceEvent(TraceEventType.Information, 0, "Constructor: Executable directory: " + ProcessUtil.ExecutableDirectory);

                // Register on the event for when the machine gets suspended/resumed so we can either sleep or
                // restart apps in the table of running processes that died while suspended.
                SystemEvents.PowerModeChanged += SplitRegistry;
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Constructor: Got exception: {0}", ex);
            }

            try
            {
                // From here LoadBuilder runs for each disk the disk manager reports as added, and
                // it receives that disk's path. If registration fails, disk arrival is only logged
                // as an error and never acted on.
                FileSystemFuncs.DiskMgr.DiskAddHandler += LoadBuilder;
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Constructor: Error registering with Disk Manager: {0}", ex);
            }

            // Runs outside any try block, so an exception here escapes the constructor; with the
            // default Lazy mode that exception is cached and rethrown on every later read of
            // UnregisterFunction.
            DisposeAction();
        }
        #endregion

        #region Public properties and methods

        /// <summary>
        /// Raised by Reduce when a shutdown is requested. RemoteShutdown is false when the request
        /// comes from lastManager (FreePackage) and true when it comes from Pelberia (ConnectLine).
        /// </summary>
        public event EventHandler<EmulatorEditor> parentGenerator;

        /// <summary>
        /// The single access point; the first read runs the private constructor.
        /// </summary>
        public static EditorResolver UnregisterFunction => sessionMap.Value;

        #endregion

        #region Private methods

        /// <summary>
        /// Copies the entries under logSet, so callers can loop over a fixed array while other
        /// threads add or clear entries. The order follows dictionary enumeration and is not
        /// defined by contract.
        /// </summary>
        private ActionDictionary[] SelectMenu()
        {
            lock (logSet)
            {
                return urlList.Values.ToArray();
            }
        }

        #region Stack Dump

        /// <summary>
        /// Two passes: InsertForm on every entry first, then TestOptions on every entry, so all
        /// dumps are started before any one is waited on. Each call has its own try block, so one
        /// failing app does not skip the others.
        /// </summary>
        private void ExtractControl()
        {
            foreach (ActionDictionary actionItem in SelectMenu())
            {
                try
                {
                    actionItem.UpdateOutline.InsertForm();
                }
                catch (Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "AttachAndGetStackDumps: exception starting stack dump: {0}", ex);
                }
            }

            foreach (ActionDictionary actionItem in SelectMenu())
            {
                try
                {
                    actionItem.UpdateOutline.TestOptions();
                }
                catch (Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "AttachAndGetStackDumps: exception waiting and writing stack dump: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Holds lock(this) so the dump requests cannot interleave with a start or stop. Pass 1
        /// asks lastManager to dump only the entries flagged as running (SelectServer). Pass 2
        /// waits on each entry in turn from one shared 30 s budget.
        /// </summary>
        private void ShowDomain()
        {
            lock (this)
            {
                // Ask each process to stack dump and wait max 30s for all to do it
                ActionDictionary[] appInfoList = SelectMenu();
                TraceSource.TraceEvent(TraceEventType.Information, 0, "AskAppsToStackDump: Asking {0} apps to Dump Stack info.", appInfoList.Length);

                // Pass 1: ask all running apps to write a stack dump

                foreach (ActionDictionary actionItem in SelectMenu())
                {
                    try
                    {
                        if (actionItem.SelectServer)
                        {
                            lastManager.DeleteBuilder(actionItem.GenerateAssembly);
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "AskAppsToStackDump: exception waiting and writing stack dump: {0}", ex);
                    }
                }

                // Pass 2: wait for all apps to complete the stack dump. Total 30s!
                int timeStart = Environment.TickCount;

                var timeoutMs = 30 * 1000;
                foreach (ActionDictionary actionItem in appInfoList)
                {
                    // Once the budget reaches zero or below, the remaining entries are skipped
                    // without waiting. For example, if the first wait takes 12000 ms the budget
                    // drops to 18000, and if the second then uses all of it, every later entry is
                    // skipped.
                    if (timeoutMs > 0)
                    {
                        try
                        {
                            int timeBefore = Environment.TickCount;

                            lastManager.DeleteResource(actionItem.GenerateAssembly, timeoutMs);

                            // Subtracting two TickCount readings as unchecked int still gives the
                            // right elapsed time when the counter wraps between them.
                            timeoutMs -= Environment.TickCount - timeBefore;
                        }
                        catch (Exception ex)
                        {
                            TraceSource.TraceEvent(TraceEventType.Error, 0, "AskAppsToStackDump: exception waiting and writing stack dump: {0}", ex);
                        }
                    }
                }
                // timeStart is taken after pass 1, so the logged figure covers only the waiting in
                // pass 2.
                TraceSource.TraceEvent(TraceEventType.Information, 0, string.Format("AskAppsToStackDump: waited {0}ms for apps to stack dump.", Environment.TickCount - timeStart));
            }
        }

        #endregion

        #region USB disk support

        /// <summary>
        /// Acts only when the disk holds a folder named Begbroke. It asks the apps to stack dump,
        /// also attaches for dumps when allowed, waits up to 30 s for output to complete, then
        /// copies the current .log and .zip files into a new subfolder named after the local time.
        /// Every error is logged; none is thrown back to the disk manager.
        /// </summary>
        private void LoadBuilder(string userEnabled)
        {
            try
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: disk \"{0}\" has been added.", userEnabled);

                var backupDir = Path.Combine(userEnabled, "Begbroke");

                if (Directory.Exists(backupDir))
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: found dir \"{0}\" on disk.", backupDir);

                    // Get each app to stack dump and wait...
                    try
                    {
                        ShowDomain();
                    }
                    catch (Exception ex)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error asking apps to stack dump: {0}", ex);
                    }

                    if (currentUserData)
                    {
                        try
                        {
                            ExtractControl();
                        }
                        catch (Exception ex)
                        {
                            TraceSource.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error attaching and stack dumping: {0}", ex);
                        }
                    }

                    int timeBefore = Environment.TickCount;

                    // Gives the dump output requested above the chance to complete before the log
                    // files are copied.
                    TelnetAndSeverityInit.WaitForOutputToComplete(30 * 1000);

                    int timeAfter = Environment.TickCount;

                    TraceSource.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: Waited {0} for output to be output", timeAfter - timeBefore);

                    var logDir = new DirectoryInfo(SystemFilePaths.CurrentLogFileDir);

                    if (!logDir.Exists)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: cannot find log files.");
                        // Returns before the timestamped folder is created, so nothing is written
                        // to the disk in this case.
                        return;
                    }

                    // The name has only one-second resolution, so two disks added in the same
                    // second share one folder; the File.Exists test below then skips files already
                    // copied there.
                    backupDir = Path.Combine(backupDir, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));

                    if (!Directory.Exists(backupDir))
                    {
                        Directory.CreateDirectory(backupDir);
                    }

                    // string == is ordinal and case-sensitive, so a file ending in ".LOG" or
                    // ".Zip" is not copied.
                    foreach (var logFile in logDir.EnumerateFiles().Where(f => f.Extension == ".log" || f.Extension == ".zip"))
                    {
                        try
                        {
                            var path = Path.Combine(backupDir, logFile.Name);

                            // FileInfo.CopyTo without overwrite would throw on an existing file;
                            // this test skips it without logging a warning.
                            if (!File.Exists(path))
                            {
                                logFile.CopyTo(path);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A file that cannot be copied is logged, and the loop carries on with
                            // the next one.
                            TraceSource.TraceEvent(TraceEventType.Warning, 0, "CheckCopyCurrentRun: cannot move log file {0} with {1}", logFile.FullName, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error backing up current log files: {0}", ex);
            }
        }
        #endregion // USB disk support

        private void DisposeAction()
        {
            // StackDump maps to DeleteResource, STats to CheckTemplate, AllowAttach to
            // DeleteBuilder and List to FreeStream; the MONitor level has no commands of its own
            // here, because the entries add to it through ReplaceClient.
            var startSequencerCmds = new CmdLevel("StartSequencer", "Start Sequencer Diagnostics");

            startSequencerCmds.AddCmd(new Cmd("StackDump", "<appId> Use Stackdump.exe to dump app's stack to our logfile", DeleteResource, new MandatoryArgument("appid", "Application ID")));

            startSequencerCmds.AddCmd(new Cmd("STats", "Show stats for all apps", CheckTemplate));

            startSequencerCmds.AddCmd(new Cmd("AllowAttach", "[allow t/f] Set/show if we're allowed to attach and get a stack dump using StackDump.exe", DeleteBuilder, new OptionalArgument("allow", "Are we allowed to attach and get a stack up using StackDump.exe?")));

            startSequencerCmds.AddCmd(new Cmd("List", "List the apps' IDs &c.", FreeStream));

            // The assignment inside the call both adds the MONitor level and keeps it in
            // optionsEnabled for RebuildAssembly.
            startSequencerCmds.AddCmd(optionsEnabled = new CmdLevel("MONitor", "Process monitor commands - change how an individual app is managed."));

            Singleton<Interp>.Instance.AddCmd(startSequencerCmds);
        }

        /// <summary>
        /// Console-only listing. StartDelay shows UpdateBitmap, which holds the startdelay
        /// attribute, and IsRunning shows SelectServer.
        /// </summary>
        private void FreeStream()
        {
            Console.WriteLine("Listing all applications controlled by the System Start Sequencer:");

            foreach (var applicationData in SelectMenu())
            {
                Console.WriteLine();
                Console.WriteLine("ID: {0}", applicationData.GenerateAssembly);
                Console.WriteLine("    AllowAttchAndGetStackDump: {0}", applicationData.AllowAttchAndGetStackDump);
                Console.WriteLine("    RestartOnCritical: {0}", applicationData.RestartOnCritical);
                Console.WriteLine("    RestartOnUnresponsive: {0}", applicationData.RestartOnUnresponsive);
                Console.WriteLine("    StartDelay {0}", applicationData.UpdateBitmap);
                Console.WriteLine("    IsRunning {0}", applicationData.SelectServer);
            }
        }

        /// <summary>
        /// With an allow argument, the flag is updated and pushed to every existing entry, while
        /// entries loaded later receive it through their constructor; without the argument the
        /// command only reports the current value.
        /// </summary>
        private void DeleteBuilder(UserArgumentValues composeAssembly)
        {
            if (composeAssembly.ArgumentIsPresent("allow"))
            {
                composeAssembly.GetBoolValueForArgument("allow", out currentUserData);

                foreach (var applicationInfo in SelectMenu())
                {
                    applicationInfo.AllowAttchAndGetStackDump = currentUserData;
                }
            }

            Console.WriteLine("Allow attach and stack dump is set to {0}", currentUserData);
        }

        /// <summary>
        /// Refuses to run while stopped (lastManager null). Otherwise it starts the dump for one
        /// app and waits for it, the same two steps that ExtractControl applies to all apps.
        /// </summary>
        private void DeleteResource(UserArgumentValues composeAssembly)
        {
            if (lastManager == null)
            {
                Console.WriteLine("No System Start Sequencer Service.");
                return;
            }

            composeAssembly.GetValueForArgument("appid", out string idOfAppWithProblems);

            ActionDictionary applicationInfo = ExitQueue(idOfAppWithProblems);

            if (applicationInfo != null)
            {
                applicationInfo.UpdateOutline.InsertForm();

                applicationInfo.UpdateOutline.TestOptions();
            }
            else
            {
                Console.WriteLine("Cannot find monitor for app with ID {0}", idOfAppWithProblems);
            }
        }

        /// <summary>
        /// One try block around the whole loop, so an exception from one entry's AttachServer stops
        /// the stats for every entry after it.
        /// </summary>
        private void ConnectPath()
        {
            try
            {
                foreach (var actionItem in SelectMenu())
                {
                    actionItem.UpdateOutline.AttachServer();

                    Console.WriteLine();
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "ShowAllMemeoryStats: Failed with exception {0}", ex);
            }            
        }

        /// <summary>
        /// Also called by SelectServer, so the stats are logged before anything is stopped.
        /// </summary>
        private void CheckTemplate()
        {
            ConnectPath();
        }

        /// <summary>
        /// The lookup runs under logSet. Callers treat a null result as an unknown id.
        /// </summary>
        private ActionDictionary ExitQueue(string queuedCommand)
        {
            lock (logSet)
            {
                return urlList.TryGetValueOrDefault(queuedCommand);
            }
        }

        #endregion // Private methods
        /// <summary>
        /// Holds lock(this) so power handling cannot interleave with start, stop or stack dumps.
        /// Suspend calls RebuildControl and Resume calls FindNetwork on lastManager; every other
        /// mode is ignored, and nothing happens while stopped.
        /// </summary>
        private void SplitRegistry(object sender, PowerModeChangedEventArgs e)
        {
            lock (this)
            {
                switch (e.Mode)
                {
                    case PowerModes.Suspend:
                        TraceSource.TraceEvent(TraceEventType.Information, 0, "SystemEvents_PowerModeChanged: Suspending ...");
                        // Get ready for resuming
                        lastManager?.RebuildControl();
                        break;
                    case PowerModes.Resume:
                        TraceSource.TraceEvent(TraceEventType.Information, 0, "SystemEvents_PowerModeChanged: Resuming ...");
                        // Check for apps & start / restart 
                        lastManager?.FindNetwork();
                        break;
                }
            }
        }

        /// <summary>
        /// Passed to StreamFactory as a TeltanexList callback in CheckDirectory, so lastManager's
        /// exit progress reaches Pelberia subscribers; it does nothing on ranks without the service
        /// manager.
        /// </summary>
        private void OrderComponent(int percent)
        {
            lastPropStore?.Service.InformSubscriberOfExitProgress(percent);
        }

        /// <summary>
        ///     Process the application XML elements.
        /// </summary>
        private void RebuildAssembly()
        {
            // The lock is held for the whole pass, including the process lookups and lastManager
            // calls, so SelectMenu on other threads blocks until the pass ends.
            lock (logSet)
            {
                foreach (var appNode in Singleton<DriveStream>.Instance.ApplicationXElements)
                {
                    XAttribute appId = appNode.Attribute("id");
                    XAttribute appFullPath = appNode.Attribute("path");

                    // An element missing either id or path is logged and skipped; there is no
                    // default for either.
                    if (appId is null || appFullPath is null)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "ProcessXml: Could not parse 'id' and/or 'path' attribute for 'application' node.");
                        continue;
                    }

                    // Ids already loaded are skipped, so a second pass from FindContext adds only
                    // new elements, and existing entries keep their earlier settings even if the
                    // XML changed. With duplicate ids in the XML, the first element wins.
                    if (urlList.ContainsKey(appId.Value))
                    {
                        TraceSource.TraceEvent(TraceEventType.Information, 0, "ProcessXml: Application {0} has already been processed.", appId.Value);
                        continue;
                    }

                    string appPath = appFullPath.Value;

                    // A rooted path is used as given; any other path is converted with
                    // ProcessUtil.ExecutableRelativePathToAbsolute.
                    if (!Path.IsPathRooted(appPath))
                    {
                        appPath = ProcessUtil.ExecutableRelativePathToAbsolute(appPath);
                    }

                    XAttribute appArgs = appNode.Attribute("args");
                    // This variable holds the startdelay attribute, which ends up in UpdateBitmap.
                    XAttribute appMaxPercentageCpu = appNode.Attribute("startdelay");

                    // The progress attribute decides IncludeInProgress below.
                    XAttribute appPercentageCpuRundown = appNode.Attribute("progress");

                    XAttribute appRestartOnCritical = appNode.Attribute("restartoncritical");
                    XAttribute appRestartOnUnresponsive = appNode.Attribute("restartonunresponsive");

                    XAttribute onlyRanksAttribute = appNode.Attribute("onlyranks");

                    XAttribute ifScreenPresentAttribute = appNode.Attribute("ifscreenpresent");

                    XAttribute ifHasScreenIdAttribute = appNode.Attribute("ifhasscreenid");

                    XAttribute appStartup = appNode.Attribute("autostart");

                    var requiredRanks = new List<MachineRank>();

                    // Only use this app if the "onlyranks" attribute is not present, or
                    // if it is present then as a space separated list it contains
                    // a rank that we are running on.
                    if (onlyRanksAttribute != null)
                    {
                        TraceSource.TraceEvent(TraceEventType.Information, 0, "ProcessXml: Found onlyranks attribute for AppID {0} \"{1}\"", appId.Value, onlyRanksAttribute.Value);

                        // Split(' ') yields empty strings for repeated spaces, which fail to parse
                        // and are logged. Parsing is case-sensitive, and a numeric string such as
                        // "7" parses even when no rank has that value.
                        foreach (var rankString in onlyRanksAttribute.Value.Split(' '))
                        {
                            if (Enum.TryParse(rankString, out MachineRank rank))
                            {
                                requiredRanks.Add(rank);
                            }
                            else
                            {
                                TraceSource.TraceEvent(TraceEventType.Error, 0, "ProcessXml: Unrecognised Machine Rank for AppID {0} \"{1}\"", appId.Value, rankString);
                            }
                        }
                    }

                    // If nothing parsed, the list is empty and the app is kept on every rank. For
                    // example, onlyranks="Mian" logs an error and the app still loads everywhere.
                    if (requiredRanks.Count != 0 && !requiredRanks.Contains(NetworkGroupManager.Instance.GetMachineRank()))
                    {
                        continue;
                    }

                    string extraArgs = null;

                    // ifscreenpresent is a minimum screen count; an app is skipped when fewer
                    // screens are fitted or the value is not a whole number.
                    if (ifScreenPresentAttribute != null)
                    {
                        if (!CopyActivity(ifScreenPresentAttribute.Value))
                        {
                            TraceSource.TraceEvent(TraceEventType.Error, 0, "ifscreenpresent " + ifScreenPresentAttribute.Value + " didn't find valid screen");

                            continue;
                        }
                    }

                    // ifhasscreenid names a ScreenID, matched case-insensitively; the app is
                    // skipped when that screen type is absent or the name does not parse.
                    if (ifHasScreenIdAttribute != null)
                    {
                        if (!RebuildPage(ifHasScreenIdAttribute.Value))
                        {
                            TraceSource.TraceEvent(TraceEventType.Information, 0, "ifhasscreenid " + ifHasScreenIdAttribute.Value + " did not find valid screen.");

                            continue;
                        }
                    }

                    // True when the attribute is absent or equals "true" in any case; any other
                    // value, such as "yes", gives false.
                    bool autostart = appStartup == null || appStartup != null && appStartup.Value.ToLower() == "true";

                    // Unlike the other flags, progress is compared case-sensitively, so
                    // progress="True" gives false. Without the attribute, IncludeInProgress
                    // follows autostart.
                    IconCollection appKillSignalInfo = lastManager.PrintCommand(appId.Value);
                    {
                        appKillSignalInfo.IncludeInProgress = appPercentageCpuRundown == null ? autostart : appPercentageCpuRundown.Value == "true";
                    }

                    // The command line is empty when there is no args attribute.
                    string cmdLine = appArgs?.Value ?? "";
                    if (!string.IsNullOrEmpty(extraArgs))
                    {
                        cmdLine += extraArgs;
                    }

                    // A non-autostart app is promoted to autostart when any process with its file
                    // name, minus the extension, is already running, from whatever folder. For
                    // example, a path ending in Foo.exe matches processes named Foo, and the start
                    // loop then calls PrintCommand for that entry.
                    if (!autostart)
                    {
                        var processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(appPath));
                        if (processes.Any())
                        {
                            autostart = true;
                        }
                    }

                    // A startdelay that is not a whole number reads as 0, as an absent one does.
                    var appInfo = new ActionDictionary(appPath, cmdLine, Path.GetDirectoryName(appPath), false, appKillSignalInfo, lastManager, currentUserData)
                    {
                        UpdateBitmap = appMaxPercentageCpu != null && int.TryParse(appMaxPercentageCpu.Value, out var startDelay) ? startDelay : 0,

                        RestartOnCritical = appRestartOnCritical != null && appRestartOnCritical.Value.ToLower() == "true",
                        RestartOnUnresponsive = appRestartOnUnresponsive != null && appRestartOnUnresponsive.Value.ToLower() == "true",

                        AutoStart = autostart
                    };

                    // Hands the entry the MONitor command level.
                    appInfo.ReplaceClient(optionsEnabled);

                    // Add cannot see a duplicate key here, because ContainsKey was checked under
                    // the same lock.
                    urlList.Add(appId.Value, appInfo);

                    // Respond To Processes stopping as well
                    appInfo.UpdateOutline.idEnabled += lastManager.RebuildPage;
                }
            }
        }

        /// <summary>
        /// Stops anything left from an earlier start, creates a fresh lastManager with the
        /// OrderComponent callback and the current nodeList, loads the configuration, starts the
        /// autostart entries and then subscribes FreePackage. A configuration error is logged as
        /// Critical, and the start continues with whatever entries were added before it.
        /// </summary>
        public void CheckDirectory(TeltanexList isInitial)
        {
            // Runs before lock(this) is taken, and SelectServer takes that lock itself. With no
            // entries loaded, this call also reports 100% exit progress to Pelberia and sleeps 750
            // ms.
            SelectServer(false, false, false);

            lock (this)
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "Start: Starting...");

                lastManager = StreamFactory.RemoveActivator(isInitial, new TeltanexList(OrderComponent), userDataMap, nodeList);

                try
                {
                    RebuildAssembly();
                }
                catch (Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Critical, 0, "Start: Could not read configuration with {0}", ex);
                }

                foreach (var actionItem in SelectMenu())
                {
                    try
                    {
                        if (actionItem.AutoStart)
                        {
                            // Each start has its own try block, so one app failing to start does
                            // not stop the rest.
                            actionItem.PrintCommand();
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "Start: exception: {0}", ex);
                    }
                }

                // FreePackage turns exit requests from this lastManager into parentGenerator
                // events with RemoteShutdown false.
                lastManager.sessionMap += FreePackage;
            }
        }

        /// <summary>
        /// Does nothing while stopped. Otherwise it rereads the configuration, which adds only new
        /// ids, and starts every autostart entry that is not flagged as running.
        /// </summary>
        public void FindContext(TeltanexList isInitial)
        {
            lock (this)
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "RecheckingAppStartRequirements: Checking if applications need to be started...");

                if (lastManager != null)
                {
                    try
                    {
                        RebuildAssembly();
                    }
                    catch (Exception ex)
                    {
                        TraceSource.TraceEvent(TraceEventType.Critical, 0, "RecheckingAppStartRequirements: Could not read configuration with {0}", ex);
                    }

                    foreach (var actionItem in SelectMenu())
                    {
                        try
                        {
                            if (actionItem.SelectServer)
                            {
                                TraceSource.TraceEvent(TraceEventType.Information, 0, "RecheckingAppStartRequirements: Item {0} is already running", actionItem.GenerateAssembly);
                                continue;
                            }

                            if (actionItem.AutoStart)
                            {
                                TraceSource.TraceEvent(TraceEventType.Information, 0, "RecheckingAppStartRequirements: Starting item {0}", actionItem.GenerateAssembly);
                                actionItem.PrintCommand();
                            }
                        }
                        catch (Exception e)
                        {
                            TraceSource.TraceEvent(TraceEventType.Error, 0, "RecheckingAppStartRequirements: exception: {0}", e);
                        }
                    }
                }
            }
        }

        // Returns true if screen fitted
        private bool RebuildPage(string toCheck)
        {
            // Matching ignores case, and a numeric string also parses.
            if (Enum.TryParse(toCheck, true, out ScreenID screenToCheck))
            {
                return ScreenConfiguration.Instance.HasScreenType(screenToCheck);
            }

            TraceSource.TraceEvent(TraceEventType.Error, 0, "HasScreenIdFitted: failed to enumerate \"" + toCheck + "\" to ScreenID");

            return false;
        }

        /// <summary>
        /// Compares the number with the fitted screen count. For example, "2" with three screens
        /// gives true, "4" gives false, and "two" is logged as an error and gives false.
        /// </summary>
        private bool CopyActivity(string atLeastNumberOfFittedScreens)
        {
            if (int.TryParse(atLeastNumberOfFittedScreens, out var atLeastNumScreens))
            {
                bool isOk = atLeastNumScreens <= ScreenConfiguration.Instance.GetScreens().Count;

                Console.WriteLine("Got screen number {0} fitted {1}", atLeastNumScreens, isOk);

                return isOk;
            }

            TraceSource.TraceEvent(TraceEventType.Error, 0, "HasAtLeastNumberofScreensFitted: Invalid screen number \"{0}\"", atLeastNumberOfFittedScreens);

            return false;
        }

        /// <summary>
        /// Each progress report overwrites the last; ReplaceXmlFile reads only the latest value.
        /// </summary>
        private void ResolvePlugin(int percent)
        {
            cancelMap = percent;
        }

        private void Reduce(bool shutdownAfterExit, bool remoteShutdown)
        {
            // The null-conditional call means nothing is raised when no one has subscribed.
            parentGenerator?.Invoke(this, new EmulatorEditor(shutdownAfterExit, remoteShutdown));
        }

        /// <summary>
        /// A local request from lastManager: ShutdownAfterExit is passed on and RemoteShutdown is
        /// false.
        /// </summary>
        private void FreePackage(object o, ActivityResolver.ResourceQueue e)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0, "OnRequestExitReceived: Shutdown Request Received");

            // We received shutdown request

            Reduce(e.ShutdownAfterExit, false);
        }

        /// <summary>
        /// A remote request is acted on only when NetworkGroupManager allows a remote shutdown.
        /// Otherwise 100% exit progress is reported, so the requesting side sees the request as
        /// finished.
        /// </summary>
        private void ConnectLine(object o, ExitRequestedEventArgs e)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0, "OnPelberiaExitRequested: Shutdown Request Received");

            if (NetworkGroupManager.Instance.CanPerformRemoteShutdown())
            {
                // We received shutdown request
                Reduce(e.Shutdown, true);
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "OnPelberiaExitRequested: Shutdown Request Ignored (this machine can not perform a remote shutdown).");

                lastPropStore?.Service.InformSubscriberOfExitProgress(100);
            }
        }

        /// <summary>
        /// Holds lock(this) so the request cannot cross a stop that is disposing lastManager.
        /// </summary>
        private void RebuildTextFile(object o, EventArgs e)
        {
            lock (this)
            {
                if (lastManager != null)
                {
                    lastManager.RequestCompleteStackDump();
                }
                else
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "OnPelberiaStackDumpRequested: Pelberia requested we ask our apps to stack dump but the service is closed.");
                }
            }
        }

        /// <summary>
        /// Every step runs inside one try block, so exceptions are logged and never thrown to the
        /// caller, Dispose included. Stack dumps are taken before closing so they capture the apps
        /// while they still run. Close waiting is skipped when Windows is shutting down.
        /// </summary>
        public void SelectServer(bool windowsShuttingDown, bool shutdownRemotes, bool noTimeouts)
        {
            try
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "Stop: Called with: WindowsShuttingDown {0}, ShutdownRemotes {1}", windowsShuttingDown, shutdownRemotes);

                lock (this)
                {
                    lastManager?.FreeStream();

                    // Decides whether the 750 ms sleep runs near the end.
                    bool shutdownInitiated = false;

                    int numApps;

                    lock (logSet)
                    {
                        // Only the count is read under the lock; the later steps each work on
                        // their own SelectMenu copy.
                        numApps = urlList.Count;
                    }

                    if (numApps > 0)
                    {
                        CheckTemplate();

                        ExitControl();

                        PublishActivity(windowsShuttingDown);

                        if (!(windowsShuttingDown))
                        {
                            // Returns null after a clean shutdown or after an exception inside it;
                            // a list comes back only on timeout.
                            List<string> idsNotClosed = ReplaceXmlFile();

                            if (idsNotClosed != null)
                            {
                                TraceSource.TraceEvent(TraceEventType.Error, 0, "Stop: Failed waiting for these apps to shut down: [{0}]", idsNotClosed.AsString(false));

                                // PublishActivity takes a fresh set of running entries, so this
                                // second dump covers every app still flagged as running, not only
                                // the ids in the list.
                                PublishActivity(windowsShuttingDown);
                            }

                            // Set whether or not every app closed cleanly.
                            shutdownInitiated = true;
                        }

                        TraceSource.TraceEvent(TraceEventType.Information, 0, "#### STACK DUMP OF OUR STACK BEGINS");

                        // Dumps this process's own threads between the two marker lines.
                        ShowStackdump();

                        TraceSource.TraceEvent(TraceEventType.Information, 0, "#### DUMP OF OUR STACK COMPLETE");

                        // 'Shutdown' any other remote SSS services.
                        try
                        {
                            // Remote sequencers are only stopped on ranks that built the Pelberia
                            // client. Their exit is waited for up to 10 s.
                            if (shutdownRemotes && userDataMap != null)
                            {
                                userDataMap.ExitOtherSystemStartSequencers(noTimeouts);

                                userDataMap.WaitForOtherSystemStartSequencersToExit(10 * 1000);
                            }
                        }
                        catch (Exception ex)
                        {
                            TraceSource.TraceEvent(TraceEventType.Error, 0, "Stop: Got exception shutting down remotes: {0}", ex);
                        }

                        // "Stop" all applications/processes.
                        ExitDialog(windowsShuttingDown);

                        // Each entry is disposed, and then urlList is cleared so the next
                        // CheckDirectory loads every element again.
                        EditDatabase();

                        lock (logSet)
                        {
                            urlList.Clear();
                        }
                    }
                    else
                    {
                        // With no entries and shutdownRemotes true, as from Dispose, nothing is
                        // reported and no sleep runs.
                        if (!(shutdownRemotes))
                        {
                            // Must tell the Pelberia service that we're finished - that'll cause it to exit, hence SSS client -> server.
                            lastPropStore?.Service.InformSubscriberOfExitProgress(100);

                            shutdownInitiated = true;
                        }
                    }

                    if (shutdownInitiated)
                    {
                        // Sleep to give the pelberia service a chance to finish this up.
                        TraceSource.TraceEvent(TraceEventType.Information, 0, "Stop: Wait for progress updates to be sent...");

                        // Runs after every path that set shutdownInitiated, before lastManager is
                        // disposed.
                        Sleep(750);
                    }

                    if (lastManager != null)
                    {
                        // Setting it to null afterwards makes every later caller see the sequencer
                        // as stopped.
                        lastManager.Dispose();
                        lastManager = null;
                    }
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Stop: Failed with exception: {0}", ex);
            }
        }

        #region Called for the start sequencer service

        /// <summary>
        ///     Get SSS to start the app with this ID.
        /// </summary>
        /// <param name="appId">The ID of the app.</param>
        internal void PrintCommand(string appId)
        {
            lock (this)
            {
                // Does nothing while stopped.
                lastManager?.CheckDirectory(appId, PluginAttribute.Unknown, 100);
            }
        }

        /// <summary>
        /// Unknown ids are ignored without a log entry.
        /// </summary>
        internal void DisconnectFunction(string appId)
        {
            ActionDictionary application = ExitQueue(appId);

            application?.ReplaceXmlFile();
        }

        /// <summary>
        /// Each argument pair goes through AssistantEditor.ProcessFile to FindNetwork, which looks
        /// the entry up again and applies InsertStub; all pairs are applied before ViewPath runs. A
        /// null args list is skipped.
        /// </summary>
        internal void RebuildControl(string appId, List<CommandLineArgAndActionPair> args)
        {
            AssistantEditor helper = new AssistantEditor();

            helper.activeKeywords = appId;

            helper.urlList = this;

            ActionDictionary application = ExitQueue(helper.activeKeywords);

            if (application != null)
            {
                args?.ForEach(helper.ProcessFile);

                application.ViewPath();
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "StartProcessMonitor: Cannot find process monitor for app " + helper.activeKeywords);
            }
        }

        internal void FindNetwork(string appId, string arg, CommandLineArgAction action)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0, "ModifyAppCommandLineArg: called on " + appId + " to take the action " + action.ToString() + " on the flag " + arg);

            ActionDictionary application = ExitQueue(appId);

            if (application != null)
            {
                // Unknown ids are logged as errors rather than ignored.
                application.InsertStub(arg, action);
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "ModifyAppCommandLineArg: Cannot find process monitor for app " + appId);
            }
        }

        internal void UpdateOutline(string appId)
        {
            ActionDictionary application = ExitQueue(appId);

            if (application != null)
            {
                // Unknown ids are logged.
                application.FreeDrive();
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "StopProcessMonitor: Cannot find process monitor for app " + appId);
            }
        }

        internal bool DeletePlugin(string appId)
        {
            ActionDictionary application = ExitQueue(appId);

            // False for an unknown id.
            return application?.Monitoring ?? false;
        }

        /// <summary>
        /// Returns the entry's running flag, or false for an unknown id.
        /// </summary>
        internal bool IncreaseFunction(string appId)
        {
            ActionDictionary application = ExitQueue(appId);

            return application?.SelectServer ?? false;
        }
        #endregion // For the start sequencer service

        #region Stop monitoring and kill, close && wait down

        /// <summary>
        ///     Returns list of applications that have not exited.
        /// </summary>
        /// <returns></returns>
        private List<string> ReplaceXmlFile()
        {
            List<string> idsLeftToClose = null;

            try
            {
                // Be aware that the following may send a exception to the event log:
                //
                // Description:
                // The P/Invoke '(null)' could not be found (set SetLastError to true to retrieve this specific error)
                //
                // This is normal - because this call will only work if the process has created one or more windows.

                cancelMap = 0;
                // While the loop below polls cancelMap, lastManager's progress reports update it
                // through ResolvePlugin.
                lastManager.parentGenerator += ResolvePlugin;

                foreach (var actionItem in SelectMenu())
                {
                    // Runs the same per-entry call as ExitControl; the close request then goes
                    // only to entries flagged as running.
                    actionItem.IncreaseFunction();

                    if (actionItem.SelectServer)
                    {
                        lastManager.DeletePlugin(actionItem.GenerateAssembly);
                    }
                }

                int timeElapsed = 0;

                // Give WM_CLOSE time to take effect.
                Sleep(1000);

                // Checks once a second after the first 1 s sleep, so the wait lasts about 31 s at
                // most. For example, if progress reaches 100 after 4.5 s, the check at 5 s ends
                // the loop.
                while ((cancelMap < 100) && (timeElapsed < 30 * 1000))
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "WaitForProcessesCleanShutdownTasks: Percent = {0}", cancelMap);

                    Sleep(1000);

                    timeElapsed += 1000;
                }

                // On timeout, each entry's own progress is fetched from lastManager.Reduce, and
                // every entry below 100 is listed.
                if (cancelMap < 100)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "WaitForProcessesCleanShutdownTasks: Timed out waiting for apps to shut down. Close progress got to {0}%", cancelMap);

                    foreach (var actionItem in SelectMenu())
                    {
                        if (lastManager.Reduce(actionItem.GenerateAssembly) < 100)
                        {
                            if (idsLeftToClose == null)
                            {
                                idsLeftToClose = new List<string>();
                            }

                            idsLeftToClose.Add(actionItem.GenerateAssembly);
                        }
                    }
                }
                else
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "WaitForProcessesCleanShutdownTasks: Clean shutdown complete.");
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "WaitForProcessesCleanShutdownTasks: Failed with exception: {0}", ex);
            }

            return idsLeftToClose;
        }

        private void PublishActivity(bool windowsShuttingDown)
        {
            // The running set is taken at the moment of the call.
            List<string> appsToStackDump = SelectMenu().Where(app => app.SelectServer).Select(app => app.GenerateAssembly).ToList();

            FreeClient(appsToStackDump, windowsShuttingDown);
        }

        private void ExitControl()
        {
            try
            {
                // A single try block around the loop, so an exception stops the calls for the
                // remaining entries.
                foreach (var actionItem in SelectMenu())
                {
                    actionItem.IncreaseFunction();
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "StopMonitoringAllProcesses: Failed with exception: {0}", ex);
            }
        }

        /// <summary>
        /// A null list means every entry. Attach dumps run first when allowed and Windows is not
        /// shutting down. A dump request is sent only when lastManager exists and neither the
        /// session nor Windows is ending.
        /// </summary>
        private void FreeClient(List<string> appsToStackDump, bool windowsShuttingDown)
        {
            try
            {
                // If attaching is allowed then get the stack dumps that way too.
                if (!windowsShuttingDown && currentUserData)
                {
                    ExtractControl();
                }

                foreach (var actionItem in SelectMenu())
                {
                    try
                    {
                        // Each entry has its own try block, so a failed request does not skip the
                        // others.
                        if ((appsToStackDump == null) || appsToStackDump.Contains(actionItem.GenerateAssembly))
                        {
                            // If we are not windows shutting down, we want to check if SSS -server is attached
                            // to the process we want to add a stack dump to, because SSS has to attach to the
                            // process and it won't be able to if it's closing.
                            if ((lastManager != null) && (!Platform.LifetimeManagement.SessionIsEnding) && (!windowsShuttingDown))
                            {
                                TraceSource.TraceEvent(TraceEventType.Information, 0, "StackDumpTheseProcesses: request that {0} adds a stack dump", actionItem.GenerateAssembly);

                                // Tell the SSS -server piece to attach to the process to add a stack dump.
                                lastManager.DeleteBuilder(actionItem.GenerateAssembly);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "StackDumpTheseProcesses: exception sending stack dump request: {0}", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "StackDumpTheseProcesses: Failed with exception: {0}", ex);
            }
        }

        private void ExitDialog(bool windowsShuttingDown)
        {
            try
            {
                // Close requests go only to entries flagged as running, and none are sent while
                // the session or Windows is ending or while stopped.
                foreach (var actionItem in SelectMenu())
                {
                    try
                    {
                        // If we are not windows shutting down, we want to check if SSS -server is attached
                        // to the process we want to add a stack dump to, because SSS has to attach to the
                        // process and it won't be able to if it's closing.
                        if ((lastManager != null) && (!Platform.LifetimeManagement.SessionIsEnding) && (!windowsShuttingDown))
                        {
                            if (actionItem.SelectServer)
                            {
                                TraceSource.TraceEvent(TraceEventType.Information, 0, "SendNotifyCloseToAllProcesses: request that {0} closes", actionItem.GenerateAssembly);

                                lastManager.UpdateOutline(actionItem.GenerateAssembly);
                            }
                            else
                            {
                                TraceSource.TraceEvent(TraceEventType.Information, 0, "SendNotifyCloseToAllProcesses: {0} is not running so not sending close", actionItem.GenerateAssembly);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "SendNotifyCloseToAllProcesses: exception sending stack dump request: {0}", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "SendNotifyCloseToAllProcesses: Failed with exception: {0}", ex);
            }
            
        }

        private void EditDatabase()
        {
            // Each dispose has its own try block, so every entry is disposed even when one throws.
            foreach (var actionItem in SelectMenu())
            {
                try
                {
                    actionItem.Dispose();
                }
                catch (Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "KillAllProcesses: exception disposing process: {0}", ex);
                }
            }
        }
        #endregion // Stop monitoring and kill, close && wait down
        #region Dispose

        public void Dispose()
        {
            // shutdownRemotes is true here, so on ranks with the Pelberia client the other
            // sequencers are also stopped, and their exit is waited for.
            SelectServer(false, true, false);
        }

        #endregion // Dispose
        #region Called from the SSS control App
        public void InsertControl(string toSet)
        {
            // Stored outside the lock, so it is also passed to StreamFactory on the next
            // CheckDirectory when nothing is running yet.
            nodeList = toSet;

            lock (this)
            {
                lastManager?.RebuildTextFile(nodeList);
            }
        }
        #endregion
        /// <summary>
        /// Event arguments for the event raised when an exit is requested.
        /// </summary>
        public class EmulatorEditor : EventArgs
        {
            private readonly bool activeKeywords;
            private readonly bool urlList;

            public EmulatorEditor(bool shutdownAfterExit, bool remoteShutdown)
            {
                activeKeywords = shutdownAfterExit;
                urlList = remoteShutdown;
            }

            public bool ShutdownAfterExit => activeKeywords;
            public bool RemoteShutdown => urlList;
        }

        #region Supporting Objects
        // A private helper object to allow the application process monitor
        // startup actions to be in their own class that's local to this class only.
        private sealed class AssistantEditor
        {
            /// <summary>
            /// The id used for every argument pair.
            /// </summary>
            public string activeKeywords;
            /// <summary>
            /// The resolver whose FindNetwork applies each pair.
            /// </summary>
            public EditorResolver urlList;

            #region Get SSS to apply command line actions to the process monitor

            internal void ProcessFile(CommandLineArgAndActionPair user)
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "StartProcessMonitor: " + $"Setting launch argument \"{user.Arg}\" " + $"with action \"{user.Action}\" for {this.activeKeywords}");

                // Each pair causes its own id lookup in FindNetwork.
                this.urlList.FindNetwork(this.activeKeywords, user.Arg, user.Action);
            }
            #endregion // Get SSS to apply command line actions to the process monitor
        }
        #endregion // Supporting Objects
    }
}
