/*
 * Runs the load sequence for one proxy client. DoTheWork builds the whole list of work elements
 * first, then runs each in order and adds its user description to FeedbackData after it runs. The
 * sequence is a load-start callback, Load command mode and interactive GC mode. Next come load
 * requests for each loadable item, a load-end callback, then one wait per item for its
 * asynchronous load to finish. It ends with low-latency GC mode and Online command mode.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib.ProjectCallback;
using PRIRORA.UtilsLib;

namespace Project
{
    // WorkElement that sends a load request to one client
    internal class StoreSerializerDirectoryManager : XmlFileAttributeDirectoryManager
    {
        public StoreSerializerDirectoryManager(WorkElement parent, string description, ProxyClient proxy,
            ActivityScopeDirectoryManager itemDataHandler)
            : base(parent, description, proxy)
        {
            this.itemDataHandler = itemDataHandler;
        }

        protected override void DoTheWork()
        {
            // CreateLoadWork is fully built before the first Run, so the item-status query it
            // makes runs before the load-start callback and the Load mode switch.
            foreach (WorkElement loadCmd in CreateLoadWork())
            {
                loadCmd.Run();

                FeedbackData.Add(new WorkElementStringData {StringData = loadCmd.Info.UserDescription});
            }
        }

        private IEnumerable<WorkElement> CreateLoadWork()
        {
            var allLoadMenu = new List<WorkElement>
            {
                new EditorHelperDirectoryManager(this, CallbackOpType.LoadStart, Proxy.Details),
                new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Load)),
                new ClientWorkElement(this, Proxy,
                    new SetInteractiveGcModeWorkRequest(Proxy.Details.TagName))
            };

            // This query runs immediately rather than as a list entry; the same item list drives
            // both the load requests and the waits, so each item gets exactly one wait however
            // many load requests it produced.
            var loadableProjectItems = FindFile();

            allLoadMenu.AddRange(CreateLoadRequests(loadableProjectItems));

            allLoadMenu.Add(new EditorHelperDirectoryManager(this, CallbackOpType.LoadEnd, Proxy.Details));

            allLoadMenu.AddRange(DetachFile(loadableProjectItems));

            allLoadMenu.Add(new ClientWorkElement(this, Proxy,
                new SetLowLatencyGcModeWorkRequest(Proxy.Details.TagName)));
            allLoadMenu.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Online)));

            return allLoadMenu;
        }

        /// <summary>
        /// For each item the handler picks matching entries from the BinaryProjectItemData in
        /// InputData. With no match, one request carries a placeholder whose item name and file
        /// name are both the item name. Otherwise one request is made per match, carrying that
        /// entry; for example, an item matching two entries yields two requests.
        /// </summary>
        private IEnumerable<ClientWorkElement> CreateLoadRequests(IEnumerable<ProjectItemStatusData> items)
        {
            var loadMenu = new List<ClientWorkElement>();

            var binaryItemData = InputData.OfType<BinaryProjectItemData>().ToList();

            foreach (var itemNameData in items)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "GenerateLoadRequests: dealing with project item '{0}'", itemNameData);

                var savedInfos = itemDataHandler.ConnectToolbox(binaryItemData, itemNameData).ToList();

                // This is also true when the first returned entry is null, in which case any
                // further entries are ignored and the placeholder path is taken.
                if (savedInfos.FirstOrDefault() == null)
                {
                    var loadItemData = new LoadableBinaryItemData
                    {
                        ItemName = itemNameData.ItemName,
                        ItemFileName = itemNameData.ItemName,
                        ClientTagName = Proxy.Details.TagName
                    };

                    var loadWorkElement = new ClientWorkElement(this, Proxy,
                        new LoadWorkRequest(Proxy.Details.TagName, itemNameData.ItemName));
                    trace.TraceEvent(TraceEventType.Information, 0, "LoadProxyClientWorkElement: Got null load data for {0}",
                        itemNameData.ItemName);
                    loadWorkElement.InputData.Add(loadItemData);
                    loadMenu.Add(loadWorkElement);
                }
                else
                {
                    foreach (var itemData in savedInfos)
                    {
                        var loadWorkElement = new ClientWorkElement(this, Proxy,
                            new LoadWorkRequest(Proxy.Details.TagName, itemData.ItemName));
                        trace.TraceEvent(TraceEventType.Information, 0, "LoadProxyClientWorkElement: load data for item {0}",
                            itemData.ItemName);
                        loadWorkElement.InputData.Add(itemData);
                        loadMenu.Add(loadWorkElement);
                    }
                }
            }

            return loadMenu;
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource(
            "LoadProxyClientWorkElement", System.Diagnostics.SourceLevels.Warning);

        private readonly ActivityScopeDirectoryManager itemDataHandler;
    }
}
