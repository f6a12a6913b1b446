using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics {
	/// <summary>
	/// Holds the monitor list as an array that is replaced on every change, never edited in place,
	/// so readers can enumerate without the lock.
	/// </summary>
	internal sealed class ContextInvoker {
		private ControlCollection[] items;
		private readonly object syncRoot = new object();

		public ContextInvoker() {
		}

		/// <summary>
		/// The registered monitors, or an empty sequence if there are none.
		/// </summary>
		public IEnumerable<ControlCollection> Items {
			get {
				// Reads the field once, so a concurrent replacement cannot change the array
				// mid-enumeration.
				ControlCollection[] current = items;
				if (current == null) {
					return Enumerable.Empty<ControlCollection>();
				}
				return current;
			}
		}

		/// <summary>
		/// Returns the first monitor whose search text contains the given value, or null.
		/// </summary>
		public ControlCollection Find(string filter) {
			// Matches by substring, so a short filter can match a monitor created for a longer
			// one.
			return Items.OfType<ComponentContext>().FirstOrDefault(m => m.SearchStream.Contains(filter));
		}

		/// <summary>
		/// Adds a monitor for the given value.
		/// </summary>
		/// <returns>False if an equal monitor is already registered, true otherwise.</returns>
		public bool Add(string filter) {
			ComponentContext monitor = new ComponentContext(filter);
			lock (syncRoot) {
				if (items == null) {
					items = new ControlCollection[] { monitor };
					return true;
				}
				// Duplicate check uses Equals; whether two monitors with the same filter are equal
				// depends on ComponentContext.
				if (items.Any(m => m.Equals(monitor))) {
					return false;
				}
				// Copies to a new array rather than appending, keeping the published array
				// unchanged for readers.
				List<ControlCollection> list = items.ToList();
				list.Add(monitor);
				items = list.ToArray();
			}
			return true;
		}

		/// <summary>
		/// Removes every monitor whose search text contains the given value.
		/// </summary>
		/// <returns>False if no monitors were registered, true otherwise.</returns>
		public bool Remove(string filter) {
			lock (syncRoot) {
				if (items == null) {
					return false;
				}
				// Only ComponentContext monitors can match; other monitor types are always kept.
				ComponentContext[] matching = items.OfType<ComponentContext>().Where(m => m.SearchStream.Contains(filter)).ToArray();
				ControlCollection[] remaining = items.Except<ControlCollection>(matching).ToArray();
				// An empty list is stored as null so Items and Add keep one representation for "no
				// monitors".
				items = remaining.Length > 0 ? remaining : null;
			}
			// Returns true even when nothing matched.
			return true;
		}

		/// <summary>
		/// Removes all monitors.
		/// </summary>
		public void Clear() {
			lock (syncRoot) {
				items = null;
			}
		}
	}

	internal static class ContextInvokerExtensions {
		private static readonly FieldInfo tickAccess;

		/// <summary>
		/// Checks that the tick isn't null before calling GetInvocationList, bypassing the null+short circuit for readability.
		/// </summary>
		///  <param name="timer">The timer to get tick details for.</param>
		/// <returns>Empty string or value to display for tick.</returns>
		public static string DescribeTickHandlers(this DispatcherTimer timer) {
			//This cast should never fail... but it might, who knows. 
			MulticastDelegate tick = (MulticastDelegate) tickAccess.GetValue(timer);
			// A timer with no Tick handlers has a null backing field.
			if (tick == null) {
				return string.Empty;
			}

			Delegate[] targets = tick.GetInvocationList();

			int count = targets.Length;

			StringBuilder ret = new StringBuilder();

			if (count > 0) {
				Delegate target = targets[0];
				ret.Append("    {").Append(target.Target)
					.Append(", ").Append(target.Method).Append("}");
				if (count > 1) {
					// Only the first handler is described in full; the rest are counted, e.g.
					// three handlers give the first one plus "+ 2 more".
					ret.Append(" + ").Append(count - 1).Append(" more\n");
				}
			}

			return ret.ToString();
		}

		/// <returns>Converted clock duration that is compatible with Stopwatch.ElapsedMilliseconds, ElapsedTicks, etcetera.</returns>
		public static long ToMilliseconds(this long duration) {
			// Multiplies before dividing to keep sub-millisecond precision; e.g. 3,000,000 ticks
			// at a 10 MHz frequency gives 300 ms.
			return (duration*1000)/Stopwatch.Frequency;
		}

		/// <returns>False if priority is 'noneish', true otherwise.</returns>
        public static bool IsValidPriority(this DispatcherPriority priority)
        {
            switch (priority) {
                case DispatcherPriority.Invalid:
                case DispatcherPriority.Inactive:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Qualified name of the stack frame's method.
        /// </summary>
        /// <returns>Unique(ish) name.</returns>
        public static string GetQualifiedMethodName(this StackFrame frame) {
            System.Reflection.MethodBase method = frame.GetMethod();
            string name = method.Name;
            Type type = method.DeclaringType;

            // Dynamic methods can have no declaring type, so the bare name is used then.
            return type != null ? type.FullName + "." + name : name;
        }


		static ContextInvokerExtensions() {
			// Reads the private field behind the Tick event; if the field is absent this is null
			// and DescribeTickHandlers fails.
			tickAccess = typeof(DispatcherTimer).GetField("Tick",
				BindingFlags.NonPublic | BindingFlags.Instance);
		}
	}
}
