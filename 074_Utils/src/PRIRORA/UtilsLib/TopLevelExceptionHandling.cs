using System;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// This class provides methods that catch any unhandled exceptions which are not caught further down the call stack,
    /// and either crash the process, or just write to the log, based on the ProcessUtil.UnhandledExceptionsTerminateProcess property.
    /// It is intended for use at the root level (such as the entry point method for a thread) to prevent any risk of exceptions
    /// getting swallowed in release builds (see http://msdn.microsoft.com/en-us/library/ms228965.aspx for details.)
    /// </summary>
    public static class TopLevelExceptionHandling
    {
        /// <summary>
        /// Wraps the supplied action with a top-level which catches unhandled exceptions.
        /// </summary>
        /// <param name="action">Action to wrap.</param>
        /// <param name="trace">TraceSource to use for unhandled exceptions.</param>
        /// <param name="threadName">Name for the thread. May be null.</param>
        public static Action Wrap(Action action, TraceSource trace, string threadName = null)
        {
            // Defers the call, so the thread name and exception handling apply on whichever thread
            // runs the returned delegate.
            return () =>
            {
                Invoke(action, trace, threadName);
            };
        }

        /// <summary>
        /// Invokes the supplied action with a top-level which catches unhandled exceptions.
        /// </summary>
        /// <param name="action">Action to wrap.</param>
        /// <param name="trace">TraceSource to use for unhandled exceptions.</param>
        /// <param name="threadName">Name for the thread. May be null.</param>
        public static void Invoke(Action action, TraceSource trace, string threadName = null)
        {
            try
            {
                // The debug name is only set, and later cleared, when a name is given, so a null
                // name leaves the thread's existing name alone.
                if (threadName != null)
                {
                    ThreadManager.AddAndSetDebugName(threadName);
                }

                action();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "{0} failed with {1}",
                    threadName ?? "Action", ex);

                // Rethrowing keeps the original stack trace; otherwise the exception is logged and
                // swallowed and the action just ends.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                // Runs after a rethrow too, so the debug name is cleared even when the process is
                // about to terminate.
                if (threadName != null)
                {
                    ThreadManager.ClearDebugName();
                }
            }
        }

        /// <summary>
        /// Wraps the supplied function with a top-level event handler which catches unhandled exceptions.
        /// </summary>
        /// <param name="func">Function to wrap.</param>
        /// <param name="trace">TraceSource to use for unhandled exceptions.</param>
        /// <param name="threadName">Name for the thread. May be null.</param>
        /// <returns>The return val from 'func', or default(T) if an exception was thrown.</returns>
        public static Func<T> Wrap<T>(Func<T> func, TraceSource trace, string threadName = null)
        {
            return () => Invoke(func, trace, threadName);
        }

        /// <summary>
        /// Invokes the supplied function with a top-level event handler which catches unhandled exceptions.
        /// </summary>
        /// <param name="func">Function to wrap.</param>
        /// <param name="trace">TraceSource to use for unhandled exceptions.</param>
        /// <param name="threadName">Name for the thread. May be null.</param>
        /// <returns>The return val from 'func', or default(T) if an exception was thrown.</returns>
        public static T Invoke<T>(Func<T> func, TraceSource trace, string threadName = null)
        {
            // Stays default(T) when func throws and the exception is swallowed, so callers cannot
            // tell a failure from a genuine default result.
            T retVal = default(T);
            try
            {
                if (threadName != null)
                {
                    ThreadManager.AddAndSetDebugName(threadName);
                }

                retVal = func();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "{0} failed with {1}",
                    threadName ?? "Func<T>", ex);

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                if (threadName != null)
                {
                    ThreadManager.ClearDebugName();
                }
            }

            return retVal;
        }
    }
}
