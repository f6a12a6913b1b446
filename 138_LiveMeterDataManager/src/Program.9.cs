/*
 * Starts the meter data service and then keeps it alive until shutdown. Main sets up culture,
 * lifetime events, configuration, tracing, network adapter detection and discovery, and
 * start-sequencer registration. It then starts a background command interpreter thread and builds
 * the forwarder and its assigner. After that it blocks on an event that only the OnShutDown
 * handler sets. When started by the sequencer, a close request goes through CheckAction first
 * (begin shutting down, reporting close progress) and then DetachMethod (final shutdown).
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.EmbeddedUtils;
using PRIRORA.MeterDataManager;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.UtilsLib;

namespace LiveMeterDataManager
{
    /// <summary>
    /// Initial class of application
    /// </summary>
    class Program
    {
        /// <summary>
        /// Created unsignalled; Main waits on it as its last step and program_OnShutDown sets it,
        /// so Main does not return before shutdown.
        /// </summary>
        private static readonly AutoResetEvent _lastSyncObject = new AutoResetEvent(false);
        private static SeverityTraceSource _programTrace;

        /// <summary>
        /// Main method
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {
            DateTime sequenceStart = DateTime.Now;
            // Only the main thread's culture is set here.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

            LifetimeManagement.InformBeginInit();
            // Handlers are attached before initialisation continues, so a shutdown raised during
            // any later step still releases Main.
            LifetimeManagement.OnResume += program_OnResume;
            LifetimeManagement.OnShutDown += program_OnShutDown;

            Singleton<EmbeddedConfig>.Instance.Init();

            // Start trace source
            TelnetAndSeverityInit.InitTelnetAndSeverity("LiveMeterDataManager", ProcessUtil.IsOnAConsole || ProcessUtil.IsInDevelopmentMode, 2327, true);

            _programTrace = new SeverityTraceSource(typeof(Program).FullName);
            _programTrace.Begin();

            SystemStartSequencerClient.RegisterForUnhandledExceptions();

            Singleton<NetworkAdapters>.Instance.DetectAdapters(default(DetectionScope), Singleton<ApplicationRuntimeConfig>.Instance.ProductHardwarePlatform, null);

            NetworkDatabase.Instance.StartDiscovering(NetworkComponentType.Computer);

            if (SystemStartSequencerClient.IsStartedUsingSss)
            {
                // CheckAction begins shutting down and DetachMethod completes it; the two are
                // passed in that order to Load.
                SystemStartSequencerClient.Instance.Load("CLive.LiveMeterDataManager", false, DetachMethod, CheckAction);
            }

            SystemStartSequencerClient.SendStartProgressIfStartedBySss(10);

            // Start interp loop thread
            Thread interpThread = new Thread(RunCommandInterpreter);
            interpThread.Name = "Command Interpreter";
            // A background thread does not keep the process running, so returning from Main is
            // enough to end the interpreter loop.
            interpThread.IsBackground = true;
            ThreadManager.Add(interpThread);
            interpThread.Start();

            ThreadManager.Add();

            Thread.CurrentThread.Name = "Main";

            ListThreads.AddCommands();

            MeterDataForwarder meterDataForwarder = new MeterDataForwarder();
            new MeterDataManagerAssigner(meterDataForwarder);

            LifetimeManagement.InformEndInit();

            IniFileManager.SaveIniFiles();

            new ThreadTest(80);

            // Collecting, then waiting for finalizers, then collecting again also reclaims objects
            // that were only released by running finalizers, before GarbageTest starts.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            // Arguments are byte counts, for example 300 * 1024 * 1024 = 314,572,800.
            new GarbageTest(300 * 1024 * 1024, 250 * 1024 * 1024, 200 * 1024 * 1024);

            // Called only after the remaining start-up steps have run.
            NetworkDatabase.Instance.MakeDiscoverable();

            _programTrace.StatupComplete(sequenceStart);
            // Start progress goes 10 after registration and 100 once start-up is complete.
            SystemStartSequencerClient.SendStartProgressIfStartedBySss(100);

            // Blocks until program_OnShutDown calls Set.
            _lastSyncObject.WaitOne();

            _programTrace.End();
        }

        private static void RunCommandInterpreter()
        {
            ThreadManager.Add();
            Singleton<Interp>.Instance.CmdInterpLoop();
        }

        private static void CheckAction()
        {
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "SSS BeginClose request.");

            // While the begin-shutdown phase runs, each progress change is forwarded to the
            // sequencer as close progress.
            LifetimeManagement.OnBeginShutDownProgressCombiner.ProgressChanged += BeginShutDownProgressCombiner_ProgressChanged;
            LifetimeManagement.InformBeginShuttingDown();
        }

        private static void DetachMethod()
        {
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "SSS Close request.");

            // Detaches the progress forwarding so no further close progress is reported once final
            // shutdown starts.
            LifetimeManagement.OnBeginShutDownProgressCombiner.ProgressChanged -= BeginShutDownProgressCombiner_ProgressChanged;
            LifetimeManagement.InformShuttingDown();
        }

        private static void BeginShutDownProgressCombiner_ProgressChanged(object sender, ProgressEventArgs e)
        {
            SystemStartSequencerClient.SendCloseProgressIfStartedBySss(e.PercentProgress);
        }

        private static void program_OnResume(object sender, EventArgs e)
        {
            // Reset log file in case we're on a drive that's just been reformatted.
            if (ProcessUtil.IsOnAConsole)
            {
                Singleton<SeveritySetter>.Instance.ResetLog();
            }

            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "Resuming.");
        }

        private static void program_OnShutDown(object sender, EventArgs e)
        {
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "Shutting down.");
            // Releases Main's wait so it can end the trace and return.
            _lastSyncObject.Set();
        }
    }
}
