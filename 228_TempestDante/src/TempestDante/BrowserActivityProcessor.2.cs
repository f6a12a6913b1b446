#region Using

using System;

#endregion
#region File - Tempest/DanteMeteringPlugin/TempestDante/GroupDesignerDatabaseEditor.cs

#region Using

#pragma warning disable IDE0005 // Using directive is unnecessary
using System;
using System.Diagnostics;
using System.Threading;

using SolteRen;
using PRIRORA.DanteDotNet.Browsing;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante;
#pragma warning restore IDE0005 // Using directive is unnecessary

#endregion

namespace PRIRORA.TempestDante
{
	/// <summary>
	/// Processes Dante browsing activity for <see cref="TempestDanteEnvironment"/>s.
	/// </summary>
	internal sealed class BrowserActivityProcessor : IDisposable
	{
		#region Private Fields

		private readonly LineSetDatabaseEditor                          browsingResources;
		private readonly TempestDanteEnvironment[]                      tempestDanteEnvironments;
		private readonly int[]                                          tempestDanteEnvironmentIndices;

		#endregion
		#region Private Statics

		private static readonly SeverityTraceSource                     traceSource                      = new SeverityTraceSource($"{nameof(TempestDante)}.{nameof(BrowserActivityProcessor)}", SourceLevels.Information);

		#endregion
		#region Public Methods

		/// <summary>
		/// Start processing browser activity.
		/// </summary>
		/// <returns><c>true</c> if started, <c>false</c> if already running.</returns>
		public bool Start()
		{
			if (running)
				return false;

			ThreadManager.Add(networkActivityThread);
			// set running before starting thread
			running     = true;
			networkActivityThread.Start();

			return true;
		}

		/// <summary>
		/// Stop processing browser activity.
		/// </summary>
		/// <returns><c>true</c> if stopped, <c>false</c> if not running.</returns>
		public bool Stop()
		{
			if (!running)
				return false;

			// Cancelling wakes the thread blocked in GetConsumingEnumerable; the token is never
			// reset, so the processor cannot be restarted after Stop.
			cancellationTokenSource.Cancel();
			running = false;

			return true;
		}

		#endregion
		#region Private Methods

		/// <summary>
		/// Monitor Dante network activity and queue it for processing.
		/// </summary>
		private void StartMonitoring()
		{
			var browser = browsingResources.BatchBuildMemory;

			// watch NetworkMedia changes
			browser.NodeAdded               += OnNodeAdded;
				// NOTE: Could be DeviceAdded instead, which seems to also fire when records added to an existing device.
			browser.NodeModified            += OnNodeModified;
				// NOTE: Could be DeviceModified instead, which seems to also fire when records added or removed from an existing device.
			browser.NodeRemoved             += OnNodeRemoved;

			// Environment indices go straight to the browser; they are not checked against
			// tempestDanteEnvironments here.
			browser.Start(tempestDanteEnvironmentIndices);
		}

		/// <summary>
		/// Stop monitoring Dante network activity.
		/// </summary>
		private void StopMonitoring()
		{
			var browser = browsingResources.BatchBuildMemory;

			// The browser is stopped before the handlers are detached, so no event arrives half
			// unsubscribed.
			browser.Stop();

			browser.NodeRemoved             -= OnNodeRemoved;
			browser.NodeModified            -= OnNodeModified;
			browser.NodeAdded               -= OnNodeAdded;
		}

		/// <summary>
		/// Processes queued network activity until stopped.
		/// </summary>
		private void NetworkActivityThreadCallback()
		{
			ThreadManager.Add();

			try
			{
				StartMonitoring();

				try
				{
					// The outer loop re-enters the consuming enumeration while running; cancelling
					// the token makes GetConsumingEnumerable throw OperationCanceledException,
					// which the catch below takes as a normal stop.
					while (running && !LifetimeManagement.ApplicationIsShuttingDown)
					{
						// NOTE: Blocking
						foreach (var o in activityQueue.GetConsumingEnumerable(cancellationTokenSource.Token))
						{
							// Each activity runs once per environment whose filters match; an
							// environment with no NodeFilters receives every node.
							foreach (var e in tempestDanteEnvironments.MatchNodeFilters(o.NodeSpecification))
							{
								o.Invoke(e);
							}
						}
					}
				}
				finally
				{
					// Monitoring is always torn down here, even when the loop exits by exception,
					// so event handlers never outlive the thread.
					StopMonitoring();
				}
			}
			catch (OperationCanceledException) when (cancellationTokenSource.IsCancellationRequested)
			{
				// Normal stop: the token was cancelled by Stop or Dispose.
			}
			catch (Exception e)
			{
				traceSource.TraceEvent(TraceEventType.Critical, 0, $"NetworkActivityThreadCallback encountered exception: {e}");
				// The exception is rethrown only when unhandled exceptions are configured to end
				// the process; otherwise the thread ends quietly after logging.
				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					throw;
			}
		}

