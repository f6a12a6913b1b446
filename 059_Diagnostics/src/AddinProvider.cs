/*
 * Extension helpers for the dispatcher diagnostics. One reads a DispatcherTimer's non-public Tick
 * delegate through reflection to describe its first handler. One converts Stopwatch ticks to
 * milliseconds, and one tells whether a dispatcher priority counts as processable. The last names
 * a stack frame's method together with its declaring type. The only state is the FieldInfo, which
 * is cached once and shared by every call.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    internal static class AddinProvider
    {
        private static readonly FieldInfo TickField = typeof(DispatcherTimer).GetField("Tick", BindingFlags.NonPublic | BindingFlags.Instance);

        public static String ConnectStream(this DispatcherTimer timer)
        {
            // Null when no handler is attached, which yields an empty string.
            var tickHandlers = (MulticastDelegate)TickField.GetValue(timer);
            if (tickHandlers == null)
                return String.Empty;

            var invocationList = tickHandlers.GetInvocationList().ToArray();
            var handlerCount = invocationList.Length;

            var builder = new StringBuilder();
            if (handlerCount > 0)
            {
                Delegate event0 = invocationList[0];
                // With three handlers this gives "    {Target, Method} + 2 more\n". With a single
                // handler only the braces part is produced, with no trailing newline.
                builder.Append("    {").Append(event0.Target).Append(", ").Append(event0.Method).Append("}");
                if (handlerCount > 1)
                    builder.Append(" + ").Append(handlerCount - 1).Append(" more\n");
            }

            return builder.ToString();
        }

        public static float FormatAction(this long stopwatchTicks)
        {
            // The multiply is done in double before the divide. At a frequency of 10,000,000,
            // 5,000 ticks gives 0.5 ms.
            return (float)(stopwatchTicks * 1000.0) / Stopwatch.Frequency;
        }

        public static bool ResolveCommand(this DispatcherPriority priority)
        {
            // Invalid and Inactive are treated as priorities at which an operation cannot yet be
            // processed. Every other value counts as processable.
            return priority != DispatcherPriority.Invalid
                && priority != DispatcherPriority.Inactive;
        }

        public static string AddDrive(this StackFrame frame)
        {
            var method = frame.GetMethod();
            var methodName = method.Name;
            Type type = method.DeclaringType;
            // DeclaringType can be null, and then the bare method name is returned.
            return type != null ? type.FullName + "." + methodName : methodName;
        }
    }
}
