/*
 * Loads data into one proxy client by building an ordered list of work elements and running them
 * one at a time. Each element's user description goes into FeedbackData. The order is: load-start
 * callback, edit mode, interactive GC mode, one load request per file, load-end callback, one wait
 * for load completion per item, low-latency GC mode, and finally run mode. The items come from the
 * inherited FreeEmulator, which leaves out Control items. The binary data to load comes from this
 * element's InputData.
 */
using JetBrains.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Project
{
    /// <summary>
    /// Load the data into the client
    /// Does not reset the laser or clear data
    /// </summary>
    internal class PathListSymbolSite : ActivatorTokenSymbolSite
    {
        /// <summary>
        /// The item data creator is used only in GenerateLoadRequests, where its ChangeMemory
        /// result picks the load data for each project item.
        /// </summary>
        public PathListSymbolSite(WorkElement parent, string description,
            [NotNull] ProxyClient proxy, BitmapTreeSymbolSite itemDataCreator) : base(parent, description, proxy)
        {
            this.itemDataCreator = itemDataCreator;
        }

        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("LoadProxyClientWorkElement", SourceLevels.Warning);

        protected override void DoTheWork()
        {
            // Elements run strictly in list order. An exception from one element stops the rest,
            // including the final switch back to run mode.
            foreach (var workElement in CreateWorkElements())
            {
                workElement.Run();
                FeedbackData.Add(new WorkElementStringData {StringData = workElement.Info.UserDescription});
            }
        }
        
        private IEnumerable<WorkElement> CreateWorkElements()
        {
            var workElements = new List<WorkElement>
            {
                new QueueAttributeSymbolSite(this, CallbackOpType.LoadStart, Proxy.Details),
                new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Edit)),
                new ClientWorkElement(this, Proxy, new SetInteractiveGcModeWorkRequest(Proxy.Details.TagName))
            };

            // Item status is fetched once. That same list drives both the load requests and the
            // completion waits.
            var list = FreeEmulator();
            // Create requests to load binary file data from file and send it to clients
            workElements.AddRange(GenerateLoadRequests(list));

            // LoadEnd is queued after every load request and before any completion wait.
            workElements.Add(new QueueAttributeSymbolSite(this, CallbackOpType.LoadEnd, Proxy.Details));

            workElements.AddRange(ConnectEmulator(list));
            // Return command mode state
            workElements.Add(new ClientWorkElement(this, Proxy, new SetLowLatencyGcModeWorkRequest(Proxy.Details.TagName)));
            workElements.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Run)));

            return workElements;
        }

		/// <summary>
		/// Generate zero or more <see cref="ClientWorkElement"/>s, one for each file
		/// that is to be loaded into the client.
		/// </summary>
		/// <param name="items"></param>
		/// <returns></returns>
		private IEnumerable<ClientWorkElement> GenerateLoadRequests(IEnumerable<ProjectItemStatusData> items)
        {
            var workElements = new List<ClientWorkElement>();
            // The input binary data is collected once and passed in full to ChangeMemory for every
            // item.
            var loadList = InputData.OfType<BinaryProjectItemData>().ToList();

            foreach (var projItem in items)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "GenerateLoadRequests: dealing with project item '{0}'", projItem);

                var loadWe = itemDataCreator.ChangeMemory(loadList, projItem).ToList();
                // If the result is empty or its first entry is null, the code falls back to a
                // single request whose data uses the project item's name as both item name and
                // file name. For example, item "Cue1" with no match yields one LoadWorkRequest for
                // "Cue1".
                if (loadWe.FirstOrDefault() == null)
                {
                    var data = new LoadableBinaryItemData()
                    {
                        ItemName = projItem.ItemName,
                        ItemFileName = projItem.ItemName,
                        ClientTagName = Proxy.Details.TagName
                    };
                    var loadRequest = new LoadWorkRequest(Proxy.Details.TagName, projItem.ItemName);
                    var we = new ClientWorkElement(this, Proxy, loadRequest);
                    traceSource.TraceEvent(TraceEventType.Information, 0, "LoadProxyClientWorkElement: Got null load data for {0}", projItem.ItemName);

                    we.InputData.Add(data);
                    workElements.Add(we);
                }
                else
                {
                    // Otherwise each returned entry gets its own request, named by the entry's
                    // ItemName rather than the project item's, so one project item can produce
                    // several loads.
                    foreach (var loadData in loadWe)
                    {
                        var loadRequest = new LoadWorkRequest(Proxy.Details.TagName, loadData.ItemName);
                        var we = new ClientWorkElement(this, Proxy, loadRequest);
                        traceSource.TraceEvent(TraceEventType.Information, 0, "LoadProxyClientWorkElement: load data for item {0}", loadData.ItemName);
                        we.InputData.Add(loadData);
                        workElements.Add(we);
                    }
                }
            }

            return workElements;
        }

		#region Fields

		/// <summary>
		/// Used for creating binary project item data for loading
		/// </summary>
		private readonly BitmapTreeSymbolSite itemDataCreator;

		#endregion
	}
}
