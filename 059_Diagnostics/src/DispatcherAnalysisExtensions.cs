/*
 * Extension helpers for profiling output. They describe a DispatcherTimer's Tick handlers through
 * reflection, convert Stopwatch ticks to milliseconds, sort out which priorities are active, and
 * give a stack frame's method with its declaring type.
 */
using PRIRORA.Diagnostics.DispatcherWork;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
internal static class DispatcherAnalysisExtensions
{
    /// <summary>
    /// Looked up once per process: the non-public instance field named "Tick" that holds the
    /// timer's handler delegate.
    /// </summary>
    private static readonly FieldInfo tickEventField =
      typeof(DispatcherTimer).GetField("Tick", BindingFlags.Instance | BindingFlags.NonPublic);
    public static string GetTickHandlersDescription(this DispatcherTimer timer)
    {
      var tick = (System.MulticastDelegate)tickEventField.GetValue(timer);
      // A timer with no Tick handlers has a null field and yields an empty string.
      if (tick == null)
      {
        return string.Empty;
      }
      var invocationList = tick.GetInvocationList();
      int invocationListLength = invocationList.Length;
      var result = new StringBuilder();
      // Only the first handler is spelled out. For example, three handlers give "    {target,
      // method} + 2 more\n", and the newline is added only when there is more than one.
      if (invocationListLength > 0)
      {
        var invocation = invocationList[0];
        result.Append("    {").Append(invocation.Target).Append(", ")
                          .Append(invocation.Method).Append("}");
        if (invocationListLength > 1)
        {
          result.Append(" + ").Append(invocationListLength - 1).Append(" more\n");
        }
      }
      return result.ToString();
    }
    public static float TicksToMilliseconds(this long ticks)
    {
      // The multiplication is done in double, then cast to float before dividing. Example: 50,000
      // ticks at a frequency of 10,000,000 gives 5 ms.
      return ((float)(ticks * 1000.0)) / System.Diagnostics.Stopwatch.Frequency;
    }
    public static bool IsActivePriority(this DispatcherPriority priority)
    {
      // Only Invalid and Inactive count as inactive; every other priority returns true.
      switch (priority)
      {
      case DispatcherPriority.Invalid:
      case DispatcherPriority.Inactive:
        return false;
      default:
        return true;
      }
    }
    public static string GetQualifiedMethodName(this StackFrame frame)
    {
      MethodBase callingMethod = frame.GetMethod();
      var callingMethodShortName = callingMethod.Name;
      Type declaringClass = callingMethod.DeclaringType;
      // A method with no declaring type yields just its short name.
      if (declaringClass != null)
      {
        return declaringClass.FullName + "." + callingMethodShortName;
      }
      else
      {
        return callingMethodShortName;
      }
    }
}    
}
