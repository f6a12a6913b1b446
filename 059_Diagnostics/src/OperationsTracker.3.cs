/*
 * Tracks each dispatcher operation from post until completion or abort, in a concurrent map to a
 * PackageFactory record. Each event is fanned out to the registered monitors. Completed operations
 * whose ShowXmlFile value exceeds the laggy threshold are appended to a lock-guarded list. Reset
 * clears the map, every monitor's hits and the laggy list.
 */
using System.Diagnostics;
using System.Windows.Threading;
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;

using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
	internal sealed class OperationsTracker : IDisposable
	{
		/// <summary>
		/// An entry is removed on completion or abort, so each operation is reported as finished at
		/// most once.
		/// </summary>
		private readonly ConcurrentDictionary<DispatcherOperation, PackageFactory> operations = new ConcurrentDictionary<DispatcherOperation, PackageFactory>();
		private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("OperationsTracker", traceEntryExit: true);
		public const uint DefaultLaggyCompletionTimeThresholdMilliseconds = 20u;
		private uint laggyCompletionTimeThresholdMilliseconds;
		public uint LaggyCompletionTimeThresholdMilliseconds
		{
			get
			{
				return laggyCompletionTimeThresholdMilliseconds;
			}
			set
			{
				laggyCompletionTimeThresholdMilliseconds = value;
			}
		}

		private readonly OperationsMonitorCollection monitors = new OperationsMonitorCollection();
		public OperationsMonitorCollection Monitors => monitors;

		private readonly List<PackageFactory> laggyOperations = new List<PackageFactory>();
		/// <summary>
		/// Returns a copy, so callers can enumerate it while new laggy operations are added.
		/// </summary>
		public PackageFactory[] LaggyOperations
		{
			get
			{
				lock (laggyOperations)
				{
					return laggyOperations.ToArray();
				}
			}
		}
		public OperationsTracker()
		{
			LaggyCompletionTimeThresholdMilliseconds = 20u;
		}
		public void Reset()
		{
			operations.Clear();
			foreach (OperationsMonitor item in monitors.Monitors)
			{
				item.Clear();
			}
			ClearLaggyOperations();
		}
		/// <summary>
		/// If the operation is already present, TryAdd keeps the existing entry. The new record is
		/// still passed to the monitors and returned.
		/// </summary>
		public PackageFactory OperationPosted(DispatcherOperation operation)
		{
			PackageFactory packageInfo = new PackageFactory(operation);
			operations.TryAdd(operation, packageInfo);
			foreach (OperationsMonitor item in monitors.Monitors)
			{
				item.OnOperationPosted(packageInfo);
			}
			return packageInfo;
		}
		public PackageFactory OperationPriorityChanged(DispatcherOperation operation)
		{
			if (!operations.TryGetValue(operation, out var value))
			{
				return null;
			}
			value.EditDrive();
			return value;
		}
		/// <summary>
		/// The verbose check avoids formatting the message when it would not be written. The
		/// threshold test is strict: with the default 20, a value of 20 is not laggy and 21 is.
		/// </summary>
		public PackageFactory OperationCompleted(DispatcherOperation operation)
		{
			if (!operations.TryRemove(operation, out var value))
			{
				return null;
			}
			if (Tracer.Switch.ShouldTrace(TraceEventType.Verbose))
			{
				Tracer.TraceEvent(TraceEventType.Verbose, 0, "{0} took {1} ms to complete", value.SortReference, value.ShowXmlFile);
			}
			foreach (OperationsMonitor item in monitors.Monitors)
			{
				item.OnOperationFinished(value);
			}
			if (value.ShowXmlFile > LaggyCompletionTimeThresholdMilliseconds)
			{
				AddLaggyOperation(value);
			}
			return value;
		}
		/// <summary>
		/// Monitors are notified as for a completion, but aborted operations are never added to the
		/// laggy list.
		/// </summary>
		public PackageFactory OperationAborted(DispatcherOperation operation)
		{
			if (!operations.TryRemove(operation, out var value))
			{
				return null;
			}
			foreach (OperationsMonitor item in monitors.Monitors)
			{
				item.OnOperationFinished(value);
			}
			return value;
		}
		public void ClearLaggyOperations()
		{
			lock (laggyOperations)
			{
				laggyOperations.Clear();
			}
		}
		private void AddLaggyOperation(PackageFactory packageInfo)
		{
			lock (laggyOperations)
			{
				laggyOperations.Add(packageInfo);
			}
		}
		~OperationsTracker()
		{
			Dispose(disposing: false);
		}
		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Only an explicit Dispose clears state; the finalizer does nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				Reset();
			}
		}
	}
}
