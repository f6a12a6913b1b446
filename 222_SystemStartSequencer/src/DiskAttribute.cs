/*
 * Keeps a process-wide instance that starts a set of applications listed in an XML file, watches
 * them through a service object, and shuts them down in order. CopyMethod first tears down any
 * earlier run, then creates the service, builds one BitmapAttribute per configured application
 * into optionsID and starts each one. UnregisterTeltanex reverses this: it prints stats, waits for
 * progress, requests stack dumps and closes, disposes the apps, clears the list and disposes the
 * service. Most of these steps take the lock on the instance. Power events, disk-added events and
 * the diagnostic commands registered in JoinNode all act on that same list and service. When a
 * disk with a Begbroke folder is added, the current *.log files are copied onto it.
 */
using Microsoft.Win32;
using PRIRORA.ServiceCommunications;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.ScreenConfigurationLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using PRIRORA.UtilsLib;
using System.IO;
using System.ServiceModel.Configuration;
using System.ServiceModel.Dispatcher;
using System.ServiceModel;
using System.ServiceModel.Description;
using SCUILib;
using System.Xml.Linq;
using System.Configuration;
using System.Management;
using PRIRORA.CmdInterp;




namespace SystemStartSequencer
{
    // Ask each app to stack dump to its logfile
    // Give them dump time to... dump
    // Copy log files to a folder "\Begbroke\yyyy-MM-dd_HH-mm-ss" on the added disk

    public class DiskAttribute : IDisposable
    {
        /// <summary>
        /// The bool is whatever the service's previousFont event hands to ExitPane, which passes it
        /// on unchanged to subscribers of previousSession.
        /// </summary>
        public delegate void ConfigEventArgs(bool shutdownAfterExit);

        /// <summary>
        /// Subscriptions are added and removed without a lock, so handlers added on different
        /// threads at the same moment are not lost. ExitPane raises the event.
        /// </summary>
        public event ConfigEventArgs previousSession
        {
            add
            {
                // Make local copy of event delegate
                ConfigEventArgs fileTextureSetup = this.previousSessionHandlers;
                // Compare the event delegate with the value in a loop, until
                // the value in the loop is the same as the event delegate.
                ConfigEventArgs contextSampling;
                // Example: threads A and B both read a null field. A's exchange succeeds. B's
                // exchange returns A's delegate, which differs from B's snapshot, so B combines
                // again onto A's delegate.
                do
                {
                    contextSampling = fileTextureSetup;
                    // Combine builds a new delegate and leaves the old one unchanged. This is why
                    // publishing the result with a single exchange is enough. Combining onto null
                    // returns the added handler itself.
                    ConfigEventArgs desktopSplit = (ConfigEventArgs)Delegate.Combine(contextSampling, value);
                    // If the event delegate was changed (by a concurrent thread)
                    // then loop around
                    fileTextureSetup = Interlocked.CompareExchange<ConfigEventArgs>(ref this.previousSessionHandlers, desktopSplit, contextSampling);
                } while (fileTextureSetup != contextSampling);
            }
            remove
            {
                // Make local copy of event delegate
                ConfigEventArgs fileTextureSetup = this.previousSessionHandlers;
                // Compare the event delegate with the value in a loop, until
                // the value in the loop is the same as the event delegate.
                ConfigEventArgs contextSampling;
                do
                {
                    contextSampling = fileTextureSetup;
                    // Remove drops the last matching handler. If the handler was never added, the
                    // result equals the snapshot and the exchange changes nothing. Removing the
                    // only handler leaves null, which ExitPane checks for.
                    ConfigEventArgs desktopSplit = (ConfigEventArgs)Delegate.Remove(contextSampling, value);
                    // If the event delegate was changed (by a concurrent thread)
                    // then loop around
                    fileTextureSetup = Interlocked.CompareExchange<ConfigEventArgs>(ref this.previousSessionHandlers, desktopSplit, contextSampling);
                } while (fileTextureSetup != contextSampling);
            }
        }