		/// <summary>
		/// Queues node for processing by the callback.
		/// </summary>
		/// <param name="nodeSpecification">Node to be processed by queue callback.</param>
		/// <param name="callback">The callback to be invoked with <paramref name="nodeSpecification"/> <see cref="TempestDanteEnvironment"/>s.</param>
		private void Enqueue(NodeSpecification nodeSpecification, Action<TempestDanteEnvironment, NodeSpecification> callback)
		{
			// Once adding is completed, events are dropped silently; the catch covers the race
			// where completion happens between this check and Add.
			if (activityQueue.IsAddingCompleted)
				return;

			try
			{
				activityQueue.Add(new Activity(nodeSpecification, callback));
			}
			catch (InvalidOperationException e)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, $"Failed to enqueue network activity for processing: {e}");
			}
		}

		/// <summary>
		/// Allocate a browsed device index to a Dante enabled device.
		/// </summary>
		/// <param name="device">Device to allocate an index to.</param>
		private void AllocateDeviceIndex(SolteRen.Browsing.Device device)
		{
			PriroraAssert.Assert(device != null);

			if (!device.IsDanteEnabled)
				return;

			var deviceId = device.SafelyGetDeviceId();
			if (deviceId == null)
				return;

			var allocator = browsingResources.JoinCondition;
			// A return of -1 means no index was allocated, and nothing is committed then.
			if (allocator.AllocateIndexToDevice(deviceId) != -1)
				allocator.CommitAllocation(deviceId);
		}

		/// <summary>
		/// Queue browsing activity for processing.
		/// </summary>
		/// <param name="args">Event data holding the added <see cref="NodeSpecification"/>.</param>
		private void OnNodeAdded(object sender, NodeEventArgs args)
		{
			var e = args.Node;
			PriroraAssert.Assert(e != null, "nodeSpecification != null");

			// The index is allocated on the event thread before queuing, so it exists before any
			// environment handles the node.
			AllocateDeviceIndex (e.Device);

			browsingResources.SortStream.EnableQueue(e);

			Enqueue(e, (_e, nodeSpecification) => _e.NetworkActivityHandler.ProcessNodeDetected (nodeSpecification));
		}

		/// <summary>
		/// Queue browsing activity for processing.
		/// </summary>
		/// <param name="args">Event data holding the modified <see cref="NodeSpecification"/>.</param>
		private void OnNodeModified(object sender, NodeEventArgs args)
		{
			var e = args.Node;
			PriroraAssert.Assert(e != null, "nodeSpecification != null");

			AllocateDeviceIndex (e.Device);

			browsingResources.SortStream.EnableQueue(e);

			Enqueue(e, (_e, nodeSpecification) => _e.NetworkActivityHandler.ProcessNodeModified (nodeSpecification));
		}

		/// <summary>
		/// Queue browsing activity for processing.
		/// </summary>
		/// <param name="args">Event data holding the removed <see cref="NodeSpecification"/>.</param>
		private void OnNodeRemoved(object sender, NodeEventArgs args)
		{
			var e = args.Node;
			PriroraAssert.Assert(e != null, "nodeSpecification != null");

			// Removed nodes get no index allocation or queue enabling, only the queued removal.
			Enqueue(e, (_e, nodeSpecification) => _e.NetworkActivityHandler.ProcessNodeRemoved(nodeSpecification));
		}

		#endregion
		#region IDisposable Implementation

		/// <summary>
		/// Dispose the object.
		/// </summary>
		public void Dispose() { Dispose (true); }

		private void Dispose(bool disposing)
		{
			if (!disposing)
				return;

			// Adding is completed first so that events raised while stopping are not queued.
			activityQueue.CompleteAdding();

			Stop();
		}

		#endregion
		#region Private Constructors

		internal BrowserActivityProcessor(LineSetDatabaseEditor browsingResources, TempestDanteEnvironment[] tempestDanteEnvironments, int[] tempestDanteEnvironmentIndices)
		{
			PriroraAssert.Assert(      browsingResources != null,       "browsingResources != null");
			PriroraAssert.Assert(tempestDanteEnvironments   != null,       "tempestDanteEnvironments != null");
			PriroraAssert.Assert(PriroraAssert.ForAll(tempestDanteEnvironments, e => e != null), "tempestDanteEnvironments.All(e => e != null);");

			this.browsingResources                            = browsingResources;
			this.tempestDanteEnvironments                   = tempestDanteEnvironments;
			this.tempestDanteEnvironmentIndices             = tempestDanteEnvironmentIndices;

			networkActivityThread                          = new Thread(NetworkActivityThreadCallback)
			{
				IsBackground                                  = true,
				Name                                          = $"{nameof(TempestDante)}.{nameof(BrowserActivityProcessor)}.NetworkActivityThread"
			};
		}

		#endregion
		#region Fields

		private readonly System.Collections.Concurrent.BlockingCollection<Activity>
		                                                                activityQueue
		    = new System.Collections.Concurrent.BlockingCollection<Activity>();
		private readonly CancellationTokenSource                        cancellationTokenSource    = new CancellationTokenSource();
		// ReSharper disable once PrivateFieldCanBeConvertedToLocalVariable
		private readonly Thread                                         networkActivityThread;
		private volatile bool                                           running = false;

		#endregion
		#region Nested Types

		/// <summary>
		/// Pairs a node with the handler to run for each matching environment.
		/// </summary>
		private class Activity
		{
			#region Public Properties

			public NodeSpecification                                NodeSpecification => nodeSpecification;

			#endregion
			#region Private Properties

			private Action<TempestDanteEnvironment, NodeSpecification> Action          => action;

			#endregion
			#region Public Methods

			public void Invoke(TempestDanteEnvironment environment)
			    => Action (environment, NodeSpecification);

			#endregion
			#region Constructors

			public Activity(NodeSpecification nodeSpecification, Action<TempestDanteEnvironment, NodeSpecification> action)
			{
				this.nodeSpecification                   = nodeSpecification;
				this.action                              = action;
			}

			#endregion
			#region Fields

			private readonly NodeSpecification                              nodeSpecification;
			private readonly Action<TempestDanteEnvironment, NodeSpecification>
			                                                                action;

			#endregion
		}

		#endregion
	}
}

#endregion
