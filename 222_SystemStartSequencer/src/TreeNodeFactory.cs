/*
 * Starts the sequencer as a single instance and keeps it running until its main window closes. A
 * named mutex blocks a second copy, then each setup step runs through the shared InitTimer, so
 * each step is timed and can later be listed with the SHOWinit command. Steps run in a fixed
 * order: trace is null until the "Start Severity" step. Problems found before that step are kept
 * in locals and logged only once tracing exists. Application.Run then blocks on the main form
 * until the user exits, and the mutex is released after that.
 */
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.UtilsLib;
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

namespace SystemStartSequencer
{
    /// <summary>
    /// Holds the entry point, the exception and discovery handlers, and the static trace and timer
    /// that these share.
    /// </summary>
    static class TreeNodeFactory
    {
        /// <summary>
        /// Null until the "Start Severity" step in Main assigns it, so Main's catch checks it
        /// before logging.
        /// </summary>
        private static SeverityTraceSource trace;
        // Record how long bits of the init took.  This can be used to optimise long init times.
        static readonly PRIRORA.TalbeVik.InitTimer init = new PRIRORA.TalbeVik.InitTimer();

        // Never remove the STAThread attribute.  It is required when using a user-interface.  It say that the user interface
        // is used by a single thread.
        [STAThread]
        static void Main(string[] args)
        {
            // Any startup failure is written to the console, and to trace when it exists, then
            // rethrown with its stack intact.
            try
            {
                // Prevent multiple instances of the System Start Sequencer (but give it 3 seconds to start up). //
                using (Mutex instanceCheckMutex = new Mutex(false, "Fabrikam System Start Sequencer"))
                {
                    // Waits up to three seconds for the named mutex. If another process still
                    // holds it then, this copy gives up. A mutex left behind by a process that
                    // ended without releasing it makes WaitOne throw AbandonedMutexException,
                    // which the outer catch handles.
                    if (!instanceCheckMutex.WaitOne(TimeSpan.FromSeconds(3), false))
                    {
                        Console.WriteLine("Another instance of the System Start Sequencer is running.");
                        MessageBox.Show("The software is already running.");

                        // The mutex was never acquired on this path, so leaving the using block
                        // only disposes it.
                        return;
                    }

                    // Taken before any step runs and passed to JoinPage once all steps are done.
                    DateTime starting = DateTime.Now;
                    // Set first so that every later step on this thread formats and parses with
                    // en-GB conventions.
                    init.Init("Set Culture", () => Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB"));
                    init.Init("Embedded Config", () => Singleton<OptionsSite>.Instance.UpdateTreeNode());
                    // The handlers are attached here, before trace exists, so an unhandled
                    // exception at this point goes through their catch branches.
                    init.Init("Register For Unhandled Exceptions", RegisterForUnhandledExceptions);

                    Thread.Sleep(1000);
                    // When this flag is set, the process stops after the basic setup without
                    // reading configuration or showing a window. The mutex is released before
                    // returning.
                    if (ProcessUtil.SortTemplate)
                    {
                        instanceCheckMutex.ReleaseMutex();
                        return;
                    }

                    init.Init("Read XML configuration", () => Singleton<ServerSite>.Instance.UpdateTreeNode());
                    init.Init("Determine Product Platform", () => FunctionSite.QuoteControl());

                    // Both are filled inside the lambda below and logged at 137 and 142, once
                    // trace has been created.
                    Exception fileStructureException = null;
                    ProductPlatform? unknownProductPlatform = null;
                    init.Init("Determine File Structure", () =>
                    {
                        // This is here to deal with situations where the tempest file structure detection doesn't work.
                        // May happen when ethernet and wifi are combined with a bridge.  In this case, the programme
                        // will fall over while determining if it is on tempest and then can't proceed.
                        try
                        {
                            bool test = false;
                            // Each argument that starts with "-filestruct:" is applied in order,
                            // with the prefix removed, so "-filestruct:Foo" passes "Foo". The
                            // match is case-sensitive.
                            foreach (string arg in args)
                            {
                                if (arg.StartsWith("-filestruct:"))
                                {
                                    string filestructure = arg.Substring("-filestruct:".Length);
                                    Utils.EditorTable.IncreaseDisk(filestructure);
                                    test = true;
                                }
                            }

                            // The automatic choice only happens when no argument set a file
                            // structure.
                            if (!test)
                            {
                                if (ProcessUtil.QuoteDockingPane)
                                {
                                    Utils.EditorTable.IncreaseDisk("TempestLive");
                                }
                                else if (FunctionSite.SortClient)
                                {
                                    ProductPlatform productPlatform = Singleton<ApplicationRuntimeConfig>.Instance.InstalledProductPlatform;
                                    if (productPlatform == ProductPlatform.OBSpring)
                                    {
                                        // V3.2 Specific file structure with two very similar controllers
                                        Utils.EditorTable.PublishDisk = Utils.EditorTable.EmulatorStack.V32ObServer_Production;
                                    }
                                    else if ((productPlatform == ProductPlatform.TempestProduction) || (productPlatform == ProductPlatform.TempestAudition))
                                    {
                                        Utils.EditorTable.PublishDisk = Utils.EditorTable.EmulatorStack.TempestProduction;
                                    }
                                    else
                                    {
                                        // An unrecognised platform leaves PublishDisk as it was
                                        // and is reported as an error after tracing starts.
                                        unknownProductPlatform = productPlatform;
                                    }
                                }
                                else
                                {
                                    Utils.EditorTable.IncreaseDisk(ProcessUtil.DisconnectEmulator);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            fileStructureException = ex;
                            // Any failure in this step, even after a partial setting, falls back
                            // to "TempestLive" so startup can continue.
                            Utils.EditorTable.IncreaseDisk("TempestLive");
                        }
                    });
                    // The second argument is true when any one of the three ProcessUtil flags is
                    // set.
                    init.Init("Telnet & Severity", () => TelnetAndSeverityInit.InitTelnetAndSeverity(
                        "SystemStartSequencer",
                        ProcessUtil.IncreaseDisk || ProcessUtil.ShowMethod || ProcessUtil.QuoteDockingPane,
                        2330,
                        false));

                    init.Init("Start Severity", () =>
                    {
                        // Every later trace call depends on this assignment, including the admin
                        // check at 133 and the exception handlers.
                        trace = new SeverityTraceSource("SystemStartSequencer.App", SourceLevels.All, true, false);
                        trace.QuoteControl();
                        init.ShowProgress(trace);
                    });

                    // BuildAddin is safe to call only from here on, because it logs its own
                    // failures through trace.
                    trace.TraceEvent(TraceEventType.Information, 0, "Running as admin {0}", BuildAddin() ? "True" : "False");

                    if (fileStructureException != null)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Failed to determine file structure. Got excpetion {0}", fileStructureException);
                    }

                    if (unknownProductPlatform.HasValue)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Unknown product platform {0}", unknownProductPlatform.Value);
                    }

                    // Called directly rather than through init, so its time does not appear in the
                    // init timings.
                    Singleton<NetworkAdapters>.Instance.DetectAdapters(
                        DetectionScope.ActiveAdapters,
                        Singleton<ApplicationRuntimeConfig>.Instance.InstalledProductPlatform,
                        null);

                    init.Init("Start Network Database Discovery", () => NetworkDatabase.Instance.StartDiscovering(NetworkComponentType.SystemStartSequencer));

                    string commandLine = Environment.CommandLine;
                    trace.TraceEvent(TraceEventType.Information, 0, "System Start Sequencer starting with command line {0}", commandLine);

                    init.Init("Archive Logs", () => Singleton<PRIRORA.Severity.ComponentContext>.Instance.ConnectDatabase());
                    // Runs the interpreter on its own thread so it does not block this thread's
                    // setup or the message loop.
                    init.Init("Start Cmd Interp", () =>
                    {
                        Thread commandThread = new Thread(RunCommandInterpreter);
                        commandThread.Name = "Command Interpreter";
                        // A background thread does not keep the process alive once Application.Run
                        // returns and Main ends.
                        commandThread.IsBackground = true;
                        // The new thread is handed to ActivityHelper before it starts, while the
                        // command thread calls the parameterless overload itself.
                        Utils.ActivityHelper.DisconnectXmlFile(commandThread);
                        commandThread.Start();
                    });
                    init.Init("Add Main Thread To ThreadManager", () =>
                    {
                        Utils.ActivityHelper.DisconnectXmlFile();
                        Thread.CurrentThread.Name = "Main";
                    });
                    init.Init("Add Thread Commands", () => Diagnostics.PluginConverter.FreeControl());
                    init.Init("Garbage Test", () => { new Diagnostics.Activator(104857600L, 52428800L, 41943040L); });
                    init.Init("Thread Test", () => { new ClientSerializer(0); });

                    // Assigned inside the lambda below. It stays null if that step throws,
                    // although that exception still leaves Main through the outer catch.
                    XmlFileAttribute mainForm = null;
                    init.Init("Create Main Form", () =>
                    {
                        trace.TraceEvent(TraceEventType.Information, 0, "Creating main form.");
                        // Help is turned on only by an argument that is exactly "-h".
                        bool showHelp = args.Any(arg => arg == "-h");
                        mainForm = new XmlFileAttribute(showHelp);
                    });
                    // The handler is subscribed before MakeDiscoverable is called, so an event
                    // raised during that call still reaches OnNowDiscoverable.
                    init.Init("Make Discoverable", () => { NetworkDatabase.Instance.NowDiscoverable += OnNowDiscoverable; NetworkDatabase.Instance.MakeDiscoverable(); });
                    // Registers the SHOWinit command, which calls ShowInitTimes to list the
                    // timings recorded by init.
                    init.Init("Add ShowInit Command", () => { Singleton<ResourceEditor>.Instance.PrintNode(new BitmapToken("SHOWinit", "Show how long init took", new SelectionSet(ShowInitTimes))); });
                    trace.JoinPage(starting);

                    // Run the main application GUI.  This will only exit when the user clicks on the Exit button.
                    Application.Run(mainForm);
                    // Ownership is released only after the message loop ends. If the loop throws,
                    // this is skipped and the using block only disposes the mutex.
                    instanceCheckMutex.ReleaseMutex();
                    trace.FreeControl();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to start with exception: {0}", ex);
                if (trace != null)
                {
                    trace.TraceEvent(TraceEventType.Critical, 0, "Failed to start with exception: {0}", ex);
                }
                throw;
            }
        }

        // Event when NND is ready to advertise (after the proxy has been connected).
        private static void OnNowDiscoverable(object sender, NowDiscoverableEventArgs e)
        {
            // Passes on the local information endpoint that the event carries.
            ConditionScope.FreeSelection.QuoteDockingPane(e.LocalInformationEndpoint);
        }

        // Returns whether the process is running as administrator.  Last ditch checking to ensure that this is
        // the case.
        public static bool BuildAddin()
        {
            // Returns false instead of throwing when the identity is missing or the role check
            // fails, and logs the reason through trace.
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                if (identity != null)
                {
                    WindowsPrincipal principal = new WindowsPrincipal(identity);
                    return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
                }

                trace.TraceEvent(TraceEventType.Error, 0, "IsAdministrator: Could not get identity");
                return false;
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "IsAdministrator: Failed checking for admin with {0}", ex);
                return false;
            }
        }

