using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    // Useful extension methods
    internal static class DispatcherExtensions
    {
        // Field holding the Tick MulticastDelegate of a DispatcherTimer instance
        private static readonly FieldInfo tickField =
            typeof(DispatcherTimer).GetField("Tick", BindingFlags.Instance | BindingFlags.NonPublic);

        // Gets details on the first target of the Tick of a DispatcherTimer, plus the count of further targets
        public static string GetTickTargetDetails(this DispatcherTimer timer)
        {
            // Retrieve the multicast delegate
            var tickDelegate =
                (MulticastDelegate)tickField.GetValue(timer);

            // A timer with no Tick handlers has a null backing field, so an empty string is
            // returned rather than throwing.
            if (tickDelegate == null)
            {
                return string.Empty;
            }

            var invocationList = tickDelegate.GetInvocationList();
            var targetCount = invocationList.Length;
            var details = new StringBuilder();

            // GetInvocationList never returns an empty array for a non-null delegate, so this
            // branch only guards against that case; it also yields an empty string.
            if (targetCount <= 0)
            {
                return details.ToString();
            }

            // Retrieve details of the first delegate
            var firstTarget = invocationList[0];

            details
                .Append("    {")
                .Append(firstTarget.Target)
                .Append(", ")
                .Append(firstTarget.Method)
                .Append("}");

            // Only the first handler is described; the rest are summarised as a count, e.g. three
            // handlers give "{...} + 2 more".
            if (targetCount > 1)
            {
                details
                    .Append(" + ")
                    .Append(targetCount - 1)
                    .Append(" more\n");
            }

            return details.ToString();
        }

        // This extension helps convert ticks to ms
        public static float TicksToMilliseconds(this long ticks)
        {
            // Stopwatch ticks depend on Stopwatch.Frequency, not on TimeSpan ticks; e.g. 3,000,000
            // ticks at a frequency of 3,000,000 per second give 1000 ms. The multiplication is
            // done in double so that large tick counts cannot overflow a long.
            return (float)(ticks * 1000d) / Stopwatch.Frequency;
        }

        // Determines whether a DispatcherPriority value is neither Invalid nor Inactive
        public static bool IsValidPriority(this DispatcherPriority priority)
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

        // Gets the full name (declaring type and method name) of the method of a StackFrame, for tracing
        public static string GetFullMethodName(this StackFrame frame)
        {
            var method = frame.GetMethod();
            var methodName = method.Name;
            var declaringType = method.DeclaringType;

            // Methods with no declaring type, such as some dynamic methods, fall back to the bare
            // method name.
            return declaringType != null
                ? declaringType.FullName + "." + methodName
                : methodName;
        }
    }
}
