/*
 * Main is the process entry point for the audio server, or for the preview server when "-P" is
 * given, and runs a fixed sequence of startup steps. Most steps are passed to initTimer as
 * labelled delegates, and TreeNodeEventArgsServerLayout.RebuildCondition is called between phases
 * with rising values from 10 to 100. The static fields isPreviewServer and isRestart are set while
 * parsing arguments and decide which steps run. traceSource and assigner are created part-way
 * through and then used by later steps and by event handlers, so the order of steps matters. Once
 * startup ends, the main thread blocks on shutdownEvent until OnCloseRequest sets it, then tidies
 * up and returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using AudioServer;
using PRIRORA.CmdInterp;
using PRIRORA.EmbeddedUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.ModalDialogLib;
using Project;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using PRIRORA.StatusBarLib;
using SyncCard;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.Diagnostics;

namespace LiveAudioServer
{
    class SelectionTypeServerLayout
    {
        #region DLL_Imports
        /// <summary>
        /// P/Invoke to the Windows multimedia timer API, which asks for a minimum timer resolution
        /// in milliseconds; it is called only from IncreaseTimerResolution.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "timeBeginPeriod")]
        static extern uint TimeBeginPeriod(uint period);
        #endregion DLL_Imports

        /// <summary>
        /// Null until the "Start Severity" step runs StartSeverity. OnSuspend and OnResume check
        /// for null, but OnCloseRequest and the end of Main use it directly.
        /// </summary>
        private static SeverityTraceSource traceSource;

        /// <summary>
        /// Each labelled startup step is handed to this instance. Its Show output is reached
        /// through the SHOWinit command, and it is given the trace source in StartSeverity and
        /// passed on to AudioServer.MemoryEditor.SortReference.
        /// </summary>
        static readonly InitTimer initTimer = new InitTimer();

        /// <summary>
        /// Starts unset. Main's final WaitOne blocks on it, and within this class only
        /// OnCloseRequest sets it.
        /// </summary>
        private static readonly AutoResetEvent shutdownEvent = new AutoResetEvent(false);

        /// <summary>
        /// Set by "-P". It selects the bookmark, the telnet port (2325 instead of 2324), the
        /// component types and the names, and it skips several hardware and connectivity steps.
        /// </summary>
        private static bool isPreviewServer;

        //This is set to true from the command line argument '-R'
        private static bool isRestart;

        /// <summary>
        /// Created in the "Assigner" step. "Connectivity", MasterConnectivity.CleanAddin and
        /// OpenService all dereference it, so InitAssigner must run before any of them.
        /// </summary>
        private static ReferenceLayoutServerLayout assigner;

        private static void InitTelnetAndSeverity()
        {
            String serverBookmark = isPreviewServer ? "PreviewServer" : "AudioServer";

            // The second argument is true when running on a real console, a pretended console or
            // in development mode. Example: a preview server in development mode passes
            // "PreviewServer", true and 2325.
            Initialisation.TelnetAndSeverityInit.InitTelnetAndSeverity(serverBookmark,
                ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole || ProcessUtil.IsInDevelopmentMode, 
                isPreviewServer ? 2325 : 2324, true);

        }

        private static void IncreaseTimerResolution()
        {
            // Asks for 1 ms resolution.
            TimeBeginPeriod(1);
        }

        private static void ShowInitTimes()
        {
            initTimer.Show();
        }

        /// <summary>
        /// Handed to the system start sequencer in RegisterWithSystemStartSequencer. It logs, calls
        /// SearchPartition, then releases Main's WaitOne, and Main calls SearchPartition a second
        /// time after waking.
        /// </summary>
        private static void OnCloseRequest()
        {
            traceSource.TraceEvent(TraceEventType.Critical, 0,
                                          "SSS Close request.");
            ProcessUtil.SearchPartition();
            shutdownEvent.Set();
        }

        private static void OnShutdownRequest()
        {
#pragma warning disable 162
#pragma warning disable 4014
            // Runs the shutdown feedback on a pool thread and returns at once without waiting; the
            // returned Task is discarded.
            Task.Factory.StartNew(RunShutdownFeedback);
#pragma warning restore 4014
#pragma warning restore 162
        }

        private static void RunShutdownFeedback()
        {
            // OnShutdownComplete is the callback given to UpdateDisk. This is also reached from
            // the SHTEST command, so it can run when no shutdown was requested.
            Singleton<StubProviderServerLayout>.Instance.Server.BackgroundCtrl.UpdateDisk
                                                              (OnShutdownComplete);
        }

        private static void OnShutdownComplete(int result)
        {
#pragma warning disable 162
            // Forwards the integer result from UpdateDisk unchanged to ReplaceDisk.
            TreeNodeEventArgsServerLayout.ReplaceDisk(result);
#pragma warning restore 162
        }

        private static void Main(string[] args)
        {
            // Taken before any work so that the startup time printed later and PrintStub cover the
            // whole sequence.
            DateTime startTimeQ = DateTime.Now;

            // Only the main thread's culture is set here; the command interpreter thread and pool
            // threads are not affected by this line.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

            // Stays true for the whole startup and is set back to false after the project and
            // storage load steps.
            MenuProviderServerLayout.SearchPartition = true;

            initTimer.Init("Examine Args", delegate
            {
                foreach (String arg in args)
                {
                    // Arguments are matched case-insensitively, so "-p" and "-P" both select
                    // preview. Unknown arguments are ignored, and repeating one has no further
                    // effect.
                    switch (arg.ToUpper())
                    {
                        case "-P":
                            isPreviewServer = true;
                            // Set before the "Telnet & Interpreter" step, so the process bookmark
                            // already reflects preview mode when telnet is initialised.
                            ServerTableServerLayout.ProcessBookmark = "PreviewServer";
                            break;

                        case "-R":
                            isRestart = true;
                            break;
                    }
                }
            });

#pragma warning disable 162
            Singleton<PRIRORA.EmbeddedUtils.SelectionContext>.Instance.FormatProcess();
            // OnResume and OnSuspend use traceSource, so a suspend or resume raised before "Start
            // Severity" runs finds it null and is not logged.
            Singleton<PRIRORA.EmbeddedUtils.SelectionContext>.Instance.generatorMap += OnResume;
            Singleton<PRIRORA.EmbeddedUtils.SelectionContext>.Instance.firstSyncObject += OnSuspend;
#pragma warning restore 162

            // "Archive Logs" is skipped on a restart ("-R") and when CloseWindow is true.
            if (!isRestart && !TreeNodeEventArgsServerLayout.CloseWindow)
            {
                initTimer.Init("Archive Logs", delegate
                {
                    Singleton<ServerTableServerLayout>.Instance.HideToolbox();
                });
            }

            initTimer.Init("Telnet & Interpreter", delegate { InitTelnetAndSeverity(); });

            // Runs after telnet init. From this point traceSource is non-null for every later step
            // and handler.
            initTimer.Init("Start Severity", delegate { StartSeverity(); });

            // Unlike the telnet flag, development mode alone does not raise the timer resolution.
            if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
            {
                IncreaseTimerResolution();
            }

            TreeNodeEventArgsServerLayout.InsertEditor(false);

            initTimer.Init("Detect Network Adapters", delegate { DetectNetworkAdapters(); });

            initTimer.Init("Start Discovering", delegate { StartDiscovering(); });

            // Only this branch wires OnCloseRequest. When CloseWindow is false, nothing in this
            // class sets shutdownEvent.
            if (TreeNodeEventArgsServerLayout.CloseWindow)
            {
                initTimer.Init("System Start Sequencer", delegate
                {
                    RegisterWithSystemStartSequencer();
                });
            }

            TreeNodeEventArgsServerLayout.RebuildCondition(10);

            // Made a background thread so it does not keep the process alive once Main returns.
            var thread = new Thread(RunCommandInterpreter)
            {
                Name = "Command Interpreter",
                IsBackground = true
            };
#pragma warning disable 162
            thread.Start();
#pragma warning restore 162

            ToolbarEventArgsServerLayout.UncheckMethod(thread);
#pragma warning disable 162
            ToolbarEventArgsServerLayout.UncheckMethod();
#pragma warning restore 162

            Thread.CurrentThread.Name = "Main";

#pragma warning disable 162
            Diagnostics.TeltanexList.DisconnectAspect();
            Diagnostics.TextFileEventArgs.EnablePane();
#pragma warning restore 162

            Console.WriteLine("Hello and welcome to the " + (isPreviewServer ? "Preview" : "Audio") + " Server");

            if (!isPreviewServer)
            {
                PRIRORA.UtilsLib.Singleton<PRIRORA.NetworkUtils.HostNetworkInfo>.Instance.SetHostName();
            }

            initTimer.Init("Early Static Construction", delegate { MemoryEditor.ExitActivator(); });

            TreeNodeEventArgsServerLayout.RebuildCondition(20);

            initTimer.Init("Assigner", delegate { InitAssigner(); });

            initTimer.Init("Project Server", delegate { Singleton<StubProviderServerLayout>.Instance.Increase(); });

            if (!isPreviewServer)
            {
                initTimer.Init("Connectivity", delegate
                {
                    assigner.FindVector();
                });
            }

            if (!isPreviewServer)
            {
                initTimer.Init("Sync Card Manager", delegate { InitSyncCardManager(); });

                initTimer.Init("Sync Card Discovery", delegate { StartSyncCardDiscovery(); });
            }

            initTimer.Init("Timecode", delegate { FileEventArgs.EnablePane(); });

#pragma warning disable 162
            // The first argument is true only for the full server. Three hardware variants
            // (DspHardwareVariantOne, Aies512, Firefly) share the HardwareVariant1 boot image, and
            // DspHardwareVariantTwo uses the HardwareVariant2 image.
            AspectResolver dspEngineUploader =
                Singleton<AspectResolver>.Instance;

            // load DSP host code
            IconManager.LoadPage(!isPreviewServer,

                                 dspEngineUploader.BatchBuildView,
                                 "DspBootCode\\Monitor.rtb",
                                 new Dictionary<DspHardwareVariant, string>()
                                {
                            {
                                DspHardwareVariant.DspHardwareVariantOne,
                                "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb"
                            },
                            {
                                DspHardwareVariant.Aies512,
                                "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb"
                            },
                            {
                                DspHardwareVariant.Firefly,
                                "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb"
                            },
                            {
                                DspHardwareVariant.DspHardwareVariantTwo,
                                "DspBootCode\\HardwareVariant2\\DspEngineBoot_HwVar2.rtb"
                            }
                                },
                                 "198.51.100.1",
                                 DeviceSetupStrings.MonitorFpgaFirmware,
                                 AudioServer.Constants.MonitorRdomFile,
                                 DeviceSetupStrings.MonitorRdomFile);

            Singleton<ModalDialog.AssemblyTokenServerLayout>.Instance.ClearView();
            // The component type passed is LiveAudioServer even when running as the preview
            // server.
            Singleton<ModalDialog.AssemblyTokenServerLayout>.Instance.SearchActivator(PRIRORA.NetworkTypes.ComponentType.LiveAudioServer,
                                                                                      null);
            // From here on, each outputLength event from the server's CleanAddin is forwarded to
            // IconManager.DeployIcon.
            Singleton<StubProviderServerLayout>.Instance.Server.CleanAddin.outputLength += IconManager.DeployIcon;
#pragma warning restore 162

            // Must come before "Generic Storage Project Items" and "Project Late Init", which use
            // the client that this step installs.
            initTimer.Init("Local Project Client", delegate { InitLocalProjectClient(); });

            initTimer.Init("Generic Storage Project Items", delegate { InitGenericStorageProjectItems(); });

            TreeNodeEventArgsServerLayout.RebuildCondition(40);

            initTimer.Init("Audio Server", delegate { InitAudioServer(); });

            initTimer.Init("Solo GPI Link", delegate { InitSoloGpiLink(); });

            // The "Fast Routing" step consists only of this static call.
            initTimer.Init("Fast Routing", delegate
            {
#pragma warning disable 162
                VectorSite.QuoteReference();
#pragma warning restore 162
            });

            initTimer.Init("Test Controls", delegate { InitTestControls(); });

            initTimer.Init("Automation", delegate { InitAutomation(); });

            initTimer.Init("Presets", delegate { Singleton<DomainDesigner>.Instance.FormatProcess(); });

            initTimer.Init("CopyManager", delegate
            {
                InitCopyManager();
            });

            initTimer.Init("Backup Functions", delegate { InitBackupFunctions(); });

            if (!isPreviewServer)
            {
                initTimer.Init("Brightness Settings", delegate
                {
                    Singleton<LineInfo>.Instance.FormatProcess();
                });

                initTimer.Init("LayerBank Settings", delegate
                {
                    // ReSharper disable RedundantNameQualifier
#pragma warning disable 162
                    Singleton<AudioServer.ServerQueue>.Instance.FormatProcess();
#pragma warning restore 162
                    // ReSharper restore RedundantNameQualifier
                });
            }

            TreeNodeEventArgsServerLayout.RebuildCondition(70);

            initTimer.Init("Timecode Settings", delegate
            {
                FileEventArgs.LoadPage();
            });

            initTimer.Init("Project Late Init", delegate { ProjectLateInit(); });

            initTimer.Init("ConsoleStorageGenericStorageLoad", delegate { GenericFunction.RegistryEventArgs.UpdateToolbox(); });

            Singleton<StubProviderServerLayout>.Instance.BatchBuildToolbox();
            Singleton<StubProviderServerLayout>.Instance.Client.ShowXmlFile();

            // Cleared only after the project late init, storage load, BatchBuildToolbox and
            // ShowXmlFile calls have run.
            MenuProviderServerLayout.SearchPartition = false;

            if (!isPreviewServer)
            {
                ConnectionLoaderServerLayout.DeployIcon();
            }

            TreeNodeEventArgsServerLayout.RebuildCondition(80);

            // The second Collect reclaims objects whose finalizers ran during
            // WaitForPendingFinalizers. This runs once the bulk of startup allocation has finished
            // and before the services are opened.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            if (!isPreviewServer)
            {
#pragma warning disable 162
                assigner.MasterConnectivity.CleanAddin();
#pragma warning restore 162
            }

            initTimer.Init("Start Authentication Service",
                               delegate
                               {
                                   AuthenticationDatabase.Instance.StartAuthenticationService();
                               });

            // Runs for both server types, after authentication starts and before the server is
            // made discoverable.
            assigner.OpenService();

            initTimer.Init("Make Discoverable",
                               delegate
                               {
                                   NetworkDatabase.Instance.MakeDiscoverable();
                               });

            initTimer.Init("Start Cue Manager checking for changes", delegate { StartCueManagerChecking(); });

            // Raised only after startup, so all the steps above ran at the default priority.
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;

            TimeSpan startupTimeTaken = DateTime.Now - startTimeQ;
            // "mm" is only the minutes component, so an hour or more is dropped, and "f" gives
            // truncated tenths. Example: 83.46 s prints "01:23.4", and 1 h 2 min 3 s prints
            // "02:03.0".
            Console.WriteLine("The service is ready! Startup took {0}",
                startupTimeTaken.ToString(@"mm\:ss\.f"));

            // Some handy command line / telnet commands
            Singleton<PathConverter>.Instance.AddAddin(new TreeNodeSerializer("SHOWinit", "Show how long init took", delegate { ShowInitTimes(); }));

            Singleton<PathConverter>.Instance.AddAddin(new TreeNodeSerializer("SHTEST", "shutdown feedback test", delegate { RunShutdownFeedback(); }));

            // The only step passed to AsyncInit; every other step uses Init.
            initTimer.AsyncInit("Thread Test", delegate { StartThreadTest(); });

            initTimer.Init("Garbage Test", delegate { StartGarbageTest(); });

            traceSource.PrintStub(startTimeQ);

            TreeNodeEventArgsServerLayout.RebuildCondition(100);

            // Main stays here for the life of the service until shutdownEvent is set.
            shutdownEvent.WaitOne();
#pragma warning restore 162

            ProcessUtil.SearchPartition();

            // The trace source is disconnected last, after the final SearchPartition, because it
            // is still used up to that point.
            traceSource.DisconnectAspect();
        }

        /// <summary>
        /// Subscribed in InitLocalProjectClient. Entering Vector mode disables the input timeout,
        /// and returning from Vector to Normal re-enables it after a delay. Any other transition
        /// leaves the timeout as it is.
        /// </summary>
        private static void OnCommandModeChanged(object sender, CommandModeChangedEventArgs e)
        {
#pragma warning disable 162
            if (e.NewMode == CommandMode.Vector)
            {
                Assigner.TheAssigner.DisableInputtimout();
                return;
            }

            if (e.OldMode == CommandMode.Vector && e.NewMode == CommandMode.Normal)
            {
                Assigner.TheAssigner.EnableInputTimoutAfterDelay();
            }
#pragma warning restore 162
        }

        /// <summary>
        /// Runs on the "Command Interpreter" thread. Environment.GetCommandLineArgs includes the
        /// executable path as its first element, unlike Main's args, and it is passed with "-B" to
        /// DeleteCondition.
        /// </summary>
        private static void RunCommandInterpreter()
        {
#pragma warning disable 162
            ToolbarEventArgsServerLayout.UncheckMethod();

            Singleton<PathConverter>.Instance.DeleteCondition(Environment.GetCommandLineArgs(), "-B");
#pragma warning restore 162
        }

        /// <summary>
        /// Wraps the message in DebugErrorMsgEventArgs with 15 and sends it to the status bar.
        /// ReportGarbageTestMessage does exactly the same.
        /// </summary>
        private static void ReportThreadTestMessage(string message)
        {
#pragma warning disable 162
            StatusBar.ToolboxScopeServerLayout.QuoteReference(new DebugErrorMsgEventArgs(message, 15));
#pragma warning restore 162
        }

        private static void ReportGarbageTestMessage(string message)
        {
#pragma warning disable 162
            StatusBar.ToolboxScopeServerLayout.QuoteReference(new DebugErrorMsgEventArgs(message, 15));
#pragma warning restore 162
        }

        /// <summary>
        /// Handler attached near the top of Main. For the full server it calls AttachNode on the
        /// sync card object and then CopyEmulator on the server's BackgroundCtrl.
        /// </summary>
        private static void OnSuspend()
        {
            if (traceSource != null)
            {
                traceSource.TraceEvent(TraceEventType.Critical, 0,
                                              "Suspending...");
            }
#pragma warning disable 162
            if (!isPreviewServer)
            {
                CommandDictionaryServerLayout.ExitActivator.AttachNode();
                Singleton<StubProviderServerLayout>.Instance.Server.BackgroundCtrl.CopyEmulator();
            }
#pragma warning restore 162
        }

        private static void OnResume()
        {
            // Only on a real console, not a pretended one, and done before the resume is logged.
            if (ProcessUtil.IsOnAConsole)
            {
                Singleton<ServerTableServerLayout>.Instance.DeleteActivity();
            }

            if (traceSource != null)
            {
                traceSource.TraceEvent(TraceEventType.Critical, 0,
                                              "Resuming...");
            }
#pragma warning disable 162
            if (!isPreviewServer)
            {
                if (ProcessUtil.IsOnAConsole)
                {
                    // The same call that the "Archive Logs" startup step makes.
                    Singleton<ServerTableServerLayout>.Instance.HideToolbox();
                }

                // Runs for the full server whether or not it is on a console.
                CommandDictionaryServerLayout.ExitActivator.InsertSymbol();
            }
#pragma warning restore 162
        }

        private static void StartSeverity()
        {
#pragma warning disable 162
            // Logs from Information level upward.
            traceSource = new SeverityTraceSource("LiveAudioServerProgram", SourceLevels.Information, true, false);
            traceSource.DeployIcon();

            // Steps that ran before this point did so before initTimer had a trace source.
            initTimer.ShowProgress(traceSource);
#pragma warning restore 162
        }

        private static void DetectNetworkAdapters()
        {
            ApplicationRuntimeConfig runtimeConfig = PRIRORA.UtilsLib.Singleton<ApplicationRuntimeConfig>.Instance;
            // These three adapter ids are passed as adapters to skip during detection over
            // DetectionScope.All for the installed platform.
            NetAdapterId[] skipAdapters = { NetAdapterId.GpsVector, NetAdapterId.Primary, NetAdapterId.Secondary };
            
            Singleton<NetworkAdapters>.Instance.DetectAdapters(DetectionScope.All,
                                                                     runtimeConfig.InstalledProductPlatform,
                                                                     skipAdapters);
        }

        private static void StartDiscovering()
        {
            NetworkDatabase.Instance.StartDiscovering(isPreviewServer
                                                          ? NetworkComponentType.Preview
                                                          : NetworkComponentType.LiveAudioServer);
        }

        private static void RegisterWithSystemStartSequencer()
        {
            // The name depends on the server type. OnCloseRequest and OnShutdownRequest are passed
            // as the two callbacks, in that order.
            TreeNodeEventArgsServerLayout.DisconnectEditor.RegisterQueue((isPreviewServer ? "CLive.PreviewServer" : "CLive.LiveAudioServer"),
                                                                    false, OnCloseRequest, OnShutdownRequest);
        }

        private static void InitAssigner()
        {
            assigner = new ReferenceLayoutServerLayout(isPreviewServer ? ComponentType.PreviewServer : ComponentType.LiveAudioServer);
        }

        /// <summary>
        /// The local is never read; the step's only effect is whatever accessing
        /// Singleton&lt;GroupEditorServerLayout&gt;.Instance does. InitAutomation and
        /// InitBackupFunctions follow the same pattern.
        /// </summary>
        private static void InitSyncCardManager()
        {
// ReSharper disable once NotAccessedVariable
// ReSharper disable RedundantNameQualifier
#pragma warning disable 168
            GroupEditorServerLayout syncCardDriver = Singleton<GroupEditorServerLayout>.Instance;
#pragma warning restore 168
            // ReSharper restore RedundantNameQualifier
        }

        private static void StartSyncCardDiscovery()
        {
#pragma warning disable 162
            CommandDictionaryServerLayout.ExitActivator.CleanAddin();
#pragma warning restore 162
        }

        /// <summary>
        /// The client is installed with SearchActivator before Client is read to subscribe
        /// CommandModeChanged, so the subscription attaches to this new client.
        /// </summary>
        private static void InitLocalProjectClient()
        {
// ReSharper disable once RedundantArgumentDefaultValue
#pragma warning disable 162
            var client = new DockingPaneTableServerLayout(isPreviewServer);
            Singleton<StubProviderServerLayout>.Instance.SearchActivator(client);

// ReSharper disable once PossibleNullReferenceException
            Singleton<StubProviderServerLayout>.Instance.Client.CommandModeChanged += OnCommandModeChanged;
#pragma warning restore 162
        }

        private static void InitGenericStorageProjectItems()
        {
#pragma warning disable 162
            // Constructed and dropped; its constructor receives the client set in
            // InitLocalProjectClient.
            new DeploymentLayout(Singleton<StubProviderServerLayout>.Instance.Client);
#pragma warning restore 162
        }

        private static void InitAudioServer()
        {
            // ReSharper disable once RedundantNameQualifier
#pragma warning disable 162
            AudioServer.MemoryEditor.SortReference(initTimer);
#pragma warning restore 162
        }

        private static void InitSoloGpiLink()
        {
            // The current BoolValue seeds the link, and subscribing LoadPage to queryInstance
            // sends later notifications from the same connection to it.
            GenericFunction.ConnectionType gpiConnection =
#pragma warning disable 162
                AudioServer.PackageResolver.ProcessTextFile.RemoveResource;

            var soloGpiLink = new ResourceAttributeServerLayout(gpiConnection.ChangeIcon.BoolValue);
            AudioServer.PackageResolver.ProcessTextFile.RemoveResource.queryInstance += soloGpiLink.LoadPage;
#pragma warning restore 162
        }

        private static void InitTestControls()
        {
#pragma warning disable 162
            new ContextOptions();
#pragma warning restore 162
        }

        private static void InitAutomation()
        {
            // ReSharper disable once NotAccessedVariable
            // ReSharper disable RedundantNameQualifier
#pragma warning disable 168
            FormResolver tallyManager = Singleton<FormResolver>.Instance;
#pragma warning restore 168
            // ReSharper restore RedundantNameQualifier
        }

        private static void InitCopyManager()
        {
            // Constructed only for its constructor's effects; no reference is kept.
            // InitTestControls does the same with ContextOptions.
            new PageStack();
        }

        private static void InitBackupFunctions()
        {
            // ReSharper disable once NotAccessedVariable
            // ReSharper disable RedundantNameQualifier
#pragma warning disable 168
            ActionInfo actionManagerR = Singleton<ActionInfo>.Instance;
#pragma warning restore 168
            // ReSharper restore RedundantNameQualifier
        }

        private static void ProjectLateInit()
        {
            Singleton<StubProviderServerLayout>.Instance.AllocateTextFile();
        }

        private static void StartCueManagerChecking()
        {
#pragma warning disable 162
            Singleton<FormResolver>.Instance.EnableControl();
#pragma warning restore 162
        }

        static void StartThreadTest()
        {
            // The handler is attached after construction, so any nextPropStore message raised
            // inside the constructor is not reported.
            var threadTest = new DomainSite(80);
            threadTest.nextPropStore += ReportThreadTestMessage;
        }

        static void StartGarbageTest()
        {
            // Subscribed before construction so that messages raised by the constructor are
            // reported. The L suffix keeps the arithmetic in long: 6 GiB is 6,442,450,944 and 4
            // GiB is 4,294,967,296, both beyond int range.
            FunctionAttribute.nextLock += ReportGarbageTestMessage;
            new FunctionAttribute(Int64.MaxValue, 6L * 1024 * 1024 * 1024, 4L * 1024 * 1024 * 1024);
        }
    }
}
