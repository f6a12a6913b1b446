/*
 * Extension helpers for inspecting dispatcher activity: they describe the first handler attached
 * to a DispatcherTimer's Tick event, convert Stopwatch ticks to milliseconds, treat every priority
 * except Invalid and Inactive as active, and name a stack frame's method with its declaring type.
 * The methods are independent and share only the cached reflection field.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
  static class DispatcherExtensions
  {
    /// <summary>
    /// The Tick event's non-public backing delegate, found by reflection; its value is null while
    /// no handler is subscribed.
    /// </summary>
    static readonly FieldInfo TickField = typeof(DispatcherTimer).GetField("Tick", BindingFlags.NonPublic | BindingFlags.Instance);

    public static string GetTickHandlerInfo(this DispatcherTimer timer)
    {
      var tick = (MulticastDelegate) TickField.GetValue(timer);

      if (tick == null)
        return System.String.Empty;

      var         invocationList   = tick.GetInvocationList();
      int         count            = invocationList.Length;
      StringBuilder    stackInfo        = new System.Text.StringBuilder();

      if (count > 0)
      {
        System.Delegate firstTick = invocationList[0];

        // Target is null for statics
        stackInfo.Append("    {").Append(firstTick.Target).Append(", ").Append(firstTick.Method).Append("}");

        // For example, three handlers yield the first one followed by " + 2 more".
        if (count > 1)
          stackInfo.Append(" + ").Append(count - 1).Append(" more\n");
      }

      return stackInfo.ToString();
    }

    public static float StopwatchTicksToMilliseconds(this long stopwatchTicks)
    {
      // For example, 25000 ticks at a Frequency of 10000000 give 25000000 / 10000000 = 2.5 ms.
      return (float) (stopwatchTicks * 1000d) / Stopwatch.Frequency;
    }

    public static bool IsActive(this DispatcherPriority priority)
    {
      switch (priority)
      {
        case DispatcherPriority.Invalid:
        case DispatcherPriority.Inactive:
          return false;
      }

      return true;
    }

    public static string GetFullMethodName(this StackFrame frame)
    {
      var method    = frame.GetMethod();
      var methodName = method.Name;
      var type      = method.DeclaringType;

      if (type != null)
        return type.FullName + "." + methodName;

      return methodName;
    }
  }
}