        /// <summary>
        /// Every method below that has a parameter named categorySet uses its own parameter, not
        /// this constant.
        /// </summary>
        private const bool categorySet = false;
        /// <summary>
        /// Reached only through the Lazy in currentUri. The two setup blocks are guarded
        /// separately, so a failure in the first still lets the disk-manager subscription happen.
        /// JoinNode is not guarded: an exception from it leaves the constructor and surfaces from
        /// RebuildStream, and with the default Lazy mode it is rethrown on every later access.
        /// </summary>
        private DiskAttribute()
        {
            try
            {
                addressID.TraceEvent(TraceEventType.Information, 0, "Current directory: " + Directory.GetCurrentDirectory());
                addressID.TraceEvent(TraceEventType.Information, 0, "Executable directory: " + ProcessUtil.UncheckActivity);
                // The single collection of monitored apps. CopyMethod fills it and
                // UnregisterTeltanex clears it.
                this.optionsID = new List<BitmapAttribute>();
                // subscribe to power mode changed events
                SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SplitTreeNode);

            }
            catch (Exception ex)
            {
                addressID.TraceEvent(TraceEventType.Error, 0, "{0}", ex);
            }



            try
            {
                // Each added disk is reported to DeployAddin with the disk's path, which
                // DeployAddin combines with the Begbroke folder name.
                PRIRORA.TalbeVik.FileSystem.DiskManager instance = FileSystemFuncs.DiskMgr;
                instance.DiskAddHandler +=
                    new PRIRORA.TalbeVik.FileSystem.DiskManager.DiskChangeHandler(DeployAddin);
            }
            catch (Exception ex)
            {
                addressID.TraceEvent(TraceEventType.Error, 0, "Error registering with Disk Manager: {0}", ex);
            }
            // Registers the StartSequencer diagnostic commands with the command interpreter.
            JoinNode();

        }

        /// <summary>
        /// Holds one entry per valid application element of the config. Every loop in this class
        /// walks it in config order.
        /// </summary>
        private readonly List<BitmapAttribute> optionsID;
        /// <summary>
        /// Set by CopyMethod and set to null by UnregisterTeltanex. This is why the command and
        /// power handlers check it for null first.
        /// </summary>
        private SymbolSerializer propStoreHeader;
        private static readonly SeverityTraceSource addressID = new SeverityTraceSource("StartSequencer", SourceLevels.Information, true, false);

        // We can't allow an exception to be thrown when loading the referenced object
        // So, we do the lazy stuff ourselves.
        private ConfigEventArgs previousSessionHandlers;

        /// <summary>
        /// A Lazy with the default mode runs the factory at most once, even under concurrent first
        /// access, so only one instance exists.
        /// </summary>
        private static readonly System.Lazy<DiskAttribute> currentUri = new System.Lazy<DiskAttribute>(() => new DiskAttribute());

        /// <summary>
        /// The only way to reach the instance, since the constructor is private.
        /// </summary>
        public static DiskAttribute RebuildStream
        {
            get { return currentUri.Value; }
        }



