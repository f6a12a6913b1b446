/*
 * Extension helpers for the dispatcher profiler. They summarize a DispatcherTimer's Tick handlers
 * by reading the event's private delegate through reflection, convert Stopwatch ticks to
 * milliseconds, and decide whether a DispatcherPriority means the operation will run. They also
 * turn a stack frame into a qualified method name. The only shared state is the cached FieldInfo.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    internal static class ClientInvoker
    {
        /// <summary>
        /// Looked up once per process; reading the handlers depends on DispatcherTimer having a
        /// non-public instance field named Tick that holds the event's delegate.
        /// </summary>
        private static readonly FieldInfo TickField = typeof(DispatcherTimer).GetField("Tick", BindingFlags.Instance | BindingFlags.NonPublic);

        public static string ChangePath(this DispatcherTimer timer)
        {
            MulticastDelegate tick = (MulticastDelegate)TickField.GetValue(timer);
            if (tick == null)
                return string.Empty;
            // Only the first handler is printed in full; the rest are counted, so three handlers
            // give "    {target, method} + 2 more" followed by a newline.
            Delegate[] handlers = tick.GetInvocationList();
            int count = handlers.Length;
            StringBuilder builder = new StringBuilder();
            if (count > 0)
            {
                Delegate first = handlers[0];
                builder.Append("    {").Append(first.Target).Append(", ").Append(first.Method).Append("}");
                if (count > 1)
                    builder.Append(" + ").Append(count - 1).Append(" more\n");
            }
            return builder.ToString();
        }

        public static long DisposeWindow(this long ticks)
        {
            // Multiplying before dividing keeps sub-second precision; with a Frequency of
            // 10,000,000, 25,000,000 ticks give 2500 ms.
            return ticks * 1000L / Stopwatch.Frequency;
        }

        /// <summary>
        /// Returns false only for Invalid and Inactive, the two priorities at which the dispatcher
        /// does not process an operation, and true for every other value.
        /// </summary>
        public static bool CopyAddin(this DispatcherPriority priority)
        {
            switch (priority)
            {
                case DispatcherPriority.Invalid:
                    return false;

                case DispatcherPriority.Inactive:
                    return false;

                default:
                    return true;
            }
        }

        public static string BatchBuildActivator(this StackFrame frame)
        {
            MethodBase method = frame.GetMethod();
            string name = method.Name;
            Type declaringType = method.DeclaringType;
            // Gives "Namespace.Type.Method" when the method has a declaring type and just the bare
            // method name when it has none.
            if (declaringType != null)
            {
                return declaringType.FullName + "." + name;
            }
            return name;
        }
    }
}
