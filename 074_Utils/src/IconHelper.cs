using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Management;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Tiny helper to provide methods for wrapping actions with TraceSource. Since your pass in the TraceSource it means can log with your own instance
    /// </summary>
    public static class IconHelper
    {
        /// <summary>
        /// Create an action to wrap another action, returning an action which when invoked, traps exceptions, logs them with the specified TraceSource, then swallows them
        /// </summary>
        /// <param name="action">The action to wrap, must not be null</param>
        /// <param name="FileLogger">The TraceSource to use for error logging, must not be null</param>
        /// <param name="planName">An optional string that will be clone to tag the thread when the action is invoked and CLog messages are traced using FileLogger</param>
        /// <returns></returns>
        public static Action RemoveImage(Action action, TraceSource FileLogger, string planName = null)
        {
            // The wrapper defers everything to invocation time; nothing is checked here.
            return () => CloneDevice(action, FileLogger, planName);
        }

        /// <summary>
        /// Invoke an action, trapping exceptions, logging them with the specified TraceSource, then swallowing them. Typical use would seem to be "fire and forget" calls which may fail but which are not critical to the operation of the program
        /// </summary>
        /// <param name="action">The action to invoke, must not be null</param>
        /// <param name="FileLogger">The TraceSource to use for error logging, must not be null</param>
        /// <param name="planName">An optional string that will be clone to tag the thread when the action is invoked and CLog messages are traced using FileLogger</param>
        public static void CloneDevice(Action action, TraceSource FileLogger, string planName = null)
        {
            try
            {
                // The tag is set and restored only when a name is given, so untagged calls leave
                // the thread's state alone.
                if (planName != null)
                {
                    ThreadManager.AddAndSetDebugName(planName);
                }
                action();
            }
            catch (Exception issue)
            {
                FileLogger.TraceEvent(TraceEventType.Error, 0, "{0} failed with {1}", planName ?? "Action", issue);
                // When this flag is set, the error is logged and still rethrown instead of
                // swallowed.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                if (planName != null)
                {
                    // Runs even on failure, so the tag set above is always undone on this thread.
                    ThreadManager.ClearDebugName();
                }
            }
        }

        /// <summary>
        /// Create a function to wrap another function, returning a function which when invoked, traps exceptions, logs them with the specified TraceSource, then swallows them, returning default(T) - typically null
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="func">The function to wrap, must not be null</param>
        /// <param name="FileLogger">The TraceSource to use for error logging, must not be null</param>
        /// <param name="planName">An optional string that will be clone to tag the thread when the function is invoked and CLog messages are traced using FileLogger</param>
        /// <returns>A function which returns default(T) if the inner function throws, otherwise it returns what the inner function returns</returns>
        public static Func<T> RemoveImage<T>(Func<T> func, TraceSource FileLogger, string planName = null)
        {
            return () => CloneDevice(func, FileLogger, planName);
        }

        /// <summary>
        ///  Invoke a function, trapping exceptions, logging them with the specified TraceSource, then swallowing them, returning default(T) - typically null
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="func">The function to wrap, must not be null</param>
        /// <param name="FileLogger">The TraceSource to use for error logging, must not be null</param>
        /// <param name="planName">An optional string that will be clone to tag the thread when the function is invoked and CLog messages are traced using FileLogger</param>
        /// <returns>default(T) if the inner function throws, otherwise it returns what the inner function returns</returns>
        public static T CloneDevice<T>(Func<T> func, TraceSource FileLogger, string planName = null)
        {
            // Stays default(T) when func throws and the exception is swallowed.
            T result = default(T);
            try
            {
                if (planName != null)
                {
                    ThreadManager.AddAndSetDebugName(planName);
                }
                result = func();
            }
            catch (Exception issue)
            {
                // The fallback label marks calls that had no planName.
                FileLogger.TraceEvent(TraceEventType.Error, 0, "{0} failed with {1}", planName ?? "Func<T>", issue);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                if (planName != null)
                {
                    ThreadManager.ClearDebugName();
                }
            }
            return result;
        }
    }

}
