/*
 * Extension helpers for the dispatcher profiler: describe a DispatcherTimer's Tick handlers by
 * reflection, turn Stopwatch ticks into milliseconds, tell whether a priority is other than
 * Invalid or Inactive, and format a stack frame as type and method name.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    static class TreeNodeStack
    {
        ///// Constants.

        private static readonly FieldInfo TickField = typeof(DispatcherTimer).GetField("Tick", BindingFlags.Instance | BindingFlags.NonPublic);

        ///// Methods.

        public static string CleanEditor(this DispatcherTimer timer)
        {
            var timerTarget = (MulticastDelegate)TickField.GetValue(timer);

            if(timerTarget == null)  // Unreliable - likely because mono AFAICT doesn't nullref its delegate fields on destruct.
                return string.Empty;

            var delegates   = timerTarget.GetInvocationList();
            var delegateCnt = delegates.Length;

            var sb = new StringBuilder();

            // Only the first handler is written out and the rest are counted; e.g. three handlers
            // give {target, method} + 2 more followed by a newline, which is added only when there
            // is more than one.
            if(delegateCnt > 0)
            {
                var el = delegates[0];

                sb.Append("    {").Append(el.Target).Append(", ").Append(el.Method).Append('}');

                if(delegateCnt > 1)
                    sb.Append(" + ").Append(delegateCnt - 1).Append(" more\n");
            }

            return sb.ToString();
        }

        public static float PublishProject(this long ticks)
        {
            // Multiplying in double keeps the fraction and avoids long overflow; with a Frequency
            // of 10,000,000, 25,000 ticks give 2.5 ms.
            return (float)(ticks*1000d)/Stopwatch.Frequency;
        }

        public static bool ListView(this DispatcherPriority priority)
        {
            switch(priority)
            {
                case DispatcherPriority.Invalid:
                case DispatcherPriority.Inactive:
                    return false;

                default:
                    return true;
            }
        }

        public static string CleanFunction(this StackFrame frame)
        {
            var method = frame.GetMethod();
            var name   = method.Name;
            var type   = method.DeclaringType;

            // DeclaringType can be null, for example for a global method, and then the bare name
            // is returned.
            return type != null
                   ? type.FullName + "." + name
                   : name;
        }
    }
}
