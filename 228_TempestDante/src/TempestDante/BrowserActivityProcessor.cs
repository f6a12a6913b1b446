/*
 * Subscribes to a browser's node added, modified and removed events, allocates and commits an
 * index for each added or modified Dante-enabled device, and queues every event as an activity. A
 * dedicated background thread attaches the browser, drains the queue in order, runs each activity
 * against every environment whose node filters match the node, and detaches the browser when its
 * loop ends. Start must be called to launch that thread; Stop cancels the blocking consumption,
 * and Dispose closes the queue before stopping.
 */
using PRIRORA.Severity;

using PRIRORA.UtilsLib;

using PRIRORA.DanteDotNet.Browsing;

using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante
{
	/// <summary>
	/// This class is used to wait for Dante device activity, which results in node-related events.  Such events
	/// are then communicated to the network activity handler of each matching <see cref="TempestDanteEnvironment"/>
	/// (node detected, node modified and node removed).
	/// </summary>
	internal sealed class BrowserActivityProcessor : IDisposable
	{
		/// <summary>
		/// Pairs a node with the handler call to make for it, so the event can be replayed later on
		/// the worker thread once for each matching environment.
		/// </summary>
		private class NetworkActivity
		{
			private readonly NodeSpecification nodeSpecification;
			private readonly Action<TempestDanteEnvironment, NodeSpecification> action;

			public NetworkActivity(NodeSpecification nodeSpecification, Action<TempestDanteEnvironment, NodeSpecification> action)
			{
				this.nodeSpecification = nodeSpecification;
				this.action = action;
			}

			public NodeSpecification NodeSpecification
			{ get { return this.nodeSpecification; } }

			private Action<TempestDanteEnvironment, NodeSpecification> Action
			{ get { return this.action; } }

			public void Execute(TempestDanteEnvironment environment)
			{
				Action(environment, NodeSpecification);
			}
		}

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("TempestDante.BrowserActivityProcessor", SourceLevels.Information);

		private readonly SymbolListConditionSet browsingResources;
		private readonly TempestDanteEnvironment[] environments;
		private readonly int[] browseIndices;
		/// <summary>
		/// Created in the constructor but started only by Start; as a background thread it does not
		/// keep the process alive.
		/// </summary>
		private readonly Thread networkActivityThread;
		private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
		/// <summary>
		/// Written by the browser event handlers and read only by the worker thread; the concurrent
		/// queue keeps activities in arrival order.
		/// </summary>
		private readonly BlockingCollection<NetworkActivity> activityQueue = new BlockingCollection<NetworkActivity>(new ConcurrentQueue<NetworkActivity>());
		/// <summary>
		/// Volatile because Start and Stop write it on the caller's thread while the worker loop
		/// reads it.
		/// </summary>
		private volatile bool isRunning;

		internal BrowserActivityProcessor(SymbolListConditionSet browsingResources, TempestDanteEnvironment[] tempestDanteEnvironments, int[] browseIndices)
		{
			PriroraAssert.Assert(browsingResources != null, "browsingResources != null");
			PriroraAssert.Assert(tempestDanteEnvironments != null, "tempestDanteEnvironments != null");
			PriroraAssert.Assert(PriroraAssert.ForAll(tempestDanteEnvironments, e => e != null), "tempestDanteEnvironments.All(e => e != null);");
			this.browsingResources = browsingResources;
			this.environments = tempestDanteEnvironments;
			this.browseIndices = browseIndices;
			this.networkActivityThread = new Thread(NetworkActivityThreadCallback) { IsBackground = true, Name = "TempestDante.BrowserActivityProcessor.NetworkActivityThread" };
		}

		public bool Start()
		{
			if (this.isRunning) return false;

			ThreadManager.Add(this.networkActivityThread);

			this.isRunning = true;
			this.networkActivityThread.Start();
			return true;
		}

		public bool Stop()
		{
			if (!this.isRunning) return false;
			// Cancelling the token makes the consuming enumeration throw
			// OperationCanceledException, which the worker treats as a normal exit.
			this.cancellation.Cancel();
			this.isRunning = false;
			return true;
		}

		/// <summary>
		/// Subscribes to the browser's node events and starts browsing.
		/// </summary>
		private void AttachBrowser()
		{
			var browser = this.browsingResources.DeployCommand;
			browser.NodeAdded += OnNodeAdded;
			browser.NodeModified += OnNodeModified;
			browser.NodeRemoved += OnNodeRemoved;
			// Handlers are attached before browsing starts, so the first node events are not
			// missed.
			browser.Start(this.browseIndices);
		}

		private void DetachBrowser()
		{
			var browser = this.browsingResources.DeployCommand;
			// Detaching undoes the attach steps in reverse order.
			browser.Stop();
			browser.NodeRemoved -= OnNodeRemoved;
			browser.NodeModified -= OnNodeModified;
			browser.NodeAdded -= OnNodeAdded;
		}

		/// <summary>
		/// This method is executed from a dedicated thread to process node-related events.
		/// By launching processing on a dedicated thread, rather than the TempestDante event delegate thread,
		/// it becomes possible to make calls back into TempestDante without incurring the possibility of deadlocks.
		/// </summary>
		private void NetworkActivityThreadCallback()
		{
			ThreadManager.Add();
			try
			{
				AttachBrowser();
				try
				{
					// The consuming enumeration blocks until an activity arrives, so these checks
					// are only evaluated again after it ends.
					while (this.isRunning && !LifetimeManagement.ApplicationIsShuttingDown)
					{
						foreach (var activity in activityQueue.GetConsumingEnumerable(cancellation.Token))
						{
							// WhereNodeMatches returns an array, so the set of matching
							// environments is fixed before any handler runs.
							foreach (var environment in this.environments.WhereNodeMatches(activity.NodeSpecification))
							{
								activity.Execute(environment);
							}
						}
					}
				}
				finally
				{
					DetachBrowser();
				}
			}
			catch (Exception exception)
			{
				// A cancellation requested through Stop is the expected exit and is not traced;
				// any other exception is traced as critical and rethrown only if the process
				// policy says unhandled exceptions terminate it.
				if (exception is OperationCanceledException && this.cancellation.IsCancellationRequested) return;
				trace.TraceEvent(TraceEventType.Critical, 0, "NetworkActivityThreadCallback encountered exception: {0}", exception);
				if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
			}
		}

		private void EnqueueActivity(NodeSpecification nodeSpecification, Action<TempestDanteEnvironment, NodeSpecification> action)
		{
			// Once Dispose has called CompleteAdding, events are dropped here; the catch covers a
			// CompleteAdding that happens between this check and Add, which makes Add throw
			// InvalidOperationException.
			if (activityQueue.IsAddingCompleted) return;
			try { activityQueue.Add(new NetworkActivity(nodeSpecification, action)); }
			catch (InvalidOperationException exception) { BrowserActivityProcessor.trace.TraceEvent(TraceEventType.Error, 0, "Failed to enqueue network activity for processing: " + exception); }
		}

		/// <summary>
		/// This method allocates and commits an index for a Dante-enabled device that has been detected or modified.
		/// </summary>
		private void AllocateDeviceIndex(SolteRen.Browsing.Device device)
		{
			PriroraAssert.Assert((object)device != null);
			// Only Dante-enabled devices with a readable device ID get an index.
			if (!device.IsDanteEnabled) return;

			var deviceId = device.SafelyGetDeviceId();
			if ((object)deviceId == null) return;

			var allocator = this.browsingResources.OpenIcon;
			// A result of -1 means allocation failed, so nothing is committed; otherwise the
			// allocation is committed immediately rather than left pending.
			if (allocator.AllocateIndexToDevice(deviceId) != -1) allocator.CommitAllocation(deviceId);
		}

		private void OnNodeAdded(object sender, NodeEventArgs e)
		{
			var nodeSpecification = e.Node;
			PriroraAssert.Assert(nodeSpecification != null, "nodeSpecification != null");
			// Allocation runs synchronously on the browser's event thread before queuing, so the
			// index already exists when the environments process the node.
			AllocateDeviceIndex(nodeSpecification.Device);
			this.browsingResources.GenerateToolbar.DeleteStore(nodeSpecification);
			EnqueueActivity(nodeSpecification, (me, ns) => me.NetworkActivityHandler.ProcessNodeDetected(ns));
		}

		private void OnNodeModified(object sender, NodeEventArgs e)
		{
			var nodeSpecification = e.Node;
			PriroraAssert.Assert(nodeSpecification != null, "nodeSpecification != null");
			AllocateDeviceIndex(nodeSpecification.Device);
			this.browsingResources.GenerateToolbar.DeleteStore(nodeSpecification);
			EnqueueActivity(nodeSpecification, (me, ns) => me.NetworkActivityHandler.ProcessNodeModified(ns));
		}

		private void OnNodeRemoved(object sender, NodeEventArgs e)
		{
			var nodeSpecification = e.Node;
			PriroraAssert.Assert(nodeSpecification != null, "nodeSpecification != null");
			// Removal allocates nothing here and only queues the environment handlers.
			EnqueueActivity(nodeSpecification, (me, ns) => me.NetworkActivityHandler.ProcessNodeRemoved(ns));
		}

		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			if (!disposing) return;
			// CompleteAdding comes first so the handlers stop queuing activities before the worker
			// is cancelled.
			activityQueue.CompleteAdding();

			Stop();
		}
	}
}
