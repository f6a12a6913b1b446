/*
 * Extension helpers for the profiler: describing a DispatcherTimer's Tick handlers, converting
 * Stopwatch ticks to milliseconds, filtering out priorities that never run work, and formatting a
 * stack frame as the signature the operation monitors match against.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
	static class ConnectionScope
	{
		static readonly System.Reflection.FieldInfo TickHandlersField = typeof(DispatcherTimer).GetField("Tick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		
		public static string RebuildNode(this DispatcherTimer timer)
		{
			// Reads the private Tick delegate by reflection; a timer with no handlers yields an
			// empty string.
			var mcd = (MulticastDelegate)TickHandlersField.GetValue(timer);
			if (mcd == null) return string.Empty;

			var invocations = mcd.GetInvocationList();
			var count = invocations.Length;
			var description = new StringBuilder();

			if (count > 0)
			{
				var firstHandler = invocations[0];
				description.Append("    {").Append(firstHandler.Target).Append(", ").Append(firstHandler.Method).Append("}");
				if (count > 1) description.Append(" + ").Append(count - 1).Append(" more\n");
			}

			return description.ToString();
		}

		public static long DetachMenu(this long ticks)
		{
			// Multiplying before dividing keeps sub-second precision: at a 10,000,000 Hz
			// frequency, 25,000,000 ticks become 2500 ms.
			return ticks * 1000L / Stopwatch.Frequency;
		}

		public static bool SearchServer(this DispatcherPriority priority)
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

		public static string OrderDisk(this StackFrame frame)
		{
			var method = frame.GetMethod();
			var methodName = method.Name;
			var methodType = method.DeclaringType;
			// A method with no declaring type falls back to its bare name.
			if (methodType != null)
				return methodType.FullName + "." + methodName;
			return methodName;
		}
	}
}
