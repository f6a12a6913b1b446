/*
 * An OperationsMonitor records a StackTrace each time a posted operation satisfies its predicate,
 * and its hit count is the number of stored traces. CallerOperationsMonitor adds equality based on
 * its Caller string. OperationsMonitorCollection keeps its monitors in an array that is replaced
 * whole under a lock on each change, so readers enumerate a stable snapshot without locking.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.Diagnostics
{
	internal class OperationsMonitor
	{
		public OperationsMonitor(DockingPaneTree predicate)
		{
			this.predicate = predicate;
		}
		private DockingPaneTree Predicate => predicate;
		
		private readonly DockingPaneTree predicate;
		private readonly List<StackTrace> stackTraces = new List<StackTrace>();
		public IEnumerable<StackTrace> StackTraces
		{
			get
			{
				lock (stackTraces)
				{
					return stackTraces.ToArray();
				}
			}
		}
		public virtual void OnOperationPosted(PackageFactory packageInfo)
		{
			if (Predicate.Invoke(packageInfo))
			{
				RecordHit();
			}
		}
		/// <summary>
		/// Does nothing here; it is virtual so subclasses can react to completion or abort.
		/// </summary>
		public virtual void OnOperationFinished(PackageFactory packageInfo)
		{
		}
		private void RecordHit()
		{
			lock (stackTraces)
			{
				stackTraces.Add(new StackTrace());
			}
		}
		public int HitCount
		{
			get
			{
				lock (stackTraces)
				{
					return stackTraces.Count;
				}
			}
		}
		public void Clear()
		{
			lock (stackTraces)
			{
				stackTraces.Clear();
			}
		}
		public override string ToString()
		{
			return string.Format("Operations monitor [hitcount: {0}]", HitCount);
		}
	}
	internal sealed partial class CallerOperationsMonitor : OperationsMonitor, IEquatable<CallerOperationsMonitor>
	{
		private readonly string caller;
		public string Caller => caller;
		
		/// <summary>
		/// Returns 0 for a null Caller, consistent with Equals treating two null callers as equal.
		/// </summary>
		public override int GetHashCode()
		{
			if (Caller == null)
			{
				return 0;
			}
			return Caller.GetHashCode();
		}
		public override bool Equals(object obj)
		{
			return Equals(obj as CallerOperationsMonitor);
		}
		public bool Equals(CallerOperationsMonitor other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}
			if (ReferenceEquals(other, this))
			{
				return true;
			}
			return other.Caller == Caller;
		}
		public override string ToString()
		{
			return base.ToString() + string.Format("[\"{0}\"]", caller);
		}
	}
	internal sealed class OperationsMonitorCollection
	{
		private OperationsMonitor[] monitors;
		private readonly object syncRoot = new object();
		public IEnumerable<OperationsMonitor> Monitors
		{
			get
			{
				// The field is read once into a local, so the null check and the returned array
				// agree even if another thread swaps the array.
				OperationsMonitor[] array = monitors;
				if (array == null)
				{
					return Enumerable.Empty<OperationsMonitor>();
				}
				return array;
			}
		}
		/// <summary>
		/// Substring match: the first monitor, in order of addition, whose Caller contains the
		/// argument is returned.
		/// </summary>
		public OperationsMonitor Find(string caller)
		{
			return Monitors.OfType<CallerOperationsMonitor>().FirstOrDefault((CallerOperationsMonitor callerMonitor) => callerMonitor.Caller.Contains(caller));
		}
		/// <summary>
		/// The monitor is built outside the lock. A duplicate caller returns false without changing
		/// the array; otherwise the array is copied into a new one with one more element.
		/// </summary>
		public bool Add(string caller)
		{
			CallerOperationsMonitor callerMonitor = new CallerOperationsMonitor(caller);
			lock (syncRoot)
			{
				if (monitors == null)
				{
					monitors = new OperationsMonitor[1] { callerMonitor };
				}
				else
				{
					if (monitors.Any((OperationsMonitor monitor) => monitor.Equals(callerMonitor)))
					{
						return false;
					}
					List<OperationsMonitor> list = monitors.ToList();
					list.Add(callerMonitor);
					monitors = list.ToArray();
				}
			}
			return true;
		}
		/// <summary>
		/// Removes every caller monitor whose Caller contains the argument. An empty result becomes
		/// null, so Monitors yields an empty sequence. Returns true whenever the array was
		/// non-null, even if nothing matched.
		/// </summary>
		public bool Remove(string caller)
		{
			lock (syncRoot)
			{
				if (monitors == null)
				{
					return false;
				}
				CallerOperationsMonitor[] array = monitors.OfType<CallerOperationsMonitor>().Where((CallerOperationsMonitor callerMonitor) => callerMonitor.Caller.Contains(caller))
					.ToArray();
				OperationsMonitor[] array2 = monitors.Except(array).ToArray();
				monitors = ((array2.Length > 0) ? array2 : null);
			}
			return true;
		}
		public void Clear()
		{
			lock (syncRoot)
			{
				monitors = null;
			}
		}
	}
}
