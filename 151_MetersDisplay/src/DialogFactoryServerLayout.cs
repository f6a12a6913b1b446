/*
 * Starts the meters display application. AppStartup, which takes WPF startup arguments, brings up
 * tracing, network discovery and connections, a background command interpreter thread, the meter
 * group designer and then the main window, in a fixed order. The static trace source and main
 * window fields are set during startup and are later read by the suspend, resume, close and render
 * handlers. When the main window first finishes rendering, MakeInitialAssignments fires the static
 * OnMakeInitialAssignments delegate once; the window subscribes to that delegate in its own
 * constructor. A close request, when registered, is marshalled to the dispatcher and shuts the
 * application down.
 */
#region using

using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.EmbeddedUtils;
using GraphicsAssigner;
using MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.RalneRen;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.UtilsLib;
using PRIRORA.SystemStartSequencerClientLib;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
#endregion

namespace MetersDisplay
{
    public partial class DialogFactoryServerLayout : Application
    {
        #region integer, array, double, etc.

        /// <summary>
        /// Null until AppStartup constructs it after InitTelnetAndSeverity. The suspend, resume and
        /// close handlers all write through it.
        /// </summary>
        private static SeverityTraceSource s_trace;

        /// <summary>
        /// Kept so MakeInitialAssignments can unhook itself from ContentRendered on the same
        /// instance it was attached to.
        /// </summary>
        private static RegistryStreamServerLayout s_mainWindow;
        /// <summary>
        /// Captured at the very start of AppStartup and handed to PrintStub at the end, so the span
        /// covers the whole startup.
        /// </summary>
        private static DateTime s_startTime;

        public delegate void TeltanexStreamServerLayout();
        /// <summary>
        /// This class invokes it once, from MakeInitialAssignments after the main window's first
        /// ContentRendered. Handlers added after that point are not called by this class.
        /// </summary>
        public static TeltanexStreamServerLayout OnMakeInitialAssignments;

        #endregion

        #region public constructors

        #region method DialogFactoryServerLayout

        public DialogFactoryServerLayout()
        {
        }

        #endregion

        #endregion

        #region protected and internal methods

        #region method OnCloseRequest

        /// <summary>
        /// Registered with DisconnectEditor only when CloseWindow is true. BeginInvoke queues
        /// Shutdown on the dispatcher thread at Send priority instead of calling it here, so the
        /// caller returns without waiting for shutdown.
        /// </summary>
        private void OnCloseRequest()
        {
            s_trace.TraceEvent(TraceEventType.Critical, 0, "SSS Close request.");
            ProcessUtil.SearchPartition();
            Dispatcher.BeginInvoke(new Action(this.Shutdown), System.Windows.Threading.DispatcherPriority.Send, null);
        }

        #endregion

        #region method AppStartup

        /// <summary>
        /// Runs each startup stage in a fixed order. The command interpreter thread is started and
        /// waited for before the network manager and layout code run. The main window is created
        /// only after the designer has run.
        /// </summary>
        private void AppStartup(object sender, StartupEventArgs e)
        {
            s_startTime = DateTime.Now;

            // Sets the culture of this thread before the rest of startup runs on it.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");

            // Stays true for the whole startup sequence and is cleared only after the main window
            // has been shown.
            MenuProviderServerLayout.SearchPartition = true;

            // FormatProcess runs on SelectionContext before the suspend and resume handlers are
            // attached to its events.
            Singleton<SelectionContext>.Instance.FormatProcess();
            Singleton<SelectionContext>.Instance.firstSyncObject += this.OnSuspending;
            Singleton<SelectionContext>.Instance.generatorMap += new System.Action(this.OnResuming);

            // When CloseWindow is false, the ServerTable toolbox is hidden here. When it is true,
            // OnCloseRequest is registered further down instead.
            if (!TreeNodeEventArgsServerLayout.CloseWindow)
            {
                Singleton<ServerTableServerLayout>.Instance.HideToolbox();
            }

            EmulatorContextServerLayout.firstLockAndsyncObjectCache = 10.0;

            TelnetAndSeverityInit.InitTelnetAndSeverity("MetersDisplay", ProcessUtil.IsOnAConsole || ProcessUtil.IsInDevelopmentMode, 2326, false);
                                                
            s_trace = new SeverityTraceSource("MetersDisplay.App", true);
            s_trace.DeployIcon();

            s_trace.TraceEvent(TraceEventType.Information, 0, "AppStartup called.");

            TreeNodeEventArgsServerLayout.InsertEditor(true);

            Singleton<NetworkAdapters>.Instance.DetectAdapters(DetectionScope.UserRegisterdAdaptersOnly,
                                                  Singleton<ApplicationRuntimeConfig>.Instance.InstalledProductPlatform);

            // Discover any network hardware that we should have
            NetworkDatabase.Instance.StartDiscovering(NetworkComponentType.SignalServer
                | NetworkComponentType.StreamEngine);

            // Initialise the command interpreter command queue.
            Thread commandInterpreterThread = new Thread(this.RunCommandInterpreter)
            {
                Name = "Command Interpreter",
                IsBackground = true
            };
            // The thread is a background thread, so it does not keep the process alive once
            // Shutdown has run.
            commandInterpreterThread.Start();


            // UncheckMethod is first handed the new thread. The parameterless overload called next
            // is also the first call RunCommandInterpreter makes on that thread, so both threads
            // pass through it.
            ToolbarEventArgsServerLayout.UncheckMethod(commandInterpreterThread);

            // Wait for the command interpreter thread to be alive as some functions
            // below will post commands to it and we need them to be dropped in the
            // right order.
            ToolbarEventArgsServerLayout.UncheckMethod();

            Thread.CurrentThread.Name = "Main";

            TeltanexList.DisconnectAspect();

            // Configure the network connections
            NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.SignalServerControlMp
                , NetworkComponentType.MeterDataReceiver);

