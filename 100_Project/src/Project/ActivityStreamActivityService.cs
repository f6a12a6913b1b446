/*
 * Builds and runs, for one proxy client, the ordered chain of work elements that loads project
 * data into it. DoTheWork runs each element from BuildLoadRequests in list order and adds its user
 * description as feedback. The chain signals load start, sets no-processing command mode and
 * interactive GC, issues load requests per project item, signals load end, waits for each item's
 * load to complete, then sends a low latency GC request and returns to real-time processing. One
 * item status query feeds both the load requests and the wait requests, so both cover the same
 * items.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

namespace Project
{
	#region Load proxy workelements

    /// <summary>
    /// Workelement that generates load work requests
    /// </summary>
    class ActivityStreamActivityService : ResourceTypeActivityService
    {
		/// <summary>
		/// Source of client data for Load generation
		/// </summary>
        private readonly DirectoryTableActivityService deviceProvider;

        public ActivityStreamActivityService(WorkElement previous, string itemName, ProxyClient proxyClient, DirectoryTableActivityService provider)
            : base(previous, itemName, proxyClient)
        {
            // Used by GenerateLoadRequests to pick the input data that belongs to each project
            // item.
            deviceProvider = provider;
        }

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("LoadProxyClientWorkElement", SourceLevels.Warning);

        /// <summary>
        /// Main task
        /// </summary>
        protected override void DoTheWork()
        {
            foreach (WorkElement element in BuildLoadRequests())
            {
                element.Run();
                FeedbackData.Add(new WorkElementStringData() { StringData = element.Info.UserDescription });
            }
		}

        /// <summary>
        /// Build a list of load requests
        /// </summary>
        /// <returns></returns>
		private IEnumerable<WorkElement> BuildLoadRequests()
		{
			var loadRequest = new List<WorkElement>
			{
				new ServerProviderActivityService(this,CallbackOpType.LoadStart, Proxy.Details),
				new ClientWorkElement( this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.NoProcessing)),
				new ClientWorkElement( this, Proxy, new SetInteractiveGcModeWorkRequest())
			};

			// This status query runs while the list is being built, so it reaches the client
			// before the load start signal and the command mode change sent by the earlier list
			// entries.
			var projectItemStatuses = RebuildMenuItem();

			// load requests
			loadRequest.AddRange(GenerateLoadRequests(projectItemStatuses));

			// final init ops
			loadRequest.Add(new ServerProviderActivityService(this,CallbackOpType.LoadEnd, Proxy.Details));
			// Waits follow the load end signal and reuse the same status list, giving one wait per
			// item in the same order as the loads.
			loadRequest.AddRange(TestToolbox(projectItemStatuses));

			// de-activate low latency GC
            loadRequest.Add(new ClientWorkElement(this, Proxy, new SetLowLatencyGcModeWorkRequest(Proxy.Details.TagName)));
            loadRequest.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.RealTimeProcessing)));

			return loadRequest;
		}

        /// <summary>
        /// Get the load requests for the given project items
        /// </summary>
        /// <param name="allProjectItemStatuses"></param>
        /// <returns></returns>
		private IEnumerable<ClientWorkElement> GenerateLoadRequests(IEnumerable<ProjectItemStatusData> allProjectItemStatuses)
        {
            var workElements = new List<ClientWorkElement>();

            // Filtered once and shared by every item's provider lookup.
            var metaClientRequests = InputData.OfType<BinaryProjectItemData>().ToList();

            foreach (var itemStatus in allProjectItemStatuses)
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "GenerateLoadRequests: dealing with project item '{0}'", itemStatus);

                // Materialised so the emptiness check and the loop below read the same results.
                var currentClientRequests = deviceProvider.LoadActivity(metaClientRequests, itemStatus).ToList();

                // Every item yields at least one request. For example, item A with no matching
                // data gets one placeholder request and item B with two entries gets two, giving
                // three elements in all.
                if (currentClientRequests.FirstOrDefault() == null)
                {
                    // If there is no request data, just make an empty request.  
                    // This is for legacy show files that don't have client data in them.
                    var clientRequest = new LoadableBinaryItemData
                    {
                        ItemName = itemStatus.ItemName,
                        ItemFileName = itemStatus.ItemName,
                        ClientTagName = Proxy.Details.TagName
                    };

                    // The placeholder uses the status's item name both as the item name and as the
                    // file name.
                    var requestElement = new ClientWorkElement(this, Proxy, new LoadWorkRequest(Proxy.Details.TagName, itemStatus.ItemName));
                    Tracer.TraceEvent(TraceEventType.Information, 0, "LoadProxyClientWorkElement: Got null load data for {0}", itemStatus.ItemName);
                    requestElement.InputData.Add(clientRequest);
                    workElements.Add(requestElement);
                }
                else
                {
                    foreach (var clientRequestData in currentClientRequests)
                    {
                        // Named from the data entry's own ItemName rather than from the status, so
                        // the two could differ.
                        var requestElement = new ClientWorkElement(this, Proxy, new LoadWorkRequest(Proxy.Details.TagName, clientRequestData.ItemName));
                        Tracer.TraceEvent(TraceEventType.Information, 0, "LoadProxyClientWorkElement: load data for item {0}", clientRequestData.ItemName);
                        requestElement.InputData.Add(clientRequestData);
                        workElements.Add(requestElement);
                    }
                }
            }

            // Order follows the status list, and within one item it follows the provider's result
            // order.
            return workElements;
        }
    }
	#endregion
}