        static void ShowInitTimes()
        {
            // Lists how long each named init step took, as recorded by the calls in Main.
            init.Show();
        }

        static void RunCommandInterpreter()
        {
            // Makes the same parameterless call that Main makes for its own thread, here on the
            // command thread.
            Utils.ActivityHelper.DisconnectXmlFile();
            // Runs on the command thread, called with two null arguments.
            Singleton<ResourceEditor>.Instance.UnregisterPackage(null, null);
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // An object that is not an Exception becomes null, and null is what gets logged.
                Exception exception = e.ExceptionObject as Exception;
                trace.TraceEvent(TraceEventType.Critical, 0, "Unhandled Exception: {0}", exception);
            }
            catch (Exception)
            {
                // When EditView is set, a logging failure is rethrown, and the process is not
                // forced to exit below.
                if (ProcessUtil.EditView)
                {
                    throw;
                }
            }

            if (!ProcessUtil.EditView)
            {
                // Ends the process with exit code 1 unless EditView is set.
                Environment.Exit(1);
            }
        }

        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Critical, 0, "Unobserved task exception: {0}", e.Exception);
            }
            catch (Exception)
            {
                if (ProcessUtil.EditView)
                {
                    throw;
                }
            }

            if (!ProcessUtil.EditView)
            {
                // Marks the exception as observed so that the runtime's unobserved-exception
                // policy does not act on it. This is skipped when EditView is set.
                e.SetObserved();
            }
        }

        private static void RegisterForUnhandledExceptions()
        {
            // Covers exceptions thrown on any thread in the domain, as well as faulted tasks whose
            // exceptions were never read.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        }
    }
}