        /// <summary>
        /// Works in two passes: first every app's dump is started with ConnectDisk, then each is
        /// waited on and written with CopyReference. This way the dumps run side by side rather
        /// than one after another. Each call is guarded, so one failing app does not skip the rest.
        /// Callers run this only when timerList is true.
        /// </summary>
        private void ViewOptions()
        {
            foreach (BitmapAttribute sess in this.optionsID)
            {
                try
                {
                    sess.OrderMenu.ConnectDisk();
                }
                catch (Exception ex)
                {
                    addressID.TraceEvent(TraceEventType.Error, 0, "Stop: exception starting stack dump: {0}", ex);
                }
            }

            foreach (BitmapAttribute sess in this.optionsID)
            {
                try
                {
                    sess.OrderMenu.CopyReference();
                }
                catch (Exception ex)
                {
                    addressID.TraceEvent(TraceEventType.Error, 0, "Stop: exception waiting and writing stack dump: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Asks the service to make each app dump its stack, passing the app's CloseSymbol as its
        /// ID. The lock keeps this from running while CopyMethod or UnregisterTeltanex is
        /// rebuilding or clearing the list.
        /// </summary>
        private void UncheckActivity()
        {
            lock (this)
            {
                foreach (BitmapAttribute sess in this.optionsID)
                {
                    try
                    {
                        propStoreHeader.UncheckActivity(sess.CloseSymbol);
                    }
                    catch (Exception ex)
                    {
                        addressID.TraceEvent(TraceEventType.Error, 0, "Stop: exception waiting and writing stack dump: {0}", ex);
                    }
                }
            }
        }

        /// <summary>
        /// The last percentage reported through FreeCondition. DeployClient polls it until it
        /// reaches 100.
        /// </summary>
        private int valuesHeader = 0;

        /// <summary>
        /// Does nothing unless the added disk has a Begbroke folder at the given path. Example: for
        /// "E:\" it looks for "E:\Begbroke". The dump requests come before the copy so their output
        /// can reach the logs being copied. Every failure is logged here, so nothing is thrown back
        /// to the disk manager.
        /// </summary>
        private void DeployAddin(string categorySet)
        {
            try
            {
                addressID.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: disk \"{0}\" has been added.", categorySet);

                // Look for our special format (empty) folder
                string folder = Path.Combine(categorySet, "Begbroke");
                if (Directory.Exists(folder))
                {
                    addressID.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: found dir \"{0}\" on disk.", folder);

                    try
                    {
                        // Guarded on its own, so a failed dump request still lets the logs be
                        // copied.
                        UncheckActivity();
                    }
                    catch (Exception ex)
                    {
                        addressID.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error asking apps to stack dump: {0}", ex);
                    }
                    // The attach-and-dump step runs only after the AllowAttach command has set
                    // timerList to true.
                    if (timerList)
                    {
                        try
                        {
                            ViewOptions();
                        }
                        catch (Exception ex)
                        {
                            addressID.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error attaching and stack dumping: {0}", ex);
                        }
                    }

                    // Give clients a bit of time to drain any messages on the service side
                    int s = Environment.TickCount;
                    // Blocks for at most 30 * 1000 = 30000 ms. The TickCount difference logs how
                    // long it really took, and in the default unchecked context that difference
                    // stays correct even if TickCount wraps.
                    TelnetAndSeverityInit.WaitForOutputToComplete(30 * 1000);
                    int f = Environment.TickCount;
                    addressID.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: Waited {0} for output to be output", f - s);

                    DirectoryInfo logFileDirectory = new DirectoryInfo(Utils.TextFileSettings.ReplaceTextFile);
                    // If the log directory is missing, the method returns before any timestamped
                    // folder is created on the disk.
                    if (!logFileDirectory.Exists)
                    {
                        addressID.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: cannot find log files.");
                        return;
                    }

                    // Name the folder after the current time
                    folder = Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));

                    // Create the folder
                    if (!Directory.Exists(folder))
                        Directory.CreateDirectory(folder);

                    // The folder name has one-second resolution, so two disk adds within the same
                    // second share a folder. ToList takes a snapshot of the file list before
                    // copying starts.
                    foreach (FileInfo fi in logFileDirectory.EnumerateFiles("*.log").ToList())
                    {
                        try
                        {
                            var dest = Path.Combine(folder, fi.Name);
                            // FileInfo.CopyTo without overwrite throws if the target exists, so
                            // files already copied into a reused folder are skipped. The per-file
                            // catch keeps one unreadable file from stopping the rest.
                            if (!File.Exists(dest))
                                fi.CopyTo(dest);
                        }
                        catch (Exception ex)
                        {
                            addressID.TraceEvent(TraceEventType.Warning, 0, "CheckCopyCurrentRun: cannot move log file {0} with {1}", fi.FullName, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                addressID.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error backing up current log files: {0}", ex);
            }
        }

        /// <summary>
        /// Builds a command set with six commands, each bound to a method of this instance, and
        /// hands it to the DeploymentFactory singleton. Commands declared with an argument
        /// (ContextScope or ServerService) call handlers that take a CommandTree to read that
        /// argument.
        /// </summary>
        private void JoinNode()
        {
            // Our command set
            LineAttribute stateAtIndex = new LineAttribute("StartSequencer", "Start Sequencer Diagnostics");

            // Nodes
            stateAtIndex.ConnectFunction(new OptionsSet("Show", "Show metrics for each app.", this.FormatOptions));
            // Dump returns at once because the service request it makes is asynchronous, as noted
            // in ConnectFunction.
            stateAtIndex.ConnectFunction(new OptionsSet("Dump", "<appId> Ask app to dump its stack to its logfile", this.ConnectFunction, new ContextScope("appid", "Application ID")));
            stateAtIndex.ConnectFunction(new OptionsSet("StackDump", "<appId> Use Stackdump.exe to dump app's stack to our logfile", this.FindMemory, new ContextScope("appid", "Application ID")));
            stateAtIndex.ConnectFunction(new OptionsSet("STats", "Show stats for all apps", this.SelectComponent));
            // The allow argument is optional: without it the command only prints the current
            // setting.
            stateAtIndex.ConnectFunction(new OptionsSet("AllowAttach", "[allow t/f] Set/show if we're allowed to attach and get a stack dump using StackDump.exe", this.AllocateFile, new ServerService("allow", "Are we allowed to attach and get a stack up using StackDump.exe?")));
            stateAtIndex.ConnectFunction(new OptionsSet("List", "List the apps' IDs &c.", this.CleanProject));



            // Register our function set with the command interpreter
            Singleton<DeploymentFactory>.Instance.DeleteStream(stateAtIndex);
        }

        /// <summary>
        /// The "StartDelay" label prints DisableDrive, which CopyMethod fills from the startdelay
        /// attribute. "IsRunning" prints TestSolution. No lock is taken while the list is read.
        /// </summary>
        private void CleanProject()
        {
            foreach (BitmapAttribute process in this.optionsID)
            {
                Console.WriteLine("ID: {0}", process.CloseSymbol);
                Console.WriteLine("    AllowAttchAndGetStackDump: {0}", process.AllowAttchAndGetStackDump);
                Console.WriteLine("    RestartOnCritical: {0}", process.RestartOnCritical);
                Console.WriteLine("    RestartOnUnresponsive: {0}", process.RestartOnUnresponsive);
                Console.WriteLine("    StartDelay {0}", process.DisableDrive);
                Console.WriteLine("    IsRunning {0}", process.TestSolution);
            }
        }

        /// <summary>
        /// Defaults to false. Each BitmapAttribute created in CopyMethod gets it, AllocateFile
        /// pushes changes to the existing apps, and DeployAddin and CheckContext run ViewOptions
        /// only while it is true.
        /// </summary>
        private bool timerList = false;

        private void AllocateFile(CommandTree categorySet)
        {
            // Only when an allow value was supplied is it parsed into timerList and copied to
            // every current app. Either way the final line prints the value now in force.
            if (categorySet.CleanForm("allow"))
            {
                categorySet.UncheckActivity("allow", out timerList);
                foreach (BitmapAttribute process in this.optionsID)
                {
                    process.AllowAttchAndGetStackDump = timerList;
                }
            }
            Console.WriteLine("Allow attach and stack dump is set to {0}", timerList);
        }

        /// <summary>
        /// The service exists only between CopyMethod and teardown, so the command reports its
        /// absence instead of failing.
        /// </summary>
        private void FormatOptions()
        {
            if (this.propStoreHeader == null)
            {
                Console.WriteLine("No System Start Sequencer Service.");
                return;
            }

            this.propStoreHeader.ViewOptions();

        }

        /// <summary>
        /// The appId is passed to the service as given. Unlike FindMemory, this does not check that
        /// a matching app exists.
        /// </summary>
        private void ConnectFunction(CommandTree categorySet)
        {
            if (this.propStoreHeader == null)
            {
                Console.WriteLine("No System Start Sequencer Service.");
                return;
            }
            string appId;
            categorySet.UncheckDomain("appid", out appId);
            this.propStoreHeader.UncheckActivity(appId);   // Async. and return before action is complete
        }

        /// <summary>
        /// Runs the same two-step dump as ViewOptions for a single app, whatever timerList is. It
        /// still refuses to run when there is no service, even though the dump itself goes through
        /// the app's OrderMenu.
        /// </summary>
        private void FindMemory(CommandTree categorySet)
        {
            if (this.propStoreHeader == null)
            {
                Console.WriteLine("No System Start Sequencer Service.");
                return;
            }


            string appId;
            categorySet.UncheckDomain("appid", out appId);

            BitmapAttribute proc = this.EnableTextFile(appId);
            if (proc != null)
            {
                proc.OrderMenu.ConnectDisk();
                proc.OrderMenu.CopyReference();
            }
            else
            {
                Console.WriteLine("Cannot find monitor for app with ID {0}", appId);
            }
        }

        /// <summary>
        /// A single try wraps the whole loop, so an exception from one app ends the output for all
        /// the apps after it. Each app's output is followed by a blank line.
        /// </summary>
        private void UncheckDrive()
        {
            try
            {
                foreach (BitmapAttribute proc in this.optionsID)
                {
                    proc.OrderMenu.UnregisterProcess();
                    Console.WriteLine();
                }
            }
            catch (Exception ex)
            {
                addressID.TraceEvent(TraceEventType.Error, 0, "ShowAllMemeoryStats: Failed with exception {0}", ex);
            }
        }

        /// <summary>
        /// Also called at the start of UnregisterTeltanex, so each app's stats are printed before
        /// teardown.
        /// </summary>
        private void SelectComponent()
        {
            this.UncheckDrive();
        }

        /// <summary>
        /// Uses ordinal, case-sensitive string equality, so "App1" does not match "app1". When IDs
        /// repeat, the first entry in config order wins. Returns null when no app matches.
        /// </summary>
        private BitmapAttribute EnableTextFile(string appId)
        {
            return this.optionsID.FirstOrDefault(p => p.CloseSymbol == appId);
        }

        /// <summary>
        /// Takes the same lock as start and teardown, so propStoreHeader cannot be swapped out
        /// during the call. Resume calls the service's UncheckDrive and Suspend calls its
        /// FindMemory. Any other power mode is ignored.
        /// </summary>
        private void SplitTreeNode(object sender, PowerModeChangedEventArgs e)
        {
            lock (this)
            {
                switch (e.Mode)
                {
                    case PowerModes.Resume:
                        addressID.TraceEvent(TraceEventType.Information, 0, "SSS: Resuming ...");
                        if (this.propStoreHeader != null)
                            this.propStoreHeader.UncheckDrive();
                        break;
                    case PowerModes.Suspend:
                        addressID.TraceEvent(TraceEventType.Information, 0, "SSS: Suspending ...");
                        if (this.propStoreHeader != null)
                            this.propStoreHeader.FindMemory();
                        break;
                }
            }
        }

        /// <summary>
        /// Start order: the old run is torn down, the service is created, the config is read into
        /// apps, every app is started, and only then is previousFont subscribed. A config error is
        /// logged and does not stop the apps already read from being started.
        /// </summary>
        public void CopyMethod(PackageSerializer f)
        {
            // Called outside the lock. UnregisterTeltanex takes the same lock itself, stops any
            // apps from an earlier call and disposes the old service, so calling CopyMethod again
            // restarts everything.
            this.UnregisterTeltanex(false);    // Restarting

            lock (this)
            {
                addressID.TraceEvent(TraceEventType.Information, 0, "Start...");
                // The service must exist before the config is read, because each application's
                // Deployment comes from its FormatOptions.
                this.propStoreHeader = SymbolSerializer.ExitPane(f);
                // The service reports shutdown progress through this subscription; FreeCondition
                // stores the percentage for DeployClient.
                this.propStoreHeader.previousSession += new ActivatorConverter.DeploymentHelper(this.FreeCondition);

                try
                {
                    string[] args = Environment.GetCommandLineArgs();
                    string fileName = null;
                    // If -config: appears more than once, the last one wins. The prefix match is
                    // case-sensitive, so "-Config:x.xml" is ignored and the default is used.
                    foreach (string arg in args)
                    {
                        if (arg.StartsWith("-config:"))
                            fileName = arg.Substring("-config:".Length);
                    }
                    if (fileName == null)
                    {
                        addressID.TraceEvent(TraceEventType.Information, 0, "Config file not supplied. Defaulting to SSSConfig.xml.");
                        fileName = "SSSConfig.xml";
                    }

                    // A relative name such as the default SSSConfig.xml is resolved through
                    // ProcessUtil.CleanProject. A rooted path is used as it is.
                    bool isRootedPath = Path.IsPathRooted(fileName);

                    if (isRootedPath == false)
                    {
                        // Add the path to this process Directory
                        fileName = ProcessUtil.CleanProject(fileName);
                    }

                    addressID.TraceEvent(TraceEventType.Information, 0, "Config file is: {0}", fileName);

                    // Read xml config file
                    XElement servicesElement = XElement.Load(fileName);
                    // Without an applications element, the exception below jumps to the catch, so
                    // no apps are added and only the exception message is logged.
                    XElement applicationsElement = servicesElement.Element("applications");
                    if (applicationsElement == null)
                    {
                        throw new ConfigurationErrorsException("Could not parse 'applications' xml node.");
                    }
                    foreach (XElement definitionElement in applicationsElement.Elements("application"))
                    {
                        var definitionElementIdAttribute = definitionElement.Attribute("id");
                        var definitionElementPathAttribute = definitionElement.Attribute("path");
                        // An entry missing id or path is skipped, and the remaining entries are
                        // still read.
                        if (definitionElementIdAttribute == null || definitionElementPathAttribute == null)
                        {
                            addressID.TraceEvent(TraceEventType.Error, 0, "Could not parse 'id' and/or 'path' attribute for 'application' node.");
                            continue;
                        }
                        string execName = definitionElementPathAttribute.Value;

                        if (!Path.IsPathRooted(execName))
                        {
                            // Add the path to this process Directory
                            execName = ProcessUtil.CleanProject(execName);
                        }

                        var definitionElementArgsAttribute = definitionElement.Attribute("args");
                        var definitionElementStartDelayAttribute = definitionElement.Attribute("startdelay");
                        var definitionElementProgressAttribute = definitionElement.Attribute("progress");
                        var definitionElementRestartoncriticalAttribute = definitionElement.Attribute("restartoncritical");
                        var definitionElementRestartOnUnresponsiveAttribute = definitionElement.Attribute("restartonunresponsive");

                        // Create the process
                        Deployment orderId = this.propStoreHeader.FormatOptions(definitionElementIdAttribute.Value);
                        // Defaults to true. Only a value equal to "false" in any case turns it
                        // off. Example: a missing attribute gives true, "FALSE" gives false and
                        // "no" gives true.
                        orderId.IncludeInProgress = definitionElementProgressAttribute == null || definitionElementProgressAttribute.Value.ToLower() != "false";   // Show in progress percent
                        // The working directory is the executable's own directory. A missing args
                        // attribute becomes an empty string.
                        BitmapAttribute tempBit = new BitmapAttribute(execName, (definitionElementArgsAttribute == null) ? "" : definitionElementArgsAttribute.Value, Path.GetDirectoryName(execName),
                            false, orderId, this.propStoreHeader, this.timerList);
                        // int.Parse throws on a non-numeric startdelay. That exception reaches the
                        // outer catch and ends the reading of any later entries, but the apps
                        // already added are still started.
                        tempBit.DisableDrive = (definitionElementStartDelayAttribute == null) ? 0 : int.Parse(definitionElementStartDelayAttribute.Value);
                        // Both restart flags default to false and are set only by "true" in any
                        // case, the opposite default to progress.
                        tempBit.RestartOnCritical = (definitionElementRestartoncriticalAttribute != null) && (definitionElementRestartoncriticalAttribute.Value.ToLower() == "true");
                        tempBit.RestartOnUnresponsive = (definitionElementRestartOnUnresponsiveAttribute != null) && (definitionElementRestartOnUnresponsiveAttribute.Value.ToLower() == "true");
                        optionsID.Add(tempBit);

                    }
                }
                catch (Exception ex)
                {
                    addressID.TraceEvent(TraceEventType.Critical, 0, "Could not read configuration with {0}", ex.Message);
                }

                // Runs even after a config exception. Each start is guarded, so one failing app
                // does not block the others.
                foreach (BitmapAttribute proc in this.optionsID)
                {
                    try
                    {
                        proc.OrderTextFile();
                    }
                    catch (Exception e)
                    {
                        addressID.TraceEvent(TraceEventType.Error, 0, "Start: exception: {0}", e);
                    }
                }

                // Subscribed last, after every app has been started. Its bool is forwarded by
                // ExitPane to this class's previousSession subscribers.
                this.propStoreHeader.previousFont += new SymbolSerializer.SymbolLayout(this.ExitPane);
            }
        }

        private void FreeCondition(int categorySet)
        {
            this.valuesHeader = categorySet;
        }

        /// <summary>
        /// The handler field is copied to a local first, so a removal between the null check and
        /// the call cannot turn it into a null invocation.
        /// </summary>
        private void ExitPane(bool categorySet)
        {
            ConfigEventArgs CenterLine = this.previousSessionHandlers;
            if (CenterLine != null) CenterLine(categorySet);
        }


        /// <summary>
        /// A true argument skips both the progress wait and the stack-dump and close requests in
        /// CheckContext. A false one, as passed by CopyMethod and Dispose, does the full orderly
        /// sequence. The app steps run only when the list is non-empty.
        /// </summary>
        public void UnregisterTeltanex(bool categorySet)
        {
            lock (this)
            {
                if (this.optionsID.Count > 0)
                {

                    this.SelectComponent();

                    if (!categorySet)
                        this.DeployClient();  // Wait a little if we're still running

                    this.CheckContext(categorySet);
                    this.BatchBuildXmlFile();

                    this.optionsID.Clear();
                }

                // The service is disposed even when no apps were loaded, so the next CopyMethod
                // always starts with a fresh service.
                if (this.propStoreHeader != null)
                {
                    // Detach
                    this.propStoreHeader.Dispose();
                    this.propStoreHeader = null;
                }
            }
        }

        /// <summary>
        /// Does nothing when no service is present. Otherwise it passes the argument to the service
        /// together with ProjectSettings.categorySet and 100.
        /// </summary>
        internal void DeployForm(string categorySet)
        {
            if (this.propStoreHeader != null)
                this.propStoreHeader.AllocateFile(categorySet, ProjectSettings.categorySet, 100);
        }

        /// <summary>
        /// An unknown ID is silently ignored. No lock is taken around the lookup.
        /// </summary>
        internal void PublishAction(string categorySet)
        {
            BitmapAttribute proc = this.EnableTextFile(categorySet);
            if (proc != null)
            {
                proc.UnregisterNetwork();
            }
        }


        #region Continue setting up and tearing down

        // New version for when we've had an orderly quit, no shutdown timer and no restarting on abnormal
        private void DeployClient()
        {
            // Each app is first handed to the service by ID. The loop then polls once per second
            // while valuesHeader is below 100: i goes 0, 1000 … 19000, so there are at most 20
            // sleeps, about 20 s. valuesHeader is not reset here, so a value of 100 left from an
            // earlier run ends the wait at once.
            foreach (BitmapAttribute proc in this.optionsID)
                this.propStoreHeader.EnableTextFile(proc.CloseSymbol);

            for (int i = 0; this.valuesHeader < 100 && i < 20 * 1000; i += 1000)
            {
                addressID.TraceEvent(TraceEventType.Error, 0, "WaitForProcessesCleanShutdownTasks percent = {0}", this.valuesHeader);
                Thread.Sleep(1000);
            }
        }

        private void CheckContext(bool categorySet)
        {
            // Attach-and-dump runs only on an orderly stop while timerList is true.
            if (!categorySet && this.timerList)
                this.ViewOptions();

            foreach (BitmapAttribute proc in this.optionsID)
            {
                try
                {
                    proc.LoadGroup();

                    // The dump and close requests are skipped when the service is gone, when
                    // ProcessUtil.SessionEnding is set, or when the caller asked for the fast
                    // path. LoadGroup still runs on each app.
                    if (this.propStoreHeader != null && !ProcessUtil.SessionEnding && !categorySet)
                    {
                        addressID.TraceEvent(TraceEventType.Information, 0, "Stop: request that {0} adds a stack dump", proc.CloseSymbol);
                        this.propStoreHeader.UncheckActivity(proc.CloseSymbol);

                        addressID.TraceEvent(TraceEventType.Information, 0, "Stop: request that {0} closes", proc.CloseSymbol);
                        this.propStoreHeader.SelectComponent(proc.CloseSymbol);
                    }
                }
                catch (Exception ex)
                {
                    addressID.TraceEvent(TraceEventType.Error, 0, "Stop: exception sending stack dump request and notify close: {0}", ex);
                }
            }
        }

        private void BatchBuildXmlFile()
        {
            // After all have been notified that they need to close, stop us processing their callbacks and dispose of them
            foreach (BitmapAttribute proc in this.optionsID)
            {
                // This runs after CheckContext has notified every app, so no app is disposed
                // before all have been asked to close. The per-app catch lets the remaining apps
                // still be disposed.
                try
                {
                    proc.Dispose();
                }
                catch (Exception ex)
                {
                    addressID.TraceEvent(TraceEventType.Error, 0, "Stop: exception disposing process: {0}", ex);
                }
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposing runs the same full teardown as a restart, including the progress wait of up to
        /// about 20 s.
        /// </summary>
        public void Dispose()
        {
            this.UnregisterTeltanex(false);
        }

        #endregion
    }
}
