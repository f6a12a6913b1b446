/*
 * Wraps a delegate so that, when it runs, it gets an optional thread debug name and any exception
 * it throws is logged to the trace source. Each LoadCommand returns a delegate that defers to the
 * matching CleanEditor, and CleanEditor runs the wrapped code at once.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    public static class XmlFileSet
    {
        /// <summary>
        /// Wraps the action so its failures are logged and swallowed unless ProcessUtil.UnhandledExceptionsTerminateProcess
        /// is set.
        /// </summary>
        public static Action LoadCommand(Action action, System.Diagnostics.TraceSource traceSource, string name = null)
        {
            return new Action(() => CleanEditor(action, traceSource, name));
        }

        public static void CleanEditor(Action action, System.Diagnostics.TraceSource traceSource, string name = null)
        {
            try
            {
                // ThreadManager is called only when a name is given, both here and in the finally
                // block.
                if (name != null)
                {
                    ThreadManager.AddAndSetDebugName(name);
                }
                action();
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "{0} failed with {1}", name ?? "Action", e);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                if (name != null)
                {
                    ThreadManager.ClearDebugName();
                }
            }
        }

        /// <summary>
        /// The func runs only when the returned delegate is invoked, and it runs again on each
        /// invocation.
        /// </summary>
        public static Func<T> LoadCommand<T>(Func<T> func, System.Diagnostics.TraceSource traceSource, string name = null)
        {
            return new Func<T>(() => CleanEditor(func, traceSource, name));
        }

        public static T CleanEditor<T>(Func<T> func, System.Diagnostics.TraceSource traceSource, string name = null)
        {
            // Stays default(T) when func throws and the exception is swallowed, so the caller gets
            // the same value as from a func that returned default.
            T result = default(T);

            try
            {
                if (name != null)
                {
                    ThreadManager.AddAndSetDebugName(name);
                }
                result = func();
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "{0} failed with {1}", name ?? "Func<T>", ex);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                if (name != null)
                {
                    ThreadManager.ClearDebugName();
                }
            }

            return result;
        }
    }
}
