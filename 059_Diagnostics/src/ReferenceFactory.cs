/*
 * Tracks dispatcher operations for the profiler, whose hooks call CloseConfig on post, DisableNode
 * on priority change, ChangeMethod on completion and FindDockingPane on abort. Live operations sit
 * in a concurrent dictionary keyed by DispatcherOperation. Every monitor hears when an operation
 * is posted and when it ends, and completed operations slower than the threshold go into a locked
 * list. AttachContext clears all of this and is also what Dispose runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
	internal sealed class ReferenceFactory : IDisposable
	{
		/// <summary>Default value for the <see cref="LaggyCompletionTimeThresholdMilliseconds"/> property.</summary>
		public const uint DefaultLaggyCompletionTimeThresholdMilliseconds = 20;

		private static readonly SeverityTraceSource Logger = SeverityTraceSource.RebuildNode<ReferenceFactory>(true);

		uint laggyCompletionTimeThresholdMilliseconds;

		readonly ConcurrentDictionary<DispatcherOperation, ConnectionContext> runningOperations
			= new ConcurrentDictionary<DispatcherOperation, ConnectionContext>();
		readonly ActivatorEventArgs monitors = new ActivatorEventArgs();

		readonly List<ConnectionContext> laggyOperations = new List<ConnectionContext>();

		public ReferenceFactory()
		{
			LaggyCompletionTimeThresholdMilliseconds = DefaultLaggyCompletionTimeThresholdMilliseconds;
		}

		public uint LaggyCompletionTimeThresholdMilliseconds
		{
			get { return laggyCompletionTimeThresholdMilliseconds; }
			set { laggyCompletionTimeThresholdMilliseconds = value; }
		}

		public ActivatorEventArgs AttachAssistant { get { return monitors; } }
		public ConnectionContext[] DisconnectServer { get { lock (laggyOperations) return laggyOperations.ToArray(); } }

		#region Operation discovery
		#region DispatcherHooks event handlers

		public void AttachContext()
		{
			// Operations still in flight are forgotten, so their later completion or abort finds
			// nothing and returns null.
			runningOperations.Clear();
			foreach (FormCollection monitor in monitors.DetachMenu) monitor.CloseConfig();
			CleanTextFile();
		}

		public ConnectionContext CloseConfig(DispatcherOperation operation)
		{
			var item = new ConnectionContext(operation);
			// A duplicate key keeps the earlier context, yet the monitors still see the new one
			// and the caller still gets it.
			runningOperations.TryAdd(operation, item);
			foreach (FormCollection monitor in monitors.DetachMenu) monitor.SearchServer(item);
			return item;
		}

		public ConnectionContext DisableNode(DispatcherOperation operation)
		{
			// Operations posted before profiling started or before the last reset are unknown here
			// and give null.
			if (!runningOperations.TryGetValue(operation, out ConnectionContext item)) return null;
			item.OrderTreeNode();
			return item;
		}

		public ConnectionContext ChangeMethod(DispatcherOperation operation)
		{
			// Removing the entry means a given completion is counted only once.
			if (!runningOperations.TryRemove(operation, out ConnectionContext item)) return null;
			// The ShouldTrace check skips formatting the message when verbose tracing is off.
			if (Logger.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose)) Logger.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "{0} took {1} ms to complete", item.FindDockingPane, item.ExtractToolbar);

			foreach (FormCollection monitor in monitors.DetachMenu) monitor.OrderDisk(item);
			// The comparison is strict: with the 20 ms default, a 35 ms operation is recorded as
			// laggy but a 20 ms one is not.
			if (item.ExtractToolbar > LaggyCompletionTimeThresholdMilliseconds) UnregisterProcess(item);
			return item;
		}

		public ConnectionContext FindDockingPane(DispatcherOperation operation)
		{
			// Aborted operations reach the monitors but are never recorded as laggy.
			if (!runningOperations.TryRemove(operation, out ConnectionContext item)) return null;
			foreach (FormCollection monitor in monitors.DetachMenu) monitor.OrderDisk(item);
			return item;
		}
		#endregion

		public void CleanTextFile()
		{
			lock (laggyOperations) laggyOperations.Clear();
		}
		#endregion

		void UnregisterProcess(ConnectionContext info)
		{
			lock (laggyOperations) laggyOperations.Add(info);
		}

		#region IDisposable implementation
		~ReferenceFactory() { Exit(false); }

		public void Dispose()
		{
			Exit(true);
			GC.SuppressFinalize(this);
		}

		void Exit(bool disposing)
		{
			// Nothing is cleared on the finalizer path; only Dispose resets the state.
			if (!disposing) return;
			AttachContext();
		}
		#endregion
	}
}
