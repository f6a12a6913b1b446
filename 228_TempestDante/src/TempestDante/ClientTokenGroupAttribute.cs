/*
 * Turns browser node events into per-environment work on a dedicated background thread.
 * ShowActivator starts the thread. The thread attaches the node handlers and starts the browser,
 * then drains a shared blocking queue that the handlers fill with NetworkActivity items, applying
 * each one to every environment whose filters match the node. ResolvePartition cancels the shared
 * token to end the drain, after which the browser is stopped and the handlers detached. Dispose
 * also closes the queue to new work. The running flag is volatile because callers on other threads
 * write it and the worker reads it.
 */
namespace PRIRORA.TempestDante
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.Threading;
    using SolteRen;
    using PRIRORA.DanteDotNet.Browsing;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante;
    using PRIRORA.UtilsLib;

    internal sealed class ClientTokenGroupAttribute : IDisposable
    {
    	static readonly SeverityTraceSource Tracer = new SeverityTraceSource(
    		"TempestDante.BrowserActivityProcessor",
    		SourceLevels.Information);
    	readonly SelectionInvokerGroupAttribute browsingResources;
    	readonly TempestDanteEnvironment[] environments;
    	readonly int[] interfaceIndices;
    	readonly Thread networkActivityThread;
    	/// <summary>
    	/// Unbounded FIFO queue that the node event handlers fill and only the worker thread
    	/// drains; once Dispose calls CompleteAdding, further adds fail.
    	/// </summary>
    	readonly BlockingCollection<NetworkActivity> pendingActivities = new BlockingCollection<NetworkActivity>(new ConcurrentQueue<NetworkActivity>());
    	readonly CancellationTokenSource cancellation = new CancellationTokenSource();
    	volatile bool running;

    	internal ClientTokenGroupAttribute(SelectionInvokerGroupAttribute browsingResources, TempestDanteEnvironment[] environments, int[] interfaceIndices)
    	{
    		PriroraAssert.Assert(browsingResources != null, "browsingResources != null");
    		PriroraAssert.Assert(environments != null, "tempestDanteEnvironments != null");
    		PriroraAssert.Assert(PriroraAssert.ForAll(environments, e => e != null), "tempestDanteEnvironments.All(e => e != null);");
    		this.browsingResources = browsingResources;
    		this.environments = environments;
    		this.interfaceIndices = interfaceIndices;
    		// A background thread does not keep the process alive; it is created here but only
    		// started by ShowActivator.
    		networkActivityThread = new Thread(NetworkActivityThreadCallback) { IsBackground = true, Name = "TempestDante.BrowserActivityProcessor.NetworkActivityThread" };
    	}

    	public bool ShowActivator()
    	{
    		if (running)
    		{
    			return false;
    		}

    		ThreadManager.Add(networkActivityThread);
    		// Set before Start so the worker's while condition sees true on its first check
    		// instead of exiting at once.
    		running = true;
    		networkActivityThread.Start();

    		return true;
    	}

    	/// <summary>
    	/// Cancelling the token ends the consuming enumeration with OperationCanceledException,
    	/// which the worker catches and then exits quietly.
    	/// </summary>
    	public bool ResolvePartition()
    	{
    		if (!running)
    		{
    			return false;
    		}

    		cancellation.Cancel();
    		running = false;

    		return true;
    	}

    	void StartBrowsing()
    	{
    		Browser browser = browsingResources.AddSelection;
    		browser.NodeAdded += OnNodeAdded;
    		browser.NodeModified += OnNodeModified;
    		browser.NodeRemoved += OnNodeRemoved;
    		// Handlers are attached before Start so events the browser raises once started reach
    		// them.
    		browser.Start(interfaceIndices);
    	}

    	void StopBrowsing()
    	{
    		Browser browser = browsingResources.AddSelection;
    		browser.Stop();
    		browser.NodeRemoved -= OnNodeRemoved;
    		browser.NodeModified -= OnNodeModified;
    		browser.NodeAdded -= OnNodeAdded;
    	}

    	void NetworkActivityThreadCallback()
    	{
    		ThreadManager.Add();

    		try
    		{
    			StartBrowsing();
    			try
    			{
    				// The outer loop re-checks running and application shutdown whenever the
    				// consuming enumeration ends; cancellation instead surfaces as an exception
    				// that leaves both loops.
    				while (running && !LifetimeManagement.ApplicationIsShuttingDown)
    				{
    					// Blocks until an activity is queued or the token is cancelled; each item
    					// is removed as it is yielded, so every activity is applied once.
    					foreach (NetworkActivity networkActivity in pendingActivities.GetConsumingEnumerable(cancellation.Token))
    					{
    						// Only environments whose filters accept this node are visited; an
    						// environment with null filters receives every activity.
    						foreach (TempestDanteEnvironment endpoint in environments.CloseActivator(networkActivity.NodeSpecification))
    						{
    							networkActivity.Apply(endpoint);
    						}
    					}
    				}
    			}
    			finally
    			{
    				// Runs on normal exit and on any exception, including cancellation, so the
    				// browser does not stay started after the worker ends.
    				StopBrowsing();
    			}
    		}
    		catch (Exception ex)
    		{
    			// Cancellation requested through ResolvePartition is the expected way out and is
    			// not traced; any other exception is logged as critical.
    			if (ex is OperationCanceledException && cancellation.IsCancellationRequested)
    			{
    				return;
    			}

    			Tracer.TraceEvent(TraceEventType.Critical, 0, "NetworkActivityThreadCallback encountered exception: {0}", ex);
    			// Rethrowing leaves the exception unhandled on this thread, which in .NET
    			// terminates the process; otherwise the worker just ends.
    			if (ProcessUtil.UnhandledExceptionsTerminateProcess)
    			{
    				throw;
    			}
    		}
    	}

    	void EnqueueActivity(NodeSpecification nodeSpecification, Action<TempestDanteEnvironment, NodeSpecification> action)
    	{
    		// The flag check skips work after Dispose, but CompleteAdding can still land between
    		// check and Add; the resulting InvalidOperationException is traced rather than raised
    		// into the browser's event.
    		if (!pendingActivities.IsAddingCompleted)
    		{
    			try
    			{
    				pendingActivities.Add(new NetworkActivity(nodeSpecification, action));
    			}
    			catch (InvalidOperationException e)
    			{
    				Tracer.TraceEvent(TraceEventType.Error, 0, "Failed to enqueue network activity for processing: " + e);
    			}
    		}
    	}

    	void AllocateDeviceIndex(SolteRen.Browsing.Device device)
    	{
    		PriroraAssert.Assert(device != null);

    		if (!device.IsDanteEnabled)
    		{
    			return;
    		}

    		DeviceId deviceId = device.SafelyGetDeviceId();
    		if (deviceId == null)
    		{
    			return;
    		}

    		BrowsedDeviceIndexAllocator browsedDeviceIndexAllocator = browsingResources.ShowTreeNode;
    		// A result of -1 means no index was allocated, so only a real index is committed.
    		if (browsedDeviceIndexAllocator.AllocateIndexToDevice(deviceId) != -1)
    		{
    			browsedDeviceIndexAllocator.CommitAllocation(deviceId);
    		}
    	}

    	void OnNodeAdded(object sender, NodeEventArgs e)
    	{
    		NodeSpecification nodeSpecification = e.Node;
    		PriroraAssert.Assert(nodeSpecification != null, "nodeSpecification != null");
    		// Index allocation and AttachConnection run synchronously in the handler; only the
    		// per-environment processing is deferred to the worker thread.
    		AllocateDeviceIndex(nodeSpecification.Device);
    		browsingResources.RemoveDrive.AttachConnection(nodeSpecification);
    		EnqueueActivity(nodeSpecification, (env, n) => env.NetworkActivityHandler.ProcessNodeDetected(n));
    	}

    	void OnNodeModified(object sender, NodeEventArgs e)
    	{
    		NodeSpecification nodeSpecification = e.Node;
    		PriroraAssert.Assert(nodeSpecification != null, "nodeSpecification != null");
    		AllocateDeviceIndex(nodeSpecification.Device);
    		browsingResources.RemoveDrive.AttachConnection(nodeSpecification);
    		EnqueueActivity(nodeSpecification, (env, n) => env.NetworkActivityHandler.ProcessNodeModified(n));
    	}

    	void OnNodeRemoved(object sender, NodeEventArgs e)
    	{
    		NodeSpecification nodeSpecification = e.Node;
    		PriroraAssert.Assert(nodeSpecification != null, "nodeSpecification != null");
    		EnqueueActivity(nodeSpecification, (env, n) => env.NetworkActivityHandler.ProcessNodeRemoved(n));
    	}

    	void Dispose(bool disposing)
    	{
    		if (disposing)
    		{
    			// The queue is closed before the worker is cancelled, so handlers firing during
    			// shutdown drop their activity instead of queuing it.
    			pendingActivities.CompleteAdding();
    			ResolvePartition();
    		}
    	}

    	public void Dispose()
    	{
    		Dispose(true);
    	}

    	class NetworkActivity
    	{
    		readonly NodeSpecification nodeSpecification;
    		readonly Action<TempestDanteEnvironment, NodeSpecification> action;

            public NetworkActivity(NodeSpecification nodeSpecification, Action<TempestDanteEnvironment, NodeSpecification> action)
    		{
    			this.nodeSpecification = nodeSpecification;
    			this.action = action;
    		}

    		public NodeSpecification NodeSpecification
    		{
    			get
    			{
    				return nodeSpecification;
    			}
    		}

    		Action<TempestDanteEnvironment, NodeSpecification> Action
    		{
    			get
    			{
    				return action;
    			}
    		}

    		public void Apply(TempestDanteEnvironment environment)
    		{
    			Action(environment, NodeSpecification);
    		}
    	}
    }
}
