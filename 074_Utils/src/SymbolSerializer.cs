using System;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    /// <summary>
/// These helper methods can be used to consolidate basic exception handling.
/// </summary>
public static class SymbolSerializer {
    /// <summary>
    /// Basic decorator pattern that wraps an <c>Action</c> in basic exception handling logic.
    /// </summary>
    /// <param name="action"></param> The <c>Action</c> to handle.
    /// <param name="traceSource"></param> The TraceSource for tracing the exception.
    /// <param name="name"></param> An identifier for this <c>Action</c>; defaults to <c>Action</c>.
    /// <returns>The enriched <c>Action</c>.</returns>
    public static Action ProcessVector(Action action, TraceSource traceSource, string name = null) {
        // Nothing runs until the returned delegate is invoked.
        return () => ConnectStream(action, traceSource, name);
    }

    /// <summary>
    /// Basic exception handling logic.
    /// </summary>
    /// <param name="action"></param> The <c>Action</c> to handle.
    /// <param name="traceSource"></param> The TraceSource for tracing the exception.
    /// <param name="name"></param> An identifier for this <c>Action</c>; defaults to <c>Action</c>.
    public static void ConnectStream(Action action, TraceSource traceSource, string name = null) {
        try {
            if (name != null) {
                // When a name is given, each call opens a StoreCollection scope that is closed in
                // the finally block, so the two calls stay paired even on failure.
                ThreadManager.AddAndSetDebugName(name);
            }
            action();
        }
        catch (Exception ex) {
            traceSource.TraceEvent(TraceEventType.Error,0,@"{0} failed with {1}", name ?? "Action", ex);
            // Exceptions are rethrown only when this flag is set; otherwise they are logged and
            // swallowed. A null traceSource makes the logging itself throw.
            if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess) {
                throw;
            }
        } finally {
            if (name != null) {
                ThreadManager.ClearDebugName();
            }
        }
    }

    /// <summary>
    /// Basic decorator pattern that wraps a <c>Func</c> in basic exception handling logic.
    /// </summary>
    /// <typeparam name="T"></typeparam> The result type of the <c>Func</c>.
    /// <param name="func"></param> The <c>Func</c> to handle.
    /// <param name="traceSource"></param> The TraceSource for tracing the exception.
    /// <param name="name"></param> An identifier for this <c>Func</c>; defaults to <c>Func</c>.
    /// <returns>The enriched <c>Func</c>.</returns>
    public static Func<T> ProcessVector<T>(Func<T> func, TraceSource traceSource, string name = null) {
        return () => ConnectStream(func,traceSource,name);
    }

    /// <summary>
    /// Basic exception handling logic.
    /// </summary>
    /// <typeparam name="T"></typeparam> The result type of the <c>Func</c>.
    /// <param name="func"></param> The <c>Func</c> to handle.
    /// <param name="traceSource"></param> The TraceSource for tracing the exception.
    /// <param name="name"></param> An identifier for this <c>Func</c>; defaults to <c>Func</c>.
    public static T ConnectStream<T>(Func<T> func, TraceSource traceSource, string name = null) {
        T result;
        result = default(T);
        try {
            if (name != null) {
                ThreadManager.AddAndSetDebugName(name);
            }
            result = func();
        }
        catch (Exception ex) {
            traceSource.TraceEvent(TraceEventType.Error,0,@"{0} failed with {1}", name ?? "Func<T>", ex);
            if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess) {
                throw;
            }
        } finally {
            if (name != null) {
                ThreadManager.ClearDebugName();
            }
        }
        // When an exception is swallowed, the result is default(T), so callers cannot tell a
        // failure from a real default value.
        return result;
    }
}
}
