using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    /// <summary>Helpers for this package</summary>
    internal static class DiagnosticsHelpers
    {
        /// <summary>Reflection into DispatcherTimer.Tick</summary>
        private static readonly FieldInfo TickField = typeof(DispatcherTimer).GetField("Tick", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>Describe the Tick handlers: the first delegate plus a count of the others</summary>
        /// <param name="timer">The timer</param>
        /// <returns>Description of the Tick handlers, or an empty string if there are none</returns>
        public static string GetTickHandlers(this DispatcherTimer timer)
        {
            // Reads the backing field of the Tick event; the result is null when no handler is
            // attached.
            var tick = (MulticastDelegate)TickField.GetValue(timer);
            if (tick == null)
            {
                return string.Empty;
            }

            Delegate[] handlers = tick.GetInvocationList();
            int count = handlers.Length;
            var builder = new StringBuilder();
            if (count > 0)
            {
                Delegate first = handlers[0];
                builder.Append("    {").Append(first.Target).Append(", ").Append(first.Method).Append("}");
                if (count > 1)
                {
                    // The newline is added only when more than one handler exists.
                    builder.Append(" + ").Append(count - 1).Append(" more\n");
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Convert timestamp ticks to milliseconds
        /// </summary>
        /// <param name="ticks">Ticks</param>
        /// <returns>Milliseconds</returns>
        public static float TicksToMilliseconds(this long ticks)
        {
            // Example: 3,000,000 ticks at a 3 MHz Stopwatch.Frequency gives 1000 ms; using double
            // avoids overflowing a long before the division.
            return (float)(ticks * 1000d) / Stopwatch.Frequency;
        }

        /// <summary>
        /// Test priority
        /// </summary>
        /// <param name="priority">The priority</param>
        /// <returns>True if valid, false if never dispatched</returns>
        public static bool IsValid(this DispatcherPriority priority)
        {
            return priority != DispatcherPriority.Invalid && priority != DispatcherPriority.Inactive;
        }

        /// <summary>
        /// Make fully qualified name of stack frame method
        /// </summary>
        /// <param name="frame">Stack frame</param>
        /// <returns>The full type name, if available, plus "." plus the method name</returns>
        public static string GetFullMethodName(this StackFrame frame)
        {
            MethodBase method = frame.GetMethod();
            string name = method.Name;
            Type declaringType = method.DeclaringType;
            if (declaringType != null)
            {
                // Generic types include their type arguments in FullName.
                return declaringType.FullName + "." + name;
            }

            return name;
        }
    }
}
