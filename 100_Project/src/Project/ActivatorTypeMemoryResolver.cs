/*
 * Clears one proxy client's items by building a fixed list of work elements and then running it in
 * order. The list is a clear-start page-settings callback, auto-setup command mode, one clear
 * request per item, a clear-end callback, and finally start command mode. The ClearWaitBehaviour
 * given at construction picks the waiting or no-wait callback types. Only when waiting does the
 * list also gain the interactive GC request, the SaveDrive elements and the low-latency GC
 * request. Each element's user description is appended to FeedbackData after it runs.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using System.Collections.Generic;
using System.Linq;

namespace Project
{
	internal class ActivatorTypeMemoryResolver : ActivatorListMemoryResolver
	{
		private readonly ClearWaitBehaviour waitBehaviour;

		public ActivatorTypeMemoryResolver(WorkElement parent, string text, ProxyClient client, ClearWaitBehaviour clearWaitBehaviour)
			: base(parent, text, client)
		{
			waitBehaviour = clearWaitBehaviour;
		}

		protected override void DoTheWork()
		{
			foreach (WorkElement item in CreateWorkElements())
			{
				item.Run();
				base.FeedbackData.Add(new WorkElementStringData
				{
					StringData = item.Info.UserDescription
				});
			}
		}

		private IEnumerable<WorkElement> CreateWorkElements()
		{
			List<WorkElement> list = new List<WorkElement>();
			// Every later branch reads this one flag, so the GC mode requests always come as a
			// pair: interactive before the clears, low latency after them.
			bool waitForAsyncTasks = waitBehaviour == ClearWaitBehaviour.WaitForAsyncTasks;
			CallbackOpType type = waitForAsyncTasks ? CallbackOpType.ClearStart : CallbackOpType.ClearStartNoWait;
			list.Add(new PageSettingsMemoryResolver(this, type, Proxy.Details));
			list.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.AutoSetup)));
			if (waitForAsyncTasks)
			{
				list.Add(new ClientWorkElement(this, Proxy, new SetInteractiveGcModeWorkRequest(Proxy.Details.TagName)));
			}
			// OpenPage is called while the list is still being built, so it runs before any
			// element in the list, including the clear-start callback.
			List<ProjectItemStatusData> input = OpenPage();
			// Clears are issued in reverse order, so items A, B, C get clear requests C, B, A;
			// SaveDrive receives the same reversed list.
			input.Reverse();
			list.AddRange(CreateClearElements(input));
			type = waitForAsyncTasks ? CallbackOpType.ClearEnd : CallbackOpType.ClearEndNoWait;
			list.Add(new PageSettingsMemoryResolver(this, type, Proxy.Details));
			if (waitForAsyncTasks)
			{
				list.AddRange(SaveDrive(input));
				list.Add(new ClientWorkElement(this, Proxy, new SetLowLatencyGcModeWorkRequest(Proxy.Details.TagName)));
			}
			list.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Start)));
			return list;
		}

		private IEnumerable<ClientWorkElement> CreateClearElements(IEnumerable<ProjectItemStatusData> items)
		{
			return items.Select(CreateClearElement).ToList();
		}

		private ClientWorkElement CreateClearElement(ProjectItemStatusData item)
		{
			return new ClientWorkElement(this, Proxy, new ClearWorkRequest(item.ItemName, Proxy.Details.TagName));
		}
	}
}
