/*
 * Extension helpers for dispatcher diagnostics: they summarize a DispatcherTimer's Tick handlers,
 * convert Stopwatch ticks to milliseconds, tell whether a priority counts as active, and format a
 * stack frame as a qualified method name.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    // Contains internal extension methods
    internal static class SelectionToken
    {
        /// <summary>
        /// Reads the private field that backs the Tick event, through reflection.
        /// </summary>
        private static readonly FieldInfo tickField = typeof(DispatcherTimer).GetField("Tick", BindingFlags.NonPublic | BindingFlags.Instance);

        public static String RemoveToolbox(this DispatcherTimer timer)
        {
            var handlers = (MulticastDelegate)tickField.GetValue(timer);
            // With no subscribers the field is null, so the result is String.Empty, which callers
            // compare against.
            if (handlers == null)
            {
                return String.Empty;
            }

            Delegate[] invocationList = handlers.GetInvocationList();
            int count = invocationList.Length;
            var builder = new StringBuilder();
            // Only the first handler is shown in full; with three handlers the text is "
            // {target, method} + 2 more" followed by a newline.
            if (count > 0)
            {
                Delegate first = invocationList[0];
                builder.Append("    {").Append(first.Target).Append(", ").Append(first.Method).Append("}");
                if (count > 1)
                {
                    builder.Append(" + ").Append(count - 1).Append(" more\n");
                }
            }
            return builder.ToString();
        }

        public static Single UncheckSymbol(this Int64 ticks)
        {
            // Scales ticks by Stopwatch.Frequency; for example, 5000 ticks at 10,000,000 ticks per
            // second gives 0.5 ms.
            return (Single)(ticks * 1000.0) / Stopwatch.Frequency;
        }

        public static bool EnableToolbar(this DispatcherPriority priority)
        {
            // Only Inactive and Invalid count as not active; every other priority returns true.
            switch (priority)
            {
                case DispatcherPriority.Inactive:
                case DispatcherPriority.Invalid:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Pretty prints a <see cref="StackFrame"/> so that it's easily readable.
        /// Generally this is called on <see cref="ActivityDesigner.RemoveToolbox()"/>.
        /// </summary>
        public static String CloneLine(this StackFrame frame)
        {
            MethodBase method = frame.GetMethod();
            String methodName = method.Name;
            Type declaringType = method.DeclaringType;
            // A method with no declaring type yields just its bare name.
            return declaringType != null ? declaringType.FullName + "." + methodName : methodName;
        }
    }
}
