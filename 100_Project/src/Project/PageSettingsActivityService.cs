/*
 * Runs a fixed sequence of client requests for one proxy: ProcessProcess builds the whole list up
 * front, and DoTheWork runs each one in order and records its user description as feedback. The
 * sequence is bracketed by start and end callbacks and by the Clear and Resume command modes, with
 * one clear request per item in between.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
internal class PageSettingsActivityService : ResourceTypeActivityService
{
	public PageSettingsActivityService(WorkElement parent, string description, ProxyClient proxy, ClearWaitBehaviour waitForAsyncTasks)
		: base(parent, description, proxy)
	{
		clearRequest = waitForAsyncTasks;
	}

	protected override void DoTheWork()
	{
		foreach (var eachRequest in ProcessProcess())
		{
			eachRequest.Run();
			FeedbackData.Add(new WorkElementStringData { StringData = eachRequest.Info.UserDescription });
		}
	}

	private IEnumerable<WorkElement> ProcessProcess()
	{
		var requests = new List<WorkElement>();

		// WaitForAsyncTasks switches both callbacks to their Clear variants and adds the
		// interactive and low-latency GC mode requests around the clears.
		var waitMode = clearRequest == ClearWaitBehaviour.WaitForAsyncTasks;

		var opType = waitMode ? CallbackOpType.ClearStart : CallbackOpType.ProcessStart;
		requests.Add(new ServerProviderActivityService(this, opType, Proxy.Details));

		requests.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Clear)));
        if (waitMode)
            requests.Add(new ClientWorkElement(this, Proxy, new SetInteractiveGcModeWorkRequest(Proxy.Details.TagName)));

        var sortedItems = RebuildMenuItem();
		// Items are cleared in the reverse of the order RebuildMenuItem returns.
		sortedItems.Reverse();

		requests.AddRange(LoadSolution(sortedItems));

		opType = waitMode ? CallbackOpType.ClearEnd : CallbackOpType.ProcessEnd;
		requests.Add(new ServerProviderActivityService(this, opType, Proxy.Details));

        if (waitMode)
        {
            // In wait mode the TestToolbox requests run after the end callback and before the
            // low-latency GC mode is set.
            requests.AddRange(TestToolbox(sortedItems));

            requests.Add(new ClientWorkElement(this, Proxy, new SetLowLatencyGcModeWorkRequest(Proxy.Details.TagName)));
        }

		requests.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Resume)));

		return requests;
	}

	private IEnumerable<ClientWorkElement> LoadSolution(IEnumerable<ProjectItemStatusData> items)
	{
		return items.Select(QuoteQueue).ToList();
	}

	private ClientWorkElement QuoteQueue(ProjectItemStatusData item)
	{
        return new ClientWorkElement(this, Proxy, new ClearWorkRequest((item).ItemName, Proxy.Details.TagName));
	}

	private readonly ClearWaitBehaviour clearRequest;
}
}
