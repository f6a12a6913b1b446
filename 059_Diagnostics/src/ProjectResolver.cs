using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    /// <summary>Support code for profiling <see cref="DispatcherOperation"/> objects.</summary>
    internal static class ProjectResolver
    {
        /// <summary>The non-public Tick event field of <see cref="DispatcherTimer"/>.</summary>
        private static readonly FieldInfo TickField = typeof(DispatcherTimer).GetField(@"Tick", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>Describes the handlers attached to a timer's Tick event.</summary>
        /// <param name="timer">The timer to describe.</param>
        public static string CloneDevice(this DispatcherTimer timer)
        {
            // 1. Get Tick field value
            var value = (MulticastDelegate)TickField.GetValue(timer);
            // A null value means no handlers are attached, and callers test for the empty string
            // to leave out the handler line.
            if (value == null)
            {
                return string.Empty;
            }

            // 2. Format delegates
            var allHandlers = value.GetInvocationList();
            int count = allHandlers.Length;
            var fullHandlers = new StringBuilder();
            if (count > 0)
            {
                var first = allHandlers[0];
                fullHandlers.Append("    {").Append(@first.Target).Append(@", ").Append(@first.Method).Append("}");
                if (count > 1)
                {
                    // Only the first handler is printed in full, and the rest are summarized as a
                    // count; for example, 3 handlers give the first plus "2 more".
                    fullHandlers.Append(" + ").Append(@count - 1).Append(" more\n");
                }
            }

            return fullHandlers.ToString();
        }

        /// <summary>Converts a stopwatch timestamp into milliseconds.</summary>
        /// <param name="ticks">The timestamp.</param>
        /// <returns>The timestamp expressed in milliseconds.</returns>
        public static long SelectPartition(this long ticks)
        {
            // 1000: milliseconds per second
            // Frequency: ticks per second
            return ticks * 1000L / Stopwatch.Frequency;
        }

        /// <summary>Determines whether the priority is one at which an operation is queued for processing.</summary>
        /// <param name="priority">The priority to check.</param>
        /// <returns>False if the priority is Invalid or Inactive, true otherwise.</returns>
        public static bool CheckPartition(this DispatcherPriority priority)
        {
            switch (priority)
            {
                case DispatcherPriority.Invalid:
                case DispatcherPriority.Inactive:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>Gets the name of the method.</summary>
        /// <param name="frame">The frame from <see cref="StackTrace" /> of the method.</param>
        /// <returns>The full name of the declaring type followed by the method name.</returns>
        public static string DeployAddin(this StackFrame frame)
        {
            var method = frame.GetMethod();
            string methodName = method.Name;
            var type = method.DeclaringType;

            // A method with no declaring type, such as a dynamic method, is returned by name
            // alone.
            if (type != null)
            {
                return type.FullName + "." + methodName;
            }

            return methodName;
        }
    }
}
