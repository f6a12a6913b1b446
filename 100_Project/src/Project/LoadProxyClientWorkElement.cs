/*
 * Loads saved data onto one proxy client by building an ordered list of work elements and running
 * them one after another. The list brackets the item loads between LoadStart and LoadEnd
 * callbacks, with the client in busy mode and interactive GC first, then waits for completion and
 * restores low-latency GC and idle mode. Each item status reported for the client gets one or more
 * load requests, with data chosen from InputData by the selector. After each element runs, its
 * user description is added to FeedbackData.
 */
using System.Linq;
using System.Collections.Generic;

using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

using PRIRORA.Severity;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Loads one client: switches it to busy loading, sends each item between LoadStart and LoadEnd,
    /// then switches it back to idle.
    /// </summary>
    internal class LoadProxyClientWorkElement : ProxyClientItemsWorkElement
    {
        /// <summary>
        /// Chooses which of the input items belong to each item status.
        /// </summary>
        private readonly CommandOptionsDriveConverter dataSelector;
        public LoadProxyClientWorkElement(WorkElement parent, string description, ProxyClient proxy, CommandOptionsDriveConverter selector) : base(parent, description, proxy)
		{
            dataSelector = selector;
        }

		private readonly static SeverityTraceSource traceSource = new SeverityTraceSource("LoadProxyClientWorkElement", System.Diagnostics.SourceLevels.Warning);

        protected override void DoTheWork()
        {
            // The whole list is built before the first element runs.
            foreach (WorkElement element in BuildWorkElements())
            {
                element.Run();
                FeedbackData.Add(new WorkElementStringData { StringData = element.Info.UserDescription });
            }
        }

        private IEnumerable<WorkElement> BuildWorkElements()
        {
            // The busy-loading mode and the interactive GC mode are set before LoadStart, so the client
            // takes the items while it is quiet.
            var olist = new List<WorkElement>
                            {
                                new CommandCallbackWorkElement(this, CallbackOpType.LoadStart, Proxy.Details),
                                new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.BusyLoadingOrClearing)),
                                new ClientWorkElement(this, Proxy, new SetInteractiveGcModeWorkRequest(Proxy.Details.TagName))
                            };

            // The same statuses drive both the load requests and the completion waits, so the
            // waits cover the same items.
            var projectItemStatusDatas = GetItemsStatus();

            olist.AddRange(GenerateLoadRequests(projectItemStatusDatas));

            // LoadEnd is sent after all item loads and before the load-completion waits, which runs
            // outside the load bracket.
            olist.Add(new CommandCallbackWorkElement(this, CallbackOpType.LoadEnd, Proxy.Details));

            olist.AddRange(CreateWaitForLoadCompletionElements(projectItemStatusDatas));

            // Low-latency GC and idle mode are restored last, only if every earlier element
            // succeeded.
            olist.Add(new ClientWorkElement(this, Proxy, new SetLowLatencyGcModeWorkRequest(Proxy.Details.TagName)));
            olist.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Idle)));

            return olist;
        }

        private IEnumerable<ClientWorkElement> GenerateLoadRequests(IEnumerable<ProjectItemStatusData> itemStatuses)
        {
			var olist = new List<ClientWorkElement>();
			
            // Only BinaryProjectItemData entries from InputData are considered, taken once for all
            // statuses.
            var originalData = InputData.OfType<BinaryProjectItemData>().ToList();

            foreach (ProjectItemStatusData pisdata in itemStatuses)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "GenerateLoadRequests: dealing with project item '{0}'", pisdata);

                var listOfLoadData = dataSelector.SelectStandardCommands(originalData, pisdata).ToList();

                // This is true when the selector returns nothing or its first entry is null;
                // either way one request with a placeholder is sent.
                if (listOfLoadData.FirstOrDefault() == null)
                {
                    // The placeholder carries only names: for item "X", ItemName and ItemFileName
                    // are both "X", with no loaded data.
                    var data = new LoadableBinaryItemData { ItemName = pisdata.ItemName, ItemFileName = pisdata.ItemName, ClientTagName = Proxy.Details.TagName };
                    var element = new ClientWorkElement(this, Proxy, new LoadWorkRequest(Proxy.Details.TagName, pisdata.ItemName));
                    traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "LoadProxyClientWorkElement: Got null load data for {0}", pisdata.ItemName);
                    element.InputData.Add(data);
                    olist.Add(element);
                }
                else
                {
                    // Several matches give one request each, named by the data's own ItemName, not
                    // the status item name.
                    foreach (BinaryProjectItemData onlinedata in listOfLoadData)
                    {
                        var element = new ClientWorkElement(this, Proxy, new LoadWorkRequest(Proxy.Details.TagName, onlinedata.ItemName));
                        traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "LoadProxyClientWorkElement: load data for item {0}",onlinedata.ItemName);
                        element.InputData.Add(onlinedata);
                        olist.Add(element);
                    }
                }
            }

            return olist;
        }
    }
}
