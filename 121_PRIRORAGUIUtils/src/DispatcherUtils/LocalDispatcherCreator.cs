/*
 * Runs a WPF dispatcher on its own background STA thread and blocks the constructor until it
 * exists. Initialize starts the thread and waits on an auto-reset event; CreateDispatcher, on the
 * new thread, stores Dispatcher.CurrentDispatcher, hooks the exception handler, sets the event and
 * then enters Dispatcher.Run. The handler logs each unhandled exception under the dispatcher's
 * name.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.GUIUtils.DispatcherUtils
{
    /// <summary>
    /// Creates a WPF dispatcher. See also LocalDispatchers class.
    /// </summary>
    public class LocalDispatcherCreator
    {
        private Dispatcher _dispatcher;
        private string _name = "";
        private readonly AutoResetEvent _accessDispatcher = new AutoResetEvent(false);

        public LocalDispatcherCreator(string name)
        {
            Initialize(name);
            PriroraAssert.Assert(TheDispatcher != null, "LocalDispatcherCreator() failed to create dispatcher for "+name);
        }

        private static SeverityTraceSource _traceLog = new SeverityTraceSource(nameof(LocalDispatcherCreator));

        public Dispatcher TheDispatcher => _dispatcher;

        private void Initialize(string name)
        {
            _name = name;
            Thread thread = new System.Threading.Thread(CreateDispatcher) {Name = name, IsBackground = true};
            PRIRORA.UtilsLib.ThreadManager.Add(thread);

            // Must come before Start, because WPF dispatcher threads need a single-threaded
            // apartment.
            thread.SetApartmentState(ApartmentState.STA);

            thread.Start();
            // Without this wait, TheDispatcher could still be null when the constructor checks it.
            _accessDispatcher.WaitOne();
        }

        private void CreateDispatcher(object name)
        {
            ThreadManager.Add((string)null);
            // Makes await continuations begun on this thread resume through its dispatcher.
            System.Threading.SynchronizationContext.SetSynchronizationContext( new DispatcherSynchronizationContext( Dispatcher.CurrentDispatcher));
            _dispatcher = Dispatcher.CurrentDispatcher;
            _dispatcher.UnhandledException += LocalDispatcher_OnUnhandledException;
            _accessDispatcher.Set();
            Dispatcher.Run();
        }

        private void LocalDispatcher_OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                _traceLog.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "Unhandled \"{0}\" exception: {1}", _name, e.Exception);
            }
            catch(Exception ex)
            {
                _traceLog.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "LocalDispatcher_OnUnhandledException failed with: {0}", ex);

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    // Rethrows the logging failure only when unhandled exceptions are set to end
                    // the process.
                    throw;
                }
            }

            // Setting Handled keeps the dispatcher loop running; when the flag is set, the
            // exception propagates and ends the loop.
            e.Handled = ! ProcessUtil.UnhandledExceptionsTerminateProcess;
        }
    }
}
