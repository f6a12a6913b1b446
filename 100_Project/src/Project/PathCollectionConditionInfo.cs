namespace Project
{
	using System;

	using System.Collections.Generic;


	using System.Linq;
	
	using PRIRORA.ProjectLib;

	using PRIRORA.NetworkTypes;

    using PRIRORA.UtilsLib;

	#region PathCollectionConditionInfo
	
	/// <summary>
	/// Clear all items from a client.
	/// </summary>
	
	internal class PathCollectionConditionInfo : OutlineResolverConditionInfo
	{
		private readonly ClearWaitBehaviour clearWaitBehaviour;

		public PathCollectionConditionInfo(WorkElement parent, string description,
		                                              ProxyClient client, ClearWaitBehaviour behaviour)
			: base(parent, description, client)
		{
			clearWaitBehaviour = behaviour;
		}

		/// <summary>
		/// Every step runs even after one reports trouble; each step's description is collected as
		/// feedback.
		/// </summary>
		protected override void DoTheWork()
		{
			foreach (var work in CreateWorkElements())
			{
				work.Run();
				FeedbackData.Add(new WorkElementStringData{StringData = work.Info.UserDescription});
			}
		}
		

		private IEnumerable<WorkElement> CreateWorkElements()
		{
			var workElements = new List<WorkElement>();
			
			// The GC variants of the pre and post messages are chosen only for WaitForAsyncTasks,
			// matching the extra GC-mode steps queued further down.
			var isGc = clearWaitBehaviour == ClearWaitBehaviour.WaitForAsyncTasks ? CallbackOpType.PreClearGc : CallbackOpType.PreClear;
			workElements.Add(new SymbolResolverConditionInfo(this, isGc, Proxy.Details));
			
			// Go into cache mode
			workElements.Add(new ClientWorkElement(this, Proxy,
			                                       new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.CacheTest)));
			
			// Set interactive mode for this client if we are doing a clear-wait
			if(clearWaitBehaviour == ClearWaitBehaviour.WaitForAsyncTasks)
				workElements.Add(new ClientWorkElement(this, Proxy,
				                                       new SetInteractiveGcModeWorkRequest(Proxy.Details.TagName)));
						
			// statusItems must be a List for the Reverse below to reorder it in place.
			var statusItems = ReduceCommand();
			
			// We push resources down in the list so that things like images, strings, etc, will
			// be unloaded first
			statusItems.Reverse();
			workElements.AddRange(CreateClearElements(statusItems));
			
			// Send post clear message
			isGc = clearWaitBehaviour == ClearWaitBehaviour.WaitForAsyncTasks ? CallbackOpType.PostClearGc : CallbackOpType.PostClear;
			workElements.Add(new SymbolResolverConditionInfo(this, isGc, Proxy.Details));

			// Only do the clear-wait operations if requested
			if (clearWaitBehaviour == ClearWaitBehaviour.WaitForAsyncTasks) {
				// Receives the same reversed list used for clearing.
				workElements.AddRange(ProcessPartition(statusItems));
				// Switches back to low-latency GC once the wait steps are done, undoing the
				// interactive mode set earlier.
				workElements.Add(new ClientWorkElement(this, Proxy,
				                                       new SetLowLatencyGcModeWorkRequest(Proxy.Details.TagName)));
			}
			
			// Bring the client back to normal mode
			workElements.Add(new ClientWorkElement(this, Proxy,
			                                       new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Normal)));

			return workElements;
		}

		private IEnumerable<ClientWorkElement> CreateClearElements(IEnumerable<ProjectItemStatusData> items)
		{
			// Materialized with ToList so every clear element exists before any of them runs.
			return items.Select(CreateClearElement).ToList();
		}

		private ClientWorkElement CreateClearElement(ProjectItemStatusData item)
		{
			return new ClientWorkElement(this, Proxy, new ClearWorkRequest(item.ItemName, Proxy.Details.TagName));
		}
	}
		#endregion
}
