/*
 * Starts a single-instance Windows Forms process: a named mutex keeps a second copy from running,
 * then a fixed order of named steps runs through the shared InitTimer before the main form is
 * handed to Application.Run. The static trace field stays null until the "Start Severity" step, so
 * any step or handler that logs depends on running after it. Handlers registered during startup
 * for unhandled exceptions, unobserved task exceptions and discoverability call back into this
 * class. Any exception escaping startup is written to the console, traced when trace exists, and
 * rethrown.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.EmbeddedUtils;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    /// <summary>
    ///     Main program
    /// </summary>
    internal static class PartitionStack
    {
        /// <summary>
        /// Shared by Main, which runs every step through it, and by ShowInitTime, which the
        /// "SHOWinit" command calls, so it lives for the whole process.
        /// </summary>
        private static readonly InitTimer initTimer = new InitTimer();
        /// <summary>
        /// Null until StartSeverity assigns it; Edit and both exception handlers call it, so in the
        /// handlers a call made before that step throws inside their try and falls to their catch.
        /// </summary>
        private static SeverityTraceSource trace;

        /// <summary>
        ///     The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            try
            {
                using (var instanceMutex = new Mutex(false, "Brightline System Start Sequencer"))
                {
                    // Waits up to three seconds for the named mutex; if it is still held, the user
                    // is told and Main returns without running any step.
                    if (!instanceMutex.WaitOne(TimeSpan.FromSeconds(3), false))
                    {
                        Console.WriteLine("Another instance of the System Start Sequencer is running.");
                        MessageBox.Show("The software is already running.");
                        return;
                    }

                    // Taken after the mutex is acquired and passed to trace.ChangeMemory once the
                    // form exists, so the span excludes the mutex wait.
                    var startTime = DateTime.Now;

                    // These first steps run before trace exists and cannot log through it.
                    initTimer.Init("Set Culture", SetCulture);
                    initTimer.Init("Embedded Config", LoadEmbeddedConfig);
                    initTimer.Init("Register For Unhandled Exceptions", RegisterForUnhandledExceptions);

                    Thread.Sleep(1000);

                    // The mutex is released before returning here.
                    if (ServerDesigner.DisposeToolbar)
                    {
                        instanceMutex.ReleaseMutex();
                        return;
                    }

                    initTimer.Init("Read XML configuration", Singleton<TreeNodeContext>.Instance.DisposeBuilder);

                    initTimer.Init("Determine Product Platform", EmulatorDictionary.ListBuilder);

                    // Captured rather than logged because trace does not exist yet; it is reported
                    // only after "Start Severity" has run.
                    Exception fileStructDetectionException = null;
                    initTimer.Init("Determine File Structure",
                        delegate
                        {
                            try
                            {
                                var foundFileStructsOverride = false;
                                // Each argument starting with "-filestruct:" is passed in turn
                                // with the prefix removed, e.g. "-filestruct:Foo" passes "Foo".
                                foreach (var p in args)
                                    if (p.StartsWith("-filestruct:"))
                                    {
                                        var cmdLineFileStruct = p.Substring("-filestruct:".Length);
                                        BookmarkProvider.NavigateDatabase(cmdLineFileStruct);
                                        foundFileStructsOverride = true;
                                    }

                                // With no override, "TempestLive" is chosen when
                                // ProcessUtil.EnableDatabase is true, otherwise
                                // ProcessUtil.OrderPackage.
                                if (!foundFileStructsOverride)
                                {
                                    if (ProcessUtil.EnableDatabase)
                                        BookmarkProvider.NavigateDatabase("TempestLive");
                                    else
                                        BookmarkProvider.NavigateDatabase(ProcessUtil.OrderPackage);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure falls back to "TempestLive"; an exception thrown by
                                // this fallback call is not caught in this delegate.
                                fileStructDetectionException = ex;
                                BookmarkProvider.NavigateDatabase("TempestLive");
                            }
                        }
                    );

                    initTimer.Init("Telnet & Severity", InitTelnetAndSeverity);
                    initTimer.Init("Start Severity", StartSeverity);

                    // First use of trace in Main, which relies on StartSeverity having assigned
                    // it.
                    trace.TraceEvent(TraceEventType.Information, 0, "Running as admin {0}",
                        Edit() ? "True" : "False");

                    if (fileStructDetectionException != null)
                        trace.TraceEvent(TraceEventType.Error, 0,
                            "Failed to determine file structure. Got excpetion {0}",
                            fileStructDetectionException);

                    // Adapter detection runs directly rather than through initTimer, so it is not
                    // recorded under a step name.
                    Singleton<NetworkAdapters>.Instance
                        .DetectAdapters(DetectionScope.EvenImpossibleIpValues,
                            Singleton<ApplicationRuntimeConfig>.Instance.ProductHardwarePlatform, null);

                    initTimer.Init("Start Network Database Discovery", StartNetworkDatabaseDiscovery);


                    var cmdLine = Environment.CommandLine;
                    trace.TraceEvent(TraceEventType.Information, 0,
                        "System Start Sequencer starting with command line {0}", cmdLine);

                    initTimer.Init("Archive Logs", Singleton<BookmarkScope>.Instance.DeployAction);


                    initTimer.Init("Start Cmd Interp", StartCmdInterp);

                    initTimer.Init("Add Main Thread To ThreadManager", AddMainThreadToThreadManager);

                    initTimer.Init("Add Thread Commands", FunctionSettings.AttachNetwork);

                    initTimer.Init("Thread Test", InitThreadTest);


                    // Assigned inside the "Create Main Form" delegate so that the form's
                    // construction is timed as its own step.
                    AspectContext mainForm = null;

                    initTimer.Init("Create Main Form",
                        delegate
                        {
                            trace.TraceEvent(TraceEventType.Information, 0, "Creating main form.");

                            // Only an exact "-h" argument selects headless mode; "-H" or
                            // "-headless" leave it false.
                            var isHeadless = args.Any(p => p == "-h");
                            mainForm = new AspectContext(isHeadless);
                        });

                    initTimer.Init("Force GC2", ForceGarbageCollection);
                    initTimer.Init("Garbage Test", StartGarbageTest);
                    initTimer.Init("Make Discoverable", MakeDiscoverable);
                    initTimer.Init("Add ShowInit Command", AddShowInitCommand);

                    trace.ChangeMemory(startTime);

                    // Blocks until the main form closes; only then is the mutex released and
                    // trace.AttachNetwork called.
                    Application.Run(mainForm);

                    instanceMutex.ReleaseMutex();

                    trace.AttachNetwork();
                }
            }
            catch (Exception e)
            {
                // The catch spans everything inside the using, so trace may still be null here
                // when the failure came before StartSeverity, hence the null check; the bare throw
                // keeps the original stack.
                Console.WriteLine("Failed to start with exception: {0}", e);
                if (trace != null)
                    trace.TraceEvent(TraceEventType.Critical, 0,
                        "Failed to start with exception: {0}", e);
                throw;
            }
        }


        private static void OnNowDiscoverable(object sender, NowDiscoverableEventArgs e)
        {
            // Passes the endpoint carried by the event to
            // MenuItemTree.CloneDirectory.ChangeTreeNode.
            MenuItemTree.CloneDirectory.ChangeTreeNode(e.LocalInformationEndpoint);
        }

        /// <summary>
        /// Returns true only when the current Windows identity is in the built-in Administrators
        /// role; a null identity or any exception is traced and gives false, so trace must already
        /// exist.
        /// </summary>
        public static bool Edit()
        {
            try
            {
                var identity = WindowsIdentity.GetCurrent();
                if (identity != null)
                {
                    var principal = new WindowsPrincipal(identity);
                    return principal.IsInRole(WindowsBuiltInRole.Administrator);
                }

                trace.TraceEvent(TraceEventType.Error, 0,
                    "IsAdministrator: Could not get identity");
                return false;
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "IsAdministrator: Failed checking for admin with {0}", e);
            }

            return false;
        }

        private static void ShowInitTime()
        {
            initTimer.Show();
        }

        /// <summary>
        /// Body of the background "Command Interpreter" thread started by StartCmdInterp.
        /// </summary>
        private static void RunCommandInterpreter()
        {
            ProjectResolver.ResolveActivator();
            Singleton<DiskOptions>.Instance.EnableRegistry(null, null);
        }

        /// <summary>
        /// When ProcessUtil.BuildSelection is false the process exits with code 1 after logging,
        /// even if logging failed; when true there is no exit and a logging failure is rethrown.
        /// </summary>
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                var exception = e.ExceptionObject as Exception;
                trace.TraceEvent(TraceEventType.Critical, 0, "Unhandled Exception: {0}", exception);
            }
            catch (Exception)
            {
                if (ProcessUtil.BuildSelection)
                    throw;
            }

            if (!ProcessUtil.BuildSelection) Environment.Exit(1);
        }

        /// <summary>
        /// When ProcessUtil.BuildSelection is false the exception is marked observed, which stops
        /// the runtime from escalating it; when true a logging failure is rethrown.
        /// </summary>
        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Critical, 0, "Unobserved task exception: {0}", e.Exception);
            }
            catch (Exception)
            {
                if (ProcessUtil.BuildSelection)
                    throw;
            }

            if (!ProcessUtil.BuildSelection) e.SetObserved();
        }

        private static void SetCulture()
        {
            // Only the calling thread's culture changes; threads created later, such as the
            // command interpreter thread, are not given it by this assignment.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
        }

        private static void LoadEmbeddedConfig()
        {
            Singleton<ClientOptions>.Instance.DisposeBuilder();
        }

        private static void RegisterForUnhandledExceptions()
        {
            //Generic catch all for unhandled exceptions
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            //Generic catch all for unobserved task exceptions
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        }

        private static void InitTelnetAndSeverity()
        {
            // The second argument is true if any one of ChangeTemplate, SearchWindow or
            // EnableDatabase is set.
            TelnetAndSeverityInit.InitTelnetAndSeverity("SystemStartSequencer",
                ProcessUtil.ChangeTemplate || ProcessUtil.SearchWindow || ProcessUtil.EnableDatabase, 2330, false);
        }

        private static void StartSeverity()
        {
            // Every later step and handler that logs depends on this assignment.
            trace = new SeverityTraceSource("SystemStartSequencer.App", SourceLevels.All, true, false);
            trace.ListBuilder();
            initTimer.ShowProgress(trace);
        }

        private static void StartNetworkDatabaseDiscovery()
        {
            NetworkDatabase.Instance.StartDiscovering(NetworkComponentType.SystemStartSequencer);
        }

        private static void StartCmdInterp()
        {
            //Start the CommandInterpreter, but make it a background thread
            var cmdInterpreterThread = new Thread(RunCommandInterpreter);
            cmdInterpreterThread.Name = "Command Interpreter";
            // Marked background so it cannot keep the process alive once Main returns.
            cmdInterpreterThread.IsBackground = true;

            ProjectResolver.ResolveActivator(cmdInterpreterThread);
            cmdInterpreterThread.Start();
        }

        private static void AddMainThreadToThreadManager()
        {
            // Add this thread to the ThreadManager so it can be viewed in \th
            ProjectResolver.ResolveActivator();
            Thread.CurrentThread.Name = "Main";
        }

        private static void InitThreadTest()
        {
            // Initialise the thread test by creating an instance of it
            new PaneOptions(0);
        }

        private static void ForceGarbageCollection()
        {
            // Force garbage collection to show how much memory is being used on a freshly setup machine
            GC.Collect();
            // Waiting for finalizers and collecting again also reclaims objects that were kept
            // alive only until their finalizers ran.
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// The sizes are 300, 250 and 200 MiB computed as long, e.g. 300L * 1024 * 1024 =
        /// 314,572,800; the L suffix keeps the multiplication in 64-bit arithmetic.
        /// </summary>
        private static void StartGarbageTest()
        {
            // Garbage test for System
            new MethodCollection(300L * 1024 * 1024, 250L * 1024 * 1024,
                200L * 1024 * 1024);
        }

        private static void MakeDiscoverable()
        {
            // Subscribing before MakeDiscoverable is called means a NowDiscoverable event raised
            // during that call is not missed.
            NetworkDatabase.Instance.NowDiscoverable += OnNowDiscoverable;
            NetworkDatabase.Instance.MakeDiscoverable();
        }

        private static void AddShowInitCommand()
        {
            // Registered as the last startup step; the command calls ShowInitTime, which reports
            // through the shared initTimer.
            Singleton<DiskOptions>.Instance.RebuildOptions(
                new EditorAttribute("SHOWinit", "Show how long init took", new OutlineInfo(ShowInitTime)));
        }
    }
}
