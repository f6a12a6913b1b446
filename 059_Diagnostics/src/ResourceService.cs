/*
 * Holds extension helpers used by the dispatcher diagnostics. They describe a DispatcherTimer's
 * Tick handlers by reading its private field through reflection, convert Stopwatch ticks to
 * milliseconds, tell whether a priority is one at which operations run, and build a qualified
 * method name from a stack frame.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    internal static class ResourceService
    {
        /// <summary>
        /// Looked up once and reused for every timer described.
        /// </summary>
        private static readonly FieldInfo _tickField = typeof(DispatcherTimer).GetField("Tick", BindingFlags.Instance | BindingFlags.NonPublic);

        public static string ChangeCondition(this DispatcherTimer timer)
        {
            var multiCast = (MulticastDelegate)_tickField.GetValue(timer);
            // A timer with no handlers yields an empty string.
            if (multiCast == null) return String.Empty;
            var invocations = multiCast.GetInvocationList();
            var numberOfinvocations = invocations.Length;
            var logTextBuilder = new StringBuilder();
            if (numberOfinvocations > 0)
            {
                var invocation = invocations[0];
                logTextBuilder.Append("    {")
                    .Append(invocation.Target)
                    .Append(", ")
                    .Append(invocation.Method)
                    .Append("}");
                // With three handlers the text is "    {target, method} + 2 more" and a newline; a
                // single handler gets no newline.
                if (numberOfinvocations > 1)
                {
                    logTextBuilder.Append(" + ")
                        .Append(numberOfinvocations - 1)
                        .Append(" more\n");
                }
            }
            return logTextBuilder.ToString();
        }

        public static float SaveStore(this long ticks)
        {
            // Example: with a frequency of 10,000,000 ticks per second, 250,000 ticks give 25 ms.
            return (float)(ticks * 1000.0) / Stopwatch.Frequency;
        }

        public static bool ExitContext(this DispatcherPriority priority)
        {
            // Invalid and Inactive are the only priorities reported as false; every other priority
            // returns true.
            switch (priority)
            {
                case DispatcherPriority.Invalid:
                case DispatcherPriority.Inactive:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// /Turns qualified frame name into qualified method name (or just method name).
        /// </summary>
        public static string ClearComponent(this StackFrame frame)
        {
            var method = frame.GetMethod();
            var methodName = method.Name;
            var type = method.DeclaringType;
            // DeclaringType is null for methods outside any type, so only the bare name is
            // returned then.
            if (type != null)
                return type.FullName + "." + methodName;

            return methodName;
        }
    }
}
