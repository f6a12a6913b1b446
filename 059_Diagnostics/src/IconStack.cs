/*
 * Static extension helpers used when describing dispatcher activity: they read a timer's private
 * Tick delegate through reflection, turn stopwatch ticks into milliseconds, classify priorities
 * and qualify a stack frame's method name.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics {
  internal static class IconStack {
    /// <summary>
    /// Private backing field of the DispatcherTimer Tick event, looked up by reflection once per
    /// process.
    /// </summary>
    private static readonly FieldInfo tickField =
        typeof (DispatcherTimer).GetField("Tick", BindingFlags.NonPublic | BindingFlags.Instance);

    public static string ListTreeNode(this DispatcherTimer timer) {
      var tickRaiseDelegates = (MulticastDelegate) tickField.GetValue(timer);
      if (tickRaiseDelegates == null) {
        return string.Empty;
      }

      Delegate[] invocationList = tickRaiseDelegates.GetInvocationList();
      int numTargets = invocationList.Length;

      var builder = new StringBuilder();

      // Only the first handler is printed, as {target, method}; with three handlers the output is
      // that first handler followed by " + 2 more" and a newline.
      if (numTargets > 0) {
        Delegate tickRaiseDelegate = invocationList[0];
        builder.Append("    {").Append(tickRaiseDelegate.Target)
            .Append(", ").Append(tickRaiseDelegate.Method).Append("}");
      }

      if (numTargets > 1) {
        builder.Append(" + ").Append(numTargets - 1).Append(" more\n");
      }

      return builder.ToString();
    }

    public static long PublishAssembly(this long stopwatchTicks) {
      // Multiplying before dividing keeps precision: 30,000 ticks at a frequency of 10,000,000
      // give 30,000,000 / 10,000,000 = 3 ms.
      return stopwatchTicks * 1000 / Stopwatch.Frequency;
    }

    /// <summary>
    /// Invalid and Inactive count as not active; every other priority counts as active.
    /// </summary>
    public static bool NavigateWindow(this DispatcherPriority priority) {
      switch (priority) {
        case DispatcherPriority.Invalid:
        case DispatcherPriority.Inactive:
          return false;

        default:
          return true;
      }
    }

    public static string ReplaceControl(this StackFrame frame) {
      MethodBase method = frame.GetMethod();
      string name = method.Name;

      Type type = method.DeclaringType;
      if (type != null) {
        return type.FullName + "." + name;
      }

      return name;
    }
  }
}
