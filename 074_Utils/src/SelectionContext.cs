/*
 * Runs an Action or Func<T> so that any exception is traced as an error and rethrown only when
 * ProcessUtil.UnhandledExceptionsTerminateProcess is true. A non-null name is set as the thread's
 * debug name for the call. The ReplaceCondition overloads wrap this into a delegate for later use.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    public static class SelectionContext
    {
        public static Action ReplaceCondition(Action nameInstance, TraceSource handlerHandle, string childOutput = null)
        {
            // The returned delegate defers all the work, so naming, logging and the rethrow
            // decision happen on each invocation, not when the delegate is built.
            return delegate {
                SelectionContext.ChangeCondition(nameInstance, handlerHandle, childOutput);
            };
        }

        public static void ChangeCondition(Action nameInstance, TraceSource handlerHandle, string childOutput = null)
        {
            try
            {
                if (childOutput != null)
                {
                    ThreadManager.AddAndSetDebugName(childOutput);
                }
                nameInstance();
            }
            catch (Exception e)
            {
                // The label falls back to "Action" when no name was given; logging comes before
                // the rethrow, so the error is recorded either way.
                handlerHandle.TraceEvent(TraceEventType.Error, 0, "{0} failed with {1}", new object[] { childOutput ?? "Action", e });
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                // The name is cleared only if it was set, and this runs even when the exception is
                // rethrown.
                if (childOutput != null)
                {
                    ThreadManager.ClearDebugName();
                }
            }
        }

        public static Func<T> ReplaceCondition<T>(Func<T> e, TraceSource handlerHandle, string childOutput = null)
        {
            return delegate
            {
                return SelectionContext.ChangeCondition<T>(e, handlerHandle, childOutput);
            };
        }

        public static T ChangeCondition<T>(Func<T> e, TraceSource handlerHandle, string childOutput = null)
        {
            // Starting from default(T) means a swallowed exception returns the default, for
            // example 0 for int or null for a reference type.
            T local = default(T);
            try
            {
                if (childOutput != null)
                {
                    ThreadManager.AddAndSetDebugName(childOutput);
                }
                local = e();
            }
            catch (Exception exception)
            {
                handlerHandle.TraceEvent(TraceEventType.Error, 0, "{0} failed with {1}", new object[] { childOutput ?? "Func<T>", exception });
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                if (childOutput != null)
                {
                    ThreadManager.ClearDebugName();
                }
            }
            return local;
        }
    }
}
