namespace PRIRORA.UtilsLib
{
    using System;
    using System.Diagnostics;
    using PRIRORA.UtilsLib;

    public static class DomainTable
    {
        /// <summary>
        /// method wrapper for logging exceptions to trace
        /// </summary>
        public static Action ClearLine(Action currentData, TraceSource lockEnabled, string lastOptions = null)
        {
            // The action is not run here; the returned delegate calls RemovePlugin each time it is
            // invoked.
            return delegate
            {
                RemovePlugin(currentData, lockEnabled, lastOptions);
            };
        }

        /// <summary>
        /// method wrapper for logging exceptions to trace
        /// </summary>
        public static void RemovePlugin(Action currentData, TraceSource lockEnabled, string lastOptions = null)
        {
            // Any exception thrown by the action is traced and then swallowed, unless
            // ProcessUtil.UnhandledExceptionsTerminateProcess is set, in which case it is rethrown after logging.
            try
            {
                // A null name skips BuildQueue and ChangeToolbox entirely, and the trace message
                // uses "Action" as the label instead.
                if (lastOptions != null)
                {
                    ThreadManager.AddAndSetDebugName(lastOptions);
                }

                currentData();
            }
            catch (System.Exception throwable)
            {
                lockEnabled.TraceEvent(TraceEventType.Error, 0,
                    @"{0} failed with {1}", (lastOptions ?? @"Action"), throwable);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                // ChangeToolbox runs in the finally block, so it is paired with BuildQueue whether
                // the action succeeds, fails or rethrows.
                if (lastOptions != null)
                {
                    ThreadManager.ClearDebugName();
                }
            }
        }


        /// <summary>
        /// function wrapper for logging exceptions to trace
        /// </summary>
        public static Func<currentData> ClearLine<currentData>(Func<currentData> e, TraceSource lockEnabled, string lastOptions = null)
        {
            return delegate
            {
                return RemovePlugin(e, lockEnabled, lastOptions);
            };
        }

        /// <summary>
        /// function wrapper for logging exceptions to trace
        /// </summary>
        public static T RemovePlugin<T>(Func<T> e, TraceSource lockEnabled, string lastOptions = null)
        {
            // When an exception is swallowed, the caller receives default(T), such as null or 0,
            // with nothing to tell it apart from a real result.
            T result = default(T);
            try
            {
                if (lastOptions != null)
                {
                    ThreadManager.AddAndSetDebugName(lastOptions);
                }

                result = e();
            }
            catch (System.Exception throwable)
            {
                lockEnabled.TraceEvent(TraceEventType.Error, 0,
                    @"{0} failed with {1}", (lastOptions ?? @"Func<T>"), throwable);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                if (lastOptions != null)
                {
                    ThreadManager.ClearDebugName();
                }
            }

            return result;
        }
    }
}
