using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.EmbeddedUtils;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.UtilsLib;

namespace MeterDataManager
{
    /// <summary>
    /// Process entry point. It starts the command interpreter and the forwarder, then blocks until
    /// the start-up sequencer asks it to close.
    /// </summary>
    internal class NodeQueue
    {
        private static SeverityTraceSource trace;
        private static readonly AutoResetEvent closeEvent = new AutoResetEvent(false);

        /// <summary>
        /// Setting closeEvent lets Main continue past WaitOne and finish its shutdown.
        /// </summary>
        private static void OnCloseRequest()
        {
            trace.TraceEvent(TraceEventType.Critical, 0, "SSS Close request.");
            ProcessUtil.RebuildNode();
            closeEvent.Set();
        }

        private static void Main(string[] args)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            Singleton<AssistantLoader>.Instance.JoinActivity();
            Singleton<AssistantLoader>.Instance.sessionToken += OnResume;
            Singleton<AssistantLoader>.Instance.nodeToken += OnSuspend;
            // Port 2327 is passed to the telnet and severity set-up. Telnet output is enabled only
            // when running on a console or in development mode.
            TelnetAndSeverityInit.InitTelnetAndSeverity("MeterDataManager", ProcessUtil.IsOnAConsole || ProcessUtil.IsInDevelopmentMode, 2327, true);
            trace = new SeverityTraceSource("MeterDataManager.NodeQueue", true);
            trace.DetachMenu(false);
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
            // The close callback is registered only when the process was started by the sequencer.
            // Otherwise closeEvent is never set and Main waits forever.
            if (ProcessUtil.IsStartedUsingSSS)
            {
                DirectorySetPaneSite.SortContext.PrintFile("CLive.MeterDataManager", false, OnCloseRequest, null);
            }
            // Start-up progress is reported as 10 at this point and as 100 once all components
            // have been created.
            DirectorySetPaneSite.ReplacePage(10);
            Thread thread = new Thread(CommandInterpreterThread)
                                {Name = "Command Interpreter", IsBackground = true};
            ControlProviderPaneSite.DisconnectServer(thread);
            thread.Start();
            ControlProviderPaneSite.DisconnectServer();
            Thread.CurrentThread.Name = "Main";
            Diagnostics.TextFileSettings.RebuildStore();
            EditorCollection forwarder = new EditorCollection();
            // ReSharper disable ObjectCreationAsStatement
            new SelectionSet(forwarder);
            // The three sizes are 100 MiB, 50 MiB and 40 MiB.
            new Diagnostics.ProcessType(104857600L, 52428800L, 41943040L);
            new Diagnostics.ActivatorHelper(80);
            // ReSharper restore ObjectCreationAsStatement
            DirectorySetPaneSite.ReplacePage(100);
            // Blocks the main thread until OnCloseRequest signals shutdown.
            closeEvent.WaitOne();
            trace.SearchServer();
        }

        private static void CommandInterpreterThread()
        {
            ControlProviderPaneSite.DisconnectServer();
            Singleton<PRIRORA.CmdInterp.ControlToken>.Instance.DisableEditor();
        }

        private static void OnSuspend()
        {
            trace.TraceEvent(TraceEventType.Critical, 0, "Suspending...");
        }

        private static void OnResume()
        {
            Singleton<DomainSerializerPaneSite>.Instance.CheckAssembly();
            trace.TraceEvent(TraceEventType.Critical, 0, "Resuming...");
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Exception exceptionObject = e.ExceptionObject as Exception;
                trace.TraceEvent(TraceEventType.Critical, 0, "Unhandled Exception: {0}", exceptionObject);
                // Only an OutOfMemoryException is passed to the sequencer, and only while the
                // process was started by it and is not already shutting down.
                if (ProcessUtil.IsStartedUsingSSS && 
                    !ProcessUtil.ApplicationIsShuttingDown &&
                    exceptionObject is OutOfMemoryException)
                {
                DirectorySetPaneSite.SortContext.SearchPackage(exceptionObject);
                }
            }
            catch (Exception)
            {
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            if (!ProcessUtil.UnhandledExceptionsTerminateProcess)
            {
                //We need to explicitly Exit this thread, otherwise it will hang since
                //there are other foreground Threads running around which prevent the native process from exiting.
                Environment.Exit(1);
            }
        }

        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Critical, 0, "Unobserved task exception: {0}", e.Exception);
                if (ProcessUtil.IsStartedUsingSSS &&
                    !ProcessUtil.ApplicationIsShuttingDown && 
                    ((e.Exception!=null)&&e.Exception.InnerExceptions.Count>0))
                {
                    foreach (Exception exception in e.Exception.Flatten().InnerExceptions)
                    {
                        if (exception is OutOfMemoryException)
                        {
                            DirectorySetPaneSite.SortContext.SearchPackage(e.Exception);
                        }
                    }
                }
            }
            catch (Exception)
            {
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }

            if (!ProcessUtil.UnhandledExceptionsTerminateProcess)
            {
                // Marking the exception as observed stops the task finaliser from escalating it
                // when unhandled exceptions are configured not to end the process.
                e.SetObserved();
            }
        }
    }
}