            new NetworkManagerServerLayout();

            Singleton<MultiTouchHandler>.Instance.Init();

            RalneRenInit.Init(RalneRenInitFlags.CommonData
                               | RalneRenInitFlags.Layouts | RalneRenInitFlags.GraphxDevices);

            Singleton<ResourceHelperServerLayout>.Instance.FormatProcess(MeterDataChannel.MetersDisplay);

            DeviceServerLayout.Flags = ResourceInfoServerLayout.DisableModalDialogs | ResourceInfoServerLayout.RequireNormalLogin;

            Singleton<DeviceServerLayout>.Instance.DisposeToolbox();

            if (TreeNodeEventArgsServerLayout.CloseWindow)
            {
                TreeNodeEventArgsServerLayout.DisconnectEditor.RegisterQueue("CLive.MetersDisplay"
                                                                               , true
                                                                               , OnCloseRequest
                                                                               , null);
            }

            // RebuildCondition is called with 20, 80 and 100 as startup advances: before the
            // designer and window, after the window is shown, and as the last step.
            TreeNodeEventArgsServerLayout.RebuildCondition(20);

            Singleton<EmulatorContextServerLayout>.Instance.DisconnectLine();

            // Runs MeterGroupDesigner.TestEmulator before the main window is created.
            ViewHelperServerLayout.EnablePane();

            long nTimeStart = Stopwatch.GetTimestamp();

            s_trace.TraceEvent(TraceEventType.Information, 0, "Begin meters display loading.");

            s_mainWindow = new RegistryStreamServerLayout();

            // Hooked before Show so that the first ContentRendered after showing reaches
            // MakeInitialAssignments. The window constructor has already subscribed its handler to
            // OnMakeInitialAssignments by this point.
            s_mainWindow.ContentRendered += this.MakeInitialAssignments;

            Current.MainWindow = s_mainWindow;
            s_mainWindow.Show();

            // Both values are long, so the division truncates to whole seconds. For example, with
            // a frequency of 10,000,000 and a difference of 25,000,000 ticks, the trace reports 2.
            s_trace.TraceEvent(TraceEventType.Information, 0, "Meters display loading took {0} seconds."
                , (Stopwatch.GetTimestamp() - nTimeStart) / Stopwatch.Frequency);

            TreeNodeEventArgsServerLayout.RebuildCondition(80);

            MenuProviderServerLayout.SearchPartition = false;
            ConnectionLoaderServerLayout.DeployIcon();

            // The second collection reclaims objects that were released by the finalizers the wait
            // lets run.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            new FunctionAttribute(209715200L, 157286400L, 104857600L);

            new DomainSite(80);

            // Called only after the window, the interpreter thread and the network connections are
            // up.
            NetworkDatabase.Instance.MakeDiscoverable();

            s_trace.PrintStub(s_startTime);

            TreeNodeEventArgsServerLayout.RebuildCondition(100);
        }

        #endregion

        #region method OnSuspending

        private void OnSuspending()
        {
            s_trace.TraceEvent(TraceEventType.Critical, 0, "Suspending...");
        }

        #endregion

        #region method OnResuming

        /// <summary>
        /// The ServerTable activity is deleted only when running on a console; the resume is logged
        /// in every case.
        /// </summary>
        private void OnResuming()
        {
            if (ProcessUtil.IsOnAConsole)
            {
                Singleton<ServerTableServerLayout>.Instance.DeleteActivity();
            }

            s_trace.TraceEvent(TraceEventType.Critical, 0, "Resuming...");
        }

        #endregion

        #region method MakeInitialAssignments

        private void MakeInitialAssignments(object sender, EventArgs e)
        {
            // Copying the delegate first means a handler removed between the check and the call
            // cannot leave a null to invoke. Delegates are immutable, so the window's self-removal
            // during the call does not alter this copy.
            TeltanexStreamServerLayout onMakeInitialAssignmentsDelegate = OnMakeInitialAssignments;

            if (onMakeInitialAssignmentsDelegate != null)
            {
                onMakeInitialAssignmentsDelegate();
            }

            // Unhooked after the call so that later renders do not repeat the assignments.
            s_mainWindow.ContentRendered -= this.MakeInitialAssignments;
        }

        #endregion

        #region method RunCommandInterpreter

        /// <summary>
        /// Thread body for the command interpreter. It passes through the same UncheckMethod call
        /// as the main thread, then hands control to PathConverter.DeleteCondition with null
        /// arguments.
        /// </summary>
        private void RunCommandInterpreter()
        {
            ToolbarEventArgsServerLayout.UncheckMethod();
            Singleton<PathConverter>.Instance.DeleteCondition(null, null);
        }

        #endregion

        #endregion

    }
}
